/*
 * Example: uses MInfraIS2Agents as an agent would. It stores an adapter and its gateway in a
 * DBCMIOBWorker, looks up the gateway MAC, lists and saves the records, then takes one scan agent
 * through its lifecycle and prints the state after each step.
 */
using System;
using System.IO;
using System.Threading;
using Fendavel.MInfraIS2;
using Fendavel.MInfraIS2.Info;
using Fendavel.MSystemHlp.Container;
using MInfraIS2Agents;
using MInfraIS2Agents.Scan;

namespace ScanAgent
{
    /// <summary>
    /// Adds no members; it only fixes the callback type that MainAgent and ScanContext are built
    /// on.
    /// </summary>
    public interface IScanCallback : IAgentBaseCallback
    {
    }

    /// <summary>
    /// The caller's part of a scan agent: keeps the state it is given.
    /// </summary>
    public sealed class MainAgent : IAgentBaseMainProtected<IScanCallback>
    {
        /// <summary>
        /// Volatile is allowed here only because StateChange is a reference type. Each SetState
        /// swaps in a whole new object, so a reader on another thread sees either the old state or
        /// the new one.
        /// </summary>
        private volatile StateChange state = new StateChange { actState = AgentState.NONE };

        /// <summary>
        /// Accepts every transition and always returns true; the old state is never checked.
        /// </summary>
        public bool SetState(AgentState newState) { this.state = new StateChange { actState = newState }; return true; }
        /// <summary>
        /// Returns a copy, so a caller that changes actState on the result leaves this agent's
        /// state as it was.
        /// </summary>
        public StateChange GetState() => new StateChange { actState = this.state.actState };
        /// <summary>
        /// Only prints the code; nothing is stored, so no later call can read the error back.
        /// </summary>
        public void SetLastError(int Error) => Console.WriteLine("scanner error " + Error);
        public void SetAbortTimeout(int iMillisec) { }
        /// <summary>
        /// SetAbortTimeout above ignores its value, so this stays 5000 whatever was set.
        /// </summary>
        public int GetAbortTimeout() => 5000;
        public void SetPrioSuccess(AgentPrio newPrio) { }
        public void SetPrioFailed() { }
        public PrioChange GetPrio() => new PrioChange();
        public AgentType GetAgentType() => AgentType.Scan;
        /// <summary>
        /// WithCallback is ignored; the result is the same copy that GetState gives.
        /// </summary>
        public StateChange GetAlive(bool WithCallback) => this.GetState();
        public void SetCapabilities(CapabilitiesFlags i) { }
        /// <summary>
        /// Every Check method returns SUCCESS, so this agent refuses none of the lifecycle steps
        /// that Main runs.
        /// </summary>
        public AgentReturn CheckInit() => AgentReturn.SUCCESS;
        public AgentReturn CheckCleanup() => AgentReturn.SUCCESS;
        public AgentReturn CheckPause() => AgentReturn.SUCCESS;
        public AgentReturn CheckResume() => AgentReturn.SUCCESS;
        public AgentReturn CheckAbort() => AgentReturn.SUCCESS;
        public AgentReturn CheckStartXXX() => AgentReturn.SUCCESS;
        public string GetSessionID() => "example-session";
        public string GetShortSessionID() => "example";
        /// <summary>
        /// Returns null, so there is no callback object to call.
        /// </summary>
        public IScanCallback GetCallbackInstance() => null;
    }

    /// <summary>
    /// Waits for messages and counts its refreshes until it is told to abort.
    /// </summary>
    public sealed class RefreshScanner : ThreadScannerBase
    {
        /// <summary>
        /// Static, so it counts the refreshes of every RefreshScanner in the process. It is raised
        /// with Interlocked on the scanner's thread and read by Main's SpinUntil.
        /// </summary>
        public static int Refreshes;

        protected override int StartScan(ThreadScannerStartParams startParams)
        {
            // Blocks with no timeout for each message. Every ForceRefresh adds one, and the first
            // message of any other kind ends the loop and with it the scan.
            while (this.WaitForMessage(Timeout.Infinite, null) == ScannerMsg.ForceRefresh)
                Interlocked.Increment(ref Refreshes);
            return 0;
        }
    }

    public sealed class ScanContext : ScanContextBase<RefreshScanner, ThreadScannerStartParams, IScanCallback>
    {
        /// <summary>
        /// Binds this context to mainAgent, whose state Main prints after each step.
        /// </summary>
        public ScanContext(MainAgent mainAgent) : base(mainAgent, "example")
        {
        }

