using Draleria.TVSPro.Main.Helper;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Main.Resources;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using Draleria.TVSPro.Pmgti;
using Draleria.TVSPro.Main.Pmgti;


namespace Draleria.TVSPro.Main.Controls
{
    /// <summary>
    /// Interaction logic for ReceiverControl.xaml
    /// </summary>
    public partial class ReceiverControl : UserControl
    {
        /// <summary>
        /// Null until the first FolderSelected. The add commands check for it, and
        /// loadReceiversForFolder needs it set.
        /// </summary>
        private Folders currentFolder;

        /// <summary>
        /// The same instance is the list's ItemsSource, so Add and Remove on it update the list
        /// directly. It is replaced on every folder load.
        /// </summary>
        private ObservableCollection<Receivers> receivers;

        #region Commands

        /// <summary>
        /// Used as a routed event to notify the receiver about the fact that
        /// a new receiver is supposed to be created.
        /// </summary>
        public static readonly RoutedCommand AddReceiverCommand = new RoutedCommand("AddReceiver", typeof(ReceiverControl));

        /// <summary>
        /// Used as a routed event just like AddReceiverCommand except that it
        /// creates a RFID receiver or transponder
        /// </summary>
        public static readonly RoutedCommand AddReaderCommand = new RoutedCommand("AddReader", typeof(ReceiverControl));

        /// <summary>
        /// Used as a routed event to notify the receiver about the fact that
        /// an existing receiver is supposed to be deleted.
        /// </summary>
        public static readonly RoutedCommand DeleteReceiverCommand = new RoutedCommand("DeleteReceiver", typeof(ReceiverControl), new InputGestureCollection(new List<KeyGesture>() { new KeyGesture(Key.Delete) }));

        /// <summary>
        /// Used as a routed event to notify the receiver about the fact that
        /// an existing receiver is supposed to be edited.
        /// </summary>
        public static readonly RoutedCommand EditReceiverCommand = new RoutedCommand("EditReceiver", typeof(ReceiverControl));

        #endregion

        #region RoutedEvents

        /// <summary>
        /// Used as routed event to notify the window about the fact that the
        /// selected receiver has been changed in the list.
        /// </summary>
        public static readonly RoutedEvent ReceiverSelectedEvent = EventManager.RegisterRoutedEvent("ReceiverSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReceiverControl));

        /// <summary>
        /// Occurs when a new receiver is selected.
        /// </summary>
        public event RoutedEventHandler ReceiverSelected
        {
            add { AddHandler(ReceiverSelectedEvent, value); }
            remove { RemoveHandler(ReceiverSelectedEvent, value); }
        }

        /// <summary>
        /// Used as routed command to sync the data of the receiver with the
        /// connected PMGTi.
        /// </summary>
        public static readonly RoutedCommand SyncReceiverCommand = new RoutedCommand("SyncReceiver", typeof(ReceiverControl));

        #region Add Transmitters

        /// <summary>
        /// Used as a routed event to notify the window about the fact that new
        /// transmitters were to be added for this receiver.
        /// </summary>
        public static readonly RoutedCommand AddTransmittersCommand = new RoutedCommand("AddTransmitters", typeof(ReceiverControl));

        /// <summary>
        /// Used as routed event to notify the window about the fact that new
        /// transmitters are supposed to be added.
        /// </summary>
        public static readonly RoutedEvent AddTransmittersEvent = EventManager.RegisterRoutedEvent("AddTransmitters", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReceiverControl));

        /// <summary>
        /// Occurs when new transmitters are supposed to be added.
        /// </summary>
        public event RoutedEventHandler AddTransmittersExecuted
        {
            add { AddHandler(AddTransmittersEvent, value); }
            remove { RemoveHandler(AddTransmittersEvent, value); }
        }

        #endregion

        #region Transmitters created

