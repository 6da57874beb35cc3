/*
 * Shows the transmitters bound to the receiver chosen in a ReceiverControl, and lets the user add,
 * edit, unbind, rename and locate them through routed commands. ReceiverSelected and
 * FolderSelected store the current receiver and folder, and the other methods read that shared
 * state. loadTransmittersWorker fills lvTransmitter from the Controller and groups the rows by
 * sender type through TransmitterGrouper. After a save or delete, the reload is queued on the
 * dispatcher at ApplicationIdle and the bubbling TransmittersModifiedEvent is raised so that
 * ancestors can refresh. Selecting a transmitter fills LvReceiver with its receiver bindings, and
 * NavigationToTransmitterTabRequestedEvent asks an ancestor to switch tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Data;
using log4net;
using System.Collections.ObjectModel;
using Draleria.TVSPro.Controller;
using Draleria.TVSPro.DTO;
using Microsoft.VisualBasic;
using System.Collections;
using System.Globalization;
using System.ComponentModel;
using Draleria.TVSPro.Main.Resources;

namespace Draleria.TVSPro.Main.Controls
{
    using Controller = Draleria.TVSPro.Controller.Controller;

    /// <summary>
    /// Interaction logic for TransmitterControl.xaml
    /// </summary>
    public partial class TransmitterControl : UserControl
    {
        /// <summary>
        /// Shared by all instances; in this class it records failures while grouping the
        /// transmitter list.
        /// </summary>
        public static ILog log = LogManager.GetLogger(typeof(App));

        /// <summary>
        /// Each command below has a matching pair of _Executed and _CanExecute handlers further
        /// down in this class.
        /// </summary>
        public static readonly RoutedCommand AddTransmitterCommand = new RoutedCommand("AddTransmitter", typeof(TransmitterControl));
        public static readonly RoutedCommand DeleteTransmitterCommand = new RoutedCommand("DeleteTransmitter", typeof(TransmitterControl));
        public static readonly RoutedCommand EditTransmitterCommand = new RoutedCommand("EditTransmitter", typeof(TransmitterControl));
        /// <summary>
        /// Raised after a save, delete or rename so that listeners can reload their own data; it
        /// bubbles up the element tree.
        /// </summary>
        public static readonly RoutedEvent TransmittersModifiedEvent = EventManager.RegisterRoutedEvent("ReloadTransmitterData",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReceiverControl));
        public static readonly RoutedCommand DeleteThisTransmitterCommand = new RoutedCommand("DeleteThisTransmitter", typeof(TransmitterControl));
        public static readonly RoutedCommand RenameTransmitterCommand = new RoutedCommand("RenameTransmitter", typeof(TransmitterControl));
        public static readonly RoutedCommand EditTransmittersCommand = new RoutedCommand("EditTransmitters", typeof(TransmitterControl));
        public static readonly RoutedCommand ShowTransmitterInTransmitterTabCommand = new RoutedCommand("ShowTransmitterInTransmitterTab", typeof(TransmitterControl));

        /// <summary>
        /// Set by FolderSelected and passed to the add/edit dialog as its CurrentFolder.
        /// </summary>
        public Folders currentFolder;

        /// <summary>
        /// Gives loadTransmittersWorker a concrete delegate type, because Dispatcher.BeginInvoke
        /// takes a Delegate rather than a method group.
        /// </summary>
        private delegate void TransmitterLoader();

        public event RoutedEventHandler TransmittersModified
        {
            add { AddHandler(TransmittersModifiedEvent, value); }
            remove { RemoveHandler(TransmittersModifiedEvent, value); }
        }

        /// <summary>
        /// Null means no receiver is chosen. The add command is then disabled and
        /// loadTransmittersWorker shows an empty list.
        /// </summary>
        Receivers currentReceiver;

        public TransmitterControl()
        {
            InitializeComponent();
            // A row passes the filter when the filter text matches its serial number, RFID serial
            // number, original serial number or name; an item that is not a Transmitters is
            // hidden.
            fltTransmitter.FilterCallback = delegate(Object x)
                {
                    Transmitters t = x as Transmitters;
                    if (null != t) return fltTransmitter.ElementFilter.Matches(t.SerialNo.ToString())
                        || fltTransmitter.ElementFilter.Matches(t.SerialNoRfid.ToString())
                        || fltTransmitter.ElementFilter.Matches(t.OriginalSerialNo.ToString())
                        || fltTransmitter.ElementFilter.Matches(t.Name);
                    else return false;
                };

        }



        /// <summary>
        /// The cast throws unless the sender is a ReceiverControl. IsRfid is compared with true, so
        /// any other value picks the transmitter wording rather than the transponder wording.
        /// </summary>
        public void ReceiverSelected(object sender, RoutedEventArgs e)
        {

            ReceiverControl receiverControl = (ReceiverControl)sender;
            Receivers receiver = receiverControl.lvReceiver.SelectedItem as Receivers;

            currentReceiver = receiver;
            if (null != receiver)
            {
                groupBox.Header = string.Format(receiver.IsRfid == true ? I18n.TransponderFor : I18n.transmitterForReceiver, receiver.Name);
                lblNewTransmitters.Text = receiver.IsRfid == true ? I18n.NewTransponders : I18n.NewTransmitters;
                lblTransmitterInfo.Text = receiver.IsRfid == true ? I18n.TheTransponder : I18n.TheTransmitter;
                lblTransmitterInfo2.Text = receiver.IsRfid == true ? I18n.IsContainedInReaders : I18n.ControlsReceivers;

                // Loads synchronously here, unlike after edits, where the reload is queued on the
                // dispatcher.
                loadTransmittersWorker();
            }
            else
            {
                lvTransmitter.ItemsSource = null;
                groupBox.Header = I18n.transmitterStr;
            }
            // Clears the binding list because it belonged to a transmitter of the previously
            // selected receiver.
            LvReceiver.ItemsSource = null;

        }


        public void AddTransmitter_Executed(object sender, RoutedEventArgs e)
        {
            // False makes the dialog start with an empty serial list, that is, add mode.
            ShowAddTransmittersDialog(false);

            e.Handled = true;
        }

        private void ShowAddTransmittersDialog(bool editChosenSerials)
        {
            // Nothing happens when App.StartUsingPmgti returns false; otherwise the finally block
            // calls App.StopUsingPmgti even if the dialog or the save throws.
            if (App.StartUsingPmgti())
            {

                try
                {

                    ObservableCollection<Transmitters> serials = null;
                    if (editChosenSerials)
                    {
                        // Copies the selected items into a new collection, so the dialog works on
                        // its own list and not on the ListView selection.
                        serials = new ObservableCollection<Transmitters>(lvTransmitter.SelectedItems.Cast<Transmitters>().ToList());

                    }
                    else
                    {
                        serials = new ObservableCollection<Transmitters>();
                    }
                    DlgReceiverTransmitter dlg = new DlgReceiverTransmitter();
                    dlg.Receiver = currentReceiver;
                    dlg.CurrentFolder = currentFolder;

                    dlg.Serials = serials;

                    // Must run after serials is built, because in edit mode getBindings reads its
                    // first element.
                    dlg.ReceiverTransmitterBindings = getBindings(editChosenSerials, serials);

                    dlg.ShowDialog();
                    // Only an accepted dialog is saved; a cancelled one leaves the stored data as
                    // it was.
                    if (dlg.DialogResult.Value)
                    {
                        this.Cursor = Cursors.Wait;
                        Controller.SaveReceiverTransmitterBindings(dlg.Serials, dlg.ReceiverTransmitterBindings, currentReceiver);

                        // The reload is queued at ApplicationIdle, so it runs after this handler
                        // returns, while the modified event below is raised at once.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new TransmitterLoader(loadTransmittersWorker));
                        RaiseEvent(new RoutedEventArgs(TransmittersModifiedEvent));
                        this.Cursor = Cursors.Arrow;
                    }
                } finally
                {
                    App.StopUsingPmgti();
                }
            }
        }

        /// <summary>
        /// In edit mode, the binding of the first selected transmitter to the current receiver is
        /// the template for the dialog. For example, with A and B selected, the dialog opens with
        /// A's binding. Otherwise a new default binding is built. currentReceiver must be set,
        /// because both branches read it.
        /// </summary>
        private ReceiversTransmitters getBindings(bool editChosenSerials, ObservableCollection<Transmitters> serials)
        {
            ReceiversTransmitters result;
            // Edit mode with an empty selection falls through to the defaults.
            if (editChosenSerials && serials.Count > 0)
            {
                // The binding of that transmitter to the current receiver is used; FirstOrDefault
                // yields null if it has none.
                result = Controller.GetReceiverTransmitterBindingsByTransmitterId(serials.First().ID).FirstOrDefault(rt => rt.ReceiverID == currentReceiver.ID);
            }
            else
            {
                if (currentReceiver.IsRfid == true)
                {
                    // For RFID readers, key 1 starts unassigned and key 2 starts on relay B.
                    result = new ReceiversTransmitters() { Key1Relais = ReceiversTransmitters.Relais.NotSet, Key2Relais = ReceiversTransmitters.Relais.B };
                }
                else
                {
                    result = new ReceiversTransmitters();
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces ItemsSource with the collection the Controller returns, then attaches grouping
        /// to that collection's default view.
        /// </summary>
        private void loadTransmittersWorker()
        {
            if (currentReceiver != null)
            {
                ObservableCollection<Transmitters> transmitters = Controller.GetTransmittersByReceiverId(currentReceiver.ID);
                lvTransmitter.ItemsSource = transmitters;

                // A null or empty result is shown without grouping.
                if (transmitters != null && transmitters.Count > 0)
                {
                    try
                    {
                        ICollectionView cvTransmitter = CollectionViewSource.GetDefaultView(lvTransmitter.ItemsSource);
                        if (cvTransmitter != null)
                        {
                            // Groups by the Sendertyp property, and TransmitterGrouper maps each
                            // value to a localized header; for example, VIRTUELL becomes
                            // I18n.VirtualTransmitters.
                            cvTransmitter.GroupDescriptions.Add(new PropertyGroupDescription("Sendertyp", new TransmitterGrouper()));
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and not rethrown, so the list still appears, only
                        // ungrouped.
                        log.ErrorFormat("Error grouping transmitters: {0}", ex.Message);
                    }
                }
            }
            else
            {
                // Uses an empty collection rather than null when no receiver is selected.
                lvTransmitter.ItemsSource = new ObservableCollection<Transmitters>();
            }
        }

        public void AddTransmitter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Adding needs write permission and a selected receiver.
            e.CanExecute = App.IsWritePermitted && (null != currentReceiver);
        }


        /// <summary>
        /// True only when a receiver is selected and its IsRfid equals true.
        /// </summary>
        public bool IsReaderSeleted()
        {
            return (null != currentReceiver && currentReceiver.IsRfid == true);
        }

        public void EditTransmitter_Executed(object sender, RoutedEventArgs e)
        {
        }

        public void EditTransmitter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted && null != lvTransmitter.SelectedItem;
        }

        /// <summary>
        /// When the selection is cleared, LvReceiver keeps its previous content; a selected item
        /// must be a Transmitters or the cast throws.
        /// </summary>
        private void lvTransmitter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = lvTransmitter.SelectedItem;
            if (null != selectedItem)
            {
                LvReceiver.ItemsSource = Controller.GetReceiverTransmitterBindingsByTransmitterId(((Transmitters)selectedItem).ID);
            }
        }

        private void DeleteTransmitter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DeleteTransmitters();
            e.Handled = true;
        }

        /// <summary>
        /// Asks for confirmation, then passes every selected transmitter together with the current
        /// receiver to Controller.DeleteTransmitterReceiverBindings, and follows the same
        /// reload-and-notify steps as the dialog save.
        /// </summary>
        public void DeleteTransmitters()
        {
            if (MessageBoxResult.Yes != MessageBox.Show(I18n.ReallyDeleteTransmitterReceiverBinding,
                I18n.ReallyDeleteTransmitterReceiverBindingCaption, MessageBoxButton.YesNo, MessageBoxImage.Question))
            {
                return;
            }
            this.Cursor = Cursors.Wait;
            // ToList takes a snapshot of the selection before the list is reloaded.
            deleteTransmittersForReceiver(lvTransmitter.SelectedItems.Cast<Transmitters>().ToList(), currentReceiver);

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new TransmitterLoader(loadTransmittersWorker));
            RaiseEvent(new RoutedEventArgs(TransmittersModifiedEvent));
            this.Cursor = Cursors.Arrow;
        }

        private void deleteTransmittersForReceiver(IList<Transmitters> items, Receivers receiver)
        {
            Controller.DeleteTransmitterReceiverBindings(items, receiver);
        }

        /// <summary>
        /// Handler for external notifications; it queues the reload at ApplicationIdle instead of
        /// loading at once.
        /// </summary>
        public void ReloadTransmitterData(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new TransmitterLoader(loadTransmittersWorker));
        }

        public void DeleteTransmitter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted && null != lvTransmitter.SelectedItem;
        }

        /// <summary>
        /// The cast throws unless the sender is a FolderControl; the folder is only stored, and no
        /// reload follows.
        /// </summary>
        public void FolderSelected(object sender, RoutedEventArgs e)
        {
            FolderControl folderControl = (FolderControl)sender;
            currentFolder = folderControl.CurrentFolder;
        }


        /// <summary>
        /// Shares DeleteTransmitters with DeleteTransmitter_Executed but does not mark the event
        /// handled.
        /// </summary>
        public void DeleteThisTransmitter_Executed(object sender, RoutedEventArgs e)
        {
            this.DeleteTransmitters();
        }

        private void DeleteThisTransmitter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted && null != lvTransmitter.SelectedItem;
        }

        /// <summary>
        /// The CanExecute handler does not check the selection, so this method returns early when
        /// nothing is selected.
        /// </summary>
        public void RenameTransmitter_Executed(object sender, RoutedEventArgs e)
        {
            Transmitters transmitter = lvTransmitter.SelectedItem as Transmitters;
            if (transmitter == null)
            {
                return;
            }
            // Interaction.InputBox returns an empty string when cancelled, and 200, 200 is the
            // box's screen position in twips; an empty result keeps the old name.
            string name = Interaction.InputBox(string.Format(I18n.RenameTransmitter, transmitter.Name), 
                I18n.RenameTransmitterTitle, transmitter.Name, 200, 200);

            if (!String.IsNullOrEmpty(name))
            {
                // Changes the bound object in place and saves it; the list is not reloaded here,
                // and only the modified event is raised.
                transmitter.Name = name;
                Controller.SaveTransmitter(transmitter);
                RaiseEvent(new RoutedEventArgs(TransmittersModifiedEvent));
            }

        }

        private void RenameTransmitter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted;
        }

        public void EditTransmitters_Executed(object sender, RoutedEventArgs e)
        {
            // True opens the dialog in edit mode, starting from the selected transmitters.
            ShowAddTransmittersDialog(true);
        }

        private void EditTransmitters_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted && lvTransmitter.SelectedItems != null && lvTransmitter.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Searches lvTransmitter.Items, the view after filtering, for the first row with the given
        /// ID, then selects it, scrolls to it and focuses the list. With no match, nothing changes.
        /// Every item must be a Transmitters for the cast to succeed.
        /// </summary>
        public void NavigateToTransmitter(int id)
        {
            for (int i = 0; i < lvTransmitter.Items.Count; i++)
            {
                if (((Transmitters)lvTransmitter.Items[i]).ID == id)
                {
                    lvTransmitter.SelectedIndex = i;
                    lvTransmitter.ScrollIntoView(lvTransmitter.Items[i]);
                    lvTransmitter.Focus();
                    break;
                }
            }
        }

        public void ShowTransmitterInTransmitterTab_Executed(object sender, RoutedEventArgs e)
        {
            // The arguments carry no transmitter, so a handler reads the selection from this
            // control.
            RaiseEvent(new RoutedEventArgs(NavigationToTransmitterTabRequestedEvent));
        }

        private void ShowTransmitterInTransmitterTab_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled for exactly one selected transmitter.
            e.CanExecute = lvTransmitter.SelectedItem != null && lvTransmitter.SelectedItems.Count == 1;
        }

        public static readonly RoutedEvent NavigationToTransmitterTabRequestedEvent = EventManager.RegisterRoutedEvent("NavigationToTransmitterTabRequested",
                    RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TransmitterControl));

        public event RoutedEventHandler NavigationToTransmitterTabRequested
        {
            add { AddHandler(NavigationToTransmitterTabRequestedEvent, value); }
            remove { RemoveHandler(NavigationToTransmitterTabRequestedEvent, value); }
        }
    }

    /// <summary>
    /// One-way converter used by the grouping in loadTransmittersWorker to turn a SENDER_TYP value
    /// into a localized group header.
    /// </summary>
    public class TransmitterGrouper : IValueConverter
    {

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // UnsetValue arrives when the property cannot be read from the item, and such items go
            // to the "other" group.
            if (value == System.Windows.DependencyProperty.UnsetValue)
            {
                return I18n.OtherTransmitters;
            }
            // Any other value must be a boxed SENDER_TYP, or the cast throws.
            Transmitters.SENDER_TYP sendertyp = (Transmitters.SENDER_TYP)value;

            switch (sendertyp)
            {
                case Transmitters.SENDER_TYP.NORMAL:
                    return I18n.RegularTransmitters;

                case Transmitters.SENDER_TYP.VIRTUELL:
                    return I18n.VirtualTransmitters;

                case Transmitters.SENDER_TYP.TECHNIKER_NORMAL:
                    return I18n.TechnicianTransmitters;

                case Transmitters.SENDER_TYP.TECHNIKER_VIRTUELL:
                    return I18n.VirtualTechnicianTransmitters;

                case Transmitters.SENDER_TYP.TRANSPONDER_NORMAL:
                    return I18n.Transponder;

                case Transmitters.SENDER_TYP.TRANSPONDER_VIRTUELL:
                    return I18n.VirtualTransponders;

                case Transmitters.SENDER_TYP.TRANSPONDER_TECHNIKER_NORMAL:
                    return I18n.TechnicianTransponders;

                case Transmitters.SENDER_TYP.TRANSPONDER_TECHNIKER_VIRTUELL:
                    return I18n.VirtualTranspondersOfTechnicians;

                case Transmitters.SENDER_TYP.BITECH:
                    return I18n.BiTechTransponders;

                // Enum values without a case of their own share the "other" group with unreadable
                // items.
                default:
                    return I18n.OtherTransmitters;
            }
        }

        /// <summary>
        /// Grouping only converts one way, so converting back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }

}
