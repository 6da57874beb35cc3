// Part of the SQL Server Compact replacement (see SqlCeConnection.cs).
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Runs each call on one inner SQLite command: Prepared binds the open connection and its
    /// transaction and rewrites CommandText through SqlCeTranslator, and Run turns SQLite errors
    /// into SqlCeException.
    /// </summary>
    public sealed class SqlCeCommand : DbCommand
    {
        static readonly Regex AlterConstraint = new Regex(
            @"^\s*ALTER\s+TABLE\s+(\w+)\s+(ADD|DROP)\s+CONSTRAINT\s+(\w+)(.*?)[\s;]*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        readonly SqliteCommand inner = new SqliteCommand();
        SqlCeConnection connection;
        SqlCeTransaction transaction;

        public override string CommandText { get; set; }

        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlCeConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return inner.Parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SqlCeTransaction)value; }
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }

        public override int ExecuteNonQuery()
        {
            Match alter = AlterConstraint.Match(CommandText ?? "");
            if (alter.Success)
            {
                Run(() => SqlCeTranslator.AlterConstraint(connection.Inner, alter.Groups[1].Value,
                    alter.Groups[2].Value.ToUpperInvariant() == "ADD", alter.Groups[3].Value, alter.Groups[4].Value.Trim()));
                return 0;
            }
            return Run(() => Prepared().ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            object value = Run(() => Prepared().ExecuteScalar());
            // This stub turns any long result into an int, so a bigint value reads as int and one
            // outside int range throws OverflowException, where SQL Server Compact gives the
            // column's own type.
            return value is long ? (object)Convert.ToInt32(value) : value;
        }

        public new SqlCeDataReader ExecuteReader()
        {
            return (SqlCeDataReader)ExecuteDbDataReader(CommandBehavior.Default);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Run(() => new SqlCeDataReader(Prepared().ExecuteReader(behavior)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }

        SqliteCommand Prepared()
        {
            if (connection == null || connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            inner.Connection = connection.Inner;
            SqlCeTransaction current = transaction ?? connection.CurrentTransaction;
            inner.Transaction = current == null ? null : current.Inner;
            inner.CommandText = SqlCeTranslator.Translate(CommandText, IsStringParameter);
            return inner;
        }

        bool IsStringParameter(string name)
        {
            return inner.Parameters.Contains(name) && inner.Parameters[name].Value is string;
        }

        static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
        }

        static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }
    }
}
