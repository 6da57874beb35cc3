/*
 * Fills the lvContactPersons list view with the technicians the controller recommends for a
 * folder. It can be called with a folder ID directly or through a routed-event handler that takes
 * the folder from the FolderControl raising the event.
 */
using System.Windows;
using System.Windows.Controls;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Controller;

namespace Draleria.TVSPro.Main.Controls
{
    /// <summary>
    /// Interaction logic for TechnicianSelectControl.xaml
    /// </summary>
    public partial class TechnicianSelectControl : UserControl
    {
        public TechnicianSelectControl()
        {
            InitializeComponent();
        }

        public void SetTechniciansForFolder(object sender, RoutedEventArgs e) 
        {
            // The cast throws if the sender isn't a FolderControl, and CurrentFolder must be set
            // for reading its ID.
            FolderControl folderControl = (FolderControl)sender;
            SetTechniciansForFolder(folderControl.CurrentFolder.ID);
        }

        public void SetTechniciansForFolder(int folderID)
        {
            System.Collections.ObjectModel.ObservableCollection<People> recommendedTechnicians =
                Controller.Controller.GetRecommendedTechniciansForFolder(folderID);

            System.Collections.ObjectModel.ObservableCollection<People> allTechnicians =
                Controller.Controller.GetAllTechnicians();

            // Replacing ItemsSource swaps the whole list shown, rather than merging it with
            // earlier results.
            lvContactPersons.ItemsSource = recommendedTechnicians;
        }
    }
}
