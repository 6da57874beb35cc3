/*
 * Builds XML report trees from the database through LINQ to SQL. The customer report lists
 * top-level folders with their contact people, address, properties, receivers and linked
 * transmitters. The appointment report lists one technician's appointments from today onward, each
 * with its folder and that folder's ancestors. Each public method opens its own connection and
 * context and sets eager-load options before building the tree. The private helpers each turn one
 * entity into one element and reach related rows through its navigation properties, so they run
 * only inside that open context. ReportOptions picks which customers, properties, transmitters and
 * technician appear.
 */
using System;
using System.Data.Linq;
using System.Linq;
using System.Data.SqlServerCe;
using System.Xml.Linq;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Lib;
using System.Text.RegularExpressions;

namespace Draleria.TVSPro.DataAccess
{
    public static class ReportProvider
    {
        /// <summary>
        /// Customers are folders with no ParentID, sorted by name. With AllCustomers every one is
        /// listed; with any other report type only the folder whose ID equals CustomerID is listed.
        /// If none match, the root element is empty.
        /// </summary>
        public static XElement CreateCustomerReport(ReportOptions reportOptions)
        {
            // The context is declared inside the connection's using block, so the context is
            // disposed before the connection it was built on.
            using (var conn = DataProviderBase.GetConnection())
            using (var context = new Tvs(conn))
            {
                // Eager-load the related rows the XML reads, so they are not fetched lazily one
                // row at a time. The whole tree must be built before the context is disposed on
                // return, because the XElement constructor runs the queries at once.
                DataLoadOptions options = new DataLoadOptions();
                options.LoadWith<Folders>(f => f.People);
                options.LoadWith<Folders>(f => f.Addresses);
                options.LoadWith<Receivers>(r => r.ReceiversTransmitters);
                options.LoadWith<ReceiversTransmitters>(r => r.Transmitters);
                context.LoadOptions = options;
                // Every SQL statement the context runs is written to the console.
                context.Log = Console.Out;
                // Properties are the customer's child folders and its grandchild folders; deeper
                // folders are not included. A grandchild such as "Block B" under child "Site 1" is
                // named and sorted as "Site 1 - Block B", so it sorts right after "Site 1" itself.
                // With CurrentProperty only the folder whose ID equals PropertyID is kept.
                // Receivers of each property are sorted by name.
                return
                new XElement("customers",
                 from f in context.Folders
                 where f.ParentID == null && (reportOptions.reportType == ReportOptions.ReportType.AllCustomers || f.ID == reportOptions.CustomerID)
                 orderby f.Name
                 select new XElement("customer",
                         new XElement("name", f.Name),
                        new XElement("excel_sheet_name", remove_invalid_excel_sheetname_characters(f.Name)),
                         ContactPeople(f),
                         Address(f.Addresses),
                         new XElement("properties",
                             from p in context.Folders
                             where (p.ParentID == f.ID
                                || (p.Parent != null &&
                                    p.Parent.ParentID == f.ID))
                                && (reportOptions.reportType != ReportOptions.ReportType.CurrentProperty || p.ID == reportOptions.PropertyID)
                             orderby (p.Parent != null && p.Parent.ParentID == f.ID) ? p.Parent.Name + " - " + p.Name : p.Name
                             select
                                 new XElement("property",
                                      new XElement("name", (p.Parent != null && p.Parent.ParentID == f.ID) ? p.Parent.Name + " - " + p.Name : p.Name),
                                     ContactPeople(p),
                                     Address(p.Addresses),
                                     new XElement("receivers",
                                         from r in p.Receivers
                                         orderby r.Name
                                         select Receiver(r, context, reportOptions))))));
            }
        }
        /// <summary>
        /// Removes the characters \ / ? * [ ] : from a name used as an Excel sheet name. A null name
        /// throws in Regex.Replace.
        /// </summary>
        private static String remove_invalid_excel_sheetname_characters(string txt)
        {
            // Example: "A/B: C?" becomes "AB C". Other characters, such as spaces, are kept.
            return Regex.Replace(txt, @"[\\/?*\[\]:]", "");
        }

