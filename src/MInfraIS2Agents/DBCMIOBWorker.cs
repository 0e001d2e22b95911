/*
 * Forwards find, get-or-create and list queries for ten kinds of inventory record to one
 * MiobManagerProxy instance, and adds callback-driven write helpers on top of them. Each typed TA_
 * method reduces its key parts to object arguments and passes them to TA_CMIOBCreateWriteData or
 * TA_CMIOBFindWriteData, which differ only in the create flag they hand to
 * TA_CMIOBFindOrCreateWriteData. The proxy is the only shared state: the same instance serves as
 * both the database interface and the change-signal interface, so a changed record is reported
 * through the object that holds it. Generic helpers map a record type to its enum value, its list
 * getter, its change signal and its key text. DEBUG_OUT is defined before any other token, as C#
 * requires, so the conditional string trace calls in this file are compiled in.
 */
#define DEBUG_OUT

using System;
using System.ServiceModel;
using System.Diagnostics;
using System.Xml.Serialization;

using Fendavel.MInfraIS2;
using Fendavel.MInfraIS2.Info;
using MInfraIS2 = Fendavel.MInfraIS2;
using MSystemHlp = Fendavel.MSystemHlp;

using Fendavel.MInfraIS2Transactions;

namespace MInfraIS2Agents
{
    /// <summary>
    /// A class for accessing and stores config data using transactioned read and write access on global data type objects.
    /// 
    /// You can read and write several objects of one data type - for multiple configuration objects you need only this class.
    /// </summary>
    public sealed partial class DBCMIOBWorker : IManagMIOBDatabase
    {
        #region Private

        /// <summary>
        /// Same proxy object as m_DC, typed as the database interface. The explicit
        /// IManagMIOBDatabase members forward through this field rather than through this, so the
        /// worker wraps the proxy without calling its own explicit implementations in a loop.
        /// </summary>
        private readonly IManagMIOBDatabase m_DC_IManagMIOBDatabase;
        /// <summary>
        /// Same proxy object, viewed as the signal interface. Every typed TransTraceArg overload in
        /// the notification region sends its record through it, so change notices leave through the
        /// same instance that holds the data.
        /// </summary>
        private readonly IManagMIOBSignals m_DC_IManagMIOBSignals;
        /// <summary>
        /// The proxy created in the constructor and kept for the worker's lifetime; it is readonly,
        /// so it cannot be swapped after construction. Start, stop, the init check and statistics
        /// call it directly rather than through either interface field.
        /// </summary>
        private readonly AssemblyLoader.MiobManagerProxy m_DC;

        /// <summary>
        /// Prefix for the string trace. It stays null until SetLabel runs, and string concatenation
        /// treats null as empty, so early traces carry just the text. Methods that take a Label
        /// parameter shadow this field, so inside them the bare name means the parameter, while
        /// TransTraceArg still reads this field.
        /// </summary>
        private String Label;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public DBCMIOBWorker()
        {
            // The constructor takes no arguments and builds its own proxy, so every worker gets a
            // separate proxy instance; nothing in this class shares one between workers.
            m_DC = new AssemblyLoader.MiobManagerProxy( );

            // Both interface fields receive the same reference. The assignments compile because
            // the proxy type implements both interfaces, and keeping them as typed fields avoids a
            // cast at every forwarding call.
            m_DC_IManagMIOBDatabase = m_DC;
            m_DC_IManagMIOBSignals = m_DC;
        }

        #endregion

        #region Access

        /// <summary>
        /// Start manager.
        /// </summary>
        /// <param name="label">Label for Traces</param>
        public void StartManagMIOBs( string label )
        {
            // The label goes to the proxy only. It does not set the Label field that TransTraceArg
            // reads, so SetLabel must be called separately to prefix this worker's own traces.
            m_DC.StartManagMIOBs( label );
        }

        /// <summary>
        /// Stop manager.
        /// </summary>
        public void StopManagMIOBs( )
        {
            // The proxy reference is kept after stopping, so any later call on this worker still
            // goes to the same proxy instance.
            m_DC.StopManagMIOBs( );
        }

        /// <summary>
        /// Change trace label.
        /// </summary>
        /// <param name="label">New Label for Traces</param>
        public void SetLabel( string label )
        {
            // Only the local trace prefix changes; the label given to StartManagMIOBs on the proxy
            // is not affected.
            Label = label;
        }

        /// <summary>
        /// Because of Conditional, the compiler drops each call to this method, including the
        /// evaluation of its argument, unless DEBUG_OUT is defined where the call is written. The
        /// define at the top turns on the calls in this file.
        /// </summary>
        [Conditional( "DEBUG_OUT" )]
        private void TransTraceArg( string text )
        {
            // Example: with Label "Agent1: " and text "x" the trace receives "Agent1: x". No
            // separator is added, so the label has to carry its own.
            MTraceBase.Trace( Label + text );
        }

        /// <summary>
        /// Is Manager inited and usable?
        /// </summary>
        /// <returns>Yes/No</returns>
        public bool IsInited( )
        {
            // The answer comes from the proxy; the worker keeps no init flag of its own.
            return m_DC.IsInited( );
        }

