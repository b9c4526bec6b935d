// Stand-in for Microsoft SQL Server: one client connection speaking TDS 7.4 without encryption.
// PRELOGIN (ENCRYPT_NOT_SUP, MARS 0), LOGIN7 for any user (the database is the Initial Catalog),
// SQL batches, RPC sp_executesql with typed parameters, and attention. Each statement runs on
// the database's SQLite file; every result set and row count goes back, and a failure goes back
// as an ERROR token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    class Session
    {
        const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        const ushort DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        readonly Server server;
        readonly Stream stream;
        int packetSize = 4096;
        SqliteConnection db;

        public Session(Server server, Stream stream)
        {
            this.server = server;
            this.stream = stream;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var (type, data) = ReadMessage();
                    if (type == 0) return;
                    var w = new TokenWriter();
                    switch (type)
                    {
                        case PreLogin: Send(PreLoginReply()); continue;
                        case Login7: Login(data, w); break;
                        case SqlBatch:
                            int headers = BitConverter.ToInt32(data, 0);
                            Execute(Encoding.Unicode.GetString(data, headers, data.Length - headers), new List<SqliteParameter>(), false, w);
                            break;
                        case Rpc: RunRpc(data, w); break;
                        // Each request is answered before the next message is read, so an
                        // attention only gets an acknowledging DONE; SQL Server would also stop a
                        // request still running.
                        case Attention: w.Done(0xFD, DoneAttn, 0, 0); break;
                        default: w.Error($"The stand-in does not handle TDS message type 0x{type:X2}."); w.Done(0xFD, DoneError, 0, 0); break;
                    }
                    Send(w.ToArray());
                }
            }
            finally
            {
                db?.Dispose();
            }
        }

        // ---- packets ----

        (byte, byte[]) ReadMessage()
        {
            var body = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header)) return (0, null);
                int length = (header[2] << 8) | header[3];
                var payload = new byte[length - 8];
                if (!ReadExactly(payload)) return (0, null);
                body.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0) return (header[0], body.ToArray());
            }
        }

        bool ReadExactly(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        void Send(byte[] data)
        {
            int max = packetSize - 8, offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - offset);
                var packet = new byte[n + 8];
                packet[0] = Reply;
                packet[1] = (byte)(offset + n >= data.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                // Bytes 4 and 5 of the header carry the SPID; every reply here says 51, whereas
                // SQL Server sends the session's own id.
                packet[5] = 51;
                packet[6] = id++;
                Array.Copy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
            stream.Flush();
        }

        // ---- login ----

        static byte[] PreLoginReply()
        {
            // options: VERSION, ENCRYPTION (NOT_SUP), INSTOPT (match), THREADID (none), MARS (off)
            var opts = new (byte token, byte[] value)[]
            {
                (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
                (0x01, new byte[] { 0x02 }),
                (0x02, new byte[] { 0x00 }),
                (0x03, new byte[0]),
                (0x04, new byte[] { 0x00 }),
            };
            var ms = new MemoryStream();
            int offset = opts.Length * 5 + 1;
            foreach (var (token, value) in opts)
            {
                ms.WriteByte(token);
                ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
                ms.WriteByte((byte)(value.Length >> 8)); ms.WriteByte((byte)value.Length);
                offset += value.Length;
            }
            ms.WriteByte(0xFF);
            foreach (var (_, value) in opts) ms.Write(value, 0, value.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// Any user name and password are accepted without a check, unlike SQL Server, which
        /// authenticates the login.
        /// </summary>
        void Login(byte[] data, TokenWriter w)
        {
            int requested = BitConverter.ToInt32(data, 8);
            int ib = BitConverter.ToUInt16(data, 68), cch = BitConverter.ToUInt16(data, 70);
            string database = cch > 0 ? Encoding.Unicode.GetString(data, ib, cch * 2) : "master";
            try
            {
                db = server.Open(database);
            }
            catch (Exception ex)
            {
                w.Error($"Cannot open database \"{database}\" requested by the login. {ex.Message}", 4060);
                w.Done(0xFD, DoneError, 0, 0);
                return;
            }
            if (requested >= 512 && requested <= 32767) packetSize = requested;
            w.EnvChange(1, database, "master");
            w.EnvChangeCollation();
            w.EnvChange(4, packetSize.ToString(), packetSize.ToString());
            w.LoginAck();
            w.Done(0xFD, 0, 0, 0);
        }

        // ---- RPC ----

        void RunRpc(byte[] data, TokenWriter w)
        {
            var r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
            r.BaseStream.Position = r.ReadInt32();
            ushort nameLen = r.ReadUInt16();
            string proc = nameLen == 0xFFFF ? "#" + r.ReadUInt16() : new string(r.ReadChars(nameLen));
            r.ReadUInt16(); // option flags
            var values = new List<(string name, object value)>();
            try
            {
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    string name = new string(r.ReadChars(r.ReadByte()));
                    r.ReadByte(); // status flags
                    values.Add((name, ReadParam(r)));
                }
            }
            catch (Exception ex)
            {
                w.Error(ex.Message);
                w.Done(0xFE, DoneError, 0, 0);
                return;
            }
            // Only sp_executesql, by name or as procedure id 10, is run; any other procedure gets
            // error 2812, where SQL Server would run an existing one.
            if (proc != "#10" && !proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                w.Error($"Could not find stored procedure '{proc}'.", 2812);
                w.Done(0xFE, DoneError, 0, 0);
                return;
            }
            var ps = values.Skip(2).Select(v => new SqliteParameter(v.name, v.value ?? DBNull.Value)).ToList();
            Execute(values.Count > 0 ? (string)values[0].value : "", ps, true, w);
        }

        static object ReadParam(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6F: // DATETIMN
                {
                    r.ReadByte();
                    int len = r.ReadByte();
                    if (len == 0) return null;
                    var b = r.ReadBytes(len);
                    if (type == 0x6D) return len == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                    if (type == 0x6F)
                    {
                        var d = len == 4
                            ? Epoch.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                            : Epoch.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                        return Functions.FormatDate(d);
                    }
                    return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                }
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // BIGVARCHAR
                case 0xAF: // BIGCHAR
                case 0xA5: // BIGVARBINARY
                case 0xAD: // BIGBINARY
                {
                    ushort max = r.ReadUInt16();
                    bool text = type != 0xA5 && type != 0xAD;
                    if (text) r.ReadBytes(5);
                    byte[] b;
                    if (max == 0xFFFF)
                    {
                        ulong total = r.ReadUInt64();
                        if (total == ulong.MaxValue) return null;
                        var ms = new MemoryStream();
                        for (uint chunk; (chunk = r.ReadUInt32()) != 0;) ms.Write(r.ReadBytes((int)chunk));
                        b = ms.ToArray();
                    }
                    else
                    {
                        ushort len = r.ReadUInt16();
                        if (len == 0xFFFF) return null;
                        b = r.ReadBytes(len);
                    }
                    if (!text) return b;
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                }
                case 0x63: // NTEXT, as SqlClient sends a long statement
                {
                    r.ReadInt32();
                    r.ReadBytes(5);
                    int len = r.ReadInt32();
                    return len < 0 ? null : Encoding.Unicode.GetString(r.ReadBytes(len));
                }
                // Parameter types other than the listed ones, such as decimal or uniqueidentifier,
                // are rejected, though SQL Server accepts them.
                default:
                    throw new NotSupportedException($"The stand-in does not take parameters of TDS type 0x{type:X2}.");
            }
        }

        // ---- running statements ----

        void Execute(string batch, List<SqliteParameter> ps, bool inProc, TokenWriter w)
        {
            byte done = inProc ? (byte)0xFF : (byte)0xFD;
            try
            {
                var statements = TSql.Translate(batch);
                foreach (var sql in statements)
                {
                    using var cmd = db.CreateCommand();
                    cmd.CommandText = sql;
                    foreach (var p in ps)
                        if (sql.IndexOf(p.ParameterName, StringComparison.OrdinalIgnoreCase) >= 0) cmd.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value));
                    string verb = sql.Split(' ')[0].ToUpperInvariant();
                    ushort curCmd = verb switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
                    using var reader = cmd.ExecuteReader();
                    if (reader.FieldCount == 0)
                    {
                        int n = reader.RecordsAffected;
                        w.Done(done, (ushort)(DoneMore | (curCmd != 0 ? DoneCount : 0)), curCmd, Math.Max(n, 0));
                        continue;
                    }
                    var result = ResultSet.Read(reader);
                    w.Result(result);
                    w.Done(done, DoneMore | DoneCount, 0xC1, result.Rows.Count);
                }
            }
            catch (Exception ex) when (ex is SqliteException || ex is InvalidOperationException || ex is NotSupportedException || ex is FormatException)
            {
                string message = ex.Message;
                var m = System.Text.RegularExpressions.Regex.Match(message, @"^SQLite Error \d+: '(.*)'\.$", System.Text.RegularExpressions.RegexOptions.Singleline);
                // The error carries SQLite's wording rather than SQL Server's own message and
                // number.
                if (m.Success) message = m.Groups[1].Value;
                w.Error(message);
                w.Done(done, DoneError, 0, 0);
            }
            if (inProc)
            {
                w.ReturnStatus(0);
                w.Done(0xFE, 0, 0, 0);
            }
            else w.Done(0xFD, 0, 0, 0);
        }
    }
}
