/*
 * Maps one receiver row to LINQ to SQL and stores, for each of four relays, a name, a disabled
 * flag, a duration and a function code, together with the receiver's folder link, timestamps and a
 * few feature flags. Every mapped setter does nothing when the new value equals the stored one;
 * otherwise it raises PropertyChanging, writes the field and raises PropertyChanged, which lets a
 * DataContext track edits and lets bound views refresh. The Folders association and the EntitySet
 * of ReceiversTransmitters keep both ends of each relationship in step, and once a folder is
 * loaded or assigned, FolderID can no longer be set directly. On top of the raw byte codes, the
 * R1Function to R4Function properties translate to and from the Function enum with an offset of
 * one, and the NameAndFunctionRelais properties build display strings from a relay's name, or a
 * letter fallback, plus the enum description.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Draleria.TVSPro.Lib;

namespace Draleria.TVSPro.DTO
{
    /// <summary>
    /// Table has no Name, so LINQ to SQL maps this class to a table named after the class,
    /// Receivers.
    /// </summary>
    [Table]
    public class Receivers : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance with an empty property name is reused by every SendPropertyChanging
        /// call, so the changing event only says that this entity is about to change, not which
        /// property is changing.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

        private int _ID;

        private string _Name;

        private string _NameRelais1;

        private string _NameRelais2;

        private string _NameRelais3;

        private string _NameRelais4;

        private bool? _IsDisabled;

        private bool? _IsRelais1Disabled;

        private bool? _IsRelais2Disabled;

        private bool? _IsRelais3Disabled;

        private bool? _IsRelais4Disabled;

        private int? _Relais1Duration;

        private int? _Relais2Duration;

        private int? _Relais3Duration;

        private int? _Relais4Duration;

        private byte? _Relais1Function;

        private byte? _Relais2Function;

        private byte? _Relais3Function;

        private byte? _Relais4Function;

        private int _FolderID;

        private global::System.Nullable<global::System.DateTime> _CreatedAt;

        private global::System.Nullable<global::System.DateTime> _TimeStamp;

        private bool? _IsUseKey;

        private int? _SpeicherModulId;

        private bool? _IsRfid;

        /// <summary>
        /// Identity primary key filled in by the database; AutoSync.OnInsert copies the generated
        /// value back into _ID after an insert is submitted. The ReceiversTransmitters association
        /// joins on this value.
        /// </summary>
        [global::System.Data.Linq.Mapping.Column(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int ID
        {
            get
            {
                return this._ID;
            }

            set
            {
                // Skipping equal values keeps an unchanged assignment from marking the entity as
                // modified; Changing is raised before the write so a tracker can capture the old
                // values first.
                if ((this._ID != value))
                {
                    this.SendPropertyChanging();
                    this._ID = value;
                    this.SendPropertyChanged("ID");
                }
            }
        }

        /// <summary>
        /// Name is the only string column declared NOT NULL with CanBeNull=false; the relay names
        /// below may be null.
        /// </summary>
        [global::System.Data.Linq.Mapping.Column(Storage="_Name", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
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
        /// A null relay name makes NameAndFunctionRelais1 show the letter A instead and makes
        /// GetRelaisNameByRelais return null; relays 2 to 4 follow the same pattern.
        /// </summary>
        [global::System.Data.Linq.Mapping.Column(Storage="_NameRelais1", DbType="NVarChar(100)")]
        public string NameRelais1
        {
            get
            {
                return this._NameRelais1;
            }

            set
            {
                if ((this._NameRelais1 != value))
                {
                    this.SendPropertyChanging();
                    this._NameRelais1 = value;
                    this.SendPropertyChanged("NameRelais1");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_NameRelais2", DbType="NVarChar(100)")]
        public string NameRelais2
        {
            get
            {
                return this._NameRelais2;
            }

            set
            {
                if ((this._NameRelais2 != value))
                {
                    this.SendPropertyChanging();
                    this._NameRelais2 = value;
                    this.SendPropertyChanged("NameRelais2");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_NameRelais3", DbType="NVarChar(100)")]
        public string NameRelais3
        {
            get
            {
                return this._NameRelais3;
            }

            set
            {
                if ((this._NameRelais3 != value))
                {
                    this.SendPropertyChanging();
                    this._NameRelais3 = value;
                    this.SendPropertyChanged("NameRelais3");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_NameRelais4", DbType="NVarChar(100)")]
        public string NameRelais4
        {
            get
            {
                return this._NameRelais4;
            }

            set
            {
                if ((this._NameRelais4 != value))
                {
                    this.SendPropertyChanging();
                    this._NameRelais4 = value;
                    this.SendPropertyChanged("NameRelais4");
                }
            }
        }

        /// <summary>
        /// Nullable Bit column. The lifted != operator treats null and false as different, so
        /// switching between them still raises both events.
        /// </summary>
        [global::System.Data.Linq.Mapping.Column(Storage="_IsDisabled", DbType="Bit")]
        public bool? IsDisabled
        {
            get
            {
                return this._IsDisabled;
            }

            set
            {
                if ((this._IsDisabled != value))
                {
                    this.SendPropertyChanging();
                    this._IsDisabled = value;
                    this.SendPropertyChanged("IsDisabled");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_IsRelais1Disabled", DbType="Bit")]
        public bool? IsRelais1Disabled
        {
            get
            {
                return this._IsRelais1Disabled;
            }

            set
            {
                if ((this._IsRelais1Disabled != value))
                {
                    this.SendPropertyChanging();
                    this._IsRelais1Disabled = value;
                    this.SendPropertyChanged("IsRelais1Disabled");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_IsRelais2Disabled", DbType="Bit")]
        public bool? IsRelais2Disabled
        {
            get
            {
                return this._IsRelais2Disabled;
            }

            set
            {
                if ((this._IsRelais2Disabled != value))
                {
                    this.SendPropertyChanging();
                    this._IsRelais2Disabled = value;
                    this.SendPropertyChanged("IsRelais2Disabled");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_IsRelais3Disabled", DbType="Bit")]
        public bool? IsRelais3Disabled
        {
            get
            {
                return this._IsRelais3Disabled;
            }

            set
            {
                if ((this._IsRelais3Disabled != value))
                {
                    this.SendPropertyChanging();
                    this._IsRelais3Disabled = value;
                    this.SendPropertyChanged("IsRelais3Disabled");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_IsRelais4Disabled", DbType="Bit")]
        public bool? IsRelais4Disabled
        {
            get
            {
                return this._IsRelais4Disabled;
            }

            set
            {
                if ((this._IsRelais4Disabled != value))
                {
                    this.SendPropertyChanging();
                    this._IsRelais4Disabled = value;
                    this.SendPropertyChanged("IsRelais4Disabled");
                }
            }
        }

        /// <summary>
        /// Relay durations are nullable Int columns; no unit or range is checked here.
        /// </summary>
        [global::System.Data.Linq.Mapping.Column(Storage="_Relais1Duration", DbType="Int")]
        public int? Relais1Duration
        {
            get
            {
                return this._Relais1Duration;
            }

            set
            {
                if ((this._Relais1Duration != value))
                {
                    this.SendPropertyChanging();
                    this._Relais1Duration = value;
                    this.SendPropertyChanged("Relais1Duration");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_Relais2Duration", DbType="Int")]
        public int? Relais2Duration
        {
            get
            {
                return this._Relais2Duration;
            }

            set
            {
                if ((this._Relais2Duration != value))
                {
                    this.SendPropertyChanging();
                    this._Relais2Duration = value;
                    this.SendPropertyChanged("Relais2Duration");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_Relais3Duration", DbType="Int")]
        public int? Relais3Duration
        {
            get
            {
                return this._Relais3Duration;
            }

            set
            {
                if ((this._Relais3Duration != value))
                {
                    this.SendPropertyChanging();
                    this._Relais3Duration = value;
                    this.SendPropertyChanged("Relais3Duration");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_Relais4Duration", DbType="Int")]
        public int? Relais4Duration
        {
            get
            {
                return this._Relais4Duration;
            }

            set
            {
                if ((this._Relais4Duration != value))
                {
                    this.SendPropertyChanging();
                    this._Relais4Duration = value;
                    this.SendPropertyChanged("Relais4Duration");
                }
            }
        }

        /// <summary>
        /// Raw stored function code for relay 1. R1Function reads and writes it through an offset
        /// of one, so 0 stands for Function.Impuls and null stands for Function.NotSet.
        /// </summary>
        [global::System.Data.Linq.Mapping.Column(Storage="_Relais1Function", DbType="TinyInt")]
        public byte? Relais1Function
        {
            get
            {
                return this._Relais1Function;
            }

            set
            {
                if ((this._Relais1Function != value))
                {
                    this.SendPropertyChanging();
                    this._Relais1Function = value;
                    this.SendPropertyChanged("Relais1Function");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_Relais2Function", DbType="TinyInt")]
        public byte? Relais2Function
        {
            get
            {
                return this._Relais2Function;
            }

            set
            {
                if ((this._Relais2Function != value))
                {
                    this.SendPropertyChanging();
                    this._Relais2Function = value;
                    this.SendPropertyChanged("Relais2Function");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_Relais3Function", DbType="TinyInt")]
        public byte? Relais3Function
        {
            get
            {
                return this._Relais3Function;
            }

            set
            {
                if ((this._Relais3Function != value))
                {
                    this.SendPropertyChanging();
                    this._Relais3Function = value;
                    this.SendPropertyChanged("Relais3Function");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_Relais4Function", DbType="TinyInt")]
        public byte? Relais4Function
        {
            get
            {
                return this._Relais4Function;
            }

            set
            {
                if ((this._Relais4Function != value))
                {
                    this.SendPropertyChanging();
                    this._Relais4Function = value;
                    this.SendPropertyChanged("Relais4Function");
                }
            }
        }

        /// <summary>
        /// Foreign key to Folders.ID. It can be set directly only while no Folders entity has been
        /// loaded or assigned; after that, the folder has to be changed through the Folders
        /// property.
        /// </summary>
        [global::System.Data.Linq.Mapping.Column(Storage="_FolderID", DbType="Int NOT NULL")]
        public int FolderID
        {
            get
            {
                return this._FolderID;
            }

            set
            {
                if ((this._FolderID != value))
                {
                    // Throwing here keeps FolderID from disagreeing with the loaded Folders
                    // reference.
                    if (this._Folders.HasLoadedOrAssignedValue)
                    {
                        throw new global::System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._FolderID = value;
                    this.SendPropertyChanged("FolderID");
                }
            }
        }

        /// <summary>
        /// CreatedAt and TimeStamp are ordinary nullable DateTime columns; neither is marked
        /// IsVersion, so LINQ to SQL does not use them for concurrency checks.
        /// </summary>
        [global::System.Data.Linq.Mapping.Column(Storage="_CreatedAt", DbType="DateTime")]
        public global::System.Nullable<global::System.DateTime> CreatedAt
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

        [global::System.Data.Linq.Mapping.Column(Storage="_TimeStamp", DbType="DateTime")]
        public global::System.Nullable<global::System.DateTime> TimeStamp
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

        [global::System.Data.Linq.Mapping.Column(Storage="_IsUseKey", DbType="Bit")]
        public bool? IsUseKey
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

        /// <summary>
        /// Plain nullable Int column; no association is declared for it here.
        /// </summary>
        [global::System.Data.Linq.Mapping.Column(Storage="_SpeicherModulId", DbType="Int")]
        public int? SpeicherModulId
        {
            get
            {
                return this._SpeicherModulId;
            }

            set
            {
                if ((this._SpeicherModulId != value))
                {
                    this.SendPropertyChanging();
                    this._SpeicherModulId = value;
                    this.SendPropertyChanged("SpeicherModulId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.Column(Storage="_IsRfid", DbType="Bit")]
        public bool? IsRfid
        {
            get
            {
                return this._IsRfid;
            }

            set
            {
                if ((this._IsRfid != value))
                {
                    this.SendPropertyChanging();
                    this._IsRfid = value;
                    this.SendPropertyChanged("IsRfid");
                }
            }
        }

        #region Associations

        /// <summary>
        /// Link rows that reference this receiver through ReceiverID; the constructor creates the
        /// set with the attach and detach callbacks below.
        /// </summary>
        private EntitySet<ReceiversTransmitters> _ReceiversTransmitters;

        private EntityRef<Folders> _Folders;

        /// <summary>
        /// One receiver to many ReceiversTransmitters rows, joined on this ID and the other side's
        /// ReceiverID.
        /// </summary>
        [global::System.Data.Linq.Mapping.Association(Name="Receivers_ReceiversTransmitters", Storage="_ReceiversTransmitters", ThisKey="ID", OtherKey="ReceiverID")]
        public EntitySet<ReceiversTransmitters> ReceiversTransmitters
        {
            get
            {
                return this._ReceiversTransmitters;
            }

            set
            {
                // Assign replaces the set's contents instead of the field, so the set created in
                // the constructor, along with its callbacks, stays in place.
                this._ReceiversTransmitters.Assign(value);
            }
        }

        /// <summary>
        /// Foreign-key side of the folder relationship. DeleteOnNull=true means LINQ to SQL deletes
        /// this receiver when its folder reference is set to null and changes are submitted.
        /// </summary>
        [global::System.Data.Linq.Mapping.Association(Name="Folders_Receivers", Storage="_Folders", ThisKey="FolderID", OtherKey="ID", IsForeignKey=true, DeleteOnNull=true)]
        public Folders Folders
        {
            get
            {
                return this._Folders.Entity;
            }

            set
            {
                Folders previousValue = this._Folders.Entity;
                // The second condition lets the first assignment go through even when it matches
                // the current empty value, for example setting null on a fresh entity, which still
                // marks the reference as assigned and sets FolderID to 0.
                if (((previousValue != value) 
                            || (this._Folders.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before this receiver is removed from the old
                        // folder's Receivers, so that removal sees the link already broken.
                        this._Folders.Entity = null;
                        previousValue.Receivers.Remove(this);
                    }
                    this._Folders.Entity = value;
                    if ((value != null))
                    {
                        value.Receivers.Add(this);
                        // Writing _FolderID directly bypasses the FolderID setter, whose guard
                        // would now throw because HasLoadedOrAssignedValue is true after the
                        // assignment above.
                        this._FolderID = value.ID;
                    }
                    else
                    {
                        // With no folder, the key falls back to 0, which no identity row uses;
                        // together with DeleteOnNull, this receiver is deleted on submit.
                        this._FolderID = default(int);
                    }
                    this.SendPropertyChanged("Folders");
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised with the shared empty-name arguments before any mapped field changes.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// Raised after a change with the specific property name, including the computed R1Function
        /// to R4Function names.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the tracked child collection with its callbacks. The default EntityRef holds no
        /// entity and reports HasLoadedOrAssignedValue false, so FolderID stays settable until a
        /// folder is loaded or assigned.
        /// </summary>
        public Receivers()
        {
            this._ReceiversTransmitters = new EntitySet<ReceiversTransmitters>(this.attach_ReceiversTransmitters, this.detach_ReceiversTransmitters);

            this._Folders = default(EntityRef<Folders>);
        }

        /// <summary>
        /// Always sends the shared empty-name arguments, whichever property is about to change.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if (PropertyChanging != null)
                PropertyChanging(this, emptyChangingEventArgs);
        }

        /// <summary>
        /// A new PropertyChangedEventArgs is built for each call because the name differs per
        /// property.
        /// </summary>
        protected virtual void SendPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Attachment handlers

        /// <summary>
        /// Called when a link row is added to ReceiversTransmitters; it raises Changing on this
        /// receiver and points the row's Receivers reference back here, so both ends agree.
        /// </summary>
        private void attach_ReceiversTransmitters(ReceiversTransmitters entity)
        {
            this.SendPropertyChanging();

            entity.Receivers = this;
        }

        /// <summary>
        /// Called when a link row is removed from the set; it clears the row's back-reference after
        /// raising Changing on this receiver.
        /// </summary>
        private void detach_ReceiversTransmitters(ReceiversTransmitters entity)
        {
            this.SendPropertyChanging();

            entity.Receivers = null;
        }

        #endregion

        #endregion

        /// <summary>
        /// FunctionConverter handles conversion of this enum for type-descriptor users such as
        /// bound controls. Each EnumDescription carries three text variants of the label.
        /// </summary>
        [TypeConverter(typeof(FunctionConverter))]
        public enum Function
        {
            /// <summary>
            /// NotSet has the value 0 and corresponds to a null stored byte, which is why stored
            /// codes are shifted by one.
            /// </summary>
            [EnumDescription("-", "-", "-")]
            NotSet,

            [EnumDescription("Impuls", "Impulse", "Pulse")]
            Impuls,

            [EnumDescription("An oder Aus", "Ou bien marche ou bien arrêt", "On or off")]
            OnOrOff,

            [EnumDescription("An/Aus im Wechsel", "Marche/arrêt", "Toggle")]
            Toggle,

            [EnumDescription("Zeitintervall", "Intervalle de temps", "Timer")]
            Timer
        }

        /// <summary>
        /// Getter: null gives NotSet, otherwise the byte plus one; a stored 2 becomes 3, which is
        /// Toggle. Setter: Toggle (3) is stored as 2 through Relais1Function, which raises its own
        /// events if the byte changed. The R1Function events that follow are raised on every set,
        /// even when nothing changed.
        /// </summary>
        public Function R1Function
        {
            get { return Relais1Function == null ? Function.NotSet : (Function)(Relais1Function.Value + 1); }

            set
            {
                if (value.Equals(Function.NotSet))
                {
                    this.Relais1Function = null;
                }
                else
                {
                    this.Relais1Function = (byte)(value - 1);
                }

                SendPropertyChanging();
                this.SendPropertyChanged("R1Function");
            }
        }

        /// <summary>
        /// Same offset-by-one mapping as R1Function, applied to Relais2Function.
        /// </summary>
        public Function R2Function
        {
            get { return Relais2Function == null ? Function.NotSet : (Function)(Relais2Function.Value + 1); }

            set
            {
                if (value.Equals(Function.NotSet))
                {
                    this.Relais2Function = null;
                }
                else
                {
                    this.Relais2Function = (byte)(value - 1);
                }

                SendPropertyChanging();
                this.SendPropertyChanged("R2Function");
            }
        }

        /// <summary>
        /// Same offset-by-one mapping as R1Function, applied to Relais3Function.
        /// </summary>
        public Function R3Function
        {
            get { return Relais3Function == null ? Function.NotSet : (Function)(Relais3Function.Value + 1); }

            set
            {
                if (value.Equals(Function.NotSet))
                {
                    this.Relais3Function = null;
                }
                else
                {
                    this.Relais3Function = (byte)(value - 1);
                }

                SendPropertyChanging();
                this.SendPropertyChanged("R3Function");
            }
        }

        /// <summary>
        /// Same offset-by-one mapping as R1Function, applied to Relais4Function.
        /// </summary>
        public Function R4Function
        {
            get { return Relais4Function == null ? Function.NotSet : (Function)(Relais4Function.Value + 1); }

            set
            {
                if (value.Equals(Function.NotSet))
                {
                    this.Relais4Function = null;
                }
                else
                {
                    this.Relais4Function = (byte)(value - 1);
                }

                SendPropertyChanging();
                this.SendPropertyChanged("R4Function");
            }
        }

        /// <summary>
        /// Label in the form "name: function". With NameRelais1 null and Relais1Function 0, the
        /// name part is "A" and the function part is EnumHelper's description of Impuls; with the
        /// function null, it is the description of NotSet.
        /// </summary>
        public string NameAndFunctionRelais1
        {
            get
            {
                return string.Format("{0}: {1}", this.NameRelais1 == null ? "A" : this.NameRelais1, EnumHelper.GetDescription(R1Function));
            }
        }

        /// <summary>
        /// Same format for relay 2, with B as the fallback name.
        /// </summary>
        public string NameAndFunctionRelais2
        {
            get
            {
                return string.Format("{0}: {1}", this.NameRelais2 == null ? "B" : this.NameRelais2, EnumHelper.GetDescription(R2Function));
            }
        }

        /// <summary>
        /// Same format for relay 3, with C as the fallback name.
        /// </summary>
        public string NameAndFunctionRelais3
        {
            get
            {
                return string.Format("{0}: {1}", this.NameRelais3 == null ? "C" : this.NameRelais3, EnumHelper.GetDescription(R3Function));
            }
        }

        /// <summary>
        /// Same format for relay 4, with D as the fallback name.
        /// </summary>
        public string NameAndFunctionRelais4
        {
            get
            {
                return string.Format("{0}: {1}", this.NameRelais4 == null ? "D" : this.NameRelais4, EnumHelper.GetDescription(R4Function));
            }
        }

        /// <summary>
        /// Maps relay letters A to D to NameRelais1 to NameRelais4. Unlike the NameAndFunction
        /// labels, it has no letter fallback, so an unnamed relay returns null.
        /// </summary>
        public string GetRelaisNameByRelais(ReceiversTransmitters.Relais relais)
        {
            switch (relais)
            {
                case DTO.ReceiversTransmitters.Relais.A:
                    return this.NameRelais1;
                case DTO.ReceiversTransmitters.Relais.B:
                    return this.NameRelais2;
                case DTO.ReceiversTransmitters.Relais.C:
                    return this.NameRelais3;
                case DTO.ReceiversTransmitters.Relais.D:
                    return this.NameRelais4;
            }

            // Any Relais value other than A to D gives an empty string rather than null.
            return string.Empty;
        }
    }
}
