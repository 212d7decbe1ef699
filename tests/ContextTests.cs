/*
 * Each test owns one context, created after the factory is initialised by ApiTest and cleaned up
 * with it. Timer callbacks record counts and thread ids through Interlocked and Volatile, because
 * they run on that context's thread rather than the test's.
 */
using System;
using System.Threading;
using BrireRen.Talvovio.Messaging;
using Xunit;

namespace BrireRen.Talvovio.Tests
{
    /// <summary>
    /// Contexts and their timers: the callbacks run on the context's own thread.
    /// </summary>
    public class ContextTests : ApiTest
    {
        private readonly IContext m_context;

        public ContextTests()
        {
            m_context = ContextFactory.Instance.CreateContext(new ContextProperties(), null);
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // SpinUntil returns false on timeout. The condition is checked again and asserted, so
            // a timeout fails the test.
            SpinWait.SpinUntil(condition, 5000);
            Assert.True(condition());
        }

        [Fact]
        public void OneShotTimerFiresOnceAndARepeatingTimerUntilDisposedBothOnTheContextThread()
        {
            int oneShot = 0, repeated = 0, oneShotThread = 0, repeatThread = 0;
            TimerTask.Start(m_context, s => { oneShotThread = Environment.CurrentManagedThreadId; Interlocked.Increment(ref oneShot); },
                TimerMode.OneShot, 50, null);
            TimerTask repeat = TimerTask.Start(m_context, s => { repeatThread = Environment.CurrentManagedThreadId; Interlocked.Increment(ref repeated); },
                TimerMode.RepeatedTimer, 50, "state");

            // Four repeats at 50 ms each show the timer repeats. The count is read right after
            // Dispose, and 200 ms later it must be unchanged.
            WaitUntil(() => Volatile.Read(ref repeated) >= 4);
            repeat.Dispose();
            int fired = Volatile.Read(ref repeated);
            Thread.Sleep(200);

            Assert.Equal(fired, Volatile.Read(ref repeated));
            Assert.Equal(1, Volatile.Read(ref oneShot));
            // Both timers of one context report the same thread, and that thread is not the
            // test's.
            Assert.Equal(oneShotThread, repeatThread);
            Assert.NotEqual(Environment.CurrentManagedThreadId, repeatThread);
        }

        [Fact]
        public void ATimerOfZeroMillisecondsIsRefused()
        {
            // Start throws on a period of 0, with subcode ParamOutOfRange.
            Assert.Equal(SDKErrorSubcode.ParamOutOfRange,
                Fails(() => TimerTask.Start(m_context, s => { }, TimerMode.OneShot, 0, null)));
        }

        [Fact]
        public void ARepeatingTimerDisposedInItsOwnCallbackStops()
        {
            int fired = 0;
            TimerTask timer = null;
            ManualResetEventSlim started = new ManualResetEventSlim();
            // The callback waits on started until Start has returned and timer is assigned, so
            // timer.Dispose inside it cannot see null.
            timer = TimerTask.Start(m_context, s => { started.Wait(); Interlocked.Increment(ref fired); timer.Dispose(); },
                TimerMode.RepeatedTimer, 10, null);
            started.Set();

            WaitUntil(() => Volatile.Read(ref fired) == 1);
            Thread.Sleep(200);
            // A 10 ms timer that has not fired again after 200 ms was stopped by its own Dispose.
            Assert.Equal(1, Volatile.Read(ref fired));
        }

        [Fact]
        public void DisposingTheContextStopsItsTimersAlsoFromATimerCallback()
        {
            int fired = 0;
            ManualResetEventSlim disposed = new ManualResetEventSlim();
            // The callback disposes its own context from that context's thread.
            TimerTask.Start(m_context, s => { Interlocked.Increment(ref fired); m_context.Dispose(); disposed.Set(); },
                TimerMode.RepeatedTimer, 10, null);
            IContext other = ContextFactory.Instance.CreateContext(new ContextProperties(), null);
            int otherFired = 0;
            // A second context with its own timer shows that disposing one context leaves another
            // context's timers running.
            TimerTask.Start(other, s => Interlocked.Increment(ref otherFired), TimerMode.RepeatedTimer, 10, null);

            Assert.True(disposed.Wait(5000));
            WaitUntil(() => Volatile.Read(ref otherFired) > 0);
            other.Dispose();
            int otherCount = Volatile.Read(ref otherFired);
            Thread.Sleep(200);

            // fired stays 1, so the disposed context ran no further callbacks. Contexts is empty
            // once both are disposed.
            Assert.Equal(1, Volatile.Read(ref fired));
            Assert.Equal(otherCount, Volatile.Read(ref otherFired));
            Assert.Empty(ContextFactory.Instance.Contexts);
        }
    }
}
