/*
 * Collects how many virtual technicians to create and, for normal serial numbers, the first serial
 * to use, then checks these values before closing the window with a positive result. The add
 * command is enabled only when writing is permitted and the needed text boxes are filled. Running
 * it calls valuesChecked, which fills the public fields that a caller reads once the window has
 * closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Draleria.TVSPro.Main
{
    public partial class DlgVirtualtechnician : Window
    {
        /// <summary>
        /// Set by valuesChecked; FirstSerialNumber is parsed only when normal serial numbers are
        /// selected.
        /// </summary>
        public int FirstSerialNumber;
        public int transmittersPerTechnician;
        public int Technicians;

        public DlgVirtualtechnician()
        {
            InitializeComponent();
        }

        public static readonly RoutedCommand AddCommand = new RoutedCommand("AddReceiverCommand", typeof(DlgReceiver));

        private void AddCommand_Executed(object sender, RoutedEventArgs e)
        {
            if (valuesChecked())
            {
              DialogResult = true;
              Close();
            }
            else
                return;
        }

        private void AddCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The first-serial box is required only when the virtual serial numbers option is not
            // checked.
            e.CanExecute = App.IsWritePermitted && !String.IsNullOrEmpty(tbAnzahlVirtuelleTechniker.Text) && ((this.rbvirtuelleSeriennummern.IsChecked == true) || !String.IsNullOrEmpty(tbErsteSeriennummer.Text));
        }

        private bool valuesChecked()
        {
            if (!Int32.TryParse(tbAnzahlVirtuelleTechniker.Text, out this.Technicians) || this.Technicians < 1)
            {
                MessageBox.Show(Draleria.TVSPro.Main.Resources.I18n.ArgumentErrorAmountVirtualTechnicians, Draleria.TVSPro.Main.Resources.I18n.CannotCreateVirtualTechniciansTitle, MessageBoxButton.OK, MessageBoxImage.Warning);

                tbAnzahlVirtuelleTechniker.Focus();
                return false;
            }
            // Fixed at 1, so the number of serials needed equals Technicians.
            this.transmittersPerTechnician = 1;
            if (this.rbnormaleSeriennummern.IsChecked == true)
            {
                // The sum is computed as long and must not exceed the virtual range start. For
                // example, a first serial of 100 with 5 technicians gives 105, which must be at
                // most VIRTUAL_SERIAL_MIN_VALUE.
                if (!Int32.TryParse(tbErsteSeriennummer.Text, out this.FirstSerialNumber)
                    || this.FirstSerialNumber < 1
                    || (long)this.FirstSerialNumber + this.Technicians * this.transmittersPerTechnician > Controller.Controller.VIRTUAL_SERIAL_MIN_VALUE)
                {
                    MessageBox.Show(Draleria.TVSPro.Main.Resources.I18n.ArgumentErrorStartSerial, Draleria.TVSPro.Main.Resources.I18n.CannotCreateVirtualTechniciansTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    
                    tbErsteSeriennummer.Focus();
                    return false;
                }
            }
            var availableVirtualSerials = Controller.Controller.CountAvailableVirtualSerials();
            // Comparing with false skips this check when IsChecked is null as well as when it is
            // true.
            if (this.rbnormaleSeriennummern.IsChecked == false)
            {
                if (availableVirtualSerials < this.Technicians * this.transmittersPerTechnician)
                {
                    MessageBox.Show(Draleria.TVSPro.Main.Resources.I18n.NotEnoughVirtualSerials, Draleria.TVSPro.Main.Resources.I18n.CannotCreateVirtualTechniciansTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            return true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbAnzahlVirtuelleTechniker.Focus();
        }

    }
}
