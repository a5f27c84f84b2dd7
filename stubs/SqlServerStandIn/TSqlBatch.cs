// Stand-in for SQL Server: runs a T-SQL batch that has variables, IF/BEGIN/END or EXEC statement by statement
// on PostgreSQL: DECLARE, SET and SELECT @v = ... keep the variables here, conditions are asked of PostgreSQL,
// every other statement goes to PostgreSQL with the variables as parameters; the last one gives the result.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;
using Tok = SqlServerStandIn.TSqlRewriter.Tok;

namespace SqlServerStandIn
{
    internal sealed class TSqlBatch
    {
        sealed class Variable { public string Type = "varchar"; public object Value = DBNull.Value; }

        readonly NpgsqlCommand command;
        readonly TSqlRewriter.Batch batch;
        readonly Dictionary<string, Variable> vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        NpgsqlCommand pending;
        int affected;

        TSqlBatch(NpgsqlCommand command, TSqlRewriter.Batch batch) { this.command = command; this.batch = batch; }

        List<Tok> T { get { return batch.T; } }

        /// <summary>Runs the batch; returns the reader of its last statement (null with nonQuery).</summary>
        public static DbDataReader Run(NpgsqlCommand command, TSqlRewriter.Batch batch, CommandBehavior behavior, bool nonQuery, out int affected)
        {
            TSqlBatch run = new TSqlBatch(command, batch);
            for (int i = 0; i < batch.Parts.Count;) i = run.Unit(i, true);
            DbDataReader reader = null;
            if (nonQuery) run.Flush();
            else
            {
                // With nothing left to return, an empty one-column result is read, where SQL
                // Server gives a reader with no result set at all.
                if (run.pending == null) run.pending = run.NewCommand("select null where false");
                reader = run.pending.ExecuteReader(behavior);
            }
            affected = run.affected;
            return reader;
        }

        /// <summary>Runs (or, with run false, skips) the statement or block at part i; returns the next part.</summary>
        int Unit(int i, bool run)
        {
            TSqlRewriter.Part p = batch.Parts[i];
            if (p.Kind == "begin")
            {
                i++;
                while (i < batch.Parts.Count && batch.Parts[i].Kind != "end") i = Unit(i, run);
                return i + 1;
            }
            if (p.Kind == "if")
            {
                bool yes = run && Convert.ToInt32(Scalar("select case when " + batch.Text(p.From, p.To) + " then 1 else 0 end", p.From, p.To)) == 1;
                i = Unit(i + 1, run && yes);
                if (i < batch.Parts.Count && batch.Parts[i].Kind == "else") i = Unit(i + 1, run && !yes);
                return i;
            }
            if (p.Kind == "stmt" && run) Statement(p.From, p.To);
            return i + 1;
        }

        void Statement(int from, int to)
        {
            Tok first = T[from];
            if (first.Is("declare")) Declare(from + 1, to);
            else if (first.Is("set") && T[from + 1].Kind == TSqlRewriter.K.Var)
                Assign(T[from + 1].Text, Scalar("select " + batch.Text(from + 3, to), from + 3, to));
            else if (first.Is("select") && from + 2 < to && T[from + 1].Kind == TSqlRewriter.K.Var && T[from + 2].IsSym("=")) SelectAssign(from, to);
            else if (first.Is("exec") || first.Is("execute")) Exec(from + 1, to);
            else
            {
                // An earlier plain statement is run with its rows thrown away, so only the batch's
                // last statement yields a result set, where SQL Server returns one for each
                // SELECT.
                Flush();
                pending = NewCommand(batch.Text(from, to), from, to);
            }
        }

        void Declare(int i, int to)
        {
            while (i < to)
            {
                Variable v = new Variable { Type = TSqlRewriter.MapType(T[i + 1].Text).ToLowerInvariant() };
                vars[T[i].Text] = v;
                int k = i + 2;
                if (k < to && T[k].IsSym("(")) k = TSqlRewriter.Close(T, k) + 1;
                int end = k;
                while (end < to && !(T[end].IsSym(",") && T[end].Depth == T[i].Depth)) end++;
                if (k < to && T[k].IsSym("=")) v.Value = Scalar("select " + batch.Text(k + 1, end), k + 1, end);
                Assign(T[i].Text, v.Value);
                i = end + 1;
            }
        }

