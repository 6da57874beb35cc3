namespace Draleria.TVSPro.Main.Properties
{
    using System.Configuration;

    /// <summary>
    /// The program's settings. Application-scoped values are set by the installer in the config
    /// file (an unreplaced "@...@" placeholder means "not configured"); user-scoped values are
    /// written back by the program.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("@system@")]
        public string system
        {
            get { return (string)this["system"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("@systemRadio@")]
        public string systemRadio
        {
            get { return (string)this["systemRadio"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("@systemRfid@")]
        public string systemRfid
        {
            get { return (string)this["systemRfid"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("@language@")]
        public string DefaultLanguage
        {
            get { return (string)this["DefaultLanguage"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Draleria")]
        public string ApplicationFolderCompanyName
        {
            get { return (string)this["ApplicationFolderCompanyName"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Teletaster IRP")]
        public string ApplicationFolderName
        {
            get { return (string)this["ApplicationFolderName"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("TeletasterIRP.sdf")]
        public string databasename
        {
            get { return (string)this["databasename"]; }
        }

        /// <summary>
        /// Address of the update feed; the program asks for it with "." and its language appended.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://updates.example/updates/rfid.xml")]
        public string UpdateUrl
        {
            get { return (string)this["UpdateUrl"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Language
        {
            get { return (string)this["Language"]; }
            set { this["Language"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeSettings
        {
            get { return (bool)this["UpgradeSettings"]; }
            set { this["UpgradeSettings"] = value; }
        }

        [UserScopedSetting]
        public WINDOWPLACEMENT WindowPlacement
        {
            get { return (WINDOWPLACEMENT)this["WindowPlacement"]; }
            set { this["WindowPlacement"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ReceiverID
        {
            get { return (int)this["ReceiverID"]; }
            set { this["ReceiverID"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int TransmitterID
        {
            get { return (int)this["TransmitterID"]; }
            set { this["TransmitterID"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("CurrentCustomer")]
        public string IncludeInReport
        {
            get { return (string)this["IncludeInReport"]; }
            set { this["IncludeInReport"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontIncludeTransmittersInReport
        {
            get { return (bool)this["DontIncludeTransmittersInReport"]; }
            set { this["DontIncludeTransmittersInReport"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontIncludeTechniciansInReport
        {
            get { return (bool)this["DontIncludeTechniciansInReport"]; }
            set { this["DontIncludeTechniciansInReport"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontIncludeVirtualsInReport
        {
            get { return (bool)this["DontIncludeVirtualsInReport"]; }
            set { this["DontIncludeVirtualsInReport"] = value; }
        }
    }
}
