using System;
using System.Security;
using System.Collections;
using System.Data.OleDb;
using System.Data.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

using System.Runtime.Serialization; // to enable DataContractSerializer

using Draleria.TVSPro.DTO;
using Draleria.TVSPro.DataAccess;

using Draleria.TVSPro.Lib;

namespace Draleria.TVSPro.Controller 
{
    /// <summary>
    /// Static facade over the data-layer providers. Every member forwards its arguments unchanged,
    /// so checks and side effects live in the providers.
    /// </summary>
    public class Controller
    {
        /// <summary>
        /// Copied from Transmitters when the class is initialised. These fields are public and
        /// writable, so assigning them here does not change the limits Transmitters itself uses.
        /// </summary>
        public static int VIRTUAL_SERIAL_MAX_VALUE = Transmitters.VIRTUAL_SERIAL_MAX_VALUE;
        public static int VIRTUAL_SERIAL_MIN_VALUE = Transmitters.VIRTUAL_SERIAL_MIN_VALUE;

        #region General public static methods

        /// <summary>
        /// Initialize the Controller. Non-optional.
        /// </summary>
        /// <returns>true if database was created, false if it already existed.</returns>
        public static bool Init(string databaseFilePath, string password) 
        {
            // Must run before any other call, since every other member reaches the database
            // through the providers.
            return DataProviderBase.Init(databaseFilePath, password);
        }
        #endregion

        #region People & Persons
        /// <summary>
        /// Get all technicians in the Database
        /// </summary>
        /// <returns>List of all technicians.</returns>
        public static ObservableCollection<People> GetAllTechnicians() {
            return PersonProvider.GetAllTechnicians();
        }
        #endregion

        #region Folders & Objects

        /// <summary>
        /// Get all folders
        /// </summary>
        /// <returns>All folders</returns>
        public static ObservableCollection<Folders> GetAllFolders() {
            return FolderProvider.GetAllFolders();
        }

        /// <summary>
        /// Get the top-level folders
        /// </summary>
        /// <returns>Top-level folders</returns>
        public static ObservableCollection<Folders> GetTopFolders() {
            return FolderProvider.GetTopFolders();
        }

        /// <summary>
        /// Returns the direct children of the folder with the given id.
        /// </summary>
        public static ObservableCollection<Folders> GetSubFolders(int id) {
            return FolderProvider.GetSubFolders(id);
        }

        public static void CreateFolder(Folders folder) {
            FolderProvider.CreateFolder(folder);
        }

        /// <summary>
        /// Passed by ref, so the provider may replace the caller's Folders instance.
        /// </summary>
        public static void UpdateFolder(ref Folders folder) {
            FolderProvider.UpdateFolder(ref folder);
        }

        public static Folders FindFolderById(int id) {
            return FolderProvider.FindFolderById(id);
        }

        public static void RemoveTechnicianFromFolder(int folderId, int technicianId) {
            FolderProvider.RemoveTechnicianFromFolder(folderId, technicianId);
        }

        public static void AddTechnicianToFolder(int folderId, int technicianId) {
            FolderProvider.AddTechnicianToFolder(folderId, technicianId);
        }
        #endregion

        #region Receivers

        public static ObservableCollection<Receivers> GetAllReceivers() {
            return ReceiverProvider.GetAllReceivers();
        }

        /// <summary>
        /// Get all Receivers in a Folder - but no transmitters
        /// </summary>
        public static ObservableCollection<Receivers> GetReceiverByFolderId(int folderId) {
            return ReceiverProvider.GetReceiversByFolderId(folderId);
        }

        public static void AddReceiver(Receivers receiver) {
            ReceiverProvider.AddReceiver(receiver);
        }

        public static void UpdateReceiver(Receivers receiver) {
            ReceiverProvider.UpdateReceiver(receiver);
        }

        public static Receivers FindReceiverById(int id) {
            return ReceiverProvider.FindReceiverById(id);
        }

        public static void DeleteReceiver(int id) {
            ReceiverProvider.DeleteReceiver(id);
        }

        /// <summary>
        /// True when the receiver with this id is bound to a transmitter that belongs to a
        /// technician.
        /// </summary>
        public static bool ReceiverHasTechnicianTransmitter(int id) {
            return ReceiverProvider.ReceiverHasTechnicianTransmitter(id);
        }
        #endregion

        #region Persons

        /// <summary>
        /// Get all technicians in a given folder/object
        /// </summary>
        public static ObservableCollection<People> GetTechniciansByFolderId(int folderId) {
            return PersonProvider.GetTechniciansByFolderId(folderId);
        }

