/*
 * Sets the detail level for IMessage.Dump: Brief is 0 and Full is 1.
 */
namespace BrireRen.Talvovio.Messaging
{
    public enum MessageDump
    {
        Brief = 0,
        Full = 1
    }
}
