/*
 * Shows the transmitters of the selected folder in a grouped, filterable list, together with the
 * details and receiver bindings of the chosen one, and lets the user rename it, replace it or mark
 * it as lost. FolderSelected sets currentFolder and reloads the list, and a list selection sets
 * currentTransmitter, which every command handler then reads. A replacement moves from
 * TransmitterLost_Executed (radio buttons or the action panel) through doReplace and
 * transmitterLost (lost-index checks) to replaceTransmitter. replaceTransmitter opens a Pmgti
 * controller dialog whose read events record the old device, so the matching database update can
 * be stored. RFID polling is switched off while a replacement is pending and back on by a reload
 * or a new selection.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Draleria.TVSPro.Controller;
using log4net;
using Draleria.TVSPro.Main.Pmgti;
using Draleria.TVSPro.Pmgti.IRP;
using Draleria.TVSPro.Pmgti.Rfid;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Main.Resources;
using Draleria.TVSPro.Main.Controls;
using IRP = Draleria.TVSPro.Pmgti.IRP;

namespace Draleria.TVSPro.Main.Controls
{
    /// <summary>
    /// Interaction logic for TransmitterTab.xaml
    /// </summary>
    public partial class TransmitterTab : UserControl
    {
        public static ILog log = LogManager.GetLogger(typeof(App));

        /// <summary>
        /// Set only by FolderSelected; null makes loadTransmittersForFolder empty the list.
        /// </summary>
        private Folders currentFolder;
        /// <summary>
        /// The list's selected item; a reload does not clear it, only a new non-null selection
        /// replaces it.
        /// </summary>
        private Transmitters currentTransmitter;
        private delegate void FolderChange();
        public static readonly RoutedCommand NavigateToReceiverCommand = new RoutedCommand("NavigateToReceiver", typeof(TransmitterTab));
        public static readonly RoutedEvent NavigateToReceiverRequestEvent = EventManager.RegisterRoutedEvent("NavigateToReceiverRequest", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TransmitterTab));
        public static readonly RoutedCommand ReplaceTransmitterCommand = new RoutedCommand("ReplaceTransmitter", typeof(TransmitterTab));
        public static readonly RoutedCommand TransmitterLostCommand = new RoutedCommand("TransmitterLost", typeof(TransmitterTab));
        public static readonly RoutedEvent TransmitterModifiedEvent = EventManager.RegisterRoutedEvent("TransmitterModified", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TransmitterTab));
        public static readonly RoutedCommand CommitNameChangeCommand = new RoutedCommand("CommitNameChange", typeof(TransmitterTab));
        /// <summary>
        /// Filled by the controller's read events while its dialog runs, and reset to null at the
        /// start of each replacement so values from an earlier run never choose the database
        /// update.
        /// </summary>
        private IRP.Transmitter oldPmgtiTransmitter;
        private RfidTransponder oldPmgtiTransponder;

        private ObservableCollection<Transmitters> transmitters;

        public TransmitterTab()
        {
            InitializeComponent();
            // An item passes when it is a Transmitters and the filter matches the text of
            // SerialNo, SerialNoRfid or OriginalSerialNo, or the Name.
            fltTransmitter.FilterCallback = new Predicate<object>(x =>
            {
                var transmitter = x as Transmitters;
                return transmitter != null &&
                (fltTransmitter.ElementFilter.Matches(transmitter.SerialNo.ToString()) ||
                fltTransmitter.ElementFilter.Matches(transmitter.SerialNoRfid.ToString()) ||
                fltTransmitter.ElementFilter.Matches(transmitter.OriginalSerialNo.ToString()) ||
                fltTransmitter.ElementFilter.Matches(transmitter.Name));
            });
        }

        public void FolderSelected(object sender, RoutedEventArgs e)
        {
            var folderControl = (FolderControl)sender;
            var newFolder = folderControl.CurrentFolder;
            // Reselecting the folder already shown (same ID) does nothing, while a change to or
            // from null always reloads, e.g. from folder 3 to no folder empties the list.
            if (newFolder == null || currentFolder == null || newFolder.ID != currentFolder.ID)
            {
                currentFolder = newFolder;
                loadTransmittersForFolder();
            }
        }

        public void ReloadTransmitterData(object sender, RoutedEventArgs e)
        {
            // Abandons any pending replacement choice: the action panel is hidden and polling is
            // re-enabled.
            spAction.Visibility = System.Windows.Visibility.Hidden;
            App.RfidPollingDisabled = false;
            // Deferred to ApplicationIdle priority, so the reload runs after pending dispatcher
            // work.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new FolderChange(loadTransmittersForFolder));
        }

        private void loadTransmittersForFolder()
        {
            // With no folder selected the list is emptied, so no transmitter of the previous
            // folder stays to act on.
            if (currentFolder == null)
            {
                lvTransmitter.ItemsSource = null;
                return;
            }
            // Transmitters are looked up by FolderIdForTransmitters, not by the folder's ID.
            transmitters = Controller.Controller.GetTransmittersByFolderId(currentFolder.FolderIdForTransmitters);
            lvTransmitter.ItemsSource = transmitters;
            try
            {
                // Groups the rows by Sendertyp through TransmitterGrouper; a failure here is only
                // logged and leaves the list ungrouped.
                ICollectionView view = CollectionViewSource.GetDefaultView(lvTransmitter.ItemsSource);
                if (view != null)
                    view.GroupDescriptions.Add(new PropertyGroupDescription("Sendertyp", new TransmitterGrouper()));
            }
            catch (Exception x)
            {
                log.ErrorFormat("Error grouping transmitters: {0}", x.Message);
            }
        }

        private void LvTransmitter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change cancels a pending replacement the same way
            // ReloadTransmitterData does; a null selection keeps the previous details on screen.
            App.RfidPollingDisabled = false;
            spAction.Visibility = System.Windows.Visibility.Hidden;
            if (lvTransmitter.SelectedItem != null)
            {
                currentTransmitter = (Transmitters)lvTransmitter.SelectedItem;
                updateCaptions(currentTransmitter.RfidOnly);
                dpTransmitterDetails.DataContext = currentTransmitter;
                lvReceiversForTransmitter.ItemsSource = Controller.Controller.GetReceiverTransmitterBindingsByTransmitterId(currentTransmitter.ID);
            }
        }

        /// <summary>
        /// Switches every caption between transponder and transmitter wording; called with RfidOnly
        /// of the selected transmitter.
        /// </summary>
        private void updateCaptions(bool rfid)
        {
            lblTransmitter.Content = rfid ? I18n.Transponder : I18n.transmitterStr;
            lblTransmitterActions.Content = rfid ? I18n.ActionsApplicableToTransponder : I18n.ActionsApplicableToTransmitter;
            lblTransmitterLost.Content = rfid ? I18n.TransponderLost : I18n.TransmitterLost;
            btnTransmitterLost.Content = rfid ? I18n.AssignsNewTransponder : I18n.AssignNewTransmitter;
            lblVirtualTransmitter.Content = rfid ? I18n.ThisIsAVirtualTransponder : I18n.ThisIsAVirtualTransmitter;
            btnTransmitter.Content = rfid ? I18n.AssignTransponder : I18n.AssignTransmitter;
            btnWrite.Content = rfid ? I18n.AssignTransponderNow : I18n.AssignTransmitterNow;
            lblReceiversForTransmitter.Content = rfid ? I18n.ReaderForTransponder : I18n.ReceiverForTransmitter;
        }
        public void TransmitterLost_Executed(object sender, RoutedEventArgs e)
        {
            // Polling stays off until ReloadTransmitterData or a new selection turns it back on.
            App.RfidPollingDisabled = true;

            // A transmitter that is both regular and RFID shows the action panel so the user picks
            // a radio button and runs the replace command. A single-kind transmitter gets its
            // radio button checked and is replaced at once.
            if (currentTransmitter.Regular && currentTransmitter.Rfid)
            {
                spAction.Visibility = System.Windows.Visibility.Visible;
                radioBoth.Focus();
            }
            else
            {
                if (currentTransmitter.Regular)
                {
                    radioOnlyIRP.IsChecked = true;
                    doReplace();
                }
                if (currentTransmitter.Rfid)
                {
                    radioOnlyRfid.IsChecked = true;
                    doReplace();
                }
            }
        }

        private void transmitterLost()
        {
            // The next lost index is the stored one plus one, or 1 when none is stored, e.g. a
            // stored LostIndex of 6 gives 7 (allowed), 7 gives 8 (rejected).
            int lostindex = currentTransmitter.LostIndex.HasValue ? (int)currentTransmitter.LostIndex + 1 : 1;
            int lostindexRfid = currentTransmitter.LostIndexRfid.HasValue ? (int)currentTransmitter.LostIndexRfid + 1 : 1;
            // The RFID limit is checked only when RFID is part of the chosen action, and it stops
            // the whole replacement before the regular limit is looked at.
            if ((radioOnlyRfid.IsChecked == true || radioBoth.IsChecked == true) && lostindexRfid > 999)
            {
                MessageBox.Show(I18n.TransponderIRPLimitReached, I18n.TransponderIRPLimitReachedTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if ((radioOnlyIRP.IsChecked == true || radioBoth.IsChecked == true) && lostindex > 7)
            {
                MessageBox.Show(I18n.TransmitterCannotBeReplacedLostIndexMax, I18n.TransmitterCannotBeReplacedLostIndexMaxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            replaceTransmitter(lostindex, lostindexRfid);
        }

        private void TransmitterLost_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs write permission and a selected transmitter.
            e.CanExecute = App.IsWritePermitted && null != currentTransmitter;
        }

        public void ReplaceTransmitter_Executed(object sender, RoutedEventArgs e)
        {
            doReplace();
        }
        private void doReplace()
        {
            // Virtual transmitters skip the lost-index checks and always use index 1 for both
            // kinds.
            if (currentTransmitter.IsVirtual)
            {
                replaceTransmitter(1, 1);
            }
            else
            {
                transmitterLost();
            }
        }

        private void ReplaceTransmitter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Besides write permission and a selection, one of the three radio buttons must be
            // checked, so the command stays disabled until the user makes a choice in the action
            // panel.
            e.CanExecute = App.IsWritePermitted && currentTransmitter != null &&
                ((radioOnlyRfid.IsChecked == true) ||
                (radioOnlyIRP.IsChecked == true) ||
                (radioBoth.IsChecked == true));
        }
        private void replaceTransmitter(int lostindex, int lostindexRfid)
        {
            // The work runs only when App.StartUsingPmgti succeeds, and the finally block always
            // pairs it with StopUsingPmgti.
            if (App.StartUsingPmgti())
            {
                try
                {
                    bool updateIRP = radioBoth.IsChecked == true || radioOnlyIRP.IsChecked == true;
                    bool updateRFID = radioBoth.IsChecked == true || radioOnlyRfid.IsChecked == true;
                    oldPmgtiTransmitter = null;
                    oldPmgtiTransponder = null;
                    Pmgti.Controller controller = new Pmgti.Controller();
                    if (updateIRP)
                    {
                        // A missing serial number of one kind is copied from the other before it
                        // is sent to the controller.
                        if (currentTransmitter.SerialNo == null)
                            currentTransmitter.SerialNo = currentTransmitter.SerialNoRfid;
                        controller.TransmitterDataRead += new Pmgti.Controller.TransmitterDataReadHandler(this.TransmitterDataRead);
                    }

                    if (updateRFID)
                    {
                        if (currentTransmitter.SerialNoRfid == null)
                            currentTransmitter.SerialNoRfid = currentTransmitter.SerialNo;
                        controller.TransponderDataRead += new Pmgti.Controller.TransponderDataReadHandler(this.TransponderDataRead);
                    }
                    // The device key is sent only when IsUseKey is true, and the dialog opens only
                    // when the controller accepts the data.
                    if (controller.SetTransponderAndTransmitterData(lostindex, lostindexRfid, currentTransmitter.SerialNo, currentTransmitter.SerialNoRfid,
                        currentTransmitter.IsUseKey == true ? currentFolder.DeviceKey : string.Empty, App.MSystem, updateIRP, updateRFID))
                        controller.ShowDialog();
                    // Both kinds with the old transmitter read stores the indices and its original
                    // serial. Otherwise an RFID update with an old transponder moves the RFID
                    // data, and this also applies when both were chosen but only the transponder
                    // was read. Only then does an IRP update with an old transmitter move the
                    // regular data. When nothing was read, nothing is stored.
                    if (updateRFID && updateIRP && oldPmgtiTransmitter != null)
                    {
                        Controller.Controller.StoreLostIndicesAndOriginalSerNo(currentTransmitter.ID, lostindex, lostindexRfid, (int)oldPmgtiTransmitter.OriginalSerialNo);
                    }
                    else if (updateRFID && oldPmgtiTransponder != null)
                    {
                        Controller.Controller.RfidMove((int)oldPmgtiTransponder.SerialNo, (int)oldPmgtiTransponder.OriginalSerialNo, (int)currentTransmitter.SerialNoRfid, lostindexRfid);
                    }
                    else if (updateIRP && oldPmgtiTransmitter != null)
                    {
                        Controller.Controller.RegularMove((int)oldPmgtiTransmitter.SerialNo, (int)oldPmgtiTransmitter.OriginalSerialNo, (int)currentTransmitter.SerialNo, lostindex);
                    }
                    // The list is reloaded even when the dialog never opened.
                    loadTransmittersForFolder();
                }
                finally
                {
                    App.StopUsingPmgti();
                }
            }
        }

        /// <summary>
        /// The controller passes the old device as sender; only the last one read is kept.
        /// </summary>
        private void TransmitterDataRead(object sender, EventArgs e)
        {
            oldPmgtiTransmitter = (IRP.Transmitter)sender;
        }
        private void TransponderDataRead(object sender, EventArgs e)
        {
            oldPmgtiTransponder = (RfidTransponder)sender;
        }

        public void NavigateToTransmitterAndReceiver(int transmitterID, int receiverId)
        {
            // Setting SelectedIndex raises SelectionChanged, which fills lvReceiversForTransmitter
            // before the second loop searches it.
            for (int i = 0; i < lvTransmitter.Items.Count; i++)
            {
                if (((Transmitters)lvTransmitter.Items[i]).ID == transmitterID)
                {
                    lvTransmitter.SelectedIndex = i;
                    lvTransmitter.ScrollIntoView(lvTransmitter.Items[i]);
                    lvTransmitter.Focus();
                    break;
                }
            }

            // When the transmitter is not found, this loop searches whatever receivers the current
            // selection shows.
            for (int i = 0; i < lvReceiversForTransmitter.Items.Count; i++)
            {
                if (((ReceiversTransmitters)lvReceiversForTransmitter.Items[i]).ReceiverID == receiverId)
                {
                    lvReceiversForTransmitter.SelectedIndex = i;
                    // The scroll is queued at Background priority, so it runs after
                    // higher-priority dispatcher work such as layout of the refreshed list.
                    lvReceiversForTransmitter.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new scrollSelectedItemIntoViewDelegate(scrollSelectedItemIntoView));
                    break;
                }
            }
            // The queued scroll runs later and moves focus to the receiver list whenever a
            // receiver matched.
            lvTransmitter.Focus();
        }
        private delegate void scrollSelectedItemIntoViewDelegate();
        private void scrollSelectedItemIntoView()
        {
            lvReceiversForTransmitter.ScrollIntoView(lvReceiversForTransmitter.Items[lvReceiversForTransmitter.SelectedIndex]);
            lvReceiversForTransmitter.Focus();
        }
        public event RoutedEventHandler NavigateToReceiverRequested
        {
            add { AddHandler(NavigateToReceiverRequestEvent, value); }
            remove { RemoveHandler(NavigateToReceiverRequestEvent, value); }
        }

        public void NavigateToReceiver_Executed(object sender, RoutedEventArgs e)
        {
            // Bubbles up to the parent, which reads the selected binding itself; CanExecute allows
            // this only with exactly one receiver selected.
            RaiseEvent(new RoutedEventArgs(NavigateToReceiverRequestEvent));
        }

        private void NavigateToReceiver_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = lvReceiversForTransmitter.SelectedItems.Count == 1;
        }

        public event RoutedEventHandler TransmitterWasModified
        {
            add { AddHandler(TransmitterModifiedEvent, value); }
            remove { RemoveHandler(TransmitterModifiedEvent, value); }
        }
        public void CommitTransmitterChanges_Executed(object sender, RoutedEventArgs e)
        {
            // The name is written into the selected object before saving, so the list shows it
            // without a reload.
            currentTransmitter.Name = tbName.Text;
            Controller.Controller.SaveTransmitter(currentTransmitter);
            RaiseEvent(new RoutedEventArgs(TransmitterModifiedEvent));
        }
        private void CommitTransmitterChanges_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while the text box differs from the stored name, so an unchanged name
            // cannot be saved.
            e.CanExecute = currentTransmitter != null && App.IsWritePermitted && tbName.Text != currentTransmitter.Name;
        }

    }
}