        public static void AddPerson(People person) {
            PersonProvider.AddPerson(person);
        }

        public static void UpdatePerson(People person) {
            PersonProvider.UpdatePerson(person);
        }

        /// <summary>
        /// Replaces the technician's folder associations with the given folder ids rather than
        /// adding to them.
        /// </summary>
        public static void SaveTechnicianFolderAssociations(People technician, int[] folderIds) {
            PersonProvider.ReplaceTechnicianFolderAssociations(technician, folderIds);
        }

        public static void DeletePerson(People technician) {
            PersonProvider.DeletePerson(technician);
        }

        /// <summary>
        /// Moves the source technician's calendar entries and folders to the target technician,
        /// then deletes the source.
        /// </summary>
        public static void DeleteTechnicianButMoveCalendarEntriesAndFolders(People sourceTechnician, People targetTechnician) {
            PersonProvider.DeleteTechnicianButMoveCalendarEntriesAndFolders(sourceTechnician, targetTechnician);
        }

        #endregion

        #region Transmitters

        public static ObservableCollection<Transmitters> GetTransmittersByReceiverId(int receiverId) {
            return TransmitterProvider.GetTransmittersByReceiverId(receiverId);
        }

        public static ObservableCollection<Transmitters> GetTransmittersAndBindingsByReceiverId(int receiverId) {
            return TransmitterProvider.GetTransmittersAndBindingsByReceiverId(receiverId);
        }

        public static Transmitters FindTransmitterBySerialNo(int serialNo) {
            return TransmitterProvider.FindTransmitterBySerialNo(serialNo);
        }

        /// <summary>
        /// Find Transmitter by RFID or IRP number.
        /// </summary>
        /// <returns>the transmitter if found otherwise null</returns>
        public static Transmitters FindTransmitterByRfidOrIrpSerialNo(int serialNo) {
            return TransmitterProvider.FindTransmitterByRfidOrIrpSerialNo(serialNo);
        }
        /// <summary>
        /// Find Transmitter by RFID.
        /// </summary>
        /// <returns>the transmitter if found otherwise null</returns>
        public static Transmitters FindTransmitterByRfidSerialNo(int serialNoRfid) {
            return TransmitterProvider.FindTransmitterByRfidSerialNo(serialNoRfid);
        }
        /// <summary>
        /// Looks up a transmitter by the serial number stored as its original serial, which
        /// StoreLostIndicesAndOriginalSerNo records.
        /// </summary>
        public static Transmitters FindTransmitterByOriginalSerialNo(int serialNo) {
            return TransmitterProvider.FindTransmitterByOriginalSerialNo(serialNo);
        }

        /// <summary>
        /// The transmitters, the binding and the receiver are passed to the provider together, so
        /// they are stored as one operation.
        /// </summary>
        public static void SaveReceiverTransmitterBindings(ObservableCollection<Transmitters> serials, ReceiversTransmitters bindings, Receivers receiver) {
            TransmitterProvider.SaveReceiverTransmitterBindings(serials, bindings, receiver);
        }

        /// <summary>
        /// Unlike SaveReceiverTransmitterBindings, this saves the receiver itself along with its
        /// bindings.
        /// </summary>
        public static void SaveReceiverAndReceiverTransmitterBindings(Receivers receiver) {
            ReceiverProvider.SaveReceiverAndReceiverTransmitterBindings(receiver);
        }

        public static ObservableCollection<ReceiversTransmitters> GetReceiverTransmitterBindingsByTransmitterId(int id) {
            return ReceiverTransmitterProvider.GetReceiverTransmitterBindingsByTransmitterId(id);
        }

        /// <summary>
        /// Takes a non-generic IList, so the element type is not checked at compile time.
        /// </summary>
        public static void DeleteTransmitters(IList transmitters) {
            TransmitterProvider.DeleteTransmitters(transmitters);
        }

        public static void DeleteTransmitterReceiverBindings(IList<Transmitters> transmitters, Receivers receiver) {
            TransmitterProvider.DeleteTransmitterReceiverBindings(transmitters, receiver);
        }

        /// <summary>
        /// Create a bunch of new virtual serial numbers to be used for
        /// transmitters.
        /// </summary>
        /// <param name="start">First virtual serial number to create</param>
        /// <param name="amount">Number of virtual serial numbers to create</param>
        /// <returns>Number of virtuals numbers created</returns>
        public static int CreateVirtualSerialNumbers(int start, int amount) {
            // The return value can be less than amount, so callers should use it rather than
            // assume all were created.
            return TransmitterProvider.CreateVirtualSerialNumbers(start, amount);
        }

