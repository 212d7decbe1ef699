using System;
using System.Collections.Generic;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// The process-wide entry point of the library, reached through
    /// <see cref="ContextFactory.Instance"/>. Call Init before creating contexts and Cleanup
    /// once for each Init.
    /// </summary>
    public interface IContextFactory
    {
        void Init(ContextFactoryProperties props);

        void SetLogLevel(SolLogLevel logLevel);

        IVersion GetVersion();

        void Cleanup();

        IList<IContext> Contexts { get; }

        IContext CreateContext(ContextProperties contextProperties, EventHandler<ContextEventArgs> contextEventHandler);

        ITopic CreateTopic(string name);

        ITopic CreateTopic(string name, bool receiveAllDeliverToOne);

        ITopic CreateTopic(TopicProperties properties);

        IXpe CreateXpe(XpeProperties xpeProperties);

        IQueue CreateQueue(string name);

        IQueue CreateQueue(string name, string virtualRouterName);

        IMessage CreateMessage();

        IReplicationGroupMessageId CreateReplicationGroupMessageId(string rmidString);

        IClientName CreateClientName(string clientName);

        [Obsolete("Use CreateDurableTopicEndpointEx(...) instead")]
        IDurableTopicEndpoint CreateDurableTopicEndpoint(string name);

        ITopicEndpoint CreateDurableTopicEndpointEx(string name);

        ISubscriberEndpoint CreateSubscriberEndpoint(ISession associatedSession);

        SDKErrorInfo GetLastSDKErrorInfo();

        long GetMessageLevelStat(MessageLevelStatistic stat);

        long GetQuantaLevelStat(QuantaLevelStatistic stat, int quantaIndex);

        /// <summary>
        /// Called by a context when it is disposed, to leave <see cref="Contexts"/>. Returns false
        /// when the context was not in the list.
        /// </summary>
        bool ReleaseDisposedContext(IContext ctx);
    }
}
