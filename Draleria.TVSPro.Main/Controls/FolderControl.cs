/*
 * Shows folders as a three-level tree of customers, properties and addresses, and lets the user
 * filter, select, add, edit and delete them and drop a person onto a folder. LoadData stores every
 * folder in App.AllFolders and builds the tree. Children are filled in right away for only the
 * first 18 customers; PopulateSubFolderWorker, queued at idle from the constructor, fills in the
 * rest. An item's level is worked out from its depth, and that level chooses its style, dialog
 * mode and the commands it allows. The AddReceiver, AddReader and FolderSelected routed events
 * bubble up so that hosting elements can react.
 */
namespace Draleria.TVSPro.Main.Controls {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Linq;
    using System.Windows.Input;
    using Draleria.TVSPro.DTO;
    using System.Globalization;
    using System.Diagnostics;
    using System.Windows.Threading;
    using Draleria.TVSPro.Controller;
    using Draleria.TVSPro.Main.Resources;
    
    
    /// <summary>
    /// Interaction logic for FolderControl.xaml
    /// </summary>
    public partial class FolderControl : UserControl {
        
        /// <summary>
        /// AddReceiver_Executed only raises AddReceiverEvent, so the receiver itself is added by
        /// whichever element higher in the tree handles that event.
        /// </summary>
        public static readonly RoutedCommand AddReceiverCommand = new RoutedCommand("AddReceiver", typeof(FolderControl));
        
        public static readonly RoutedCommand AddReaderCommand = new RoutedCommand("AddReader", typeof(FolderControl));

        /// <summary>
        /// Handlers attached here are run for the bubbling AddReceiverEvent raised by
        /// AddReceiver_Executed, whether they sit on this control or on an ancestor.
        /// </summary>
        public event RoutedEventHandler AddReceiverExecuted {
            add {
                this.AddHandler(FolderControl.AddReceiverEvent, value);
            }
            remove {
                this.RemoveHandler(FolderControl.AddReceiverEvent, value);
            }
        }
        
        /// <summary>
        /// Handlers attached here are run for the bubbling AddReaderEvent raised by
        /// AddReader_Executed.
        /// </summary>
        public event RoutedEventHandler AddReaderExecuted {
            add {
                this.AddHandler(FolderControl.AddReaderEvent, value);
            }
            remove {
                this.RemoveHandler(FolderControl.AddReaderEvent, value);
            }
        }

        /// <summary>
        /// Bubble routing lets any ancestor of the control handle these events without holding a
        /// reference to it.
        /// </summary>
        public static readonly RoutedEvent AddReceiverEvent = EventManager.RegisterRoutedEvent( "AddReceiver", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( FolderControl ) );
        public static readonly RoutedEvent AddReaderEvent = EventManager.RegisterRoutedEvent( "AddReader", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( FolderControl ) );

        /// <summary>
        /// Its handler passes a null parent to _AddFolder, so the new folder is always a top-level
        /// customer.
        /// </summary>
        public static readonly RoutedCommand AddRootFolderCommand = new RoutedCommand("AddRootFolder", typeof(FolderControl));
        
        private void SetKeyBindings() {
        }
        
        /// <summary>
        /// Its handler adds a property under a customer or an address under a property;
        /// AddSubFolder_CanExecute turns it off when an address is selected.
        /// </summary>
        public static readonly RoutedCommand AddSubFolderCommand = new RoutedCommand("AddSubFolder", typeof(FolderControl));
        
        /// <summary>
        /// Bound to the Delete key; DeleteFolder_CanExecute allows it only for a folder that has no
        /// receivers and no subfolders.
        /// </summary>
        public static readonly RoutedCommand DeleteFolderCommand = new RoutedCommand("DeleteFolder", typeof(FolderControl), new InputGestureCollection(new List<KeyGesture>() { new KeyGesture(Key.Delete) }));
        
        public static readonly RoutedCommand EditFolderCommand = new RoutedCommand("EditFolder", typeof(FolderControl));

