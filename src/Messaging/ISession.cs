/*
 * Disposable session that sends messages, manages subscriptions and endpoints, and creates flows,
 * browsers, cache sessions, transacted sessions and temporary destinations. Because it extends
 * IMessageDispatcher, it has three Subscribe overloads: by subscription with a confirm flag, by
 * endpoint with flags and a correlation key, and by dispatch target.
 */
using System;
using System.Collections.Generic;
using BrireRen.Talvovio.Messaging.Cache;

namespace BrireRen.Talvovio.Messaging
{
    public interface ISession : IDisposable, IStatsAccessible, IMessageDispatcher
    {
        ReturnCode Connect();
        ReturnCode Disconnect();
        ReturnCode Send(IMessage message);
        /// <summary>
        /// Covers messages[offset] through messages[offset + length - 1]; for example, offset 2
        /// with length 3 covers indices 2, 3 and 4, and messagesSent reports how many of them were
        /// sent.
        /// </summary>
        ReturnCode Send(IMessage[] messages, int offset, int length, out int messagesSent);
        /// <summary>
        /// The reply comes back through the out parameter, and the timeout is in milliseconds.
        /// </summary>
        ReturnCode SendRequest(IMessage requestMessage, out IMessage replyMessage,
                               int timeoutInMsecs);
        ReturnCode SendReply(IMessage messageToReplyTo, IMessage replyMessage);
        ReturnCode Subscribe(ISubscription subscription, bool waitForConfirm);

        ReturnCode Subscribe(IEndpoint endpoint, ISubscription subscription, int subscribeFlags,object correlationKey);
        ReturnCode Unsubscribe(ISubscription subscription, bool waitForConfirm);
        ReturnCode Unsubscribe(IEndpoint endpoint, ISubscription subscription, int subscribeFlags, object correlationKey);
        IMessage CreateMessage();

        IFlow CreateFlow(FlowProperties flowProperties, IEndpoint endPoint, ISubscription subscription,
                         EventHandler<MessageEventArgs> messageEventHandler,
                         EventHandler<FlowEventArgs>  flowEventHandler);
        /// <summary>
        /// Same as the overload above, with added EndpointProperties for the endpoint.
        /// </summary>
        IFlow CreateFlow(FlowProperties flowProperties, IEndpoint endPoint, ISubscription subscription,
                         EventHandler<MessageEventArgs> messageEventHandler,
                         EventHandler<FlowEventArgs>  flowEventHandler,
                         EndpointProperties endPointProperties);


        /// <summary>
        /// Marked obsolete with the error flag set to false, so old callers still compile, with a
        /// warning that points to the object-key overload below.
        /// </summary>
        [Obsolete("Use Unsubscribe(ITopicEndpoint,object) instead ", false)]
        ReturnCode Unsubscribe(ITopicEndpoint dte, int correlationId);

        ReturnCode Unsubscribe(ITopicEndpoint dte, object correlationKey);
        [Obsolete("Use ModifyProperty(SessionProperties.PROPERTY, object) instead ", false)]
        ReturnCode SetClientDescription(string clientDescription);

        SessionProperties Properties { get; }
        /// <summary>
        /// Reads one setting by its SessionProperties.PROPERTY key; ModifyProperty changes a
        /// setting and returns a ReturnCode.
        /// </summary>
        object GetProperty(SessionProperties.PROPERTY sessionProperty);
        ReturnCode ModifyProperty(SessionProperties.PROPERTY sessionProperty, object value);
        ReturnCode ModifyClientInfo(SessionProperties.PROPERTY sessionProperty,
                                    object value,
                                    int flags,
                                    object correlationKey);

        IList<IFlow> Flows { get; }

        ReturnCode ValidateTopic(string topicName);

        /// <summary>
        /// Any CacheSessionProperties instance passed here has already gone through its setter,
        /// which rejects timeouts under 3000 ms.
        /// </summary>
        ICacheSession CreateCacheSession(CacheSessionProperties cacheSessionProperties);
        IContext GetContext();

        ICapability GetCapability(CapabilityType capabilityType);

        bool IsCapable(CapabilityType capabilityType);

        /// <summary>
        /// Creates temporary topics and queues; the queue and the non-durable topic endpoint each
        /// have overloads with and without a name.
        /// </summary>
        ITopic CreateTemporaryTopic();

        IQueue CreateTemporaryQueue();

        IQueue CreateTemporaryQueue(string name);

        ITopicEndpoint CreateNonDurableTopicEndpoint();
        ITopicEndpoint CreateNonDurableTopicEndpoint(string name);
        /// <summary>
        /// Provision and Deprovision take the same flags and correlation key parameters as the
        /// endpoint Subscribe overload.
        /// </summary>
        ReturnCode Provision(IEndpoint endpoint, EndpointProperties props, int flags,
                             object correlationKey);

        ReturnCode Deprovision(IEndpoint endpoint, int flags, object correlationKey);

        IBrowser CreateBrowser(IEndpoint endpointToBrowse, BrowserProperties browserProperties);

        ITransactedSession CreateTransactedSession(TransactedSessionProperties props);
    }
}
