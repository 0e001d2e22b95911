/*
 * The record store behind DBCMIOBWorker. Records live in one static table for the whole process,
 * keyed by record type and by the "key1_key2" text of their key fields, and every access takes the
 * lock on that table, so all workers share the same records. Each proxy keeps its own started
 * state and the label it puts into its traces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Fendavel.MInfraIS2.Info;
using Fendavel.MSystemHlp.Container;
using MInfraIS2Agents;

namespace AssemblyLoader
{
  /// <summary>
  /// Both interfaces reach the same static table: a record fetched through IManagMIOBDatabase and a
  /// record handed in through an Info...Change call end up under the same key.
  /// </summary>
  internal sealed class MiobManagerProxy : IManagMIOBDatabase, IManagMIOBSignals
  {
    /// <summary>
    /// The outer key is typeof(T) of the generic helper, which is the static type of its argument.
    /// Tables are created lazily by Table&lt;T&gt;, live for the whole process, and are shared by
    /// every proxy instance.
    /// </summary>
    private static readonly Dictionary<Type, Dictionary<string, CMIOB_BaseOb>> records = new Dictionary<Type, Dictionary<string, CMIOB_BaseOb>>();
    /// <summary>
    /// Volatile because IsInited and GetState read it without taking the records lock.
    /// </summary>
    private volatile bool inited;
    private string label;

    /// <summary>
    /// Only sets the label and the started flag; records from earlier runs in the same process are
    /// neither loaded nor cleared.
    /// </summary>
    public void StartManagMIOBs(string label)
    {
      this.label = label;
      this.inited = true;
      this.Trace("started");
    }

    public void StopManagMIOBs()
    {
      // The records stay in place, and the Get, Find and Keep paths do not check this flag.
      this.inited = false;
      this.Trace("stopped");
    }

    public bool IsInited()
    {
      return this.inited;
    }

    /// <summary>
    /// One line per record type that was ever stored or listed: its name and its record count.
    /// </summary>
    public string GetStatistics()
    {
      // A Find or list call on an empty type also creates its table, so that type shows up with
      // count 0. For example, FindCMIOB_Adapter on an empty store gives the line "CMIOB_Adapter:
      // 0".
      var text = new StringBuilder();
      lock (records)
      {
        foreach (var table in records)
          text.AppendLine(table.Key.Name + ": " + table.Value.Count);
      }
      return text.ToString();
    }

    public ManagerState GetState()
    {
      return this.inited ? ManagerState.RUNNING : ManagerState.STOPPED;
    }

    /// <summary>
    /// checkIt is ignored; the answer comes only from the started flag.
    /// </summary>
    public ManagerState GetAlive(bool checkIt)
    {
      return this.GetState();
    }

    public void CleanUp()
    {
      // Clears the shared outer dictionary, so every proxy loses every record and GetStatistics
      // afterwards returns an empty string.
      lock (records)
        records.Clear();
      this.Trace("all records removed");
    }

    /// <summary>
    /// Writes every record to MIOBs.xml in the working directory.
    /// </summary>
    public void SaveAllCMIOBs()
    {
      lock (records)
      {
        // The array is typed as the base class, so the record types present are passed as extra
        // types, which lets the serializer write each derived element. With no records, an empty
        // array is written.
        var serializer = new XmlSerializer(typeof(CMIOB_BaseOb[]), records.Keys.ToArray());
        // Overwrites the file on each call. The records lock is held for the whole write, so no
        // record is added or replaced while the file is written.
        using (var writer = new StreamWriter("MIOBs.xml"))
          serializer.Serialize(writer, records.Values.SelectMany(table => table.Values).ToArray());
      }
      this.Trace("records saved to MIOBs.xml");
    }

    public CMIOB_IPMac GetOrCreateCMIOB_IPMac(MACAddress MacAddress, MACAddress MACAddressNBUnitID)
    {
      // On a miss, this fresh probe object itself is stored and returned. On a hit, the stored
      // record is returned and the probe is dropped.
      return GetOrCreate(new CMIOB_IPMac { MacAddress = MacAddress, MACAddressNBUnitID = MACAddressNBUnitID });
    }

    public CMIOB_IPMac FindCMIOB_IPMac(MACAddress MacAddress, MACAddress MACAddressNBUnitID)
    {
      // The probe is never stored, but the lookup still creates the table for its type.
      return Find(new CMIOB_IPMac { MacAddress = MacAddress, MACAddressNBUnitID = MACAddressNBUnitID });
    }

    public CMIOB_IPMac[] GetCMIOB_IPMacList()
    {
      return All<CMIOB_IPMac>();
    }

    /// <summary>
    /// The IPMac records with this IP, or null when there is none.
    /// </summary>
    public CMIOB_IPMac[] FindCMIOB_IPMac4IP(string Ip)
    {
      // Linear scan over a snapshot of the IPMac table, comparing IP text exactly.
      var found = All<CMIOB_IPMac>().Where(ipMac => ipMac.IP == Ip).ToArray();
      // No match gives null, not an empty array, so callers test for null.
      return found.Length == 0 ? null : found;
    }

    public CMIOB_Adapter GetOrCreateCMIOB_Adapter(string DeviceID)
    {
      return GetOrCreate(new CMIOB_Adapter { DeviceID = DeviceID });
    }

    public CMIOB_Adapter FindCMIOB_Adapter(string DeviceID)
    {
      return Find(new CMIOB_Adapter { DeviceID = DeviceID });
    }

    public CMIOB_Adapter FindCMIOB_Adapter2Guid(Guid Guid)
    {
      // Gives the first match in the table's enumeration order, or null when no adapter has this
      // Guid.
      return All<CMIOB_Adapter>().FirstOrDefault(adapter => adapter.Guid == Guid);
    }

    public CMIOB_Adapter[] GetCMIOB_AdapterList()
    {
      return All<CMIOB_Adapter>();
    }

    public CMIOB_ComputerExtended GetOrCreateCMIOB_ComputerExtended(Guid Guid)
    {
      return GetOrCreate(new CMIOB_ComputerExtended { Guid = Guid });
    }

    public CMIOB_ComputerExtended FindCMIOB_ComputerExtended(Guid Guid)
    {
      return Find(new CMIOB_ComputerExtended { Guid = Guid });
    }

    public CMIOB_ComputerExtended[] GetCMIOB_ComputerExtendedList()
    {
      return All<CMIOB_ComputerExtended>();
    }

    public CMIOB_TR64Router GetOrCreateCMIOB_TR64Router(string Serialnumber)
    {
      return GetOrCreate(new CMIOB_TR64Router { Serialnumber = Serialnumber });
    }

    public CMIOB_TR64Router FindCMIOB_TR64Router(string Serialnumber)
    {
      return Find(new CMIOB_TR64Router { Serialnumber = Serialnumber });
    }

    public CMIOB_TR64Router[] GetCMIOB_TR64RouterList()
    {
      return All<CMIOB_TR64Router>();
    }

    public CMIOB_Connection GetOrCreateCMIOB_Connection(ConnectionType eConnectionType, string SerialnumberOrBSSIDOrMACOrGuid)
    {
      // NewConnection places the second key in the field that KeyOf reads for this connection
      // type, so the probe's key matches the key of a stored connection.
      return GetOrCreate(NewConnection(eConnectionType, SerialnumberOrBSSIDOrMACOrGuid));
    }

    public CMIOB_Connection FindCMIOB_Connection(ConnectionType eConnectionType, string SerialnumberOrBSSIDOrMACOrGuid)
    {
      return Find(NewConnection(eConnectionType, SerialnumberOrBSSIDOrMACOrGuid));
    }

    public CMIOB_Connection[] GetCMIOB_ConnectionList()
    {
      return All<CMIOB_Connection>();
    }

    public CMIOB_RASEntry GetOrCreateCMIOB_RASEntry(Guid Guid)
    {
      return GetOrCreate(new CMIOB_RASEntry { Guid = Guid });
    }

    public CMIOB_RASEntry FindCMIOB_RASEntry(Guid Guid)
    {
      return Find(new CMIOB_RASEntry { Guid = Guid });
    }

    public CMIOB_RASEntry[] GetCMIOB_RASEntryList()
    {
      return All<CMIOB_RASEntry>();
    }

    public CMIOB_WLanBssid GetOrCreateCMIOB_WLanBssid(MACAddress Bssid, string AdapterDeviceID)
    {
      return GetOrCreate(new CMIOB_WLanBssid { Bssid = Bssid, DeviceID = AdapterDeviceID });
    }

    public CMIOB_WLanBssid FindCMIOB_WLanBssid(MACAddress Bssid, string AdapterDeviceID)
    {
      return Find(new CMIOB_WLanBssid { Bssid = Bssid, DeviceID = AdapterDeviceID });
    }

    public CMIOB_WLanBssid[] GetCMIOB_WLanBssidList()
    {
      return All<CMIOB_WLanBssid>();
    }

    public CMIOB_WLanProfile GetOrCreateCMIOB_WLanProfile(string ProfileName, string AdapterDeviceID)
    {
      return GetOrCreate(new CMIOB_WLanProfile { Name = ProfileName, DeviceID = AdapterDeviceID });
    }

    public CMIOB_WLanProfile FindCMIOB_WLanProfile(string ProfileName, string AdapterDeviceID)
    {
      return Find(new CMIOB_WLanProfile { Name = ProfileName, DeviceID = AdapterDeviceID });
    }

    public CMIOB_WLanProfile[] GetCMIOB_WLanProfileList()
    {
      return All<CMIOB_WLanProfile>();
    }

    public CMIOB_UPnPDevice GetOrCreateCMIOB_UPnPDevice(string UDN)
    {
      return GetOrCreate(new CMIOB_UPnPDevice { UDN = UDN });
    }

    public CMIOB_UPnPDevice FindCMIOB_UPnPDevice(string UDN)
    {
      return Find(new CMIOB_UPnPDevice { UDN = UDN });
    }

    public CMIOB_UPnPDevice[] GetCMIOB_UPnPDeviceList()
    {
      return All<CMIOB_UPnPDevice>();
    }

    public CMIOB_MedienCenter GetOrCreateCMIOB_MedienCenter(string userName)
    {
      return GetOrCreate(new CMIOB_MedienCenter { userName = userName });
    }

    public CMIOB_MedienCenter FindCMIOB_MedienCenter(string userName)
    {
      return Find(new CMIOB_MedienCenter { userName = userName });
    }

    public CMIOB_MedienCenter[] GetCMIOB_MedienCenterList()
    {
      return All<CMIOB_MedienCenter>();
    }

    public void InfoCMIOB_AdapterChange(CMIOB_Adapter data)
    {
      // Keep stores under the key the record has now, replacing any record with that key. If the
      // key fields changed after fetching, the record is added under the new key, and the entry
      // under the old key remains. For example, an adapter fetched as "a" and changed to "b" ends
      // up under both "a_" and "b_".
      Keep(data);
    }

    public void InfoCMIOB_IPMacChange(CMIOB_IPMac data)
    {
      Keep(data);
    }

    public void InfoCMIOB_ComputerExtendedChange(CMIOB_ComputerExtended data)
    {
      Keep(data);
    }

    public void InfoCMIOB_TR64RouterChange(CMIOB_TR64Router data)
    {
      Keep(data);
    }

    public void InfoCMIOB_ConnectionChange(CMIOB_Connection data)
    {
      Keep(data);
    }

    public void InfoCMIOB_RASEntryChange(CMIOB_RASEntry data)
    {
      Keep(data);
    }

    public void InfoCMIOB_WLanBssidChange(CMIOB_WLanBssid data)
    {
      Keep(data);
    }

    public void InfoCMIOB_WLanProfileChange(CMIOB_WLanProfile data)
    {
      Keep(data);
    }

    public void InfoCMIOB_UPnPDeviceChange(CMIOB_UPnPDevice data)
    {
      Keep(data);
    }

    public void InfoCMIOB_MedienCenterChange(CMIOB_MedienCenter data)
    {
      Keep(data);
    }

    /// <summary>
    /// The second key of a connection goes into the property that DBCMIOBWorker.GetCMIOBKey reads
    /// for its connection type.
    /// </summary>
    private static CMIOB_Connection NewConnection(ConnectionType type, string key2)
    {
      var connection = new CMIOB_Connection { eConnectionType = type };
      // RasEntry goes to RASGuidEntry_Key and WirelessIPProtocoll to WLANBSSID_Key; every other
      // connection type uses RtrSerialnumber_Key.
      if (type == ConnectionType.ConType_RasEntry)
        connection.RASGuidEntry_Key = key2;
      else if (type == ConnectionType.ConType_WirelessIPProtocoll)
        connection.WLANBSSID_Key = key2;
      else
        connection.RtrSerialnumber_Key = key2;
      return connection;
    }

    private static string KeyOf(CMIOB_BaseOb record)
    {
      // Dispatches on the runtime type. A type not listed here, such as the base record class
      // itself, throws ArgumentException.
      switch (record)
      {
        case CMIOB_Adapter adapter:
          // Single-key records get an empty second part: DeviceID "adapter-1" gives the key
          // "adapter-1_".
          return Key(adapter.DeviceID, null);
        case CMIOB_IPMac ipMac:
          return Key(ipMac.MacAddress, ipMac.MACAddressNBUnitID);
        case CMIOB_ComputerExtended computer:
          return Key(computer.Guid, null);
        case CMIOB_TR64Router router:
          return Key(router.Serialnumber, null);
        case CMIOB_Connection connection:
          // A connection key starts with the enum name, for example "ConType_RasEntry_" followed
          // by the RAS key.
          if (connection.eConnectionType == ConnectionType.ConType_RasEntry)
            return Key(connection.eConnectionType, connection.RASGuidEntry_Key);
          if (connection.eConnectionType == ConnectionType.ConType_WirelessIPProtocoll)
            return Key(connection.eConnectionType, connection.WLANBSSID_Key);
          return Key(connection.eConnectionType, connection.RtrSerialnumber_Key);
        case CMIOB_RASEntry rasEntry:
          return Key(rasEntry.Guid, null);
        case CMIOB_WLanBssid bssid:
          return Key(bssid.Bssid, bssid.DeviceID);
        case CMIOB_WLanProfile profile:
          return Key(profile.Name, profile.DeviceID);
        case CMIOB_UPnPDevice device:
          return Key(device.UDN, null);
        case CMIOB_MedienCenter medienCenter:
          return Key(medienCenter.userName, null);
        default:
          throw new ArgumentException("not a record: " + record);
      }
    }

    private static string Key(object key1, object key2)
    {
      // string.Format writes null as empty text, which is why one-key records end with "_".
      return string.Format("{0}_{1}", key1, key2);
    }

    /// <summary>
    /// Takes no lock itself, so every caller must hold the records lock. It adds an empty table for
    /// the type on first use.
    /// </summary>
    private static Dictionary<string, CMIOB_BaseOb> Table<T>() where T : CMIOB_BaseOb
    {
      Dictionary<string, CMIOB_BaseOb> table;
      if (!records.TryGetValue(typeof(T), out table))
        records.Add(typeof(T), table = new Dictionary<string, CMIOB_BaseOb>());
      return table;
    }

    private static T GetOrCreate<T>(T created) where T : CMIOB_BaseOb
    {
      lock (records)
      {
        var table = Table<T>();
        var key = KeyOf(created);
        CMIOB_BaseOb record;
        // The lookup and the add run under one lock, so two threads asking for the same new key
        // get the same single record.
        if (!table.TryGetValue(key, out record))
          table.Add(key, record = created);
        return (T) record;
      }
    }

    private static T Find<T>(T probe) where T : CMIOB_BaseOb
    {
      lock (records)
      {
        CMIOB_BaseOb record;
        // The TryGetValue result is ignored, because record is null on a miss and the cast passes
        // that null on.
        Table<T>().TryGetValue(KeyOf(probe), out record);
        return (T) record;
      }
    }

    private static T[] All<T>() where T : CMIOB_BaseOb
    {
      lock (records)
        return Table<T>().Values.Cast<T>().ToArray();
    }

    private static void Keep<T>(T record) where T : CMIOB_BaseOb
    {
      lock (records)
        Table<T>()[KeyOf(record)] = record;
    }

    private void Trace(string text)
    {
      // Before StartManagMIOBs the label is null, and the trace then shows empty parentheses.
      MTraceBase.Trace("MiobManagerProxy (" + this.label + "): " + text);
    }
  }
}
