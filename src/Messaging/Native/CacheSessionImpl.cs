/*
 * Wraps a native cache session created on a parent session and sends cache requests for topics
 * through it. The constructor validates and clones the properties, marshals them to unmanaged
 * strings and stores the returned native handle; a zero handle is what _IsDisposed reports as
 * disposed. A request with an event handler wraps that handler in a nested adapter whose delegate
 * is passed to native code. The adapter registers itself in this session's set and leaves it after
 * its callback, or right away when the send returns anything but OK or IN_PROGRESS. Dispose
 * unregisters from the parent session (only when called directly), destroys the native session and
 * clears the adapter set.
 */
using System;
using BrireRen.Talvovio.Messaging.Native.Interop;
using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
    internal class CacheSessionImpl : Cache.ICacheSession
    {
        static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(CacheSessionImpl));

        private Cache.CacheSessionProperties m_cacheSessionProperties;
        private SessionImpl m_parentSession = null;

        /// <summary>
        /// Native cache session handle set by MCacheSessionCreate; _IsDisposed treats IntPtr.Zero
        /// as disposed.
        /// </summary>
        private IntPtr m_opaque = IntPtr.Zero;


        /// <summary>
        /// Holds each pending CacheRequestEventAdapter so that it and its delegate stay reachable
        /// from this session while native code may still call back. Without this, the garbage
        /// collector could collect a delegate that only unmanaged code refers to.
        /// </summary>
        private SynchronizedObjectHashSet m_cacheRequestsDelegateInstanceManager = new SynchronizedObjectHashSet();

        internal SynchronizedObjectHashSet GetCacheRequestsInstanceManager()
        {
            return m_cacheRequestsDelegateInstanceManager;
        }

        internal CacheSessionImpl(SessionImpl parentSession, Cache.CacheSessionProperties cacheSessionProperties)
        {
            // Null properties or session raise ArgumentNullException. A null or whitespace-only
            // CacheName, or a negative MaxMessagesPerTopic, MaxMessageAgeInSecs or
            // CacheRequestTimeoutInMsecs, raises ArgumentOutOfRangeException. Zero passes every
            // numeric check.
            if (cacheSessionProperties == null)
            {
                throw new System.ArgumentNullException("cacheSessionProperites");
            }
            if (parentSession == null)
            {
                throw new System.ArgumentNullException("parentSession");
            }
            m_parentSession = parentSession;
            if (cacheSessionProperties.CacheName == null)
            {
                throw new System.ArgumentOutOfRangeException("CacheName", "CacheName must not be null");
            }
            // Trimming first means a name such as "   " is rejected like an empty one.
            if (cacheSessionProperties.CacheName.Trim().Equals(""))
            {
                throw new System.ArgumentOutOfRangeException("CacheName", "CacheName must not be an empty string");
            }
            if (cacheSessionProperties.MaxMessagesPerTopic < 0)
            {
                throw new System.ArgumentOutOfRangeException("MaxMessagesPerTopic", "MaxMessagesPerTopic must not be a negative number");
            }
            if (cacheSessionProperties.MaxMessageAgeInSecs < 0)
            {
                throw new System.ArgumentOutOfRangeException("MaxMessageAgeInSecs", "MaxMessageAgeInSecs must not be a negative number");
            }
            if (cacheSessionProperties.CacheRequestTimeoutInMsecs < 0)
            {
                throw new System.ArgumentOutOfRangeException("CacheRequestTimeoutInMsecs", "CacheRequestTimeoutInMsecs must not be a negative number");
            }

            // Everything after this point, including the marshalling, works from this Clone rather
            // than the caller's object.
            m_cacheSessionProperties = (Cache.CacheSessionProperties)cacheSessionProperties.Clone();

            // The unmanaged strings live only for the create call; the using block disposes them
            // right after it returns, whatever the result.
            using (UnManagedStrings strings = CustomMarshaller.DoMarshal(m_cacheSessionProperties))
            {
                // Any non-OK result from MCacheSessionCreate is passed to GuardAgainstNotOk
                // together with the class logger.
                Utilities.GuardAgainstNotOk(MAdapter.MCacheSessionCreate(m_parentSession.GetUnmanagedHandle(), strings.MarshalledData, out m_opaque),
                                            "Failed to create a cache session instance", true, logger);
            }
        }

        internal IntPtr GetUnmanagedHandle()
        {
            return m_opaque;
        }

        /**
                * Test event handler. Not actually being used.
                * opaqueSession Unique oppaque pointer corresponding to a session.
                * eventInfoPtr Pointer to marshalled cache session event data, only valid during callback execution.
                * user The user pointer set on the cache session properties. <i>No longer used.</i>
                */
        static void MySolCacheEventCallbackFuncHandle(IntPtr opaqueSession, IntPtr eventInfoPtr, IntPtr user)
        {

            System.Console.Error.WriteLine("Called My Delegate");
            Cache.CacheRequestEventArgs cacheRequestEvent = (Cache.CacheRequestEventArgs)
                                                      CustomMarshaller.getCacheRequestEvent(eventInfoPtr);
            if (cacheRequestEvent != null)
            {
                try
                {
                    System.Console.Error.WriteLine(cacheRequestEvent);
                }
                catch (System.Exception e)
                {
                    if (logger.IsWarnEnabled)
                    {
                        logger.WarnException("Client application threw an exception cache session event handler ", e);
                    }
                }
            }
            else
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("Unable to marshal cache request event in event handler");
                }
            }

        }

        public ISession GetSession()
        {
            return m_parentSession;
        }

        /// <summary>
        /// Handler-less send: after the state and argument checks it sends with a null callback. OK
        /// and WOULD_BLOCK are returned to the caller. Other codes go through
        /// GuardAgainstFailOrNotReady, and the code is returned if that call returns.
        /// </summary>
        private ReturnCode _SendCacheRequest(long requestId, ITopic topic, bool subscribe,
                                             Cache.CacheLiveDataAction liveDataAction,
                                             MAdapter.CacheRequestOptions opts)
        {
            if (_IsDisposed())
            {
                throw new System.ObjectDisposedException("Cannot SendRequest over a disposed cache session");
            }
            if (topic == null)
            {
                throw new System.ArgumentNullException("topic");
            }
            // Negative IDs are rejected before the cast to ulong, which would otherwise turn -1
            // into 18446744073709551615.
            if (requestId < 0)
            {
                throw new System.ArgumentOutOfRangeException("requestId", "requestId must be a positive integer");
            }
            ReturnCode rc = MAdapter.MCacheSessionSendRequest(m_opaque, (ulong)requestId, topic,
                                        subscribe, liveDataAction, null, opts);
            if (rc == ReturnCode.TALVOVIO_OK || rc == ReturnCode.TALVOVIO_WOULD_BLOCK)
            {
                return rc;
            }
            Utilities.GuardAgainstFailOrNotReady(rc, "Failed to make a cache request", true, logger);
            return rc;
        }

        private ReturnCode _SendCacheRequest(long requestId, ITopic topic, bool subscribe,
                                             Cache.CacheLiveDataAction liveDataAction,
                                             System.EventHandler<Cache.CacheRequestEventArgs> cacheRequestEventHandler,
                                             MAdapter.CacheRequestOptions opts)
        {
            if (_IsDisposed())
            {
                throw new System.ObjectDisposedException("Cannot SendRequest over a disposed cache session");
            }
            if (topic == null)
            {
                throw new System.ArgumentNullException("topic");
            }
            if (requestId < 0)
            {
                throw new System.ArgumentOutOfRangeException("requestId", "requestId must be a positive integer");
            }
            if (cacheRequestEventHandler == null)
            {
                throw new System.ArgumentNullException("cacheRequestEventHandler");
            }

            // Creating the adapter registers it in m_cacheRequestsDelegateInstanceManager. Each
            // exit below therefore either leaves it for its callback to release or calls Release.
            CacheRequestEventAdapter adapter = new CacheRequestEventAdapter(cacheRequestEventHandler, this);

            ReturnCode rc = MAdapter.MCacheSessionSendRequest(m_opaque, (ulong)requestId, topic,
                                        subscribe, liveDataAction, adapter.GetDelegate(), opts);
            // OK and IN_PROGRESS keep the adapter registered; its callback releases it when it
            // fires.
            if (rc == ReturnCode.TALVOVIO_OK || rc == ReturnCode.TALVOVIO_IN_PROGRESS)
            {
                return rc;
            }
            else if (rc == ReturnCode.TALVOVIO_WOULD_BLOCK)
            {
                // WOULD_BLOCK returns the code to the caller, but only after the adapter leaves
                // the set.
                adapter.Release();
                return rc;
            }
            // For any other code the adapter leaves the set before the failure is reported.
            adapter.Release();
            Utilities.GuardAgainstFailOrNotReady(rc, "Failed to make a cache request", true, logger);
            return rc;
        }

        public ReturnCode SendCacheRequest(long requestId, ITopic topic, bool subscribe,
                                           Cache.CacheLiveDataAction liveDataAction,
                                           long startSeqNumber, long endSeqNumber)
        {
            // The sequence range travels in the options object; the overloads without a range pass
            // null options.
            MAdapter.CacheRequestOptions opts = new MAdapter.CacheRequestOptions()
            {
                startSeqNumber = startSeqNumber,
                endSeqNumber = endSeqNumber
            };
            return _SendCacheRequest(requestId, topic, subscribe, liveDataAction, opts);
        }

        public ReturnCode SendCacheRequest(long requestId, ITopic topic, bool subscribe,
                                           Cache.CacheLiveDataAction liveDataAction)
        {
            return _SendCacheRequest(requestId, topic, subscribe, liveDataAction, null);
        }

        public ReturnCode SendCacheRequest(long requestId, ITopic topic, bool subscribe,
                                           Cache.CacheLiveDataAction liveDataAction,
                                           System.EventHandler<Cache.CacheRequestEventArgs> cacheRequestEventHandler,
                                           long startSeqNumber, long endSeqNumber)
        {
            MAdapter.CacheRequestOptions opts = new MAdapter.CacheRequestOptions()
            {
                startSeqNumber = startSeqNumber,
                endSeqNumber = endSeqNumber
            };
            return _SendCacheRequest(requestId, topic, subscribe, liveDataAction, cacheRequestEventHandler, opts);
        }

        public ReturnCode SendCacheRequest(long requestId, ITopic topic, bool subscribe,
                                           Cache.CacheLiveDataAction liveDataAction,
                                           System.EventHandler<Cache.CacheRequestEventArgs> cacheRequestEventHandler)
        {
            return _SendCacheRequest(requestId, topic, subscribe, liveDataAction, cacheRequestEventHandler, null);
        }


        public ReturnCode CancelCacheRequests()
        {
            if (_IsDisposed())
            {
                throw new System.ObjectDisposedException("Cannot CancelCacheRequests over a disposed cache session");
            }

            // Cancels through the native handle, then passes the code to
            // GuardAgainstFailOrNotReady before returning it.
            ReturnCode rc = MAdapter.MCacheSessionCancelRequests(m_opaque);
            Utilities.GuardAgainstFailOrNotReady(rc, "Failed to cancel cache requests", true, logger);
            return rc;
        }

        internal bool _IsDisposed()
        {
            return m_opaque == IntPtr.Zero;
        }

        private void FreeAggregates()
        {
        }

        private ReturnCode FreeUnmanaged()
        {
            // Free unmanaged cache session resources when this CacheSessionImpl instance is being disposed
            if (m_opaque != IntPtr.Zero)
            {
                // MCacheSessionDestroy takes the handle by ref. The adapter set is cleared only
                // here, when a native session existed and destroy was attempted.
                ReturnCode rc = MAdapter.MCacheSessionDestroy(ref m_opaque);
                m_cacheRequestsDelegateInstanceManager.Clear();
                return rc;
            }
            return ReturnCode.TALVOVIO_OK;
        }


        protected virtual void Dispose(bool disposing)
        {
            if (_IsDisposed())
            {
                return;
            }
            // Only an explicit Dispose unregisters from the parent session's cache session list,
            // with a warning if the session wasn't there. The finalizer path skips this, but both
            // paths destroy the native session.
            if (disposing)
            {
                FreeAggregates();
                bool success = m_parentSession.ReleaseDisposedCacheSession(this);
                if (logger.IsWarnEnabled && !success)
                {
                    logger.Warn(string.Format("In Dispose: CacheSession was expected to be in " +
                                                "Session '{0}' session caches list", m_parentSession));
                }
            }

            try
            {
                ReturnCode rc = FreeUnmanaged();

                // The handle left after destroy and the return code go to
                // GuardAgainstInconsistentState. Exceptions here are logged as critical and not
                // rethrown.
                Utilities.GuardAgainstInconsistentState(logger, m_opaque, rc, "cache session");
            }
            catch (System.Exception e)
            {
                if (logger.IsCriticalEnabled)
                {
                    logger.CriticalException("Failed to free cache session", e);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~CacheSessionImpl()
        {
            Dispose(false);
        }

        // Ref: https://www.codeproject.com/Articles/30216/Understanding-Event-Handling-in-C-NET (Writing an event adapter)
        internal sealed class CacheRequestEventAdapter
        {
            /// <summary>
            /// Each adapter serves one request: it pairs the caller's handler with a native
            /// callback delegate bound to this instance and records the cache session to use as
            /// sender.
            /// </summary>
            private System.EventHandler<Cache.CacheRequestEventArgs> m_cacheRequestEventHandler;
            private SolCacheEventCallbackFunc m_delegate;
            private Cache.ICacheSession m_cacheSession;

            internal CacheRequestEventAdapter(System.EventHandler<Cache.CacheRequestEventArgs> cacheRequestEventHandler,
                                              Cache.ICacheSession cacheSession)
            {
                m_cacheRequestEventHandler = cacheRequestEventHandler;
                // The delegate is created once and kept in a field, so the same instance given to
                // native code stays referenced by the adapter.
                m_delegate = new SolCacheEventCallbackFunc(SolCacheEventCallbackFuncHandle);
                m_cacheSession = cacheSession;
                ((CacheSessionImpl)m_cacheSession).GetCacheRequestsInstanceManager().Add(this);
            }


            internal SolCacheEventCallbackFunc GetDelegate()
            {
                return m_delegate;
            }


            /// <summary>
            /// Removes this adapter from the session's set; it is called after the callback and
            /// when a send does not start.
            /// </summary>
            internal void Release()
            {
                ((CacheSessionImpl)m_cacheSession).GetCacheRequestsInstanceManager().Remove(this);
            }


            /// <summary>
            /// Called from native code: it marshals the event data, which is valid only during this
            /// callback, and invokes the handler with the cache session as sender. Handler
            /// exceptions are logged as warnings instead of propagating to the native caller, and a
            /// marshalling failure is logged as an error.
            /// </summary>
            private void SolCacheEventCallbackFuncHandle(IntPtr opaqueSession, IntPtr eventInfoPtr, IntPtr user)
            {
                Cache.CacheRequestEventArgs cacheRequestEvent = (Cache.CacheRequestEventArgs)
                                                          CustomMarshaller.getCacheRequestEvent(eventInfoPtr);
                if (cacheRequestEvent != null)
                {
                    try
                    {
                        m_cacheRequestEventHandler.Invoke(m_cacheSession, cacheRequestEvent);
                    }
                    catch (System.Exception e)
                    {
                        if (logger.IsWarnEnabled)
                        {
                            logger.WarnException("Client application threw an exception cache session event handler ", e);
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("Unable to marshal cache request event in event handler");
                    }
                }
                // Release runs after every callback, successful or not, so a completed request no
                // longer holds the adapter in the set.
                Release();
            }
        }
    }
}
