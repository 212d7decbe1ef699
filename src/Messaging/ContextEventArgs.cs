using System;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Inherited from EventArgs, this event args object details context events to
    /// the application.
    /// </summary>
    public sealed class ContextEventArgs : System.EventArgs
    {
        private readonly SDKErrorInfo m_errorInfo;
        private readonly Exception m_ex;

        /// <summary>
        /// Either argument may be null; the getters return exactly what was passed in, with no
        /// fallback.
        /// </summary>
        internal ContextEventArgs(SDKErrorInfo errorInfo, Exception ex)
        {
            m_ex = ex;
            m_errorInfo = errorInfo;
        }

        /// <summary>
        ///  Error information of type SDKErrorInfo.
        /// </summary>
        public SDKErrorInfo ErrorInfo
        {
            get
            {
                return m_errorInfo;
            }
        }

        /// <summary>
        /// Exception containing more information relating to an assertion.
        /// </summary>
        public Exception Exception
        {
            get
            {
                return m_ex;
            }
        }
    }
}
