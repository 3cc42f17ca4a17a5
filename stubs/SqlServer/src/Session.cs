// Stands in for SQL Server: one connection's session. Each database is a SQLite file in the data folder; the session
// runs T-SQL batches, RPC calls and stored procedures on it and writes the results as TDS tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    class Var { public SqlType T; public object V; }

    class Scope
    {
        public Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        public bool Returned, Break, Continue;
        public long? ReturnValue;
        public SqlError Error;

        public Scope With(string name, object value) { Vars[name] = new Var { V = value }; return this; }
    }

    class Result { public List<string> Names = new List<string>(), Decl = new List<string>(); public List<object[]> Rows; }

    class ProcDef
    {
        public List<(string Name, SqlType T, string TypeName, int A, int B, bool Out)> Params = new List<(string, SqlType, string, int, int, bool)>();
        public List<Tok> Tokens;
        public List<Stmt> Body;
    }

    partial class Session
    {
        const StringComparison OIC = StringComparison.OrdinalIgnoreCase;
        public const string Version = "Microsoft SQL Server 2016 (SP1) - 13.0.4001.0 (X64) - SQL Server stand-in on SQLite";
        public static readonly string ServerName = Environment.MachineName;
        static int spids = 50;
        static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") == "1";
        static readonly Dictionary<string, ProcDef> procs = new Dictionary<string, ProcDef>();

        /// <summary>
        /// Session ids count up from 51 and are never reused, unlike SQL Server, which hands the
        /// ids of closed sessions to new ones.
        /// </summary>
        public readonly int Spid = Interlocked.Increment(ref spids);
        public string Db;
        public int TranCount;
        readonly string dir;
        SqliteConnection C;
        sqlite3 H;
        Tokens W;
        Scope cur = new Scope();
        int depth;
        bool noCount;
        long rowCount;
        readonly HashSet<string> tableVars = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly HashSet<string> metaDone = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, SqlType> colTypes;
        object colVersion;

        public Session(string dataDir) { dir = dataDir; }

        // ---------------- databases ----------------

        string Find(string db) => Directory.GetFiles(dir, "*.db").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(db, OIC));

        public void Login(string db) => Open(db, 4060, "Cannot open database \"" + db + "\" requested by the login. The login failed.");

        /// <summary>What sp_reset_connection does when a pooled connection is reused.</summary>
        public void Reset(string db)
        {
            // Only the open transaction, temp tables, attached databases, table variables and
            // NOCOUNT are put back here; SQL Server's reset also restores its other SET options
            // and session state.
            if (C == null || !db.Equals(Db, OIC)) { Login(db); return; }
            if (raw.sqlite3_get_autocommit(H) == 0) Run("ROLLBACK", cur);
            foreach (var r in Query("SELECT name FROM temp.sqlite_master WHERE type = 'table'")) Run("DROP TABLE temp." + Lexer.Quote((string)r[0]), cur);
            foreach (var a in attached) Run("DETACH DATABASE " + Lexer.Quote(a), cur);
            tableVars.Clear(); attached.Clear(); TranCount = 0; noCount = false;
        }

        void Open(string db, int number, string message)
        {
            var path = Find(db);
            if (path == null)
            {
                if (!db.Equals("master", OIC)) throw new SqlError(number, message, 11);
                path = Path.Combine(dir, "master.db");
            }
            Close();
            C = Connect(path);
            H = C.Handle;
            Functions.Register(C, this);
            Db = Path.GetFileNameWithoutExtension(path);
            tableVars.Clear(); attached.Clear(); colTypes = null; TranCount = 0;
        }

        static SqliteConnection Connect(string path)
        {
            var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            c.Open();
            // A locked database is waited on for up to 30 seconds before SQLite gives up, which
            // Fail turns into error 1222; SQL Server by default waits for a lock without limit.
            raw.sqlite3_busy_timeout(c.Handle, 30000);
            foreach (var sql in new[] { "PRAGMA journal_mode=WAL", "CREATE TABLE IF NOT EXISTS \"$procs\"(name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT)",
                                        "CREATE TABLE IF NOT EXISTS \"$types\"(name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT)" })
                using (var cmd = c.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
            return c;
        }

        public void Close()
        {
            if (C == null) return;
            C.Dispose();
            C = null;
        }

        void Use(string db)
        {
            var old = Db;
            Open(db, 911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
            W.EnvChange(1, Db, old);
            W.Message(false, 5701, 0, "Changed database context to '" + Db + "'.");
        }

        public string DbPrefix(string db)
        {
            if (db.Equals(Db, OIC)) return "";
            if (!attached.Contains(db))
            {
                var path = Find(db) ?? throw new SqlError(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
                Run("ATTACH DATABASE @p AS " + Lexer.Quote(db), new Scope().With("@p", path));
                attached.Add(db);
            }
            return Lexer.Quote(db) + ".";
        }

        // ---------------- entry points ----------------

        public void Batch(string text, Tokens w)
        {
            W = w;
            try
            {
                var t = Lexer.Lex(text);
                ExecList(Parser.Parse(t, 0, t.Count), new Scope());
            }
            catch (Exception e) { Report(AsSql(e)); }
        }

        /// <summary>Anything else that goes wrong on a statement reaches the client as an error, as SQL Server's would.</summary>
        static SqlError AsSql(Exception e) => e as SqlError ?? new SqlError(e is ArgumentException || e is IndexOutOfRangeException ? 102 : 50000,
            (e is ArgumentException || e is IndexOutOfRangeException ? "Incorrect syntax or a statement the SQL Server stand-in does not take: " : "") + e.Message, 15);

        public void Rpc(string name, List<Param> ps, Tokens w)
        {
            W = w;
            try
            {
                int ret = CallProc(name, ps);
                W.ReturnStatus(ret);
                for (int i = 0; i < ps.Count; i++)
                    if (ps[i].Output) W.ReturnValue(i, ps[i].Name, ps[i].T ?? ByValues(new List<object[]> { new[] { ps[i].Value } }, 0), ps[i].Value);
                W.Done(0xFE, 0, 0, 0);
            }
            catch (Exception ex)
            {
                var e = AsSql(ex);
                W.Message(true, e.Number, e.Class, e.Message);
                W.Done(0xFE, 2, 0, 0);
                FixTran();
            }
        }

        public void Transaction(string kind, Tokens w, bool tm)
        {
            var id = BitConverter.GetBytes((long)Spid);
            switch (kind)
            {
                case "BEGIN":
                    // BEGIN IMMEDIATE takes SQLite's write lock on the whole database file at
                    // once, so a second session's transaction waits on it, where SQL Server locks
                    // only the rows and pages each statement touches.
                    if (TranCount++ == 0) Run("BEGIN IMMEDIATE", cur);
                    if (tm) w.EnvChange(8, id, new byte[0]);
                    break;
                case "COMMIT":
                    if (TranCount == 0 && !tm) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    if (TranCount > 0 && --TranCount == 0) Run("COMMIT", cur);
                    if (tm) w.EnvChange(9, new byte[0], id);
                    break;
                case "ROLLBACK":
                    if (TranCount == 0 && !tm) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    if (raw.sqlite3_get_autocommit(H) == 0) Run("ROLLBACK", cur);
                    TranCount = 0;
                    if (tm) w.EnvChange(10, new byte[0], id);
                    break;
            }
        }

        void Report(SqlError e)
        {
            W.Message(true, e.Number, e.Class, e.Message);
            W.Done(depth > 0 ? 0xFF : 0xFD, 2, 0, 0);
            FixTran();
        }

        void FixTran() { if (TranCount > 0 && H != null && raw.sqlite3_get_autocommit(H) != 0) TranCount = 0; }

        void Done(int cmd, long count, bool counted = true) => W.Done(depth > 0 ? 0xFF : 0xFD, counted && !noCount ? 0x10 : 0, cmd, count);

        // ---------------- SQLite ----------------

        Result Run(string sql, Scope sc) => Run(sql, sc, out _);

        Result Run(string sql, Scope sc, out int changes)
        {
            Result res = null;
            changes = 0;
            if (Trace) Console.Error.WriteLine("[" + Spid + "] " + sql);
            var rest = sql;
            while (!string.IsNullOrWhiteSpace(rest))
            {
                if (raw.sqlite3_prepare_v2(H, rest, out sqlite3_stmt st, out string tail) != raw.SQLITE_OK) throw Fail();
                rest = tail;
                if (st == null || st.IsInvalid) continue;
                using (st)
                {
                    Bind(st, sc);
                    int n = raw.sqlite3_column_count(st), rc;
                    var rows = new List<object[]>();
                    while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++) row[i] = Column(st, i);
                        rows.Add(row);
                    }
                    if (rc != raw.SQLITE_DONE) throw Fail();
                    if (n == 0) { changes = raw.sqlite3_changes(H); continue; }
                    res = new Result { Rows = rows };
                    for (int i = 0; i < n; i++)
                    {
                        res.Names.Add(raw.sqlite3_column_name(st, i).utf8_to_string());
                        res.Decl.Add(raw.sqlite3_column_decltype(st, i).utf8_to_string());
                    }
                }
            }
            return res;
        }

        List<object[]> Query(string sql, Scope sc = null) => Run(sql, sc ?? new Scope())?.Rows ?? new List<object[]>();

        object Scalar(string sql, Scope sc)
        {
            var r = Run(sql, sc);
            return r != null && r.Rows.Count > 0 ? r.Rows[0][0] : null;
        }

        static object Column(sqlite3_stmt st, int i)
        {
            switch (raw.sqlite3_column_type(st, i))
            {
                case raw.SQLITE_INTEGER: return raw.sqlite3_column_int64(st, i);
                case raw.SQLITE_FLOAT: return raw.sqlite3_column_double(st, i);
                case raw.SQLITE_TEXT: return raw.sqlite3_column_text(st, i).utf8_to_string();
                case raw.SQLITE_BLOB: return raw.sqlite3_column_blob(st, i).ToArray();
                default: return null;
            }
        }

        void Bind(sqlite3_stmt st, Scope sc)
        {
            int n = raw.sqlite3_bind_parameter_count(st);
            for (int i = 1; i <= n; i++)
            {
                string name = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
                object v;
                switch (name?.ToLowerInvariant())
                {
                    case "@__rowcount": v = rowCount; break;
                    case "@__error": v = 0L; break;
                    case "@__errmsg": v = sc.Error?.Message; break;
                    case "@__errnum": v = (long?)sc.Error?.Number; break;
                    case "@__errsev": v = (long?)sc.Error?.Class; break;
                    default:
                        if (name == null || !sc.Vars.TryGetValue(name, out var x)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
                        v = x.V;
                        break;
                }
                BindValue(st, i, v);
            }
        }

        static void BindValue(sqlite3_stmt st, int i, object v)
        {
            switch (v)
            {
                case null: case DBNull _: raw.sqlite3_bind_null(st, i); break;
                case long l: raw.sqlite3_bind_int64(st, i, l); break;
                case int n: raw.sqlite3_bind_int64(st, i, n); break;
                case bool b: raw.sqlite3_bind_int64(st, i, b ? 1 : 0); break;
                case double d: raw.sqlite3_bind_double(st, i, d); break;
                case float f: raw.sqlite3_bind_double(st, i, f); break;
                case byte[] x: raw.sqlite3_bind_blob(st, i, x); break;
                default: raw.sqlite3_bind_text(st, i, SqlType.ToText(v)); break;
            }
        }

        void InsertRows(string table, List<object[]> rows)
        {
            if (rows.Count == 0) return;
            var sql = "INSERT INTO " + table + " VALUES (" + string.Join(",", rows[0].Select(_ => "?")) + ")";
            if (raw.sqlite3_prepare_v2(H, sql, out sqlite3_stmt st) != raw.SQLITE_OK) throw Fail();
            using (st)
                foreach (var row in rows)
                {
                    raw.sqlite3_reset(st);
                    for (int i = 0; i < row.Length; i++) BindValue(st, i + 1, row[i]);
                    if (raw.sqlite3_step(st) != raw.SQLITE_DONE) throw Fail();
                }
        }

        SqlError Fail()
        {
            string m = raw.sqlite3_errmsg(H).utf8_to_string();
            FixTran();
            Match x;
            if ((x = Regex.Match(m, @"^#(\d+)#(.*)$", RegexOptions.Singleline)).Success) return new SqlError(int.Parse(x.Groups[1].Value), x.Groups[2].Value);
            if ((x = Regex.Match(m, @"^no such table: (?:\w+\.)?(.+)$")).Success) return new SqlError(208, "Invalid object name '" + x.Groups[1].Value + "'.");
            if ((x = Regex.Match(m, @"^no such column: (?:.*\.)?(.+)$")).Success) return new SqlError(207, "Invalid column name '" + x.Groups[1].Value + "'.");
            if ((x = Regex.Match(m, @"^UNIQUE constraint failed: ([^.]+)\.")).Success)
                return new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key in object 'dbo." + x.Groups[1].Value + "'.", 14);
            if ((x = Regex.Match(m, @"^NOT NULL constraint failed: ([^.]+)\.(.+)$")).Success)
                return new SqlError(515, "Cannot insert the value NULL into column '" + x.Groups[2].Value + "', table '" + Db + ".dbo." + x.Groups[1].Value + "'; column does not allow nulls.");
            if (m.Contains("constraint failed")) return new SqlError(547, "The statement conflicted with a constraint: " + m);
            if ((x = Regex.Match(m, @"^(?:table|index|view) (.+) already exists$")).Success) return new SqlError(2714, "There is already an object named '" + x.Groups[1].Value.Trim('"') + "' in the database.");
            if ((x = Regex.Match(m, @"^no such function: (.+)$")).Success) return new SqlError(195, "'" + x.Groups[1].Value + "' is not a recognized built-in function name.", 15);
            if (m.Contains("syntax error") || m.Contains("incomplete input") || m.Contains("unrecognized token")) return new SqlError(102, "Incorrect syntax (" + m + ").", 15);
            if (m.Contains("database is locked")) return new SqlError(1222, "Lock request time out period exceeded.");
            return new SqlError(50000, m);
        }

        // ---------------- results ----------------

        List<Col> Columns(Result r, List<(string Name, SqlType Type)> items)
        {
            int n = r.Names.Count;
            bool use = items != null && items.Count == n;
            var cols = new List<Col>();
            for (int i = 0; i < n; i++)
            {
                var t = SqlType.Parse(r.Decl[i]) ?? (use ? items[i].Type : null) ?? ByValues(r.Rows, i);
                var c = new Col { Name = use ? items[i].Name : r.Names[i], T = t };
                Wire.Fit(c, r.Rows, i);
                cols.Add(c);
            }
            return cols;
        }

        static SqlType ByValues(List<object[]> rows, int i)
        {
            var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
            if (vals.Any(v => v is double)) return SqlType.Of("float");
            if (vals.Any(v => v is string)) return SqlType.Of("nvarchar", 4000);
            if (vals.Any(v => v is byte[])) return SqlType.Of("varbinary", 8000);
            return SqlType.Of(vals.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue)) ? "bigint" : "int");
        }

        void Send(Result r, List<(string, SqlType)> items)
        {
            var cols = Columns(r, items);
            foreach (var row in r.Rows) for (int i = 0; i < cols.Count; i++) if (cols[i].T.Family != 's' && cols[i].T.Family != 'x') cols[i].T.Coerce(row[i]); // a value that can't convert fails before the rows go
            W.ColMetadata(cols);
            foreach (var row in r.Rows) W.Row(cols, row);
            Done(0xC1, r.Rows.Count);
        }

        // ---------------- the catalog, for the translator ----------------

        public bool IsTableVar(string name) => tableVars.Contains(name);

        public SqlType VarType(string name) => cur.Vars.TryGetValue(name, out var v) ? v.T : null;

        public SqlType ColumnType(string name)
        {
            var version = Scalar("PRAGMA schema_version", cur);
            if (colTypes == null || !Equals(version, colVersion))
            {
                colVersion = version;
                colTypes = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
                foreach (var r in Query("SELECT p.name, p.type, m.name FROM main.sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table'"))
                {
                    var t = SqlType.Parse(r[1] as string);
                    var name0 = (string)r[0];
                    colTypes[r[2] + "." + name0] = t;
                    if (!colTypes.TryGetValue(name0, out var prev)) colTypes[name0] = t;
                    else if (prev != null && (t == null || t.Family != prev.Family)) colTypes[name0] = null;
                }
            }
            return colTypes.TryGetValue(name, out var ty) ? ty : null;
        }

        /// <summary>
        /// Every property is a fixed value, as is Version, where SQL Server reports its own build,
        /// edition, name and settings.
        /// </summary>
        public object ServerProperty(string p)
        {
            switch (p?.ToUpperInvariant())
            {
                case "PRODUCTVERSION": return "13.0.4001.0";
                case "PRODUCTLEVEL": return "SP1";
                case "PRODUCTMAJORVERSION": return "13";
                case "EDITION": return "Developer Edition (64-bit)";
                case "ENGINEEDITION": return 3L;
                case "MACHINENAME": case "SERVERNAME": return ServerName;
                case "COLLATION": return "SQL_Latin1_General_CP1_CI_AS";
                case "ISINTEGRATEDSECURITYONLY": case "ISCLUSTERED": case "ISFULLTEXTINSTALLED": case "ISHADRENABLED": case "ISSINGLEUSER": return 0L;
                default: return null;
            }
        }
    }
}
