/*
 * Static data-access calls for folders arranged in a tree linked by ParentID. Each call opens its
 * own connection and Tvs context for one operation and disposes both before returning. Reads turn
 * query results into lists or entities that are already loaded, so callers get data they can use
 * after the context is gone. Updates copy the caller's values onto freshly loaded entities and
 * submit them. Deleting clears rows in the tag, technician, people and calendar tables before the
 * folder row, and DeleteAllFolders uses the listing and single-delete methods to clear folders
 * from the bottom up.
 */
using System.Linq;
using Draleria.TVSPro.DTO;
using System.Collections.ObjectModel;
using System.Data.SqlServerCe;
using System.Data.Linq;

namespace Draleria.TVSPro.DataAccess
{
    public static class FolderProvider
    {
        /// <summary>
        /// Top-level folders are those with a null ParentID, returned sorted by name. ToList runs
        /// the query inside the using block, because a deferred query would otherwise be enumerated
        /// after the context is disposed.
        /// </summary>
        public static ObservableCollection<Folders> GetTopFolders()
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                return new ObservableCollection<Folders>(tvs.Folders.Where(f => f.ParentID == null).OrderBy(f => f.Name).ToList());             
            }
        }

        /// <summary>
        /// Returns only the direct children of folder id, sorted by name; grandchildren are not
        /// included.
        /// </summary>
        public static ObservableCollection<Folders> GetSubFolders(int id)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                return new ObservableCollection<Folders>(tvs.Folders.Where(f => f.ParentID == id).OrderBy(f => f.Name).ToList());   
            }
        }

        public static ObservableCollection<Folders> GetAllFolders()
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                // Every folder regardless of level, flattened into one name-sorted list with no
                // hierarchy kept.
                var resultList = from f in tvs.Folders
                                 orderby f.Name
                                 select f;

                return new ObservableCollection<Folders>(resultList.ToList());
            }
        }

        public static void CreateFolder(Folders folder)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                // UpdateFolderInfo runs on the caller's object before the insert, so whatever it
                // sets is saved with the new row.
                folder.UpdateFolderInfo();

                tvs.Folders.InsertOnSubmit(folder);
                tvs.SubmitChanges();
            }
        }

        /// <summary>
        /// Loads the stored folder with its address and people, reconciles the address record,
        /// copies the caller's values onto the stored entity and submits. The caller's object
        /// itself is never attached to the context. Throws EntityDoesNotExistException when no row
        /// has the folder's ID.
        /// </summary>
        public static void UpdateFolder(ref Folders folder)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                var options = new DataLoadOptions();
                options.LoadWith<Folders>(f => f.Addresses);
                options.LoadWith<Folders>(f => f.People);
                tvs.LoadOptions = options;

                // The ID is copied into a local because a lambda cannot capture a ref parameter.
                int folderId = folder.ID;
                var folderQuery = tvs.Folders.Where(f => f.ID == folderId);
                var folderEntity = folderQuery.FirstOrDefault();

                if (folderEntity == null)
                    throw new EntityDoesNotExistException("The folder you tried to update does not exist");

                // There are three address cases. If nothing is stored but the caller has an
                // address, a new Addresses is attached and filled below. If one is stored but the
                // caller has none, the stored record is deleted. If both exist, the stored record
                // is kept and overwritten.
                if (folderEntity.Addresses == null)
                {
                    if (folder.Addresses != null)
                    {
                        folderEntity.Addresses = new Addresses();
                    }
                }
                else if(folder.Addresses == null)
                {
                    tvs.Addresses.DeleteOnSubmit(folderEntity.Addresses);
                    folderEntity.Addresses = null;
                }

                // Skipped when neither side has an address or the stored one was just removed.
                if (folderEntity.Addresses != null)
                {
                    DataProviderBase.CopyObjectProperties(folder.Addresses, folderEntity.Addresses);
                }
                
                // Folder fields are copied onto the tracked entity so the change tracker sees
                // them. UpdateFolderInfo then runs on that entity, and SubmitChanges writes the
                // address and folder changes together.
                DataProviderBase.CopyObjectProperties(folder, folderEntity);
                folderEntity.UpdateFolderInfo();

                tvs.SubmitChanges();
            }
        }

        /// <summary>
        /// A link row is inserted only when no row already pairs this folder and technician, so
        /// repeated calls leave a single link.
        /// </summary>
        public static void AddTechnicianToFolder(int folderId, int technicianId)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                var techFolder = tvs.TechniciansFolders.Where(tf => tf.FolderID == folderId && tf.TechnicianID == technicianId).FirstOrDefault();

                if (techFolder == null)
                {
                    techFolder = new TechniciansFolders
                    {
                        TechnicianID = technicianId,
                        FolderID = folderId
                    };

                    tvs.TechniciansFolders.InsertOnSubmit(techFolder);
                    tvs.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Has no effect when no link exists, so calling it twice changes nothing further.
        /// </summary>
        public static void RemoveTechnicianFromFolder(int folderId, int technicianId)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                var techFolder = tvs.TechniciansFolders.Where(tf => tf.FolderID == folderId && tf.TechnicianID == technicianId).FirstOrDefault();

                if (techFolder != null)
                {
                    tvs.TechniciansFolders.DeleteOnSubmit(techFolder);
                    tvs.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown id. Address, people and receivers are loaded eagerly in the
        /// same query, because the context is disposed before the caller reads them.
        /// </summary>
        public static Folders FindFolderById(int id)
        {
            var options = new DataLoadOptions();
            options.LoadWith<Folders>(f => f.Addresses);
            options.LoadWith<Folders>(f => f.People);
            options.LoadWith<Folders>(f => f.Receivers);

            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                tvs.LoadOptions = options;
                return tvs.Folders.Where(f => f.ID == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Removes the folder row and the rows that reference it by FolderID. Subfolders, which
        /// point to it through ParentID, are left in place. Order matters: the two link tables are
        /// cleared first, then ExecuteQueries removes people and calendar entries and, last of all,
        /// the folder itself.
        /// </summary>
        public static void DeleteFolder(int id)
        {
            using (var conn = DataProviderBase.GetConnection())
            {
                string[] queries = new string[3];
                
                queries[0] = string.Format("DELETE FROM People WHERE FolderID = {0}", id);
                queries[1] = string.Format("DELETE FROM CalendarEntries WHERE FolderID = {0}", id);
                queries[2] = string.Format("DELETE FROM Folders WHERE ID = {0}", id);

                // Tag and technician links hold foreign keys without cascade, so they go first.
                using (var command = conn.CreateCommand())
                {
                    // One @id parameter serves both statements; only CommandText changes between
                    // runs.
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@id";
                    parameter.Value = id;
                    command.Parameters.Add(parameter);
                    foreach (string table in new[] { "FoldersTaggings", "TechniciansFolders" })
                    {
                        command.CommandText = "DELETE FROM " + table + " WHERE FolderID = @id";
                        DataProviderBase.log.DebugFormat("Executing query: {0}", command.CommandText);
                        command.ExecuteNonQuery();
                    }
                }
                
                DataProviderBase.ExecuteQueries(conn, queries);
            }
        }

        public static bool HasSubFolders(int id)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                // Any becomes an existence check, so no child rows are loaded.
                return tvs.Folders.Where(f => f.ParentID == id).Any();
            }
        }

        /// <summary>
        /// Clears folders down to three levels, deleting each grandchild before its parent and each
        /// child before its top folder. For a top folder A with child B and grandchild C, the
        /// deletes run C, then B, then A. Every listing and delete opens its own connection.
        /// </summary>
        public static void DeleteAllFolders()
        {
            var topFolders = GetTopFolders();

            foreach (Folders topFolder in topFolders)
            {
                foreach (var subFolder in GetSubFolders(topFolder.ID))
                {
                    foreach (var subsubFolder in GetSubFolders(subFolder.ID))
                    {
                        DeleteFolder(subsubFolder.ID);
                    }
                    DeleteFolder(subFolder.ID);
                }
                DeleteFolder(topFolder.ID);
            }
        }

        /// <summary>
        /// Maps a transmitter to a folder value through its receiver bindings. The folder of the
        /// receiver in whichever binding the database returns first supplies
        /// FolderIdForTransmitters. The result is 0 when the transmitter has no binding or that
        /// receiver has no folder.
        /// </summary>
        public static int FindObjektIdForTransmitter(int id)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                var query = from rt in tvs.ReceiversTransmitters
                            join r in tvs.Receivers
                            on rt.ReceiverID equals r.ID
                            where rt.TransmitterID == id
                                    select r.Folders;
                var folder = query.FirstOrDefault();
               
                return folder == null ? 0 : folder.FolderIdForTransmitters;        
            }
        }
    }
}