        /// <summary>
        /// Used as routed event to notify the window about the fact that new
        /// transmitters were created.
        /// <see cref="ReReadReceiver(int)"/>
        /// </summary>
        public static readonly RoutedEvent TransmittersCreatedEvent = EventManager.RegisterRoutedEvent("TransmittersCreated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReceiverControl));

        /// <summary>
        /// Occurs when new transmitters were created.
        /// </summary>
        public event RoutedEventHandler TransmittersCreated
        {
            add { AddHandler(TransmittersCreatedEvent, value); }
            remove { RemoveHandler(TransmittersCreatedEvent, value); }
        }

        #endregion

        #endregion

        public ReceiverControl()
        {
            InitializeComponent();
            // A receiver matches if its name or any of its four relay names matches, compared in
            // lower case of the current culture. Missing relay names are compared as an empty
            // string, and items that are not Receivers never match.
            fltReceiver.FilterCallback = x =>
            {
                Receivers rec = x as Receivers;
                return rec != null && (
                    fltReceiver.ElementFilter.Matches(rec.Name.ToLower(System.Globalization.CultureInfo.CurrentCulture)) ||
                    fltReceiver.ElementFilter.Matches((rec.NameRelais1 ?? "").ToLower(System.Globalization.CultureInfo.CurrentCulture)) ||
                    fltReceiver.ElementFilter.Matches((rec.NameRelais2 ?? "").ToLower(System.Globalization.CultureInfo.CurrentCulture)) ||
                    fltReceiver.ElementFilter.Matches((rec.NameRelais3 ?? "").ToLower(System.Globalization.CultureInfo.CurrentCulture)) ||
                    fltReceiver.ElementFilter.Matches((rec.NameRelais4 ?? "").ToLower(System.Globalization.CultureInfo.CurrentCulture)));
            };
        }

        /// <summary>
        /// Passes the new category on the data context change by the categories
        /// control.
        /// </summary>
        public void FolderSelected(object sender, RoutedEventArgs e)
        {
            // The sender must be a FolderControl; any other sender throws on this cast.
            FolderControl folderControl = (FolderControl)sender;
            currentFolder = folderControl.CurrentFolder;
            loadReceiversForFolder();
        }

        /// <summary>
        /// Such a callback defines the closure that is applied before any folder changes.
        /// </summary>
        private delegate void FolderChange();

        /// <summary>
        /// Loads all receivers for the currently selected folder and
        /// thus updates the group box's header.
        /// </summary>
        private void loadReceiversForFolder()
        {
            // Replacing the collection drops the current selection.
            receivers = Controller.Controller.GetReceiverByFolderId(currentFolder.ID);
            lvReceiver.ItemsSource = receivers;
            // The multi header with the folder name is used when the folder has receivers; an
            // empty folder gets the single header.
            groupBox.Header = receivers.Count > 0 ? string.Format(I18n.receiverHeaderMutli, currentFolder.Name) : I18n.receiverHeaderSingle;
        }

        #region Add receiver

        /// <summary>
        /// Adds a new receiver to the currently activated folder.
        /// </summary>
        /// <param name="sender">The sending UI element</param>
        /// <param name="e">Event argument</param>
        public void AddReceiver_Executed(object sender, RoutedEventArgs e)
        {
            addReceiver(false);
        }

        /// <summary>
        /// Determines whether it is allowed to add receivers for the
        /// currently selected folder. This is true if the user has the
        /// proper rights of course and the folder is not the root folder.
        /// </summary>
        /// <param name="sender">The sending UI element</param>
        /// <param name="e">Event argument</param>
        public void AddReceiver_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A folder without ParentID is the root, so receivers can only be added below it.
            e.CanExecute = App.IsWritePermitted && currentFolder != null && currentFolder.ParentID.HasValue;
        }

        /// <summary>
        /// Adds an RFID reader to the database
        /// </summary>
        /// <param name="sender">The sending UI element</param>
        /// <param name="e">Event argument</param>
        public void AddReader_Executed(object sender, RoutedEventArgs e)
        {
            addReceiver(true);
        }

