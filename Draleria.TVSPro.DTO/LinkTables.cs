/*
 * LINQ to SQL entity classes for three many-to-many link tables, plus a type converter that shows
 * an enum value as text. Each link row has a composite primary key made of two int columns. Each
 * key column is paired with an EntityRef association. Assigning an association writes the matching
 * key field and keeps the parent's child collection in step: the row is removed from the old
 * parent's collection and added to the new one's. Once an association has been loaded or assigned,
 * setting the raw key throws, so links are then changed through the associations. Every change
 * raises PropertyChanging before the write and PropertyChanged after it, which LINQ to SQL change
 * tracking relies on.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Draleria.TVSPro.Lib;

namespace Draleria.TVSPro.DTO
{

	/// <summary>
	/// Links a technician (a People row) to a folder. The key is the pair TechnicianID and
	/// FolderID, and each row also carries two optional DateTime columns.
	/// </summary>
	[Table]
	public class TechniciansFolders : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// SendPropertyChanging never names a property, so one static args object with an empty
		/// name is shared by every instance and call.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		private int _TechnicianID;
		private int _FolderID;
		private System.Nullable<System.DateTime> _CreatedAt;
		private System.Nullable<System.DateTime> _TimeStamp;
		private EntityRef<Folders> _Folders;
		private EntityRef<People> _People;
		/// <summary>
		/// A default EntityRef is neither loaded nor assigned, so HasLoadedOrAssignedValue stays
		/// false until an association is set or loaded. Until then the key setters accept any
		/// value.
		/// </summary>
		public TechniciansFolders() { this._Folders = default(EntityRef<Folders>); this._People = default(EntityRef<People>); }
		[Column(Storage="_TechnicianID", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int TechnicianID
		{
			get { return this._TechnicianID; }
			set {
				if (_TechnicianID != value) {
					// Once People is loaded or assigned, the key may only change through the
					// People setter, so the key and the referenced entity cannot disagree.
					if (_People.HasLoadedOrAssignedValue) { throw new ForeignKeyReferenceAlreadyHasValueException(); }
					this.SendPropertyChanging();
					this._TechnicianID = value;
					this.SendPropertyChanged("TechnicianID");
				}
			}
		}
		[Column(Storage="_FolderID", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int FolderID { get { return this._FolderID; } set { if (_FolderID != value) { if (_Folders.HasLoadedOrAssignedValue) { throw new ForeignKeyReferenceAlreadyHasValueException(); } this.SendPropertyChanging(); this._FolderID = value; this.SendPropertyChanged("FolderID"); } } }
		
		[Column(Storage="_CreatedAt", DbType="DateTime")]
		public System.Nullable<System.DateTime> CreatedAt { get { return this._CreatedAt; } set { if ((this._CreatedAt != value)) { this.SendPropertyChanging(); this._CreatedAt = value; this.SendPropertyChanged("CreatedAt"); } } }
		
		[Column(Storage="_TimeStamp", DbType="DateTime")]
		public System.Nullable<System.DateTime> TimeStamp { get { return this._TimeStamp; } set { if ((this._TimeStamp != value)) { this.SendPropertyChanging(); this._TimeStamp = value; this.SendPropertyChanged("TimeStamp"); } } }
		
		[Association(Name="Folders_TechniciansFolders", Storage="_Folders", ThisKey="FolderID", OtherKey="ID", IsForeignKey=true)]
		public Folders Folders { get { return this._Folders.Entity; } set { Folders previousValue = this._Folders.Entity;
					// The second test lets the first assignment through even when the value
					// matches. On a new row, setting Folders = null enters here, marks the
					// reference assigned and leaves FolderID at 0.
					if (((previousValue != value) || (this._Folders.HasLoadedOrAssignedValue == false))) {
						this.SendPropertyChanging();
						if ((previousValue != null)) {
							// The reference is cleared before the parent's collection is changed.
							// If that removal calls back into this setter with null, it finds null
							// already stored and the reference marked assigned, so it does
							// nothing.
							this._Folders.Entity = null;
							previousValue.TechniciansFolders.Remove(this);
						}
						this._Folders.Entity = value;
						if ((value != null)) {
							value.TechniciansFolders.Add(this);
							// Writes the backing field directly, so the FolderID setter's throw
							// does not apply and only the "Folders" change is announced. Example:
							// assigning a folder whose ID is 7 sets FolderID to 7.
							this._FolderID = value.ID;
						}
						else {
							// Detaching leaves the key at 0, not at the old folder's ID.
							this._FolderID = default(int);
						}
						this.SendPropertyChanged("Folders");
					}} }
		
		/// <summary>
		/// DeleteOnNull makes LINQ to SQL delete this link row on submit when People is set to
		/// null, instead of saving a row with TechnicianID 0. Only this association in the file has
		/// it.
		/// </summary>
		[Association(Name="People_TechniciansFolders", Storage="_People", ThisKey="TechnicianID", OtherKey="ID", IsForeignKey=true, DeleteOnNull=true)]
		public People People { get { return this._People.Entity; } set { People previousValue = this._People.Entity;
					if (((previousValue != value) || (this._People.HasLoadedOrAssignedValue == false))) {
						this.SendPropertyChanging();
						if ((previousValue != null)) {
							this._People.Entity = null;
							previousValue.TechniciansFolders.Remove(this);
						}
						this._People.Entity = value;
						if ((value != null)) {
							value.TechniciansFolders.Add(this);
							this._TechnicianID = value.ID;
						}
						else {
							this._TechnicianID = default(int);
						}
						this.SendPropertyChanged("People");
					}} }
		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Called before every field write, so a tracker can record the original values before they
		/// change.
		/// </summary>
		protected virtual void SendPropertyChanging() { 
			if ((this.PropertyChanging != null)) { 
				this.PropertyChanging(this, emptyChangingEventArgs); 
			} 
		}
		/// <summary>
		/// A new args object is built for each call because the property name differs from call to
		/// call.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName) { 
			if ((this.PropertyChanged != null)) { 
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); 
			} 
		}
	}
	
	/// <summary>
	/// Links a technician to a tag through the composite key TagID and TechnicianID. Unlike
	/// TechniciansFolders, it has no date columns and no DeleteOnNull.
	/// </summary>
	[Table]
	public class TechniciansTaggings : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		private int _TagID;
		private int _TechnicianID;
		private EntityRef<Tags> _Tags;
		private EntityRef<People> _People;
		public TechniciansTaggings() { this._Tags = default(EntityRef<Tags>); this._People = default(EntityRef<People>); }
		
		[Column(Storage="_TagID", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int TagID { get { return this._TagID; }
			set {
				if (_TagID != value) {
					// Same guard as the other key setters: once Tags is loaded or assigned, TagID
					// changes only through the Tags setter.
					if (_Tags.HasLoadedOrAssignedValue) { throw new ForeignKeyReferenceAlreadyHasValueException();}
					this.SendPropertyChanging();
					this._TagID = value;
					this.SendPropertyChanged("TagID");
				}
			}
		}
		
		[Column(Storage="_TechnicianID", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int TechnicianID { get { return this._TechnicianID; }
			set {
				if (_TechnicianID != value) {
					if (_People.HasLoadedOrAssignedValue) { throw new ForeignKeyReferenceAlreadyHasValueException();}
					this.SendPropertyChanging();
					this._TechnicianID = value;
					this.SendPropertyChanged("TechnicianID");
				}
			}
		}
		
		[Association(Name="Tags_TechniciansTaggings", Storage="_Tags", ThisKey="TagID", OtherKey="ID", IsForeignKey=true)]
		public Tags Tags { get { return this._Tags.Entity; }
			set { Tags previousValue = this._Tags.Entity;
				// Passes when the tag differs, or on the first assignment of the reference, even
				// if that assignment is null.
				if (((previousValue != value) 
							|| (this._Tags.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						this._Tags.Entity = null;
						// The reference was cleared just above, so this row is no longer tied to
						// the old tag when it leaves that tag's TechniciansTaggings collection.
						previousValue.TechniciansTaggings.Remove(this);
					}
					this._Tags.Entity = value;
					if ((value != null)) {
						value.TechniciansTaggings.Add(this);
						this._TagID = value.ID;
					}
					else {
						this._TagID = default(int);
					}
					this.SendPropertyChanged("Tags");
				}
			}
		}
		
		/// <summary>
		/// Without DeleteOnNull, setting People to null only sets TechnicianID to 0. The row is not
		/// marked for deletion.
		/// </summary>
		[Association(Name="People_TechniciansTaggings", Storage="_People", ThisKey="TechnicianID", OtherKey="ID", IsForeignKey=true)]
		public People People { get { return this._People.Entity; }
			set { People previousValue = this._People.Entity;
				if (((previousValue != value) 
							|| (this._People.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						this._People.Entity = null;
						previousValue.TechniciansTaggings.Remove(this);
					}
					this._People.Entity = value;
					if ((value != null)) {
						value.TechniciansTaggings.Add(this);
						// Copies the person's ID at the moment of assignment. A person whose ID is
						// still 0 gives a key of 0 here.
						this._TechnicianID = value.ID;
					} else {
						this._TechnicianID = default(int);
					}
					this.SendPropertyChanged("People");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void SendPropertyChanging() {
			if ((this.PropertyChanging != null)) { 
				this.PropertyChanging(this, emptyChangingEventArgs); 
			} 
		}
		protected virtual void SendPropertyChanged(String propertyName) { 
			if ((this.PropertyChanged != null)) { 
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); 
			} 
		} 
	} 
	
	/// <summary>
	/// One row per folder–tag link, keyed on the pair of IDs.
	/// </summary>
	[Table]
	public class FoldersTaggings : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		private int _TagID;
		private int _FolderID;
		private EntityRef<Tags> _Tags;
		private EntityRef<Folders> _Folders;
		public FoldersTaggings() { this._Tags = default(EntityRef<Tags>); this._Folders = default(EntityRef<Folders>); }
		
		[Column(Storage="_TagID", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int TagID { get { return this._TagID; }
			set {
				if (_TagID != value) {
					// Raw TagID edits are refused once a Tags entity is attached, so the key
					// cannot point at a tag other than the one referenced.
					if (_Tags.HasLoadedOrAssignedValue) { throw new ForeignKeyReferenceAlreadyHasValueException();}
					this.SendPropertyChanging();
					this._TagID = value;
					this.SendPropertyChanged("TagID");
				}
			}
		}
		
		[Column(Storage="_FolderID", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int FolderID { get { return this._FolderID; }
			set {
				if (_FolderID != value) {
					if (_Folders.HasLoadedOrAssignedValue) { throw new ForeignKeyReferenceAlreadyHasValueException();}
					this.SendPropertyChanging();
					this._FolderID = value;
					this.SendPropertyChanged("FolderID");
				}
			}
		}
		
		[Association(Name="Tags_FoldersTaggings", Storage="_Tags", ThisKey="TagID", OtherKey="ID", IsForeignKey=true)]
		public Tags Tags { get { return this._Tags.Entity; }
			set { Tags previousValue = this._Tags.Entity;
				if (((previousValue != value) 
							|| (this._Tags.HasLoadedOrAssignedValue == false))) {
					// As in the other association setters, the changing event fires before either
					// side's collection is touched.
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						this._Tags.Entity = null;
						previousValue.FoldersTaggings.Remove(this);
					}
					this._Tags.Entity = value;
					if ((value != null)) {
						value.FoldersTaggings.Add(this);
						this._TagID = value.ID;
					}
					else {
						this._TagID = default(int);
					}
					this.SendPropertyChanged("Tags");
				}
			}
		}
		
		[Association(Name="Folders_FoldersTaggings", Storage="_Folders", ThisKey="FolderID", OtherKey="ID", IsForeignKey=true)]
		public Folders Folders { get { return this._Folders.Entity; }
			set { Folders previousValue = this._Folders.Entity;
				if (((previousValue != value) 
							|| (this._Folders.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						this._Folders.Entity = null;
						previousValue.FoldersTaggings.Remove(this);
					}
					this._Folders.Entity = value;
					if ((value != null)) {
						// The new tag's FoldersTaggings collection gains this row before FolderID
						// is copied from it.
						value.FoldersTaggings.Add(this);
						this._FolderID = value.ID;
					} else {
						this._FolderID = default(int);
					}
					this.SendPropertyChanged("Folders");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void SendPropertyChanging() {
			if ((this.PropertyChanging != null)) { 
				this.PropertyChanging(this, emptyChangingEventArgs); 
			} 
		}
		protected virtual void SendPropertyChanged(String propertyName) { 
			if ((this.PropertyChanged != null)) { 
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); 
			} 
		} 
	}
	
	/// <summary>
	/// Lets a designer or binding layer show a Receivers.Function value as its description text
	/// instead of the enum member name.
	/// </summary>
	public class FunctionConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// A string target is always reported as supported. Other targets are left to the base
			// converter.
			return destinationType == typeof (String) || base.CanConvertTo(context, destinationType);
		}
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Only Receivers.Function values get the description text, for any destination type.
			// Any other value goes to the base TypeConverter, which turns it into its ToString
			// text for a string target.
			if (value is Receivers.Function)
			{
				return EnumHelper.GetDescription((Receivers.Function)value);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
