// Replacement for Microsoft SQL Server Compact (System.Data.SqlServerCe), which can't be had here.
// It holds only the members that the project and LINQ to SQL call, and hands the storage on to
// SQLite through Mono.Data.Sqlite: one SQLite file at the connection string's DataSource. The SQL
// that the project and LINQ to SQL's SQL CE mode send is mapped to SQLite by SqlCeTranslator.
// The password is recorded in the file and checked on open; the file is not encrypted.
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Opens the one SQLite file named by DataSource or Data Source and keeps it in Inner, which
    /// commands and transactions use; State is Open exactly while Inner is set. Unlike SQL Server
    /// Compact, the password is not used to encrypt anything: Open only compares its SHA-256 hash
    /// with the one stored in the file, and a mismatch throws SqlCeException.
    /// </summary>
    public sealed class SqlCeConnection : DbConnection
    {
        internal const int INVALID_PASSWORD = 25028;
        internal const int FILE_NOT_FOUND = 25046;
        internal const int FILE_EXISTS = 25114;
        internal const int ENGINE_ERROR = 25000;
        const string PASSWORD_TABLE = "__SqlCePassword";

        string connectionString = "";
        internal SqliteConnection Inner;
        internal SqlCeTransaction CurrentTransaction;

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; }
        }

        public override string Database { get { return ""; } }

        public override string DataSource { get { return ReadDataSource(connectionString); } }

        public override string ServerVersion { get { return "4.0"; } }

        public override ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : ConnectionState.Open; }
        }

        public override void Open()
        {
            if (Inner != null)
            {
                return;
            }
            string path = DataSource;
            if (!File.Exists(path))
            {
                throw new SqlCeException("The database file cannot be found. Path = " + path, FILE_NOT_FOUND);
            }
            SqliteConnection connection = OpenFile(path);
            try
            {
                string stored = Convert.ToString(Execute(connection, "SELECT Hash FROM " + PASSWORD_TABLE));
                if (stored != HashPassword(ReadPassword(connectionString)))
                {
                    throw new SqlCeException("The password specified for the database is incorrect.", INVALID_PASSWORD);
                }
                Execute(connection, "PRAGMA foreign_keys = ON");
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            Inner = connection;
        }

        public override void Close()
        {
            if (Inner != null)
            {
                Inner.Dispose();
                Inner = null;
            }
            CurrentTransaction = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            try
            {
                // The isolation level is ignored and every transaction is begun the same way,
                // where SQL Server Compact applies the level asked for.
                CurrentTransaction = new SqlCeTransaction(this, Inner.BeginTransaction());
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
            return CurrentTransaction;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the file with the password of the connection string (SqlCeEngine.CreateDatabase).
        /// </summary>
        internal static void Create(string connectionString)
        {
            string path = ReadDataSource(connectionString);
            if (File.Exists(path))
            {
                throw new SqlCeException("The database file already exists. Path = " + path, FILE_EXISTS);
            }
            using (SqliteConnection connection = OpenFile(path))
            {
                Execute(connection, "CREATE TABLE " + PASSWORD_TABLE + " (Hash TEXT)");
                Execute(connection, "INSERT INTO " + PASSWORD_TABLE + " (Hash) VALUES (@hash)", HashPassword(ReadPassword(connectionString)));
            }
        }

        /// <summary>
        /// Records the password of newConnectionString on an open connection (SqlCeEngine.Compact).
        /// </summary>
        internal void SetPassword(string newConnectionString)
        {
            Execute(Inner, "UPDATE " + PASSWORD_TABLE + " SET Hash = @hash", HashPassword(ReadPassword(newConnectionString)));
            Execute(Inner, "VACUUM");
        }

        static SqliteConnection OpenFile(string path)
        {
            var connection = new SqliteConnection("Data Source=" + path);
            try
            {
                connection.Open();
                Execute(connection, "PRAGMA busy_timeout = 5000");
            }
            catch (SqliteException e)
            {
                connection.Dispose();
                throw SqlCeException.From(e);
            }
            return connection;
        }

        static object Execute(SqliteConnection connection, string sql, string value = null)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                if (value != null)
                {
                    command.Parameters.AddWithValue("@hash", value);
                }
                try
                {
                    return command.ExecuteScalar();
                }
                catch (SqliteException e)
                {
                    throw SqlCeException.From(e);
                }
            }
        }

        static string HashPassword(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")));
            }
        }

        internal static string ReadDataSource(string connectionString)
        {
            return Read(connectionString, "DataSource") ?? Read(connectionString, "Data Source") ?? "";
        }

        static string ReadPassword(string connectionString)
        {
            return Read(connectionString, "Password") ?? Read(connectionString, "Pwd") ?? "";
        }

        static string Read(string connectionString, string key)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object value;
            return builder.TryGetValue(key, out value) ? Convert.ToString(value) : null;
        }
    }
}