        /// <summary>
        /// Count the number of available virtual serials.
        /// </summary>
        /// <returns>Number of available virtual serials</returns>
        public static int CountAvailableVirtualSerials() {
            return TransmitterProvider.CountAvailableVirtualSerials();
        }

        /// <summary>
        /// Fetch a list of unused virtual transmitter serial numbers.
        /// </summary>
        /// <param name="anzahl">Number of virtual serials to fetch (at most).</param>
        /// <returns>List of virtual transmitter serial numbers.</returns>
        public static IList<Transmitters> FetchVirtualSerials(int anzahl) {
            // May return fewer than anzahl entries when not enough unused virtual serials exist.
            return TransmitterProvider.FetchVirtualSerials(anzahl);
        }

        /// <summary>
        /// Fetch a list of transmitters in the given range.
        /// </summary>
        /// <param name="start">Start serial</param>
        /// <param name="stop">Stop serial</param>
        /// <returns>List of transmitters.</returns>
        public static IList<Transmitters> GetTransmittersInRange(int start, int stop) {
            return TransmitterProvider.GetTransmittersInRange(start, stop);
        }

        /// <summary>
        /// Count the number of virtual transmitter serial numbers in the range from start to stop.
        /// </summary>
        public static int GetVirtualSerialsInRangeCount(int start, int stop) {
            return TransmitterProvider.GetVirtualSerialsInRangeCount(start, stop);
        }

        /// <summary>
        /// Returns a list of transmitters in a given folder, search folders are ignored.
        /// </summary>
        /// <param name="id">The database id of the folder</param>
        /// <returns>A list of transmitters that might be empty.</returns>
        public static ObservableCollection<Transmitters> GetTransmittersByFolderId(int id) {
            return TransmitterProvider.GetTransmittersByFolderId(id);
        }

        /// <summary>
        /// Store a given transmitter (with a unique serial number)
        /// </summary>
        /// <param name="transmitter">The transmitter to save, containing the serial number</param>
        public static void SaveTransmitter(Transmitters transmitter) {
            TransmitterProvider.SaveTransmitter(transmitter);
        }

        /// <summary>
        /// Store a range of given unique transmitter serial numbers.
        /// </summary>
        /// <param name="transmitters">A list of transmitters to save</param>
        public static void SaveTransmitters(IList<Transmitters> transmitters) {
            TransmitterProvider.SaveTransmitters(transmitters);
        }

        /// <summary>
        /// Get a list of transmitters for a list of technicians.
        /// </summary>
        /// <param name="ids">The technician ids to get the transmitters for.</param>
        /// <returns>List of Transmitters.</returns>
        public static List<Transmitters> GetSerialsForTechnicianIds(List<int> ids) {
            return TransmitterProvider.GetSerialsForTechnicianIds(ids);
        }

        /// <summary>
        /// Get all transmitters for a given technician
        /// </summary>
        /// <param name="id">The id of the technician (person)</param>
        /// <returns>ObservableCollection containing all transmitters of the technician</returns>
        public static ObservableCollection<Transmitters> GetTransmittersForTechnician(int id) {
            return TransmitterProvider.GetTransmittersForTechnician(id);
        }

        #endregion

        #region CalendarEntries

        /// <summary>
        /// Get calendar entries for a given technician ID.
        /// </summary>
        /// <param name="id">Technician where to get the entries for.</param>
        /// <returns>Observable collection of CalendarEntries of that technician.</returns>
        public static ObservableCollection<CalendarEntries> GetCalendarEntriesByTechnicianId(int id) {
            return CalendarEntryProvider.GetCalendarEntriesByTechnicianId(id);
        }

        /// <summary>
        /// Get future calendar entries for a given folder ID.
        /// </summary>
        /// <param name="id">Folder or Object where to get the entries for.</param>
        /// <returns>Observable collection of CalendarEntries in that folder/object.</returns>
        public static ObservableCollection<CalendarEntries> GetFutureCalendarEntriesByFolderId(int id) {
            return CalendarEntryProvider.GetFutureCalendarEntriesByFolderId(id);
        }

        /// <summary>
        /// Store a changed calenderEntry
        /// </summary>
        public static void UpdateCalendarEntry(CalendarEntries calendarEntry) {
            CalendarEntryProvider.UpdateCalendarEntry(calendarEntry);
        }

        public static void CreateCalendarEntry(CalendarEntries calendarEntry) {
            CalendarEntryProvider.CreateCalendarEntry(calendarEntry);
        }

        public static void DeleteCalendarEntry(CalendarEntries calendarEntry) { 
            CalendarEntryProvider.DeleteCalendarEntry(calendarEntry);
        }

        #endregion

        #region Tags

