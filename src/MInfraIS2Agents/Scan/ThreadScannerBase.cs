/*
 * Runs a scanner on its own thread and lets it react to abort and refresh requests. A subclass
 * implements StartScan. ThreadMain is the thread entry: it stores the label and the signal
 * provider, runs StartScan, sets the work-finished event, and raises ScannerMessage on a pool
 * thread with StartScan's return value. While scanning, the subclass polls PeekAbortMessage or
 * blocks in WaitForMessage. Both helpers read the provider stored by ThreadMain, so before
 * ThreadMain has run they report abort.
 */
#define DEBUG_OUT

using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

using Fendavel.MInfraIS2;
using Fendavel.MInfraIS2.Info;


using Fendavel.MSystemHlp;
using System.ServiceModel;


namespace MInfraIS2Agents.Scan
{
    /// <summary>
    /// Immutable bundle passed as the single object argument to ThreadMain; its label names the
    /// thread in log output.
    /// </summary>
    public class ThreadScannerStartParams
    {
        public readonly string Label;
        public readonly IThreadScannerSignals ScannerSignals;

        public ThreadScannerStartParams(string label, IThreadScannerSignals scannerSignals)
        {
            this.Label = label;
            this.ScannerSignals = scannerSignals;
        }
    }



    public abstract class ThreadScannerBase
    {
        private IThreadScannerSignals ScannerSignals;
        private string threadName = string.Empty;


        protected abstract int StartScan(ThreadScannerStartParams startParams);


        protected ThreadScannerBase()
        {
        }

        internal event GenericEventHandler<MessageEventArgs> ScannerMessage;

        void OnFinished(int result)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot lead
            // to invoking null.
            GenericEventHandler<MessageEventArgs> finished = this.ScannerMessage;
            if (finished != null)
            {
                try
                {
                    // BeginInvoke runs the handler on a thread pool thread, so the scanner thread
                    // ends without waiting. On .NET Framework it throws ArgumentException when
                    // more than one handler is attached; that is logged and no handler runs.
                    finished.BeginInvoke(new MessageEventArgs(result), null, null);
                }
                catch (ThreadAbortException)
                {
                }
                catch (ArgumentException e)
                {
                    OutputMsg("DHCPServerWorkerBase_OnFinished " + e.ToString());
                }
                catch (Exception e)
                {
                    OutputMsg("DHCPServerWorkerBase_OnFinished " + e.ToString());
                }
            }
        }



        /// <summary>
        /// Abort and ForceRefresh equal the positions of those two events in WaitForMessage's wait
        /// array. Extra handles come back as unnamed values 2 and up.
        /// </summary>
        protected enum ScannerMsg { Abort = 0, ForceRefresh = 1, NoMsg = -1 };


        internal sealed class MessageEventArgs : EventArgs
        {
            internal readonly int Message;

            internal MessageEventArgs(int value)
            {
                this.Message = value;
            }
        }


        /// <summary>
        /// If param is not a ThreadScannerStartParams, reading Label throws and the general catch
        /// logs it; the finished event then cannot be set. After any exception, res stays 0.
        /// </summary>
        internal void ThreadMain(object param)
        {
            OutputMsg("StartMethode");

            int res = 0;

            try
            {
                ThreadScannerStartParams startParams = param as ThreadScannerStartParams;

                threadName = startParams.Label;
                ScannerSignals = startParams.ScannerSignals;

                res = StartScan(startParams);
            }
            catch (ThreadAbortException)
            {
                // Cancels the automatic re-raise of the abort, so the thread still sets the
                // finished event and notifies listeners.
                Thread.ResetAbort();
            }
            catch (Exception e)
            {
                OutputMsg("The thread was aborted because of a serious error (Code #011): " + e.ToString());
            }

            // Waiters on the finished event are released before ScannerMessage is raised.
            if (ScannerSignals != null && ScannerSignals.WorkFinishedMutex() != null)
            {
                ScannerSignals.WorkFinishedMutex().Set();
            }
            else
            {
                OutputMsg("WorkFinishedMutex cannot be set");
            }


            OnFinished(res);
            OutputMsg("End StartMethode");
        }


