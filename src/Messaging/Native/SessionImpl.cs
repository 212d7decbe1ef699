/*
 * Wraps one native session and the objects made on it. The constructor validates and clones the
 * caller's properties, marshals them and the TLS material into unmanaged memory, creates the
 * native session with managed receive and event callbacks, frees that memory, and then registers
 * for the dispatch-target destroy notice. Each operation checks the handle, turns managed
 * arguments into handles or UTF-8 pointers, calls MAdapter and passes the return code to a
 * Utilities guard. Asynchronous requests register a correlation key whose uint id travels to
 * native as a pointer and comes back in a session event. Guaranteed sends get a MessageManager
 * tag, which Acknowledgement and RejectedMessageError events bring back. Child objects sit in
 * lists under m_lock and are disposed before the native session is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BrireRen.Talvovio.Messaging.Cache;
using BrireRen.Talvovio.Messaging.Impl;
using BrireRen.Talvovio.Messaging.Native.Interop;
using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
    /// <summary>
    /// Owns one native session handle and what is created on it: flows, browsers, cache and
    /// transacted sessions and subscribed dispatch targets. The handle being zero marks the
    /// instance as disposed.
    /// </summary>
    internal sealed class SessionImpl : ISession
    {
        /// <summary>
        /// Correlation ids wrap here. Events hand them back as a pointer that is read as an int,
        /// so they must stay within the positive int range.
        /// </summary>
        internal const uint MAX_DTE_UNSUBSCRIBE_CORRELATION_ID = 0x7FFFFFFF;

        /// <summary>
        /// Value of MarshalledSecureSessionTLSInfo.PKeyType when PKeyBuffer holds a PKCS#8 DER key.
        /// </summary>
        private const int PKEY_TYPE_PKCS8_DER = 1;

        /// <summary>
        /// Subscribe flag (no SubscribeFlag member) for a topic created receive-all-deliver-to-one.
        /// </summary>
        private const int SUBSCRIBE_FLAGS_RX_ALL_DELIVER_TO_ONE = 0x04;

        /// <summary>
        /// Native session handle. It is filled by MSessionCreate and passed by reference to
        /// MSessionDestroy, and _IsDisposed treats zero as disposed.
        /// </summary>
        private IntPtr m_opaque = IntPtr.Zero;
        /// <summary>
        /// Context that created the session. Dispose(true) asks it to drop this session from its
        /// own list.
        /// </summary>
        private readonly ContextImpl m_context;
        /// <summary>
        /// Private clone of the caller's properties. The constructor marshals it; the setters and
        /// UpdateReadOnlyProperties update it; Properties hands out clones, so callers never hold
        /// this instance.
        /// </summary>
        private readonly SessionProperties m_sessionProps;
        /// <summary>
        /// Handler that RxMsgCallbackFunc passes to DispatchTargetImpl.Deliver together with each
        /// native message.
        /// </summary>
        private readonly EventHandler<MessageEventArgs> m_messageHandler;
        /// <summary>
        /// May be null. EventCallbackFunc then still resolves correlation keys, releases tags and
        /// refreshes properties, but raises nothing.
        /// </summary>
        private readonly EventHandler<SessionEventArgs> m_sessionEventHandler;
        /// <summary>
        /// Null unless CreateSessionImpl was given a hook. DispatchDestroyCallbackFunc runs it
        /// after clearing m_dispatchTargets.
        /// </summary>
        private readonly Action m_topicDispatchDestroyHook;

        // Native calls these for as long as the session exists, so they are kept in fields.
        private SessionTopicDispatchDestroyCallback m_dispatchDestroyCallback;
        /// <summary>
        /// Passed by reference to MSessionCreate, together with its marshalled size from
        /// CustomMarshaller.SizeOf.
        /// </summary>
        private Session_CreateFuncInfoV2 m_funcInfo;

        /// <summary>
        /// Maps uint ids to caller correlation keys for requests whose result arrives as a session
        /// event. Ids are registered by RegisterCorrelation and released either by
        /// EventCallbackFunc or by ReleaseCorrelationIfDone.
        /// </summary>
        private readonly CorrelationKeyHelper m_correlationKeyHelper = new CorrelationKeyHelper();
        /// <summary>
        /// Tags guaranteed messages sent with a correlation key. Send releases a tag the native
        /// call did not take, and EventCallbackFunc releases one once its event arrives.
        /// </summary>
        private readonly MessageManager m_messageManager = new MessageManager();

        /// <summary>
        /// Guards all five lists below. Flows and FreeAggregates copy a list under it and then work
        /// on the copy outside it.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Flows made by CreateFlow; ReleaseDisposedFlow removes one, and FreeAggregates disposes
        /// those left.
        /// </summary>
        private readonly List<IFlow> m_flows = new List<IFlow>();
        private readonly List<BrowserImpl> m_browsers = new List<BrowserImpl>();
        private readonly List<CacheSessionImpl> m_cacheSessions = new List<CacheSessionImpl>();
        private readonly List<TransactedSessionImpl> m_transactedSessions = new List<TransactedSessionImpl>();
        // Subscribed dispatch targets hold the delegates native dispatches to.
        private readonly List<DispatchTargetImpl> m_dispatchTargets = new List<DispatchTargetImpl>();

        /// <summary>
        /// Localized strings; Connect reads its disposed-session message from here.
        /// </summary>
        private static readonly DefaultResourceManager resources = new DefaultResourceManager();
        private static readonly ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(SessionImpl));

        /// <summary>
        /// Public entry point with no dispatch destroy hook.
        /// </summary>
        internal SessionImpl(ContextImpl context, SessionProperties props, EventHandler<MessageEventArgs> messageEventHandler, EventHandler<SessionEventArgs> sessionEventHandler)
            : this(context, props, messageEventHandler, sessionEventHandler, null)
        {
        }

        /// <summary>
        /// Steps run in this order: argument checks, validation, cloning, callback setup, native
        /// create, TLS buffer release, and destroy-callback registration. A throw at any step
        /// leaves m_opaque as it stood at that point.
        /// </summary>
        private SessionImpl(ContextImpl context, SessionProperties props, EventHandler<MessageEventArgs> messageEventHandler, EventHandler<SessionEventArgs> sessionEventHandler, Action topicDispatchDestroyHook)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (props == null)
            {
                throw new ArgumentNullException("props");
            }
            // Validation runs on the caller's object before anything is allocated, so invalid
            // properties fail before any unmanaged memory or native call.
            props.Validate();
            m_context = context;
            // Cloning means later changes the caller makes to props do not reach this session.
            m_sessionProps = (SessionProperties)props.Clone();
            m_messageHandler = messageEventHandler;
            m_sessionEventHandler = sessionEventHandler;
            m_topicDispatchDestroyHook = topicDispatchDestroyHook;
            // Tag 0 reads as "no tag" in acknowledgement events, so it is never handed out.
            m_messageManager.NextId();

            // The delegate is built once and kept in a field because the registration at the end
            // of the constructor takes it by reference and native keeps calling it.
            m_dispatchDestroyCallback = DispatchDestroyCallbackFunc;
            // Without a message handler no receive callback is given, and native drops the
            // session's messages.
            m_funcInfo.rxMsgCallback = (messageEventHandler != null) ? RxMsgCallbackFunc : null;
            // The event callback is set even without an event handler, because EventCallbackFunc
            // also releases correlation keys and message tags and refreshes read-only properties.
            m_funcInfo.eventCallback = EventCallbackFunc;

            // Every HGlobal buffer MarshalTlsInfo allocates is added here first, so the finally
            // block frees all of them, even when marshalling stops partway.
            List<IntPtr> tlsBuffers = new List<IntPtr>();
            try
            {
                // MarshalTlsInfo sits inside the try, so a failing private key export still lets
                // the finally block free the buffers already allocated.
                MarshalledSecureSessionTLSInfo tlsInfo = MarshalTlsInfo(m_sessionProps, tlsBuffers);
                // Session properties as a zero-terminated array of UTF-8 string pointers. The
                // using block frees them right after MSessionCreate returns.
                using (UnManagedStrings strings = CustomMarshaller.DoMarshal(m_sessionProps))
                {
                    // MSessionCreate fills m_opaque. The property strings and TLS buffers are
                    // released as soon as this call returns, whatever its result.
                    Utilities.GuardAgainstNotOk(MAdapter.MSessionCreate(m_context.GetUnmanagedHandle(), strings.MarshalledData,
                                                    out m_opaque, ref m_funcInfo, (uint)CustomMarshaller.SizeOf(m_funcInfo), ref tlsInfo),
                                                "Failed to create a session instance", true, logger);
                }
            }
            finally
            {
                // Runs on success and on any exception, so each TLS copy is freed exactly once.
                foreach (IntPtr buffer in tlsBuffers)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            // Registration comes after creation because it needs the new handle. The callback is
            // passed by reference from its field.
            Utilities.GuardAgainstNotOk(MAdapter.MSessionRegisterForDispatchTargetDestroy(m_opaque, ref m_dispatchDestroyCallback),
                                        "Failed to register for dispatch destroy", true, logger);
        }

        /// <summary>
        /// Same as the constructor, with a hook that runs with its closure once native has dropped
        /// the session's dispatch targets, when the session is destroyed.
        /// </summary>
        internal static SessionImpl CreateSessionImpl<T>(ContextImpl context, SessionProperties props, EventHandler<MessageEventArgs> messageEventHandler, EventHandler<SessionEventArgs> sessionEventHandler, Action<T> topicDispatchDestroyHook, T closure)
        {
            // Stays null without a hook, and DispatchDestroyCallbackFunc then skips it.
            Action hook = null;
            if (topicDispatchDestroyHook != null)
            {
                // The anonymous delegate captures closure, so Action<T> plus its argument become a
                // plain Action and the instance stores no generic type.
                hook = delegate { topicDispatchDestroyHook(closure); };
            }
            return new SessionImpl(context, props, messageEventHandler, sessionEventHandler, hook);
        }

        /// <summary>
        /// Returns zero once the session has been destroyed.
        /// </summary>
        internal IntPtr GetUnmanagedHandle()
        {
            return m_opaque;
        }

        internal bool _IsDisposed()
        {
            return m_opaque == IntPtr.Zero;
        }

        #region ISession Members

        /// <summary>
        /// Unlike the other members, a disposed session throws ObjectDisposedException directly
        /// here, with a localized message.
        /// </summary>
        public ReturnCode Connect()
        {
            if (_IsDisposed())
            {
                throw new ObjectDisposedException(resources.GetString("session.error.connect.disposed"));
            }
            ReturnCode rc = MAdapter.MSessionConnect(m_opaque);
            // Checked with GuardAgainstFail rather than GuardAgainstNotOk, and rc is returned, so
            // callers can see codes other than OK.
            Utilities.GuardAgainstFail(rc, "Failed to connect session", true, logger);
            // Only an immediate OK refreshes the values native settles at connect time. Otherwise
            // EventCallbackFunc refreshes them when an UpNotice or Reconnected event arrives.
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                UpdateReadOnlyProperties();
            }
            return rc;
        }

        public ReturnCode Disconnect()
        {
            CheckDisposed("ISession.Disconnect");
            ReturnCode rc = MAdapter.MSessionDisconnect(m_opaque);
            Utilities.GuardAgainstFail(rc, "Failed to disconnect session", true, logger);
            return rc;
        }

        /// <summary>
        /// Tags the message before sending, so its Acknowledgement or RejectedMessageError event
        /// can map the tag back to the message's correlation key.
        /// </summary>
        public ReturnCode Send(IMessage message)
        {
            CheckDisposed("ISession.Send");
            Utilities.GuardAgainstNullArgument(message, "message");
            // Only this library's message type is accepted; any other IMessage throws
            // InvalidCastException.
            BasicMessageImpl msg = (BasicMessageImpl)message;
            long tag = TagForAcknowledgement(msg);
            ReturnCode rc = MAdapter.MSessionSend(m_opaque, msg.GetUnmanagedHandle());
            // If the native send did not return OK, the tag is released here; otherwise
            // EventCallbackFunc releases it when the tag comes back in an event.
            if (rc != ReturnCode.TALVOVIO_OK && tag != 0)
            {
                m_messageManager.ReleaseMsg(tag);
            }
            Utilities.GuardAgainstFailOrNotReady(rc, "Failed to send message", true, logger);
            return rc;
        }

        public ReturnCode Send(IMessage[] messages, int offset, int length, out int messagesSent)
        {
            CheckDisposed("ISession.Send");
            Utilities.GuardAgainstNullArgument(messages, "messages");
            // Selects messages[offset] to messages[offset + length - 1]. For example, with 5
            // messages, offset 3 and length 2 pass, while length 3 is refused.
            if (offset < 0 || length < 0 || offset + length > messages.Length)
            {
                throw new ArgumentOutOfRangeException("offset", "offset and length must select a slice of messages");
            }
            // Searches only the selected slice, so nulls outside it are allowed.
            if (Array.IndexOf(messages, null, offset, length) >= 0)
            {
                throw new ArgumentNullException("messages", "messages must not hold null in the slice");
            }
            // handles[i] and tags[i] both belong to messages[offset + i], so a tag can be found by
            // position after the call.
            IntPtr[] handles = new IntPtr[length];
            long[] tags = new long[length];
            for (int i = 0; i < length; i++)
            {
                BasicMessageImpl msg = (BasicMessageImpl)messages[offset + i];
                tags[i] = TagForAcknowledgement(msg);
                handles[i] = msg.GetUnmanagedHandle();
            }
            uint sent = 0;
            // Native reports through sent how many of the handles, counted from the start, it
            // accepted.
            ReturnCode rc = MAdapter.MSessionSendMultiple(m_opaque, handles, length, ref sent);
            messagesSent = (int)sent;
            // Tags of messages that were not sent are released. For example, with length 4 and 3
            // sent, only tags[3] is released, while tags[0] to tags[2] wait for their events; with
            // 0 sent, all are released.
            for (int i = messagesSent; i < length; i++)
            {
                if (tags[i] != 0)
                {
                    m_messageManager.ReleaseMsg(tags[i]);
                }
            }
            Utilities.GuardAgainstFailOrNotReady(rc, "Failed to send messages", true, logger);
            return rc;
        }

        public ReturnCode SendRequest(IMessage requestMessage, out IMessage replyMessage, int timeoutInMsecs)
        {
            CheckDisposed("ISession.SendRequest");
            Utilities.GuardAgainstNullArgument(requestMessage, "requestMessage");
            IntPtr reply;
            // The timeout is cast to uint, so a negative value wraps; for example, -1 becomes
            // 4294967295.
            ReturnCode rc = MAdapter.MSessionSendRequest(m_opaque, ((BasicMessageImpl)requestMessage).GetUnmanagedHandle(), out reply, (uint)timeoutInMsecs);
            // The reply is handed over by native and freed by the message's Dispose or finalizer.
            replyMessage = (rc == ReturnCode.TALVOVIO_OK && reply != IntPtr.Zero) ? new BasicMessageImpl(reply) : null;
            // replyMessage is null for any code other than OK, and also when native gave no reply
            // handle.
            Utilities.GuardAgainstFailOrNotReady(rc, "Failed to send request", true, logger);
            return rc;
        }

        public ReturnCode SendReply(IMessage messageToReplyTo, IMessage replyMessage)
        {
            CheckDisposed("ISession.SendReply");
            Utilities.GuardAgainstNullArgument(replyMessage, "replyMessage");
            // Without a request the reply goes to the destination set on the reply message.
            IntPtr request = (messageToReplyTo != null) ? ((BasicMessageImpl)messageToReplyTo).GetUnmanagedHandle() : IntPtr.Zero;
            // Passes IntPtr.Zero as the request handle when messageToReplyTo is null.
            ReturnCode rc = MAdapter.MSessionSendReply(m_opaque, request, ((BasicMessageImpl)replyMessage).GetUnmanagedHandle());
            Utilities.GuardAgainstFailOrNotReady(rc, "Failed to send reply", true, logger);
            return rc;
        }

        /// <summary>
        /// Topic or XPE subscription on the session itself, with no correlation key.
        /// </summary>
        public ReturnCode Subscribe(ISubscription subscription, bool waitForConfirm)
        {
            return TopicOrXpeSubscription(subscription, waitForConfirm, true);
        }

        public ReturnCode Unsubscribe(ISubscription subscription, bool waitForConfirm)
        {
            return TopicOrXpeSubscription(subscription, waitForConfirm, false);
        }

        /// <summary>
        /// Adds a topic subscription to an endpoint. The outcome may arrive later as a session
        /// event carrying correlationKey.
        /// </summary>
        public ReturnCode Subscribe(IEndpoint endpoint, ISubscription subscription, int subscribeFlags, object correlationKey)
        {
            return EndpointSubscription(endpoint, subscription, subscribeFlags, correlationKey, true);
        }

        public ReturnCode Unsubscribe(IEndpoint endpoint, ISubscription subscription, int subscribeFlags, object correlationKey)
        {
            return EndpointSubscription(endpoint, subscription, subscribeFlags, correlationKey, false);
        }

        /// <summary>
        /// Uses no session state and does no disposal check.
        /// </summary>
        public IMessage CreateMessage()
        {
            return MessageManager.CreateBasicMessage();
        }

        public IFlow CreateFlow(FlowProperties flowProperties, IEndpoint endPoint, ISubscription subscription, EventHandler<MessageEventArgs> messageEventHandler, EventHandler<FlowEventArgs> flowEventHandler)
        {
            return CreateFlow(flowProperties, endPoint, subscription, messageEventHandler, flowEventHandler, null);
        }

        /// <summary>
        /// FlowImpl gets this session and null as its second argument. The flow is added to m_flows
        /// only after its constructor returns, so a flow that throws while being built is never
        /// listed.
        /// </summary>
        public IFlow CreateFlow(FlowProperties flowProperties, IEndpoint endPoint, ISubscription subscription, EventHandler<MessageEventArgs> messageEventHandler, EventHandler<FlowEventArgs> flowEventHandler, EndpointProperties endPointProperties)
        {
            CheckDisposed("ISession.CreateFlow");
            FlowImpl flow = new FlowImpl(this, null, flowProperties, endPoint, subscription, messageEventHandler, flowEventHandler, endPointProperties);
            AddFlow(flow);
            return flow;
        }

        public ReturnCode Unsubscribe(ITopicEndpoint dte, int correlationId)
        {
            // The int is boxed and registered like any other key. The id sent to native comes from
            // the correlation helper, not from correlationId.
            return Unsubscribe(dte, (object)correlationId);
        }

        public ReturnCode Unsubscribe(ITopicEndpoint dte, object correlationKey)
        {
            CheckDisposed("ISession.Unsubscribe");
            Utilities.GuardAgainstNullArgument(dte, "dte");
            // Registered before the call so that an event arriving during the call can find the
            // key; ReleaseCorrelationIfDone drops it if the request was not accepted.
            uint id = RegisterCorrelation(correlationKey);
            ReturnCode rc = WithUtf8(dte.Name, name => MAdapter.MSessionDTEUnsubscribe(m_opaque, name, id));
            ReleaseCorrelationIfDone(rc, id);
            Utilities.GuardAgainstFail(rc, "Failed to unsubscribe topic endpoint", true, logger);
            return rc;
        }

        public ReturnCode SetClientDescription(string clientDescription)
        {
            CheckDisposed("ISession.SetClientDescription");
            // Sent as a one-pair property list under the native name of the application
            // description property.
            string name = SessionProperties.CSDKPROPERTY.SESSION_APPLICATION_DESCRIPTION.ToString();
            ReturnCode rc;
            using (UnManagedStrings strings = CustomMarshaller.DoMarshal(SingleProperty(name, clientDescription)))
            {
                rc = MAdapter.MSessionSetClientDescription(m_opaque, strings.MarshalledData);
            }
            Utilities.GuardAgainstNotOk(rc, "Failed to set client description", true, logger);
            // The stored copy is updated only after the return code check.
            m_sessionProps.ClientDescription = clientDescription;
            return rc;
        }

        public SessionProperties Properties
        {
            get
            {
                // A clone on each read, so changes the caller makes do not reach m_sessionProps.
                return (SessionProperties)m_sessionProps.Clone();
            }
        }

        public object GetProperty(SessionProperties.PROPERTY sessionProperty)
        {
            CheckDisposed("ISession.GetProperty");
            string value;
            // Reads the current native value, not m_sessionProps, so values changed by native
            // after connect are seen.
            ReturnCode rc = MAdapter.MSessionGetProperty(m_opaque, NativeName(sessionProperty), out value);
            Utilities.GuardAgainstNotOk(rc, "Failed to get session property " + sessionProperty, true, logger);
            // Native holds the inbox base; the property is the inbox topic built on it.
            if (sessionProperty == SessionProperties.PROPERTY.P2PInboxInUse && !string.IsNullOrEmpty(value))
            {
                return TopicUtil.GetP2PInboxTopic(value);
            }
            // Every other property is converted from its native string by
            // MAdapter.SessionPropertyToObject.
            return MAdapter.SessionPropertyToObject(sessionProperty, value);
        }

        public ReturnCode ModifyProperty(SessionProperties.PROPERTY sessionProperty, object value)
        {
            CheckDisposed("ISession.ModifyProperty");
            // The same native name is used both for the native call and for the update to
            // m_sessionProps.
            string name = NativeName(sessionProperty);
            ReturnCode rc;
            using (UnManagedStrings strings = CustomMarshaller.DoMarshal(SingleProperty(name, value)))
            {
                rc = MAdapter.MSessionModifyProperty(m_opaque, strings.MarshalledData);
            }
            Utilities.GuardAgainstNotOk(rc, "Failed to modify session property " + sessionProperty, true, logger);
            m_sessionProps.SetPropertyValue(name, value);
            return rc;
        }

        public ReturnCode ModifyClientInfo(SessionProperties.PROPERTY sessionProperty, object value, int flags, object correlationKey)
        {
            CheckDisposed("ISession.ModifyClientInfo");
            string name = NativeName(sessionProperty);
            // The id crosses to native as a pointer-sized value and comes back in the event raised
            // for this request.
            uint id = RegisterCorrelation(correlationKey);
            ReturnCode rc;
            using (UnManagedStrings strings = CustomMarshaller.DoMarshal(SingleProperty(name, value)))
            {
                rc = MAdapter.MSessionModifyClientInfo(m_opaque, strings.MarshalledData, flags, new IntPtr(id));
            }
            ReleaseCorrelationIfDone(rc, id);
            Utilities.GuardAgainstFail(rc, "Failed to modify client info " + sessionProperty, true, logger);
            // The stored copy is updated on OK and on IN_PROGRESS, that is, as soon as native has
            // taken the request.
            if (rc == ReturnCode.TALVOVIO_OK || rc == ReturnCode.TALVOVIO_IN_PROGRESS)
            {
                m_sessionProps.SetPropertyValue(name, value);
            }
            return rc;
        }

        public IList<IFlow> Flows
        {
            get
            {
                lock (m_lock)
                {
                    // A read-only snapshot; flows added or removed later do not change a list
                    // already returned.
                    return new List<IFlow>(m_flows).AsReadOnly();
                }
            }
        }

        public ReturnCode ValidateTopic(string topicName)
        {
            CheckDisposed("ISession.ValidateTopic");
            // The return code is given to the caller unchecked.
            return MAdapter.MSessionValidateTopic(m_opaque, topicName);
        }

        public ICacheSession CreateCacheSession(CacheSessionProperties cacheSessionProperties)
        {
            CheckDisposed("ISession.CreateCacheSession");
            // Built outside the lock; only adding it to the list is guarded.
            CacheSessionImpl cacheSession = new CacheSessionImpl(this, cacheSessionProperties);
            lock (m_lock)
            {
                m_cacheSessions.Add(cacheSession);
            }
            return cacheSession;
        }

        public IContext GetContext()
        {
            return m_context;
        }

        public ICapability GetCapability(CapabilityType capabilityType)
        {
            CheckDisposed("ISession.GetCapability");
            ICapability capability;
            // The capability is read from native for each call.
            ReturnCode rc = MAdapter.MSessionGetCapability(m_opaque, capabilityType, out capability);
            Utilities.GuardAgainstNotOk(rc, "Failed to get capability " + capabilityType, true, logger);
            return capability;
        }

        public bool IsCapable(CapabilityType capabilityType)
        {
            CheckDisposed("ISession.IsCapable");
            return MAdapter.MSessionIsCapable(m_opaque, capabilityType);
        }

        public ITopic CreateTemporaryTopic()
        {
            CheckDisposed("ISession.CreateTemporaryTopic");
            string name;
            // Native makes the name unique to this session; the topic object only wraps it.
            Utilities.GuardAgainstNotOk(MAdapter.MSessionCreateTemporaryTopicName(m_opaque, out name),
                                        "Failed to create a temporary topic name", true, logger);
            return new TemporaryTopicImpl(name, true, false);
        }

        public IQueue CreateTemporaryQueue()
        {
            // The disposal check for this and the three members below happens in
            // TemporaryEndpointName.
            return new TemporaryQueueImpl(TemporaryEndpointName(null), true);
        }

        public IQueue CreateTemporaryQueue(string name)
        {
            Utilities.GuardAgainstNullArgument(name, "name");
            return new TemporaryQueueImpl(TemporaryEndpointName(name), true);
        }

        public ITopicEndpoint CreateNonDurableTopicEndpoint()
        {
            return new NonDurableTopicEndPointImpl(TemporaryEndpointName(null), true);
        }

        public ITopicEndpoint CreateNonDurableTopicEndpoint(string name)
        {
            Utilities.GuardAgainstNullArgument(name, "name");
            return new NonDurableTopicEndPointImpl(TemporaryEndpointName(name), true);
        }

        /// <summary>
        /// The endpoint's kind, name and durability are merged into a clone of props, so the
        /// caller's properties are left unchanged.
        /// </summary>
        public ReturnCode Provision(IEndpoint endpoint, EndpointProperties props, int flags, object correlationKey)
        {
            CheckDisposed("ISession.Provision");
            Utilities.GuardAgainstNullArgument(endpoint, "endpoint");
            uint id = RegisterCorrelation(correlationKey);
            ReturnCode rc;
            using (UnManagedStrings strings = CustomMarshaller.DoMarshal(EndpointIdentity(endpoint, props)))
            {
                rc = MAdapter.MSessionProvisionEndpoint(m_opaque, strings.MarshalledData, flags, new IntPtr(id));
            }
            ReleaseCorrelationIfDone(rc, id);
            Utilities.GuardAgainstFail(rc, "Failed to provision endpoint " + endpoint.Name, true, logger);
            return rc;
        }

        public ReturnCode Deprovision(IEndpoint endpoint, int flags, object correlationKey)
        {
            CheckDisposed("ISession.Deprovision");
            Utilities.GuardAgainstNullArgument(endpoint, "endpoint");
            uint id = RegisterCorrelation(correlationKey);
            ReturnCode rc;
            // Passing null props sends only the endpoint's kind, name and durability.
            using (UnManagedStrings strings = CustomMarshaller.DoMarshal(EndpointIdentity(endpoint, null)))
            {
                rc = MAdapter.MSessionDeprovisionEndpoint(m_opaque, strings.MarshalledData, flags, new IntPtr(id));
            }
            ReleaseCorrelationIfDone(rc, id);
            Utilities.GuardAgainstFail(rc, "Failed to deprovision endpoint " + endpoint.Name, true, logger);
            return rc;
        }

        public IBrowser CreateBrowser(IEndpoint endpointToBrowse, BrowserProperties browserProperties)
        {
            CheckDisposed("ISession.CreateBrowser");
            // Registered so that FreeAggregates disposes the browser along with the session.
            BrowserImpl browser = new BrowserImpl(this, endpointToBrowse, browserProperties);
            lock (m_lock)
            {
                m_browsers.Add(browser);
            }
            return browser;
        }

        public ITransactedSession CreateTransactedSession(TransactedSessionProperties props)
        {
            CheckDisposed("ISession.CreateTransactedSession");
            // Registered so that FreeAggregates disposes the transacted session along with the
            // session.
            TransactedSessionImpl transactedSession = new TransactedSessionImpl(this, props);
            lock (m_lock)
            {
                m_transactedSessions.Add(transactedSession);
            }
            return transactedSession;
        }

        #endregion

        #region IStatsAccessible Members

        public ReturnCode ClearStats()
        {
            CheckDisposed("ISession.ClearStats");
            ReturnCode rc = MAdapter.MSessionClearStats(m_opaque);
            Utilities.GuardAgainstNotOk(rc, "Failed to clear session statistics", true, logger);
            return rc;
        }

        public IDictionary<Stats_Tx, long> GetTxStats()
        {
            CheckDisposed("ISession.GetTxStats");
            UInt64[] stats;
            Utilities.GuardAgainstNotOk(MAdapter.MSessionGetTxStats(m_opaque, out stats), "Failed to get session Tx statistics", true, logger);
            // Counters are mapped to the Stats_Tx member whose number is their index.
            return ToStatsDictionary<Stats_Tx>(stats);
        }

        public IDictionary<Stats_Rx, long> GetRxStats()
        {
            CheckDisposed("ISession.GetRxStats");
            UInt64[] stats;
            Utilities.GuardAgainstNotOk(MAdapter.MSessionGetRxStats(m_opaque, out stats), "Failed to get session Rx statistics", true, logger);
            return ToStatsDictionary<Stats_Rx>(stats);
        }

        /// <summary>
        /// Each member's number is its index in the native counters array.
        /// </summary>
        internal static IDictionary<T, long> ToStatsDictionary<T>(UInt64[] stats)
        {
            // Members whose index is beyond the array are left out. For example, members 0, 1 and
            // 2 with a 2-element array give entries for 0 and 1 only.
            IDictionary<T, long> result = new Dictionary<T, long>();
            foreach (T stat in Enum.GetValues(typeof(T)))
            {
                int index = Convert.ToInt32(stat);
                if (index < stats.Length)
                {
                    // Each UInt64 is cast to long without a range check, so a counter above
                    // long.MaxValue shows as a negative number.
                    result[stat] = (long)stats[index];
                }
            }
            return result;
        }

        #endregion

        #region IMessageDispatcher Members

        /// <summary>
        /// Makes no native call and does no disposal check. The target is kept in m_dispatchTargets
        /// only once it is subscribed.
        /// </summary>
        public IDispatchTarget CreateDispatchTarget(ISubscription subscription, EventHandler<MessageEventArgs> messageCallback)
        {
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

        #endregion

        #region Aggregates

        /// <summary>
        /// Called by CreateFlow after the flow's constructor has returned.
        /// </summary>
        internal void AddFlow(FlowImpl flow)
        {
            lock (m_lock)
            {
                m_flows.Add(flow);
            }
        }

        /// <summary>
        /// Returns false when the flow is not in the list, for example after FreeAggregates has
        /// cleared it.
        /// </summary>
        internal bool ReleaseDisposedFlow(FlowImpl flow)
        {
            lock (m_lock)
            {
                return m_flows.Remove(flow);
            }
        }

        internal bool ReleaseDisposedBrowser(BrowserImpl browser)
        {
            lock (m_lock)
            {
                return m_browsers.Remove(browser);
            }
        }

        internal bool ReleaseDisposedCacheSession(CacheSessionImpl cacheSession)
        {
            lock (m_lock)
            {
                return m_cacheSessions.Remove(cacheSession);
            }
        }

        internal bool ReleaseDisposedTransactedSession(TransactedSessionImpl transactedSession)
        {
            lock (m_lock)
            {
                return m_transactedSessions.Remove(transactedSession);
            }
        }

        /// <summary>
        /// Keys of session and flow requests are kept here, because their events arrive through
        /// this session's event callback. 0 means no key.
        /// </summary>
        internal uint RegisterCorrelation(object correlationKey)
        {
            // Gives 0 for a null key, and 0 is the id that stands for no key.
            return (correlationKey == null) ? 0 : m_correlationKeyHelper.CreateAndRegisterCorrelation(correlationKey);
        }

        /// <summary>
        /// A request that was not accepted raises no event, so its key is dropped here.
        /// </summary>
        internal void ReleaseCorrelationIfDone(ReturnCode rc, uint id)
        {
            // Whether to release is decided by ShouldReleaseCorrelationKey from the return code
            // and the id.
            if (CorrelationKeyHelper.ShouldReleaseCorrelationKey(rc, id))
            {
                m_correlationKeyHelper.Release(id);
            }
        }

        #endregion

        #region Helpers

        private void CheckDisposed(string operation)
        {
            Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), operation, logger);
        }

        /// <summary>
        /// PROPERTY members carry the numbers of their CSDKPROPERTY counterparts.
        /// </summary>
        private static string NativeName(SessionProperties.PROPERTY property)
        {
            // Conversion goes by number, not by name. For example, a PROPERTY member numbered 5
            // becomes the CSDKPROPERTY member numbered 5, and that member's name is the string
            // native looks up.
            return ((SessionProperties.CSDKPROPERTY)(int)property).ToString();
        }

        /// <summary>
        /// A property set holding one name and value, so it is marshalled as a one-pair list.
        /// </summary>
        private static SessionProperties SingleProperty(string name, object value)
        {
            SessionProperties props = new SessionProperties();
            // The new set is emptied, so the single pair set next is the only one marshalled.
            props.Clear();
            props.SetPropertyValue(name, value);
            return props;
        }

        /// <summary>
        /// Passes text to native as a NUL-terminated UTF-8 string that lives during the call.
        /// </summary>
        internal static ReturnCode WithUtf8(string text, Func<IntPtr, ReturnCode> call)
        {
            // The zero check before the free covers a conversion that produced no buffer.
            IntPtr utf8 = Utilities.StringToHGlobalUTF8(text);
            try
            {
                // The pointer is freed as soon as call returns, so call must not keep it.
                return call(utf8);
            }
            finally
            {
                if (utf8 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(utf8);
                }
            }
        }

        /// <summary>
        /// Guaranteed messages with a correlation key get a tag, which native hands back in their
        /// acknowledgement or rejection event. Returns the tag, or 0 for none.
        /// </summary>
        private long TagForAcknowledgement(BasicMessageImpl msg)
        {
            object key = msg.CorrelationKey;
            // Direct messages and messages with no key are never tagged, so they get no entry in
            // m_messageManager.
            if (key == null || msg.DeliveryMode == MessageDeliveryMode.Direct)
            {
                return 0;
            }
            // The returned tag becomes the key under which EventCallbackFunc finds the message's
            // correlation key.
            return m_messageManager.TagMsgAtomically(msg, key);
        }

        /// <summary>
        /// Without a name, native makes up a unique one; with a name, the network name of a
        /// non-durable endpoint of that name on this session.
        /// </summary>
        private string TemporaryEndpointName(string name)
        {
            // The disposal check for all four temporary endpoint creators is done here.
            CheckDisposed("ISession.CreateTemporary");
            string networkName;
            ReturnCode rc = (name == null)
                ? MAdapter.MSessionCreateTemporaryQueueName(m_opaque, out networkName)
                : MAdapter.MCreateQueueNetworkName(name, m_sessionProps.VirtualRouterName, m_opaque, false, out networkName);
            Utilities.GuardAgainstNotOk(rc, "Failed to create a temporary endpoint name", true, logger);
            return networkName;
        }

        /// <summary>
        /// The endpoint properties (or empty ones) with the endpoint's kind, name and durability.
        /// </summary>
        private static EndpointProperties EndpointIdentity(IEndpoint endpoint, EndpointProperties props)
        {
            // A clone, so the caller's properties are never changed.
            EndpointProperties identity = (props != null) ? (EndpointProperties)props.Clone() : new EndpointProperties();
            // The first interface that matches wins; an object that implements both IQueue and
            // ITopicEndpoint is treated as a queue.
            if (endpoint is IQueue)
            {
                identity.EndpointId = EndpointProperties.ENDPOINT_ENTITY.QUEUE;
            }
            else if (endpoint is ITopicEndpoint)
            {
                identity.EndpointId = EndpointProperties.ENDPOINT_ENTITY.TE;
            }
            else if (endpoint is IClientName)
            {
                identity.EndpointId = EndpointProperties.ENDPOINT_ENTITY.CLIENT_NAME;
            }
            else
            {
                throw new ArgumentOutOfRangeException("endpoint", "endpoint must be a queue, a topic endpoint or a client name");
            }
            identity.EndpointName = endpoint.Name;
            identity.EndpointDurable = endpoint.Durable;
            return identity;
        }

        private ReturnCode TopicOrXpeSubscription(ISubscription subscription, bool waitForConfirm, bool add)
        {
            CheckDisposed(add ? "ISession.Subscribe" : "ISession.Unsubscribe");
            Utilities.GuardAgainstNullArgument(subscription, "subscription");
            ReturnCode rc;
            if (subscription is ITopic)
            {
                // SubscribeFlag.WaitForConfirm is set only when the caller asked to wait.
                int flags = waitForConfirm ? SubscribeFlag.WaitForConfirm : 0;
                if (((ITopic)subscription).IsReceiveAllDeliverToOne)
                {
                    // Receive-all-deliver-to-one topics need the extra flag on both subscribe and
                    // unsubscribe.
                    flags |= SUBSCRIBE_FLAGS_RX_ALL_DELIVER_TO_ONE;
                }
                // The same flags go to both the subscribe and unsubscribe calls, and the topic
                // name exists as UTF-8 only during the call.
                rc = WithUtf8(((ITopic)subscription).Name, topic => add
                    ? MAdapter.MSessionTopicSubscribe(m_opaque, topic, flags)
                    : MAdapter.MSessionTopicUnSubscribe(m_opaque, topic, flags));
            }
            else if (subscription is IXpe)
            {
                IXpe xpe = (IXpe)subscription;
                // Prefix and URI pairs, closed by a null pointer.
                List<string> pairs = new List<string>();
                // Null Namespaces leaves the list empty, so native receives an array holding only
                // the terminating zero pointer.
                if (xpe.Namespaces != null)
                {
                    foreach (KeyValuePair<string, string> ns in xpe.Namespaces)
                    {
                        pairs.Add(ns.Key);
                        pairs.Add(ns.Value);
                    }
                }
                // The namespace strings stay allocated until the native call inside the block has
                // returned.
                using (UnManagedStrings namespaces = new UnManagedStrings(pairs))
                {
                    int isFilter = xpe.Filter ? 1 : 0;
                    // Filter is passed as an int, 1 or 0, and ConsumerId is cast to uint.
                    rc = WithUtf8(xpe.Expression, expression => add
                        ? MAdapter.MSessionXpeSubscribe(m_opaque, expression, namespaces.MarshalledData, isFilter, (uint)xpe.ConsumerId)
                        : MAdapter.MSessionXpeUnSubscribe(m_opaque, expression, namespaces.MarshalledData, isFilter, (uint)xpe.ConsumerId));
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("subscription", "subscription must be a topic or an XPE");
            }
            Utilities.GuardAgainstFail(rc, add ? "Failed to subscribe" : "Failed to unsubscribe", true, logger);
            return rc;
        }

        private ReturnCode EndpointSubscription(IEndpoint endpoint, ISubscription subscription, int flags, object correlationKey, bool add)
        {
            CheckDisposed(add ? "ISession.Subscribe" : "ISession.Unsubscribe");
            Utilities.GuardAgainstNullArgument(endpoint, "endpoint");
            // Endpoint subscriptions accept only topics; an XPE is refused here.
            ITopic topic = subscription as ITopic;
            if (topic == null)
            {
                throw new ArgumentOutOfRangeException("subscription", "subscription must be a topic");
            }
            uint id = RegisterCorrelation(correlationKey);
            ReturnCode rc;
            using (UnManagedStrings strings = CustomMarshaller.DoMarshal(EndpointIdentity(endpoint, null)))
            {
                // The lambda captures the pointer array, which is valid only inside this using
                // block, where the call runs.
                IntPtr[] props = strings.MarshalledData;
                rc = WithUtf8(topic.Name, name => add
                    ? MAdapter.MSessionEndpointSubscribe(props, m_opaque, (uint)flags, name, new IntPtr(id))
                    : MAdapter.MSessionEndpointUnsubscribe(props, m_opaque, (uint)flags, name, new IntPtr(id)));
            }
            ReleaseCorrelationIfDone(rc, id);
            Utilities.GuardAgainstFail(rc, add ? "Failed to subscribe endpoint " + endpoint.Name : "Failed to unsubscribe endpoint " + endpoint.Name, true, logger);
            return rc;
        }

        private ReturnCode DispatchTargetSubscription(IDispatchTarget dispatchTarget, int flags, object correlationKey, bool add)
        {
            CheckDisposed(add ? "ISession.Subscribe" : "ISession.Unsubscribe");
            // The session variant passes its own list, lock and logger; the lambda builds the
            // native call from the target, the topic name pointer and the correlation id.
            return DispatchTargetSubscription(dispatchTarget, correlationKey, add, m_dispatchTargets, m_lock, logger, (target, name, id) =>
            {
                // The dispatch info is fetched from the target for each call and passed by
                // reference.
                Session_rxMsgDispatchFuncInfo funcInfo = target.GetSessionCallbackFuncInfo();
                return add
                    ? MAdapter.MSessionTopicSubscribeWithDispatch(m_opaque, (uint)flags, name, ref funcInfo, id)
                    : MAdapter.MSessionTopicUnsubscribeWithDispatch(m_opaque, (uint)flags, name, ref funcInfo, id);
            });
        }

        /// <summary>
        /// Subscribes (add) or unsubscribes the topic of a dispatch target of this session or of
        /// one of its flows: call makes the native call with the target, the topic name and the
        /// id of correlationKey, and once the call is taken the target is kept in (or dropped
        /// from) targets under targetsLock, so that its callback stays referenced.
        /// </summary>
        internal ReturnCode DispatchTargetSubscription(IDispatchTarget dispatchTarget, object correlationKey, bool add,
            List<DispatchTargetImpl> targets, object targetsLock, ISolLogger log, Func<DispatchTargetImpl, IntPtr, IntPtr, ReturnCode> call)
        {
            // Internal so that flows can reuse it with their own target list, lock, logger and
            // native call.
            Utilities.GuardAgainstNullArgument(dispatchTarget, "dispatchTarget");
            // Only this library's dispatch targets are accepted; any other implementation throws
            // InvalidCastException.
            DispatchTargetImpl target = (DispatchTargetImpl)dispatchTarget;
            ITopic topic = target.Subscription as ITopic;
            if (topic == null)
            {
                throw new ArgumentOutOfRangeException("dispatchTarget", "the dispatch target's subscription must be a topic");
            }
            uint id = RegisterCorrelation(correlationKey);
            // The correlation id is passed to call as an IntPtr built from the uint.
            ReturnCode rc = WithUtf8(topic.Name, name => call(target, name, new IntPtr(id)));
            ReleaseCorrelationIfDone(rc, id);
            Utilities.GuardAgainstFail(rc, add ? "Failed to subscribe dispatch target" : "Failed to unsubscribe dispatch target", true, log);
            // The list changes only once native has taken the request. List semantics apply:
            // subscribing the same target twice lists it twice, and one unsubscribe removes one
            // entry.
            if (rc == ReturnCode.TALVOVIO_OK || rc == ReturnCode.TALVOVIO_IN_PROGRESS)
            {
                lock (targetsLock)
                {
                    if (add)
                    {
                        targets.Add(target);
                    }
                    else
                    {
                        targets.Remove(target);
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Copies the values native decides at connect time into the stored properties.
        /// </summary>
        private void UpdateReadOnlyProperties()
        {
            // A failed read gives null, and that null is passed to the setter.
            m_sessionProps.Util_SetVPNNameInUse(ReadNativeProperty(SessionProperties.CSDKPROPERTY.SESSION_VPN_NAME_IN_USE));
            m_sessionProps.Util_SetUserIdentification(ReadNativeProperty(SessionProperties.CSDKPROPERTY.SESSION_USER_ID));
            m_sessionProps.Util_SetP2PInboxBase(ReadNativeProperty(SessionProperties.CSDKPROPERTY.SESSION_REPLY_TO_DEFAULT_DEST));
            m_sessionProps.Util_SetVirtualRouterName(ReadNativeProperty(SessionProperties.CSDKPROPERTY.SESSION_VIRTUAL_ROUTER_NAME));
            string clientName = ReadNativeProperty(SessionProperties.CSDKPROPERTY.SESSION_CLIENT_NAME);
            // The client name is overwritten only when native returns one, so the configured name
            // survives a failed read.
            if (clientName != null)
            {
                m_sessionProps.ClientName = clientName;
            }
        }

        private string ReadNativeProperty(SessionProperties.CSDKPROPERTY property)
        {
            string value;
            // Any code other than OK gives null and is not reported.
            return (MAdapter.MSessionGetProperty(m_opaque, property.ToString(), out value) == ReturnCode.TALVOVIO_OK) ? value : null;
        }

        /// <summary>
        /// The TLS part of the create call: the client certificate (DER) with its private key
        /// (PKCS#8 DER) and the trust store certificates (DER). The buffers are added to
        /// allocated, which the caller frees after the call.
        /// </summary>
        private static MarshalledSecureSessionTLSInfo MarshalTlsInfo(SessionProperties props, List<IntPtr> allocated)
        {
            MarshalledSecureSessionTLSInfo tlsInfo = new MarshalledSecureSessionTLSInfo();
            X509Certificate2 certificate = props.SSLClientCertificate;
            if (certificate != null)
            {
                // The chain holds only the client certificate, as one DER buffer.
                tlsInfo.ChainCertificateBuffers = new IntPtr[] { ToHGlobal(certificate.RawData, allocated) };
                tlsInfo.ChainCertificateBufferSizes = new UInt32[] { (UInt32)certificate.RawData.Length };
                // RSA is tried first, then ECDSA; a certificate with neither private key is sent
                // without one, and PKeyType stays 0.
                AsymmetricAlgorithm key = (AsymmetricAlgorithm)certificate.GetRSAPrivateKey() ?? certificate.GetECDsaPrivateKey();
                if (key != null)
                {
                    // Throws when the key cannot be exported; the constructor's finally block then
                    // frees the buffers already allocated.
                    byte[] pkcs8 = key.ExportPkcs8PrivateKey();
                    tlsInfo.PKeyType = PKEY_TYPE_PKCS8_DER;
                    tlsInfo.PKeyBuffer = ToHGlobal(pkcs8, allocated);
                    tlsInfo.PKeyLength = (UInt32)pkcs8.Length;
                }
            }
            X509CertificateCollection trustStore = props.SSLTrustStore;
            // A null trust store leaves both arrays null and the count at 0.
            if (trustStore != null)
            {
                // The arrays line up by index. For example, two certificates give two buffers, two
                // sizes and a count of 2.
                tlsInfo.TrustRootBuffers = new IntPtr[trustStore.Count];
                tlsInfo.TrustedRootBufferSizes = new UInt32[trustStore.Count];
                for (int i = 0; i < trustStore.Count; i++)
                {
                    byte[] der = trustStore[i].GetRawCertData();
                    tlsInfo.TrustRootBuffers[i] = ToHGlobal(der, allocated);
                    tlsInfo.TrustedRootBufferSizes[i] = (UInt32)der.Length;
                }
                tlsInfo.TrustedRootBufferCount = (UInt32)trustStore.Count;
            }
            return tlsInfo;
        }

        private static IntPtr ToHGlobal(byte[] data, List<IntPtr> allocated)
        {
            // The buffer is added to allocated before the copy, so it is freed even if the copy
            // throws.
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            allocated.Add(buffer);
            Marshal.Copy(data, 0, buffer, data.Length);
            return buffer;
        }

        #endregion

        #region Native callbacks

        /// <summary>
        /// The value returned tells native whether the managed side kept the message, in which case
        /// it frees the message itself, or native frees it after the callback.
        /// </summary>
        private RxMsgCallbackReturnCode RxMsgCallbackFunc(IntPtr opaqueSession, IntPtr opaqueMsg, IntPtr user)
        {
            return DispatchTargetImpl.Deliver(this, m_messageHandler, opaqueMsg, user, logger,
                                              "Client application threw an exception in session message handler ");
        }

        private void EventCallbackFunc(IntPtr opaqueSession, ref Session_EventCallbackInfo eventInfo, IntPtr user)
        {
            // Every exception is caught and logged, so none propagates back into the native
            // caller.
            try
            {
                object correlationKey;
                // Only these two events carry a message tag; every other event carries a
                // correlation id registered by RegisterCorrelation.
                if (eventInfo.SessionEvent == SessionEvent.Acknowledgement || eventInfo.SessionEvent == SessionEvent.RejectedMessageError)
                {
                    // Correlation holds the tag of the acknowledged message.
                    long tag = (long)eventInfo.Correlation;
                    correlationKey = m_messageManager.GetCorrelationKeyForMsgId(tag);
                    // An unknown tag gives null, and nothing is released for it.
                    if (correlationKey != null)
                    {
                        m_messageManager.ReleaseMsg(tag);
                    }
                }
                else
                {
                    // The helper reads the id from the event and releases it in the same step, so
                    // each id resolves once.
                    correlationKey = m_correlationKeyHelper.GetCorrelationKeyAndRelease(eventInfo);
                }
                // These events can change values native decides at connect time, so the stored
                // copies are read again.
                if (eventInfo.SessionEvent == SessionEvent.UpNotice || eventInfo.SessionEvent == SessionEvent.Reconnected
                    || eventInfo.SessionEvent == SessionEvent.VirtualRouterNameChanged)
                {
                    UpdateReadOnlyProperties();
                }
                if (m_sessionEventHandler != null)
                {
                    m_sessionEventHandler(this, new SessionEventArgs(eventInfo.ResponseCode, Utilities.PtrToStringUTF8(eventInfo.Info),
                                                                     eventInfo.SessionEvent, correlationKey, null));
                }
            }
            catch (Exception ex)
            {
                if (logger.IsWarnEnabled)
                {
                    logger.WarnException("Exception in session event handler ", ex);
                }
            }
        }

        /// <summary>
        /// Clears only the session's own targets; lists held by flows are not touched.
        /// </summary>
        private void DispatchDestroyCallbackFunc(IntPtr opaqueSession)
        {
            lock (m_lock)
            {
                m_dispatchTargets.Clear();
            }
            if (m_topicDispatchDestroyHook != null)
            {
                // A failing hook is logged and does not stop the native callback from returning.
                try
                {
                    m_topicDispatchDestroyHook();
                }
                catch (Exception ex)
                {
                    if (logger.IsWarnEnabled)
                    {
                        logger.WarnException("Exception in topic dispatch destroy hook ", ex);
                    }
                }
            }
        }

        #endregion

        #region Cleanup

        private void FreeAggregates()
        {
            // The children are copied under the lock and disposed outside it.
            List<IDisposable> aggregates = new List<IDisposable>();
            lock (m_lock)
            {
                // Browsers and transacted sessions dispose their own flows, so they go first.
                aggregates.AddRange(m_browsers);
                aggregates.AddRange(m_transactedSessions);
                aggregates.AddRange(m_cacheSessions);
                aggregates.AddRange(m_flows);
            }
            foreach (IDisposable aggregate in aggregates)
            {
                aggregate.Dispose();
            }
            // Clearing afterwards drops any child whose Dispose did not remove it from its list.
            lock (m_lock)
            {
                m_browsers.Clear();
                m_transactedSessions.Clear();
                m_cacheSessions.Clear();
                m_flows.Clear();
            }
        }

        private ReturnCode FreeUnmanaged()
        {
            if (m_opaque != IntPtr.Zero)
            {
                // The handle is passed by reference to the destroy call.
                return MAdapter.MSessionDestroy(ref m_opaque);
            }
            return ReturnCode.TALVOVIO_OK;
        }

        /// <summary>
        /// Only the disposing path touches the aggregates and the context; the finalizer path
        /// frees just the native session.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // A second Dispose, or the finalizer after a Dispose, returns here.
            if (_IsDisposed())
            {
                return;
            }
            if (disposing)
            {
                // Children are disposed while the native session still exists.
                FreeAggregates();
            }
            try
            {
                ReturnCode rc = FreeUnmanaged();
                // Only the disposing path touches the context; a false result only logs a warning.
                if (disposing && !m_context.ReleaseDisposedSession(this))
                {
                    if (logger.IsWarnEnabled)
                    {
                        logger.Warn(String.Format("In Dispose: Session '{0}' was not in Context '{1}' sessions list", this, m_context));
                    }
                }
                // Checks the handle as it stands after the destroy call, together with its return
                // code.
                Utilities.GuardAgainstInconsistentState(logger, m_opaque, rc, "session");
            }
            catch (Exception ex)
            {
                // Failures are logged as critical and not rethrown.
                if (logger.IsCriticalEnabled)
                {
                    logger.CriticalException("Failed to free session", ex);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // After a full Dispose, the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        ~SessionImpl()
        {
            Dispose(false);
        }

        #endregion
    }
}
