/*
 * Disposable named transacted session that creates flows, sends messages and ends work with Commit
 * or Rollback, each returning a ReturnCode. Its two CreateFlow overloads match the parameter lists
 * of ISession's, and IFlow.GetTransactedSession returns this interface type.
 */
using System;
using BrireRen.Talvovio.Messaging;

namespace BrireRen.Talvovio.Messaging
{
    public interface ITransactedSession : IDisposable
    {
        string SessionName { get; }

        IFlow CreateFlow(FlowProperties flowProperties,
                         IEndpoint endpoint,
                         ISubscription subscription,
                         EventHandler<MessageEventArgs> messageEventHandler,
                         EventHandler<FlowEventArgs> flowEventHandler,
                         EndpointProperties endpointProperties);

        IFlow CreateFlow(FlowProperties flowProperties,
                         IEndpoint endpoint,
                         ISubscription subscription,
                         EventHandler<MessageEventArgs> messageEventHandler,
                         EventHandler<FlowEventArgs> flowEventHandler);

        ReturnCode Rollback();
        ReturnCode Commit();
        ReturnCode Send(IMessage message);
    }
}
