/*
 * Edits a People record in a dialog, either as a technician when it has no FolderID or as a
 * contact otherwise. The address editor appears only when the person has no positive folder. The
 * Add command pushes pending binding values back into the record and closes with a true
 * DialogResult only if no grid reports an error.
 */
using System.Windows;
using System.Windows.Input;
using Draleria.TVSPro.DTO;

namespace Draleria.TVSPro.Main
{
  using Draleria.TVSPro.Main.Helper;

  using I18n = Draleria.TVSPro.Main.Resources.I18n;

  /// <summary>
  /// Interaction logic for DlgContactPerson.xaml
  /// </summary>
  public partial class DlgContactPerson
  {
    public DlgContactPerson(
      People contactPerson,
      bool isNewItem)
    {
      InitializeComponent();
      ContactPerson = contactPerson;
      // A person without any FolderID value gets technician captions, so a FolderID of 0 still
      // counts as a contact here.
      SetCaptions(isNewItem, !contactPerson.FolderID.HasValue);
      grid.DataContext = ContactPerson;
      // The address editor is hidden for a folder ID above zero; otherwise, including FolderID 0,
      // it edits the person's Addresses.
      if (contactPerson.FolderID.HasValue && contactPerson.FolderID > 0)
      {
        AddressControl1.Visibility = Visibility.Collapsed;
      }
      else
      {
        AddressControl1.Grid.DataContext = ContactPerson.Addresses;
      }
    }

    public static readonly RoutedCommand AddCommand = new RoutedCommand("AddContactPersonCommand", typeof(DlgContactPerson));

    public People ContactPerson { get; set; }
    public string[] ForbiddenItems { get; set; }

    public void SetCaptions(bool isNewItem, bool isTechnician)
    {
        if (isTechnician)
        {
            lblHeader.Content = isNewItem ? I18n.newTechnician : I18n.editTechnician;
            Title = isNewItem ? I18n.newTechnicianLong : I18n.editTechnician;
            btnAdd.Content = isNewItem ? I18n.addSomething : I18n.ok;
        }
        else
        {
            lblHeader.Content = isNewItem ? I18n.newContact : I18n.editContact;
            Title = isNewItem ? I18n.newContactLong : I18n.editContact;
            btnAdd.Content =  isNewItem ? I18n.addSomething : I18n.ok;
        }


    }

      private void AddCommand_Executed(object sender, RoutedEventArgs e)
    {
        var cp = grid.DataContext as People;
        // This uses the same positive-folder test as the constructor, so only the grids that are
        // actually shown get flushed.
        if(cp.FolderID.HasValue && cp.FolderID > 0)
        {
            if (grid.RecursiveUpdateSource())
            {
                    MessageBox.Show(
                      I18n.saveErrorMessage, I18n.saveErrorTitle,
                      MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                DialogResult = true;
                Close();
            }
        }
        else
        {
            // The || short-circuits: if the main grid reports an error, the address grid is never
            // updated before the message appears.
            if (grid.RecursiveUpdateSource() || AddressControl1.Grid.RecursiveUpdateSource())
            {
                MessageBox.Show(
                  I18n.saveErrorMessage, I18n.saveErrorTitle,
                  MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                DialogResult = true;
                Close();
            }
        }

    }

    private void AddCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Add stays disabled until the database has been opened for writing and the name box holds
      // text.
      e.CanExecute = App.IsWritePermitted && !string.IsNullOrEmpty(tbTechnicianName.Text);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      tbTechnicianFirstName.Focus();
    }
  }
}
