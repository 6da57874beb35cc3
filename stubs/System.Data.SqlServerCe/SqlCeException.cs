// Part of the SQL Server Compact replacement (see SqlCeConnection.cs): every engine error reaches
// the caller as SqlCeException.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [Serializable]
    public sealed class SqlCeException : DbException
    {
        readonly int nativeError;

        public SqlCeException(string message, int nativeError)
            : base(message)
        {
            this.nativeError = nativeError;
        }

        SqlCeException(string message, Exception inner)
            : base(message, inner)
        {
            nativeError = SqlCeConnection.ENGINE_ERROR;
        }

        public int NativeError
        {
            get { return nativeError; }
        }

        internal static SqlCeException From(SqliteException e)
        {
            return new SqlCeException(e.Message, e);
        }
    }
}
