// Stands in for SQL Server: its DDL (tables with IDENTITY columns, indexes, views, procedures, table types,
// databases) rewritten for SQLite, and the catalog views (sys.*, INFORMATION_SCHEMA.*) filled from SQLite's catalog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    partial class Session
    {
        /// <summary>CREATE … and ALTER …; ALTER PROCEDURE/VIEW replace the object like CREATE OR ALTER.</summary>
        void Create(List<Tok> t, int a, int b)
        {
            int k = a + 1;
            bool alter = t[a].Is("ALTER") || t[k].Is("OR");
            if (t[k].Is("OR")) k += 2;
            bool unique = t[k].Is("UNIQUE");
            if (unique) k++;
            if (t[k].IsAny("CLUSTERED", "NONCLUSTERED")) k++;
            string what = t[k].Text.ToUpperInvariant();
            int ne = ChainEnd(t, k + 1, b);
            // Any ALTER other than ALTER TABLE, VIEW or PROCEDURE is accepted here and changes
            // nothing, whereas SQL Server applies ALTER DATABASE, ALTER INDEX and the rest.
            if (t[a].Is("ALTER") && what == "TABLE") AlterTable(t, k + 1, b);
            else if (t[a].Is("ALTER") && what != "VIEW" && what != "PROC" && what != "PROCEDURE") { } // ALTER DATABASE, INDEX, …: nothing to keep
            else switch (what)
            {
                case "TABLE":
                    string name = Tr(t, k + 1, ne);
                    Run("CREATE TABLE " + name + " (" + TableBody(t, ne + 1, Lexer.Match(t, ne), out long? seed) + ")", cur);
                    if (seed.HasValue && seed != 1 && !name.Contains("temp."))
                        Run("INSERT INTO main.sqlite_sequence(name, seq) VALUES (@n, @s)", new Scope().With("@n", t[ne - 1].Text).With("@s", seed.Value - 1));
                    DateTriggers(t[ne - 1].Text, name.Contains("temp."));
                    break;
                case "INDEX":
                    {
                        int on = FindDepth0(t, k, b, "ON"), te = ChainEnd(t, on + 1, b), close = Lexer.Match(t, te);
                        int where = FindDepth0(t, close, b, "WHERE"), whereEnd = where < 0 ? b : FindDepth0(t, where, b, "WITH", "ON");
                        Run("CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + (t[on + 1].Text.StartsWith("#") ? "temp." : "") + Lexer.Quote(t[te - 1].Text + "." + t[k + 1].Text)
                            + " ON " + Lexer.Quote(t[te - 1].Text) + " (" + Tr(t, te + 1, close) + ")" + (where < 0 ? "" : " WHERE " + Tr(t, where + 1, whereEnd < 0 ? b : whereEnd)), cur);
                        break;
                    }
                case "VIEW":
                    if (alter) Run("DROP VIEW IF EXISTS " + Tr(t, k + 1, ne), cur);
                    Run("CREATE VIEW " + Tr(t, k + 1, ne) + " AS " + Tr(t, FindDepth0(t, ne, b, "AS") + 1, b), cur);
                    break;
                case "PROC": case "PROCEDURE":
                    if (!alter && Scalar("SELECT 1 FROM main.\"$procs\" WHERE name = @n", new Scope().With("@n", t[ne - 1].Text)) != null)
                        throw new SqlError(2714, "There is already an object named '" + t[ne - 1].Text + "' in the database.");
                    Run("INSERT OR REPLACE INTO main.\"$procs\"(name, definition) VALUES (@n, @d)", new Scope().With("@n", t[ne - 1].Text).With("@d", Detok(t, a, b)));
                    break;
                case "TYPE":
                    // CREATE TYPE … FROM, an alias type, stores nothing in this stub, while SQL
                    // Server adds the alias type to its catalog.
                    if (!(t[ne].Is("AS") && t[ne + 1].Is("TABLE"))) break; // alias types: columns keep the base type's affinity
                    if (Scalar("SELECT 1 FROM main.\"$types\" WHERE name = @n", new Scope().With("@n", t[ne - 1].Text)) != null)
                        throw new SqlError(219, "The type '" + t[ne - 1].Text + "' already exists, or you do not have permission to create it.");
                    Run("INSERT INTO main.\"$types\"(name, definition) VALUES (@n, @d)", new Scope().With("@n", t[ne - 1].Text).With("@d", Detok(t, ne + 3, Lexer.Match(t, ne + 2))));
                    break;
                case "DATABASE":
                    if (t[k + 1].Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || t[k + 1].Text.StartsWith("."))
                        throw new SqlError(1801, "The database name '" + t[k + 1].Text + "' cannot be a file name in the data folder.");
                    if (Find(t[k + 1].Text) != null) throw new SqlError(1801, "Database '" + t[k + 1].Text + "' already exists. Choose a different database name.");
                    Connect(Path.Combine(dir, t[k + 1].Text + ".db")).Dispose();
                    break;
                // These CREATE statements succeed here without creating anything, unlike SQL
                // Server, which creates the schema, login, user, role, synonym or statistics
                // object.
                case "SCHEMA": case "LOGIN": case "USER": case "ROLE": case "SYNONYM": case "STATISTICS": break;
                default: throw Unsupported("CREATE " + t[k].Text);
            }
            Done(0, 0, false);
        }

        /// <summary>Dates written as text in other formats ('20240105', '2024-01-05T10:00') are kept in the one format comparisons need.</summary>
        void DateTriggers(string table, bool temp)
        {
            foreach (var c in Query("SELECT name, type FROM pragma_table_info(@t, @s)", new Scope().With("@t", table).With("@s", temp ? "temp" : "main")))
                if (SqlType.Parse(c[1] as string) is SqlType ct && ct.Family == 't')
                {
                    string q = Lexer.Quote(table), col = "new." + Lexer.Quote((string)c[0]), f = (ct.Name == "date" ? "tsql_date(" : "tsql_dt(") + col + (ct.Name.EndsWith("datetime") ? ", 1)" : ")");
                    foreach (var ev in new[] { "INSERT", "UPDATE OF " + Lexer.Quote((string)c[0]) })
                        Run("CREATE " + (temp ? "TEMP " : "") + "TRIGGER IF NOT EXISTS " + Lexer.Quote(table + "." + c[0] + "." + ev[0]) + " AFTER " + ev + " ON " + q + " WHEN " + col + " <> " + f
                            + " BEGIN UPDATE " + q + " SET " + Lexer.Quote((string)c[0]) + " = " + f + " WHERE rowid = new.rowid; END", cur);
                }
        }

        static string Detok(List<Tok> t, int a, int b)
        {
            var sb = new StringBuilder();
            for (int i = a; i < b; i++)
            {
                var x = t[i];
                sb.Append(i > a ? " " : "").Append(x.Kind == K.Str ? (x.N ? "N" : "") + Lexer.Lit(x.Text) : x.Kind == K.Quoted ? "[" + x.Text.Replace("]", "]]") + "]"
                    : x.Kind == K.Hex ? "0x" + x.Text : x.Text);
            }
            return sb.ToString();
        }

        void AlterTable(List<Tok> t, int k, int b)
        {
            int j = ChainEnd(t, k, b);
            string table = Tr(t, k, j);
            if (t[j].Is("WITH")) j += 2;
            if (t[j].Is("ADD"))
            {
                foreach (var (x, y) in Lexer.Split(t, j + 1, b))
                {
                    int c = t[x].Is("CONSTRAINT") ? x + 2 : x;
                    // ALTER TABLE … ADD of a constraint, index or default is skipped without error
                    // here, whereas SQL Server adds it to the table.
                    if (t[c].IsAny("PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX", "DEFAULT")) continue; // SQLite can't add these to a table
                    var def = ColumnDef(t, x, y, new Translator(this, t), false, out _);
                    // A NOT NULL column added without a DEFAULT loses its NOT NULL here, so it
                    // stays nullable, whereas SQL Server keeps the constraint and refuses the
                    // change on a table that already has rows.
                    if (!def.Contains(" DEFAULT ")) def = def.Replace(" NOT NULL", "");
                    Run("ALTER TABLE " + table + " ADD COLUMN " + def, cur);
                }
                DateTriggers(t[ChainEnd(t, k, b) - 1].Text, table.Contains("temp."));
            }
            else if (t[j].Is("DROP") && t[j + 1].Is("COLUMN"))
            {
                int s0 = t[j + 2].Is("IF") ? j + 4 : j + 2;
                foreach (var (x, _) in Lexer.Split(t, s0, b)) Run("ALTER TABLE " + table + " DROP COLUMN " + Lexer.Quote(t[x].Text), cur);
            }
            // ALTER COLUMN, CHECK/NOCHECK CONSTRAINT, SET (…): SQLite keeps any value in any column, nothing to do.
        }

        void Drop(List<Tok> t, int a, int b)
        {
            string what = t[a + 1].Text.ToUpperInvariant();
            int k = a + 2;
            bool ifExists = t[k].Is("IF");
            if (ifExists) k += 2;
            foreach (var (x, y) in Lexer.Split(t, k, b))
            {
                string name = t[y - 1].Text;
                switch (what)
                {
                    case "TABLE": case "VIEW": Run("DROP " + what + (ifExists ? " IF EXISTS" : "") + Tr(t, x, y), cur); break;
                    case "INDEX":
                        {
                            int on = FindDepth0(t, x, y, "ON");
                            string ix = on > 0 ? t[x].Text : name, table = on > 0 ? name : t[y - 3].Text;
                            string schema = table.StartsWith("#") ? "temp." : "";
                            Run("DROP INDEX " + (ifExists ? "IF EXISTS " : "") + schema + Lexer.Quote(table + "." + ix), cur);
                            break;
                        }
                    case "PROC": case "PROCEDURE": case "TYPE":
                        Run("DELETE FROM main.\"" + (what == "TYPE" ? "$types" : "$procs") + "\" WHERE name = @n", new Scope().With("@n", name), out int n);
                        if (n == 0 && !ifExists) throw new SqlError(3701, "Cannot drop the " + what.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.", 11);
                        break;
                    case "DATABASE":
                        {
                            var path = Find(name);
                            if (path == null) { if (ifExists) break; throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.", 11); }
                            if (name.Equals(Db, OIC)) throw new SqlError(3702, "Cannot drop database \"" + name + "\" because it is currently in use.");
                            foreach (var f in new[] { path, path + "-wal", path + "-shm" }) File.Delete(f);
                            break;
                        }
                }
            }
            Done(0, 0, false);
        }

        /// <summary>The column and constraint list of a CREATE TABLE / table type, for SQLite.</summary>
        string TableBody(List<Tok> t, int a, int b, out long? seed)
        {
            seed = null;
            var tr = new Translator(this, t);
            var items = Lexer.Split(t, a, b);
            string ident = null;
            foreach (var (x, y) in items)
                if (!t[x].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX") && FindDepth0(t, x, y, "IDENTITY") > 0) ident = t[x].Text;
            var defs = new List<string>();
            foreach (var (x, y) in items)
            {
                int c = t[x].Is("CONSTRAINT") ? x + 2 : x;
                if (t[c].IsAny("PRIMARY", "UNIQUE"))
                {
                    int open = c;
                    while (t[open].Kind != K.Open) open++;
                    int close = Lexer.Match(t, open);
                    var cols = Tr(t, open + 1, close);
                    var names = t.GetRange(open + 1, close - open - 1).Where(z => z.IsName && !z.IsAny("ASC", "DESC")).ToList();
                    if (t[c].Is("PRIMARY") && ident != null && names.Count == 1 && names[0].Text.Equals(ident, StringComparison.OrdinalIgnoreCase)) continue;
                    defs.Add((t[c].Is("PRIMARY") && ident == null ? "PRIMARY KEY (" : "UNIQUE (") + cols + ")");
                }
                else if (t[c].IsAny("FOREIGN", "CHECK")) defs.Add(tr.Sub(c, y));
                else if (t[c].Is("INDEX")) continue;
                else
                {
                    var def = ColumnDef(t, x, y, tr, ident != null, out var s);
                    if (s.HasValue) seed = s;
                    defs.Add(def);
                }
            }
            return string.Join(", ", defs);
        }

        string ColumnDef(List<Tok> t, int x, int y, Translator tr, bool hasIdentity, out long? seed)
        {
            seed = null;
            string name = Lexer.Quote(t[x].Text);
            int k = x + 1;
            if (k < y && t[k].Is("AS")) return name + " AS (" + tr.Sub(k + 1, FindDepth0(t, k, y, "PERSISTED") is int pe && pe > 0 ? pe : y) + ")";
            int ts = k;
            k = ChainEnd(t, k, y);
            if (k < y && t[k].Kind == K.Open) k = Lexer.Match(t, k) + 1;
            var ty = tr.TypeAt(ts, k);
            var parts = new List<string>();
            bool identity = false, collate = false;
            while (k < y)
            {
                var w = t[k];
                if (w.Is("IDENTITY"))
                {
                    identity = true;
                    seed = 1;
                    if (++k < y && t[k].Kind == K.Open) { seed = SqlType.ToLong(t[k + 1].Text); k = Lexer.Match(t, k) + 1; }
                }
                else if (w.Is("CONSTRAINT")) k += 2;
                else if (w.Is("NOT") && t[k + 1].Is("NULL")) { parts.Add("NOT NULL"); k += 2; }
                else if (w.Is("NOT") && t[k + 1].Is("FOR")) k += 3;
                else if (w.Is("NULL")) { parts.Add("NULL"); k++; }
                else if (w.Is("DEFAULT"))
                {
                    int e = k + 1;
                    if (t[e].Kind == K.Open) e = Lexer.Match(t, e) + 1;
                    else if (t[e].Kind == K.Word && e + 1 < y && t[e + 1].Kind == K.Open) e = Lexer.Match(t, e + 1) + 1;
                    else e += t[e].Kind == K.Op ? 2 : 1;
                    parts.Add("DEFAULT (" + tr.Sub(k + 1, e) + ")");
                    k = e;
                }
                else if (w.Is("PRIMARY"))
                {
                    parts.Add(hasIdentity ? "UNIQUE" : "PRIMARY KEY");
                    k += 2;
                }
                else if (w.Is("UNIQUE")) { parts.Add("UNIQUE"); k++; }
                else if (w.Is("CHECK")) { int c = Lexer.Match(t, k + 1); parts.Add("CHECK (" + tr.Sub(k + 2, c) + ")"); k = c + 1; }
                else if (w.Is("FOREIGN")) k += 2;
                else if (w.Is("REFERENCES"))
                {
                    int e = ChainEnd(t, k + 1, y);
                    if (e < y && t[e].Kind == K.Open) e = Lexer.Match(t, e) + 1;
                    while (e + 1 < y && t[e].Is("ON") && t[e + 1].IsAny("DELETE", "UPDATE")) e += t[e + 2].IsAny("NO", "SET") ? 4 : 3;
                    parts.Add(tr.Sub(k, e));
                    k = e;
                }
                else if (w.Is("COLLATE")) { parts.Add("COLLATE " + Translator.Collation(t[k + 1].Text)); collate = true; k += 2; }
                else if (w.IsAny("WITH", "ON") && k + 1 < y && t[k + 1].Kind == K.Open) k = Lexer.Match(t, k + 1) + 1;
                else k++;
            }
            if (identity) return name + " INTEGER PRIMARY KEY AUTOINCREMENT";
            string type = ty != null ? Decl(ty) : Detok(t, ts, k).Replace("[", "").Replace("]", "");
            if (ty != null && collate) type = type.Replace(" COLLATE NOCASE", "");
            return name + " " + type + (parts.Count > 0 ? " " + string.Join(" ", parts) : "");
        }

        // ---------------- catalog views ----------------

        const string ObjCols = "name nvarchar(128) COLLATE NOCASE, object_id int, schema_id int, parent_object_id int, type char(2), type_desc nvarchar(60), create_date datetime, modify_date datetime";
        const string TypeCols = "name nvarchar(128) COLLATE NOCASE, user_type_id int, schema_id int, is_user_defined bit, is_table_type bit";

        static readonly Dictionary<string, string> MetaCols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["sys.databases"] = "name nvarchar(128) COLLATE NOCASE, database_id int, create_date datetime, compatibility_level tinyint, collation_name nvarchar(128), state tinyint, state_desc nvarchar(60)",
            ["sys.objects"] = ObjCols, ["sys.tables"] = ObjCols, ["sys.procedures"] = ObjCols,
            ["sys.types"] = TypeCols, ["sys.table_types"] = TypeCols,
            ["information_schema.tables"] = "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128) COLLATE NOCASE, TABLE_NAME nvarchar(128) COLLATE NOCASE, TABLE_TYPE varchar(10)",
            ["information_schema.columns"] = "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128) COLLATE NOCASE, TABLE_NAME nvarchar(128) COLLATE NOCASE, COLUMN_NAME nvarchar(128) COLLATE NOCASE, ORDINAL_POSITION int, COLUMN_DEFAULT nvarchar(4000), IS_NULLABLE varchar(3), DATA_TYPE nvarchar(128), CHARACTER_MAXIMUM_LENGTH int",
        };

        /// <summary>A temp table holding the catalog view <paramref name="key"/>, filled from SQLite's catalog for this statement.</summary>
        public string Meta(string key)
        {
            key = key.ToLowerInvariant();
            // Only the catalog views keyed in MetaCols exist here; any other sys.* or
            // INFORMATION_SCHEMA view raises error 208, although SQL Server has it.
            if (!MetaCols.TryGetValue(key, out var cols)) throw new SqlError(208, "Invalid object name '" + key + "'.");
            var table = "temp." + Lexer.Quote(key);
            if (metaDone.Add(key))
            {
                Run("DROP TABLE IF EXISTS " + table, cur);
                Run("CREATE TEMP TABLE " + Lexer.Quote(key) + " (" + cols + ")", cur);
                InsertRows(table, MetaRows(key));
            }
            return table;
        }

        List<object[]> MetaRows(string key)
        {
            var rows = new List<object[]>();
            // Every object and database gets the current time as create_date and modify_date,
            // unlike SQL Server, which reports when the object was actually created or changed.
            string now = SqlType.FormatDate(DateTime.Now);
            var objs = Query("SELECT name, rowid, CASE type WHEN 'table' THEN 'U' ELSE 'V' END, sql FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite%' AND substr(name,1,1) <> '$'"
                             + " UNION ALL SELECT name, rowid, 'U', sql FROM temp.sqlite_master WHERE type = 'table' AND name LIKE '#%'"
                             + " UNION ALL SELECT name, 1000000 + rowid, 'P', definition FROM main.\"$procs\" UNION ALL SELECT name, 2000000 + rowid, 'TT', definition FROM main.\"$types\"");
            string Desc(object type) => (string)type == "U" ? "USER_TABLE" : (string)type == "V" ? "VIEW" : (string)type == "P" ? "SQL_STORED_PROCEDURE" : "TYPE_TABLE";
            switch (key)
            {
                case "sys.databases":
                    long id = 5;
                    // database_id is 1 for master and counts up from 5 in name order, and
                    // compatibility level, collation and state are fixed values, while SQL Server
                    // reports each database's own settings and the ids it assigned.
                    foreach (var name in Directory.GetFiles(dir, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n))
                        rows.Add(new object[] { name, name.Equals("master", OIC) ? 1 : id++, now, 130L, "SQL_Latin1_General_CP1_CI_AS", 0L, "ONLINE" });
                    break;
                case "sys.objects": case "sys.tables": case "sys.procedures":
                    foreach (var o in objs.Where(o => key == "sys.objects" || (string)o[2] == (key == "sys.tables" ? "U" : "P")))
                        rows.Add(new object[] { o[0], o[1], 1L, 0L, o[2], Desc(o[2]), now, now });
                    break;
                case "information_schema.columns":
                    foreach (var o in objs.Where(o => (string)o[2] == "U" || (string)o[2] == "V"))
                        foreach (var c in Query("SELECT cid, name, type, \"notnull\", dflt_value, pk FROM pragma_table_info(@t)", new Scope().With("@t", o[0])))
                        {
                            var st = SqlType.Parse(c[2] as string) ?? SqlType.Of("sql_variant");
                            // TABLE_SCHEMA is always dbo here, whatever schema SQL Server would
                            // report.
                            rows.Add(new object[] { Db, "dbo", o[0], c[1], (long)c[0] + 1, c[4], (long)c[3] == 0 && (long)c[5] == 0 ? "YES" : "NO", st.Name,
                                st.Family == 's' || st.Family == 'x' ? (object)(long)st.Len : null });
                        }
                    break;
                case "sys.types": case "sys.table_types":
                    // Only user table types are listed, so sys.types here lacks the system types
                    // such as int and nvarchar that SQL Server's sys.types includes.
                    foreach (var o in objs.Where(o => (string)o[2] == "TT")) rows.Add(new object[] { o[0], o[1], 1L, 1L, 1L });
                    break;
                case "information_schema.tables":
                    foreach (var o in objs.Where(o => (string)o[2] == "U" || (string)o[2] == "V"))
                        rows.Add(new object[] { Db, "dbo", o[0], (string)o[2] == "U" ? "BASE TABLE" : "VIEW" });
                    break;
            }
            return rows;
        }
    }
}
