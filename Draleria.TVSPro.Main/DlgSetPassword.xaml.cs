/*
 * Dialog that checks the current password and then replaces either the read password or the write
 * password with the new one. InWritePasswordMode picks the mode and should be set before the
 * dialog is shown. The command handler asks the Controller to verify the typed current password,
 * calls the matching change method, logs each step and reports the result. The dialog closes on
 * every path, including after a wrong password or an error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Draleria.TVSPro.Controller;

namespace Draleria.TVSPro.Main
{
	/// <summary>
	/// Interaction logic for DlgSetPassword.xaml
	/// </summary>
	public partial class DlgSetPassword : Window
	{
		public static readonly RoutedCommand ChangePwCommand = new RoutedCommand("ChangePw", typeof(DlgSetPassword));

        /// <summary>
        /// Starts as false and is left unchanged by the code here.
        /// </summary>
        public Boolean Result = false;

		// if the dialog is used in case a modification is protected by the WritePassword
		private bool inWritePwMode = false;
		
		public DlgSetPassword()
		{
			InitializeComponent();
			this.tbPassCurrent.Focus();
		}


		/// <summary>
		/// Defines that the dialog is used in a mode protecting a write access to software.
		/// </summary>
		public bool InWritePasswordMode
		{
			set
			{
				inWritePwMode = value;
				// Setting false only clears the flag; the caption keeps whatever text it has.
				if (inWritePwMode) {
					this.tbCaption.Text = Main.Resources.I18n.ChangePwForWriteAccessText;
				}
			}
		}

		
		// Change password 
		private void ChangePwCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (inWritePwMode)
				{
					if (!Controller.Controller.IsWritePasswordCorrect(this.tbPassCurrent.Password))
					{
						App.log.Warn("Changing password: The password provided for write acces was wrong");
                        MessageBox.Show(Main.Resources.I18n.NotChangedDueToWrongPassword, Main.Resources.I18n.NotChangedDueToWrongPasswordTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
						// A wrong current password ends the dialog at once, so the user must
						// reopen it to try again.
						Close();
						return;
					}

                    App.log.Info("Changing write password for database...");
                    Controller.Controller.ChangeWritePassword(this.tbPassCurrent.Password, this.tbPassNew.Password);
                    App.log.Debug("Database password changed");
                }
				else
				{

					if (!Controller.Controller.IsPasswordCorrect(this.tbPassCurrent.Password))
					{
						App.log.Warn("Changing password: The password provided for read acces was wrong");
                        MessageBox.Show(Main.Resources.I18n.NotChangedDueToWrongPassword, Main.Resources.I18n.NotChangedDueToWrongPasswordTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
						Close();
						return;
					}

                    App.log.Info("Changing read password for database...");
                    Controller.Controller.ChangePassword(this.tbPassCurrent.Password, this.tbPassNew.Password);
                    App.log.Debug("Database password changed");
                }

                MessageBox.Show(Main.Resources.I18n.PasswordChanged, Main.Resources.I18n.PasswordChangedTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			catch (Exception ex)
			{
                // The log records the mode, the message, the inner exception and the stack trace;
                // the user sees only a generic error.
                App.log.ErrorFormat("Unexpected error changing password for {0} to db: {1}: {2} : {3}", inWritePwMode ? "write access" : "read access", ex.Message, ex.InnerException, ex.StackTrace);
                MessageBox.Show(Main.Resources.I18n.ErrorChangingPassword, Main.Resources.I18n.ErrorChangingPasswordTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
            // Runs after success and after a caught error; the early returns above close the
            // dialog themselves.
            Close();
		}

		// check that the new password was entered the same twice
		private void ChangePwCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Two empty boxes also match, so the command is enabled before anything has been
			// typed.
			e.CanExecute = App.IsWritePermitted && tbPassNew.Password == tbPassNew2.Password;
		}
	}
}
