/*
 * Invalid is -1, and Live, Cached and Suspect run from 0 to 2.
 */
namespace BrireRen.Talvovio.Messaging
{
    public enum MessageCacheStatus
    {
        Invalid = -1,
        Live = 0,
        Cached,
        Suspect
    }
}
