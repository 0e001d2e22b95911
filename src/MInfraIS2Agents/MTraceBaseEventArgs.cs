/*
 * Carries a single trace entry from MTraceBase.Trace to its event subscribers; Message is set
 * once, in the constructor.
 */
using Fendavel.MSystemHlp;

namespace MInfraIS2Agents
{
  public sealed class MTraceBaseEventArgs
  {
    public readonly string Message;

    [System.Diagnostics.DebuggerNonUserCode]
    public MTraceBaseEventArgs(string traceEntry)
    {
      this.Message = traceEntry;
    }
  }
}
