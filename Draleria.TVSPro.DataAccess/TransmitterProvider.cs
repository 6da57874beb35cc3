/*
 * Reads and writes transmitter records and their receiver bindings in a SQL Server Compact
 * database through the LINQ to SQL context Tvs. Most methods open a connection from
 * DataProviderBase and a fresh context, and materialize results with ToList before the context is
 * disposed, so no entity stays tracked between calls. Some deletes and resets skip the context and
 * run formatted SQL through DataProviderBase.ExecuteQuery or ExecuteQueries. RfidMove and
 * RegularMove follow the same steps, one on the RFID serial and lost index and the other on the
 * regular ones, and both use addBindings and bindingsToUnlinkedReceivers to carry receiver links
 * from one record to another. Virtual serials are records flagged IsFreeVirtual that
 * CreateVirtualSerialNumbers adds in ranges and FetchVirtualSerials hands out.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Windows;
using System.Xml.Linq;
using Draleria.TVSPro.DTO;
using log4net;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using System.Data.Linq;

namespace Draleria.TVSPro.DataAccess
{
    /// <summary>
    /// Holds no state besides the three compiled queries, which take the context as their first
    /// argument so one compiled plan serves every new Tvs instance.
    /// </summary>
    public static class TransmitterProvider
    {
        #region Fields

        /// <summary>
        /// Compiled query counting free virtual serials, for CountAvailableVirtualSerials.
        /// </summary>
        public static Func<Tvs, int> CountVirtuals = CompiledQuery.Compile(
            (Tvs tvs) => tvs.Transmitters.Count(t => t.IsFreeVirtual == true));
        /// <summary>
        /// Compiled query for the transmitters of one folder (their ObjektID), for
        /// GetTransmittersByFolderId.
        /// </summary>
        public static Func<Tvs, int, IOrderedQueryable<Transmitters>> Transmitters4Folder = CompiledQuery.Compile(
            (Tvs tvs, int folderId) => tvs.Transmitters.Where(t => t.ObjektID == folderId).OrderBy(t => t.SerialNo));
        /// <summary>
        /// Compiled query for the transmitters bound to one receiver, for
        /// GetTransmittersByReceiverId.
        /// </summary>
        public static Func<Tvs, int, IQueryable<Transmitters>> Transmitters4Receiver = CompiledQuery.Compile(
            (Tvs tvs, int receiverId) => tvs.ReceiversTransmitters.Where(rt => rt.ReceiverID == receiverId).Select(rt => rt.Transmitters));

        #endregion

        #region Methods

        // Reads serials for the specified receiver object
        public static ObservableCollection<Transmitters> GetTransmittersByReceiverId(int receiverId)
        {
            // Builds the list from the compiled query, which selects the Transmitters navigation
            // of each binding row for the receiver, so the list has one entry per matching binding
            // and no defined order.
            ObservableCollection<Transmitters> serials;

            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    serials = new ObservableCollection<Transmitters>(Transmitters4Receiver(dataContext, receiverId).ToList());
                }

                return serials;
            }
        }

        /// <summary>
        /// Joins transmitters to their binding rows on TransmitterID, keeps rows of the given
        /// receiver and orders by SerialNo, then Name, so a transmitter with two bindings to the
        /// same receiver appears twice.
        /// </summary>
        public static ObservableCollection<Transmitters> GetTransmittersAndBindingsByReceiverId(int receiverId)
        {
            ObservableCollection<Transmitters> result;
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // LINQ to SQL accepts LoadOptions only before the context runs its first
                    // query, so they are set first; they make each returned transmitter carry its
                    // ReceiversTransmitters, readable after the context is gone.
                    DataLoadOptions opt = new DataLoadOptions();
                    opt.LoadWith<Transmitters>(t => t.ReceiversTransmitters);
                    dataContext.LoadOptions = opt;

                    var transmitters = dataContext.Transmitters;
                    var bindings = dataContext.ReceiversTransmitters;
                    var query = transmitters.Join(bindings, t => t.ID, r => r.TransmitterID, (t, r) => new {t, r})
                        .Where(h => h.r.ReceiverID == receiverId)
                        .OrderBy(h => h.t.SerialNo)
                        .ThenBy(h => h.t.Name)
                        .Select(h => h.t);
                    result = new ObservableCollection<Transmitters>(query.ToList());
                }
            }

            return result;
        }

        /// <summary>
        /// Stores a set of transmitters for one receiver in two submits: existing records are
        /// updated, unknown ones inserted, and then every entry gets a fresh binding row to the
        /// receiver carrying the key settings of the bindings template.
        /// </summary>
        public static void SaveReceiverTransmitterBindings(ObservableCollection<Transmitters> serials, ReceiversTransmitters bindings, Receivers receiver)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // delete existing bindings
                    string transmitterIds = string.Join(",", serials.Where(t => 0 != t.ID).Select(t => t.ID.ToString()).ToArray());
                    // Entries with ID 0 are left out of the list, so when all entries are new the
                    // string is empty and the delete is skipped, which also avoids an empty IN ()
                    // clause.
                    if (!string.IsNullOrEmpty(transmitterIds))
                    {
                        string deleteQuery = string.Format("Delete FROM ReceiversTransmitters WHERE TransmitterID IN ({0}) AND ReceiverID = {1};", transmitterIds, receiver.ID);
                        // The delete runs through its own connection from GetConnection, outside
                        // the data context, and before the context loads any binding rows.
                        DataProviderBase.ExecuteQuery(DataProviderBase.GetConnection(), deleteQuery);
                    }
                    SerialNoComparer comparer = new SerialNoComparer();
                    // The comparer decides in the Except call below which entries of serials count
                    // as already stored; its CompareByRfid setting follows receiver.IsRfid, where
                    // a null flag counts as false.
                    comparer.CompareByRfid = receiver.IsRfid == true;
                    // Existing transmitters are identified by their Ids and updated
                    IEnumerable<int> ids = serials.Select(s => s.ID);
                    // The id list becomes an SQL IN clause; the records loaded here are the ones
                    // the context tracks and updates on the first SubmitChanges.
                    var existingTransmitters = dataContext.Transmitters.Where(t => ids.Contains(t.ID)).ToList();
                    // Single throws if the receiver's folder row is missing or found twice; every
                    // updated transmitter is moved into that folder's FolderIdForTransmitters.
                    int folderIdForTransmitters = dataContext.Folders.Single(f => f.ID == receiver.FolderID).FolderIdForTransmitters;
                    foreach (var transmitter in existingTransmitters)
                    {
                        // Hack: If the binding was made via Number->Save instead of Rfid->Save, FreeVirtual was not set to false
                        transmitter.IsFreeVirtual = false;
                        // update the name
                        Transmitters t = serials.Where(t2 => t2.ID == transmitter.ID).Single();
                        // The Single lookup above throws when serials holds two entries with the
                        // same ID, so the caller's list must have distinct IDs.
                        transmitter.Name = t.Name;
                        transmitter.ObjektID = folderIdForTransmitters;
                        transmitter.IsUseKey = receiver.IsUseKey;
                        // Only the serial of the receiver's kind is copied from the caller's
                        // entry; the other serial column of the stored record keeps its value.
                        if (receiver.IsRfid == true)
                        {
                            transmitter.SerialNoRfid = t.SerialNoRfid;
                        } else
                        {
                            transmitter.SerialNo = t.SerialNo;
                        }
                    }

                    // New transmitters
                    var newTransmitters = serials.Except(existingTransmitters, comparer);
                    // Except is lazy and runs here, comparing the caller's objects with the loaded
                    // records through the comparer rather than by reference, and it also drops
                    // entries the comparer sees as equal to each other.
                    dataContext.Transmitters.InsertAllOnSubmit(newTransmitters);

                    // This submit has to come before the binding loop, which reads transmitter.ID
                    // for every entry, including the entries inserted just now.
                    dataContext.SubmitChanges();

                    // assign transmitter to receiver
                    foreach (Transmitters transmitter in serials)
                    {
                        // Every binding gets the same four relay and on/off values from the
                        // template; the template's own ReceiverID and TransmitterID are not used.
                        ReceiversTransmitters rt = new ReceiversTransmitters()
                        {
                            ReceiverID = receiver.ID,
                            Key1Relais = bindings.Key1Relais,
                            Key2Relais = bindings.Key2Relais,
                            Key3Relais = bindings.Key3Relais,
                            Key4Relais = bindings.Key4Relais,
                            Key1OnOrOff = bindings.Key1OnOrOff,
                            Key2OnOrOff = bindings.Key2OnOrOff,
                            Key3OnOrOff = bindings.Key3OnOrOff,
                            Key4OnOrOff = bindings.Key4OnOrOff,
                        };
                        rt.TransmitterID = transmitter.ID;
                        dataContext.ReceiversTransmitters.InsertOnSubmit(rt);
                    }
                    dataContext.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// LoadWith loads the bindings and, through them, their receivers with the transmitter, so
        /// callers can walk transmitter to binding to receiver after disposal; FirstOrDefault
        /// returns null when no record matches.
        /// </summary>
        public static Transmitters FindTransmitterBySerialNo(int serialNo)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    DataLoadOptions opt = new DataLoadOptions();
                    opt.LoadWith<Transmitters>(t => t.ReceiversTransmitters);
                    opt.LoadWith<ReceiversTransmitters>(rt => rt.Receivers);
                    dataContext.LoadOptions = opt;
                    return dataContext.Transmitters.Where(t => t.SerialNo == serialNo).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Matches a record whose regular or RFID serial equals the number; with several matches,
        /// the one returned is not fixed because the query has no order.
        /// </summary>
        public static Transmitters FindTransmitterByRfidOrIrpSerialNo(int serialNo)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    DataLoadOptions opt = new DataLoadOptions();
                    opt.LoadWith<Transmitters>(t => t.ReceiversTransmitters);
                    opt.LoadWith<ReceiversTransmitters>(rt => rt.Receivers);
                    dataContext.LoadOptions = opt;
                    return dataContext.Transmitters.Where(t => t.SerialNo == serialNo || t.SerialNoRfid == serialNo).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Same eager loading as FindTransmitterBySerialNo, but the match is on the RFID serial
        /// only.
        /// </summary>
        public static Transmitters FindTransmitterByRfidSerialNo(int serialNoRfid)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    DataLoadOptions opt = new DataLoadOptions();
                    opt.LoadWith<Transmitters>(t => t.ReceiversTransmitters);
                    opt.LoadWith<ReceiversTransmitters>(rt => rt.Receivers);
                    dataContext.LoadOptions = opt;
                    return dataContext.Transmitters.Where(t => t.SerialNoRfid == serialNoRfid).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Looks the record up by the OriginalSerialNo that StoreLostIndicesAndOriginalSerNo and
        /// the move methods write.
        /// </summary>
        public static Transmitters FindTransmitterByOriginalSerialNo(int serialNo)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    DataLoadOptions opt = new DataLoadOptions();
                    opt.LoadWith<Transmitters>(t => t.ReceiversTransmitters);
                    opt.LoadWith<ReceiversTransmitters>(rt => rt.Receivers);
                    dataContext.LoadOptions = opt;
                    return dataContext.Transmitters.Where(t => t.OriginalSerialNo == serialNo).FirstOrDefault();
                }
            }
        }

        public static List<Transmitters> GetSerialsForTechnicianIds(List<int> ids)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // A null TechnicianID is compared as 0, so records without a technician are
                    // returned when ids contains 0; an empty ids list returns no records.
                    return dataContext.Transmitters.Where(t => ids.Contains(t.TechnicianID ?? 0)).ToList();
                }
            }
        }

        /// <summary>
        /// A null TechnicianID never equals id, so records without a technician are never returned
        /// here.
        /// </summary>
        public static ObservableCollection<Transmitters> GetTransmittersForTechnician(int id)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    return new ObservableCollection<Transmitters>(
                        dataContext.Transmitters.Where(t => t.TechnicianID == id).ToList());
                }
            }
        }

        // creates virtual serial numbers starting at the given number
        public static int CreateVirtualSerialNumbers(int start, int amount)
        {
            // Fills the half-open range start to start + amount - 1; for example start 1000 and
            // amount 5 cover 1000 to 1004, and if 1002 exists four records are added and 4 is
            // returned.
            int added = 0;
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // Nothing to do if all serial numbers of the range already exist
                    int existing = dataContext.Transmitters.Where(v => v.SerialNo >= start && v.SerialNo < start + amount).Count();
                    // Counting every row in the range allows an early exit without per-number
                    // queries; with amount zero or negative the count 0 already meets the bound
                    // and 0 is returned.
                    if (existing >= amount)
                    {
                        return 0;
                    }

                    for (int number = start; number < start + amount; number++)
                    {
                        // Each number is checked with its own query; pending inserts are not seen
                        // by these counts, which does not matter because each number is visited
                        // once.
                        int found = dataContext.Transmitters.Where(v => v.SerialNo == number).Count();
                        if (found == 0)
                        {
                            // A new virtual record carries the number in both serial columns and
                            // starts free, with an empty name and IsUseKey set.
                            Transmitters s = new Transmitters()
                            {
                                SerialNo = number,
                                SerialNoRfid = number,
                                Name = string.Empty,
                                IsFreeVirtual = true,
                                IsUseKey = true
                            };
                            dataContext.Transmitters.InsertOnSubmit(s);
                            added++;
                        }
                    }

                    // All inserts go in one submit, so a failing insert leaves none of the range
                    // stored.
                    dataContext.SubmitChanges();
                }
            }
            return added;
        }

        public static int CountAvailableVirtualSerials()
        {
            int count;
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // Setting Log sends the SQL text the context generates to the console output.
                    dataContext.Log = System.Console.Out;
                    count = CountVirtuals.Invoke(dataContext);
                }
            }
            return count;
        }

        public static IList<Transmitters> FetchVirtualSerials(int anzahl)
        {
            IList<Transmitters> serials;
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // Takes the first anzahl free records in no defined order; a count of zero
                    // yields an empty list. Fetching leaves IsFreeVirtual unchanged;
                    // SaveReceiverTransmitterBindings clears it when it stores these records.
                    serials = dataContext.Transmitters.Where(t => t.IsFreeVirtual == true).Take(anzahl).ToList();
                }
            }
            return serials;
        }

        public static IList<Transmitters> GetTransmittersInRange(int start, int stop)
        {
            IList<Transmitters> serials;
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // Both bounds are inclusive and either serial column may match, so start 100
                    // and stop 199 return a record with no regular serial and RFID serial 150;
                    // results are ordered by the regular serial.
                    serials = dataContext.Transmitters.Where(v =>
                            (null != v.SerialNo && v.SerialNo >= start && v.SerialNo <= stop) ||
                            (null != v.SerialNoRfid && v.SerialNoRfid >= start && v.SerialNoRfid <= stop)
                            ).OrderBy(v => v.SerialNo).ToList();
                }
            }
            return serials;
        }
        public static int GetVirtualSerialsInRangeCount(int start, int stop)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // Counts every transmitter whose regular serial lies in the inclusive range,
                    // whether free or not; CreateVirtualSerialNumbers uses an exclusive upper
                    // bound instead.
                    return dataContext.Transmitters.Where(v => v.SerialNo >= start && v.SerialNo <= stop).Count();
                }
            }
        }

        // Remove the receiver assignment
        public static void DeleteTransmitterReceiverBindings(IList<Transmitters> transmitters, Receivers receiver)
        {
            // An empty list does nothing. Otherwise three statements run in this order, because
            // the last two test with NOT EXISTS for bindings left after the first one removes this
            // receiver's links.
            if (transmitters.Count > 0)
            {
                string ids = string.Join(",", transmitters.Select(t => t.ID.ToString()).ToArray());
                string deleteBindings = string.Format("Delete FROM ReceiversTransmitters WHERE TransmitterID IN ({0}) AND ReceiverID = {1};", ids, receiver.ID);

                // A transmitter bound to receivers A and B keeps its state when unbound from A;
                // once it is unbound from B as well it has no binding left and, if its serial is
                // in the virtual range, becomes free again.
                string freeVirtuals = string.Format("UPDATE Transmitters SET IsFreeVirtual = 1 WHERE ID IN ({0}) AND SerialNo BETWEEN {1} AND {2} AND NOT EXISTS(SELECT 1 FROM ReceiversTransmitters AS RT WHERE RT.TransmitterID = Transmitters.ID)", ids, Transmitters.VIRTUAL_SERIAL_MIN_VALUE, Transmitters.VIRTUAL_SERIAL_MAX_VALUE);

                // Clears the folder of every listed transmitter that no longer has any binding,
                // whatever its serial.
                string clearFolders = string.Format("UPDATE Transmitters SET ObjektId = NULL WHERE ID IN ({0}) AND NOT EXISTS(SELECT 1 FROM ReceiversTransmitters AS RT WHERE RT.TransmitterID = Transmitters.ID)", ids);
              
                string[] queries = new string[] { deleteBindings, freeVirtuals, clearFolders };
                DataProviderBase.ExecuteQueries(DataProviderBase.GetConnection(), queries);
            }
        }

        /// <summary>
        /// Every element is cast to Transmitters in the loop, so an element of another type throws
        /// InvalidCastException partway through and earlier elements stay changed.
        /// </summary>
        public static void DeleteTransmitters(System.Collections.IList transmitters)
        {
            // resets all settings without actually deleting the transmitter completely
            foreach (Transmitters t in transmitters)
            {
                string updt;
                // A null SerialNo fails both comparisons and takes the else branch, so such a
                // record is not made free.
                if (t.SerialNo >= Transmitters.VIRTUAL_SERIAL_MIN_VALUE && t.SerialNo <= Transmitters.VIRTUAL_SERIAL_MAX_VALUE)
                {
                    updt = String.Format("UPDATE Transmitters SET IsFreeVirtual = 1, OriginalSerialNo = NULL, ObjektId=NULL, TechnicianId=Null, Name='' WHERE ID = {0}", t.ID);
                }
                else
                {
                    updt = String.Format("UPDATE Transmitters SET ObjektId=NULL, TechnicianId=Null, Name='' WHERE ID = {0}", t.ID); 
                }

                // Removes the transmitter's bindings to all receivers, not just one, before the
                // reset; each transmitter's two statements run as a separate ExecuteQueries call.
                string delete = string.Format("Delete FROM ReceiversTransmitters WHERE TransmitterID = {0};", t.ID);
                string[] queries = new string[] { delete, updt };
                DataProviderBase.ExecuteQueries(DataProviderBase.GetConnection(), queries);
            }
        }

        public static void SaveTransmitter(Transmitters transmitter)
        {
            SaveTransmitters(new List<Transmitters> { transmitter });
        }

        /// <summary>
        /// Merges the caller's objects into the database: each is looked up by ID and either
        /// inserted as it is or copied onto the stored record, and one SubmitChanges writes the
        /// whole list.
        /// </summary>
        public static void SaveTransmitters(IList<Transmitters> transmitters)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // load and merge
                    foreach (Transmitters transmitter in transmitters)
                    {
                        Transmitters result = dataContext.Transmitters.Where(tr => tr.ID == transmitter.ID).FirstOrDefault();

                        if (null == result)
                        {
                            // With no stored row, the caller's own object is handed to this
                            // context for insertion.
                            dataContext.Transmitters.InsertOnSubmit(transmitter);
                        }
                        else
                        {
                            // Copying onto the loaded instance lets the context's change tracking
                            // see the new values, which the caller's detached object could not.
                            DataProviderBase.CopyObjectProperties(transmitter, result);
                        }
                    }
                    dataContext.SubmitChanges();
                }
            }
        }

        public static ObservableCollection<Transmitters> GetTransmittersByFolderId(int id)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // The compiled query filters on ObjektID and orders by regular serial.
                    return new ObservableCollection<Transmitters>(Transmitters4Folder(dataContext, id).ToList());
                }
            }
        }

        public static ObservableCollection<Transmitters> GetTransmittersByTechnicianId(int id)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // Records with a null TechnicianID never match id.
                    return new ObservableCollection<Transmitters>(dataContext.Transmitters.Where(t => t.TechnicianID == id).ToList());
                }
            }
        }

        /// <summary>
        /// Merges the record found by OriginalSerialNo equal to serial (other than id) into the
        /// record id and deletes it; returns the record id, unchanged when the merge does not
        /// apply, or null when id is unknown.
        /// </summary>
        public static Transmitters UniteSplitTransmitters(int id, int serial)
        {

            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    Transmitters uniteWith = dataContext.Transmitters.Where(t => t.ID == id).FirstOrDefault();
                    Transmitters separated = dataContext.Transmitters.Where(t => t.OriginalSerialNo == serial && t.ID != id).FirstOrDefault();
                    // The merge runs only when both records exist and sit in the same folder, as
                    // compared by ObjektID.
                    if (null != uniteWith && null != separated && uniteWith.ObjektID == separated.ObjektID)
                    {
                        // Links of the removed record carry over only where the receiver sits in
                        // the same folder and the kept record has no link to it yet. Others are deleted.
                        List<ReceiversTransmitters> separatedBindings = separated.ReceiversTransmitters.ToList();
                        addBindings(uniteWith, bindingsToUnlinkedReceivers(uniteWith, separatedBindings));
                        // All of the removed record's bindings are deleted, since addBindings
                        // added copies of the carried ones rather than moving the originals.
                        dataContext.ReceiversTransmitters.DeleteAllOnSubmit(separatedBindings);
                        dataContext.Transmitters.DeleteOnSubmit(separated);
                        dataContext.SubmitChanges();
                    }
                    // The returned entity was loaded by this context, which is disposed right
                    // after.
                    return uniteWith;
                }
            }
        }

        /// <summary>
        /// Moves the RFID serial moveTo onto the record that holds or held moveFromOriginalSerial
        /// and records the RFID lost index. For moveTo 110 and moveFromOriginalSerial 190, the
        /// record with RFID serial 110 gives it up to the record for 190, and a placeholder takes
        /// that record's old RFID serial.
        /// </summary>
        public static Transmitters RfidMove(int moveFrom, int moveFromOriginalSerial, int moveTo, int lostIndex)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {
                    // The record holding the RFID serial moveTo is kept in the variable
                    // moveFromTr; the variable names stay as they stand.
                    Transmitters moveFromTr = dataContext.Transmitters.Where(t => t.SerialNoRfid == moveTo).FirstOrDefault();
                    // The target is looked up by original serial first, then by RFID serial, then
                    // by regular serial; a fallback is tried only while no record has been found.
                    Transmitters moveToTr = dataContext.Transmitters.Where(t => t.OriginalSerialNo == moveFromOriginalSerial).FirstOrDefault();
                    if (moveToTr == null)
                    {
                        // The RFID match also requires the regular serial to be null or the same
                        // number, so a record whose two serials differ is not taken here.
                        moveToTr = dataContext.Transmitters.Where(t => t.SerialNoRfid == moveFromOriginalSerial &&
                                                                        (null == t.SerialNo || t.SerialNo == moveFromOriginalSerial)).FirstOrDefault();
                    }

                    if (moveToTr == null)
                    {
                        moveToTr = dataContext.Transmitters.Where(t => t.SerialNo == moveFromOriginalSerial &&
                                                                        (null == t.SerialNoRfid || t.SerialNoRfid == moveFromOriginalSerial)).FirstOrDefault();

                    }
                    // if moveFrom == moveTo, move is identical to setting the lostIndex in the properties dialog
                    if (moveFrom == moveTo || null == moveToTr)
                    {
                        // With no target, or moveFrom equal to moveTo, only the original serial
                        // and RFID lost index are written to the record holding moveTo.
                        moveFromTr.OriginalSerialNo = moveFromOriginalSerial;
                        moveFromTr.LostIndexRfid = lostIndex;
                        dataContext.SubmitChanges();
                        return moveFromTr;
                    }

                    // If the original serial numbers of both units are the same and not null, this means,
                    // that the unit was moved, but wrongly placed.
                    //
                    // Example: Unit 110 lost, thought it was unit 190, found 190, and placed it in folder of 110.
                    // It will rf-register as unit 110 but original serial still 190. Later on, it is realized
                    // that it is indeed unit 190. 
                    //
                    // In this case, bindings and serial numbers are properly trasferred, and no new unit is created.
                    //
                    if (null != moveToTr && moveToTr.OriginalSerialNo == moveFromTr.OriginalSerialNo)
                    {
                        // Both original serials equal but null does not count as the same unit,
                        // and the code falls through to the placeholder path.
                        if (null != moveToTr.OriginalSerialNo)
                        {
                            // The target takes the RFID serial of the record that is deleted
                            // below, so the serial survives on exactly one record.
                            moveToTr.SerialNoRfid = moveFromTr.SerialNoRfid;
                            moveToTr.LostIndexRfid = lostIndex;
                            // Only bindings to RFID receivers are carried over, and only to
                            // receivers the target is not linked to yet.
                            var mergedBindings = moveFromTr.ReceiversTransmitters.Where(rt => rt.Receivers.IsRfid == true).ToList();
                            addBindings(moveToTr, bindingsToUnlinkedReceivers(moveToTr, mergedBindings));
                            dataContext.ReceiversTransmitters.DeleteAllOnSubmit(mergedBindings);
                            dataContext.Transmitters.DeleteOnSubmit(moveFromTr);
                            dataContext.SubmitChanges();
                            return moveToTr;
                        }
                    }

                    // The placeholder's RFID serial is read from the target here, before the
                    // target's RFID serial is overwritten further down, and its lost index is one
                    // below the new one.
                    Transmitters newTransmitter = new Transmitters()
                    {
                        // The newly generated transmitter is the decoy influenced by the old transmitter and needs
                        // to be updated manually
                        LostIndexRfid = lostIndex - 1,
                        SerialNoRfid = moveToTr.SerialNoRfid,
                        Name = "---",
                        ObjektID = moveFromTr.ObjektID
                    };

                    dataContext.Transmitters.InsertOnSubmit(newTransmitter);

                    // assign ID=0 transmitter instance to parent receivers
                    List<ReceiversTransmitters> garbageBindings = moveToTr.ReceiversTransmitters.Where(rt => rt.Receivers.IsRfid == true).ToList<ReceiversTransmitters>();
                    // The placeholder's ID is still 0 until the submit; its copies are added
                    // through its ReceiversTransmitters collection.
                    addBindings(newTransmitter, garbageBindings);
                    // The originals are deleted after copying; bindings that addBindings skipped
                    // for a folder mismatch are dropped as well.
                    dataContext.ReceiversTransmitters.DeleteAllOnSubmit(garbageBindings);

                    // update moveTo transmitter Id
                    moveToTr.SerialNoRfid = moveTo;
                    // Together with the cleared RFID serial of the other record, this leaves
                    // moveTo on the target only.
                    moveToTr.LostIndexRfid = lostIndex;
                    // These bindings go to the target without the bindingsToUnlinkedReceivers
                    // filter, apart from the folder check in addBindings.
                    var movedBindings = moveFromTr.ReceiversTransmitters.Where(rt => rt.Receivers.IsRfid == true).ToList();
                    addBindings(moveToTr, movedBindings);
                    dataContext.ReceiversTransmitters.DeleteAllOnSubmit(movedBindings);
                    // The target keeps moveFromOriginalSerial as its original serial, so a later
                    // call finds it on the first lookup.
                    moveToTr.OriginalSerialNo = moveFromOriginalSerial;

                    // The record that held moveTo stays in the database without an RFID serial.
                    moveFromTr.SerialNoRfid = null;

                    dataContext.SubmitChanges();
                    return newTransmitter;
                }

            }
        }

        /// <summary>
        /// Mirrors RfidMove for the regular serial, LostIndex and bindings to receivers whose
        /// IsRfid is not true, including null, and tries the regular serial before the RFID serial
        /// when looking for the target.
        /// </summary>
        public static Transmitters RegularMove(int moveFrom, int moveFromOriginalSerial, int moveTo, int lostIndex)
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                using (Tvs dataContext = new Tvs(connection))
                {

                    // The record holding the regular serial moveTo is kept in moveFromTr, as in
                    // RfidMove.
                    Transmitters moveFromTr = dataContext.Transmitters.Where(t => t.SerialNo == moveTo).FirstOrDefault();
                   
                    Transmitters moveToTr = dataContext.Transmitters.Where(t => t.OriginalSerialNo == moveFromOriginalSerial).FirstOrDefault();
                    if (moveToTr == null)
                    {
                        // The regular serial is tried before the RFID one here, the reverse of
                        // RfidMove's fallback order.
                        moveToTr = dataContext.Transmitters.Where(t => t.SerialNo == moveFromOriginalSerial &&
                                                                        (null == t.SerialNoRfid || t.SerialNoRfid == moveFromOriginalSerial)).FirstOrDefault();
                    }

                    if (moveToTr == null)
                    {
                        moveToTr = dataContext.Transmitters.Where(t => t.SerialNoRfid == moveFromOriginalSerial &&
                                                                        (null == t.SerialNo || t.SerialNo == moveFromOriginalSerial)).FirstOrDefault();

                    }

                    // if moveFrom == moveTo, move is identical to setting the lostIndex in the properties dialog
                    if (moveFrom == moveTo || null == moveToTr)
                    {
                        // Only the original serial and the regular lost index change in this case.
                        moveFromTr.OriginalSerialNo = moveFromOriginalSerial;
                        moveFromTr.LostIndex = lostIndex;
                        dataContext.SubmitChanges();
                        return moveFromTr;
                    }

                    // If the original serial numbers of both units are the same and not null, this means,
                    // that the unit was moved, but wrongly placed.
                    //
                    // Example: Unit 110 lost, thought it was unit 190, found 190, and placed it in folder of 110.
                    // It will rf-register as unit 110 but original serial still 190. Later on, it is realized
                    // that it is indeed unit 190. 
                    //
                    // In this case, bindings and serial numbers are properly trasferred, and no new unit is created.
                    //
                    if (null != moveToTr && moveToTr.OriginalSerialNo == moveFromTr.OriginalSerialNo )
                    {
                        if (null != moveToTr.OriginalSerialNo)
                        {
                            // The target takes the regular serial of the record deleted below.
                            moveToTr.SerialNo = moveFromTr.SerialNo;
                            moveToTr.LostIndex = lostIndex;
                            // Bindings to non-RFID receivers are carried over only for receivers
                            // the target is not linked to yet.
                            var mergedBindings = moveFromTr.ReceiversTransmitters.Where(rt => rt.Receivers.IsRfid != true).ToList();
                            addBindings(moveToTr, bindingsToUnlinkedReceivers(moveToTr, mergedBindings));
                            dataContext.ReceiversTransmitters.DeleteAllOnSubmit(mergedBindings);
                            dataContext.Transmitters.DeleteOnSubmit(moveFromTr);
                            dataContext.SubmitChanges();
                            return moveToTr;
                        }
                    }
                    // The placeholder takes the target's current regular serial before it is
                    // replaced with moveTo.
                    Transmitters newTransmitter = new Transmitters()
                    {
                        // The newly generated transmitter is the decoy influenced by the old transmitter and needs
                        // to be updated manually
                        LostIndex = lostIndex - 1,
                        SerialNo = moveToTr.SerialNo,
                        Name = "---",
                        ObjektID = moveFromTr.ObjektID
                    };

                    dataContext.Transmitters.InsertOnSubmit(newTransmitter);

                    // assign ID=0 transmitter instance to parent receivers
                    var garbageBindings = moveToTr.ReceiversTransmitters.Where(rt => rt.Receivers.IsRfid != true).ToList();
                    // The target's non-RFID bindings are copied to the placeholder whose folder
                    // matches, then the originals are deleted.
                    addBindings(newTransmitter, garbageBindings);
                    dataContext.ReceiversTransmitters.DeleteAllOnSubmit(garbageBindings);

                    // update moveTo transmitter Id
                    moveToTr.SerialNo = moveTo;
                    // The target now holds moveTo and the new lost index; the other record's
                    // regular serial is cleared below.
                    moveToTr.LostIndex = lostIndex;
                    var movedBindings = moveFromTr.ReceiversTransmitters.Where(rt => rt.Receivers.IsRfid != true).ToList();
                    addBindings(moveToTr, movedBindings);
                    dataContext.ReceiversTransmitters.DeleteAllOnSubmit(movedBindings);
                    moveToTr.OriginalSerialNo = moveFromOriginalSerial;

                    // The record that held moveTo keeps its row but no regular serial.
                    moveFromTr.SerialNo = null;

                    dataContext.SubmitChanges();
                    return newTransmitter;

                }

            }

        }

        //
        // Merges receiver assignments which are not present.
        //
        private static void addBindings(Transmitters transmitter, List<ReceiversTransmitters> bindingsToMove)
        {
            // Copies only bindings whose receiver's folder has FolderIdForTransmitters equal to
            // the transmitter's ObjektID; others are skipped. It does not check for links the
            // transmitter already has, so callers filter first when needed.
            foreach (ReceiversTransmitters rt in bindingsToMove)
            {
                if (rt.Receivers.Folders.FolderIdForTransmitters == transmitter.ObjektID)
                {
                    ReceiversTransmitters newBinding = new ReceiversTransmitters();
                    // Each kept binding is copied onto a new instance instead of being moved,
                    // which leaves the original free for the caller to delete.
                    DataProviderBase.CopyObjectProperties(rt, newBinding);
                    transmitter.ReceiversTransmitters.Add(newBinding);
                }
            }
        }

        //
        // The bindings to receivers the transmitter has no link to yet, for merging into a record
        // that keeps its own links.
        //
        private static List<ReceiversTransmitters> bindingsToUnlinkedReceivers(Transmitters transmitter, List<ReceiversTransmitters> bindings)
        {
            // Keeps the bindings whose receiver is not among the transmitter's own links; for a
            // transmitter linked to receivers 3 and 5 and bindings for 5 and 7, only 7 remains.
            // ToList fixes the result before addBindings changes the collection.
            return bindings.Where(b => transmitter.ReceiversTransmitters.All(u => u.ReceiverID != b.ReceiverID)).ToList();
        }

        /// <summary>
        /// Writes both lost indices and the original serial to one transmitter after clearing that
        /// original serial from every record.
        /// </summary>
        public static void StoreLostIndicesAndOriginalSerNo(int transmitterId, int lostindex, int lostindexRfid, int serial)
        {
            // The raw update and the context share this connection.
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                // Remove any transmitter with this original serial number
                // since it might become assigned by mistake in the next wireless-search move
                // otherwise. There will probably be only one transmitter **not** moved.

                removeOriginalSerialNumberFromAllTransmitters(connection, serial);

                // The context is created after the clearing update, so the record loaded here no
                // longer has the old value and the new one is not wiped by that update.
                using (Tvs dataContext = new Tvs(connection))
                {
                    // FirstOrDefault yields null for an unknown ID, and the next line then
                    // dereferences it.
                    Transmitters tr = dataContext.Transmitters.Where(t => t.ID == transmitterId).FirstOrDefault();
                    tr.LostIndex = lostindex;
                    tr.LostIndexRfid = lostindexRfid;
                    tr.OriginalSerialNo = serial;
                    dataContext.SubmitChanges();
                }

            }
        }

        /// <summary>
        /// Clears OriginalSerialNo on every record holding serial, right away, without the data
        /// context.
        /// </summary>
        private static void removeOriginalSerialNumberFromAllTransmitters(SqlCeConnection connection, int serial)
        {
             SqlCeCommand cmd = connection.CreateCommand();
             cmd.CommandText = String.Format("Update Transmitters SET OriginalSerialNo = NULL WHERE OriginalSerialNo = {0}", serial);
             // The command runs on the connection passed in, the one
             // StoreLostIndicesAndOriginalSerNo uses.
             cmd.ExecuteNonQuery();
        }
        #endregion

    }
}
