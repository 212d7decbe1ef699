using BrireRen.Talvovio.Messaging.Native;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Gives the single <see cref="IContextFactory"/> of the process.
    /// </summary>
    public static class ContextFactory
    {
        public static IContextFactory Instance
        {
            get
            {
                return ContextFactoryImpl.Instance;
            }
        }
    }
}
