using System.Windows;
using System.Windows.Input;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Main.Helper;
using Draleria.TVSPro.Main.Resources;

namespace Draleria.TVSPro.Main
{
    /// <summary>
    /// Interaction logic for DlgConfig.xaml: edits the settings kept in the database.
    /// </summary>
    public partial class DlgConfig : Window
    {
        public static readonly RoutedCommand OkCommand = new RoutedCommand("Ok", typeof(DlgConfig));

        private SettingsCollection settings;

        public DlgConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bound directly; the edits land on it only when OK pushes the bindings.
        /// </summary>
        public SettingsCollection Settings
        {
            get { return settings; }
            set { grid.DataContext = settings = value; }
        }

        private void OkCommand_Executed(object sender, RoutedEventArgs e)
        {
            if (DataBindingHelper.RecursiveUpdateSource(grid))
            {
                MessageBox.Show(I18n.saveErrorMessage, I18n.saveErrorTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            DialogResult = true;
            Close();
        }

        private void OkCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted;
        }
    }
}
