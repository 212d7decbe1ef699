using System;

namespace BrireRen.Talvovio.Utils.Types
{
    /// <summary>
    /// An object backed by a native handle, which it hands to native calls.
    /// </summary>
    internal interface IUnmanagedResource
    {
        IntPtr GetUnmanagedHandle();
    }
}
