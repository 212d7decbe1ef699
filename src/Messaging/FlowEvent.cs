/*
 * Nine flow events, valued 0 to 8 in declaration order, none explicitly numbered.
 */
namespace BrireRen.Talvovio.Messaging
{
    public enum FlowEvent
    {
        UpNotice,
        DownError,
        BindFailedError,
        RejectedMessageError,
        ParentSessionDown,
        FlowActive,
        FlowInactive,
        Reconnecting,
        Reconnected
    }
}
