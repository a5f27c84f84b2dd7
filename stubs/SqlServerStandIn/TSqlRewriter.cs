// Stand-in for SQL Server: rewrites the T-SQL forms that the project sends into PostgreSQL text.
// It only rewrites; PostgreSQL (with db/compat.sql and db/procedures.sql) does the work.
// A batch with variables, IF blocks or EXEC runs statement by statement (TSqlBatch).
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Turns one T-SQL command text into PostgreSQL text by editing tokens rather than building a
    /// tree. Parse tokenizes the whole text, keeps the non-space tokens in T with each one's index
    /// in All, and records parenthesis depths, which Close and every later clause rewrite rely on.
    /// It then renames words and splits the batch into statements and IF/BEGIN/END/ELSE pieces.
    /// Finally it rewrites each statement by changing each token's Text, Head or Tail, so that
    /// Batch.Text and Join rebuild the output from the edited tokens in order.
    /// </summary>
    public static class TSqlRewriter
    {
        internal enum K { Space, Word, Str, Num, Var, Sym }

        internal sealed class Tok
        {
            public K Kind; public string Text; public int Depth, Pos;
            /// <summary>Text written before and after the token, so that it can still be recognised.</summary>
            public string Head = "", Tail = "";
            public Tok(K kind, string text) { Kind = kind; Text = text; }
            public string Out { get { return Head + Text + Tail; } }
            public bool Is(string word) { return Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
            public bool IsSym(string sym) { return Kind == K.Sym && Text == sym; }
        }

        /// <summary>One piece of a batch: a statement, or IF (with its condition), BEGIN, END, ELSE.</summary>
        internal sealed class Part
        {
            public string Kind; public int From, To;
            public Part(string kind, int from, int to) { Kind = kind; From = from; To = to; }
        }

        /// <summary>A batch: its tokens with and without white space, and its pieces.</summary>
        internal sealed class Batch
        {
            public List<Tok> All, T; public List<Part> Parts = new List<Part>();
            public bool Procedural;
            /// <summary>Result column names as the query spells them (PostgreSQL gives them lower-cased).</summary>
            public Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Text(int from, int to)
            {
                if (from >= to) return "";
                StringBuilder sb = new StringBuilder();
                for (int i = T[from].Pos; i <= T[to - 1].Pos; i++) sb.Append(All[i].Out);
                return sb.ToString();
            }
        }

        /// <summary>
        /// bit, tinyint and money become int, smallint and numeric, which are wider than SQL
        /// Server's types. CAST(5 AS bit) gives 5 here, where SQL Server gives 1. A negative
        /// tinyint is accepted here. Money loses SQL Server's fixed four decimal places.
        /// </summary>
        static readonly Dictionary<string, string> TypeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "datetime", "timestamp" }, { "smalldatetime", "timestamp" }, { "nvarchar", "varchar" }, { "nchar", "char" },
            { "ntext", "text" }, { "tinyint", "smallint" }, { "bit", "int" }, { "money", "numeric" }, { "float", "float8" },
        };

        static readonly HashSet<string> StatementWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "insert", "update", "delete", "declare", "exec", "execute", "truncate", "create", "drop", "alter" };

        static readonly HashSet<string> SelectListEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "from", "into", "where", "group", "order", "union", "except", "intersect", "having" };

        /// <summary>Rewrites one T-SQL command text into PostgreSQL (statements joined by semicolons).</summary>
        public static string Rewrite(string sql, IDictionary<string, string> emptyAs = null)
        {
            return Parse(sql, emptyAs).Statements();
        }

        /// <summary>The batch's statements as PostgreSQL text, joined by semicolons.</summary>
        internal static string Statements(this Batch b)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Part p in b.Parts)
                if (p.Kind == "stmt") sb.Append(sb.Length > 0 ? ";" : "").Append(b.Text(p.From, p.To));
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

        /// <summary>Tokenizes, splits and rewrites a batch.</summary>
        internal static Batch Parse(string sql, IDictionary<string, string> emptyAs = null)
        {
            Batch b = new Batch();
            b.All = Tokenize(sql);
            b.T = new List<Tok>();
            for (int i = 0; i < b.All.Count; i++)
                if (b.All[i].Kind != K.Space) { b.All[i].Pos = i; b.T.Add(b.All[i]); }
            List<Tok> t = b.T;
            SetDepths(t);
            SpellNames(b);
            RewriteWords(t);
            if (emptyAs != null) RewriteEmptyNumbers(t, emptyAs);
            Split(b);
            foreach (Part p in b.Parts)
            {
                if (p.Kind != "stmt") continue;
                for (int i = p.From; i < p.To; i++)     // the forms inside a statement first: the rewrites of its clauses write around them
                {
                    if (t[i].Is("convert") && Next(t, i, "(")) RewriteConvert(t, i);
                    else if (t[i].Is("cast") && Next(t, i, "(")) RewriteCast(t, i);
                    else if (t[i].Is("order") && i + 1 < p.To && t[i + 1].Is("by")) RewriteOrderBy(t, i + 1, p.To);
                }
                if (t[p.From].Is("update")) RewriteUpdateFrom(t, p.From, p.To);
                if (t[p.From].Is("insert") && !t[p.From + 1].Is("into")) t[p.From].Tail += " into";
                if (t[p.From].Is("insert")) RewriteIdentityInValues(t, p.From, p.To);
                if (t[p.From].Is("delete") && p.From + 2 < p.To && t[p.From + 1].Kind == K.Word && t[p.From + 2].Is("from")) RewriteDeleteFrom(t, p.From, p.To);
                for (int i = p.From; i < p.To; i++)
                    if (t[i].Is("select")) RewriteSelect(t, i, p.To);
            }
            return b;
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
                else if (c == '\'' || (c == 'N' || c == 'n') && j < s.Length && s[j] == '\'' && (i == 0 || !char.IsLetterOrDigit(s[i - 1])))
                {
                    int b = c == '\'' ? i : j;
                    j = b + 1;
                    while (j < s.Length && (s[j] != '\'' || j + 1 < s.Length && s[j + 1] == '\'')) j += s[j] == '\'' ? 2 : 1;
                    j = Math.Min(j + 1, s.Length);
                    list.Add(new Tok(K.Str, s.Substring(b, j - b)));
                }
                else if (c == '[' || c == '"')
                {
                    // A bracketed or double-quoted name ends at the first closing ] or " here. SQL
                    // Server reads a doubled ]] or "" inside such a name as one literal character,
                    // so names containing those characters split differently.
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
                    if (j < s.Length && char.IsLetter(s[j])) list.Add(new Tok(K.Space, " "));   // 41ORDER BY is 41 ORDER BY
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
                    if (j < s.Length && "+-*/<>=!%&|^~".IndexOf(c) >= 0 && "+-*/<>=!%&|^~".IndexOf(s[j]) >= 0)
                        list.Add(new Tok(K.Space, " "));    // != -1, not the operator !=-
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
        internal static int Close(List<Tok> t, int open)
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
                else if (x.Kind == K.Var && x.Text.Equals("@@identity", StringComparison.OrdinalIgnoreCase)) { x.Kind = K.Word; x.Text = "tsql_identity()"; }
                else if (x.Is("isnull") && Next(t, i, "("))     // ISNULL(x, 0) takes the type of x
                {
                    int close = Close(t, i + 1);
                    if (t[close - 1].Kind == K.Num && t[close - 2].IsSym(",") && t[close - 2].Depth == t[i + 1].Depth + 1) t[close - 1].Text = "'" + t[close - 1].Text + "'";
                }
                else if ((x.Is("currval") || x.Is("nextval")) && i > 1 && t[i - 1].IsSym(".") && t[i - 2].Kind == K.Word)   // seq.nextval from dual
                {
                    x.Text = x.Text.ToLowerInvariant() + "('" + t[i - 2].Text + "')";
                    t[i - 2].Text = ""; t[i - 1].Text = "";
                }
                else if (x.Is("dual") && i > 0 && t[i - 1].Is("from")) { x.Text = ""; t[i - 1].Text = ""; }
                else if (x.Is("rand") && Next(t, i, "(")) x.Text = "random";
                else if ((x.Is("dateadd") || x.Is("datediff")) && Next(t, i, "(") && i + 2 < t.Count && t[i + 2].Kind == K.Word)
                    t[i + 2].Text = "'" + t[i + 2].Text + "'";
                else if (x.Kind == K.Str && i > 0 && t[i - 1].Is("as"))
                    x.Text = "\"" + x.Text.Substring(1, x.Text.Length - 2).Replace("\"", "") + "\"";
            }
        }

        static readonly HashSet<string> Comparisons = new HashSet<string> { "=", "!=", "<>", "<", ">", "<=", ">=" };

        /// <summary>
        /// '' compared with, assigned or inserted to, or ISNULL'd onto a number or date column is what SQL Server
        /// converts it to (emptyAs: column name -> 0 or the date 1900-01-01).
        /// </summary>
        static void RewriteEmptyNumbers(List<Tok> t, IDictionary<string, string> emptyAs)
        {
            Func<Tok, string> asOf = c => { string v; return c.Kind == K.Word && emptyAs.TryGetValue(c.Text, out v) ? v : null; };
            Dictionary<Tok, string> isnulls = new Dictionary<Tok, string>();   // the ")" of ISNULL(number column, '')
            for (int i = 2; i < t.Count; i++)
            {
                if (t[i].Kind != K.Str || t[i].Text != "''") continue;
                Tok before = t[i - 1], column = t[i - 2];
                string value = null;
                int open = i >= 4 && t[i - 3].IsSym("(") ? i - 3 : i >= 6 && t[i - 3].IsSym(".") && t[i - 5].IsSym("(") ? i - 5 : -1;
                if (before.IsSym(",") && open > 0 && t[open - 1].Is("isnull") && (value = asOf(column)) != null) isnulls[t[Close(t, open)]] = value;
                else if (before.Kind == K.Sym && Comparisons.Contains(before.Text))
                    value = asOf(column) ?? (isnulls.ContainsKey(column) ? isnulls[column] : null);
                else if (before.Is("when"))     // CASE x WHEN '': x is the token before the CASE's first WHEN
                    for (int k = i - 2; k > 0; k--)
                        if (t[k].Is("case") && t[k].Depth == before.Depth)
                        {
                            int w = k + 1;
                            while (w < i && !(t[w].Is("when") && t[w].Depth == before.Depth)) w++;
                            value = asOf(t[w - 1]) ?? (isnulls.ContainsKey(t[w - 1]) ? isnulls[t[w - 1]] : null);
                            break;
                        }
                if (value == null && i + 2 < t.Count && t[i + 1].Kind == K.Sym && Comparisons.Contains(t[i + 1].Text) && !(i + 3 < t.Count && t[i + 3].IsSym(".")))
                    value = asOf(t[i + 2]);
                if (value != null) t[i].Text = value;
            }
            // INSERT t (a, b) VALUES ('', '') or SELECT x, '': by the column in the same place
            for (int i = 0; i + 3 < t.Count; i++)
            {
                if (!t[i].Is("insert")) continue;
                int open = i + 1;
                while (open < t.Count && !t[open].IsSym("(") && !t[open].Is("values") && !t[open].Is("select")) open++;
                if (open >= t.Count || !t[open].IsSym("(")) continue;
                int close = Close(t, open);
                bool values = close + 2 < t.Count && t[close + 1].Is("values") && t[close + 2].IsSym("(");
                if (!values && !(close + 1 < t.Count && t[close + 1].Is("select"))) continue;
                List<Tok> columns = new List<Tok>();
                for (int k = open + 1; k < close; k++) if (t[k].Kind == K.Word && (t[k + 1].IsSym(",") || k + 1 == close)) columns.Add(t[k]);
                int item = 0, d = t[close + 1].Depth + (values ? 1 : 0);
                for (int k = close + (values ? 3 : 2); k < t.Count && t[k].Depth >= d; k++)
                {
                    if (!values && t[k].Depth == d && (t[k].Is("select") || t[k].Kind == K.Word && SelectListEnd.Contains(t[k].Text))) break;
                    if (t[k].IsSym(",") && t[k].Depth == d) { item++; continue; }
                    string value;
                    if (t[k].Text == "''" && t[k - 1].Kind == K.Sym && item < columns.Count && (value = asOf(columns[item])) != null) t[k].Text = value;
                }
            }
        }

        internal static string MapType(string type)
        {
            string pg;
            return TypeMap.TryGetValue(type, out pg) ? pg : type;
        }

        /// <summary>Splits a batch into statements and IF/BEGIN/END/ELSE (T-SQL needs no semicolons between them).</summary>
        static void Split(Batch b)
        {
            List<Tok> t = b.T;
            string kind = null;
            bool insertHasSource = false;
            int caseDepth = 0, start = -1;
            Action<int> close = end => { if (start >= 0 && end > start) b.Parts.Add(new Part(kind == "if" ? "if" : "stmt", start, end)); start = -1; };
            for (int i = 0; i < t.Count; i++)
            {
                Tok x = t[i];
                if (x.IsSym(";")) { x.Text = ""; close(i); kind = null; continue; }
                if (x.Kind == K.Var && x.Text[1] != '@') b.Procedural = true;
                if (start < 0 && x.IsSym("(") && x.Depth == 0) { start = i; kind = "select"; continue; }   // (select ...) union (select ...)
                if (x.Depth != 0 || x.Kind != K.Word) continue;
                if (x.Is("case")) { caseDepth++; continue; }
                if (x.Is("end") && caseDepth > 0) { caseDepth--; continue; }
                if (x.Is("begin") && !(i + 1 < t.Count && (t[i + 1].Is("tran") || t[i + 1].Is("transaction"))) || x.Is("end") || x.Is("else") && caseDepth == 0)
                {
                    close(i);
                    b.Parts.Add(new Part(x.Text.ToLowerInvariant(), i, i + 1));
                    b.Procedural = true;
                    kind = null;
                    continue;
                }
                Tok prev = i > 0 ? t[i - 1] : null;
                bool begins = kind == null || x.Is("if")
                    || StatementWords.Contains(x.Text) && !(x.Is("delete") && prev != null && prev.Is("on"))
                    || x.Is("set") && i + 1 < t.Count && t[i + 1].Kind == K.Var
                    || x.Is("select") && !(prev != null && (prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect"))
                        || kind == "insert" && !insertHasSource);
                if (begins)
                {
                    close(i);
                    start = x.Is("if") ? i + 1 : i;
                    kind = x.Text.ToLowerInvariant();
                    if (kind == "if" || kind == "exec" || kind == "execute" || kind == "declare") b.Procedural = true;
                    insertHasSource = false;
                }
                else if (kind == "insert" && (x.Is("values") || x.Is("select"))) insertHasSource = true;
            }
            close(t.Count);
        }

        /// <summary>TOP n becomes LIMIT n; alias = expr items become expr AS alias.</summary>
        static void RewriteSelect(List<Tok> t, int sel, int stmtEnd)
        {
            int d = t[sel].Depth;
            int i = sel + 1;
            if (i < stmtEnd && (t[i].Is("distinct") || t[i].Is("all"))) i++;
            if (i + 1 < stmtEnd && t[i].Is("top"))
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
                // PERCENT is skipped, so TOP 10 PERCENT becomes LIMIT 10 and returns ten rows. SQL
                // Server returns ten percent of the rows instead.
                if (i < stmtEnd && t[i].Is("percent")) i++;
                for (int k = top; k < i; k++) t[k].Text = "";
                int end = sel + 1;
                while (end < stmtEnd && t[end].Depth >= d
                       && !(t[end].Depth == d && (t[end].Is("union") || t[end].Is("except") || t[end].Is("intersect")))) end++;
                // a branch of a UNION keeps its LIMIT inside parentheses
                Tok before = sel > 0 ? t[sel - 1] : null;
                bool branch = end < stmtEnd && t[end].Depth == d
                    || before != null && (before.Is("union") || before.Is("all") || before.Is("except") || before.Is("intersect"));
                if (branch) t[sel].Head = "(" + t[sel].Head;
                t[end - 1].Tail += " LIMIT " + limit + (branch ? ")" : "");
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
                        t[k - 1].Tail += " AS " + alias;
                    }
                    item = k + 1;
                }
                if (atEnd) break;
            }
        }

        static readonly HashSet<string> OrderByEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "union", "except", "intersect", "for", "option", "limit", "offset" };

        /// <summary>ORDER BY sorts NULLs as SQL Server does: first ascending, last descending.</summary>
        static void RewriteOrderBy(List<Tok> t, int by, int stmtEnd)
        {
            int d = t[by].Depth;
            for (int k = by + 1; k <= stmtEnd; k++)
            {
                bool atEnd = k == stmtEnd || t[k].Depth < d || t[k].Depth == d && t[k].Kind == K.Word && OrderByEnd.Contains(t[k].Text);
                if (!atEnd && !(t[k].Depth == d && t[k].IsSym(","))) continue;
                t[k - 1].Tail += t[k - 1].Is("desc") ? " NULLS LAST" : " NULLS FIRST";
                if (atEnd) return;
            }
        }

        /// <summary>The spelling of each name: an alias as the query writes it, any other name as it first appears.</summary>
        static void SpellNames(Batch b)
        {
            List<Tok> t = b.T;
            for (int i = 1; i < t.Count; i++)
            {
                if (t[i].Kind != K.Word) continue;
                bool alias = t[i - 1].Is("as") || i + 1 < t.Count && t[i + 1].IsSym("=") && (t[i - 1].Is("select") || t[i - 1].IsSym(","));
                if (alias || !b.Names.ContainsKey(t[i].Text)) b.Names[t[i].Text] = t[i].Text;
            }
        }

        /// <summary>
        /// UPDATE t SET ... FROM t a, b WHERE ... becomes UPDATE t AS a SET ... FROM b WHERE ...;
        /// with FROM t a LEFT JOIN b ON c, each SET value is read from (SELECT value FROM LEFT JOIN b ON c).
        /// </summary>
        static void RewriteUpdateFrom(List<Tok> t, int upd, int end)
        {
            int set = -1, from = -1, where = end;
            for (int k = upd + 1; k < end; k++)
            {
                if (t[k].Depth != t[upd].Depth) continue;
                if (set < 0 && t[k].Is("set")) set = k;
                else if (set > 0 && from < 0 && t[k].Is("from")) from = k;
                else if (from > 0 && t[k].Is("where")) { where = k; break; }
            }
            if (set < 0 || from < 0 || !t[from + 1].Is(t[upd + 1].Text) || t[from + 2].Kind != K.Word) return;
            int a = from + 2;
            string alias = t[a].Is("as") ? t[++a].Text : t[a].Text;
            t[upd + 1].Tail += " AS " + alias;
            for (int k = set + 1; k < from; k++)      // SET targets take no alias in PostgreSQL
                if ((k == set + 1 || t[k - 1].IsSym(",") && t[k - 1].Depth == t[set].Depth) && Next(t, k, ".")) { t[k].Text = ""; t[k + 1].Text = ""; }
            if (t[a + 1].IsSym(","))
            {
                for (int k = from + 1; k <= a + 1; k++) t[k].Text = "";
                return;
            }
            if (!(t[a + 1].Is("left") || t[a + 1].Is("join") || t[a + 1].Is("inner"))) return;
            string joins = Join(t, a + 1, where);
            for (int k = from; k < where; k++) t[k].Text = "";
            int item = set + 1;
            for (int k = set + 1; k <= from; k++)
            {
                if (k < from && !(t[k].IsSym(",") && t[k].Depth == t[set].Depth)) continue;
                int eq = item;
                while (!t[eq].IsSym("=")) eq++;
                t[eq + 1].Head = "(SELECT " + t[eq + 1].Head;
                t[k - 1].Tail += " FROM (SELECT 1) AS stand_in_one " + joins + " LIMIT 1)";
                item = k + 1;
            }
        }

        /// <summary>
        /// INSERT ... VALUES (..., @@identity, ...) takes the identity of the insert before it: it becomes
        /// INSERT ... SELECT ... FROM (SELECT lastval()), so that lastval() is read before this row's own identity.
        /// </summary>
        static void RewriteIdentityInValues(List<Tok> t, int ins, int end)
        {
            int values = ins;
            while (values < end && !(t[values].Is("values") && t[values].Depth == t[ins].Depth)) values++;
            if (values + 1 >= end || !t[values + 1].IsSym("(")) return;
            int close = Close(t, values + 1);
            bool found = false;
            for (int k = values + 2; k < close; k++)
                if (t[k].Text == "tsql_identity()") { t[k].Text = "stand_in_identity.v"; found = true; }
            if (!found) return;
            t[values].Text = "select";
            t[values + 1].Text = "";
            t[close].Text = " from (select tsql_identity() as v) stand_in_identity";
        }

        /// <summary>DELETE a FROM t a, b WHERE ... becomes DELETE FROM t a USING b WHERE ...</summary>
        static void RewriteDeleteFrom(List<Tok> t, int del, int end)
        {
            t[del + 1].Text = "";
            for (int k = del + 3; k < end && !t[k].Is("where"); k++)
                if (t[k].IsSym(",") && t[k].Depth == t[del].Depth) { t[k].Text = " USING "; return; }
        }

        /// <summary>CONVERT(type, x[, style]) as a CAST, or as tsql_style() where a style formats a date.</summary>
        static void RewriteConvert(List<Tok> t, int conv)
        {
            int open = conv + 1, close = Close(t, open), d = t[open].Depth + 1;
            int comma1 = -1, comma2 = -1;
            for (int k = open + 1; k < close; k++)
                if (t[k].Depth == d && t[k].IsSym(",")) { if (comma1 < 0) comma1 = k; else if (comma2 < 0) comma2 = k; }
            if (comma1 < 0) return;
            t[open + 1].Text = MapType(t[open + 1].Text);
            string type = Join(t, open + 1, comma1);
            string baseType = t[open + 1].Text.ToLowerInvariant();
            bool chars = baseType == "varchar" || baseType == "char" || baseType == "text";
            string len = comma1 > open + 2 && t[open + 2].IsSym("(") ? t[open + 3].Text : null;
            for (int k = open + 1; k <= comma1; k++) t[k].Text = "";
            if (comma2 > 0 && chars)
            {
                t[conv].Text = len != null ? "left(tsql_style" : "tsql_style";
                if (len != null) t[close].Tail = ", " + len + ")" + t[close].Tail;
                return;
            }
            // For a target that is not a character type, the style argument is removed. For
            // example, CONVERT(datetime, x, 103) becomes CAST(x AS timestamp), which reads x in
            // PostgreSQL's own date format. SQL Server would parse it by style 103.
            if (comma2 > 0) for (int k = comma2; k < close; k++) t[k].Text = "";
            t[conv].Text = "CAST";
            t[close].Head = " AS " + type + t[close].Head;
        }

        static void RewriteCast(List<Tok> t, int cast)
        {
            int close = Close(t, cast + 1);
            for (int k = cast + 2; k < close; k++)
                if (t[k].Is("as") && t[k].Depth == t[cast + 1].Depth + 1) { t[k + 1].Text = MapType(t[k + 1].Text); return; }
        }

        internal static string Join(List<Tok> t, int from, int to)
        {
            StringBuilder sb = new StringBuilder();
            for (int k = from; k < to; k++) sb.Append(k > from ? " " : "").Append(t[k].Out);
            return sb.ToString();
        }
    }
}
