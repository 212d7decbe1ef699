using System;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Simple structure containing fields to pass to the log handler.
    /// </summary>
    public sealed class SolLogInfo
    {
        private string m_logMessage;
        private Exception m_exception;
        private SolLogLevel m_logLevel;
        private DateTime m_dateTime;
        private string m_loggerName;

        /// <summary>
        /// Instances are created only inside the SDK; applications receive them through
        /// LogDelegate.
        /// </summary>
        internal SolLogInfo()
        {
        }

        /// <summary>
        /// Get or set the message being logged.
        /// </summary>
        public string LogMessage
        {
            get
            {
                return m_logMessage;
            }
            set
            {
                m_logMessage = value;
            }
        }

        /// <summary>
        /// Get or set the log level.
        /// </summary>
        public SolLogLevel LogLevel
        {
            get
            {
                return m_logLevel;
            }
            set
            {
                m_logLevel = value;
            }
        }

        /// <summary>
        /// Get or set the logged exception, if any.
        /// </summary>
        public Exception LogException
        {
            get
            {
                return m_exception;
            }
            set
            {
                m_exception = value;
            }
        }

        /// <summary>
        /// Get or set the log event timestamp.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                return m_dateTime;
            }
            set
            {
                m_dateTime = value;
            }
        }

        /// <summary>
        /// Get or set the name of the logger that emitted the log message.
        /// </summary>
        public string LoggerName
        {
            get
            {
                return m_loggerName;
            }
            set
            {
                m_loggerName = value;
            }
        }

        /// <summary>
        ///  Print out pertinent information to a string.
        /// </summary>
        public override string ToString()
        {
            Utilities.SafeStringBuilder builder = new Utilities.SafeStringBuilder(new System.Text.StringBuilder());
            // A null LoggerName or LogException is appended as-is, and the output depends on how
            // SafeStringBuilder handles null.
            builder.Append(LogLevel.ToString()).Append(" - ").Append(LoggerName).Append(": ");
            // ToLongTimeString leaves out the date and uses the current culture's format, so the
            // output differs from machine to machine.
            builder.Append(DateTime.ToLongTimeString()).Append("\t|\t");
            builder.Append(LogMessage).Append("\t|\t").Append(LogException);
            return builder.ToString();
        }
    }
}
