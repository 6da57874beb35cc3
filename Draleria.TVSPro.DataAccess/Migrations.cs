/*
 * Brings an SQL Server Compact database schema up to version 19, the newest this code knows.
 * Migrate reads the stored version from the SchemaInfo table and refuses any database newer than
 * that. It then applies each numbered step above the stored version, in ascending order. Each step
 * is a method returning an array of SQL statements; migrate runs them through
 * DataProviderBase.ExecuteQueries and then records the step number, so a run that stops resumes at
 * the first unrecorded step. A database without SchemaInfo counts as version 0 and receives every
 * step, starting with the creation of the base tables.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data.SqlServerCe;
using Draleria.TVSPro.Lib;
using log4net;
using System.Diagnostics;


namespace Draleria.TVSPro.DataAccess
{
    /// <summary>
    /// Holds no state of its own; every method works only through the connection passed in.
    /// </summary>
    static class Migrations
    {
        /// <summary>
        /// Runs every pending step on the given connection and returns when the counter reaches a
        /// number with no case in the switch.
        /// </summary>
        public static void Migrate(SqlCeConnection connection)
        {

            // get current database version
            int currentVersion = getCurrentVersionNumber(connection);

            // This literal must equal the highest case in the switch below. A new step needs both
            // a new case and a raised limit, or databases already at the new version would be
            // rejected as too new.
            if (currentVersion > 19) // highest migration version number
                throw new AppIsTooOldException("Bitte verwenden Sie eine aktuellere Version dieser Software. Die Datenbank ist mit der von Ihnen gestarteten Version dieser Software nicht kompatibel.");

            // i starts at the stored version and is raised before each switch, so the first step
            // run is currentVersion + 1. Example: stored 17 runs Q18 and then Q19, and then i = 20
            // reaches default and the method returns; stored 19 returns on the first pass.
            int i = currentVersion;
            while (true)
            {
                i++;
                // A new stopwatch on each pass times only that pass's step. On the default pass it
                // is started, but the method returns before anything is logged.
                Stopwatch migrationTime = new Stopwatch();
                migrationTime.Start();
                // Each case passes one step's statements and its number to migrate. The case
                // number is what gets stored as the version, so it must match the step method it
                // calls.
                switch (i)
                {
                    // Step 1 creates SchemaInfo itself, so set_version_number afterwards finds
                    // that table empty and inserts its first row.
                    case 1:
                        migrate(connection, Q01_CreateBaseTables(), i);
                        break;
                    case 2:
                        migrate(connection, Q02_DropVirtualSerials_ModifyTransmitters(), i);
                        break;
                    case 3:
                        migrate(connection, Q03_ModifyPeopleAddEmail1(), i);
                        break;
                    case 4:
                        migrate(connection, Q04_CascadingDelete(), i);
                        break;
                    case 5:
                        migrate(connection, Q05_CreateCalendarEntries(), i);
                        break;
                    case 6:
                        migrate(connection, Q06_AddTags(), i);
                        break;
                    case 7:
                        migrate(connection, Q07_SpeichermodulNummer(), i);
                        break;
                    case 8:
                        migrate(connection, Q08_FolderInfo(), i);
                        break;
                    case 9:
                        migrate(connection, Q09_DigicodeAddressesAndMemoFieldAppointments(), i);
                        break;
                    case 10:
                        migrate(connection, Q10_TransmitterHasReceivers_And_Anlagenschluessel(), i);
                        break;
                    case 11:
                        migrate(connection, Q11_DeviceKeyFolderId(), i);
                        break;
                    case 12:
                        migrate(connection, Q12_ObjektId(), i);
                        break;
                    case 13:
                        migrate(connection, Q13_BiTechnology(), i);
                        break;
                    case 14:
                        migrate(connection, Q14_BiTechnologyReceiver(), i);
                        break;
                    case 15:
                        migrate(connection, Q15_RfidSerialNoTransmitters(), i);
                        break;
                    case 16:
                        migrate(connection, Q16_MakeSerialNoNullable(), i);
                        break;
                    case 17:
                        migrate(connection, Q17_Modify_IRP(), i);
                        break;
                    case 18:
                        migrate(connection, Q18_AddRfidLostIndex(), i);
                        break;
                    case 19:
                        migrate(connection, Q19_NormalizeReceivers(), i);
                        break;
                    default:
                        return;

                }
                // Reached only after a step returned without throwing; the elapsed time includes
                // writing the version number.
                DataProviderBase.log.InfoFormat("Migration to version {0} took {1} milliseconds", i, migrationTime.ElapsedMilliseconds);
            }

        }

        /// <summary>
        /// Runs one step's statements and then stores its number. If ExecuteQueries throws, the
        /// version write is never reached, so the stored version stays at the last completed step
        /// and the next Migrate call starts with this step again.
        /// </summary>
        private static void migrate(SqlCeConnection connection, string[] queries, int version)
        {
            DataProviderBase.log.InfoFormat("Migrating database to version {0} ...", version);
            DataProviderBase.ExecuteQueries(connection, queries);
            set_version_number(connection, version);
        }

        /// <summary>
        /// Reads the stored version again to choose between creating the first SchemaInfo row and
        /// updating the existing rows.
        /// </summary>
        private static void set_version_number(SqlCeConnection connection, int version)
        {
            string sql;
            // A result of 0 means no usable version could be read. Within Migrate this happens
            // right after step 1: the new table is empty, MAX yields NULL and 0 is reported, so
            // the literal 1 written here equals the version argument in that case.
            if (getCurrentVersionNumber (connection) == 0)
                sql = "INSERT INTO SchemaInfo (Version) VALUES (1)";
            else
                sql = string.Format ("UPDATE SchemaInfo set Version = {0}", version);
            // The UPDATE has no WHERE clause and sets every row, so MAX(Version) afterwards equals
            // the new version.
            DataProviderBase.ExecuteQueries(connection, new string[] { sql });
        }

        /// <summary>
        /// Creates the initial schema, including SchemaInfo itself. Statements run in array order,
        /// so each table is created before any table whose foreign key points at it; Folders also
        /// references itself through ParentID to link a folder to its parent folder.
        /// </summary>
        private static string[] Q01_CreateBaseTables()
        {
            // TechniciansFolders and ReceiversTransmitters are link tables with composite primary
            // keys, so each pair can appear only once. VirtualSerials,
            // Transmitters.VirtualSerialID and Transmitters.History exist only until step 2
            // removes them.
            string[] queries = new string[]{
                "CREATE TABLE SchemaInfo(Version integer)",
                @"CREATE TABLE Addresses (
                  ID integer IDENTITY primary key, 
                  Adresse1 nvarchar(100) , 
                  Adresse2 nvarchar(100) , 
                  ZipCode nvarchar(20) , 
                  City nvarchar(100),
                  Country nvarchar(40),
                  CreatedAt datetime , 
                  TimeStamp datetime 
                )",
                @"CREATE TABLE Folders(
                  ID integer IDENTITY primary key, 
                  ParentID integer,
                  Name nvarchar(100) NOT NULL,
                  Name2 nvarchar(255),
                  CreatedAt datetime , 
                  TimeStamp datetime , 
                  AddressID integer,
                 constraint fk_addresses_folders foreign key (AddressID) references Addresses(ID),
                constraint fk_folders foreign key (ParentID) references Folders(ID))",
                @"CREATE TABLE Receivers (
                  ID integer IDENTITY primary key , 
                  Name nvarchar(100) NOT NULL,
                  NameRelais1 nvarchar(100),
                  NameRelais2 nvarchar(100),
                  NameRelais3 nvarchar(100),
                  NameRelais4 nvarchar(100),
                  IsDisabled bit,
                 IsRelais1Disabled bit,
                 IsRelais2Disabled bit,
                 IsRelais3Disabled bit,
                 IsRelais4Disabled bit,
                 Relais1Duration int, 
                  Relais2Duration int, 
                  Relais3Duration int, 
                  Relais4Duration int, 
                  Relais1Function tinyint, 
                  Relais2Function tinyint, 
                  Relais3Function tinyint, 
                  Relais4Function tinyint, 
                  FolderID integer NOT NULL,
                  CreatedAt datetime , 
                  TimeStamp datetime ,
                 constraint fk_receivers_folders foreign key (FolderID) references Folders(ID))",
                 @"CREATE TABLE People (
                  ID integer IDENTITY primary key , 
                  FolderID integer,
                  Name nvarchar(100) NOT NULL,
                  FirstName nvarchar(100) , 
                  Email2 nvarchar(255),
                  Phone1 nvarchar(100) , 
                  Phone2 nvarchar(100) , 
                  MobilePhone1 nvarchar(100) , 
                  MobilePhone2 nvarchar(100) , 
                  Fax nvarchar(100) , 
                  InstantMessenger nvarchar(100) , 
                  AddressID integer,
                  CreatedAt datetime , 
                  TimeStamp datetime, 
                 constraint fk_addresses_people foreign key (AddressID) references Addresses(ID),
                constraint fk_folder_people foreign key (FolderID) references Folders(ID))",
                 @"CREATE TABLE TechniciansFolders (
                  TechnicianID integer NOT NULL,
                  FolderID integer NOT NULL,
                  CreatedAt datetime , 
                  TimeStamp datetime , 
                 constraint pk_technicians_folders primary key (TechnicianID, FolderID),
                constraint fk_tf_people foreign key (TechnicianID) references People(ID),
                 constraint fk_tf_folders foreign key (FolderID) references Folders(ID))",
                 @"CREATE TABLE CalendarEntries (
                  ID integer IDENTITY primary key , 
                  Name nvarchar(100) NOT NULL,
                  TechnicianID integer NOT NULL,
                  StartDate datetime , 
                  EndDate datetime , 
                  CreatedAt datetime , 
                  TimeStamp datetime , 
                 constraint fk_calendar_technicians foreign key (TechnicianID) references People(ID))",
                 @"CREATE TABLE Settings (
                  SettingKey nvarchar(20) primary key , 
                  Value nvarchar(255),
                  CreatedAt datetime , 
                  TimeStamp datetime 
                )",
                 @"CREATE TABLE VirtualSerials(
                  ID integer IDENTITY primary key,
                  IsUsed bit DEFAULT 0,
                  SerialNo integer NOT NULL,
                  CreatedAt datetime , 
                  TimeStamp datetime 
                )",
                 @"CREATE TABLE Transmitters(
                  ID integer IDENTITY primary key,
                  Name nvarchar(100) NOT NULL,
                  SerialNo integer NOT NULL,
                  OriginalSerialNo integer,
                  LostIndex tinyint DEFAULT 0,
                  VirtualSerialID integer,
                  TechnicianID integer,
                  History ntext,
                 CreatedAt datetime , 
                  TimeStamp datetime ,
                  constraint fk_transmitters_technicians foreign key (TechnicianID) references People(ID),
                  constraint fk_transmitters_vserials foreign key (VirtualSerialID) references VirtualSerials(ID))",
                  @"CREATE TABLE ReceiversTransmitters (
                  ReceiverID integer NOT NULL,
                  TransmitterID integer NOT NULL,
                  T1Relais tinyint, 
                  T2Relais tinyint, 
                  T3Relais tinyint, 
                  T4Relais tinyint, 
                  T1SwitchesOn bit, 
                  T2SwitchesOn bit, 
                  T3SwitchesOn bit, 
                  T4SwitchesOn bit,  
                  CreatedAt datetime , 
                  TimeStamp datetime , 
                 constraint pk_ReceiversTransmitters primary key (ReceiverID, TransmitterID),
                constraint fk_rt_rec foreign key (ReceiverID) references Receivers(ID),
                 constraint fk_rt_trans foreign key (TransmitterID) references Transmitters(ID))"
                };
            return queries;
        }

        /// <summary>
        /// The order is required. The foreign key must be dropped before the column it uses, and
        /// both must go before VirtualSerials, because a table cannot be dropped while a constraint
        /// still references it.
        /// </summary>
        static string[] Q02_DropVirtualSerials_ModifyTransmitters()
        {
            string[] queries = new string[]{
                "ALTER TABLE Transmitters DROP Constraint fk_transmitters_vserials;",
                "ALTER TABLE Transmitters DROP Column VirtualSerialID;",
                "ALTER TABLE Transmitters DROP Column History;",
                "DROP TABLE VirtualSerials;"
             };
            return queries;
        }

        /// <summary>
        /// Email1 is added here, while Email2 has existed since step 1; People and Folders each
        /// gain an ntext Comment column.
        /// </summary>
        static string[] Q03_ModifyPeopleAddEmail1()
        {
            return new string[] {
                "ALTER TABLE People ADD COLUMN Email1 nvarchar(255)",
                "ALTER TABLE People ADD COLUMN Comment ntext",
                "ALTER TABLE Folders ADD COLUMN Comment ntext"
            };
        }

        /// <summary>
        /// Each foreign key is dropped and re-added under the same name with ON DELETE CASCADE ON
        /// UPDATE CASCADE. Deleting an address then removes its folders and people, and deleting a
        /// folder removes its receivers. Deleting a person removes their TechniciansFolders rows,
        /// calendar entries and transmitters, and deleting a receiver removes its
        /// ReceiversTransmitters rows. Keys not listed here, such as fk_folders and fk_rt_trans,
        /// keep their original rules.
        /// </summary>
        static string[] Q04_CascadingDelete()
        {
            return new string[] {
                "ALTER TABLE Folders DROP CONSTRAINT fk_addresses_folders;",
                "ALTER TABLE Folders ADD  constraint fk_addresses_folders foreign key (AddressID) references Addresses(ID) ON DELETE CASCADE ON UPDATE CASCADE;",
                "ALTER TABLE Receivers DROP constraint fk_receivers_folders;",
                "ALTER TABLE Receivers ADD constraint fk_receivers_folders foreign key (FolderID) references Folders(ID)  ON DELETE CASCADE ON UPDATE CASCADE",
                "ALTER TABLE People DROP constraint fk_addresses_people;",
                "ALTER TABLE People ADD constraint fk_addresses_people foreign key (AddressID) references Addresses(ID)  ON DELETE CASCADE ON UPDATE CASCADE;",
                "ALTER TABLE TechniciansFolders DROP constraint fk_tf_people;",
                "ALTER TABLE TechniciansFolders ADD constraint fk_tf_people foreign key (TechnicianID) references People(ID) ON DELETE CASCADE ON UPDATE CASCADE;",
                "ALTER TABLE CalendarEntries DROP constraint fk_calendar_technicians;",
                "ALTER TABLE CalendarEntries ADD constraint fk_calendar_technicians foreign key (TechnicianID) references People(ID) ON DELETE CASCADE ON UPDATE CASCADE;",
                "ALTER TABLE Transmitters DROP constraint fk_transmitters_technicians;",
                "ALTER TABLE Transmitters ADD constraint fk_transmitters_technicians foreign key (TechnicianID) references People(ID) ON DELETE CASCADE ON UPDATE CASCADE; ",
                "ALTER TABLE ReceiversTransmitters DROP constraint fk_rt_rec",
                "ALTER TABLE ReceiversTransmitters ADD constraint fk_rt_rec foreign key (ReceiverID) references Receivers(ID) ON DELETE CASCADE ON UPDATE CASCADE;"
            };
        }


        /// <summary>
        /// CalendarEntries already exists from step 1; this step only adds an optional FolderID
        /// with a foreign key to Folders, without cascade rules.
        /// </summary>
        static string[] Q05_CreateCalendarEntries()
        {
            return new string[] {
                "ALTER TABLE CalendarEntries ADD COLUMN FolderID int;",
                "ALTER TABLE CalendarEntries ADD CONSTRAINT fk_ce_f foreign key (FolderID) references Folders(ID);"
            };
        }

        /// <summary>
        /// DeviceKey defaults to sixteen spaces, which fills its fixed nchar(16) width. Tags stores
        /// NameLower next to Name. The two link tables join tags to Folders and to People (through
        /// TechnicianID), and their composite keys allow each tag only once per folder or person.
        /// </summary>
        static string[] Q06_AddTags()
        {
            return new string[] {
                "ALTER TABLE CalendarEntries ADD COLUMN Remark nvarchar(255);",
                "ALTER TABLE Transmitters ADD COLUMN IsUseKey bit DEFAULT 1;",
                "ALTER TABLE Receivers ADD COLUMN IsUseKey bit DEFAULT 1;",
                "ALTER TABLE Folders ADD COLUMN IsUseKey bit DEFAULT 1;",
                "ALTER TABLE Folders ADD COLUMN DeviceKey nchar(16) DEFAULT '                ';",
                "CREATE TABLE Tags (   ID integer IDENTITY primary Key,      Name nvarchar(50) NOT NULL,    NameLower nvarchar(50) NOT NULL );",
                "CREATE TABLE FoldersTaggings (   TagID integer NOT NULL,    FolderID integer NOT NULL,    constraint pk_folders_taggings primary key (TagID, FolderID),   constraint fk_tf_tags foreign key (TagID) references Tags(ID),    constraint fk_tf_tagsfolders foreign key (FolderID) references Folders(ID))",
                "CREATE TABLE TechniciansTaggings (   TagID integer NOT NULL,    TechnicianID integer NOT NULL,    constraint pk_tech_taggings primary key (TagID, TechnicianID),   constraint fk_tt_tags foreign key (TagID) references Tags(ID),    constraint fk_tt_techn foreign key (TechnicianID) references People(ID))"
            };
        }

        /// <summary>
        /// Receivers gain SpeicherModulId; rows inserted later without a value get 0.
        /// </summary>
        static string[] Q07_SpeichermodulNummer()
        {
            return new string[] {
                "ALTER TABLE Receivers ADD COLUMN SpeicherModulId int DEFAULT 0;"
            };
       }

        /// <summary>
        /// Adds a free-text FolderInfo column of up to 255 characters to Folders.
        /// </summary>
        static string[] Q08_FolderInfo()
        {
            return new string[] {
                "ALTER TABLE Folders ADD COLUMN FolderInfo nvarchar(255);"
            };
        }

        /// <summary>
        /// DigiCode goes on Addresses and Notes on CalendarEntries; both columns are nullable.
        /// </summary>
        static string[] Q09_DigicodeAddressesAndMemoFieldAppointments()
        {
            return new string[] {
                "ALTER TABLE Addresses ADD COLUMN DigiCode nvarchar(20);",
                "ALTER TABLE CalendarEntries ADD COLUMN Notes nvarchar(255);"
            };
        }

        /// <summary>
        /// Adds only the IsFreeVirtual flag to Transmitters, with default 0.
        /// </summary>
        static string[] Q10_TransmitterHasReceivers_And_Anlagenschluessel()
        {
            return new string[] {
                "ALTER TABLE Transmitters ADD COLUMN IsFreeVirtual bit DEFAULT 0;" 
            };
        }
        
        /// <summary>
        /// DeviceKeyFolderID is dropped again in step 12, so on a fresh database it exists only
        /// between these two steps.
        /// </summary>
        static string[] Q11_DeviceKeyFolderId()
        {
            return new string[] {
                "ALTER TABLE Transmitters ADD COLUMN DeviceKeyFolderID int;"
            };
        }

        /// <summary>
        /// The ObjektID columns are added before DeviceKeyFolderID is removed; both new columns are
        /// nullable.
        /// </summary>
        static string[] Q12_ObjektId()
        {
            return new string[] {
                "ALTER TABLE Folders ADD COLUMN ObjektID int;",
                "ALTER TABLE Transmitters ADD COLUMN ObjektID int;",
                "ALTER TABLE Transmitters DROP COLUMN DeviceKeyFolderID;"
            };
        }

        /// <summary>
        /// Technology is a tinyint with default 0. The two bit flags on ReceiversTransmitters mark
        /// RFID relays A and B for each receiver–transmitter pair.
        /// </summary>
        static string[] Q13_BiTechnology()
        {
            return new string[]{
                "ALTER TABLE Transmitters ADD COLUMN Technology tinyint DEFAULT 0;",
                "ALTER TABLE ReceiversTransmitters ADD COLUMN RfidRelaisA bit DEFAULT 0;",
                "ALTER TABLE ReceiversTransmitters ADD COLUMN RfidRelaisB bit DEFAULT 0;"
            };
        }

        /// <summary>
        /// IsRfid is added both to Receivers and to each receiver–transmitter link; step 19 later
        /// sets NULL values in Receivers.IsRfid to 0.
        /// </summary>
        static string[] Q14_BiTechnologyReceiver()
        {
            return new string[]{
                "ALTER TABLE Receivers ADD COLUMN IsRfid bit DEFAULT 0;",
                "ALTER TABLE ReceiversTransmitters ADD COLUMN IsRfid bit DEFAULT 0;"
            };
        }

        /// <summary>
        /// SerialNoRfid is nullable, unlike SerialNo as it stands until step 16.
        /// </summary>
        static string[] Q15_RfidSerialNoTransmitters()
        {
            return new string[]{
                "ALTER TABLE Transmitters ADD COLUMN SerialNoRfid integer;"
            };
        }

        /// <summary>
        /// SQL CE Column VisualEdit -> Eigenschaften -> Datenbank-spezifisch -> Automatischer Wert -> Ja
        /// </summary>
        static string[] Q16_MakeSerialNoNullable()
        {
            // Rebuilds SerialNo without NOT NULL. Values are copied into SerialNoTEMP, SerialNo is
            // dropped and re-added, and the values are copied back. Each copy must finish before
            // the drop that follows it, or the serial numbers would be lost.
            return new string[]{
                "ALTER TABLE Transmitters ADD COLUMN SerialNoTEMP integer;",
                "UPDATE Transmitters SET SerialNoTEMP = SerialNo;",
                "ALTER TABLE Transmitters DROP COLUMN SerialNo;",
                "ALTER TABLE Transmitters ADD COLUMN SerialNo integer;",
                "UPDATE Transmitters SET SerialNo = SerialNoTEMP;",
                "ALTER TABLE Transmitters DROP COLUMN SerialNoTEMP;"
            };
        }

        /// <summary>
        /// Uses the same copy, drop and re-add sequence as step 16 to change LostIndex from tinyint
        /// to integer. The re-added column is declared without the DEFAULT 0 it had in step 1.
        /// </summary>
        static string[] Q17_Modify_IRP()
        {
            return new string[]{
                "ALTER TABLE Transmitters ADD COLUMN LostIndexTmp integer;",
                "UPDATE Transmitters SET LostIndexTmp = LostIndex;",
                "ALTER TABLE Transmitters DROP COLUMN LostIndex;",
                "ALTER TABLE Transmitters ADD COLUMN LostIndex integer;",
                "UPDATE Transmitters SET LostIndex = LostIndexTmp;",
                "ALTER TABLE Transmitters DROP COLUMN LostIndexTmp;",
            };
        }

        /// <summary>
        /// Adds LostIndexRfid as a nullable integer, alongside the SerialNoRfid column from step
        /// 15.
        /// </summary>
        static string[] Q18_AddRfidLostIndex()
        {
            return new string[]{
                "ALTER TABLE Transmitters ADD COLUMN LostIndexRfid integer;"
            };
        }

        /// <summary>
        /// This step changes data only, not the schema: Receivers rows with a NULL IsRfid get 0,
        /// the same value as the column default from step 14.
        /// </summary>
        static string[] Q19_NormalizeReceivers()
        {
            return new string[]{
                "Update Receivers set IsRfid = 0 where IsRfid IS NULL;"
            };
        }

        /// <summary>
        /// Returns the highest stored version, or 0 when it cannot be read.
        /// </summary>
        static int getCurrentVersionNumber(SqlCeConnection connection)
        {
            // On a database without SchemaInfo the query fails with SqlCeException; on an empty
            // table MAX returns DBNull.
            string sql = "select MAX(Version) as v from SchemaInfo";  // the table exists since like ever
            SqlCeCommand command = connection.CreateCommand();
            command.CommandText = sql;
            int currentVersion = 0;
            try
            {                
                object v = command.ExecuteScalar();
                // Convert.ToInt32 throws InvalidCastException for DBNull. Both exceptions are
                // caught and ignored below, so a new database and an empty SchemaInfo both give
                // version 0.
                currentVersion = Convert.ToInt32(v);
            }
            catch (SqlCeException)
            {
            }
            catch (InvalidCastException)
            {
            }
            finally
            {
                // Disposed in finally, so the command is released even when the query throws.
                command.Dispose();
            }
            return currentVersion;
        }


    }

}
