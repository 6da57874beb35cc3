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
        /// newConnectionString; a different DataSource there gets a copy of the database.
        /// </summary>
        public void Compact(string newConnectionString)
        {
            string source = SqlCeConnection.ReadDataSource(connectionString);
            string target = SqlCeConnection.ReadDataSource(newConnectionString ?? "");
            using (var connection = new SqlCeConnection { ConnectionString = connectionString })
            {
                connection.Open();
                if (target.Length > 0 && Path.GetFullPath(target) != Path.GetFullPath(source))
                {
                    connection.Close();
                    File.Copy(source, target);
                    connection.ConnectionString = connectionString.Replace(source, target);
                    connection.Open();
                }
                connection.SetPassword(string.IsNullOrEmpty(newConnectionString) ? connectionString : newConnectionString);
            }
        }

        public void Dispose()
        {
        }
    }
}