        /// <summary>SELECT @a = x, @b = @b + y FROM ...: each row assigns in turn (so @b gathers every row's y).</summary>
        void SelectAssign(int from, int to)
        {
            int d = T[from].Depth, listEnd = from + 1;
            while (listEnd < to && !(T[listEnd].Depth == d && (T[listEnd].Is("from") || T[listEnd].Is("where") || T[listEnd].Is("order") || T[listEnd].Is("group")))) listEnd++;
            List<string> names = new List<string>(), exprs = new List<string>();
            List<bool> gather = new List<bool>();
            for (int item = from + 1; item < listEnd;)
            {
                int end = item;
                while (end < listEnd && !(T[end].IsSym(",") && T[end].Depth == d)) end++;
                string name = T[item].Text;
                bool adds = T[item + 2].Kind == TSqlRewriter.K.Var && string.Equals(T[item + 2].Text, name, StringComparison.OrdinalIgnoreCase) && T[item + 3].IsSym("+");
                names.Add(name); gather.Add(adds);
                exprs.Add(adds ? batch.Text(item + 4, end) : batch.Text(item + 2, end));
                item = end + 1;
            }
            Flush();
            using (NpgsqlCommand cmd = NewCommand("select " + string.Join(", ", exprs) + " " + batch.Text(listEnd, to), from, to))
            using (NpgsqlDataReader r = cmd.ExecuteReader())
                while (r.Read())
                    for (int c = 0; c < names.Count; c++)
                    {
                        object value = r.GetValue(c);
                        if (gather[c])
                        {
                            object current = vars[names[c]].Value;
                            value = current == DBNull.Value || value == DBNull.Value ? (object)DBNull.Value : current + value.ToString();
                        }
                        Assign(names[c], value);
                    }
        }

        /// <summary>EXEC proc a, b, @v OUTPUT: a select from the function; OUTPUT variables take its row's columns in turn.</summary>
        void Exec(int i, int to)
        {
            while (T[i].Text == "" || T[i].IsSym(".")) i++;
            string name = T[i].Text;
            List<string> args = new List<string>(), outputs = new List<string>();
            for (int item = i + 1; item < to;)
            {
                int end = item;
                while (end < to && !(T[end].IsSym(",") && T[end].Depth == T[i].Depth)) end++;
                if (end - item >= 2 && (T[end - 1].Is("output") || T[end - 1].Is("out"))) outputs.Add(T[item].Text);
                else args.Add(batch.Text(item, end));
                item = end + 1;
            }
            NpgsqlCommand call = NewCommand("select * from " + name + "(" + string.Join(", ", args) + ")", i, to);
            Flush();
            if (outputs.Count == 0) { pending = call; return; }
            using (call)
            using (NpgsqlDataReader r = call.ExecuteReader())
                if (r.Read())
                    for (int c = 0; c < outputs.Count && c < r.FieldCount; c++) Assign(outputs[c], r.GetValue(c));
        }

        void Assign(string name, object value)
        {
            Variable v;
            // An undeclared variable is made here as varchar, where SQL Server rejects a batch
            // that uses one.
            if (!vars.TryGetValue(name, out v)) vars[name] = v = new Variable();
            if (value == null || value == DBNull.Value) { v.Value = DBNull.Value; return; }
            string type = v.Type;
            if (type.Contains("int")) v.Value = Convert.ToInt32(value);
            else if (type.Contains("numeric") || type.Contains("decimal") || type.Contains("float")) v.Value = Convert.ToDecimal(value);
            else if (type.Contains("timestamp") || type.Contains("date")) v.Value = Convert.ToDateTime(value);
            else v.Value = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : value.ToString();
        }

        object Scalar(string sql, int from, int to)
        {
            Flush();
            using (NpgsqlCommand cmd = NewCommand(sql, from, to)) return cmd.ExecuteScalar();
        }

        void Flush()
        {
            if (pending == null) return;
            // Counts below zero add nothing, so a batch with no insert, update or delete reports
            // 0, where SQL Server's ExecuteNonQuery gives -1.
            using (pending) affected += Math.Max(0, pending.ExecuteNonQuery());
            pending = null;
        }

        /// <summary>A command on the batch's connection, with the variables that tokens from..to name as parameters.</summary>
        NpgsqlCommand NewCommand(string sql, int from = 0, int to = 0)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, command.Connection, command.Transaction);
            cmd.CommandTimeout = command.CommandTimeout;
            for (int k = from; k < to; k++)
            {
                Variable v;
                string name = T[k].Text.TrimStart('@');
                if (T[k].Kind != TSqlRewriter.K.Var || !vars.TryGetValue(T[k].Text, out v) || cmd.Parameters.Contains(name)) continue;
                NpgsqlDbType type = v.Type.Contains("int") ? NpgsqlDbType.Integer
                    : v.Type.Contains("numeric") || v.Type.Contains("decimal") || v.Type.Contains("float") ? NpgsqlDbType.Numeric
                    : v.Type.Contains("timestamp") || v.Type.Contains("date") ? NpgsqlDbType.Timestamp : NpgsqlDbType.Text;
                cmd.Parameters.Add(new NpgsqlParameter(name, type) { Value = v.Value });
            }
            return cmd;
        }
    }
}
