// Stands in for SQL Server: the TDS 7.x wire protocol as System.Data.SqlClient speaks it (pre-login without
// encryption, LOGIN7, SQL batches, RPC calls with table-valued parameters, transaction requests, result tokens).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    class Col { public string Name; public SqlType T; public int Max; }

    class Param
    {
        public string Name;
        public byte Status;
        public SqlType T;
        public object Value;
        public string TypeName;              // table type of a table-valued parameter
        public List<object[]> Rows;          // its rows
        public bool Output => (Status & 1) != 0;
    }

    class Rd
    {
        public byte[] B;
        public int P;
        public Rd(byte[] b) { B = b; }
        public bool More => P < B.Length;
        public byte U8() => B[P++];
        public int U16() { int v = B[P] | B[P + 1] << 8; P += 2; return v; }
        public uint U32() { uint v = BitConverter.ToUInt32(B, P); P += 4; return v; }
        public ulong U64() { ulong v = BitConverter.ToUInt64(B, P); P += 8; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(B, P, r, 0, n); P += n; return r; }
        public string UStr(int chars) { var s = Encoding.Unicode.GetString(B, P, chars * 2); P += chars * 2; return s; }
        public string BVar() => UStr(U8());

        public void SkipAllHeaders()
        {
            if (B.Length - P < 4) return;
            uint len = BitConverter.ToUInt32(B, P);
            if (len >= 4 && len <= B.Length - P) P += (int)len;
        }
    }

    class Out
    {
        public MemoryStream M = new MemoryStream();
        public void U8(int v) => M.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void U32(uint v) { U16((int)(v & 0xFFFF)); U16((int)(v >> 16)); }
        public void I32(int v) => U32((uint)v);
        public void U64(ulong v) { U32((uint)v); U32((uint)(v >> 32)); }
        public void Raw(byte[] b) => M.Write(b, 0, b.Length);
        public void BVar(string s) { U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
        public void USVar(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    }

    /// <summary>Tokens of one response. A DONE waits until it is known whether more tokens follow it.</summary>
    class Tokens : Out
    {
        (int tok, int status, int cmd, long count)? pending;

        void Flush(bool more)
        {
            if (pending is var (tok, status, cmd, count))
            {
                U8(tok); U16(status | (more ? 1 : 0)); U16(cmd); U64((ulong)count);
                pending = null;
            }
        }

        public void Token(int b) { Flush(true); U8(b); }

        public void Done(int tok, int status, int cmd, long count) { Flush(true); pending = (tok, status, cmd, count); }

        public void Finish() { if (pending == null) pending = (0xFD, 0, 0, 0); Flush(false); }

        public readonly List<string> Errors = new List<string>();

        public void Message(bool error, int number, byte cls, string text)
        {
            if (error) Errors.Add(number + ": " + text);
            var o = new Out();
            // The procedure name is always empty and the line number always 1, where SQL Server
            // sends the procedure and line that raised the message.
            o.I32(number); o.U8(1); o.U8(cls); o.USVar(text); o.BVar(Session.ServerName); o.BVar(""); o.I32(1);
            Token(error ? 0xAA : 0xAB); U16((int)o.M.Length); Raw(o.M.ToArray());
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Token(0xE3); U16(3 + newValue.Length + oldValue.Length); U8(type);
            U8(newValue.Length / (type <= 6 ? 2 : 1)); Raw(newValue);
            U8(oldValue.Length / (type <= 6 ? 2 : 1)); Raw(oldValue);
        }

        public void EnvChange(int type, string newValue, string oldValue) => EnvChange(type, Encoding.Unicode.GetBytes(newValue), Encoding.Unicode.GetBytes(oldValue));

        public void ColMetadata(List<Col> cols)
        {
            Token(0x81); U16(cols.Count);
            foreach (var c in cols) { U32(0); U16(1); Wire.TypeInfo(this, c); BVar(c.Name ?? ""); }
        }

        public void Row(List<Col> cols, object[] values)
        {
            var o = new Out(); // a value that fails to convert must not leave half a row behind
            for (int i = 0; i < cols.Count; i++) Wire.Value(o, cols[i], values[i]);
            Token(0xD1);
            o.M.WriteTo(M);
        }

        public void ReturnStatus(int value) { Token(0x79); I32(value); }

        public void ReturnValue(int ordinal, string name, SqlType t, object value)
        {
            var c = new Col { Name = name, T = t };
            Wire.Fit(c, new List<object[]> { new[] { value } }, 0);
            Token(0xAC); U16(ordinal); BVar(name); U8(1); U32(0); U16(0); Wire.TypeInfo(this, c); Wire.Value(this, c, value);
        }
    }

    /// <summary>How SQL Server types travel in TDS: their TYPE_INFO and value encodings.</summary>
    static class Wire
    {
        /// <summary>
        /// Every string column, and the collation change sent at login, carry this one fixed
        /// collation, where SQL Server sends each column's own collation.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        public static Encoding Ansi;
        static readonly DateTime Base0001 = new DateTime(1, 1, 1);

        static bool Unicode(SqlType t) => t.Name == "nvarchar" || t.Name == "nchar" || t.Name == "ntext" || t.Name == "xml";

        static int Size(SqlType t) => t.Name == "bigint" ? 8 : t.Name == "smallint" ? 2 : t.Name == "tinyint" ? 1 : 4;

        static byte[] Bytes(SqlType t, object v) =>
            t.Family == 'x' ? (v as byte[] ?? (byte[])t.Coerce(v)) : (Unicode(t) ? Encoding.Unicode : Ansi).GetBytes(v is string s ? s : SqlType.ToText(v));

        /// <summary>Settles a column's wire type from its values: integer width, and the length of strings and bytes.</summary>
        public static void Fit(Col c, List<object[]> rows, int i)
        {
            var t = c.T;
            // An int, smallint or tinyint column whose values overflow it is widened to int or
            // bigint, and string and binary lengths grow to fit the longest value, so the metadata
            // can differ from one result to the next, unlike SQL Server, whose metadata follows
            // the declared types.
            if (t.Family == 'i' && t.Name != "bigint")
                foreach (var r in rows)
                    if (!SqlType.IsNull(r[i]) && r[i] is long l && (l > int.MaxValue || l < int.MinValue || (t.Name != "int" && (l > short.MaxValue || l < (t.Name == "tinyint" ? 0 : short.MinValue)))))
                    { c.T = t = SqlType.Of(l > int.MaxValue || l < int.MinValue ? "bigint" : "int"); }
            if (t.Family != 's' && t.Family != 'x') return;
            int per = Unicode(t) ? 2 : 1, need = 0;
            foreach (var r in rows) if (!SqlType.IsNull(r[i])) need = Math.Max(need, Bytes(t, r[i]).Length);
            bool max = t.Len < 0 || t.Name == "text" || t.Name == "ntext" || t.Name == "xml" || t.Name == "image";
            c.Max = Math.Max(Math.Max(need, t.Len * per), per);
            if (max || c.Max > 8000) c.Max = 0xFFFF;
        }

        public static void TypeInfo(Out o, Col c)
        {
            var t = c.T;
            switch (t.Family)
            {
                case 'i': o.U8(0x26); o.U8(Size(t)); break;
                case 'b': o.U8(0x68); o.U8(1); break;
                case 'd':
                    if (t.Name == "money" || t.Name == "smallmoney") { o.U8(0x6E); o.U8(8); }
                    else { o.U8(t.Name == "numeric" ? 0x6C : 0x6A); o.U8(17); o.U8(Math.Clamp(t.Prec, 1, 38)); o.U8(Math.Clamp(t.Scale, 0, 38)); }
                    break;
                case 'f': o.U8(0x6D); o.U8(t.Name == "real" ? 4 : 8); break;
                case 't':
                    if (t.Name == "date") o.U8(0x28);
                    else if (t.Name == "time") { o.U8(0x29); o.U8(7); }
                    else if (t.Name == "datetime" || t.Name == "smalldatetime") { o.U8(0x6F); o.U8(8); }
                    else { o.U8(0x2A); o.U8(7); }
                    break;
                case 'g': o.U8(0x24); o.U8(16); break;
                case 'x': o.U8(t.Name == "binary" && c.Max != 0xFFFF ? 0xAD : 0xA5); o.U16(c.Max); break;
                default:
                    int code = t.Name == "nchar" ? 0xEF : t.Name == "char" ? 0xAF : Unicode(t) ? 0xE7 : 0xA7;
                    if (c.Max == 0xFFFF && (code == 0xEF || code == 0xAF)) code = code == 0xEF ? 0xE7 : 0xA7;
                    o.U8(code); o.U16(c.Max); o.Raw(Collation);
                    break;
            }
        }

        public static void Value(Out o, Col c, object v)
        {
            var t = c.T;
            bool var = t.Family == 's' || t.Family == 'x';
            if (SqlType.IsNull(v))
            {
                if (!var) o.U8(0);
                else if (c.Max == 0xFFFF) o.U64(ulong.MaxValue);
                else o.U16(0xFFFF);
                return;
            }
            switch (t.Family)
            {
                case 'i': o.U8(Size(t)); Int(o, SqlType.ToLong(v), Size(t)); return;
                case 'b': o.U8(1); o.U8(SqlType.ToDouble(v is string s && bool.TryParse(s, out var bb) ? (bb ? 1L : 0L) : v) != 0 ? 1 : 0); return;
                case 'f':
                    if (t.Name == "real") { o.U8(4); o.Raw(BitConverter.GetBytes((float)SqlType.ToDouble(v))); }
                    else { o.U8(8); o.Raw(BitConverter.GetBytes(SqlType.ToDouble(v))); }
                    return;
                case 'd':
                    {
                        decimal d = v is decimal dm ? dm : (decimal)SqlType.ToDouble(v);
                        if (t.Name == "money" || t.Name == "smallmoney")
                        {
                            long m = (long)Math.Round(d * 10000m);
                            o.U8(8); o.I32((int)(m >> 32)); o.U32((uint)m);
                            return;
                        }
                        int scale = Math.Clamp(t.Scale, 0, 38);
                        d = Math.Round(d, Math.Min(scale, 28));
                        var bits = decimal.GetBits(d);
                        var mant = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                        int ds = (bits[3] >> 16) & 0xFF;
                        mant = ds <= scale ? mant * BigInteger.Pow(10, scale - ds) : mant / BigInteger.Pow(10, ds - scale);
                        var raw = mant.ToByteArray();
                        o.U8(17); o.U8(d < 0 ? 0 : 1);
                        for (int k = 0; k < 16; k++) o.U8(k < raw.Length ? raw[k] : 0);
                        return;
                    }
                case 't':
                    {
                        var d = SqlType.ToDate(v);
                        if (t.Name == "date") { o.U8(3); Int(o, (d.Date - Base0001).Days, 3); }
                        else if (t.Name == "time") { o.U8(5); Int(o, d.TimeOfDay.Ticks, 5); }
                        else if (t.Name == "datetime" || t.Name == "smalldatetime")
                        {
                            int days = (d.Date - SqlType.Base1900).Days;
                            long ticks = (long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                            if (ticks >= 300L * 86400) { days++; ticks = 0; }
                            o.U8(8); o.I32(days); o.U32((uint)ticks);
                        }
                        else { o.U8(8); Int(o, d.TimeOfDay.Ticks, 5); Int(o, (d.Date - Base0001).Days, 3); }
                        return;
                    }
                case 'g': o.U8(16); o.Raw(SqlType.ToGuid(v).ToByteArray()); return;
            }
            var bytes = Bytes(t, v);
            if (c.Max == 0xFFFF)
            {
                o.U64((ulong)bytes.Length);
                if (bytes.Length > 0) { o.U32((uint)bytes.Length); o.Raw(bytes); }
                o.U32(0);
            }
            else { o.U16(bytes.Length); o.Raw(bytes); }
        }

        static void Int(Out o, long v, int n) { for (int k = 0; k < n; k++) o.U8((int)(v >> (8 * k))); }

        static long ReadInt(Rd r, int n) { long v = 0; for (int k = 0; k < n; k++) v |= (long)r.U8() << (8 * k); return v; }

        // ---- incoming parameters ----

        public class TInfo { public int Code; public bool Plp; public SqlType T; }

        public static TInfo ReadTypeInfo(Rd r)
        {
            var ti = new TInfo { Code = r.U8() };
            switch (ti.Code)
            {
                case 0x26: int n = r.U8(); ti.T = SqlType.Of(n == 8 ? "bigint" : n == 2 ? "smallint" : n == 1 ? "tinyint" : "int"); break;
                case 0x68: r.U8(); ti.T = SqlType.Of("bit"); break;
                case 0x6D: ti.T = SqlType.Of(r.U8() == 4 ? "real" : "float"); break;
                case 0x6E: r.U8(); ti.T = SqlType.Of("money", -1, 19, 4); break;
                case 0x6F: r.U8(); ti.T = SqlType.Of("datetime"); break;
                case 0x6A: case 0x6C: r.U8(); ti.T = SqlType.Of("decimal", -1, r.U8(), r.U8()); break;
                case 0x24: r.U8(); ti.T = SqlType.Of("uniqueidentifier"); break;
                case 0x28: ti.T = SqlType.Of("date"); break;
                case 0x29: ti.T = SqlType.Of("time", -1, 0, r.U8()); break;
                case 0x2A: ti.T = SqlType.Of("datetime2", -1, 0, r.U8()); break;
                case 0x2B: ti.T = SqlType.Of("datetimeoffset", -1, 0, r.U8()); break;
                case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                    {
                        int max = r.U16();
                        ti.Plp = max == 0xFFFF;
                        if (ti.Code != 0xA5 && ti.Code != 0xAD) r.P += 5;
                        bool uni = ti.Code == 0xE7 || ti.Code == 0xEF;
                        string name = ti.Code == 0xA5 ? "varbinary" : ti.Code == 0xAD ? "binary" : ti.Code == 0xA7 ? "varchar" : ti.Code == 0xAF ? "char" : ti.Code == 0xE7 ? "nvarchar" : "nchar";
                        ti.T = SqlType.Of(name, ti.Plp ? -1 : uni ? max / 2 : max);
                        break;
                    }
                case 0x22: case 0x23: case 0x63:
                    r.U32();
                    if (ti.Code != 0x22) r.P += 5;
                    ti.T = SqlType.Of(ti.Code == 0x22 ? "image" : ti.Code == 0x23 ? "text" : "ntext");
                    break;
                case 0xF1:
                    if (r.U8() != 0) { r.BVar(); r.BVar(); r.UStr(r.U16()); }
                    ti.Plp = true;
                    ti.T = SqlType.Of("xml");
                    break;
                case 0xF3: break;
                default: // SqlClient sends fixed-length types as their nullable forms (INTN, BITN, FLTN, …)
                    throw new SqlError(8016, "The incoming RPC uses a data type (0x" + ti.Code.ToString("X2") + ") the SQL Server stand-in does not take.");
            }
            return ti;
        }

        public static object ReadValue(Rd r, TInfo ti)
        {
            int code = ti.Code;
            byte[] data;
            if (ti.Plp)
            {
                ulong total = r.U64();
                if (total == ulong.MaxValue) return null;
                var ms = new MemoryStream();
                for (uint n; (n = r.U32()) != 0;) ms.Write(r.Bytes((int)n), 0, (int)n);
                data = ms.ToArray();
            }
            else if (code == 0xA5 || code == 0xAD || code == 0xA7 || code == 0xAF || code == 0xE7 || code == 0xEF)
            {
                int n = r.U16();
                if (n == 0xFFFF) return null;
                data = r.Bytes(n);
            }
            else if (code == 0x22 || code == 0x23 || code == 0x63)
            {
                uint n = r.U32();
                if (n == uint.MaxValue) return null;
                data = r.Bytes((int)n);
            }
            else
            {
                int n = r.U8();
                if (n == 0) return null;
                data = r.Bytes(n);
            }
            var d = new Rd(data);
            switch (ti.T?.Family)
            {
                case 'i': case 'b': { long x = ReadSigned(data); return ti.T.Name == "tinyint" ? x & 0xFF : x; }
                case 'f': return data.Length == 4 ? BitConverter.ToSingle(data, 0) : BitConverter.ToDouble(data, 0);
                case 'g': return new Guid(data).ToString().ToUpperInvariant();
                case 'x': return data;
                case 's':
                    return (ti.T.Name == "nvarchar" || ti.T.Name == "nchar" || ti.T.Name == "ntext" || ti.T.Name == "xml" ? Encoding.Unicode : Ansi).GetString(data);
                case 'd':
                    if (ti.T.Name == "money" || ti.T.Name == "smallmoney")
                        return data.Length == 4 ? BitConverter.ToInt32(data, 0) / 10000.0 : ((long)BitConverter.ToInt32(data, 0) << 32 | BitConverter.ToUInt32(data, 4)) / 10000.0;
                    {
                        var mag = new BigInteger(data.AsSpan(1), isUnsigned: true);
                        double val = (double)mag / Math.Pow(10, ti.T.Scale);
                        return data[0] == 0 ? -val : val;
                    }
                case 't':
                    DateTime dt;
                    if (code == 0x6F && data.Length == 4) dt = SqlType.Base1900.AddDays(d.U16()).AddMinutes(d.U16());
                    else if (code == 0x6F) dt = SqlType.Base1900.AddDays((int)d.U32()).AddMilliseconds(Math.Round(d.U32() / 0.3));
                    else if (code == 0x28) dt = Base0001.AddDays(ReadInt(d, 3));
                    else
                    {
                        int tl = code == 0x29 ? data.Length : code == 0x2A ? data.Length - 3 : data.Length - 5;
                        long units = ReadInt(d, tl);
                        long ticks = (long)(units * Math.Pow(10, 7 - ti.T.Scale));
                        dt = code == 0x29 ? Base0001.AddTicks(ticks) : Base0001.AddDays(ReadInt(d, 3)).AddTicks(ticks);
                        if (code == 0x2B) dt = dt.AddMinutes((short)d.U16());
                    }
                    return SqlType.FormatDate(dt);
            }
            return null;
        }

        static long ReadSigned(byte[] b)
        {
            long v = 0;
            for (int k = b.Length - 1; k >= 0; k--) v = v << 8 | b[k];
            int shift = 64 - 8 * b.Length;
            return shift > 0 ? v << shift >> shift : v;
        }

        public static Param ReadParam(Rd r)
        {
            var p = new Param { Name = r.BVar(), Status = r.U8() };
            var ti = ReadTypeInfo(r);
            p.T = ti.T;
            if (ti.Code != 0xF3) { p.Value = ReadValue(r, ti); return p; }
            r.BVar(); r.BVar();
            p.TypeName = r.BVar();
            var cols = new List<(TInfo, int)>();
            int count = r.U16();
            if (count != 0xFFFF)
                for (int k = 0; k < count; k++) { r.U32(); int flags = r.U16(); var cti = ReadTypeInfo(r); r.BVar(); cols.Add((cti, flags)); }
            for (int tok; (tok = r.U8()) != 0;) r.P += tok == 0x10 ? r.U16() * 3 : r.U16() * 2;
            p.Rows = new List<object[]>();
            while (r.U8() == 0x01)
            {
                var row = new object[cols.Count];
                for (int k = 0; k < cols.Count; k++) row[k] = (cols[k].Item2 & 0x200) != 0 ? null : ReadValue(r, cols[k].Item1);
                p.Rows.Add(row);
            }
            p.Value = p.Rows;
            return p;
        }
    }

    /// <summary>One client connection: reads TDS messages and answers them.</summary>
    class TdsConnection
    {
        readonly Socket sock;
        readonly NetworkStream ns;
        readonly Session S;
        int packetSize = 4096;
        string loginDb;

        public TdsConnection(Socket s, string dataDir) { sock = s; ns = new NetworkStream(s); S = new Session(dataDir); }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var (type, status, data) = Read();
                    if (data == null) return;
                    Handle(type, status, data);
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
            finally { S.Close(); sock.Close(); }
        }

        byte[] ReadExact(int n)
        {
            var b = new byte[n];
            for (int got = 0; got < n;)
            {
                int k = ns.Read(b, got, n - got);
                if (k <= 0) return null;
                got += k;
            }
            return b;
        }

        (byte, byte, byte[]) Read()
        {
            var ms = new MemoryStream();
            byte type = 0, status = 0;
            bool first = true;
            while (true)
            {
                var h = ReadExact(8);
                if (h == null) return (0, 0, null);
                if (first) { type = h[0]; status = h[1]; first = false; }
                var body = ReadExact((h[2] << 8 | h[3]) - 8);
                if (body == null) return (0, 0, null);
                ms.Write(body, 0, body.Length);
                if ((h[1] & 1) != 0) return (type, status, ms.ToArray());
            }
        }

        void Send(Out o, byte type = 4)
        {
            var data = o.M.ToArray();
            int max = packetSize - 8, id = 1;
            for (int off = 0; ; off += max)
            {
                int n = Math.Min(max, data.Length - off);
                bool last = off + n >= data.Length;
                var pk = new byte[n + 8];
                pk[0] = type; pk[1] = (byte)(last ? 1 : 0); pk[2] = (byte)((n + 8) >> 8); pk[3] = (byte)(n + 8); pk[6] = (byte)id++;
                Buffer.BlockCopy(data, off, pk, 8, n);
                ns.Write(pk, 0, pk.Length);
                if (last) break;
            }
        }

        void Handle(byte type, byte status, byte[] data)
        {
            if (type == 0x12) { PreLogin(); return; }
            var w = new Tokens();
            var r = new Rd(data);
            try
            {
                Dispatch(type, status, data, r, w);
            }
            catch (SqlError e) { w.Message(true, e.Number, e.Class, e.Message); w.Done(0xFD, 2, 0, 0); }
            w.Finish();
            Send(w);
        }

        void Dispatch(byte type, byte status, byte[] data, Rd r, Tokens w)
        {
            switch (type)
            {
                case 0x10: Login(data, w); break;
                // Each request is answered before the next message is read, so nothing is running
                // when an attention arrives and it is only acknowledged; SQL Server cancels the
                // running request.
                case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                case 0x01:
                    Reset(status, w);
                    r.SkipAllHeaders();
                    S.Batch(Encoding.Unicode.GetString(data, r.P, data.Length - r.P), w);
                    break;
                case 0x03:
                    Reset(status, w);
                    r.SkipAllHeaders();
                    var calls = new List<(string, List<Param>)>();
                    while (r.More)
                    {
                        int nl = r.U16();
                        string name = nl == 0xFFFF ? ProcById(r.U16()) : r.UStr(nl);
                        r.U16();
                        var ps = new List<Param>();
                        while (r.More && r.B[r.P] != 0xFF && r.B[r.P] != 0xFE) ps.Add(Wire.ReadParam(r));
                        if (r.More) r.P++;
                        calls.Add((name, ps));
                    }
                    foreach (var (name, ps) in calls) S.Rpc(name, ps, w);
                    break;
                case 0x0E:
                    Reset(status, w);
                    r.SkipAllHeaders();
                    int req = r.U16();
                    // Request types other than 5, 7 and 8, such as a savepoint, do nothing and
                    // still get a success DONE; an isolation level sent with BEGIN is ignored.
                    S.Transaction(req == 5 ? "BEGIN" : req == 7 ? "COMMIT" : req == 8 ? "ROLLBACK" : "", w, true);
                    w.Done(0xFD, 0, 0, 0);
                    break;
                default: w.Message(true, 50000, 16, "The SQL Server stand-in does not take TDS message type " + type + "."); break;
            }
        }

        /// <summary>
        /// Only ids 10 to 13 get their procedure names; any other id becomes a name such as sp_15,
        /// where SQL Server maps ids 1 to 15 to sp_cursor, sp_unprepare and the rest.
        /// </summary>
        static string ProcById(int id) => id == 10 ? "sp_executesql" : id == 11 ? "sp_prepare" : id == 12 ? "sp_execute" : id == 13 ? "sp_prepexec" : "sp_" + id;

        void Reset(byte status, Tokens w)
        {
            // Both reset bits, 0x08 and 0x10, get the same full reset, so a reset that asks to
            // keep the open transaction still rolls it back here, unlike SQL Server.
            if ((status & 0x18) == 0) return;
            S.Reset(loginDb);
            w.EnvChange(18, new byte[0], new byte[0]);
        }

        void PreLogin()
        {
            var o = new Out();
            void Opt(int token, int off, int len) { o.U8(token); o.U8(off >> 8); o.U8(off); o.U8(len >> 8); o.U8(len); }
            Opt(0, 21, 6); Opt(1, 27, 1); Opt(2, 28, 1); Opt(4, 29, 1); o.U8(0xFF);
            o.Raw(new byte[] { 13, 0, 0x0F, 0xA1, 0, 0 }); // 13.0.4001
            o.U8(2);  // encryption not supported
            o.U8(0);  // instance ok
            o.U8(0);  // no MARS
            Send(o);
        }

        void Login(byte[] d, Tokens w)
        {
            uint tds = BitConverter.ToUInt32(d, 4);
            packetSize = (int)Math.Clamp(BitConverter.ToUInt32(d, 8), 512, 32767);
            string Str(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
            // Only the user name and database are read: the password is never checked, so a login
            // succeeds whenever the database opens, unlike SQL Server, which authenticates it.
            string user = Str(40), db = Str(68);
            loginDb = db.Length > 0 ? db : "master";
            try
            {
                S.Login(loginDb);
            }
            catch (SqlError e)
            {
                w.Message(true, e.Number, 11, e.Message);
                w.Message(true, 18456, 14, "Login failed for user '" + user + "'.");
                w.Done(0xFD, 2, 0, 0);
                return;
            }
            loginDb = S.Db;
            w.EnvChange(1, S.Db, "master");
            w.EnvChange(7, Wire.Collation, new byte[0]);
            if (tds > 0x74000004 || tds < 0x72000000) tds = 0x74000004;
            var o = new Out();
            o.U8(1); o.U8((int)(tds >> 24)); o.U8((int)(tds >> 16)); o.U8((int)(tds >> 8)); o.U8((int)tds);
            o.BVar("Microsoft SQL Server"); o.U8(13); o.U8(0); o.U8(0x0F); o.U8(0xA1);
            w.Token(0xAD); w.U16((int)o.M.Length); w.Raw(o.M.ToArray());
            w.EnvChange(4, packetSize.ToString(), packetSize.ToString());
            w.Done(0xFD, 0, 0, 0);
        }
    }
}
