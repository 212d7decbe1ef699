using System;

namespace BrireRen.Talvovio.Utils.Logger
{
    /// <summary>
    /// A named logger. Each level has an IsXxxEnabled check, a message method and a method that
    /// also carries an exception; callers test the check before building a message.
    /// </summary>
    internal interface ISolLogger
    {
        bool IsEmergencyEnabled { get; }
        bool IsAlertEnabled { get; }
        bool IsCriticalEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsNoticeEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsDebugEnabled { get; }

        void Emergency(string message);
        void EmergencyException(string message, Exception ex);
        void Alert(string message);
        void AlertException(string message, Exception ex);
        void Critical(string message);
        void CriticalException(string message, Exception ex);
        void Error(string message);
        void ErrorException(string message, Exception ex);
        void Warn(string message);
        void WarnException(string message, Exception ex);
        void Notice(string message);
        void NoticeException(string message, Exception ex);
        void Info(string message);
        void InfoException(string message, Exception ex);
        void Debug(string message);
        void DebugException(string message, Exception ex);
    }
}
