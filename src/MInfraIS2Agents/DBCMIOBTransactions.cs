/*
 * Serializes access to a whole record type. Every caller using the same CMIOB type argument shares
 * one static monitor, while each different type argument gets its own, because every closed
 * generic type has separate static fields. LockTable blocks until that monitor is free and returns
 * a handle built with the caller name. ReleaseTable exits the monitor; an exception from
 * Monitor.Exit is caught and only logged.
 */
#define DEBUGOUT

using System;
using System.Diagnostics;
using System.Threading;
using Fendavel.MInfraIS2;

using Fendavel.MInfraIS2.Info;
using Fendavel.MSystemHlp;

namespace MInfraIS2Agents
{
    public static class DBCMIOBTransactions<CMIOB> where CMIOB: CMIOB_BaseOb, new()
    {
        static private Object dbo = new Object();

        public static DBCMIOBLockObject<CMIOB> LockTable(string caller)
        {
            DBCMIOBLockObject<CMIOB> dbLockObject = null;
            try
            {
                Monitor.Enter(DBCMIOBTransactions<CMIOB>.dbo);
                dbLockObject = new DBCMIOBLockObject<CMIOB>(caller);
            }
            catch (Exception e)
            {
                OutputMsg("LockTable " + e.ToString());
            }
            return dbLockObject;
        }

        internal static void ReleaseTable(string caller)
        {
            try
            {
                Monitor.Exit(DBCMIOBTransactions<CMIOB>.dbo);
            }
            catch (Exception e)
            {
                OutputMsg("UnlockTable " + e.ToString());
            }
        }

        [Conditional("DEBUGOUT")]
        static void OutputMsg(string msg)
        {
            string type = typeof(CMIOB).ToString();

            // Keeps at most the last ten characters of the full type name; a 13-character name
            // yields its final 10.
            int len = type.Length <= 10 ? type.Length : 10;
            OutputHelper.WriteLine(string.Format("DBCMIOBTransactions8#{0} : {1}", type.Substring(type.Length - len, len), msg));
        }

        [Conditional("EXT_DEBUGOUT")]
        static void OutputMsg2(string msg)
        {
            string type = typeof(CMIOB).ToString();

            int len = type.Length <= 10 ? type.Length : 10;
            OutputHelper.WriteLine(string.Format("DBCMIOBTransactions8#{0} : {1}", type.Substring(type.Length - len, len), msg));
        }
    }
}
