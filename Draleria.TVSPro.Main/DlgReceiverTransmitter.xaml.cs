/*
 * Implements a WPF dialog that gathers transmitters, or RFID transponders, for one receiver inside
 * a folder and collects the relay and key settings for that binding. The caller assigns
 * CurrentFolder, Receiver and ReceiverTransmitterBindings. Setting Receiver fills the relay and
 * function combo boxes, switches the comparer and labels to RFID mode and, for RFID receivers,
 * starts a timer that polls the programming device. Transmitters reach the shared Serials list
 * from a serial-number range, from virtual serials, from selected technicians or from a scanned
 * tag. Each merge is a Union through serialNoComparer, so an entry already in the first sequence
 * wins over an equal one later. Confirming checks the combined count against the receiver's
 * existing transmitters, then closes with DialogResult true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Draleria.TVSPro.Main.Resources;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Controller;
using Draleria.TVSPro.Lib;
using log4net;
using Draleria.TVSPro.Pmgti.Rfid;
using Draleria.TVSPro.Pmgti;

namespace Draleria.TVSPro.Main {
    /// <summary>
    /// Interaction logic for DlgReceiverTransmitter.xaml
    /// </summary>
    public partial class DlgReceiverTransmitter : Window {
        /// <summary>
        /// Used by every Union in this dialog to decide when two transmitters are the same. The
        /// Receiver setter sets its CompareByRfid from the receiver type, so duplicates are judged
        /// the RFID way only for RFID receivers.
        /// </summary>
        private readonly SerialNoComparer serialNoComparer = new SerialNoComparer();

        public static readonly RoutedCommand AddTransmitterCommand = new RoutedCommand("AddTransmitter", typeof (DlgReceiverTransmitter));
        public static readonly RoutedCommand HelpCommand = new RoutedCommand("Help", typeof (DlgReceiverTransmitter));


        /// <summary>
        /// Serials starts empty. Unless something fills it before the window loads, Window_Loaded
        /// sees zero entries and pre-selects the relay assignments.
        /// </summary>
        public DlgReceiverTransmitter() {
            InitializeComponent();
            Serials = new ObservableCollection<Transmitters>();
        }

        private Folders currentFolder;

        public Folders CurrentFolder {
            get { return currentFolder; }
            set { currentFolder = value; }
        }

        /// <summary>
        /// Guards the three serial text boxes against feeding each other. While one handler writes
        /// the computed start or end, the TextChanged event that the write raises sees the flag set
        /// and does nothing.
        /// </summary>
        private bool recalculating = false;

        public ObservableCollection<Transmitters> Serials { get; set; }

        private Receivers receiver;

        private ReceiversTransmitters receiverTransmitterBindings;

        public ReceiversTransmitters ReceiverTransmitterBindings {
            get {
                // For RFID receivers the two relay checkboxes are copied into the bindings object
                // on every read: checked A gives Key1Relais = A, and unchecked gives NotSet. The
                // same applies to B and Key2Relais. For other receivers the object is returned
                // unchanged.
                if (receiver != null && receiver.IsRfid == true) {
                    if (cbRelaisA.IsChecked == true)
                        receiverTransmitterBindings.Key1Relais = ReceiversTransmitters.Relais.A;
                    else receiverTransmitterBindings.Key1Relais = ReceiversTransmitters.Relais.NotSet;
                    if (cbRelaisB.IsChecked == true)
                        receiverTransmitterBindings.Key2Relais = ReceiversTransmitters.Relais.B;
                    else receiverTransmitterBindings.Key2Relais = ReceiversTransmitters.Relais.NotSet;
                }
                return receiverTransmitterBindings;
            }
            set {
                // The settings grid is data-bound to the new object. The checkboxes are synced
                // only if Receiver is already set and is RFID, so Receiver must be assigned before
                // this property for them to show the stored relays.
                gridSettings.DataContext = receiverTransmitterBindings = value;
                if (receiver != null && receiver.IsRfid == true) {
                    cbRelaisA.IsChecked = value.Key1Relais == ReceiversTransmitters.Relais.A;
                    cbRelaisB.IsChecked = value.Key2Relais == ReceiversTransmitters.Relais.B;
                }
            }
        }

        public Receivers Receiver {
            get { return receiver; }
            set {
                receiver = value;
                // Both combo box sources are rebuilt from this receiver's relay functions. They
                // must exist before AutoSelectRelaisAssignments picks indexes on load.
                setCheckboxRelaisSelectionItems();
                setCheckboxFunctionSelectionItems();
                serialNoComparer.CompareByRfid = value.IsRfid == true;
                if (receiver != null && receiver.IsRfid == true) {
                    grpBoxAddTransmitters.Header = I18n.AddTransponder;
                    grpBoxChosenTransmitters.Header = I18n.ChosenTransponders;
                    btnRemoveSender.Content = I18n.RemoveTransponders;
                    grpBoxModeSelection.Visibility = Visibility.Collapsed;
                    grpBoxModeSelectionRfid.Visibility = Visibility.Visible;
                    // An empty relay name falls back to the localized default label.
                    cbRelaisA.Content = "" != receiver.NameRelais1 ? receiver.NameRelais1 : I18n.RelayA;
                    cbRelaisB.Content = "" != receiver.NameRelais2 ? receiver.NameRelais2 : I18n.RelayB;

                    // The window height is fixed for the RFID layout, whose mode group replaces
                    // the regular one.
                    MaxHeight = 520;
                    MinHeight = 520;

                    StartPollingRfid();
                    Title = I18n.DlgReceiverTransmitterTitle;
                }
                else grpBoxModeSelection.Visibility = Visibility.Visible;
                
            }
        }


        /// <summary>
        /// CurrentFolder must be set before the window loads, because its ID is read here for the
        /// technician list. The number of available virtual serials is read once, at load time.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            lvSerials.ItemsSource = Serials;
            tbSerialNoStart.Focus();
            if (Serials.Count == 0) AutoSelectRelaisAssignments();
            virtualSerialsAvailable = Controller.Controller.CountAvailableVirtualSerials();
            SetDescriptionVirtualSerials();
            technicianSelectControl1.SetTechniciansForFolder(CurrentFolder.ID);
        }

        private int virtualSerialsAvailable;

        private void SetDescriptionVirtualSerials() {
            // With no virtual serials left, the prompt turns red and the virtual inputs are
            // locked. Nothing here unlocks them again, so the state holds for the whole dialog.
            tBlockSerials.Text = virtualSerialsAvailable == 0
                                     ? I18n.Einlesen
                                     : string.Format(I18n.HowManySerialsDoYouWantToInsert, virtualSerialsAvailable);
            if (virtualSerialsAvailable == 0) {
                tBlockSerials.Foreground = new SolidColorBrush(Colors.Red);
                tbVirtualAmount.IsReadOnly = true;
                tbNamesVirtual.IsReadOnly = true;
                btnAddVirtual.IsEnabled = false;
            }
        }

        /// <summary>
        /// Index 0 is always "Off" (Relais.NotSet); relays follow in order, skipping any whose
        /// function is Off. AutoSelectRelaisAssignments relies on this order when it picks indexes
        /// from 1 upward.
        /// </summary>
        private void setCheckboxRelaisSelectionItems() {
            var items = new ArrayList();
            items.Add(new KeyValueReceiverTriplet(ReceiversTransmitters.Relais.NotSet, Lib.EnumHelper.GetDescription(Receivers.Function.NotSet), receiver));
            if (receiver.R1Function != Receivers.Function.NotSet)
                items.Add(new KeyValueReceiverTriplet(ReceiversTransmitters.Relais.A, receiver.NameAndFunctionRelais1, receiver));
            if (receiver.R2Function != Receivers.Function.NotSet)
                items.Add(new KeyValueReceiverTriplet(ReceiversTransmitters.Relais.B, receiver.NameAndFunctionRelais2, receiver));
            if (receiver.R3Function != Receivers.Function.NotSet)
                items.Add(new KeyValueReceiverTriplet(ReceiversTransmitters.Relais.C, receiver.NameAndFunctionRelais3, receiver));
            if (receiver.R4Function != Receivers.Function.NotSet)
                items.Add(new KeyValueReceiverTriplet(ReceiversTransmitters.Relais.D, receiver.NameAndFunctionRelais4, receiver));
            cbRelaisKey1.ItemsSource = items;
            cbRelaisKey2.ItemsSource = items;
            cbRelaisKey3.ItemsSource = items;
            cbRelaisKey4.ItemsSource = items;
        }

        /// <summary>
        /// Walks relays R1 to R4 in order and fills up to four key rows, stopping once key index k
        /// passes 3. selIndex starts at 1 because item 0 is Off. A relay with function NotSet is
        /// skipped both here and in the item list, so selIndex stays aligned with the items. For
        /// example, functions OnOrOff, Other, NotSet, Other give: key1 relay A function 0, key2
        /// relay A function 1, key3 relay B function 0, key4 relay D (item 3) function 0.
        /// </summary>
        private void AutoSelectRelaisAssignments() {
            var k = 0; //combobox index
            int selIndex = 1;

            var cbRelaisKeys = new List<ComboBox> { cbRelaisKey1, cbRelaisKey2, cbRelaisKey3, cbRelaisKey4 };
            var cbFunctionKeys = new List<ComboBox> { cbFunctionKey1, cbFunctionKey2, cbFunctionKey3, cbFunctionKey4 };

            var functionList = new List<Receivers.Function> { receiver.R1Function, receiver.R2Function, receiver.R3Function, receiver.R4Function };
            foreach (Receivers.Function function in functionList) {
                // An on-or-off relay takes two consecutive keys on the same relay item: the first
                // switches it on or off, the second switches it off.
                if (function == Receivers.Function.OnOrOff) {
                    cbRelaisKeys[k].SelectedIndex = selIndex;
                    cbFunctionKeys[k++].SelectedIndex = 0; //OnOff
                    if (k > 3) break;
                    cbRelaisKeys[k].SelectedIndex = selIndex;
                    cbFunctionKeys[k].SelectedIndex = 0; //OnOff
                    cbFunctionKeys[k++].SelectedIndex = 1; //Off
                    selIndex++;
                    if (k > 3) break;
                    continue;
                }
                // Any other configured relay takes a single key set to function index 0.
                if (function != Receivers.Function.NotSet) {
                    cbRelaisKeys[k].SelectedIndex = selIndex;
                    cbFunctionKeys[k++].SelectedIndex = 0; //OnOff
                    selIndex++;
                    if (k > 3) break;
                }
            }
        }

        private void setCheckboxFunctionSelectionItems() {
            // All four function boxes share one list of the OnOrOff enum values.
            // AutoSelectRelaisAssignments depends on the position of index 0 and index 1 in it.
            var items = Lib.EnumHelper.ToList(typeof (ReceiversTransmitters.OnOrOff));
            cbFunctionKey1.ItemsSource = items;
            cbFunctionKey2.ItemsSource = items;
            cbFunctionKey3.ItemsSource = items;
            cbFunctionKey4.ItemsSource = items;
        }


        /// <summary>
        /// The end is derived as start + quantity - 1. For example, start 100 with quantity 5 gives
        /// end 104. Nothing changes until both values parse as positive numbers.
        /// </summary>
        private void tbSerialNoStart_TextChanged(object sender, TextChangedEventArgs e) {
            if (!recalculating) {
                int amount = getAmount();
                int start = getStartSerial();
                if (amount > 0 && start > 0) {
                    recalculating = true;
                    tbSerialNoEnd.Text = (start + amount - 1).ToString();
                    recalculating = false;
                }
            }
        }
        /// <summary>
        /// Same derivation as for the start box. This also fires when tbNames_TextChanged writes a
        /// new quantity.
        /// </summary>
        private void tbQuantity_TextChanged(object sender, TextChangedEventArgs e) {
            if (!recalculating) {
                int amount = getAmount();
                int start = getStartSerial();
                if (amount > 0 && start > 0) {
                    recalculating = true;
                    tbSerialNoEnd.Text = (start + amount - 1).ToString();
                    recalculating = false;
                }
            }
        }

        /// <summary>
        /// The start is derived back as end - quantity + 1. For example, end 104 with quantity 5
        /// gives 100. Because end - quantity must exceed 0, a start of 1 is never written from
        /// here: end 5 with quantity 5 leaves the start box unchanged.
        /// </summary>
        private void tbSerialNoEnd_TextChanged(object sender, TextChangedEventArgs e) {
            if (!recalculating) {
                int amount = getAmount();
                int end = getEndSerial();
                if (amount > 0 && end > 0 && end - amount > 0) {
                    recalculating = true;
                    tbSerialNoStart.Text = (end - amount + 1).ToString();
                    recalculating = false;
                }
            }
        }

        /// <summary>
        /// Returns 0 for empty text. Int32.TryParse also writes 0 on text it cannot parse, so any
        /// invalid quantity counts as zero.
        /// </summary>
        private int getAmount() {
            int amount = 0;
            if (!string.IsNullOrEmpty(tbQuantity.Text)) Int32.TryParse(tbQuantity.Text, out amount);
            return amount;
        }

        private int getStartSerial() {
            int start = 0;
            if (!string.IsNullOrEmpty(tbSerialNoStart.Text)) Int32.TryParse(tbSerialNoStart.Text, out start);
            return start;
        }

        /// <summary>
        /// An empty end box means a single-number range ending at the start. Text that does not
        /// parse yields 0, because TryParse overwrites the default.
        /// </summary>
        private int getEndSerial() {
            int end = getStartSerial();
            if (!string.IsNullOrEmpty(tbSerialNoEnd.Text)) Int32.TryParse(tbSerialNoEnd.Text, out end);
            return end;
        }

        /// <summary>
        /// Splits the typed range into a regular part, up to VIRTUAL_SERIAL_MIN_VALUE - 1, and a
        /// virtual part, from that minimum up to the maximum. For example, a range that straddles
        /// the minimum becomes [start, min-1] and [min, end]. The -1 end values keep a part empty
        /// when the range does not reach it.
        /// </summary>
        private void btnAddSerials_Click(object sender, RoutedEventArgs e) {
            this.Cursor = Cursors.Wait;
            int start = getStartSerial();
            int end = getEndSerial();

            var regularStart = 0;
            var regularEnd = -1;
            var virtualStart = 0;
            var virtualEnd = -1;

            int minVirtual = Controller.Controller.VIRTUAL_SERIAL_MIN_VALUE;
            int maxVirtual = Controller.Controller.VIRTUAL_SERIAL_MAX_VALUE;
            const int absoluteMin = 1;
            var maxRegular = minVirtual - 1;

            // Only the outer bounds are checked. An end below the start passes and simply produces
            // empty parts.
            if (start < absoluteMin || end > maxVirtual) {
                this.Cursor = Cursors.Arrow;
                MessageBox.Show(string.Format(I18n.virtualSerialNotInRange, maxVirtual), I18n.invalidInput, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (start <= maxRegular) {
                regularStart = start;
                regularEnd = Math.Min(end, maxRegular);
            }
            if (end >= minVirtual) {
                virtualStart = Math.Max(start, minVirtual);
                virtualEnd = end;
            }

            var unavailableTransmitters = new List<Transmitters>();

            // Existing records for the regular part are fetched once. A number can match one
            // record by SerialNo and a different one by SerialNoRfid.
            var oldTransmitters = Controller.Controller.GetTransmittersInRange(regularStart, regularEnd);
            var newTransmitters = new List<Transmitters>();

            bool doingRfid = receiver.IsRfid == true;

            for (int i = regularStart; i <= regularEnd; i++) {
                var regularTransmitter = oldTransmitters.Where(t => t.SerialNo == i).FirstOrDefault();
                var rfidTransmitter = oldTransmitters.Where(t => t.SerialNoRfid == i).FirstOrDefault();

                // True when two separate records use the number, one as a regular serial and one
                // as an RFID serial. The record of the other kind is dropped, and the one matching
                // this receiver's type is kept without creating anything new.
                bool doesSecondNumberExist = regularTransmitter != null && rfidTransmitter != null &&
                (regularTransmitter != rfidTransmitter);

                bool createNewTransmitter = true;

                if (doesSecondNumberExist) {
                    if (doingRfid)
                        oldTransmitters.Remove(regularTransmitter);
                    else
                        oldTransmitters.Remove(rfidTransmitter);

                    createNewTransmitter = false;
                }

                // Otherwise the single matching record is used, preferring the RFID one.
                Transmitters transmitter = rfidTransmitter ?? regularTransmitter;
                if (transmitter != null && (!doesSecondNumberExist)) {
                    if (transmitterUnavailable(transmitter)) {
                        unavailableTransmitters.Add(transmitter);
                    }
                    else if (doingRfid && transmitter.SerialNoRfid == null || !doingRfid && transmitter.SerialNo == null) {

                        string msg = string.Format(I18n.joinTransmitters, doingRfid ? I18n.transmitterStr : I18n.Transponder, i);
                        // Yes adds the number to the missing field and moves the record into the
                        // folder, so one device carries both serials. No removes the record from
                        // the result, and a fresh record is created for the number.
                        if (MessageBox.Show(msg, "Bi-Technology-Sender?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes) {
                            transmitter.ObjektID = currentFolder.FolderIdForTransmitters;
                            transmitter.IsUseKey = CurrentFolder.IsUseKey;
                            if (doingRfid)
                                transmitter.SerialNoRfid = i;
                            else transmitter.SerialNo = i;
                            createNewTransmitter = false;
                        }
                        else oldTransmitters.Remove(transmitter);
                    }
                    else createNewTransmitter = false;
                }
                if (createNewTransmitter) {
                    // New records carry the number only in the field matching the receiver type,
                    // with an empty name and the folder's IsUseKey and folder id.
                    if (doingRfid) newTransmitters.Add(new Transmitters { SerialNoRfid = i, Name = string.Empty, IsUseKey = CurrentFolder.IsUseKey, ObjektID = CurrentFolder.FolderIdForTransmitters});
                    else newTransmitters.Add(new Transmitters { SerialNo = i, Name = string.Empty, IsUseKey = CurrentFolder.IsUseKey, ObjektID = CurrentFolder.FolderIdForTransmitters });
                }
            }
            IList<Transmitters> virtualTransmitters = new List<Transmitters>();

            // Virtual numbers are never created here, only existing records in that range are
            // taken. Unbound or same-folder records are moved into the current folder.
            if (virtualStart <= virtualEnd) {
                virtualTransmitters = Controller.Controller.GetTransmittersInRange(virtualStart, virtualEnd);
                foreach (Transmitters vt in virtualTransmitters) {
                    if (transmitterUnavailable(vt)) {
                        unavailableTransmitters.Add(vt);
                    }
                    else {
                        vt.ObjektID = currentFolder.FolderIdForTransmitters;
                        vt.IsUseKey = CurrentFolder.IsUseKey;
                    }
                }
                // Reports a shortfall when fewer records exist than numbers in the range. For
                // example, a range of 5 with 3 records found shows the "only 3" text, and the
                // missing numbers are simply not added.
                if (virtualTransmitters.Count < virtualEnd - virtualStart + 1) {
                    string countStr = virtualTransmitters.Count == 0
                                          ? I18n.noneStr
                                          : string.Format(I18n.onlyCountStr, virtualTransmitters.Count);
                    MessageBox.Show(
                        string.Format(I18n.notEnoughVirtualSerialsMsg, virtualStart, virtualEnd, countStr),
                        I18n.notEnoughVirtualSerialsTitle, MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            // Merge order is old, then new, then virtual, so for equal serials an existing record
            // wins over a freshly created one.
            var modifiedTransmitters = oldTransmitters.Union(newTransmitters, serialNoComparer).Union(virtualTransmitters, serialNoComparer).ToList();
            // Typed names fill only transmitters with a blank name, in list order, and one name is
            // used per blank entry. Surplus names are ignored, and named transmitters keep their
            // names.
            var names = GetNames(tbNames.Text);
            var nameIndex = 0;
            for (int i = 0; i < modifiedTransmitters.Count() && nameIndex < names.Length; i++) {
                var transmitter = modifiedTransmitters[i];
                if (string.IsNullOrEmpty(transmitter.Name))
                    transmitter.Name = names[nameIndex++];
            }
            // The fresh entries come first, so they replace equal ones already listed. Unavailable
            // records are removed using the type's own equality, and the list is sorted by
            // SerialNo. A new collection is created, so the list view must be re-pointed at it.
            Serials = new ObservableCollection<Transmitters>(modifiedTransmitters.Union(Serials, serialNoComparer).Except(unavailableTransmitters).OrderBy(t => t.SerialNo).
                                                                 ToList());

            lvSerials.ItemsSource = Serials;
            cbRelaisKey1.Focus();

            this.Cursor = Cursors.Arrow;
            if (unavailableTransmitters.Count > 0) {
                // Builds entries like "No 123 - Name", joined by commas, using the serial kind
                // that matches the receiver.
                string msg = string.Join(",", unavailableTransmitters.Select(t => String.Format("No {0}{1}", doingRfid ? t.SerialNoRfid : t.SerialNo, !string.IsNullOrEmpty(t.Name) ? " - " + t.Name : "")).ToArray());
                MessageBox.Show(string.Format(I18n.NotAllTransmittersAdded, msg), I18n.NotAllTransmittersAddedTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            btnAdd.IsDefault = true;
            btnAdd.Focus();
        }

        /// <summary>
        /// A transmitter is unavailable only when it belongs to another folder (ObjektID &gt; 0 and
        /// different from this folder) and already has at least one receiver binding. ObjektID 0,
        /// the same folder, or no bindings all count as available.
        /// </summary>
        private bool transmitterUnavailable(Transmitters transmitter) {
            if (transmitter.ObjektID > 0 && transmitter.ObjektID != CurrentFolder.FolderIdForTransmitters) {
                var receiverTransmitterBindings = Controller.Controller.GetReceiverTransmitterBindingsByTransmitterId(transmitter.ID);
                if (receiverTransmitterBindings.Count > 0)
                    return true;
            }
            return false;
        }


        private void btnRemoveSender_Click(object sender, RoutedEventArgs e) {
            // The selection is copied to an array first, because removing items from Serials
            // changes SelectedItems while it is being enumerated.
            var removeList = new Transmitters[lvSerials.SelectedItems.Count];
            int i = 0;
            foreach (var item in lvSerials.SelectedItems) {
                removeList[i] = (Transmitters)item;
                i++;
            }
            foreach (var item in removeList) {
                // Matches on the RFID serial for RFID receivers and on the regular serial
                // otherwise. Each selected item comes from Serials, so First finds a match.
                Func<Transmitters, bool> predicate = t => receiver.IsRfid == true ? t.SerialNoRfid == item.SerialNoRfid : t.SerialNo == item.SerialNo;
                Serials.Remove(Serials.Where(predicate).First());
            }
        }

        private void AddCommand_Executed(object sender, ExecutedRoutedEventArgs e) {

            if (lvSerials.Items.Count == 0) {
                MessageBox.Show(I18n.NoSerialsInListText, I18n.NoSerialsInList, MessageBoxButton.OK, MessageBoxImage.Information);
                tbSerialNoStart.Focus();
                return;
            }
            this.Cursor = Cursors.Wait;
            // The limit counts the receiver's stored transmitters together with the new ones,
            // treating equal serials as one.
            ObservableCollection<Transmitters> currentSerialsInReceiver = Controller.Controller.GetTransmittersByReceiverId(Receiver.ID);

            IEnumerable<Transmitters> allSerials = currentSerialsInReceiver.Union(Serials, serialNoComparer);
            // At most 2000 transmitters per receiver. For example, a total of 2050 is reported as
            // 50 too many, and the dialog stays open.
            if (allSerials.Count() > 2000) {
                MessageBox.Show(string.Format(I18n.TooManyTransmittersForReceiver, allSerials.Count(), allSerials.Count() - 2000), I18n.TooManyTransmittersForReceiverCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                this.Cursor = Cursors.Arrow;
                return;
            }
            DialogResult = true;
            this.Close();
        }

        private void AddCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            // Adding requires write permission and at least one listed transmitter.
            e.CanExecute = App.IsWritePermitted && lvSerials.Items.Count > 0;
        }

        private void btnAddVirtual_Click(object sender, RoutedEventArgs e) {
            this.Cursor = Cursors.Wait;
            int amount;
            Int32.TryParse(tbVirtualAmount.Text, out amount);
            if (amount > 0) {
                // The controller supplies amount virtual records. An amount that is empty, invalid
                // or zero adds nothing.
                IList<Transmitters> newTransmitters = Controller.Controller.FetchVirtualSerials(amount);
                string[] names = GetNames(tbNamesVirtual.Text);
                // Unlike the range method, names are matched by position. A transmitter that
                // already has a name still uses up its name slot. For example, names a and b with
                // transmitters [named, blank] give the blank one "b".
                for (int i = 0; i < newTransmitters.Count && i < names.Length; i++) {
                    if (string.IsNullOrEmpty(newTransmitters[i].Name))
                        newTransmitters[i].Name = names[i];
                }
                foreach (Transmitters t in newTransmitters) {
                    t.ObjektID = CurrentFolder.FolderIdForTransmitters;
                    t.IsUseKey = CurrentFolder.IsUseKey;
                }
                // The virtual records come first in the Union, so they win over equal entries
                // already listed.
                Serials = new ObservableCollection<Transmitters>(newTransmitters.Union(Serials, serialNoComparer).OrderBy(t => t.SerialNo).
                                                                 ToList());
                lvSerials.ItemsSource = Serials;
            }
            this.Cursor = Cursors.Arrow;
            btnAdd.IsDefault = true;
            btnAdd.Focus();

        }

        private void btnAddTechnicians_Click(object sender, RoutedEventArgs e) {
            this.Cursor = Cursors.Wait;
            var contactPersonIdsToImport = new List<int>();
            // Relies on each selected item of the technician control being a People record.
            foreach (var item in technicianSelectControl1.lvContactPersons.SelectedItems) {
                var contact = (People) item;
                contactPersonIdsToImport.Add(contact.ID);
            }

            List<Transmitters> serialIdList = Controller.Controller.GetSerialsForTechnicianIds(contactPersonIdsToImport);
            // A transmitter with both serials lands in both lists. Only the list matching the
            // receiver type is merged below.
            var regularTransmitters = serialIdList.Where(s => s.SerialNo != null).ToList();
            var rfidTransmitters = serialIdList.Where(s => s.SerialNoRfid != null).ToList();

            // The warning concerns only the serial kind this receiver needs. The merge still runs
            // afterwards and may add nothing.
            if (receiver.IsRfid != true && regularTransmitters.Count == 0)
                MessageBox.Show(I18n.V2TechniciansHaveNoSerials, I18n.V2TechniciansHaveNoSerialsTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            if (receiver.IsRfid == true && rfidTransmitters.Count == 0)
                MessageBox.Show(I18n.V2TechniciansHaveNoSerialsRfid, I18n.V2TechniciansHaveNoSerialsRfidTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            
            if (receiver.IsRfid == true)
                Serials =
                    new ObservableCollection<Transmitters>(rfidTransmitters.Union(Serials, serialNoComparer).
                                                               OrderBy(t => t.SerialNo).ToList());
            else
                Serials =
                    new ObservableCollection<Transmitters>(regularTransmitters.Union(Serials, serialNoComparer).
                                                               OrderBy(t => t.SerialNo).ToList());

            // Every listed transmitter, including earlier ones, is moved to the folder for transmitters.
            foreach (Transmitters t in Serials) t.ObjektID = currentFolder.FolderIdForTransmitters;

            lvSerials.ItemsSource = Serials;
            this.Cursor = Cursors.Arrow;
            btnAdd.IsDefault = true;
            btnAdd.Focus();

        }

        private void tbNames_TextChanged(object sender, TextChangedEventArgs e) {
            // Each non-empty line is one name. The line count becomes the quantity, which then
            // recalculates the end serial through tbQuantity_TextChanged.
            string[] names = GetNames(((TextBox)sender).Text);
            string[] distinctNames = names.Distinct().ToArray();
            int amount = names.Length;
            if (amount > 0) {
                tbQuantity.Text = amount.ToString();
                // The hint shows when two or more lines are identical. Empty text leaves both the
                // quantity and the hint as they were.
                tbNamesNotUnique.Visibility = distinctNames.Length != amount ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        private void tbNamesVirtual_TextChanged(object sender, TextChangedEventArgs e) {
            // Same as tbNames_TextChanged, but for the virtual tab's amount and hint.
            string[] names = GetNames(((TextBox)sender).Text);
            string[] distinctNames = names.Distinct().ToArray();
            int amount = names.Length;
            if (amount > 0) {
                tbVirtualAmount.Text = amount.ToString();
                tbVirtualNamesNotUnique.Visibility = distinctNames.Length != amount ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Splits on CR and LF and drops empty pieces, so "a\r\nb" gives two names. Lines holding
        /// only spaces are kept as names.
        /// </summary>
        private string[] GetNames(string names) {
            if (string.IsNullOrEmpty(names)) return new string[0];
            return names.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void Help_Executed(object sender, RoutedEventArgs e) {
            Help.ChmHelp.OpenAddTransmitters();
        }

        private void Help_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private DispatcherTimer timer;

        /// <summary>
        /// Called from the Receiver setter only for RFID receivers, so timer stays null for other
        /// receivers.
        /// </summary>
        private void StartPollingRfid() {
            timer = new DispatcherTimer();
            // The device is opened and closed on every 2.5-second tick on the UI thread. The timer
            // is stopped while a message box waits for an answer.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 2500);
            timer.IsEnabled = true;
            timer.Tick += CheckRfidTag;

        }

        /// <summary>
        /// Each tick opens the device, reads one tag, and closes the device in finally, even after
        /// an early return. Close errors are swallowed, and read errors are only logged.
        /// </summary>
        private void CheckRfidTag(object sender, EventArgs e) {
            try {
                if (ProgrammingDevice.OpenWithoutLogging(App.MSystem)) {
                    RfidTransponder transponder = ProgrammingDevice.GetRfidData();
                    if (transponder != null && transponder.SerialNo != 0) {
                        // No prompt is shown for a tag already in the start box or already listed
                        // by RFID serial.
                        if (tbSerialNoStart.Text == transponder.SerialNo.ToString()) return;
                        if (Serials.FirstOrDefault(t => t.SerialNoRfid == transponder.SerialNo) != null) return;

                        // A tag the user declined is not asked about again while it stays on the
                        // reader.
                        if (lastRejectedRfidSerial == transponder.SerialNo) {
                            return;
                        }

                        timer.Stop();
                        var messageBoxResult =
                            MessageBox.Show(string.Format(I18n.TransponderRead, transponder.SerialNo),
                                            I18n.TransponderReadTitle, MessageBoxButton.YesNo,
                                            MessageBoxImage.Question, MessageBoxResult.Yes);
                        // Yes writes the serial into the start box, which recalculates the end. No
                        // remembers the serial so the next ticks skip it.
                        timer.Start();
                        if (messageBoxResult == MessageBoxResult.Yes)
                            tbSerialNoStart.Text = transponder.SerialNo.ToString();
                        else lastRejectedRfidSerial = (int) transponder.SerialNo;

                    }
                    else lastRejectedRfidSerial = null;
                }
            }
            catch (Exception ex) {
                App.log.InfoFormat("Error retrieving RfidSerialNo from programming device: {0}",
                                   ex.ToString());
            }
            finally {
                try {
                    ProgrammingDevice.CloseWithoutLogging();
                }
                catch {
                }
            }

        }

        /// <summary>
        /// Does nothing if a listed transmitter already has this RFID serial. Otherwise looks up an
        /// existing record by the preferred serial kind first, then by the other kind. An unknown
        /// number always becomes a new RFID record, whatever rfidFirst says.
        /// </summary>
        private void AddSerialNumber(int serialNumber, bool rfidFirst) {

            if (Serials.FirstOrDefault(t => t.SerialNoRfid == serialNumber) != null) return;
            Transmitters transmitter = null;

            if (rfidFirst) {
                transmitter = Controller.Controller.FindTransmitterByRfidSerialNo(serialNumber);
                if (transmitter == null)
                    transmitter = Controller.Controller.FindTransmitterBySerialNo(serialNumber);
            }
            else {
                transmitter = Controller.Controller.FindTransmitterBySerialNo(serialNumber);
                if (transmitter == null)
                    transmitter = Controller.Controller.FindTransmitterByRfidSerialNo(serialNumber);
            }

            if (transmitter == null) {
                transmitter = new Transmitters { SerialNoRfid = serialNumber, Name = string.Empty, IsUseKey = CurrentFolder.IsUseKey, ObjektID = CurrentFolder.FolderIdForTransmitters };
            }
            else if (rfidFirst)
                transmitter.SerialNoRfid = serialNumber;
            else
                transmitter.SerialNo = serialNumber;


            var transmitters = new List<Transmitters> { transmitter };

            // The record is placed first so it replaces an equal listed entry. The list is sorted
            // by SerialNo, then by SerialNoRfid.
            Serials =
                new ObservableCollection<Transmitters>(transmitters.Union(Serials, serialNoComparer).
                                                           OrderBy(t => t.SerialNo).
                                                           ThenBy(t => t.SerialNoRfid).ToList());
            lvSerials.ItemsSource = Serials;

        }

        /// <summary>
        /// Holds the last RFID serial the user declined, or null once the reader reports no tag.
        /// </summary>
        private int? lastRejectedRfidSerial = null;

        /// <summary>
        /// Makes Enter trigger the add button of whichever tab is active.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var tabItem = ((TabControl)sender).SelectedItem as TabItem;
            switch (tabItem.Name) {
                case "tiRegular":
                    btnAddSender.IsDefault = true;
                    break;
                case "tiVirtual":
                    btnAddVirtual.IsDefault = true;
                    break;
                case "tiTechnician":
                    btnAddTechnicianSerials.IsDefault = true;
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Stops the polling so no tick opens the device after the dialog closes. The timer is null
        /// for non-RFID receivers.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (timer != null)
                timer.IsEnabled = false;
        }

        
    }
}
