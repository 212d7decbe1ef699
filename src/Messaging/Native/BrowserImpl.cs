/*
 * Lets a caller browse a queue. It opens a client-ack flow on the queue through the parent session
 * and buffers each delivered message in a blocking queue. Messages are handed out through GetNext,
 * GetNextNoWait and HasMore, and Remove acknowledges a message by its ADMessageId. When the buffer
 * falls below 30% of the transport window, the next read calls Start on the flow. Flow error
 * events mark the browser closed, close the buffer with a stored exception and make later Remove
 * calls throw that exception; Dispose disposes the flow, closes the buffer and unregisters from
 * the session.
 */
using System;
using System.Collections.Concurrent;
using BrireRen.Talvovio.Utils.Types;
using BrireRen.Talvovio.Utils.Logger;

namespace BrireRen.Talvovio.Messaging.Native
{
    internal class BrowserImpl : IBrowser
    {
        static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(BrowserImpl));

        /// <summary>
        /// Filled by HandleMessageEvent from the flow's message callback and drained by the GetNext
        /// methods; flow errors and Dispose close it.
        /// </summary>
        private BlockingQueue<IMessage> m_messageQueue = new BlockingQueue<IMessage>();
        private readonly IFlow m_browserFlow;
        private SessionImpl m_parentSession;
        private BrowserProperties m_browserProperties;
        private IEndpoint m_endpoint;
        private readonly int m_waitTimeoutInMsecs;
        private readonly int m_lowerThreshold;
        readonly string TALVOVIO_PROP_ENABLE_VAL = "1";
        readonly string TALVOVIO_FLOW_PROP_BROWSER = "FLOW_BROWSER";
        /// <summary>
        /// Fraction of TransportWindowSize below which a read restarts the flow: for a window of
        /// 100 the threshold is (int)(100 * 0.3f) = 30.
        /// </summary>
        readonly float LOWER_MULTIPLIER = 0.3f;
        /// <summary>
        /// m_closed and m_closedException are written from HandleFlowEvent and read by callers of
        /// GetNext and Remove, so both are volatile.
        /// </summary>
        private volatile bool m_closed = false;
        private volatile Exception m_closedException;


        public BrowserImpl(SessionImpl parentSession, IEndpoint endpointToBrowse, BrowserProperties browserProperties)
        {
            if (parentSession != null)
            {
                m_parentSession = parentSession;
            }
            else
            {
                throw new ArgumentNullException("parentSession", "Parameter ctxProps cannot be null");
            }
            // Validation runs before the properties are cloned, so a null BrowserProperties raises
            // ArgumentNullException instead of failing inside Clone.
            Validate(endpointToBrowse, browserProperties);
            m_browserProperties = (BrowserProperties)browserProperties.Clone();
            m_endpoint = endpointToBrowse;
            m_waitTimeoutInMsecs = m_browserProperties.WaitTimeout;
            m_lowerThreshold = (int)(m_browserProperties.TransportWindowSize * LOWER_MULTIPLIER);

            // Fixed flow settings: the bind blocks for up to 60000 ms with 6 retries, the flow
            // starts at once, and it uses client ack with an ack threshold of 1. The selector,
            // window size and reconnect settings come from the browser properties.
            FlowProperties flowProps = new FlowProperties();
            flowProps.BindBlocking = true;
            flowProps.AckMode = MessageAckMode.ClienAck;
            flowProps.FlowStartState = true;
            flowProps.BindTimeoutInMsecs = 60000;
            flowProps.BindRetries = 6;
            flowProps.AckThreshold = 1;
            flowProps.Selector = m_browserProperties.Selector;
            flowProps.WindowSize = m_browserProperties.TransportWindowSize;
            flowProps.MaxReconnectTries = m_browserProperties.MaxReconnectTries;
            flowProps.ReconnectRetryIntervalMs = m_browserProperties.ReconnectRetryIntervalMs;
            // Marks the flow as a browser flow. With client ack, this class acknowledges
            // messages only through Remove.
            flowProps.SetPropertyValue(TALVOVIO_FLOW_PROP_BROWSER, TALVOVIO_PROP_ENABLE_VAL);
            try
            {
                // Both handlers are bound to this instance, so messages arrive at
                // HandleMessageEvent and flow events at HandleFlowEvent. A creation failure is
                // rethrown with the same return code, a browser prefix on the message and the
                // original as inner exception.
                m_browserFlow = parentSession.CreateFlow(flowProps, m_endpoint, null,
                                                         new EventHandler<MessageEventArgs>(HandleMessageEvent),
                                                         new EventHandler<FlowEventArgs>(HandleFlowEvent));
            }
            catch (OperationErrorException e)
            {
                throw new OperationErrorException(e.ReturnCode, "Failed to create browser: " + e.Message, e);
            }
        }

