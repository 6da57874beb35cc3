/*
 * Maps a tag row for LINQ to SQL with a database-generated ID, a Name and a separately stored
 * NameLower. It also holds two child collections of tagging rows that reference it by TagID. The
 * constructor wires each EntitySet to attach and detach callbacks: adding a tagging to a
 * collection points its Tags reference at this tag, and removing it clears that reference. Scalar
 * setters raise PropertyChanging before a real change and PropertyChanged after it. The callbacks
 * raise PropertyChanging too, so change tracking sees collection edits.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Draleria.TVSPro.DTO
{
    [global::System.Data.Linq.Mapping.TableAttribute]
    public class Tags : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        
        private int _ID;
        
        private string _Name;

        private string _NameLower;
        
        private EntitySet<FoldersTaggings> _FoldersTaggings;
        
        private EntitySet<TechniciansTaggings> _TechniciansTaggings;
        
        public Tags()
        {
            // The sets must exist before any association is used. The Action delegates are what
            // EntitySet calls when items are added or removed, including through Assign, keeping
            // both sides of each link in step.
            this._FoldersTaggings = new EntitySet<FoldersTaggings>(new Action<FoldersTaggings>(this.attach_FoldersTaggings), new Action<FoldersTaggings>(this.detach_FoldersTaggings));
            this._TechniciansTaggings = new EntitySet<TechniciansTaggings>(new Action<TechniciansTaggings>(this.attach_TechniciansTaggings), new Action<TechniciansTaggings>(this.detach_TechniciansTaggings));
        }
        
        /// <summary>
        /// Filled by the database on insert, and AutoSync.OnInsert copies the new value back into
        /// ID afterwards. On a new, unsubmitted tag it is therefore still 0.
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
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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

        /// <summary>
        /// Stored and set independently of Name: assigning Name does not change NameLower. Both
        /// must be set for a row to satisfy the NOT NULL columns.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NameLower", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
        public string NameLower
        {
            get
            {
                return this._NameLower;
            }
            set
            {
                if ((this._NameLower != value))
                {
                    this.SendPropertyChanging();
                    this._NameLower = value;
                    this.SendPropertyChanged("NameLower");
                }
            }
        }

        /// <summary>
        /// Holds the FoldersTaggings rows whose TagID equals this tag's ID.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Tags_FoldersTaggings", Storage="_FoldersTaggings", ThisKey="ID", OtherKey="TagID")]
        public EntitySet<FoldersTaggings> FoldersTaggings
        {
            get
            {
                return this._FoldersTaggings;
            }
            set
            {
                // Assign replaces the set's contents with the given items instead of swapping in a
                // new EntitySet. The callbacks wired in the constructor therefore still run for
                // each item added or removed.
                this._FoldersTaggings.Assign(value);
            }
        }
        
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Tags_TechniciansTaggings", Storage="_TechniciansTaggings", ThisKey="ID", OtherKey="TagID")]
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
        
        /// <summary>
        /// Runs when a FoldersTaggings row is added to this tag's set and points that row's Tags
        /// reference at this tag. Raising PropertyChanging first lets change tracking note this tag
        /// as changing before the child is touched.
        /// </summary>
        private void attach_FoldersTaggings(FoldersTaggings entity)
        {
            this.SendPropertyChanging();
            entity.Tags = this;
        }
        
        /// <summary>
        /// Runs on removal; clearing entity.Tags unlinks the row from this tag.
        /// </summary>
        private void detach_FoldersTaggings(FoldersTaggings entity)
        {
            this.SendPropertyChanging();
            entity.Tags = null;
        }
        
        /// <summary>
        /// The TechniciansTaggings callbacks follow the same attach and detach steps for the second
        /// set.
        /// </summary>
        private void attach_TechniciansTaggings(TechniciansTaggings entity)
        {
            this.SendPropertyChanging();
            entity.Tags = this;
        }
        
        private void detach_TechniciansTaggings(TechniciansTaggings entity)
        {
            this.SendPropertyChanging();
            entity.Tags = null;
        }
    }
}
