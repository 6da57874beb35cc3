namespace Draleria.TVSPro.DTO
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class Transmitters : INotifyPropertyChanging, INotifyPropertyChanged
	{
		public static int VIRTUAL_SERIAL_MAX_VALUE = (int)Math.Pow(2, 28) - 1;
		public static int VIRTUAL_SERIAL_MIN_VALUE = 150000000 + 1;
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _ID;
		
		private string _Name;
		
		private System.Nullable<int> _OriginalSerialNo;
		
		private System.Nullable<int> _TechnicianID;
		
		private System.Nullable<System.DateTime> _CreatedAt;
		
		private System.Nullable<System.DateTime> _TimeStamp;
		
		private System.Nullable<bool> _IsUseKey;
		
		private System.Nullable<bool> _IsFreeVirtual;
		
		private System.Nullable<int> _ObjektID;
		
		private System.Nullable<byte> _Technology;
		
		private System.Nullable<int> _SerialNoRfid;
		
		private System.Nullable<int> _SerialNo;
		
		private System.Nullable<int> _LostIndex;
		
		private System.Nullable<int> _LostIndexRfid;
		
		private EntitySet<ReceiversTransmitters> _ReceiversTransmitters;
		
		private EntityRef<People> _People;

		public Transmitters()
		{
			this._ReceiversTransmitters = new EntitySet<ReceiversTransmitters>(new Action<ReceiversTransmitters>(this.attach_ReceiversTransmitters), new Action<ReceiversTransmitters>(this.detach_ReceiversTransmitters));
			this._People = default(EntityRef<People>);
			OnCreated();
		}

		private void OnCreated()
		{
			this.CreatedAt = DateTime.Now;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Name", DbType = "NVarChar(100) NOT NULL", CanBeNull = false)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OriginalSerialNo", DbType = "Int")]
		public System.Nullable<int> OriginalSerialNo
		{
			get
			{
				return this._OriginalSerialNo;
			}
			set
			{
				if ((this._OriginalSerialNo != value))
				{
					this.SendPropertyChanging();
					this._OriginalSerialNo = value;
					this.SendPropertyChanged("OriginalSerialNo");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_TechnicianID", DbType = "Int")]
		public System.Nullable<int> TechnicianID
		{
			get
			{
				return this._TechnicianID;
			}
			set
			{
				if ((this._TechnicianID != value))
				{
					if (this._People.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._TechnicianID = value;
					this.SendPropertyChanged("TechnicianID");
				}
			}
		}
		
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_IsUseKey", DbType = "Bit")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_IsFreeVirtual", DbType = "Bit")]
		public System.Nullable<bool> IsFreeVirtual
		{
			get
			{
				return this._IsFreeVirtual;
			}
			set
			{
				if ((this._IsFreeVirtual != value))
				{
					this.SendPropertyChanging();
					this._IsFreeVirtual = value;
					this.SendPropertyChanged("IsFreeVirtual");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ObjektID", DbType = "Int")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Technology", DbType = "TinyInt")]
		public System.Nullable<byte> Technology
		{
			get
			{
				return this._Technology;
			}
			set
			{
				if ((this._Technology != value))
				{
					this.SendPropertyChanging();
					this._Technology = value;
					this.SendPropertyChanged("Technology");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SerialNoRfid", DbType = "Int")]
		public System.Nullable<int> SerialNoRfid
		{
			get
			{
				return this._SerialNoRfid;
			}
			set
			{
				if ((this._SerialNoRfid != value))
				{
					this.SendPropertyChanging();
					this._SerialNoRfid = value;
					this.SendPropertyChanged("SerialNoRfid");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SerialNo", DbType = "Int")]
		public System.Nullable<int> SerialNo
		{
			get
			{
				return this._SerialNo;
			}
			set
			{
				if ((this._SerialNo != value))
				{
					this.SendPropertyChanging();
					this._SerialNo = value;
					this.SendPropertyChanged("SerialNo");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_LostIndex", DbType = "Int")]
		public System.Nullable<int> LostIndex
		{
			get
			{
				return this._LostIndex;
			}
			set
			{
				if ((this._LostIndex != value))
				{
					this.SendPropertyChanging();
					this._LostIndex = value;
					this.SendPropertyChanged("LostIndex");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_LostIndexRfid", DbType = "Int")]
		public System.Nullable<int> LostIndexRfid
		{
			get
			{
				return this._LostIndexRfid;
			}
			set
			{
				if ((this._LostIndexRfid != value))
				{
					this.SendPropertyChanging();
					this._LostIndexRfid = value;
					this.SendPropertyChanged("LostIndexRfid");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Transmitters_ReceiversTransmitters", Storage="_ReceiversTransmitters", ThisKey="ID", OtherKey="TransmitterID")]
		public EntitySet<ReceiversTransmitters> ReceiversTransmitters
		{
			get
			{
				return this._ReceiversTransmitters;
			}
			set
			{
				this._ReceiversTransmitters.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="People_Transmitters", Storage="_People", ThisKey="TechnicianID", OtherKey="ID", IsForeignKey=true)]
		public People People
		{
			get
			{
				return this._People.Entity;
			}
			set
			{
				People previousValue = this._People.Entity;
				if (((previousValue != value) 
							|| (this._People.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._People.Entity = null;
						previousValue.Transmitters.Remove(this);
					}
					this._People.Entity = value;
					if ((value != null))
					{
						value.Transmitters.Add(this);
						this._TechnicianID = value.ID;
					}
					else
					{
						this._TechnicianID = default(Nullable<int>);
					}
					this.SendPropertyChanged("People");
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
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        public enum SENDER_TYP
        {
            TECHNIKER_NORMAL,
            TECHNIKER_VIRTUELL,
            NORMAL,
            VIRTUELL,
            BITECH,
            TRANSPONDER_NORMAL,
            TRANSPONDER_VIRTUELL,
            TRANSPONDER_TECHNIKER_NORMAL,
            TRANSPONDER_TECHNIKER_VIRTUELL
       }

       public bool IsVirtual {
            get {
                bool serialInVirtualRange = (this.SerialNo >= VIRTUAL_SERIAL_MIN_VALUE && this.SerialNo <= VIRTUAL_SERIAL_MAX_VALUE)
                    || (this.SerialNoRfid >= VIRTUAL_SERIAL_MIN_VALUE && this.SerialNoRfid <= VIRTUAL_SERIAL_MAX_VALUE);

                return OriginalSerialNo == null && serialInVirtualRange;
            }
        }

        public SENDER_TYP Sendertyp {
            get {
                if (this.RfidOnly) {
                    if (this.TechnicianID != null)
                        if (this.IsVirtual)
                            return SENDER_TYP.TRANSPONDER_TECHNIKER_VIRTUELL;
                        else
                            return SENDER_TYP.TRANSPONDER_TECHNIKER_NORMAL;

                    else if (this.IsVirtual)
                        return SENDER_TYP.TRANSPONDER_VIRTUELL;
                    else
                        return SENDER_TYP.TRANSPONDER_NORMAL;
                }
                else if (this.TechnicianID != null)
                    if (this.IsVirtual)
                        return SENDER_TYP.TECHNIKER_VIRTUELL;
                    else
                        return SENDER_TYP.TECHNIKER_NORMAL;
                
                else if (this.IsVirtual)
                    return SENDER_TYP.VIRTUELL;
                else if (this.Rfid && this.Regular)
                    return SENDER_TYP.BITECH;
                else
                    return SENDER_TYP.NORMAL;
            }
        }

        public bool RfidOnly
        {
            get { 
                return this.Rfid && !this.Regular;
            }
        }

        public bool Rfid
        {
            get { 
                return this.SerialNoRfid != null && this.SerialNoRfid != 0;
            }
        }

        public bool Regular
        {
            get { 
                return this.SerialNo != null && this.SerialNo != 0;
            }
        }

        public string IntelligentName {
            get {
                if (this.Name != null && this.Name.Trim() != String.Empty)
                    return this.Name;
                else if (SerialNo == SerialNoRfid && SerialNo != null)
                    return SerialNo.ToString();
                else if (SerialNo == null)
                    return SerialNoRfid.ToString();
                else if (SerialNoRfid == null)
                    return SerialNo.ToString();
                else
                    return String.Format("{0} - {1}", SerialNo, SerialNoRfid);
            }
        }

        public string SerialNumberSummary
        {
            get
            {
                if (SerialNo == null && SerialNoRfid == null) return "";
                    
                if (SerialNoRfid == null) {
                    return SerialNo.ToString();
                }
                else if (SerialNo == null) {
                    return SerialNoRfid.ToString();
                }
                else if (SerialNoRfid != SerialNo)
                {
                    return SerialNo.ToString() + " | " + SerialNoRfid.ToString();
                }
                else
                    return SerialNo.ToString();
            }
        }

        public override string ToString() {
            return String.Format("Ser{0}, RFID{1}, Orig{2}", SerialNo, SerialNoRfid, OriginalSerialNo);
        }

		private void attach_ReceiversTransmitters(ReceiversTransmitters entity)
		{
			this.SendPropertyChanging();
			entity.Transmitters = this;
		}
		
		private void detach_ReceiversTransmitters(ReceiversTransmitters entity)
		{
			this.SendPropertyChanging();
			entity.Transmitters = null;
		}
	}
}
