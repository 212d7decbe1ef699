/*
 * Disposable owner of sessions, each created through CreateSession with properties and with
 * message and session event handlers.
 */
using System;
using System.Collections.Generic;

namespace BrireRen.Talvovio.Messaging
{
    public interface IContext : IDisposable
    {
        /// <summary>
        /// Both Start and Stop are marked obsolete without the error flag, so calls still compile,
        /// with a warning.
        /// </summary>
        [Obsolete("This method has no effect, the context is already started when it is created")]
        void Start();
        [Obsolete("This method has no effect, the context is already started when it is created and cannot be stopped")]
        void Stop();
        ISession CreateSession(SessionProperties props,
                               EventHandler<MessageEventArgs> messageEventHandler,
                               EventHandler<SessionEventArgs> sessionEventHandler);

        IList<ISession> Sessions { get; }

        ContextProperties Properties { get; }
    }
}
