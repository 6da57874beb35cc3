/*
 * Shows a dialog that creates or edits a folder at one of three levels: customer, property
 * (object) or address. The constructor binds the form to the given folder and its Addresses, then
 * sets level-specific captions and hides inputs that do not apply. When editing, it also loads the
 * folder's tags and contact people. It locks the key checkbox once the folder has receivers or
 * subfolders. On Add, the name is checked against ForbiddenItems and all bindings are pushed into
 * the folder. Only then does the dialog close with DialogResult true, so the caller reads the
 * edited Folder afterwards.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Draleria.TVSPro.Controller;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Main.Controls;
using Draleria.TVSPro.Main.Helper;
using Draleria.TVSPro.Main.Resources;

namespace Draleria.TVSPro.Main
{
    /// <summary>
    /// Interaction logic for DlgFolder.xaml
    /// </summary>
    public partial class DlgFolder : Window {
        public static readonly RoutedCommand AddFolderCommand = new RoutedCommand("AddFolder", typeof(DlgFolder));

        public DlgFolder(Folders folder, string parentFolderName, FolderControl.Level level, bool isNewItem)
        {
            InitializeComponent();

            this.Folder = folder;

            // Must be set before SetCaptions, which switches on this field to choose captions and
            // hidden inputs.
            this.level = level;
            SetCaptions(parentFolderName, isNewItem);
            grid.DataContext = folder;
            AddressControl1.Grid.DataContext = folder.Addresses;

            if (!isNewItem)
            {
                var names = Controller.Controller.GetTagsByFolderId(folder.ID).Select(t => t.Name).ToArray();
                // Tags are joined by a space unless any tag contains a space, in which case ", "
                // keeps them apart, e.g. "red" and "blue" give "red blue", but "dark red" and
                // "blue" give "dark red, blue".
                this.tbTags.Text = string.Join(names.Any(t => t.Contains(" "))
                                                    ? ", "
                                                    : " ",
                                               names);
                this.ContactPeople1.ContactPeople = new System.Collections.ObjectModel.ObservableCollection<DTO.People>(folder.People.ToList());
                this.ContactPeople1.FolderID = folder.ID;
                this.ContactPeople1.groupBox.Header = I18n.ContactPeoplePluralSingleWord;
                var receivers = Controller.Controller.GetReceiverByFolderId(folder.ID);
                var subFolders = Controller.Controller.GetSubFolders(folder.ID);
                // Once any receiver or subfolder refers to this folder, the key setting is frozen
                // and the tooltip explains why.
                if (receivers.Count > 0 || subFolders.Count > 0)
                {
                    this.cbUseKey.IsEnabled     = false;
                    this.cbUseKey.ToolTip       = I18n.V2SettingCannotBeChanged;
                }

            }

            // Contact people are shown only when editing a customer or property folder.
            if (isNewItem || level == FolderControl.Level.Address)
            {
                this.ContactPeople1.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (level == FolderControl.Level.Address)
                this.AddressControl1.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void AddCommand_Executed(object sender, RoutedEventArgs e)
        {
            // A name equal to the folder's current name skips the duplicate check. The text is
            // lowercased with the current culture before lookup, so only lowercase entries in
            // ForbiddenItems can match.
            if (TbFolderName.Text != Folder.Name && this.ForbiddenItems.Contains(TbFolderName.Text.ToLower(CultureInfo.CurrentCulture)))
            {
                MessageBox.Show(String.Format(I18n.duplicateEntryErrorMsg, TbFolderName.Text), I18n.duplicateEntryErrorTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                TbFolderName.Focus();
                TbFolderName.SelectAll();
                return;
            }
            // update all bindings, so that the properties of all inputs are updated in the itemsource
            if (DataBindingHelper.RecursiveUpdateSource(grid) ||
                DataBindingHelper.RecursiveUpdateSource(AddressControl1.Grid))
            {
                MessageBox.Show(I18n.saveErrorMessage, I18n.saveErrorTitle, 
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            
            DialogResult = true;
            Close();
        }


        /// <summary>
        /// название каталога в родительском
        /// </summary>
        public string[] ForbiddenItems { get; set; }

        public Folders Folder { get; set; }

        private readonly FolderControl.Level level;

        /// <summary>
        /// Customer folders hide tags and the key checkbox, address folders hide only the key
        /// checkbox, and property folders keep both; property and address headers include
        /// parentFolderName.
        /// </summary>
        public void SetCaptions(string parentFolderName, bool isNewItem)
        {
            // Заголовки диалога и элементов ввода отличаются в зависимости от уровня каталога и режима ввода
            // добавление или редактирование
            switch (level)
            {
                case FolderControl.Level.Customer:
                    lblHeader.Content = isNewItem
                                            ? I18n.addCustomer
                                            : I18n.editCustomer;
                    lblName.Text      = I18n.nameOfCustomer;
                    Title             = isNewItem
                                            ? I18n.addCustomerLong
                                            : I18n.editCustomer;
                    btnAdd.Content    = isNewItem ? I18n.addCustomer : I18n.ok;
                    tbTags.Visibility = Visibility.Collapsed;
                    cbUseKey.Visibility = Visibility.Collapsed;
                    lblTags.Visibility=System.Windows.Visibility.Collapsed;
                    break;
                case FolderControl.Level.Property:
                    lblHeader.Content = string.Format(isNewItem
                                                      ? I18n.addObjectForCustomer
                                                      : I18n.editObjectForCustomer,
                                                  parentFolderName);
                    lblName.Text      = I18n.nameOfObject;
                    Title             = isNewItem
                                            ? I18n.newObject
                                            : I18n.editObject;
                    btnAdd.Content    = isNewItem ? I18n.createObject : I18n.ok;
                    break;
                case FolderControl.Level.Address:
                    lblHeader.Content = string.Format(isNewItem
                                                      ? I18n.addAddressForCustomer
                                                      : I18n.editAdressForCustomer,
                                                  parentFolderName);
                    lblName.Text      = I18n.address;
                    Title             = isNewItem
                                            ? I18n.newAddress
                                            : I18n.editAddress;
                    btnAdd.Content    = isNewItem ? I18n.createAddress : I18n.ok;
                    cbUseKey.Visibility = Visibility.Collapsed;
                    break;
            }
        }


        private void AddCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Add stays disabled without write permission or while the name box is empty.
            e.CanExecute = App.IsWritePermitted && !string.IsNullOrEmpty(TbFolderName.Text);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e) {
            TbFolderName.Focus();
        }
    }
}
