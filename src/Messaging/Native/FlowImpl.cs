/*
 * Wraps a native flow. The constructor turns the endpoint, subscription and properties into one
 * marshalled property list, creates the flow through the session or the transacted session, and
 * registers the callbacks native code invokes for messages, flow events and dispatch-target
 * teardown. Members that use the native handle check it first and pass native return codes to
 * guard helpers. Dispatch targets are added and removed through the session's shared helper,
 * working on this flow's list under this flow's lock. Dispose frees the native flow and
 * unregisters from its owners; the finalizer only frees the native flow.
 */
using System;
using System.Collections.Generic;
using BrireRen.Talvovio.Messaging.Native.Interop;
using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
    /// <summary>
    /// Owns one native flow bound to an endpoint, created on a session or on one of its transacted
    /// sessions. The handle being zero marks the instance as disposed.
    /// </summary>
    internal sealed class FlowImpl : IFlow
    {
        private IntPtr m_opaque = IntPtr.Zero;
        private readonly SessionImpl m_session;
        private readonly TransactedSessionImpl m_transactedSession;
        private readonly FlowProperties m_props;
        private readonly IEndpoint m_endpoint;
        private readonly ISubscription m_subscription;
        private readonly EventHandler<MessageEventArgs> m_messageHandler;
        private readonly EventHandler<FlowEventArgs> m_flowEventHandler;

        // Native calls these for as long as the flow exists, so they are kept in fields.
        private FlowTopicDispatchDestroyCallback m_dispatchDestroyCallback;
        private Flow_CreateFuncInfoV2 m_funcInfo;

        private readonly object m_lock = new object();
        // Subscribed dispatch targets hold the delegates native dispatches to.
        private readonly List<DispatchTargetImpl> m_dispatchTargets = new List<DispatchTargetImpl>();

        private static readonly ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(FlowImpl));

        /// <summary>
        /// The bind target (endpoint kind, name, durability and, for a topic endpoint, its topic)
        /// and, for a non-durable endpoint, the endpoint properties go with the flow properties
        /// into one property list. Without a message handler the flow is read with ReceiveMsg.
        /// </summary>
        internal FlowImpl(SessionImpl session, TransactedSessionImpl transactedSession, FlowProperties flowProperties, IEndpoint endpoint, ISubscription subscription, EventHandler<MessageEventArgs> messageEventHandler, EventHandler<FlowEventArgs> flowEventHandler, EndpointProperties endpointProperties)
        {
            // Only session, flowProperties and endpoint are checked here; transactedSession,
            // subscription and both handlers may be null.
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            if (flowProperties == null)
            {
                throw new ArgumentNullException("flowProperties");
            }
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }
            m_session = session;
            m_transactedSession = transactedSession;
            m_endpoint = endpoint;
            m_subscription = subscription;
            m_messageHandler = messageEventHandler;
            m_flowEventHandler = flowEventHandler;

            // Works on a copy, so the bind fields set below do not change the caller's
            // FlowProperties.
            m_props = (FlowProperties)flowProperties.Clone();
            // The endpoint kind chooses the bind entity; IQueue is tested first, so anything that
            // is also a topic endpoint binds as a queue.
            if (endpoint is IQueue)
            {
                m_props.BindEntity = FlowProperties.BIND_ENTITY.TALVOVIO_FLOW_PROP_BIND_ENTITY_QUEUE;
            }
            else if (endpoint is ITopicEndpoint)
            {
                // A topic endpoint binds with a topic name, so any other subscription, including
                // an IXpe or null, is rejected.
                ITopic topic = subscription as ITopic;
                if (topic == null)
                {
                    throw new ArgumentOutOfRangeException("subscription", "A topic endpoint flow needs a topic subscription");
                }
                m_props.BindEntity = FlowProperties.BIND_ENTITY.TALVOVIO_FLOW_PROP_BIND_ENTITY_TE;
                m_props.TopicName = topic.Name;
            }
            else if (endpoint is ISubscriberEndpoint)
            {
                m_props.BindEntity = FlowProperties.BIND_ENTITY.TALVOVIO_FLOW_PROP_BIND_ENTITY_SUB;
                // For a subscriber endpoint a topic is optional; without one, TopicName stays as
                // it was in the copied properties.
                if (subscription is ITopic)
                {
                    m_props.TopicName = ((ITopic)subscription).Name;
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("endpoint", "endpoint must be a queue, a topic endpoint or a subscriber endpoint");
            }
            // Bind name and durability come from the endpoint itself; for example, a QueueImpl
            // created durable sets BindEntityDurable to true.
            m_props.BindName = endpoint.Name;
            m_props.BindEntityDurable = endpoint.Durable;
            // Endpoint properties are copied only for a non-durable endpoint; for a durable one
            // they are ignored even when given.
            if (endpointProperties != null && !endpoint.Durable)
            {
                m_props.MaxMsgSize = endpointProperties.MaxMsgSize;
                m_props.Quota = endpointProperties.Quota;
                m_props.AccessType = endpointProperties.AccessType;
                m_props.Permission = endpointProperties.Permission;
                m_props.RespectsMsgTTL = endpointProperties.RespectsMsgTTL;
                m_props.DiscardBehavior = endpointProperties.DiscardBehavior;
                m_props.MaxMsgRedelivery = endpointProperties.MaxMsgRedelivery;
            }

            m_dispatchDestroyCallback = DispatchDestroyCallbackFunc;
            // Left null when there is no message handler, so native gets no receive callback for
            // this flow.
            m_funcInfo.rxMsgCallback = (messageEventHandler != null) ? RxMsgCallbackFunc : null;
            m_funcInfo.eventCallback = EventCallbackFunc;

            // The marshalled strings are disposed after the create call returns, whether it
            // succeeds or throws.
            using (UnManagedStrings strings = CustomMarshaller.DoMarshal(m_props))
            {
                // A flow of a transacted session is created on that session's handle, otherwise on
                // the plain session's handle; both calls fill m_opaque and pass the size of
                // m_funcInfo.
                ReturnCode rc = (transactedSession == null)
                    ? MAdapter.MFlowCreate(session.GetUnmanagedHandle(), strings.MarshalledData, out m_opaque, ref m_funcInfo, (uint)CustomMarshaller.SizeOf(m_funcInfo))
                    : MAdapter.MTransactedSessionCreateFlow(transactedSession.GetUnmanagedHandle(), strings.MarshalledData, out m_opaque, ref m_funcInfo, (uint)CustomMarshaller.SizeOf(m_funcInfo));
                // Checked before the registration below, which needs the new handle.
                Utilities.GuardAgainstFailOrNotReady(rc, "Failed to create a flow instance", true, logger);
            }
            // Once registered, native teardown of the flow's dispatch targets empties
            // m_dispatchTargets through DispatchDestroyCallbackFunc.
            Utilities.GuardAgainstNotOk(MAdapter.MFlowRegisterForDispatchTargetDestroy(m_opaque, ref m_dispatchDestroyCallback),
                                        "Failed to register for dispatch destroy", true, logger);
        }

        internal bool _IsDisposed()
        {
            // A zero handle means the flow was never created or is already destroyed; members that
            // use the handle check this through CheckDisposed.
            return m_opaque == IntPtr.Zero;
        }

        #region IFlow Members

        /// <summary>
        /// The properties the flow was created with, with each value native holds read back in
        /// their place.
        /// </summary>
        public FlowProperties Properties
        {
            get
            {
                CheckDisposed("IFlow.Properties");
                // Builds on a copy. For each stored property whose name parses as a CSDKPROPERTY
                // and which native returns with OK, the converted native value replaces the stored
                // one. A name that does not parse, a failed read or a null conversion keeps the
                // stored value.
                FlowProperties props = (FlowProperties)m_props.Clone();
                foreach (string name in props.GetPropertyNames())
                {
                    FlowProperties.CSDKPROPERTY property;
                    string value;
                    if (Enum.TryParse(name, out property)
                        && MAdapter.MFlowGetProperty(m_opaque, name, out value) == ReturnCode.TALVOVIO_OK)
                    {
                        object converted = MAdapter.FlowInternalPropertyToObject(property, value);
                        if (converted != null)
                        {
                            props.SetPropertyValue(name, converted);
                        }
                    }
                }
                return props;
            }
        }

        public ReturnCode Start()
        {
            CheckDisposed("IFlow.Start");
            ReturnCode rc = MAdapter.MFlowStart(m_opaque);
            Utilities.GuardAgainstFail(rc, "Failed to start flow", true, logger);
            return rc;
        }

        public ReturnCode Stop()
        {
            CheckDisposed("IFlow.Stop");
            ReturnCode rc = MAdapter.MFlowStop(m_opaque);
            Utilities.GuardAgainstFail(rc, "Failed to stop flow", true, logger);
            return rc;
        }

        public ReturnCode Ack(long ADMessageId)
        {
            CheckDisposed("IFlow.Ack");
            // Acknowledges one message by its id; the code goes to the guard helper and is then
            // returned.
            ReturnCode rc = MAdapter.MFlowSendMessageAck(m_opaque, ADMessageId);
            Utilities.GuardAgainstFail(rc, "Failed to acknowledge message", true, logger);
            return rc;
        }

        public ReturnCode Settle(long ADMessageId, MessageOutcome outcome)
        {
            CheckDisposed("IFlow.Settle");
            ReturnCode rc = MAdapter.MFlowSettleMsg(m_opaque, ADMessageId, outcome);
            Utilities.GuardAgainstFail(rc, "Failed to settle message", true, logger);
            return rc;
        }

        public ISession GetSession()
        {
            return m_session;
        }

        public IEndpoint GetEndpoint()
        {
            return m_endpoint;
        }

        public ISubscription GetSubscription()
        {
            return m_subscription;
        }

        /// <summary>
        /// Where the flow's messages come from: the queue, or else the topic of the subscription.
        /// </summary>
        public IDestination GetDestination()
        {
            // A queue is itself a destination; for other endpoints the subscription is used if it
            // is a destination, and the result is null when neither is.
            return (m_endpoint as IDestination) ?? (m_subscription as IDestination);
        }

        public ITransactedSession GetTransactedSession()
        {
            return m_transactedSession;
        }

        /// <summary>
        /// Returns null when no message came within the timeout.
        /// </summary>
        public IMessage ReceiveMsg(int timeout)
        {
            CheckDisposed("IFlow.ReceiveMsg");
            IntPtr msg;
            ReturnCode rc = MAdapter.MFlowReceiveMsg(m_opaque, out msg, timeout);
            Utilities.GuardAgainstFailOrNotReady(rc, "Failed to receive message", true, logger);
            // The message is handed over by native and freed by its Dispose or finalizer.
            return (rc == ReturnCode.TALVOVIO_OK && msg != IntPtr.Zero) ? new BasicMessageImpl(msg) : null;
        }

        #endregion

        #region IStatsAccessible Members

        public ReturnCode ClearStats()
        {
            CheckDisposed("IFlow.ClearStats");
            ReturnCode rc = MAdapter.MFlowClearStats(m_opaque);
            Utilities.GuardAgainstNotOk(rc, "Failed to clear flow statistics", true, logger);
            return rc;
        }

        /// <summary>
        /// A flow only receives, so native keeps no transmit counters for it: the dictionary is
        /// empty.
        /// </summary>
        public IDictionary<Stats_Tx, long> GetTxStats()
        {
            CheckDisposed("IFlow.GetTxStats");
            // A new empty dictionary is built on each call, so callers can change it freely.
            return new Dictionary<Stats_Tx, long>();
        }

        public IDictionary<Stats_Rx, long> GetRxStats()
        {
            CheckDisposed("IFlow.GetRxStats");
            UInt64[] stats;
            Utilities.GuardAgainstNotOk(MAdapter.MFlowGetRxStats(m_opaque, out stats), "Failed to get flow Rx statistics", true, logger);
            // Converts the raw native counters into a dictionary keyed by Stats_Rx with the
            // session's shared helper.
            return SessionImpl.ToStatsDictionary<Stats_Rx>(stats);
        }

        #endregion

        #region IMessageDispatcher Members

        public IDispatchTarget CreateDispatchTarget(ISubscription subscription, EventHandler<MessageEventArgs> messageCallback)
        {
            // Both arguments are required; the target is built without the native handle, so this
            // does not check for disposal.
            Utilities.GuardAgainstNullArgument(subscription, "subscription");
            Utilities.GuardAgainstNullArgument(messageCallback, "messageCallback");
            return new DispatchTargetImpl(subscription, messageCallback);
        }

        public ReturnCode Subscribe(IDispatchTarget dispatchTarget, int flags, object correlationKey)
        {
            return DispatchTargetSubscription(dispatchTarget, flags, correlationKey, true);
        }

        public ReturnCode Unsubscribe(IDispatchTarget dispatchTarget, int flags, object correlationKey)
        {
            return DispatchTargetSubscription(dispatchTarget, flags, correlationKey, false);
        }

        /// <summary>
        /// The correlation key is kept by the session, whose event callback reports the outcome.
        /// </summary>
        private ReturnCode DispatchTargetSubscription(IDispatchTarget dispatchTarget, int flags, object correlationKey, bool add)
        {
            CheckDisposed(add ? "IFlow.Subscribe" : "IFlow.Unsubscribe");
            // The session's helper keeps m_dispatchTargets up to date under m_lock and calls the
            // lambda for the native step with the target, name and id it supplies.
            return m_session.DispatchTargetSubscription(dispatchTarget, correlationKey, add, m_dispatchTargets, m_lock, logger, (target, name, id) =>
            {
                // Copied into a local because the native call takes it by ref.
                Flow_rxMsgDispatchFuncInfo funcInfo = target.GetFlowCallbackFuncInfo();
                // add, captured from the outer call, picks subscribe or unsubscribe; flags are
                // cast to uint, so -1 becomes 0xFFFFFFFF.
                return add
                    ? MAdapter.MFlowTopicSubscribeWithDispatch(m_opaque, (uint)flags, name, ref funcInfo, id)
                    : MAdapter.MFlowTopicUnsubscribeWithDispatch(m_opaque, (uint)flags, name, ref funcInfo, id);
            });
        }

        #endregion

        #region Native callbacks

        private RxMsgCallbackReturnCode RxMsgCallbackFunc(IntPtr opaqueFlow, IntPtr opaqueMsg, IntPtr user)
        {
            // Registered only when m_messageHandler is not null; Deliver gets this flow as sender,
            // along with the handler, the native message and the log text.
            return DispatchTargetImpl.Deliver(this, m_messageHandler, opaqueMsg, user, logger,
                                              "Client application threw an exception in flow message handler ");
        }

        private void EventCallbackFunc(IntPtr opaqueFlow, ref Flow_EventCallbackInfo eventInfo, IntPtr user)
        {
            // Without a handler, native events for this flow are dropped.
            if (m_flowEventHandler == null)
            {
                return;
            }
            try
            {
                m_flowEventHandler(this, new FlowEventArgs(eventInfo.ResponseCode, Utilities.PtrToStringUTF8(eventInfo.Info), eventInfo.FlowEvent, null));
            }
            catch (Exception ex)
            {
                // Logged and swallowed so the exception does not go back into the native caller.
                if (logger.IsWarnEnabled)
                {
                    logger.WarnException("Client application threw an exception in flow event handler ", ex);
                }
            }
        }

        private void DispatchDestroyCallbackFunc(IntPtr opaqueFlow)
        {
            // Takes the same lock the subscription helper is given, so clearing cannot interleave
            // with an add or a remove.
            lock (m_lock)
            {
                m_dispatchTargets.Clear();
            }
        }

        #endregion

        #region Cleanup

        private void CheckDisposed(string operation)
        {
            Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), operation, logger);
        }

        private ReturnCode FreeUnmanaged()
        {
            // A zero handle needs no native call and counts as success.
            if (m_opaque != IntPtr.Zero)
            {
                // Passed by ref so the native destroy can clear the handle, which is what marks
                // this flow disposed.
                return MAdapter.MFlowDestroy(ref m_opaque);
            }
            return ReturnCode.TALVOVIO_OK;
        }

        /// <summary>
        /// Only the disposing path unregisters from the session and the transacted session; the
        /// finalizer path frees just the native flow.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Repeated calls return here once the handle is zero.
            if (_IsDisposed())
            {
                return;
            }
            try
            {
                ReturnCode rc = FreeUnmanaged();
                // The session objects are touched only when disposing, because during finalization
                // they may already have been finalized.
                if (disposing)
                {
                    m_session.ReleaseDisposedFlow(this);
                    if (m_transactedSession != null)
                    {
                        m_transactedSession.ReleaseDisposedFlow(this);
                    }
                }
                Utilities.GuardAgainstInconsistentState(logger, m_opaque, rc, "flow");
            }
            catch (Exception ex)
            {
                // Failures are logged rather than thrown, so neither Dispose nor the finalizer
                // throws from this point.
                if (logger.IsCriticalEnabled)
                {
                    logger.CriticalException("Failed to free flow", ex);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The native flow is already freed, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        ~FlowImpl()
        {
            Dispose(false);
        }

        #endregion
    }
}
