/*
 * Shows a dialog that asks for a technician transmitter serial number, an RFID serial number, or
 * both. Add is enabled only with write permission and at least one box holding an integer. On
 * execute, both boxes are parsed into the nullable SerialNo and SerialNoRfid properties, and each
 * filled box is validated with its own messages. Only when all filled boxes pass does the dialog
 * close with DialogResult true, leaving the values for the caller.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Draleria.TVSPro.Controller;
using Draleria.TVSPro.Main.Resources;

namespace Draleria.TVSPro.Main
{
    /// <summary>
    /// Interaction logic for DlgSerialTechnician.xaml
    /// </summary>
    public partial class DlgSerialTechnician : Window
    {
        public static readonly RoutedCommand AddSerialCommand = new RoutedCommand("AddSerial", typeof(DlgSerialTechnician));

        public int? SerialNo { get; set; }

        public int? SerialNoRfid { get; set; }

        public DlgSerialTechnician()
        {
            InitializeComponent();
            lblHeader.Content = I18n.TechnicianTransmitters;
            btnAdd.Content = I18n.addSomething;
            TbSerial.Focus();
        }

        private void AddCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            int dummy;
            // One parsable box is enough, so the other may still hold non-numeric text; e.g. "12"
            // and "x" enable Add, after which "x" becomes 0 and fails the range check.
            e.CanExecute = App.IsWritePermitted &&
                           ((!string.IsNullOrEmpty(TbSerial.Text) && int.TryParse(TbSerial.Text, out dummy)) ||
                            (!string.IsNullOrEmpty(TbSerialRfid.Text) && int.TryParse(TbSerialRfid.Text, out dummy)));
        }

        private void AddCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // An empty box sets its property to null, which the checks below treat as nothing to
            // validate; text that is no number gives 0, which they reject.
            int serialNo, serialNoRfid;
            int.TryParse(TbSerial.Text, out serialNo);
            int.TryParse(TbSerialRfid.Text, out serialNoRfid);
            SerialNo = string.IsNullOrEmpty(TbSerial.Text) ? (int?)null : serialNo;
            SerialNoRfid = string.IsNullOrEmpty(TbSerialRfid.Text) ? (int?)null : serialNoRfid;
            if (SerialNoValid())
            {
                DialogResult = true;
                Close();
            }
        }

        private bool SerialNoValid()
        {
            // The serial box is checked first; if it fails, the RFID box is not checked, so at
            // most one message appears.
            if (!string.IsNullOrEmpty(TbSerial.Text))
            {
                var invalidSerial = I18n.SerialNumberInvalid;
                var invalidSerialTitle = I18n.SerialNumberInvalidTitle;
                var virtualSerialNotAvailable = I18n.VirtualSerialNotAvailable;
                if (!checkSerialNo(SerialNo, invalidSerial, invalidSerialTitle, virtualSerialNotAvailable))
                {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(TbSerialRfid.Text))
            {
                var invalidSerial = I18n.SerialNumberRfidInvalid;
                var invalidSerialTitle = I18n.SerialNumberRfidInvalidTitle;
                var virtualRfidSerialNumberNotAvailable = I18n.VirtualRfidSerialNumberNotAvailable;
                if (!checkSerialNo(SerialNoRfid, invalidSerial, invalidSerialTitle, virtualRfidSerialNumberNotAvailable)) return false;
            }

            return true;
        }

        private static bool checkSerialNo(int? serial, string invalidSerial, string invalidSerialTitle, string virtualSerialNotAvailable)
        {
            // Null means the box was empty, which counts as valid.
            if (!serial.HasValue) return true;

            // Valid serials run from 1 to VIRTUAL_SERIAL_MAX_VALUE; the message is formatted with
            // that maximum.
            if (serial < 1 || 
                serial > Controller.Controller.VIRTUAL_SERIAL_MAX_VALUE)
            {
                MessageBox.Show(
                    string.Format(invalidSerial,
                                  Controller.Controller.VIRTUAL_SERIAL_MAX_VALUE),
                                  invalidSerialTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            // Numbers from VIRTUAL_SERIAL_MIN_VALUE upward must exist as virtual serials, counted
            // over the one-number range [serial, serial]; this runs only after the range check
            // passed.
            if (serial >= Controller.Controller.VIRTUAL_SERIAL_MIN_VALUE &&
                Controller.Controller.GetVirtualSerialsInRangeCount(serial.Value, serial.Value) == 0)
            {
                MessageBox.Show(virtualSerialNotAvailable,I18n.VirtualSerialNotAvailableTitle,
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }
    }
}
