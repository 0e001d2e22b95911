/*
 * Tests DBCMIOBWorker, the in-memory store for ten record types. It is used both through
 * IManagMIOBDatabase (get-or-create, find, list, statistics, save, clean up) and through the TA_
 * methods, which hand a record to a callback by ref. Those methods keep a swapped record only when
 * the callback returns true, and an iterate callback sets toContinue to go on. A second worker
 * sees the records of the first, so the store is shared, and the constructor's CleanUp keeps each
 * fact from seeing records left by another. The last two facts build adapter and IP/MAC records
 * and check AgtHelper.FindActiveGatewayMac against them.
 */
using System;
using System.IO;
using System.Linq;
using Fendavel.MInfraIS2.Info;
using Fendavel.MInfraIS2Transactions;
using Fendavel.MSystemHlp.Container;
using Xunit;

namespace MInfraIS2Agents.Tests
{
    public class DBCMIOBWorkerTests : IDisposable
    {
        /// <summary>
        /// Label passed to every TA_ call; after SetLabel it shows up in traces as "worker: test,
        /// ...".
        /// </summary>
        private const string Label = "test";
        /// <summary>
        /// Two distinct MAC values used as record keys; IPMac records are keyed by a pair of them.
        /// </summary>
        private static readonly MACAddress Mac = new MACAddress("00-11-22-33-44-55");
        private static readonly MACAddress NoUnit = new MACAddress("00-00-00-00-00-00");
        /// <summary>
        /// Fixed Guid key shared by the ComputerExtended, RASEntry, Connection and adapter-Guid
        /// lookups.
        /// </summary>
        private static readonly Guid Id = new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff");
        private readonly DBCMIOBWorker worker = new DBCMIOBWorker();
        /// <summary>
        /// The same object as worker, seen through the database interface.
        /// </summary>
        private readonly IManagMIOBDatabase db;

        /// <summary>
        /// Starting comes before CleanUp, and CleanUp removes records that earlier facts left in
        /// the shared store.
        /// </summary>
        public DBCMIOBWorkerTests()
        {
            this.db = this.worker;
            this.worker.StartManagMIOBs("worker test");
            this.db.CleanUp();
        }

        /// <summary>
        /// The first fact already stops the worker itself, so in that case this call runs on a
        /// stopped worker.
        /// </summary>
        public void Dispose()
        {
            this.worker.StopManagMIOBs();
        }

        /// <summary>
        /// For one record type: get-or-create twice gives the same instance, so a key is never
        /// stored twice. Find by key returns that instance, and the list holds exactly that record.
        /// </summary>
        private static void AssertStored<T>(Func<T> getOrCreate, Func<T> find, Func<T[]> list) where T : CMIOB_BaseOb
        {
            T record = getOrCreate();
            Assert.NotNull(record);
            Assert.Same(record, getOrCreate());
            Assert.Same(record, find());
            Assert.Equal(new[] { record }, list());
        }