        /// <summary>
        /// The relay and receiver flags are nullable booleans. Each "enabled" element is 1 only
        /// when its Disabled flag is set and false, so a null flag reports 0. isRfid is 1 only when
        /// IsRfid is set and true. Transmitters come from the receiver's link rows.
        /// DontIncludeTransmitters leaves the list empty. DontIncludeTechnicians drops transmitters
        /// with a TechnicianID. DontIncludeVirtuals drops transmitters that have no
        /// OriginalSerialNo and whose SerialNo or SerialNoRfid falls in the virtual range. The
        /// remaining transmitters are sorted by SerialNo.
        /// </summary>
        private static XElement Receiver(Receivers r, Tvs context, ReportOptions options)
        {

            return
                 new XElement("receiver",
                     new XElement("name", r.Name),
                     new XElement("relaisA", r.NameAndFunctionRelais1),
                     new XElement("relaisB", r.NameAndFunctionRelais2),
                     new XElement("relaisC", r.NameAndFunctionRelais3),
                     new XElement("relaisD", r.NameAndFunctionRelais4),
                     new XElement("enabled", (r.IsDisabled != null && !(bool)r.IsDisabled) ? 1 : 0),
                     new XElement("isRfid", (r.IsRfid != null && (bool)r.IsRfid) ? "1" : "0"),
                     new XElement("relaisAEnabled", (r.IsRelais1Disabled != null && !(bool)r.IsRelais1Disabled) ? 1 : 0),
                     new XElement("relaisBEnabled", (r.IsRelais2Disabled != null && !(bool)r.IsRelais2Disabled) ? 1 : 0),
                     new XElement("relaisCEnabled", (r.IsRelais3Disabled != null && !(bool)r.IsRelais3Disabled) ? 1 : 0),
                     new XElement("relaisDEnabled", (r.IsRelais4Disabled != null && !(bool)r.IsRelais4Disabled) ? 1 : 0),
                     new XElement("transmitters",
                         from t in r.ReceiversTransmitters
                         where t.ReceiverID == r.ID
                            && !options.DontIncludeTransmitters
                            && (!options.DontIncludeTechnicians
                            || t.Transmitters.TechnicianID == null)
                            && (!options.DontIncludeVirtuals
                            || !((t.Transmitters.OriginalSerialNo == null)
                            && (serialIsVirtual(t.Transmitters.SerialNo)
                            || serialIsVirtual(t.Transmitters.SerialNoRfid))))
                         orderby t.Transmitters.SerialNo
                         select Transmitter(t)));
        }

        /// <summary>
        /// A null serial is never virtual. Both range bounds are inclusive.
        /// </summary>
        private static bool serialIsVirtual(int? serialNo)
        {
            return serialNo != null
                    && serialNo >= Transmitters.VIRTUAL_SERIAL_MIN_VALUE
                    && serialNo <= Transmitters.VIRTUAL_SERIAL_MAX_VALUE;
        }

        /// <summary>
        /// Name, serials and lost indexes come from the transmitter row. The four key relay and
        /// switches-on values come from the receiver link row, so one transmitter can show
        /// different key settings under different receivers. A null value yields an empty element.
        /// </summary>
        private static XElement Transmitter(ReceiversTransmitters t)
        {
            return
                new XElement("transmitter",
                    new XElement("name", t.Transmitters.Name),
                    new XElement("serialNo", t.Transmitters.SerialNo),
                    new XElement("serialNoRfid", t.Transmitters.SerialNoRfid),
                    new XElement("originalSerialNo", t.Transmitters.OriginalSerialNo),
                    new XElement("irp", t.Transmitters.LostIndex),
                    new XElement("irpRfid", t.Transmitters.LostIndexRfid),
                    new XElement("key1relais", t.T1Relais),
                    new XElement("key2relais", t.T2Relais),
                    new XElement("key3relais", t.T3Relais),
                    new XElement("key4relais", t.T4Relais),
                    new XElement("key1on", t.T1SwitchesOn),
                    new XElement("key2on", t.T2SwitchesOn),
                    new XElement("key3on", t.T3SwitchesOn),
                    new XElement("key4on", t.T4SwitchesOn));
        }

