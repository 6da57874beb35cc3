// Part of the SQL Server Compact replacement (see SqlCeConnection.cs).
using System.IO;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void CreateDatabase()
        {
            SqlCeConnection.Create(connectionString);
        }

        /// <summary>
        /// Opens the database with this engine's password, then moves it to the password of
        /// newConnectionString. As in SQL Server Compact, the new connection string names the
        /// file to create, which must not exist; only an empty Data Source (in place) is
        /// supported here.
        /// </summary>
        public void Compact(string newConnectionString)
        {
            string destination = SqlCeConnection.ReadDataSource(newConnectionString ?? "");
            if (File.Exists(destination))
            {
                throw new SqlCeException("The database file already exists. Path = " + destination, SqlCeConnection.FILE_EXISTS);
            }
            if (destination.Length > 0)
            {
                throw new NotSupportedException("Only compacting in place is supported.");
            }
            using (var connection = new SqlCeConnection { ConnectionString = connectionString })
            {
                connection.Open();
                connection.SetPassword(string.IsNullOrEmpty(newConnectionString) ? connectionString : newConnectionString);
            }
        }

        public void Dispose()
        {
        }
    }
}
