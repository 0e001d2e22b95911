/*
 * Drives the scan agent framework with test doubles. TestMainAgent records what the context
 * reports to it, and TestScanner runs on the scanning thread and waits for messages.
 * TestScanContext exposes protected members and lets every hook's result be set, and ScanParams
 * carries instructions and observations between the test and the scanner thread. The facts cover
 * the lifecycle Init, Start, Pause, Resume, Abort and Cleanup with the states it sets, the abort
 * timer, scanner errors, failing hooks, Dispose and the ranking of messages in WaitForMessage.
 * Waits across threads use events or polling, bounded at 30 s.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Fendavel.MInfraIS2;
using MInfraIS2Agents.Scan;
using Xunit;

namespace MInfraIS2Agents.Tests
{
    public interface ITestScanCallback : IAgentBaseCallback
    {
    }

    /// <summary>
    /// The caller's main agent: keeps the state, priority, last error and abort timeout it is given.
    /// </summary>
    public sealed class TestMainAgent : IAgentBaseMainProtected<ITestScanCallback>
    {
        /// <summary>
        /// Replaced as a whole rather than changed, and volatile, so a state set on the scanning
        /// thread is seen by the test thread; GetState hands out a copy.
        /// </summary>
        private volatile StateChange state = new StateChange { actState = AgentState.NONE };
        /// <summary>
        /// Null until SetPrioSuccess is called; the dispose fact relies on it staying null.
        /// </summary>
        public volatile AgentPrio Prio;
        public int LastError;
        /// <summary>
        /// Default of 20000 ms; the abort-timer facts lower it to 300.
        /// </summary>
        public int AbortTimeout = 20000;

        public bool SetState(AgentState newState) { this.state = new StateChange { actState = newState }; return true; }
        public StateChange GetState() => new StateChange { actState = this.state.actState };
        public void SetLastError(int Error) => this.LastError = Error;
        public void SetAbortTimeout(int iMillisec) => this.AbortTimeout = iMillisec;
        public int GetAbortTimeout() => this.AbortTimeout;
        public void SetPrioSuccess(AgentPrio newPrio) => this.Prio = newPrio;
        public void SetPrioFailed() { }
        public PrioChange GetPrio() => new PrioChange();
        public AgentType GetAgentType() => AgentType.Scan;
        public StateChange GetAlive(bool WithCallback) => this.GetState();
        public void SetCapabilities(CapabilitiesFlags i) { }
        public AgentReturn CheckInit() => AgentReturn.SUCCESS;
        public AgentReturn CheckCleanup() => AgentReturn.SUCCESS;
        public AgentReturn CheckPause() => AgentReturn.SUCCESS;
        public AgentReturn CheckResume() => AgentReturn.SUCCESS;
        public AgentReturn CheckAbort() => AgentReturn.SUCCESS;
        public AgentReturn CheckStartXXX() => AgentReturn.SUCCESS;
        public string GetSessionID() => "session-scan";
        public string GetShortSessionID() => "short";
        public ITestScanCallback GetCallbackInstance() => null;
    }

    /// <summary>
    /// Start parameters that also tell the test scanner how to behave and record what it saw.
    /// </summary>
    public sealed class ScanParams : ThreadScannerStartParams
    {
        /// <summary>
        /// When set, StartScan returns this code at once.
        /// </summary>
        public int? ReturnAtOnce;
        /// <summary>
        /// When true, the scanner waits only for Release and never reads its messages.
        /// </summary>
        public bool IgnoreAbort;
        /// <summary>
        /// Code StartScan returns when it receives Abort.
        /// </summary>
        public int ExitOnAbort;
        /// <summary>
        /// Set by a test to end a scanner that waits on it.
        /// </summary>
        public readonly ManualResetEvent Release = new ManualResetEvent(false);
        /// <summary>
        /// Set each time StartScan begins, including after Resume, so tests reset it before waiting
        /// again.
        /// </summary>
        public readonly ManualResetEvent Started = new ManualResetEvent(false);
        /// <summary>
        /// Filled in by the scanning thread so the test can join it and compare threads.
        /// </summary>
        public volatile Thread Thread;
        public volatile TestScanner Scanner;
        /// <summary>
        /// Priority read at each ForceRefresh; it is written on the scanner thread and read by the
        /// test, hence the lock.
        /// </summary>
        public readonly System.Collections.Generic.List<int> PriosOnRefresh = new System.Collections.Generic.List<int>();

        public ScanParams(string label, IThreadScannerSignals signals) : base(label, signals)
        {
        }
    }

    public sealed class TestScanner : ThreadScannerBase
    {
        /// <summary>
        /// Returns WaitForMessage's result as an int; the message fact compares it with 0, 1, 2 and
        /// -1.
        /// </summary>
        public int Wait(int iWait, WaitHandle[] handles) => (int)this.WaitForMessage(iWait, handles);

        public bool Peek() => this.PeekAbortMessage();

        protected override int StartScan(ThreadScannerStartParams startParams)
        {
            var p = (ScanParams)startParams;
            p.Thread = Thread.CurrentThread;
            p.Scanner = this;
            p.Started.Set();
            if (p.ReturnAtOnce.HasValue)
                return p.ReturnAtOnce.Value;
            if (p.IgnoreAbort)
            {
                p.Release.WaitOne();
                return 0;
            }
            while (true)
            {
                // Release is passed as the caller's handle: a refresh records the current prio and
                // loops, Abort returns ExitOnAbort, and any other message, Release included, ends
                // with 0.
                ScannerMsg msg = this.WaitForMessage(Timeout.Infinite, new WaitHandle[] { p.Release });
                if (msg == ScannerMsg.ForceRefresh)
                    lock (p.PriosOnRefresh) p.PriosOnRefresh.Add(startParams.ScannerSignals.GetPrio());
                else
                    return msg == ScannerMsg.Abort ? p.ExitOnAbort : 0;
            }
        }
    }

    public sealed class TestScanContext : ScanContextBase<TestScanner, ScanParams, ITestScanCallback>
    {
        /// <summary>
        /// The result every On* hook returns, so one field makes all transitions succeed or fail.
        /// </summary>
        public AgentReturn Hooks = AgentReturn.SUCCESS;
        /// <summary>
        /// Run from OnDispose, so a test can act while Dispose is in progress.
        /// </summary>
        public Action Disposing;

        public TestScanContext(TestMainAgent mainAgent) : base(mainAgent, "caller")
        {
        }

        /// <summary>
        /// These members re-expose protected base members for the tests.
        /// </summary>
        public new AgentReturn Start(AgentPrio prio, ScanParams startParams) => base.Start(prio, startParams);
        public new bool ForceRefresh(int iTimeout) => base.ForceRefresh(iTimeout);
        public new bool AllowThreadAbortOnScanner { set { base.AllowThreadAbortOnScanner = value; } }

        protected override AgentReturn OnInit() => this.Hooks;
        protected override AgentReturn OnStart(ScanParams startParams) => this.Hooks;
        protected override AgentReturn OnPause() => this.Hooks;
        protected override AgentReturn OnResume(ScanParams startParams) => this.Hooks;
        protected override AgentReturn OnAbort() => this.Hooks;
        protected override AgentReturn OnCleanup() => this.Hooks;

        protected override void OnDispose()
        {
            if (this.Disposing != null)
                this.Disposing();
        }
    }

    /// <summary>
    /// Signals whose events the test sets itself.
    /// </summary>
    internal sealed class TestSignals : IThreadScannerSignals
    {
        /// <summary>
        /// Not readonly, so a test can replace it with null.
        /// </summary>
        public AutoResetEvent Abort = new AutoResetEvent(false);
        public readonly AutoResetEvent Refresh = new AutoResetEvent(false);
        /// <summary>
        /// Fixed priority 1.
        /// </summary>
        public int GetPrio() => 1;
        public AutoResetEvent AbortMutex() => this.Abort;
        public AutoResetEvent ForceRefreshMutex() => this.Refresh;
        public AutoResetEvent WorkFinishedMutex() => null;
    }

    public class ScanTests
    {
        private readonly TestMainAgent agent = new TestMainAgent();
        private readonly TestScanContext context;

        public ScanTests()
        {
            this.context = new TestScanContext(this.agent);
        }

        /// <summary>
        /// Polls every 20 ms and fails the fact after 30 s.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 30000, "condition not met within 30 s");
                Thread.Sleep(20);
            }
        }

        private AgentState State => this.agent.GetState().actState;

        /// <summary>
        /// Init, then Start at prio 2, then wait until the scanning thread has entered StartScan.
        /// </summary>
        private ScanParams StartScanner(ScanParams p)
        {
            Assert.Equal(AgentReturn.SUCCESS, this.context.Init());
            Assert.Equal(AgentReturn.SUCCESS, this.context.Start(new AgentPrio(2), p));
            Assert.True(p.Started.WaitOne(30000));
            return p;
        }

        [Fact]
        public void ScanAgentRunsThroughItsLifecycle()
        {
            // Init sets RECENT; ForceRefresh answers false while no scanner runs.
            Assert.Equal(AgentReturn.SUCCESS, this.context.Init());
            Assert.Equal(AgentState.RECENT, this.State);
            Assert.False(this.context.ForceRefresh(1000));

            var p = new ScanParams("disk", this.context);
            Assert.Equal(AgentReturn.SUCCESS, this.context.Start(new AgentPrio(2), p));
            Assert.Equal(AgentState.ACTIVE, this.State);
            Assert.True(p.Started.WaitOne(30000));
            // The scanning thread is named "ScanningThread" plus the label and runs in the
            // background, apart from the caller's thread.
            Assert.Equal("ScanningThreaddisk", p.Thread.Name);
            Assert.True(p.Thread.IsBackground);
            Assert.NotSame(Thread.CurrentThread, p.Thread);
            Assert.Equal(AgentState.ACTIVE, this.context.GetAlive(this.agent.GetState()).actState);

            // The scanner first reads prio 2. After ChangePrio(5) the main agent holds 5 and the
            // next refresh reads 5, so the signals report the current prio.
            Assert.True(this.context.ForceRefresh(1000));
            WaitUntil(() => p.PriosOnRefresh.Count == 1);
            this.context.ChangePrio(new AgentPrio(5));
            Assert.Equal(5, this.agent.Prio.Prio);
            Assert.True(this.context.ForceRefresh(1000));
            WaitUntil(() => p.PriosOnRefresh.Count == 2);
            Assert.Equal(new[] { 2, 5 }, p.PriosOnRefresh);

            Thread first = p.Thread;
            // Pause sets PAUSED and ends the scanning thread.
            Assert.Equal(AgentReturn.SUCCESS, this.context.Pause());
            Assert.Equal(AgentState.PAUSED, this.State);
            Assert.True(first.Join(30000));

            p.Started.Reset();
            // Resume starts a new thread under the same name.
            Assert.Equal(AgentReturn.SUCCESS, this.context.Resume());
            Assert.Equal(AgentState.ACTIVE, this.State);
            Assert.True(p.Started.WaitOne(30000));
            Assert.NotSame(first, p.Thread);
            Assert.Equal("ScanningThreaddisk", p.Thread.Name);

            // Abort sets ABORTING at once; RECENT follows once the scanner has returned.
            Assert.Equal(AgentReturn.SUCCESS, this.context.Abort());
            Assert.Equal(AgentState.ABORTING, this.State);
            WaitUntil(() => this.State == AgentState.RECENT);
            Assert.True(p.Thread.Join(30000));

            using (var trace = new TraceCapture())
            {
                // Cleanup traces its step with the short session ID and leaves the state NONE.
                Assert.Equal(AgentReturn.SUCCESS, this.context.Cleanup());
                Assert.True(trace.Contains("ScanningAgent (caller): short - #167RECENT"));
            }
            Assert.Equal(AgentState.NONE, this.State);
            this.context.Dispose();
        }

        [Fact]
        public void CleanupOfAnActiveScannerStopsItsThread()
        {
            // Cleanup of an ACTIVE agent also ends the scanning thread.
            var p = this.StartScanner(new ScanParams("cleanup", this.context));
            Assert.Equal(AgentReturn.SUCCESS, this.context.Cleanup());
            Assert.Equal(AgentState.NONE, this.State);
            Assert.True(p.Thread.Join(30000));
        }

        [Fact]
        public void AbortTimerAbortsAScannerThatIgnoresTheAbort()
        {
            // With a 300 ms timeout the timer ends a scanner that ignores the abort: its thread
            // ends though Release was never set, and the state reaches RECENT.
            this.agent.AbortTimeout = 300;
            var p = this.StartScanner(new ScanParams("stubborn", this.context) { IgnoreAbort = true });
            Assert.Equal(AgentReturn.SUCCESS, this.context.Abort());
            WaitUntil(() => this.State == AgentState.RECENT);
            Assert.True(p.Thread.Join(30000));
            Assert.False(p.Release.WaitOne(0));
        }

        [Fact]
        public void AbortTimerLeavesTheThreadRunningWhenThreadAbortIsNotAllowed()
        {
            this.agent.AbortTimeout = 300;
            // With thread abort not allowed the timer still sets RECENT, but the thread runs until
            // the test releases it.
            this.context.AllowThreadAbortOnScanner = false;
            var p = this.StartScanner(new ScanParams("3rd party", this.context) { IgnoreAbort = true });
            Assert.Equal(AgentReturn.SUCCESS, this.context.Abort());
            WaitUntil(() => this.State == AgentState.RECENT);
            Assert.True(p.Thread.IsAlive);
            p.Release.Set();
            Assert.True(p.Thread.Join(30000));
        }

        [Fact]
        public void ScannerErrorIsRecordedAndEndsTheAgent()
        {
            // Returning 7 from StartScan makes it the main agent's last error and ends in NONE.
            this.StartScanner(new ScanParams("failing", this.context) { ReturnAtOnce = 7 });
            WaitUntil(() => this.State == AgentState.NONE);
            Assert.Equal(7, this.agent.LastError);
        }

        [Fact]
        public void GetAliveTurnsADeadActiveScannerIntoNone()
        {
            // The scanner returns 0 at once, yet the main agent stays ACTIVE until GetAlive sees
            // the dead thread and sets NONE in both its answer and the main agent.
            var p = this.StartScanner(new ScanParams("short-lived", this.context) { ReturnAtOnce = 0 });
            Assert.True(p.Thread.Join(30000));
            Assert.Equal(AgentState.ACTIVE, this.State);
            Assert.Equal(AgentState.NONE, this.context.GetAlive(this.agent.GetState()).actState);
            Assert.Equal(AgentState.NONE, this.State);
        }

        /// <summary>
        /// Every transition answers ERROR_FAIL_AGENT_EXCEPTION.
        /// </summary>
        private void AssertEveryTransitionFails(ScanParams p)
        {
            Assert.Equal(AgentReturn.ERROR_FAIL_AGENT_EXCEPTION, this.context.Init());
            Assert.Equal(AgentReturn.ERROR_FAIL_AGENT_EXCEPTION, this.context.Start(new AgentPrio(2), p));
            Assert.Equal(AgentReturn.ERROR_FAIL_AGENT_EXCEPTION, this.context.Pause());
            Assert.Equal(AgentReturn.ERROR_FAIL_AGENT_EXCEPTION, this.context.Resume());
            Assert.Equal(AgentReturn.ERROR_FAIL_AGENT_EXCEPTION, this.context.Abort());
            Assert.Equal(AgentReturn.ERROR_FAIL_AGENT_EXCEPTION, this.context.Cleanup());
        }

        [Fact]
        public void AFailingHookBlocksEveryTransition()
        {
            // With failing hooks before Init, the state stays NONE and no scanner starts.
            this.context.Hooks = AgentReturn.ERROR_FAIL_AGENT_EXCEPTION;
            var p = new ScanParams("blocked", this.context);
            this.AssertEveryTransitionFails(p);
            Assert.Equal(AgentState.NONE, this.State);
            Assert.False(p.Started.WaitOne(200));

            this.context.Hooks = AgentReturn.SUCCESS;
            this.StartScanner(p);
            // After a successful start, failing hooks leave the agent ACTIVE with its thread
            // alive; hooks are restored so Cleanup can stop it.
            this.context.Hooks = AgentReturn.ERROR_FAIL_AGENT_EXCEPTION;
            this.AssertEveryTransitionFails(p);
            Assert.Equal(AgentState.ACTIVE, this.State);
            Assert.True(p.Thread.IsAlive);
            this.context.Hooks = AgentReturn.SUCCESS;
            Assert.Equal(AgentReturn.SUCCESS, this.context.Cleanup());
        }

        [Fact]
        public void EveryCallAfterDisposeFails()
        {
            // After Dispose every transition fails and ForceRefresh answers false. ChangePrio does
            // not reach the main agent, and GetAlive returns the state it is given.
            this.context.Dispose();
            var p = new ScanParams("disposed", this.context);
            this.AssertEveryTransitionFails(p);
            Assert.False(this.context.ForceRefresh(1000));
            this.context.ChangePrio(new AgentPrio(3));
            Assert.Null(this.agent.Prio);
            var active = new StateChange { actState = AgentState.ACTIVE };
            Assert.Equal(AgentState.ACTIVE, this.context.GetAlive(active).actState);
            Assert.False(p.Started.WaitOne(200));
        }

        [Fact]
        public void AScannerEndingWhileDisposeHoldsTheLockDoesNotReachTheReleasedAgent()
        {
            var p = this.StartScanner(new ScanParams("ending", this.context) { IgnoreAbort = true });
            // The scanner ends inside Dispose, so its report waits on the lock that Dispose holds.
            this.context.Disposing = () =>
            {
                p.Release.Set();
                Assert.True(p.Thread.Join(30000));
                // The pause gives the ended scanner's report time to be waiting on the lock while
                // Dispose still holds it.
                Thread.Sleep(300);
            };
            // The late report is traced as arriving after Dispose instead of reaching the released
            // main agent.
            using (var trace = new TraceCapture())
            {
                this.context.Dispose();
                WaitUntil(() => trace.Contains("#3339"));
            }
        }

        [Fact]
        public void ScannerMessagesRankAbortBeforeRefreshBeforeTheCallersHandles()
        {
            // A scanner that was never started answers 0 from Wait and true from Peek.
            var unstarted = new TestScanner();
            Assert.Equal(0, unstarted.Wait(0, null));
            Assert.True(unstarted.Peek());

            var signals = new TestSignals();
            // TestSignals lets the test set the events itself; IgnoreAbort keeps the scanner
            // thread from taking messages away from it.
            var p = this.StartScanner(new ScanParams("messages", signals) { IgnoreAbort = true });
            TestScanner scanner = p.Scanner;
            var callers = new AutoResetEvent(false);
            // Nothing is signaled, so the wait times out with -1.
            Assert.Equal(-1, scanner.Wait(50, new WaitHandle[] { callers }));

            // With all three signaled, each Wait takes one auto-reset event in rank order: abort
            // gives 0, refresh 1, then the caller's handle 2, here passed after a null entry; then
            // nothing is left and the answer is -1.
            signals.Abort.Set();
            signals.Refresh.Set();
            callers.Set();
            Assert.Equal(0, scanner.Wait(0, new WaitHandle[] { callers }));
            Assert.Equal(1, scanner.Wait(0, new WaitHandle[] { callers }));
            Assert.Equal(2, scanner.Wait(0, new WaitHandle[] { null, callers }));
            Assert.Equal(-1, scanner.Wait(0, new WaitHandle[] { callers }));

            // Peeking leaves the abort signaled for the next look.
            Assert.False(scanner.Peek());
            signals.Abort.Set();
            Assert.True(scanner.Peek());
            Assert.True(scanner.Peek());
            Assert.Equal(0, scanner.Wait(0, null));
            Assert.False(scanner.Peek());

            // Without an abort event, Wait answers 0 and Peek true, as for an unstarted scanner.
            signals.Abort = null;
            Assert.Equal(0, scanner.Wait(0, null));
            Assert.True(scanner.Peek());

            // Releasing ends the scanner so its thread can be joined before Dispose.
            p.Release.Set();
            Assert.True(p.Thread.Join(30000));
            this.context.Dispose();
        }
    }
}
