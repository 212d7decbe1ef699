/*
 * Session events valued 0 to 6, then 8 to 20; the explicit AssuredDeliveryDown = 8 skips the value
 * 7.
 */
namespace BrireRen.Talvovio.Messaging
{
    public enum SessionEvent
    {
        UpNotice,
        DownError,
        ConnectFailedError,
        RejectedMessageError,
        SubscriptionError,
        MessageTooBigError,
        Acknowledgement,
        AssuredDeliveryDown = 8,
        TEUnsubscribeError,
        /// <summary>
        /// Each obsolete DTE alias repeats the value of the TE member before it (9 and 10), and the
        /// following members continue from 10, so CanSend is 11.
        /// </summary>
        [System.Obsolete("TEUnsubscribeError replaces it", false)]
        DTEUnsubscribeError = 9,
        TEUnsubscribeOk,
        [System.Obsolete("TEUnsubscribeOk replaces it", false)]
        DTEUnsubscribeOk = 10,
        CanSend,
        Reconnecting,
        Reconnected,
        ProvisionError,
        ProvisionOk,
        SubscriptionOk,
        VirtualRouterNameChanged,
        ModifyPropertyOk,
        ModifyPropertyFail,
        RepublishUnackedMessages,
    }
}
