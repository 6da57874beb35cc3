/*
 * Lists a folder's future appointments and lets the user filter, create, edit and delete them and
 * drag a recommended technician onto the folder tree. FolderSelected records the folder and defers
 * updateAppointmentsList, which reloads both the technician and appointment lists from the
 * Controller. A double-click binds the form grid to the selected entry. The add/edit command takes
 * the edit path when appID has text and the create path otherwise. currentFolder and
 * currentTechnician are shared by these handlers and must be set before saving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Controller;
using System.Windows.Threading;
using Draleria.TVSPro.Main.Helper;

namespace Draleria.TVSPro.Main.Controls
{
	/// <summary>
	/// Interaction logic for AppointmentControl.xaml
	/// </summary>
	public partial class AppointmentControl : UserControl
	{
		public static readonly RoutedCommand AddEditAppointmentCommand = new RoutedCommand("AddEditAppointment", typeof(AppointmentControl));
		public static readonly RoutedCommand DeleteAppointmentCommand = new RoutedCommand("DeleteAppointment", typeof(AppointmentControl));
		
		private delegate void FolderChange();
		/// <summary>
		/// Reloads replace this collection, so each reload also reassigns
		/// lvAppointment.ItemsSource; this instance is only the initial empty list.
		/// </summary>
		ObservableCollection<CalendarEntries> appointments = new ObservableCollection<CalendarEntries>();
		CalendarEntries currentAppointment;
		Folders currentFolder;
		People currentTechnician;
		
		public AppointmentControl()
		{
			InitializeComponent();
			lvAppointment.ItemsSource = appointments;
			// A row passes the filter when the filter matches its lower-cased Name or its
			// lower-cased Notes; anything that is not a CalendarEntries is hidden.
			fltAppointment.FilterCallback = x =>
			{
				CalendarEntries appointment = x as CalendarEntries;

				return (appointment != null
					&& (fltAppointment.ElementFilter.Matches(appointment.Name.ToLower(System.Globalization.CultureInfo.CurrentCulture))
					|| fltAppointment.ElementFilter.Matches(appointment.Notes.ToLower(System.Globalization.CultureInfo.CurrentCulture))));
			};
		}

		private void lvAppointment_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CalendarEntries selectedAppointment = lvAppointment.SelectedItem as CalendarEntries;
			// An empty selection keeps the previously chosen entry in currentAppointment.
			if (selectedAppointment != null)
			{
				currentAppointment = selectedAppointment;
			}
			// Detaching the form from the double-clicked entry and restoring the create label
			// means any change of selection leaves edit mode.
			showAppointmentGrid.DataContext = null;
			addEditButton.Content = Main.Resources.I18n.CreateAppointment;
		}

		private void AddEditAppointmentCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{

			if (!String.IsNullOrEmpty(appID.Text))
			{
				// edit
				e.CanExecute = App.IsWritePermitted && lvAppointment.SelectedItems.Count > 0;
			}
			else
			{
				// add new
				e.CanExecute = App.IsWritePermitted && ((currentTechnician != null)
                    && appDesc.Text != null && appDesc.Text != "")
					&& appStartDate.SelectedDate > DateTime.Now;

			}
		}

		private void DeleteAppointmentCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			hasSelectedItem(e);
		}

		private void hasSelectedItem(CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = App.IsWritePermitted && lvAppointment.SelectedItems.Count > 0;
		}
		
		private void AddEditAppointmentCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (String.IsNullOrEmpty(appDesc.Text)) {
				MessageBox.Show(Main.Resources.I18n.GebenSieBeschreibungTerminEin, Main.Resources.I18n.MoreDataRequired,
			                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			// A non-null selection here means lvTechnician_SelectionChanged has already set
			// currentTechnician, which is read below.
			if (lvTechnicians.SelectedItem == null) {
				MessageBox.Show(Main.Resources.I18n.AppointmentCreationDataMissingTechnician,
				                Main.Resources.I18n.AppointmentCreationDataMissingTechnicianTitle,
			                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			
			CalendarEntries appointment = currentAppointment;
			bool isCreateNew = false;
			if (String.IsNullOrEmpty(appID.Text)) {
				appointment = new CalendarEntries();
				isCreateNew = true;
			}
			// beware - an invalid NiceTimeConverter.String2Time may cause an invalid (e.g., default) DateTime object

			try {
				// Start and end take the same chosen day with their own typed times; for example,
				// a selected day at 00:00 with "14:30" gives that day at 14:30:00.
				appointment.StartDate = appStartDate.SelectedDate.AddTime(NiceTimeConverter.String2Time(appStartTime.Text));
				appointment.EndDate = appStartDate.SelectedDate.AddTime(NiceTimeConverter.String2Time(appEndTime.Text));
			}
			catch (ArgumentException){
				MessageBox.Show(Main.Resources.I18n.InvalidTimeEntered,Main.Resources.I18n.InvalidTimeEnteredTitle,
				                MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			
			appointment.Name = appDesc.Text;
			appointment.Notes = notes.Text;
			appointment.TechnicianID = currentTechnician.ID;
			// Needs currentFolder to have been set through FolderSelected.
			appointment.FolderID = currentFolder.ID;
			lvAppointment.ItemsSource = appointments;

			if (isCreateNew)
			{
				this.Cursor = Cursors.Wait;
				Controller.Controller.CreateCalendarEntry(appointment);
				// Only a new entry triggers a reload; an edited entry is already the object shown
				// in the list.
				this.updateAppointmentsList();
			}
			else
			{
				this.Cursor = Cursors.Wait;
				Controller.Controller.UpdateCalendarEntry(currentAppointment);
			}
			showAppointmentGrid.DataContext = null;
			addEditButton.Content = Main.Resources.I18n.CreateAppointment;
			this.Cursor = Cursors.Arrow;
		}

		private void DeleteAppointmentCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.Cursor = Cursors.Wait;
			foreach (CalendarEntries appointment in lvAppointment.SelectedItems) {
				this.Cursor = Cursors.Wait;
				Controller.Controller.DeleteCalendarEntry(appointment);
				this.Cursor = Cursors.Arrow;
			}
			// Reloads future entries only; the technician list is left as it is.
			appointments = Controller.Controller.GetFutureCalendarEntriesByFolderId(currentFolder.ID);
			lvAppointment.ItemsSource = appointments;
			this.Cursor = Cursors.Arrow;
		}

		private void lvAppointment_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (currentAppointment != null)
			{
				showAppointmentGrid.DataContext = currentAppointment;
				addEditButton.Content = Main.Resources.I18n.SaveChanges;
			}
		}

		public void FolderSelected(object sender, RoutedEventArgs e)
		{
			
			FolderControl folderControl = sender as FolderControl;
			if (folderControl != null) {
				currentFolder = folderControl.CurrentFolder;
			}
			// Deferred to ApplicationIdle so the reload runs after pending UI work. If sender is
			// not a FolderControl, the previous folder is reloaded.
			this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new FolderChange(this.updateAppointmentsList));
		}
		
		private void updateAppointmentsList()
		{
			if (currentFolder == null) {
				return;
			}
			lvTechnicians.ItemsSource = Controller.Controller.GetRecommendedTechniciansForFolder(currentFolder.ID);
			appointments = Controller.Controller.GetFutureCalendarEntriesByFolderId(currentFolder.ID);
			lvAppointment.ItemsSource = appointments;
			if (lvTechnicians.Items.Count > 0)
			{
				// Selecting the first technician raises lvTechnician_SelectionChanged, so
				// currentTechnician is ready for creating an entry.
				lvTechnicians.SelectedIndex = 0;
				tbNoTechniciansAvailable.Visibility = Visibility.Collapsed;
			}
			else
			{
				tbNoTechniciansAvailable.Visibility = Visibility.Visible;
				tbNoTechniciansAvailable.Text = Main.Resources.I18n.NoTechniciansAvailable;
			}

		}
		
		private void lvTechnician_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// This is null when the selection is cleared, which disables the add path of the
			// command.
			currentTechnician = (People)lvTechnicians.SelectedItem;
		}

		/// <summary>
		/// Dragging a technician onto a property or address in the folder tree assigns it there
		/// (FolderControl.tvFolders_Drop).
		/// </summary>
		private void lvTechnicians_MouseMove(object sender, MouseEventArgs e)
		{
			if (App.IsWritePermitted && e.LeftButton == MouseButtonState.Pressed && currentTechnician != null)
			{
				// A drop target must ask for the same "DragDropItemsControl" format to get the
				// People object.
				DragDrop.DoDragDrop(lvTechnicians, new DataObject("DragDropItemsControl", currentTechnician), DragDropEffects.Move);
			}
		}

		private void AddEditCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = App.IsWritePermitted;
		}
	}
}
