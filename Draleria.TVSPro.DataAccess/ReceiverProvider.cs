/*
 * Provides static LINQ to SQL data access over a SQL Server Compact database for receiver records
 * and their bindings to transmitters. Every public method opens its own connection through
 * DataProviderBase.GetConnection, wraps it in a Tvs context and disposes both before returning, so
 * the context that loaded any returned entity is gone when the caller receives it. Updates load
 * the stored row and copy the caller's values onto it with DataProviderBase.CopyObjectProperties,
 * so change tracking sees them. Saving bindings runs CreateOrUpdateReceiver, then
 * CreateOrUpdateTransmitter for each binding, and commits every insert, update and delete in one
 * SubmitChanges.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Draleria.TVSPro.DTO;

namespace Draleria.TVSPro.DataAccess
{
    public static class ReceiverProvider
    {
        #region GetAllReceivers

        /// <summary>
        /// Compiled once and reused on each call with a fresh context; filters by folder and sorts
        /// by name in SQL.
        /// </summary>
        public static Func<Tvs,int,IOrderedQueryable<Receivers>> Receivers4Folder = CompiledQuery.Compile((Tvs context,int folderId)=> 
            from r in context.Receivers
            where r.FolderID == folderId
            orderby r.Name
            select r);

        public static ObservableCollection<Receivers> GetAllReceivers()
        {
            ObservableCollection<Receivers> receivers;
            using (SqlCeConnection conn = DataProviderBase.GetConnection())
            {
                using (Tvs context = new Tvs(conn))
                {
                    var results = from r in context.Receivers select r;
                    // The OrderBy runs in SQL, and ToList executes the query while the context is
                    // still open; a deferred query returned past the using blocks would run
                    // against a disposed context.
                    receivers = new ObservableCollection<Receivers>(results.OrderBy(r => r.Name).ToList());
                }
            }
            return receivers;
        }

        #endregion

        #region GetReceiversByFolderId

        public static ObservableCollection<Receivers> GetReceiversByFolderId(int folderId)
        {
            ObservableCollection<Receivers> receivers;
            using (SqlCeConnection conn = DataProviderBase.GetConnection())
            {
                using (Tvs context = new Tvs(conn))
                {
                    // ToList forces the compiled query to execute before the context is disposed.
                    receivers = new ObservableCollection<Receivers>(Receivers4Folder(context, folderId).ToList());
                }
            }
            return receivers;
        }

        #endregion GetReceiversByFolderId


       #region AddReceiver

        public static void AddReceiver(Receivers receiver)
        {
            using (SqlCeConnection conn = DataProviderBase.GetConnection())
            {
                using (Tvs context = new Tvs(conn))
                {
                    // The caller's object is inserted as it is, so whatever it holds goes into the
                    // new row.
                    context.Receivers.InsertOnSubmit(receiver);
                    context.SubmitChanges();
                }
            }
        }

        #endregion AddReceiver

        #region UpdateReceiver

        /// <summary>
        /// Dynamic update
        /// </summary>
        /// <param name="receiver"></param>
        public static void UpdateReceiver(Receivers receiver)
        {
            using (SqlCeConnection conn = DataProviderBase.GetConnection())
            {
                using (Tvs context = new Tvs(conn))
                {
                    // Throws EntityDoesNotExistException when no row has the ID; otherwise the
                    // caller's values are copied onto the tracked row so SubmitChanges writes only
                    // what changed.
                    IQueryable<Receivers> receivers = context.Receivers.Where(r => r.ID == receiver.ID);
                    Receivers foundReceiver = receivers.FirstOrDefault();
                    if (foundReceiver == null)
                        throw new EntityDoesNotExistException("Error updating receiver: entity not found for updating");

                    DataProviderBase.CopyObjectProperties<Receivers>(receiver, foundReceiver);

                    context.SubmitChanges();
                }
            }
        }

        #endregion UpdateReceiver

        #region FindReceiverById

        public static Receivers FindReceiverById(int id)
        {
            Receivers recv;
            using (SqlCeConnection conn = DataProviderBase.GetConnection())
            {
                using (Tvs context = new Tvs(conn))
                {
                    IQueryable<Receivers> receivers = context.Receivers.Where(r => r.ID == id);
                    recv = receivers.FirstOrDefault();
                }
            }
            return recv;
        }

        #endregion FindReceiverById

        #region DeleteReceiver

        public static void DeleteReceiver(int id)
        {
            using (SqlCeConnection conn = DataProviderBase.GetConnection())
            {
                using (Tvs context = new Tvs(conn))
                {
                    // An unknown ID is ignored: nothing is deleted and no error is raised.
                    Receivers receiver = context.Receivers.Where(r => r.ID == id).FirstOrDefault();
                    if (receiver != null)
                    {
                        context.Receivers.DeleteOnSubmit(receiver);
                        context.SubmitChanges();
                    }
                }
            }
        }

        #endregion DeleteReceiver

        #region Save Tx/Rx Bindings

        public static Receivers SaveReceiverAndReceiverTransmitterBindings(Receivers receiver)
        {
            using (SqlCeConnection conn = DataProviderBase.GetConnection())
            {
                using (Tvs context = new Tvs(conn))
                {
                    // Load options are set before the first query below because a context's load
                    // options cannot change once it has run a query; each binding then brings its
                    // transmitter with it.
                    var loadOptions = new DataLoadOptions();
                    loadOptions.LoadWith<ReceiversTransmitters>(rt => rt.Transmitters);
                    context.LoadOptions = loadOptions;
                    // Writes the generated SQL to the console.
                    context.Log = Console.Out;

                    var newReceiver = CreateOrUpdateReceiver(context, receiver);
                    // Single throws if no folder or more than one folder has the receiver's
                    // FolderID, so the folder must exist before saving.
                    int folderIdForTransmitters = context.Folders.Single(f => f.ID == receiver.FolderID).FolderIdForTransmitters;

                    // Walks the caller's bindings, not the stored ones; the stored ones are
                    // already queued for deletion, so the saved set replaces the old set.
                    foreach (ReceiversTransmitters binding in receiver.ReceiversTransmitters)
                    {
                        var txToBind = CreateOrUpdateTransmitter(context, binding, folderIdForTransmitters);

                        // A fresh binding is inserted instead of the caller's object; assigning
                        // the two association entities ties it to rows that may only be inserted
                        // in this same submit.
                        var newBinding = new ReceiversTransmitters();
                        DataProviderBase.CopyObjectProperties<ReceiversTransmitters>(binding, newBinding);

                        newBinding.Transmitters = txToBind;
                        newBinding.Receivers = newReceiver;
                        context.ReceiversTransmitters.InsertOnSubmit(newBinding);
                    }

                    // One submit commits the receiver, transmitters, deleted old bindings and new
                    // bindings together.
                    context.SubmitChanges();

                    return newReceiver;
                }
            }
        }

        /// <summary>
        /// update (copy non-keys) or create
        /// </summary>
        /// <param name="context"></param>
        /// <param name="receiver"></param>
        /// <returns></returns>
        private static Receivers CreateOrUpdateReceiver(Tvs context, Receivers receiver)
        {
            // An ID that matches no row means a new receiver.
            var foundReceiver = context.Receivers.Where(r => r.ID == receiver.ID).FirstOrDefault();
            bool createNew = false;

            if (foundReceiver == null )
            {
                createNew = true;
                foundReceiver = new Receivers();

                DataProviderBase.CopyObjectProperties<Receivers>(receiver, foundReceiver);
                // FolderID is set again after the copy so the new row always carries the caller's
                // folder.
                foundReceiver.FolderID = receiver.FolderID;
            }
            else
            {
                // On update the stored relay names and IsUseKey survive: the names are written
                // onto the caller's object before the copy (so the caller's object is changed),
                // and IsUseKey is restored afterwards, with a stored null becoming false.
                bool isUseKey = foundReceiver.IsUseKey == true;
                receiver.NameRelais1 = foundReceiver.NameRelais1;
                receiver.NameRelais2 = foundReceiver.NameRelais2;
                receiver.NameRelais3 = foundReceiver.NameRelais3;
                receiver.NameRelais4 = foundReceiver.NameRelais4;
                DataProviderBase.CopyObjectProperties<Receivers>(receiver, foundReceiver);
                foundReceiver.IsUseKey = isUseKey;
            }

            // An existing receiver has all its current bindings queued for deletion; the calling
            // loop recreates them.
            if (createNew)
                context.Receivers.InsertOnSubmit(foundReceiver);
            else
                context.ReceiversTransmitters.DeleteAllOnSubmit(foundReceiver.ReceiversTransmitters);

            return foundReceiver;
        }

        /// <summary>
        /// update (copy non-keys) or create
        /// </summary>
        /// <param name="context"></param>
        /// <param name="rt"></param>
        /// <param name="folderIdForTransmitters">the folder that new transmitters are filed under</param>
        /// <returns></returns>
        private static Transmitters CreateOrUpdateTransmitter(Tvs context, ReceiversTransmitters rt, int folderIdForTransmitters)
        {
            var newTransmitter = rt.Transmitters;
            // Matches on the serial of the binding's kind: SerialNoRfid when IsRfid is true,
            // otherwise SerialNo.
            var foundTransmitter = context.Transmitters.Where(t => (rt.IsRfid==true ? t.SerialNoRfid == newTransmitter.SerialNoRfid : t.SerialNo == newTransmitter.SerialNo )).FirstOrDefault();

            if (foundTransmitter == null)
            {
                // Fallback: a row holding the number in the other column with its own column
                // empty. Example: IsRfid true, incoming SerialNoRfid X; a row with SerialNo X and
                // SerialNoRfid null is found and gets SerialNoRfid X.
                foundTransmitter = context.Transmitters.Where(t => (rt.IsRfid == true ? t.SerialNo == newTransmitter.SerialNoRfid && null == t.SerialNoRfid : t.SerialNoRfid == newTransmitter.SerialNo && t.SerialNo == null)).FirstOrDefault();
                if (foundTransmitter != null)
                {
                    if (rt.IsRfid == true)
                    {
                        foundTransmitter.SerialNoRfid = newTransmitter.SerialNoRfid;
                    }
                    else
                    {
                        foundTransmitter.SerialNo = newTransmitter.SerialNo;
                    }
                }
                    
            }

            // Still no match, so a new transmitter is built from the incoming data, filed under
            // the given folder, with a null name stored as empty.
            if (foundTransmitter == null)
            {
                foundTransmitter = new Transmitters();

                DataProviderBase.CopyObjectProperties<Transmitters>(newTransmitter, foundTransmitter);
                foundTransmitter.ObjektID = folderIdForTransmitters;

                if (String.IsNullOrEmpty(foundTransmitter.Name))
                    foundTransmitter.Name = String.Empty;
                context.Transmitters.InsertOnSubmit(foundTransmitter);
            }

            // A free virtual serial found on the module is bound now, so it leaves the pool and is
            // filed with the receiver's transmitters.
            if (foundTransmitter.IsFreeVirtual == true)
            {
                foundTransmitter.IsFreeVirtual = false;
                foundTransmitter.ObjektID = folderIdForTransmitters;
            }

            // Skipped only when the stored index is null and the incoming one is null or 0;
            // otherwise the larger value is kept, so the index never drops. Stored 7, incoming 4
            // gives 7; stored null, incoming 5 gives 5; stored 3, incoming null gives 3.
            if ((foundTransmitter.LostIndex == null && (newTransmitter.LostIndex == null || newTransmitter.LostIndex == 0)) == false)
            {
                int newIndex = (newTransmitter.LostIndex == null ? 0 : newTransmitter.LostIndex.Value);
                int oldIndex = (foundTransmitter.LostIndex == null ? 0 : foundTransmitter.LostIndex.Value);

                foundTransmitter.LostIndex = Math.Max(newIndex, oldIndex);
            }

            // Same rule as above for the RFID lost index.
            if ((foundTransmitter.LostIndexRfid == null && (newTransmitter.LostIndexRfid == null || newTransmitter.LostIndexRfid == 0)) == false)
            {
                int newIndex = (newTransmitter.LostIndexRfid == null ? 0 : newTransmitter.LostIndexRfid.Value);
                int oldIndex = (foundTransmitter.LostIndexRfid == null ? 0 : foundTransmitter.LostIndexRfid.Value);

                foundTransmitter.LostIndexRfid = Math.Max(newIndex, oldIndex);
            }

            return foundTransmitter;
        }

        #endregion Save Tx/Rx Bindings

        #region ReceiverHasTechnicianTransmitter

        public static bool ReceiverHasTechnicianTransmitter(int id)
        {
            using (SqlCeConnection conn = DataProviderBase.GetConnection())
            {
                using (Tvs context = new Tvs(conn))
                {
                    // Any becomes an existence check in SQL; true when at least one transmitter
                    // bound to the receiver has a TechnicianID greater than zero.
                    return
                        (from rt in context.ReceiversTransmitters
                         where rt.ReceiverID == id
                         join t in context.Transmitters
                                  on rt.TransmitterID equals t.ID
                         where t.TechnicianID > 0
                         select t).Any();
                }
            }
        }
        #endregion

    }
}
