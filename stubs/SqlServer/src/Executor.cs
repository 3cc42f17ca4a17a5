// Stands in for SQL Server: runs T-SQL statements — queries and DML through SQLite, variables, control flow,
// transactions, EXEC and stored procedures with their parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    partial class Session
    {
        void ExecList(List<Stmt> list, Scope sc)
        {
            foreach (var s in list)
            {
                Exec(s, sc);
                if (sc.Returned || sc.Break || sc.Continue) return;
            }
        }

        void Exec(Stmt s, Scope sc)
        {
            var prev = cur;
            cur = sc;
            try
            {
                switch (s.Kind)
                {
                    case "BLOCK": ExecList(s.Body, sc); break;
                    case "IF":
                        if (Cond(s)) Exec(s.Then, sc);
                        else if (s.Else != null) Exec(s.Else, sc);
                        break;
                    case "WHILE":
                        while (!sc.Returned && Cond(s))
                        {
                            Exec(s.Then, sc);
                            sc.Continue = false;
                            if (sc.Break) { sc.Break = false; break; }
                        }
                        break;
                    case "TRY":
                        try { ExecList(s.Body, sc); }
                        catch (SqlError e) { sc.Error = e; FixTran(); ExecList(s.Catch, sc); }
                        break;
                    default: Simple(s.T, s.A, s.B, sc); break;
                }
            }
            finally { cur = prev; }
        }

        string Tr(List<Tok> t, int a, int b) => new Translator(this, t).Sub(a, b);

        bool Cond(Stmt s) => SqlType.ToLong(Scalar("SELECT CASE WHEN " + Tr(s.T, s.A, s.B) + " THEN 1 ELSE 0 END", cur)) == 1;

        object Eval(List<Tok> t, int a, int b) => Scalar("SELECT " + Tr(t, a, b), cur);

        static SqlError Unsupported(string what) => new SqlError(40000, what + " is not supported by the SQL Server stand-in.", 15);

        static int FindDepth0(List<Tok> t, int a, int b, params string[] words)
        {
            int depth = 0;
            for (int k = a; k < b; k++)
            {
                if (t[k].Kind == K.Open) depth++;
                else if (t[k].Kind == K.Close) depth--;
                else if (depth == 0 && t[k].IsAny(words)) return k;
            }
            return -1;
        }

        static int ChainEnd(List<Tok> t, int k, int b)
        {
            k++;
            while (k + 1 < b && t[k].Kind == K.Dot) k += t[k + 1].Kind == K.Dot ? 1 : 2;
            return k;
        }

        void Simple(List<Tok> t, int a, int b, Scope sc)
        {
            if (a >= b) return;
            metaDone.Clear();
            var f = t[a];
            string u = f.Kind == K.Word ? f.Text.ToUpperInvariant() : f.Kind == K.Open ? "(" : "";
            switch (u)
            {
                case "SELECT": case "WITH": case "(": Select(t, a, b); break;
                case "INSERT":
                    // INSERT … EXEC raises an unsupported error here, though SQL Server inserts
                    // the rows the procedure returns.
                    if (FindDepth0(t, a, b, "EXEC", "EXECUTE") > 0) throw Unsupported("INSERT … EXEC");
                    Dml(t[a + 1].Is("INTO") ? Tr(t, a, b) : "INSERT INTO" + Tr(t, a + 1, b), 0xC3);
                    break;
                case "DELETE": Delete(t, a, b); break;
                case "UPDATE": Update(t, a, b); break;
                case "DECLARE": Declare(t, a + 1, b, sc); break;
                case "SET": Set(t, a + 1, b, sc); break;
                case "RETURN": sc.ReturnValue = b > a + 1 ? SqlType.ToLong(Eval(t, a + 1, b)) : (long?)null; sc.Returned = true; break;
                case "BREAK": sc.Break = true; break;
                case "CONTINUE": sc.Continue = true; break;
                case "PRINT": W.Message(false, 0, 0, SqlType.ToText(Eval(t, a + 1, b) ?? "")); break;
                case "RAISERROR": Raise(t, a + 1, b); break;
                case "THROW":
                    if (b == a + 1) throw sc.Error ?? new SqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                    var ta = Lexer.Split(t, a + 1, b);
                    // Only the error number and message are evaluated; the state argument that SQL
                    // Server's THROW takes is ignored.
                    throw new SqlError((int)SqlType.ToLong(Eval(t, ta[0].Item1, ta[0].Item2)), SqlType.ToText(Eval(t, ta[1].Item1, ta[1].Item2)));
                case "EXEC": case "EXECUTE": ExecStmt(t, a + 1, b, sc); break;
                case "BEGIN": case "COMMIT": case "ROLLBACK": case "SAVE": Transaction(u, W, false); break;
                case "USE": Use(t[a + 1].Text); break;
                case "CREATE": case "ALTER": Create(t, a, b); break;
                case "DROP": Drop(t, a, b); break;
                // TRUNCATE runs as a plain DELETE, so an IDENTITY column keeps counting from its
                // last value, unlike SQL Server's TRUNCATE TABLE, which resets it to the seed.
                case "TRUNCATE": Run("DELETE FROM " + Tr(t, a + 2, b), sc); Done(0, 0, false); break;
                // These statements do nothing here; in particular WAITFOR returns at once instead
                // of waiting as SQL Server does.
                case "GO": case "GRANT": case "DENY": case "REVOKE": case "DBCC": case "CHECKPOINT": case "WAITFOR": break;
                // MERGE raises an unsupported error, unlike SQL Server, which runs it.
                case "MERGE": throw Unsupported("MERGE");
                default:
                    var r = Run(Tr(t, a, b), sc);
                    if (r != null) Send(r, null); else Done(0, 0, false);
                    break;
            }
        }

        void Dml(string sql, int cmd)
        {
            Run(sql, cur, out int changes);
            rowCount = changes;
            Done(cmd, changes);
        }

        // ---------------- SELECT ----------------

        void Select(List<Tok> t, int a, int b)
        {
            if (t[a].Is("WITH") && FindDepth0(t, a, b, "INSERT", "UPDATE", "DELETE") > 0) { Dml(Tr(t, a, b), 0xC3); return; }
            var tr = new Translator(this, t);
            int sel = FindDepth0(t, a, b, "SELECT");
            if (sel >= 0)
            {
                var items = tr.Items(sel, b, out int end);
                if (items.Count > 0 && items[0].Alias != null && items[0].Alias.StartsWith("@") && t[items[0].A - 1].IsOp("="))
                {
                    foreach (var it in items) { tr.Skip.Add(it.A - 2); tr.Skip.Add(it.A - 1); }
                    var rs = Run(tr.Sub(a, b), cur);
                    rowCount = rs.Rows.Count;
                    if (rowCount > 0)
                        for (int k = 0; k < items.Count; k++)
                        {
                            if (!cur.Vars.TryGetValue(items[k].Alias, out var v)) throw new SqlError(137, "Must declare the scalar variable \"" + items[k].Alias + "\".", 15);
                            v.V = v.T.Coerce(rs.Rows[rs.Rows.Count - 1][k]);
                        }
                    return;
                }
                if (end < b && t[end].Is("INTO"))
                {
                    int ne = ChainEnd(t, end + 1, b);
                    for (int k = end; k < ne; k++) tr.Skip.Add(k);
                    var target = Tr(t, end + 1, ne);
                    var ri = Run(tr.Sub(a, b), cur);
                    var cols = Columns(ri, new Translator(this, t).Infer(a, b));
                    Run("CREATE TABLE " + target + " (" + string.Join(", ", cols.Select(c => Lexer.Quote(c.Name) + " " + Decl(c.T))) + ")", cur);
                    InsertRows(target, ri.Rows);
                    rowCount = ri.Rows.Count;
                    Done(0, rowCount);
                    return;
                }
            }
            var r = Run(tr.Sub(a, b), cur);
            rowCount = r?.Rows.Count ?? 0;
            if (r != null) Send(r, new Translator(this, t).Infer(a, b));
            else Done(0, 0, false);
        }

        static string Decl(SqlType t) => t + (t.IsString || t.Family == 'g' ? " COLLATE NOCASE" : "");

        /// <summary>DELETE, including T-SQL's DELETE target FROM … JOIN …, which deletes the rows the join picks.</summary>
        void Delete(List<Tok> t, int a, int b)
        {
            int k = t[a + 1].Is("FROM") ? a + 2 : a + 1, te = ChainEnd(t, k, b), from = FindDepth0(t, te, b, "FROM");
            if (from < 0) { Dml("DELETE FROM" + Tr(t, k, b), 0xC4); return; }
            string target = t[te - 1].Text, table = Tr(t, k, te);
            for (int j = from + 2; j < b; j++)
                if (t[j].IsName && t[j].Text.Equals(target, OIC) && (t[j - 1].Is("AS") || t[j - 1].IsName) && !t[j - 1].IsAny("FROM", "JOIN")
                    && !(j + 1 < b && t[j + 1].Kind == K.Dot))
                {
                    int e = t[j - 1].Is("AS") ? j - 1 : j, s = e - 1;
                    while (s - 2 > from && t[s - 1].Kind == K.Dot) s -= 2;
                    table = Tr(t, s, e);
                    break;
                }
            Dml("DELETE FROM " + table + " WHERE rowid IN (SELECT " + Lexer.Quote(target) + ".rowid" + Tr(t, from, b) + ")", 0xC4);
        }

        // ---------------- UPDATE (including T-SQL's UPDATE … FROM … JOIN) ----------------

        void Update(List<Tok> t, int a, int b)
        {
            var tr = new Translator(this, t);
            int set = FindDepth0(t, a, b, "SET");
            int from = FindDepth0(t, set, b, "FROM");
            int where = FindDepth0(t, set, b, "WHERE");
            int setEnd = from > 0 ? from : where > 0 ? where : b;
            string target = tr.Sub(a + 1, set), alias = null, fromSql = null, joinCond = null;
            if (from > 0)
            {
                int fe = where > 0 ? where : b, k = ChainEnd(t, from + 1, fe);
                string first = t[k - 1].Text, name = t[set - 1].Text;
                int ak = k < fe && t[k].Is("AS") ? k + 1 : k;
                string firstAlias = ak < fe && t[ak].IsName && !t[ak].IsAny("INNER", "JOIN", "LEFT", "CROSS") ? t[ak].Text : null;
                if (name.Equals(first, OIC) || name.Equals(firstAlias, OIC))
                {
                    target = tr.Sub(from + 1, k);
                    alias = firstAlias;
                    k = firstAlias != null ? ak + 1 : k;
                    if (k < fe && t[k].Kind == K.Comma) fromSql = tr.Sub(k + 1, fe);
                    else if (k < fe)
                    {
                        if (t[k].Is("INNER")) k++;
                        if (!t[k].Is("JOIN")) throw Unsupported("This UPDATE … FROM form");
                        int on = FindDepth0(t, k, fe, "ON");
                        int next = FindDepth0(t, on, fe, "JOIN", "INNER", "LEFT", "CROSS", "RIGHT", "FULL");
                        if (next < 0) next = fe;
                        fromSql = tr.Sub(k + 1, on) + tr.Sub(next, fe);
                        joinCond = tr.Sub(on + 1, next);
                    }
                }
                else fromSql = tr.Sub(from + 1, fe);
            }
            var sets = Lexer.Split(t, set + 1, setEnd).Select(p =>
            {
                int eq = p.Item1;
                while (eq < p.Item2 && t[eq].Kind != K.Op) eq++;
                string col = Lexer.Quote(t[eq - 1].Text), rhs = tr.Sub(eq + 1, p.Item2);
                return col + " = " + (t[eq].Text.Length == 2 ? col + " " + t[eq].Text[0] + " (" + rhs + ")" : rhs);
            });
            var sql = "UPDATE " + target + (alias != null ? " AS " + Lexer.Quote(alias) : "") + " SET " + string.Join(", ", sets);
            if (fromSql != null) sql += " FROM " + fromSql;
            var conds = new[] { joinCond, where > 0 ? tr.Sub(where + 1, b) : null }.Where(c => c != null).ToList();
            if (conds.Count > 0) sql += " WHERE " + string.Join(" AND ", conds.Select(c => "(" + c + ")"));
            Dml(sql, 0xC5);
        }

        // ---------------- variables ----------------

        void Declare(List<Tok> t, int a, int b, Scope sc)
        {
            foreach (var (x, y) in Lexer.Split(t, a, b))
            {
                string name = t[x].Text;
                int k = x + 1;
                if (t[k].Is("AS")) k++;
                if (t[k].Is("TABLE"))
                {
                    int close = Lexer.Match(t, k + 1);
                    TableVar(name, TableBody(t, k + 2, close, out _));
                    continue;
                }
                // Cursor variables raise an unsupported error here, while SQL Server supports
                // them.
                if (t[k].Is("CURSOR")) throw Unsupported("Cursors");
                int eq = k;
                while (eq < y && !t[eq].IsOp("=")) eq++;
                var ty = new Translator(this, t).TypeAt(k, eq);
                if (ty == null && eq == ChainEnd(t, k, eq) && Scalar("SELECT 1 FROM main.\"$types\" WHERE name = @n", new Scope().With("@n", t[eq - 1].Text)) != null)
                {
                    MakeTableVar(name, t[eq - 1].Text, new List<object[]>());
                    continue;
                }
                // A type this stub cannot parse becomes nvarchar(4000) instead of the error SQL
                // Server raises for an unknown type.
                ty = ty ?? SqlType.Of("nvarchar", 4000);
                sc.Vars[name] = new Var { T = ty, V = eq < y ? ty.Coerce(Eval(t, eq + 1, y)) : null };
            }
        }

        void TableVar(string name, string body)
        {
            Run("DROP TABLE IF EXISTS temp." + Lexer.Quote(name), cur);
            Run("CREATE TEMP TABLE " + Lexer.Quote(name) + " (" + body + ")", cur);
            DateTriggers(name, true);
            tableVars.Add(name);
        }

        void Set(List<Tok> t, int a, int b, Scope sc)
        {
            if (t[a].Kind == K.Var)
            {
                if (!sc.Vars.TryGetValue(t[a].Text, out var v)) throw new SqlError(137, "Must declare the scalar variable \"" + t[a].Text + "\".", 15);
                var op = t[a + 1].Text;
                object val;
                if (op == "=") val = Eval(t, a + 2, b);
                else
                {
                    var e = new List<Tok> { t[a], new Tok(K.Op, op.Substring(0, 1)), new Tok(K.Open, "(") };
                    e.AddRange(t.GetRange(a + 2, b - a - 2));
                    e.Add(new Tok(K.Close, ")"));
                    val = Eval(e, 0, e.Count);
                }
                v.V = v.T.Coerce(val);
                return;
            }
            if (t[a].Is("NOCOUNT")) noCount = t[a + 1].Is("ON");
        }

        void Raise(List<Tok> t, int a, int b)
        {
            var args = Lexer.Split(t, a + 1, Lexer.Match(t, a)).Select(p => Eval(t, p.Item1, p.Item2)).ToList();
            int number = 50000, n = 3;
            // RAISERROR with a message number gives only "Error N." here, rather than the text SQL
            // Server looks up in sys.messages; substitution values start at the fourth argument,
            // after severity and state.
            string msg = args[0] is long id ? "Error " + (number = (int)id) + "." :
                Regex.Replace(SqlType.ToText(args[0] ?? ""), @"%[-+ #0]*\d*(?:\.\d+)?(?:[sdiuxXo])", m => n < args.Count ? SqlType.ToText(args[n++] ?? "(null)") : m.Value);
            int sev = (int)SqlType.ToLong(args[1]);
            if (sev <= 10) W.Message(false, number, (byte)sev, msg);
            else throw new SqlError(number, msg, (byte)Math.Min(sev, 25));
        }

        // ---------------- EXEC and stored procedures ----------------

        void ExecStmt(List<Tok> t, int a, int b, Scope sc)
        {
            if (t[a].Kind == K.Open)
            {
                var code = Lexer.Lex(SqlType.ToText(Eval(t, a, b)));
                ExecList(Parser.Parse(code, 0, code.Count), new Scope());
                return;
            }
            string retVar = null;
            if (t[a].Kind == K.Var && t[a + 1].IsOp("=")) { retVar = t[a].Text; a += 2; }
            int k = ChainEnd(t, a, b);
            string name = string.Concat(t.GetRange(a, k - a).Select(x => x.Kind == K.Dot ? "." : Lexer.Quote(x.Text)));
            var args = new List<Param>();
            var outs = new Dictionary<Param, string>();
            foreach (var (x0, y0) in Lexer.Split(t, k, b))
            {
                int x = x0, y = y0;
                var p = new Param();
                if (t[x].Kind == K.Var && x + 1 < y && t[x + 1].IsOp("=")) { p.Name = t[x].Text; x += 2; }
                if (t[y - 1].IsAny("OUTPUT", "OUT")) { y--; p.Status = 1; }
                if (y == x + 1 && t[x].Is("DEFAULT")) p.Status |= 2;
                else if (y == x + 1 && t[x].Kind == K.Var && IsTableVar(t[x].Text)) p.Rows = Query("SELECT * FROM temp." + Lexer.Quote(t[x].Text));
                else if (y == x + 1 && t[x].Kind == K.Var && sc.Vars.TryGetValue(t[x].Text, out var v))
                {
                    p.Value = v.V; p.T = v.T;
                    if (p.Output) outs[p] = t[x].Text;
                }
                else p.Value = Eval(t, x, y);
                args.Add(p);
            }
            int ret = CallProc(name, args);
            foreach (var o in outs) sc.Vars[o.Value].V = sc.Vars[o.Value].T.Coerce(o.Key.Value);
            if (retVar != null && sc.Vars.TryGetValue(retVar, out var rv)) rv.V = (long)ret;
            if (depth == 0) { W.ReturnStatus(ret); W.Done(0xFE, 0, 0xE0, 0); }
        }

        int CallProc(string name, List<Param> args)
        {
            var parts = Lexer.Lex(name).Where(x => x.Kind != K.Dot).Select(x => x.Text).ToList();
            string pn = parts[parts.Count - 1];
            if (parts.Count >= 3 && !parts[0].Equals(Db, OIC))
            {
                string old = Db;
                Open(parts[0], 911, "Database '" + parts[0] + "' does not exist. Make sure that the name is entered correctly.");
                try { return CallProc(pn, args); }
                finally { Open(old, 911, "Database '" + old + "' does not exist."); }
            }
            if (pn.Equals("sp_executesql", OIC)) return ExecuteSql(args);
            var def = Scalar("SELECT definition FROM main.\"$procs\" WHERE name = @n", new Scope().With("@n", pn)) as string;
            if (def == null) throw new SqlError(2812, "Could not find stored procedure '" + pn + "'.");
            ProcDef proc;
            lock (procs) if (!procs.TryGetValue(def, out proc)) procs[def] = proc = ParseProc(def);
            var sc = new Scope();
            var positional = args.Where(x => string.IsNullOrEmpty(x.Name)).ToList();
            int pos = 0;
            var bound = new List<(Param, string)>();
            foreach (var p in proc.Params)
            {
                var arg = args.FirstOrDefault(x => p.Name.Equals(x.Name, OIC)) ?? (pos < positional.Count ? positional[pos++] : null);
                if (p.T == null)
                {
                    MakeTableVar(p.Name, p.TypeName, arg?.Rows ?? new List<object[]>());
                    continue;
                }
                object v;
                if (arg == null || (arg.Status & 2) != 0)
                {
                    if (p.A < 0) throw new SqlError(201, "Procedure or function '" + pn + "' expects parameter '" + p.Name + "', which was not supplied.");
                    v = Scalar("SELECT " + Tr(proc.Tokens, p.A, p.B), new Scope());
                }
                else v = arg.Value;
                sc.Vars[p.Name] = new Var { T = p.T, V = p.T.Coerce(v) };
                if (arg != null && p.Out) bound.Add((arg, p.Name));
            }
            bool nc = noCount;
            depth++;
            try { ExecList(proc.Body, sc); }
            finally { depth--; noCount = nc; }
            foreach (var (arg, pname) in bound) { arg.Value = sc.Vars[pname].V; arg.T = arg.T ?? sc.Vars[pname].T; }
            return (int)(sc.ReturnValue ?? 0);
        }

        int ExecuteSql(List<Param> args)
        {
            var sc = new Scope();
            var decl = new List<(string Name, SqlType T)>();
            if (args.Count > 1 && args[1].Value is string ds && ds.Length > 0)
            {
                var dt = Lexer.Lex(ds);
                foreach (var (x, y) in Lexer.Split(dt, 0, dt.Count))
                {
                    int e = x + 1;
                    while (e < y && !dt[e].IsAny("OUTPUT", "OUT", "READONLY") && !dt[e].IsOp("=")) e++;
                    var ty = new Translator(this, dt).TypeAt(dt[x + 1].Is("AS") ? x + 2 : x + 1, e);
                    decl.Add((dt[x].Text, ty));
                    if (ty != null) sc.Vars[dt[x].Text] = new Var { T = ty };
                }
            }
            for (int i = 2; i < args.Count; i++)
            {
                var p = args[i];
                string name = !string.IsNullOrEmpty(p.Name) ? p.Name : i - 2 < decl.Count ? decl[i - 2].Name : "@" + i;
                if (p.Rows != null) { MakeTableVar(name, p.TypeName, p.Rows); continue; }
                var ty = sc.Vars.TryGetValue(name, out var dv) ? dv.T : p.T ?? ByValues(new List<object[]> { new[] { p.Value } }, 0);
                sc.Vars[name] = new Var { T = ty, V = ty.Coerce(p.Value) };
            }
            var code = Lexer.Lex(args.Count > 0 ? SqlType.ToText(args[0].Value ?? "") : "");
            depth++;
            try { ExecList(Parser.Parse(code, 0, code.Count), sc); }
            finally { depth--; }
            for (int i = 2; i < args.Count; i++)
                if (args[i].Output && sc.Vars.TryGetValue(args[i].Name ?? "", out var v)) args[i].Value = v.V;
            return 0;
        }

        void MakeTableVar(string name, string typeName, List<object[]> rows)
        {
            var def = typeName == null ? null : Scalar("SELECT definition FROM main.\"$types\" WHERE name = @n", new Scope().With("@n", typeName)) as string;
            string body;
            if (def != null) { var dt = Lexer.Lex(def); body = TableBody(dt, 0, dt.Count, out _); }
            else body = string.Join(", ", Enumerable.Range(1, rows.Count > 0 ? rows[0].Length : 1).Select(i => "c" + i));
            TableVar(name, body);
            InsertRows("temp." + Lexer.Quote(name), rows);
        }

        static ProcDef ParseProc(string def)
        {
            var t = Lexer.Lex(def);
            var pd = new ProcDef { Tokens = t };
            int k = 1;
            if (t[k].Is("OR")) k += 2;
            k = ChainEnd(t, k + 1, t.Count);
            if (t[k].Kind == K.Semi) k += 2;
            int pa = k, pb;
            if (t[k].Kind == K.Open) { pb = Lexer.Match(t, k); pa = k + 1; k = pb + 1; }
            else
            {
                pb = k;
                while (pb < t.Count && !(t[pb].Is("AS") && t[pb - 1].Kind != K.Var) && !t[pb].Is("WITH")) pb++;
                k = pb;
            }
            foreach (var (x, y) in Lexer.Split(t, pa, pb))
            {
                int ts = t[x + 1].Is("AS") ? x + 2 : x + 1, te = ts;
                while (te < y && !t[te].IsAny("OUTPUT", "OUT", "READONLY", "VARYING") && !t[te].IsOp("=")) te++;
                var sb = string.Concat(t.GetRange(ts, te - ts).Select(z => z.Text));
                var ty = SqlType.Parse(sb);
                int da = -1, db = -1;
                if (te < y && t[te].IsOp("="))
                {
                    da = te + 1; db = da;
                    while (db < y && !t[db].IsAny("OUTPUT", "OUT", "READONLY")) db++;
                }
                bool output = t.GetRange(x, y - x).Any(z => z.IsAny("OUTPUT", "OUT"));
                pd.Params.Add((t[x].Text, ty, ty == null ? t[te - 1].Text : null, da, db, output));
            }
            while (k < t.Count && !t[k].Is("AS")) k++;
            pd.Body = Parser.Parse(t, k + 1, t.Count);
            return pd;
        }
    }
}
