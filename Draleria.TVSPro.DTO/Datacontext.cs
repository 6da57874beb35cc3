#pragma warning disable 1591

namespace Draleria.TVSPro.DTO
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// A table entity; with no Name on the attribute, the table name is taken from the class name.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class Folders : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared argument object with an empty property name, reused by every PropertyChanging
		/// raise, because no property name is passed on that event.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID;

        private System.Nullable<int> _ParentID;
		
		private string _Name;

        private string _Name2;
		
		private System.Nullable<System.DateTime> _CreatedAt;
		
		private System.Nullable<System.DateTime> _TimeStamp;
		
		private System.Nullable<int> _AddressID;
		
		private string _Comment;
		
		private System.Nullable<bool> _IsUseKey;
		
		private string _DeviceKey;
		
		private string _FolderInfo;

		private System.Nullable<int> _ObjektID;

        /// <summary>
        /// Collection sides of one-to-many links, each wired in the constructor to attach and
        /// detach callbacks.
        /// </summary>
        private EntitySet<CalendarEntries> _CalendarEntries;
		
		private EntitySet<Folders> _Folders1;

		private EntitySet<FoldersTaggings> _FoldersTaggings;

		private EntitySet<People> _People;

		private EntitySet<Receivers> _Receivers;

		private EntitySet<TechniciansFolders> _TechniciansFolders;

        /// <summary>
        /// Many-to-one references; each EntityRef tracks whether it has been loaded or assigned,
        /// and the foreign-key setters check that flag.
        /// </summary>
        private EntityRef<Addresses> _Addresses;
		
		private EntityRef<Folders> _Parent;
			
		/// <summary>
		/// Acts only when DeviceKey is null; an empty string is kept as it is. A new key is 16 hex
		/// characters, which fills the NChar(16) column exactly.
		/// </summary>
		public void CreateDevideKeyIfEmpty()
		{
			if (DeviceKey == null)
				DeviceKey = CreateRandomAnlagenschluessel();
		}

		/// <summary>
		/// Eight bytes from the cryptographic random generator, hex-encoded to 16 characters.
		/// </summary>
		private string CreateRandomAnlagenschluessel()
		{
			var rnd = global::System.Security.Cryptography.RandomNumberGenerator.Create();
			var data = new byte[8];
			rnd.GetBytes(data);
			return HexEncode(data);
		}

		/// <summary>
		/// Each byte becomes two uppercase hex digits, for example {0x0A, 0xFF} gives "0AFF"; an
		/// empty array gives an empty string.
		/// </summary>
		private string HexEncode(byte[] bytes)
		{
			string hex = string.Empty;
			for (int i = 0; i < bytes.Length; i++)
				hex += bytes[i].ToString("X2");
			return hex;
		}

        /// <summary>
        /// Returns ObjektID when it has a value and ID otherwise. For example, ID 5 with ObjektID
        /// null gives 5, and ID 5 with ObjektID 12 gives 12.
        /// </summary>
        public int FolderIdForTransmitters
        {
            get
            {
                if ( !ObjektID.HasValue )
                    return ID;

                return ObjektID.GetValueOrDefault();
            }
        }

		#region FolderInfo Methods

		/// <summary>
		/// Rebuilds FolderInfo from scratch: an optional address line first, then one line per
		/// person in People order, joined with newlines and cut to the 255-character column size.
		/// </summary>
		public void UpdateFolderInfo()
		{
	        var lines = new global::System.Collections.Generic.List<string>();

	        if (Addresses != null) {
	            // Empty parts are dropped before the " · " join. Zip code and city are joined with
	            // a space first, so that element is never empty and is always kept. Example:
	            // DigiCode "12A", Adresse1 "Main St 1", ZipCode "1000", City "Town" gives "Code
	            // 12A · Main St 1 · 1000 Town".
	            lines.Add(String.Join(" · ", GetNonEmptyElements(new string[] {
	                FormatDigicode(Addresses.DigiCode), 
	                Addresses.Adresse1, 
	                Addresses.ZipCode+" "+Addresses.City})
	            ));
	        }
	        
			// Enumerating People loads the collection if it was deferred. A null entry is skipped,
			// but a person with no name or phones still adds an empty line.
			foreach (var person in People) {
			    if (person == null) continue;

                lines.Add(String.Join(" · ", GetNonEmptyElements(new string[] {
                    person.FullName, 
                    person.Phone1, 
                    person.MobilePhone1})
                ));
            }

		    string folderInfo = String.Join("\n", lines.ToArray());
			// The cut is at character 255 and ignores line breaks, so the last line can end
			// partway through.
			FolderInfo = (folderInfo.Length > 255) ? folderInfo.Substring(0, 255) : folderInfo;
		}
	
		/// <summary>
		/// Returns "Code 1234" for "1234". Null or empty input gives an empty string, which
		/// GetNonEmptyElements then drops.
		/// </summary>
		private string FormatDigicode(string code)
		{
			if (String.IsNullOrEmpty(code))
				return String.Empty;
			
            return String.Format("Code {0}", code);
		}

		/// <summary>
		/// Keeps input order and removes null and empty entries; an input with nothing set gives an
		/// empty array, which String.Join turns into an empty string.
		/// </summary>
		private static string[] GetNonEmptyElements(string[] strings)
		{
            var nonEmpty = new System.Collections.Generic.List<string>();

			foreach (var str in strings)
				if (!String.IsNullOrEmpty(str))
				    nonEmpty.Add(str);
	
			return nonEmpty.ToArray();
		}
		
		#endregion
		
		/// <summary>
		/// Wiring the callbacks here means adding a child to any of these collections sets the
		/// child's reference back to this folder.
		/// </summary>
		public Folders()
		{
			this._CalendarEntries = new EntitySet<CalendarEntries>(new Action<CalendarEntries>(this.attach_CalendarEntries), new Action<CalendarEntries>(this.detach_CalendarEntries));
			this._Folders1 = new EntitySet<Folders>(new Action<Folders>(this.attach_Folders1), new Action<Folders>(this.detach_Folders1));
			this._FoldersTaggings = new EntitySet<FoldersTaggings>(new Action<FoldersTaggings>(this.attach_FoldersTaggings), new Action<FoldersTaggings>(this.detach_FoldersTaggings));
			this._People = new EntitySet<People>(new Action<People>(this.attach_People), new Action<People>(this.detach_People));
			this._Receivers = new EntitySet<Receivers>(new Action<Receivers>(this.attach_Receivers), new Action<Receivers>(this.detach_Receivers));
			this._TechniciansFolders = new EntitySet<TechniciansFolders>(new Action<TechniciansFolders>(this.attach_TechniciansFolders), new Action<TechniciansFolders>(this.detach_TechniciansFolders));
			this._Addresses = default(EntityRef<Addresses>);
			this._Parent = default(EntityRef<Folders>);
		}
		
		/// <summary>
		/// Identity key filled by the database; AutoSync.OnInsert reads the new value back into _ID
		/// after an insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// The equality check keeps a same-value write from raising events or marking the
				// entity changed.
				if ((this._ID != value))
				{
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ParentID", DbType="Int")]
		public System.Nullable<int> ParentID
		{
			get
			{
				return this._ParentID;
			}
			set
			{
                if ((this._ParentID != value))
                {
                    // Once Parent is loaded or assigned, the raw key can't be changed on its own
                    // and this throws; change Parent instead, which updates _ParentID itself.
                    if (this._Parent.HasLoadedOrAssignedValue)
                    {
                        throw new global::System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ParentID = value;
                    this.SendPropertyChanged("ParentID");
                }
			}
		}
		
		/// <summary>
		/// Not nullable in the database, up to 100 characters; the setter does not check either
		/// limit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name2", DbType="NVarChar(255)")]
        public string Name2
        {
            get
            {
                return this._Name2;
            }
            set
            {
                if ((this._Name2 != value))
                {
                    this.SendPropertyChanging();
                    this._Name2 = value;
                    this.SendPropertyChanged("Name2");
                }
            }
        }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreatedAt", DbType="DateTime")]
		public System.Nullable<System.DateTime> CreatedAt
		{
			get
			{
				return this._CreatedAt;
			}
			set
			{
				if ((this._CreatedAt != value))
				{
					this.SendPropertyChanging();
					this._CreatedAt = value;
					this.SendPropertyChanged("CreatedAt");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TimeStamp", DbType="DateTime")]
		public System.Nullable<System.DateTime> TimeStamp
		{
			get
			{
				return this._TimeStamp;
			}
			set
			{
				if ((this._TimeStamp != value))
				{
					this.SendPropertyChanging();
					this._TimeStamp = value;
					this.SendPropertyChanged("TimeStamp");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AddressID", DbType="Int")]
		public System.Nullable<int> AddressID
		{
			get
			{
				return this._AddressID;
			}
			set
			{
				if ((this._AddressID != value))
				{
					// Same rule as ParentID: after Addresses is loaded or assigned, set Addresses
					// and not AddressID.
					if (this._Addresses.HasLoadedOrAssignedValue)
					{
						throw new global::System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._AddressID = value;
					this.SendPropertyChanged("AddressID");
				}
			}
		}
		
		/// <summary>
		/// UpdateCheck.Never leaves this NText column out of the optimistic concurrency check on
		/// update.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Comment", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string Comment
		{
			get
			{
				return this._Comment;
			}
			set
			{
				if ((this._Comment != value))
				{
					this.SendPropertyChanging();
					this._Comment = value;
					this.SendPropertyChanged("Comment");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsUseKey", DbType="Bit")]
		public System.Nullable<bool> IsUseKey
		{
			get
			{
				return this._IsUseKey;
			}
			set
			{
				if ((this._IsUseKey != value))
				{
					this.SendPropertyChanging();
					this._IsUseKey = value;
					this.SendPropertyChanged("IsUseKey");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceKey", DbType="NChar(16)")]
		public string DeviceKey
		{
			get
			{
				return this._DeviceKey;
			}
			set
			{
				if ((this._DeviceKey != value))
				{
					this.SendPropertyChanging();
					this._DeviceKey = value;
					this.SendPropertyChanged("DeviceKey");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FolderInfo", DbType="NVarChar(255)")]
		public string FolderInfo
		{
			get
			{
				return this._FolderInfo;
			}
			set
			{
				if ((this._FolderInfo != value))
				{
					this.SendPropertyChanging();
					this._FolderInfo = value;
					this.SendPropertyChanged("FolderInfo");
				}
			}
		}

        /// <summary>
        /// No EntityRef backs this key, so unlike ParentID and AddressID its setter never throws.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ObjektID", DbType="Int")]
		public System.Nullable<int> ObjektID
		{
			get
			{
				return this._ObjektID;
			}
			set
			{
				if ((this._ObjektID != value))
				{
					this.SendPropertyChanging();
					this._ObjektID = value;
					this.SendPropertyChanged("ObjektID");
				}
			}
		}

        /// <summary>
        /// Holds the calendar entries whose FolderID equals this folder's ID.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Folders_CalendarEntries", Storage="_CalendarEntries", ThisKey="ID", OtherKey="FolderID")]
        public EntitySet<CalendarEntries> CalendarEntries
		{
			get
			{
                return this._CalendarEntries;
			}
			set
			{
                // Assign replaces the set's whole contents with the given entities.
                this._CalendarEntries.Assign(value);
			}
		}
		
		/// <summary>
		/// Child folders whose ParentID equals this ID; this is the other side of the
		/// Folders_Folders link used by Parent.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Folders_Folders", Storage="_Folders1", ThisKey="ID", OtherKey="ParentID")]
		public EntitySet<Folders> Folders1
		{
			get
			{
				return this._Folders1;
			}
			set
			{
				this._Folders1.Assign(value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Folders_FoldersTaggings", Storage="_FoldersTaggings", ThisKey="ID", OtherKey="FolderID")]
		public EntitySet<FoldersTaggings> FoldersTaggings
		{
			get
			{
				return this._FoldersTaggings;
			}
			set
			{
				this._FoldersTaggings.Assign(value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Folders_People", Storage="_People", ThisKey="ID", OtherKey="FolderID")]
		public EntitySet<People> People
		{
			get
			{
				return this._People;
			}
			set
			{
				this._People.Assign(value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Folders_Receivers", Storage="_Receivers", ThisKey="ID", OtherKey="FolderID")]
		public EntitySet<Receivers> Receivers
		{
			get
			{
				return this._Receivers;
			}
			set
			{
				this._Receivers.Assign(value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Folders_TechniciansFolders", Storage="_TechniciansFolders", ThisKey="ID", OtherKey="FolderID")]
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
		/// Setting this keeps Addresses.Folders and _AddressID in step with the new reference.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Addresses_Folders", Storage="_Addresses", ThisKey="AddressID", OtherKey="ID", IsForeignKey=true)]
		public Addresses Addresses
		{
			get
			{
				return this._Addresses.Entity;
			}
			set
			{
				Addresses previousValue = this._Addresses.Entity;
				// Also runs when the reference has not been loaded yet, even if the value looks
				// the same, so the first assignment always registers.
				if (((previousValue != value) 
							|| (this._Addresses.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove. Remove calls detach_Folders,
						// which sets Addresses to null; that call then sees a null-to-null change
						// on a loaded reference and does nothing, so there is no recursion.
						this._Addresses.Entity = null;
						previousValue.Folders.Remove(this);
					}
					this._Addresses.Entity = value;
					if ((value != null))
					{
						// Add calls attach_Folders, which assigns this same address again; that
						// inner call finds no change and returns at once.
						value.Folders.Add(this);
						// Writes the field directly and skips the AddressID setter, whose
						// loaded-reference check would throw here.
						this._AddressID = value.ID;
					}
					else
					{
						this._AddressID = default(Nullable<int>);
					}
					this.SendPropertyChanged("Addresses");
				}
			}
		}
		
		/// <summary>
		/// Mirrors Addresses: it keeps the old and new parent's Folders1 sets and _ParentID in
		/// step, with the same clear-first order that stops recursion.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Folders_Folders", Storage="_Parent", ThisKey="ParentID", OtherKey="ID", IsForeignKey=true)]
		public Folders Parent
		{
			get
			{
				return this._Parent.Entity;
			}
			set
			{
				Folders previousValue = this._Parent.Entity;
				if (((previousValue != value) 
							|| (this._Parent.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Parent.Entity = null;
						previousValue.Folders1.Remove(this);
					}
					this._Parent.Entity = value;
					if ((value != null))
					{
						value.Folders1.Add(this);
						this._ParentID = value.ID;
					}
					else
					{
						this._ParentID = default(Nullable<int>);
					}
					this.SendPropertyChanged("Parent");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised before each change so the context can keep the original values before they are
		/// overwritten.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new argument object is made for each call, because it carries the property name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#region Attachement handlers
		/// <summary>
		/// Called by the EntitySet when an entity is added. Assigning the back reference runs the
		/// child's own setter, which updates its foreign key.
		/// </summary>
		private void attach_CalendarEntries(CalendarEntries entity)
		{
			this.SendPropertyChanging();
			entity.Folders = this;
		}
		
		/// <summary>
		/// Called when an entity is removed; setting the reference to null clears the child's
		/// foreign key.
		/// </summary>
		private void detach_CalendarEntries(CalendarEntries entity)
		{
			this.SendPropertyChanging();
			entity.Folders = null;
		}
		
		/// <summary>
		/// Adding a folder to Folders1 makes this folder its Parent through the Parent setter.
		/// </summary>
		private void attach_Folders1(Folders entity)
		{
			this.SendPropertyChanging();
			entity.Parent = this;
		}
		
		private void detach_Folders1(Folders entity)
		{
			this.SendPropertyChanging();
			entity.Parent = null;
		}
		
		private void attach_FoldersTaggings(FoldersTaggings entity)
		{
			this.SendPropertyChanging();
			entity.Folders = this;
		}
		
		private void detach_FoldersTaggings(FoldersTaggings entity)
		{
			this.SendPropertyChanging();
			entity.Folders = null;
		}
		
		private void attach_People(People entity)
		{
			this.SendPropertyChanging();
			entity.Folders = this;
		}
		
		private void detach_People(People entity)
		{
			this.SendPropertyChanging();
			entity.Folders = null;
		}
		
		private void attach_Receivers(Receivers entity)
		{
			this.SendPropertyChanging();
			entity.Folders = this;
		}
		
		private void detach_Receivers(Receivers entity)
		{
			this.SendPropertyChanging();
			entity.Folders = null;
		}
		
		private void attach_TechniciansFolders(TechniciansFolders entity)
		{
			this.SendPropertyChanging();
			entity.Folders = this;
		}
		
		private void detach_TechniciansFolders(TechniciansFolders entity)
		{
			this.SendPropertyChanging();
			entity.Folders = null;
		}
		#endregion
	}
	
	/// <summary>
	/// The Name gives the database that this mapped context refers to.
	/// </summary>
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="TeletasterIRP")]
	public class Tvs : DataContext
	{
		
		/// <summary>
		/// One attribute-based mapping source is shared by every Tvs made with the first two
		/// constructors, so the mapping is read from the attributes only once.
		/// </summary>
		private static MappingSource mappingSource = new AttributeMappingSource();
		
		public Tvs(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		public Tvs(IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// These overloads take a caller-supplied mapping source; the parameter hides the static
		/// field.
		/// </summary>
		public Tvs(string connection, MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public Tvs(IDbConnection connection, MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// Each table property returns the context's Table&lt;T&gt;, which is the starting point
		/// for queries, inserts and deletes of that entity type.
		/// </summary>
		public Table<Addresses> Addresses
		{
			get
			{
				return this.GetTable<Addresses>();
			}
		}

        public Table<CalendarEntries> CalendarEntries
        {
            get
            {
                return this.GetTable<CalendarEntries>();
            }
        }

        public Table<Folders> Folders
        {
            get
            {
                return this.GetTable<Folders>();
            }
        }

        public Table<People> People
		{
			get
			{
				return this.GetTable<People>();
			}
		}
		
		public Table<Receivers> Receivers
		{
			get
			{
				return this.GetTable<Receivers>();
			}
		}
		
		public Table<ReceiversTransmitters> ReceiversTransmitters
		{
			get
			{
				return this.GetTable<ReceiversTransmitters>();
			}
		}
		
		public Table<SchemaInfo> SchemaInfo
		{
			get
			{
				return this.GetTable<SchemaInfo>();
			}
		}

        public Table<Settings> Settings
        {
            get
            {
                return this.GetTable<Settings>();
            }
        }

        public Table<Tags> Tags
        {
            get
            {
                return this.GetTable<Tags>();
            }
        }

        public Table<FoldersTaggings> FoldersTaggings
        {
            get
            {
                return this.GetTable<FoldersTaggings>();
            }
        }

        public Table<TechniciansFolders> TechniciansFolders
        {
            get
            {
                return this.GetTable<TechniciansFolders>();
            }
        }

        public Table<TechniciansTaggings> TechniciansTaggings
        {
            get
            {
                return this.GetTable<TechniciansTaggings>();
            }
        }

        public Table<Transmitters> Transmitters
		{
			get
			{
				return this.GetTable<Transmitters>();
			}
		}
	}
	
	/// <summary>
	/// Address entity; its Folders and People sets are the one-side of links keyed by AddressID.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class Addresses : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID;
		
		private string _Adresse1;
		
		private string _Adresse2;
		
		private string _ZipCode;
		
		private string _City;
		
		private string _Country;
		
		private System.Nullable<System.DateTime> _CreatedAt;
		
		private System.Nullable<System.DateTime> _TimeStamp;

        private string _DigiCode;
		
		private EntitySet<Folders> _Folders;
		
		private EntitySet<People> _People;
		
		/// <summary>
		/// The callbacks make adding a folder or person here set that entity's Addresses reference.
		/// </summary>
		public Addresses()
		{
			this._Folders = new EntitySet<Folders>(new Action<Folders>(this.attach_Folders), new Action<Folders>(this.detach_Folders));
			this._People = new EntitySet<People>(new Action<People>(this.attach_People), new Action<People>(this.detach_People));
		}
		
		/// <summary>
		/// Identity key, read back after an insert in the same way as Folders.ID.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				if ((this._ID != value))
				{
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Adresse1", DbType="NVarChar(100)")]
		public string Adresse1
		{
			get
			{
				return this._Adresse1;
			}
			set
			{
				if ((this._Adresse1 != value))
				{
					this.SendPropertyChanging();
					this._Adresse1 = value;
					this.SendPropertyChanged("Adresse1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Adresse2", DbType="NVarChar(100)")]
		public string Adresse2
		{
			get
			{
				return this._Adresse2;
			}
			set
			{
				if ((this._Adresse2 != value))
				{
					this.SendPropertyChanging();
					this._Adresse2 = value;
					this.SendPropertyChanged("Adresse2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ZipCode", DbType="NVarChar(20)")]
		public string ZipCode
		{
			get
			{
				return this._ZipCode;
			}
			set
			{
				if ((this._ZipCode != value))
				{
					this.SendPropertyChanging();
					this._ZipCode = value;
					this.SendPropertyChanged("ZipCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_City", DbType="NVarChar(100)")]
		public string City
		{
			get
			{
				return this._City;
			}
			set
			{
				if ((this._City != value))
				{
					this.SendPropertyChanging();
					this._City = value;
					this.SendPropertyChanged("City");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Country", DbType="NVarChar(40)")]
		public string Country
		{
			get
			{
				return this._Country;
			}
			set
			{
				if ((this._Country != value))
				{
					this.SendPropertyChanging();
					this._Country = value;
					this.SendPropertyChanged("Country");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreatedAt", DbType="DateTime")]
		public System.Nullable<System.DateTime> CreatedAt
		{
			get
			{
				return this._CreatedAt;
			}
			set
			{
				if ((this._CreatedAt != value))
				{
					this.SendPropertyChanging();
					this._CreatedAt = value;
					this.SendPropertyChanged("CreatedAt");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TimeStamp", DbType="DateTime")]
		public System.Nullable<System.DateTime> TimeStamp
		{
			get
			{
				return this._TimeStamp;
			}
			set
			{
				if ((this._TimeStamp != value))
				{
					this.SendPropertyChanging();
					this._TimeStamp = value;
					this.SendPropertyChanged("TimeStamp");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DigiCode", DbType="NVarChar(20)")]
		public string DigiCode
		{
			get
			{
				return this._DigiCode;
			}
			set
			{
				if ((this._DigiCode != value))
				{
					this.SendPropertyChanging();
					this._DigiCode = value;
					this.SendPropertyChanged("DigiCode");
				}
			}
		}
		
		/// <summary>
		/// Folders whose AddressID equals this ID; Folders.Addresses adds to and removes from this
		/// set.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Addresses_Folders", Storage="_Folders", ThisKey="ID", OtherKey="AddressID")]
		public EntitySet<Folders> Folders
		{
			get
			{
				return this._Folders;
			}
			set
			{
				this._Folders.Assign(value);
			}
		}
		
		/// <summary>
		/// People whose AddressID equals this ID.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Addresses_People", Storage="_People", ThisKey="ID", OtherKey="AddressID")]
		public EntitySet<People> People
		{
			get
			{
				return this._People;
			}
			set
			{
				this._People.Assign(value);
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		#region Attachement handlers
		/// <summary>
		/// Sets the folder's Addresses, which copies this ID into the folder's AddressID.
		/// </summary>
		private void attach_Folders(Folders entity)
		{
			this.SendPropertyChanging();
			entity.Addresses = this;
		}
		
		private void detach_Folders(Folders entity)
		{
			this.SendPropertyChanging();
			entity.Addresses = null;
		}
		
		private void attach_People(People entity)
		{
			this.SendPropertyChanging();
			entity.Addresses = this;
		}
		
		private void detach_People(People entity)
		{
			this.SendPropertyChanging();
			entity.Addresses = null;
		}
		#endregion

		/// <summary>
		/// True when at least one of Adresse1, ZipCode or City is non-empty; Adresse2, Country and
		/// DigiCode are not checked. Example: only City "Town" set gives true, and all three null
		/// or empty gives false.
		/// </summary>
		public bool IsAnyAddressFieldSet
		{
			get
			{
				return !(String.IsNullOrEmpty(Adresse1) && String.IsNullOrEmpty(ZipCode) && String.IsNullOrEmpty(City));
			}
		}

		/// <summary>
		/// Needs Adresse1 plus at least one of ZipCode or City. Example: Adresse1 "Main St 1" with
		/// only City set gives true; a missing Adresse1 gives false whatever the other two hold.
		/// </summary>
		public bool BothAddressAndZipOrCitySet
		{
			get
			{
				return !(String.IsNullOrEmpty(Adresse1) || (String.IsNullOrEmpty(ZipCode) && String.IsNullOrEmpty(City)));
			}
		}
	}
}
#pragma warning restore 1591