        public static ObservableCollection<Tags> GetTagsByFolderId(int id) {
            return TagProvider.GetTagsByFolderId(id);
        }

        public static ObservableCollection<Tags> GetTagsByTechnicianId(int id) {
            return TagProvider.GetTagsByTechnicianId(id);
        }

        /// <summary>
        /// Tags arrive as one string with spaces between them, so a single tag cannot contain a
        /// space.
        /// </summary>
        public static void SetTagsForTechnician(string spaceSeparatedTags, int technicianId) {
            TagProvider.SetTagsForTechnician(spaceSeparatedTags, technicianId);
        }

        public static void SetTagsForFolder(string spaceSeparatedTags, int folderId) {
            TagProvider.SetTagsForFolder(spaceSeparatedTags, folderId);
        }

        /// <summary>
        /// Suggests the technicians tagged with every tag of the folder, or all technicians when
        /// the folder has no tags.
        /// </summary>
        public static ObservableCollection<People> GetRecommendedTechniciansForFolder(int folderId) {
            return TagProvider.GetRecommendedTechniciansForFolder(folderId);
        }
        #endregion

        #region Settings & Passwords

        public static bool IsPasswordCorrect(string password) {
            return DataProviderBase.IsPasswordCorrect(password);
        }

        public static void ChangePassword(string oldPassword, string newPassword) {
            DataProviderBase.ChangePassword(oldPassword, newPassword);
        }

        /// <summary>
        /// The write password is separate from the database password changed by ChangePassword.
        /// </summary>
        public static void ChangeWritePassword(string oldPassword, string newPassword) {
            DataProviderBase.ChangeWritePassword(oldPassword, newPassword);
        }

        /// <summary>
        /// The password is encrypted here before the comparison, so the stored write password is
        /// compared in encrypted form. IsPasswordCorrect, by contrast, passes the plain text to the
        /// data layer.
        /// </summary>
        public static bool IsWritePasswordCorrect(string password) {
            return SettingProvider.IsWritePasswordCorrect(DataProviderBase.EncryptPassword(password));
        }

        public static SettingsCollection GetSettings() {
            return SettingProvider.GetSettings();
        }

        public static void StoreSettings(SettingsCollection settings) {
            SettingProvider.StoreSettings(settings);
        }
        #endregion

        /// <summary>
        /// Check HasSubFolders first when child folders matter, since this forwards the id without
        /// checking anything.
        /// </summary>
        public static void DeleteFolder(int id) {
            FolderProvider.DeleteFolder(id);
        }

        /// <summary>
        /// Check whether a given Folder acts as a parent with one or more
        /// child-folders
        /// </summary>
        /// <param name="id">id of the folder to check</param>
        /// <returns>true if folder has child-folder, otherwise false.</returns>
        public static bool HasSubFolders(int id) {
            return FolderProvider.HasSubFolders(id);
        }

        public static XElement GetAppointmentReport(ReportOptions options) {
            return ReportProvider.GetAppointmentReport(options);
        }

        /// <summary>
        /// Returns the id of the object folder that holds the transmitter with the given id.
        /// </summary>
        public static int FindObjektIdForTransmitter(int id) {
            return FolderProvider.FindObjektIdForTransmitter(id);
        }

        /// <summary>
        /// Moves an RFID transmitter from moveFrom to moveTo, passing on its original serial and
        /// lost index.
        /// </summary>
        public static void RfidMove(int moveFrom, int moveFromOriginalSerial, int moveTo, int lostIndex) { 
            TransmitterProvider.RfidMove(moveFrom, moveFromOriginalSerial, moveTo, lostIndex);
        }

        /// <summary>
        /// Same as RfidMove for transmitters without RFID, using the serial in place of the
        /// original serial.
        /// </summary>
        public static void RegularMove(int moveFrom, int serial, int moveTo, int lostIndex) {
            TransmitterProvider.RegularMove(moveFrom, serial, moveTo, lostIndex);
        }

        /// <summary>
        /// Joins a transmitter that was split back into one and returns the resulting transmitter.
        /// </summary>
        public static Transmitters UniteSplitTransmitters(int id, int serial) {
            return TransmitterProvider.UniteSplitTransmitters(id, serial);
        }
        /// <summary>
        /// Records the lost index, the RFID lost index and the original serial for the transmitter
        /// with this id.
        /// </summary>
        public static void StoreLostIndicesAndOriginalSerNo(int transmitterId, int lostindex, int lostindexRfid, int serial) {
             TransmitterProvider.StoreLostIndicesAndOriginalSerNo(transmitterId, lostindex, lostindexRfid, serial);
        }
    }
}
