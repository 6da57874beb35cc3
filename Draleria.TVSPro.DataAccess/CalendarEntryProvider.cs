/*
 * Reads and writes calendar entries through a LINQ to SQL context, with each call opening its own
 * connection and Tvs context and disposing both before it returns. Reads turn their results into
 * an ObservableCollection while the context is still open. Updates copy the caller's values onto
 * the entity loaded by ID. Inserts and deletes are committed with one SubmitChanges.
 */
using System.Collections.ObjectModel;
using System.Data.Linq;
using System.Linq;
using Draleria.TVSPro.DTO;

namespace Draleria.TVSPro.DataAccess
{
    public class CalendarEntryProvider
    {
        public static ObservableCollection<CalendarEntries> GetCalendarEntriesByTechnicianId(int id)
        {
            ObservableCollection<CalendarEntries> data;

            using (var connection = DataProviderBase.GetConnection())
            using (var context = new Tvs(connection))
            {
                var entries = from c in context.CalendarEntries
                              where c.TechnicianID == id
                              orderby c.StartDate
                              select c;

                // ToList runs the deferred query here, inside the using block, because enumerating
                // it after the context is disposed would fail. Results are ordered by StartDate,
                // earliest first.
                data = new ObservableCollection<CalendarEntries>(entries.ToList());
            }

            return data;
        }

        public static ObservableCollection<CalendarEntries> GetFutureCalendarEntriesByFolderId(int id)
        {
            ObservableCollection<CalendarEntries> data;

            using (var connection = DataProviderBase.GetConnection())
            using (var context = new Tvs(connection))
            {
                var loadOptions = new DataLoadOptions();
                // Loading People together with each entry lets callers read that navigation
                // property after the context is disposed, when a lazy load could no longer reach
                // the database.
                loadOptions.LoadWith<CalendarEntries>(calendarEntries => calendarEntries.People);
                context.LoadOptions = loadOptions;

                System.DateTime dtNow = System.DateTime.Now;
                // Cutting local time back to midnight keeps entries from earlier today. At 14:30
                // the cutoff becomes 00:00 of the same day, so an entry at 09:00 today is still
                // returned.
                System.DateTime dtStartOfDay = new System.DateTime(dtNow.Year, dtNow.Month, dtNow.Day);

                var entries = from c in context.CalendarEntries
                              where c.FolderID == id && c.StartDate >= dtStartOfDay // show today onwards (compare to beginning of day)
                              orderby c.StartDate
                              select c;

                data = new ObservableCollection<CalendarEntries>(entries.ToList());
            }

            return data;
        }

        public static void UpdateCalendarEntry(CalendarEntries calendarEntry)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var context = new Tvs(connection))
            {
                CalendarEntries calendarEntryInDb = context.CalendarEntries.Where(c => c.ID == calendarEntry.ID).FirstOrDefault();

                // An ID with no matching row makes the method return with no change and no error,
                // unlike DeleteCalendarEntry, which throws in that case.
                if (calendarEntryInDb == null)
                {
                    return;
                }

                // Values are copied onto the entity this context tracks, because the passed-in
                // object is not attached to the context, so only the copy is seen by
                // SubmitChanges.
                DataProviderBase.CopyObjectProperties(calendarEntry, calendarEntryInDb);
                context.SubmitChanges();
            }
        }

        public static void CreateCalendarEntry(CalendarEntries calendarEntry)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var context = new Tvs(connection))
            {
                context.CalendarEntries.InsertOnSubmit(calendarEntry);
                context.SubmitChanges();
            }
        }

        public static void DeleteCalendarEntry(CalendarEntries calendarEntry)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var context = new Tvs(connection))
            {
                // The null check runs after the connection is opened, so a null argument still
                // opens and then disposes a connection before the exception leaves.
                if (calendarEntry == null)
                {
                    throw new System.ArgumentNullException("CalenderEntry must not be null");
                }

                CalendarEntries entity = context.CalendarEntries.Where(c => c.ID == calendarEntry.ID).FirstOrDefault();

                if (entity == null)
                {
                    throw new EntityDoesNotExistException("The calendarentry you are trying to delete does not exist.");
                }

                context.CalendarEntries.DeleteOnSubmit(entity);
                context.SubmitChanges();
            }
        }
    }
}