        private void Validate(IEndpoint endPointToBrowse, BrowserProperties browserProperties)
        {
            if (endPointToBrowse == null)
            {
                throw new ArgumentNullException("endPointToBrowse");
            }
            if (browserProperties == null)
            {
                throw new ArgumentNullException("browserProperties");
            }
            // Only queues can be browsed; any other endpoint type raises
            // ArgumentOutOfRangeException.
            if (!(endPointToBrowse is IQueue))
            {
                throw new ArgumentOutOfRangeException("endPointToBrowse must be an instance of IQueue");
            }
        }

        /// <summary>
        /// Maps the closing event to an error subcode: DownError gives UnexpectedUnbind,
        /// ParentSessionDown gives SessionNotEstablished, and anything else, including
        /// BindFailedError, gives InternalError. The detail text is the event and its info joined
        /// by a colon, for example "DownError:" followed by args.Info.
        /// </summary>
        private Exception CreateException(Object source, FlowEventArgs args)
        {
            SDKErrorSubcode subcode;
            if (args.Event == FlowEvent.DownError)
            {
                subcode = SDKErrorSubcode.UnexpectedUnbind;
            }
            else if (args.Event == FlowEvent.ParentSessionDown)
            {
                subcode = SDKErrorSubcode.SessionNotEstablished;
            }
            else
            {
                subcode = SDKErrorSubcode.InternalError;
            }
            SDKErrorInfo info = new SDKErrorInfo(subcode, args.ResponseCode, args.Event + ":" + args.Info);
            return new OperationErrorException(info, "Browser flow is closed");
        }

