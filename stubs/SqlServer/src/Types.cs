// Stands in for SQL Server: its data types, its errors and the value conversions the stand-in applies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
    class SqlError : Exception
    {
        public int Number;
        public byte Class;

        public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
    }

    class SqlType
    {
        public string Name;
        public int Len = -1;    // characters or bytes; -1 = max / not given
        public int Prec, Scale;

        static readonly Dictionary<string, char> Families = new Dictionary<string, char>
        {
            ["int"] = 'i', ["bigint"] = 'i', ["smallint"] = 'i', ["tinyint"] = 'i', ["bit"] = 'b',
            ["decimal"] = 'd', ["numeric"] = 'd', ["money"] = 'd', ["smallmoney"] = 'd', ["float"] = 'f', ["real"] = 'f',
            ["char"] = 's', ["varchar"] = 's', ["nchar"] = 's', ["nvarchar"] = 's', ["text"] = 's', ["ntext"] = 's', ["xml"] = 's',
            ["datetime"] = 't', ["smalldatetime"] = 't', ["date"] = 't', ["datetime2"] = 't', ["time"] = 't', ["datetimeoffset"] = 't',
            ["uniqueidentifier"] = 'g', ["binary"] = 'x', ["varbinary"] = 'x', ["image"] = 'x'
        };

        public char Family => Families.TryGetValue(Name, out var f) ? f : '?';
        public bool IsString => Family == 's';

        public static SqlType Of(string name, int len = -1, int prec = 0, int scale = 0) => new SqlType { Name = name, Len = len, Prec = prec, Scale = scale };

        /// <summary>Reads a type as written in T-SQL or kept as a SQLite declared type: "nvarchar(50)", "decimal(18,2)", "INTEGER".</summary>
        public static SqlType Parse(string decl)
        {
            if (string.IsNullOrWhiteSpace(decl)) return null;
            decl = decl.Trim();
            string args = null;
            int p = decl.IndexOf('(');
            if (p >= 0) { args = decl.Substring(p + 1).TrimEnd(')', ' '); decl = decl.Substring(0, p); }
            var name = decl.Trim().Trim('[', ']', '"').ToLowerInvariant();
            int dot = name.LastIndexOf('.');
            if (dot >= 0) name = name.Substring(dot + 1).Trim('[', ']', '"');
            var t = new SqlType { Name = name };
            switch (name)
            {
                case "integer": t.Name = "int"; break;
                case "num": t.Name = "float"; break;
                case "double": t.Name = "float"; break;
                case "blob": t.Name = "varbinary"; break;
                case "boolean": t.Name = "bit"; break;
                case "sysname": t.Name = "nvarchar"; t.Len = 128; break;
                case "timestamp": case "rowversion": t.Name = "binary"; t.Len = 8; break;
                case "sql_variant": t.Name = "nvarchar"; t.Len = 4000; break;
                case "decimal": case "numeric": t.Prec = 18; break;
                case "money": t.Prec = 19; t.Scale = 4; break;
                case "smallmoney": t.Prec = 10; t.Scale = 4; break;
                // A varchar or nvarchar with no length stays at -1 and is never cut, where SQL
                // Server takes it as length 1 in a declaration and 30 in CAST or CONVERT.
                case "char": case "nchar": case "binary": t.Len = 1; break;
                case "datetime2": case "time": case "datetimeoffset": t.Scale = 7; break;
            }
            if (!Families.ContainsKey(t.Name)) return null;
            if (args != null)
            {
                var parts = args.Split(',');
                if (parts[0].Trim().Equals("max", StringComparison.OrdinalIgnoreCase)) t.Len = -1;
                else if (int.TryParse(parts[0].Trim(), out var a))
                {
                    if (t.Family == 'd') { t.Prec = a; t.Scale = parts.Length > 1 && int.TryParse(parts[1].Trim(), out var s) ? s : 0; }
                    else if (t.Family == 't') t.Scale = a;
                    else if (t.Name != "float") t.Len = a < 0 ? -1 : a;
                }
            }
            return t;
        }

        /// <summary>The type as a column declaration SQLite accepts (no "(max)").</summary>
        public override string ToString()
        {
            bool big = Name == "text" || Name == "ntext" || Name == "xml" || Name == "image";
            return Family == 'd' && !Name.EndsWith("money") ? Name + "(" + Prec + "," + Scale + ")" : (Family == 's' || Family == 'x') && Len > 0 && !big ? Name + "(" + Len + ")" : Name;
        }

        // ---- values: the stand-in keeps values as SQLite does (long, double, string, byte[], null) ----

        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        public static bool IsNull(object v) => v == null || v is DBNull;

        public static string FormatDate(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

        public static DateTime ToDate(object v)
        {
            switch (v)
            {
                case DateTime d: return d;
                case long l when l > 10000100: return ToDate(l.ToString(Inv)); // '20240105' stored by a NUMERIC column
                case long l: return Base1900.AddDays(l);
                case double f: return Base1900.AddDays(f);
                case string s:
                    s = s.Trim();
                    if (DateTime.TryParseExact(s, new[] { "yyyyMMdd", "yyyyMMdd HH:mm", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.FFFFFFF" }, Inv, DateTimeStyles.None, out var r)) return r;
                    if (DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out r)) return r;
                    if (DateTimeOffset.TryParse(s, Inv, DateTimeStyles.None, out var o)) return o.DateTime;
                    break;
            }
            throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        }

        public static long ToLong(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return (long)d;
                case bool b: return b ? 1 : 0;
                case string s:
                    if (long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var r)) return r;
                    // Text such as '1.5' is read as a number and truncated to 1, where SQL Server
                    // fails with error 245 when a decimal string is cast to int.
                    if (double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var f)) return (long)f;
                    break;
                case byte[] x when x.Length <= 8:
                    long acc = 0; foreach (var b in x) acc = (acc << 8) | b; return acc;
            }
            throw new SqlError(245, "Conversion failed when converting the value '" + v + "' to data type int.");
        }

        public static double ToDouble(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return d;
                case decimal m: return (double)m;
                case string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var r): return r;
            }
            throw new SqlError(8114, "Error converting data type " + (v is string ? "varchar" : "value") + " to numeric.");
        }

        public static string ToText(object v)
        {
            switch (v)
            {
                case string s: return s;
                case double d: return d.ToString("R", Inv);
                case byte[] x: return Encoding.UTF8.GetString(x);
                case IFormattable f: return f.ToString(null, Inv);
                default: return v.ToString();
            }
        }

        public static Guid ToGuid(object v)
        {
            if (v is byte[] x && x.Length == 16) return new Guid(x);
            if (v is string s && Guid.TryParse(s.Trim('{', '}', ' '), out var g)) return g;
            throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
        }

        /// <summary>Converts a value to how a column or variable of this type keeps it.</summary>
        public object Coerce(object v)
        {
            if (IsNull(v)) return null;
            switch (Family)
            {
                // There is no range check by type: 300 in a tinyint column stays 300, where SQL
                // Server raises an arithmetic overflow error.
                case 'i': return ToLong(v);
                case 'b': return v is string s && bool.TryParse(s, out var bb) ? (bb ? 1L : 0L) : ToDouble(v) != 0 ? 1L : 0L;
                // The value is kept as a double and Math.Round rounds half to even, so 2.5 at
                // scale 0 gives 2, where SQL Server rounds half away from zero to 3.
                case 'd': return Math.Round(ToDouble(v), Math.Min(Scale, 15));
                case 'f': return ToDouble(v);
                case 's':
                    var text = v is string str ? str : v is double dd && Math.Floor(dd) == dd && Math.Abs(dd) < 1e15 ? ((long)dd).ToString(Inv) : ToText(v);
                    // char and nchar are not padded with spaces to their length, and longer text
                    // is cut silently, where an insert into a SQL Server column raises a
                    // truncation error under default settings.
                    return Len > 0 && text.Length > Len && (Name == "char" || Name == "nchar" || Name.EndsWith("varchar")) ? text.Substring(0, Len) : text;
                case 't': return FormatDate(Name == "date" ? ToDate(v).Date : ToDate(v));
                case 'g': return ToGuid(v).ToString().ToUpperInvariant();
                case 'x': return v is byte[] ? v : v is string s2 ? Encoding.UTF8.GetBytes(s2) : BitConverter.GetBytes(ToLong(v));
            }
            return v;
        }
    }
}
