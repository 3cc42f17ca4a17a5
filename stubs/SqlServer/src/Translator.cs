// Stands in for SQL Server: rewrites T-SQL expressions and queries into SQLite SQL, and works out the SQL Server
// type of each column a SELECT returns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Walks the token list and writes SQLite text into one shared builder: One dispatches on token
    /// kind, while names and keywords branch into rewrites for TOP, OFFSET, APPLY and function
    /// calls. Sub renders a token range to a string by marking the builder, emitting, then cutting
    /// it back. TOP cannot put its LIMIT where it stands, so it queues text in before, keyed by the
    /// token index at which Emit inserts it. Infer types select lists from the last SELECT to the
    /// first, filling aliases so that earlier items can look up names typed later.
    /// </summary>
    class Translator
    {
        const StringComparison OIC = StringComparison.OrdinalIgnoreCase;
        readonly Session S;
        readonly List<Tok> T;
        readonly StringBuilder sb = new StringBuilder();
        readonly Dictionary<int, string> before = new Dictionary<int, string>();
        public HashSet<int> Skip = new HashSet<int>();
        Dictionary<string, SqlType> aliases;

        public Translator(Session s, List<Tok> t) { S = s; T = t; }

        public string Sub(int a, int b)
        {
            int mark = sb.Length;
            Emit(a, b);
            var r = sb.ToString(mark, sb.Length - mark);
            sb.Length = mark;
            return r;
        }

        void Add(string s) => sb.Append(' ').Append(s);

        void Emit(int a, int b)
        {
            for (int i = a; i < b;)
            {
                if (before.TryGetValue(i, out var ins)) { sb.Append(ins); before.Remove(i); }
                if (Skip.Contains(i)) { i++; continue; }
                i = One(i, b);
            }
            if (before.TryGetValue(b, out var end)) { sb.Append(end); before.Remove(b); }
        }

        int One(int i, int b)
        {
            var t = T[i];
            switch (t.Kind)
            {
                // Only text starting with a yyyy-mm-dd or yyyymmdd date is read as a date; other
                // formats SQL Server accepts for a date comparison, such as '01/02/2020', are
                // compared as plain text here.
                case K.Str: Add(DateSide(i) && Regex.IsMatch(t.Text, @"^\s*\d{4}-?\d\d-?\d\d([ T]|\s*$)") ? "tsql_dt(" + Lexer.Lit(t.Text) + ")" : Lexer.Lit(t.Text)); return i + 1;
                case K.Hex: Add("X'" + (t.Text.Length % 2 == 1 ? "0" : "") + t.Text + "'"); return i + 1;
                case K.Op:
                    if (t.Text == "+") Add(IsStringy(i - 1, true) || IsStringy(i + 1, false) ? "||" : "+");
                    else Add(t.Text == "!<" ? ">=" : t.Text == "!>" ? "<=" : t.Text);
                    return i + 1;
                case K.Var: Add(DateSide(i) && S.VarType(t.Text)?.IsString == true ? "tsql_dt(" + VarRef(t.Text) + ")" : VarRef(t.Text)); return i + 1;
                case K.Open when IsHint(i): return i + 3;
                case K.Word:
                case K.Quoted: return Name(i, b);
                default: Add(t.Text); return i + 1;
            }
        }

        static readonly string[] Cmp = { "=", "<>", "!=", "<", ">", "<=", ">=", "!<", "!>" };

        /// <summary>Whether the value at <paramref name="i"/> is compared with a date column (SQL Server then reads text as a date).</summary>
        bool DateSide(int i)
        {
            bool IsDate(int k) => k >= 0 && k < T.Count && T[k].IsName && S.ColumnType(T[k].Text)?.Family == 't';
            int m = i + 2;
            while (m + 2 < T.Count && T[m + 1].Kind == K.Dot && T[m + 2].IsName) m += 2;
            return i > 0 && ((T[i - 1].Kind == K.Op && Cmp.Contains(T[i - 1].Text) || T[i - 1].Is("BETWEEN")) && IsDate(i - 2)
                             || T[i - 1].Is("AND") && i > 3 && T[i - 3].Is("BETWEEN") && IsDate(i - 4))
                   || i + 1 < T.Count && T[i + 1].Kind == K.Op && Cmp.Contains(T[i + 1].Text) && IsDate(m);
        }

        string VarRef(string name)
        {
            if (name.StartsWith("@@")) return Global(name.Substring(2).ToUpperInvariant());
            return S.IsTableVar(name) ? "temp." + Lexer.Quote(name) : name;
        }

        string Global(string n)
        {
            switch (n)
            {
                case "ROWCOUNT": return "@__rowcount";
                case "ERROR": return "@__error";
                case "IDENTITY": return "last_insert_rowid()";
                case "TRANCOUNT": return S.TranCount.ToString();
                case "VERSION": return Lexer.Lit(Session.Version);
                case "SPID": return S.Spid.ToString();
                case "SERVERNAME": case "SERVICENAME": return Lexer.Lit(Environment.MachineName);
                // @@FETCH_STATUS and any other unlisted @@ name become NULL here, whereas SQL
                // Server gives the fetch status, or rejects an unknown @@ name as an undeclared
                // variable.
                default: return "NULL";
            }
        }

        int Name(int i, int b)
        {
            var parts = new List<Tok> { T[i] };
            int j = i + 1;
            while (j < b && T[j].Kind == K.Dot)
            {
                if (j + 1 < b && (T[j + 1].IsName || T[j + 1].IsOp("*"))) { parts.Add(T[j + 1]); j += 2; }
                else if (j + 1 < b && T[j + 1].Kind == K.Dot) { parts.Add(null); j++; }
                else break;
            }
            if (parts.Count == 1 && T[i].Kind == K.Word) return Keyword(i, b);
            if (parts.Count == 2 && parts[1] != null && Applies().TryGetValue(parts[0].Text, out var cols) && cols.FindIndex(c => c.Equals(parts[1].Text, OIC)) is int ci && ci >= 0)
            {
                Add("json_extract(" + Lexer.Quote(parts[0].Text) + ".value, '$[" + ci + "]')");
                return j;
            }
            if (parts.Count >= 2 && IsDbo(parts[0])) parts.RemoveAt(0);
            else if (parts.Count >= 3 && (parts[1] == null || IsDbo(parts[1])))
            {
                var prefix = S.DbPrefix(parts[0].Text);
                parts.RemoveRange(0, 2);
                Add(prefix + string.Join(".", parts.Select(Part)));
                return j;
            }
            if (parts.Count == 2 && parts[0].Kind == K.Word && (parts[0].Is("sys") || parts[0].Is("INFORMATION_SCHEMA")))
            {
                Add(S.Meta(parts[0].Text + "." + parts[1].Text));
                return j;
            }
            Add(string.Join(".", parts.Select(Part)));
            return j;
        }

        static bool IsDbo(Tok t) => t != null && t.IsName && t.Text.Equals("dbo", OIC);

        static string Part(Tok t) => t.Kind == K.Quoted ? Lexer.Quote(t.Text) : t.Text.StartsWith("#") ? "temp." + Lexer.Quote(t.Text) : t.Text;

        int Keyword(int i, int b)
        {
            var t = T[i];
            if (t.Text.StartsWith("#")) { Add("temp." + Lexer.Quote(t.Text)); return i + 1; }
            if (t.Is("TOP")) return Top(i, b);
            if (t.IsAny("CROSS", "OUTER") && i + 2 < b && T[i + 1].Is("APPLY") && T[i + 2].Kind == K.Open) return Apply(i);
            // Table hints such as NOLOCK are dropped, so they change no locking or isolation,
            // unlike SQL Server.
            if (t.Is("WITH") && i + 1 < b && IsHint(i + 1)) return i + 1;
            if (t.Is("OFFSET") && FindWord(i + 1, b, "ROWS", "ROW") > 0) return Offset(i, b);
            if (i + 1 < b && T[i + 1].Kind == K.Open && !IsHint(i + 1)) return Func(i, b, t.Text.ToUpperInvariant());
            switch (t.Text.ToUpperInvariant())
            {
                case "CURRENT_TIMESTAMP": Add("tsql_now()"); return i + 1;
                case "COLLATE": Add("COLLATE " + Collation(T[i + 1].Text)); return i + 2;
                // CLUSTERED and NONCLUSTERED are dropped, so no clustered index order is set up as
                // SQL Server would.
                case "CLUSTERED": case "NONCLUSTERED": return i + 1;
            }
            Add(t.Text);
            return i + 1;
        }

        static readonly string[] Hints = { "NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "NOWAIT" };

        bool IsHint(int open) => open + 2 < T.Count && T[open + 2].Kind == K.Close && T[open + 1].IsAny(Hints);

        /// <summary>
        /// Only case sensitivity is carried over: a name containing _CS or BIN becomes BINARY and
        /// any other becomes NOCASE. Accent and width settings of the SQL Server collation are
        /// lost, and SQLite's NOCASE folds only ASCII letters.
        /// </summary>
        public static string Collation(string name) => name.IndexOf("_CS", OIC) >= 0 || name.IndexOf("BIN", OIC) >= 0 ? "BINARY" : "NOCASE";

        Dictionary<string, List<string>> applies;
        Dictionary<string, string> tables;

        static readonly string[] NotAlias = { "WHERE", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "ON", "GROUP", "ORDER", "WITH", "UNION", "HAVING", "OPTION", "SET", "EXCEPT", "INTERSECT" };

        /// <summary>The tables of the statement's FROM and JOIN clauses by their aliases (and names), for the types of alias.column.</summary>
        Dictionary<string, string> Tables()
        {
            if (tables != null) return tables;
            tables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int k = 1; k < T.Count; k++)
                if (T[k - 1].IsAny("FROM", "JOIN") && T[k].IsName)
                {
                    int e = k;
                    while (e + 2 < T.Count && T[e + 1].Kind == K.Dot && T[e + 2].IsName) e += 2;
                    tables[T[e].Text] = T[e].Text;
                    int a = e + 1 < T.Count && T[e + 1].Is("AS") ? e + 2 : e + 1;
                    if (a < T.Count && T[a].IsName && !T[a].IsAny(NotAlias)) tables[T[a].Text] = T[e].Text;
                }
            return tables;
        }

        /// <summary>Alias and column names of each APPLY (subquery) of the statement.</summary>
        Dictionary<string, List<string>> Applies()
        {
            if (applies != null) return applies;
            applies = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            for (int k = 0; k + 2 < T.Count; k++)
                if (T[k].Is("APPLY") && T[k + 1].Kind == K.Open && T[k + 2].Is("SELECT"))
                {
                    int close = Lexer.Match(T, k + 1), al = close + 1 < T.Count && T[close + 1].Is("AS") ? close + 2 : close + 1;
                    if (al < T.Count && T[al].IsName) applies[T[al].Text] = Items(k + 2, close, out _).Select(it => it.Name).ToList();
                }
            return applies;
        }

        /// <summary>CROSS/OUTER APPLY (subquery) AS x: SQLite has no LATERAL join, but a table-valued function's argument may use the
        /// tables to its left, so the subquery's rows come as a JSON array through json_each, and x.col reads the row's element.</summary>
        int Apply(int i)
        {
            int close = Lexer.Match(T, i + 2), j = close + 1 < T.Count && T[close + 1].Is("AS") ? close + 2 : close + 1;
            // A parenthesized APPLY operand that does not start with SELECT, such as a VALUES
            // list, raises error 102 here, though SQL Server accepts it.
            if (j >= T.Count || !Applies().TryGetValue(T[j].Text, out var cols)) throw new SqlError(102, "Incorrect syntax near 'APPLY': the SQL Server stand-in takes APPLY of a subquery with an alias.", 15);
            Add((T[i].Is("OUTER") ? "LEFT JOIN" : "JOIN") + " json_each((SELECT json_group_array(json_array(" + string.Join(", ", cols.Select(Lexer.Quote))
                + ")) FROM (" + Sub(i + 3, close) + "))) AS " + Lexer.Quote(T[j].Text));
            return j + 1;
        }

        int FindWord(int a, int b, params string[] words)
        {
            int depth = 0;
            for (int k = a; k < b; k++)
            {
                if (T[k].Kind == K.Open) depth++;
                else if (T[k].Kind == K.Close) { if (--depth < 0) return -1; }
                else if (depth == 0 && T[k].IsAny(words)) return k;
            }
            return -1;
        }

        int ScopeEnd(int j, int b)
        {
            int depth = 0;
            for (int k = j; k < b; k++)
            {
                if (T[k].Kind == K.Open) depth++;
                else if (T[k].Kind == K.Close && depth-- == 0) return k;
            }
            return b;
        }

        int Top(int i, int b)
        {
            int j = i + 1;
            string lim;
            if (T[j].Kind == K.Open) { int c = Lexer.Match(T, j); lim = "(" + Sub(j + 1, c) + ")"; j = c + 1; }
            else { lim = Sub(j, j + 1); j++; }
            // PERCENT and WITH TIES are skipped, so TOP 10 PERCENT returns at most 10 rows and
            // tied rows past the limit are dropped. SQL Server instead returns that share of the
            // rows and keeps the ties.
            if (j < b && T[j].Is("PERCENT")) j++;
            if (j + 1 < b && T[j].Is("WITH") && T[j + 1].Is("TIES")) j += 2;
            int end = ScopeEnd(j, b);
            before[end] = (before.TryGetValue(end, out var x) ? x : "") + " LIMIT " + lim;
            return j;
        }

        int Offset(int i, int b)
        {
            int k = FindWord(i + 1, b, "ROWS", "ROW");
            string off = Sub(i + 1, k), lim = "-1";
            int j = k + 1;
            if (j < b && T[j].Is("FETCH"))
            {
                j += 2;
                k = FindWord(j, b, "ROWS", "ROW");
                lim = Sub(j, k);
                j = k + 1;
                if (j < b && T[j].Is("ONLY")) j++;
            }
            Add("LIMIT (" + lim + ") OFFSET (" + off + ")");
            return j;
        }

        /// <summary>
        /// ERROR_STATE and ERROR_LINE always give 1 and ERROR_PROCEDURE gives NULL. SUSER_SNAME,
        /// SUSER_NAME, USER_NAME and APP_NAME give fixed text, where SQL Server reports the actual
        /// error, login, user and application.
        /// </summary>
        static readonly Dictionary<string, string> Renames = new Dictionary<string, string>
        {
            ["ISNULL"] = "ifnull", ["LEFT"] = "tsql_left", ["RIGHT"] = "tsql_right", ["GETDATE"] = "tsql_now", ["SYSDATETIME"] = "tsql_now",
            ["GETUTCDATE"] = "tsql_utcnow", ["SYSUTCDATETIME"] = "tsql_utcnow", ["COUNT_BIG"] = "count", ["STRING_AGG"] = "group_concat",
            ["ASCII"] = "unicode", ["NCHAR"] = "char", ["NEWSEQUENTIALID"] = "newid", ["CURRENT_TIMESTAMP"] = "tsql_now",
            ["ERROR_MESSAGE"] = "@__errmsg", ["ERROR_NUMBER"] = "@__errnum", ["ERROR_SEVERITY"] = "@__errsev", ["ERROR_STATE"] = "1",
            ["ERROR_LINE"] = "1", ["ERROR_PROCEDURE"] = "(NULL)", ["SCOPE_IDENTITY"] = "last_insert_rowid",
            ["SUSER_SNAME"] = "'sa'", ["SUSER_NAME"] = "'sa'", ["USER_NAME"] = "'dbo'", ["APP_NAME"] = "''", ["TRIM"] = "trim",
        };

        int Func(int i, int b, string u)
        {
            int open = i + 1, close = Lexer.Match(T, open);
            var args = Lexer.Split(T, open + 1, close);
            switch (u)
            {
                case "CAST":
                case "TRY_CAST":
                    {
                        int asAt = LastAs(open + 1, close);
                        Add(Conv(Sub(open + 1, asAt), TypeAt(asAt + 1, close)));
                        return close + 1;
                    }
                case "CONVERT":
                case "TRY_CONVERT":
                    {
                        var ty = TypeAt(args[0].Item1, args[0].Item2);
                        var e = Sub(args[1].Item1, args[1].Item2);
                        // A style argument is used only when converting to a string type. When
                        // text is converted to a date the style is ignored, whereas SQL Server
                        // uses it to read the text.
                        if (args.Count > 2 && ty != null && ty.IsString) e = "tsql_fmt(" + e + "," + Sub(args[2].Item1, args[2].Item2) + ")";
                        Add(Conv(e, ty));
                        return close + 1;
                    }
                case "DATEADD": case "DATEDIFF": case "DATEDIFF_BIG": case "DATEPART":
                    Add(u.Replace("_BIG", "").ToLowerInvariant() + "(" + Lexer.Lit(T[open + 1].Text) + Sub(open + 2, close) + ")");
                    return close + 1;
                case "WITH": return close + 1; // table hints
                case "IDENT_CURRENT":
                    Add("(SELECT seq FROM main.sqlite_sequence WHERE name = tsql_objname(" + Sub(args[0].Item1, args[0].Item2) + ") COLLATE NOCASE)");
                    return close + 1;
                case "DB_NAME": Add(Lexer.Lit(S.Db)); return close + 1;
                case "HOST_NAME": Add(Lexer.Lit(Environment.MachineName)); return close + 1;
                case "OBJECT_ID":
                    Add("(SELECT object_id FROM " + S.Meta("sys.objects") + " WHERE name = tsql_objname(" + Sub(args[0].Item1, args[0].Item2) + ") COLLATE NOCASE LIMIT 1)");
                    return close + 1;
                case "DB_ID":
                    Add("(SELECT database_id FROM " + S.Meta("sys.databases") + " WHERE name = " + (args.Count > 0 ? Sub(args[0].Item1, args[0].Item2) : Lexer.Lit(S.Db)) + " COLLATE NOCASE)");
                    return close + 1;
            }
            // These fixed replacements take the place of the whole call, so any arguments, such as
            // a user id passed to USER_NAME, are ignored.
            if (Renames.TryGetValue(u, out var name) && !name.All(c => char.IsLetter(c) || c == '_'))
            {
                Add(name);
                return close + 1;
            }
            Add((name ?? T[i].Text) + "(");
            Emit(open + 1, close);
            Add(")");
            return close + 1;
        }

        int LastAs(int a, int b)
        {
            int depth = 0, at = -1;
            for (int k = a; k < b; k++)
            {
                if (T[k].Kind == K.Open) depth++;
                else if (T[k].Kind == K.Close) depth--;
                else if (depth == 0 && T[k].Is("AS")) at = k;
            }
            if (at < 0) throw new SqlError(102, "Incorrect syntax near 'CAST'.", 15);
            return at;
        }

        public SqlType TypeAt(int a, int b)
        {
            var s = new StringBuilder();
            for (int k = a; k < b; k++) s.Append(T[k].Text);
            return SqlType.Parse(s.ToString());
        }

        public static string Conv(string e, SqlType ty)
        {
            if (ty == null) return e;
            switch (ty.Family)
            {
                case 'i': return "CAST(" + e + " AS INTEGER)";
                case 'b': return "tsql_bit(" + e + ")";
                case 'd': return "tsql_dec(" + e + "," + ty.Scale + ")";
                case 'f': return "CAST(" + e + " AS REAL)";
                case 's': return ty.Len > 0 ? "substr(CAST(" + e + " AS TEXT),1," + ty.Len + ")" : "CAST(" + e + " AS TEXT)";
                case 't': return (ty.Name == "date" ? "tsql_date(" : "tsql_dt(") + e + (ty.Name.EndsWith("datetime") ? ", 1)" : ")");
                case 'g': return "upper(CAST(" + e + " AS TEXT))";
                case 'x': return "CAST(" + e + " AS BLOB)";
            }
            return e;
        }

        static readonly HashSet<string> StringFuncs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "LTRIM", "RTRIM", "TRIM", "LOWER", "UPPER", "SUBSTRING", "REPLACE", "LEFT", "RIGHT", "REVERSE", "REPLICATE", "SPACE",
            "STR", "CHAR", "NCHAR", "CONCAT", "DB_NAME", "ERROR_MESSAGE"
        };

        bool IsStringy(int k, bool left)
        {
            if (k < 0 || k >= T.Count) return false;
            var t = T[k];
            switch (t.Kind)
            {
                case K.Str: return true;
                case K.Var: return S.VarType(t.Text)?.IsString == true;
                case K.Close:
                    if (!left) return false;
                    int depth = 0, o = k;
                    for (; o >= 0; o--)
                    {
                        if (T[o].Kind == K.Close) depth++;
                        else if (T[o].Kind == K.Open && --depth == 0) break;
                    }
                    return o > 0 && T[o - 1].Kind == K.Word && IsStringExpr(o - 1, k + 1);
                case K.Word:
                case K.Quoted:
                    if (!left && k + 1 < T.Count && T[k + 1].Kind == K.Open) return IsStringExpr(k, Lexer.Match(T, k + 1) + 1);
                    int m = k;
                    if (!left) while (m + 2 < T.Count && T[m + 1].Kind == K.Dot && T[m + 2].IsName) m += 2;
                    return S.ColumnType(T[m].Text)?.IsString == true;
            }
            return false;
        }

        bool IsStringExpr(int a, int b)
        {
            if (T[a].Kind == K.Word && StringFuncs.Contains(T[a].Text)) return true;
            return ExprType(a, b)?.IsString == true;
        }

        // ---------------- result types ----------------

        public class Item { public int A, B; public string Alias, Name; public bool Star; }

        /// <summary>The items of the select list that starts at SELECT token <paramref name="s"/>.</summary>
        public List<Item> Items(int s, int b, out int end)
        {
            int j = s + 1;
            if (j < b && T[j].IsAny("DISTINCT", "ALL")) j++;
            if (j < b && T[j].Is("TOP"))
            {
                j = T[j + 1].Kind == K.Open ? Lexer.Match(T, j + 1) + 1 : j + 2;
                if (j < b && T[j].Is("PERCENT")) j++;
                if (j + 1 < b && T[j].Is("WITH") && T[j + 1].Is("TIES")) j += 2;
            }
            var list = new List<Item>();
            int st = j, depth = 0, k = j;
            for (; k < b; k++)
            {
                var t = T[k];
                if (t.Kind == K.Open) depth++;
                else if (t.Kind == K.Close) { if (depth == 0) break; depth--; }
                else if (depth > 0) continue;
                else if (t.Kind == K.Comma) { list.Add(MakeItem(st, k)); st = k + 1; }
                else if (t.Kind == K.Semi || t.IsAny("FROM", "INTO", "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "OPTION", "FOR")) break;
            }
            if (k > st) list.Add(MakeItem(st, k));
            end = k;
            return list;
        }

        Item MakeItem(int x, int y)
        {
            var it = new Item { A = x, B = y };
            if (y - x >= 3 && T[y - 2].Is("AS")) { it.Alias = T[y - 1].Text; it.B = y - 2; }
            else if (y - x >= 3 && (T[x].IsName || T[x].Kind == K.Var) && T[x + 1].IsOp("=")) { it.Alias = T[x].Text; it.A = x + 2; }
            else if (y - x >= 2 && T[y - 1].IsName && !T[y - 1].IsAny("END", "NULL") && T[y - 2].Kind != K.Dot && T[y - 2].Kind != K.Op
                     && T[y - 2].Kind != K.Var && !(T[y - 2].Kind == K.Word && T[y - 2].IsAny("DISTINCT", "ALL", "SELECT")))
            { it.Alias = T[y - 1].Text; it.B = y - 1; }
            it.Star = T[it.B - 1].IsOp("*");
            it.Name = it.Alias ?? (IsChain(it.A, it.B) ? T[it.B - 1].Text : "");
            return it;
        }

        bool IsChain(int x, int y)
        {
            if (!T[x].IsName || (y - x) % 2 == 0) return false;
            for (int k = x + 1; k < y; k += 2) if (T[k].Kind != K.Dot || !T[k + 1].IsName) return false;
            return !(y - x == 1 && T[x].Kind == K.Word && T[x].IsAny("NULL", "CURRENT_TIMESTAMP"));
        }

        /// <summary>Names and types of the columns the statement's main SELECT returns, or null when they can't be told.</summary>
        public List<(string Name, SqlType Type)> Infer(int a, int b)
        {
            aliases = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
            var selects = new List<int>();
            int main = -1, depth = 0;
            for (int k = a; k < b; k++)
            {
                if (T[k].Kind == K.Open) depth++;
                else if (T[k].Kind == K.Close) depth--;
                else if (T[k].Is("SELECT")) { selects.Add(k); if (depth == 0 && main < 0) main = k; }
            }
            if (main < 0 && selects.Count > 0) main = selects[0];
            List<(string, SqlType)> result = null;
            for (int n = selects.Count - 1; n >= 0; n--)
            {
                var items = Items(selects[n], b, out _);
                var types = items.Select(it => (it.Name, it.Star ? null : ExprType(it.A, it.B))).ToList();
                // a derived table's columns are known by "alias.column" (EF reuses the names C1, C2… at every level)
                int s = selects[n], close = s > 0 && T[s - 1].Kind == K.Open ? Lexer.Match(T, s - 1) : -1;
                string table = close > 0 && close + 2 < b && T[close + 1].Is("AS") ? T[close + 2].Text + "." : null;
                foreach (var (name, ty) in types.Where(x => x.Item2 != null && x.Name != ""))
                {
                    aliases[name] = ty;
                    if (table != null) aliases[table + name] = ty;
                }
                if (selects[n] == main) result = items.Any(i => i.Star) ? null : types;
            }
            return result;
        }

        SqlType ColType(string name) => aliases != null && aliases.TryGetValue(name, out var t) ? t : S.ColumnType(name);

        SqlType Atom(Tok t)
        {
            switch (t.Kind)
            {
                case K.Str: return SqlType.Of(t.N ? "nvarchar" : "varchar", Math.Max(1, t.Text.Length));
                case K.Num:
                    if (t.Text.IndexOfAny(new[] { 'e', 'E' }) >= 0) return SqlType.Of("float");
                    int dot = t.Text.IndexOf('.');
                    if (dot >= 0) return SqlType.Of("numeric", -1, Math.Max(t.Text.Length - 1, 1), t.Text.Length - dot - 1);
                    return SqlType.Of(long.TryParse(t.Text, out var l) && l <= int.MaxValue ? "int" : "bigint");
                case K.Hex: return SqlType.Of("varbinary", Math.Max(1, t.Text.Length / 2));
                case K.Var:
                    switch (t.Text.ToUpperInvariant())
                    {
                        case "@@ROWCOUNT": case "@@TRANCOUNT": case "@@ERROR": case "@@FETCH_STATUS": return SqlType.Of("int");
                        case "@@SPID": return SqlType.Of("smallint");
                        case "@@IDENTITY": return SqlType.Of("numeric", -1, 38, 0);
                        case "@@VERSION": case "@@SERVERNAME": return SqlType.Of("nvarchar", 300);
                    }
                    return S.VarType(t.Text);
                case K.Word: return t.IsAny("NULL", "CURRENT_TIMESTAMP") ? (t.Is("NULL") ? null : SqlType.Of("datetime")) : ColType(t.Text);
                case K.Quoted: return ColType(t.Text);
            }
            return null;
        }

        SqlType ExprType(int x, int y)
        {
            while (y - x >= 2 && T[x].Kind == K.Open && Lexer.Match(T, x) == y - 1) { x++; y--; }
            if (y <= x) return null;
            if (y - x == 1) return Atom(T[x]);
            if (y - x == 2 && (T[x].IsOp("-") || T[x].IsOp("+"))) return Atom(T[x + 1]);
            if (IsChain(x, y))
                return y - x >= 3 && aliases != null && aliases.TryGetValue(T[y - 3].Text + "." + T[y - 1].Text, out var dt) ? dt
                    : (y - x >= 3 && Tables().TryGetValue(T[y - 3].Text, out var tb) ? S.ColumnType(tb + "." + T[y - 1].Text) : null) ?? ColType(T[y - 1].Text);
            if (T[x].Kind == K.Word && T[x + 1].Kind == K.Open && Lexer.Match(T, x + 1) == y - 1) return FuncType(x, y);
            if (T[x].Is("CASE") && T[y - 1].Is("END")) return CaseType(x, y);
            if (T[x].Is("SELECT")) { var its = Items(x, y, out _); return its.Count == 1 ? ExprType(its[0].A, its[0].B) : null; }
            return ArithType(x, y);
        }

        SqlType FuncType(int x, int y)
        {
            var args = Lexer.Split(T, x + 2, y - 1);
            SqlType Arg(int n) => n < args.Count ? ExprType(args[n].Item1, args[n].Item2) : null;
            switch (T[x].Text.ToUpperInvariant())
            {
                case "CAST": case "TRY_CAST": { int asAt = LastAs(x + 2, y - 1); return TypeAt(asAt + 1, y - 1); }
                case "CONVERT": case "TRY_CONVERT": return TypeAt(args[0].Item1, args[0].Item2);
                case "COUNT": case "LEN": case "CHARINDEX": case "DATEDIFF": case "DATEPART": case "YEAR": case "MONTH": case "DAY":
                case "DATALENGTH": case "UNICODE": case "ASCII": case "ISNUMERIC": case "OBJECT_ID": case "DB_ID": case "ERROR_NUMBER":
                    return SqlType.Of("int");
                case "COUNT_BIG": case "ROW_NUMBER": case "RANK": case "DENSE_RANK": case "NTILE": case "DATEDIFF_BIG": return SqlType.Of("bigint");
                case "GETDATE": case "GETUTCDATE": case "CURRENT_TIMESTAMP": return SqlType.Of("datetime");
                case "SYSDATETIME": case "SYSUTCDATETIME": return SqlType.Of("datetime2", -1, 0, 7);
                case "DATEADD": return Arg(2) ?? SqlType.Of("datetime");
                case "NEWID": return SqlType.Of("uniqueidentifier");
                case "SCOPE_IDENTITY": case "IDENT_CURRENT": return SqlType.Of("numeric", -1, 38, 0);
                case "LOWER": case "UPPER": case "LTRIM": case "RTRIM": case "TRIM": case "SUBSTRING": case "REPLACE": case "LEFT":
                case "RIGHT": case "REPLICATE":
                    var a0 = Arg(0);
                    return a0 != null && a0.IsString ? a0 : SqlType.Of("nvarchar", 4000);
                case "CONCAT": case "STRING_AGG": case "SPACE": case "STR": case "CHAR": case "NCHAR": case "DB_NAME":
                case "SUSER_SNAME": case "USER_NAME": case "HOST_NAME": case "APP_NAME": case "ERROR_MESSAGE":
                    return SqlType.Of("nvarchar", 4000);
                case "IIF": return Arg(1) ?? Arg(2);
                case "ISNULL": case "COALESCE": case "NULLIF": case "MIN": case "MAX": case "SUM": case "AVG": case "ABS": case "ROUND":
                case "CEILING": case "FLOOR":
                    for (int n = 0; n < args.Count; n++) { var t = Arg(n); if (t != null) return t; }
                    return null;
            }
            return null;
        }

        SqlType CaseType(int x, int y)
        {
            int depth = 0, nest = 0;
            for (int k = x + 1; k < y - 1; k++)
            {
                var t = T[k];
                if (t.Kind == K.Open) depth++;
                else if (t.Kind == K.Close) depth--;
                else if (depth > 0) continue;
                else if (t.Is("CASE")) nest++;
                else if (t.Is("END")) nest--;
                else if (nest == 0 && t.IsAny("THEN", "ELSE"))
                {
                    int e = k + 1, d2 = 0, n2 = 0;
                    for (; e < y - 1; e++)
                    {
                        var u = T[e];
                        if (u.Kind == K.Open) d2++;
                        else if (u.Kind == K.Close) d2--;
                        else if (d2 > 0) continue;
                        else if (u.Is("CASE")) n2++;
                        else if (u.Is("END")) n2--;
                        else if (n2 == 0 && u.IsAny("WHEN", "ELSE")) break;
                    }
                    var ty = ExprType(k + 1, e);
                    if (ty != null) return ty;
                }
            }
            return null;
        }

        static readonly string[] Rank = { "bit", "tinyint", "smallint", "int", "bigint", "money", "decimal", "numeric", "real", "float" };

        SqlType ArithType(int x, int y)
        {
            var types = new List<SqlType>();
            int depth = 0, st = x;
            for (int k = x; k <= y; k++)
            {
                if (k < y && T[k].Kind == K.Open) depth++;
                else if (k < y && T[k].Kind == K.Close) depth--;
                else if (k == y || (depth == 0 && k > st && T[k].Kind == K.Op && "+-*/%".Contains(T[k].Text)))
                {
                    if (st == x && k == y) return null;
                    if (k > st) types.Add(ExprType(st, k));
                    st = k + 1;
                }
            }
            types.RemoveAll(t => t == null);
            if (types.Count == 0) return null;
            if (types.Any(t => t.IsString)) return SqlType.Of("nvarchar", 4000);
            if (types.Any(t => t.Family == 't')) return types.First(t => t.Family == 't');
            var best = types.OrderByDescending(t => Array.IndexOf(Rank, t.Name)).First();
            // Decimal results get precision 38 and the largest operand scale, where SQL Server
            // derives both from the operands and the operator.
            if (best.Family == 'd') return SqlType.Of("decimal", -1, 38, types.Max(t => t.Scale));
            return best.Name == "bit" ? SqlType.Of("int") : best;
        }
    }
}
