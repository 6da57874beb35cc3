/*
 * Code-behind for a login window that asks for a read password, or for a write password once
 * EnterWritePassword is set. Result stays false unless the Login command runs, which sets it
 * before closing. The terminate handler closes without setting it, so callers read Result after
 * the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using log4net;

namespace Draleria.TVSPro.Main
{
    public partial class Welcome 
        : Window
    {
        public static readonly RoutedCommand LoginCommand;
        public Boolean Result;
        /// <summary>
        /// Any assigned value, true or false, switches the window to write-password mode and moves
        /// focus to the write field.
        /// </summary>
        public Boolean EnterWritePassword
        {
            set
            {
                tbTitle.Text = "Schreibzugriff aktivieren";
                tbNotes.Visibility = Visibility.Collapsed;
                lblPassRead.Visibility = Visibility.Collapsed;
                tbPassRead.Visibility = Visibility.Collapsed;
                lblPassWrite.Visibility = Visibility.Visible;
                tbPassWrite.Visibility = Visibility.Visible;
                FocusManager.SetFocusedElement(this, tbPassWrite);


            }
        }

        static Welcome()
        {
            LoginCommand = new RoutedCommand("Login", typeof(Draleria.TVSPro.Main.DlgFolder));
        }
        public Welcome()
        {
            InitializeComponent();
            tbPassRead.Focus();
        }

        private void LoginCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Login is always enabled, even when no password has been typed.
            e.CanExecute = true;
        }
        private void LoginCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Result = true;
            this.Close();
        }
        private void TerminateApplication_Executed(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

}
