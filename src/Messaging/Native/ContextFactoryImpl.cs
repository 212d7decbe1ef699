namespace BrireRen.Talvovio.Messaging.Native
{
    using System;
    using System.Collections.Generic;
    using BrireRen.Talvovio.Messaging;
    using BrireRen.Talvovio.Messaging.Adapter;
    using BrireRen.Talvovio.Messaging.Impl;
    using BrireRen.Talvovio.Messaging.Native.Interop;
    using BrireRen.Talvovio.Utils.Logger;
    using BrireRen.Talvovio.Utils.Types;


    /// <summary>
    /// Process-wide factory behind Instance. It counts Init and Cleanup calls, routes native log
    /// output to the "App" and "Sdk" loggers, and keeps the list of live contexts.
    /// </summary>
    internal sealed class ContextFactoryImpl : IContextFactory
    {
        /// <summary>
        /// Replaced by the "Sdk" logger on the first Init.
        /// </summary>
        private static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(ContextFactoryImpl));

        private static ISolLogger AppLogger;
        private static ISolLogger SdkLogger;

        private ContextFactoryProperties m_factoryProperties;
        private LogCallbackHandler m_logCallbackHandler;
        private IVersion m_version;

        // ******** Logging Methods ******** BEGIN

        private static readonly LogToDelegate[] APPLOGGER = {
            AppLogToEmergency,
            AppLogToAlert,
            AppLogToCritical,
            AppLogToError,
            AppLogToWarn,
            AppLogToNotice,
            AppLogToInfo,
            AppLogToDebug
        };
        /// <summary>
        /// These helpers read the static AppLogger, which stays null until the first Init. The
        /// native log callback is only registered after it is set.
        /// </summary>
        private static void AppLogToDebug(string message) { if (AppLogger.IsDebugEnabled) { AppLogger.Debug(message); } }
        private static void AppLogToAlert(string message) { if (AppLogger.IsAlertEnabled) { AppLogger.Alert(message); } }
        private static void AppLogToCritical(string message) { if (AppLogger.IsCriticalEnabled) { AppLogger.Critical(message); } }
        private static void AppLogToError(string message) { if (AppLogger.IsErrorEnabled) { AppLogger.Error(message); } }
        private static void AppLogToEmergency(string message) { if (AppLogger.IsEmergencyEnabled) { AppLogger.Emergency(message); } }
        private static void AppLogToInfo(string message) { if (AppLogger.IsInfoEnabled) { AppLogger.Info(message); } }
        private static void AppLogToNotice(string message) { if (AppLogger.IsNoticeEnabled) { AppLogger.Notice(message); } }
        private static void AppLogToWarn(string message) { if (AppLogger.IsWarnEnabled) { AppLogger.Warn(message); } }

        private static readonly LogToDelegate[] SDKLOGGER = {
            SdkLogToEmergency,
            SdkLogToAlert,
            SdkLogToCritical,
            SdkLogToError,
            SdkLogToWarn,
            SdkLogToNotice,
            SdkLogToInfo,
            SdkLogToDebug
        };
        private static void SdkLogToDebug(string message) { if (SdkLogger.IsDebugEnabled) { SdkLogger.Debug(message); } }
        private static void SdkLogToError(string message) { if (SdkLogger.IsErrorEnabled) { SdkLogger.Error(message); } }
        private static void SdkLogToEmergency(string message) { if (SdkLogger.IsEmergencyEnabled) { SdkLogger.Emergency(message); } }
        private static void SdkLogToInfo(string message) { if (SdkLogger.IsInfoEnabled) { SdkLogger.Info(message); } }
        private static void SdkLogToNotice(string message) { if (SdkLogger.IsNoticeEnabled) { SdkLogger.Notice(message); } }
        private static void SdkLogToWarn(string message) { if (SdkLogger.IsWarnEnabled) { SdkLogger.Warn(message); } }
        private static void SdkLogToAlert(string message) { if (SdkLogger.IsAlertEnabled) { SdkLogger.Alert(message); } }
        private static void SdkLogToCritical(string message) { if (SdkLogger.IsCriticalEnabled) { SdkLogger.Critical(message); } }
        // ******** Logging Methods ******** END

        private readonly List<IContext> m_contexts = new List<IContext>();

        // Singleton
        static readonly ContextFactoryImpl INSTANCE = new ContextFactoryImpl();

        /// <summary>
        /// Guards m_initCalled and the Init and Cleanup bodies, so concurrent calls cannot run the
        /// first-init or last-cleanup branch twice.
        /// </summary>
        static readonly object m_initLock = new object();
        // Number of calls to Init and Cleanup method, after equal call, the
        // API can be de-initialized. (Required by Native API).
        static int m_initCalled = 0;

        // ******** Constructors, Properties ******** BEGIN
        private ContextFactoryImpl()
        {
        }

        /// <summary>
        /// Gets an instance of ContextFactory that can be shared by the
        /// the client application.
        /// </summary>
        /// <returns>a ContextFactory</returns>
        public static ContextFactoryImpl Instance
        {
            get
            {
                return INSTANCE;
            }
        }
        // ******** Constructors, Properties ******** END

        private void CheckVersionCompatibility()
        {
            // Goes through GetVersion, so a missing cached value is built here.
            IVersion version = GetVersion();
            if (version != null)
            {
                string asmBld = version.AssemblyVersion;
                string nativebld = version.NatvieTalvoVioVersion;

                // A null version string on either side is only logged. Init carries on.
                if ((asmBld == null) || (nativebld == null))
                {
                    logger.Error(System.String.Format("Missing Assembly or Native libraries: {0} ", version.ToString()));
                }
            }
        }

        /// <summary>
        /// The list's own SyncRoot. Contexts, CreateContext, ReleaseDisposedContext and Cleanup all
        /// lock on it, so all changes to m_contexts are serialized.
        /// </summary>
        private object ContextsSyncRoot
        {
            get
            {
                return (((System.Collections.ICollection)m_contexts).SyncRoot);
            }
        }

        /// <summary>
        /// Initializes an instance of this class. An implementation of this
        /// method should create a new task queue to accommodate tasks
        /// of this class. If this class will only be issuing blocking
        /// calls, this method implementation can be kept no-throw.
        /// </summary>
        /// <param name="props">an instance of ContextFactoryProperties class that holds properties that configure this class</param>
        public void Init(ContextFactoryProperties props)
        {
            lock (m_initLock)
            {

                if (props != null)
                {
                    // Each call replaces the stored properties, not only the first.
                    m_factoryProperties = props;
                }
                else
                {
                    throw new System.ArgumentNullException("props", "Parameter ctxProps cannot be null");
                }

                // Logger setup and callback registration happen only on the first Init. Later
                // calls only raise the count, which Cleanup lowers again.
                if (++m_initCalled == 1)
                {
                    // Init of logger
                    SolLogManager.Init(props.LogDelegate, props.TalvoVioLogLevel);

                    AppLogger = SolLogManager.GetSolLogger("App");
                    SdkLogger = SolLogManager.GetSolLogger("Sdk");

                    // From here on this class logs through the "Sdk" logger.
                    logger = SdkLogger;

                    // The delegate is kept in a field so it is not collected while native code
                    // holds a pointer to it.
                    m_logCallbackHandler = new LogCallbackHandler(Context_LogCallbackFunc);
                    ReturnCode logRc = MAdapter.MTalvoVioSetLogCallback(m_logCallbackHandler, IntPtr.Zero);
                    // A failed callback registration is logged, not thrown. Native log lines then
                    // do not reach the managed loggers.
                    if (logRc != ReturnCode.TALVOVIO_OK)
                    {
                        if (AppLogger.IsErrorEnabled)
                        {
                            AppLogger.Error("Failed to set Log callback ");
                        }
                    }
                }

                // Native init runs on every Init call, not just the first, so it pairs with the
                // native cleanup in every Cleanup. The marshalled strings are freed when the block
                // ends.
                using (UnManagedStrings sdkProps = CustomMarshaller.DoMarshal(m_factoryProperties))
                {
                    ReturnCode retCode = MAdapter.MTalvoVioInit(props.TalvoVioLogLevel, sdkProps.MarshalledData);
                    if (retCode != ReturnCode.TALVOVIO_OK)
                    {
                        if (AppLogger.IsCriticalEnabled)
                        {
                            AppLogger.Critical("Failed to Init the ContextFactory " + m_factoryProperties?.ToString() + " Return Code: " + retCode);
                        }
                        // The count was already raised above, so a Cleanup call is still needed
                        // after this throw.
                        throw new FatalErrorException("Failed to Init the ContextFactory, Return Code: " + retCode);
                    }
                }

                Version ver = new Version();
                // The version is appended to the native library, cached and checked only when the
                // native variant lacks ".NET". Otherwise m_version is left as it was.
                if (!ver.NativeTalvoVioVariant.Contains(".NET"))
                {
                    if (MAdapter.MTalvoVioAppendToVersion(ver) == ReturnCode.TALVOVIO_FAIL)
                    {
                        if (AppLogger.IsErrorEnabled)
                        {
                            AppLogger.Error("Failed to set internal version in unmanaged lib ");
                        }
                    }
                    m_version = ver;
                    CheckVersionCompatibility();
                }
            }
        }

        /// <summary>
        /// Sets log level of Native API
        /// </summary>
        /// <param name="logLevel">The SolLogLevel of Native API</param>
        public void SetLogLevel(SolLogLevel logLevel)
        {
            // Applies to the native library only. The managed log level set in Init is not
            // changed.
            MAdapter.MTalvoVioSetLogLevel(logLevel);
        }

        /// <summary>
        /// Obtains the Version of the Assembly and Native API
        /// </summary>
        /// <returns>An IVersion object which identifies the
        /// Assembly and Native API used to run this application</returns>
        public IVersion GetVersion()
        {

            // The version is rebuilt on every call while it is null or its native version reads
            // "-" or "n/a". Otherwise the cached instance is returned.
            if (m_version == null)
            {
                m_version = new Version();
            }
            else if ("-".Equals(m_version.NatvieTalvoVioVersion) || "n/a".Equals(m_version.NatvieTalvoVioVersion))
            {
                m_version = new Version();
            }

            return m_version;
        }

        /// <summary>
        /// Destroys all contexts and resets this class so it can be reinitialized by a call
        /// to the Init() method.
        ///
        /// See ISession.Dispose on disposing method.
        /// </summary>
        /// <exception cref="OperationErrorException">ErrorCode.ADAPTER_CAN_NOT_CONTEXT_CLEANUP is thrown if:
        /// 1) there are any outstanding contexts and it cannot
        ///    destroy them or if
        /// 2) it is unable to cleanup
        ///
        /// if thrown, calls to this method are idempotent, it is also safe
        /// to stop the application.
        /// </exception>
        public void Cleanup()
        {
            // Tear down all outstanding contexts once the last cleanup is called.
            lock (m_initLock)
            {
                // More Cleanup calls than Init calls are rejected here, before anything native is
                // touched.
                if (m_initCalled == 0)
                {
                    throw new InvalidOperationException("Cleanup called before Init. Must call ContextFactory.Instance.Init(...) first");
                }

                // Contexts are torn down only when the count drops back to zero.
                if (--m_initCalled == 0)
                {
                    // Contexts returns a snapshot, so the ReleaseDisposedContext call made while a
                    // context is disposed can change m_contexts without breaking this loop. The
                    // lock is re-entrant on the same thread.
                    lock (ContextsSyncRoot)
                    {
                        foreach (IContext ctx in Contexts)
                        {
                            try
                            {
                                ctx.Dispose();
                            }
                            catch (OperationErrorException e)
                            {
                                // Only OperationErrorException is caught. The failure is logged
                                // and the remaining contexts are still disposed.
                                if (AppLogger.IsErrorEnabled)
                                {
                                    AppLogger.ErrorException("Failed to destroy ctx, in ContextFactory.Instance.Cleanup()", e);
                                }
                            }
                        }

                        m_contexts.Clear();
                    }
                }

                // Runs on every Cleanup call, matching the native init in every Init. If it fails,
                // the exception leaves before the log callback is reset.
                ReturnCode retCode = MAdapter.MTalvoVioCleanup();
                if (retCode != ReturnCode.TALVOVIO_OK)
                {

                    throw new OperationErrorException(retCode, "Failed to Cleanup ContextFactory", null, true);
                }

                // Only the last Cleanup unregisters the native log callback, as only the first
                // Init registers it. After that the delegate can be collected.
                if (m_initCalled == 0)
                {
                    m_logCallbackHandler = null;

                    ReturnCode logRc = MAdapter.MTalvoVioSetLogCallback(m_logCallbackHandler, IntPtr.Zero);
                    if (logRc != ReturnCode.TALVOVIO_OK)
                    {
                        if (AppLogger.IsErrorEnabled)
                        {
                            AppLogger.Error("Failed to reset Log callback ");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get all outstanding IContext instances.
        /// </summary>
        public IList<IContext> Contexts
        {
            get
            {
                lock (ContextsSyncRoot)
                {
                    // Disposed contexts are pruned before copying, so the result lists only live
                    // ones.
                    m_contexts.RemoveAll(ContextImplIsDisposedPredicate);
                    List<IContext> contexts = new List<IContext>();
                    foreach (IContext ctx in m_contexts)
                    {
                        contexts.Add(ctx);
                    }
                    // A read-only copy. Callers can enumerate it while contexts are added or
                    // removed.
                    return contexts.AsReadOnly();
                }
            }
        }

        /// <summary>
        /// The cast relies on every entry being a ContextImpl. CreateContext only ever adds
        /// ContextImpl instances.
        /// </summary>
        private static bool ContextImplIsDisposedPredicate(IContext ctx)
        {
            return ((ContextImpl)ctx)._IsDisposed();
        }

        /// <summary>
        /// Creates an IContext instance.
        /// </summary>
        ///
        public IContext CreateContext(ContextProperties contextProperties, System.EventHandler<ContextEventArgs> contextEventHandler)
        {
            // Building the context creates the native context, so a failure there throws before
            // anything is added to the list.
            ContextImpl context = new ContextImpl(contextProperties, contextEventHandler);
            lock (ContextsSyncRoot)
            {
                m_contexts.Add(context);
            }
            return context;
        }

        /// <summary>
        /// Creates an ITopic instance.
        /// </summary>
        public ITopic CreateTopic(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            // The single-argument form always passes false for receiveAllDeliverToOne.
            return new NonTemporaryTopicImpl(name, true, false);
        }

        /// <summary>
        /// Creates an ITopic instance.
        /// <code>receiveAllDeliverToOne</code> set to <code>true</code> means the following RULE:
        /// ALL subscribers to a topic-type destination (Topic or Temporary topic, as well as
        /// Api-provisioned durable topic endpoints) will receive matching Direct messages and
        /// all Persistent messages targeted to one of your subscribed endpoints regardless of if
        /// they have used the "Deliver to One" (formerly known as "Guaranteed") property or not.
        /// <p/>
        /// Another way to explain this rule is that the default term "matching" is now replaced with
        /// "match" OR "destination". A message will be routed to nodes with interest either because the
        /// subscription match OR because the destination is one of any subscribed endpoints (regardless
        /// of if they have the Api-provisioned *consumer* flag *set* or not!).
        /// </p>
        /// ALPHA Feature.
        /// </summary>
        public ITopic CreateTopic(string name, bool receiveAllDeliverToOne)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            return new NonTemporaryTopicImpl(name, true, receiveAllDeliverToOne);
        }

        /// <summary>
        /// Create <see cref="ITopic"/> instance for specified
        /// <code>properties.Topic</code> value  (name) and set VPN_DELIVER_TOP_ALL
        /// property of subscriber application to <code>properties.IsReceiveAllDeliverToOne</code>.
        /// Match as ALL behaviour is to match down stream clients which are listening for messages
        /// even if they have not explicitly requested Deliver To One queue delivery.
        /// ALPHA Feature.
        /// </summary>
        /// <param name="properties">Specifies <see cref="ITopic"/> name.</param>
        /// <returns>Instance of <see cref="ITopic"/> which can be used to create <see cref="ISubscription"/>
        /// which deliver messages to subscriber for topic regardless to their delivery method (Direct OR Persistent OR Deliver TO ONE / Queue)
        /// if subscriber is subscribing to exact topic or via wildcard.
        /// </returns>
        public ITopic CreateTopic(TopicProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }
            if (properties.Topic == null)
            {
                throw new ArgumentNullException("properties.Topic");
            }
            return new NonTemporaryTopicImpl(properties.Topic, true, properties.IsReceiveAllDeliverToOne);
        }

        /// <summary>
        /// Create <see cref="IXpe"/> instance
        /// </summary>
        /// <param name="xpeProperties">XPE initialization properties</param>
        /// <returns>Instance of <see cref="IXpe"/></returns>
        /// <exception cref="ArgumentNullException">if <code>xpeProperties</code> is null exception is thrown</exception>
        public IXpe CreateXpe(XpeProperties xpeProperties)
        {
            if (xpeProperties == null)
            {
                throw new ArgumentNullException(nameof(xpeProperties));
            }

            return new XpeImpl(xpeProperties);
        }

        /// <summary>
        /// Creates an IQueue instance.
        /// </summary>
        public IQueue CreateQueue(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            return new NonTemporaryQueueImpl(name, true);
        }

        /// <summary>
        /// Creates an IQueue instance using a fully qualified queue name.
        /// You can use this method to directly address a queue on a non default VirtualRouterName
        /// </summary>
        ///
        /// <param name="name">The name portion of the fully qualified queue name.</param>
        /// <param name="virtualRouterName">The VirtuaRouterName portion of the fully qualified queue name.</param>
        ///
        /// <exception cref="ArgumentNullException">If <code>name</code> is null.</exception>
        /// <exception cref="OperationErrorException">If unable to create a queue name based on the name and virtualRouterName</exception>
        public IQueue CreateQueue(string name, string virtualRouterName)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (virtualRouterName == null)
            {
                throw new ArgumentNullException("virtualRouterName");
            }

            string fullyQualifiedQueueName = null;
            // The fully qualified name is produced by the native library. A non-OK code or a null
            // result both end in the exception below.
            ReturnCode rc = MAdapter.MCreateQueueNetworkName(name, virtualRouterName, IntPtr.Zero, true, out fullyQualifiedQueueName);

            if (rc == ReturnCode.TALVOVIO_OK && fullyQualifiedQueueName != null)
            {
                return new NonTemporaryQueueImpl(fullyQualifiedQueueName, true);
            }

            throw new OperationErrorException(rc, string.Format("Failed to create queue name with name='{0}' an virtualRouterName='{1}'", name, virtualRouterName), null, true);
        }

        /// <summary>
        /// Creates an IMessage instance.
        /// </summary>
        public IMessage CreateMessage()
        {
            return MessageManager.CreateBasicMessage();
        }

        /// <summary>
        /// Create a Replication Group Message Id, using a sting representation of a rmip.
        /// The string must be a string created using either IReplicationGroupMessageId.ToString() or IReplicationGroupMessageId.ToFormattedString().
        /// </summary>
        ///
        /// <param name="rmidString">A string formatted using either IReplicationGroupMessageId.ToString() or IReplicationGroupMessageId.ToFormattedString().</param>
        /// <returns>Returns a replication group message id.</returns>
        public IReplicationGroupMessageId CreateReplicationGroupMessageId(string rmidString)
        {
            return ReplicationGroupMessageIdImpl.Create(rmidString);
        }

        /// <summary>
        /// Create an IClientName instance from a client name string
        /// </summary>
        /// <param name="clientName">A client name string</param>
        ///
        /// <returns>Returns an IClientName instance based on the clientName parameter</returns>
        public IClientName CreateClientName(string clientName)
        {
            return new ClientNameImpl(clientName, true);
        }

        /// <summary>
        /// Create an IDurableTopicEndPoint instance.
        /// </summary>
        /// <param name="name">name of the endpoint</param>
        /// <returns>A durable topic endpoint instance</returns>
        /// @deprecated Use <code>CreateDurableTopicEndpointEx(name)> instead.
        [Obsolete("Use CreateDurableTopicEndpointEx(...) instead")]
        public IDurableTopicEndpoint CreateDurableTopicEndpoint(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            return new DurableTopicEndPointImpl(name, true);
        }

        /// <summary>
        /// Create an ITopicDurableEndPoint instance.
        /// </summary>
        /// <param name="name">name of the endpoint</param>
        /// <returns>A durable topic endpoint instance</returns>
        public ITopicEndpoint CreateDurableTopicEndpointEx(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            return new DurableTopicEndPointImpl(name, true);
        }


        /// <summary>
        /// Create an ISubscriberEndpoint instance.
        /// Subscriber endpoints are used to receive untracked messages. As untracked means the messages aren't settled (ACK/NAK)
        /// the endpoints are either temporary or a durable endpoint with no (unsettled) message accumulation.
        /// </summary>
        /// <param name="associatedSession"></param>
        /// <returns></returns>
        public ISubscriberEndpoint CreateSubscriberEndpoint(ISession associatedSession)
        {
            if (associatedSession == null)
            {
                throw new ArgumentNullException("associatedSession");
            }
            SessionProperties sessionProps = associatedSession.Properties;
            if (sessionProps == null)
            {
                throw new ArgumentNullException("sessionProps");
            }
            // The endpoint takes the user name from the session's properties.
            return new SubscriberEndpointImpl(sessionProps.UserName, true);
        }

        /// <summary>
        /// Get last [Native] SDK error info. Sets the global state by clearing it!
        /// So a second call to this function would (most likely) only return empty/null values
        /// </summary>
        /// <returns>SDKErrorInfo instance or a null value
        /// if an unlikely internal error condition occurred</returns>
        public SDKErrorInfo GetLastSDKErrorInfo()
        {
            return MAdapter.MGetLastError();
        }

        /// <summary>
        /// Gets a global message level statistics value
        /// </summary>
        public long GetMessageLevelStat(MessageLevelStatistic stat)
        {
            return MAdapter.MGetMessageLevelStat(stat);
        }

        /// <summary>
        /// Gets a global quanta level statistics value
        /// </summary>
        public long GetQuantaLevelStat(QuantaLevelStatistic stat, int quantaIndex)
        {
            // Example: 0 through 4 are accepted and 5 or -1 throw. After this check the cast to
            // uint cannot wrap.
            if (quantaIndex < 0 || quantaIndex > 4)
            {
                throw new ArgumentOutOfRangeException("quantaIndex", "Must be in the interval [0,4]");
            }

            return MAdapter.MGetQuantaLevelStat(stat, (uint)quantaIndex);
        }

        /// <summary>
        /// Called from native code for each log line. No exception may leave this method back into
        /// the native caller, hence the catch-all below.
        /// </summary>
        void Context_LogCallbackFunc(ref LogCallbackInfo logInfo, IntPtr user)
        {
            string msg = null;

            try
            {
                // A zero pointer gives null here, which the loggers then receive as is.
                msg = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(logInfo.message);

                SolLogLevel logLevel = logInfo.level;

                var loggers = logInfo.category == SDKLogCategory.Application ? APPLOGGER : SDKLOGGER;

                // The level's numeric value is used directly as an index. The order of APPLOGGER
                // and SDKLOGGER (Emergency first, Debug last) must match the numeric values of
                // SolLogLevel. A value outside 0 to 7 throws and lands in the catch below.
                loggers[(int)logLevel](msg);
            }
            catch (Exception e)
            {
                try
                {
                    // Printing log callback messages in log LogLevels other than
                    // the ones supported by messages.
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    sb.Append("Application Log Delgate threw exception from unmanaged native callback");
                    sb.Append(",\nNative LogCallbackInfo = [");
                    // msg stays null or empty if the failure happened before or during the string
                    // conversion.
                    if (!string.IsNullOrEmpty(msg))
                    {
                        sb.AppendFormat(" MessageString = {0},", msg);
                    }
                    sb.AppendFormat(" MessageStringPointer = {0},", logInfo.message.ToString());
                    sb.AppendFormat(" Category = {0},", Enum.GetName(typeof(SDKLogCategory), logInfo.category));
                    sb.AppendFormat(" Level = {0},", Enum.GetName(typeof(SolLogLevel), logInfo.level));
                    // Drops the trailing comma left by the last AppendFormat.
                    sb.Length = sb.Length - 1;
                    sb.Append(" ]");
                    if (user != IntPtr.Zero)
                    {
                        sb.AppendFormat(",\nNative user_p {0}", user.ToString());
                    }
                    ContextFactoryProperties.WriteToConsoleError(new SolLogInfo
                        {
                            LoggerName = GetType()?.Name,
                            LogLevel = SolLogLevel.Critical,
                            DateTime = DateTime.Now,
                            LogException = e,
                            LogMessage = sb.ToString()
                        }
                    );
                }
                catch
                {
                    // We did our best effort, return
                }
            }
        }

        private delegate void LogToDelegate(string message);

        /// <summary>
        /// A Callback method that disposes of any context resources.
        /// @returns ture if context is present and now has been removed
        /// otherwise false</returns>
        /// @postcondition If this method returns true, then this
        /// ContextFactory instance must guarantee <code>getContexts()</code>
        /// method to remove any reference to the supplied context object
        /// </summary>
        /// <param name="ctx">reference to context to be released from context factory</param>
        public bool ReleaseDisposedContext(IContext ctx)
        {
            // Returns false when the context was not in the list, for example when it was already
            // removed.
            lock (ContextsSyncRoot)
            {
                return m_contexts.Remove(ctx);
            }
        }
    }
}
