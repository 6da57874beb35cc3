// Part of the SQL Server Compact replacement (see SqlCeConnection.cs).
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
        /// newConnectionString, in the same file.
        /// </summary>
        public void Compact(string newConnectionString)
        {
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
