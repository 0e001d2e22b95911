/*
 * Stand-in for the Fendavel.MInfraIS2.Info library: the record classes, their enums and the two
 * record-store interfaces, with only the members the agents and MiobManagerProxy use. Records are
 * plain public classes so that XmlSerializer can write them.
 */
using System;
using System.Collections.Generic;
using Fendavel.MSystemHlp.Container;

namespace Fendavel.MInfraIS2.Info
{
    public enum CMIOBObjectType
    {
        CMIOBType_none, CMIOBType_Adapter, CMIOBType_IPMac, CMIOBType_ComputerExtended, CMIOBType_TR64Router,
        CMIOBType_Connection, CMIOBType_RASEntry, CMIOBType_WLanBssid, CMIOBType_WLanProfile, CMIOBType_UPnPDevice,
        CMIOBType_MedienCenter
    }

    public enum ConnectionType
    {
        ConType_RasEntry, ConType_TR064Fritzbox, ConType_WirelessIPProtocoll, ConType_MobileIPProtocoll, ConType_USBModem
    }

    public enum ManagerState { STOPPED, RUNNING }

    public class Footprint
    {
        public int[] Values;
    }

    public class CMIOB_BaseOb
    {
    }

    public class CMIOB_VisibilityBaseOb : CMIOB_BaseOb
    {
        public enum VisibilityType { INVISIBLE, VISIBLE }

        public VisibilityType Visibility;
    }

    public class CMIOB_Adapter : CMIOB_BaseOb
    {
        public string DeviceID;
        public string[] DefaultIPGatewayIPv4;
        public Guid Guid;
    }

    public class Adapter_Ref
    {
        public string DeviceID;
        public CMIOB_VisibilityBaseOb.VisibilityType IPMacVisibilityOnAdapter;
    }

    public class Adapter_RefCollection : List<Adapter_Ref>
    {
        public Adapter_Ref Find(string deviceId)
        {
            return this.Find(adapterRef => adapterRef.DeviceID == deviceId);
        }
    }

    public class CMIOB_IPMac : CMIOB_VisibilityBaseOb
    {
        public MACAddress MacAddress;
        public MACAddress MACAddressNBUnitID;
        public string IP;
        public bool isSignaled;
        public Adapter_RefCollection Adapter_RefList = new Adapter_RefCollection();
    }

    public class CMIOB_ComputerExtended : CMIOB_BaseOb
    {
        public Guid Guid;
    }

    public class CMIOB_TR64Router : CMIOB_BaseOb
    {
        public string Serialnumber;
    }

    public class CMIOB_Connection : CMIOB_BaseOb
    {
        public ConnectionType eConnectionType;
        public string RASGuidEntry_Key;
        public string RtrSerialnumber_Key;
        public string WLANBSSID_Key;
        public string WLANorRtrDeviceID;
    }

    public class CMIOB_RASEntry : CMIOB_BaseOb
    {
        public Guid Guid;
    }

    public class CMIOB_WLanBssid : CMIOB_BaseOb
    {
        public MACAddress Bssid;
        public string DeviceID;
    }

    public class CMIOB_WLanProfile : CMIOB_BaseOb
    {
        public string Name;
        public string DeviceID;
    }

    public class CMIOB_UPnPDevice : CMIOB_BaseOb
    {
        public string UDN;
    }

    public class CMIOB_MedienCenter : CMIOB_BaseOb
    {
        public string userName;
    }

    public interface IManagMIOBDatabase
    {
        void SaveAllCMIOBs();
        void CleanUp();
        ManagerState GetAlive(bool checkIt);
        ManagerState GetState();

        CMIOB_IPMac GetOrCreateCMIOB_IPMac(MACAddress MacAddress, MACAddress MACAddressNBUnitID);
        CMIOB_IPMac FindCMIOB_IPMac(MACAddress MacAddress, MACAddress MACAddressNBUnitID);
        CMIOB_IPMac[] GetCMIOB_IPMacList();
        CMIOB_IPMac[] FindCMIOB_IPMac4IP(string Ip);

        CMIOB_Adapter GetOrCreateCMIOB_Adapter(string DeviceID);
        CMIOB_Adapter FindCMIOB_Adapter(string DeviceID);
        CMIOB_Adapter FindCMIOB_Adapter2Guid(Guid Guid);
        CMIOB_Adapter[] GetCMIOB_AdapterList();

        CMIOB_ComputerExtended GetOrCreateCMIOB_ComputerExtended(Guid Guid);
        CMIOB_ComputerExtended FindCMIOB_ComputerExtended(Guid Guid);
        CMIOB_ComputerExtended[] GetCMIOB_ComputerExtendedList();

        CMIOB_TR64Router GetOrCreateCMIOB_TR64Router(string Serialnumber);
        CMIOB_TR64Router FindCMIOB_TR64Router(string Serialnumber);
        CMIOB_TR64Router[] GetCMIOB_TR64RouterList();

        CMIOB_Connection GetOrCreateCMIOB_Connection(ConnectionType eConnectionType, string SerialnumberOrBSSIDOrMACOrGuid);
        CMIOB_Connection FindCMIOB_Connection(ConnectionType eConnectionType, string SerialnumberOrBSSIDOrMACOrGuid);
        CMIOB_Connection[] GetCMIOB_ConnectionList();

        CMIOB_RASEntry GetOrCreateCMIOB_RASEntry(Guid Guid);
        CMIOB_RASEntry FindCMIOB_RASEntry(Guid Guid);
        CMIOB_RASEntry[] GetCMIOB_RASEntryList();

        CMIOB_WLanBssid GetOrCreateCMIOB_WLanBssid(MACAddress Bssid, string AdapterDeviceID);
        CMIOB_WLanBssid FindCMIOB_WLanBssid(MACAddress Bssid, string AdapterDeviceID);
        CMIOB_WLanBssid[] GetCMIOB_WLanBssidList();

        CMIOB_WLanProfile GetOrCreateCMIOB_WLanProfile(string ProfileName, string AdapterDeviceID);
        CMIOB_WLanProfile FindCMIOB_WLanProfile(string ProfileName, string AdapterDeviceID);
        CMIOB_WLanProfile[] GetCMIOB_WLanProfileList();

        CMIOB_UPnPDevice GetOrCreateCMIOB_UPnPDevice(string UDN);
        CMIOB_UPnPDevice FindCMIOB_UPnPDevice(string UDN);
        CMIOB_UPnPDevice[] GetCMIOB_UPnPDeviceList();

        CMIOB_MedienCenter GetOrCreateCMIOB_MedienCenter(string userName);
        CMIOB_MedienCenter FindCMIOB_MedienCenter(string userName);
        CMIOB_MedienCenter[] GetCMIOB_MedienCenterList();
    }

    public interface IManagMIOBSignals
    {
        void InfoCMIOB_AdapterChange(CMIOB_Adapter data);
        void InfoCMIOB_IPMacChange(CMIOB_IPMac data);
        void InfoCMIOB_ComputerExtendedChange(CMIOB_ComputerExtended data);
        void InfoCMIOB_TR64RouterChange(CMIOB_TR64Router data);
        void InfoCMIOB_ConnectionChange(CMIOB_Connection data);
        void InfoCMIOB_RASEntryChange(CMIOB_RASEntry data);
        void InfoCMIOB_WLanBssidChange(CMIOB_WLanBssid data);
        void InfoCMIOB_WLanProfileChange(CMIOB_WLanProfile data);
        void InfoCMIOB_UPnPDeviceChange(CMIOB_UPnPDevice data);
        void InfoCMIOB_MedienCenterChange(CMIOB_MedienCenter data);
    }
}
