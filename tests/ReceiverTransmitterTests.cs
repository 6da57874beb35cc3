/*
 * Tests receivers, transmitters, their bindings (ReceiversTransmitters) and virtual serials
 * through the controller on a fresh TempDatabase per test. The helpers build folders, receivers
 * and transmitter lists the way the dialogs do, and SaveReceiverTransmitterBindings is the main
 * entry: it stores new transmitters, reuses stored ones and writes one binding per transmitter and
 * receiver with the given keys. Later tests cover importing a receiver read from a module,
 * replacing a lost transmitter with RegularMove or RfidMove, and uniting two records of one unit.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draleria.TVSPro.DTO;
using Xunit;
using C = Draleria.TVSPro.Controller.Controller;
using RT = Draleria.TVSPro.DTO.ReceiversTransmitters;

namespace Draleria.TVSPro.Tests
{
    public class ReceiverTransmitterTests
    {
        static Folders Folder(int? parentId = null, int? objektId = null)
        {
            // Folders default to IsUseKey true here, which Receiver copies and New sets on each
            // transmitter.
            var folder = new Folders { Name = "F", ParentID = parentId, ObjektID = objektId, IsUseKey = true };
            C.CreateFolder(folder);
            return folder;
        }

        static Receivers Receiver(Folders folder, string name, bool rfid = false)
        {
            // IsUseKey follows the folder; rfid marks a reader.
            var receiver = new Receivers { Name = name, FolderID = folder.ID, IsRfid = rfid, IsUseKey = folder.IsUseKey };
            C.AddReceiver(receiver);
            return receiver;
        }

        // As DlgReceiverTransmitter builds them: new serials in the folder's FolderIdForTransmitters.
        static ObservableCollection<Transmitters> New(Folders folder, params int[] serials)
        {
            // ObjektID is FolderIdForTransmitters rather than folder.ID, so an address folder
            // files its transmitters under its property.
            return new ObservableCollection<Transmitters>(serials.Select(s => new Transmitters { SerialNo = s, Name = "", IsUseKey = true, ObjektID = folder.FolderIdForTransmitters }));
        }

        static RT Keys()
        {
            // Key 1 switches relay A on and key 2 relay B off, so tests can check both key
            // settings came through.
            return new RT { Key1Relais = RT.Relais.A, Key1OnOrOff = RT.OnOrOff.On, Key2Relais = RT.Relais.B, Key2OnOrOff = RT.OnOrOff.Off };
        }

        static Transmitters Saved(Transmitters t)
        {
            C.SaveTransmitter(t);
            return t;
        }

        [Fact]
        public void ReceiversAreAddedListedUpdatedAndDeleted()
        {
            using (new TempDatabase())
            {
                var folder = Folder();
                var other = Folder();
                var radio = Receiver(folder, "Tor");
                var reader = Receiver(folder, "Eingang", true);
                Receiver(other, "Garage");
                // Receivers of one folder come sorted by name; the receiver in the other folder
                // counts only in GetAllReceivers.
                Assert.Equal(new[] { "Eingang", "Tor" }, C.GetReceiverByFolderId(folder.ID).Select(r => r.Name));
                Assert.Equal(3, C.GetAllReceivers().Count);

                radio.Name = "Hoftor"; radio.NameRelais2 = "Licht"; radio.R2Function = Receivers.Function.Timer;
                radio.Relais2Duration = 30; radio.IsRelais3Disabled = true; radio.IsDisabled = true; radio.SpeicherModulId = 17;
                // Every changed field must come back, and IsRfid is still false.
                C.UpdateReceiver(radio);
                var found = C.FindReceiverById(radio.ID);
                Assert.Equal(new object[] { "Hoftor", "Licht", Receivers.Function.Timer, 30, true, true, 17, false },
                    new object[] { found.Name, found.NameRelais2, found.R2Function, found.Relais2Duration, found.IsRelais3Disabled, found.IsDisabled, found.SpeicherModulId, found.IsRfid });
                Assert.True(C.FindReceiverById(reader.ID).IsRfid);

                C.SaveReceiverTransmitterBindings(New(folder, 100), Keys(), radio);
                // Deleting the receiver removes its binding but keeps transmitter 100; deleting
                // the unknown ID 12345 does not throw, while updating the deleted receiver does.
                C.DeleteReceiver(radio.ID);
                C.DeleteReceiver(12345);
                Assert.Null(C.FindReceiverById(radio.ID));
                Assert.Empty(C.GetReceiverTransmitterBindingsByTransmitterId(C.FindTransmitterBySerialNo(100).ID));
                Assert.ThrowsAny<System.Exception>(() => C.UpdateReceiver(radio));
            }
        }

        [Fact]
        public void BindingsAreSavedWithTheirKeysAndReplacedOnEdit()
        {
            using (new TempDatabase())
            {
                var property = Folder();
                var receiver = Receiver(property, "Tor");
                var second = Receiver(property, "Garage");
                var serials = New(property, 300, 100);
                // One virtual serial is created at the minimum and fetched into the list; binding
                // it uses it up, so none are left available.
                serials.Add(C.FetchVirtualSerials(C.CreateVirtualSerialNumbers(C.VIRTUAL_SERIAL_MIN_VALUE, 1))[0]);
                C.SaveReceiverTransmitterBindings(serials, Keys(), receiver);
                // The dialog reuses stored serials (GetTransmittersInRange) and adds new ones.
                var more = New(property, 200);
                // Transmitter 100 is passed as the stored record from GetTransmittersInRange, so
                // it gains a second binding instead of a duplicate record.
                more.Add(C.GetTransmittersInRange(100, 100).Single());
                C.SaveReceiverTransmitterBindings(more, Keys(), second);

                // GetTransmittersByReceiverId is sorted by the test, while
                // GetTransmittersAndBindingsByReceiverId and GetTransmittersByFolderId are
                // compared as returned, ascending by serial.
                Assert.Equal(new int?[] { 100, 300, C.VIRTUAL_SERIAL_MIN_VALUE }, C.GetTransmittersByReceiverId(receiver.ID).Select(t => t.SerialNo).OrderBy(s => s));
                Assert.Equal(new int?[] { 100, 300, C.VIRTUAL_SERIAL_MIN_VALUE }, C.GetTransmittersAndBindingsByReceiverId(receiver.ID).Select(t => t.SerialNo));
                Assert.Equal(new int?[] { 100, 200, 300, C.VIRTUAL_SERIAL_MIN_VALUE }, C.GetTransmittersByFolderId(property.ID).Select(t => t.SerialNo));
                Assert.Equal(0, C.CountAvailableVirtualSerials());

                var t100 = C.FindTransmitterBySerialNo(100);
                var bindings = C.GetReceiverTransmitterBindingsByTransmitterId(t100.ID);
                Assert.Equal(2, bindings.Count);
                // Both bindings used Keys(), so bindings[0] shows relay B, Off on key 2.
                Assert.Equal(RT.Relais.B, bindings[0].Key2Relais);
                Assert.Equal(RT.OnOrOff.Off, bindings[0].Key2OnOrOff);
                Assert.Equal(property.ID, C.FindObjektIdForTransmitter(C.FindTransmitterBySerialNo(300).ID));
                // A transmitter ID with no record gives 0, not null or an exception.
                Assert.Equal(0, C.FindObjektIdForTransmitter(12345));

                // Edit: the selected transmitters are saved again with other keys.
                var edit = new ObservableCollection<Transmitters>(C.GetTransmittersByReceiverId(receiver.ID).Where(t => t.SerialNo == 100));
                edit[0].Name = "Haus";
                // Saving again replaces the whole binding: key 1 becomes D, and key 2, not given
                // this time, reads NotSet. The receiver's other two bindings stay, since the count
                // is still 3.
                C.SaveReceiverTransmitterBindings(edit, new RT { Key1Relais = RT.Relais.D, Key1OnOrOff = RT.OnOrOff.On }, receiver);
                var edited = C.GetReceiverTransmitterBindingsByTransmitterId(t100.ID).Single(b => b.ReceiverID == receiver.ID);
                Assert.Equal(RT.Relais.D, edited.Key1Relais);
                Assert.Equal(RT.Relais.NotSet, edited.Key2Relais);
                Assert.Equal("Haus", C.FindTransmitterBySerialNo(100).Name);
                Assert.Equal(3, C.GetTransmittersByReceiverId(receiver.ID).Count);

                // A reader: the radio transmitter 300 joined as transponder 300, and a new transponder.
                var reader = Receiver(property, "Leser", true);
                var joined = C.GetTransmittersInRange(300, 300).Single();
                // Setting SerialNoRfid on the stored radio record makes one record carry both
                // serials, so the reader binds the same transmitter 300 and the RFID lookup finds
                // SerialNo 300.
                joined.SerialNoRfid = 300;
                var transponders = new ObservableCollection<Transmitters> { joined, new Transmitters { SerialNoRfid = 400, Name = "", ObjektID = property.ID } };
                C.SaveReceiverTransmitterBindings(transponders, new RT { Key2Relais = RT.Relais.B }, reader);
                Assert.Equal(new int?[] { 300, 400 }, C.GetTransmittersByReceiverId(reader.ID).Select(t => t.SerialNoRfid).OrderBy(s => s));
                Assert.Equal(300, C.FindTransmitterByRfidSerialNo(300).SerialNo);
            }
        }

        // As DlgSyncReceiver.TranslatePmgtiReceiverToDbReceivers builds a receiver read from the module.
        static Receivers Module(Receivers local, params int[] serialAndLostIndex)
        {
            // The copied ID, folder and name tie it to the stored receiver; SpeicherModulId, the
            // relay 1 settings and key 1 as relay C, On carry the module's data. Arguments come in
            // pairs: (100, 1, 300, 2) means serial 100 with lost index 1 and 300 with lost index
            // 2.
            var receiver = new Receivers { ID = local.ID, FolderID = local.FolderID, Name = local.Name, SpeicherModulId = 9, IsRfid = false, R1Function = Receivers.Function.Toggle, Relais1Duration = 5 };
            for (int i = 0; i < serialAndLostIndex.Length; i += 2)
                receiver.ReceiversTransmitters.Add(new RT { Transmitters = new Transmitters { SerialNo = serialAndLostIndex[i], LostIndex = serialAndLostIndex[i + 1], IsUseKey = true }, Key1Relais = RT.Relais.C, Key1OnOrOff = RT.OnOrOff.On });
            return receiver;
        }

        [Fact]
        public void ImportFromTheModuleReplacesTheBindingsAndRaisesLostIndices()
        {
            using (new TempDatabase())
            {
                var folder = Folder();
                var receiver = Receiver(folder, "Tor");
                // NameRelais1 and IsUseKey are set locally so the import can be checked against
                // them.
                receiver.NameRelais1 = "Tür"; receiver.IsUseKey = false;
                C.UpdateReceiver(receiver);
                var stored = New(folder, 100, 200);
                stored[0].LostIndex = 3;
                C.SaveReceiverTransmitterBindings(stored, Keys(), receiver);

                C.SaveReceiverAndReceiverTransmitterBindings(Module(receiver, 100, 1, 300, 2));
                // Lost indices only rise: 100 goes 3, 1, 5 and ends at 5; 300 goes 2, 0 and stays
                // 2. Transmitter 200, missing from the module, loses its binding but remains
                // stored.
                C.SaveReceiverAndReceiverTransmitterBindings(Module(receiver, 100, 5, 300, 0));

                var found = C.FindReceiverById(receiver.ID);
                // Module fields (ID 9, relay 1 function and duration) replace the stored ones,
                // while NameRelais1, not set on the module receiver, keeps its local text.
                Assert.Equal(new object[] { 9, Receivers.Function.Toggle, 5, "Tür", false }, new object[] { found.SpeicherModulId, found.R1Function, found.Relais1Duration, found.NameRelais1, found.IsUseKey });
                var bound = C.GetTransmittersAndBindingsByReceiverId(receiver.ID);
                Assert.Equal(new int?[] { 100, 300 }, bound.Select(t => t.SerialNo));
                Assert.Equal(new int?[] { 5, 2 }, bound.Select(t => t.LostIndex));
                Assert.Equal(RT.Relais.C, bound[0].ReceiversTransmitters.Single().Key1Relais);
                Assert.Empty(C.GetReceiverTransmitterBindingsByTransmitterId(C.FindTransmitterBySerialNo(200).ID));
                // Importing 100 twice leaves one record with that serial.
                Assert.Single(C.GetTransmittersInRange(100, 300), t => t.SerialNo == 100);

                // A reader's transponder 100 joins the radio transmitter 100 (DlgSyncReceiver.TranslatePmgtiReaderToDbReceivers).
                var reader = Receiver(folder, "Leser", true);
                var read = new Receivers { ID = reader.ID, FolderID = folder.ID, Name = "Leser", IsRfid = true };
                // The reader's transponders carry only RFID serials; 100 matches the radio
                // transmitter 100 and joins that record, while 500 gets a new record without a
                // radio serial.
                foreach (int serial in new[] { 100, 500 })
                    read.ReceiversTransmitters.Add(new RT { Transmitters = new Transmitters { SerialNoRfid = serial, LostIndexRfid = 1 }, Key1Relais = RT.Relais.A, IsRfid = true });
                C.SaveReceiverAndReceiverTransmitterBindings(read);
                Assert.Equal(new int?[] { 100, 500 }, C.GetTransmittersByReceiverId(reader.ID).Select(t => t.SerialNoRfid));
                // The joined record now has two bindings, the radio receiver's and the reader's.
                Assert.Equal(2, C.GetTransmittersAndBindingsByReceiverId(reader.ID).Single(t => t.SerialNo == 100).ReceiversTransmitters.Count);
                Assert.Null(C.FindTransmitterByRfidSerialNo(500).SerialNo);
            }
        }

        // An address's receivers share the transmitters of its property (Folders.FolderIdForTransmitters).
        [Fact]
        public void TransmittersOfAnAddressAreFiledFoundAndMovedUnderItsProperty()
        {
            using (new TempDatabase())
            {
                var property = Folder();
                // The address folder has the property as both parent and ObjektID, so New(address,
                // ...) files its transmitters under the property, as the folder assertion below
                // shows.
                var address = Folder(property.ID, property.ID);
                var hoftor = Receiver(address, "Hoftor");
                var garage = Receiver(property, "Garage");
                C.SaveReceiverTransmitterBindings(New(address, 1002, 1003), Keys(), hoftor);
                // Keys edited on the address's receiver, then 1002 offered to the property's receiver.
                C.SaveReceiverTransmitterBindings(C.GetTransmittersByReceiverId(hoftor.ID), Keys(), hoftor);
                // GetTransmittersInRange supplies the stored record of 1002, so the property's
                // receiver binds the same transmitter.
                C.SaveReceiverTransmitterBindings(new ObservableCollection<Transmitters>(C.GetTransmittersInRange(1002, 1002)), Keys(), garage);
                C.SaveReceiverTransmitterBindings(New(property, 1004), Keys(), garage);

                // All three, including 1002 and 1003 created for the address's receiver, list
                // under the property.
                Assert.Equal(new int?[] { 1002, 1003, 1004 }, C.GetTransmittersByFolderId(property.ID).Select(t => t.SerialNo));
                Assert.Equal(property.ID, C.FindObjektIdForTransmitter(C.FindTransmitterBySerialNo(1003).ID));

                // Unit 1004 replaces the lost 1003 and keeps its binding to the address's receiver.
                C.RegularMove(1004, 1004, 1003, 1);
                // After the move the record answering to 1003 is bound only to the address's
                // receiver.
                Assert.Equal(new[] { hoftor.ID }, C.GetReceiverTransmitterBindingsByTransmitterId(C.FindTransmitterBySerialNo(1003).ID).Select(b => b.ReceiverID));

                // The module holds a free virtual serial and an unknown one: both are filed under the property.
                C.CreateVirtualSerialNumbers(C.VIRTUAL_SERIAL_MIN_VALUE, 2);
                // The virtual serial is the lower of the two just created, so one free serial
                // remains, MIN + 1; 1005 is new and gets a record.
                C.SaveReceiverAndReceiverTransmitterBindings(Module(hoftor, C.VIRTUAL_SERIAL_MIN_VALUE, 0, 1005, 0));
                Assert.Equal(1, C.CountAvailableVirtualSerials());
                Assert.Equal(C.VIRTUAL_SERIAL_MIN_VALUE + 1, C.FetchVirtualSerials(2).Single().SerialNo);
                // Both imported serials list under the property although the module receiver
                // belongs to the address.
                Assert.Equal(new int?[] { 1005, C.VIRTUAL_SERIAL_MIN_VALUE }, C.GetTransmittersByFolderId(property.ID).Select(t => t.SerialNo).Where(s => s > 1004));
            }
        }

        [Fact]
        public void TransmittersAreFoundByEachSerialAndByRange()
        {
            using (new TempDatabase())
            {
                var a = Saved(new Transmitters { Name = "a", SerialNo = 10, SerialNoRfid = 20, OriginalSerialNo = 30 });
                var b = Saved(new Transmitters { Name = "b", SerialNoRfid = 11 });
                C.SaveTransmitters(new List<Transmitters> { new Transmitters { Name = "c", SerialNo = 12 }, new Transmitters { Name = "d", SerialNo = 40 } });
                a.Name = "umbenannt";
                // SaveTransmitter on the already saved a updates it instead of adding another.
                C.SaveTransmitter(a);

                Assert.Equal("umbenannt", C.FindTransmitterBySerialNo(10).Name);
                Assert.Equal(a.ID, C.FindTransmitterByRfidSerialNo(20).ID);
                Assert.Equal(a.ID, C.FindTransmitterByOriginalSerialNo(30).ID);
                // FindTransmitterByRfidOrIrpSerialNo matches either serial: 11 is b's RFID serial,
                // 12 is c's radio serial. Each single lookup checks only its own serial, so 20 as
                // radio serial and 10 as RFID serial find nothing.
                Assert.Equal(b.ID, C.FindTransmitterByRfidOrIrpSerialNo(11).ID);
                Assert.Equal("c", C.FindTransmitterByRfidOrIrpSerialNo(12).Name);
                Assert.Null(C.FindTransmitterBySerialNo(20));
                Assert.Null(C.FindTransmitterByRfidSerialNo(10));
                // A range matches a record by its radio or RFID serial: b by 11, a by 10 and 20, c
                // by 12, while d at 40 is outside. Each record appears once, so 1 to 100 gives 4
                // though a has several numbers in it.
                Assert.Equal(new[] { "b", "umbenannt", "c" }, C.GetTransmittersInRange(10, 20).Select(t => t.Name));
                Assert.Equal(4, C.GetTransmittersInRange(1, 100).Count);
            }
        }

        [Fact]
        public void RemovedBindingsFreeVirtualSerialsAndClearTheFolder()
        {
            using (new TempDatabase())
            {
                var folder = Folder();
                var receiver = Receiver(folder, "Tor");
                var second = Receiver(folder, "Garage");
                C.CreateVirtualSerialNumbers(C.VIRTUAL_SERIAL_MIN_VALUE, 2);
                var serials = New(folder, 100, 200);
                foreach (var t in C.FetchVirtualSerials(2)) serials.Add(t);
                C.SaveReceiverTransmitterBindings(serials, Keys(), receiver);
                // The second receiver also holds 200 and MIN + 1, which must survive removal from
                // the first.
                C.SaveReceiverTransmitterBindings(new ObservableCollection<Transmitters>(serials.Where(t => t.SerialNo == 200 || t.SerialNo == C.VIRTUAL_SERIAL_MIN_VALUE + 1)), Keys(), second);

                // An empty list removes nothing and must not throw.
                C.DeleteTransmitterReceiverBindings(new List<Transmitters>(), receiver);
                // After removal, 100, bound nowhere else, keeps its record with ObjektID null; the
                // virtual MIN, also bound nowhere else, becomes free again; 200 and MIN + 1 stay
                // in the folder through the second receiver.
                C.DeleteTransmitterReceiverBindings(serials, receiver);

                Assert.Empty(C.GetTransmittersByReceiverId(receiver.ID));
                Assert.Equal(1, C.CountAvailableVirtualSerials());
                Assert.Equal(C.VIRTUAL_SERIAL_MIN_VALUE, C.FetchVirtualSerials(5).Single().SerialNo);
                Assert.Equal(new int?[] { 200, C.VIRTUAL_SERIAL_MIN_VALUE + 1 }, C.GetTransmittersByFolderId(folder.ID).Select(t => t.SerialNo));
                Assert.Null(C.FindTransmitterBySerialNo(100).ObjektID);
            }
        }

        [Fact]
        public void TechnicianTransmittersAreListedBoundAndReset()
        {
            using (new TempDatabase())
            {
                var folder = Folder();
                var receiver = Receiver(folder, "Tor");
                var anna = new People { Name = "Anna" };
                var bert = new People { Name = "Bert" };
                C.AddPerson(anna);
                C.AddPerson(bert);
                // Anna gets a radio transmitter and, below, a virtual serial; Bert gets an RFID
                // one; 70 has no technician.
                Saved(new Transmitters { Name = "Anna", SerialNo = 50, OriginalSerialNo = 51, TechnicianID = anna.ID, ObjektID = 0, IsUseKey = false });
                Saved(new Transmitters { Name = "Bert", SerialNoRfid = 60, TechnicianID = bert.ID, ObjektID = 0 });
                Saved(new Transmitters { Name = "frei", SerialNo = 70 });
                C.CreateVirtualSerialNumbers(C.VIRTUAL_SERIAL_MIN_VALUE, 1);
                // TechnicianControl.AddVirtualSerial_Executed
                var virtuals = C.FetchVirtualSerials(1);
                // Assigning the fetched virtual serial to Anna and clearing IsFreeVirtual takes it
                // out of the free pool, so the count drops to 0.
                virtuals[0].Name = "Anna"; virtuals[0].TechnicianID = anna.ID; virtuals[0].ObjektID = 0; virtuals[0].IsFreeVirtual = false;
                C.SaveTransmitters(virtuals);

                Assert.Equal(0, C.CountAvailableVirtualSerials());
                Assert.Equal(2, C.GetTransmittersForTechnician(anna.ID).Count);
                // The filter keeps only the two small serials, Anna's 50 and Bert's 60.
                Assert.Equal(new int?[] { 50, 60 }, C.GetSerialsForTechnicianIds(new List<int> { bert.ID, anna.ID }).Select(t => t.SerialNo ?? t.SerialNoRfid).Where(n => n < 100).OrderBy(n => n));
                Assert.False(C.ReceiverHasTechnicianTransmitter(receiver.ID));
                C.SaveReceiverTransmitterBindings(new ObservableCollection<Transmitters>(C.GetSerialsForTechnicianIds(new List<int> { anna.ID })), Keys(), receiver);
                // Binding Anna's transmitters to the receiver makes it report a technician
                // transmitter.
                Assert.True(C.ReceiverHasTechnicianTransmitter(receiver.ID));

                // TechnicianControl.DeleteSerial_Executed
                C.DeleteTransmitters(C.GetTransmittersForTechnician(anna.ID));
                // Deleting a technician's transmitters clears their bindings and returns the
                // virtual one to the free pool; 50 stays stored with an empty name, no technician
                // and no folder, but with original serial 51.
                Assert.Empty(C.GetTransmittersForTechnician(anna.ID));
                Assert.Empty(C.GetTransmittersByReceiverId(receiver.ID));
                Assert.Equal(1, C.CountAvailableVirtualSerials());
                var kept = C.FindTransmitterBySerialNo(50);
                Assert.Equal(new object[] { "", null, null, 51 }, new object[] { kept.Name, kept.TechnicianID, kept.ObjektID, kept.OriginalSerialNo });
            }
        }

        [Fact]
        public void VirtualSerialsAreCreatedOnceAndFetchedWhileFree()
        {
            using (new TempDatabase())
            {
                int min = C.VIRTUAL_SERIAL_MIN_VALUE;
                // Creation skips serials already present and returns how many it added: (min, 3)
                // adds min to min+2, repeating adds 0, and (min + 1, 4) covers min+1 to min+4 but
                // adds only min+3 and min+4.
                Assert.Equal(3, C.CreateVirtualSerialNumbers(min, 3));
                Assert.Equal(0, C.CreateVirtualSerialNumbers(min, 3));
                Assert.Equal(2, C.CreateVirtualSerialNumbers(min + 1, 4));
                Assert.Equal(5, C.CountAvailableVirtualSerials());
                Assert.Equal(2, C.FetchVirtualSerials(2).Count);
                // Fetching does not use serials up: asking for 2 and then 9 gives 2 and then all 5
                // there are.
                Assert.Equal(5, C.FetchVirtualSerials(9).Count);
                // The range min+1 to min+10 holds min+1 to min+4, so 4, and nothing lies from
                // min+5 on.
                Assert.Equal(4, C.GetVirtualSerialsInRangeCount(min + 1, min + 10));
                Assert.Equal(0, C.GetVirtualSerialsInRangeCount(min + 5, min + 10));
                var created = C.FindTransmitterBySerialNo(min + 4);
                // A created virtual serial carries the same number as its RFID serial, is free,
                // uses the key and has an empty name.
                Assert.Equal(new object[] { min + 4, true, true, "" }, new object[] { created.SerialNoRfid, created.IsFreeVirtual, created.IsUseKey, created.Name });
            }
        }

        // TransmitterTab.replaceTransmitter, radio only: the unit 190 placed on the device now answers as the lost 110.
        [Fact]
        public void AReplacedTransmitterTakesOverTheLostOnesSerialAndBindings()
        {
            using (new TempDatabase())
            {
                var folder = Folder();
                var receiver = Receiver(folder, "Tor");
                var reader = Receiver(folder, "Leser", true);
                var second = Receiver(folder, "Garage");
                // Transmitter 110 also gets RFID serial 110 and is the only one bound to the
                // reader; 190 is bound to both Tor and Garage.
                var serials = New(folder, 110, 120, 190);
                serials[0].SerialNoRfid = 110;
                C.SaveReceiverTransmitterBindings(serials, Keys(), receiver);
                C.SaveReceiverTransmitterBindings(new ObservableCollection<Transmitters>(serials.Take(1)), Keys(), reader);
                C.SaveReceiverTransmitterBindings(new ObservableCollection<Transmitters>(serials.Skip(2)), Keys(), second);

                // A unit unknown here: the lost record only learns its original serial.
                C.RegularMove(777, 777, 120, 1);
                // With 777 stored nowhere, only the lost 120 changes: original serial 777 and lost
                // index 1.
                Assert.Equal(new int?[] { 777, 1 }, new[] { C.FindTransmitterBySerialNo(120).OriginalSerialNo, C.FindTransmitterBySerialNo(120).LostIndex });

                // A unit stored here: it takes 110 with the radio bindings, a "---" stand-in keeps 190.
                C.RegularMove(190, 190, 110, 2);
                // The record of unit 190 now answers as 110 with original serial 190 and lost
                // index 2, taking only the radio binding of 110. The "---" record gets lost index
                // 1, one below the index passed, plus the folder and both bindings 190 had. The
                // old 110 record keeps its RFID serial and reader binding but loses its radio
                // serial.
                var unit = C.FindTransmitterBySerialNo(110);
                Assert.Equal(serials[2].ID, unit.ID);
                Assert.Equal(new int?[] { 190, 2 }, new[] { unit.OriginalSerialNo, unit.LostIndex });
                Assert.Equal(new[] { receiver.ID }, C.GetReceiverTransmitterBindingsByTransmitterId(unit.ID).Select(b => b.ReceiverID));
                var standIn = C.FindTransmitterBySerialNo(190);
                Assert.Equal(new object[] { "---", 1, folder.ID }, new object[] { standIn.Name, standIn.LostIndex, standIn.ObjektID });
                Assert.Equal(new[] { receiver.ID, second.ID }, C.GetReceiverTransmitterBindingsByTransmitterId(standIn.ID).Select(b => b.ReceiverID));
                var lost = C.FindTransmitterByRfidSerialNo(110);
                Assert.Null(lost.SerialNo);
                Assert.Equal(new[] { reader.ID }, C.GetReceiverTransmitterBindingsByTransmitterId(lost.ID).Select(b => b.ReceiverID));
            }
        }

        static Transmitters Bound(Receivers receiver, Transmitters t)
        {
            // A null name becomes "" and the transmitter is filed under the receiver's folder
            // before binding with Keys().
            t.Name = t.Name ?? ""; t.ObjektID = receiver.FolderID;
            C.SaveReceiverTransmitterBindings(new ObservableCollection<Transmitters> { t }, Keys(), receiver);
            return t;
        }

        // TransmitterTab.replaceTransmitter, RFID only; then a unit recorded twice under one original serial.
        [Fact]
        public void ALostTransponderIsReplacedAndTwoRecordsOfOneUnitAreMerged()
        {
            using (new TempDatabase())
            {
                var folder = Folder();
                var reader = Receiver(folder, "Leser", true);
                var other = Receiver(folder, "Tor", true);
                var lost = Bound(reader, new Transmitters { SerialNoRfid = 110 });
                var unit = Bound(other, new Transmitters { SerialNoRfid = 190 });

                // The unit record 190 takes RFID serial 110, original 190, lost index 4 and the
                // reader binding; the "---" record keeps 190 with index 3, one below, and the
                // other reader's binding; the lost record is left with no bindings.
                C.RfidMove(190, 190, 110, 4);
                var moved = C.FindTransmitterByRfidSerialNo(110);
                Assert.Equal(new int?[] { unit.ID, 190, 4 }, new int?[] { moved.ID, moved.OriginalSerialNo, moved.LostIndexRfid });
                Assert.Equal(new[] { reader.ID }, moved.ReceiversTransmitters.Select(b => b.ReceiverID));
                var standIn = C.FindTransmitterByRfidSerialNo(190);
                Assert.Equal(new object[] { "---", 3, other.ID }, new object[] { standIn.Name, standIn.LostIndexRfid, standIn.ReceiversTransmitters.Single().ReceiverID });
                Assert.Empty(C.GetReceiverTransmitterBindingsByTransmitterId(lost.ID));

                var first = Bound(other, new Transmitters { SerialNoRfid = 300, OriginalSerialNo = 500 });
                var second = Bound(reader, new Transmitters { SerialNoRfid = 400, OriginalSerialNo = 500 });
                // Two records share original serial 500: the one that had 300 survives under
                // serial 400 with lost index 2 and the bindings of both, and 300 is no longer
                // found.
                C.RfidMove(300, 500, 400, 2);
                var merged = C.FindTransmitterByRfidSerialNo(400);
                Assert.Equal(new int?[] { first.ID, 2 }, new int?[] { merged.ID, merged.LostIndexRfid });
                Assert.Equal(new[] { reader.ID, other.ID }, merged.ReceiversTransmitters.Select(b => b.ReceiverID).OrderBy(i => i));
                Assert.Null(C.FindTransmitterByRfidSerialNo(300));
            }
        }

        // TransmitterTab.replaceTransmitter on both technologies of a bi-technology unit.
        [Fact]
        public void TheOriginalSerialIsKeptByOneTransmitterAndSplitRecordsUnite()
        {
            using (new TempDatabase())
            {
                var folder = Folder();
                var receiver = Receiver(folder, "Tor");
                var reader = Receiver(folder, "Leser", true);
                var radio = Bound(receiver, new Transmitters { SerialNo = 110, OriginalSerialNo = 900 });
                var rfid = Bound(reader, new Transmitters { SerialNoRfid = 110 });
                // The RFID record is also bound to the radio receiver, so both records share that
                // receiver.
                Bound(receiver, rfid);

                // Storing original serial 900 on the RFID record takes it off the radio record,
                // whose OriginalSerialNo becomes null, so one record holds it; an unknown ID
                // throws.
                C.StoreLostIndicesAndOriginalSerNo(rfid.ID, 2, 3, 900);
                var stored = C.FindTransmitterByOriginalSerialNo(900);
                Assert.Equal(new int?[] { rfid.ID, 2, 3 }, new int?[] { stored.ID, stored.LostIndex, stored.LostIndexRfid });
                Assert.Null(C.FindTransmitterBySerialNo(110).OriginalSerialNo);
                Assert.ThrowsAny<System.Exception>(() => C.StoreLostIndicesAndOriginalSerNo(12345, 1, 1, 901));

                // Uniting keeps the record given by ID and returns it; the other record with that
                // original serial is removed and its bindings carried over, the shared receiver
                // binding appearing once. An unknown ID returns null.
                Assert.Equal(radio.ID, C.UniteSplitTransmitters(radio.ID, 900).ID);
                Assert.DoesNotContain(C.GetTransmittersInRange(1, 200), t => t.ID == rfid.ID);
                Assert.Equal(new[] { receiver.ID, reader.ID }, C.GetReceiverTransmitterBindingsByTransmitterId(radio.ID).Select(b => b.ReceiverID).OrderBy(i => i));
                Assert.Null(C.UniteSplitTransmitters(12345, 900));
            }
        }
    }
}
