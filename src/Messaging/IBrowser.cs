/*
 * Disposable cursor over IMessage items, read with a timeout or with no wait, and removed by
 * message or by ADMessageId.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    public interface IBrowser : IDisposable
    {
        bool HasMore();
        IMessage GetNext();
        IMessage GetNext(int timeout);
        IMessage GetNextNoWait();
        void Remove(IMessage msg);
        void Remove(long ADMessageId);
    }
}
