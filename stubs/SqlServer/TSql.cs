// Stand-in for Microsoft SQL Server: rewrites the T-SQL that the project sends into SQLite.
// What SQLite can do through a registered function (Functions.cs) is only renamed here; the
// rest is rewritten: several statements in one batch, CONVERT/CAST/DATEPART type and part
// arguments, '+' between strings, TOP n, N'...' literals, [names], dates in literals, and the
// column types of CREATE TABLE and ALTER TABLE ... ADD.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public enum TokKind { Word, Str, Quoted, Num, Param, Op, Group, Case, Comma, Semi }

    public class Node
    {
        public TokKind Kind;
        public string Text;                      // Str: the unescaped value; Quoted: the name
        public List<Node> Kids = new List<Node>(); // Group: what is inside ( ); Case: between CASE and END

        public Node(TokKind kind, string text) { Kind = kind; Text = text; }
        public bool Is(string word) => (Kind == TokKind.Word) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string op) => Kind == TokKind.Op && Text == op;
    }

    public static class TSql
    {
        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "CASE", "WHEN", "THEN", "ELSE", "END", "AS", "ON",
            "BETWEEN", "LIKE", "IN", "IS", "ORDER", "GROUP", "BY", "HAVING", "SET", "VALUES", "INTO", "INSERT",
            "UPDATE", "DELETE", "JOIN", "LEFT", "RIGHT", "INNER", "OUTER", "CROSS", "FULL", "UNION", "ALL",
            "DISTINCT", "TOP", "ASC", "DESC", "EXISTS", "LIMIT", "CREATE", "TABLE", "ALTER", "ADD", "DEFAULT",
            "PRIMARY", "KEY", "IDENTITY", "COLLATE", "DROP"
        };
        static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP" };
        static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "nvarchar", "varchar", "nchar", "char", "ntext", "text" };

        /// <summary>Splits a T-SQL batch into statements and gives each as SQLite text.</summary>
        public static List<string> Translate(string batch)
        {
            var result = new List<string>();
            foreach (var statement in Split(Group(Tokenize(batch))))
            {
                Rewrite(statement);
                if (statement.Count > 0 && (statement[0].Is("CREATE") || statement[0].Is("ALTER"))) ColumnTypes(statement);
                result.Add(Render(statement));
            }
            return result;
        }

        // ---- tokens ----

        // yyyy-m-d [time], yyyy/m/d [time] or yyyymmdd time; eight digits alone may be a barcode.
        static readonly Regex DateLiteral = new Regex(@"^(\d{4}[-/]\d{1,2}[-/]\d{1,2}( +\d{1,2}:\d{1,2}(:\d{1,2}(\.\d{1,7})?)?)?|\d{8} +\d{1,2}:\d{1,2}(:\d{1,2}(\.\d{1,7})?)?)$");

        static List<Node> Tokenize(string s)
        {
            var list = new List<Node>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                    continue;
                }
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    var sb = new StringBuilder();
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '\'')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                    string text = sb.ToString();
                    if (DateLiteral.IsMatch(text) && Functions.TryParseDate(text, out var d)) text = Functions.FormatDate(d);
                    list.Add(new Node(TokKind.Str, text));
                    continue;
                }
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == close)
                        {
                            if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                    list.Add(new Node(TokKind.Quoted, sb.ToString()));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++;
                    list.Add(new Node(TokKind.Num, s.Substring(start, i - start)));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '@' || c == '#' || c > 127)
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$' || (s[i] > 127 && !char.IsWhiteSpace(s[i])))) i++;
                    string w = s.Substring(start, i - start);
                    list.Add(new Node(w.StartsWith("@") ? TokKind.Param : TokKind.Word, w));
                    continue;
                }
                if (c == ',') { list.Add(new Node(TokKind.Comma, ",")); i++; continue; }
                if (c == ';') { list.Add(new Node(TokKind.Semi, ";")); i++; continue; }
                if (c == '(' || c == ')') { list.Add(new Node(TokKind.Op, c.ToString())); i++; continue; }
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>")
                {
                    list.Add(new Node(TokKind.Op, two));
                    i += 2;
                    continue;
                }
                list.Add(new Node(TokKind.Op, c.ToString()));
                i++;
            }
            return list;
        }

        /// <summary>Nests ( ) into Group nodes and CASE ... END into Case nodes.</summary>
        static List<Node> Group(List<Node> tokens)
        {
            int pos = 0;
            var top = Nest(tokens, ref pos, null);
            if (pos < tokens.Count) throw new InvalidOperationException("Incorrect syntax near ')'.");
            return top;
        }

        static List<Node> Nest(List<Node> tokens, ref int pos, string closer)
        {
            var list = new List<Node>();
            while (pos < tokens.Count)
            {
                var t = tokens[pos];
                if (closer == ")" && t.IsOp(")")) { pos++; return list; }
                if (closer == "END" && t.Is("END")) { pos++; return list; }
                if (t.IsOp(")")) return list;
                pos++;
                if (t.IsOp("("))
                {
                    var g = new Node(TokKind.Group, "()") { Kids = Nest(tokens, ref pos, ")") };
                    list.Add(g);
                }
                else if (t.Is("CASE"))
                {
                    list.Add(new Node(TokKind.Case, "CASE") { Kids = Nest(tokens, ref pos, "END") });
                }
                else list.Add(t);
            }
            if (closer != null) throw new InvalidOperationException("Incorrect syntax: missing " + (closer == ")" ? "')'" : "END") + ".");
            return list;
        }

        /// <summary>T-SQL needs no ';' between statements: a new one starts at SELECT, INSERT,
        /// UPDATE, DELETE, CREATE, ALTER or DROP on the top level, except a SELECT after UNION or
        /// inside INSERT ... SELECT.</summary>
        static List<List<Node>> Split(List<Node> nodes)
        {
            var all = new List<List<Node>>();
            var cur = new List<Node>();
            bool valuesSeen = false;
            foreach (var n in nodes)
            {
                bool starts = n.Kind == TokKind.Word && Starters.Contains(n.Text) && cur.Count > 0;
                if (starts && n.Is("SELECT"))
                {
                    var prev = cur[cur.Count - 1];
                    if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")) starts = false;
                    if (cur[0].Is("INSERT") && !valuesSeen) starts = false;
                }
                if (n.Kind == TokKind.Semi || starts)
                {
                    if (cur.Count > 0) all.Add(cur);
                    cur = new List<Node>();
                    valuesSeen = false;
                    if (n.Kind == TokKind.Semi) continue;
                }
                if (n.Is("VALUES")) valuesSeen = true;
                cur.Add(n);
            }
            if (cur.Count > 0) all.Add(cur);
            return all;
        }

        // ---- rewriting ----

        static void Rewrite(List<Node> level)
        {
            foreach (var n in level)
                if (n.Kind == TokKind.Group || n.Kind == TokKind.Case) Rewrite(n.Kids);

            for (int i = 0; i < level.Count; i++)
            {
                var n = level[i];
                var next = i + 1 < level.Count ? level[i + 1] : null;
                bool call = n.Kind == TokKind.Word && next != null && next.Kind == TokKind.Group;
                // last_insert_rowid changes after an insert into any rowid table on the
                // connection, whereas SCOPE_IDENTITY only follows inserts into identity columns
                // within the same scope.
                if (call && n.Is("ISNULL")) n.Text = "ifnull";
                else if (call && n.Is("SCOPE_IDENTITY")) n.Text = "last_insert_rowid";
                else if (call && (n.Is("CONVERT") || n.Is("DATEPART")))
                {
                    // The type or date part becomes a text argument of the registered function.
                    int comma = next.Kids.FindIndex(k => k.Kind == TokKind.Comma);
                    if (comma > 0)
                    {
                        string arg = Render(next.Kids.GetRange(0, comma));
                        next.Kids.RemoveRange(0, comma);
                        next.Kids.Insert(0, new Node(TokKind.Str, arg));
                    }
                }
                else if (call && n.Is("CAST"))
                {
                    // CAST(x AS type) -> convert('type', x)
                    int ai = next.Kids.FindLastIndex(k => k.Is("AS"));
                    if (ai > 0)
                    {
                        string type = Render(next.Kids.GetRange(ai + 1, next.Kids.Count - ai - 1));
                        var expr = next.Kids.GetRange(0, ai);
                        next.Kids = new List<Node> { new Node(TokKind.Str, type), new Node(TokKind.Comma, ",") };
                        next.Kids.AddRange(expr);
                        n.Text = "convert";
                    }
                }
            }
            Top(level);
            Plus(level);
        }

        /// <summary>SELECT [DISTINCT] TOP n ... -> SELECT [DISTINCT] ... LIMIT n, at the end of its level.</summary>
        static void Top(List<Node> level)
        {
            for (int i = 0; i < level.Count; i++)
            {
                if (!level[i].Is("TOP") || i == 0) continue;
                var before = level[i - 1];
                // TOP after UPDATE or DELETE is not rewritten, and PERCENT or WITH TIES after the
                // count stay where they were, though SQL Server accepts all of these.
                if (!(before.Is("SELECT") || before.Is("DISTINCT")) || i + 1 >= level.Count) continue;
                var count = level[i + 1];
                level.RemoveRange(i, 2);
                int end = level.Count;
                // a UNION's second SELECT keeps its own extent; the project's SQL has none.
                level.Insert(end, new Node(TokKind.Word, "LIMIT"));
                level.Insert(end + 1, count);
            }
        }

        /// <summary>a + b is numeric addition or string joining in T-SQL, decided by the types:
        /// each chain of terms joined by + and - becomes tsql_add(...) calls, left to right.</summary>
        static void Plus(List<Node> level)
        {
            int i = 0;
            while (i < level.Count)
            {
                // A segment is an expression: operands joined by operators.
                int start = i;
                bool expectOperand = true;
                while (i < level.Count)
                {
                    var n = level[i];
                    bool atom = n.Kind == TokKind.Str || n.Kind == TokKind.Num || n.Kind == TokKind.Param || n.Kind == TokKind.Quoted
                        || n.Kind == TokKind.Case || n.Kind == TokKind.Group || (n.Kind == TokKind.Word && !Keywords.Contains(n.Text));
                    bool arith = n.Kind == TokKind.Op && "+-*/%".Contains(n.Text) && n.Text.Length == 1;
                    if (expectOperand)
                    {
                        if (atom) expectOperand = false;
                        else if (!(arith && (n.Text == "+" || n.Text == "-"))) break;
                    }
                    else
                    {
                        if (arith || n.IsOp(".")) expectOperand = true;
                        else if (n.Kind == TokKind.Group && (level[i - 1].Kind == TokKind.Word)) { }
                        else break;
                    }
                    i++;
                }
                if (i == start) { i++; continue; }
                int len = i - start;
                var chain = Chain(level.GetRange(start, len));
                if (chain != null)
                {
                    level.RemoveRange(start, len);
                    level.InsertRange(start, chain);
                    i = start + chain.Count;
                }
            }
        }

        static List<Node> Chain(List<Node> seg)
        {
            // Split at binary + and - (an operator that follows an operand).
            var terms = new List<List<Node>> { new List<Node>() };
            var ops = new List<string>();
            bool anyPlus = false;
            for (int k = 0; k < seg.Count; k++)
            {
                var n = seg[k];
                var cur = terms[terms.Count - 1];
                bool binary = cur.Count > 0 && !(cur[cur.Count - 1].Kind == TokKind.Op && cur[cur.Count - 1].Text != ".");
                if (binary && (n.IsOp("+") || n.IsOp("-")))
                {
                    ops.Add(n.Text);
                    anyPlus |= n.Text == "+";
                    terms.Add(new List<Node>());
                }
                else cur.Add(n);
            }
            if (!anyPlus) return null;
            var acc = terms[0];
            for (int k = 0; k < ops.Count; k++)
            {
                if (ops[k] == "+")
                {
                    var args = new List<Node>(acc) { new Node(TokKind.Comma, ",") };
                    args.AddRange(terms[k + 1]);
                    acc = new List<Node> { new Node(TokKind.Word, "tsql_add"), new Node(TokKind.Group, "()") { Kids = args } };
                }
                else
                {
                    acc = new List<Node>(acc) { new Node(TokKind.Op, "-") };
                    acc.AddRange(terms[k + 1]);
                }
            }
            return acc;
        }

        /// <summary>CREATE TABLE / ALTER TABLE ... ADD: int IDENTITY(1,1) PRIMARY KEY becomes
        /// INTEGER PRIMARY KEY AUTOINCREMENT, (max) goes, and text columns compare without case
        /// as SQL Server's default collation does.</summary>
        static void ColumnTypes(List<Node> statement)
        {
            if (statement[0].Is("CREATE"))
            {
                var cols = statement.FirstOrDefault(n => n.Kind == TokKind.Group);
                if (cols == null) return;
                var defs = new List<List<Node>> { new List<Node>() };
                foreach (var k in cols.Kids)
                {
                    if (k.Kind == TokKind.Comma) defs.Add(new List<Node>());
                    else defs[defs.Count - 1].Add(k);
                }
                cols.Kids = new List<Node>();
                foreach (var def in defs)
                {
                    if (cols.Kids.Count > 0) cols.Kids.Add(new Node(TokKind.Comma, ","));
                    cols.Kids.AddRange(Column(def));
                }
            }
            else
            {
                int add = statement.FindIndex(n => n.Is("ADD"));
                if (add < 0) return;
                // Everything after ADD is handled as a single column, so several comma-separated
                // columns in one ADD, which SQL Server allows, are not split apart.
                var def = Column(statement.GetRange(add + 1, statement.Count - add - 1));
                statement.RemoveRange(add + 1, statement.Count - add - 1);
                statement.AddRange(def);
            }
        }

        static List<Node> Column(List<Node> def)
        {
            if (def.Count < 2 || def[0].Is("PRIMARY") || def[0].Is("CONSTRAINT")) return def;
            var type = def[1];
            int after = 2;
            if (def.Count > 2 && def[2].Kind == TokKind.Group)
            {
                // A length such as (50) is kept, but SQLite does not enforce it, while SQL Server
                // rejects a longer value.
                if (def[2].Kids.Count == 1 && def[2].Kids[0].Is("max")) def.RemoveAt(2);
                else after = 3;
            }
            int identity = def.FindIndex(n => n.Is("IDENTITY"));
            if (identity >= 0)
            {
                type.Text = "INTEGER";
                def.RemoveAt(identity);
                // The seed and increment of IDENTITY(seed, step) are dropped, so numbering follows
                // SQLite's AUTOINCREMENT rather than the values SQL Server would use; without
                // PRIMARY KEY no AUTOINCREMENT is added and the column is not numbered
                // automatically.
                if (identity < def.Count && def[identity].Kind == TokKind.Group) def.RemoveAt(identity);
                int key = def.FindIndex(n => n.Is("KEY"));
                if (key >= 0) def.Insert(key + 1, new Node(TokKind.Word, "AUTOINCREMENT"));
            }
            if (type.Kind == TokKind.Word && TextTypes.Contains(type.Text))
            {
                // NOCASE folds only ASCII letters, so other letters still compare by case, unlike
                // SQL Server's case-insensitive collations.
                def.Insert(after, new Node(TokKind.Word, "COLLATE"));
                def.Insert(after + 1, new Node(TokKind.Word, "NOCASE"));
            }
            return def;
        }

        // ---- output ----

        public static string Render(List<Node> nodes)
        {
            var sb = new StringBuilder();
            foreach (var n in nodes)
            {
                if (sb.Length > 0 && n.Kind != TokKind.Comma && !n.IsOp(".") && !(n.Kind == TokKind.Group && sb[sb.Length - 1] != ' ') && sb[sb.Length - 1] != '.')
                    sb.Append(' ');
                switch (n.Kind)
                {
                    case TokKind.Str: sb.Append('\'').Append(n.Text.Replace("'", "''")).Append('\''); break;
                    case TokKind.Quoted: sb.Append('"').Append(n.Text.Replace("\"", "\"\"")).Append('"'); break;
                    case TokKind.Group: sb.Append('(').Append(Render(n.Kids)).Append(')'); break;
                    case TokKind.Case: sb.Append("CASE ").Append(Render(n.Kids)).Append(" END"); break;
                    default: sb.Append(n.Text); break;
                }
            }
            return sb.ToString();
        }
    }
}
