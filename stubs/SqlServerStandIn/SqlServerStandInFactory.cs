// Stand-in for SQL Server, which can't be had on this machine: an ADO.NET provider whose commands
// rewrite the T-SQL they are given into PostgreSQL (TSqlRewriter) and hand it on to Npgsql.
// Connections and parameters are Npgsql's own; the database gets db/compat.sql for the T-SQL built-ins.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection() { return new NpgsqlConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new NpgsqlParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
    }

    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }

    /// <summary>A command whose T-SQL text is rewritten into PostgreSQL when it runs.</summary>
    public sealed class StandInCommand : DbCommand
    {
        private readonly NpgsqlCommand inner = new NpgsqlCommand();
        private DbConnection connection;
        private DbTransaction transaction;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = value; inner.Connection = (NpgsqlConnection)value; }
        }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = value; inner.Transaction = (NpgsqlTransaction)value; }
        }

        public override void Cancel() { inner.Cancel(); }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new NpgsqlParameter(); }

        private NpgsqlCommand Rewritten()
        {
            inner.CommandText = CommandType == CommandType.StoredProcedure
                ? TSqlRewriter.RewriteProcedureCall(CommandText, inner.Parameters)
                : TSqlRewriter.Rewrite(CommandText);
            return inner;
        }

        // Npgsql fills Output and InputOutput parameters from the first row, by name
        public override int ExecuteNonQuery() { return Rewritten().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Rewritten().ExecuteScalar(); }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Rewritten().ExecuteReader(behavior);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
