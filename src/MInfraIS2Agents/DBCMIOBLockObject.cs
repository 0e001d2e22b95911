/*
 * The handle that DBCMIOBTransactions<CMIOB>.LockTable returns for a whole record type. Disposing
 * or finalizing it calls ReleaseTable once.
 */
using System;

using Fendavel.MInfraIS2.Info;

namespace MInfraIS2Agents
{
    sealed public class DBCMIOBLockObject<CMIOB> : IDisposable where CMIOB: CMIOB_BaseOb, new()
    {
        /// <summary>
        /// Set after the first release, so a second Dispose or a later finalizer run does not exit
        /// the monitor again.
        /// </summary>
        volatile bool isUnlocked = false;
        string callerStr;

        internal DBCMIOBLockObject(string caller)
        {
            callerStr = caller;
        }

        /// <summary>
        /// Monitor.Exit succeeds only on the thread that owns the monitor, so Dispose belongs on
        /// the thread that called LockTable.
        /// </summary>
        public void Dispose()
        {
            Unlock();
            GC.SuppressFinalize(this);
        }

        void Unlock()
        {
            if (!isUnlocked)
            {
                DBCMIOBTransactions<CMIOB>.ReleaseTable(callerStr);
            }
            isUnlocked = true;
        }

        ~DBCMIOBLockObject()
        {
            Unlock();
        }
    }
}
