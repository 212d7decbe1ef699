/*
 * Wraps a native transacted session created under a parent SessionImpl, running commit, rollback
 * and send as MAdapter calls on the opaque handle m_Opaque. Flows created here are tracked both in
 * m_Flows and in the parent session. CreateFlow, Commit, Rollback and Send first call
 * CheckDisposed, which treats a zero handle as disposed. Disposal disposes the tracked flows when
 * not finalizing, destroys the native handle and removes this session from the parent's list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrireRen.Talvovio.Messaging.Native.Interop;
using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
   internal sealed class TransactedSessionImpl : ITransactedSession, IUnmanagedResource
   {
      internal TransactedSessionImpl(SessionImpl parentSession, TransactedSessionProperties properties)
      {
         if (properties == null)
         {
            throw new ArgumentNullException("properties", "Parameter ctxProps cannot be null");
         }
         if (parentSession == null)
         {
            throw new ArgumentNullException("parentSession", "Parameter ctxProps cannot be null");
         }

         // Cloning keeps later changes to the caller's properties object from affecting this
         // session.
         m_Properties = (TransactedSessionProperties)properties.Clone();
         m_ParentSession = parentSession;

         // The marshalled property strings are needed only for the native create call and are
         // released when the using block ends.
         using (UnManagedStrings strings = CustomMarshaller.DoMarshal(m_Properties))
         {
            Utilities.GuardAgainstFailOrNotReady(MAdapter.MSessionCreateTransactedSession(m_ParentSession.GetUnmanagedHandle(), strings.MarshalledData, out m_Opaque), "Failed to create a transacted session instance", true, logger);
         }
      }

      #region ITransactedSession Members

      public IntPtr GetUnmanagedHandle()
      {
         return m_Opaque;
      }
      public String SessionName
      {
         get
         {
            String sessionName;
            // Read from the native layer on every access; any code other than TALVOVIO_OK throws
            // OperationErrorException.
            ReturnCode rc = MAdapter.MTransactedSessionGetSessionName(GetUnmanagedHandle(), out sessionName);

            if (ReturnCode.TALVOVIO_OK != rc)
            {
               throw new OperationErrorException(rc, "Unable to get session name");
            }

            return sessionName;
         }
      }
      public IFlow CreateFlow(FlowProperties flowProperties, IEndpoint endpoint, ISubscription subscription, EventHandler<MessageEventArgs> messageEventHandler, EventHandler<FlowEventArgs> flowEventHandler)
      {
         // Delegates with null endpoint properties.
         return CreateFlow(flowProperties, endpoint, subscription, messageEventHandler, flowEventHandler, null);
      }

      public IFlow CreateFlow(FlowProperties flowProperties, IEndpoint endpoint, ISubscription subscription, EventHandler<MessageEventArgs> messageEventHandler, EventHandler<FlowEventArgs> flowEventHandler, EndpointProperties endpointProperties)
      {
         CheckDisposed();

         // Registered both here, for Flows and FreeAggregates, and with the parent session.
         FlowImpl flow = new FlowImpl(m_ParentSession, this, flowProperties, endpoint, subscription, messageEventHandler, flowEventHandler, endpointProperties);
         lock (FlowsSyncRoot)
         {
            m_Flows.Add(flow);
         }
         m_ParentSession.AddFlow(flow);
         return flow;
      }

      public ReturnCode Commit()
      {
         CheckDisposed();
         // Commit checks its code with GuardAgainstNotOk, while Rollback and Send use
         // GuardAgainstFail; each hands the code back to the caller.
         ReturnCode rc = MAdapter.MTransactedSessionCommit(GetUnmanagedHandle());
         Utilities.GuardAgainstNotOk(rc, "Failed to commit transaction", true, logger);
         return rc;
      }

      public ReturnCode Rollback()
      {
         CheckDisposed();
         ReturnCode rc = MAdapter.MTransactedSessionRollback(GetUnmanagedHandle());
         Utilities.GuardAgainstFail(rc, "Failed to rollback", true, logger);
         return rc;
      }

      public ReturnCode Send(IMessage message)
      {
         CheckDisposed();

         // Checked after CheckDisposed, so a disposed session throws ObjectDisposedException even
         // for a null message.
         if (message == null) throw new ArgumentNullException("message");
         ReturnCode rc = MAdapter.MTransactedSessionSend(GetUnmanagedHandle(), ((IUnmanagedResource)message).GetUnmanagedHandle());
         Utilities.GuardAgainstFail(rc, "Failed to send message", true, logger);
         return rc;
      }

      public IList<IFlow> Flows
      {
         get
         {
            lock (FlowsSyncRoot)
            {
               // Returns a read-only copy taken under the lock, so callers can iterate it while
               // flows are added or removed.
               return new List<IFlow>(m_Flows).AsReadOnly();
            }
         }
      }
      #endregion

      #region Cleanup
      internal bool Disposed
      {
         get
         {
            // True while the handle is zero, which CheckDisposed and Dispose both rely on.
            return m_Opaque == IntPtr.Zero;
         }
      }

      private void FreeAggregates()
      {
         lock (FlowsSyncRoot)
         {
            // Iterating the Flows copy rather than m_Flows keeps the loop valid if disposing a
            // flow removes it from m_Flows, as ReleaseDisposedFlow does; the lock is reentrant.
            foreach (IFlow flow in Flows)
            {
               flow.Dispose();
            }
            m_Flows.Clear();
         }
      }

      private ReturnCode FreeUnmanaged()
      {
         if (m_Opaque != IntPtr.Zero)
         {
            return MAdapter.MTransactedSessionDestroy(ref m_Opaque);
         }

         return ReturnCode.TALVOVIO_OK;
      }
      #endregion

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Returns at once if the handle is already zero, so repeated calls do nothing. From the
      /// finalizer disposing is false and the flows are left alone, since they may already have
      /// been finalized.
      /// </summary>
      private void Dispose(bool disposing)
      {
         if (Disposed)
         {
            return;
         }

         if (disposing)
         {
            FreeAggregates();
         }

         // Exceptions are logged rather than rethrown, so a failure here cannot escape from
         // Dispose or the finalizer.
         try
         {
            ReturnCode rc = FreeUnmanaged();
            // A false result means the parent had no record of this session; it is only logged.
            if (!m_ParentSession.ReleaseDisposedTransactedSession(this))
            {
               logger.Warn(String.Format("In Dispose: Transacted Session was expected to be in Session '{0}' transacted sessions list", m_ParentSession));
            }
            Utilities.GuardAgainstInconsistentState(logger, m_Opaque, rc, "transacted session");
         }
         catch (Exception ex)
         {
            logger.CriticalException("Failed to free Transacted Session", ex);
         }

      }
      private void CheckDisposed()
      {
         if (Disposed)
         {
            throw new ObjectDisposedException(typeof(TransactedSessionImpl).Name);
         }
      }

      ~TransactedSessionImpl()
      {
         Dispose(false);
      }

      internal bool ReleaseDisposedFlow(FlowImpl flow)
      {
         lock (FlowsSyncRoot)
         {
            return m_Flows.Remove(flow);
         }
      }

      #region Private stuff

      private Object FlowsSyncRoot { get { return (m_Flows as ICollection).SyncRoot; } }

      private readonly SessionImpl m_ParentSession;
      private IntPtr m_Opaque = IntPtr.Zero;
      private readonly TransactedSessionProperties m_Properties;
      private readonly List<IFlow> m_Flows = new List<IFlow>();

      private static readonly ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(TransactedSessionImpl));

      #endregion
   }
}
