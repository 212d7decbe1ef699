namespace BrireRen.Talvovio.Messaging.Cache
{
    /// <summary>
    /// The event a cache request reports (<see cref="CacheRequestEventArgs.RequestEvent"/>); its
    /// ReturnCode and SubCode tell how the request ended.
    /// </summary>
    public enum CacheRequestEvent
    {
        RequestCompletedNotice = 0
    }
}
