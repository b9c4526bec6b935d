// Stand-in for Microsoft SQL Server: result sets and the TDS tokens that carry them to the client.
// A column's type comes from its declared SQLite type where there is one, else from its values,
// so that SqlDataAdapter fills int, long, double, string, DateTime, bool and byte[] columns.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Turns a SQLite query result into SQL Server result-set tokens. ResultSet.Read collects the
    /// names and rows, picks one type per column from the declared SQLite type or else from the
    /// values, and casts every value to that type. TokenWriter.Result then writes the column
    /// metadata and one row token per row into a buffer, which ToArray returns. SQL Server fixes a
    /// column's type and max length from the query, but here both can change with the rows
    /// returned.
    /// </summary>
    enum ColType { Int, BigInt, Float, Bit, DateTime, NVarChar, VarBinary }

    class ResultSet
    {
        public List<string> Names = new List<string>();
        public List<ColType> Types = new List<ColType>();
        public List<bool> Max = new List<bool>();
        public List<object[]> Rows = new List<object[]>();

        public static ResultSet Read(SqliteDataReader reader)
        {
            var rs = new ResultSet();
            var declared = new string[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                rs.Names.Add(reader.GetName(i));
                declared[i] = reader.GetDataTypeName(i);
            }
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                rs.Rows.Add(row);
            }
            for (int i = 0; i < declared.Length; i++)
            {
                var values = rs.Rows.Select(r => r[i]).Where(v => v != null).ToList();
                var type = FromDeclared(declared[i], values) ?? FromValues(values);
                for (int k = 0; k < rs.Rows.Count; k++) rs.Rows[k][i] = Cast(rs.Rows[k][i], type);
                rs.Types.Add(type);
                // A column is sent as max only when a returned value is over 4000 characters or
                // 8000 bytes. SQL Server instead takes this from the column's declared type.
                rs.Max.Add(values.Any(v => (v is string s && s.Length > 4000) || (v is byte[] b && b.Length > 8000)));
            }
            return rs;
        }

        static ColType? FromDeclared(string decl, List<object> values)
        {
            // Without a declared type Microsoft.Data.Sqlite names the storage class in capitals.
            if (decl == "INTEGER" || decl == "REAL" || decl == "TEXT" || decl == "BLOB" || string.IsNullOrEmpty(decl)) return null;
            decl = decl.ToLowerInvariant();
            ColType type;
            if (decl.Contains("char") || decl.Contains("text")) return ColType.NVarChar;
            if (decl.Contains("date")) type = ColType.DateTime;
            else if (decl == "bit") type = ColType.Bit;
            else if (decl.Contains("bigint")) type = ColType.BigInt;
            else if (decl.Contains("int")) type = ColType.Int;
            else if (decl.Contains("float") || decl.Contains("real") || decl.Contains("double") || decl.Contains("money") || decl.Contains("decimal") || decl.Contains("numeric")) type = ColType.Float;
            else if (decl.Contains("binary") || decl.Contains("image") || decl.Contains("blob")) type = ColType.VarBinary;
            else return null;
            // A value that the declared type can't hold leaves the choice to the values.
            foreach (var v in values)
            {
                bool fits = type switch
                {
                    ColType.DateTime => v is string s && Functions.TryParseDate(s, out _),
                    ColType.Bit => v is long,
                    ColType.Int => v is long l && l >= int.MinValue && l <= int.MaxValue,
                    ColType.BigInt => v is long,
                    ColType.Float => v is long || v is double,
                    _ => v is byte[]
                };
                if (!fits) return null;
            }
            return type;
        }

        static ColType FromValues(List<object> values)
        {
            if (values.Count == 0 || values.Any(v => v is string)) return ColType.NVarChar;
            if (values.Any(v => v is byte[])) return ColType.VarBinary;
            if (values.Any(v => v is double)) return ColType.Float;
            return values.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? ColType.Int : ColType.BigInt;
        }

        static object Cast(object v, ColType type)
        {
            if (v == null) return null;
            switch (type)
            {
                case ColType.NVarChar: return v is string ? v : v is double d ? d.ToString("R", CultureInfo.InvariantCulture) : v is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(v, CultureInfo.InvariantCulture);
                case ColType.Float: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case ColType.DateTime: Functions.TryParseDate((string)v, out var date); return date;
                default: return v;
            }
        }
    }

    class TokenWriter
    {
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;

        public TokenWriter() { w = new BinaryWriter(ms, Encoding.Unicode); }
        public byte[] ToArray() { w.Flush(); return ms.ToArray(); }

        void BVarChar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        void UsVarChar(string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        public void Done(byte token, ushort status, ushort curCmd, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(curCmd);
            w.Write(count);
        }

        public void ReturnStatus(int value) { w.Write((byte)0x79); w.Write(value); }

        public void Error(string message, int number = 50000)
        {
            if (message.Length > 4000) message = message.Substring(0, 4000);
            string serverName = "SqlServerStandIn";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + serverName.Length * 2 + 1 + 4));
            w.Write(number);
            w.Write((byte)1);   // state
            w.Write((byte)16);  // class: an error the user can mend
            UsVarChar(message);
            BVarChar(serverName);
            BVarChar("");
            w.Write(1);         // line number
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
            w.Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChangeCollation()
        {
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
            w.Write((byte)0);
        }

        /// <summary>
        /// The same program name and version are acknowledged on every login. No real server stands
        /// behind them.
        /// </summary>
        public void LoginAck()
        {
            string prog = "Microsoft SQL Server";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + prog.Length * 2 + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            BVarChar(prog);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });     // version 15.0.2000
        }

        public void Result(ResultSet rs)
        {
            w.Write((byte)0x81);
            w.Write((ushort)rs.Names.Count);
            for (int i = 0; i < rs.Names.Count; i++)
            {
                w.Write(0);               // user type
                w.Write((ushort)0x0009);  // nullable, updatable unknown
                switch (rs.Types[i])
                {
                    case ColType.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                    case ColType.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                    case ColType.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                    case ColType.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                    case ColType.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                    case ColType.NVarChar:
                        w.Write((byte)0xE7); w.Write(rs.Max[i] ? (ushort)0xFFFF : (ushort)8000);
                        w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                        break;
                    case ColType.VarBinary: w.Write((byte)0xA5); w.Write(rs.Max[i] ? (ushort)0xFFFF : (ushort)8000); break;
                }
                BVarChar(rs.Names[i]);
            }
            foreach (var row in rs.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++) Value(row[i], rs.Types[i], rs.Max[i]);
            }
        }

        void Value(object v, ColType type, bool max)
        {
            switch (type)
            {
                case ColType.Int:
                    if (v == null) { w.Write((byte)0); break; }
                    w.Write((byte)4); w.Write((int)(long)v); break;
                case ColType.BigInt:
                    if (v == null) { w.Write((byte)0); break; }
                    w.Write((byte)8); w.Write((long)v); break;
                case ColType.Float:
                    if (v == null) { w.Write((byte)0); break; }
                    w.Write((byte)8); w.Write((double)v); break;
                case ColType.Bit:
                    if (v == null) { w.Write((byte)0); break; }
                    w.Write((byte)1); w.Write((byte)((long)v != 0 ? 1 : 0)); break;
                case ColType.DateTime:
                    if (v == null) { w.Write((byte)0); break; }
                    var d = (DateTime)v;
                    int days = (d.Date - Epoch).Days;
                    uint ticks = (uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                    if (ticks >= 300u * 86400) { days++; ticks = 0; }
                    w.Write((byte)8); w.Write(days); w.Write(ticks); break;
                default:
                    byte[] b = v == null ? null : v is string s ? Encoding.Unicode.GetBytes(s) : (byte[])v;
                    if (!max)
                    {
                        w.Write(b == null ? (ushort)0xFFFF : (ushort)b.Length);
                        if (b != null) w.Write(b);
                        break;
                    }
                    if (b == null) { w.Write(ulong.MaxValue); break; }
                    w.Write((ulong)b.Length);
                    if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                    w.Write(0);
                    break;
            }
        }
    }
}
