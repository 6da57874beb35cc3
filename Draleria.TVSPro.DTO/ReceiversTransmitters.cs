/*
 * Maps one row linking a receiver to a transmitter in a LINQ to SQL table, keyed by the pair
 * ReceiverID and TransmitterID. The nullable T1–T4 columns hold, per key, a relay number and an
 * on/off flag. The Key1–Key4 properties wrap those columns as Relais and OnOrOff enums, and the
 * KeyNRelaisName properties turn them into display names through Receivers.GetRelaisNameByRelais.
 * Every mapped setter acts only when the value differs, raising PropertyChanging before it writes
 * the field and PropertyChanged after. The two association properties keep the foreign-key fields
 * and the parents' ReceiversTransmitters collections in step.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using Draleria.TVSPro.Lib;

namespace Draleria.TVSPro.DTO
{
    [global::System.Data.Linq.Mapping.TableAttribute]
    public class ReceiversTransmitters : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Display form of a key's SwitchesOn flag. The KeyNOnOrOff properties map true to On, and
        /// map both false and null to Off.
        /// </summary>
        public enum OnOrOff
        {
            [EnumDescription("An", "Marche", "On")]
            On,
            [EnumDescription("Aus", "Arrêt", "Off")]
            Off
        }

        /// <summary>
        /// Relay a key is mapped to. Members take the implicit values A=0, B=1, C=2, D=3 and
        /// NotSet=4. KeyNRelais stores A–D as those bytes in the TnRelais columns, but stores
        /// NotSet as null rather than 4.
        /// </summary>
        public enum Relais
        {
            [EnumDescription("Relais A", "Relais A", "Relay A")]
            A,
            [EnumDescription("Relais B", "Relais B", "Relay B")]
            B,
            [EnumDescription("Relais C", "Relais C", "Relay C")]
            C,
            [EnumDescription("Relais D", "Relais D", "Relay D")]
            D,
            [EnumDescription("-", "-", "-")]
            NotSet
        }

		/// <summary>
		/// One shared instance with an empty property name goes with every PropertyChanging event,
		/// so handlers learn that the object is about to change but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _ReceiverID;

        private int _TransmitterID;

        /// <summary>
        /// Raw relay numbers for keys 1–4, where null means no relay; read and write them through
        /// Key1Relais–Key4Relais to get the enum mapping.
        /// </summary>
        private System.Nullable<byte> _T1Relais;

        private System.Nullable<byte> _T2Relais;

        private System.Nullable<byte> _T3Relais;

        private System.Nullable<byte> _T4Relais;

        /// <summary>
        /// Raw on/off flags for keys 1–4; null reads as Off through Key1OnOrOff–Key4OnOrOff.
        /// </summary>
        private System.Nullable<bool> _T1SwitchesOn;

        private System.Nullable<bool> _T2SwitchesOn;

        private System.Nullable<bool> _T3SwitchesOn;

        private System.Nullable<bool> _T4SwitchesOn;

        private System.Nullable<System.DateTime> _CreatedAt;

        private System.Nullable<System.DateTime> _TimeStamp;

        private System.Nullable<bool> _RfidRelaisA;

        private System.Nullable<bool> _RfidRelaisB;

        private System.Nullable<bool> _IsRfid;

        /// <summary>
        /// References to the parent rows. The foreign-key fields above must agree with them, and
        /// the association setters below keep them in agreement.
        /// </summary>
        private EntityRef<Receivers> _Receivers;

        private EntityRef<Transmitters> _Transmitters;

        /// <summary>
        /// Starts both references empty with HasLoadedOrAssignedValue false, so ReceiverID and
        /// TransmitterID can still be set directly until a parent is loaded or assigned.
        /// </summary>
        public ReceiversTransmitters()
        {
            this._Receivers = default(EntityRef<Receivers>);
            this._Transmitters = default(EntityRef<Transmitters>);
        }

        /// <summary>
        /// First half of the composite primary key. Once the Receivers reference is loaded or
        /// assigned, changing the key here throws ForeignKeyReferenceAlreadyHasValueException. In
        /// that state, change the Receivers property instead, which updates this field itself.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ReceiverID", DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int ReceiverID
        {
            get
            {
                return this._ReceiverID;
            }
            set
            {
                if ((this._ReceiverID != value))
                {
                    if (this._Receivers.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    // The changing event must come before the write, so change tracking can
                    // capture the original values before they are overwritten.
                    this.SendPropertyChanging();
                    this._ReceiverID = value;
                    this.SendPropertyChanged("ReceiverID");
                }
            }
        }

        /// <summary>
        /// Second half of the composite key; it follows the same rule as ReceiverID, guarded by the
        /// Transmitters reference instead.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_TransmitterID", DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int TransmitterID
        {
            get
            {
                return this._TransmitterID;
            }
            set
            {
                if ((this._TransmitterID != value))
                {
                    if (this._Transmitters.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._TransmitterID = value;
                    this.SendPropertyChanged("TransmitterID");
                }
            }
        }

        /// <summary>
        /// Lifted nullable comparison means setting null over null, or 2 over 2, raises no events,
        /// while a change between null and a value does.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_T1Relais", DbType = "TinyInt")]
        public System.Nullable<byte> T1Relais
        {
            get
            {
                return this._T1Relais;
            }
            set
            {
                if ((this._T1Relais != value))
                {
                    this.SendPropertyChanging();
                    this._T1Relais = value;
                    this.SendPropertyChanged("T1Relais");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_T2Relais", DbType = "TinyInt")]
        public System.Nullable<byte> T2Relais
        {
            get
            {
                return this._T2Relais;
            }
            set
            {
                if ((this._T2Relais != value))
                {
                    this.SendPropertyChanging();
                    this._T2Relais = value;
                    this.SendPropertyChanged("T2Relais");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_T3Relais", DbType = "TinyInt")]
        public System.Nullable<byte> T3Relais
        {
            get
            {
                return this._T3Relais;
            }
            set
            {
                if ((this._T3Relais != value))
                {
                    this.SendPropertyChanging();
                    this._T3Relais = value;
                    this.SendPropertyChanged("T3Relais");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_T4Relais", DbType = "TinyInt")]
        public System.Nullable<byte> T4Relais
        {
            get
            {
                return this._T4Relais;
            }
            set
            {
                if ((this._T4Relais != value))
                {
                    this.SendPropertyChanging();
                    this._T4Relais = value;
                    this.SendPropertyChanged("T4Relais");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_T1SwitchesOn", DbType = "Bit")]
        public System.Nullable<bool> T1SwitchesOn
        {
            get
            {
                return this._T1SwitchesOn;
            }
            set
            {
                if ((this._T1SwitchesOn != value))
                {
                    this.SendPropertyChanging();
                    this._T1SwitchesOn = value;
                    this.SendPropertyChanged("T1SwitchesOn");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_T2SwitchesOn", DbType = "Bit")]
        public System.Nullable<bool> T2SwitchesOn
        {
            get
            {
                return this._T2SwitchesOn;
            }
            set
            {
                if ((this._T2SwitchesOn != value))
                {
                    this.SendPropertyChanging();
                    this._T2SwitchesOn = value;
                    this.SendPropertyChanged("T2SwitchesOn");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_T3SwitchesOn", DbType = "Bit")]
        public System.Nullable<bool> T3SwitchesOn
        {
            get
            {
                return this._T3SwitchesOn;
            }
            set
            {
                if ((this._T3SwitchesOn != value))
                {
                    this.SendPropertyChanging();
                    this._T3SwitchesOn = value;
                    this.SendPropertyChanged("T3SwitchesOn");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_T4SwitchesOn", DbType = "Bit")]
        public System.Nullable<bool> T4SwitchesOn
        {
            get
            {
                return this._T4SwitchesOn;
            }
            set
            {
                if ((this._T4SwitchesOn != value))
                {
                    this.SendPropertyChanging();
                    this._T4SwitchesOn = value;
                    this.SendPropertyChanged("T4SwitchesOn");
                }
            }
        }

        /// <summary>
        /// CreatedAt and TimeStamp are plain nullable columns; nothing in this class fills them in.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_CreatedAt", DbType = "DateTime")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_TimeStamp", DbType = "DateTime")]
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

        /// <summary>
        /// RfidRelaisA, RfidRelaisB and IsRfid are independent nullable bit columns, and nothing in
        /// this class reads them or derives them from other values.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_RfidRelaisA", DbType = "Bit")]
        public System.Nullable<bool> RfidRelaisA
        {
            get
            {
                return this._RfidRelaisA;
            }
            set
            {
                if ((this._RfidRelaisA != value))
                {
                    this.SendPropertyChanging();
                    this._RfidRelaisA = value;
                    this.SendPropertyChanged("RfidRelaisA");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_RfidRelaisB", DbType = "Bit")]
        public System.Nullable<bool> RfidRelaisB
        {
            get
            {
                return this._RfidRelaisB;
            }
            set
            {
                if ((this._RfidRelaisB != value))
                {
                    this.SendPropertyChanging();
                    this._RfidRelaisB = value;
                    this.SendPropertyChanged("RfidRelaisB");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_IsRfid", DbType = "Bit")]
        public System.Nullable<bool> IsRfid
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

        /// <summary>
        /// Foreign-key side of the link to Receivers. DeleteOnNull means that setting this to null
        /// and then submitting deletes the row rather than keeping it; Transmitters has no such
        /// flag.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Receivers_ReceiversTransmitters", Storage = "_Receivers", ThisKey = "ReceiverID", OtherKey = "ID", IsForeignKey = true, DeleteOnNull = true)]
        public Receivers Receivers
        {
            get
            {
                return this._Receivers.Entity;
            }
            set
            {
                Receivers previousValue = this._Receivers.Entity;
                // Also runs when the new value equals the old one but nothing has been loaded or
                // assigned yet, so the first assignment, even of null, marks the reference as
                // assigned.
                if (((previousValue != value) 
                            || (this._Receivers.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // Clearing the reference before Remove means any re-entrant assignment to
                        // this property during Remove sees no previous value and does not repeat
                        // the detach.
                        this._Receivers.Entity = null;
                        previousValue.ReceiversTransmitters.Remove(this);
                    }
                    this._Receivers.Entity = value;
                    if ((value != null))
                    {
                        value.ReceiversTransmitters.Add(this);
                        // Writes the backing field rather than the ReceiverID setter, which would
                        // throw now that the reference holds an assigned value. Example: assigning
                        // a receiver with ID 7 sets ReceiverID to 7.
                        this._ReceiverID = value.ID;
                    }
                    else
                    {
                        // Clearing the link resets the key to 0.
                        this._ReceiverID = default(int);
                    }
                    this.SendPropertyChanged("Receivers");
                }
            }
        }

        /// <summary>
        /// Same pattern as Receivers, keeping TransmitterID and the transmitter's
        /// ReceiversTransmitters collection in step. Without DeleteOnNull, setting null resets
        /// TransmitterID to 0 but does not mark the row for deletion.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Transmitters_ReceiversTransmitters", Storage = "_Transmitters", ThisKey = "TransmitterID", OtherKey = "ID", IsForeignKey = true)]
        public Transmitters Transmitters
        {
            get
            {
                return this._Transmitters.Entity;
            }
            set
            {
                Transmitters previousValue = this._Transmitters.Entity;
                if (((previousValue != value) 
                            || (this._Transmitters.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._Transmitters.Entity = null;
                        previousValue.ReceiversTransmitters.Remove(this);
                    }
                    this._Transmitters.Entity = value;
                    if ((value != null))
                    {
                        value.ReceiversTransmitters.Add(this);
                        this._TransmitterID = value.ID;
                    }
                    else
                    {
                        this._TransmitterID = default(int);
                    }
                    this.SendPropertyChanged("Transmitters");
                }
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

        /// <summary>
        /// Unlike the changing event, this one carries the property name. The association setters
        /// report only Receivers or Transmitters, not the ID field they also change.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// True only when key 1 is mapped to relay A; a null T1Relais reads as NotSet and gives
        /// false.
        /// </summary>
        public bool TriggerRelaisA
        {
            get
            {
                return (Key1Relais == Relais.A);
            }
        }

        /// <summary>
        /// Checks key 2 against relay B, in the same way TriggerRelaisA checks key 1 against A.
        /// </summary>
        public bool TriggerRelaisB
        {
            get
            {
                return (Key2Relais == Relais.B);
            }
        }

        /// <summary>
        /// Translates T1Relais to Relais: null gives NotSet, and any byte is cast directly, so 0
        /// reads as A and 3 as D. Setting NotSet stores null and setting C stores 2. Writes go
        /// through T1Relais, so change events fire only when the stored byte actually changes.
        /// </summary>
        public Relais Key1Relais
        {
            get 
            { 
                return T1Relais == null ? Relais.NotSet : (Relais)T1Relais.Value;
            }
            set
            { 
                T1Relais = (value == Relais.NotSet) ? null : (byte?)value;
            }
        }

        /// <summary>
        /// Key2Relais through Key4Relais repeat the Key1Relais mapping over T2Relais–T4Relais.
        /// </summary>
        public Relais Key2Relais
        {
            get
            {
                return T2Relais == null ? Relais.NotSet : (Relais)T2Relais.Value;
            }
            set
            {
                T2Relais = (value == Relais.NotSet) ? null : (byte?)value;
            }
        }

        public Relais Key3Relais
        {
            get
            {
                return T3Relais == null ? Relais.NotSet : (Relais)T3Relais.Value;
            }
            set
            {
                T3Relais = (value == Relais.NotSet) ? null : (byte?)value;
            }
        }

        public Relais Key4Relais
        {
            get
            {
                return T4Relais == null ? Relais.NotSet : (Relais)T4Relais.Value;
            }
            set
            {
                T4Relais = (value == Relais.NotSet) ? null : (byte?)value;
            }
        }

        /// <summary>
        /// Reads On only when T1SwitchesOn holds true; null and false both give Off. The setter
        /// always writes a non-null bool. Setting Off on a row whose column is null therefore
        /// stores false and raises change events, even though the read value stays Off.
        /// </summary>
        public OnOrOff Key1OnOrOff
        {
            get 
            {
                return (T1SwitchesOn != null && T1SwitchesOn.Equals(true)) ? OnOrOff.On : OnOrOff.Off;
            }
            set
            { 
                T1SwitchesOn = (value == OnOrOff.On);
            }
        }

        /// <summary>
        /// Key2OnOrOff through Key4OnOrOff follow the Key1OnOrOff rules over
        /// T2SwitchesOn–T4SwitchesOn.
        /// </summary>
        public OnOrOff Key2OnOrOff
        {
            get
            {
                return (T2SwitchesOn != null && T2SwitchesOn.Equals(true)) ? OnOrOff.On : OnOrOff.Off;
            }
            set
            {
                T2SwitchesOn = (value == OnOrOff.On);
            }
        }

        public OnOrOff Key3OnOrOff
        {
            get
            {
                return (T3SwitchesOn != null && T3SwitchesOn.Equals(true)) ? OnOrOff.On : OnOrOff.Off;
            }
            set
            {
                T3SwitchesOn = (value == OnOrOff.On);
            }
        }

        public OnOrOff Key4OnOrOff
        {
            get
            {
                return (T4SwitchesOn != null && T4SwitchesOn.Equals(true)) ? OnOrOff.On : OnOrOff.Off;
            }
            set
            {
                T4SwitchesOn = (value == OnOrOff.On);
            }
        }

        /// <summary>
        /// Gives an empty string when key 1 has no relay. Otherwise it passes the name from
        /// Receivers.GetRelaisNameByRelais, together with the enum value, to
        /// EnumHelper.GetTitleOrDescription and returns that result. Nothing is cached, so the name
        /// is rebuilt on every access.
        /// </summary>
        public string Key1RelaisName
        {
            get 
            {
                string result = string.Empty;
                if (Key1Relais != Relais.NotSet)
                {
                    result = EnumHelper.GetTitleOrDescription(Receivers.GetRelaisNameByRelais(Key1Relais), Key1Relais);
                }
                return result;
            }
        }

        /// <summary>
        /// Key2RelaisName through Key4RelaisName apply the same steps to keys 2–4.
        /// </summary>
        public string Key2RelaisName
        {
            get
            {
                string result = string.Empty;
                if (Key2Relais != Relais.NotSet)
                {
                    result = EnumHelper.GetTitleOrDescription(Receivers.GetRelaisNameByRelais(Key2Relais), Key2Relais);
                }
                return result;
            }
        }

        public string Key3RelaisName
        {
            get
            {
                string result = string.Empty;
                if (Key3Relais != Relais.NotSet)
                {
                    result = EnumHelper.GetTitleOrDescription(Receivers.GetRelaisNameByRelais(Key3Relais), Key3Relais);
                }
                return result;
            }
        }

        public string Key4RelaisName
        {
            get
            {
                string result = string.Empty;
                if (Key4Relais != Relais.NotSet)
                {
                    result = EnumHelper.GetTitleOrDescription(Receivers.GetRelaisNameByRelais(Key4Relais), Key4Relais);
                }
                return result;
            }
        }
    }
}
