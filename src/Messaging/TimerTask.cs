using System;
using System.Threading;
using BrireRen.Talvovio.Messaging.Adapter;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  Provides the ability to manage a smaller number of timers that are shared between the API and Context.
    ///  <br><br>
    ///  Two kinds of timers are supported, one-shot timers and repeating timers.
    ///  <br><br>
    ///  <b>One-shot</b> timers only call the TalvovioTimerCallback once.
    ///  <br><br>
    ///  <b>Repeating</b> timers call the TalvovioTimerCallback repeatedly, with the given time 
    ///  interval between.
    ///  <br><br>
    ///  Timers in the API are approximate.  This means that a call to the client Timer Callback 
    ///  function, can occur within a window before or after the time specified in ms 
    ///  in the timer functions.
    /// </summary>
    public abstract class TimerTask : IDisposable
    {
        /// <summary>
        /// Start a timer task (one-shot or repeating).
        /// </summary>
        /// <param name="context">Context to apply this timer operation to</param>
        /// <param name="userCallbackDelegate">Application callback to be launched by the dispatch thread when the timer fires.</param>
        /// <param name="timerMode">Timer mode, one-shot or repeating</param>
        /// <param name="durationInMsecs">Timer duration in milliseconds: In one-shot 
        ///   mode, this function waits durationInMsecs milliseconds then runs the callback
        ///   function once.  In repeat mode, the timer callback runs once every durationInMsecs
        ///   milliseconds.  Repeat mode continues until this method is called with the same
        ///   callback function pointer and timerMode==TALVOVIO_TIMER_ONESHOT.  Minimum value for 
        ///   durationInMsecs is constrained to 1 (one) millisecond, resolution approx 50ms.
        /// </param>
        /// <param name="userState">A pointer to an object of the application's choosing. This pointer is handed back to the
        ///  applications callback when the timer fires. 
        /// </param>
        /// <returns>A subclass of TimerTask (always <see cref="TimerTaskImpl"/> to start).</returns>
        public static TimerTask Start(IContext context, TimerCallback userCallbackDelegate,
            TimerMode timerMode, long durationInMsecs, object userState)
        {
            return new TimerTaskImpl(context, userCallbackDelegate, timerMode, durationInMsecs, userState);
        }

        /// <summary>
        /// Duration of the timer task in milliseconds
        /// </summary>
        public abstract long DurationInMsecs { get; }

        /// <summary>
        /// Mode of the timer task
        /// </summary>
        public abstract TimerMode Mode { get; }

        /// <summary>
        /// State object included in the timer task 
        /// </summary>
        public abstract object UserState { get; }

        /// <summary>
        ///  Deletes all Client Timer data being managed by the Talvovio Context.
        /// <br>
        ///  Call this method when a user has called startRepeatTimer on the associated
        ///  Context in order to stop the repeating timer and release resources.
        /// </summary>
        public abstract void Dispose();
    }
}