        [Fact]
        public void RecordStoreServesTheTenTypesToEveryWorker()
        {
            Assert.True(this.worker.IsInited());
            Assert.Equal(ManagerState.RUNNING, this.db.GetState());
            this.worker.SetLabel("worker: ");

            // One line per record type; keys range from a device ID, a MAC pair and a Guid to a
            // connection type plus serial and a name plus device.
            AssertStored(() => this.db.GetOrCreateCMIOB_Adapter("dev1"), () => this.db.FindCMIOB_Adapter("dev1"), this.db.GetCMIOB_AdapterList);
            // Find is given a new MACAddress with the same text, so the lookup depends on
            // MACAddress comparing by its Address text, not by reference.
            AssertStored(() => this.db.GetOrCreateCMIOB_IPMac(Mac, NoUnit), () => this.db.FindCMIOB_IPMac(new MACAddress(Mac.Address), NoUnit), this.db.GetCMIOB_IPMacList);
            AssertStored(() => this.db.GetOrCreateCMIOB_ComputerExtended(Id), () => this.db.FindCMIOB_ComputerExtended(Id), this.db.GetCMIOB_ComputerExtendedList);
            AssertStored(() => this.db.GetOrCreateCMIOB_TR64Router("SN1"), () => this.db.FindCMIOB_TR64Router("SN1"), this.db.GetCMIOB_TR64RouterList);
            AssertStored(() => this.db.GetOrCreateCMIOB_Connection(ConnectionType.ConType_USBModem, "SN2"), () => this.db.FindCMIOB_Connection(ConnectionType.ConType_USBModem, "SN2"), this.db.GetCMIOB_ConnectionList);
            AssertStored(() => this.db.GetOrCreateCMIOB_RASEntry(Id), () => this.db.FindCMIOB_RASEntry(Id), this.db.GetCMIOB_RASEntryList);
            AssertStored(() => this.db.GetOrCreateCMIOB_WLanBssid(Mac, "dev1"), () => this.db.FindCMIOB_WLanBssid(Mac, "dev1"), this.db.GetCMIOB_WLanBssidList);
            AssertStored(() => this.db.GetOrCreateCMIOB_WLanProfile("home", "dev1"), () => this.db.FindCMIOB_WLanProfile("home", "dev1"), this.db.GetCMIOB_WLanProfileList);
            AssertStored(() => this.db.GetOrCreateCMIOB_UPnPDevice("uuid:1"), () => this.db.FindCMIOB_UPnPDevice("uuid:1"), this.db.GetCMIOB_UPnPDeviceList);
            AssertStored(() => this.db.GetOrCreateCMIOB_MedienCenter("alice"), () => this.db.FindCMIOB_MedienCenter("alice"), this.db.GetCMIOB_MedienCenterList);

            // Unknown keys give null; the Connection key includes its type, so the same serial
            // under another type is not found.
            Assert.Null(this.db.FindCMIOB_Adapter("dev2"));
            Assert.Null(this.db.FindCMIOB_Connection(ConnectionType.ConType_TR064Fritzbox, "SN2"));
            // Records come back by reference, so setting Guid on the found adapter is enough for
            // FindCMIOB_Adapter2Guid to locate it by that Guid.
            this.db.FindCMIOB_Adapter("dev1").Guid = Id;
            Assert.Equal("dev1", this.db.FindCMIOB_Adapter2Guid(Id).DeviceID);
            Assert.Null(this.db.FindCMIOB_Adapter2Guid(Guid.Empty));
            // The IP lookup returns a collection when one record matches and null, not an empty
            // collection, when none does.
            this.db.FindCMIOB_IPMac(Mac, NoUnit).IP = "10.0.0.1";
            Assert.Single(this.db.FindCMIOB_IPMac4IP("10.0.0.1"));
            Assert.Null(this.db.FindCMIOB_IPMac4IP("10.0.0.2"));

            // A fresh, never-started worker still finds the record stored through the first one,
            // yet its GetAlive reports STOPPED.
            IManagMIOBDatabase second = new DBCMIOBWorker();
            Assert.NotNull(second.FindCMIOB_UPnPDevice("uuid:1"));
            Assert.Equal(ManagerState.STOPPED, second.GetAlive(true));
            // Statistics give a count per record type.
            Assert.Contains("CMIOB_MedienCenter: 1", this.worker.GetStatistics());

            // SaveAllCMIOBs writes MIOBs.xml in the working directory; deleting it first makes
            // sure the text read back was just written. The MACAddress key appears as its Address
            // element.
            File.Delete("MIOBs.xml");
            this.db.SaveAllCMIOBs();
            string saved = File.ReadAllText("MIOBs.xml");
            Assert.Contains("<DeviceID>dev1</DeviceID>", saved);
            Assert.Contains("<Address>00-11-22-33-44-55</Address>", saved);

            using (var trace = new TraceCapture())
            {
                // A key with no match traces "no result" with the SetLabel prefix, the Label and
                // the key.
                this.worker.TA_IPMac4IPIterateListWriteData("10.0.0.9", Label, (ref CMIOB_IPMac obj, out bool toContinue) => toContinue = true);
                this.db.CleanUp();
                // CleanUp traces its own line, with the name given to StartManagMIOBs, after the
                // iteration's line.
                Assert.Equal(new[] { "worker: test, IPMac4IPIterateList, key(10.0.0.9) no result", "MiobManagerProxy (worker test): all records removed" }, trace.Messages);
            }
            Assert.Empty(this.db.GetCMIOB_AdapterList());
            // After stopping, IsInited is false and GetState reports STOPPED.
            this.worker.StopManagMIOBs();
            Assert.False(this.worker.IsInited());
            Assert.Equal(ManagerState.STOPPED, this.db.GetState());
        }

        /// <summary>
        /// The create callback keeps the record and returns true to report a change, and the find
        /// callback returns false. Both must see the same instance, which shows that create stored
        /// the record and find reaches it.
        /// </summary>
        private static void CreateThenFind<T>(Action<DBCMIOBWorker.RefCMIOBChanged<T>> create, Action<DBCMIOBWorker.RefCMIOBChanged<T>> find) where T : CMIOB_BaseOb
        {
            T created = null, found = null;
            create((ref T obj) => { created = obj; return true; });
            find((ref T obj) => { found = obj; return false; });
            Assert.NotNull(created);
            Assert.Same(created, found);
        }

