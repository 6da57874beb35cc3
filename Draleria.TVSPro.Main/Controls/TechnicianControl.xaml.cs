/*
 * Lets a user pick a technician from the embedded ContactPeople1 list, then view and edit that
 * technician's appointments, tags and transmitters, and export the appointments as a report.
 * Selecting a person sets currentTechnician and reloads the transmitter list at once. Loading
 * appointments and tags is queued on the dispatcher for when the UI is idle. Command handlers read
 * the current selections, call BL.Controller to change stored data, then reload the affected list.
 * Transmitter changes and requests to show a transmitter elsewhere are announced to parent
 * elements through two bubbling routed events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using DTO=Draleria.TVSPro.DTO;
using BL=Draleria.TVSPro.Controller;
using Draleria.TVSPro.Main.Resources;
using Microsoft.VisualBasic;
using Draleria.TVSPro.Main.Helper;
using Draleria.TVSPro.Lib;
using System.Xml.Linq;
using Microsoft.Win32;
using SaveFileDialog=Microsoft.Win32.SaveFileDialog;
using Draleria.TVSPro.Main;
using System.Windows.Threading;

namespace Draleria.TVSPro.Main.Controls
{
    /// <summary>
    /// Interaction logic for TechnicianControl.xaml
    /// </summary>
    public partial class TechnicianControl : UserControl
    {

        #region private

        /// <summary>
        /// Collection bound to lvAppointment. DeleteAppointment_Executed removes entries from it
        /// directly so the list updates without a reload.
        /// </summary>
        private ObservableCollection<DTO.CalendarEntries> appointments;
        /// <summary>
        /// Follows the lvAppointment selection and is read by the delete command and its CanExecute
        /// check.
        /// </summary>
        private DTO.CalendarEntries currentAppointment;
        /// <summary>
        /// Tag text as last loaded or saved. SaveTagsCommand_CanExecute enables saving only while
        /// tbTags differs from it.
        /// </summary>
        private string originalTags;
        /// <summary>
        /// Transmitters of the current technician as last fetched; also used as lvTransmitter's
        /// ItemsSource.
        /// </summary>
        public ObservableCollection<DTO.Transmitters> transmitters;
        /// <summary>
        /// Set from the contact list selection. It is null until a person is selected, and the
        /// report commands stay disabled while it is null.
        /// </summary>
        private DTO.People currentTechnician;
        #endregion private

        #region Commands

        /// <summary>
        /// Routed commands owned by TechnicianControl; each has the Executed and CanExecute
        /// handlers named after it further down.
        /// </summary>
        public static readonly RoutedCommand SaveTagsCommand=new RoutedCommand("SaveTags", typeof(TechnicianControl));
        public static readonly RoutedCommand DeleteAppointmentCommand=new RoutedCommand("DeleteAppointment", typeof(TechnicianControl));
        public static readonly RoutedCommand AddSerialCommand=new RoutedCommand("AddSerial", typeof(TechnicianControl));
        public static readonly RoutedCommand AddVirtualSerialCommand=new RoutedCommand("AddVirtualSerial", typeof(TechnicianControl));
        public static readonly RoutedCommand DeleteSerialCommand=new RoutedCommand("DeleteSerial", typeof(TechnicianControl));
        public static readonly RoutedCommand CreatePdfReportCommand=new RoutedCommand("CreatePdfReport", typeof(TechnicianControl));
        public static readonly RoutedCommand CreateExcelReportCommand=new RoutedCommand("CreateExcelReport", typeof(TechnicianControl));
        public static readonly RoutedCommand ShowTransmitterInTransmitterTabCommand=new RoutedCommand("ShowTransmitterInTransmitterTab", typeof(TechnicianControl));
        #endregion Commands

        #region Constructors

        public TechnicianControl()
        {
            InitializeComponent();
            // The embedded contact list's add-reserves button is switched on for this control.
            ContactPeople1.btnAddReserves.Visibility=System.Windows.Visibility.Visible;
        }
        #endregion



        #region Eventhandler
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached after the technician list is loaded, once however often the
            // control is loaded.
            LoadAllTechnicians();

            // Removing each handler before adding it keeps repeated Loaded events from stacking
            // duplicate subscriptions, so each change triggers one update.
            ContactPeople1.lvContactPeople.SelectionChanged-=ContactPersonChanged;
            ContactPeople1.lvContactPeople.SelectionChanged+=ContactPersonChanged;
            ContactPeople1.ContactPersonChaging-=ContactPeople1_ContactPersonChaging;
            ContactPeople1.ContactPersonChaging+=ContactPeople1_ContactPersonChaging;

            ContactPeople1.groupBox.Header=I18n.technicianHeaderSingle;
        }
        /// <summary>
        /// Both the list's SelectionChanged and the contact list's own ContactPersonChaging event
        /// lead to the same refresh.
        /// </summary>
        private void ContactPeople1_ContactPersonChaging(object sender, RoutedEventArgs e)
        {
            updateContactPersonData();
        }
        private void ContactPersonChanged(object sender, SelectionChangedEventArgs e)
        {
            updateContactPersonData();
        }
        /// <summary>
        /// Parameterless delegate used to queue updateAppointmentsAndTags on the dispatcher.
        /// </summary>
        delegate void TechnicianChange();

        #endregion Eventhandler

        #region Methods

        /// <summary>
        /// Refreshes everything that depends on the selected technician. Group box headers and
        /// transmitters are updated at once, while appointments and tags are deferred. Nothing
        /// changes when the selection is empty.
        /// </summary>
        private void updateContactPersonData()
        {
            currentTechnician=ContactPeople1.lvContactPeople.SelectedItem as DTO.People;
            if (null==currentTechnician) return;

            string namePrefix=I18n.TechnikerDefaultName;
            // The last four characters of the default technician name are cut off. The
            // virtual-transmitter button shows only for technicians whose Name starts with the
            // remaining prefix.
            namePrefix=namePrefix.Substring(0, namePrefix.Length-4);
            btnAddVirtualTransmitter.Visibility=currentTechnician.Name.StartsWith(namePrefix) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;


            gbAppointments.Header=String.Format(I18n.AppointmentsFor, currentTechnician.FullName);
            gbTags.Header=String.Format(I18n.TagsForTechnician, currentTechnician.FullName);
            gbTransmitters.Header=String.Format(I18n.V2TransmitterFor, currentTechnician.FullName);

            // Runs synchronously, so currentTechnician must be non-null here; the early return
            // above ensures it.
            updateTransmittersForCurrentTechnician();

            if (null!=currentTechnician)
            {
                // ApplicationIdle priority lets the selection change finish and the UI repaint
                // before the appointment and tag queries run.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new TechnicianChange(updateAppointmentsAndTags));
            }
            else
            {
                gbAppointments.Header=I18n.V2Termine;
                gbTags.Header=I18n.V2Tags;

                gbTransmitters.Header=I18n.transmitterStr;
                lvTransmitter.ItemsSource=null;
                lvAppointment.ItemsSource=null;
            }
        }

        /// <summary>
        /// Loads appointments and tags for currentTechnician. It runs later from the dispatcher
        /// queue, so it reads the field as it is at that moment.
        /// </summary>
        private void updateAppointmentsAndTags()
        {
            // The selection may have been cleared since this was queued.
            if (null==currentTechnician) return;

            // Termine
            appointments=BL.Controller.GetCalendarEntriesByTechnicianId(currentTechnician.ID);
            lvAppointment.ItemsSource=appointments;

            // Tags
            var tags=BL.Controller.GetTagsByTechnicianId(currentTechnician.ID).Select(t
                           =>t.Name);
            // Tags are joined with ", " when any tag contains a space, otherwise with a single
            // space. For example, "a" and "b c" give "a, b c", while "a" and "b" give "a b".
            originalTags=String.Join(tags.Any(t =>t.Contains(" "))?", ":" ", tags.ToArray());
            tbTags.Text=originalTags;
        }
        /// <summary>
        /// Replaces the contact list's people with all technicians, showing a wait cursor during
        /// the query.
        /// </summary>
        private void LoadAllTechnicians()
        {
            Cursor=System.Windows.Input.Cursors.Wait;
            ContactPeople1.ContactPeople=BL.Controller.GetAllTechnicians();
            Cursor=System.Windows.Input.Cursors.Arrow;
        }
        #endregion Methods

        #region Eventhandler
        #region lvAppointment
        /// <summary>
        /// Keeps currentAppointment in step with the list; it becomes null when nothing is
        /// selected.
        /// </summary>
        private void lvAppointment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            currentAppointment=lvAppointment.SelectedItem as DTO.CalendarEntries;

        }
        #endregion lvAppointment
        #region CommandBindings
        #region DeleteAppointmentCommand
        /// <summary>
        /// Deletes the selected appointment from the bound collection first, then from storage
        /// through the controller.
        /// </summary>
        private void DeleteAppointment_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (null!=currentAppointment)
            {
                Cursor=System.Windows.Input.Cursors.Wait;
                // Removing the entry from the bound collection clears the selection, and with it
                // currentAppointment, so the entry is held here for the controller delete.
                var appointment=currentAppointment;
                appointments.Remove(appointment);
                BL.Controller.DeleteCalendarEntry(appointment);
                Cursor=System.Windows.Input.Cursors.Arrow;
            }
        }

        private void DeleteAppointmentCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Requires write permission and a selected appointment.
            e.CanExecute=App.IsWritePermitted && (null!=currentAppointment);
        }
        #endregion DeleteAppointmentCommand
        #region SaveTagsCommand

        private void SaveTagsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only with write permission, a selected contact, and tag text that differs
            // from the last loaded or saved value.
            e.CanExecute=App.IsWritePermitted && (originalTags!=tbTags.Text) && (null!=ContactPeople1.currentContactPerson);
        }

        private void SaveTags_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // An empty text box is skipped without saving, so originalTags stays unchanged.
            if (!String.IsNullOrEmpty(tbTags.Text)&&(null!=ContactPeople1.currentContactPerson))
            {
                Cursor=System.Windows.Input.Cursors.Wait;
                BL.Controller.SetTagsForTechnician(tbTags.Text, ContactPeople1.currentContactPerson.ID);
                // Recording the saved text as the new baseline disables the command until the text
                // is edited again.
                originalTags=tbTags.Text;
                Cursor=System.Windows.Input.Cursors.Arrow;
            }
        }
        #endregion SaveTagsCommand
        #region DeleteSerialCommand
        /// <summary>
        /// After a yes/no confirmation, deletes every selected transmitter (not just the focused
        /// one), reloads the list and raises TransmittersChanging.
        /// </summary>
        private void DeleteSerial_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (MessageBoxResult.Yes.Equals(MessageBox.Show(I18n.V5DeleteTechnicianTransmitter
                           , I18n.V5DeleteTechnicianTransmitterTitle
                           , MessageBoxButton.YesNo, MessageBoxImage.Question)))
            {

                Cursor=System.Windows.Input.Cursors.Wait;
                // The selection is copied to a list before the delete, because reloading
                // ItemsSource afterwards resets SelectedItems.
                List<DTO.Transmitters> selectedTransmitters = lvTransmitter.SelectedItems.Cast<DTO.Transmitters>().ToList();

                BL.Controller.DeleteTransmitters(selectedTransmitters);
                updateTransmittersForCurrentTechnician();
                Cursor=System.Windows.Input.Cursors.Arrow;

                RaiseEvent(new RoutedEventArgs(TransmittersChangingEvent));
            }

        }

        private void DeleteSerialCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled with write permission and at least one selected transmitter.
            e.CanExecute=App.IsWritePermitted && lvTransmitter.SelectedItem!=null;
        }
        #endregion DeleteSerialCommand
        #region AddSerialcommand
        /// <summary>
        /// Assigns a transmitter to the selected contact. A matching stored transmitter is reused,
        /// otherwise a new one is created.
        /// </summary>
        private void AddSerial_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Zeige MEssagebox zur Eingabe
            DlgSerialTechnician dialog=new DlgSerialTechnician();

            if (true ==dialog.ShowDialog())
            {
                // set transmitter attributes
                DTO.Transmitters thisTransmitter=null;
                if (dialog.SerialNo.HasValue)
                {
                    // The regular serial number is searched first. The RFID number is searched
                    // only when that finds nothing or the dialog gave no regular serial.
                    thisTransmitter=BL.Controller.FindTransmitterBySerialNo(dialog.SerialNo.Value);
                }

                if (null==thisTransmitter)
                {
                    if (dialog.SerialNoRfid.HasValue)
                    {
                        thisTransmitter=BL.Controller.FindTransmitterByRfidSerialNo(dialog.SerialNoRfid.Value);
                    }
                }



                DTO.People technician=ContactPeople1.currentContactPerson;
                if (null==thisTransmitter)
                {
                    thisTransmitter=new DTO.Transmitters()
                    {
                        SerialNo = dialog.SerialNo, SerialNoRfid = dialog.SerialNoRfid
                    };
                }
                else
                {
                    // An existing transmitter is reassigned only after the user confirms;
                    // answering no leaves it untouched and skips the save.
                    if (MessageBoxResult.Yes!=MessageBox.Show(I18n.TransmitterAlreadyInUse
                                   , I18n.TransmitterAlreadyInUseTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                        return;
                }

                // Save Serial
                thisTransmitter.Name=technician.FullName;
                thisTransmitter.IsUseKey=false;
                // ObjektID is reset to 0 and TechnicianID set to the selected contact, so the
                // transmitter ends up attached to the technician.
                thisTransmitter.ObjektID=0;
                thisTransmitter.TechnicianID=technician.ID;
                thisTransmitter.IsFreeVirtual=false;
                // Both serials are overwritten with the dialog values, even on a found
                // transmitter. For example, a transmitter found by its serial gets the dialog's
                // RFID value, which may be null.
                thisTransmitter.SerialNo=dialog.SerialNo;
                thisTransmitter.SerialNoRfid=dialog.SerialNoRfid;

                // After the save, the list is reloaded and parent elements are notified through
                // the bubbling TransmittersChanging event.
                BL.Controller.SaveTransmitter(thisTransmitter);

                updateTransmittersForCurrentTechnician();

                RaiseEvent(new RoutedEventArgs(TransmittersChangingEvent));
            }
        }
        /// <summary>
        /// Reads currentTechnician.ID, so it must only run while a technician is selected.
        /// </summary>
        private void updateTransmittersForCurrentTechnician()
        {
            transmitters=BL.Controller.GetTransmittersForTechnician(currentTechnician.ID);

            lvTransmitter.ItemsSource=transmitters;
        }


        #endregion AddSerialcommand
        #region AddVirtualSerialcommand
        private void AddVirtualSerial_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Also queries the controller on each CanExecute check, so the command is disabled
            // while no virtual serials are available.
            e.CanExecute=App.IsWritePermitted && (null!=ContactPeople1.currentContactPerson)
                   && BL.Controller.CountAvailableVirtualSerials()>0;
        }

        /// <summary>
        /// Asks how many virtual serials to take. It fetches that many from the controller, assigns
        /// them all to the selected contact, saves them in one call and reloads the list.
        /// </summary>
        private void AddVirtualSerial_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // How many virtual serials?
            string input=Interaction.InputBox(I18n.HowManyVirtualReceivers
                           , I18n.HowManyVirtualReceiversTitle, "1", 200, 200);
            int count;
            // A non-numeric or empty answer fails to parse and ends the command, as does zero.
            if ((!Int32.TryParse(input, out count))||(0==count))
                return;

            // Save Virtual Serial
            IList<DTO.Transmitters> virtuelleSeriennummern=BL.Controller.FetchVirtualSerials(count);
            foreach (var transmitter in virtuelleSeriennummern)
            {
                // Each fetched serial is given the technician's name and ID and marked as no
                // longer free.
                DTO.People technician=ContactPeople1.currentContactPerson;
                transmitter.Name=technician.FullName;
                transmitter.IsUseKey=false;
                transmitter.ObjektID=0;
                transmitter.TechnicianID=technician.ID;
                transmitter.IsFreeVirtual=false;
            }
            BL.Controller.SaveTransmitters(virtuelleSeriennummern);

            updateTransmittersForCurrentTechnician();

            RaiseEvent(new RoutedEventArgs(TransmittersChangingEvent));
        }

        private void AddSerial_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled with write permission and a selected contact; the dialog itself checks the
            // serials entered.
            e.CanExecute=App.IsWritePermitted && (null!=ContactPeople1.currentContactPerson);
        }
        #endregion AddVirtualSerialcommand
        #region CreateReports
        #region PDF

        /// <summary>
        /// Builds report options for the current technician. Holding Shift changes the format from
        /// PDF to XPS.
        /// </summary>
        public void CreatePdfReport_Executed(object sender, RoutedEventArgs e)
        {
            ReportOptions options=new ReportOptions()
            {
                TechnicianId = currentTechnician.ID, Format = ReportOptions.OutputFormat.PDF
            };

            // if shift pressed also show preview
            if (0!=(Keyboard.Modifiers&ModifierKeys.Shift))
                options.Format=ReportOptions.OutputFormat.XPS;

            CreateTechnicianAppointmentsReport(options);
        }
        private void CreatePdfReport_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs only a selected technician; write permission is not checked because reports
            // change no data.
            e.CanExecute=null!=currentTechnician;
        }
        #endregion PDF
        #region Excel

        /// <summary>
        /// Same as the PDF command, but Shift changes the format from Excel to XML.
        /// </summary>
        public void CreateExcelReport_Executed(object sender, RoutedEventArgs e)
        {
            ReportOptions options=new ReportOptions() { TechnicianId = currentTechnician.ID
                          , Format = ReportOptions.OutputFormat.Excel};

            // if shift pressed also show preview
            if (0!=(Keyboard.Modifiers&ModifierKeys.Shift))
                options.Format=ReportOptions.OutputFormat.XML;

            CreateTechnicianAppointmentsReport(options);
        }
        private void CreateExcelReport_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute=null!=currentTechnician;
        }
        #endregion Excel

        #region common

        /// <summary>
        /// Asks for a target file, fetches the appointment report XML and saves it through
        /// ReportHelper in the chosen format. Any exception is shown to the user and logged instead
        /// of being thrown.
        /// </summary>
        private void CreateTechnicianAppointmentsReport(ReportOptions reportOptions)
        {
            try
            {
                SaveFileDialog myDialog=new SaveFileDialog();
                ReportHelper.SetFilter(myDialog, reportOptions.Format);
                myDialog.OverwritePrompt=true;
                // A cancelled dialog returns here. The finally block still runs but only resets
                // the cursor.
                if (true!=myDialog.ShowDialog())
                    return;

                this.Cursor=System.Windows.Input.Cursors.Wait;
                #region PDF KORREKT
                XElement source = BL.Controller.GetAppointmentReport(reportOptions);

                // The stylesheet is named after the chosen file with an .xslt extension and no
                // folder. For example, C:\out\plan.xml gives plan.xslt, which the processing
                // instruction references relative to the XML file.
                string stylesheet = Path.GetFileName(Path.ChangeExtension(myDialog.FileName, "xslt"));
                XProcessingInstruction xsltRef = new XProcessingInstruction("xml-stylesheet"
                    , String.Format("type=\"text/xsl\" href=\"{0}\""
                        , stylesheet));

                // Now link that stylesheet into the XML document
                var resultXml = new XDocument(xsltRef, source);

                switch (reportOptions.Format)
                {
                    // The Excel and XML outputs take the document with the stylesheet instruction.
                    // XML also gets the stylesheet name so it can be written next to the file.
                    case ReportOptions.OutputFormat.Excel:
                        ReportHelper.SaveReportAsExcel(myDialog.FileName, resultXml
                            , I18n.ReportTechniciansExcelXSLT);
                        break;
                    case ReportOptions.OutputFormat.XML:
                        ReportHelper.SaveReportAsXml(myDialog.FileName, resultXml, stylesheet
                            , I18n.ReportTechniciansExcelXSLT);
                        break;
                    // PDF and XPS are produced from the bare source element, without the
                    // stylesheet instruction.
                    default:
                        ReportHelper.SaveReportAsPdfOrXps(myDialog.FileName, reportOptions.Format, source
                            , I18n.ReportTechniciansPdfXSLT);
                        break;
                }


                #endregion PDF KORREKT
            }
            catch (Exception ex)
            {
                MessageBox.Show(I18n.V4ErrorCreatingReport
                               , I18n.V4ErrorCreatingReportTitle
                               , MessageBoxButton.OK, MessageBoxImage.Warning);

                // The user sees a generic message, while the log keeps the exception message and
                // stack trace.
                App.log.ErrorFormat("Error generating report: {0} - {1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                // Resets the cursor on success, cancel and error alike.
                this.Cursor=System.Windows.Input.Cursors.Arrow;
            }
        }

        #endregion
        #endregion CreateReports
        #endregion CommandBindings


        /// <summary>
        /// Bubbling event raised after transmitters are added, deleted or reassigned, so ancestors
        /// can refresh their own transmitter views.
        /// </summary>
        public static readonly RoutedEvent TransmittersChangingEvent=EventManager.RegisterRoutedEvent("TransmittersChanging"
                       , RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TechnicianControl));

        public event RoutedEventHandler TransmittersChanging
        {
            add { AddHandler(TransmittersChangingEvent, value); }
            remove { RemoveHandler(TransmittersChangingEvent, value); }
        }

        #region Navigate to Transmitter
        /// <summary>
        /// Raises NavigationToTransmitterTabRequested, which carries no data; handlers must read
        /// the selected transmitter themselves.
        /// </summary>
        public void ShowTransmitterInTransmitterTab_Executed(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(NavigationToTransmitterTabRequestedEvent));
        }

        private void ShowTransmitterInTransmitterTab_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when exactly one transmitter is selected.
            e.CanExecute=lvTransmitter.SelectedItem!=null && lvTransmitter.SelectedItems.Count == 1;
        }

        /// <summary>
        /// Bubbling event asking an ancestor to switch to the transmitter tab.
        /// </summary>
        public static readonly RoutedEvent NavigationToTransmitterTabRequestedEvent=EventManager.RegisterRoutedEvent("NavigationToTransmitterTabRequested"
                       , RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TechnicianControl));

        public event RoutedEventHandler NavigationToTransmitterTabRequested
        {
            add { AddHandler(NavigationToTransmitterTabRequestedEvent, value); }
            remove { RemoveHandler(NavigationToTransmitterTabRequestedEvent, value); }
        }
        #endregion Navigate to Transmitter
        #endregion Eventhandler

    }
}
