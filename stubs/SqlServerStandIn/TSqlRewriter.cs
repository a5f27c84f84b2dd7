// Stand-in for SQL Server: rewrites the T-SQL forms that the project sends into PostgreSQL text.
// It only rewrites; PostgreSQL (with db/compat.sql) does the work.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
    public static class TSqlRewriter
    {
        enum K { Space, Word, Str, Num, Var, Sym }

        sealed class Tok
        {
            public K Kind; public string Text; public int Depth;
            public Tok(K kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) { return Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
            public bool IsSym(string sym) { return Kind == K.Sym && Text == sym; }
        }

        static readonly Dictionary<string, string> TypeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "datetime", "timestamp" }, { "smalldatetime", "timestamp" }, { "nvarchar", "varchar" }, { "nchar", "char" },
            { "ntext", "text" }, { "tinyint", "smallint" }, { "bit", "int" }, { "money", "numeric" }, { "float", "float8" },
        };

        static readonly HashSet<string> StatementWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "insert", "update", "delete", "declare", "exec", "execute", "if", "truncate", "create", "drop", "alter" };

        static readonly HashSet<string> SelectListEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "from", "into", "where", "group", "order", "union", "except", "intersect", "having" };

        /// <summary>Rewrites one T-SQL command text into PostgreSQL.</summary>
        public static string Rewrite(string sql)
        {
            List<Tok> all = Tokenize(sql);
            List<Tok> t = all.FindAll(x => x.Kind != K.Space);
            SetDepths(t);
            RewriteWords(t);
            List<int> starts = StatementStarts(t);
            for (int s = 0; s < starts.Count; s++)
            {
                int end = s + 1 < starts.Count ? starts[s + 1] : t.Count;
                for (int i = starts[s]; i < end; i++)
                {
                    if (t[i].Is("select")) RewriteSelect(t, i, end);
                    else if (t[i].Is("convert") && Next(t, i, "(")) RewriteConvert(t, i);
                    else if (t[i].Is("cast") && Next(t, i, "(")) RewriteCast(t, i);
                }
                if (s > 0) t[starts[s]].Text = ";" + t[starts[s]].Text;
            }
            StringBuilder sb = new StringBuilder();
            foreach (Tok x in all) sb.Append(x.Text);
            return sb.ToString();
        }

        /// <summary>A stored procedure call (CommandType.StoredProcedure) as a select from the function of that name.</summary>
        public static string RewriteProcedureCall(string name, NpgsqlParameterCollection parameters)
        {
            List<string> args = new List<string>();
            foreach (NpgsqlParameter p in parameters)
                if (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput)
                    args.Add("@" + p.ParameterName.TrimStart('@'));
            return Rewrite("select * from " + name + "(" + string.Join(", ", args) + ")");
        }

        static List<Tok> Tokenize(string s)
        {
            List<Tok> list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int j = i + 1;
                if (char.IsWhiteSpace(c))
                {
                    while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
                    list.Add(new Tok(K.Space, s.Substring(i, j - i)));
                }
                else if (c == '-' && j < s.Length && s[j] == '-')
                {
                    while (j < s.Length && s[j] != '\n') j++;
                    list.Add(new Tok(K.Space, " "));
                }
                else if (c == '/' && j < s.Length && s[j] == '*')
                {
                    int e = s.IndexOf("*/", j + 1, StringComparison.Ordinal);
                    j = e < 0 ? s.Length : e + 2;
                    list.Add(new Tok(K.Space, " "));
                }
                else if (c == '\'' || (c == 'N' || c == 'n') && j < s.Length && s[j] == '\'')
                {
                    int b = c == '\'' ? i : j;
                    j = b + 1;
                    while (j < s.Length && (s[j] != '\'' || j + 1 < s.Length && s[j + 1] == '\'')) j += s[j] == '\'' ? 2 : 1;
                    j = Math.Min(j + 1, s.Length);
                    list.Add(new Tok(K.Str, s.Substring(b, j - b)));
                }
                else if (c == '[' || c == '"')
                {
                    int e = s.IndexOf(c == '[' ? ']' : '"', j);
                    j = e < 0 ? s.Length : e + 1;
                    string name = s.Substring(i + 1, j - i - 2);
                    bool plain = name.Length > 0 && !char.IsDigit(name[0]);
                    foreach (char n in name) plain &= char.IsLetterOrDigit(n) || n == '_';
                    list.Add(new Tok(K.Word, plain ? name : "\"" + name.ToLowerInvariant() + "\""));
                }
                else if (c == '@')
                {
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@')) j++;
                    list.Add(new Tok(K.Var, s.Substring(i, j - i)));
                }
                else if (char.IsDigit(c) || c == '.' && j < s.Length && char.IsDigit(s[j]))
                {
                    while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                    list.Add(new Tok(K.Num, s.Substring(i, j - i)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '#' || s[j] == '$')) j++;
                    list.Add(new Tok(K.Word, s.Substring(i, j - i)));
                }
                else
                {
                    string two = j < s.Length ? s.Substring(i, 2) : "";
                    if (two == "!=" || two == "<>" || two == "<=" || two == ">=" || two == "::" || two == "||") j++;
                    list.Add(new Tok(K.Sym, s.Substring(i, j - i)));
                }
                i = j;
            }
            return list;
        }

        static void SetDepths(List<Tok> t)
        {
            int d = 0;
            foreach (Tok x in t)
            {
                if (x.IsSym(")")) d--;
                x.Depth = d;
                if (x.IsSym("(")) d++;
            }
        }

        static bool Next(List<Tok> t, int i, string sym) { return i + 1 < t.Count && t[i + 1].IsSym(sym); }

        /// <summary>The index of the parenthesis that closes the one at open.</summary>
        static int Close(List<Tok> t, int open)
        {
            for (int i = open + 1; i < t.Count; i++)
                if (t[i].IsSym(")") && t[i].Depth == t[open].Depth) return i;
            return t.Count - 1;
        }

        static void RewriteWords(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                Tok x = t[i];
                if (x.Is("dbo") && Next(t, i, ".")) { x.Text = ""; t[i + 1].Text = ""; }
                else if (x.Kind == K.Var && x.Text.Equals("@@identity", StringComparison.OrdinalIgnoreCase)) x.Text = "lastval()";
                else if (x.Is("rand") && Next(t, i, "(")) x.Text = "random";
                else if ((x.Is("dateadd") || x.Is("datediff")) && Next(t, i, "(") && i + 2 < t.Count && t[i + 2].Kind == K.Word)
                    t[i + 2].Text = "'" + t[i + 2].Text + "'";
                else if (x.Kind == K.Str && i > 0 && t[i - 1].Is("as"))
                    x.Text = "\"" + x.Text.Substring(1, x.Text.Length - 2).Replace("\"", "") + "\"";
                else if (x.Is("declare") && i + 2 < t.Count && t[i + 1].Kind == K.Var) MapType(t[i + 2]);
            }
        }

        static void MapType(Tok x)
        {
            string pg;
            if (x.Kind == K.Word && TypeMap.TryGetValue(x.Text, out pg)) x.Text = pg;
        }

        /// <summary>Where each statement of a batch starts (T-SQL needs no semicolons between them).</summary>
        static List<int> StatementStarts(List<Tok> t)
        {
            List<int> starts = new List<int>();
            string kind = null;
            bool insertHasSource = false;
            int caseDepth = 0;
            for (int i = 0; i < t.Count; i++)
            {
                Tok x = t[i];
                if (x.IsSym(";")) { x.Text = ""; kind = null; continue; }
                if (x.Depth != 0 || x.Kind != K.Word) continue;
                if (x.Is("case")) caseDepth++;
                else if (x.Is("end") && caseDepth > 0) { caseDepth--; continue; }
                Tok prev = i > 0 ? t[i - 1] : null;
                bool begins = kind == null
                    || StatementWords.Contains(x.Text) && !(x.Is("delete") && prev != null && prev.Is("on"))
                    || x.Is("set") && i + 1 < t.Count && t[i + 1].Kind == K.Var
                    || x.Is("select") && !(prev != null && (prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect"))
                        || kind == "insert" && !insertHasSource);
                if (begins)
                {
                    starts.Add(i);
                    kind = x.Text.ToLowerInvariant();
                    insertHasSource = false;
                }
                else if (kind == "insert" && (x.Is("values") || x.Is("select"))) insertHasSource = true;
            }
            if (starts.Count == 0) starts.Add(0);
            return starts;
        }

        /// <summary>TOP n becomes LIMIT n; alias = expr items become expr AS alias.</summary>
        static void RewriteSelect(List<Tok> t, int sel, int stmtEnd)
        {
            int d = t[sel].Depth;
            int i = sel + 1;
            if (i < stmtEnd && (t[i].Is("distinct") || t[i].Is("all"))) i++;
            if (i < stmtEnd && t[i].Is("top"))
            {
                string limit;
                int top = i;
                if (t[i + 1].IsSym("("))
                {
                    int close = Close(t, i + 1);
                    limit = Join(t, i + 1, close + 1);
                    i = close + 1;
                }
                else { limit = t[i + 1].Text; i += 2; }
                if (i < stmtEnd && t[i].Is("percent")) i++;
                for (int k = top; k < i; k++) t[k].Text = "";
                int end = sel + 1;
                while (end < stmtEnd && t[end].Depth >= d
                       && !(t[end].Depth == d && (t[end].Is("union") || t[end].Is("except") || t[end].Is("intersect")))) end++;
                t[end - 1].Text += " LIMIT " + limit;
            }
            // the select list: items separated by commas at depth d
            int item = i;
            for (int k = i; k <= stmtEnd; k++)
            {
                bool atEnd = k == stmtEnd || t[k].Depth < d || t[k].Depth == d && t[k].Kind == K.Word && SelectListEnd.Contains(t[k].Text);
                if (atEnd || t[k].Depth == d && t[k].IsSym(","))
                {
                    if (k - item >= 3 && t[item].Kind == K.Word && t[item + 1].IsSym("=") && t[item + 1].Depth == d)
                    {
                        string alias = t[item].Text;
                        t[item].Text = ""; t[item + 1].Text = "";
                        t[k - 1].Text += " AS " + alias;
                    }
                    item = k + 1;
                }
                if (atEnd) break;
            }
        }

        /// <summary>CONVERT(type, x[, style]) as a CAST, or as tsql_style() where a style formats a date.</summary>
        static void RewriteConvert(List<Tok> t, int conv)
        {
            int open = conv + 1, close = Close(t, open), d = t[open].Depth + 1;
            int comma1 = -1, comma2 = -1;
            for (int k = open + 1; k < close; k++)
                if (t[k].Depth == d && t[k].IsSym(",")) { if (comma1 < 0) comma1 = k; else if (comma2 < 0) comma2 = k; }
            if (comma1 < 0) return;
            MapType(t[open + 1]);
            string type = Join(t, open + 1, comma1);
            string baseType = t[open + 1].Text.ToLowerInvariant();
            bool chars = baseType == "varchar" || baseType == "char" || baseType == "text";
            for (int k = open + 1; k <= comma1; k++) t[k].Text = "";
            if (comma2 > 0 && chars)
            {
                string len = comma1 > open + 2 && t[open + 2].IsSym("(") ? t[open + 3].Text : null;
                t[conv].Text = len != null ? "left(tsql_style" : "tsql_style";
                if (len != null) t[close].Text = "), " + len + ")";
                return;
            }
            if (comma2 > 0) for (int k = comma2; k < close; k++) t[k].Text = "";
            t[conv].Text = "CAST";
            t[close].Text = " AS " + type + ")";
        }

        static void RewriteCast(List<Tok> t, int cast)
        {
            int close = Close(t, cast + 1);
            for (int k = cast + 2; k < close; k++)
                if (t[k].Is("as") && t[k].Depth == t[cast + 1].Depth + 1) { MapType(t[k + 1]); return; }
        }

        static string Join(List<Tok> t, int from, int to)
        {
            StringBuilder sb = new StringBuilder();
            for (int k = from; k < to; k++) sb.Append(k > from ? " " : "").Append(t[k].Text);
            return sb.ToString();
        }
    }
}
