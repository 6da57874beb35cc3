/*
 * LINQ to SQL entity for one person row, with change notification for both the change tracker and
 * data binding. Scalar column setters do nothing when the value is unchanged. Otherwise they raise
 * PropertyChanging with an empty property name, store the field, then raise PropertyChanged with
 * the property's name. Four child collections are EntitySets whose attach/detach callbacks set or
 * clear each child's People reference. Addresses and Folders are EntityRefs whose setters keep the
 * parent's People set and the matching foreign key field in step. Computed flags such as FullName
 * raise nothing on their own, and NotifyChanges re-announces four of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Draleria.TVSPro.DTO
{
    [Table]
    public class People : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared args instance with an empty property name is used for every PropertyChanging,
        /// so that event never says which property is about to change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// These fields are named as Storage in the Column and Association attributes, so LINQ to
        /// SQL can write them directly when it materializes rows, without running the setters or
        /// their events.
        /// </summary>
        private int _ID;
        private int? _FolderID;
        private string _Name;
        private string _FirstName;
        private string _Email2;
        private string _Phone1;
        private string _Phone2;
        private string _MobilePhone1;
        private string _MobilePhone2;
        private string _Fax;
        private string _InstantMessenger;
        private int? _AddressID;
        private DateTime? _CreatedAt;
        private DateTime? _TimeStamp;
        private string _Email1;
        private string _Comment;
        /// <summary>
        /// The EntitySets hold child rows whose TechnicianID equals this ID. The EntityRefs hold
        /// the parent Addresses and Folders rows for AddressID and FolderID.
        /// </summary>
        private EntitySet<CalendarEntries> _CalendarEntries;
        private EntitySet<TechniciansFolders> _TechniciansFolders;
        private EntitySet<TechniciansTaggings> _TechniciansTaggings;
        private EntitySet<Transmitters> _Transmitters;
        private EntityRef<Addresses> _Addresses;
        private EntityRef<Folders> _Folders;

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        public People()
        {
            // Passing attach/detach callbacks means adding a child to one of these sets points
            // that child's People at this object, and removing the child clears its People.
            this._CalendarEntries = new EntitySet<CalendarEntries>(new Action<CalendarEntries>(this.attach_CalendarEntries), new Action<CalendarEntries>(this.detach_CalendarEntries));
            this._TechniciansFolders = new EntitySet<TechniciansFolders>(new Action<TechniciansFolders>(this.attach_TechniciansFolders), new Action<TechniciansFolders>(this.detach_TechniciansFolders));
            this._TechniciansTaggings = new EntitySet<TechniciansTaggings>(new Action<TechniciansTaggings>(this.attach_TechniciansTaggings), new Action<TechniciansTaggings>(this.detach_TechniciansTaggings));
            this._Transmitters = new EntitySet<Transmitters>(new Action<Transmitters>(this.attach_Transmitters), new Action<Transmitters>(this.detach_Transmitters));
            // A default EntityRef starts with HasLoadedOrAssignedValue false, so the FolderID and
            // AddressID setters do not throw until a parent is loaded or assigned.
            this._Addresses = default(EntityRef<Addresses>);
            this._Folders = default(EntityRef<Folders>);
        }

        public string FullName
        {
            get
            {
                // With FirstName "Ann" and Name "Lee" the result is "Ann Lee". With FirstName null
                // or "", only Name is returned, which is null if Name was never set.
                if (!String.IsNullOrEmpty(FirstName))
                {
                    return string.Format("{0} {1}", FirstName, Name);
                }
                else
                {
                    return Name;
                }
            }
        }

        /// <summary>
        /// This is a read only member do not set directly
        /// </summary>
        public bool AnyPhoneSet
        {
            get
            {
                // True when Phone1 or MobilePhone1 is non-empty. Phone2, MobilePhone2 and Fax are
                // ignored, so a person with only Phone2 set gives false.
                return !String.IsNullOrEmpty(this.Phone1) ||
                    !String.IsNullOrEmpty(this.MobilePhone1);
            }
        }

        /// <summary>
        /// This is a read only member do not set directly
        /// </summary>
        public bool AllPhonesSet
        {
            get
            {
                // Both Phone1 and MobilePhone1 must be non-empty. For example, Phone1 "123" with
                // MobilePhone1 "" gives false.
                return !String.IsNullOrEmpty(this.Phone1) &&
                       !String.IsNullOrEmpty(this.MobilePhone1);
            }
        }

        /// <summary>
        /// This is a read only member do not set directly
        /// </summary>
        public bool IsAnyAddressFieldSet
        {
            get
            {
                // Reading Addresses can load the parent row on demand, and any exception thrown
                // here is reported as false instead of being passed on.
                try
                {
                    // With no address the result is false. Otherwise the result is taken from the
                    // address's own IsAnyAddressFieldSet.
                    return this.Addresses != null && this.Addresses.IsAnyAddressFieldSet;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// This is a read only member do not set directly
        /// </summary>
        public bool IsAdress2Set
        {
            get
            {
                try
                {
                    // True only when an address exists and its Adresse2 is non-empty. Any
                    // exception gives false, as above.
                    return this.Addresses != null && !String.IsNullOrEmpty(this.Addresses.Adresse2);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The four flags have no setters, and the setters of the values they read never raise
        /// events for them, so this is the only place their PropertyChanged is raised. FullName is
        /// not announced here.
        /// </summary>
        public void NotifyChanges()
        {
            // We dont care what so ever which values are changed
            // This is because binding notification only say which property changed
            // and we dont want to check it out explicitly
            SendPropertyChanging();

            SendPropertyChanged("AnyPhoneSet");
            SendPropertyChanged("AllPhonesSet");
            SendPropertyChanged("IsAnyAddressFieldSet");
            SendPropertyChanged("IsAdress2Set");
        }

        /// <summary>
        /// Identity primary key assigned by the database. AutoSync.OnInsert makes LINQ to SQL read
        /// the generated value back into _ID after an insert.
        /// </summary>
        [Column(Storage = "_ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                // Comparing before writing means setting the current value again raises no events.
                if (this._ID != value)
                {
                    // PropertyChanging fires before the field is written, so listeners can still
                    // see the old value. PropertyChanged fires after the write, so they can see
                    // the new one.
                    this.SendPropertyChanging();
                    this._ID = value;
                    this.SendPropertyChanged("ID");
                }
            }
        }

        /// <summary>
        /// Nullable foreign key to Folders. Null means the person belongs to no folder.
        /// </summary>
        [Column(Storage = "_FolderID", DbType = "Int")]
        public int? FolderID
        {
            get
            {
                return this._FolderID;
            }
            set
            {
                if (this._FolderID != value)
                {
                    // Once the Folders reference has been loaded or assigned, FolderID can no
                    // longer be set directly, and this throws. Assign Folders instead, which
                    // rewrites _FolderID itself. Setting the current value does not throw, because
                    // the check sits inside the inequality test.
                    if (this._Folders.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._FolderID = value;
                    this.SendPropertyChanged("FolderID");
                }
            }
        }

        /// <summary>
        /// Mapped as NOT NULL in the database, but nothing here stops a null being assigned in
        /// memory.
        /// </summary>
        [Column(Storage = "_Name", DbType = "NVarChar(100) NOT NULL", CanBeNull = false)]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                // String != compares contents, so an equal string held in a different instance
                // raises no events. Null and "" count as different values.
                if (this._Name != value)
                {
                    this.SendPropertyChanging();
                    this._Name = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        [Column(Storage = "_FirstName", DbType = "NVarChar(100)")]
        public string FirstName
        {
            get
            {
                return this._FirstName;
            }
            set
            {
                if (this._FirstName != value)
                {
                    this.SendPropertyChanging();
                    this._FirstName = value;
                    this.SendPropertyChanged("FirstName");
                }
            }
        }

        [Column(Storage = "_Email2", DbType = "NVarChar(255)")]
        public string Email2
        {
            get
            {
                return this._Email2;
            }
            set
            {
                if (this._Email2 != value)
                {
                    this.SendPropertyChanging();
                    this._Email2 = value;
                    this.SendPropertyChanged("Email2");
                }
            }
        }

        [Column(Storage = "_Phone1", DbType = "NVarChar(100)")]
        public string Phone1
        {
            get
            {
                return this._Phone1;
            }
            set
            {
                if (this._Phone1 != value)
                {
                    this.SendPropertyChanging();
                    this._Phone1 = value;
                    this.SendPropertyChanged("Phone1");
                }
            }
        }

        [Column(Storage = "_Phone2", DbType = "NVarChar(100)")]
        public string Phone2
        {
            get
            {
                return this._Phone2;
            }
            set
            {
                if (this._Phone2 != value)
                {
                    this.SendPropertyChanging();
                    this._Phone2 = value;
                    this.SendPropertyChanged("Phone2");
                }
            }
        }

        [Column(Storage = "_MobilePhone1", DbType = "NVarChar(100)")]
        public string MobilePhone1
        {
            get
            {
                return this._MobilePhone1;
            }
            set
            {
                if (this._MobilePhone1 != value)
                {
                    this.SendPropertyChanging();
                    this._MobilePhone1 = value;
                    this.SendPropertyChanged("MobilePhone1");
                }
            }
        }

        [Column(Storage = "_MobilePhone2", DbType = "NVarChar(100)")]
        public string MobilePhone2
        {
            get
            {
                return this._MobilePhone2;
            }
            set
            {
                if (this._MobilePhone2 != value)
                {
                    this.SendPropertyChanging();
                    this._MobilePhone2 = value;
                    this.SendPropertyChanged("MobilePhone2");
                }
            }
        }

        [Column(Storage = "_Fax", DbType = "NVarChar(100)")]
        public string Fax
        {
            get
            {
                return this._Fax;
            }
            set
            {
                if (this._Fax != value)
                {
                    this.SendPropertyChanging();
                    this._Fax = value;
                    this.SendPropertyChanged("Fax");
                }
            }
        }

        [Column(Storage = "_InstantMessenger", DbType = "NVarChar(100)")]
        public string InstantMessenger
        {
            get
            {
                return this._InstantMessenger;
            }
            set
            {
                if (this._InstantMessenger != value)
                {
                    this.SendPropertyChanging();
                    this._InstantMessenger = value;
                    this.SendPropertyChanged("InstantMessenger");
                }
            }
        }

        /// <summary>
        /// Nullable foreign key to Addresses. Null means the person has no address row.
        /// </summary>
        [Column(Storage = "_AddressID", DbType = "Int")]
        public int? AddressID
        {
            get
            {
                return this._AddressID;
            }
            set
            {
                if (this._AddressID != value)
                {
                    // Same rule as FolderID: once Addresses is loaded or assigned, change the
                    // reference instead, which rewrites _AddressID.
                    if (this._Addresses.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._AddressID = value;
                    this.SendPropertyChanged("AddressID");
                }
            }
        }

        [Column(Storage = "_CreatedAt", DbType = "DateTime")]
        public DateTime? CreatedAt
        {
            get
            {
                return this._CreatedAt;
            }
            set
            {
                if (this._CreatedAt != value)
                {
                    this.SendPropertyChanging();
                    this._CreatedAt = value;
                    this.SendPropertyChanged("CreatedAt");
                }
            }
        }

        /// <summary>
        /// An ordinary nullable DateTime column. It is not marked as a version column, so it plays
        /// no part in concurrency checks.
        /// </summary>
        [Column(Storage = "_TimeStamp", DbType = "DateTime")]
        public DateTime? TimeStamp
        {
            get
            {
                return this._TimeStamp;
            }
            set
            {
                if (this._TimeStamp != value)
                {
                    this.SendPropertyChanging();
                    this._TimeStamp = value;
                    this.SendPropertyChanged("TimeStamp");
                }
            }
        }

        [Column(Storage = "_Email1", DbType = "NVarChar(255)")]
        public string Email1
        {
            get
            {
                return this._Email1;
            }
            set
            {
                if (this._Email1 != value)
                {
                    this.SendPropertyChanging();
                    this._Email1 = value;
                    this.SendPropertyChanged("Email1");
                }
            }
        }

        /// <summary>
        /// UpdateCheck.Never leaves Comment out of the original-value comparison that LINQ to SQL
        /// adds to UPDATE and DELETE statements.
        /// </summary>
        [Column(Storage = "_Comment", DbType = "NText", UpdateCheck = UpdateCheck.Never)]
        public string Comment
        {
            get
            {
                return this._Comment;
            }
            set
            {
                if (this._Comment != value)
                {
                    this.SendPropertyChanging();
                    this._Comment = value;
                    this.SendPropertyChanged("Comment");
                }
            }
        }

        /// <summary>
        /// Children of this association are CalendarEntries rows whose TechnicianID equals this
        /// person's ID.
        /// </summary>
        [Association(Name = "People_CalendarEntries", Storage = "_CalendarEntries", ThisKey = "ID", OtherKey = "TechnicianID")]
        public EntitySet<CalendarEntries> CalendarEntries
        {
            get
            {
                return this._CalendarEntries;
            }
            set
            {
                // Assign replaces the contents rather than the set instance, so the attach/detach
                // callbacks given in the constructor stay in effect.
                this._CalendarEntries.Assign(value);
            }
        }

        /// <summary>
        /// TechniciansFolders rows whose TechnicianID equals this ID. The setter replaces contents
        /// the same way as CalendarEntries.
        /// </summary>
        [Association(Name = "People_TechniciansFolders", Storage = "_TechniciansFolders", ThisKey = "ID", OtherKey = "TechnicianID")]
        public EntitySet<TechniciansFolders> TechniciansFolders
        {
            get
            {
                return this._TechniciansFolders;
            }
            set
            {
                this._TechniciansFolders.Assign(value);
            }
        }

        /// <summary>
        /// TechniciansTaggings rows whose TechnicianID equals this ID. The setter replaces contents
        /// the same way as CalendarEntries.
        /// </summary>
        [Association(Name = "People_TechniciansTaggings", Storage = "_TechniciansTaggings", ThisKey = "ID", OtherKey = "TechnicianID")]
        public EntitySet<TechniciansTaggings> TechniciansTaggings
        {
            get
            {
                return this._TechniciansTaggings;
            }
            set
            {
                this._TechniciansTaggings.Assign(value);
            }
        }

        /// <summary>
        /// Transmitters rows whose TechnicianID equals this ID. The setter replaces contents the
        /// same way as CalendarEntries.
        /// </summary>
        [Association(Name = "People_Transmitters", Storage = "_Transmitters", ThisKey = "ID", OtherKey = "TechnicianID")]
        public EntitySet<Transmitters> Transmitters
        {
            get
            {
                return this._Transmitters;
            }
            set
            {
                this._Transmitters.Assign(value);
            }
        }

        /// <summary>
        /// Parent address, matched on AddressID equal to Addresses.ID. This side holds the foreign
        /// key.
        /// </summary>
        [Association(Name = "Addresses_People", Storage = "_Addresses", ThisKey = "AddressID", OtherKey = "ID", IsForeignKey = true)]
        public Addresses Addresses
        {
            get
            {
                return this._Addresses.Entity;
            }
            set
            {
                Addresses previousValue = this._Addresses.Entity;
                // The second condition lets the first assignment through even when it equals the
                // current, unassigned value, such as null. The reference is then marked as
                // assigned and _AddressID is made to agree.
                if (previousValue != value || !this._Addresses.HasLoadedOrAssignedValue)
                {
                    this.SendPropertyChanging();
                    if (previousValue != null)
                    {
                        // Entity is cleared before Remove. If removing this person from the old
                        // parent's People set calls back into this setter with null, the setter
                        // finds nothing to change and returns instead of repeating the work.
                        this._Addresses.Entity = null;
                        previousValue.People.Remove(this);
                    }
                    this._Addresses.Entity = value;
                    if (value != null)
                    {
                        value.People.Add(this);
                        // The key is written to the field directly, because the AddressID setter
                        // would now throw with the reference assigned. No PropertyChanged is
                        // raised for AddressID.
                        this._AddressID = value.ID;
                    }
                    else
                    {
                        // Clearing the reference also clears the foreign key to null.
                        this._AddressID = default(int?);
                    }
                    this.SendPropertyChanged("Addresses");
                }
            }
        }

        /// <summary>
        /// Parent folder, matched on FolderID. The setter follows the same steps and ordering as
        /// Addresses.
        /// </summary>
        [Association(Name = "Folders_People", Storage = "_Folders", ThisKey = "FolderID", OtherKey = "ID", IsForeignKey = true)]
        public Folders Folders
        {
            get
            {
                return this._Folders.Entity;
            }
            set
            {
                Folders previousValue = this._Folders.Entity;
                if (previousValue != value || !this._Folders.HasLoadedOrAssignedValue)
                {
                    this.SendPropertyChanging();
                    if (previousValue != null)
                    {
                        // Cleared before Remove for the same reason as in the Addresses setter.
                        this._Folders.Entity = null;
                        previousValue.People.Remove(this);
                    }
                    this._Folders.Entity = value;
                    if (value != null)
                    {
                        value.People.Add(this);
                        // Written to the field directly because the FolderID setter would throw
                        // once Folders is assigned. No FolderID event is raised.
                        this._FolderID = value.ID;
                    }
                    else
                    {
                        // A null folder clears FolderID as well.
                        this._FolderID = default(int?);
                    }
                    this.SendPropertyChanged("Folders");
                }
            }
        }

        /// <summary>
        /// Called for column edits, association changes and child attach/detach. Every call passes
        /// the shared empty-name args.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Unlike the changing event, each call creates new args that carry the property's name.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Run by _CalendarEntries when an entry is added. It signals a pending change, then points
        /// the entry's People back at this person.
        /// </summary>
        private void attach_CalendarEntries(CalendarEntries entity)
        {
            this.SendPropertyChanging();
            entity.People = this;
        }

        /// <summary>
        /// Run when an entry is removed from the set. It clears the entry's People reference.
        /// </summary>
        private void detach_CalendarEntries(CalendarEntries entity)
        {
            this.SendPropertyChanging();
            entity.People = null;
        }

        /// <summary>
        /// Same attach/detach pattern as CalendarEntries, used here for TechniciansFolders.
        /// </summary>
        private void attach_TechniciansFolders(TechniciansFolders entity)
        {
            this.SendPropertyChanging();
            entity.People = this;
        }

        private void detach_TechniciansFolders(TechniciansFolders entity)
        {
            this.SendPropertyChanging();
            entity.People = null;
        }

        /// <summary>
        /// Same attach/detach pattern, used here for TechniciansTaggings.
        /// </summary>
        private void attach_TechniciansTaggings(TechniciansTaggings entity)
        {
            this.SendPropertyChanging();
            entity.People = this;
        }

        private void detach_TechniciansTaggings(TechniciansTaggings entity)
        {
            this.SendPropertyChanging();
            entity.People = null;
        }

        /// <summary>
        /// Same attach/detach pattern, used here for Transmitters.
        /// </summary>
        private void attach_Transmitters(Transmitters entity)
        {
            this.SendPropertyChanging();
            entity.People = this;
        }

        /// <summary>
        /// Removing a transmitter from the set clears its People reference.
        /// </summary>
        private void detach_Transmitters(Transmitters entity)
        {
            this.SendPropertyChanging();
            entity.People = null;
        }
    }
}
