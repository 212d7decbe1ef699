/*
 * Filters log calls by level and passes each accepted one to a single callback supplied at
 * construction. Every logging method checks two gates: the instance's own enabled flag, which can
 * be true only while a callback exists, and the shared threshold, which is read from SolLogManager
 * on each call. A call that passes both overwrites the fields of one reused SolLogInfo and invokes
 * the callback with it on the caller's thread.
 */
using System;
using BrireRen.Talvovio.Messaging;

namespace BrireRen.Talvovio.Utils.Logger
{
    internal class DefaultSolLogger : ISolLogger
    {
        /// <summary>
        /// The constructor always overwrites this value. The name is copied into logInfo once, and
        /// SetLogInfo never touches it afterwards.
        /// </summary>
        private string m_loggerName = "default";

        /// <summary>
        /// This may be null. Every call site invokes it only after checking m_enabled.
        /// </summary>
        private OnSolLogInfo m_delegate;
        /// <summary>
        /// This holds only while m_delegate is non-null: the constructor sets it from the null
        /// check, and EnableLogging refuses to set it otherwise.
        /// </summary>
        private bool m_enabled;

        /// <summary>
        /// One object is reused for every message from this logger, so the callback receives the
        /// same reference each time. A handler that needs the values after it returns must copy
        /// them.
        /// </summary>
        private SolLogInfo logInfo = new SolLogInfo();


        /// <summary>
        /// Overwrites the timestamp (local time from DateTime.Now), exception, level and message.
        /// Passing null for ex clears any exception left over from the previous call.
        /// </summary>
        private void SetLogInfo(SolLogInfo logInfo, SolLogLevel level, string message, Exception ex)
        {
            logInfo.DateTime = System.DateTime.Now;
            logInfo.LogException = ex;
            logInfo.LogLevel = level;
            logInfo.LogMessage = message;
        }

        /// <summary>
        /// A null callback leaves the logger permanently silent, because EnableLogging cannot turn
        /// it on later.
        /// </summary>
        public DefaultSolLogger(string loggerName, OnSolLogInfo _delegate)
        {
            m_delegate = _delegate;
            m_loggerName = loggerName;
            logInfo.LoggerName = m_loggerName;
            if (m_delegate == null)
            {
                m_enabled = false;
                return;
            }
            m_enabled = true;
        }

        /// <summary>
        /// With no callback this returns without change, which keeps the rule that an enabled
        /// logger always has a callback to invoke.
        /// </summary>
        public void EnableLogging()
        {
            if (m_delegate == null)
            {
                return;
            }
            m_enabled = true;
        }

        /// <summary>
        /// Affects only this instance. Because the factory caches loggers by name, every holder of
        /// this name's logger is silenced.
        /// </summary>
        public void DisableLogging()
        {
            m_enabled = false;
        }
        /// <summary>
        /// These properties ignore m_enabled and report only the global threshold, so they can
        /// return true on a disabled logger. Each is true when the threshold compares greater than
        /// or equal to its level. For example, with the threshold at Error, IsErrorEnabled holds,
        /// and any level whose enum value is above Error is false.
        /// </summary>
        public bool IsEmergencyEnabled
        {
            get
            {
                return (SolLogManager.GetLogLevel() >= SolLogLevel.Emergency);
            }
        }

        public bool IsAlertEnabled
        {
            get
            {
                return (SolLogManager.GetLogLevel() >= SolLogLevel.Alert);
            }
        }

        public bool IsCriticalEnabled
        {
            get
            {
                return (SolLogManager.GetLogLevel() >= SolLogLevel.Critical);
            }
        }

        public bool IsErrorEnabled
        {
            get
            {
                return (SolLogManager.GetLogLevel() >= SolLogLevel.Error);
            }
        }

        public bool IsWarnEnabled
        {
            get
            {
                return (SolLogManager.GetLogLevel() >= SolLogLevel.Warning);
            }
        }

        public bool IsNoticeEnabled
        {
            get
            {
                return (SolLogManager.GetLogLevel() >= SolLogLevel.Notice);
            }
        }

        public bool IsInfoEnabled
        {
            get
            {
                return (SolLogManager.GetLogLevel() >= SolLogLevel.Info);
            }
        }

        public bool IsDebugEnabled
        {
            get
            {
                return (SolLogManager.GetLogLevel() >= SolLogLevel.Debug);
            }
        }

        public void Emergency(string message)
        {
            // The enabled flag is tested first, so a disabled logger never reads the threshold and
            // never reaches the callback.
            if (m_enabled && IsEmergencyEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Emergency, message, null);
                m_delegate(logInfo);
            }
            return;
        }

        /// <summary>
        /// Differs from Emergency only in passing ex through to the SolLogInfo.
        /// </summary>
        public void EmergencyException(string message, Exception ex)
        {
            if (m_enabled && IsEmergencyEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Emergency, message, ex);
                m_delegate(logInfo);
            }
            return;
        }

        public void Alert(string message)
        {
            if (m_enabled && IsAlertEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Alert, message, null);
                m_delegate(logInfo);
            }
            return;
        }

        public void AlertException(string message, Exception ex)
        {
            if (m_enabled && IsAlertEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Alert, message, ex);
                m_delegate(logInfo);
            }
            return;
        }

        public void Critical(string message)
        {
            if (m_enabled && IsCriticalEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Critical, message, null);
                m_delegate(logInfo);
            }
            return;
        }

        public void CriticalException(string message, Exception ex)
        {
            if (m_enabled && IsCriticalEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Critical, message, ex);
                m_delegate(logInfo);
            }
            return;
        }

        public void Error(string message)
        {
            if (m_enabled && IsErrorEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Error, message, null);
                m_delegate(logInfo);
            }
            return;
        }

        public void ErrorException(string message, Exception ex)
        {
            if (m_enabled && IsErrorEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Error, message, ex);
                m_delegate(logInfo);
            }
            return;
        }


        /// <summary>
        /// The method name Warn maps to the enum member SolLogLevel.Warning.
        /// </summary>
        public void Warn(string message)
        {
            if (m_enabled && IsWarnEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Warning, message, null);
                m_delegate(logInfo);
            }
            return;
        }

        public void WarnException(string message, Exception ex)
        {
            if (m_enabled && IsWarnEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Warning, message, ex);
                m_delegate(logInfo);
            }
            return;
        }

        public void Notice(string message)
        {
            if (m_enabled && IsNoticeEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Notice, message, null);
                m_delegate(logInfo);
            }
            return;
        }

        public void NoticeException(string message, Exception ex)
        {
            if (m_enabled && IsNoticeEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Notice, message, ex);
                m_delegate(logInfo);
            }
            return;
        }

        public void Info(string message)
        {
            if (m_enabled && IsInfoEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Info, message, null);
                m_delegate(logInfo);
            }
            return;
        }

        public void InfoException(string message, Exception ex)
        {
            if (m_enabled && IsInfoEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Info, message, ex);
                m_delegate(logInfo);
            }
            return;
        }

        public void Debug(string message)
        {
            if (m_enabled && IsDebugEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Debug, message, null);
                m_delegate(logInfo);
            }
            return;
        }

        public void DebugException(string message, Exception ex)
        {
            if (m_enabled && IsDebugEnabled)
            {
                SetLogInfo(logInfo, SolLogLevel.Debug, message, ex);
                m_delegate(logInfo);
            }
            return;
        }

        /// <summary>
        /// Reports only the per-instance flag, not whether the threshold would let any level
        /// through.
        /// </summary>
        public bool IsLoggingEnabled()
        {
            return m_enabled;
        }
    }
}
