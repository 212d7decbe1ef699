/*
 * Settlement outcomes for IFlow.Settle; the value 1 is not assigned.
 */
namespace BrireRen.Talvovio.Messaging
{
    public enum MessageOutcome
    {
        Accepted = 0,
        Failed = 2,
        Rejected = 3
    }
}
