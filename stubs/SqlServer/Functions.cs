// Stand-in for Microsoft SQL Server: the T-SQL functions that the project's SQL calls, registered
// on each SQLite connection. Dates are kept as text 'yyyy-MM-dd HH:mm:ss.fff' (CONVERT style 121),
// which sorts and compares as the dates do.
using System;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Functions
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Register(SqliteConnection c)
        {
            // Text columns are made COLLATE NOCASE: without case, beyond ASCII too, as SQL Server's *_CI_AS.
            c.CreateCollation("NOCASE", (x, y) => string.Compare(x, y, StringComparison.OrdinalIgnoreCase));
            // GETDATE returns text in this stub, not a datetime value as in SQL Server, so its
            // result compares as a string.
            c.CreateFunction("getdate", () => FormatDate(DateTime.Now), false);
            c.CreateFunction<object, object, object>("convert", (type, value) => Convert(type as string, value, null), true);
            c.CreateFunction<object, object, object, object>("convert", (type, value, style) => Convert(type as string, value, style), true);
            c.CreateFunction<object, object, object>("datepart", DatePart, true);
            c.CreateFunction<object, object>("datalength", DataLength, true);
            c.CreateFunction<object, object>("isdate", v => v is string s && TryParseDate(s, out _) ? 1L : 0L, true);
            c.CreateFunction<object, object, object>("json_value", JsonValue, true);
            c.CreateFunction<object, object, object>("tsql_add", Add, true);
            c.CreateFunction<object, object, object>("like", (p, v) => Like(p, v, null), true);
            c.CreateFunction<object, object, object, object>("like", Like, true);
        }

        static bool IsNull(object v) => v == null || v is DBNull;

        public static string FormatDate(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

        static readonly Regex Ymd = new Regex(@"^(\d{4})[-/.](\d{1,2})[-/.](\d{1,2})(?:[ T]+(\d{1,2}):(\d{1,2})(?::(\d{1,2})(?:\.(\d{1,7}))?)?)?$");
        static readonly Regex Compact = new Regex(@"^(\d{4})(\d{2})(\d{2})(?: +(\d{1,2}):(\d{1,2})(?::(\d{1,2})(?:\.(\d{1,7}))?)?)?$");
        static readonly Regex Mdy = new Regex(@"^(\d{1,2})/(\d{1,2})/(\d{4})(?: +(\d{1,2}):(\d{1,2})(?::(\d{1,2})(?:\.(\d{1,7}))?)?)?$");

        /// <summary>The date texts that SQL Server (us_english) reads as a datetime.</summary>
        public static bool TryParseDate(string s, out DateTime d)
        {
            d = default;
            s = s.Trim();
            Match m;
            int y, mo, day;
            if ((m = Ymd.Match(s)).Success || (m = Compact.Match(s)).Success)
            {
                y = int.Parse(m.Groups[1].Value); mo = int.Parse(m.Groups[2].Value); day = int.Parse(m.Groups[3].Value);
            }
            else if ((m = Mdy.Match(s)).Success)
            {
                mo = int.Parse(m.Groups[1].Value); day = int.Parse(m.Groups[2].Value); y = int.Parse(m.Groups[3].Value);
            }
            else return false;
            if (y < 1753 || mo < 1 || mo > 12 || day < 1 || day > DateTime.DaysInMonth(y, mo)) return false;
            int h = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0;
            int mi = m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0;
            int sec = m.Groups[6].Success ? int.Parse(m.Groups[6].Value) : 0;
            double frac = m.Groups[7].Success ? double.Parse("0." + m.Groups[7].Value, Inv) : 0;
            if (h > 23 || mi > 59 || sec > 59) return false;
            d = new DateTime(y, mo, day, h, mi, sec).AddMilliseconds(Math.Round(frac * 1000));
            return true;
        }

        static Exception ConversionFailed(object value, string type) =>
            new InvalidOperationException($"Conversion failed when converting the value '{value}' to data type {type}.");

        static string Text(object v) => v switch
        {
            double f => f.ToString("R", Inv),
            IFormattable f => f.ToString(null, Inv),
            byte[] b => Encoding.UTF8.GetString(b),
            _ => v.ToString()
        };

        /// <summary>CONVERT(type, value [, style]) and CAST(value AS type).</summary>
        static object Convert(string type, object value, object style)
        {
            if (IsNull(value)) return null;
            var m = Regex.Match(type.Trim(), @"^(\w+)\s*(?:\(\s*(\w+)\s*\))?$");
            string baseType = m.Groups[1].Value.ToLowerInvariant();
            switch (baseType)
            {
                case "varchar":
                case "nvarchar":
                case "char":
                case "nchar":
                    string s;
                    if (!IsNull(style) && value is string t && TryParseDate(t, out var d))
                    {
                        long st = System.Convert.ToInt64(style);
                        // Styles other than 23 and 121 leave the text as it is here, whereas SQL
                        // Server formats by style, e.g. 101 gives mm/dd/yyyy.
                        s = st == 23 ? d.ToString("yyyy-MM-dd", Inv) : st == 121 ? FormatDate(d) : t;
                    }
                    else s = Text(value);
                    string len = m.Groups[2].Value;
                    int n = len.Length == 0 ? 30 : len.Equals("max", StringComparison.OrdinalIgnoreCase) ? int.MaxValue : int.Parse(len);
                    return s.Length > n ? s.Substring(0, n) : s;
                // All four integer types return a 64-bit value here, so a value beyond the range
                // of int, smallint or tinyint comes back whole where SQL Server raises an overflow
                // error.
                case "int":
                case "bigint":
                case "smallint":
                case "tinyint":
                    if (value is long) return value;
                    if (value is double f) return (long)Math.Truncate(f);
                    if (long.TryParse(Text(value).Trim(), NumberStyles.Integer, Inv, out long l)) return l;
                    throw ConversionFailed(value, baseType);
                // Only date texts convert here; SQL Server also turns a number into a datetime,
                // e.g. 0 into 1900-01-01.
                case "datetime":
                    if (value is string ds && TryParseDate(ds, out var dt)) return FormatDate(dt);
                    throw ConversionFailed(value, baseType);
                // Types such as decimal, float, date or bit throw here, though SQL Server defines
                // them.
                default:
                    throw new InvalidOperationException($"Type {type} is not a defined system type.");
            }
        }

        static object DatePart(object part, object value)
        {
            if (IsNull(value)) return null;
            if (!(value is string s && TryParseDate(s, out var d))) throw ConversionFailed(value, "datetime");
            switch (((string)part).ToLowerInvariant())
            {
                case "yyyy": case "yy": case "year": return (long)d.Year;
                case "m": case "mm": case "month": return (long)d.Month;
                case "d": case "dd": case "day": return (long)d.Day;
                // Only year, month and day are known here; SQL Server also accepts parts such as
                // hour, minute or weekday.
                default: throw new InvalidOperationException($"'{part}' is not a recognized datepart option.");
            }
        }

        /// <summary>Bytes as SQL Server stores them: nvarchar two a character.</summary>
        static object DataLength(object v) => v switch
        {
            null or DBNull => null,
            string s => (long)Encoding.Unicode.GetByteCount(s),
            byte[] b => (long)b.Length,
            long l => l >= int.MinValue && l <= int.MaxValue ? 4L : 8L,
            _ => 8L
        };

        static object JsonValue(object json, object path)
        {
            if (IsNull(json) || IsNull(path)) return null;
            try
            {
                using var doc = JsonDocument.Parse(Text(json));
                var e = doc.RootElement;
                // Array steps such as $.items[0] are not read here; SQL Server's JSON_VALUE
                // supports them.
                foreach (var key in ((string)path).TrimStart('$').Split('.', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(key.Trim('"'), out e)) return null;
                }
                switch (e.ValueKind)
                {
                    case JsonValueKind.String: return e.GetString();
                    // A number comes back as a number here, while SQL Server's JSON_VALUE always
                    // returns text.
                    case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : e.GetDouble();
                    case JsonValueKind.True: return "true";
                    case JsonValueKind.False: return "false";
                    default: return null;
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>'+': strings join, numbers add; a string beside a number is read as a number.</summary>
        static object Add(object a, object b)
        {
            if (IsNull(a) || IsNull(b)) return null;
            if (a is string sa && b is string sb) return sa + sb;
            a = Number(a);
            b = Number(b);
            if (a is long la && b is long lb) return la + lb;
            return System.Convert.ToDouble(a, Inv) + System.Convert.ToDouble(b, Inv);
        }

        static object Number(object v)
        {
            if (!(v is string s)) return v;
            if (long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out long l)) return l;
            if (double.TryParse(s.Trim(), NumberStyles.Float, Inv, out double f)) return f;
            throw ConversionFailed(s, "int");
        }

        /// <summary>value LIKE pattern [ESCAPE e], without case, with % _ and [ ] as in T-SQL.</summary>
        static object Like(object pattern, object value, object escape)
        {
            if (IsNull(pattern) || IsNull(value)) return null;
            var rx = new StringBuilder("^");
            string p = Text(pattern);
            for (int i = 0; i < p.Length; i++)
            {
                char c = p[i];
                if (escape is string e && e.Length == 1 && c == e[0] && i + 1 < p.Length) rx.Append(Regex.Escape(p[++i].ToString()));
                else if (c == '%') rx.Append("[\\s\\S]*");
                else if (c == '_') rx.Append("[\\s\\S]");
                else if (c == '[' && p.IndexOf(']', i + 1) > i + 1)
                {
                    int end = p.IndexOf(']', i + 1);
                    string set = p.Substring(i + 1, end - i - 1);
                    bool not = set.StartsWith("^");
                    if (not) set = set.Substring(1);
                    rx.Append(not ? "[^" : "[").Append(Regex.Escape(set).Replace("\\-", "-")).Append(']');
                    i = end;
                }
                else rx.Append(Regex.Escape(c.ToString()));
            }
            rx.Append('$');
            return Regex.IsMatch(Text(value), rx.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) ? 1L : 0L;
        }
    }
}
