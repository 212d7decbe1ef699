namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Only TALVOVIO_FAIL is negative. Positive codes such as TALVOVIO_WOULD_BLOCK are not
    /// TALVOVIO_OK.
    /// </summary>
    public enum ReturnCode
    {
        TALVOVIO_OK = 0,
        TALVOVIO_WOULD_BLOCK = 1,
        TALVOVIO_IN_PROGRESS = 2,
        TALVOVIO_NOT_READY = 3,
        TALVOVIO_EOS = 4,
        TALVOVIO_NOT_FOUND = 5,
        TALVOVIO_NOEVENT = 6,
        TALVOVIO_INCOMPLETE = 7,
        TALVOVIO_ROLLBACK = 8,
        TALVOVIO_FAIL = -1
    };



}
