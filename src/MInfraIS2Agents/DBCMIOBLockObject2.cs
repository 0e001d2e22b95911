/*
 * Provides one lock per object key within each record type, plus a lookup of a gateway MAC
 * address. LockTable finds or creates the monitor object for a key in a shared dictionary, enters
 * it, and returns a disposable handle. Disposing or finalizing that handle calls ReleaseObject
 * once, which looks the monitor up again and exits it. Keys are never removed, so each distinct
 * key keeps its monitor object for the life of the process.
 */
#define DEBUGOUT
#define DEBUG_OUT

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Fendavel.MInfraIS2;

using Fendavel.MInfraIS2.Info;
using Fendavel.MSystemHlp;

namespace MInfraIS2Agents
{
    sealed public class DBCMIOBLockObject2<CMIOB> : IDisposable where CMIOB: CMIOB_BaseOb, new()
    {
        /// <summary>
        /// Set after the first release, so a second Dispose or a later finalizer run does not exit
        /// the monitor again.
        /// </summary>
        volatile bool isUnlocked = false;
        string objectKey = string.Empty;
        string callerStr;

        internal DBCMIOBLockObject2(string objectKey, string caller)
        {
            callerStr = caller;
            this.objectKey = objectKey;
        }

        /// <summary>
        /// Monitor.Exit succeeds only on the thread that owns the monitor, so Dispose belongs on
        /// the thread that called LockTable.
        /// </summary>
        public void Dispose()
        {
            Unlock();
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        void Unlock()
        {
            if (!isUnlocked)
            {
                DBCMIOBTransactions2<CMIOB>.ReleaseObject(objectKey, callerStr);
            }
            isUnlocked = true;
        }

        /// <summary>
        /// Releases a handle that was never disposed; any exception from that release is caught and
        /// logged in ReleaseObject.
        /// </summary>
        ~DBCMIOBLockObject2()
        {
            Unlock();
        }
    }




    public static class DBCMIOBTransactions2<CMIOB> where CMIOB : CMIOB_BaseOb, new()
    {
        /// <summary>
        /// Maps each key to its monitor object, with one dictionary per closed CMIOB type; the
        /// dictionary itself guards its lookups and inserts.
        /// </summary>
        static private Dictionary<string, Object> dbo = new Dictionary<string, object>();

        public static DBCMIOBLockObject2<CMIOB> LockTable(string objectKey, string caller)
        {
            // Read before the try, so a null key throws to the caller instead of being logged.
            string objectKeyStr = objectKey.ToString();

            DBCMIOBLockObject2<CMIOB> dbLockObject = null;
            try
            {
                Object tempDbo=null;

                // Lookup and insert happen under the dictionary lock, so two threads locking a new
                // key at once get the same monitor object. A stored null is replaced, so
                // Monitor.Enter never receives null.
                lock (dbo)
                {
                    if (!dbo.ContainsKey(objectKey))
                    {
                        tempDbo = new object();
                        dbo[objectKey] = tempDbo;
                    }
                    else
                    {
                        tempDbo = dbo[objectKey];
                        if (tempDbo == null)
                        {
                            tempDbo = dbo[objectKey] = new object();
                        }
                    }
                }


                // Entered after the dictionary lock is left, so a thread waiting on one key does
                // not hold up locking or releasing other keys. The method returns null only when
                // an exception was caught.
                Monitor.Enter(tempDbo);
                dbLockObject = new DBCMIOBLockObject2<CMIOB>(objectKey, caller);
            }
            catch (Exception e)
            {
                OutputMsg("LockTable " + e.ToString());
            }
            return dbLockObject;
        }

