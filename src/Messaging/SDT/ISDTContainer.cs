using System;

namespace BrireRen.Talvovio.Messaging.SDT
{
    /// <summary>
    /// A structured data container (map or stream) with a read cursor. Close it when done.
    /// </summary>
    public interface ISDTContainer : IDisposable
    {
        bool HasNext();

        void Close();

        void Rewind();
    }
}
