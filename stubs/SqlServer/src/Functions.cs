// Stands in for SQL Server: its built-in functions (and the stand-in's conversion helpers) as SQLite functions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Functions
    {
        static object Wrap(Func<object> f)
        {
            try { return f() ?? DBNull.Value; }
            catch (SqlError e) { throw new Exception("#" + e.Number + "#" + e.Message); }
        }

        static void Reg(SqliteConnection c, string name, Func<object[], object> f, bool det = true) =>
            c.CreateFunction<object>(name, args => Wrap(() => f(args.Select(x => x is DBNull ? null : x).ToArray())), det);

        static bool Nul(object[] a) => a.Any(x => x == null);
        static string S(object v) => SqlType.ToText(v);
        static long L(object v) => SqlType.ToLong(v);
        static double D(object v) => SqlType.ToDouble(v);
        static DateTime T(object v) => SqlType.ToDate(v);
        static string F(DateTime d) => SqlType.FormatDate(d);

        public static void Register(SqliteConnection c, Session s)
        {
            Reg(c, "tsql_now", a => F(DateTime.Now), false);
            Reg(c, "tsql_utcnow", a => F(DateTime.UtcNow), false);
            Reg(c, "newid", a => Guid.NewGuid().ToString().ToUpperInvariant(), false);
            Reg(c, "serverproperty", a => s.ServerProperty(a[0] as string), false);
            Reg(c, "tsql_dt", a => Nul(a) ? null : F(a.Length > 1 && T(a[0]).Year < 1753
                ? throw new SqlError(242, "The conversion of a datetime2 data type to a datetime data type resulted in an out-of-range value.") : T(a[0]))); // (x, 1): datetime's range
            Reg(c, "tsql_date", a => Nul(a) ? null : F(T(a[0]).Date));
            Reg(c, "tsql_bit", a => Nul(a) ? null : SqlType.Of("bit").Coerce(a[0]));
            // Math.Round without a mode rounds halves to even, so 2.5 at scale 0 gives 2; SQL
            // Server rounds halves away from zero when it narrows a decimal, giving 3.
            Reg(c, "tsql_dec", a => Nul(a) ? null : (object)Math.Round(D(a[0]), (int)Math.Min(L(a[1]), 15)));
            Reg(c, "tsql_fmt", a => Format(a[0], a.Length > 1 && a[1] != null ? L(a[1]) : 0));
            Reg(c, "tsql_objname", a => Nul(a) ? null : S(a[0]).Split('.').Last().Trim('[', ']', '"'));
            // A negative length gives an empty string here, but SQL Server's LEFT and RIGHT raise
            // an invalid length error instead.
            Reg(c, "tsql_left", a => Nul(a) ? null : new string(S(a[0]).Take((int)Math.Max(0, L(a[1]))).ToArray()));
            Reg(c, "tsql_right", a => { if (Nul(a)) return null; var t = S(a[0]); int n = (int)Math.Clamp(L(a[1]), 0, t.Length); return t.Substring(t.Length - n); });
            Reg(c, "len", a => Nul(a) ? null : (object)(long)S(a[0]).TrimEnd(' ').Length);
            // Every value that is neither text nor bytes counts as 8 bytes here, and text always
            // counts 2 bytes per character; SQL Server gives each type its own size (4 for an int)
            // and counts 1 byte per varchar character.
            Reg(c, "datalength", a => Nul(a) ? null : (object)(long)(a[0] is byte[] b ? b.Length : a[0] is string t ? t.Length * 2 : 8));
            Reg(c, "charindex", a =>
            {
                if (a[0] == null || a[1] == null) return null;
                int start = a.Length > 2 && a[2] != null ? (int)Math.Max(1, L(a[2])) - 1 : 0;
                string hay = S(a[1]);
                return start > hay.Length ? 0L : (long)(hay.IndexOf(S(a[0]), start, StringComparison.OrdinalIgnoreCase) + 1);
            });
            Reg(c, "replicate", a => Nul(a) ? null : string.Concat(Enumerable.Repeat(S(a[0]), (int)Math.Max(0, L(a[1])))));
            Reg(c, "space", a => Nul(a) ? null : new string(' ', (int)Math.Max(0, L(a[0]))));
            Reg(c, "isnumeric", a => a[0] != null && double.TryParse(S(a[0]), NumberStyles.Any, SqlType.Inv, out _) ? 1L : 0L);
            Reg(c, "year", a => Nul(a) ? null : (object)(long)T(a[0]).Year);
            Reg(c, "month", a => Nul(a) ? null : (object)(long)T(a[0]).Month);
            Reg(c, "day", a => Nul(a) ? null : (object)(long)T(a[0]).Day);
            Reg(c, "dateadd", a => Nul(a) ? null : F(Add(Part(a[0]), L(a[1]), T(a[2]))));
            Reg(c, "datediff", a => Nul(a) ? null : (object)Diff(Part(a[0]), T(a[1]), T(a[2])));
            Reg(c, "datepart", a => Nul(a) ? null : (object)DatePart(Part(a[0]), T(a[1])));
            c.CreateFunction<object, object>("upper", v => v is DBNull || v == null ? DBNull.Value : (object)S(v).ToUpperInvariant(), true);
            c.CreateFunction<object, object>("lower", v => v is DBNull || v == null ? DBNull.Value : (object)S(v).ToLowerInvariant(), true);
        }

        static string Part(object p)
        {
            switch (S(p).Trim('\'').ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "dd": case "d": case "day": return "day";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "w": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                // Microsecond, nanosecond and iso_week raise error 155 here, though SQL Server
                // accepts them.
                default: throw new SqlError(155, "'" + S(p) + "' is not a recognized datepart option.", 15);
            }
        }

        static DateTime Add(string part, long n, DateTime d)
        {
            switch (part)
            {
                case "year": return d.AddYears((int)n);
                case "quarter": return d.AddMonths((int)n * 3);
                case "month": return d.AddMonths((int)n);
                case "week": return d.AddDays(7 * n);
                case "hour": return d.AddHours(n);
                case "minute": return d.AddMinutes(n);
                case "second": return d.AddSeconds(n);
                case "millisecond": return d.AddMilliseconds(n);
                default: return d.AddDays(n);
            }
        }

        static long Diff(string part, DateTime a, DateTime b)
        {
            switch (part)
            {
                case "year": return b.Year - a.Year;
                case "quarter": return (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3;
                case "month": return (b.Year - a.Year) * 12 + b.Month - a.Month;
                case "week": return ((b.Date.AddDays(-(int)b.DayOfWeek)) - a.Date.AddDays(-(int)a.DayOfWeek)).Days / 7;
                case "hour": return (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
                case "minute": return (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
                case "second": return (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
                case "millisecond": return (long)(b - a).TotalMilliseconds;
                default: return (b.Date - a.Date).Days;
            }
        }

        static long Trunc(DateTime d, long unit) => d.Ticks / unit * unit;

        static long DatePart(string part, DateTime d)
        {
            switch (part)
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                case "week": return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
                // Weekday and week numbers always count from Sunday here, as under SET DATEFIRST
                // 7, whereas SQL Server shifts them with the session's DATEFIRST setting.
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                case "millisecond": return d.Millisecond;
                default: return d.Day;
            }
        }

        static readonly Dictionary<long, string> Styles = new Dictionary<long, string>
        {
            [1] = "MM/dd/yyyy", [2] = "yyyy.MM.dd", [3] = "dd/MM/yyyy", [4] = "dd.MM.yyyy", [5] = "dd-MM-yyyy", [8] = "HH:mm:ss", [10] = "MM-dd-yyyy",
            [11] = "yyyy/MM/dd", [12] = "yyyyMMdd", [20] = "yyyy-MM-dd HH:mm:ss", [21] = "yyyy-MM-dd HH:mm:ss.fff", [23] = "yyyy-MM-dd", [26] = "yyyy-MM-ddTHH:mm:ss.fff"
        };

        /// <summary>CONVERT(varchar, date, style): a date kept as text, written in the given style.</summary>
        static object Format(object v, long style)
        {
            if (v == null) return null;
            if (!(v is string s) || s.Length < 10 || s[4] != '-' || !DateTime.TryParse(s, SqlType.Inv, DateTimeStyles.None, out var d)) return v;
            // Styles not in the table, including the default style 0, return the text unchanged
            // here; SQL Server writes style 0 in its 'mon dd yyyy hh:miAM' form.
            if (!Styles.TryGetValue(style % 100, out var f)) return v;
            if (style < 100 && f.Contains("yyyy") && style != 20 && style != 21 && style != 23) f = f.Replace("yyyy", "yy");
            return d.ToString(f, SqlType.Inv);
        }
    }
}