        internal static void ReleaseObject(string objectKey, string caller)
        {
            try
            {
                Object tempDbo;
                lock (dbo)
                {
                    // The indexer throws KeyNotFoundException for a key never passed to LockTable;
                    // the catch below logs it and nothing is exited.
                    tempDbo = DBCMIOBTransactions2<CMIOB>.dbo[objectKey];
                }

                if (tempDbo != null)
                {
                    Monitor.Exit(tempDbo);
                }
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

            int len = type.Length <= 10 ? type.Length : 10;
            OutputHelper.WriteLine(string.Format("DBCMIOBTransactions9#{0} : {1}", type.Substring(type.Length - len, len), msg));
        }

        [Conditional("EXT_DEBUGOUT")]
        static void OutputMsg2(string msg)
        {
            string type = typeof(CMIOB).ToString();

            int len = type.Length <= 10 ? type.Length : 10;
            OutputHelper.WriteLine(string.Format("DBCMIOBTransactions9#{0} : {1}", type.Substring(type.Length - len, len), msg));
        }
    }


    public static class AgtHelper
    {
        public static string FindActiveGatewayMac(string AdapterDeviceID, IManagMIOBDatabase managMIOBDatabase)
        {
            string gatewayIP;

            return FindActiveGatewayMac(AdapterDeviceID, managMIOBDatabase, out gatewayIP);
        }


        /// <summary>
        /// Returns the MAC address for the adapter's first IPv4 default gateway, or an empty string
        /// when there is no adapter, no gateway entry or no qualifying IP-MAC record. gatewayIP is
        /// filled as soon as a gateway address exists, even if no MAC is found.
        /// </summary>
        public static string FindActiveGatewayMac(string AdapterDeviceID, IManagMIOBDatabase managMIOBDatabase, out string gatewayIP)
        {
            string MACAddress = string.Empty;
            gatewayIP = string.Empty;

            try
            {
                CMIOB_Adapter adapter = managMIOBDatabase.FindCMIOB_Adapter(AdapterDeviceID);

                if (adapter != null)
                {
                    if (adapter.DefaultIPGatewayIPv4 != null && 0 < adapter.DefaultIPGatewayIPv4.Length)
                    {
                        if (adapter.DefaultIPGatewayIPv4[0] != null)
                        {
                            gatewayIP = adapter.DefaultIPGatewayIPv4[0];
                            CMIOB_IPMac[] ipMacList = managMIOBDatabase.FindCMIOB_IPMac4IP(gatewayIP);
                            if (ipMacList != null && 0 < ipMacList.Length)
                            {
                                foreach (CMIOB_IPMac ipMac in ipMacList)
                                {
                                    // A record qualifies only if it is VISIBLE overall, signaled,
                                    // and VISIBLE on this adapter's own reference; the enum values
                                    // are compared as ints.
                                    if (((int)ipMac.Visibility).Equals((int)(CMIOB_VisibilityBaseOb.VisibilityType.VISIBLE)) &&
                                        ipMac.isSignaled)
                                    {
                                        Adapter_Ref adapterRef = ipMac.Adapter_RefList.Find(AdapterDeviceID);

                                        if (adapterRef != null && 
                                            ((int)adapterRef.IPMacVisibilityOnAdapter) == (int)(CMIOB_VisibilityBaseOb.VisibilityType.VISIBLE))
                                        {
                                            // The first qualifying record wins: once MACAddress is
                                            // non-empty, later matches are skipped, although the
                                            // loop still runs to the end.
                                            if (string.IsNullOrEmpty(MACAddress))
                                            {
                                                MACAddress = ipMac.MacAddress.ToString();
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                OutputMsg(e, string.Format("#009: {0}", AdapterDeviceID));
                // Rethrows after logging, so callers get the exception rather than an empty
                // result.
                throw (e);
            }
            return MACAddress;
        }



        [Conditional("DEBUG_OUT")]
        static void OutputMsg(Exception e, string note)
        {
            OutputMsg("Error: " + note + " , details: " + System.Environment.NewLine + e.ToString());
        }


        [Conditional("DEBUG_OUT")]
        static void OutputMsg(string msg)
        {
            OutputHelper.WriteLine("MabHelper: " + msg);
        }
    }

}