        /// <summary>
        /// Determines whether it is allowed to add receivers for the
        /// currently selected folder. This is true if the user has the
        /// proper rights of course and the folder is not the root folder.
        /// </summary>
        /// <param name="sender">The sending UI element</param>
        /// <param name="e">Event argument</param>
        public void AddReader_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted && currentFolder != null && currentFolder.ParentID.HasValue;
        }

        private void addReceiver(bool rfid)
        {
            // A new receiver starts with itself and all four relays enabled, and it inherits the
            // folder's IsUseKey.
            Receivers rec = new Receivers()
            {
                FolderID = currentFolder.ID,
                IsDisabled = false,
                IsRelais1Disabled = false,
                IsRelais2Disabled = false,
                IsRelais3Disabled = false,
                IsRelais4Disabled = false,
                IsUseKey = currentFolder.IsUseKey,
                IsRfid = rfid
            };
            if (rfid)
            {
                // RFID readers get relays 1 and 2 preset to duration 100 and function Timer. Radio
                // receivers keep the type defaults.
                rec.Relais1Duration = 100;
                rec.Relais2Duration = 100;
                rec.R1Function = Receivers.Function.Timer;
                rec.R2Function = Receivers.Function.Timer;
            }
            DlgReceiver dlg = new DlgReceiver(currentFolder, rec, true);
            dlg.ShowDialog();
            // DialogResult is null when the dialog closes without a result, and that is treated
            // like cancel.
            if (dlg.DialogResult != null && dlg.DialogResult.Value == true)
            {
                // The receiver is stored before it enters the list, so if AddReceiver throws, the
                // list is unchanged.
                Controller.Controller.AddReceiver(dlg.Receiver);
                receivers.Add(dlg.Receiver);
                // Selecting it raises SelectionChanged, which sets the reader or receiver captions
                // and raises ReceiverSelected.
                lvReceiver.SelectedItem = dlg.Receiver;
                lvReceiver.ScrollIntoView(dlg.Receiver);
            }
        }

        #endregion

        #region Edit receiver

        /// <summary>
        /// Starts editing an existing receiver.
        /// </summary>
        /// <param name="sender">The sending UI element</param>
        /// <param name="e">Event argument</param>
        public void EditReceiver_Executed(object sender, RoutedEventArgs e)
        {
            editReceiver();
        }

