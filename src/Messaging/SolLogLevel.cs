/*
 * Log levels run from Emergency at 0 to Debug at 7.
 */
namespace BrireRen.Talvovio.Messaging
{
    public enum SolLogLevel
    {
        Emergency = 0,
        Alert = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Info = 6,
        Debug = 7
    }
}
