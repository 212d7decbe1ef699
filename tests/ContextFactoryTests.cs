/*
 * These tests call Init and Cleanup themselves rather than going through ApiTest, and count the
 * calls so Dispose can undo whatever a failed test left initialised. Every native log line is
 * captured with its logger name, so tests can search one logger's lines after the fact. Test
 * parallelisation is off for the assembly, so the process-wide factory is used by one test at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrireRen.Talvovio.Messaging;
using Xunit;

namespace BrireRen.Talvovio.Tests
{
    /// <summary>
    /// Init and Cleanup, the native log, version, last error and global statistics. These tests
    /// Init the factory themselves: the log delegate is taken by the first (outermost) Init only.
    /// </summary>
    public class ContextFactoryTests : IDisposable
    {
        /// <summary>
        /// Appended by the log delegate and read by Lines, both under a lock on the list itself.
        /// </summary>
        private readonly List<(string Logger, string Message)> m_lines = new List<(string, string)>();
        /// <summary>
        /// Number of successful Init calls not yet matched by a Cleanup.
        /// </summary>
        private int m_inits;

        private void Init()
        {
            ContextFactoryProperties props = new ContextFactoryProperties();
            props.TalvoVioLogLevel = SolLogLevel.Debug;
            // The logger hands the same SolLogInfo instance to every call: copy what is kept.
            props.LogDelegate = info => { lock (m_lines) { m_lines.Add((info.LoggerName, info.LogMessage)); } };
            ContextFactory.Instance.Init(props);
            // Counted only after Init returns, so an Init that throws is not cleaned up later.
            m_inits++;
        }

        private void Cleanup()
        {
            // Decremented before Cleanup, so Dispose does not retry a Cleanup that threw.
            m_inits--;
            ContextFactory.Instance.Cleanup();
        }

        private List<string> Lines(string loggerName)
        {
            lock (m_lines)
            {
                // The filtered copy is made inside the lock, so the caller gets a snapshot that
                // later log lines cannot change.
                return m_lines.Where(l => l.Logger == loggerName).Select(l => l.Message).ToList();
            }
        }

        public void Dispose()
        {
            // Unwinds one Cleanup per outstanding Init. A test that Inits twice and fails before
            // cleaning up leaves 2, and Dispose cleans up twice so the next test starts
            // uninitialised.
            while (m_inits > 0)
            {
                Cleanup();
            }
        }

        [Fact]
        public void NativeLogLinesOfInitContextsAndCleanupReachTheLogDelegate()
        {
            Init();
            ContextFactory.Instance.CreateContext(new ContextProperties(), null).Dispose();
            Cleanup();

            // Lines are read after Cleanup, so the whole lifecycle has been logged. "Library
            // cleaned up" must be the last Sdk line.
            List<string> sdk = Lines("Sdk");
            Assert.Contains(sdk, l => l.StartsWith("Library initialized"));
            Assert.Contains(sdk, l => l.StartsWith("Context ") && l.Contains(" created"));
            Assert.Contains(sdk, l => l.StartsWith("Context ") && l.EndsWith(" destroyed"));
            Assert.Equal("Library cleaned up", sdk.Last());
        }

        [Fact]
        public void VersionNamesAssemblyAndNativeLibraryAndTheNativeSideKeepsTheAppendedText()
        {
            Init();
            IVersion v = ContextFactory.Instance.GetVersion();

            // The assembly version reported must match the version of the assembly that defines
            // ContextFactory.
            Assert.Equal(typeof(ContextFactory).Assembly.GetName().Version.ToString(), v.AssemblyVersion);
            Assert.NotEqual("n/a", v.NatvieTalvoVioVersion);
            Assert.NotEqual("n/a", v.NativeTalvoVioBuildDate);
            // The variant read from the native side has no .NET text; the appended text only
            // appears in the native context-creation log line.
            Assert.DoesNotContain(".NET", v.NativeTalvoVioVariant);
            // Init appended the .NET version to the native record, which the library reports.
            ContextFactory.Instance.CreateContext(new ContextProperties(), null).Dispose();
            // The created line must contain both API versions and both variants. It is built from
            // the same IVersion, so it holds for any version numbers.
            Assert.Contains(Lines("Sdk"), l => l.Contains(" created") && l.Contains(
                "library version .NET API " + v.AssemblyInformationalVersion + " / C API " + v.NatvieTalvoVioVersion
                + ", variant .NET API / " + v.NativeTalvoVioVariant));
        }

        [Fact]
        public void LastErrorInfoTellsWhyANativeCallFailed()
        {
            // No Init was done in this test, so creating a context throws.
            OperationErrorException e = Assert.Throws<OperationErrorException>(
                () => ContextFactory.Instance.CreateContext(new ContextProperties(), null));

            Assert.Equal(ReturnCode.TALVOVIO_FAIL, e.ReturnCode);
            Assert.Equal(SDKErrorSubcode.FactoryInitNotCalled, e.ErrorInfo.SubCode);
            // The last-error info still holds the same subcode after the exception, with a
            // readable message.
            SDKErrorInfo last = ContextFactory.Instance.GetLastSDKErrorInfo();
            Assert.Equal(SDKErrorSubcode.FactoryInitNotCalled, last.SubCode);
            Assert.Contains("not initialized", last.ErrorStr);
        }

        [Fact]
        public void InitIsCountedAndTheLibraryCanBeInitializedAgainAfterTheLastCleanup()
        {
            Init();
            // Two Inits need two Cleanups: after the first Cleanup a context can still be created
            // and disposed.
            Init();
            Cleanup();
            ContextFactory.Instance.CreateContext(new ContextProperties(), null).Dispose();
            Cleanup();
            // After the matching second Cleanup the factory refuses contexts again.
            Assert.Throws<OperationErrorException>(() => ContextFactory.Instance.CreateContext(new ContextProperties(), null));

            // A later Init works again. Cleanup also empties the Contexts list of the context left
            // undisposed.
            Init();
            IContext context = ContextFactory.Instance.CreateContext(new ContextProperties(), null);
            Assert.Contains(context, ContextFactory.Instance.Contexts);
            Cleanup();
            Assert.Empty(ContextFactory.Instance.Contexts);
        }

        [Fact]
        public void GlobalStatisticsCountMessagesAllocatedAndFreed()
        {
            Init();
            IContextFactory f = ContextFactory.Instance;
            // Pending finalizers run before the baselines are read, so finalization work left by
            // earlier tests cannot shift the counters during the checks.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            long allocated = f.GetMessageLevelStat(MessageLevelStatistic.CurrentNumOfMessagesAllocated);
            long allocations = f.GetMessageLevelStat(MessageLevelStatistic.NumOfMessageAllocationPerformed);
            long frees = f.GetMessageLevelStat(MessageLevelStatistic.NumOfMessageFreePerformed);

            IMessage[] messages = { f.CreateMessage(), f.CreateMessage(), f.CreateMessage() };
            // The checks are relative to the baselines: three CreateMessage calls add 3 to both
            // the current and the total counts.
            Assert.Equal(allocated + 3, f.GetMessageLevelStat(MessageLevelStatistic.CurrentNumOfMessagesAllocated));
            Assert.Equal(allocations + 3, f.GetMessageLevelStat(MessageLevelStatistic.NumOfMessageAllocationPerformed));
            foreach (IMessage m in messages)
            {
                m.Dispose();
            }

            // Disposing all three brings the current count back to its baseline and adds 3 to the
            // frees.
            Assert.Equal(allocated, f.GetMessageLevelStat(MessageLevelStatistic.CurrentNumOfMessagesAllocated));
            Assert.Equal(frees + 3, f.GetMessageLevelStat(MessageLevelStatistic.NumOfMessageFreePerformed));
        }
    }
}
