// Stand-in for SQL Server, which can't be had on this machine: an ADO.NET provider whose commands
// rewrite the T-SQL they are given into PostgreSQL (TSqlRewriter) and hand it on to Npgsql.
// Connections and parameters are Npgsql's own; the database gets db/compat.sql for the T-SQL built-ins.
using System;
using System.Collections.Generic;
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
        /// <summary>Fills as Npgsql reads, then names each result column as the query spells it, as SQL Server does.</summary>
        protected override int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable, IDbCommand command, CommandBehavior behavior)
        {
            int rows = base.Fill(dataSet, startRecord, maxRecords, srcTable, command, behavior);
            Dictionary<string, string> names = command is StandInCommand ? ((StandInCommand)command).Names : null;
            string name;
            if (names != null)
                foreach (DataTable table in dataSet.Tables)
                    foreach (DataColumn c in table.Columns)
                        if (c.ColumnName == c.ColumnName.ToLowerInvariant() && names.TryGetValue(c.ColumnName, out name))
                            try { c.ColumnName = name; } catch (DuplicateNameException) { }
            return rows;
        }
    }

    /// <summary>A command whose T-SQL text is rewritten into PostgreSQL when it runs.</summary>
    public sealed class StandInCommand : DbCommand
    {
        private readonly NpgsqlCommand inner = new NpgsqlCommand();
        private DbConnection connection;
        private DbTransaction transaction;

        public override string CommandText { get; set; }
        /// <summary>The names of the last text run, as its query spells them.</summary>
        internal Dictionary<string, string> Names;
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

        /// <summary>The command's text rewritten for PostgreSQL; null where the batch runs statement by statement.</summary>
        private TSqlRewriter.Batch Prepared()
        {
            if (CommandType == CommandType.StoredProcedure)
            {
                inner.CommandText = TSqlRewriter.RewriteProcedureCall(CommandText, inner.Parameters);
                return null;
            }
            // a text value is sent untyped, as a literal would be: PostgreSQL reads it as the type it meets, as SQL Server
            // converts it; '' stays text, which db/compat.sql compares with a number as 0
            foreach (NpgsqlParameter p in inner.Parameters)
                if (p.Value is string && (string)p.Value != "") p.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;
            Dictionary<string, string> numeric = EmptyValues(inner.Connection);
            TSqlRewriter.Batch batch = TSqlRewriter.Parse(CommandText, numeric);
            Names = batch.Names;
            if (batch.Procedural && inner.Parameters.Count == 0) return batch;
            inner.CommandText = batch.Statements();
            return null;
        }

        private static readonly Dictionary<string, Dictionary<string, string>> emptyValues = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// What '' means for each number or date column of the database (0, or the date 1900-01-01), as SQL Server
        /// converts it; names that tables use for columns of different kinds are left out. Read once.
        /// </summary>
        private static Dictionary<string, string> EmptyValues(NpgsqlConnection connection)
        {
            lock (emptyValues)
            {
                Dictionary<string, string> names;
                if (emptyValues.TryGetValue(connection.ConnectionString, out names)) return names;
                names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using (NpgsqlCommand cmd = new NpgsqlCommand("select column_name, min(k) from (select column_name, case when data_type in ('integer', 'bigint', "
                    + "'smallint', 'numeric', 'double precision', 'real') then '0' when data_type like 'timestamp%' or data_type = 'date' then '''1900-01-01''' "
                    + "else '' end as k from information_schema.columns where table_schema in ('public', 'faxinfo')) c group by column_name "
                    + "having min(k) = max(k) and min(k) <> ''", connection))
                using (NpgsqlDataReader r = cmd.ExecuteReader())
                    while (r.Read()) names[r.GetString(0)] = r.GetString(1);
                emptyValues[connection.ConnectionString] = names;
                return names;
            }
        }

        // Npgsql fills Output and InputOutput parameters from the first row, by name
        public override int ExecuteNonQuery()
        {
            TSqlRewriter.Batch batch = Prepared();
            if (batch == null) return inner.ExecuteNonQuery();
            int affected;
            TSqlBatch.Run(inner, batch, CommandBehavior.Default, true, out affected);
            return affected;
        }

        public override object ExecuteScalar()
        {
            TSqlRewriter.Batch batch = Prepared();
            if (batch == null) return inner.ExecuteScalar();
            int affected;
            using (DbDataReader r = TSqlBatch.Run(inner, batch, CommandBehavior.Default, false, out affected))
                return r.Read() && r.FieldCount > 0 ? r.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            TSqlRewriter.Batch batch = Prepared();
            int affected;
            return batch == null ? inner.ExecuteReader(behavior) : TSqlBatch.Run(inner, batch, behavior, false, out affected);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