        public void HandleFlowEvent(object sender, FlowEventArgs args)
        {
            if (args == null)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("In BrowserImpl.HandleFlowEvent args was null");
                }
                return;
            }

            switch (args.Event)
            {
                // Up, active, inactive and reconnect events need no action, so a reconnecting flow
                // leaves the browser open.
                case FlowEvent.UpNotice:
                case FlowEvent.FlowActive:
                case FlowEvent.FlowInactive:
                case FlowEvent.Reconnecting:
                case FlowEvent.Reconnected:
                    {
                        break;
                    }
                case FlowEvent.DownError:
                case FlowEvent.BindFailedError:
                case FlowEvent.ParentSessionDown:
                    {
                        // The exception is stored before m_closed is set, so Remove, which throws
                        // m_closedException after seeing m_closed true, doesn't find it null.
                        m_closedException = CreateException(sender, args);
                        m_closed = true;
                        m_messageQueue.Close(m_closedException);
                        break;
                    }
                default:
                    {
                        if (logger.IsInfoEnabled)
                        {
                            logger.Info("Received a browser flow event of " + args.ToString());
                        }
                        break;
                    }
            }
        }

        public void HandleMessageEvent(object source, MessageEventArgs args)
        {
            // A null message is logged and dropped rather than enqueued.
            if (args.Message == null)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("HandleMessageEvent returned args.Message == null");
                }
            }
            else
            {
                try
                {
                    // Any Enqueue exception, such as one from a closed buffer, is caught and
                    // logged at debug level. This keeps it from propagating back into the flow
                    // callback.
                    m_messageQueue.Enqueue(args.Message);
                }
                catch (Exception e)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugException("Browser internal message queue is closed for incoming messages", e);
                    }
                }
            }
        }

        public bool HasMore()
        {
            Utilities.GuardAgainstAlreadyDisposed(Disposed, "IBrowser.HasMore()");
            return m_messageQueue.HasMore();
        }

        public IMessage GetNext()
        {
            Utilities.GuardAgainstAlreadyDisposed(Disposed, "IBrowser.GetNext()");
            // With a threshold of 30, a read that finds 29 buffered messages calls Start before
            // dequeuing, while one that finds 30 does not. After a flow error no restart is
            // attempted. Dequeue waits up to the WaitTimeout from the browser properties.
            if (m_messageQueue.Count < m_lowerThreshold && !m_closed)
            {
                logger.Info("Start Browser flow on Count = " + m_messageQueue.Count);
                m_browserFlow.Start();
            }
            return m_messageQueue.Dequeue(m_waitTimeoutInMsecs);
        }

        public IMessage GetNext(int timeout)
        {
            Utilities.GuardAgainstAlreadyDisposed(Disposed, "IBrowser.GetNext(int)");
            // Same restart rule as GetNext(), but the dequeue waits for the caller's timeout
            // instead of the configured one.
            if (m_messageQueue.Count < m_lowerThreshold && !m_closed)
            {
                logger.Info("Start Browser flow on Count = " + m_messageQueue.Count);
                m_browserFlow.Start();
            }
            return m_messageQueue.Dequeue(timeout);
        }

        public IMessage GetNextNoWait()
        {
            Utilities.GuardAgainstAlreadyDisposed(Disposed, "IBrowser.GetNext(int)");
            // Applies the same restart rule without logging, then takes a message only if one is
            // already buffered.
            if (m_messageQueue.Count < m_lowerThreshold && !m_closed)
            {
                m_browserFlow.Start();
            }
            return m_messageQueue.DequeueNoWait();
        }

        public void Remove(IMessage msg)
        {
            Utilities.GuardAgainstAlreadyDisposed(Disposed, "IBroswer:Remove(IMessage)");
            if (msg == null)
            {
                throw new ArgumentNullException("msg");
            }
            // Once the flow has closed, the stored closing exception is thrown instead of
            // acknowledging.
            if (!m_closed)
            {
                m_browserFlow.Ack(msg.ADMessageId);
            }
            else
            {
                throw m_closedException;
            }
        }

        public void Remove(long ADMessageId)
        {
            Utilities.GuardAgainstAlreadyDisposed(Disposed, "IBroswer:Remove(IMessage)");
            // Same as Remove(IMessage) but takes the ADMessageId directly, so there is no null
            // check.
            if (!m_closed)
            {
                m_browserFlow.Ack(ADMessageId);
            }
            else
            {
                throw m_closedException;
            }
        }

        internal bool Disposed
        {
            get
            {
                // Disposed depends on the flow: it is true when no flow exists or the flow reports
                // itself disposed. Disposing the flow in FreeAggregates is therefore what marks
                // this browser disposed.
                return m_browserFlow == null || ((FlowImpl)m_browserFlow)._IsDisposed();
            }
        }

        internal bool _IsDisposed()
        {
            return Disposed;
        }

        private void FreeAggregates()
        {
            if (m_browserFlow != null)
            {
                m_browserFlow.Dispose();
            }
            if (m_messageQueue != null)
            {
                m_messageQueue.Close();
            }
        }

        private ReturnCode FreeUnmanaged()
        {
            return ReturnCode.TALVOVIO_OK;
        }

        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose returns here because the flow is already disposed.
            if (Disposed)
            {
                return;
            }
            // On the finalizer path (disposing false) the flow and buffer are managed objects and
            // are left alone. The session is still asked to drop this browser.
            if (disposing)
            {
                FreeAggregates();
            }
            try
            {
                FreeUnmanaged();
                // A false result from ReleaseDisposedBrowser is only logged as a warning.
                bool success = m_parentSession.ReleaseDisposedBrowser(this);
                if (logger.IsWarnEnabled && !success)
                {
                    logger.Warn(String.Format("In Dispose: Browser was expected to be in Session '{0}' browsers list", m_parentSession));
                }

            }
            catch (Exception e)
            {
                // Failures while releasing are logged as critical and not rethrown, so neither
                // Dispose nor the finalizer throws from this step.
                if (logger.IsCriticalEnabled)
                {
                    logger.CriticalException("Failed to free browser", e);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BrowserImpl()
        {
            Dispose(false);
        }
    }
}
