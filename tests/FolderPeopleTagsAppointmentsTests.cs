/*
 * Exercises folders, people, technicians, tags and calendar entries through the controller on a
 * fresh TempDatabase per test. The helpers create records the way the UI does and rely on each
 * Create or Add call writing the new ID back into the passed object, since later calls use that
 * ID. Folder names are compared in the order returned, so those asserts check the controller's
 * sorting, while people and tag names are sorted first, so their asserts ignore order.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Draleria.TVSPro.DTO;
using Xunit;
using C = Draleria.TVSPro.Controller.Controller;

namespace Draleria.TVSPro.Tests
{
    public class FolderPeopleTagsAppointmentsTests
    {
        // A folder as FolderControl._AddFolder creates it after DlgFolder.
        static Folders Folder(string name, Folders parent = null, Addresses address = null)
        {
            var folder = new Folders { Name = name, IsUseKey = false, Addresses = address };
            // CreateDevideKeyIfEmpty fills only a null key, so the 16-digit key exists before
            // CreateFolder stores it.
            folder.CreateDevideKeyIfEmpty();
            if (parent != null)
                folder.ParentID = parent.ID;
            C.CreateFolder(folder);
            // Called with an empty string as the UI does right after creating a folder; it needs
            // folder.ID, which CreateFolder has set.
            C.SetTagsForFolder("", folder.ID);
            return folder;
        }

        static People Person(string name, Folders folder = null)
        {
            // A null folder leaves FolderID null, which makes the person a technician in
            // GetAllTechnicians; a folder makes them a contact of that folder.
            var person = new People { Name = name, Addresses = new Addresses(), FolderID = folder == null ? (int?) null : folder.ID };
            C.AddPerson(person);
            return person;
        }

        static CalendarEntries Entry(string name, People technician, Folders folder, DateTime start)
        {
            // Each entry lasts one hour; only StartDate matters to the ordering and future checks
            // below.
            var entry = new CalendarEntries { Name = name, TechnicianID = technician.ID, FolderID = folder.ID, StartDate = start, EndDate = start.AddHours(1) };
            C.CreateCalendarEntry(entry);
            return entry;
        }

        static string[] Names(System.Collections.Generic.IEnumerable<Folders> folders) { return folders.Select(f => f.Name).ToArray(); }
        static string[] Names(System.Collections.Generic.IEnumerable<People> people) { return people.Select(p => p.Name).OrderBy(n => n).ToArray(); }
        static string[] Names(System.Collections.Generic.IEnumerable<Tags> tags) { return tags.Select(t => t.Name).OrderBy(n => n).ToArray(); }

        [Fact]
        public void CreateFolderStoresInfoAndKeyAndFoldersComeSortedByName()
        {
            using (new TempDatabase())
            {
                var beta = Folder("Beta");
                var alpha = Folder("Alpha", null, new Addresses { Adresse1 = "Hauptstr. 1", ZipCode = "12345", City = "Stadt", DigiCode = "AB" });
                var zeta = Folder("Zeta", alpha);
                Folder("Gamma", alpha);

                Assert.Equal(16, alpha.DeviceKey.Length);
                Assert.NotEqual(alpha.DeviceKey, beta.DeviceKey);
                var stored = C.FindFolderById(alpha.ID);
                // The info joins the code, the street and zip plus city with " · "; the DigiCode
                // "AB" shows up as "Code AB".
                Assert.Equal("Code AB · Hauptstr. 1 · 12345 Stadt", stored.FolderInfo);
                Assert.Equal(alpha.DeviceKey, stored.DeviceKey);
                // A folder without an address has an empty FolderInfo and a null Addresses, not an
                // empty address object.
                Assert.Equal("", C.FindFolderById(beta.ID).FolderInfo);
                Assert.Null(C.FindFolderById(beta.ID).Addresses);
                Assert.Equal(new[] { "Alpha", "Beta" }, Names(C.GetTopFolders()));
                // Only direct children appear, sorted by name though Zeta was created first;
                // GetAllFolders then lists every level in one name order.
                Assert.Equal(new[] { "Gamma", "Zeta" }, Names(C.GetSubFolders(alpha.ID)));
                Assert.Empty(C.GetSubFolders(zeta.ID));
                Assert.Equal(new[] { "Alpha", "Beta", "Gamma", "Zeta" }, Names(C.GetAllFolders()));
            }
        }

        [Fact]
        public void FindFolderByIdLoadsAddressPeopleAndReceivers()
        {
            using (new TempDatabase())
            {
                var folder = Folder("Kunde", null, new Addresses { City = "Stadt" });
                Person("Meier", folder);
                Person("Schulz", folder);
                C.AddReceiver(new Receivers { Name = "Tor", FolderID = folder.ID });

                var found = C.FindFolderById(folder.ID);
                Assert.Equal("Stadt", found.Addresses.City);
                Assert.Equal(new[] { "Meier", "Schulz" }, Names(found.People));
                Assert.Equal("Tor", found.Receivers.Single().Name);
                // An ID with no folder gives null instead of throwing.
                Assert.Null(C.FindFolderById(folder.ID + 100));
            }
        }

        [Fact]
        public void UpdateFolderStoresNameAndAddressAndCreatesOrDeletesTheAddress()
        {
            using (new TempDatabase())
            {
                // The folder is reloaded so UpdateFolder receives it with its stored ID and
                // address state.
                var folder = C.FindFolderById(Folder("Alt").ID);
                folder.Name = "Neu";
                folder.Addresses = new Addresses { City = "Stadt" };
                C.UpdateFolder(ref folder);
                folder = C.FindFolderById(folder.ID);
                Assert.Equal("Neu", folder.Name);
                Assert.Equal("Stadt", folder.Addresses.City);
                // With only City set the info is " Stadt": the empty zip still leaves its
                // separating space before the city.
                Assert.Equal(" Stadt", folder.FolderInfo);

                folder.Addresses.City = "Dorf";
                C.UpdateFolder(ref folder);
                Assert.Equal("Dorf", C.FindFolderById(folder.ID).Addresses.City);

                // Setting Addresses to null and updating deletes the stored address; an ID with no
                // row throws instead of inserting.
                folder.Addresses = null;
                C.UpdateFolder(ref folder);
                Assert.Null(C.FindFolderById(folder.ID).Addresses);

                var missing = new Folders { ID = folder.ID + 100, Name = "x" };
                Assert.ThrowsAny<Exception>(() => C.UpdateFolder(ref missing));
            }
        }

        [Fact]
        public void DeleteFolderRemovesPeopleAppointmentsReceiversTagsAndTechnicianLinks()
        {
            using (new TempDatabase())
            {
                var customer = Folder("Kunde");
                var property = Folder("Objekt", customer);
                var other = Folder("Anderes", customer);
                Assert.True(C.HasSubFolders(customer.ID));
                Assert.False(C.HasSubFolders(property.ID));

                var technician = Person("Techniker");
                Person("Kontakt", property);
                Entry("Termin", technician, property, DateTime.Today.AddDays(1));
                C.AddReceiver(new Receivers { Name = "Tor", FolderID = property.ID });
                C.SetTagsForFolder("pumpe", property.ID);
                C.SetTagsForFolder("pumpe", other.ID);
                C.AddTechnicianToFolder(property.ID, technician.ID);

                // Deleting the property must take its contact, appointment, receiver, tag links
                // and technician link with it, while the technician person, the sibling folder and
                // the sibling's "pumpe" tag of the same name stay.
                C.DeleteFolder(property.ID);

                Assert.Equal(new[] { "Anderes" }, Names(C.GetSubFolders(customer.ID)));
                Assert.Null(C.FindFolderById(property.ID));
                Assert.Empty(C.GetReceiverByFolderId(property.ID));
                Assert.Empty(C.GetCalendarEntriesByTechnicianId(technician.ID));
                Assert.Empty(C.GetTagsByFolderId(property.ID));
                Assert.Empty(C.GetTechniciansByFolderId(property.ID));
                Assert.Equal(new[] { "Techniker" }, Names(C.GetAllTechnicians()));
                Assert.Equal(new[] { "pumpe" }, Names(C.GetTagsByFolderId(other.ID)));
            }
        }

        [Fact]
        public void PeopleAreAddedUpdatedAndDeletedWithTheirLinksTagsAndBindings()
        {
            using (new TempDatabase())
            {
                var folder = Folder("Kunde");
                Person("Kontakt", folder);
                Person("Techniker");
                Person("Zweiter");
                // Kontakt has a folder and is left out, so GetAllTechnicians lists only people
                // stored without FolderID.
                Assert.Equal(new[] { "Techniker", "Zweiter" }, Names(C.GetAllTechnicians()));

                // Edited as ContactPeopleControl.editContactPerson does: a technician from the list, a contact from its folder.
                var technician = C.GetAllTechnicians().Single(p => p.Name == "Techniker");
                technician.FirstName = "Max";
                technician.Addresses.City = "Stadt";
                C.UpdatePerson(technician);
                var contact = C.FindFolderById(folder.ID).People.Single();
                contact.Phone1 = "0123";
                C.UpdatePerson(contact);
                var stored = C.GetAllTechnicians().Single(p => p.ID == technician.ID);
                // FullName puts FirstName before Name, giving "Max Techniker".
                Assert.Equal("Max Techniker", stored.FullName);
                Assert.Equal("Stadt", stored.Addresses.City);
                Assert.Equal("0123", C.FindFolderById(folder.ID).People.Single().Phone1);
                // Updating an ID with no stored person throws rather than adding one.
                Assert.ThrowsAny<Exception>(() => C.UpdatePerson(new People { ID = technician.ID + 100, Name = "x" }));

                // A contact stored without an address gets the one supplied.
                var bare = new People { Name = "Ohne", FolderID = folder.ID };
                C.AddPerson(bare);
                bare.Addresses = new Addresses { City = "Ort" };
                C.UpdatePerson(bare);
                // Checked through PersonProvider.FindPersonById, which loads the single person
                // together with the address.
                Assert.Equal("Ort", Draleria.TVSPro.DataAccess.PersonProvider.FindPersonById(bare.ID).Addresses.City);
                C.DeletePerson(bare);

                var receiver = new Receivers { Name = "Tor", FolderID = folder.ID };
                C.AddReceiver(receiver);
                var transmitter = new Transmitters { SerialNo = 4711, Name = "Sender", TechnicianID = technician.ID };
                // The transmitter belongs to the technician and is bound to the receiver, so
                // deleting the technician below must also drop this binding.
                C.SaveReceiverTransmitterBindings(new ObservableCollection<Transmitters> { transmitter }, new ReceiversTransmitters(), receiver);
                C.AddTechnicianToFolder(folder.ID, technician.ID);
                C.SetTagsForTechnician("pumpe", technician.ID);

                C.DeletePerson(technician);
                C.DeletePerson(contact);

                Assert.Equal(new[] { "Zweiter" }, Names(C.GetAllTechnicians()));
                Assert.Empty(C.FindFolderById(folder.ID).People);
                Assert.Empty(C.GetTechniciansByFolderId(folder.ID));
                Assert.Empty(C.GetReceiverTransmitterBindingsByTransmitterId(transmitter.ID));
            }
        }

        [Fact]
        public void TechniciansAreAddedToAndRemovedFromFoldersAndTheSetIsReplaced()
        {
            using (new TempDatabase())
            {
                var a = Folder("A");
                var b = Folder("B");
                var c = Folder("C");
                var meier = Person("Meier");
                var schulz = Person("Schulz");

                C.AddTechnicianToFolder(a.ID, meier.ID);
                // Adding the same link twice leaves one entry, as the next assertion shows.
                C.AddTechnicianToFolder(a.ID, meier.ID);
                C.AddTechnicianToFolder(a.ID, schulz.ID);
                Assert.Equal(new[] { "Meier", "Schulz" }, Names(C.GetTechniciansByFolderId(a.ID)));

                C.RemoveTechnicianFromFolder(a.ID, schulz.ID);
                // Removing a link that does not exist is accepted without error.
                C.RemoveTechnicianFromFolder(b.ID, schulz.ID);
                Assert.Equal(new[] { "Meier" }, Names(C.GetTechniciansByFolderId(a.ID)));

                // The given folder IDs replace the technician's whole set, so the link to A goes.
                C.SaveTechnicianFolderAssociations(meier, new[] { b.ID, c.ID });
                Assert.Empty(C.GetTechniciansByFolderId(a.ID));
                Assert.Equal(new[] { "Meier" }, Names(C.GetTechniciansByFolderId(b.ID)));
                Assert.Equal(new[] { "Meier" }, Names(C.GetTechniciansByFolderId(c.ID)));
            }
        }

        [Fact]
        public void DeleteTechnicianMovesAppointmentsTransmittersTagsAndFoldersToTheTarget()
        {
            using (new TempDatabase())
            {
                var a = Folder("A");
                var b = Folder("B");
                var source = Person("Alt");
                var target = Person("Neu");
                Entry("Termin", source, a, DateTime.Today.AddDays(2));
                C.SaveTransmitter(new Transmitters { SerialNo = 4711, Name = "Sender", TechnicianID = source.ID });
                C.SetTagsForTechnician("pumpe heizung", source.ID);
                C.SetTagsForTechnician("Pumpe solar", target.ID);
                C.AddTechnicianToFolder(a.ID, source.ID);
                C.AddTechnicianToFolder(b.ID, source.ID);
                C.AddTechnicianToFolder(b.ID, target.ID);

                // Everything the source owned moves to the target before the source is deleted:
                // the entry, the transmitter, the folder links (B ends with one Neu, not two) and
                // the tags, merged without duplicates.
                C.DeleteTechnicianButMoveCalendarEntriesAndFolders(source, target);

                Assert.Equal(new[] { "Neu" }, Names(C.GetAllTechnicians()));
                Assert.Equal("Termin", C.GetCalendarEntriesByTechnicianId(target.ID).Single().Name);
                Assert.Equal(4711, C.GetTransmittersForTechnician(target.ID).Single().SerialNo);
                // The target had "Pumpe" and the source "pumpe"; only one survives, and the
                // ignore-case comparer keeps the check independent of which spelling is kept.
                Assert.Equal(new[] { "heizung", "pumpe", "solar" }, Names(C.GetTagsByTechnicianId(target.ID)), StringComparer.OrdinalIgnoreCase);
                Assert.Equal(new[] { "Neu" }, Names(C.GetTechniciansByFolderId(a.ID)));
                Assert.Equal(new[] { "Neu" }, Names(C.GetTechniciansByFolderId(b.ID)));
            }
        }

        [Fact]
        public void TagsAreSplitDeduplicatedAndRecommendTechnicians()
        {
            using (new TempDatabase())
            {
                var folder = Folder("Kunde");
                var meier = Person("Meier");
                var schulz = Person("Schulz");
                var lehmann = Person("Lehmann");

                // Tags split on spaces, a double space adds no empty tag, and "Pumpe pumpe"
                // collapses to one tag regardless of case, keeping the first spelling.
                C.SetTagsForFolder("Pumpe pumpe  Heizung", folder.ID);
                Assert.Equal(new[] { "Heizung", "Pumpe" }, Names(C.GetTagsByFolderId(folder.ID)));
                // A folder without tags recommends every technician.
                Assert.Equal(new[] { "Lehmann", "Meier", "Schulz" }, Names(C.GetRecommendedTechniciansForFolder(Folder("Leer").ID)));

                // With commas present the text splits at the commas and the space inside "warm
                // wasser" becomes an underscore, giving warm_wasser.
                C.SetTagsForTechnician("heizung, pumpe, warm wasser", meier.ID);
                C.SetTagsForTechnician("pumpe", schulz.ID);
                Assert.Equal(new[] { "heizung", "pumpe", "warm_wasser" }, Names(C.GetTagsByTechnicianId(meier.ID)));
                // Tags are shared by name: the technician's lowercase spelling now also shows on
                // the folder.
                Assert.Equal(new[] { "heizung", "pumpe" }, Names(C.GetTagsByFolderId(folder.ID)));
                // A technician is recommended only when their tags cover all of the folder's tags:
                // Meier has heizung and pumpe, Schulz only pumpe. Once the folder keeps just
                // pumpe, both match.
                Assert.Equal(new[] { "Meier" }, Names(C.GetRecommendedTechniciansForFolder(folder.ID)));

                C.SetTagsForFolder("pumpe", folder.ID);
                Assert.Equal(new[] { "Meier", "Schulz" }, Names(C.GetRecommendedTechniciansForFolder(folder.ID)));
                // Unknown folder or person IDs throw.
                Assert.ThrowsAny<Exception>(() => C.SetTagsForFolder("x", folder.ID + 100));
                Assert.ThrowsAny<Exception>(() => C.SetTagsForTechnician("x", lehmann.ID + 100));
            }
        }

        [Fact]
        public void AppointmentsAreCreatedUpdatedDeletedAndListed()
        {
            using (new TempDatabase())
            {
                var folder = Folder("Kunde");
                var technician = Person("Meier");
                var other = Person("Schulz");
                var late = Entry("Spaet", technician, folder, DateTime.Today.AddDays(3));
                Entry("Frueh", technician, folder, DateTime.Today);
                // Today minus one minute falls on yesterday evening.
                Entry("Gestern", technician, folder, DateTime.Today.AddMinutes(-1));

                // A technician's entries come ordered by StartDate.
                Assert.Equal(new[] { "Gestern", "Frueh", "Spaet" }, C.GetCalendarEntriesByTechnicianId(technician.ID).Select(e => e.Name));
                var future = C.GetFutureCalendarEntriesByFolderId(folder.ID);
                // The future list starts at midnight today: Frueh at exactly DateTime.Today is
                // kept, Gestern one minute earlier is not. Each entry has its technician loaded
                // into People.
                Assert.Equal(new[] { "Frueh", "Spaet" }, future.Select(e => e.Name));
                Assert.Equal("Meier", future[0].People.Name);

                // future[1] is the same stored record as late, so deleting late below removes this
                // edited entry.
                var edited = future[1];
                edited.Name = "Verschoben";
                edited.StartDate = DateTime.Today.AddDays(-2);
                edited.TechnicianID = other.ID; // as AppointmentControl saves an edit
                // Moving StartDate two days back drops the entry from the future list, and the new
                // TechnicianID moves it to Schulz.
                C.UpdateCalendarEntry(edited);
                Assert.Equal(new[] { "Frueh" }, C.GetFutureCalendarEntriesByFolderId(folder.ID).Select(e => e.Name));
                Assert.Equal("Verschoben", C.GetCalendarEntriesByTechnicianId(other.ID)[0].Name);

                C.DeleteCalendarEntry(late);
                Assert.Empty(C.GetCalendarEntriesByTechnicianId(other.ID));
                // A second delete of the same entry throws, and null throws ArgumentNullException.
                Assert.ThrowsAny<Exception>(() => C.DeleteCalendarEntry(late));
                Assert.Throws<ArgumentNullException>(() => C.DeleteCalendarEntry(null));
            }
        }
    }
}
