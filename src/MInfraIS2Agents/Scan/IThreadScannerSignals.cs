/*
 * Scanner threads expose an integer priority and three AutoResetEvents, each releasing one waiting
 * thread per Set.
 */
using System.Threading;
using System.Collections.Concurrent;
using Fendavel.MInfraIS2;

namespace MInfraIS2Agents.Scan
{
    public interface IThreadScannerSignals
    {
        int GetPrio(); 
        AutoResetEvent AbortMutex();
        AutoResetEvent ForceRefreshMutex();
        AutoResetEvent WorkFinishedMutex();
    }
}
