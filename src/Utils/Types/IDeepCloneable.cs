using BrireRen.Talvovio.Utils.Logger;

namespace BrireRen.Talvovio.Utils.Types
{
    /// <summary>
    /// Provide interface for deep cloning.
    /// </summary>
    interface IDeepCloneable
    {
        /// <summary>
        /// Deep clone the object. <b>Returns</b> new instance
        /// of the object.
        /// </summary>
        object Clone();
    }
}
