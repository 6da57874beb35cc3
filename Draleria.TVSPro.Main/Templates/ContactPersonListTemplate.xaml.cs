namespace Draleria.TVSPro.Main.Templates {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ContactPersonListTemplate.xaml
    /// </summary>
    public partial class ContactPersonListTemplate : UserControl {
        /// <summary>
        /// Creates a new instance of the <code>ContactPersonListTemplate</code> class.
        /// This constructor just calls <code>InitializeComponent()</code>.
        /// </summary>
        public ContactPersonListTemplate() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Opens the email dialog.
        /// </summary>
        /// <param name="sender">Should not be used.</param>
        /// <param name="e">Should not be used.</param>
        private void OpenEmail_Clicked(object sender, RoutedEventArgs e) {
            try {
                // Process.Start hands the mailto URI to the shell, which opens the program
                // registered for mailto, addressed to the text shown in tbEmail.
                Process.Start("mailto:" + tbEmail.Text);
                }
            catch(Exception) {
                // Every exception is caught here, so a missing or failing mail program only
                // produces this warning and the click never throws.
                MessageBox.Show(Draleria.TVSPro.Main.Resources.I18n.ErrorStartingEmailProgram, Draleria.TVSPro.Main.Resources.I18n.ErrorStartingEmailProgramTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }
    }
