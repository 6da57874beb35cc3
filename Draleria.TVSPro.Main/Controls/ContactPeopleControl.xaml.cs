/*
 * Shows People in a list view and lets the user add, edit and delete them, or create a batch of
 * numbered technicians with transmitters. Each change is saved through Controller.Controller
 * first. Then the bound ObservableCollection is updated and the bubbling ContactPeopleChanging
 * event is raised, so ancestors can react. Transmitter allocation and deletion also raise
 * VirtualSerialsUsed. Every CanExecute handler requires App.IsWritePermitted, and edit and delete
 * also need exactly one selected row. ContactPeople must be set before adding or creating
 * technicians, since those handlers add to and search that collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Draleria.TVSPro.Controller;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Main;
using Draleria.TVSPro.Main.Resources;

namespace Draleria.TVSPro.Main.Controls
{
    /// <summary>
    /// Interaction logic for contactpeoplecontrol.xaml
    /// </summary>
    public partial class ContactPeopleControl : UserControl
    {
        public static readonly RoutedCommand AddContactPersonCommand = new RoutedCommand("AddContactPerson", typeof(ContactPeopleControl));
        public static readonly RoutedCommand EditContactPersonCommand = new RoutedCommand("EditContactPerson", typeof(ContactPeopleControl));
        /// <summary>
        /// Carries a Delete key gesture, so the key runs this command wherever a command binding
        /// for it is in scope.
        /// </summary>
        public static readonly RoutedCommand DeleteContactPersonCommand = new RoutedCommand("DeleteContactPerson", typeof(ContactPeopleControl),
            new InputGestureCollection(new List<KeyGesture>() { new KeyGesture(Key.Delete)}));

        /// <summary>
        /// Identifies the ContactPeopleChanging routed event.
        /// </summary>
        public static readonly RoutedEvent ContactPeopleChangingEvent = EventManager.RegisterRoutedEvent(
            "ContactPeopleChanging", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ContactPeopleControl));

        /// <summary>
        /// Identifies the VirtualSerialsUsed routed event.
        /// </summary>
        public static readonly RoutedEvent VirtualSerialsUsedEvent = EventManager.RegisterRoutedEvent(
            "VirtualSerialsUsed", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ContactPeopleControl));
        public static readonly RoutedCommand AddVirtualTechniciansCommand = new RoutedCommand("AddVirtualTechnicians", typeof(ContactPeopleControl));
        /// <summary>
        /// Backing field for ContactPeople; the property setter keeps it and the list view's
        /// ItemsSource pointing at the same collection.
        /// </summary>
        private ObservableCollection<People> contactPeople;
        /// <summary>
        /// Mirrors the list view's selection and becomes null when the selection is cleared.
        /// </summary>
        public People currentContactPerson;
        /// <summary>
        /// Zero leaves FolderID unset on people created here; any other value is copied to each new
        /// person.
        /// </summary>
        public int FolderID;

        /// <summary>
        /// Occurs when virtual serial numbers have been used or released.
        /// </summary>
        public event RoutedEventHandler VirtualSerialsUsedChanging
        {
            add { AddHandler(VirtualSerialsUsedEvent, value); }
            remove { RemoveHandler(VirtualSerialsUsedEvent, value); }
        }

        public ContactPeopleControl()
        {
            InitializeComponent();
            this.btnAddReserves.Visibility = Visibility.Hidden;
            // hook-up the callback for the filter text-box
            this.flTechnician.FilterCallback = x =>
                { 
                    var person = x as People; 

                    // Only People items pass. The name is lower-cased with the current culture
                    // before it goes to the filter's Matches.
                    return 
                        person != null && this.flTechnician.ElementFilter.Matches(
                                person.Name.ToLower(System.Globalization.CultureInfo.CurrentCulture));
                };
        }

        public ObservableCollection<People> ContactPeople
        {
            get 
            { 
                return this.contactPeople; 
            }            
            
            set 
            {
                this.contactPeople = value;
                // Replacing the collection rebinds the list, so later Add and Remove calls on it
                // show up in the view.
                this.lvContactPeople.ItemsSource = value;
            }
        }

        /// <summary>
        /// Occurs when the contact people have been changed.
        /// </summary>
        public event RoutedEventHandler ContactPersonChaging
        {
            add { AddHandler(ContactPeopleChangingEvent, value); }
            remove { RemoveHandler(ContactPeopleChangingEvent, value); }
        }

        /// <summary>
        /// Add button clicked. Opens dialog for adding a contact person.
        /// </summary>
        public void AddContactPerson_Executed(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            // Addresses is created up front so the dialog receives a non-null address object.
            People newPerson = new People() { Addresses = new Addresses() };
            
            // DB ID 0 means the root directory of the hierarchical view
            if (this.FolderID != 0)
            {
                newPerson.FolderID = this.FolderID;
            }

            // The second argument is true here and false in the edit path.
            DlgContactPerson dlg = new DlgContactPerson(newPerson, true);

            dlg.ShowDialog();

            // A null result (window closed) and a false result are both treated as cancel, and
            // nothing is saved.
            if (dlg.DialogResult.HasValue && dlg.DialogResult.Value)
            {
                // Saved through the controller before it joins the collection, then selected and
                // scrolled into view.
                Controller.Controller.AddPerson(dlg.ContactPerson);
                this.contactPeople.Add(dlg.ContactPerson);
                this.lvContactPeople.SelectedItem = dlg.ContactPerson;
                this.lvContactPeople.ScrollIntoView(dlg.ContactPerson);

                this.RaiseEvent(new RoutedEventArgs(ContactPeopleChangingEvent));
            }
            this.Cursor = Cursors.Arrow;
        }

        public void AddContactPerson_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted;
        }

        /// <summary>
        /// Edit button clicked. Opens dialog for editing a contact person.
        /// </summary>
        public void EditContactPerson_Executed(object sender, RoutedEventArgs e)
        {
            this.editContactPerson();
        }

        public void EditContactPerson_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A single selection is required because the edit path reads only SelectedItem.
            e.CanExecute = App.IsWritePermitted && this.lvContactPeople != null && this.lvContactPeople.SelectedItems.Count == 1;
        }

        /// <summary>
        /// Delete button clicked. Opens dialog for deletin a contact person.
        /// </summary>
        public void DeleteContactPerson_Executed(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            People person = this.lvContactPeople.SelectedItem as People;            

            if (person != null)
            {
                // People with a positive FolderID are deleted at once. Others (FolderID zero or
                // below) go through DlgDeleteTechnician, which can name another technician to take
                // over calendar entries and folders.
                if (person.FolderID > 0)
                {
                    Controller.Controller.DeletePerson(person);
                    this.contactPeople.Remove(person);
                    this.RaiseEvent(new RoutedEventArgs(ContactPeopleChangingEvent));
                }
                else
                {
                    DlgDeleteTechnician dlg = new DlgDeleteTechnician(person);
                    dlg.ShowDialog();
                    if (dlg.DialogResult.HasValue && dlg.DialogResult.Value)
                    {
                        if (dlg.TechnicianToMoveTo != null)
                        {
                            Controller.Controller.DeleteTechnicianButMoveCalendarEntriesAndFolders(person,
                                                                                                   dlg.TechnicianToMoveTo);
                        }
                        else
                        {
                            Controller.Controller.DeletePerson(person);
                        }

                        // Removed from the list only after the dialog was confirmed and one of the
                        // two controller deletes ran.
                        this.contactPeople.Remove(person);
                        this.RaiseEvent(new RoutedEventArgs(ContactPeopleChangingEvent));
                    }
                }
            }
            // Raised on every run of this handler, even when nothing was selected or the dialog
            // was cancelled.
            this.RaiseEvent(new RoutedEventArgs(VirtualSerialsUsedEvent));
            this.Cursor = Cursors.Arrow;
        }

        public void DeleteContactPerson_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted && this.lvContactPeople != null && this.lvContactPeople.SelectedItems.Count == 1;
        }

        private void editContactPerson()
        {
            this.Cursor = Cursors.Wait;
            People person = this.lvContactPeople.SelectedItem as People;
            if (person != null)
            {
                // At the root folder, a person without an address gets an empty one before the
                // dialog opens.
                if (this.FolderID == 0 && person.Addresses == null)
                {
                    person.Addresses = new Addresses();
                }
                DlgContactPerson dlg = new DlgContactPerson(person, false);
                dlg.ShowDialog();

                if (dlg.DialogResult.HasValue && dlg.DialogResult.Value)
                {
                    // The person's transmitters are then renamed to "FirstName Name" and saved one
                    // by one. For example, FirstName "X" and Name "Y" give "X Y".
                    Controller.Controller.UpdatePerson(dlg.ContactPerson);

                    // update the transmitter names aswell
                    var transmitters = Controller.Controller.GetTransmittersForTechnician(person.ID);
                    foreach (var transmitter in transmitters)
                    {
                        transmitter.Name = string.Format("{0} {1}", dlg.ContactPerson.FirstName, dlg.ContactPerson.Name);
                        Controller.Controller.SaveTransmitter(transmitter);    
                    }
                    
                    this.lvContactPeople.SelectedItem = dlg.ContactPerson;
                    this.lvContactPeople.ScrollIntoView(dlg.ContactPerson);
                    // The dialog edits the listed object in place, so NotifyChanges is needed for
                    // bound text to refresh.
                    dlg.ContactPerson.NotifyChanges(); // Update the subscribed TextBlocks
                    
                    this.RaiseEvent(new RoutedEventArgs(ContactPeopleChangingEvent));
                }
            }
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Interaction logic for contactperson control. Updates the currentContactPerson variable
        /// with the latest selection.
        /// </summary>
        private void LvContactPerson_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.currentContactPerson = this.lvContactPeople.SelectedItem as People;
        }

        private void lvContactPeople_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Like the edit command, only with write permission.
            if (App.IsWritePermitted)
                this.editContactPerson();
        }

        public void AddVirtualTechnicians_Executed(object sender, RoutedEventArgs e)
        {
            DlgVirtualtechnician dlg = new DlgVirtualtechnician();
            // A null dialog result counts as cancel.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                this.Cursor = Cursors.Wait;

                IList<Transmitters> transmitters;

                // When rbnormaleSeriennummern is not checked, transmittersPerTechnician ×
                // Technicians transmitters are fetched up front, for example 3 × 4 = 12. Otherwise
                // the list starts empty and is filled in the loop.
                if (dlg.rbnormaleSeriennummern.IsChecked == false)
                {
                    transmitters = Controller.Controller.FetchVirtualSerials(dlg.transmittersPerTechnician * dlg.Technicians);
                }
                else
                {
                    transmitters = new List<Transmitters>();                    
                }

                // Shared across all iterations, so numbers keep rising. If the names for 1 and 2
                // are already taken, the new technicians get 3, 4 and so on.
                int technicianNumber = 1;

                for (int i = 0; i < dlg.Technicians; i++)
                {
                    while (nameWirdBenutzt(getNameFromNummer(technicianNumber))) { technicianNumber++; }
                    var name = getNameFromNummer(technicianNumber);
                    // Moves past the number just used, because the new person is not in
                    // contactPeople and would not be seen as taken.
                    technicianNumber++;

                    var person = new People { Name = name, Addresses = new Addresses() };

                    if (this.FolderID != 0)
                        person.FolderID = this.FolderID;
                    
                    // Saved before the transmitters are built, since they read person.ID.
                    Controller.Controller.AddPerson(person);

                    if (dlg.rbnormaleSeriennummern.IsChecked == true)
                    {
                        for (int j = 0; j < dlg.transmittersPerTechnician; j++)
                        {
                            var transmitter = new Transmitters
                            {
                                Name = name,
                                TechnicianID = person.ID,
                                SerialNo = dlg.FirstSerialNumber + i * dlg.transmittersPerTechnician + j
                            };
                            transmitters.Add(transmitter);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < dlg.transmittersPerTechnician; j++)
                        {
                            // Takes this technician's block of the fetched list. With 3 per
                            // technician, the second technician (i = 1) uses indices 3, 4 and 5.
                            var transmitter = transmitters[i * dlg.transmittersPerTechnician + j];
                            transmitter.Name = name;
                            // Marks the fetched transmitter as assigned, no longer free.
                            transmitter.IsFreeVirtual = false;
                            transmitter.TechnicianID = person.ID;
                        }
                    }
                }
                // All transmitters from both branches are saved in one call after the loop.
                Controller.Controller.SaveTransmitters(transmitters);

                // Reloads the list from the controller through the setter, which replaces both the
                // collection and the list view's source.
                this.ContactPeople = Controller.Controller.GetAllTechnicians();
                this.RaiseEvent(new RoutedEventArgs(VirtualSerialsUsedEvent));
                this.Cursor = Cursors.Arrow;
            }
        }

        private string getNameFromNummer(int i)
        {
            // The resource string is a format with a {0} slot that takes the technician number.
            return String.Format(I18n.TechnikerDefaultName, i);
        }

        private bool nameWirdBenutzt(string name)
        {
            foreach (var person in contactPeople)
            {
                // The comparison is exact and case-sensitive, so names differing only in case
                // count as unused.
                if (person.Name.Equals(name))
                    return true;
            }
            return false;
        }

        private void AddVirtualTechnicians_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsWritePermitted;
        }
    }
}
