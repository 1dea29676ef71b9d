// Stand-in for Microsoft SQL Server: the TDS side. One session per client connection of the
// product's SqlClient (SQL logins and Windows logins, no encryption): PRELOGIN, LOGIN7 (with the
// SSPI tokens of a Windows login), SQL batches, RPCs (sp_executesql and stored procedures) and
// transaction-manager requests. The T-SQL work is
// handed to Engine (TSql.cs), which keeps the data in SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Brabetra.SqlServer
{
    /// <summary>A column or parameter type as TDS writes it.</summary>
    class Col
    {
        public string Name = "";
        public byte Type = 0x26;   // INTN
        public int Len = 4;        // byte length; 0xFFFF for (max) (PLP)
        public string Table, Base; // a table column's table and name (browse mode)
        public bool Key;
        public int Flags = 0x0009; // nullable, updatable unknown; a table column's own in browse mode (Engine)

        public static Col Int(int len) => new Col { Type = 0x26, Len = len };
        public static Col NVarChar(int len) => new Col { Type = 0xE7, Len = len };

        /// <summary>The TDS type of a declared SQL type (a table column's or a variable's).</summary>
        public static Col FromDecl(string decl)
        {
            string t = decl.ToLowerInvariant().Trim();
            int p = t.IndexOf('(');
            string size = p < 0 ? "" : t.Substring(p + 1).TrimEnd(')', ' ').Split(',')[0].Trim();
            if (p >= 0) t = t.Substring(0, p).Trim();
            int n = int.TryParse(size, out int v) ? v : 0;
            switch (t)
            {
                case "int": case "integer": return Int(4);
                case "smallint": return Int(2);
                case "tinyint": return Int(1);
                case "bigint": return Int(8);
                case "bit": return new Col { Type = 0x68, Len = 1 };
                // decimal, numeric and money are sent as an 8-byte FLTN float in this stub, and
                // date and datetime2 as an 8-byte DATETIMN on the next line, unlike SQL Server,
                // which describes them as DECIMALN/NUMERICN, MONEYN, DATEN and DATETIME2N with
                // their own precision and scale.
                case "float": case "real": case "decimal": case "numeric": case "money": return new Col { Type = 0x6D, Len = 8 };
                case "datetime": case "smalldatetime": case "date": case "datetime2": return new Col { Type = 0x6F, Len = 8 };
                case "uniqueidentifier": return new Col { Type = 0x24, Len = 16 };
                case "varbinary": case "binary": case "image": case "timestamp": case "rowversion":
                    return new Col { Type = 0xA5, Len = n > 0 && n <= 8000 ? n : 0xFFFF };
                // varchar and char columns are described as nvarchar here, with twice the declared
                // length in bytes, whereas SQL Server sends BIGVARCHAR/BIGCHAR with the column's
                // collation.
                case "nvarchar": case "nchar": case "varchar": case "char": case "sysname":
                    return NVarChar(n > 0 && n <= 4000 ? n * 2 : 0xFFFF);
                default: return NVarChar(0xFFFF); // ntext, text, xml and any other
            }
        }

        /// <summary>The TDS type of a value with no declared type (an expression's).</summary>
        public static Col FromValue(object v)
        {
            switch (v)
            {
                case long l: return l >= int.MinValue && l <= int.MaxValue ? Int(4) : Int(8);
                case double _: return new Col { Type = 0x6D, Len = 8 };
                case byte[] _: return new Col { Type = 0xA5, Len = 0xFFFF };
                case string _: return NVarChar(0xFFFF);
                case null: return Int(4);
                default: return FromValue(Engine.ToSqlite(v));
            }
        }

        public Col Named(string name) => new Col { Name = name, Type = Type, Len = Len };
    }

    class SqlError : Exception
    {
        public int Number; public byte Class;
        public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
    }

    /// <summary>Builds the tokens of one reply and sends them as packets of type 4.</summary>
    class TdsWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        public TdsWriter() { w = new BinaryWriter(ms, Encoding.Unicode); }

        public void Byte(byte b) => w.Write(b);
        public void UShort(int v) => w.Write((ushort)v);
        public void Int(int v) => w.Write(v);
        public void Long(long v) => w.Write(v);
        public void Bytes(byte[] b) => w.Write(b);
        public void BVarChar(string s) { s = s ?? ""; w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { s = s ?? ""; w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            byte[] n = Encoding.Unicode.GetBytes(newValue), o = Encoding.Unicode.GetBytes(oldValue);
            Byte(0xE3); UShort(3 + n.Length + o.Length); Byte(type);
            Byte((byte)newValue.Length); Bytes(n); Byte((byte)oldValue.Length); Bytes(o);
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3); UShort(3 + newValue.Length + oldValue.Length); Byte(type);
            Byte((byte)newValue.Length); Bytes(newValue); Byte((byte)oldValue.Length); Bytes(oldValue);
        }

        public byte[] Written() => ms.ToArray();

        public void Done(byte token, int status, int curCmd, long count)
        {
            Byte(token); UShort(status); UShort(curCmd); Long(count);
        }

        public void Error(SqlError e, string server)
        {
            var body = new TdsWriter();
            // The state and line number are always 1 and the procedure name is always empty in
            // this stub; SQL Server reports the error's own state, the procedure and the line it
            // came from.
            body.Int(e.Number); body.Byte(1); body.Byte(e.Class); body.UsVarChar(e.Message);
            body.BVarChar(server); body.BVarChar(""); body.Int(1);
            byte[] b = body.ms.ToArray();
            Byte(0xAA); UShort(b.Length); Bytes(b);
        }

        public void ReturnStatus(int value) { Byte(0x79); Int(value); }

        public void ReturnValue(int ordinal, Col c, object value)
        {
            Byte(0xAC); UShort(ordinal); BVarChar(c.Name); Byte(1); Int(0); UShort(0x0009);
            TypeInfo(c); Value(c, value);
        }

        /// <summary>The columns of a result set; in browse mode (SET NO_BROWSETABLE ON) with
        /// their flags, then their base tables (TABNAME) and each column's table, key and base
        /// name (COLINFO).</summary>
        public void ColMetaData(List<Col> cols, bool browse = false)
        {
            Byte(0x81); UShort(cols.Count);
            foreach (var c in cols) { Int(0); UShort(c.Flags); TypeInfo(c); BVarChar(c.Name); }
            if (!browse) return;
            var tables = cols.Where(c => c.Table != null).Select(c => c.Table).Distinct().ToList();
            var names = new TdsWriter();
            foreach (var t in tables) { names.Byte(1); names.UsVarChar(t); }
            var info = new TdsWriter();
            for (int i = 0; i < cols.Count; i++)
            {
                var c = cols[i];
                bool renamed = c.Table != null && c.Name != c.Base;
                info.Byte((byte)(i + 1)); info.Byte((byte)(tables.IndexOf(c.Table) + 1));
                info.Byte((byte)((c.Table == null ? 0x04 : 0) | (c.Key ? 0x08 : 0) | (renamed ? 0x20 : 0)));
                if (renamed) info.BVarChar(c.Base);
            }
            foreach (var (token, b) in new[] { ((byte)0xA4, names.Written()), ((byte)0xA5, info.Written()) }) { Byte(token); UShort(b.Length); Bytes(b); }
        }

        public void Row(List<Col> cols, object[] row)
        {
            Byte(0xD1);
            for (int i = 0; i < cols.Count; i++) Value(cols[i], row[i]);
        }

        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        void TypeInfo(Col c)
        {
            Byte(c.Type);
            if (c.Type == 0xE7 || c.Type == 0xA5) { UShort(c.Len); if (c.Type == 0xE7) Bytes(Collation); }
            else Byte((byte)c.Len);
        }

        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        /// <summary>Writes a value (as SQLite or a client handed it) in the column's TDS type.</summary>
        void Value(Col c, object v)
        {
            if (v is DBNull) v = null;
            if (c.Type == 0xE7 || c.Type == 0xA5)
            {
                byte[] b = v == null ? null : c.Type == 0xA5 ? Engine.ToBytes(v) : Encoding.Unicode.GetBytes(Engine.ToText(v));
                if (c.Len == 0xFFFF)
                {
                    if (b == null) { Long(-1); return; }
                    Long(b.Length);
                    if (b.Length > 0) { Int(b.Length); Bytes(b); }
                    Int(0);
                }
                else if (b == null) UShort(0xFFFF);
                else { UShort(b.Length); Bytes(b); }
                return;
            }
            if (v == null) { Byte(0); return; }
            switch (c.Type)
            {
                case 0x26:
                    long l = Engine.ToLong(v);
                    Byte((byte)c.Len);
                    if (c.Len == 1) Byte((byte)l); else if (c.Len == 2) w.Write((short)l);
                    else if (c.Len == 4) Int((int)l); else Long(l);
                    break;
                case 0x68: Byte(1); Byte((byte)(Engine.ToLong(v) != 0 ? 1 : 0)); break;
                case 0x6D: Byte(8); w.Write(Engine.ToDouble(v)); break;
                case 0x24: Byte(16); Bytes(Engine.ToGuid(v).ToByteArray()); break;
                case 0x6F:
                    DateTime d = Engine.ToDate(v);
                    int days = (int)(d.Date - Base1900).TotalDays;
                    long ticks = (long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    Byte(8); Int(days); Int((int)ticks);
                    break;
                default: throw new SqlError(50000, "type " + c.Type + " cannot be written");
            }
        }

        /// <summary>Sends what was written as one message of packets (type 4, 4096 bytes each).</summary>
        public void Send(Stream s)
        {
            byte[] all = ms.ToArray();
            int pos = 0; byte id = 1;
            do
            {
                // Packets here are always 4096 bytes at most, and header bytes 4–5 (the SPID) are
                // always zero, whereas SQL Server uses the negotiated packet size and the
                // session's own SPID.
                int n = Math.Min(4096 - 8, all.Length - pos);
                bool last = pos + n >= all.Length;
                var h = new byte[8] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 };
                s.Write(h, 0, 8); s.Write(all, pos, n);
                pos += n;
            } while (pos < all.Length);
            s.Flush();
            ms.SetLength(0);
        }
    }

    /// <summary>Reads the fields of a client message.</summary>
    class TdsReader
    {
        readonly byte[] b; public int Pos;
        public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
        public bool More => Pos < b.Length;
        public byte Byte() => b[Pos++];
        public int UShort() { int v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
        public long Long() { long v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Chars(int n) { string s = Encoding.Unicode.GetString(b, Pos, n * 2); Pos += n * 2; return s; }
        public string BVarChar() => Chars(Byte());
        public string UsVarChar() => Chars(UShort());
        public void SkipAllHeaders() { if (b.Length - Pos >= 4) Pos += BitConverter.ToInt32(b, Pos); }

        byte[] Plp()
        {
            long total = Long();
            if (total == -1) return null;
            var ms = new MemoryStream();
            for (int n; (n = Int()) != 0;) ms.Write(Bytes(n), 0, n);
            return ms.ToArray();
        }

        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        /// <summary>Reads an RPC parameter's TYPE_INFO and value; returns the value as a .NET
        /// object (null for NULL) and, in <paramref name="col"/>, the type to answer it in.</summary>
        public object TypedValue(out Col col)
        {
            byte t = Byte();
            col = new Col { Type = t };
            switch (t)
            {
                // This stub reads only INTN, FLTN, DATETIMN and GUID values, plus NVARCHAR, NCHAR
                // and BIGCHAR text and XML values; every other parameter type raises error 8016,
                // whereas SQL Server accepts every TDS type.
                case 0x26: case 0x6D: case 0x6F: case 0x24:
                {
                    col.Len = Byte();
                    int n = Byte();
                    if (n == 0) return null;
                    if (t == 0x26) { col = Col.Int(col.Len); return n == 1 ? Byte() : n == 2 ? (short)UShort() : n == 4 ? Int() : Long(); }
                    if (t == 0x6D) return BitConverter.ToDouble(Bytes(8), 0);
                    if (t == 0x24) return new Guid(Bytes(16));
                    int days = Int(); uint ticks = (uint)Int();
                    return Base1900.AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3));
                }
                case 0xE7: case 0xEF: case 0xAF:
                {
                    col.Len = UShort();
                    Pos += 5;
                    bool unicode = t != 0xAF;
                    byte[] data;
                    if (col.Len == 0xFFFF) data = Plp();
                    else { int n = UShort(); data = n == 0xFFFF ? null : Bytes(n); }
                    col = Col.NVarChar(unicode ? col.Len : Math.Min(col.Len * 2, 8000));
                    if (data == null) return null;
                    // Single-byte text is always decoded as Latin-1 here, ignoring the five
                    // collation bytes skipped above, whereas SQL Server uses the code page of the
                    // parameter's collation.
                    return unicode ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }
                case 0xF1:
                {
                    if (Byte() != 0) { BVarChar(); BVarChar(); UsVarChar(); }
                    col = Col.NVarChar(0xFFFF);
                    byte[] data = Plp();
                    if (data == null) return null;
                    int skip = data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE ? 2 : 0;
                    return Encoding.Unicode.GetString(data, skip, data.Length - skip);
                }
                default: throw new SqlError(8016, "The parameter type 0x" + t.ToString("X2") + " is not supported here.");
            }
        }
    }

    /// <summary>One client connection.</summary>
    class TdsSession
    {
        readonly NetworkStream s;
        Engine engine;
        readonly Server server;
        readonly TdsWriter w = new TdsWriter();
        long tranId;
        string loginDb;

        public TdsSession(TcpClient client, Server server)
        {
            s = client.GetStream();
            this.server = server;
        }

        byte[] ReadMessage(out byte type, out byte status)
        {
            var ms = new MemoryStream();
            type = 0; status = 0;
            byte firstStatus = 0; bool first = true;
            while (true)
            {
                var h = ReadExactly(8);
                if (h == null) return null;
                type = h[0]; status = h[1];
                if (first) { firstStatus = status; first = false; }
                int len = h[2] << 8 | h[3];
                var body = ReadExactly(len - 8);
                if (body == null) return null;
                ms.Write(body, 0, body.Length);
                if ((status & 1) != 0) break;
            }
            status = firstStatus;
            return ms.ToArray();
        }

        byte[] ReadExactly(int n)
        {
            var b = new byte[n];
            for (int got = 0; got < n;)
            {
                int k = s.Read(b, got, n - got);
                if (k <= 0) return null;
                got += k;
            }
            return b;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var msg = ReadMessage(out byte type, out byte status);
                    if (msg == null) return;
                    // 0x08 resets the pooled connection; 0x10 resets it but keeps its
                    // transaction (a TransactionScope's, committed after the close).
                    if ((status & 0x08) != 0) ResetConnection();
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login(msg)) return; break;
                        case 0x11: if (!LoginAck()) return; break; // the client's answer to the challenge
                        case 0x01: Batch(msg); break;
                        case 0x03: Rpc(msg); break;
                        case 0x0E: TransactionManager(msg); break;
                        // An attention is answered with a DONE carrying the attention flag (0x20)
                        // and nothing is cancelled; SQL Server stops the running request before it
                        // acknowledges.
                        case 0x06: w.Done(0xFD, 0x20, 0, 0); break; // attention: acknowledged
                        default:
                            w.Error(new SqlError(50000, "TDS message type " + type + " is not supported here."), server.Name);
                            w.Done(0xFD, 2, 0, 0);
                            break;
                    }
                    w.Send(s);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally { engine?.Dispose(); }
        }

        void ResetConnection()
        {
            // The reset in this stub only rolls back an open transaction; SQL Server's reset also
            // restores the session's SET options and drops its temporary objects.
            if (engine.TranCount > 0) engine.Rollback();
        }

        void PreLogin()
        {
            // VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS; then 0xFF.
            byte[][] opts = { new byte[] { 10, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            byte[] ids = { 0, 1, 2, 3, 4 };
            int off = opts.Length * 5 + 1;
            var data = new List<byte>();
            for (int i = 0; i < opts.Length; i++)
            {
                w.Byte(ids[i]); w.Byte((byte)(off >> 8)); w.Byte((byte)off); w.Byte(0); w.Byte((byte)opts[i].Length);
                off += opts[i].Length; data.AddRange(opts[i]);
            }
            w.Byte(0xFF); w.Bytes(data.ToArray());
        }

        bool Login(byte[] msg)
        {
            var r = new TdsReader(msg);
            bool integrated = (msg[25] & 0x80) != 0;
            r.Pos = 68; int dbOff = r.UShort(), dbLen = r.UShort();
            loginDb = new TdsReader(msg, dbOff).Chars(dbLen);
            // For a SQL login, the user name and password in LOGIN7 are never read, so any login
            // succeeds when the database resolves; SQL Server checks them and fails a wrong one
            // with error 18456.
            if (!integrated) return LoginAck();
            // A Windows login: its first SSPI token is answered with a challenge; the answer that
            // comes back (message 0x11) completes the login. No password is checked.
            r.Pos = 78; int sspiOff = r.UShort(), sspiLen = r.UShort();
            byte[] challenge = Challenge(new TdsReader(msg, sspiOff).Bytes(sspiLen));
            w.Byte(0xED); w.UShort(challenge.Length); w.Bytes(challenge);
            return true;
        }

        bool LoginAck()
        {
            string path = server.PathOf(loginDb);
            if (path == null)
            {
                w.Error(new SqlError(4060, "Cannot open database \"" + loginDb + "\" requested by the login. The login failed.", 11), server.Name);
                w.Done(0xFD, 2, 0, 0); w.Send(s);
                return false;
            }
            engine = new Engine(server, path, w);
            w.EnvChangeBytes(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[0]);
            w.EnvChange(1, loginDb.Length > 0 ? loginDb : server.Database, "master");
            // The packet size is always confirmed as 4096, whatever size the client asked for in
            // LOGIN7, whereas SQL Server confirms the size it actually negotiated.
            w.EnvChange(4, "4096", "4096");
            // LOGINACK: interface 1, TDS 7.4, server name, version 10.0.0.0
            w.Byte(0xAD); w.UShort(1 + 4 + 1 + server.Name.Length * 2 + 4);
            w.Byte(1); w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BVarChar(server.Name); w.Bytes(new byte[] { 10, 0, 0, 0 });
            w.Done(0xFD, 0, 0, 0);
            return true;
        }

        /// <summary>An NTLM challenge (CHALLENGE_MESSAGE) to the client's NTLM negotiation, in a
        /// SPNEGO answer (NegTokenResp, accept-incomplete) when the client's token is SPNEGO's.</summary>
        byte[] Challenge(byte[] token)
        {
            int at = token.AsSpan().IndexOf("NTLMSSP\0"u8);
            uint flags = at >= 0 && token.Length >= at + 16 ? BitConverter.ToUInt32(token, at + 12) : 0xE2088235;
            flags = flags & ~2u | 0x20000 | 0x800000; // Unicode (no OEM), a server as the target, target info
            byte[] name = Encoding.Unicode.GetBytes(server.Name);
            var info = new TdsWriter();
            foreach (int id in new[] { 2, 1 }) { info.UShort(id); info.UShort(name.Length); info.Bytes(name); } // domain, computer
            info.Int(0); // end of the list
            byte[] ti = info.Written();
            var m = new TdsWriter();
            m.Bytes("NTLMSSP\0"u8.ToArray()); m.Int(2);
            m.UShort(name.Length); m.UShort(name.Length); m.Int(56);
            m.Int((int)flags);
            m.Bytes(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)); m.Long(0);
            m.UShort(ti.Length); m.UShort(ti.Length); m.Int(56 + name.Length);
            m.Bytes(new byte[] { 6, 1, 0, 0, 0, 0, 0, 15 }); // version 6.1, NTLM revision 15
            m.Bytes(name); m.Bytes(ti);
            byte[] ntlm = m.Written();
            if (token.Length == 0 || token[0] != 0x60) return ntlm;
            byte[] ntlmOid = { 0x06, 0x0A, 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x02, 0x02, 0x0A };
            return Der(0xA1, Der(0x30, Der(0xA0, new byte[] { 0x0A, 0x01, 0x01 }), Der(0xA1, ntlmOid), Der(0xA2, Der(0x04, ntlm))));
        }

        static byte[] Der(byte tag, params byte[][] parts)
        {
            var body = new List<byte>();
            foreach (var p in parts) body.AddRange(p);
            int n = body.Count;
            var r = new List<byte> { tag };
            if (n < 0x80) r.Add((byte)n);
            else if (n < 0x100) r.AddRange(new byte[] { 0x81, (byte)n });
            else r.AddRange(new byte[] { 0x82, (byte)(n >> 8), (byte)n });
            r.AddRange(body);
            return r.ToArray();
        }

        void Batch(byte[] msg)
        {
            var r = new TdsReader(msg);
            r.SkipAllHeaders();
            string text = r.Chars((msg.Length - r.Pos) / 2);
            try { engine.RunBatch(text, null, false); w.Done(0xFD, 0, 0, 0); }
            catch (SqlError e) { w.Error(e, server.Name); w.Done(0xFD, 2, 0, 0); }
        }

        class RpcParam { public string Name; public bool Output; public Col Type; public object Value; }

        void Rpc(byte[] msg)
        {
            var r = new TdsReader(msg);
            r.SkipAllHeaders();
            int nameLen = r.UShort();
            string proc = nameLen == 0xFFFF ? ProcIdName(r.UShort()) : r.Chars(nameLen);
            r.UShort(); // option flags
            var ps = new List<RpcParam>();
            try
            {
                while (r.More)
                {
                    byte peek = msg[r.Pos];
                    if (peek == 0x80 || peek == 0xFF) break; // a further RPC of a batch: not sent by the product
                    var p = new RpcParam { Name = r.BVarChar() };
                    p.Output = (r.Byte() & 1) != 0;
                    p.Value = r.TypedValue(out p.Type);
                    ps.Add(p);
                }
                var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                var types = new Dictionary<string, Col>(StringComparer.OrdinalIgnoreCase);
                int ret = 0;
                if (string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    if (ps.Count == 0 || !(ps[0].Value is string)) throw new SqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
                    foreach (var p in ps.GetRange(Math.Min(2, ps.Count), Math.Max(0, ps.Count - 2)))
                        vars[Engine.VarKey(p.Name)] = p.Value;
                    engine.RunBatch((string)ps[0].Value, vars, true);
                }
                else
                {
                    var args = new List<Engine.Arg>();
                    foreach (var p in ps)
                    {
                        string key = "rpc" + args.Count;
                        vars[key] = p.Value;
                        args.Add(new Engine.Arg { Name = p.Name.Length > 0 ? Engine.VarKey(p.Name) : null, Value = p.Value, OutVar = p.Output ? key : null });
                    }
                    ret = engine.CallProc(proc, args, vars);
                    w.ReturnStatus(ret);
                }
                for (int i = 0; i < ps.Count; i++)
                    if (ps[i].Output)
                    {
                        string key = proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) ? Engine.VarKey(ps[i].Name) : "rpc" + i;
                        vars.TryGetValue(key, out object v);
                        w.ReturnValue(i, ps[i].Type.Named(ps[i].Name), v);
                    }
                w.Done(0xFE, 0, 0xE0, 0);
            }
            catch (SqlError e) { w.Error(e, server.Name); w.Done(0xFE, 2, 0xE0, 0); }
        }

        /// <summary>
        /// Only ProcID 10 is mapped to a name in this stub; SQL Server also knows the other
        /// well-known IDs, such as sp_prepare, sp_execute and sp_prepexec.
        /// </summary>
        static string ProcIdName(int id) =>
            id == 10 ? "sp_executesql" : "procedure #" + id;

        void TransactionManager(byte[] msg)
        {
            var r = new TdsReader(msg);
            r.SkipAllHeaders();
            int req = r.UShort();
            byte[] none = new byte[0];
            try
            {
                switch (req)
                {
                    case 5: // begin
                        // The isolation level and transaction name carried in the begin request
                        // are ignored here, and the descriptor is just a per-session counter,
                        // whereas SQL Server applies the isolation level and assigns its own
                        // descriptor.
                        engine.Begin();
                        tranId++;
                        w.EnvChangeBytes(8, BitConverter.GetBytes(tranId), none);
                        break;
                    case 7: // commit
                        engine.Commit();
                        w.EnvChangeBytes(9, none, BitConverter.GetBytes(tranId));
                        break;
                    case 8: // rollback
                        engine.Rollback();
                        w.EnvChangeBytes(10, none, BitConverter.GetBytes(tranId));
                        break;
                    default:
                        throw new SqlError(8509, "Distributed transactions (request " + req + ") are not supported here.");
                }
                w.Done(0xFD, 0, 0, 0);
            }
            catch (SqlError e) { w.Error(e, server.Name); w.Done(0xFD, 2, 0, 0); }
        }
    }
}