        /// <summary>
        /// Determines whether a receiver can be edited and... the user is
        /// allowed to modify them at all.
        /// </summary>
        /// <param name="sender">The sending UI element</param>
        /// <param name="e">Event argument</param>
        public void EditReceiver_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted && null != lvReceiver.SelectedItem;
        }

        #endregion

        #region Delete receiver

        /// <summary>
        /// Deletes an existing receiver from the database.
        /// </summary>
        /// <param name="sender">The sending UI element</param>
        /// <param name="e">Event argument</param>
        public void DeleteReceiver_Executed(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            Receivers rec = lvReceiver.SelectedItem as Receivers;
            if (rec != null)
            {
                string msg = string.Format(I18n.receiverDeleteQuestion, rec.Name);
                // No is the default button, so pressing Enter does not delete.
                MessageBoxResult res = MessageBox.Show(msg, I18n.receiverDeleteMsgBoxHeader, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);
                if (res == MessageBoxResult.Yes)
                {
                    // The row leaves the list once the database delete has succeeded.
                    Controller.Controller.DeleteReceiver(rec.ID);
                    receivers.Remove(rec);
                }
            }
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Determines whether a receiver can be deleted and... the user is
        /// allowed to modify them at all.
        /// </summary>
        /// <param name="sender">The sending UI element</param>
        /// <param name="e">Event argument</param>
        public void DeleteReceiver_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted && (null != lvReceiver.SelectedItem);
        }

        #endregion

        /// <summary>
        /// Edits the selected receiver.
        /// </summary>
        private void editReceiver()
        {
            Cursor = Cursors.Wait;
            Receivers rec = lvReceiver.SelectedItem as Receivers;
            if (rec != null)
            {
                DlgReceiver dlg = new DlgReceiver(currentFolder, rec, false);
                dlg.ShowDialog();
                if (dlg.DialogResult != null && dlg.DialogResult.Value == true)
                {
                    Controller.Controller.UpdateReceiver(rec);
                    lvReceiver.ScrollIntoView(rec);
                }
            }
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// On receiver selection changed.
        /// </summary>
        /// <param name="sender">The sending UI element</param>
        /// <param name="e">Event argument</param>
        private void lvReceiver_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled stops the list's SelectionChanged from bubbling further.
            // Ancestors are told through ReceiverSelected instead.
            e.Handled = true;

            var row = lvReceiver.SelectedItem as Receivers;

            // Captions change only when a receiver is selected; after deselection they keep their
            // last values. An IsRfid of null counts as radio.
            if (null != row)
                SetContextMenuCaptions(row.IsRfid ?? false);

            // This is raised on deselection too, so handlers must allow SelectedItem to be null.
            this.RaiseEvent(new RoutedEventArgs(ReceiverSelectedEvent));
        }

        /// <summary>
        /// Edits the selected receiver in case the user decides to doubleclick
        /// the according row in the data grid
        /// </summary>
        /// <param name="sender">The sending UI element</param>
        /// <param name="e">Event argument</param>
        private void lvReceiver_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Like the edit command, only with write permission.
            if (App.IsWritePermitted)
                editReceiver();
        }

        /// <summary>
        /// Used to navigate to a specific receiver in case a navigation happens.
        /// </summary>
        /// <param name="id">ID of the receiver that should be selected</param>
        public void NavigateToReceiver(int id)
        {
            // Searches the items the list currently holds. When the ID is absent, nothing changes,
            // including focus. Every item is assumed to be Receivers.
            for (int i = 0; i < lvReceiver.Items.Count; i++)
            {
                if (((Receivers)lvReceiver.Items[i]).ID == id)
                {
                    lvReceiver.SelectedIndex = i;
                    lvReceiver.ScrollIntoView(lvReceiver.Items[i]);
                    lvReceiver.Focus();
                    break;
                }
            }
        }

        #region SyncReceiver

        /// <summary>
        /// Determines whether syncing the receiver should be possible. This is
        /// true in case there was a receiver selected.
        /// </summary>
        public void SyncReceiver_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike the other commands, syncing does not require write permission.
            e.CanExecute = null != lvReceiver.SelectedItem;
        }

        /// <summary>
        /// Syncs the data of the selected receiver with the PMGTi which is
        /// attached to the computer.
        /// </summary>
        public void SyncReceiver_Executed(object sender, RoutedEventArgs e)
        {
            // When the device cannot be claimed, nothing happens. Once it is claimed, the finally
            // block releases it on every path, including the Cancel returns below.
            if (App.StartUsingPmgti())
            {
                try
                {
                    // Keeps asking until the device is found or the user cancels.
                    while (!Pmgti.Controller.IsPmgtiFound(App.MSystem))
                    {
                        if (MessageBoxResult.Cancel == MessageBox.Show(I18n.PmgtiNotFound, I18n.PmgtiNotFoundTitle, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
                            return;
                    }

                    Receivers rec = (Receivers)lvReceiver.SelectedItem;
                    string msg;
                    MemoryType type;

                    // The module is read again on each round, so the user can swap it while the
                    // message is open.
                    while (true)
                    {
                        type = Pmgti.Controller.GetMemoryType(App.MSystem);
                        // An IsRfid of false or null needs a radio module; only true needs an RFID
                        // module.
                        if ((rec.IsRfid == true && type.Rfid) || ((rec.IsRfid == false || rec.IsRfid == null) && type.Radio))
                            break;

                        // Message priority: no module first, then virtual serial numbers, then a
                        // type mismatch in either direction, and otherwise the generic
                        // wrong-or-missing text.
                        if (type.NoModule)
                            msg = I18n.NoMemoryModuleDetected;
                        else if (type.VirtualNumbers)
                            msg = I18n.VirtualSerialNumberMemoryModuleDetected;
                        else
                            msg = (type.Rfid && (rec.IsRfid == null || rec.IsRfid == false)) ? I18n.RfidDetectedRadioRequired :
                                (type.Radio && rec.IsRfid == true) ? I18n.RadioDetectedRfidRequired :
                                I18n.MemoryModuleWrongOrMissing;

                        // The two texts are joined without a separator, so any spacing has to come
                        // from the resources.
                        if (MessageBoxResult.Cancel == MessageBox.Show(I18n.PleaseCheckMemoryModule + msg, I18n.PleaseCheckMemoryModuleTitle, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
                            return;
                    }

                    DlgSyncReceiver win = new DlgSyncReceiver(rec);
                    win.ShowDialog();
                    // Reloading rebuilds the list from the database and drops the old instances
                    // and selection, so the ID is used to select the fresh row.
                    // TransmittersCreated is raised whether or not the sync dialog was confirmed.
                    loadReceiversForFolder();
                    //Re-select the receiver in case it's currently selected
                    ReReadReceiver(win.Receiver.ID);

                    //Notify the window about the fact that there are possibly some new transmitters to read.
                    this.RaiseEvent(new RoutedEventArgs(TransmittersCreatedEvent));
                }
                finally
                {
                    App.StopUsingPmgti();
                }
            }

        }

        /// <summary>
        /// Re-reads the receiver from the DB in case it's currently selected
        /// </summary>
        /// <param name="receiverId">ID of the receiver that should be re-read</param>
        private void ReReadReceiver(int receiverId)
        {
            // Only selects; the fresh data comes from the reload done by the caller. Unlike
            // NavigateToReceiver, it neither scrolls nor focuses. Selecting raises
            // ReceiverSelected.
            for (int i = 0; i < lvReceiver.Items.Count; i++)
            {
                if (((Receivers)lvReceiver.Items[i]).ID == receiverId)
                {
                    lvReceiver.SelectedIndex = i;
                    break;
                }
            }
        }

        #endregion

        #region AddTransmitters

        /// <summary>
        /// Raises the AddTransmittersEvent.
        /// </summary>
        public void AddTransmitters_Executed(object sender, RoutedEventArgs e)
        {
            // Only announces the request; adding the transmitters is left to whoever handles
            // AddTransmittersEvent.
            this.RaiseEvent(new RoutedEventArgs(AddTransmittersEvent));
        }

        /// <summary>
        /// Determines whether AddTransmitters can be executed.
        /// </summary>
        private void AddTransmitters_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted && lvReceiver.SelectedItem != null;
        }

        #endregion

        /// <summary>
        /// Sets the captions for the context menu, where this might be necessary.
        /// </summary>
        /// <param name="isRfid">States whether the selected receiver is an RFID reader</param>
        private void SetContextMenuCaptions(bool isRfid)
        {
            // Readers and receivers share the same commands; only the menu wording differs.
            if (isRfid)
            {
                mnuAddTransmitter.Header = I18n.mnuAddTransponder;
                mnuEditReceiver.Header = I18n.mnuEditReader;
                mnuDestroyReceiver.Header = I18n.mnuDeleteReader;
                mnuSyncReceiver.Header = I18n.mnuSyncReader;
            }
            else
            {
                mnuAddTransmitter.Header = I18n.mnuAddTransmitter;
                mnuEditReceiver.Header = I18n.mnuEditReceiver;
                mnuDestroyReceiver.Header = I18n.mnuDeleteReceiver;
                mnuSyncReceiver.Header = I18n.mnuSyncReceiver;
            }
        }
    }
}
