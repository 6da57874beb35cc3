/*
 * Main application window that ties the folder, receiver, transmitter, appointment and technician
 * controls together by forwarding their routed events to one another, and routes menu and keyboard
 * commands to the control that owns each action. On load it wires those events, loads the folder
 * tree, restores the receiver and transmitter saved at the last close, and arms a timer that
 * checks an update server and then re-arms itself hourly or daily. A second timer polls the
 * programming device every three seconds for an RFID transponder, stores newer transponder data
 * and jumps to the matching transmitter. Imports of virtual serial numbers, customer reports and
 * window placement persistence also live here. Device access is always bracketed by
 * App.StartUsingPmgti and App.StopUsingPmgti in a finally block, so polling and imports never
 * leave the device held.
 */
namespace Draleria.TVSPro.Main
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    
    using System.Windows;
    using System.Windows.Media;
    using System.Xml.Linq;
    using System.Windows.Threading;
    using Microsoft.VisualBasic;
    using Draleria.TVSPro.DTO;
    using Draleria.TVSPro.Main.Helper;
    using Draleria.TVSPro.Main.Resources;
    using Draleria.TVSPro.Pmgti;
    using Draleria.TVSPro.Pmgti.Rfid;
    using Draleria.TVSPro.Main.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using Draleria.TVSPro.Main.Help;
    using Draleria.TVSPro.Lib;
    using PmgtiController = Draleria.TVSPro.Main.Pmgti.Controller;

    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string UPDATE_URL_DEBUG = "http://updates.example/updates/rfid-debug.xml";

        /// <summary>
        /// One worker shared by every instance; checkForUpdate detaches and reattaches its handlers
        /// before each run so they are never attached twice.
        /// </summary>
        private static readonly BackgroundWorker bw = new BackgroundWorker();

        #region RoutedEvents

        /// <summary>
        /// CLR wrapper over the routed event, so handlers can be added with += and still follow WPF
        /// routing.
        /// </summary>
        public event RoutedEventHandler TransmittersModified
        {
            add { AddHandler(TransmittersModifiedEvent, value); }
            remove { RemoveHandler(TransmittersModifiedEvent, value); }
        }

        /// <summary>
        /// Bubbling routed event registered under the name ReloadTransmitterData;
        /// SaveTransponderData raises it on this window after it writes transponder data, and
        /// initializeEventBindings points it at transmitterTab1 so that tab reloads.
        /// </summary>
        public static readonly RoutedEvent TransmittersModifiedEvent =
            EventManager.RegisterRoutedEvent("ReloadTransmitterData",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWindow));


        #endregion RoutedEvents

        #region CommandBindings

        // C O M M A N D S 
        #region RoutedCommand

        public static readonly RoutedCommand AboutCommand = new RoutedCommand("About", typeof(MainWindow));
        /// <summary>
        /// Routed commands owned by this window; each has a matching *_Executed handler below, and
        /// most have a *_CanExecute handler that either decides locally or defers to the child
        /// control that holds the data.
        /// </summary>
        public static readonly RoutedCommand AddReceiverCommand = new RoutedCommand("AddReceiver", typeof(MainWindow));
        public static readonly RoutedCommand AddReaderCommand = new RoutedCommand("AddReader", typeof(MainWindow));
        public static readonly RoutedCommand AddRootFolderCommand = new RoutedCommand("AddRootFolder", typeof(MainWindow));
        public static readonly RoutedCommand AddSubFolderCommand = new RoutedCommand("AddSubFolder", typeof(MainWindow));
        public static readonly RoutedCommand AddTransmittersCommand = new RoutedCommand("AddTransmitters", typeof(MainWindow));
        public static readonly RoutedCommand AddTranspondersCommand = new RoutedCommand("AddTransponders", typeof(MainWindow));
        public static readonly RoutedCommand ChangeReadPwCommand = new RoutedCommand("ChangeReadPw", typeof(MainWindow));
        public static readonly RoutedCommand ChangeWritePwCommand = new RoutedCommand("ChaneWritePw", typeof(MainWindow));
        public static readonly RoutedCommand CreateCustomerReportCommand = new RoutedCommand("CreateCustomerReport", typeof(MainWindow));
        public static readonly RoutedCommand CreateCustomerReportPdfCommand = new RoutedCommand("CreateCustomerReportPdf", typeof(MainWindow));
        public static readonly RoutedCommand DeleteFolderCommand = new RoutedCommand("DeleteFolder", typeof(MainWindow));
        public static readonly RoutedCommand DeleteReceiverCommand = new RoutedCommand("DeleteReceiver", typeof(MainWindow));
        public static readonly RoutedCommand DeleteTransmittersCommand = new RoutedCommand("DeleteTransmitters", typeof(MainWindow));
        public static readonly RoutedCommand DeleteTranspondersCommand = new RoutedCommand("DeleteTransponders", typeof(MainWindow));
        public static readonly RoutedCommand DisableWriteAccessCommand = new RoutedCommand("DisableWriteAccess", typeof(MainWindow));
        public static readonly RoutedCommand EditFolderCommand = new RoutedCommand("EditFolder", typeof(MainWindow));
        public static readonly RoutedCommand EditReceiverCommand = new RoutedCommand("EditReceiver", typeof(MainWindow));
        public static readonly RoutedCommand ExitCommand = new RoutedCommand("Exit", typeof(MainWindow));
        public static readonly RoutedCommand FindTransmitterBySerialNoCommand = new RoutedCommand("FindTransmitterBySerialNo", typeof(MainWindow));
        public static readonly RoutedCommand GenerateTestdataCommand = new RoutedCommand("GenerateTestdata", typeof(MainWindow));
        public static readonly RoutedCommand GetTransmitterDataCommand = new RoutedCommand("GetTransmitterData", typeof(MainWindow));
        public static readonly RoutedCommand ImportVirtualSerialsCommand = new RoutedCommand("ImportVirtualSerials", typeof(MainWindow));
        public static readonly RoutedCommand ImportVirtualSerialsFromFileCommand = new RoutedCommand("ImportVirtualSerialsFromFile", typeof(MainWindow));
        public static readonly RoutedCommand OpenConfigDlgCommand = new RoutedCommand("OpenConfigDlg", typeof(MainWindow));
        public static readonly RoutedCommand SwitchToAppointmentsCommand = new RoutedCommand("SwitchToAppointments", typeof(MainWindow));
        public static readonly RoutedCommand SwitchToMainTabTechniciansCommand = new RoutedCommand("SwitchToMainTabTechnicians", typeof(MainWindow));
        public static readonly RoutedCommand SwitchToMainTabTransmitterReceiverCommand = new RoutedCommand("SwitchToMainTabTransmitterReceiver", typeof(MainWindow));
        public static readonly RoutedCommand SwitchToReceiverCommand = new RoutedCommand("SwitchToReceiver", typeof(MainWindow));
        public static readonly RoutedCommand SwitchToTransmittersCommand = new RoutedCommand("SwitchToTransmitters", typeof(MainWindow));
        public static readonly RoutedCommand SwitchToWriteModeCommand = new RoutedCommand("SwitchToWriteMode", typeof(MainWindow));
        public static readonly RoutedCommand SyncReceiverCommand = new RoutedCommand("SyncReceiver", typeof(MainWindow));
        public static readonly RoutedCommand HelpCommand = new RoutedCommand("Help", typeof(MainWindow));
        public static readonly RoutedCommand HelpQuickStartCommand = new RoutedCommand("HelpQuickStart", typeof(MainWindow));
        public static readonly RoutedCommand HelpOverviewCommand = new RoutedCommand("HelpOverview", typeof(MainWindow));
        public static readonly RoutedCommand ShowDatabaseFileCommand = new RoutedCommand("ShowDatabaseFile", typeof(MainWindow));

        #endregion

        #endregion CommandBindings

        /// <summary>
        /// Source for the random test data names and counts; the test data methods below are the
        /// only code here that reads it.
        /// </summary>
        Random random;
        /// <summary>
        /// Folder last chosen in the folder control; FolderSelected sets it and report generation
        /// and navigation read it, and it is null until a folder is chosen.
        /// </summary>
        Folders currentFolder = null;
        public ObservableCollection<Folders> folders = null;

        /// <summary>
        /// Created once in CheckForUpdateInSomeTime; its interval is changed to one hour or one day
        /// after each check instead of building a new timer.
        /// </summary>
        DispatcherTimer updateCheckTimer;
        /// <summary>
        /// Serial of the transponder seen on the last poll, so a tag lying on the reader is handled
        /// once and not every three seconds; reset to null when no tag is present.
        /// </summary>
        string lastRfidSerial;

        #region Constructor
        /// <summary>
        /// Key bindings and the RFID timer are set up in the constructor, while the event wiring
        /// and data loading wait for MainWindow_Loaded, when the child controls are ready.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            SetCustomKeyBindings();
            StartRfidCheckTimer();
        }

        /// <summary>
        /// Each tab switch gets three gestures: Ctrl with the top-row digit, Ctrl with the numeric
        /// keypad digit, and Ctrl+Shift with the top-row digit.
        /// </summary>
        private void SetCustomKeyBindings()
        {
            App.log.Debug("Setting up key bindings");
            
            // ctrl-1: Main Tab
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToMainTabTransmitterReceiverCommand, Key.D1, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToMainTabTransmitterReceiverCommand, Key.NumPad1, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToMainTabTransmitterReceiverCommand, Key.D1, ModifierKeys.Control | ModifierKeys.Shift));

            // ctrl-2: Tab Technicians
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToMainTabTechniciansCommand, Key.D2, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToMainTabTechniciansCommand, Key.NumPad2, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToMainTabTechniciansCommand, Key.D2, ModifierKeys.Control | ModifierKeys.Shift));
            
            // ctrl-3: Receiver
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToReceiverCommand, Key.D3, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToReceiverCommand, Key.NumPad3, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToReceiverCommand, Key.D3, ModifierKeys.Control | ModifierKeys.Shift));

            // ctrl-4: Tab Transmitter
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToTransmittersCommand, Key.D4, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToTransmittersCommand, Key.NumPad4, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToTransmittersCommand, Key.D4, ModifierKeys.Control | ModifierKeys.Shift));

            // ctrl-5: Tab Appointments
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToAppointmentsCommand, Key.D5, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToAppointmentsCommand, Key.NumPad5, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(MainWindow.SwitchToAppointmentsCommand, Key.D5, ModifierKeys.Control | ModifierKeys.Shift));

            // ctrl-K: Add a folder
            InputBindings.Add(new KeyBinding(MainWindow.AddRootFolderCommand, Key.K, ModifierKeys.Control));

            // ctrl-+: Add a subfolder
            InputBindings.Add(new KeyBinding(MainWindow.AddSubFolderCommand, Key.OemPlus, ModifierKeys.Control));

            // ctrl-shift-+: Add a receiver
            InputBindings.Add(new KeyBinding(MainWindow.AddReceiverCommand, Key.OemPlus, ModifierKeys.Control | ModifierKeys.Shift));

            // ctrl-F: Find transmitter by serial number
            InputBindings.Add(new KeyBinding(MainWindow.FindTransmitterBySerialNoCommand, Key.F, ModifierKeys.Control));

            // ctrl-T: Add transmitter / Add Tag
            InputBindings.Add(new KeyBinding(MainWindow.AddTransmittersCommand, Key.T, ModifierKeys.Control));

            // ctrl-T: Add transmitter / Add Tag
            InputBindings.Add(new KeyBinding(MainWindow.AddTranspondersCommand, Key.T, ModifierKeys.Control));
        }
        #endregion

        #region MainWindow Events

        /// <summary>
        /// initializeEventBindings has to run before LoadData so the controls already listen when
        /// the folder load raises its first selection events.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeEventBindings();
            LoadData();
            CheckForUpdateInSomeTime();
            UpdateVirtualSerialWarn();
            
            // These IDs were stored by OnClosing; zero means nothing was selected at close, so
            // navigation is skipped.
            var thisReceiverID = Properties.Settings.Default.ReceiverID;
            var thisTransmitterID = Properties.Settings.Default.TransmitterID;
            if (thisReceiverID > 0)
            {
                NavigateToReceiverAndTransmitter(Controller.Controller.FindReceiverById(thisReceiverID), thisTransmitterID);
            }
        }

        /// <summary>
        /// Public so other code can refresh the folder tree; the receivers and transmitters follow
        /// through the FolderSelected events.
        /// </summary>
        public void LoadData()
        {
            ctrFolders.LoadData();
        }

        /// <summary>
        /// Events fan out in the order they are attached, so a folder change reaches the receiver
        /// list, transmitter tab, this window, appointments and the transmitter list in that order.
        /// </summary>
        private void initializeEventBindings()
        {
            // A new folder has been selected: Clear transmitter list
            ctrFolders.FolderSelected += new RoutedEventHandler(ctrReceivers.FolderSelected);
            ctrFolders.FolderSelected += new RoutedEventHandler(transmitterTab1.FolderSelected);
            ctrFolders.FolderSelected += new RoutedEventHandler(FolderSelected);
            ctrFolders.FolderSelected += new RoutedEventHandler(AppointmentSelection1.FolderSelected);
            ctrFolders.FolderSelected += new RoutedEventHandler(ctrTransmitters.FolderSelected);

            // A new receiver has been selected: Clear transmitter list
            ctrReceivers.ReceiverSelected += new RoutedEventHandler(ctrTransmitters.ReceiverSelected);
            // Also updates this window's reader and receiver menu captions.
            ctrReceivers.ReceiverSelected += new RoutedEventHandler(receiverSelected);

            // New receivers + transmitters have been added: Clear transmitter list
            ctrFolders.AddReceiverExecuted += new RoutedEventHandler(ctrReceivers.AddReceiver_Executed);
            ctrFolders.AddReaderExecuted += new RoutedEventHandler(ctrReceivers.AddReader_Executed);
            ctrReceivers.TransmittersCreated += new RoutedEventHandler(transmitterTab1.ReloadTransmitterData);
            ctrReceivers.AddTransmittersExecuted += new RoutedEventHandler(ctrTransmitters.AddTransmitter_Executed);

            // Contact person has changed: Adapt appointment title
            technicianControl1.ContactPeople1.ContactPersonChaging += new RoutedEventHandler(AppointmentSelection1.FolderSelected);
            technicianControl1.TransmittersChanging += new RoutedEventHandler(ctrTransmitters.ReloadTransmitterData);
            technicianControl1.TransmittersChanging += new RoutedEventHandler(transmitterTab1.ReloadTransmitterData);

            // A transmitter was modified
            ctrTransmitters.TransmittersModified += new RoutedEventHandler(transmitterTab1.ReloadTransmitterData);
            // Any transmitter change can use up or free virtual serials, so the remaining-serials
            // indicator is recalculated.
            ctrTransmitters.TransmittersModified += new RoutedEventHandler(VirtualSerialWarnUpdate);
            technicianControl1.ContactPeople1.VirtualSerialsUsedChanging += new RoutedEventHandler(VirtualSerialWarnUpdate);
            transmitterTab1.TransmitterWasModified += new RoutedEventHandler(ctrTransmitters.ReloadTransmitterData);
            // Connects this window's own routed event, raised after RFID data is saved, to a
            // reload of the transmitter tab.
            TransmittersModified += new RoutedEventHandler(transmitterTab1.ReloadTransmitterData);
            
            // Doubleclick form the main transmitter tab
            ctrTransmitters.lvTransmitter.MouseDoubleClick += new MouseButtonEventHandler(NavigateToTransmitter);
            ctrTransmitters.NavigationToTransmitterTabRequested += new RoutedEventHandler(NavigateToTransmitter);
            technicianControl1.NavigationToTransmitterTabRequested += new RoutedEventHandler(NavigateToTechnicianTransmitter);

            // Doubleclick from the transmitter tab
            transmitterTab1.lvReceiversForTransmitter.MouseDoubleClick += new MouseButtonEventHandler(NavigateToReceiver);
            transmitterTab1.NavigateToReceiverRequested += new RoutedEventHandler(NavigateToReceiver);

            // Doubleclick from the main receiver tab
            ctrTransmitters.LvReceiver.MouseDoubleClick += new MouseButtonEventHandler(NavigateToReceiverOnFirstTab);
        }

        /// <summary>
        /// Chooses menu captions for the selected item: IsRfid is compared with true, so only true
        /// gives reader wording and any other value gives receiver wording.
        /// </summary>
        private void receiverSelected(object sender, RoutedEventArgs e)
        {
            ReceiverControl rc = (ReceiverControl)sender;
            Receivers rec = rc.lvReceiver.SelectedItem as Receivers;
            // Nothing selected, for example after a list reload, leaves the captions unchanged.
            if (rec == null) return;

            mnuEditReader.Header = rec.IsRfid == true ?
                            I18n.mnuEditReader : I18n.mnuEditReceiver;

            mnuDestroyReader.Header = rec.IsRfid == true ?
                                       I18n.mnuDeleteReader : I18n.mnuDeleteReceiver;

            mnuSyncReader.Header = rec.IsRfid == true ?
                                        I18n.mnuSyncReaderData : I18n.mnuSyncReceiverData;
        }

        private void VirtualSerialWarnUpdate(object sender, RoutedEventArgs e)
        {
            UpdateVirtualSerialWarn();
        }

        /// <summary>
        /// Updates the status text with the remaining virtual serial count and turns it red when
        /// the count has fallen to the MinSerials setting or below; with MinSerials 10, a count of
        /// 10 shows red with the "few remaining" tooltip, 0 shows the "none remaining" tooltip and
        /// 11 shows black with an empty tooltip.
        /// </summary>
        private void UpdateVirtualSerialWarn()
        {
            int available = Controller.Controller.CountAvailableVirtualSerials();
            SettingsCollection settings = Controller.Controller.GetSettings();
            tbSerialWarn.Text = string.Format(I18n.VirtualSerialsRemaining, available);
            if (settings.MinSerials >= available)
            {
                tbSerialWarn.Foreground = new SolidColorBrush(Colors.Red);
                tbSerialWarn.Visibility = Visibility.Visible;
                tbSerialWarn.ToolTip = available == 0 ? I18n.NoVirtualSerialsRemainingWarning
                                  : string.Format(I18n.FewVirtualSerialsRemainingWarning, available);
            }
            else
            {
                tbSerialWarn.Visibility = Visibility.Visible;
                tbSerialWarn.Foreground = new SolidColorBrush(Colors.Black);
                tbSerialWarn.ToolTip = "";
            }
        }

        // Connects to update server, checks for new versions
        private void checkForUpdate(object sender, EventArgs e)
        {
            // The timer is stopped while the check runs; processUpdateInfo starts it again with an
            // interval of one hour or one day.
            updateCheckTimer.IsEnabled = false;

            // Removing before adding keeps exactly one copy of each handler on the static worker,
            // however many ticks have already happened.
            bw.DoWork -= new DoWorkEventHandler(fetchUpdateInfo);
            bw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(processUpdateInfo);
            bw.DoWork += new DoWorkEventHandler(fetchUpdateInfo);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(processUpdateInfo);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the UI thread once fetchUpdateInfo ends; a failed or empty download and
        /// unparseable XML both lead to a retry in one hour, and only a complete check waits a full
        /// day.
        /// </summary>
        private void processUpdateInfo(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null || e.Result == null)
            {
                App.log.Warn("Error fetching update info");
                CheckAgainInOneHour();
                return;
            }

            XElement xml;
            Version serverVersion;
            try
            {
                xml = XElement.Parse((string)e.Result);
                // The Version element has to hold a string System.Version can parse, such as
                // "2.4.1"; anything else goes to the catch.
                serverVersion = new Version((string)xml.Element("Version"));
            }
            catch (Exception ex)
            {
                App.log.WarnFormat("Error reading update info: {0}", ex.Message);
                CheckAgainInOneHour();
                return;
            }
            // Url and Info are optional; missing elements give null, which is passed as is to the
            // new-version dialog.
            string url = (string)xml.Element("Url");
            string updateText = (string)xml.Element("Info");

            // Get teletaster version
            Assembly app = Assembly.GetExecutingAssembly();
            Version currentVersion = app.GetName().Version;

            // outdated installed version
            bool isOutdated = false;
            if (currentVersion.Major < serverVersion.Major)
            {
                isOutdated = true;
            }
            else if (currentVersion.Major == serverVersion.Major && currentVersion.Minor < serverVersion.Minor)
            {
                isOutdated = true;
            }
            else if (currentVersion.Major == serverVersion.Major && currentVersion.Minor == serverVersion.Minor && currentVersion.Build < serverVersion.Build)
            {
                isOutdated = true;
            }

            if (isOutdated)
            {
                App.log.InfoFormat("The current version {0}.{1}.{2} of Teletaster IRP is outdated. Version {3}.{4}.{5} is available.",
                    currentVersion.Major, currentVersion.Minor, currentVersion.Build, serverVersion.Major, serverVersion.Minor, serverVersion.Build);

                // Shown modeless, so the user can keep working; the check is still rescheduled for
                // the next day.
                DlgNewVersion dlgNewVersion = new DlgNewVersion(serverVersion, updateText, url);
                dlgNewVersion.Show();
            }
            else
            {
                App.log.InfoFormat("The current version {0}.{1}.{2} of Teletaster IRP is up to date", 
                    currentVersion.Major, currentVersion.Minor, currentVersion.Build);
            }

            CheckAgainTomorrow();
        }

        /// <summary>
        /// Runs on the worker thread and touches no UI; the result string is handed to
        /// processUpdateInfo through e.Result.
        /// </summary>
        private void fetchUpdateInfo(object sender, DoWorkEventArgs e)
        {            

            // The language code is appended to the configured address after a dot, so a setting
            // "X" with language "de" queries "X.de".
            string updateurl = Properties.Settings.Default.UpdateUrl + "." + App.GetCurrentLanguage();
            App.log.InfoFormat("Checking for updates at {0}", updateurl);
            String xmlresult = Utilities.GetUrlResponse(updateurl, "", "");
            e.Result = xmlresult;
        }

        /// <summary>
        /// The first check waits 20 seconds so it does not slow down startup; the Tick handler is
        /// attached only here, once per window.
        /// </summary>
        private void CheckForUpdateInSomeTime()
        {
            App.log.Info("Will check for update in 20 seconds");
            updateCheckTimer = new DispatcherTimer();
            updateCheckTimer.Interval = new TimeSpan(0, 0, 0, 20);
            updateCheckTimer.IsEnabled = true;
            updateCheckTimer.Tick += new EventHandler(checkForUpdate);
            updateCheckTimer.IsEnabled = true;
        }

        private void CheckAgainTomorrow()
        {
            App.log.Info("Will check for update again in one day");
            TimeSpan oneDay = new TimeSpan(1, 0, 0, 0);
            updateCheckTimer.Interval = oneDay;
            updateCheckTimer.IsEnabled = true;
        }

        private void CheckAgainInOneHour()
        {
            App.log.Debug("Will check for update in one hour");
            TimeSpan oneHour = new TimeSpan(0, 1, 0, 0);
            updateCheckTimer.Interval = oneHour;
            updateCheckTimer.IsEnabled = true;
        }

        #endregion MainWindow Events

        #region FolderCombo
        /// <summary>
        /// Replaces currentFolder unless the newly selected folder has the same ID, in which case
        /// the existing object is kept; a null selection clears it.
        /// </summary>
        void FolderSelected(object sender, RoutedEventArgs e)
        {
            FolderControl fc = (FolderControl)sender;
            Folders selectedFolder = fc.CurrentFolder;
            if (selectedFolder == null || currentFolder == null || currentFolder.ID != selectedFolder.ID)
                currentFolder = selectedFolder;
            // With no folder selected, the captions keep their last values.
            if (currentFolder == null)
                return;

            tbTermine.Text = string.Format(I18n.AppointmentsFor, currentFolder.Name);
            SetEditMenuTitles();
        }

        /// <summary>
        /// Folder depth decides the captions: no parent means a customer, a parent without ObjektID
        /// means a property, and anything else is an address, the lowest level, so the add item is
        /// hidden there.
        /// </summary>
        void SetEditMenuTitles()
        {
            // Reads the folder control directly, not currentFolder; FolderSelected calls this only
            // after it has checked that a folder exists.
            Folders folder = ctrFolders.CurrentFolder;

            mnuAddFolder.Visibility = Visibility.Visible;
            
            if (folder.ParentID == null)
            {
                mnuEditFolder.Header = I18n.V2EditCustomer;
                mnuDeleteFolder.Header = I18n.V2DeleteCustomer;
                mnuAddFolder.Header = I18n.V2AddProperty;
            }
            else if ( folder.ObjektID == null ) 
            {
                mnuEditFolder.Header = I18n.V2EditProperty;
                mnuDeleteFolder.Header = I18n.V2DeleteProperty;
                mnuAddFolder.Header = I18n.V2AddAddress;
            }
            else
            {
                mnuEditFolder.Header = I18n.V2EditAddress;
                mnuDeleteFolder.Header = I18n.V2DeleteAddress;
                mnuAddFolder.Visibility = Visibility.Collapsed;
            }
        }

        #endregion FolderCombo

        #region Transmitter Tabs Navigation

        /// <summary>
        /// Marks the double click as handled so the list's own handling doesn't also react to it.
        /// </summary>
        void NavigateToTransmitter(object sender, MouseButtonEventArgs e)
        {
            NavigateToTransmitter();
            e.Handled = true;
        }

        void NavigateToTransmitter(object sender, RoutedEventArgs e)
        {
            NavigateToTransmitter();
        }

        /// <summary>
        /// The selected receiver, if any, is passed on as a filter so the transmitter tab opens on
        /// the pair the user looked at; 0 means no filter.
        /// </summary>
        void NavigateToTransmitter()
        {
            var transmitter = ctrTransmitters.lvTransmitter.SelectedItem as Draleria.TVSPro.DTO.Transmitters;
            var receiver = ctrReceivers.lvReceiver.SelectedItem as Receivers;
            int filterReceiverID = (receiver != null) ? receiver.ID : 0;
            NavigateToTransmitter(transmitter, filterReceiverID);
        }

        /// <summary>
        /// A null transmitter, such as a double click on empty space, leaves the tabs unchanged.
        /// </summary>
        void NavigateToTransmitter(Transmitters t, int receiverID)
        {
            if (t != null)
            {
                tabControl.SelectedItem = tabTransmitters;
                transmitterTab1.NavigateToTransmitterAndReceiver(t.ID, receiverID);
            }
        }

        /// <summary>
        /// Switches to the receiver and transmitter area and searches by the normal serial number,
        /// or by the RFID serial when there is no normal one; in that case RFID lookups are tried
        /// first.
        /// </summary>
        void NavigateToTechnicianTransmitter(object sender, RoutedEventArgs e)
        {
            var transmitter = technicianControl1.lvTransmitter.SelectedItem as Transmitters;
            string serialNo = (transmitter.SerialNo ?? transmitter.SerialNoRfid).ToString();
            tcChooseTechnicianOrTransmitterReceiver.SelectedItem = tabReceiverTransmitter;
            ShowTransmitter(serialNo, serialNo, transmitter.SerialNo == null);
        }

        void NavigateToReceiver(object sender, MouseButtonEventArgs e)
        {
            NavigateToReceiver();
            e.Handled = true;
        }

        void NavigateToReceiver(object sender, RoutedEventArgs e)
        {
            NavigateToReceiver();
        }

        void NavigateToReceiver()
        {
            // Each row of the transmitter tab's receiver list binds one receiver to one
            // transmitter, which gives both IDs for navigation.
            ReceiversTransmitters receiverTransmitter = transmitterTab1.lvReceiversForTransmitter.SelectedItem as ReceiversTransmitters;
            NavigateToReceiver(receiverTransmitter);
        }

        void NavigateToReceiver(ReceiversTransmitters r)
        {
            if (r != null)
            {
                Receivers receiver = Controller.Controller.FindReceiverById(r.ReceiverID);
                NavigateToReceiverAndTransmitter(receiver, r.TransmitterID);
            }
        }

        /// <summary>
        /// Double click on the receiver list below the transmitter list goes back to the receivers
        /// tab with that pair selected.
        /// </summary>
        void NavigateToReceiverOnFirstTab(object sender, MouseButtonEventArgs e)
        {
            ReceiversTransmitters rt = ctrTransmitters.LvReceiver.SelectedItem as ReceiversTransmitters;
            if (rt == null) return;
            NavigateToReceiverAndTransmitter(Controller.Controller.FindReceiverById(rt.ReceiverID), rt.TransmitterID);
        }

        /// <summary>
        /// Order matters: the folder is changed first, only when it differs from currentFolder, so
        /// the receiver list holds the receiver before it is selected, and the transmitter list is
        /// filled before the transmitter is selected.
        /// </summary>
        void NavigateToReceiverAndTransmitter(Receivers receiver, int transmitterID)
        {
            if (receiver != null)
            {
                tabControl.SelectedItem = tabReceivers;
                if (currentFolder == null || receiver.FolderID != currentFolder.ID)
                {
                    ctrFolders.NavigateToFolder(receiver.FolderID);
                }
                ctrReceivers.NavigateToReceiver(receiver.ID);
                ctrTransmitters.NavigateToTransmitter(transmitterID);
            }
        }
        #endregion Transmitter Tabs Navigation

        #region Command Events

        /// <summary>
        /// Find a transmitter by entering its serial number
        /// </summary>
        void FindTransmitterBySerialNo_Executed(object sender, RoutedEventArgs e)
        {
            // An empty or cancelled input box returns an empty string, which skips the search; the
            // same text serves as both the current and the virtual serial.
            string serialno = Interaction.InputBox(I18n.searchTransmitterWithSerialMsg, I18n.searchTransmitterWithSerialTitle, "", 100, 100);
            if (!string.IsNullOrEmpty(serialno))
            {
                ShowTransmitter(serialno, serialno, false);
            }
        }

        /// <summary>
        /// Import virtual serial numbers from EPROM
        /// </summary>
        void ImportVirtualSerials_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // StartUsingPmgti gates all device access; the finally block hands the device back on
            // every path, including the early return on cancel.
            if (App.StartUsingPmgti())
            {
                try
                {
                    if (PmgtiController.IsPmgtiConnected(App.MSystem))
                    {
                        MemoryType memoryType;
                        // Asks the user again until the connected memory module reports virtual
                        // numbers, or the user chooses Cancel.
                        while (true)
                        {
                            memoryType = PmgtiController.GetMemoryType(App.MSystem);
                            if (!memoryType.VirtualNumbers)
                            {
                                if (MessageBoxResult.Cancel == MessageBox.Show(I18n.NoMemoryModuleWithVirtualSerialsFound,
                                       I18n.PleaseCheckMemoryModuleTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning))
                                    return;
                            }
                            else break;
                        }

                        PmgtiController dlgImport = new PmgtiController();
                        // The import window is shown only when reading returned true; the warning
                        // is then refreshed because new serials may now be available.
                        bool imported = dlgImport.ReadVirtualSerialsFromPmgti(App.MSystem);
                        if (imported)
                        {
                            dlgImport.BringIntoView();
                            dlgImport.ShowDialog();
                            UpdateVirtualSerialWarn();
                        }
                    }
                }
                finally
                {
                    App.StopUsingPmgti();
                }
            }
        }

        void ImportVirtualSerialsFromFile_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ImportVirtualSerialsFromFile();
        }

        /// <summary>
        /// Each chosen file is imported on its own with its own result message; the warning is
        /// refreshed even when the dialog is cancelled.
        /// </summary>
        private void ImportVirtualSerialsFromFile()
        {
            App.log.Debug("Import virtual serial numbers");

            var filedialog = new Microsoft.Win32.OpenFileDialog();
            filedialog.Filter = I18n.virtualSerialFileFilter;
            filedialog.CheckFileExists = true;
            filedialog.Multiselect = true;
            if (filedialog.ShowDialog() == true)
            {
                foreach (string file_name in filedialog.FileNames)
                {
                    readVirtualSerialsFile(file_name);
                }
            }
            UpdateVirtualSerialWarn();
        }

        /// <summary>
        /// Reads an XML file with a Version element, which must equal 1, and any number of
        /// NumberRange elements holding Start and Amount, and creates the virtual serials for each
        /// range through the controller.
        /// </summary>
        private void readVirtualSerialsFile(string file_name)
        {
            App.log.InfoFormat("Loading virtual serials from file {0}", file_name);
            int correct_version = 1;
            try
            {
                XElement doc = XElement.Load(file_name);

                int version = (int)doc.Element("Version");
                if (version != correct_version)
                {
                    MessageBox.Show(string.Format(I18n.importVirtualSerialFileFailedMsg, file_name),
                                    I18n.importVirtualSerialFileFailedTitle, MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }

                IEnumerable<XElement> serialRanges = doc.Elements("NumberRange");

                int created = 0;
                int requested = 0;
                foreach (XElement serialRange in serialRanges)
                {
                    int start = (int)serialRange.Element("Start");
                    int amount = (int)serialRange.Element("Amount");
                    // The range includes both ends: Start 1000 with Amount 50 covers 1000 to 1049.
                    int end = start + amount - 1;         // this number is inclusive

                    // A range outside the allowed virtual serial limits stops the loop; ranges
                    // already created stay, and the summary below still reports them.
                    if ((start < Controller.Controller.VIRTUAL_SERIAL_MIN_VALUE) || (end > Controller.Controller.VIRTUAL_SERIAL_MAX_VALUE))
                    {
                        MessageBox.Show(string.Format(I18n.importVirtualSerialFileRangeExceededMsg, file_name),
                                        I18n.importVirtualSerialFileRangeExceededTitle, MessageBoxButton.OK, MessageBoxImage.Stop);
                        break;
                    }
                    // Only ranges that passed the check count as requested, so the difference from
                    // created is the number the controller did not create, which is reported as
                    // duplicates.
                    requested += amount;
                    created += Controller.Controller.CreateVirtualSerialNumbers(start, amount);
                }
                // With 100 requested and 97 created, the summary gets the duplicate text for 3
                // appended; with no shortfall it gets nothing.
                string errorText = (created < requested) ? String.Format(I18n.duplicateVirtualSerialError, requested - created) : "";

                MessageBox.Show(string.Format(I18n.createdVirtualSerialCount, created) + errorText,
                                I18n.importVirtualSerialTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception)
            {
                // A missing file element, text that isn't a number or invalid XML all end here
                // with the general failure message for that file.
                MessageBox.Show(string.Format(I18n.importVirtualSerialFileFailedMsg, file_name),
                                I18n.importVirtualSerialFileFailedTitle, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Understand one string, either current or virtual serial number
        /// </summary>
        void GetTransmitterData_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The device stays reserved while the dialog is open, so the dialog can talk to it,
            // and is released whatever the dialog result.
            if (App.StartUsingPmgti())
            {
                try
                {
                    DlgTransmitter dlgTransmitter = new DlgTransmitter();
                    dlgTransmitter.ShowDialog();

                    if (dlgTransmitter.DialogResult == true)
                    {
                        ShowTransmitter(dlgTransmitter.GotoSerial1, dlgTransmitter.GotoSerial2, false);
                    }
                }
                finally
                {
                    App.StopUsingPmgti();
                }
            }
        }

        /// <summary>
        /// Find and select a specific transmitter with serial number
        /// </summary>
        /// <param name="serialNo">current serial number</param>
        /// <param name="originalSerialNo">virtual serial number</param>
        /// <param name="tryRfidFirst">try to load RFID transponders first, then RF transmitters?</param>
        private void ShowTransmitter(string serialNo, string originalSerialNo, bool tryRfidFirst)
        {
            // When the text isn't a number no lookup runs and trans stays null; when tryRfidFirst
            // is set, results go to the status bar, because polling calls this, and otherwise they
            // go to message boxes.
            int serial;
            Transmitters trans = null;

            if (int.TryParse(serialNo, out serial))
            {
                // The two serial kinds are searched in opposite order depending on the source, and
                // the original (virtual) serial is tried last only when both miss.
                if (tryRfidFirst)
                {
                    trans = Controller.Controller.FindTransmitterByRfidSerialNo(serial);
                    if (trans == null)
                    {
                        trans = Controller.Controller.FindTransmitterBySerialNo(serial);
                    }
                }
                else
                {
                    trans = Controller.Controller.FindTransmitterBySerialNo(serial);
                    if (trans == null)
                    {
                        trans = Controller.Controller.FindTransmitterByRfidSerialNo(serial);
                    }
                }


                if (trans == null && int.TryParse(originalSerialNo, out serial))
                {
                    trans = Controller.Controller.FindTransmitterByOriginalSerialNo(serial);
                }
            }

            if (trans == null)
            {
                if (tryRfidFirst)
                {
                    // serial holds the last parsed value here, which is 0 when parsing failed.
                    displayRfidIdInStatusBar(serial);
                    status2.Text = "";
                }
                else
                {
                    MessageBox.Show(
                        string.Format(I18n.NoTransmitterFound, serialNo),
                        I18n.NoTransmitterFoundTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return;
            }
            // A return of 0 means the transmitter is not tied to any folder, so there is nowhere
            // to navigate.
            int objektId = Controller.Controller.FindObjektIdForTransmitter(trans.ID);
            if (objektId == 0)
            {
                if (tryRfidFirst)
                {
                    displayRfidIdInStatusBar(trans.SerialNoRfid);
                    status2.Text = "- Transponder im System nicht bekannt";
                }
                else
                {
                    MessageBox.Show(
                        I18n.V5TransmitterNotAssociatedToReceiver,
                        I18n.V5TransmitterNotAssociatedToReceiverTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return;
            }
            if (tryRfidFirst)
            {
                displayRfidIdInStatusBar(serial);
                status2.Text = "- Transponder bekannt";
            }
            // The folder is opened before the transmitter is selected, and no receiver filter is
            // applied.
            ctrFolders.NavigateToFolder(objektId);
            NavigateToTransmitter(trans, 0);
        }

        /// <summary>
        /// Close app without asking
        /// </summary>
        private void MainWindow_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Shutting down the whole application also ends modeless windows this one opened, such
            // as the about and new-version dialogs.
            App.log.Info("Terminating application");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Add a root folder
        /// </summary>
        public void AddRootFolder_Executed(object sender, RoutedEventArgs e)
        {
            // The folder commands only forward to the folder control, which holds the selection
            // they act on.
            ctrFolders.AddRootFolder_Executed(sender, e);
        }

        /// <summary>
        /// Add a subfolder
        /// </summary>
        public void AddSubFolder_Executed(object sender, RoutedEventArgs e)
        {
            ctrFolders.AddSubFolder_Executed(sender, e);
        }

        public void AddSubFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ctrFolders.AddSubFolder_CanExecute(sender, e);
        }

        private void ChangeReadPw_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DlgSetPassword dlgPwd = new DlgSetPassword();
            dlgPwd.ShowDialog();
        }

        private void ChangeWritePw_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DlgSetPassword dlgPwd = new DlgSetPassword();
            dlgPwd.InWritePasswordMode = true;
            dlgPwd.ShowDialog();
        }
        private void ChangePw_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Changing passwords is only possible in write mode.
            e.CanExecute = App.IsWritePermitted;
        }
        public void SwitchToWriteMode_Executed(object sender, RoutedEventArgs e)
        {
            // The welcome dialog doubles as a password prompt; a wrong password leaves write mode
            // off and shows a warning, and a cancelled dialog changes nothing.
            Welcome dlg = new Welcome();
            dlg.EnterWritePassword = true;
            dlg.ShowDialog();
            if (dlg.Result)
            {
                App.IsWritePermitted = Controller.Controller.IsWritePasswordCorrect(dlg.tbPassWrite.Password);
                if (!App.IsWritePermitted)
                {
                    MessageBox.Show(I18n.WrongPassword, I18n.WrongPasswordTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private void SwitchToWriteMode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Offered only while write mode is off; DisableWriteAccess is its reverse.
            e.CanExecute = !App.IsWritePermitted;
        }

        private void AddRootFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted;
        }

        public void DisableWriteAccess_Executed(object sender, RoutedEventArgs e)
        {
            App.IsWritePermitted = false;
        }

        private void DisableWriteAccess_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted;
        }

        public void OpenConfigDlg_Executed(object sender, RoutedEventArgs e)
        {
            // The dialog edits the settings object it is given; it is stored only on OK, but the
            // warning is refreshed either way because it reads MinSerials.
            Draleria.TVSPro.DTO.SettingsCollection settings = Draleria.TVSPro.Controller.Controller.GetSettings();
            DlgConfig dlg = new DlgConfig();
            dlg.Settings = settings;
            if (dlg.ShowDialog() == true)
            {
                Draleria.TVSPro.Controller.Controller.StoreSettings(settings);
            }
            UpdateVirtualSerialWarn();
        }

        private void OpenConfigDlg_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted;
        }

        public void SwitchToMainTabTransmitterReceiver_Executed(object sender, RoutedEventArgs e)
        {
            // The outer tabs are switched by giving them focus, the inner ones by setting
            // SelectedItem on tabControl.
            this.tabReceiverTransmitter.Focus();
        }

        public void SwitchToMainTabTechnicians_Executed(object sender, RoutedEventArgs e)
        {
            this.tabTechnicians.Focus();
        }

        public void SwitchToReceiver_Executed(object sender, RoutedEventArgs e)
        {
            // The outer tab is focused first so the inner receivers tab becomes visible before it
            // is selected.
            this.tabReceiverTransmitter.Focus();
            tabControl.SelectedItem = tabReceivers;
            tabReceivers.Focus();
        }

        public void SwitchToTransmitters_Executed(object sender, RoutedEventArgs e)
        {
            this.tabReceiverTransmitter.Focus();
            tabControl.SelectedItem = tabTransmitters;
            tabTransmitters.Focus();
        }

        public void SwitchToAppointments_Executed(object sender, RoutedEventArgs e)
        {
            this.tabReceiverTransmitter.Focus();
            tabControl.SelectedItem = tabAppointments;
            tabAppointments.Focus();
        }

        public void DeleteFolder_Executed(object sender, RoutedEventArgs e)
        {
            ctrFolders.Delete_Folder();
        }

        private void DeleteFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ctrFolders.DeleteFolder_CanExecute(sender, e);
        }

        public void AddReceiver_Executed(object sender, RoutedEventArgs e)
        {
            ctrReceivers.AddReceiver_Executed(sender, e);
        }

        private void AddReceiver_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ctrReceivers.AddReceiver_CanExecute(sender, e);
        }

        public void AddReader_Executed(object sender, RoutedEventArgs e)
        {
            ctrReceivers.AddReader_Executed(sender, e);
        }

        private void AddReader_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ctrReceivers.AddReader_CanExecute(sender, e);
        }

        public void EditReceiver_Executed(object sender, RoutedEventArgs e)
        {
            ctrReceivers.EditReceiver_Executed(sender, e);
        }

        private void EditReceiver_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ctrReceivers.EditReceiver_CanExecute(sender, e);
        }

        public void DeleteReceiver_Executed(object sender, RoutedEventArgs e)
        {
            ctrReceivers.DeleteReceiver_Executed(sender, e);
        }

        private void DeleteReceiver_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ctrReceivers.DeleteReceiver_CanExecute(sender, e);
        }

        public void AddTransmitters_Executed(object sender, RoutedEventArgs e)
        {
            ctrTransmitters.AddTransmitter_Executed(sender, e);
        }

        public void AddTransponders_Executed(object sender, RoutedEventArgs e)
        {
            ctrTransmitters.AddTransmitter_Executed(sender, e);
        }

        private void AddTransmitters_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Transmitters and transponders share one handler and differ only in availability:
            // this command is on only when the selection is not a reader, and the transponder
            // command only when it is.
            if (!ctrTransmitters.IsReaderSeleted())
                ctrTransmitters.AddTransmitter_CanExecute(sender, e);
            else
                e.CanExecute = false;
        }

        private void AddTransponder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ctrTransmitters.IsReaderSeleted())
                ctrTransmitters.AddTransmitter_CanExecute(sender, e);
            else
                e.CanExecute = false;
        }

        public void DeleteTransmitters_Executed(object sender, RoutedEventArgs e)
        {
            ctrTransmitters.DeleteTransmitters();
        }

        public void DeleteTransponders_Executed(object sender, RoutedEventArgs e)
        {
            ctrTransmitters.DeleteTransmitters();
        }

        private void DeleteTransmitters_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!ctrTransmitters.IsReaderSeleted())
                ctrTransmitters.DeleteTransmitter_CanExecute(sender, e);
            else
                e.CanExecute = false;
        }

        private void DeleteTransponders_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ctrTransmitters.IsReaderSeleted())
                ctrTransmitters.DeleteTransmitter_CanExecute(sender, e);
            else
                e.CanExecute = false;
        }

        public void SyncReceiver_Executed(object sender, RoutedEventArgs e)
        {
            ctrReceivers.SyncReceiver_Executed(sender, e);
        }

        private void SyncReceiver_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ctrReceivers.SyncReceiver_CanExecute(sender, e);
        }

        public void EditFolder_Executed(object sender, RoutedEventArgs e)
        {
            ctrFolders.EditFolder_Executed(sender, e);
        }

        private void EditFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ctrFolders.EditFolder_CanExecute(sender, e);
        }

        public void Exit_Executed(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void About_Executed(object sender, RoutedEventArgs e)
        {
            DlgAbout dlgAbout = new DlgAbout();
            dlgAbout.Show();
        }

        public void GenerateTestdata_Executed(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Not implemented");
        }

        private void GenerateTestdata_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool NOT_FOR_RELEASE = false;
            e.CanExecute = NOT_FOR_RELEASE;
        }

        public void CreateCustomerReportPdf_Executed(object sender, RoutedEventArgs e)
        {
            // Holding Shift while choosing the command switches the output from PDF to XPS.
            ReportOptions.OutputFormat format = ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) ? ReportOptions.OutputFormat.XPS : ReportOptions.OutputFormat.PDF;
            CreateReport(format);
        }

        private void CreateCustomerReportPdf_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public void CreateCustomerReport_Executed(object sender, RoutedEventArgs e)
        {
            // Holding Shift switches the output from Excel to XML.
            ReportOptions.OutputFormat format = ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) ? ReportOptions.OutputFormat.XML : ReportOptions.OutputFormat.Excel;
            CreateReport(format);
        }

        /// <summary>
        /// Steps in order: report options dialog, customer and property from the current folder, a
        /// check that the chosen scope has an ID, a save dialog, then building the report and
        /// writing it in the chosen format; every error becomes a message box plus a log entry.
        /// </summary>
        private void CreateReport(ReportOptions.OutputFormat format)
        {
            try
            {
                DlgReportOptions dlgReportOptions = new DlgReportOptions();
                dlgReportOptions.ShowDialog();

                // A closed or cancelled dialog gives false or null; both stop here.
                if (dlgReportOptions.DialogResult == false || dlgReportOptions.DialogResult == null)
                {
                    return;
                }

                ReportOptions ro = dlgReportOptions.ReportOptions;
                ro.Format = format;

                // Must run before the checks below, which rely on the IDs it sets.
                setCustomerAndPropertyId(ro);

                if (ro.reportType == ReportOptions.ReportType.CurrentCustomer && ro.CustomerID == 0)
                {
                    MessageBox.Show(I18n.V4NoCustomerSelectedForReport, I18n.V4NoCustomerSelectedForReportTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return;
                }
                if (ro.reportType == ReportOptions.ReportType.CurrentProperty && ro.PropertyID == 0)
                {
                    MessageBox.Show(I18n.V4NoPropertySelectedForReport, I18n.V4NoPropertySelectedForReportTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return;
                }

                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

                ReportHelper.SetFilter(dlg, ro.Format);
                dlg.OverwritePrompt = true;

                if (dlg.ShowDialog() != true)
                {
                    return;
                }

                // The finally block restores the arrow cursor on every path, including the early
                // returns above.
                this.Cursor = Cursors.Wait;

                XElement xml = Controller.ReportBuilder.CreateCustomerReport(ro);
                // The stylesheet reference is a bare file name with the output's base name, so
                // "C:\r\report.xlsx" refers to "report.xslt" beside the output file.
                String xsltFilename = System.IO.Path.GetFileName(System.IO.Path.ChangeExtension(dlg.FileName, "xslt"));

                XProcessingInstruction stylesheet = new XProcessingInstruction("xml-stylesheet", String.Format("type=\"text/xsl\" href=\"{0}\"", xsltFilename));
                XDocument document = new XDocument(stylesheet, xml);

                switch (ro.Format)
                {
                    case ReportOptions.OutputFormat.Excel:
                        ReportHelper.SaveReportAsExcel(dlg.FileName, document, I18n.V2XsltTransformReport);
                        openExcelFile(dlg.FileName);
                        break;
                    case ReportOptions.OutputFormat.XML:
                        ReportHelper.SaveReportAsXml(dlg.FileName, document, xsltFilename, I18n.V2XsltTransformReport);
                        break;
                    default:
                        // PDF and XPS are rendered from the bare report element with their own
                        // stylesheet and do not use the processing instruction.
                        ReportHelper.SaveReportAsPdfOrXps(dlg.FileName, ro.Format, xml, I18n.V3PdfStylesheet);
                        if (ro.Format == ReportOptions.OutputFormat.PDF)
                            openPDFFile(dlg.FileName);
                        if (ro.Format == ReportOptions.OutputFormat.XPS)
                            openXpsFile(dlg.FileName);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(I18n.V4ErrorCreatingReport, I18n.V4ErrorCreatingReportTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                App.log.ErrorFormat("Error generating report: {0} - {1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Opening the result is best effort: if the program isn't found the error is only logged,
        /// the file is already saved.
        /// </summary>
        private void openExcelFile(string fileName)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = "excel.exe";
                // The path is quoted so names with spaces reach the program as a single argument.
                process.StartInfo.Arguments = "\"" + fileName + "\"";
                process.Start();
            }
            catch (Exception ex)
            {
                App.log.ErrorFormat("Error opening {0} in excel: {1}", fileName, ex.Message);
            }
        }

        private void openPDFFile(string fileName)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = "acrord32.exe";
                process.StartInfo.Arguments = "\"" + fileName + "\"";
                process.Start();
            }
            catch (Exception ex)
            {
                App.log.ErrorFormat("Error opening {0} in acrobat: {1}", fileName, ex.Message);
            }
        }

        private void openXpsFile(string fileName)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = "explorer.exe";
                process.StartInfo.Arguments = "\"" + fileName + "\"";
                process.Start();
            }
            catch (Exception ex)
            {
                App.log.ErrorFormat("Error opening {0} in explorer: {1}", fileName, ex.Message);
            }
        }

        /// <summary>
        /// Walks parent links up to the root: the root gives the customer, and the folder directly
        /// under it on the path gives the property.
        /// </summary>
        private void setCustomerAndPropertyId(ReportOptions reportOptions)
        {
            if (currentFolder != null)
            {
                Folders inner = currentFolder;
                Folders customer = currentFolder;

                // search root folder for customers name
                // search last folder for property name
                while (inner.ParentID != null)
                {
                    customer = inner;
                    inner = Controller.Controller.FindFolderById(inner.ParentID.Value);
                }

                reportOptions.CustomerID = inner.ID;
                // A customer selected alone has no property.
                reportOptions.PropertyID = customer == inner ? 0 : customer.ID;
            }
        }

        private void CreateCustomerReport_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public void Help_Executed(object sender, RoutedEventArgs e)
        {
            ChmHelp.Open();
        }

        private void Help_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public void HelpQuickStart_Executed(object sender, RoutedEventArgs e)
        {
            ChmHelp.OpenGuideRapide();
        }

        private void HelpQuickStart_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public void HelpOverview_Executed(object sender, RoutedEventArgs e)
        {
            ChmHelp.OpenOverview();
        }

        private void HelpOverview_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public void ShowDatabaseFile_Executed(object sender, RoutedEventArgs e)
        {
            ShowFileInExplorer(App.DatabaseName);
        }

        private void ShowDatabaseFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Throws FileNotFoundException when the path doesn't exist; explorer's /e,/select switches
        /// open the containing folder with the file selected.
        /// </summary>
        private static void ShowFileInExplorer(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException("File not found", filePath);
            }

            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer",
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Normal,
                Arguments = string.Format("/e,/select,\"{0}\"", filePath)
            });
        }

        // Check RFID every 3 seconds
        private void StartRfidCheckTimer()
        {
            // The timer stays alive through the dispatcher while enabled, so no field has to keep
            // it; the interval is 3000 milliseconds.
            var timer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 0, 3000), IsEnabled = true};
            timer.Tick += CheckRfidTag;
        }

        /// <summary>
        /// Each tick opens the device, reads one transponder and closes it again, and skips the
        /// tick when StartUsingPmgti refuses; the close in finally runs even when opening failed.
        /// </summary>
        private void CheckRfidTag(object sender, EventArgs e)
        {
            if(App.StartUsingPmgti())
            {
                try
                {
                    if (ProgrammingDevice.OpenWithoutLogging(App.MSystem))
                    {
                        var transponder = ProgrammingDevice.GetRfidData();
                        if(transponder != null && transponder.SerialNo != 0)
                        {
                            var serial = transponder.SerialNo.ToString();
                            // Acts only when the tag differs from the last one seen, so a tag
                            // lying on the reader triggers just once.
                            if (this.lastRfidSerial != serial)
                            {
                                this.lastRfidSerial = serial;
                                // With polling disabled the serial is only shown; nothing is
                                // stored and no navigation happens.
                                if (App.RfidPollingDisabled)
                                {
                                    this.status1.Text = string.Format("RFID {0}", serial);
                                    this.status2.Text = "";
                                }
                                else
                                {
                                    // Data is saved before navigating so the transmitter shown
                                    // already has the new values.
                                    SaveTransponderData(transponder);
                                    ShowTransmitter(serial, serial, true);
                                }
                            }
                        }
                        else
                        {
                            // Clearing the remembered serial lets the same tag trigger again once
                            // it is put back.
                            this.lastRfidSerial = null;
                            this.status1.Text = "";
                            this.status2.Text = "";
                        }
                    }
                }
                finally
                {
                    ProgrammingDevice.CloseWithoutLogging();
                    App.StopUsingPmgti();
                }
            }
        }

        /// <summary>
        /// Store newer transponder data on the matching transmitter
        /// </summary>
        /// <param name="transponder">new transponder data</param>
        private void SaveTransponderData(RfidTransponder transponder)
        {
            // Looks up the transmitter by RFID serial, then by normal serial, and copies the tag's
            // original serial and lost index only when the tag's data is newer.
            int serialNo = (int) transponder.SerialNo;
            var transmitter = Controller.Controller.FindTransmitterByRfidSerialNo(serialNo);
            if (transmitter == null)
            {
                transmitter = Controller.Controller.FindTransmitterBySerialNo(serialNo);
            }
            if (transmitter != null)
            {
                // Stored index 3 and tag index 4 lead to an update; stored 5 and tag 4 do not;
                // equal indexes update only when the original serial differs.
                bool dataIsCurrentOrNewer = transmitter.LostIndexRfid > transponder.LostIndex;
                bool dataIsActuallyTheSame = ((transmitter.OriginalSerialNo == (int)transponder.OriginalSerialNo) && (transmitter.LostIndexRfid == transponder.LostIndex));

                if (!dataIsCurrentOrNewer && !dataIsActuallyTheSame)
                {
                    transmitter.OriginalSerialNo = (int)transponder.OriginalSerialNo;
                    transmitter.LostIndexRfid = transponder.LostIndex;
                    Controller.Controller.SaveTransmitter(transmitter);

                    // Raised on this window so the transmitter tab reloads and shows the stored
                    // values.
                    this.RaiseEvent(new RoutedEventArgs(MainWindow.TransmittersModifiedEvent));
                }
            }
        }
        
        private void displayRfidIdInStatusBar(int? serialNo)
        {
            // A null serial clears the text instead of showing "RFID" with nothing after it.
            status1.Text = (serialNo == null ) ? "" : string.Format("RFID {0}", serialNo);
        }

        #endregion Command Events

        #region WindowState Methods

        /// <summary>
        /// Load window state from app config
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Runs once the window handle exists, which SetWindowPlacement needs, and before the
            // window is shown.
            base.OnSourceInitialized(e);
            try
            {
                // When the flag is set, values from the previous settings store are copied over
                // once, then the flag is cleared.
                if (Properties.Settings.Default.UpgradeSettings)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.UpgradeSettings = false;
                }

                var windowPlacement = Properties.Settings.Default.WindowPlacement;
                // The structure's size has to be set before the call; flags are cleared so no
                // stored flag is applied.
                windowPlacement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                windowPlacement.flags = 0;

                // A saved size not larger than the window's minimum, including the all-zero
                // default before the first save, leaves the default placement.
                if (windowPlacement.normalPosition.Right - windowPlacement.normalPosition.Left > this.MinWidth
                 && windowPlacement.normalPosition.Bottom - windowPlacement.normalPosition.Top > this.MinHeight)
                {
                    // A window closed minimized comes back in normal state so it doesn't start
                    // hidden in the taskbar.
                    windowPlacement.showCmd = (windowPlacement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : windowPlacement.showCmd);
                    IntPtr hwnd = new WindowInteropHelper(this).Handle;
                    SetWindowPlacement(hwnd, ref windowPlacement);
                }
            }
            // ReSharper disable EmptyGeneralCatchClause
            catch
            // ReSharper restore EmptyGeneralCatchClause
            {
            }
        }

        /// <summary>
        /// Save Window State in app config
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Stores the placement and the selected receiver and transmitter IDs, with 0 when
            // nothing is selected, which MainWindow_Loaded reads at the next start.
            base.OnClosing(e);
            WINDOWPLACEMENT windowPlacement = default(WINDOWPLACEMENT);

            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            GetWindowPlacement(hwnd, out windowPlacement);
            Properties.Settings.Default.WindowPlacement = windowPlacement;

            Receivers selectedReceiver = ctrReceivers.lvReceiver.SelectedItem as Receivers;
            Properties.Settings.Default.ReceiverID = (selectedReceiver == null) ? 0 : selectedReceiver.ID;

            Transmitters selectedTransmitter = ctrTransmitters.lvTransmitter.SelectedItem as Transmitters;
            Properties.Settings.Default.TransmitterID = (selectedTransmitter == null) ? 0 : selectedTransmitter.ID;

            Draleria.TVSPro.Main.Properties.Settings.Default.Save();
        }

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// Show-state values the placement code compares against.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        #endregion WindowState Methods
        #region Testdata
        #region Create Testdata
        /// <summary>
        /// Creates a test receiver in the given folder and binds it to randomly chosen transmitters
        /// from the list.
        /// </summary>
        private Receivers createReceiver(Folders objekt, IList<Transmitters> sender, IList<string> forbiddenNames)
        {
            var chosenTrans = new List<int>();

            // limit lies between 0 and Count - 1, and distinct indexes are drawn until that many
            // are chosen; with 5 transmitters at most 4 get bound.
            int limit = random.Next(sender.Count);
            while (chosenTrans.Count < limit)
            {
                int nTrans = random.Next(sender.Count);
                if (!chosenTrans.Contains(nTrans))
                    chosenTrans.Add(nTrans);
            }

            // Keeps the transmitters whose list position was drawn.
            var currentTrans = from s in sender
                               where chosenTrans.Contains(sender.IndexOf(s))
                               select s;


            Receivers next = new Receivers()
            {
                Name = GetRandomReceiverName(forbiddenNames),
                FolderID = objekt.ID
            };

            // The receiver is saved first so it exists when the bindings are saved for it.
            Draleria.TVSPro.Controller.Controller.AddReceiver(next);

            ReceiversTransmitters binding = new ReceiversTransmitters();
            Draleria.TVSPro.Controller.Controller.SaveReceiverTransmitterBindings(
                new ObservableCollection<Transmitters>(currentTrans.ToList<Transmitters>()), binding, next);

            return next;
        }


        /// <summary>
        /// Joins a random prefix and suffix, and draws again until the name is not in
        /// forbiddenNames.
        /// </summary>
        private string GetRandomReceiverName(IList<string> forbiddenNames)
        {
            var part1 = new[] { "Eingangs", "Ausgangs", "Notausgangs", "Parkhaus", "Fitnessbereichs", "Garagen", "Kundenparkhaus", "VIP-Lounge", "Gaststuben", "Vorratsraum", "Lagerraum", "Kühlkammer" };
            var part2 = new[] { "tür", "tor", "schranke", "pforte" };

            string name = part1[random.Next(part1.Count())] + part2[random.Next(part2.Count())];
            if (!forbiddenNames.Contains(name))
            {
                return name;
            }
            return GetRandomReceiverName(forbiddenNames);
        }

        /// <summary>
        /// Next test serial number; it starts at 1 and keeps counting across calls, so numbers
        /// don't repeat within one window.
        /// </summary>
        private int serialNo = 1;

        /// <summary>
        /// Creates between 0 and maxSenderProKunde transmitters, both ends included, for the
        /// folder, names them after it and saves each one at once.
        /// </summary>
        private IList<Transmitters> createTransmitter(Folders objekt, int maxSenderProKunde)
        {
            IList<Transmitters> liste = new List<Transmitters>();

            int anzSender = random.Next(maxSenderProKunde + 1);


            for (int i = 0; i < anzSender; i++)
            {
                var next = new Transmitters()
                {
                    Name = string.Format("{0}. Sender für {1}", i, objekt.Name),
                    ObjektID = objekt.ID,
                    SerialNo = serialNo++
                };
                liste.Add(next);


                Draleria.TVSPro.Controller.Controller.SaveTransmitter(next);
            }
            return liste;

        }

        /// <summary>
        /// Creates and saves a top-level folder, without a parent, with a random customer name.
        /// </summary>
        private Folders createKunde()
        {
            var neuerKunde = new Folders()
            {
                Name = RandomCustomerName()
            };
            Draleria.TVSPro.Controller.Controller.CreateFolder(neuerKunde);
            return neuerKunde;
        }

        /// <summary>
        /// Creates and saves a folder under parentId with a random name not in forbiddenObjekte.
        /// </summary>
        private Folders createObjekt(int parentId, List<string> forbiddenObjekte)
        {
            var neuesObjekt = new Folders()
            {
                Name = RandomObjectName(forbiddenObjekte),
                ParentID = parentId
            };
            Draleria.TVSPro.Controller.Controller.CreateFolder(neuesObjekt);


            return neuesObjekt;
        }

        /// <summary>
        /// An empty first name or legal form is left out, so the parts are joined by single spaces
        /// with no gaps.
        /// </summary>
        private string RandomCustomerName()
        {

            var firstNames = new[] { "Josephine", "Charlotte", "Antonia & Louise", "Benita", "Alexandra", "Thorsten", "Jens", "Heinz", "Gustav", "Gebrüder", "" };
            var lastNames = new[] { "Heinsson", "Meyer", "Markscheffel", "Winterfest", "Ritter & Reiter", "Schoell", "Geibsen", "Eisbein", "Helsenfest" };
            var legalForms = new[] { "GmbH", "AG", "GmbH & Co.KG", "Limited", "" };

            var name = new List<string>();

            string firstName = firstNames[random.Next(firstNames.Length)];
            string lastName = lastNames[random.Next(lastNames.Length)];
            string legalForm = legalForms[random.Next(legalForms.Length)];

            if (!string.IsNullOrEmpty(firstName))
                name.Add(firstName);
            name.Add(lastName);
            if (!string.IsNullOrEmpty(legalForm))
                name.Add(legalForm);

            return string.Join(" ", name.ToArray());
        }

        /// <summary>
        /// Joins two random parts into one word and draws again while the result is in the
        /// forbidden list.
        /// </summary>
        private string RandomObjectName(List<string> forbidden)
        {
            var part1 = new[] { "Garten", "Luft", "Wasser", "Wohn", "Arbeits", "Kranken", "Finanz", "Gebets", "Erholungs", "Urlaubs", "Genesungs" };
            var part2 = new[] { "paradies", "haus", "häuschen", "amt", "schloss", "schlösschen", "pavillon", "brücke", "kran" };

            var name = part1[random.Next(part1.Length)] + part2[random.Next(part2.Length)];

            if (!forbidden.Contains(name))
            {
                return name;
            }
            return RandomObjectName(forbidden);
        }
        #endregion
        #endregion
    }
}
