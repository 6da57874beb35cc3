/*
 * Asks the user to confirm deleting one technician and, when the move option is checked, to pick
 * another technician from a filterable list. The pick is exposed through TechnicianToMoveTo, and
 * confirming sets DialogResult to true. The Delete command stays disabled until writes are
 * permitted and, if moving is checked, a target is selected.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Main.Controls;

namespace Draleria.TVSPro.Main
{
    public partial class DlgDeleteTechnician : Window
    {
        public static readonly RoutedCommand DeleteCommand = new RoutedCommand("Delete", typeof(DlgFolder));
        private ObservableCollection<People> moveToTechnicians;
        public People TechnicianToMoveTo { get; set; }

        public DlgDeleteTechnician(People toDel)
        {
            InitializeComponent();

            lblHeaderName.Text = string.Format("{0}, {1}", toDel.Name, toDel.FirstName);

            moveToTechnicians = Controller.Controller.GetAllTechnicians();
            // Takes the technician being deleted out of the list, matched by ID, so it cannot be
            // picked as its own target; if no ID matches, Remove gets null and nothing changes.
            moveToTechnicians.Remove(moveToTechnicians.Where(t => t.ID == toDel.ID).FirstOrDefault());
            lvTechnicians.ItemsSource = moveToTechnicians;

            // Keeps only People items whose lowercased Name matches the filter; FirstName is not
            // searched.
            flTechnician.FilterCallback = (object x) =>
                {
                    People p = x as People;
                    return p != null && flTechnician.ElementFilter.Matches(p.Name.ToLower());
                };
        }

        private void LvTechnician_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Becomes null when the selection is cleared, which disables Delete again while moving
            // is checked.
            TechnicianToMoveTo = lvTechnicians.SelectedItem as People;
        }

        private void DeleteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void moveTech_Checked(object sender, RoutedEventArgs e)
        {
            groupBox4MoveTo.IsExpanded = true;
        }

        private void moveTech_Unchecked(object sender, RoutedEventArgs e)
        {
            groupBox4MoveTo.IsExpanded = false;
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A null IsChecked fails both branches, so the command stays disabled until the box is
            // clearly checked or unchecked.
            e.CanExecute = App.IsWritePermitted && (moveTech.IsChecked == false || (moveTech.IsChecked == true && TechnicianToMoveTo != null));
        }
    }

}
