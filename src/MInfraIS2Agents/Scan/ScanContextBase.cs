/*
 * Runs one background scanning thread for an agent and moves it through its lifecycle. Each public
 * call (Init, Start, Pause, Resume, Abort, Cleanup, GetAlive, ChangePrio) takes mStateLocker,
 * checks _disposed and runs an overridable On… hook; threads change and a new AgentState goes to
 * the main agent only when the hook returns SUCCESS. Start and Resume build a fresh T scanner,
 * three AutoResetEvents and a thread. The scanner reads the events and the priority back through
 * IThreadScannerSignals and reports its end through ScannerMessage to OnScannerFinished. Abort
 * only signals the scanner and arms a one-shot timer.
 */
#define DEBUG_OUT
using System;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using AssemblyLoader;
using Fendavel.MInfraIS2;
using Fendavel.MSystemHlp;
using MInfraIS2Core;
using Timer = System.Timers.Timer;

namespace MInfraIS2Agents.Scan
{
  /// <summary>
  /// T is created anew for every run through its parameterless constructor. P is kept so that
  /// Resume can restart with the parameters of the last successful Start. C is only passed through
  /// to the main agent interface.
  /// </summary>
  public class ScanContextBase<T, P, C> : IThreadScannerSignals, IDisposable
    where T : ThreadScannerBase, new()
    where P : ThreadScannerStartParams
    where C : IAgentBaseCallback
  {
    private IAgentBaseMainProtected<C> mainAgent;
    private readonly string mShortUUID;
    private readonly string mCallerToken;
    /// <summary>
    /// The events are volatile because the scanner thread reads them through IThreadScannerSignals
    /// while CleanupScanner closes them and sets them to null under the lock.
    /// </summary>
    private volatile AutoResetEvent mAbortMutex;
    private volatile AutoResetEvent mWorkFinishedMutex;
    private volatile AutoResetEvent mForceRefreshMutex;
    private Timer mAbortTimer;
    private ThreadScannerBase mThreadScanner;
    private Thread mThreadAgent;
    /// <summary>
    /// Stays default(P) until a Start call succeeds, and is then reused by every Resume.
    /// </summary>
    private P mStartParams;
    private volatile AgentPrio mPrio;
    /// <summary>
    /// Guards every lifecycle transition; the abort timer callback and the scanner's finish handler
    /// take it too, so they never run inside a transition.
    /// </summary>
    private readonly object mStateLocker;
    /// <summary>
    /// Milliseconds that Join waits after Thread.Abort in CleanupThreadScanner.
    /// </summary>
    private int mTimeOutThreadStop;
    protected volatile bool _disposed;
    /// <summary>
    /// When false, both timeout paths only trace and leave the scanner thread running until it
    /// finishes by itself.
    /// </summary>
    private bool mAllowThreadAbortOnScanner;

    /// <summary>
    /// The priority starts at AgentPrio(1), and the main agent's short session ID is cached for the
    /// trace prefix.
    /// </summary>
    public ScanContextBase(IAgentBaseMainProtected<C> mainAgent, string caller)
    {
      this.mStartParams = default (P);
      this.mPrio = new AgentPrio(1);
      this.mStateLocker = new object();
      this.mTimeOutThreadStop = 100;
      this.mAllowThreadAbortOnScanner = true;
      this.mainAgent = mainAgent;
      this.mShortUUID = this.mainAgent.GetShortSessionID();
      this.mCallerToken = caller;
    }

    protected AgentPrio Prio
    {
      get
      {
        return this.mPrio;
      }
    }

    protected IAgentBaseMainProtected<C> MainAgent
    {
      get
      {
        return this.mainAgent;
      }
    }

    protected string ShortUUID
    {
      get
      {
        return this.mShortUUID;
      }
    }

    /// <summary>
    /// Read by CleanupAgentThread and OnAbortTimerElapsed whenever the scanner does not stop in
    /// time.
    /// </summary>
    protected bool AllowThreadAbortOnScanner
    {
      get
      {
        return this.mAllowThreadAbortOnScanner;
      }
      set
      {
        this.mAllowThreadAbortOnScanner = value;
      }
    }

    /// <summary>
    /// The order matters: the hook runs while references are still live, then the events and
    /// scanner references are released, then the main agent reference is dropped, and only then is
    /// _disposed set. All of it runs under the lock, so no lifecycle call can interleave.
    /// </summary>
    public void Dispose()
    {
      Monitor.Enter(this.mStateLocker);
      try
      {
        this.OnDispose();
        this.CleanupScanner();
        this.FreeExternalReferences();
        this._disposed = true;
      }
      finally
      {
        Monitor.Exit(this.mStateLocker);
      }
    }

    /// <summary>
    /// After this call, any path that reaches mainAgent has no target; the lifecycle methods reach
    /// it only after checking _disposed.
    /// </summary>
    public void FreeExternalReferences()
    {
      this.mainAgent = null;
    }

    /// <summary>
    /// The scanner picks up the new value the next time it calls IThreadScannerSignals.GetPrio; the
    /// main agent is told of the change at once.
    /// </summary>
    public void ChangePrio(AgentPrio prio)
    {
      Monitor.Enter(this.mStateLocker);
      try
      {
        if (this._disposed)
        {
          this.Trace(ResourceBlob.GetString(1));
        }
        else
        {
          this.mPrio = prio;
          this.mainAgent.SetPrioSuccess(this.Prio);
        }
      }
      finally
      {
        Monitor.Exit(this.mStateLocker);
      }
    }

    /// <summary>
    /// Returns ERROR_FAIL_AGENT_EXCEPTION without calling the hook once disposed; on SUCCESS the
    /// agent is marked RECENT.
    /// </summary>
    public AgentReturn Init()
    {
      AgentReturn agentReturn = AgentReturn.ERROR_FAIL_AGENT_EXCEPTION;
      Monitor.Enter(this.mStateLocker);
      try
      {
        if (!this._disposed)
        {
          agentReturn = this.OnInit();
          if (agentReturn == AgentReturn.SUCCESS)
            this.mainAgent.SetState(AgentState.RECENT);
        }
        else
          this.Trace(ResourceBlob.GetString(90));
      }
      finally
      {
        Monitor.Exit(this.mStateLocker);
      }
      return agentReturn;
    }

    /// <summary>
    /// The first trace reads the state before waiting on the lock, so the state logged there may
    /// differ from the one logged inside it. It reads a copy of the main agent, which a concurrent
    /// Dispose can release before setting _disposed.
    /// </summary>
    public AgentReturn Cleanup()
    {
      IAgentBaseMainProtected<C> agent = this.mainAgent;
      if (!this._disposed && agent != null)
        this.Trace(ResourceBlob.GetString(167) + agent.GetState().actState);
      AgentReturn agentReturn = AgentReturn.ERROR_FAIL_AGENT_EXCEPTION;
      Monitor.Enter(this.mStateLocker);
      try
      {
        if (this._disposed)
        {
          this.Trace(ResourceBlob.GetString(220));
        }
        else
        {
          this.Trace(ResourceBlob.GetString(167) + this.mainAgent.GetState().actState);
          agentReturn = this.OnCleanup();
          if (agentReturn == AgentReturn.SUCCESS)
          {
            // Only ACTIVE and ABORTING have a scanner thread to stop; in every other state SUCCESS
            // simply moves the agent to NONE.
            if (AgentState.ACTIVE == this.mainAgent.GetState().actState || AgentState.ABORTING == this.mainAgent.GetState().actState)
            {
              this.CleanupAgentThread();
              this.Trace(ResourceBlob.GetString(303));
              this.CleanupScanner();
            }
            this.mainAgent.SetState(AgentState.NONE);
          }
        }
      }
      finally
      {
        Monitor.Exit(this.mStateLocker);
      }
      return agentReturn;
    }

    /// <summary>
    /// Stops the thread with the same signal, wait and fallback as Cleanup, then marks PAUSED;
    /// mStartParams is kept for Resume.
    /// </summary>
    public AgentReturn Pause()
    {
      AgentReturn agentReturn = AgentReturn.ERROR_FAIL_AGENT_EXCEPTION;
      Monitor.Enter(this.mStateLocker);
      try
      {
        if (this._disposed)
        {
          this.Trace(ResourceBlob.GetString(358));
        }
        else
        {
          agentReturn = this.OnPause();
          if (agentReturn == AgentReturn.SUCCESS)
          {
            this.CleanupAgentThread();
            this.Trace(ResourceBlob.GetString(437));
            this.CleanupScanner();
            this.mainAgent.SetState(AgentState.PAUSED);
          }
        }
      }
      finally
      {
        Monitor.Exit(this.mStateLocker);
      }
      return agentReturn;
    }

    /// <summary>
    /// Restarts with mStartParams from the last successful Start and builds a new scanner and
    /// thread rather than reusing the old ones.
    /// </summary>
    public AgentReturn Resume()
    {
      AgentReturn agentReturn = AgentReturn.ERROR_FAIL_AGENT_EXCEPTION;
      Monitor.Enter(this.mStateLocker);
      try
      {
        if (this._disposed)
        {
          this.Trace(ResourceBlob.GetString(488));
        }
        else
        {
          agentReturn = this.OnResume(this.mStartParams);
          if (agentReturn == AgentReturn.SUCCESS)
          {
            this.SetupAgentThread(this.mStartParams);
            this.mainAgent.SetState(AgentState.ACTIVE);
          }
        }
      }
      finally
      {
        Monitor.Exit(this.mStateLocker);
      }
      return agentReturn;
    }

    /// <summary>
    /// Returns without waiting. The abort finishes either in OnScannerFinished, when the scanner
    /// reports 0 while ABORTING, or in OnAbortTimerElapsed after GetAbortTimeout milliseconds.
    /// Signal and state change both happen under the lock, so a scanner that finishes right after
    /// the signal blocks in OnScannerFinished until ABORTING is set.
    /// </summary>
    public AgentReturn Abort()
    {
      AgentReturn agentReturn = AgentReturn.ERROR_FAIL_AGENT_EXCEPTION;
      Monitor.Enter(this.mStateLocker);
      try
      {
        if (this._disposed)
        {
          this.Trace(ResourceBlob.GetString(569));
        }
        else
        {
          agentReturn = this.OnAbort();
          if (agentReturn == AgentReturn.SUCCESS)
          {
            this.SetupAbortTimer(true);
            this.mainAgent.SetState(AgentState.ABORTING);
          }
        }
      }
      finally
      {
        Monitor.Exit(this.mStateLocker);
      }
      return agentReturn;
    }

    /// <summary>
    /// Corrects the caller's view of the state: if it says ACTIVE but there is no scanner or the
    /// thread has died, the scanner is released, the agent is set to NONE and the returned state
    /// shows NONE.
    /// </summary>
    public StateChange GetAlive(StateChange state)
    {
      Monitor.Enter(this.mStateLocker);
      try
      {
        if (this._disposed)
        {
          this.Trace(ResourceBlob.GetString(648));
        }
        else
        {
          this.OnGetAlive();
          if (state.actState == AgentState.ACTIVE && (this.mThreadScanner == null || this.mThreadAgent == null || !this.mThreadAgent.IsAlive))
          {
            this.Trace(ResourceBlob.GetString(733));
            this.CleanupScanner();
            this.mainAgent.SetState(AgentState.NONE);
            state.actState = AgentState.NONE;
          }
        }
      }
      finally
      {
        Monitor.Exit(this.mStateLocker);
      }
      return state;
    }

    /// <summary>
    /// The priority and parameters are stored only after OnStart succeeds, so a failed Start leaves
    /// the values from the previous start in place for Resume.
    /// </summary>
    protected AgentReturn Start(AgentPrio prio, P startParams)
    {
      AgentReturn agentReturn = AgentReturn.ERROR_FAIL_AGENT_EXCEPTION;
      Monitor.Enter(this.mStateLocker);
      try
      {
        if (this._disposed)
        {
          this.Trace(ResourceBlob.GetString(939));
        }
        else
        {
          agentReturn = this.OnStart(startParams);
          if (agentReturn == AgentReturn.SUCCESS)
          {
            this.mPrio = prio;
            this.mStartParams = startParams;
            this.SetupAgentThread(startParams);
            this.mainAgent.SetState(AgentState.ACTIVE);
          }
        }
      }
      finally
      {
        Monitor.Exit(this.mStateLocker);
      }
      return agentReturn;
    }

    /// <summary>
    /// Waits at most iTimeout milliseconds for the lock. Returns true only when the agent is ACTIVE
    /// and the refresh event existed and was set; every other outcome is traced and returns false.
    /// </summary>
    protected bool ForceRefresh(int iTimeout)
    {
      bool refreshed = false;
      if (Monitor.TryEnter(this.mStateLocker, iTimeout))
      {
        try
        {
          if (this._disposed)
          {
            this.Trace(ResourceBlob.GetString(1018));
          }
          else if (AgentState.ACTIVE != this.MainAgent.GetState().actState)
          {
            this.Trace(ResourceBlob.GetString(1125));
          }
          else if (this.mForceRefreshMutex != null)
          {
            this.mForceRefreshMutex.Set();
            refreshed = true;
          }
          else
          {
            this.Trace(ResourceBlob.GetString(1244));
          }
        }
        finally
        {
          Monitor.Exit(this.mStateLocker);
        }
      }
      else
        this.Trace(ResourceBlob.GetString(1363));
      return refreshed;
    }

    protected virtual void OnDispose()
    {
    }

    /// <summary>
    /// Every lifecycle call runs its hook under mStateLocker before acting and goes on only if the
    /// hook returns SUCCESS, so a subclass can block a transition by returning any other
    /// AgentReturn.
    /// </summary>
    protected virtual AgentReturn OnInit()
    {
      return AgentReturn.SUCCESS;
    }

    protected virtual AgentReturn OnCleanup()
    {
      return AgentReturn.SUCCESS;
    }

    protected virtual AgentReturn OnPause()
    {
      return AgentReturn.SUCCESS;
    }

    protected virtual AgentReturn OnResume(P startParams)
    {
      return AgentReturn.SUCCESS;
    }

    protected virtual AgentReturn OnAbort()
    {
      return AgentReturn.SUCCESS;
    }

    protected virtual AgentReturn OnStart(P startParams)
    {
      return AgentReturn.SUCCESS;
    }

    /// <summary>
    /// Called at the end of every CleanupScanner, which covers Dispose, Pause, Cleanup, aborts,
    /// scanner errors and dead threads found by GetAlive.
    /// </summary>
    protected virtual void OnWorkFinished()
    {
    }

    /// <summary>
    /// Runs under the lock on every health check, before the thread check.
    /// </summary>
    protected virtual void OnGetAlive()
    {
    }

    /// <summary>
    /// The scanner-facing side: after CleanupScanner these accessors return null events.
    /// </summary>
    int IThreadScannerSignals.GetPrio()
    {
      return this.mPrio.Prio;
    }

    AutoResetEvent IThreadScannerSignals.AbortMutex()
    {
      return this.mAbortMutex;
    }

    AutoResetEvent IThreadScannerSignals.ForceRefreshMutex()
    {
      return this.mForceRefreshMutex;
    }

    AutoResetEvent IThreadScannerSignals.WorkFinishedMutex()
    {
      return this.mWorkFinishedMutex;
    }

    /// <summary>
    /// The events start unsignaled and exist before the thread starts, and OnScannerFinished is
    /// subscribed before Start, so the scanner never sees missing events and its report cannot be
    /// lost. The thread name is "ScanningThread" plus the label, so label "disk" gives
    /// "ScanningThreaddisk" and a null label gives "ScanningThread(null)". As a background thread
    /// it does not keep the process alive.
    /// </summary>
    private void SetupAgentThread(P startParams)
    {
      this.mThreadScanner = new T();
      this.mAbortMutex = new AutoResetEvent(false);
      this.mWorkFinishedMutex = new AutoResetEvent(false);
      this.mForceRefreshMutex = new AutoResetEvent(false);
      this.mThreadScanner.ScannerMessage += new GenericEventHandler<ThreadScannerBase.MessageEventArgs>(this.OnScannerFinished);
      this.mThreadAgent = new Thread(new ParameterizedThreadStart(this.mThreadScanner.ThreadMain));
      this.mThreadAgent.Name = "ScanningThread" + (startParams.Label != null ? startParams.Label : "(null)");
      this.mThreadAgent.IsBackground = true;
      this.mThreadAgent.Start(startParams);
    }

    /// <summary>
    /// Runs on a timer thread. If the scanner already finished, OnScannerFinished has moved the
    /// state out of ABORTING and this does nothing; otherwise the thread is aborted if allowed, the
    /// scanner is released and the agent returns to RECENT.
    /// </summary>
    private void OnAbortTimerElapsed(object sender, ElapsedEventArgs e)
    {
      if (this._disposed)
      {
        this.Trace(string.Format(ResourceBlob.GetString(1492)));
      }
      else
      {
        this.Trace("OnAbortTimerElapsed entered!");
        Monitor.Enter(this.mStateLocker);
        try
        {
          this.CleanupAbortTimer();
          if (!this._disposed && AgentState.ABORTING == this.mainAgent.GetState().actState)
          {
            if (this.mAllowThreadAbortOnScanner)
            {
              this.Trace("Aborting...");
              this.CleanupThreadScanner();
            }
            else
              this.Trace("Cannot abort the ScanningThread which is execuing a 3rd party library. It will finish autonomously!");
            this.CleanupScanner();
            this.mainAgent.SetState(AgentState.RECENT);
          }
        }
        finally
        {
          Monitor.Exit(this.mStateLocker);
        }
        this.Trace("OnAbortTimerElapsed exited!");
      }
    }

    /// <summary>
    /// SignalAndWait sets the abort event and waits up to GetAbortTimeout milliseconds for the
    /// scanner to set the work-finished event. It yields false on timeout, and false is also kept
    /// when either event is null; in both cases the fallback is Thread.Abort when allowed.
    /// </summary>
    private void CleanupAgentThread()
    {
      bool finished = false;
      this.Trace("Cleanup entered!");
      if (this.mAbortMutex != null && this.mWorkFinishedMutex != null)
        finished = WaitHandle.SignalAndWait(this.mAbortMutex, this.mWorkFinishedMutex, this.mainAgent.GetAbortTimeout(), false);
      else
        this.Trace("CleanupAgentThread: SignalAndWait mAbortMutex, mWorkFinishedMutex");
      if (!finished)
      {
        if (this.mAllowThreadAbortOnScanner)
        {
          this.Trace("Recv. abort timeout!\nAborting...");
          this.CleanupThreadScanner();
        }
        else
          this.Trace("Recv. abort timeout!\nCannot abort the ScanningThread which is execuing a 3rd party library. It will finish autonomously!");
      }
      this.Trace("Cleanup exited!");
    }

    /// <summary>
    /// Only true has an effect. With AutoReset false the timer fires once; a timeout of 5000 gives
    /// one Elapsed about 5 seconds later. System.Timers.Timer rejects an interval of zero or less.
    /// The timer is armed before the scanner is signaled.
    /// </summary>
    private void SetupAbortTimer(bool start)
    {
      if (start)
      {
        int abortTimeout = this.mainAgent.GetAbortTimeout();
        this.mAbortTimer = new Timer(abortTimeout);
        this.mAbortTimer.Elapsed += new ElapsedEventHandler(this.OnAbortTimerElapsed);
        this.mAbortTimer.AutoReset = false;
        this.mAbortTimer.Enabled = true;
        if (this.mAbortMutex != null)
        {
          this.mAbortMutex.Set();
        }
        else
          this.Trace("Notify Thread to abort not possible! - mAbortMutex = (null)");
      }
    }

    /// <summary>
    /// Thread.Abort is followed by Join for up to mTimeOutThreadStop milliseconds; a thread still
    /// running after that is only traced. ThreadStateException and SecurityException from these
    /// calls are traced and swallowed, so teardown continues.
    /// </summary>
    private void CleanupThreadScanner()
    {
      try
      {
        if (this.mThreadAgent != null)
        {
          this.mThreadAgent.Abort();
          if (!this.mThreadAgent.Join(this.mTimeOutThreadStop))
            this.Trace("Join frm! - ");
        }
        else
          this.Trace("CleanupThreadScanner: mThreadAgent.Abort()");
      }
      catch (ThreadStateException)
      {
        this.Trace("ThreadStateException! ");
      }
      catch (System.Security.SecurityException)
      {
        this.Trace("SecurityException! ");
      }
    }

    /// <summary>
    /// Every step checks for null, so repeated calls are harmless and only OnWorkFinished runs
    /// again. It closes the events and drops the thread and scanner references without waiting on
    /// the thread.
    /// </summary>
    private void CleanupScanner()
    {
      if (this.mAbortMutex != null)
      {
        this.mAbortMutex.Close();
        this.mAbortMutex = null;
      }
      if (this.mForceRefreshMutex != null)
      {
        this.mForceRefreshMutex.Close();
        this.mForceRefreshMutex = null;
      }
      if (this.mWorkFinishedMutex != null)
      {
        this.mWorkFinishedMutex.Close();
        this.mWorkFinishedMutex = null;
      }
      if (this.mThreadScanner != null)
        this.mThreadScanner.ScannerMessage -= new GenericEventHandler<ThreadScannerBase.MessageEventArgs>(this.OnScannerFinished);
      this.mThreadAgent = null;
      this.mThreadScanner = null;
      this.CleanupAbortTimer();
      this.OnWorkFinished();
    }

    /// <summary>
    /// A message of 0 matters only while ABORTING, where it completes the abort and sets RECENT; in
    /// any other state it changes nothing, and a later GetAlive turns the dead thread into NONE.
    /// Any other value releases the scanner, is recorded through SetLastError and sets NONE.
    /// </summary>
    internal void OnScannerFinished(ThreadScannerBase.MessageEventArgs e)
    {
      if (this._disposed)
      {
        this.Trace(string.Format(ResourceBlob.GetString(3339), e.Message.ToString()));
      }
      else
      {
        Monitor.Enter(this.mStateLocker);
        try
        {
          this.CleanupAbortTimer();
          // Dispose may have run while this waited for the lock.
          if (this._disposed)
            this.Trace(string.Format(ResourceBlob.GetString(3339), e.Message.ToString()));
          else if (e.Message == 0)
          {
            if (AgentState.ABORTING == this.MainAgent.GetState().actState)
            {
              this.Trace(ResourceBlob.GetString(3432));
              this.CleanupScanner();
              this.MainAgent.SetState(AgentState.RECENT);
            }
          }
          else
          {
            this.Trace(ResourceBlob.GetString(3507) + e.Message.ToString());
            this.CleanupScanner();
            this.MainAgent.SetLastError(e.Message);
            this.MainAgent.SetState(AgentState.NONE);
          }
        }
        finally
        {
          Monitor.Exit(this.mStateLocker);
        }
      }
    }

    /// <summary>
    /// Disables the timer, unsubscribes and disposes it. An Elapsed call already queued can still
    /// arrive, which is why OnAbortTimerElapsed checks _disposed and ABORTING.
    /// </summary>
    private void CleanupAbortTimer()
    {
      if (this.mAbortTimer != null)
      {
        this.mAbortTimer.Enabled = false;
        this.mAbortTimer.Elapsed -= new ElapsedEventHandler(this.OnAbortTimerElapsed);
        this.mAbortTimer.Dispose();
        this.mAbortTimer = null;
      }
    }

    /// <summary>
    /// Because of Conditional("DEBUG_OUT"), calls and their argument expressions are compiled only
    /// where DEBUG_OUT is defined, as it is at the top of this file. The output looks like
    /// "ScanningAgent (caller): shortUUID - text".
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_OUT")]
    private void Trace(string str)
    {
      MTraceBase.Trace("ScanningAgent (" + this.mCallerToken + "): " + this.mShortUUID + " - " + str);
    }
  }
}
