/*
 * A WPF dialog that reads transmitter data through a Pmgti.Controller, both on load and on
 * command, binds the result to its grid and colours the battery bar. The go-to command is enabled
 * only for a positive integer serial number. Running it stores both serial texts in public fields,
 * sets DialogResult true and closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Draleria.TVSPro.Main.Pmgti;
using Draleria.TVSPro.Pmgti.IRP;
using Draleria.TVSPro.DTO;

namespace Draleria.TVSPro.Main
{
    /// <summary>
    /// Interaction logic for DlgTransmitter.xaml
    /// </summary>
    public partial class DlgTransmitter : Window
    {
        /// <summary>
        /// Both serial fields stay null unless the go-to command has run.
        /// </summary>
        public string GotoSerial1;
        public string GotoSerial2;

        public DlgTransmitter()
        {
            InitializeComponent();
        }

        private void ReadTransmitterData_Executed(object sender, RoutedEventArgs e)
        {
            this.ReadTransmitterData();
        }

        private void ReadTransmitterData()
        {
            Pmgti.Controller controller = new Pmgti.Controller();
            // The handler is attached before retrieval so that it is in place when the controller
            // raises the event. If retrieval returns false, the controller dialog is never shown.
            controller.TransmitterDataRead += new Pmgti.Controller.TransmitterDataReadHandler(TransmitterDataRead);
            if (controller.RetrieveTransmitterData(App.MSystem) == false) return;

            controller.BringIntoView();
            controller.ShowDialog();
        }

        private void TransmitterDataRead(object sender, EventArgs e)
        {
            Transmitter transmitter = sender as Transmitter;
            this.grid.DataContext = transmitter;
            // BatteryStatus 34 gives red and 35 gives green. A sender that is not a Transmitter
            // clears the grid context and gives green.
            this.PbBattery.Foreground = new System.Windows.Media.SolidColorBrush(transmitter != null && transmitter.BatteryStatus < 35 ? System.Windows.Media.Colors.Red : System.Windows.Media.Colors.Green);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ReadTransmitterData();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        public void GotoTransmitter_Executed(object sender, RoutedEventArgs e)
        {
            this.GotoSerial1 = this.TbSerialNo.Text;
            this.GotoSerial2 = this.TbOriginalSerialNo.Text;
            this.DialogResult = true;
            this.Close();
        }

        private void GotoTransmitter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            int serialInt;
            // "12" enables the command, while "0", "-5", "12a" or text beyond int range disables
            // it.
            e.CanExecute = int.TryParse(this.TbSerialNo.Text, out serialInt) && serialInt > 0;
        }

        public static readonly RoutedCommand ReadTransmitterDataCommand = new RoutedCommand("ReadTransmitterData", typeof(DlgTransmitter));
        public static readonly RoutedCommand GotoTransmitterCommand = new RoutedCommand("GotoTransmitter", typeof(DlgTransmitter));
    }
}
