/*
 * Exercises the static agent registries and helpers through xUnit facts: per-type session counts
 * and the statistics trace built from them, per-agent callback lists kept by contract type
 * (including a race between a writer and a reader thread), agent cleanup around WCF communication
 * objects, trace routing, and one-based footprint lookup. The registries are static, so their
 * contents outlive a single fact. The facts that use them therefore remove or clear what they
 * added, and each callback fact uses its own contract interface. Trace output is checked by
 * reading what a TraceCapture collected while the call ran.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Fendavel.MInfraIS2;
using Fendavel.MInfraIS2.Info;
using MInfraIS2Core;
using Xunit;

namespace MInfraIS2Agents.Tests
{
    public class AgentBaseStaticTests
    {
        /// <summary>
        /// Session host that only answers a fixed session ID, so registry entries and statistics
        /// lines can be matched to a known string.
        /// </summary>
        private sealed class Host : IServiceHostBase
        {
            private readonly string id;
            public Host(string id) { this.id = id; }
            public string GetSessionID() { return this.id; }
        }

        /// <summary>
        /// Callback lists are kept per contract type, so this interface keeps the entries of the
        /// single-threaded fact apart from the concurrent fact's entries.
        /// </summary>
        private interface ITestCallback
        {
        }

        private sealed class Callback : ITestCallback
        {
        }

        /// <summary>
        /// Own contract for the concurrent fact, so its totals of exactly 3000 cannot be disturbed
        /// by entries from the other callback fact.
        /// </summary>
        private interface IConcurrentCallback
        {
        }

        private sealed class ConcurrentCallback : IConcurrentCallback
        {
        }

        /// <summary>
        /// A WCF communication object that is also an agent; Cleanup throws what it is given.
        /// </summary>
        private sealed class CommunicatingAgent : CommunicationObject, IAgentBase
        {
            /// <summary>
            /// Number of Cleanup calls, so a test can tell whether CleanupAgent reached the agent
            /// at all.
            /// </summary>
            public int Cleanups;
            /// <summary>
            /// When set, Cleanup throws this after counting the call, which lets a test drive
            /// CleanupAgent's exception handling.
            /// </summary>
            public Exception Failure;

            public void Cleanup()
            {
                this.Cleanups++;
                if (this.Failure != null)
                    throw this.Failure;
            }

            /// <summary>
            /// Open and Close complete at once because OnOpen and OnClose do nothing; the Begin
            /// variants throw, so only the synchronous calls work on this object.
            /// </summary>
            protected override TimeSpan DefaultCloseTimeout { get { return TimeSpan.FromSeconds(1); } }
            protected override TimeSpan DefaultOpenTimeout { get { return TimeSpan.FromSeconds(1); } }
            protected override void OnAbort() { }
            protected override void OnClose(TimeSpan timeout) { }
            protected override void OnOpen(TimeSpan timeout) { }
            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) { throw new NotSupportedException(); }
            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { throw new NotSupportedException(); }
            protected override void OnEndClose(IAsyncResult result) { }
            protected override void OnEndOpen(IAsyncResult result) { }
        }

        [Fact]
        public void SessionRegistryCountsAndGetStatisticsTracesEverySessionId()
        {
            // Two hosts with distinct session IDs; each Add answers the tally for its type after
            // adding, so Scan goes 1 then 2.
            Host first = new Host("session-1"), second = new Host("session-2");

            Assert.Equal(1, AgentBaseStatic.AddAgent2Type(AgentType.Scan, first));
            Assert.Equal(2, AgentBaseStatic.AddAgent2Type(AgentType.Scan, second));
            // Management registrations are keyed by a Type instead of an AgentType, so this tally
            // starts again at 1.
            Assert.Equal(1, AgentBaseStatic.AddMgmt2Type(typeof(AgentBaseStaticTests), first));
            using (var trace = new TraceCapture())
            {
                AgentBaseStatic.GetStatistics();
                // Matched by prefix: the Scan line for session-2 reports 2 entries in its type, so
                // text and tab separators must match what GetStatistics writes.
                Assert.Contains(trace.Messages, m => m.StartsWith("SCA: No: 1 \tSessionID (Scan)-> No in Type: 2\tsession-2"));
                // Type-keyed entries are printed with the Type's full name in parentheses.
                Assert.Contains(trace.Messages, m => m.Contains("(" + typeof(AgentBaseStaticTests) + ")-> No in Type: 1\tsession-1"));
            }

            // Remove answers the count before removal, and 0 for a type that was never added.
            Assert.Equal(2, AgentBaseStatic.RemoveAgent2Type(AgentType.Scan, first));
            // After first was removed one entry is left, so this removal answers 1 and empties the
            // Scan tally.
            Assert.Equal(1, AgentBaseStatic.RemoveAgent2Type(AgentType.Scan, second));
            Assert.Equal(0, AgentBaseStatic.RemoveAgent2Type(AgentType.Management, first));
            // One registration existed under this Type, so the answer is 1.
            Assert.Equal(1, AgentBaseStatic.RemoveMgmt2Type(typeof(AgentBaseStaticTests), first));
            Assert.Equal(0, AgentBaseStatic.RemoveMgmt2Type(typeof(string), first));
        }

        [Fact]
        public void CallbackRegistryKeepsOneListPerAgent()
        {
            // Two distinct objects serve as agent keys.
            object agentA = new object(), agentB = new object();
            var callback = new Callback();

            // Before any registration the agent has no list at all, so the answer is null, not an
            // empty list.
            Assert.Null(AgentBaseStatic.GetMyCallbacks<ITestCallback>(agentA));
            // SetContractCallback hands back the callback it registered.
            Assert.Same(callback, AgentBaseStatic.SetContractCallback<ITestCallback>(callback, agentA));
            // Registering the same instance again adds nothing: with the other distinct Callback,
            // agentA ends with 2 entries, not 3.
            AgentBaseStatic.SetContractCallback<ITestCallback>(callback, agentA);
            AgentBaseStatic.SetContractCallback<ITestCallback>(new Callback(), agentA);
            AgentBaseStatic.SetContractCallback<ITestCallback>(callback, agentB);

            Assert.Equal(2, AgentBaseStatic.GetMyCallbacks<ITestCallback>(agentA).Count);
            // The total over all agents is 3: two under agentA plus one under agentB, so one
            // instance registered under two agents counts twice.
            Assert.Equal(3, AgentBaseStatic.GetAllCallbacks<ITestCallback>().Count);

            AgentBaseStatic.ClearCallbacks<ITestCallback>(agentA);
            // After clearing, the agent's list exists but is empty, unlike the null seen before
            // its first registration.
            Assert.Empty(AgentBaseStatic.GetMyCallbacks<ITestCallback>(agentA));
            // Only agentB's entry is left in the combined list.
            Assert.Equal(new ITestCallback[] { callback }, AgentBaseStatic.GetAllCallbacks<ITestCallback>());
            // Leaves the ITestCallback registry empty for later runs in the same process.
            AgentBaseStatic.ClearCallbacks<ITestCallback>(agentB);
        }

        [Fact]
        public void CallbackRegistryStaysConsistentWhileAnotherThreadRegistersAndClears()
        {
            // shared gains one callback per iteration, while each iteration's fresh agent is added
            // and cleared again.
            object shared = new object();
            Exception failure = null;
            var writer = new Thread(() =>
            {
                try
                {
                    // 3000 iterations give the reader loop time to overlap many writes; an
                    // exception is kept in failure so the test thread can assert on it.
                    for (int i = 0; i < 3000; i++)
                    {
                        object agent = new object();
                        AgentBaseStatic.SetContractCallback<IConcurrentCallback>(new ConcurrentCallback(), shared);
                        AgentBaseStatic.SetContractCallback<IConcurrentCallback>(new ConcurrentCallback(), agent);
                        AgentBaseStatic.ClearCallbacks<IConcurrentCallback>(agent);
                    }
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            writer.Start();
            // Reads continuously while the writer runs; an exception thrown by a read here fails
            // the fact directly.
            while (writer.IsAlive)
            {
                AgentBaseStatic.GetAllCallbacks<IConcurrentCallback>();
                AgentBaseStatic.GetMyCallbacks<IConcurrentCallback>(shared);
            }
            Assert.Null(failure);
            // Each iteration left exactly one new callback under shared and cleared its own agent,
            // so both the per-agent count and the total are 3000.
            Assert.Equal(3000, AgentBaseStatic.GetMyCallbacks<IConcurrentCallback>(shared).Count);
            Assert.Equal(3000, AgentBaseStatic.GetAllCallbacks<IConcurrentCallback>().Count);
            AgentBaseStatic.ClearCallbacks<IConcurrentCallback>(shared);
        }

        [Fact]
        public void CleanupAgentSkipsAnUnopenedCommunicationObjectAndSwallowsCommunicationFaults()
        {
            // A new CommunicationObject is still in the Created state; CleanupAgent answers false
            // and does not call Cleanup.
            var agent = new CommunicatingAgent();
            Assert.False(AgentBaseStatic.CleanupAgent(agent));
            Assert.Equal(0, agent.Cleanups);

            // Once opened, a CommunicationException thrown by Cleanup is caught and traced, and
            // CleanupAgent still answers true.
            agent.Open();
            agent.Failure = new CommunicationException("channel gone");
            using (var trace = new TraceCapture())
            {
                Assert.True(AgentBaseStatic.CleanupAgent(agent));
                Assert.True(trace.Contains("SCA: Execption: System.ServiceModel.CommunicationException: channel gone"));
            }
            Assert.Equal(1, agent.Cleanups);

            agent.Failure = new InvalidOperationException("not a communication fault");
            // Exceptions of other types are not caught and reach the caller.
            Assert.Throws<InvalidOperationException>(() => AgentBaseStatic.CleanupAgent(agent));
            // A null agent is reported as cleaned up.
            Assert.True(AgentBaseStatic.CleanupAgent(null));
        }

        [Fact]
        public void TraceReachesSubscribersOrElseTheConsole()
        {
            using (var trace = new TraceCapture())
            {
                // While a TraceCapture is in scope the message reaches it unchanged.
                MTraceBase.Trace("to the subscriber");
                Assert.Equal(new[] { "to the subscriber" }, trace.Messages);
            }

            // With no subscriber Trace writes to the console; Console.Out is redirected to a
            // StringWriter and restored in finally, so a failing call cannot leave later tests
            // writing into it.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                MTraceBase.Trace("to the console");
            }
            finally
            {
                Console.SetOut(console);
            }
            // Exactly one line is written, ending in the platform newline.
            Assert.Equal("to the console" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void FootprintsAreReadByOneBasedPriority()
        {
            // Footprints are stored under an integer key, and a priority reads Values one-based:
            // prio 1 gives Values[0] = 10, prio 3 gives Values[2] = 30, and prio 4 reaches
            // Values[3], past the end of the three-element array, so it throws.
            var footprints = new FootprintMethodes();
            var footprint = new Footprint { Values = new[] { 10, 20, 30 } };
            footprints.AddCompleteFootprint(7, footprint);

            Assert.Same(footprint, footprints.GetCompleteFootprint(7));
            Assert.Equal(10, footprints.GetSingleFootprint(7, new AgentPrio(1)));
            Assert.Equal(30, footprints.GetSingleFootprint(7, new AgentPrio(3)));
            Assert.Throws<IndexOutOfRangeException>(() => footprints.GetSingleFootprint(7, new AgentPrio(4)));
            // A second footprint under the same key is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => footprints.AddCompleteFootprint(7, footprint));

            // After removal the whole footprint reads as null and a single lookup answers -1
            // instead of throwing.
            footprints.RemoveCompleteFootprint(7);
            Assert.Null(footprints.GetCompleteFootprint(7));
            Assert.Equal(-1, footprints.GetSingleFootprint(7, new AgentPrio(1)));
        }
    }
}
