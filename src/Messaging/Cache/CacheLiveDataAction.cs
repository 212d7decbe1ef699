namespace BrireRen.Talvovio.Messaging.Cache
{
    /// <summary>
    /// What happens to live messages of the requested topic that arrive while a cache request is
    /// outstanding. The value is OR-ed into the native request flags, beside RequestFlag's bits
    /// (NO_SUBSCRIBE is 0x01), so each member is its own bit.
    /// </summary>
    public enum CacheLiveDataAction
    {
        /// <summary>A live message completes the request; the cached messages are not delivered.</summary>
        Fulfill = 0x02,
        /// <summary>Live messages are held back and delivered after the cached ones.</summary>
        Queue = 0x04,
        /// <summary>Live messages are delivered as they arrive, alongside the cached ones.</summary>
        FlowThru = 0x08
    }
}
