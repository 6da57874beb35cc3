/*
 * Stores and queries tags linked to folders and technicians, and recommends technicians for a
 * folder from those links. Each public method opens its own connection and Tvs context and
 * disposes both before returning. The two setters share one path: split the input into tags, load
 * the owner or throw EntityDoesNotExistException, queue removal of its current taggings, find or
 * create each tag by lowercase name, queue new taggings, then save everything with one
 * SubmitChanges.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Lib;

namespace Draleria.TVSPro.DataAccess
{
	public class TagProvider
	{

		public static ObservableCollection<Tags> GetTagsByFolderId(int id)
		{
			using (SqlCeConnection connection = DataProviderBase.GetConnection())
			using (Tvs tvsDataContext = new Tvs(connection))
			{
				// The join keeps only tags that have a tagging row for this folder.
				var tags = (from t in tvsDataContext.Tags
				                  join tf in tvsDataContext.FoldersTaggings
				                  	on t.ID equals tf.TagID
                                  where tf.FolderID == id
								  select t).ToList();
				
				return new ObservableCollection<Tags>(tags);
			}
		}


		public static ObservableCollection<Tags> GetTagsByTechnicianId(int id)
		{
			using (SqlCeConnection connection = DataProviderBase.GetConnection())
			using (Tvs tvsDataContext = new Tvs(connection))
			{
				var tags = (from t in tvsDataContext.Tags
				         join tt in tvsDataContext.TechniciansTaggings
				         	on t.ID equals tt.TagID
				         where tt.TechnicianID == id
				         select t).ToList();

				return new ObservableCollection<Tags>(tags);
			}
		}

		public static void SetTagsForTechnician(string spaceSeparatedTags, int technicianId)
		{
			using (SqlCeConnection connection = DataProviderBase.GetConnection())
			using (var tvsDataContext = new Tvs(connection))
			{
				var comparer = new CaseInsensitiveEqualityComparer(CultureInfo.CurrentCulture);
				// A null string throws from Contains inside the split, before any lookup.
				IEnumerable<string> spaceSeparatedTagsArray = SplitTagStringByCommaOrSpace(spaceSeparatedTags, comparer);

				
				var technician = tvsDataContext.People.Where(p => p.ID == technicianId).FirstOrDefault();
				if (technician == null)
					throw new EntityDoesNotExistException("Could not find technician with the specified ID");


				// Deletion is only queued, so the old taggings go and the new ones arrive in the
				// same SubmitChanges at the end.
				tvsDataContext.TechniciansTaggings.DeleteAllOnSubmit(technician.TechniciansTaggings);


				foreach (string tag in spaceSeparatedTagsArray)
				{
					// Empty entries come from repeated separators, e.g. "a  b" splits into "a",
					// "", "b".
					if (!String.IsNullOrEmpty(tag))
					{
						string tagLower = tag.ToLower(CultureInfo.CurrentCulture);
						// Matching on NameLower reuses a stored tag whatever its case, so "Java"
						// and "java" share one row.
						var storedTag = tvsDataContext.Tags.Where(t => t.NameLower == tagLower).FirstOrDefault();
						if (storedTag == null)
						{
							storedTag = new Tags {Name = tag, NameLower = tagLower};
							tvsDataContext.Tags.InsertOnSubmit(storedTag);
						}
						else
						{
							//Update the name so that the same tag will have the same "display" name
							storedTag.Name = tag;
						}

						// Linking through the Tags reference rather than an ID lets a tag created
						// in this same submit be attached before the database assigns its ID.
						var techTag = new TechniciansTaggings {TechnicianID = technician.ID, Tags = storedTag};
						tvsDataContext.TechniciansTaggings.InsertOnSubmit(techTag);
					}
				}

				tvsDataContext.SubmitChanges();
			}
		}

		public static void SetTagsForFolder(string spaceSeparatedTags, int folderId)
		{
			using (SqlCeConnection connection = DataProviderBase.GetConnection())
			using (Tvs tvsDataContext = new Tvs(connection))
			{
				var comparer = new CaseInsensitiveEqualityComparer(CultureInfo.CurrentCulture);
				IEnumerable<string> spaceSeparatedTagsArray = SplitTagStringByCommaOrSpace(spaceSeparatedTags, comparer);
				
				var folder = tvsDataContext.Folders.Where(p => p.ID == folderId).FirstOrDefault();
				if (folder == null)
					throw new EntityDoesNotExistException("Could not find folder with the specified ID");


				// As for technicians, the old folder taggings are replaced in full, so an empty
				// input leaves the folder with no tags.
				tvsDataContext.FoldersTaggings.DeleteAllOnSubmit(folder.FoldersTaggings);


				foreach (string tag in spaceSeparatedTagsArray)
				{
					if (!String.IsNullOrEmpty(tag))
					{
						string tagLower = tag.ToLower(CultureInfo.CurrentCulture);
						var storedTag = tvsDataContext.Tags.Where(t => t.NameLower == tagLower).FirstOrDefault();
						if (storedTag == null)
						{
							storedTag = new Tags {Name = tag, NameLower = tagLower};
							tvsDataContext.Tags.InsertOnSubmit(storedTag);
						}
						else
						{
							//Update the name so that the same tag will have the same "display" name
							storedTag.Name = tag;
						}

						var folderTag = new FoldersTaggings { FolderID = folder.ID, Tags = storedTag };
						tvsDataContext.FoldersTaggings.InsertOnSubmit(folderTag);
					}
				}

				tvsDataContext.SubmitChanges();
			}
		}

		public static ObservableCollection<People> GetRecommendedTechniciansForFolder(int folderId)
		{
			using (SqlCeConnection connection = DataProviderBase.GetConnection())
			{
				using (Tvs tvsDataContext = new Tvs(connection))
				{
					// Addresses are loaded together with each person, so they can be read after
					// this context is disposed.
					var dlo = new System.Data.Linq.DataLoadOptions();
					dlo.LoadWith<People>(p => p.Addresses);
					tvsDataContext.LoadOptions = dlo;

					// This call uses its own connection and context, separate from the ones opened
					// here.
					var folderTags = GetTagsByFolderId(folderId);

					if (folderTags.Count == 0)
					{
						// With no folder tags to match, every technician counts as recommended.
						return PersonProvider.GetAllTechnicians();
					}

					IEnumerable<int> tagIds = folderTags.Select(ft => ft.ID);

					// A technician is kept only if their matching taggings number as many as the
					// folder's tags; with folder tags {3, 7}, a technician tagged 3 and 7 counts 2
					// and is kept, one tagged only 3 counts 1 and is dropped.
					var technicianIds = (from ft in tvsDataContext.TechniciansTaggings
					            	where tagIds.Contains(ft.TagID)
					            	group ft by ft.TechnicianID
					            	into g
					            	where g.Count() == folderTags.Count
					            	select g.Key ).ToList();

					return new ObservableCollection<People>(
								tvsDataContext.People.Where(p => technicianIds.Contains(p.ID)).ToList()
						);
				}
			}
		}

		private static IEnumerable<String> SplitTagStringByCommaOrSpace(string spaceSeparatedTags, CaseInsensitiveEqualityComparer caseInsensitiveComparer)
		{
			IEnumerable<String> spaceSeparatedTagsArray;
			// With a comma, entries are trimmed and inner spaces become underscores ("red car,
			// blue" gives "red_car", "blue"); without one, each space separates ("red car" gives
			// "red", "car").
			if (spaceSeparatedTags.Contains(","))
			{
				IEnumerable<string> spaceAndCommaSeparatedArray = spaceSeparatedTags.Split(',');
				spaceSeparatedTagsArray = spaceAndCommaSeparatedArray.Select(t => t.Trim().Replace(' ','_')).Distinct(caseInsensitiveComparer); //No spaces allowed! Use an underscore
			}
			else
			{
				spaceSeparatedTagsArray = spaceSeparatedTags.Split(' ').Distinct(caseInsensitiveComparer);
			}
			return spaceSeparatedTagsArray;
		}
	}
}
