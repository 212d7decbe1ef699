namespace BrireRen.Talvovio.Messaging.Native
{
    using System;
    using System.Collections.Generic;
    using BrireRen.Talvovio.Messaging;
    using BrireRen.Talvovio.Messaging.Native.Interop;
    using BrireRen.Talvovio.Utils.Logger;
    using BrireRen.Talvovio.Utils.Types;

    /// <summary>
    /// Owns one native context handle and the sessions created on it. The handle being zero is what
    /// marks the instance as disposed.
    /// </summary>
    internal sealed class ContextImpl : IContext
    {
        IntPtr m_opaque = IntPtr.Zero;
        ContextProperties m_ctxProps;
        SynchronizedObjectHashSet m_timersManager = new SynchronizedObjectHashSet();
        ContextCreateFuncInfo m_funcInfo;
        List<ISession> m_sessions = new List<ISession>();

        private static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(ContextImpl));

        internal ContextImpl(ContextProperties ctxProps, EventHandler<ContextEventArgs> contextEventHandler)
        {
            if (ctxProps != null)
            {
                // Cloned so later changes to the caller's properties object do not affect this
                // context.
                m_ctxProps = (ContextProperties)ctxProps.Clone();
            }
            else
            {
                throw new ArgumentNullException("ctxProps", "Parameter ctxProps cannot be null");
            }

            m_funcInfo = new ContextCreateFuncInfo();
            // No file descriptor register or unregister functions are supplied to the native
            // context.
            m_funcInfo.RegFdInfo.RegFdFunc = null;
            m_funcInfo.RegFdInfo.UnregFdFunc = null;

            using (UnManagedStrings props = CustomMarshaller.DoMarshal(m_ctxProps))
            {
                Utilities.GuardAgainstNotOk(
                    MAdapter.MContextCreate(props.MarshalledData,
                    out m_opaque, ref m_funcInfo, (uint)CustomMarshaller.SizeOf(m_funcInfo)),
                "Failed to create a context instance", true, logger);
            }
        }

        internal IntPtr GetUnmanagedHandle()
        {
            return m_opaque;
        }

        internal SynchronizedObjectHashSet GetTimerTaskInstanceManager()
        {
            return m_timersManager;
        }

        void FreeAggregates()
        {
            // Sessions returns a snapshot, so disposing a session can change m_sessions without
            // breaking the loop.
            lock ((((System.Collections.ICollection)m_sessions).SyncRoot))
            {
                foreach (ISession session in Sessions)
                {
                    session.Dispose();
                }

                m_sessions.Clear();
            }
        }

        ReturnCode FreeUnmanaged()
        {
            ReturnCode retCode = ReturnCode.TALVOVIO_OK;
            // A zero handle means there is nothing to destroy, and OK is returned.
            if (m_opaque != IntPtr.Zero)
            {
                // The handle is passed by ref, so whatever the native call leaves in m_opaque
                // decides what _IsDisposed reports afterwards.
                retCode = MAdapter.MContextDestroy(ref m_opaque);
                // Force release references to timer tasks that was still
                // may be alive just after context was destroyed to avoid
                // emitting warnings...
                m_timersManager.Clear();
            }
            return retCode;
        }

        void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls, and the finalizer after an explicit Dispose, do
            // nothing.
            if (_IsDisposed())
            {
                return;
            }

            if (!_IsDisposed())
            {
                Stop();
            }

            // Sessions are disposed only on an explicit Dispose, not from the finalizer.
            if (disposing)
            {
                FreeAggregates();
            }

            // Failures in the native destroy and the factory release are logged rather than
            // thrown, so the finalizer path does not throw from here.
            try
            {
                ReturnCode retCode = FreeUnmanaged();
                // Before doing anything else, we need to notify the
                // singleton ContextFactory instance that another context
                // has been destroyed, if client did not call dispose it is an error...
                if (!ContextFactory.Instance.ReleaseDisposedContext(this))
                {
                    if (logger.IsWarnEnabled)
                    {
                        logger.Warn(String.Format("In Dispose: Context '{0}' was not in ContextFactory's contexts list", this));
                    }
                }

                // Checked after the factory release, so an inconsistent handle is reported even
                // once the factory has dropped the context.
                Utilities.GuardAgainstInconsistentState(logger, m_opaque, retCode, "context");
            }
            catch (Exception ex)
            {
                if (logger.IsCriticalEnabled)
                {
                    logger.CriticalException("Failed to free context", ex);
                }
            }
        }

        // Read this internal method to check if this instance is disposed. No need
        // to handle it thread safely, since it is simple convention, only to be used
        // inside this class anyway...
        internal bool _IsDisposed()
        {
            return m_opaque == IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ContextImpl()
        {
            Dispose(false);
        }

        /// <summary>
        /// Start and operate this Context. Since the SDK uses only
        /// thread of execution that are meant to be driven by user
        /// thread explicitly. This method is expected to be called
        /// once by this instance.
        /// </summary>
        public void Start()
        {
            // Only rejects a disposed context. There is no other start work.
            if (_IsDisposed())
            {
                throw new ObjectDisposedException(
                    "Cannot start a disposed context");
            }
        }

        /// <summary>
        /// see description in interface IContext
        /// </summary>
        public void Stop()
        {
            // Only rejects a disposed context. Dispose reaches this only while the handle is still
            // set, so it does not throw there.
            if (_IsDisposed())
            {
                throw new ObjectDisposedException(
                    "Cannot Stop a disposed context");
            }
        }

        /// <summary>
        /// See description in interface IContext
        /// </summary>
        public ISession CreateSession(SessionProperties props,
            EventHandler<MessageEventArgs> messageEventHandler,
            EventHandler<SessionEventArgs> sessionEventHandler)
        {
            if (_IsDisposed())
            {
                throw new ObjectDisposedException(
                    "Cannot create a session on a disposed context");
            }
            SessionImpl session = new SessionImpl(this, props,
                messageEventHandler, sessionEventHandler);
            lock ((((System.Collections.ICollection)m_sessions).SyncRoot))
            {
                m_sessions.Add(session);
            }
            return session;
        }

        /// <summary>
        /// See description in interface IContext
        /// </summary>
        public IList<ISession> Sessions
        {
            get
            {
                lock ((((System.Collections.ICollection)m_sessions).SyncRoot))
                {
                    m_sessions.RemoveAll(SessionImplIsDisposedPredicate);
                    List<ISession> sessions = new List<ISession>();
                    foreach (ISession sess in m_sessions)
                    {
                        sessions.Add(sess);
                    }
                    return sessions.AsReadOnly();
                }
            }
        }

        private static bool SessionImplIsDisposedPredicate(ISession session)
        {
            return ((SessionImpl)session)._IsDisposed();
        }
        /// <summary>
        /// see IContext description
        /// </summary>
        public ContextProperties Properties
        {
            get
            {
                // Returns a copy each time, so callers cannot change the stored properties.
                return (ContextProperties)m_ctxProps.Clone();
            }
        }

        /// <summary>
        /// Same as CreateSession, except the destroy hook and its closure are handed to
        /// SessionImpl.CreateSessionImpl.
        /// </summary>
        internal ISession CreateSessionEx<T>(SessionProperties props, EventHandler<MessageEventArgs> messageEventHandler, EventHandler<SessionEventArgs> sessionEventHandler, Action<T> topicDispatchDestroyHook, T closure)
        {
            if (_IsDisposed())
            {
                throw new ObjectDisposedException(
                    "Cannot create a session on a disposed context");
            }
            SessionImpl session = SessionImpl.CreateSessionImpl(this, props, messageEventHandler, sessionEventHandler, topicDispatchDestroyHook, closure);
            lock ((((System.Collections.ICollection)m_sessions).SyncRoot))
            {
                m_sessions.Add(session);
            }
            return session;
        }

        /// <summary>
        /// Remove session from the list of sessions still owned by this <code>IContext</code>
        /// instance.
        /// </summary>
        /// <param name="sessionImpl">instance reference of
        /// <code>ISession</code> implementation to remove from list of
        /// currently managed sessions.</param>
        /// <returns>True if reference was removed, otherwise false is returned.</returns>
        public bool ReleaseDisposedSession(SessionImpl sessionImpl)
        {
            // Returns false when the session was not in the list.
            lock ((((System.Collections.ICollection)m_sessions).SyncRoot))
            {
                return m_sessions.Remove(sessionImpl);
            }
        }
    }
}