        [Fact]
        public void CreateWriteDataStoresEachTypeAndFindWriteDataReachesIt()
        {
            CreateThenFind<CMIOB_Adapter>(p => this.worker.TA_AdapterCreateWriteData("dev1", Label, p), p => this.worker.TA_AdapterFindWriteData("dev1", Label, p));
            CreateThenFind<CMIOB_IPMac>(p => this.worker.TA_IPMacCreateWriteData(Mac, NoUnit, Label, p), p => this.worker.TA_IPMacFindWriteData(Mac, NoUnit, Label, p));
            CreateThenFind<CMIOB_ComputerExtended>(p => this.worker.TA_ComputerExtendedCreateWriteData(Id, Label, p), p => this.worker.TA_ComputerExtendedFindWriteData(Id, Label, p));
            CreateThenFind<CMIOB_TR64Router>(p => this.worker.TA_TR64RouterCreateWriteData("SN1", Label, p), p => this.worker.TA_TR64RouterFindWriteData("SN1", Label, p));
            // A Connection of the RasEntry type keyed by the Guid's text.
            CreateThenFind<CMIOB_Connection>(p => this.worker.TA_ConnectionCreateWriteData(ConnectionType.ConType_RasEntry, Id.ToString(), Label, p), p => this.worker.TA_ConnectionFindWriteData(ConnectionType.ConType_RasEntry, Id.ToString(), Label, p));
            CreateThenFind<CMIOB_WLanBssid>(p => this.worker.TA_WLanBssidCreateWriteData(Mac, "dev1", Label, p), p => this.worker.TA_WLanBssidFindWriteData(Mac, "dev1", Label, p));
            CreateThenFind<CMIOB_WLanProfile>(p => this.worker.TA_WLanProfileCreateWriteData("home", "dev1", Label, p), p => this.worker.TA_WLanProfileFindWriteData("home", "dev1", Label, p));
            CreateThenFind<CMIOB_UPnPDevice>(p => this.worker.TA_UPnPDeviceCreateWriteData("uuid:1", Label, p), p => this.worker.TA_UPnPDeviceFindWriteData("uuid:1", Label, p));
            CreateThenFind<CMIOB_MedienCenter>(p => this.worker.TA_MedienCenterCreateWriteData("alice", Label, p), p => this.worker.TA_MedienCenterFindWriteData("alice", Label, p));

            bool isNew;
            // RASEntry create also reports through isNew whether the key was new.
            CreateThenFind<CMIOB_RASEntry>(p => this.worker.TA_RASEntryCreateWriteData(Id, out isNew, Label, p), p => this.worker.TA_RASEntryFindWriteData(Id, Label, p));
            // The record for Id was made just above, so this create reports false; the callback
            // returns false and changes nothing.
            this.worker.TA_RASEntryCreateWriteData(Id, out isNew, Label, (ref CMIOB_RASEntry obj) => false);
            Assert.False(isNew);
            // A Guid with no stored record yields isNew true.
            this.worker.TA_RASEntryCreateWriteData(Guid.Empty, out isNew, Label, (ref CMIOB_RASEntry obj) => false);
            Assert.True(isNew);
        }

        [Fact]
        public void FindWriteDataOfAMissingRecordThrowsWithoutCallingBack()
        {
            // A find on a missing key throws before the callback runs, with the key in the
            // message, and does not create the record.
            bool called = false;
            var e = Assert.Throws<DBCMIOBRecordNotFoundException>(() => this.worker.TA_TR64RouterFindWriteData("SN9", Label, (ref CMIOB_TR64Router obj) => called = true));
            Assert.Contains("SN9", e.Message);
            Assert.False(called);
            Assert.Null(this.db.FindCMIOB_TR64Router("SN9"));
        }

        [Fact]
        public void ARecordPutInPlaceThroughRefIsKeptOnlyWhenTheCallbackReportsTheChange()
        {
            // Two replacement records with the same key. Assigning a new object to the ref
            // parameter swaps the stored record only when the callback returns true: the first
            // returns false and the store keeps its own record, the second returns true and the
            // replacement is stored.
            var unreported = new CMIOB_UPnPDevice { UDN = "uuid:1" };
            var reported = new CMIOB_UPnPDevice { UDN = "uuid:1" };
            this.worker.TA_UPnPDeviceCreateWriteData("uuid:1", Label, (ref CMIOB_UPnPDevice obj) => { obj = unreported; return false; });
            Assert.NotSame(unreported, this.db.FindCMIOB_UPnPDevice("uuid:1"));

            this.worker.TA_UPnPDeviceFindWriteData("uuid:1", Label, (ref CMIOB_UPnPDevice obj) => { obj = reported; return true; });
            Assert.Same(reported, this.db.FindCMIOB_UPnPDevice("uuid:1"));
        }