        protected bool PeekAbortMessage()
        {
            bool foundAbortMsg = false;

            try
            {
                // When the signals are absent, the result is treated as an abort so the subclass
                // stops scanning.
                if (ScannerSignals == null)
                {
                    OutputMsg("ScannerSignals == null");
                    foundAbortMsg = true;
                }
                else
                {
                    AutoResetEvent AbortMutex = ScannerSignals.AbortMutex();
                    if (AbortMutex == null)
                    {
                        OutputMsg("AbortMutex == null");
                        foundAbortMsg = true;
                    }
                    else if (AbortMutex.WaitOne(0, false))
                    {
                        OutputMsg("AbortMutex == signaled");
                        foundAbortMsg = true;
                        AbortMutex.Set();
                    }
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                OutputMsg("AbortMsg ArgumentOutOfRangeException" + e.ToString());
                foundAbortMsg = true;
            }
            catch (AbandonedMutexException e)
            {
                OutputMsg("AbortMsg AbandonedMutexException" + e.ToString());
                foundAbortMsg = true;
            }
            catch (System.InvalidOperationException e)
            {
                OutputMsg("AbortMsg InvalidOperationException" + e.ToString());
                foundAbortMsg = true;
            }

            return foundAbortMsg;
        }




        protected ScannerMsg WaitForMessage(int iWait, WaitHandle[] mutexList)
        {
            ScannerMsg result = ScannerMsg.NoMsg;


            List<WaitHandle> waitHandleList = null;

            try
            {
                if (ScannerSignals == null)
                {
                    OutputMsg("AbortMutex == null");
                    result = ScannerMsg.Abort;
                }
                else
                {
                    waitHandleList = new List<WaitHandle>();

                    AutoResetEvent AbortMutex = ScannerSignals.AbortMutex();
                    AutoResetEvent ForceRefreshMutex = ScannerSignals.ForceRefreshMutex();
                    if (AbortMutex == null || ForceRefreshMutex == null)
                    {
                        OutputMsg("Mutex == null");
                        result = ScannerMsg.Abort;
                    }
                    else
                    {
                        waitHandleList.Add(AbortMutex);
                        waitHandleList.Add(ForceRefreshMutex);

                        if (mutexList != null)
                        {
                            foreach (WaitHandle waitHandle in mutexList)
                            {
                                // Null entries are skipped, which shifts the returned index of
                                // every later handle down by one.
                                if (waitHandle == null)
                                {
                                    OutputMsg("waitHandle == null");
                                }
                                else
                                {
                                    waitHandleList.Add(waitHandle);
                                }
                            }
                        }

                        // Waits up to iWait milliseconds; Timeout.Infinite waits forever. When
                        // several handles are signaled, WaitAny returns the lowest index, so abort
                        // beats refresh and both beat caller handles. Unlike PeekAbortMessage, the
                        // returned event stays reset. More than 64 handles throws
                        // NotSupportedException, and a negative timeout other than -1 throws
                        // ArgumentOutOfRangeException; both become Abort below.
                        int iFirst_Event = WaitHandle.WaitAny(waitHandleList.ToArray(), iWait, false);

                        if (WaitHandle.WaitTimeout == iFirst_Event)
                        {
                            result = ScannerMsg.NoMsg;
                        }
                        else
                        {
                            // The index maps directly: 0 is Abort, 1 is ForceRefresh, and the
                            // first caller handle gives (ScannerMsg)2.
                            result = (ScannerMsg)iFirst_Event;
                        }
                    }
                }
            }
            catch (ArgumentNullException e)
            {
                OutputMsg("the waitmsg ArgumentNullException" + e.ToString());
                result = ScannerMsg.Abort;
            }
            catch (NotSupportedException e)
            {
                OutputMsg("the waitmsg NotSupportedException" + e.ToString());
                result = ScannerMsg.Abort;
            }
            catch (ArgumentOutOfRangeException e)
            {
                OutputMsg("the waitmsg ArgumentOutOfRangeException" + e.ToString());
                result = ScannerMsg.Abort;
            }
            catch (AbandonedMutexException e)
            {
                OutputMsg("the waitmsg AbandonedMutexException" + e.ToString());
                result = ScannerMsg.Abort;
            }
            catch (ArgumentException e)
            {
                OutputMsg("the waitmsg ArgumentException" + e.ToString());
                result = ScannerMsg.Abort;
            }
            catch (System.InvalidOperationException e)
            {
                OutputMsg("the waitmsg InvalidOperationException" + e.ToString());
                result = ScannerMsg.Abort;
            }
            finally
            {
                if (waitHandleList != null)
                {
                    waitHandleList.Clear();
                    waitHandleList = null;
                }
            }

            return result;
        }


        [Conditional("DEBUG_OUT")]
        void OutputMsg(string msg)
        {
            // threadName is empty until ThreadMain has read the start parameters.
            OutputHelper.WriteLine("ThreadScanner: " + threadName + " =>" + msg);
        }
    }
}
