/*
 * Sends trace text to whoever subscribed to the static MTraceBaseEvent, with a fresh throwaway
 * object as sender; with no subscriber the text goes to OutputHelper.WriteLine instead.
 */
using Fendavel.MSystemHlp;

namespace MInfraIS2Agents
{
  public sealed class MTraceBase
  {
    public static event MTraceBase.MTraceBaseEventHandler MTraceBaseEvent;

    [System.Diagnostics.DebuggerNonUserCode]
    public static void Trace(string str)
    {
      if (MTraceBase.MTraceBaseEvent != null)
        MTraceBase.MTraceBaseEvent(new object(), new MTraceBaseEventArgs(str));
      else
        OutputHelper.WriteLine(str);
    }

    public delegate void MTraceBaseEventHandler(object sender, MTraceBaseEventArgs e);
  }
}