        /// <summary>
        /// Returns a string with some statistics to the current usage.
        /// </summary>
        /// <returns></returns>
        public string GetStatistics( )
        {
            // The statistics text is produced by the proxy; the worker adds neither its label nor
            // counts of its own.
            return m_DC.GetStatistics( );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.SaveAllCMIOBs"/>.
        /// </summary>
        void IManagMIOBDatabase.SaveAllCMIOBs( )
        {
            // Explicit interface members like this one can be reached only through an
            // IManagMIOBDatabase reference, which is why the class's own code casts this before
            // calling them. Each one passes its call to m_DC_IManagMIOBDatabase unchanged.
            m_DC_IManagMIOBDatabase.SaveAllCMIOBs( );
        }

        #endregion

        #region  CMIOBType - CMIOB_IPMac

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetOrCreateCMIOB_IPMac"/>.
        /// </summary>
        CMIOB_IPMac IManagMIOBDatabase.GetOrCreateCMIOB_IPMac( MSystemHlp.Container.MACAddress MacAddress, MSystemHlp.Container.MACAddress MACAddressNBUnitID )
        {
            // Both MAC values are passed in the same order. They form the two-part key that
            // GetCMIOBKey also reads from an IPMac record, MacAddress first and MACAddressNBUnitID
            // second.
            return m_DC_IManagMIOBDatabase.GetOrCreateCMIOB_IPMac( MacAddress, MACAddressNBUnitID );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_IPMac"/>.
        /// </summary>
        CMIOB_IPMac IManagMIOBDatabase.FindCMIOB_IPMac( MSystemHlp.Container.MACAddress MacAddress, MSystemHlp.Container.MACAddress MACAddressNBUnitID )
        {
            // Plain lookup by the same two-part key. Unlike the TA_ find method further down, it
            // takes no lock and invokes no callback; it returns whatever the proxy returns.
            return m_DC_IManagMIOBDatabase.FindCMIOB_IPMac( MacAddress, MACAddressNBUnitID );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetCMIOB_IPMacList"/>.
        /// </summary>
        CMIOB_IPMac[] IManagMIOBDatabase.GetCMIOB_IPMacList( )
        {
            // Returns the proxy's array as is; GetCMIOBList reaches this method through the
            // interface cast when it is asked for CMIOB_IPMac.
            return m_DC_IManagMIOBDatabase.GetCMIOB_IPMacList( );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_IPMac4IP"/>.
        /// </summary>
        CMIOB_IPMac[] IManagMIOBDatabase.FindCMIOB_IPMac4IP( string Ip )
        {
            // Lookup by IP text. TA_IPMac4IPIterateListWriteData treats a null result from this
            // call as no match and stops there.
            return m_DC_IManagMIOBDatabase.FindCMIOB_IPMac4IP( Ip );
        }

        /// <summary>
        /// Creates an instance of an CMIOB_IPMac object in Db using MacAddress, MACAddressNBUnitID as key to access and invokes a callback to store additional data in this CMIOB. This instance is persistent.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_IPMac with same Key, if there is one override this, else create a new CMIOB_IPMac with Key.
        /// </remarks>
        /// <param name="MacAddress">Key1, represents a MACAddress field of Type MacAddress</param>
        /// <param name="MACAddressNBUnitID">Key2, represents a MACAddressNBUnitID field of Type MacAddress</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_IPMacCreateWriteData( MSystemHlp.Container.MACAddress MacAddress, MSystemHlp.Container.MACAddress MACAddressNBUnitID, string Label, RefCMIOBChanged<CMIOB_IPMac> p )
        {
            // Both MAC objects travel as plain objects, MacAddress as the first key and
            // MACAddressNBUnitID as the second, the same order the lookup methods above use.
            TA_CMIOBCreateWriteData<CMIOB_IPMac>( MacAddress, MACAddressNBUnitID, Label, p );
        }

        /// <summary>
        /// Find an existing instance of an CMIOB_IPMac object in Db using MacAddress, MACAddressNBUnitID as key to access and invokes a callback to change additional data in this CMIOB.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_IPMac with same Key, if there is one.
        /// </remarks>
        /// <exception cref="MInfraIS2Transactions.DBCMIOBRecordNotFoundException">If not found, throw an exception.</exception>
        /// <param name="MacAddress">Key1, represents a MACAddress field of Type MacAddress</param>
        /// <param name="MACAddressNBUnitID">Key2, represents a MACAddressNBUnitID field of Type MacAddress</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_IPMacFindWriteData( MSystemHlp.Container.MACAddress MacAddress, MSystemHlp.Container.MACAddress MACAddressNBUnitID, string Label, RefCMIOBChanged<CMIOB_IPMac> p )
        {
            // Same argument order as the create method; the only difference is that the call goes
            // through TA_CMIOBFindWriteData.
            TA_CMIOBFindWriteData<CMIOB_IPMac>( MacAddress, MACAddressNBUnitID, Label, p );
        }

        /// <summary>
        /// Iterates through whole Db and invokes callback separately at each CMIOB_IPMac instance.
        /// </summary>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and changing a specific CMIOB_IPMac, return false to stop iteration.</param>
        public void TA_IPMacIterateListWriteData( string Label, RefCMIOBListChanged<CMIOB_IPMac> p )
        {
            // The type argument is given explicitly and decides which kind of record the generic
            // iterator works on.
            TA_CMIOBIterateListWriteData<CMIOB_IPMac>( Label, p );
        }

        /// <summary>
        /// Iterates through whole Db and invokes callback separately at each matching CMIOB_IPMac instance.
        /// </summary>
        /// <param name="Ip">Where convertes to search key</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and changing a specific CMIOB_IPMac, return false to stop iteration.</param>
        public void TA_IPMac4IPIterateListWriteData( string Ip, string Label, RefCMIOBListChanged<CMIOB_IPMac> p )
        {
            // The lookup goes through this worker's own interface implementation, which asks the
            // proxy. The cast is required because FindCMIOB_IPMac4IP is implemented explicitly.
            CMIOB_IPMac[] arCMIOB_IPMac = ( ( IManagMIOBDatabase )this ).FindCMIOB_IPMac4IP( Ip );
            // A null array means no match: the method traces the IP and returns without calling p.
            // An empty array instead skips the loop and leaves no trace.
            if ( arCMIOB_IPMac == null )
            {
                TransTraceArg( string.Format( "{0}, IPMac4IPIterateList, key({1}) no result", Label, Ip ) );
                return;
            }

            // Records are visited in the order the proxy returned them. Each one is locked, handed
            // to p, and released before the next one is touched, so this loop holds at most one
            // record lock at a time.
            foreach ( CMIOB_IPMac obj in arCMIOB_IPMac )
            {
                // The out parameter of p overwrites this on every call, so the true set here is
                // never the value the loop tests.
                bool toContinue = true;

                // Lock key in the "{0}_{1}" shape, MAC text first and NB unit ID text second. This
                // is the same shape GetCMIOBKey builds for an IPMac record, so both spell a given
                // record the same way.
                String key = string.Format( "{0}_{1}", obj.MacAddress.ToString( ), obj.MACAddressNBUnitID.ToString( ) );

                // The object returned by LockTable is disposed when the using block ends, also
                // when p throws. The exception then leaves this method and ends the loop.
                using ( DBCMIOBTransactions2<CMIOB_IPMac>.LockTable( key, Label ) )
                {
                    bool changed = false;
                    // Local copy of the reference because a foreach variable cannot be passed by
                    // ref. If p assigns a new object, only tmp sees it and the array element stays
                    // as it was.
                    CMIOB_IPMac tmp = obj;
                    // p returns whether it changed the record and reports through its out
                    // parameter whether the loop should go on.
                    changed = p( ref tmp, out toContinue );

                    if ( changed )
                    {
                        // Overload resolution picks the CMIOB_IPMac TransTraceArg, so a change
                        // goes out as an IPMac change signal through the proxy rather than as a
                        // text trace. The signal carries tmp, including any replacement object p
                        // assigned.
                        TransTraceArg( tmp );
                    }
                }

                // The test comes after the lock is released, so stopping early still leaves no
                // record locked; the records after this one are not visited.
                if ( !toContinue )
                    break;
            }
        }

        #endregion

        #region  CMIOBType - CMIOB_Adapter

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetOrCreateCMIOB_Adapter"/>.
        /// </summary>
        CMIOB_Adapter IManagMIOBDatabase.GetOrCreateCMIOB_Adapter( string DeviceID )
        {
            // DeviceID is the single key for adapters; GetCMIOBKey reads the same DeviceID
            // property from an adapter record.
            return m_DC_IManagMIOBDatabase.GetOrCreateCMIOB_Adapter( DeviceID );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_Adapter"/>.
        /// </summary>
        CMIOB_Adapter IManagMIOBDatabase.FindCMIOB_Adapter( string DeviceID )
        {
            return m_DC_IManagMIOBDatabase.FindCMIOB_Adapter( DeviceID );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_Adapter2Guid"/>.
        /// </summary>
        CMIOB_Adapter IManagMIOBDatabase.FindCMIOB_Adapter2Guid( Guid Guid )
        {
            // Second lookup for adapters, by Guid. It has no TA_ counterpart in this class, so the
            // locking callback wrappers exist only for the DeviceID key.
            return m_DC_IManagMIOBDatabase.FindCMIOB_Adapter2Guid( Guid );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetCMIOB_AdapterList"/>.
        /// </summary>
        CMIOB_Adapter[] IManagMIOBDatabase.GetCMIOB_AdapterList( )
        {
            // Used by GetCMIOBList for CMIOB_Adapter; the array type already matches there, so the
            // as-cast cannot turn a non-null result into null.
            return m_DC_IManagMIOBDatabase.GetCMIOB_AdapterList( );
        }

        /// <summary>
        /// Creates an instance of an CMIOB_Adapter object in Db using DeviceID as key to access and invokes a callback to store additional data in this CMIOB. This instance is persistent.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_Adapter with same Key, if there is one override this, else create a new CMIOB_Adapter with Key.
        /// </remarks>
        /// <param name="DeviceID">Key1, represents a DeviceID field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_AdapterCreateWriteData( string DeviceID, string Label, RefCMIOBChanged<CMIOB_Adapter> p )
        {
            // Single-key type, so null is passed as the second key. GetCMIOBKey likewise leaves
            // key2 null for adapters, giving key text such as "dev1_" with an empty tail.
            TA_CMIOBCreateWriteData<CMIOB_Adapter>( DeviceID, null, Label, p );
        }

        /// <summary>
        /// Find an existing instance of an CMIOB_Adapter object in Db using DeviceID as key to access and invokes a callback to change additional data in this CMIOB.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_Adapter with same Key, if there is one.
        /// </remarks>
        /// <exception cref="MInfraIS2Transactions.DBCMIOBRecordNotFoundException">If not found, throw an exception.</exception>
        /// <param name="DeviceID">Key1, represents a DeviceID field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_AdapterFindWriteData( string DeviceID, string Label, RefCMIOBChanged<CMIOB_Adapter> p )
        {
            // Same null second key as the create call, so create and find address an adapter with
            // identical arguments.
            TA_CMIOBFindWriteData<CMIOB_Adapter>( DeviceID, null, Label, p );
        }

        /// <summary>
        /// Iterates through whole Db and invokes callback separately at each CMIOB_Adapter instance.
        /// </summary>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and changing a specific CMIOB_Adapter, return false to stop iteration.</param>
        public void TA_AdapterIterateListWriteData( string Label, RefCMIOBListChanged<CMIOB_Adapter> p )
        {
            TA_CMIOBIterateListWriteData<CMIOB_Adapter>( Label, p );
        }

        #endregion

        #region  CMIOBType - CMIOB_ComputerExtended

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetOrCreateCMIOB_ComputerExtended"/>.
        /// </summary>
        CMIOB_ComputerExtended IManagMIOBDatabase.GetOrCreateCMIOB_ComputerExtended( Guid Guid )
        {
            // The Guid is the only key for extended computer records. Guid is a value type, so it
            // is boxed when it reaches the object-typed key parameter of the generic TA_ helpers.
            return m_DC_IManagMIOBDatabase.GetOrCreateCMIOB_ComputerExtended( Guid );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_ComputerExtended"/>.
        /// </summary>
        CMIOB_ComputerExtended IManagMIOBDatabase.FindCMIOB_ComputerExtended( Guid Guid )
        {
            return m_DC_IManagMIOBDatabase.FindCMIOB_ComputerExtended( Guid );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetCMIOB_ComputerExtendedList"/>.
        /// </summary>
        CMIOB_ComputerExtended[] IManagMIOBDatabase.GetCMIOB_ComputerExtendedList( )
        {
            return m_DC_IManagMIOBDatabase.GetCMIOB_ComputerExtendedList( );
        }

        /// <summary>
        /// Creates an instance of an CMIOB_ComputerExtended object in Db using Guid as key to access and invokes a callback to store additional data in this CMIOB. This instance is persistent.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_ComputerExtended with same Key, if there is one override this, else create a new CMIOB_ComputerExtended with Key.
        /// </remarks>
        /// <param name="Guid">Key1, represents a Guid field of Type Guid</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_ComputerExtendedCreateWriteData( Guid Guid, string Label, RefCMIOBChanged<CMIOB_ComputerExtended> p )
        {
            // The Guid is boxed into the object key with null as key2. In GetCMIOBKey the same
            // record yields the Guid's default text followed by an underscore.
            TA_CMIOBCreateWriteData<CMIOB_ComputerExtended>( Guid, null, Label, p );
        }

        /// <summary>
        /// Find an existing instance of an CMIOB_ComputerExtended object in Db using Guid as key to access and invokes a callback to change additional data in this CMIOB.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_ComputerExtended with same Key, if there is one.
        /// </remarks>
        /// <exception cref="MInfraIS2Transactions.DBCMIOBRecordNotFoundException">If not found, throw an exception.</exception>
        /// <param name="Guid">Key1, represents a Guid field of Type Guid</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_ComputerExtendedFindWriteData( Guid Guid, string Label, RefCMIOBChanged<CMIOB_ComputerExtended> p )
        {
            TA_CMIOBFindWriteData<CMIOB_ComputerExtended>( Guid, null, Label, p );
        }

        /// <summary>
        /// Iterates through whole Db and invokes callback separately at each CMIOB_ComputerExtended instance.
        /// </summary>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and changing a specific CMIOB_ComputerExtended, return false to stop iteration.</param>
        public void TA_ComputerExtendedIterateListWriteData( string Label, RefCMIOBListChanged<CMIOB_ComputerExtended> p )
        {
            TA_CMIOBIterateListWriteData<CMIOB_ComputerExtended>( Label, p );
        }

        #endregion

        #region  CMIOBType - CMIOB_TR64Router

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetOrCreateCMIOB_TR64Router"/>.
        /// </summary>
        CMIOB_TR64Router IManagMIOBDatabase.GetOrCreateCMIOB_TR64Router( String Serialnumber )
        {
            // Routers are keyed by serial number alone; the value goes to the proxy unchanged,
            // since nothing here checks it.
            return m_DC_IManagMIOBDatabase.GetOrCreateCMIOB_TR64Router( Serialnumber );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_TR64Router"/>.
        /// </summary>
        CMIOB_TR64Router IManagMIOBDatabase.FindCMIOB_TR64Router( String Serialnumber )
        {
            return m_DC_IManagMIOBDatabase.FindCMIOB_TR64Router( Serialnumber );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetCMIOB_TR64RouterList"/>.
        /// </summary>
        CMIOB_TR64Router[] IManagMIOBDatabase.GetCMIOB_TR64RouterList( )
        {
            return m_DC_IManagMIOBDatabase.GetCMIOB_TR64RouterList( );
        }

        /// <summary>
        /// Creates an instance of an CMIOB_TR64Router object in Db using Serialnumber as key to access and invokes a callback to store additional data in this CMIOB. This instance is persistent.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_TR64Router with same Key, if there is one override this, else create a new CMIOB_TR64Router with Key.
        /// </remarks>
        /// <param name="Serialnumber">Key1, represents a Serialnumber field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_TR64RouterCreateWriteData( string Serialnumber, string Label, RefCMIOBChanged<CMIOB_TR64Router> p )
        {
            // Serial number as key1, null as key2. GetCMIOBKey throws ArgumentException for a
            // router record whose Serialnumber property is null.
            TA_CMIOBCreateWriteData<CMIOB_TR64Router>( Serialnumber, null, Label, p );
        }

        /// <summary>
        /// Find an existing instance of an CMIOB_TR64Router object in Db using Serialnumber as key to access and invokes a callback to change additional data in this CMIOB.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_TR64Router with same Key, if there is one.
        /// </remarks>
        /// <exception cref="MInfraIS2Transactions.DBCMIOBRecordNotFoundException">If not found, throw an exception.</exception>
        /// <param name="Serialnumber">Key1, represents a Serialnumber field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_TR64RouterFindWriteData( string Serialnumber, string Label, RefCMIOBChanged<CMIOB_TR64Router> p )
        {
            TA_CMIOBFindWriteData<CMIOB_TR64Router>( Serialnumber, null, Label, p );
        }

        /// <summary>
        /// Iterates through whole Db and invokes callback separately at each CMIOB_TR64Router instance.
        /// </summary>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and changing a specific CMIOB_TR64Router, return false to stop iteration.</param>
        public void TA_TR64RouterIterateListWriteData( string Label, RefCMIOBListChanged<CMIOB_TR64Router> p )
        {
            TA_CMIOBIterateListWriteData<CMIOB_TR64Router>( Label, p );
        }

        #endregion

        #region  CMIOBType - CMIOB_Connection

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetOrCreateCMIOB_Connection"/>.
        /// </summary>
        CMIOB_Connection IManagMIOBDatabase.GetOrCreateCMIOB_Connection( ConnectionType eConnectionType, string SerialnumberOrBSSIDOrMACOrGuid )
        {
            // Connections use a two-part key: the connection type and one string whose meaning
            // depends on that type, as the switch in GetCMIOBKey shows.
            return m_DC_IManagMIOBDatabase.GetOrCreateCMIOB_Connection( eConnectionType, SerialnumberOrBSSIDOrMACOrGuid );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_Connection"/>.
        /// </summary>
        CMIOB_Connection IManagMIOBDatabase.FindCMIOB_Connection( ConnectionType eConnectionType, string SerialnumberOrBSSIDOrMACOrGuid )
        {
            return m_DC_IManagMIOBDatabase.FindCMIOB_Connection( eConnectionType, SerialnumberOrBSSIDOrMACOrGuid );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetCMIOB_ConnectionList"/>.
        /// </summary>
        CMIOB_Connection[] IManagMIOBDatabase.GetCMIOB_ConnectionList( )
        {
            return m_DC_IManagMIOBDatabase.GetCMIOB_ConnectionList( );
        }

        /// <summary>
        /// Creates an instance of an CMIOB_Connection object in Db using eConnectionType, SerialnumberOrBSSIDOrMACOrGuid as key to access and invokes a callback to store additional data in this CMIOB. This instance is persistent.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_Connection with same Key, if there is one override this, else create a new CMIOB_Connection with Key.
        /// </remarks>
        /// <param name="eConnectionType">Key1, represents a ConnectionType field of Type ConnectionType</param>
        /// <param name="SerialnumberOrBSSIDOrMACOrGuid">Key2, represents a SerialnumberOrBSSIDOrMACOrGuid field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_ConnectionCreateWriteData( ConnectionType eConnectionType, string SerialnumberOrBSSIDOrMACOrGuid, string Label, RefCMIOBChanged<CMIOB_Connection> p )
        {
            // The enum value is boxed as key1 and the string as key2. Unlike the other two-key
            // types, the record-side key built by GetCMIOBKey takes its second part from a
            // different property for each connection type.
            TA_CMIOBCreateWriteData<CMIOB_Connection>( eConnectionType, SerialnumberOrBSSIDOrMACOrGuid, Label, p );
        }

        /// <summary>
        /// Find an existing instance of an CMIOB_Connection object in Db using eConnectionType, SerialnumberOrBSSIDOrMACOrGuid as key to access and invokes a callback to change additional data in this CMIOB.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_Connection with same Key, if there is one.
        /// </remarks>
        /// <exception cref="MInfraIS2Transactions.DBCMIOBRecordNotFoundException">If not found, throw an exception.</exception>
        /// <param name="eConnectionType">Key1, represents a ConnectionType field of Type ConnectionType</param>
        /// <param name="SerialnumberOrBSSIDOrMACOrGuid">Key2, represents a SerialnumberOrBSSIDOrMACOrGuid field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_ConnectionFindWriteData( ConnectionType eConnectionType, string SerialnumberOrBSSIDOrMACOrGuid, string Label, RefCMIOBChanged<CMIOB_Connection> p )
        {
            // Same two keys in the same order as the create call, so both address the connection
            // the same way.
            TA_CMIOBFindWriteData<CMIOB_Connection>( eConnectionType, SerialnumberOrBSSIDOrMACOrGuid, Label, p );
        }

        /// <summary>
        /// Iterates through whole Db and invokes callback separately at each CMIOB_Connection instance.
        /// </summary>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and changing a specific CMIOB_Connection, return false to stop iteration.</param>
        public void TA_ConnectionIterateListWriteData( string Label, RefCMIOBListChanged<CMIOB_Connection> p )
        {
            TA_CMIOBIterateListWriteData<CMIOB_Connection>( Label, p );
        }

        #endregion

        #region  CMIOBType - CMIOB_RASEntry

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetOrCreateCMIOB_RASEntry"/>.
        /// </summary>
        CMIOB_RASEntry IManagMIOBDatabase.GetOrCreateCMIOB_RASEntry( Guid Guid )
        {
            // The Guid is the only key for dial-up entries; TA_RASEntryCreateWriteData uses the
            // Find method below to set its new-entry flag.
            return m_DC_IManagMIOBDatabase.GetOrCreateCMIOB_RASEntry( Guid );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_RASEntry"/>.
        /// </summary>
        CMIOB_RASEntry IManagMIOBDatabase.FindCMIOB_RASEntry( Guid Guid )
        {
            return m_DC_IManagMIOBDatabase.FindCMIOB_RASEntry( Guid );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetCMIOB_RASEntryList"/>.
        /// </summary>
        CMIOB_RASEntry[] IManagMIOBDatabase.GetCMIOB_RASEntryList( )
        {
            return m_DC_IManagMIOBDatabase.GetCMIOB_RASEntryList( );
        }

        /// <summary>
        /// Creates an instance of an CMIOB_RASEntry object in Db using Guid as key to access and invokes a callback to store additional data in this CMIOB. This instance is persistent.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_RASEntry with same Key, if there is one override this, else create a new CMIOB_RASEntry with Key.
        /// </remarks>
        /// <param name="Guid">Key1, represents a Guid field of Type Guid</param>
        /// <param name="bIsNewEntry">Communicate whether the entry is new or not without additionally calling Find(...)</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_RASEntryCreateWriteData( Guid Guid, out bool bIsNewEntry, string Label, RefCMIOBChanged<CMIOB_RASEntry> p )
        {
            // Starts false so the out parameter is assigned before the lookup; only a null lookup
            // result sets it to true.
            bIsNewEntry = false;

            CMIOB_RASEntry obj = null;
            // The lookup runs before the create call and outside any lock taken in this method, so
            // bIsNewEntry describes whether a record with this Guid existed at the moment of the
            // lookup.
            obj = ( ( IManagMIOBDatabase )this ).FindCMIOB_RASEntry( Guid );
            if ( obj == null )
            {
                // A null result is the only sign of a new entry; any record found leaves the flag
                // false.
                bIsNewEntry = true;
            }

            // The create call is made whether or not the lookup found a record; the flag tells the
            // caller which case held but does not change the path taken.
            TA_CMIOBCreateWriteData<CMIOB_RASEntry>( Guid, null, Label, p );
        }

        /// <summary>
        /// Find an existing instance of an CMIOB_RASEntry object in Db using Guid as key to access and invokes a callback to change additional data in this CMIOB.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_RASEntry with same Key, if there is one.
        /// </remarks>
        /// <exception cref="MInfraIS2Transactions.DBCMIOBRecordNotFoundException">If not found, throw an exception.</exception>
        /// <param name="Guid">Key1, represents a Guid field of Type Guid</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_RASEntryFindWriteData( Guid Guid, string Label, RefCMIOBChanged<CMIOB_RASEntry> p )
        {
            TA_CMIOBFindWriteData<CMIOB_RASEntry>( Guid, null, Label, p );
        }

        /// <summary>
        /// Iterates through whole Db and invokes callback separately at each CMIOB_RASEntry instance.
        /// </summary>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and changing a specific CMIOB_RASEntry, return false to stop iteration.</param>
        public void TA_RASEntryIterateListWriteData( string Label, RefCMIOBListChanged<CMIOB_RASEntry> p )
        {
            TA_CMIOBIterateListWriteData<CMIOB_RASEntry>( Label, p );
        }

        #endregion

        #region  CMIOBType - CMIOB_WLanBssid

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetOrCreateCMIOB_WLanBssid"/>.
        /// </summary>
        CMIOB_WLanBssid IManagMIOBDatabase.GetOrCreateCMIOB_WLanBssid( MSystemHlp.Container.MACAddress Bssid, string AdapterDeviceID )
        {
            // A BSSID record is keyed by the BSSID MAC together with the adapter's DeviceID, so
            // the same BSSID seen through two adapters gives two different keys.
            return m_DC_IManagMIOBDatabase.GetOrCreateCMIOB_WLanBssid( Bssid, AdapterDeviceID );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_WLanBssid"/>.
        /// </summary>
        CMIOB_WLanBssid IManagMIOBDatabase.FindCMIOB_WLanBssid( MSystemHlp.Container.MACAddress Bssid, string AdapterDeviceID )
        {
            return m_DC_IManagMIOBDatabase.FindCMIOB_WLanBssid( Bssid, AdapterDeviceID );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetCMIOB_WLanBssidList"/>.
        /// </summary>
        CMIOB_WLanBssid[] IManagMIOBDatabase.GetCMIOB_WLanBssidList( )
        {
            return m_DC_IManagMIOBDatabase.GetCMIOB_WLanBssidList( );
        }

        /// <summary>
        /// Creates an instance of an CMIOB_WLanBssid object in Db using Bssid, AdapterDeviceID as key to access and invokes a callback to store additional data in this CMIOB. This instance is persistent.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_WLanBssid with same Key, if there is one override this, else create a new CMIOB_WLanBssid with Key.
        /// </remarks>
        /// <param name="Bssid">Key1, represents a Bssid field of Type MacAddress</param>
        /// <param name="AdapterDeviceID">Key2, represents a AdapterDeviceID field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_WLanBssidCreateWriteData( MSystemHlp.Container.MACAddress Bssid, string AdapterDeviceID, string Label, RefCMIOBChanged<CMIOB_WLanBssid> p )
        {
            // Bssid first, adapter DeviceID second; GetCMIOBKey reads the record's Bssid and
            // DeviceID properties in the same order.
            TA_CMIOBCreateWriteData<CMIOB_WLanBssid>( Bssid, AdapterDeviceID, Label, p );
        }

        /// <summary>
        /// Find an existing instance of an CMIOB_WLanBssid object in Db using Bssid, AdapterDeviceID as key to access and invokes a callback to change additional data in this CMIOB.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_WLanBssid with same Key, if there is one.
        /// </remarks>
        /// <exception cref="MInfraIS2Transactions.DBCMIOBRecordNotFoundException">If not found, throw an exception.</exception>
        /// <param name="Bssid">Key1, represents a Bssid field of Type MacAddress</param>
        /// <param name="AdapterDeviceID">Key2, represents a AdapterDeviceID field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_WLanBssidFindWriteData( MSystemHlp.Container.MACAddress Bssid, string AdapterDeviceID, string Label, RefCMIOBChanged<CMIOB_WLanBssid> p )
        {
            TA_CMIOBFindWriteData<CMIOB_WLanBssid>( Bssid, AdapterDeviceID, Label, p );
        }

        /// <summary>
        /// Iterates through whole Db and invokes callback separately at each CMIOB_WLanBssid instance.
        /// </summary>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and changing a specific CMIOB_WLanBssid, return false to stop iteration.</param>
        public void TA_WLanBssidIterateListWriteData( string Label, RefCMIOBListChanged<CMIOB_WLanBssid> p )
        {
            TA_CMIOBIterateListWriteData<CMIOB_WLanBssid>( Label, p );
        }

        #endregion

        #region  CMIOBType - CMIOB_WLanProfile

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetOrCreateCMIOB_WLanProfile"/>.
        /// </summary>
        CMIOB_WLanProfile IManagMIOBDatabase.GetOrCreateCMIOB_WLanProfile( String ProfileName, string AdapterDeviceID )
        {
            // Profiles are keyed by name plus adapter DeviceID. On the record side GetCMIOBKey
            // takes the name from the Name property.
            return m_DC_IManagMIOBDatabase.GetOrCreateCMIOB_WLanProfile( ProfileName, AdapterDeviceID );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_WLanProfile"/>.
        /// </summary>
        CMIOB_WLanProfile IManagMIOBDatabase.FindCMIOB_WLanProfile( String ProfileName, string AdapterDeviceID )
        {
            return m_DC_IManagMIOBDatabase.FindCMIOB_WLanProfile( ProfileName, AdapterDeviceID );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetCMIOB_WLanProfileList"/>.
        /// </summary>
        CMIOB_WLanProfile[] IManagMIOBDatabase.GetCMIOB_WLanProfileList( )
        {
            return m_DC_IManagMIOBDatabase.GetCMIOB_WLanProfileList( );
        }

        /// <summary>
        /// Creates an instance of an CMIOB_WLanProfile object in Db using ProfileName, AdapterDeviceID as key to access and invokes a callback to store additional data in this CMIOB. This instance is persistent.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_WLanProfile with same Key, if there is one override this, else create a new CMIOB_WLanProfile with Key.
        /// </remarks>
        /// <param name="ProfileName">Key1, represents a ProfileName field of Type string</param>
        /// <param name="AdapterDeviceID">Key2, represents a AdapterDeviceID field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_WLanProfileCreateWriteData( string ProfileName, string AdapterDeviceID, string Label, RefCMIOBChanged<CMIOB_WLanProfile> p )
        {
            // ProfileName as key1 and AdapterDeviceID as key2, matching the order of the lookup
            // methods above.
            TA_CMIOBCreateWriteData<CMIOB_WLanProfile>( ProfileName, AdapterDeviceID, Label, p );
        }

        /// <summary>
        /// Find an existing instance of an CMIOB_WLanProfile object in Db using ProfileName, AdapterDeviceID as key to access and invokes a callback to change additional data in this CMIOB.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_WLanProfile with same Key, if there is one.
        /// </remarks>
        /// <exception cref="MInfraIS2Transactions.DBCMIOBRecordNotFoundException">If not found, throw an exception.</exception>
        /// <param name="ProfileName">Key1, represents a ProfileName field of Type string</param>
        /// <param name="AdapterDeviceID">Key2, represents a AdapterDeviceID field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_WLanProfileFindWriteData( string ProfileName, string AdapterDeviceID, string Label, RefCMIOBChanged<CMIOB_WLanProfile> p )
        {
            TA_CMIOBFindWriteData<CMIOB_WLanProfile>( ProfileName, AdapterDeviceID, Label, p );
        }

        /// <summary>
        /// Iterates through whole Db and invokes callback separately at each CMIOB_WLanProfile instance.
        /// </summary>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and changing a specific CMIOB_WLanProfile, return false to stop iteration.</param>
        public void TA_WLanProfileIterateListWriteData( string Label, RefCMIOBListChanged<CMIOB_WLanProfile> p )
        {
            TA_CMIOBIterateListWriteData<CMIOB_WLanProfile>( Label, p );
        }

        #endregion

        #region  CMIOBType - CMIOB_UPnPDevice

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetOrCreateCMIOB_UPnPDevice"/>.
        /// </summary>
        CMIOB_UPnPDevice IManagMIOBDatabase.GetOrCreateCMIOB_UPnPDevice( String UDN )
        {
            // The UDN string is the only key for UPnP devices.
            return m_DC_IManagMIOBDatabase.GetOrCreateCMIOB_UPnPDevice( UDN );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_UPnPDevice"/>.
        /// </summary>
        CMIOB_UPnPDevice IManagMIOBDatabase.FindCMIOB_UPnPDevice( String UDN )
        {
            return m_DC_IManagMIOBDatabase.FindCMIOB_UPnPDevice( UDN );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetCMIOB_UPnPDeviceList"/>.
        /// </summary>
        CMIOB_UPnPDevice[] IManagMIOBDatabase.GetCMIOB_UPnPDeviceList( )
        {
            return m_DC_IManagMIOBDatabase.GetCMIOB_UPnPDeviceList( );
        }

        /// <summary>
        /// Creates an instance of an CMIOB_UPnPDevice object in Db using UDN as key to access and invokes a callback to store additional data in this CMIOB. This instance is persistent.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_UPnPDevice with same Key, if there is one override this, else create a new CMIOB_UPnPDevice with Key.
        /// </remarks>
        /// <param name="UDN">Key1, represents a UDN field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_UPnPDeviceCreateWriteData( string UDN, string Label, RefCMIOBChanged<CMIOB_UPnPDevice> p )
        {
            // UDN as key1 and null as key2, like the other single-key types.
            TA_CMIOBCreateWriteData<CMIOB_UPnPDevice>( UDN, null, Label, p );
        }

        /// <summary>
        /// Find an existing instance of an CMIOB_UPnPDevice object in Db using UDN as key to access and invokes a callback to change additional data in this CMIOB.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_UPnPDevice with same Key, if there is one.
        /// </remarks>
        /// <exception cref="MInfraIS2Transactions.DBCMIOBRecordNotFoundException">If not found, throw an exception.</exception>
        /// <param name="UDN">Key1, represents a UDN field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_UPnPDeviceFindWriteData( string UDN, string Label, RefCMIOBChanged<CMIOB_UPnPDevice> p )
        {
            TA_CMIOBFindWriteData<CMIOB_UPnPDevice>( UDN, null, Label, p );
        }

        /// <summary>
        /// Iterates through whole Db and invokes callback separately at each CMIOB_UPnPDevice instance.
        /// </summary>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and changing a specific CMIOB_UPnPDevice, return false to stop iteration.</param>
        public void TA_UPnPDeviceIterateListWriteData( string Label, RefCMIOBListChanged<CMIOB_UPnPDevice> p )
        {
            TA_CMIOBIterateListWriteData<CMIOB_UPnPDevice>( Label, p );
        }

        #endregion

        #region  CMIOBType - CMIOB_MedienCenter

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetOrCreateCMIOB_MedienCenter"/>.
        /// </summary>
        CMIOB_MedienCenter IManagMIOBDatabase.GetOrCreateCMIOB_MedienCenter( String userName )
        {
            // Media-center records are keyed by user name alone, passed to the proxy unchanged.
            return m_DC_IManagMIOBDatabase.GetOrCreateCMIOB_MedienCenter( userName );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.FindCMIOB_MedienCenter"/>.
        /// </summary>
        CMIOB_MedienCenter IManagMIOBDatabase.FindCMIOB_MedienCenter( String userName )
        {
            return m_DC_IManagMIOBDatabase.FindCMIOB_MedienCenter( userName );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetCMIOB_MedienCenterList"/>.
        /// </summary>
        CMIOB_MedienCenter[] IManagMIOBDatabase.GetCMIOB_MedienCenterList( )
        {
            return m_DC_IManagMIOBDatabase.GetCMIOB_MedienCenterList( );
        }

        /// <summary>
        /// Creates an instance of an CMIOB_MedienCenter object in Db using userName as key to access and invokes a callback to store additional data in this CMIOB. This instance is persistent.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_MedienCenter with same Key, if there is one override this, else create a new CMIOB_MedienCenter with Key.
        /// </remarks>
        /// <param name="userName">Key1, represents a userName field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_MedienCenterCreateWriteData( string userName, string Label, RefCMIOBChanged<CMIOB_MedienCenter> p )
        {
            // userName as key1 and null as key2; GetCMIOBKey reads the record's userName property
            // for the same key.
            TA_CMIOBCreateWriteData<CMIOB_MedienCenter>( userName, null, Label, p );
        }

        /// <summary>
        /// Find an existing instance of an CMIOB_MedienCenter object in Db using userName as key to access and invokes a callback to change additional data in this CMIOB.
        /// </summary>
        /// <remarks>
        /// Find CMIOB_MedienCenter with same Key, if there is one.
        /// </remarks>
        /// <exception cref="MInfraIS2Transactions.DBCMIOBRecordNotFoundException">If not found, throw an exception.</exception>
        /// <param name="userName">Key1, represents a userName field of Type string</param>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and storing additional individual data, return true to inform db about data change and to save data.</param>
        public void TA_MedienCenterFindWriteData( string userName, string Label, RefCMIOBChanged<CMIOB_MedienCenter> p )
        {
            TA_CMIOBFindWriteData<CMIOB_MedienCenter>( userName, null, Label, p );
        }

        /// <summary>
        /// Iterates through whole Db and invokes callback separately at each CMIOB_MedienCenter instance.
        /// </summary>
        /// <param name="Label">Description text for tracing.</param>
        /// <param name="p">Callback for accessing and changing a specific CMIOB_MedienCenter, return false to stop iteration.</param>
        public void TA_MedienCenterIterateListWriteData( string Label, RefCMIOBListChanged<CMIOB_MedienCenter> p )
        {
            // Last of the typed iterators; they all differ only in the type argument they pass to
            // the generic one.
            TA_CMIOBIterateListWriteData<CMIOB_MedienCenter>( Label, p );
        }

        #endregion

        #region Generic accessor functions

        // A local helper function for key naming
        private String GetCMIOBKey<T_CMIOB>( CMIOBObjectType eType, T_CMIOB obj ) where T_CMIOB : CMIOB_BaseOb, new()
        {
            // Builds the key text "key1_key2" from the key properties of obj, chosen by eType.
            // eType must match the runtime type of obj: each case uses an as-cast, and a mismatch
            // makes that cast null so the property read throws NullReferenceException instead of
            // the ArgumentException below.
            Object key1 = null;
            Object key2 = null;
            // Each case fills key1 and, for two-part types, key2; a null reference-typed key
            // ends the method with ArgumentException before any text is built.
            switch ( eType )
            {
                case CMIOBObjectType.CMIOBType_Adapter:
                    {
                        // Adapters use DeviceID only, so key2 stays null.
                        key1 = ( obj as CMIOB_Adapter ).DeviceID;
                        if ( key1 == null )
                        {
                            throw new ArgumentException( string.Format( "key given is not for this object: CMIOB_Adapter {0}", eType.ToString( ) ) );
                        }
                    }
                    break;
                case CMIOBObjectType.CMIOBType_IPMac:
                    {
                        // Both key parts are required for IPMac; they are checked separately so
                        // the message tells which part was missing.
                        key1 = ( obj as CMIOB_IPMac ).MacAddress;
                        key2 = ( obj as CMIOB_IPMac ).MACAddressNBUnitID;

                        if ( key1 == null )
                        {
                            throw new ArgumentException( string.Format( "key given is not for this object: CMIOB_IPMac {0}", eType.ToString( ) ) );
                        }

                        if ( key2 == null )
                        {
                            throw new ArgumentException( string.Format( "key2 given is not for this object: CMIOB_IPMac {0}", eType.ToString( ) ) );
                        }
                    }
                    break;
                case CMIOBObjectType.CMIOBType_ComputerExtended:
                    {
                        key1 = ( obj as CMIOB_ComputerExtended ).Guid;

                        if ( key1 == null )
                        {
                            throw new ArgumentException( string.Format( "key given is not for this object: CMIOB_ComputerExtended {0}", eType.ToString( ) ) );
                        }
                    }
                    break;
                case CMIOBObjectType.CMIOBType_TR64Router:
                    {
                        key1 = ( obj as CMIOB_TR64Router ).Serialnumber;
                        if ( key1 == null )
                        {
                            throw new ArgumentException( string.Format( "key given is not for this object: CMIOB_TR64Router {0}", eType.ToString( ) ) );
                        }
                    }
                    break;
                case CMIOBObjectType.CMIOBType_Connection:

                    {
                        // The connection type itself is key1; its value then picks the property
                        // key2 comes from.
                        key1 = ( obj as CMIOB_Connection ).eConnectionType;
                        if ( key1 == null )
                        {
                            throw new ArgumentException( string.Format( "key given is not for this object: CMIOB_Connection {0}", eType.ToString( ) ) );
                        }

                        // Example: ConType_MobileIPProtocoll with RtrSerialnumber_Key "SN1" ends
                        // as "ConType_MobileIPProtocoll_SN1", since an enum's ToString gives its
                        // member name.
                        switch ( ( obj as CMIOB_Connection ).eConnectionType )
                        {
                            case ConnectionType.ConType_RasEntry:
                                // key2 is the ToString text of RASGuidEntry_Key, computed here
                                // before the general formatting at the end.
                                key2 = ( obj as CMIOB_Connection ).RASGuidEntry_Key.ToString( );
                                break;
                            // This branch and the mobile and USB modem branches all take key2 from
                            // RtrSerialnumber_Key. Connections of different types with the same
                            // serial number still get different key text through their key1 part.
                            case ConnectionType.ConType_TR064Fritzbox:
                                key2 = ( obj as CMIOB_Connection ).RtrSerialnumber_Key;
                                if ( key2 == null )
                                {
                                    throw new ArgumentException( string.Format( "key2 given is not for this object: CMIOB_Connection {0}", eType.ToString( ) ) );
                                }
                                break;
                            case ConnectionType.ConType_WirelessIPProtocoll:
                                // Wireless connections join the BSSID text and WLANorRtrDeviceID
                                // with an underscore, so the final key has three parts, such as
                                // "ConType_WirelessIPProtocoll_<bssid>_dev1".
                                key2 = string.Format( "{0}_{1}", ( obj as CMIOB_Connection ).WLANBSSID_Key.ToString( ), ( obj as CMIOB_Connection ).WLANorRtrDeviceID );
                                if ( key2 == null )
                                {
                                    throw new ArgumentException( string.Format( "key2 given is not for this object: CMIOB_Connection {0}", eType.ToString( ) ) );
                                }
                                break;
                            case ConnectionType.ConType_MobileIPProtocoll:
                                key2 = ( obj as CMIOB_Connection ).RtrSerialnumber_Key;
                                if ( key2 == null )
                                {
                                    throw new ArgumentException( string.Format( "key2 given is not for this object: CMIOB_Connection {0}", eType.ToString( ) ) );
                                }
                                break;
                            case ConnectionType.ConType_USBModem:
                                key2 = ( obj as CMIOB_Connection ).RtrSerialnumber_Key;
                                if ( key2 == null )
                                {
                                    throw new ArgumentException( string.Format( "key2 given is not for this object: CMIOB_Connection {0}", eType.ToString( ) ) );
                                }
                                break;
                            // Any other connection type has no second part, so its key ends in a
                            // bare underscore and every connection of that type produces the same
                            // key text.
                            default:
                                key2 = null;
                                break;
                        }
                    }
                    break;

                case CMIOBObjectType.CMIOBType_RASEntry:
                    {
                        // Dial-up entries are keyed by Guid only.
                        key1 = ( obj as CMIOB_RASEntry ).Guid;
                        if ( key1 == null )
                        {
                            throw new ArgumentException( string.Format( "key given is not for this object: CMIOB_RASEntry {0}", eType.ToString( ) ) );
                        }
                    }
                    break;

                case CMIOBObjectType.CMIOBType_WLanBssid:
                    {
                        // Bssid is key1 and the record's DeviceID is key2, matching the Bssid,
                        // AdapterDeviceID order of the typed methods.
                        key1 = ( obj as CMIOB_WLanBssid ).Bssid;
                        if ( key1 == null )
                        {
                            throw new ArgumentException( string.Format( "key given is not for this object: CMIOB_WLanBssid {0}", eType.ToString( ) ) );
                        }
                        key2 = ( obj as CMIOB_WLanBssid ).DeviceID;
                        if ( key2 == null )
                        {
                            throw new ArgumentException( string.Format( "key2 given is not for this object: CMIOB_WLanBssid {0}", eType.ToString( ) ) );
                        }
                    }
                    break;

                case CMIOBObjectType.CMIOBType_WLanProfile:
                    {
                        // Name, then DeviceID, matching the ProfileName, AdapterDeviceID order of
                        // the typed methods.
                        key1 = ( obj as CMIOB_WLanProfile ).Name;
                        if ( key1 == null )
                        {
                            throw new ArgumentException( string.Format( "key given is not for this object: CMIOB_WLanProfile {0}", eType.ToString( ) ) );
                        }

                        key2 = ( obj as CMIOB_WLanProfile ).DeviceID;
                        if ( key2 == null )
                        {
                            throw new ArgumentException( string.Format( "key2 given is not for this object: CMIOB_WLanProfile {0}", eType.ToString( ) ) );
                        }
                    }
                    break;

                case CMIOBObjectType.CMIOBType_UPnPDevice:
                    {
                        // UPnP devices use UDN only.
                        key1 = ( obj as CMIOB_UPnPDevice ).UDN;
                        if ( key1 == null )
                        {
                            throw new ArgumentException( string.Format( "key given is not for this object: CMIOB_UPnPDevice {0}", eType.ToString( ) ) );
                        }
                    }
                    break;

                case CMIOBObjectType.CMIOBType_MedienCenter:
                    {
                        // Media-center records use userName only.
                        key1 = ( obj as CMIOB_MedienCenter ).userName;
                        if ( key1 == null )
                        {
                            throw new ArgumentException( string.Format( "key given is not for this object: CMIOB_MedienCenter {0}", eType.ToString( ) ) );
                        }
                    }
                    break;

                default:
                    {
                        // Reached for CMIOBType_none and for any enum value that has no case, for
                        // instance what GetCMIOBObjectType returns for a type it does not list.
                        // The message is traced before the throw.
                        String e = string.Format( "missing key building for type: {0}", eType.ToString( ) );
                        TransTraceArg( e );
                        throw new InvalidOperationException( e );
                    }

            }

            // A null key2 is passed as a null object, which string.Format renders as empty:
            // DeviceID "dev1" gives "dev1_", while IPMac gives
            // "<MacAddress>_<MACAddressNBUnitID>". key1 cannot be null here, because each case
            // rejected a null key1 and the default case threw.
            return string.Format( "{0}_{1}", key1.ToString( ), ( key2 == null ) ? ( ( object )key2 ) : key2.ToString( ) );
        }

        /// <summary>
        /// The internal find/create function - handles locking &amp; transaction.
        /// </summary>
        public void TA_CMIOBCreateWriteData<T_CMIOB>( object key, object key2, string Label, RefCMIOBChanged<T_CMIOB> p ) where T_CMIOB : CMIOB_BaseOb, new()
        {
            // Passes true as the last argument. This flag is all that separates it from
            // TA_CMIOBFindWriteData, so every typed create method shares one code path.
            TA_CMIOBFindOrCreateWriteData<T_CMIOB>( key, key2, Label, p, true );
        }

        /// <summary>
        /// The internal find/create function - handles locking &amp; transaction.
        /// </summary>
        public void TA_CMIOBFindWriteData<T_CMIOB>( object key, object key2, string Label, RefCMIOBChanged<T_CMIOB> p ) where T_CMIOB : CMIOB_BaseOb, new()
        {
            // Passes false. The not-found exception named in the typed find methods' docs does not
            // come from this wrapper, which only forwards.
            TA_CMIOBFindOrCreateWriteData<T_CMIOB>( key, key2, Label, p, false );
        }

        // A local helper function for CMIOBObjectType assignment
        private CMIOBObjectType GetCMIOBObjectType<T_CMIOB>( ) where T_CMIOB : CMIOB_BaseOb, new()
        {
            // Maps the type argument to its enum value by exact type comparison; a type not
            // listed, including a subclass of a listed type, leaves CMIOBType_none.
            CMIOBObjectType etCMIOB = CMIOBObjectType.CMIOBType_none;

            // The order of the chain does not matter, because each comparison is exact equality
            // and at most one branch can match.
            if ( typeof( T_CMIOB ) == typeof( CMIOB_Adapter ) )
            {
                etCMIOB = CMIOBObjectType.CMIOBType_Adapter;
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_IPMac ) )
            {
                etCMIOB = CMIOBObjectType.CMIOBType_IPMac;
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_ComputerExtended ) )
            {
                etCMIOB = CMIOBObjectType.CMIOBType_ComputerExtended;
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_WLanBssid ) )
            {
                etCMIOB = CMIOBObjectType.CMIOBType_WLanBssid;
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_TR64Router ) )
            {
                etCMIOB = CMIOBObjectType.CMIOBType_TR64Router;
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_Connection ) )
            {
                etCMIOB = CMIOBObjectType.CMIOBType_Connection;
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_RASEntry ) )
            {
                etCMIOB = CMIOBObjectType.CMIOBType_RASEntry;
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_WLanProfile ) )
            {
                etCMIOB = CMIOBObjectType.CMIOBType_WLanProfile;
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_UPnPDevice ) )
            {
                etCMIOB = CMIOBObjectType.CMIOBType_UPnPDevice;
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_MedienCenter ) )
            {
                etCMIOB = CMIOBObjectType.CMIOBType_MedienCenter;
            }

            // Callers get CMIOBType_none rather than an exception; handing that value to
            // GetCMIOBKey ends in its default case with InvalidOperationException.
            return etCMIOB;
        }

        // A local helper function for transactioned read access to all data
        private T_CMIOB[] GetCMIOBList<T_CMIOB>( ) where T_CMIOB : CMIOB_BaseOb, new()
        {
            // Same exact-type dispatch as GetCMIOBObjectType, but returns the whole list for the
            // matching type; a type not listed leaves null.
            T_CMIOB[] arCMIOB = null;

            if ( typeof( T_CMIOB ) == typeof( CMIOB_Adapter ) )
            {
                // The as-cast turns the concrete array into T_CMIOB[]; because T_CMIOB is
                // CMIOB_Adapter in this branch, it succeeds for any non-null array.
                arCMIOB = ( ( IManagMIOBDatabase )this ).GetCMIOB_AdapterList( ) as T_CMIOB[];
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_IPMac ) )
            {
                arCMIOB = ( ( IManagMIOBDatabase )this ).GetCMIOB_IPMacList( ) as T_CMIOB[];
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_ComputerExtended ) )
            {
                arCMIOB = ( ( IManagMIOBDatabase )this ).GetCMIOB_ComputerExtendedList( ) as T_CMIOB[];
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_WLanBssid ) )
            {
                arCMIOB = ( ( IManagMIOBDatabase )this ).GetCMIOB_WLanBssidList( ) as T_CMIOB[];
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_TR64Router ) )
            {
                arCMIOB = ( ( IManagMIOBDatabase )this ).GetCMIOB_TR64RouterList( ) as T_CMIOB[];
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_Connection ) )
            {
                arCMIOB = ( ( IManagMIOBDatabase )this ).GetCMIOB_ConnectionList( ) as T_CMIOB[];
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_RASEntry ) )
            {
                arCMIOB = ( ( IManagMIOBDatabase )this ).GetCMIOB_RASEntryList( ) as T_CMIOB[];
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_WLanProfile ) )
            {
                arCMIOB = ( ( IManagMIOBDatabase )this ).GetCMIOB_WLanProfileList( ) as T_CMIOB[];
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_UPnPDevice ) )
            {
                arCMIOB = ( ( IManagMIOBDatabase )this ).GetCMIOB_UPnPDeviceList( ) as T_CMIOB[];
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_MedienCenter ) )
            {
                arCMIOB = ( ( IManagMIOBDatabase )this ).GetCMIOB_MedienCenterList( ) as T_CMIOB[];
            }

            // Null can mean either a type not listed or a null list from the proxy; the value
            // alone does not tell the caller which.
            return arCMIOB;
        }

        // A local helper function for Traceing
        private void Trace<T_CMIOB>( T_CMIOB CMIOB ) where T_CMIOB : CMIOB_BaseOb, new()
        {
            // A generic parameter cannot select one of the typed TransTraceArg overloads at
            // compile time, so the type is tested at run time and the record cast to its concrete
            // type. Each branch sends a change signal, not a text trace.
            if ( typeof( T_CMIOB ) == typeof( CMIOB_Adapter ) )
            {
                TransTraceArg( CMIOB as CMIOB_Adapter );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_IPMac ) )
            {
                TransTraceArg( CMIOB as CMIOB_IPMac );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_ComputerExtended ) )
            {
                TransTraceArg( CMIOB as CMIOB_ComputerExtended );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_WLanBssid ) )
            {
                TransTraceArg( CMIOB as CMIOB_WLanBssid );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_TR64Router ) )
            {
                TransTraceArg( CMIOB as CMIOB_TR64Router );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_Connection ) )
            {
                TransTraceArg( CMIOB as CMIOB_Connection );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_RASEntry ) )
            {
                TransTraceArg( CMIOB as CMIOB_RASEntry );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_WLanProfile ) )
            {
                TransTraceArg( CMIOB as CMIOB_WLanProfile );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_UPnPDevice ) )
            {
                TransTraceArg( CMIOB as CMIOB_UPnPDevice );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_MedienCenter ) )
            {
                // A type not listed falls through every test, and nothing is signaled.
                TransTraceArg( CMIOB as CMIOB_MedienCenter );
            }
        }

        #endregion

        #region Admin

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.CleanUp"/>.
        /// </summary>
        void IManagMIOBDatabase.CleanUp( )
        {
            // The clean-up logic belongs to the proxy; the worker only forwards the call.
            m_DC_IManagMIOBDatabase.CleanUp( );
        }

        #endregion

        #region Manager State

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetAlive"/>.
        /// </summary>
        ManagerState IManagMIOBDatabase.GetAlive( bool checkIt )
        {
            // checkIt is passed through unchanged; what it does is decided by the proxy.
            return m_DC_IManagMIOBDatabase.GetAlive( checkIt );
        }

        /// <summary>
        /// See <see cref="IManagMIOBDatabase.GetState"/>.
        /// </summary>
        ManagerState IManagMIOBDatabase.GetState( )
        {
            // Unlike GetAlive, this takes no flag and simply returns the proxy's state.
            return m_DC_IManagMIOBDatabase.GetState( );
        }

        #endregion

        #region ChangedObject notification hooks

        /// <summary>
        /// These overloads share the trace method's name but are not Conditional, so they run
        /// whatever symbols are defined. Each one turns a record into the matching change signal on
        /// the proxy, and since the argument's static type picks the overload, generic code has to
        /// go through Trace.
        /// </summary>
        private void TransTraceArg( MInfraIS2.Info.CMIOB_Adapter data )
        {
            m_DC_IManagMIOBSignals.InfoCMIOB_AdapterChange( data );
        }

        private void TransTraceArg( MInfraIS2.Info.CMIOB_IPMac data )
        {
            // TA_IPMac4IPIterateListWriteData calls this overload when its callback reports a
            // change.
            m_DC_IManagMIOBSignals.InfoCMIOB_IPMacChange( data );
        }

        private void TransTraceArg( MInfraIS2.Info.CMIOB_ComputerExtended data )
        {
            m_DC_IManagMIOBSignals.InfoCMIOB_ComputerExtendedChange( data );
        }

        private void TransTraceArg( MInfraIS2.Info.CMIOB_Connection data )
        {
            m_DC_IManagMIOBSignals.InfoCMIOB_ConnectionChange( data );
        }

        private void TransTraceArg( MInfraIS2.Info.CMIOB_TR64Router data )
        {
            m_DC_IManagMIOBSignals.InfoCMIOB_TR64RouterChange( data );
        }

        private void TransTraceArg( MInfraIS2.Info.CMIOB_RASEntry data )
        {
            m_DC_IManagMIOBSignals.InfoCMIOB_RASEntryChange( data );
        }

        private void TransTraceArg( MInfraIS2.Info.CMIOB_WLanBssid data )
        {
            m_DC_IManagMIOBSignals.InfoCMIOB_WLanBssidChange( data );
        }

        private void TransTraceArg( MInfraIS2.Info.CMIOB_WLanProfile data )
        {
            m_DC_IManagMIOBSignals.InfoCMIOB_WLanProfileChange( data );
        }

        private void TransTraceArg( MInfraIS2.Info.CMIOB_UPnPDevice data )
        {
            m_DC_IManagMIOBSignals.InfoCMIOB_UPnPDeviceChange( data );
        }

        private void TransTraceArg( MInfraIS2.Info.CMIOB_MedienCenter data )
        {
            // Last signal overload. Adding a record type needs a matching case here, in
            // GetCMIOBObjectType, GetCMIOBList, Trace and GetCMIOBKey, or that type falls through
            // to none, null or an exception.
            m_DC_IManagMIOBSignals.InfoCMIOB_MedienCenterChange( data );
        }

        #endregion

        #region Delegates

        /// <summary>
        /// The callback delegate for accessing a CMIOB and changing its data
        /// </summary>
        /// <typeparam name="T">The CMIOB type.</typeparam>
        public delegate bool RefCMIOBChanged<T>( ref T obj );

        /// <summary>
        /// The callback delegate for accessing a CMIOB and changing its data
        /// </summary>
        /// <typeparam name="T">The CMIOB type.</typeparam>
        public delegate bool RefCMIOBListChanged<T>( ref T obj, out bool toContinue );

        #endregion
    }
}
