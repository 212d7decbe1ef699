/*
 * Disposable consumer flow that also exposes statistics and dispatch-target subscriptions. It
 * offers start, stop, acknowledgement and settlement by ADMessageId, a timed ReceiveMsg, and
 * accessors for its owning objects.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    public interface IFlow : IDisposable, IStatsAccessible, IMessageDispatcher
    {
        FlowProperties Properties { get; }
        ReturnCode Start();
        ReturnCode Stop();
        ReturnCode Ack(long ADMessageId);
        ReturnCode Settle(long ADMessageId, MessageOutcome outcome);
        ISession GetSession();
        IEndpoint GetEndpoint();
        ISubscription GetSubscription();
        IDestination GetDestination();
        ITransactedSession GetTransactedSession();
        IMessage ReceiveMsg(int timeout);
    }
}