        /// <summary>
        /// Records one entry per visited record and sets toContinue to false once stopAfter records
        /// were seen, which ends the iteration; returning false reports no change.
        /// </summary>
        private static string[] Walk<T>(Action<DBCMIOBWorker.RefCMIOBListChanged<T>> iterate, int stopAfter = int.MaxValue) where T : CMIOB_BaseOb
        {
            var visited = new System.Collections.Generic.List<string>();
            iterate((ref T obj, out bool toContinue) =>
            {
                visited.Add(obj.GetType().Name);
                toContinue = visited.Count < stopAfter;
                return false;
            });
            return visited.ToArray();
        }

        [Fact]
        public void IterateListWriteDataVisitsEveryRecordOfEachTypeUntilToldToStop()
        {
            // Two adapters and two IPMac records that share one IP, with one record of each other
            // type, so walks count 2 where two exist and 1 elsewhere.
            this.db.GetOrCreateCMIOB_Adapter("dev1");
            this.db.GetOrCreateCMIOB_Adapter("dev2");
            this.db.GetOrCreateCMIOB_IPMac(Mac, NoUnit).IP = "10.0.0.1";
            // The key pair differs from the one above, so this is a second record rather than the
            // same one again.
            this.db.GetOrCreateCMIOB_IPMac(NoUnit, NoUnit).IP = "10.0.0.1";
            this.db.GetOrCreateCMIOB_ComputerExtended(Id);
            this.db.GetOrCreateCMIOB_TR64Router("SN1");
            this.db.GetOrCreateCMIOB_Connection(ConnectionType.ConType_WirelessIPProtocoll, Mac.Address);
            this.db.GetOrCreateCMIOB_RASEntry(Id);
            this.db.GetOrCreateCMIOB_WLanBssid(Mac, "dev1");
            this.db.GetOrCreateCMIOB_WLanProfile("home", "dev1");
            this.db.GetOrCreateCMIOB_UPnPDevice("uuid:1");
            this.db.GetOrCreateCMIOB_MedienCenter("alice");

            Assert.Equal(2, Walk<CMIOB_Adapter>(p => this.worker.TA_AdapterIterateListWriteData(Label, p)).Length);
            // With stopAfter 1 the walk ends after the first record.
            Assert.Single(Walk<CMIOB_Adapter>(p => this.worker.TA_AdapterIterateListWriteData(Label, p), 1));
            Assert.Equal(2, Walk<CMIOB_IPMac>(p => this.worker.TA_IPMacIterateListWriteData(Label, p)).Length);
            Assert.Equal(2, Walk<CMIOB_IPMac>(p => this.worker.TA_IPMac4IPIterateListWriteData("10.0.0.1", Label, p)).Length);
            Assert.Single(Walk<CMIOB_IPMac>(p => this.worker.TA_IPMac4IPIterateListWriteData("10.0.0.1", Label, p), 1));
            Assert.Empty(Walk<CMIOB_IPMac>(p => this.worker.TA_IPMac4IPIterateListWriteData("10.0.0.2", Label, p)));
            Assert.Single(Walk<CMIOB_ComputerExtended>(p => this.worker.TA_ComputerExtendedIterateListWriteData(Label, p)));
            Assert.Single(Walk<CMIOB_TR64Router>(p => this.worker.TA_TR64RouterIterateListWriteData(Label, p)));
            Assert.Single(Walk<CMIOB_Connection>(p => this.worker.TA_ConnectionIterateListWriteData(Label, p)));
            Assert.Single(Walk<CMIOB_RASEntry>(p => this.worker.TA_RASEntryIterateListWriteData(Label, p)));
            Assert.Single(Walk<CMIOB_WLanBssid>(p => this.worker.TA_WLanBssidIterateListWriteData(Label, p)));
            Assert.Single(Walk<CMIOB_WLanProfile>(p => this.worker.TA_WLanProfileIterateListWriteData(Label, p)));
            Assert.Single(Walk<CMIOB_UPnPDevice>(p => this.worker.TA_UPnPDeviceIterateListWriteData(Label, p)));
            Assert.Single(Walk<CMIOB_MedienCenter>(p => this.worker.TA_MedienCenterIterateListWriteData(Label, p)));

            var replacement = new CMIOB_TR64Router { Serialnumber = "SN1" };
            // Replacing the record during an iteration and returning true keeps the replacement in
            // the store.
            this.worker.TA_TR64RouterIterateListWriteData(Label, (ref CMIOB_TR64Router obj, out bool toContinue) => { obj = replacement; toContinue = true; return true; });
            Assert.Same(replacement, this.db.FindCMIOB_TR64Router("SN1"));
        }

