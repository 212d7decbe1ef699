/*
 * Holds one SDTUtilsImpl, created once with the class, and returns that same instance from every
 * read of Instance.
 */
using BrireRen.Talvovio.Messaging.Native;

namespace BrireRen.Talvovio.Messaging.Adapter
{
    /// <summary>
    /// Hands SDTUtils its implementation.
    /// </summary>
    internal static class SDTUtilsAdapter
    {
        private static readonly ISDTUtils INSTANCE = new SDTUtilsImpl();

        internal static ISDTUtils Instance
        {
            get
            {
                return INSTANCE;
            }
        }
    }
}