        /// <summary>
        /// Raised when an item is selected and again after an edit is saved, so listeners can show
        /// the folder's current data.
        /// </summary>
        public static readonly RoutedEvent FolderSelectedEvent = EventManager.RegisterRoutedEvent("FolderSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FolderControl));

        /// <summary>
        /// getLevel counts TreeViewItem ancestors and casts that count to this enum, so the values
        /// must stay equal to tree depths 0, 1 and 2.
        /// </summary>
        public enum Level {
            Customer = 0,
            Property = 1,
            Address = 2
        }

        public event RoutedEventHandler FolderSelected {
            add {
                this.AddHandler(FolderControl.FolderSelectedEvent, value);
            }
            remove {
                this.RemoveHandler(FolderControl.FolderSelectedEvent, value);
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or when the selected item's header is not a
        /// Folders.
        /// </summary>
        public Folders CurrentFolder {
            get {
                TreeViewItem selectedItem = this.tvFolders.SelectedItem as TreeViewItem;
                if (selectedItem == null) {
                    return null;
                }
                return selectedItem.Header as Folders;
            }
        }
        
        /// <summary>
        /// InitializeComponent must come first, because tvFolders and fltFolders are created by it;
        /// the filter control then calls back into FilterCallback and FilterWorker.
        /// </summary>
        public FolderControl() {
            this.InitializeComponent();
            this.PopulateSubFoldersInBackground();
            this.fltFolders.FilterCallback = new Predicate<object>(this.FilterCallback);
            this.fltFolders.FilterWorker = new FilterText.FilterDelegate(this.FilterWorker);
            this.SetKeyBindings();
        }
        
        private void PopulateSubFoldersInBackground() {
            // Clearing ItemsSource puts the tree into direct mode, in which the Items.Add and
            // Items.Clear calls made elsewhere are allowed.
            this.tvFolders.ItemsSource = null;
            // BeginInvoke returns at once; the worker runs later on the UI thread, which it must,
            // because it creates TreeViewItems.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new SubFolderDelegate(PopulateSubFolderWorker));
        }
        
        private delegate void SubFolderDelegate();
        
        private void PopulateSubFolderWorker() {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // This only walks the top-level items and fills in those left empty by the
            // 18-customer limit in AddTreeviewItems. Each one gets its children from App.AllFolders, so
            // LoadData must have set App.AllFolders before this runs.
            foreach (TreeViewItem item in tvFolders.Items) {
                // A customer that has no subfolders also has no children here, so it is queried
                // again and simply gets nothing added.
                if (item.Items.Count == 0) {
                    Folders folder = item.Header as Folders;
                    if (folder != null) {
                        // get subfolders
                        IEnumerable<Folders> rows = App.AllFolders.Where(f => folder.ID == f.ParentID);
                        // Level.Property is not Customer, so AddTreeviewItems goes on with no
                        // limit and also adds each property's addresses.
                        AddTreeviewItems(rows, item.Items, Level.Property);
                    }
                }
            }
            App.log.InfoFormat("Properties in treeview loaded in {0} milliseconds", sw.ElapsedMilliseconds);
        }
        
        /// <summary>
        /// Called by the filter control when its text changes. The filter is applied again to the
        /// whole tree, then the selected item is scrolled back into view because filtering may have
        /// moved it.
        /// </summary>
        private void FilterWorker() {
            SetFilter(tvFolders.Items);
            BringSelectedTreeViewItemIntoView();
        }

        private void BringSelectedTreeViewItemIntoView() {
            TreeViewItem selectedTreeViewItem = tvFolders.SelectedItem as TreeViewItem;
            if (selectedTreeViewItem != null) {
                selectedTreeViewItem.BringIntoView();
            }
        }
        
        /// <summary>
        /// The predicate is removed when the filter is empty, so every item shows. With no filter
        /// text the method recurses into every level to clear the filters. Otherwise it goes only
        /// into expanded items, and folderExpanded applies the filter to the others when they are
        /// opened.
        /// </summary>
        private void SetFilter(ItemCollection items) {
            items.Filter = fltFolders.ElementFilter.IsEmpty ? null : new Predicate<object>(FilterCallback);
            foreach (TreeViewItem item in items) {
                if (string.IsNullOrEmpty(fltFolders.ElementFilter.FilterText) || item.IsExpanded) {
                    SetFilter(item.Items);
                }
            }
        }

        /// <summary>
        /// An item passes when its own Tag matches or when any descendant passes, checked
        /// recursively. For example, if an address's tag matches, its property and its customer
        /// also return true and stay visible. Anything that is not a TreeViewItem returns false.
        /// </summary>
        private bool FilterCallback(object item) {
            bool matched = false;
            TreeViewItem treeViewItem = item as TreeViewItem;
            if (treeViewItem != null) {
                matched = fltFolders.ElementFilter.Matches(treeViewItem.Tag.ToString());
                if (!matched) {
                    foreach (object subItem in treeViewItem.Items) {
                        if (FilterCallback(subItem)) {
                            matched = true;
                            break;
                        }
                    }
                }
            }
            return matched;
        }

        /// <summary>
        /// A small area around the point where the left button went down, with the system's minimum
        /// drag distances as its size. For example, with distances of 4 and 4 and a press at (100,
        /// 50), the area is (98, 48, 4, 4). MouseUp resets it to Empty.
        /// </summary>
        private Rect dragDropRect = Rect.Empty;
        private void tvFolders_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                Point mousePos = e.GetPosition(this);
                dragDropRect = new Rect(
                    mousePos.X - SystemParameters.MinimumHorizontalDragDistance / 2,
                    mousePos.Y - SystemParameters.MinimumVerticalDragDistance / 2,
                    SystemParameters.MinimumHorizontalDragDistance,
                    SystemParameters.MinimumVerticalDragDistance);
            }
        }

        private void tvFolders_DragEnter(object sender, DragEventArgs e) {
        }

        private void tvFolders_MouseMove(object sender, MouseEventArgs e) {
            Point mousePos = e.GetPosition(this);
            if (dragDropRect != Rect.Empty) {
                bool isInRectangle = dragDropRect.Contains(mousePos);
            }
        }

        /// <summary>
        /// A drop is allowed only on a folder that has a ParentID, that is a property or an address
        /// and never a customer. The data must be in the "DragDropItemsControl" format and hold a
        /// person who is not already among the folder's people. In every other case Effects stays
        /// None.
        /// </summary>
        private void tvFolders_DragOver(object sender, DragEventArgs e) {
            e.Effects = DragDropEffects.None; // default: don't allow dop
            TreeViewItem tvitem = ItemUnderDragCursor();
            if (tvitem != null) {
                Folders folder = tvitem.Header as Folders;
                if (folder != null) {
                    if (folder.ParentID != null) {
                        e.Data.GetFormats();
                        if (e.Data.GetDataPresent("DragDropItemsControl")) {
                            People p = e.Data.GetData("DragDropItemsControl") as People;
                            bool pIsAlreadyMemberOfFolder = false;
                            // The tree's folders were loaded without their people, which a
                            // disposed context cannot load later, so they are read afresh.
                            foreach (People localP in Controller.FindFolderById(folder.ID).People) {
                                if (p == localP) {
                                    pIsAlreadyMemberOfFolder = true;
                                }
                            }
                            // Move is reported only for a person not yet in the folder, so a
                            // second drop of the same person is refused before Drop can run.
                            e.Effects = pIsAlreadyMemberOfFolder ? DragDropEffects.None : DragDropEffects.Move;
                        }
                    }
                }
            }
        }

        private void tvFolders_Drop(object sender, DragEventArgs e) {
            // A drop only arrives where tvFolders_DragOver allowed it: a property or address under
            // the cursor and a People dragged from the technician list.
            Folders folder = ItemUnderDragCursor().Header as Folders;
            People p = e.Data.GetData("DragDropItemsControl") as People;
            // The assignment is stored through the controller; the tree's items and headers are
            // left unchanged.
            Controller.AddTechnicianToFolder(folder.ID, p.ID);
        }

        /// <summary>
        /// Without this reset, the area from an earlier press would still be set during moves made
        /// with no button held.
        /// </summary>
        private void tvFolders_MouseUp(object sender, MouseButtonEventArgs e) {
            dragDropRect = Rect.Empty;
        }

        /// <summary>
        /// The search starts from the top-level customers and goes down through expanded items
        /// only.
        /// </summary>
        private TreeViewItem ItemUnderDragCursor() {
            return ItemUnderDragCursor(tvFolders.Items);
        }

        /// <summary>
        /// Children are checked before their parent, so the deepest item under the cursor wins. A
        /// parent's descendant bounds include its expanded children, so checking the parent first
        /// would hide them. Only the children of expanded items are shown, so only those are
        /// checked: PointFromScreen throws for an item under a collapsed node.
        /// </summary>
        private TreeViewItem ItemUnderDragCursor(ItemCollection itemIn) {
            foreach (TreeViewItem item in itemIn) {
                TreeViewItem returnItem = item.IsExpanded ? ItemUnderDragCursor(item.Items) : null;
                if (returnItem != null) {
                    return returnItem;
                }

                if (IsMouseOverItem(item)) {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null until the generator reports that its containers are generated; after that
        /// it returns the container at the given index in the top-level list.
        /// </summary>
        private TreeViewItem GetListViewItem(int index) {
            if (tvFolders.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) {
                return null;
            }
            return tvFolders.ItemContainerGenerator.ContainerFromIndex(index) as TreeViewItem;
        }

        /// <summary>
        /// The descendant bounds are in the target's own coordinates, so the mouse position has to
        /// be taken relative to the same target for Contains to compare like with like.
        /// </summary>
        private bool IsMouseOverItem(Visual target) {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = Helper.MouseUtilities.GetMousePosition(target);
            return bounds.Contains(mousePos);
        }

        /// <summary>
        /// Searches depth first for the folder ID, selects the match and expands each ancestor as
        /// the recursion returns. Only items already in the tree are searched, so nothing is found
        /// under a customer whose children have not been filled in yet.
        /// </summary>
        public void NavigateToFolder(int id) {
            this.MakeItemVisible(id, this.tvFolders.Items);
        }

        private bool MakeItemVisible(int id, ItemCollection items) {
            if (items == null || items.Count == 0) {
                return false;
            }
            foreach (object item in items) {
                TreeViewItem tvItem = item as TreeViewItem;
                if (tvItem != null) {
                    // A hard cast: any item whose header is not a Folders throws here instead of
                    // being skipped.
                    Folders folder = (Folders) tvItem.Header;
                    if (folder.ID == id) {
                        tvItem.IsSelected = true;
                        return true;
                    }
                    bool result = MakeItemVisible(id, tvItem.Items);
                    if (result) {
                        tvItem.IsExpanded = true;
                        return true;
                    }
                }
            }
            return false;
        }
        
        private void tvFolder_DoubleClick(object sender, MouseButtonEventArgs e) {
            TreeViewItem tvItem = tvFolders.SelectedItem as TreeViewItem;
            if (tvItem != null) {
                // The editor opens only for an item that was collapsed or has no children; a
                // double-click on an expanded item with children does nothing here.
                if (tvItem.IsExpanded == false || tvItem.Items.Count <= 0) {
                    tvItem.IsExpanded = true;
                    // Like the edit command, the editor opens only with write permission.
                    if (App.IsWritePermitted) {
                        this.EditCurrentFolder();
                    }
                }
            }
        }

        /// 
        /// Command Handlers
        /// 

        #region Command Handlers
        public void DeleteFolder_Executed(object sender, RoutedEventArgs e) {
            this.Delete_Folder();
        }
        
        public void DeleteFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // The && order matters: the controller calls run only after CurrentFolder has been
            // found non-null, because they read CurrentFolder.ID.
            e.CanExecute = App.IsWritePermitted && CurrentFolder != null && Controller.GetReceiverByFolderId( CurrentFolder.ID ).Count == 0 && !Controller.HasSubFolders( CurrentFolder.ID );
        }
        
        public void Delete_Folder() {
            string message = I18n.ConfirmDeletionOfProperty;
            
            // A null selection gives Level.Customer from getLevel; the property message set above
            // is the starting value.
            switch (getLevel(this.tvFolders.SelectedItem as TreeViewItem)) {
                case Level.Customer:
                    message = I18n.ConfirmDeletionOfCustomer;
                    break;
                case Level.Property:
                    message = I18n.ConfirmDeletionOfProperty;
                    break;
                case Level.Address:
                    message = I18n.ConfirmDeletionOfAddress;
                    break;
            }
            // No is the default button, so pressing Enter on the dialog does not delete.
            if (MessageBoxResult.Yes == MessageBox.Show(
                                            message,
                                            I18n.ConfirmDeletion,
                                            MessageBoxButton.YesNo,
                                            MessageBoxImage.Question,
                                            MessageBoxResult.No)) {
                Controller.DeleteFolder(this.CurrentFolder.ID);
                // The whole tree is built again from the controller, so the new items start
                // collapsed and unselected.
                this.LoadData();
            }
        }
        
        public void AddReceiver_Executed(object sender, RoutedEventArgs e) {
            this.RaiseEvent( new RoutedEventArgs( AddReceiverEvent ) );
        }
        
        private void AddReceiver_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Only a selection is needed here; unlike the edit and delete commands, write
            // permission is not checked.
            e.CanExecute = this.CurrentFolder != null;
        }
        
        public void AddReader_Executed(object sender, RoutedEventArgs e) {
            this.RaiseEvent( new RoutedEventArgs( AddReaderEvent ) );
        }
        
        private void AddReader_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = this.CurrentFolder != null;
        }
        
        #endregion


        /// 
        /// Helper methods
        ///

        #region Helper methods

        public void LoadData() {
            // App.AllFolders must be set before AddTreeviewItems runs, because that method finds
            // every child folder in it by ParentID. The top-level rows come from GetTopFolders
            // instead.
            App.AllFolders = Controller.GetAllFolders();
            this.Cursor = Cursors.Wait;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Clear works only because the constructor set ItemsSource to null.
            this.tvFolders.Items.Clear();
            System.Collections.ObjectModel.ObservableCollection<Folders> rows = Controller.GetTopFolders();
            AddTreeviewItems(rows, this.tvFolders.Items, Level.Customer);
            App.log.InfoFormat("Customers in treeview populated in {0} ms", sw.ElapsedMilliseconds);
            this.Cursor = Cursors.Arrow;
        }
        
        /// <summary>
        /// Adds one item per folder and recurses for its children with the next level. i++ is
        /// evaluated on every pass, but the limit applies only at Customer level. For example, with
        /// 20 customers, indexes 0 to 17 get their properties and addresses now, while indexes 18
        /// and 19 are added empty.
        /// </summary>
        private void AddTreeviewItems(IEnumerable<Folders> rows, IList items, Level level) {
            int i = 0;
            foreach (Folders folder in rows) {
                TreeViewItem tvitem = CreateTreeViewItemFromFolder(folder, level);

                items.Add(tvitem);
                // Only the first 18 customers are populated here, so the others start empty.
                // Properties always get their addresses populated, whatever their count.
                // PopulateSubFolderWorker fills in the rest later when the tree is idle.
                if (i++ < 18 || !Level.Customer.Equals(level)) {
                    IEnumerable<Folders> subRows = App.AllFolders.Where(f => folder.ID == f.ParentID); // get subrows
                    // The child level is the parent's value plus one, so Customer rows get
                    // Property children and Property rows get Address children.
                    AddTreeviewItems(subRows, tvitem.Items, (Level)(1 + (int) level));
                }
            }
        }
        
        /// <summary>
        /// The Folders object itself becomes the Header, and CurrentFolder, NavigateToFolder and
        /// the dialogs read it back from there. FindResource throws if the "tvics" template or the
        /// chosen style is missing.
        /// </summary>
        private TreeViewItem CreateTreeViewItemFromFolder(Folders folder, Level level) {
            TreeViewItem tvItem = new TreeViewItem() {
                Header = folder
            };

            // These handlers are attached to every item: on expand the current filter is applied
            // to the children, and on select FolderSelectedEvent is raised.
            tvItem.Expanded += new RoutedEventHandler(folderExpanded);
            tvItem.Selected += new RoutedEventHandler(folderSelected);

            // The Tag holds the lower-cased name and folder info, which the filter searches. Name
            // and FolderInfo must not be null.
            tvItem.Tag = getItemTag(folder);
            tvItem.Style = getItemStyle(level);
            tvItem.Template = this.FindResource("tvics") as ControlTemplate;

            return tvItem;
        }

        string getItemTag(Folders folder) {
            // For example, Name "Main St" and FolderInfo "Block A" give the tag "main st block a".
            return folder.Name.ToLower(CultureInfo.CurrentCulture) + " " + folder.FolderInfo.ToLower(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The customer style depends on whether the current language is "de-DE". Any level outside
        /// the three named values falls through to the address style.
        /// </summary>
        Style getItemStyle(Level level) {
            string styleKey = "";
            switch (level) {
                case Level.Customer:
                    if (App.GetCurrentLanguage() == "de-DE") {
                        styleKey = "TreeviewItemKundeDe";
                    }
                    else {
                        styleKey = "TreeviewItemKunde";
                    }
                    break;
                case Level.Property:
                    styleKey = "TreeviewItemObjekt";
                    break;
                case Level.Address:
                default:
                    styleKey = "TreeviewItemAdresse";
                    break;
            }
            return this.FindResource(styleKey) as Style;
        }
        
        /// <summary>
        /// Selected bubbles, so each ancestor item would also get it when a child is selected.
        /// Setting Handled stops those ancestor handlers, so the button text and the FolderSelected
        /// event come only from the item actually selected.
        /// </summary>
        private void folderSelected(object sender, RoutedEventArgs e) {
            TreeViewItem tvItem = sender as TreeViewItem;
            if (tvItem != null) {
                Level level = getLevel(tvItem);

                // A selected customer offers a new property; a property or address offers a new
                // address.
                btnNewProperty.Text = Level.Customer.Equals(level)
                                                ? I18n.newObject
                                                : I18n.newAddress;
                
                e.Handled = true;
                this.RaiseEvent(new RoutedEventArgs(FolderSelectedEvent));
            }
        }
        
        private void folderExpanded(object sender, RoutedEventArgs e) {
            TreeViewItem tvItem = sender as TreeViewItem;
            if (tvItem != null) {
                // SetFilter skips collapsed items while filter text is set, so the current filter
                // is applied to the children here when the item is opened.
                tvItem.Items.Filter = fltFolders.ElementFilter.IsEmpty ? null : new Predicate<object>(FilterCallback);
            }
        }
        
        /// <summary>
        /// Counts how many parents of exact type TreeViewItem lie above the item. For example, an
        /// address under a property under a customer gives 2 (Address), because the customer's
        /// parent is the TreeView. A null item counts as Customer, which lets _AddFolder treat a
        /// root add as a customer.
        /// </summary>
        private static Level getLevel(TreeViewItem item) {
            if (item == null) {
                return Level.Customer;
            }
            int level = 0;
            for (TreeViewItem i = item; i.Parent != null && typeof(TreeViewItem) == i.Parent.GetType(); i = i.Parent as TreeViewItem) {
                level++;
            }
            return (Level) level;
        }

        #endregion

        /// 
        /// more command handling
        /// 

        #region more command handler
        
        public void AddRootFolder_Executed(object sender, RoutedEventArgs e) {
            this._AddFolder(null, tvFolders.Items);
        }
        
        public void AddSubFolder_Executed(object sender, RoutedEventArgs e) {
            TreeViewItem selectedItem = tvFolders.SelectedItem as TreeViewItem;
            // Reads selectedItem.Items without a null check; AddSubFolder_CanExecute lets the
            // command run only when an item is selected.
            this._AddFolder(selectedItem, selectedItem.Items);
        }

        /// <summary>
        /// The new folder's level is one below the parent's, and a top-level add stays a customer.
        /// For example, a property parent (level 1) gives a new address. An address parent returns
        /// with nothing done, because the tree has no level below Address.
        /// </summary>
        private void _AddFolder(TreeViewItem parentItem, ItemCollection siblings) {
            Level level = getLevel(parentItem);
            if (parentItem != null) {
                switch (level) {
                    case Level.Customer:
                        level = Level.Property;
                        break;
                    case Level.Property:
                        level = Level.Address;
                        break;
                    case Level.Address:
                        return;
                }
            }
            Folders parent = parentItem != null ? parentItem.Header as Folders : null;
            // The siblings' lower-cased names are given to the dialog as forbidden names, so a
            // duplicate among siblings can be refused. Every item in siblings must be a
            // TreeViewItem with a Folders header.
            string[] siblingNames = siblings.Cast<object>().Select((object item) => {
                return ((Folders) ((TreeViewItem) item).Header).Name.ToLower(CultureInfo.CurrentCulture);
            }).ToArray();
            
            // A blank folder with IsUseKey false and empty Addresses is passed to the dialog; the
            // one the dialog returns in dlg.Folder is the one saved.
            Folders newFolder = new Folders() { IsUseKey = false };
            newFolder.Addresses = new Addresses();
            DlgFolder dlg = new DlgFolder(newFolder, ((parent != null) ? parent.Name : null), level, true);
            dlg.ForbiddenItems = siblingNames;
            dlg.ShowDialog();
            if ((dlg.DialogResult.HasValue && dlg.DialogResult.Value)) {
                Folders folder = dlg.Folder;
                folder.Name = folder.Name.Trim();
                // An address takes the device key and IsUseKey setting from its property and
                // records the property in ObjektID, which ContextMenu_Opened reads to tell
                // addresses from properties. Customers and properties get their own key instead.
                if (level == Level.Address) {
                    folder.DeviceKey = parent.DeviceKey;
                    folder.IsUseKey = parent.IsUseKey;
                    folder.ObjektID = parent.ID;
                }
                else {
                    folder.CreateDevideKeyIfEmpty();
                }

                if (parent != null) {
                    folder.ParentID = parent.ID;
                }
                // The tags are set after CreateFolder and use folder.ID as it stands after that
                // call.
                Controller.CreateFolder(folder);
                Controller.SetTagsForFolder(dlg.tbTags.Text, folder.ID);
                // The new item is added to the existing tree, so the tree is not loaded again.
                this.AddNewFolderToTreeviewAndFocus(parentItem, siblings, level, folder);
            }
        }

        /// <summary>
        /// The parent is expanded so the new child can be seen. Only a new customer takes focus
        /// itself; for a child, focus goes to the parent.
        /// </summary>
        private void AddNewFolderToTreeviewAndFocus(TreeViewItem parentItem, ItemCollection siblings, Level level, Folders folder) {
            // add to treeview
            TreeViewItem newItem = CreateTreeViewItemFromFolder(folder, level);
            siblings.Add(newItem);

            if (parentItem != null) {
                parentItem.IsExpanded = true;
                parentItem.Focus();
            }

            if (level == Level.Customer) {
                newItem.Focus();
            }

            newItem.BringIntoView();
        }

        public void AddSubFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Turned off for addresses, since _AddFolder would create nothing under them.
            e.CanExecute = App.IsWritePermitted && (tvFolders.SelectedItem != null && getLevel(tvFolders.SelectedItem as TreeViewItem) != Level.Address);
        }
        
        public void EditFolder_Executed(object sender, RoutedEventArgs e) {
            this.EditCurrentFolder();
        }
        
        /// <summary>
        /// The folder is read again from the controller by ID rather than taken from the header.
        /// The sibling list contains the edited item itself, so its own current name is among the
        /// names given to the dialog.
        /// </summary>
        private void EditCurrentFolder() {
            this.Cursor = Cursors.Wait;
            TreeViewItem selectedItem = (TreeViewItem) tvFolders.SelectedItem;
            if (selectedItem == null) {
                return;
            }
            
            ItemCollection siblings = GetTreeViewItemSiblings(selectedItem);
            var currentFolder = selectedItem.Header as Folders;
            if (currentFolder == null) {
                return;
            }
            
            Folders selectedFolder = Controller.FindFolderById(currentFolder.ID);
            if (selectedFolder.Addresses == null) {
                selectedFolder.Addresses = new Addresses();
            }
            Folders parentFolder = GetParentFolder(selectedItem);
            Level level = getLevel(selectedItem);
            string[] siblingNames = siblings.Cast<object>().Select((object item) => {
                return ((Folders) ((TreeViewItem) item).Header).Name.ToLower(CultureInfo.CurrentCulture);
            }).ToArray();
            
            DlgFolder dlg = new DlgFolder(selectedFolder, (parentFolder == null) ? null : parentFolder.Name, level, false);
            dlg.ForbiddenItems = siblingNames;
            dlg.ShowDialog();
            if (dlg.DialogResult.HasValue && dlg.DialogResult.Value) {
                selectedFolder.Name = selectedFolder.Name.Trim();
                // Once the update is saved, the folder is read again and becomes the header, so
                // the tree shows what was actually stored.
                Controller.UpdateFolder(ref selectedFolder);
                Controller.SetTagsForFolder(dlg.tbTags.Text, selectedFolder.ID);
                selectedFolder = Controller.FindFolderById(selectedFolder.ID);
                selectedItem.Header = selectedFolder;
                selectedItem.BringIntoView();
                // The Tag is set as in CreateTreeViewItemFromFolder, so the filter sees the new
                // name and folder info.
                selectedItem.Tag = getItemTag(selectedFolder);
                // Raised again so listeners show the saved data, even though the selection has not
                // changed.
                this.RaiseEvent(new RoutedEventArgs(FolderSelectedEvent));
            }
            this.Cursor = Cursors.Arrow;
        }
        
        /// <summary>
        /// Siblings of a top-level item are the tree's own items; for any other item they are its
        /// parent item's children. currentItem.Parent must not be null.
        /// </summary>
        private ItemCollection GetTreeViewItemSiblings(TreeViewItem currentItem) {
            ItemCollection siblings = null;
            if (typeof(TreeView) == currentItem.Parent.GetType()) {
                siblings = tvFolders.Items;
            }
            else {
                TreeViewItem parentItem = currentItem.Parent as TreeViewItem;
                if (parentItem != null) {
                    siblings = parentItem.Items;
                }
            }
            return siblings;
        }
        
        /// <summary>
        /// Returns null for a top-level customer, whose parent is the TreeView and not a
        /// TreeViewItem.
        /// </summary>
        private Folders GetParentFolder(TreeViewItem currentItem) {
            Folders parentFolder = null;
            if (typeof(TreeViewItem) == currentItem.Parent.GetType()) {
                TreeViewItem parentItem = (TreeViewItem) currentItem.Parent;
                if (parentItem != null) {
                    parentFolder = parentItem.Header as Folders;
                }
            }
            return parentFolder;
        }
        
        public void EditFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = App.IsWritePermitted && this.tvFolders.SelectedItem != null;
        }
        
        #endregion
        
        /// <summary>
        /// The menu is set up from the selected folder's position. A customer (no ParentID) offers
        /// "add property" and hides add receiver. A property (no ObjektID) offers "add address". An
        /// address hides the sub-item entry. With no selection the menu keeps the state it had last
        /// time.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e) {
            if (CurrentFolder == null) {
                return;
            }
            mnuUnterObjekt.Visibility = Visibility.Visible;
            mnuAddReceiver.Visibility = Visibility.Visible;
            
            if (CurrentFolder.ParentID == null) {
                mnuUnterObjekt.Header = I18n.V2AddProperty;
                mnuAddReceiver.Visibility = Visibility.Collapsed;
            }
            else {
                if (CurrentFolder.ObjektID == null) {
                    mnuUnterObjekt.Header = I18n.V2AddAddress;
                }
                else {
                    mnuUnterObjekt.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
