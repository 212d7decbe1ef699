using System;
using System.Threading;
using BrireRen.Talvovio.Messaging.Native;
using BrireRen.Talvovio.Messaging.Native.Interop;
using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Adapter
{
    /// <summary>
    /// A timer of the native context. While it may fire, the context's timer set holds this
    /// instance, and so the delegate handed to native code.
    /// </summary>
    internal class TimerTaskImpl : TimerTask
    {
        private static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(TimerTaskImpl));

        private readonly IContext m_context;
        private readonly TimerCallback m_userCallback;
        private readonly TimerMode m_timerMode;
        private readonly long m_durationInMsecs;
        private readonly object m_userState;
        private readonly Context_Timer_Callback m_timerCallback;
        private uint m_timerId;
        private volatile bool m_disposed = false;
        /// <summary>
        /// Set once a one-shot timer has fired: native code no longer knows it, so Dispose does not
        /// stop it.
        /// </summary>
        private volatile bool m_fired = false;

        internal TimerTaskImpl(IContext context, TimerCallback userCallbackDelegate,
            TimerMode timerMode, long durationInMsecs, object userState)
        {
            m_context = context;
            m_userCallback = userCallbackDelegate;
            m_timerMode = timerMode;
            m_durationInMsecs = durationInMsecs;
            m_userState = userState;
            m_timerCallback = new Context_Timer_Callback(OnTimer);

            // Held before the start, so the timer may fire at once. MContextStartTimer rejects a
            // context that is not a ContextImpl.
            ContextImpl contextImpl = context as ContextImpl;
            contextImpl?.GetTimerTaskInstanceManager().Add(this);
            try
            {
                Utilities.GuardAgainstNotOk(
                    MAdapter.MContextStartTimer(context, timerMode, durationInMsecs, m_timerCallback, IntPtr.Zero, ref m_timerId),
                    "Failed to start a timer", true, logger);
            }
            catch
            {
                contextImpl?.GetTimerTaskInstanceManager().Remove(this);
                throw;
            }
        }

        public override long DurationInMsecs
        {
            get { return m_durationInMsecs; }
        }

        public override TimerMode Mode
        {
            get { return m_timerMode; }
        }

        public override object UserState
        {
            get { return m_userState; }
        }

        /// <summary>
        /// Runs on the context's thread. No exception may go back into native code.
        /// </summary>
        private void OnTimer(IntPtr opaqueContext, IntPtr user)
        {
            if (m_timerMode == TimerMode.OneShot)
            {
                m_fired = true;
            }
            try
            {
                m_userCallback(m_userState);
            }
            catch (Exception e)
            {
                if (logger.IsWarnEnabled)
                {
                    logger.WarnException("Client application threw an exception in a timer callback", e);
                }
            }
            finally
            {
                // A fired one-shot is released here, at the end of the call, not before: native code
                // is inside this delegate until it returns.
                if (m_fired)
                {
                    ((ContextImpl)m_context).GetTimerTaskInstanceManager().Remove(this);
                }
            }
        }

        /// <summary>
        /// Stops the timer unless it has ended already (a fired one-shot, or a destroyed context,
        /// which has dropped its timers). Failures are logged, not thrown.
        /// </summary>
        public override void Dispose()
        {
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;
            ContextImpl contextImpl = (ContextImpl)m_context;
            try
            {
                if (!m_fired && !contextImpl._IsDisposed())
                {
                    ReturnCode rc = MAdapter.MContextStopTimer(m_context, ref m_timerId);
                    if (rc != ReturnCode.TALVOVIO_OK && logger.IsWarnEnabled)
                    {
                        logger.Warn("Failed to stop a timer, ReturnCode is: " + rc);
                    }
                }
            }
            catch (Exception e)
            {
                if (logger.IsWarnEnabled)
                {
                    logger.WarnException("Failed to stop a timer", e);
                }
            }
            finally
            {
                contextImpl.GetTimerTaskInstanceManager().Remove(this);
            }
        }
    }
}
