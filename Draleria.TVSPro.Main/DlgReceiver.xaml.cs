using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Main.Helper;
using Draleria.TVSPro.Main.Resources;

namespace Draleria.TVSPro.Main
{
    /// <summary>
    /// Interaction logic for DlgReceiver.xaml: edits a receiver or RFID reader of a folder.
    /// </summary>
    public partial class DlgReceiver : Window
    {
        public static readonly RoutedCommand AddCommand = new RoutedCommand("AddReceiverCommand", typeof(DlgReceiver));

        /// <summary>
        /// The receiver is bound directly, so edits land on it only when the bindings are pushed in
        /// AddCommand_Executed.
        /// </summary>
        public DlgReceiver(Folders folder, Receivers receiver, bool isNewItem)
        {
            InitializeComponent();

            this.Receiver = receiver;
            lblHeader.Content = folder.Name;
            Title = receiver.IsRfid == true ? I18n.mnuEditReader : I18n.mnuEditReceiver;
            btnAdd.Content = isNewItem ? I18n.addSomething : I18n.ok;

            var functions = Lib.EnumHelper.ToList(typeof(Receivers.Function));
            cbFunction1.ItemsSource = functions;
            cbFunction2.ItemsSource = functions;
            cbFunction3.ItemsSource = functions;
            cbFunction4.ItemsSource = functions;

            // A reader has only relays A and B.
            if (receiver.IsRfid == true)
            {
                foreach (UIElement child in grid.Children)
                    if (Grid.GetRow(child) > 5)
                        child.Visibility = Visibility.Collapsed;
            }
            grid.DataContext = receiver;
        }

        public Receivers Receiver { get; private set; }

        private void AddCommand_Executed(object sender, RoutedEventArgs e)
        {
            // update all bindings, so that the properties of all inputs are updated in the itemsource
            if (DataBindingHelper.RecursiveUpdateSource(grid))
            {
                MessageBox.Show(I18n.saveErrorMessage, I18n.saveErrorTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            DialogResult = true;
            Close();
        }

        private void AddCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Add requires write permission and a non-empty name.
            e.CanExecute = App.IsWritePermitted && !string.IsNullOrEmpty(tbName.Text);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbName.Focus();
        }
    }
}
