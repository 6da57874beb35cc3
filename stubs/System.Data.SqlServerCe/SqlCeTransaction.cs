// Part of the SQL Server Compact replacement (see SqlCeConnection.cs).
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeTransaction : DbTransaction
    {
        readonly SqlCeConnection connection;
        internal readonly SqliteTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return connection; } }

        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

        public override void Commit()
        {
            try
            {
                Inner.Commit();
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
            finally
            {
                End();
            }
        }

        public override void Rollback()
        {
            try
            {
                // SQLite errors pass through unwrapped; SQL Server Compact raises SqlCeException.
                Inner.Rollback();
            }
            finally
            {
                End();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                End();
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }

        void End()
        {
            if (connection.CurrentTransaction == this)
            {
                connection.CurrentTransaction = null;
            }
        }
    }
}
