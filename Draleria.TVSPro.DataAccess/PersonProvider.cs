/*
 * Manages people records through a LINQ to SQL context opened per call, and uses raw SQL strings
 * for bulk deletes and reassignments. Folder associations go through one shared routine that
 * inserts missing technician-folder rows and, in replace mode, deletes the rows not listed.
 * Deleting a technician either removes its dependent rows ahead of the People row, or first hands
 * its folders, tags, calendar entries and transmitters to another technician. Reads load addresses
 * eagerly, so the returned objects can still be used after the context is gone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Linq;
using System.Linq;
using Draleria.TVSPro.DTO;

namespace Draleria.TVSPro.DataAccess
{
    public class PersonProvider
    {
        /// <summary>
        /// Removes all the current folder associations and replaces them with the
        /// new ones. Each association will have a calendarentry associated with it.
        /// * This method doesn't preserve reoccurences. *
        /// </summary>
        public static void ReplaceTechnicianFolderAssociations(People technician, Int32[] folderIds)
        {
            SetTechnicianFolderAssociations(technician, folderIds, true);
        }

        /// <summary>
        /// Unlike the replace variant, this keeps existing associations that are not in folderIds,
        /// which lets a deleted technician's folders be merged into another technician's.
        /// </summary>
        private static void AppendTechnicianFolderAssociations(People technician, Int32[] folderIds)
        {
            SetTechnicianFolderAssociations(technician, folderIds, false);
        }

        /// <summary>
        /// Example: with stored folders {1, 2} and folderIds {2, 3}, folder 3 is inserted in both
        /// modes, and folder 1 is deleted only when isDeleteAssociationsIfNotInFolderIds is true,
        /// leaving {2, 3} rather than {1, 2, 3}. Inserts and deletes are committed together by the
        /// single SubmitChanges at the end.
        /// </summary>
        private static void SetTechnicianFolderAssociations(People technician, Int32[] folderIds, bool isDeleteAssociationsIfNotInFolderIds)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var context = new Tvs(connection))
            {
                // Get the existing associations.
                var existingTechnicianFolders = context.TechniciansFolders
                        .Where(tf => tf.TechnicianID == technician.ID)
                        .ToList();

                // Create associations that don't already exist in the database.
                foreach (var folderId in folderIds)
                {
                    // The list is loaded once before the loop and new rows are not added to it, so
                    // a folder id that appears twice in folderIds and is not yet stored is queued
                    // for insert once per occurrence.
                    if (existingTechnicianFolders.Any(tf => tf.FolderID == folderId && tf.TechnicianID == technician.ID))
                    {
                        continue;
                    }

                    var technicianFolder = new TechniciansFolders { FolderID = folderId, TechnicianID = technician.ID };
                    context.TechniciansFolders.InsertOnSubmit(technicianFolder);
                }

                // Delete associations that aren't in the folder ids list (we want to get rid of them).
                if (isDeleteAssociationsIfNotInFolderIds)
                {
                    foreach (var existingTechnicianFolder in existingTechnicianFolders)
                    {
                        // In replace mode, an empty folderIds array deletes every existing
                        // association of the technician.
                        if (!folderIds.Contains(existingTechnicianFolder.FolderID))
                        {
                            context.TechniciansFolders.DeleteOnSubmit(existingTechnicianFolder);
                        }
                    }
                }

                context.SubmitChanges();
            }
        }

        public static void AddPerson(People person)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var context = new Tvs(connection))
            {
                context.People.InsertOnSubmit(person);
                context.SubmitChanges();
            }
        }

        public static void UpdatePerson(People person)
        {
            using (var connection = DataProviderBase.GetConnection())            
            using (var context = new Tvs(connection))
            {
                // Eagerly load the address with the person.
                var loadOptions = new DataLoadOptions();
                loadOptions.LoadWith<People>(p => p.Addresses);
                context.LoadOptions = loadOptions;

                // A person counts as a technician when FolderID is null or 0, and this decides
                // whether the stored address may be deleted or overwritten below.
                bool isPersonATechnician = (!person.FolderID.HasValue || person.FolderID == 0);

                // Find the person in the database.
                People personInDb = context.People.Where(p => p.ID == person.ID).FirstOrDefault();

                if (personInDb == null)
                {
                    throw new EntityDoesNotExistException("Person not found, cannot update.");
                }

                if (personInDb.Addresses == null)
                {
                    if (person.Addresses != null)
                    {
                        // The new Addresses takes the supplied values, whoever the person is.
                        personInDb.Addresses = new Addresses();
                        DataProviderBase.CopyObjectProperties(person.Addresses, personInDb.Addresses);
                    }
                }
                else 
                {
                    // A stored address is deleted only for a technician whose update carries no
                    // address; for other people it stays.
                    if (isPersonATechnician && person.Addresses == null)
                    {
                        context.Addresses.DeleteOnSubmit(personInDb.Addresses);
                    }
                }
                
                // For a person whose FolderID is neither null nor 0, an existing stored address is
                // not changed here. For a technician whose address was just created above, this
                // copies the same values a second time.
                if (isPersonATechnician && personInDb.Addresses != null && person.Addresses != null)
                {
                    DataProviderBase.CopyObjectProperties(person.Addresses, personInDb.Addresses);
                }

                // The person's own properties are copied onto the tracked row, and any address
                // insert or delete queued above is committed with them in one SubmitChanges.
                DataProviderBase.CopyObjectProperties(person, personInDb);
                context.SubmitChanges();
            }
        }

        public static People FindPersonById(int id)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var context = new Tvs(connection))
            {
                // Eagerly fetch addresses associated with the person.
                var loadOptions = new DataLoadOptions();
                loadOptions.LoadWith<People>(p => p.Addresses);
                context.LoadOptions = loadOptions;

                // Returns null when no person has this ID. Addresses is loaded with the person so
                // it stays readable after the context is disposed.
                return context.People.Where(p => p.ID == id).FirstOrDefault();
            }
        }

        public static void DeletePerson(People technician)
        {
            using (var connection = DataProviderBase.GetConnection())            
            using (var context = new Tvs(connection))
            {
                // Transmitter IDs are joined into a list such as "4,9" for the IN clause. With no
                // transmitters the string is empty and the ReceiversTransmitters delete is
                // skipped, since an empty IN () list is not valid SQL.
                string commaSeparatedTransmitterIds = string.Join(",", context.Transmitters.Where(t => t.TechnicianID == technician.ID).Select(t => t.ID.ToString()).ToArray());

                var queries = new List<string>();
                queries.Add(string.Format("DELETE FROM TechniciansFolders WHERE TechnicianID = {0}", technician.ID));
                if (!string.IsNullOrEmpty(commaSeparatedTransmitterIds))
                {
                    queries.Add(string.Format("DELETE FROM ReceiversTransmitters WHERE TransmitterID IN ({0})", commaSeparatedTransmitterIds));
                }
                queries.Add(string.Format("DELETE FROM People WHERE ID = {0}", technician.ID));

                // Tag links hold a foreign key without cascade, so they go before the People row.
                using (var command = connection.CreateCommand())
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@id";
                    parameter.Value = technician.ID;
                    command.Parameters.Add(parameter);
                    command.CommandText = "DELETE FROM TechniciansTaggings WHERE TechnicianID = @id";
                    DataProviderBase.log.DebugFormat("Executing query: {0}", command.CommandText);
                    command.ExecuteNonQuery();
                }

                // By this point the taggings delete above has already run. The list holds the
                // TechniciansFolders delete, the ReceiversTransmitters delete when there are
                // transmitters, and the People delete last, and it is run on the same connection.
                DataProviderBase.ExecuteQueries(connection, queries.ToArray());
            }
        }

        public static void DeleteTechnicianButMoveCalendarEntriesAndFolders(People sourceTechnician, People targetTechnician)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var context = new Tvs(connection))
            {
                // Folder ids are read from the source before its TechniciansFolders rows are
                // deleted below. The append opens its own connection and commits by itself, so it
                // is saved before the raw queries run.
                AppendTechnicianFolderAssociations(targetTechnician, GetFolderIdsForTechnician(sourceTechnician, context));
                var sourceTechnicianTags = TagProvider.GetTagsByTechnicianId(sourceTechnician.ID);
                var targetTechnicianTags = TagProvider.GetTagsByTechnicianId(targetTechnician.ID);
                // The tag names of both technicians, target's first, are joined by spaces, for
                // example "urgent north", and set on the target.
                var technicianSpaceSeparatedTags = string.Join(" ", targetTechnicianTags.Union(sourceTechnicianTags).Select(t => t.Name).ToArray());
                TagProvider.SetTagsForTechnician(technicianSpaceSeparatedTags, targetTechnician.ID);


                // These statements move the source's calendar entries and transmitters to the
                // target, then delete the source's folder and tag links, and delete its People row
                // last.
                var queries = new string[]
                {
                    string.Format("UPDATE CalendarEntries SET TechnicianID = {0} WHERE TechnicianID = {1}", targetTechnician.ID, sourceTechnician.ID),
                    string.Format("UPDATE Transmitters SET TechnicianID = {0} WHERE TechnicianID = {1}", targetTechnician.ID, sourceTechnician.ID),
                    string.Format("DELETE FROM TechniciansFolders WHERE TechnicianID = {0}", sourceTechnician.ID),
                    string.Format("DELETE FROM TechniciansTaggings WHERE TechnicianID = {0}", sourceTechnician.ID),
                    string.Format("DELETE FROM People WHERE ID = {0}", sourceTechnician.ID)
                };

                DataProviderBase.ExecuteQueries(connection, queries);
            }
        }

        private static int[] GetFolderIdsForTechnician(People technician, Tvs context)
        {
            // Runs on the caller's context, so it reads the associations as stored before any
            // later deletes in the calling method.
            return context.TechniciansFolders.Where(tf => tf.TechnicianID == technician.ID).Select(tf => tf.FolderID).ToArray();
        }

        public static ObservableCollection<People> GetAllTechnicians()
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var context = new Tvs(connection))
            {
                var loadOptions = new DataLoadOptions();
                loadOptions.LoadWith<People>(p => p.Addresses);
                context.LoadOptions = loadOptions;

                // Only people whose FolderID is null are returned here.
                return new ObservableCollection<DTO.People>(context.People.Where(t => t.FolderID == null).ToList());
            }
        }

        public static ObservableCollection<People> GetTechniciansByFolderId(int folderId)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var context = new Tvs(connection))
            {
                // Each association row for the folder yields its People entry, so a folder with no
                // associations gives an empty collection.
                var loadOptions = new DataLoadOptions();
                loadOptions.LoadWith<People>(p => p.Addresses);
                context.LoadOptions = loadOptions;

                // Technicians are linked to a folder through TechniciansFolders.
                return new ObservableCollection<DTO.People>(context.TechniciansFolders.Where(tf => tf.FolderID == folderId).Select(tf => tf.People).ToList());
            }
        }
    }
}
