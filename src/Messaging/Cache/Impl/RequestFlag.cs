namespace BrireRen.Talvovio.Messaging.Cache.Impl
{
    /// <summary>
    /// Bits of a native cache request. NO_SUBSCRIBE and RETURN_EVERYTHING are OR-ed into the flags
    /// argument together with the CacheLiveDataAction bits, so they must not overlap those;
    /// RETURN_TO_ALL_DELIVER_TO_ONE goes into the separate flags2 argument.
    /// </summary>
    internal enum RequestFlag : uint
    {
        NO_SUBSCRIBE = 0x01,
        RETURN_EVERYTHING = 0x10,
        RETURN_TO_ALL_DELIVER_TO_ONE = 0x20
    }
}
