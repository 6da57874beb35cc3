/*
 * Maps appointment rows to a database table through LINQ to SQL and reports every change so a
 * change tracker can record it. Each property setter does nothing when the value is unchanged;
 * otherwise it raises PropertyChanging, stores the value, then raises PropertyChanged with the
 * property name. The People and Folders associations keep the integer foreign keys and the entity
 * references in step, and they move this entry between the CalendarEntries collections of the old
 * and the new owner.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Draleria.TVSPro.DTO
{
	/// <summary>
	/// An appointment of a technician (People) at a folder.
	/// </summary>
	[Table]
	public class CalendarEntries : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name goes out on every changing event, so
		/// listeners learn only that something is about to change, not what.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		private int _ID;
		private string _Name;
		private int _TechnicianID;
		private System.Nullable<System.DateTime> _StartDate;
		private System.Nullable<System.DateTime> _EndDate;
		private System.Nullable<System.DateTime> _CreatedAt;
		private System.Nullable<System.DateTime> _TimeStamp;
		private System.Nullable<int> _FolderID;
		private string _Remark;
		private string _Notes;
		private EntityRef<People> _People;
		private EntityRef<Folders> _Folders;
		/// <summary>
		/// A default EntityRef counts as neither loaded nor assigned; the key setters and
		/// association setters below test exactly that state.
		/// </summary>
		public CalendarEntries() { this._People = default(EntityRef<People>); this._Folders = default(EntityRef<Folders>); }

		/// <summary>
		/// The database generates the value, and AutoSync.OnInsert copies it back into the object
		/// after an insert.
		/// </summary>
		[Column(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ID { get { return this._ID; } set { if ((this._ID != value)) { this.SendPropertyChanging(); this._ID = value; this.SendPropertyChanged("ID"); } } }

		[Column(Storage="_Name", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string Name { get { return this._Name; } set { if ((this._Name != value)) { this.SendPropertyChanging(); this._Name = value; this.SendPropertyChanged("Name"); } } }

		/// <summary>
		/// If a People entity is loaded or assigned, changing the key first resets that reference
		/// to its default. FolderID throws in the same situation instead.
		/// </summary>
		[Column(Storage="_TechnicianID", DbType="Int NOT NULL")]
		public int TechnicianID { get { return this._TechnicianID; } set { if (_TechnicianID != value) { if (_People.HasLoadedOrAssignedValue) { this._People = default(EntityRef<People>); } this.SendPropertyChanging(); this._TechnicianID = value; this.SendPropertyChanged("TechnicianID"); } } }

		[Column(Storage="_StartDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> StartDate { get { return this._StartDate; } set { if ((this._StartDate != value)) { this.SendPropertyChanging(); this._StartDate = value; this.SendPropertyChanged("StartDate"); } } }

		[Column(Storage="_EndDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> EndDate { get { return this._EndDate; } set { if ((this._EndDate != value)) { this.SendPropertyChanging(); this._EndDate = value; this.SendPropertyChanged("EndDate"); } } }

		[Column(Storage="_CreatedAt", DbType="DateTime")]
		public System.Nullable<System.DateTime> CreatedAt { get { return this._CreatedAt; } set { if ((this._CreatedAt != value)) { this.SendPropertyChanging(); this._CreatedAt = value; this.SendPropertyChanged("CreatedAt"); } } }

		[Column(Storage="_TimeStamp", DbType="DateTime")]
		public System.Nullable<System.DateTime> TimeStamp { get { return this._TimeStamp; } set { if ((this._TimeStamp != value)) { this.SendPropertyChanging(); this._TimeStamp = value; this.SendPropertyChanged("TimeStamp"); } } }

		/// <summary>
		/// Once Folders is loaded or assigned, any change of the key throws
		/// ForeignKeyReferenceAlreadyHasValueException, so a new folder has to be given through the
		/// Folders property.
		/// </summary>
		[Column(Storage="_FolderID", DbType="Int")]
		public System.Nullable<int> FolderID { get { return this._FolderID; } set { if (_FolderID != value) { if (_Folders.HasLoadedOrAssignedValue) { throw new ForeignKeyReferenceAlreadyHasValueException(); } this.SendPropertyChanging(); this._FolderID = value; this.SendPropertyChanged("FolderID"); } } }

		[Column(Storage="_Remark", DbType="NVarChar(255)")]
		public string Remark { get { return this._Remark; } set { if ((this._Remark != value)) { this.SendPropertyChanging(); this._Remark = value; this.SendPropertyChanged("Remark"); } } }

		[Column(Storage="_Notes", DbType="NVarChar(255)")]
		public string Notes { get { return this._Notes; } set { if ((this._Notes != value)) { this.SendPropertyChanging(); this._Notes = value; this.SendPropertyChanged("Notes"); } } }

		[Association(Name="People_CalendarEntries", Storage="_People", ThisKey="TechnicianID", OtherKey="ID", IsForeignKey=true)]
		public People People { get { return this._People.Entity; }
			set { People previousValue = this._People.Entity;
				// The setter also runs for an unchanged value when nothing is loaded or assigned
				// yet, so a first assignment, even of null, still fills the reference and the key.
				if (((previousValue != value) || (this._People.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						// The reference is cleared before the old owner's collection drops this
						// entry.
						this._People.Entity = null;
						previousValue.CalendarEntries.Remove(this);
					}
					this._People.Entity = value;
					if ((value != null)) {
						value.CalendarEntries.Add(this);
						// The field is written directly, so the reset in the TechnicianID setter
						// does not fire here.
						this._TechnicianID = value.ID;
					} else {
						// Clearing People leaves TechnicianID at 0.
						this._TechnicianID = default(int);
					}
					this.SendPropertyChanged("People");
				}
			}
		}

		[Association(Name="Folders_CalendarEntries", Storage="_Folders", ThisKey="FolderID", OtherKey="ID", IsForeignKey=true)]
		public Folders Folders { get { return this._Folders.Entity; }
			set { Folders previousValue = this._Folders.Entity;
				// Same rule as People: a first assignment always goes through.
				if (((previousValue != value) || (this._Folders.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						this._Folders.Entity = null;
						previousValue.CalendarEntries.Remove(this);
					}
					this._Folders.Entity = value;
					if ((value != null)) {
						value.CalendarEntries.Add(this);
						// The field is written directly, because the FolderID setter would throw
						// now that _Folders holds an assigned value.
						this._FolderID = value.ID;
					} else {
						// Clearing Folders sets FolderID to null, unlike TechnicianID, which falls
						// back to 0.
						this._FolderID = default(System.Nullable<int>);
					}
					this.SendPropertyChanged("Folders");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Virtual so subclasses can change the notification; with no subscribers nothing is
		/// raised.
		/// </summary>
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
}
