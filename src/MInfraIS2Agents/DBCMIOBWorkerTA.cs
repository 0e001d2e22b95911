/*
 * The locking find/create and list walks behind DBCMIOBWorker's typed TA_ methods. Each record is
 * locked under the "key1_key2" text that GetCMIOBKey builds, fetched through this worker's
 * IManagMIOBDatabase and handed to the callback; a callback that returns true sends the record's
 * change signal through Trace.
 */
#define DEBUG_OUT

using System;

using Fendavel.MInfraIS2.Info;
using MSystemHlp = Fendavel.MSystemHlp;

using Fendavel.MInfraIS2Transactions;

namespace MInfraIS2Agents
{
    public sealed partial class DBCMIOBWorker
    {
        #region Generic transactions

        /// <summary>
        /// Locks the key, gets (create) or finds the record and invokes p on it; a record that Find
        /// does not know throws DBCMIOBRecordNotFoundException and p is not called.
        /// </summary>
        private void TA_CMIOBFindOrCreateWriteData<T_CMIOB>( object key, object key2, string Label, RefCMIOBChanged<T_CMIOB> p, bool create ) where T_CMIOB : CMIOB_BaseOb, new()
        {
            // The lock text uses the same "{0}_{1}" form, with null written as empty, and is taken
            // before the record is looked up. Two creates of the same key therefore run one after
            // the other, and the lock is held through the callback and the trace.
            using ( DBCMIOBTransactions2<T_CMIOB>.LockTable( string.Format( "{0}_{1}", key, key2 ), Label ) )
            {
                T_CMIOB obj = GetCMIOB<T_CMIOB>( key, key2, create );
                // Null also comes back when T_CMIOB is not one of the types GetCMIOB checks, so
                // such a type throws "not found" even in create mode.
                if ( obj == null )
                {
                    String e = string.Format( "{0}, FindWriteData, key({1}_{2}) not found: {3}", Label, key, key2, typeof( T_CMIOB ).Name );
                    // Traced before throwing, so the miss is logged even when the caller catches
                    // the exception.
                    TransTraceArg( e );
                    throw new DBCMIOBRecordNotFoundException( e );
                }

                // p gets obj by ref, so if it replaces the object, the replacement is what is
                // traced. Returning false skips the signal but does not undo changes p made to the
                // record's fields.
                if ( p( ref obj ) )
                {
                    Trace<T_CMIOB>( obj );
                }
            }
        }

        /// <summary>
        /// Walks the whole list of the type like TA_IPMac4IPIterateListWriteData walks its array.
        /// </summary>
        private void TA_CMIOBIterateListWriteData<T_CMIOB>( string Label, RefCMIOBListChanged<T_CMIOB> p ) where T_CMIOB : CMIOB_BaseOb, new()
        {
            // The list is fetched once without a record lock; records added during the walk are
            // not visited.
            T_CMIOB[] arCMIOB = GetCMIOBList<T_CMIOB>( );
            if ( arCMIOB == null )
            {
                // A null list is only traced, and p is never called.
                TransTraceArg( string.Format( "{0}, IterateList, {1} no result", Label, typeof( T_CMIOB ).Name ) );
                return;
            }

            // Worked out once and reused to build each record's lock key.
            CMIOBObjectType eType = GetCMIOBObjectType<T_CMIOB>( );
            foreach ( T_CMIOB obj in arCMIOB )
            {
                bool toContinue = true;

                // Each record is locked on its own, only while its callback runs, so other threads
                // may change other records between two callbacks.
                using ( DBCMIOBTransactions2<T_CMIOB>.LockTable( GetCMIOBKey( eType, obj ), Label ) )
                {
                    // Copied because a foreach variable cannot be passed by ref; a replacement
                    // made by p changes only what is traced, not the array.
                    T_CMIOB tmp = obj;
                    if ( p( ref tmp, out toContinue ) )
                    {
                        Trace<T_CMIOB>( tmp );
                    }
                }

                // Checked after the lock is released. p must assign toContinue, and false stops
                // the walk after the current record.
                if ( !toContinue )
                    break;
            }
        }

        // A local helper function for the GetOrCreate (create) or Find access by key
        private T_CMIOB GetCMIOB<T_CMIOB>( object key, object key2, bool create ) where T_CMIOB : CMIOB_BaseOb, new()
        {
            IManagMIOBDatabase db = this;
            CMIOB_BaseOb obj = null;

            // Each branch casts key and key2 to the types its store call takes. A key of the wrong
            // type throws InvalidCastException, and a null key for a Guid or enum type throws
            // NullReferenceException.
            if ( typeof( T_CMIOB ) == typeof( CMIOB_Adapter ) )
            {
                obj = create ? db.GetOrCreateCMIOB_Adapter( ( string )key ) : db.FindCMIOB_Adapter( ( string )key );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_IPMac ) )
            {
                MSystemHlp.Container.MACAddress mac = ( MSystemHlp.Container.MACAddress )key;
                MSystemHlp.Container.MACAddress nbUnitID = ( MSystemHlp.Container.MACAddress )key2;
                obj = create ? db.GetOrCreateCMIOB_IPMac( mac, nbUnitID ) : db.FindCMIOB_IPMac( mac, nbUnitID );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_ComputerExtended ) )
            {
                obj = create ? db.GetOrCreateCMIOB_ComputerExtended( ( Guid )key ) : db.FindCMIOB_ComputerExtended( ( Guid )key );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_WLanBssid ) )
            {
                MSystemHlp.Container.MACAddress bssid = ( MSystemHlp.Container.MACAddress )key;
                obj = create ? db.GetOrCreateCMIOB_WLanBssid( bssid, ( string )key2 ) : db.FindCMIOB_WLanBssid( bssid, ( string )key2 );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_TR64Router ) )
            {
                obj = create ? db.GetOrCreateCMIOB_TR64Router( ( string )key ) : db.FindCMIOB_TR64Router( ( string )key );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_Connection ) )
            {
                ConnectionType eConnectionType = ( ConnectionType )key;
                obj = create ? db.GetOrCreateCMIOB_Connection( eConnectionType, ( string )key2 ) : db.FindCMIOB_Connection( eConnectionType, ( string )key2 );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_RASEntry ) )
            {
                obj = create ? db.GetOrCreateCMIOB_RASEntry( ( Guid )key ) : db.FindCMIOB_RASEntry( ( Guid )key );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_WLanProfile ) )
            {
                obj = create ? db.GetOrCreateCMIOB_WLanProfile( ( string )key, ( string )key2 ) : db.FindCMIOB_WLanProfile( ( string )key, ( string )key2 );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_UPnPDevice ) )
            {
                obj = create ? db.GetOrCreateCMIOB_UPnPDevice( ( string )key ) : db.FindCMIOB_UPnPDevice( ( string )key );
            }
            else
            if ( typeof( T_CMIOB ) == typeof( CMIOB_MedienCenter ) )
            {
                obj = create ? db.GetOrCreateCMIOB_MedienCenter( ( string )key ) : db.FindCMIOB_MedienCenter( ( string )key );
            }

            // The as-cast passes the record on; obj stays null for any type not checked above.
            return obj as T_CMIOB;
        }

        #endregion
    }
}
