using System;

namespace BrireRen.Talvovio.Messaging.Cache
{
    /// <summary>
    /// A cache session of a session (<see cref="ISession.CreateCacheSession"/>): it asks the cache
    /// for the messages kept for a topic. Requests given an event handler report their outcome to
    /// it, with this cache session as sender.
    /// </summary>
    public interface ICacheSession : IDisposable
    {
        ISession GetSession();

        ReturnCode SendCacheRequest(long requestId, ITopic topic, bool subscribe,
                                    CacheLiveDataAction liveDataAction);

        ReturnCode SendCacheRequest(long requestId, ITopic topic, bool subscribe,
                                    CacheLiveDataAction liveDataAction,
                                    long startSeqNumber, long endSeqNumber);

        ReturnCode SendCacheRequest(long requestId, ITopic topic, bool subscribe,
                                    CacheLiveDataAction liveDataAction,
                                    EventHandler<CacheRequestEventArgs> cacheRequestEventHandler);

        ReturnCode SendCacheRequest(long requestId, ITopic topic, bool subscribe,
                                    CacheLiveDataAction liveDataAction,
                                    EventHandler<CacheRequestEventArgs> cacheRequestEventHandler,
                                    long startSeqNumber, long endSeqNumber);

        ReturnCode CancelCacheRequests();
    }
}