        private static XElement Address(Addresses a)
        {
            // A missing address still yields an empty address element, so every customer and
            // property has one.
            if (a == null)
                return new XElement("address");
            // Adresse1 and Adresse2 are written as street1 and street2. A null field gives an
            // empty child element, so every address has the same five children.
            return
                new XElement("address",
                    new XElement("street1", a.Adresse1),
                    new XElement("street2", a.Adresse2),
                    new XElement("zip", a.ZipCode),
                    new XElement("city", a.City),
                    new XElement("digicode", a.DigiCode));
        }

        /// <summary>
        /// People are sorted by name, then first name. A folder with no people still yields an
        /// empty contactpeople element. Only the first phone and first email of each person are
        /// written.
        /// </summary>
        private static XElement ContactPeople(Folders f)
        {
            return
                new XElement("contactpeople",
                    from cs in f.People
                    orderby cs.Name, cs.FirstName
                    select new XElement("contactperson",
                        new XElement("name", cs.Name),
                        new XElement("firstname", cs.FirstName),
                        new XElement("phone", cs.Phone1),
                        new XElement("fax", cs.Fax),
                        new XElement("email", cs.Email1)));
        }

        /// <summary>
        /// The technician is looked up by ID in People. Each listed appointment carries its folder
        /// through GetProperty.
        /// </summary>
        public static XElement GetAppointmentReport(ReportOptions options)
        {
            using (var conn = DataProviderBase.GetConnection())
            using (var context = new Tvs(conn))
            {
                var loadOptions = new DataLoadOptions();
                // These load the technician's calendar entries and each entry's folder together
                // with the technician. The folder's Parent chain, people and address are not
                // listed here, so they are read as GetProperty reaches them while the context is
                // still open.
                loadOptions.LoadWith<People>(p => p.CalendarEntries);
                loadOptions.LoadWith<CalendarEntries>(ce => ce.Folders);
                context.LoadOptions = loadOptions;
                // The root holds one technician element when TechnicianId matches a person, and
                // stays empty when none does.
                return new XElement("technicianReport",
                    from technician in context.People
                    where technician.ID == options.TechnicianId
                    select
                        new XElement("technician",
                        new XElement("name", technician.Name),
                        new XElement("excel_sheet_name", remove_invalid_excel_sheetname_characters(technician.Name)),
                        new XElement("firstname", technician.FirstName),
                        new XElement("phone", technician.Phone1),
                        new XElement("fax", technician.Fax),
                        new XElement("email", technician.Email1),
                        GetAppointments(technician)));
            }
        }

        private static XElement GetAppointments(People technician)
        {
            // Midnight today in local time, so appointments earlier today are still listed and
            // only those from past days are dropped.
            DateTime dtStartOfDay;
            {
                DateTime now = DateTime.Now;
                // Building the date from year, month and day alone drops the time of day. For
                // example, at 15:40 the cutoff becomes 00:00 of the same day.
                dtStartOfDay = new DateTime(now.Year, now.Month, now.Day);
            }
            // Appointments are listed by start date, as the appointment screen lists them.
            return new XElement("appointments",
                from ce in technician.CalendarEntries
                where ce.StartDate >= dtStartOfDay
                orderby ce.StartDate
                select new XElement("appointment",
                    new XElement("startdate", ce.StartDate),
                    new XElement("description", ce.Name),
                    new XElement("notes", ce.Notes),
                    GetProperty(ce.Folders)));
        }

        /// <summary>
        /// Writes the property and then, nested inside it, each ancestor folder up to the top-level
        /// customer, one recursion per level.
        /// </summary>
        private static XElement GetProperty(Folders property)
        {
            // Example: an appointment on "Block B", under "Site 1", under customer "Acme", gives
            // property Block B, which contains property Site 1, which contains property Acme. The
            // recursion stops at Acme because its Parent is null.
            var parent = property.Parent;
            if (parent == null)
                return new XElement("property",
                    new XElement("name", property.Name),
                    ContactPeople(property),
                    Address(property.Addresses));
            // Each level carries its own name, contact people and address, with the ancestor
            // element last.
            return new XElement("property",
                    new XElement("name", property.Name),
                    ContactPeople(property),
                    Address(property.Addresses),
                    GetProperty(parent));
        }
    }
}
