/*
 * Collects the messages raised by a static trace event while a test runs. Capturing starts in the
 * constructor and stops in Dispose, so it belongs in a using block. Tests run one at a time, so
 * each capture sees only its own test's messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MInfraIS2Agents;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MInfraIS2Agents.Tests
{
    /// <summary>
    /// Subscribes to MTraceBase.MTraceBaseEvent for the life of a test and keeps every message.
    /// </summary>
    internal sealed class TraceCapture : IDisposable
    {
        private readonly List<string> messages = new List<string>();

        public TraceCapture()
        {
            MTraceBase.MTraceBaseEvent += this.OnTrace;
        }

        public string[] Messages
        {
            // Returns a copy made under the lock, so callers can loop over it while OnTrace keeps
            // adding.
            get { lock (this.messages) return this.messages.ToArray(); }
        }

        public bool Contains(string text)
        {
            // This is a case-sensitive substring match against any captured message.
            return this.Messages.Any(message => message.Contains(text));
        }

        public void Dispose()
        {
            // If the handler is not removed, the static event keeps this instance alive and it
            // goes on collecting.
            MTraceBase.MTraceBaseEvent -= this.OnTrace;
        }

        private void OnTrace(object sender, MTraceBaseEventArgs e)
        {
            lock (this.messages) this.messages.Add(e.Message);
        }
    }
}
