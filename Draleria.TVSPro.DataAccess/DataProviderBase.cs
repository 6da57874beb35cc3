/*
 * Holds the path and hashed password of an encrypted SQL Server Compact database in static fields
 * and builds every connection from them, so Init must run before any other data access. Init
 * creates the file and its directory when missing, then runs migrations. A password change
 * compacts the file under the new password. Passwords are stored and compared only as the hash
 * text made by EncryptPassword. Helpers run plain SQL statements in sequence, copy entity
 * properties by reflection and wipe all tables.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Data.SqlServerCe;
using System.Security.Cryptography;
using System.Text;
using System.Data.Common;
using Draleria.TVSPro.Lib;
using log4net;

namespace Draleria.TVSPro.DataAccess
{
    public sealed class DataProviderBase
    {
        /// <summary>
        /// Native error number that SqlCeException reports for a wrong password; Init turns only
        /// this one into a false result.
        /// </summary>
        const int INVALID_PASSWORD_ERROR = 25028;

        private static string databaseFilePath;
        /// <summary>
        /// Holds the hash text from EncryptPassword, not the plain password; it is both the
        /// database's encryption password and what IsPasswordCorrect and ChangePassword compare
        /// against.
        /// </summary>
        private static string password;
        public static ILog log = LogManager.GetLogger(typeof(Migrations));
        
        public static string DatabaseFilePath
        {
            get
            {
                return databaseFilePath;
            }
        }

        /// <summary>
        /// Returns false only for a wrong password; any other SqlCeException from creating or
        /// migrating is logged and rethrown. The path and hash stay stored even when it fails, so
        /// later connections use them.
        /// </summary>
        public static bool Init(string dbFilePath, string passwd)
        {
            DataProviderBase.databaseFilePath = dbFilePath;
            password = EncryptPassword(passwd);
            try
            {
                MigrateDatabaseIfRequired();
                return true;
            }
            catch (SqlCeException exc)
            {
                if (exc.NativeError == INVALID_PASSWORD_ERROR)
                {
                    log.Info("Bad password for database read access");
                    return false;
                }
                else
                {
                    log.InfoFormat("SqlCeException while connecting to database. Either the password was wrong or the migrations contained invalid SQL. Message: {0}", exc.Message);
                    throw exc;
                }                
            }
        }
        
        public static void ChangePassword(string oldPassword, string newPassword)
        {
            if (!File.Exists(databaseFilePath))
            {
                throw new Exception("The database does not exist.");
            }
            // Checks the old password against the hash held in memory rather than by opening the
            // file.
            if (EncryptPassword(oldPassword) != password)
            {
                throw new InvalidPasswordException();
            }
            string encryptedNewPassword = EncryptPassword(newPassword);
            // The engine opens the file with the current password, which the connection string
            // still holds at this point.
            using (SqlCeEngine engine = new SqlCeEngine(getConnectionString()))
            {
                log.Debug("Compacting now...");
                // An empty Data Source compacts the file in place; the new password counts only
                // once the compact has succeeded.
                engine.Compact(String.Format(@"Data Source=; Password=""{0}"";Encrypt Database=True;",
                                             encryptedNewPassword));
                password = encryptedNewPassword;
            }
            log.Debug("Finished compacting db and setting passwd.");
        }

        /// <summary>
        /// When no write password is stored yet, any old password is accepted; both values go
        /// through EncryptPassword before reaching the settings table.
        /// </summary>
        public static void ChangeWritePassword(string password, string newPassword)
        {
            if (SettingProvider.IsWritePasswordSet() && !SettingProvider.IsWritePasswordCorrect(EncryptPassword(password)))
            {
                throw new InvalidPasswordException();
            }
            SettingProvider.SetWritePassword(EncryptPassword(newPassword));
        }

        public static byte[] StrToByteArray(string str)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        public static string ByteArrayToGuid(byte[] bytes)
        {
            Guid guid = new Guid(bytes);
            return guid.ToString();
        }

        /// <summary>
        /// The ASCII bytes go through MD5, whose 16-byte result is exactly what Guid needs; the
        /// result is 36 characters in 8-4-4-4-12 groups, and because Guid reads its first three
        /// fields little-endian it is not the plain hex of the hash.
        /// </summary>
        public static string EncryptPassword(string pw)
        {
            return ByteArrayToGuid(MD5.Create().ComputeHash(DataProviderBase.StrToByteArray(pw)));
        }

        /// <summary>
        /// Creation has to come first because GetConnection opens the file, and opening fails when
        /// the file does not exist.
        /// </summary>
        static void MigrateDatabaseIfRequired()
        {
            createDataBaseUnlessExists();
            using (SqlCeConnection conn = GetConnection())
            {
                Migrations.Migrate(conn);                
            }
        }

        static void createDataBaseUnlessExists()
        {
            if (!File.Exists(databaseFilePath))
            {
                log.InfoFormat("Database file does not exist in location {0}.", databaseFilePath);
                CreateAppDirectoryUnlessExists();
                using (SqlCeEngine engine = new SqlCeEngine(getConnectionString()))
                {
                    engine.CreateDatabase();
                }
            }
        }

        static void CreateAppDirectoryUnlessExists()
        {
            string dir = Path.GetDirectoryName(databaseFilePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        internal static SqlCeConnection GetConnection()
        {
            SqlCeConnection conn = new SqlCeConnection();
            conn.ConnectionString = getConnectionString();
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Reads the static fields on every call, so a changed password takes effect for every
        /// connection opened afterwards.
        /// </summary>
        private static string getConnectionString()
        {
            return String.Format(@"DataSource=""{0}""; Password=""{1}"";Encrypt Database=True;",
                               databaseFilePath, password);
        }


        //Copies all properties of a source object to a target object using reflection with controls for LINQ entity translations.
        public static void CopyObjectProperties<T>(T sourceObject, T targetObject)
        {
            PropertyInfo[] properties = targetObject.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                //Skips LINQ entities and other TVS-DTO derived types.
                if (!(property.PropertyType.UnderlyingSystemType.Name.StartsWith("EntitySet")) && !(property.PropertyType.UnderlyingSystemType.Name.StartsWith("EntityRef")) && !(property.PropertyType.Namespace.Equals("Draleria.TVSPro.DTO")))
                {
                    // Every PropertyInfo is a property, so in effect only writable properties are
                    // copied and read-only ones are skipped.
                    if (!(property.MemberType.Equals(MemberTypes.Property)) ||property.CanWrite)
                    {
                        property.SetValue(targetObject, property.GetValue(sourceObject, null), null);
                    }
                }
            }
        }

        public static void ExecuteQuery(SqlCeConnection connection, string query)
        {
            ExecuteQueries(connection, new string[] { query });
        }

        /// <summary>
        /// All statements share one command and run in array order with no transaction, so an
        /// exception stops the loop and leaves earlier statements applied.
        /// </summary>
        public static void ExecuteQueries(SqlCeConnection connection, string[] queries)
        {
            using (SqlCeCommand command = connection.CreateCommand())
            {
                foreach (string query in queries)
                {
                    command.CommandText = query;
                    log.DebugFormat("Executing query: {0}", query);
                    command.ExecuteNonQuery();
                }
            }
        }

        public static bool IsPasswordCorrect(string pw)
        {
            return DataProviderBase.password == EncryptPassword(pw);
        }

        public static void DeleteAllData()
        {
            using (SqlCeConnection connection = DataProviderBase.GetConnection())
            {
                // Rows are deleted table by table in this order, and the folders are removed
                // afterwards through FolderProvider.
                string[] tables = new string[] { "TechniciansTaggings", "FoldersTaggings", "Tags", "ReceiversTransmitters", "Transmitters", "Settings", "CalendarEntries", "TechniciansFolders", "People", "Receivers", "Addresses" };
                ExecuteQueries(connection, tables.Select(t => string.Format("DELETE FROM {0};", t)).ToArray());
                FolderProvider.DeleteAllFolders();
            }
        }
    }
    class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(){}
    }
    class EntityDoesNotExistException : Exception 
    { 
        public EntityDoesNotExistException(string s) : base(s) { } 
    } 
}
