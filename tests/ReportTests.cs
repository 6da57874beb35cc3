/*
 * Tests for the customer and appointment reports, built through the Controller and ReportBuilder
 * aliases and checked as XML. Each test opens a TempDatabase, fills it with the fixed tree from
 * Seed, builds a report and reads values out of the returned elements. Seed writes through C, so
 * it has to run inside the TempDatabase scope. The helpers Properties and Receiver(XElement,
 * string) flatten the report into short strings for the assertions. Transform applies the
 * stylesheets embedded in the main executable, so the last two tests check the shipped Excel and
 * PDF output.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Lib;
using Xunit;
using C = Draleria.TVSPro.Controller.Controller;
using R = Draleria.TVSPro.Controller.ReportBuilder;

namespace Draleria.TVSPro.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// A null parent gives a null ParentID, which makes the folder top-level; the report lists
        /// such folders as customers. Any parent must already be stored so that its ID can be read
        /// here, and the instance is returned so later calls can use its ID.
        /// </summary>
        static Folders Folder(string name, Folders parent, Addresses address)
        {
            var f = new Folders { Name = name, ParentID = parent == null ? (int?)null : parent.ID, Addresses = address };
            C.CreateFolder(f);
            return f;
        }

        /// <summary>
        /// Gives relay 1 the name Licht with the Toggle function, and binds every given transmitter
        /// with key 1 switching relay A on. When no transmitters are passed, as for Tür, an empty
        /// collection is bound.
        /// </summary>
        static void Receiver(string name, Folders folder, params Transmitters[] transmitters)
        {
            var r = new Receivers { Name = name, FolderID = folder.ID, IsDisabled = false, IsRelais1Disabled = false, NameRelais1 = "Licht", R1Function = Receivers.Function.Toggle };
            C.AddReceiver(r);
            C.SaveReceiverTransmitterBindings(new ObservableCollection<Transmitters>(transmitters),
                new ReceiversTransmitters { Key1Relais = ReceiversTransmitters.Relais.A, Key1OnOrOff = ReceiversTransmitters.OnOrOff.On }, r);
        }

        /// <summary>
        /// The day is an offset from today, so -1 is yesterday. DateTime.Today is midnight, so
        /// start and end fall at the beginning of that day.
        /// </summary>
        static void Appointment(string name, People tech, Folders folder, int day)
        {
            DateTime date = DateTime.Today.AddDays(day);
            C.CreateCalendarEntry(new CalendarEntries { Name = name, TechnicianID = tech.ID, FolderID = folder.ID, StartDate = date, EndDate = date });
        }

        /// <summary>
        /// Customer Alpha (address, contact) with property Haus (address; receiver Tor with a regular,
        /// a technician's, a virtual and a virtual written onto hardware transmitter), the address
        /// Eingang under Haus with an empty address row, as the folder dialog stores it, and property
        /// Garage; customer Beta with property Lager. Returns Alpha, Haus and technician Tom, who has
        /// appointments yesterday, tomorrow and today, entered in that order.
        /// </summary>
        static Tuple<Folders, Folders, People> Seed()
        {
            var alpha = Folder("Alpha", null, new Addresses { Adresse1 = "Hauptstr. 1", City = "Bonn" });
            C.AddPerson(new People { Name = "Muster", FirstName = "Max", FolderID = alpha.ID });
            var haus = Folder("Haus", alpha, new Addresses { City = "Köln" });
            // Eingang is built by hand rather than through Folder so that ObjektID also points at
            // Haus and Addresses is an empty row rather than null. The reports show it as "Haus -
            // Eingang".
            var eingang = new Folders { Name = "Eingang", ParentID = haus.ID, ObjektID = haus.ID, Addresses = new Addresses() };
            C.CreateFolder(eingang);
            var garage = Folder("Garage", alpha, null);
            var tech = new People { Name = "Techniker", FirstName = "Tom" };
            var other = new People { Name = "Anderer" };
            C.AddPerson(tech);
            C.AddPerson(other);
            // TechnicianID ties this transmitter to Tom, so the DontIncludeTechnicians case
            // expects serial 2002 to drop out.
            var techTransmitter = new Transmitters { Name = "Tom", SerialNo = 2002, TechnicianID = tech.ID, IsUseKey = false, ObjektID = 0 };
            C.SaveTransmitter(techTransmitter);
            C.CreateVirtualSerialNumbers(C.VIRTUAL_SERIAL_MIN_VALUE, 2);
            // Sorting by SerialNo makes virtuals[0] the lower serial. The assertions expect
            // 150000001 and 150000002, in that order.
            var virtuals = C.FetchVirtualSerials(2).OrderBy(t => t.SerialNo).ToArray();
            Receiver("Tor", haus, new Transmitters { Name = "Regulär", SerialNo = 1001 }, techTransmitter, virtuals[0], virtuals[1]);
            // The customer test expects 4004 as Tor's last originalSerialNo. The
            // DontIncludeVirtuals case still lists 150000002, so this is the virtual written onto
            // hardware.
            C.StoreLostIndicesAndOriginalSerNo(virtuals[1].ID, 1, 0, 4004);
            Receiver("Tür", eingang);
            Receiver("Rolltor", Folder("Lager", Folder("Beta", null, null), null), new Transmitters { Name = "Beta", SerialNo = 3003 });
            // The appointments are entered out of date order so that the report's ordering is
            // tested. Gestern lies before today and Fremd belongs to another technician, so Tom's
            // report should hold only Heute and Morgen.
            Appointment("Gestern", tech, eingang, -1);
            Appointment("Morgen", tech, garage, 1);
            Appointment("Heute", tech, eingang, 0);
            Appointment("Fremd", other, garage, 1);
            return Tuple.Create(alpha, haus, tech);
        }

        static string Properties(XElement report)
        {
            // Gives "customer: property, property" pairs separated by "; " in document order, e.g.
            // "Alpha: Garage, Haus, Haus - Eingang; Beta: Lager".
            return string.Join("; ", report.Elements("customer").Select(c => c.Element("name").Value + ": "
                + string.Join(", ", c.Element("properties").Elements("property").Select(p => p.Element("name").Value))));
        }

        static XElement Receiver(XElement report, string name)
        {
            // Single throws when no receiver, or more than one, has the name, so receiver names in
            // Seed must stay unique.
            return report.Descendants("receiver").Single(r => r.Element("name").Value == name);
        }

        [Fact]
        public void CustomerReportOfAllCustomersHoldsContactsAddressesPropertiesReceiversAndTransmitters()
        {
            using (new TempDatabase())
            {
                Seed();
                // Default options cover all customers and all transmitter kinds.
                XElement report = R.CreateCustomerReport(new ReportOptions());
                Assert.Equal("Alpha: Garage, Haus, Haus - Eingang; Beta: Lager", Properties(report));
                XElement alpha = report.Element("customer");
                // The first name is the customer's first firstname descendant, which here belongs
                // to the only contact, Muster.
                Assert.Equal("Muster Max", alpha.Element("contactpeople").Element("contactperson").Element("name").Value + " " + alpha.Descendants("firstname").First().Value);
                Assert.Equal("Hauptstr. 1 Bonn", alpha.Element("address").Element("street1").Value + " " + alpha.Element("address").Element("city").Value);
                XElement[] properties = alpha.Descendants("property").ToArray();
                // properties[0] is Garage, created with a null address; the report must still hold
                // an address element, only without children.
                Assert.False(properties[0].Element("address").HasElements);
                Assert.Equal("Köln", properties[1].Element("address").Element("city").Value);
                XElement tor = Receiver(report, "Tor");
                Assert.Equal("Licht: " + EnumHelper.GetDescription(Receivers.Function.Toggle), tor.Element("relaisA").Value);
                // Relay B has no name and no function, so only its letter and a dash remain. The
                // enabled flags read 1 1 0: the receiver is enabled, relay A is enabled and relay
                // B is not.
                Assert.Equal("B: -", tor.Element("relaisB").Value);
                Assert.Equal("1 1 0", tor.Element("enabled").Value + " " + tor.Element("relaisAEnabled").Value + " " + tor.Element("relaisBEnabled").Value);
                Assert.Equal("1001 2002 150000001 150000002", string.Join(" ", tor.Descendants("serialNo").Select(s => s.Value)));
                XElement regular = tor.Descendants("transmitter").First();
                // key1relais 0 stands for relay A as bound in the Receiver helper. key2on is false
                // because only key 1 was set.
                Assert.Equal("Regulär 0 true false", string.Join(" ", new[] { "name", "key1relais", "key1on", "key2on" }.Select(e => regular.Element(e).Value)));
                Assert.Equal("4004", tor.Descendants("originalSerialNo").Last().Value);
                Assert.Equal("3003", Receiver(report, "Rolltor").Descendants("serialNo").Single().Value);
                Assert.Empty(Receiver(report, "Tür").Element("transmitters").Elements());
            }
        }

        [Theory]
        [InlineData(ReportOptions.ReportType.CurrentCustomer, "Alpha: Garage, Haus, Haus - Eingang")]
        [InlineData(ReportOptions.ReportType.CurrentProperty, "Alpha: Haus")]
        public void ReportTypeLimitsTheReportToTheCustomerOrProperty(ReportOptions.ReportType type, string expected)
        {
            using (new TempDatabase())
            {
                var seed = Seed();
                // Both IDs are set, and the report type decides which one limits the report.
                var options = new ReportOptions { reportType = type, CustomerID = seed.Item1.ID, PropertyID = seed.Item2.ID };
                Assert.Equal(expected, Properties(R.CreateCustomerReport(options)));
            }
        }

        [Theory]
        [InlineData(true, false, false, "")]
        [InlineData(false, true, false, "1001 150000001 150000002")]
        [InlineData(false, false, true, "1001 2002 150000002")]
        public void DontIncludeFlagsLeaveOutTheirTransmitters(bool transmitters, bool technicians, bool virtuals, string expected)
        {
            using (new TempDatabase())
            {
                Seed();
                var options = new ReportOptions { DontIncludeTransmitters = transmitters, DontIncludeTechnicians = technicians, DontIncludeVirtuals = virtuals };
                XElement report = R.CreateCustomerReport(options);
                Assert.Equal(expected, string.Join(" ", Receiver(report, "Tor").Descendants("serialNo").Select(s => s.Value)));
                // Rolltor's only transmitter is a regular one, so only DontIncludeTransmitters
                // removes it. In that case Tor expects "", so the technician and virtual
                // transmitters go too.
                Assert.Equal(transmitters ? 0 : 1, Receiver(report, "Rolltor").Descendants("transmitter").Count());
            }
        }

        [Fact]
        public void AppointmentReportListsTheTechniciansAppointmentsFromTheStartOfToday()
        {
            using (new TempDatabase())
            {
                var tech = Seed().Item3;
                // The TechnicianId filter should leave exactly one technician element, so Single
                // fails otherwise.
                XElement technician = C.GetAppointmentReport(new ReportOptions { TechnicianId = tech.ID }).Elements().Single();
                Assert.Equal("Techniker Tom", technician.Element("name").Value + " " + technician.Element("firstname").Value);
                XElement[] appointments = technician.Element("appointments").Elements().ToArray();
                Assert.Equal("Heute Morgen", string.Join(" ", appointments.Select(a => a.Element("description").Value)));
                // The explicit cast parses the XML date; Heute must come first and start at
                // midnight today.
                Assert.Equal(DateTime.Today, (DateTime)appointments[0].Element("startdate"));
                // The property chain runs from the appointment's folder up to the customer,
                // nearest first.
                Assert.Equal("Eingang Haus Alpha", string.Join(" ", appointments[0].Descendants("property").Select(p => p.Element("name").Value)));
                // The last city is Alpha's Bonn, since Eingang's address row is empty and Haus's
                // city is Köln.
                Assert.Equal("Bonn", appointments[0].Descendants("city").Last().Value);
            }
        }

        /// <summary>
        /// Transforms a report as ReportHelper does, with the stylesheet embedded in the program under
        /// the name its I18n text gives; only the exe's resources are read (Mono has no WPF).
        /// </summary>
        static XDocument Transform(string i18nKey, XNode report)
        {
            // The executable is loaded by file name from the test's base directory.
            Assembly main = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Draleria.TVSPro.Main.exe"));
            var xslt = new XslCompiledTransform();
            // The I18n string for the key is the name of the embedded resource, whose stream is
            // parsed as the XSLT.
            xslt.Load(XmlReader.Create(main.GetManifestResourceStream(new ResourceManager("Draleria.TVSPro.Main.Resources.I18n", main).GetString(i18nKey))));
            var result = new XDocument();
            // Disposing the writer flushes it into result before the result is returned; without
            // that the document could be incomplete.
            using (XmlWriter writer = result.CreateWriter())
                xslt.Transform(report.CreateReader(), writer);
            return result;
        }

        [Fact]
        public void ExcelStylesheetGivesAWorksheetPerCustomerWithItsReceiversAndTransmitters()
        {
            using (new TempDatabase())
            {
                Seed();
                // Saved indented as the XML output does, and read back with its whitespace.
                string file = Path.GetTempFileName();
                // The stylesheet instruction precedes the root, as in a saved report. The round
                // trip through a file with PreserveWhitespace gives the stylesheet the same
                // indentation text nodes it meets in real output.
                new XDocument(new XProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"r.xslt\""), R.CreateCustomerReport(new ReportOptions())).Save(file);
                var report = XDocument.Load(file, LoadOptions.PreserveWhitespace);
                File.Delete(file);
                XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
                // SpreadsheetML output holds one Worksheet per customer, named by its ss:Name
                // attribute.
                XElement[] sheets = Transform("V2XsltTransformReport", report).Root.Elements(ss + "Worksheet").ToArray();
                Assert.Equal("Alpha Beta", string.Join(" ", sheets.Select(s => (string)s.Attribute(ss + "Name"))));
                // Each row is flattened to its cell values joined by "|", so empty cells leave
                // empty segments.
                string[] rows = sheets[0].Descendants(ss + "Row").Select(r => string.Join("|", r.Elements(ss + "Cell").Select(c => c.Value))).ToArray();
                Assert.Contains("Empfänger|Tor|Licht: " + EnumHelper.GetDescription(Receivers.Function.Toggle) + "|B: - (gesperrt)|C: - (gesperrt)|D: - (gesperrt)", rows);
                Assert.Contains("Regulär|1001|||||A An|||", rows);
                // No address row with empty cells may appear for the empty address rows.
                Assert.DoesNotContain("Adresse|||", rows);
            }
        }

        [Theory]
        [InlineData("V3PdfStylesheet", "Kunde: Alpha")]
        [InlineData("ReportTechniciansExcelXSLT", "Alpha - Haus - Eingang|Köln")]
        [InlineData("ReportTechniciansPdfXSLT", "Alpha - Haus - Eingang|Köln")]
        public void OtherStylesheetsCarryTheReport(string i18nKey, string expected)
        {
            using (new TempDatabase())
            {
                var tech = Seed().Item3;
                // The PDF customer stylesheet takes the customer report; the technician
                // stylesheets take Tom's appointment report.
                XElement report = i18nKey == "V3PdfStylesheet" ? R.CreateCustomerReport(new ReportOptions()) : C.GetAppointmentReport(new ReportOptions { TechnicianId = tech.ID });
                XElement[] result = Transform(i18nKey, report).Descendants().ToArray();
                // Each "|"-separated part must equal the full value of some element in the output.
                foreach (string value in expected.Split('|'))
                    Assert.Contains(result, e => e.Value == value);
            }
        }
    }
}
