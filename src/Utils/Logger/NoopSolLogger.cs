/*
 * Supplies the logger that NoopSolLoggerFactory returns, which SolLogManager uses until one of its
 * Init methods replaces the factory. It keeps no reference to any message or exception it
 * receives. Because every Is...Enabled property is false, code that checks one before formatting a
 * message skips that work as well.
 */
using System;

namespace BrireRen.Talvovio.Utils.Logger
{
    /// <summary>
    /// A logger instance with no implementation provided.
    ///
    /// The logging methods simply do nothing.
    /// The 'isXXXEnabled' are always false.
    /// </summary>
    internal sealed class NoopSolLogger : ISolLogger
    {
        /// <summary>
        /// Each flag is set only by its initializer, and no member of the class changes it, so the
        /// matching property returns false for the object's whole life.
        /// </summary>
        private bool isEmergencyEnabled = false;
        public bool IsEmergencyEnabled { get { return isEmergencyEnabled; } }

        private bool isAlertEnabled = false;
        public bool IsAlertEnabled { get { return isAlertEnabled; } }

        private bool isCriticalEnabled = false;
        public bool IsCriticalEnabled { get { return isCriticalEnabled; } }

        private bool isErrorEnabled = false;
        public bool IsErrorEnabled { get { return isErrorEnabled; } }

        private bool isWarnEnabled = false;
        public bool IsWarnEnabled { get { return isWarnEnabled; } }

        private bool isNoticeEnabled = false;
        public bool IsNoticeEnabled { get { return isNoticeEnabled; } }

        private bool isInfoEnabled = false;
        public bool IsInfoEnabled { get { return isInfoEnabled; } }

        private bool isDebugEnabled = false;
        public bool IsDebugEnabled { get { return isDebugEnabled; } }

        /// <summary>
        /// Arguments, including null ones, are ignored, and nothing is recorded.
        /// </summary>
        public void Emergency(string message)
        {
            return;
        }

        /// <summary>
        /// The exception is dropped without being read, so neither its stack trace nor its inner
        /// exceptions are touched.
        /// </summary>
        public void EmergencyException(string message, Exception ex)
        {
            return;
        }

        public void Alert(string message)
        {
            return;
        }

        public void AlertException(string message, Exception ex)
        {
            return;
        }

        public void Critical(string message)
        {
            return;
        }

        public void CriticalException(string message, Exception ex)
        {
            return;
        }

        public void Error(string message)
        {
            return;
        }

        public void ErrorException(string message, Exception ex)
        {
            return;
        }


        public void Warn(string message)
        {
            return;
        }

        public void WarnException(string message, Exception ex)
        {
            return;
        }

        public void Notice(string message)
        {
            return;
        }

        public void NoticeException(string message, Exception ex)
        {
            return;
        }

        public void Info(string message)
        {
            return;
        }

        public void InfoException(string message, Exception ex)
        {
            return;
        }

        public void Debug(string message)
        {
            return;
        }

        public void DebugException(string message, Exception ex)
        {
            return;
        }
    }
}