        [Fact]
        public void IterateListWriteDataRejectsARecordWithoutItsKey()
        {
            // A MedienCenter record stored with a null key makes the iteration throw
            // ArgumentException before any callback runs.
            this.db.GetOrCreateCMIOB_MedienCenter(null);
            bool called = false;
            Assert.Throws<ArgumentException>(() => this.worker.TA_MedienCenterIterateListWriteData(Label, (ref CMIOB_MedienCenter obj, out bool toContinue) => { toContinue = true; return called = true; }));
            Assert.False(called);
        }

        private void StoreGateway(string ip, Action<CMIOB_IPMac> change)
        {
            this.worker.TA_AdapterCreateWriteData("dev1", Label, (ref CMIOB_Adapter obj) => { obj.DefaultIPGatewayIPv4 = new[] { ip }; return true; });
            this.worker.TA_IPMacCreateWriteData(Mac, NoUnit, Label, (ref CMIOB_IPMac obj) =>
            {
                obj.IP = "10.0.0.1";
                obj.Visibility = CMIOB_VisibilityBaseOb.VisibilityType.VISIBLE;
                obj.isSignaled = true;
                // Clearing first keeps a single adapter reference when the record already exists
                // from an earlier call.
                obj.Adapter_RefList.Clear();
                obj.Adapter_RefList.Add(new Adapter_Ref { DeviceID = "dev1", IPMacVisibilityOnAdapter = CMIOB_VisibilityBaseOb.VisibilityType.VISIBLE });
                change(obj);
                return true;
            });
        }

        [Fact]
        public void FindActiveGatewayMacGivesTheMacOfTheAdaptersVisibleSignaledGateway()
        {
            // Every rule holds, so the gateway's MAC text is returned and gatewayIP gets the
            // adapter's gateway address.
            this.StoreGateway("10.0.0.1", ipMac => { });
            string gatewayIP;
            Assert.Equal(Mac.Address, AgtHelper.FindActiveGatewayMac("dev1", this.worker, out gatewayIP));
            Assert.Equal("10.0.0.1", gatewayIP);
            Assert.Equal(Mac.Address, AgtHelper.FindActiveGatewayMac("dev1", this.worker));
        }

        [Fact]
        public void FindActiveGatewayMacSkipsEveryRecordThatFailsARule()
        {
            string gatewayIP;
            // With no adapter stored, both the result and gatewayIP are empty strings.
            Assert.Equal(string.Empty, AgtHelper.FindActiveGatewayMac("dev1", this.worker, out gatewayIP));
            Assert.Equal(string.Empty, gatewayIP);

            // The IPMac record is invisible, so no MAC is returned, but gatewayIP still holds the
            // adapter's gateway: the IP is filled in even when no IPMac record passes.
            this.StoreGateway("10.0.0.1", ipMac => ipMac.Visibility = CMIOB_VisibilityBaseOb.VisibilityType.INVISIBLE);
            Assert.Equal(string.Empty, AgtHelper.FindActiveGatewayMac("dev1", this.worker, out gatewayIP));
            Assert.Equal("10.0.0.1", gatewayIP);
            // Not signaled, then invisible on the adapter, then referring to another adapter: each
            // single broken rule yields an empty result.
            this.StoreGateway("10.0.0.1", ipMac => ipMac.isSignaled = false);
            Assert.Equal(string.Empty, AgtHelper.FindActiveGatewayMac("dev1", this.worker));
            this.StoreGateway("10.0.0.1", ipMac => ipMac.Adapter_RefList[0].IPMacVisibilityOnAdapter = CMIOB_VisibilityBaseOb.VisibilityType.INVISIBLE);
            Assert.Equal(string.Empty, AgtHelper.FindActiveGatewayMac("dev1", this.worker));
            this.StoreGateway("10.0.0.1", ipMac => ipMac.Adapter_RefList[0].DeviceID = "dev2");
            Assert.Equal(string.Empty, AgtHelper.FindActiveGatewayMac("dev1", this.worker));
            // A null gateway entry on the adapter yields empty strings for both the MAC and
            // gatewayIP.
            this.StoreGateway(null, ipMac => { });
            Assert.Equal(string.Empty, AgtHelper.FindActiveGatewayMac("dev1", this.worker, out gatewayIP));
            Assert.Equal(string.Empty, gatewayIP);
        }
    }
}
