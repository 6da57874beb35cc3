/*
 * Lets the user compare one receiver or RFID reader as stored in the database with the copy held
 * on a memory module, then either export the local data to the module or import the module's data
 * into the database. On load, two idle-priority dispatcher calls first ask a Pmgti.Controller to
 * read the module and then convert the local data into module format. The controller's read event
 * fills the module side and clears the busy flag. The shared Sync command is enabled only once
 * that read has finished, and its handler picks export or import by the name of the clicked
 * button. Static helpers translate relays, key functions and bindings in both directions between
 * the database types and the module types.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Draleria.TVSPro.Main.Controls;
using Draleria.TVSPro.Main.Pmgti;
using Draleria.TVSPro.Main.Resources;
using I18n = Draleria.TVSPro.Main.Resources.I18n;
using DTO_Receivers=Draleria.TVSPro.DTO.Receivers;
using DTO_ReceiversTransmitters=Draleria.TVSPro.DTO.ReceiversTransmitters;
using DTO_Transmitters=Draleria.TVSPro.DTO.Transmitters;
using Folders=Draleria.TVSPro.DTO.Folders;
using IRP_Receiver=Draleria.TVSPro.Pmgti.IRP.Receiver;
using IRP_ReceiverTransmitter=Draleria.TVSPro.Pmgti.IRP.ReceiverTransmitter;
using IRP_Relais=Draleria.TVSPro.Pmgti.IRP.Relais;
using Reader=Draleria.TVSPro.Pmgti.Rfid.Reader;
using ReaderTransponder=Draleria.TVSPro.Pmgti.Rfid.ReaderTransponder;
using RfidRelais=Draleria.TVSPro.Pmgti.Rfid.Relais;

namespace Draleria.TVSPro.Main
{
  /// <summary>
  /// Interaction logic for DlgSyncReceiver.xaml
  /// </summary>
 
  public partial class DlgSyncReceiver : Window 
  {
    /// <summary>
    /// SyncCommand serves both the export and the import button; SyncCommand_Executed and
    /// SyncCommand_CanExecute tell them apart by the name of the button that raised it.
    /// </summary>
    public static readonly RoutedCommand HelpCommand = new RoutedCommand("Help", typeof(DlgSyncReceiver));
    public static readonly RoutedCommand SyncCommand = new RoutedCommand("SyncCommand", typeof(DlgSyncReceiver));
    /// <summary>
    /// Parameterless delegate used to wrap the show methods so they can be queued with
    /// Dispatcher.BeginInvoke.
    /// </summary>
    private delegate void MyDelegate();

    /// <summary>
    /// localReader and localReceiver hold the database data already converted to module format;
    /// export writes these objects, and SyncCommand_CanExecute requires one of them to be non-null.
    /// </summary>
    private Reader localReader;
    private IRP_Receiver localReceiver;
    /// <summary>
    /// Set while a module read is in progress; SyncCommand_CanExecute disables both buttons while
    /// it is true, and only the two read-completed handlers clear it.
    /// </summary>
    private bool pmgtiBusy;
    /// <summary>
    /// Controller from the most recent read or write; the read handlers take the module password
    /// from it, and export replaces it with a new instance.
    /// </summary>
    private Pmgti.Controller pmgtiController;
    /// <summary>
    /// pmgtiReader and pmgtiReceiver hold what was read from the module; import stores them, and
    /// export and memoryModuleMismatch use their SpeicherModulId.
    /// </summary>
    private Reader pmgtiReader;
    private IRP_Receiver pmgtiReceiver;

    public DlgSyncReceiver(Draleria.TVSPro.DTO.Receivers receiver)
    {
      this.InitializeComponent();

      this.Receiver = receiver;

      // Only the header and group label texts change for an RFID reader; a null IsRfid counts as
      // not RFID because of the "is true" pattern.
      if (receiver.IsRfid is true)
      {
        this.lblHeader.Content = I18n.SyncReaderData;
        this.gridLocal.Header = I18n.LocalReaderData;
        this.gridPmgti.Header = I18n.ReaderDataOnMemoryModule;
        this.tblDescription2.Text = I18n.ReadingReaderData;
      }

      // The whole grid binds to the receiver object passed to the constructor.
      this.grid.DataContext = Receiver;
    }

    //
    // Properties
    //
    public Draleria.TVSPro.DTO.Receivers Receiver { get; set; }
    public Reader Reader { get; set; }

    //
    // Event handler for "Loaded"
    //
    private void windowLoaded(object sender, RoutedEventArgs e)
    {
      // First read data from PMGTI and store for synchronization later
      // which will take a few seconds. In the meantime show local data.

      if (Receiver.IsRfid is true)
      {
        // Both calls run at ApplicationIdle, after rendering, and equal-priority items run in the
        // order queued, so the module read is started before the local conversion, which queries
        // the database.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new MyDelegate(showPmgtiReaderData));
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new MyDelegate(showLocalReaderData));
      }
      else
      {
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new MyDelegate(showPmgtiReceiverData));
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new MyDelegate(showLocalReceiverData));
      }
    }

    //
    // Show local receiver data
    //
    private void showLocalReceiverData()
    {
      // Transform receiver data into the format required to program the PMGTI,
      localReceiver = TransformReceiverDataForPmgti();
      // The object shown here is the same one exportDataToPMGTI later writes, so the local side
      // shows exactly what would go to the module.
      receiverDataLocal.SetData(localReceiver, I18n.LocalData);
      receiverDataLocal.Visibility = Visibility.Visible;
    }

    //
    // Show local reader data
    //
    private void showLocalReaderData()
    {
      // Transform receiver data into the format required to program the PMGTI,
      localReader = TransformReaderDataForPmgti();
      // As with the receiver, the displayed reader object is the one that export writes.
      readerDataLocal.SetData(localReader, I18n.LocalData);
      readerDataLocal.Visibility = Visibility.Visible;
    }

    //
    // Attempt to read Receiver from memory module and show it
    //
    private void showPmgtiReceiverData()
    {
      // Thin wrappers so each variant can be passed to BeginInvoke as a parameterless MyDelegate.
      showPmgtiReaderOrReceiverData(false);
    }

    //
    // Attempt to read data from memory module and show it
    //
    private void showPmgtiReaderData()
    {
      showPmgtiReaderOrReceiverData(true);
    }

    //
    // Attempt to read data from memory module and show it
    //
    private void showPmgtiReaderOrReceiverData(bool isRfid)
    {
      // Don't allow anything to happen until the attempt to read from PMGTI finishes
      pmgtiBusy = true;

      // Instantiate and launch Pmgti controller
      pmgtiController = new Pmgti.Controller();
      // Only the event matching the device type is subscribed, so each read handler can cast the
      // event arguments to its own type.
      if (isRfid)
      {
        pmgtiController.ReaderDataRead += SetReaderDataForDisplay;
      }
      else
      {
        pmgtiController.ReceiverDataRead += SetReceiverDataForDisplay;
      }

      // notify pmgti controller
      if (!pmgtiController.RetrieveReaderOrReceiverDataFromPmgti(App.MSystem, isRfid))
        return;
      // Reached only when the controller accepted the read request; on false the method returns
      // without showing the controller.
      pmgtiController.BringIntoView();
    }

    //
    // IrpReceiver data is read from PMGTI
    //
    private void SetReceiverDataForDisplay(object sender, EventArgs e)
    {
      // Runs when the controller reports the receiver read: it shows the module data, hides the
      // wait indicator and clears pmgtiBusy so the Sync command can become enabled.
      pmgtiReceiver = ((Pmgti.Controller.ReceiverReadEventArgs)e).Receiver;
      receiverDataPmgti.SetData(pmgtiReceiver, I18n.DataInSpeicherModul);
      pleaseWait.Visibility = Visibility.Collapsed;
      receiverDataPmgti.Visibility = Visibility.Visible;
      // The module password is copied into the text box because exportDataToPMGTI hands that box's
      // text to a new controller through SetCurrentPassword.
      tbPassword.Text = pmgtiController.CurrentPassword.password;
      pmgtiBusy = false;
      this.Cursor = Cursors.Arrow;
    }


    //
    // Reader data is read from PMGTI
    //
    private void SetReaderDataForDisplay(object sender, EventArgs e)
    {
      // Same steps as SetReceiverDataForDisplay, applied to the RFID reader data.
      pmgtiReader = ((Pmgti.Controller.ReaderReadEventArgs)e).Reader;
      readerDataPmgti.SetData(pmgtiReader, I18n.DataInSpeicherModul);
      pleaseWait.Visibility = Visibility.Collapsed;
      readerDataPmgti.Visibility = Visibility.Visible;
      tbPassword.Text = pmgtiController.CurrentPassword.password;
      pmgtiBusy = false;
      this.Cursor = Cursors.Arrow;
    }

    //
    // Export/Import Event Handler
    //
    private void SyncCommand_Executed(object sender, RoutedEventArgs e)
    {
      // The wait cursor covers the prompts and module access of either branch; it is set back to
      // the arrow once the branch returns.
      this.Cursor = System.Windows.Input.Cursors.Wait;
      var cmd = (Button)e.OriginalSource;
      // The command is shared, so the clicked button is identified by comparing its Name with the
      // two named buttons; any other source does nothing.
      if (cmd.Name == this.btnExport.Name)
      {
        exportDataToPMGTI();
      }
      else if (cmd.Name == this.btnImport.Name)
      {
        importDataFromPMGTI();
      }

      this.Cursor = System.Windows.Input.Cursors.Arrow;

    }

    //
    // Import Data
    //
    private void importDataFromPMGTI()
    {
      // A null IsRfid is treated as a radio receiver here and in every later check.
      bool isRfid = (Receiver.IsRfid is true);
      // Give user some time to reconsider
      if (MessageBoxResult.Yes == MessageBox.Show(
        isRfid ? I18n.ImportPmgtiRfid : I18n.ImportPmgti,
        I18n.ImportPmgtiTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk))
      {
        // Check that the memory module was same as was taken from
        if (memoryModuleMismatch())
        {
          // A mismatch only prompts; any answer but Yes aborts without storing, while Yes
          // continues the import.
          if (MessageBoxResult.Yes != MessageBox.Show(isRfid ? I18n.SpeichermodulIdMismatchRfid : I18n.SpeichermodulIdMismatch,
                                                      isRfid ? I18n.SpeichermodulIdMismatchTitleRfid : I18n.SpeichermodulIdMismatchTitle,
                                                      MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No))
          {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            return;
          }
        }
        // Which read result is stored is decided by the current receiver's RFID flag; it is the
        // data read when the dialog loaded.
        if (Receiver.IsRfid is true)
          StoreReaderDataFromPmgti(pmgtiReader);
        else
          StoreReceiverDataFromPmgti(pmgtiReceiver);
        // The dialog closes only after confirmation and storing; declining the first prompt leaves
        // it open.
        Close();
      }
    }

    //
    // Export Data
    //
    private void exportDataToPMGTI()
    {
      bool isRfid = (Receiver.IsRfid is true);
      // Check for bindings between this receiver and any transmitters
      if (!ReceiverContainsTechnicianTransmitters())
      {
        this.Cursor = System.Windows.Input.Cursors.Arrow;
        if (MessageBoxResult.Yes != MessageBox.Show(
                  isRfid ? I18n.ReaderWithoutTechnicianTransponder : I18n.ReceiverWithoutTechnicianTransmitter,
                  isRfid ? I18n.ReaderWithoutTechnicianTransponderTitle : I18n.ReceiverWithoutTechnicianTransmitterTitle,
                  MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
        {
          this.Cursor = System.Windows.Input.Cursors.Arrow;
          return;
        }
      }

      // Give user some time to reconsider
      if (MessageBoxResult.Yes == MessageBox.Show(
          isRfid ? I18n.ExportReaderToPmgti : I18n.ExportReceiverToPmgti,
        I18n.ExportReceiverToPmgtiTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk))
      {
        // Check that the memory module was same as was taken from
        if (memoryModuleMismatch())
        {
          if (MessageBoxResult.Yes != MessageBox.Show(isRfid ? I18n.SpeichermodulIdMismatchExportRfid : I18n.SpeichermodulIdMismatchExport,
                                                      isRfid ? I18n.SpeichermodulIdMismatchTitleRfid : I18n.SpeichermodulIdMismatchTitle,
                                                      MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No))
          {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            return;
          }
        }
        // A fresh controller is used for the write, so the module password has to be supplied
        // again, from tbPassword as filled by the read handler.
        pmgtiController = new Pmgti.Controller();

        // If the controller does not accept the password, export stops before anything is written.
        if (!pmgtiController.SetCurrentPassword(tbPassword.Text))
        {
          this.Cursor = System.Windows.Input.Cursors.Arrow;
          return;
        }
        if (Receiver.IsRfid is true)
        {
          // Writes the object built on load; a false result ends export without closing the
          // dialog, and SyncCommand_Executed then restores the arrow cursor.
          if (!pmgtiController.WriteReaderDataToPmgti(localReader, App.MSystem))
            return;
        }
        else
        {
          if (!pmgtiController.WriteReceiverDataToPmgti(localReceiver, App.MSystem))
            return;
        }
        pmgtiController.BringIntoView();

        // ShowDialog blocks until the controller window closes, so this dialog closes only after
        // that window is done.
        pmgtiController.ShowDialog();

        Close();

        // The module id recorded for the receiver is taken from the data read on load, and
        // UpdateReceiver then persists the changed receiver; Close does not stop the rest of this
        // method from running.
        if (Receiver.IsRfid is true)
          Receiver.SpeicherModulId = pmgtiReader.SpeicherModulId;
        else
          Receiver.SpeicherModulId = pmgtiReceiver.SpeicherModulId;
        Draleria.TVSPro.Controller.Controller.UpdateReceiver(Receiver);
      }
    }

    /// <summary>
    /// Returns true only when the receiver already has a module id above zero that differs from the
    /// id read from the module. For example, a stored id of 0 never counts as a mismatch, while
    /// stored 5 against read 7 does. It needs the read on load to have finished, which the disabled
    /// buttons ensure.
    /// </summary>
    private bool memoryModuleMismatch()
    {
      if (Receiver.SpeicherModulId > 0)
        if ((Receiver.IsRfid is true && pmgtiReader.SpeicherModulId != Receiver.SpeicherModulId) ||
            (!(Receiver.IsRfid is true) && pmgtiReceiver.SpeicherModulId != Receiver.SpeicherModulId))
          return true;
      return false;
    }


    //
    // Find out if receiver has bindings to technician transmitters
    //
    private bool ReceiverContainsTechnicianTransmitters()
    {
      // Forwards to the controller query by receiver ID; a false result makes export ask for
      // confirmation first.
      return Draleria.TVSPro.Controller.Controller.ReceiverHasTechnicianTransmitter(Receiver.ID);
    }

    //
    //  Store Transmitter and Transmitter Bindings Data to Memory Module 
    //
    private IRP_Receiver TransformReceiverDataForPmgti()
    {
      // Builds the module image of a radio receiver from the Receiver property and its bindings.
      // The four relays must be filled before the mappings, because each key's on/off value
      // depends on the mode of the relay it points to.
      var r = new IRP_Receiver();
      // The device key comes from the receiver's folder only when IsUseKey is true; otherwise
      // DeviceKey keeps its default.
      if (Receiver.IsUseKey is true)
      {
        Folders parentFolder = Draleria.TVSPro.Controller.Controller.FindFolderById(Receiver.FolderID);
        r.DeviceKey = parentFolder.DeviceKey;
      }

      // A null duration becomes 0, and a null disabled flag counts as enabled.
      r.RelaisA = new IRP_Relais
      {
        Duration = Receiver.Relais1Duration ?? 0,
        IsDisabled = Receiver.IsRelais1Disabled is true,
        Mode = ConvertMode(Receiver.R1Function)
      };

      r.RelaisB = new IRP_Relais
      {
        Duration = Receiver.Relais2Duration ?? 0,
        IsDisabled = Receiver.IsRelais2Disabled is true,
        Mode = ConvertMode(Receiver.R2Function)
      };

      r.RelaisC = new IRP_Relais
      {
        Duration = Receiver.Relais3Duration ?? 0,
        IsDisabled = Receiver.IsRelais3Disabled is true,
        Mode = ConvertMode(Receiver.R3Function)
      };

      r.RelaisD = new IRP_Relais
      {
        Duration = Receiver.Relais4Duration ?? 0,
        IsDisabled = Receiver.IsRelais4Disabled is true,
        Mode = ConvertMode(Receiver.R4Function)
      };

      r.Locked = Receiver.IsDisabled is true;

      // LastUsedTransmitter equals the number of bound transmitters and the array has exactly that
      // many slots; with three transmitters, slots 0 to 2 are filled and the count is 3.
      IList<Draleria.TVSPro.DTO.Transmitters> transmitters = Draleria.TVSPro.Controller.Controller.GetTransmittersAndBindingsByReceiverId(Receiver.ID);
      r.LastUsedTransmitter = (uint)transmitters.Count;
      r.Mappings = new IRP_ReceiverTransmitter[transmitters.Count];

      int i = 0;
      foreach (Draleria.TVSPro.DTO.Transmitters transmitter in transmitters)
      {
        var m = new IRP_ReceiverTransmitter();

        // Transmitters may have multiple bindings to the same receiver. Select the binding
        // that applies to this receiver.
        DTO_ReceiversTransmitters rt = SelectReceiverTransmitterForReceiver(transmitter.ReceiversTransmitters, Receiver.ID);

        // Every exported mapping is flagged to request a resync.
        m.IsResyncRequested = true;

        // Example: a key bound to relay C with On in the database stays On only if RelaisC was
        // given Toggle mode, and with Timer it is written as Off. A key with no relay gets NotSet
        // and keeps On.
        IRP_ReceiverTransmitter.Relais key1Relais = ConvertRelais(rt.Key1Relais);
        m.Key1 = new IRP_ReceiverTransmitter.RelaisAndFunction
                 {
                   OnOff = ConvertOnOff(rt.Key1OnOrOff, selectRelais(r, key1Relais)),
                   Rel = key1Relais
                 };

        IRP_ReceiverTransmitter.Relais key2Relais = ConvertRelais(rt.Key2Relais);
        m.Key2 = new IRP_ReceiverTransmitter.RelaisAndFunction
                 {
                   OnOff = ConvertOnOff(rt.Key2OnOrOff, selectRelais(r, key2Relais)),
                   Rel = key2Relais
                 };

        IRP_ReceiverTransmitter.Relais key3Relais = ConvertRelais(rt.Key3Relais);
        m.Key3 = new IRP_ReceiverTransmitter.RelaisAndFunction
                 {
                   OnOff = ConvertOnOff(rt.Key3OnOrOff, selectRelais(r, key3Relais)),
                   Rel = key3Relais
                 };

        IRP_ReceiverTransmitter.Relais key4Relais = ConvertRelais(rt.Key4Relais);
        m.Key4 = new IRP_ReceiverTransmitter.RelaisAndFunction
                 {
                   OnOff = ConvertOnOff(rt.Key4OnOrOff, selectRelais(r, key4Relais)),
                   Rel = key4Relais
                 };

        // A missing lost index becomes 0, but every bound transmitter needs a serial number, since
        // Value on an empty nullable throws InvalidOperationException.
        m.LostIndex = transmitter.LostIndex ?? 0;
        m.SerialNo = transmitter.SerialNo.Value;

        r.Mappings[i] = m;

        ++i;
      }

      return r;
    }

    //
    //  Store Transmitter and Transmitter Bindings Data to Memory Module 
    //
    private Reader TransformReaderDataForPmgti()
    {
      // Same layout as the receiver version for an RFID reader: two relays without a mode, and per
      // transponder only the two trigger flags, the RFID lost index and the RFID serial number.
      IList<Draleria.TVSPro.DTO.Transmitters> transmitters = Draleria.TVSPro.Controller.Controller.GetTransmittersAndBindingsByReceiverId(Receiver.ID);
      var r = new Reader
              {
                RelaisA = new RfidRelais
                          {
                            Duration = Receiver.Relais1Duration ?? 0,
                            IsDisabled = Receiver.IsRelais1Disabled is true
                          },
                RelaisB = new RfidRelais
                          {
                            Duration = Receiver.Relais2Duration ?? 0,
                            IsDisabled = Receiver.IsRelais2Disabled is true
                          },
                Locked = Receiver.IsDisabled is true,
                LastUsedTransponder = (uint)transmitters.Count,
                Mappings = new ReaderTransponder[transmitters.Count]
              };

      int i = 0;
      foreach (Draleria.TVSPro.DTO.Transmitters transmitter in transmitters)
      {
        var m = new ReaderTransponder();

        // Transmitters may have multiple bindings to the same receiver. Select the binding
        // that applies to this receiver.
        DTO_ReceiversTransmitters rt = SelectReceiverTransmitterForReceiver(transmitter.ReceiversTransmitters, Receiver.ID);
        // Trigger flags are copied as they are; a reader has no key or on/off mapping.
        m.RelaisA = rt.TriggerRelaisA;
        m.RelaisB = rt.TriggerRelaisB;
        m.LostIndex = transmitter.LostIndexRfid ?? 0;
        // SerialNoRfid must have a value for every bound transponder, as Value throws on null.
        m.SerialNo = transmitter.SerialNoRfid.Value;

        r.Mappings[i] = m;

        ++i;
      }

      return r;
    }

    /// <summary>
    /// Maps a key's relay letter to the matching relay of the receiver being built; NotSet or any
    /// other value gives null, which ConvertOnOff treats as no relay.
    /// </summary>
    private static IRP_Relais selectRelais(IRP_Receiver r, IRP_ReceiverTransmitter.Relais relais)
    {
      switch (relais)
      {
        case IRP_ReceiverTransmitter.Relais.A:
          return r.RelaisA;
        case IRP_ReceiverTransmitter.Relais.B:
          return r.RelaisB;
        case IRP_ReceiverTransmitter.Relais.C:
          return r.RelaisC;
        case IRP_ReceiverTransmitter.Relais.D:
          return r.RelaisD;
        default:
          return null;
      }
    }
    
    /// <summary>
    /// Scans in list order and returns the first binding whose ReceiverID equals id, or null when
    /// the list has none for this receiver.
    /// </summary>
    private static DTO_ReceiversTransmitters SelectReceiverTransmitterForReceiver(IList<DTO_ReceiversTransmitters>receiverTransmitters, int id)
    {
      for (int i = 0; i < receiverTransmitters.Count; ++i)
      {
        if (receiverTransmitters[i].ReceiverID == id)
        {
          return receiverTransmitters[i];
        }
      }

      return null;
    }
    //
    // 
    // helper functions for data transformation *Controller ----> PMGTI*
    //
    //
    private static IRP_ReceiverTransmitter.Relais ConvertRelais(DTO_ReceiversTransmitters.Relais relais)
    {
      // Letters map one to one; any value other than A to D becomes NotSet.
      switch (relais)
      {
        case DTO_ReceiversTransmitters.Relais.A:
          return IRP_ReceiverTransmitter.Relais.A;
        case DTO_ReceiversTransmitters.Relais.B:
          return IRP_ReceiverTransmitter.Relais.B;
        case DTO_ReceiversTransmitters.Relais.C:
          return IRP_ReceiverTransmitter.Relais.C;
        case DTO_ReceiversTransmitters.Relais.D:
          return IRP_ReceiverTransmitter.Relais.D;
        default:
          return IRP_ReceiverTransmitter.Relais.NotSet;
      }
    }
    
    /// <summary>
    /// Inverse used on import; unmatched values also become NotSet, so NotSet survives a round
    /// trip.
    /// </summary>
    private static DTO_ReceiversTransmitters.Relais ConvertRelais(IRP_ReceiverTransmitter.Relais relais)
    {
      switch (relais)
      {
        case IRP_ReceiverTransmitter.Relais.A:
          return DTO_ReceiversTransmitters.Relais.A;
        case IRP_ReceiverTransmitter.Relais.B:
          return DTO_ReceiversTransmitters.Relais.B;
        case IRP_ReceiverTransmitter.Relais.C:
          return DTO_ReceiversTransmitters.Relais.C;
        case IRP_ReceiverTransmitter.Relais.D:
          return DTO_ReceiversTransmitters.Relais.D;
        default:
          return DTO_ReceiversTransmitters.Relais.NotSet;
      }
    }
    
    private static IRP_ReceiverTransmitter.OnOff ConvertOnOff(DTO_ReceiversTransmitters.OnOrOff onOrOff, IRP_Relais relais)
    {
      // A key stays On only when its relay is Toggle, or when the key has no relay so
      // selectRelais returned null. With any other mode, On is written as Off.
      if (onOrOff.Equals(DTO_ReceiversTransmitters.OnOrOff.On) &&
          (relais == null || IRP_Relais.Function.Toggle.Equals(relais.Mode)))
        return IRP_ReceiverTransmitter.OnOff.On;
      else
        return IRP_ReceiverTransmitter.OnOff.Off;
    }
    
    private static DTO_ReceiversTransmitters.OnOrOff ConvertOnOff(IRP_ReceiverTransmitter.OnOff onOff)
    {
      // Anything other than Off, including values outside the named ones, reads back as On.
      if (!onOff.Equals(IRP_ReceiverTransmitter.OnOff.Off))
        return DTO_ReceiversTransmitters.OnOrOff.On;
      else
        return DTO_ReceiversTransmitters.OnOrOff.Off;
    }
    
    /// <summary>
    /// Unknown local functions map to Impuls, and Impuls maps back to Impuls, so a round trip
    /// turns an unknown function into Impuls.
    /// </summary>
    private static IRP_Relais.Function ConvertMode(DTO_Receivers.Function function)
    {
      switch (function)
      {
        case DTO_Receivers.Function.Impuls:
          return IRP_Relais.Function.Impuls;
        case DTO_Receivers.Function.Toggle:
          return IRP_Relais.Function.Toggle;
        case DTO_Receivers.Function.Timer:
          return IRP_Relais.Function.Timer;
        case DTO_Receivers.Function.OnOrOff:
          // The database value OnOrOff corresponds to the module's OnOff.
          return IRP_Relais.Function.OnOff;
        default:
          return IRP_Relais.Function.Impuls;
      }
    }
    
    private static DTO_Receivers.Function ConvertMode(IRP_Relais.Function function)
    {
      switch (function)
      {
        case IRP_Relais.Function.Impuls:
          return DTO_Receivers.Function.Impuls;
        case IRP_Relais.Function.Toggle:
          return DTO_Receivers.Function.Toggle;
        case IRP_Relais.Function.Timer:
          return DTO_Receivers.Function.Timer;
        // Any module mode that is not listed, including OnOff, reads back as OnOrOff.
        default:
          return DTO_Receivers.Function.OnOrOff;
      }
    }

    //
    // Store
    //
    private void StoreReceiverDataFromPmgti(IRP_Receiver r)
    {
      // The current Receiver is replaced by a new object built from module data before saving, so
      // the ID, folder and name come from the old object but relay settings and bindings come from
      // the module.
      this.Receiver = TranslatePmgtiReceiverToDbReceivers(r);
      Draleria.TVSPro.Controller.Controller.SaveReceiverAndReceiverTransmitterBindings(this.Receiver);
    }

    //
    // Store
    //
    private void StoreReaderDataFromPmgti(Reader r)
    {
      this.Receiver = TranslatePmgtiReaderToDbReceivers(r);
      Draleria.TVSPro.Controller.Controller.SaveReceiverAndReceiverTransmitterBindings(this.Receiver);
    }


    //
    // Convert read receiver data (IRP_Receiver) to the format used in the DB
    //
    private DTO_Receivers TranslatePmgtiReceiverToDbReceivers(IRP_Receiver r)
    {
      // Identity fields are kept from the current Receiver; everything the module holds comes from
      // r, and IsRfid is forced to false.
      var receiver = new DTO_Receivers
                     {
                       ID = Receiver.ID,
                       FolderID = Receiver.FolderID,
                       Name = Receiver.Name,
                       SpeicherModulId = r.SpeicherModulId,
                       IsDisabled = r.Locked,
                       IsRfid = false,
                       Relais1Duration = r.RelaisA.Duration,
                       Relais2Duration = r.RelaisB.Duration,
                       Relais3Duration = r.RelaisC.Duration,
                       Relais4Duration = r.RelaisD.Duration,
                       IsRelais1Disabled = r.RelaisA.IsDisabled,
                       IsRelais2Disabled = r.RelaisB.IsDisabled,
                       IsRelais3Disabled = r.RelaisC.IsDisabled,
                       IsRelais4Disabled = r.RelaisD.IsDisabled,
                       R1Function = ConvertMode(r.RelaisA.Mode),
                       R2Function = ConvertMode(r.RelaisB.Mode),
                       R3Function = ConvertMode(r.RelaisC.Mode),
                       R4Function = ConvertMode(r.RelaisD.Mode)
                     };
      // Null slots and slots with serial number 0 are skipped, so a module with five slots of
      // which two hold serials yields two bindings.
      foreach (IRP_ReceiverTransmitter m in r.Mappings)
      {
        if (m != null && m.SerialNo > 0)
        {
          var binding = new DTO_ReceiversTransmitters();

          // Each binding gets a new transmitter object carrying only the serial, the lost index
          // and the receiver's IsUseKey; its other fields keep their defaults.
          var transmitter = new DTO_Transmitters
                   {
                     SerialNo = m.SerialNo,
                     LostIndex = m.LostIndex,
                     IsUseKey = Receiver.IsUseKey
                   };

          // Capture Data
          binding.Transmitters = transmitter;
          binding.Key1OnOrOff = ConvertOnOff(m.Key1.OnOff);
          binding.Key2OnOrOff = ConvertOnOff(m.Key2.OnOff);
          binding.Key3OnOrOff = ConvertOnOff(m.Key3.OnOff);
          binding.Key4OnOrOff = ConvertOnOff(m.Key4.OnOff);
          binding.Key1Relais = ConvertRelais(m.Key1.Rel);
          binding.Key2Relais = ConvertRelais(m.Key2.Rel);
          binding.Key3Relais = ConvertRelais(m.Key3.Rel);
          binding.Key4Relais = ConvertRelais(m.Key4.Rel);
          receiver.ReceiversTransmitters.Add(binding);
        }
      }

      return receiver;
    }

    //
    // Convert read receiver data (Rfid.Reader) to the format used in the DB
    //
    private DTO_Receivers TranslatePmgtiReaderToDbReceivers(Reader r)
    {
      // Only relays 1 and 2 and their flags are set here; relay 3 and 4 settings and the relay
      // functions keep their defaults.
      var receiver = new DTO_Receivers
                     {
                       ID = Receiver.ID,
                       FolderID = Receiver.FolderID,
                       Name = Receiver.Name,
                       SpeicherModulId = r.SpeicherModulId,
                       IsDisabled = r.Locked,
                       Relais1Duration = r.RelaisA.Duration,
                       Relais2Duration = r.RelaisB.Duration,
                       IsRelais1Disabled = r.RelaisA.IsDisabled,
                       IsRelais2Disabled = r.RelaisB.IsDisabled,
                       IsRfid = true
                     };

      foreach (ReaderTransponder m in r.Mappings)
      {
        if (m != null && m.SerialNo > 0)
        {
          var binding = new DTO_ReceiversTransmitters();

          var transmitter = new DTO_Transmitters
                   {
                     SerialNoRfid = m.SerialNo,
                     LostIndexRfid = m.LostIndex,
                     IsUseKey = Receiver.IsUseKey
                   };

          // Capture Data
          binding.Transmitters = transmitter;
          // A reader's trigger flags are stored in the key relay fields. Key1 holds relay A and
          // Key2 holds relay B, and a flag that is false is stored as NotSet.
          binding.Key1Relais = m.RelaisA ? DTO_ReceiversTransmitters.Relais.A : DTO_ReceiversTransmitters.Relais.NotSet;
          binding.Key2Relais = m.RelaisB ? DTO_ReceiversTransmitters.Relais.B : DTO_ReceiversTransmitters.Relais.NotSet;
          // The binding itself is also marked RFID.
          binding.IsRfid = true;
          receiver.ReceiversTransmitters.Add(binding);
        }
      }

      return receiver;
    }


    //
    // Export/Import availability
    //
    private void SyncCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Both buttons need write permission, a finished module read and local data built on load.
      // Import also needs at least one module mapping with a serial above zero. After reading an
      // empty module, for example, Export is enabled and Import is not.
      var cmd = (Button)e.OriginalSource;
      bool wantExport = cmd.Name == this.btnExport.Name;
      bool wantImport = RegularDataAvailableForImport() || RfidDataAvailableForImport();

      e.CanExecute = App.IsWritePermitted && !pmgtiBusy && (localReceiver != null || localReader != null) && (wantExport || wantImport);
    }

    private bool RfidDataAvailableForImport()
    {
      if (pmgtiReader == null)
        return false;

      // The mapping array is copied into a List only to use Find; a match means at least one
      // non-null mapping with a serial above zero.
      List<ReaderTransponder> mappings = new List<ReaderTransponder>(pmgtiReader.Mappings);
      return (null != mappings.Find((m) => m != null && m.SerialNo > 0));
    }

    //
    // Find out if any transmitter has been bound to a receiver in the PMGTI
    //
    private bool RegularDataAvailableForImport()
    {
      if (pmgtiReceiver == null)
        return false;

      List<IRP_ReceiverTransmitter> mappings = new List<IRP_ReceiverTransmitter>(pmgtiReceiver.Mappings);
      // Same test as for the reader, on the radio receiver's mappings.
      return (null != mappings.Find((m) => m != null && m.SerialNo > 0));
    }

    //
    // (Help) Executed  
    //
    public void Help_Executed(object sender, RoutedEventArgs e)
    {
      // Opens the help topic for this dialog.
      Draleria.TVSPro.Main.Help.ChmHelp.OpenSyncEEProm();
    }

    private void Help_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      // Help is always available, regardless of read or permission state.
      e.CanExecute = true;
    }
  }
}