        /// <summary>
        /// Uses a fixed priority of 1 and start parameters that name this context; Main calls this
        /// overload after Init.
        /// </summary>
        public AgentReturn Start() => this.Start(new AgentPrio(1), new ThreadScannerStartParams("example", this));

        /// <summary>
        /// Hides the inherited ForceRefresh with a public method that only calls it, passing
        /// iTimeout through unchanged, so Main can send a refresh.
        /// </summary>
        public new bool ForceRefresh(int iTimeout) => base.ForceRefresh(iTimeout);
    }

    public static class Program
    {
        public static void Main()
        {
            // Subscribed before the worker starts, so no trace event raised by the later steps is
            // missed.
            MTraceBase.MTraceBaseEvent += (sender, e) => Console.WriteLine("trace: " + e.Message);

            var worker = new DBCMIOBWorker();
            // Started before the first record is written, and stopped only at the end of Main.
            worker.StartManagMIOBs("records");
            worker.SetLabel("example: ");
            var gatewayMac = new MACAddress("00-11-22-33-44-55");
            // Finds or creates adapter-1, and the callback sets its gateway in place. Returning
            // true marks the record as changed, as the generic TA_ methods do.
            worker.TA_AdapterCreateWriteData("adapter-1", "example", (ref CMIOB_Adapter adapter) =>
            {
                adapter.DefaultIPGatewayIPv4 = new[] { "10.0.0.1" };
                return true;
            });
            worker.TA_IPMacCreateWriteData(gatewayMac, new MACAddress("00-00-00-00-00-00"), "example", (ref CMIOB_IPMac ipMac) =>
            {
                ipMac.IP = "10.0.0.1";
                ipMac.Visibility = CMIOB_VisibilityBaseOb.VisibilityType.VISIBLE;
                ipMac.isSignaled = true;
                ipMac.Adapter_RefList.Add(new Adapter_Ref { DeviceID = "adapter-1", IPMacVisibilityOnAdapter = CMIOB_VisibilityBaseOb.VisibilityType.VISIBLE });
                return true;
            });
            string gatewayIP;
            // The gateway IP comes back through the out parameter and is printed next to the MAC.
            string mac = AgtHelper.FindActiveGatewayMac("adapter-1", worker, out gatewayIP);
            Console.WriteLine("gateway " + gatewayIP + " has MAC " + mac);
            // Setting toContinue to true walks every adapter. Returning false means no adapter is
            // signalled as changed, and the callback changes nothing.
            worker.TA_AdapterIterateListWriteData("example", (ref CMIOB_Adapter adapter, out bool toContinue) =>
            {
                Console.WriteLine("adapter " + adapter.DeviceID);
                toContinue = true;
                return false;
            });
            Console.Write("statistics:" + Environment.NewLine + worker.GetStatistics());
            ((IManagMIOBDatabase)worker).SaveAllCMIOBs();
            // GetFullPath resolves the relative name against the current directory, which is where
            // a relative file name is written.
            Console.WriteLine("saved " + Path.GetFullPath("MIOBs.xml"));

            var mainAgent = new MainAgent();
            var scan = new ScanContext(mainAgent);
            Step("Init", scan.Init(), mainAgent);
            Step("Start", scan.Start(), mainAgent);
            // Sent right after Start with a 1000 ms timeout; its result is printed below together
            // with the counter.
            bool refreshed = scan.ForceRefresh(1000);
            // The counter is raised on the scanner's own thread, so Main waits for it. After 5 s
            // it goes on anyway, and the step shows the count it has at that moment, which may be
            // 0.
            SpinWait.SpinUntil(() => RefreshScanner.Refreshes > 0, 5000);
            Step("ForceRefresh", refreshed + ", refreshes " + RefreshScanner.Refreshes, mainAgent);
            Step("Pause", scan.Pause(), mainAgent);
            Step("Resume", scan.Resume(), mainAgent);
            Step("Abort", scan.Abort(), mainAgent);
            // Waits up to 10 s for the state RECENT and goes on even when it never comes, so the
            // next line prints whatever state is current.
            SpinWait.SpinUntil(() => mainAgent.GetState().actState == AgentState.RECENT, 10000);
            Step("Abort finished", "scanner returned", mainAgent);
            // Cleanup and Dispose run after that wait, and the worker is stopped last.
            Step("Cleanup", scan.Cleanup(), mainAgent);
            scan.Dispose();
            Step("Dispose", "done", mainAgent);
            worker.StopManagMIOBs();
        }

        private static void Step(string name, object result, MainAgent mainAgent)
        {
            // result may be an AgentReturn, a bool or text; concatenation prints enum names as
            // they are, and a bool as True or False.
            Console.WriteLine(name + ": " + result + ", state " + mainAgent.GetState().actState);
        }
    }
}
