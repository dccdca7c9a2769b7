// Stand-in for SQL Server: T-SQL batches split into statements and rewritten as PostgreSQL.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub;

/// <summary>Word (identifier or keyword), Str ('...' literal), Num, Var (@x, @@x), Sym (punctuation), Raw (PostgreSQL text).</summary>
enum K { Word, Str, Num, Var, Sym, Raw }

sealed record Tok(K Kind, string Text)
{
    public string Lower => Text.ToLowerInvariant();
    public bool Is(string s) => Kind is K.Word or K.Sym && Text.Equals(s, StringComparison.OrdinalIgnoreCase);
}

static class TSql
{
    static readonly HashSet<string> Starters = ["select", "insert", "update", "delete", "set", "if", "create", "alter", "drop", "exec",
        "execute", "declare", "begin", "commit", "rollback", "save", "truncate", "print", "use", "dbcc"];
    static readonly HashSet<string> Hints = ["nolock", "tablock", "tablockx", "holdlock", "rowlock", "paglock", "updlock", "xlock",
        "readpast", "readcommitted", "readuncommitted", "repeatableread", "serializable", "nowait"];

    public static List<Tok> Tokenize(string s)
    {
        var t = new List<Tok>();
        for (int i = 0, j; i < s.Length; i = j)
        {
            char c = s[i];
            j = i + 1;
            if (char.IsWhiteSpace(c)) continue;
            if (c == '-' && At(s, j) == '-') { while (j < s.Length && s[j] != '\n') j++; continue; }
            if (c == '/' && At(s, j) == '*') { j = s.IndexOf("*/", j + 1, StringComparison.Ordinal); j = j < 0 ? s.Length : j + 2; continue; }
            if (c is 'N' or 'n' && At(s, j) == '\'') { i++; j++; c = '\''; } // N'...' is a plain literal in PostgreSQL
            if (c == '\'')
            {
                for (; j < s.Length; j++)
                    if (s[j] == '\'' && At(s, ++j) != '\'') break;
                t.Add(new(K.Str, s[i..Math.Min(j, s.Length)]));
            }
            else if (c is '[' or '"')
            {
                j = s.IndexOf(c == '[' ? ']' : '"', j);
                if (j < 0) j = s.Length;
                t.Add(new(K.Word, s[(i + 1)..j++]));
            }
            else if (c == '@')
            {
                while (j < s.Length && (Word(s[j]) || s[j] == '@')) j++;
                t.Add(new(K.Var, s[i..j]));
            }
            else if (char.IsAsciiDigit(c) || c == '.' && char.IsAsciiDigit(At(s, j)))
            {
                while (j < s.Length && (char.IsAsciiLetterOrDigit(s[j]) || s[j] == '.')) j++;
                string n = s[i..j];
                t.Add(new(K.Num, n.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                    ? (n.Length == 2 ? "0" : ulong.Parse(n[2..], NumberStyles.HexNumber).ToString()) : n));
            }
            else if (Word(c))
            {
                while (j < s.Length && Word(s[j])) j++;
                t.Add(new(K.Word, s[i..j]));
            }
            else
            {
                if (j < s.Length && s.Substring(i, 2) is "<>" or "<=" or ">=" or "!=") j++;
                t.Add(new(K.Sym, s[i..j]));
            }
        }
        return t;
    }

    static char At(string s, int i) => i < s.Length ? s[i] : '\0';
    static bool Word(char c) => char.IsLetterOrDigit(c) || c is '_' or '#' or '$';

    /// <summary>Statements of a batch: T-SQL needs no semicolons, so a statement also ends where the next one's keyword starts.</summary>
    public static List<List<Tok>> Split(string sql)
    {
        var all = new List<List<Tok>>();
        var cur = new List<Tok>();
        int depth = 0;
        foreach (var t in Tokenize(sql))
        {
            if (depth == 0 && (t.Is(";") || t.Kind == K.Word && cur.Count > 0 && Starts(cur, t.Lower)))
            {
                all.Add(cur);
                cur = [];
                if (t.Is(";")) continue;
            }
            if (t.Is("(")) depth++;
            else if (t.Is(")")) depth--;
            cur.Add(t);
        }
        all.Add(cur);
        return all.FindAll(s => s.Count > 0);
    }

    static bool Starts(List<Tok> cur, string w)
    {
        string head = cur[0].Lower, prev = cur[^1].Lower;
        if (!Starters.Contains(w) || prev is "on" or "for" or "of" or "union" or "all" or "except" or "intersect") return false;
        return w switch
        {
            "select" => head is not ("insert" or "create"),
            "set" => head != "update",
            "drop" or "alter" => head != "alter",
            _ => true,
        };
    }

    public static string Head(List<Tok> s) => s[0].Lower;

    /// <summary>Puts the parameter values (already PostgreSQL literals) in place of @names.</summary>
    public static List<Tok> Bind(List<Tok> s, IDictionary<string, string> pars) => s.ConvertAll(t =>
        t.Kind != K.Var ? t
        : t.Lower == "@@identity" ? new Tok(K.Raw, "tsql_identity()")
        : pars != null && pars.TryGetValue(t.Text, out var v) ? new Tok(K.Raw, v)
        : t);

    /// <summary>A value as a PostgreSQL literal; strings stay untyped so that PostgreSQL converts them as SQL Server would.</summary>
    public static string Literal(object v) => v switch
    {
        DBNull or null => "NULL",
        bool b => b ? "true" : "false",
        string s => "'" + s.Replace("\0", "").Replace("'", "''") + "'",
        DateTime d => "TIMESTAMP '" + d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'",
        byte[] b => "'\\x" + Convert.ToHexString(b) + "'::bytea",
        IFormattable f => Number(f.ToString(null, CultureInfo.InvariantCulture)),
        _ => throw new NotSupportedException($"parameter of type {v.GetType()}"),
    };

    static string Number(string n) => n.StartsWith('-') ? "(" + n + ")" : n;

    /// <summary>The whole statement as PostgreSQL.</summary>
    public static string Rewrite(List<Tok> stmt, IDictionary<string, string> pars)
    {
        var t = Bind(stmt, pars);
        string head = Head(t), limit = null;
        if (head is "exec" or "execute" && t.Count > 1 && t[1].Lower == "sp_rename")
        {
            var a = t.Skip(2).Where(x => x.Kind is K.Str or K.Raw).Select(x => x.Text.Trim('\'').Replace("''", "'")).ToList();
            var from = a[0].Split('.');
            return a.Count > 2 && a[2].Equals("column", StringComparison.OrdinalIgnoreCase)
                ? $"ALTER TABLE {Ident(from[^2])} RENAME COLUMN {Ident(from[^1])} TO {Ident(a[1])}"
                : $"ALTER TABLE {Ident(from[^1])} RENAME TO {Ident(a[1])}";
        }
        if (head == "dbcc" && t.Count > 1 && t[1].Lower == "checkident")
        {
            // DBCC CHECKIDENT ('table', RESEED, n): the next identity value is n + 1.
            var a = t.Skip(2).Where(x => x.Kind is K.Str or K.Raw or K.Num).Select(x => x.Text.Trim('\'')).ToList();
            string column = $"(SELECT column_name FROM information_schema.columns WHERE table_name = {Literal(a[0])} AND is_identity = 'YES')";
            return $"SELECT setval(pg_get_serial_sequence({Literal(a[0])}, {column}), {long.Parse(a[^1]) + 1}, false)";
        }
        if (head == "delete" && t.Count > 1 && !t[1].Is("from")) t.Insert(1, new(K.Word, "FROM"));
        if (head == "insert" && t.Count > 1 && !t[1].Is("into")) t.Insert(1, new(K.Word, "INTO"));
        if (head == "create" && t.Count > 2 && t[1].Is("unique") && t.FindIndex(x => x.Is("(")) is int open and > 0)
            t.Insert(Close(t, open) + 1, new(K.Raw, "NULLS NOT DISTINCT")); // SQL Server lets a unique index hold one NULL only
        if (head == "select")
        {
            int k = t.Count > 1 && t[1].Is("distinct") ? 2 : 1;
            if (t.Count > k + 1 && t[k].Is("top")) { limit = t[k + 1].Text; t.RemoveRange(k, 2); }
        }
        var sb = new StringBuilder();
        Emit(t, 0, t.Count, sb, head is "create" or "alter");
        if (limit != null) sb.Append(" LIMIT ").Append(limit);
        return sb.ToString();
    }

    /// <summary>IF condition of an IF statement, as a query giving 1 or 0.</summary>
    public static string Condition(List<Tok> s, IDictionary<string, string> pars) =>
        $"SELECT CASE WHEN {Rewrite(s.GetRange(1, s.Count - 1), pars)} THEN 1 ELSE 0 END";

    /// <summary>SET options: LOCK_TIMEOUT maps to lock_timeout (0, no wait, as 1 ms; -1, wait forever, as 0); the rest are ignored.</summary>
    public static string SetOption(List<Tok> s)
    {
        if (s.Count < 3 || s[1].Lower != "lock_timeout") return null;
        long ms = long.Parse(string.Concat(s.Skip(2).Select(x => x.Text)), CultureInfo.InvariantCulture);
        return $"SET lock_timeout = {(ms < 0 ? 0 : Math.Max(ms, 1))}";
    }

    static void Emit(List<Tok> t, int i, int end, StringBuilder sb, bool ddl)
    {
        while (i < end)
        {
            var k = t[i];
            string w = k.Kind == K.Word ? k.Lower : null, next = i + 1 < end ? t[i + 1].Lower : "";
            if (w != null && next == "(" && Function(t, ref i, sb, ddl)) continue;
            // WITH CHECK and WITH NOCHECK are dropped, so PostgreSQL always validates existing
            // rows when a constraint is added, while SQL Server skips that check under NOCHECK.
            if (w == "dbo" && next == "." || w == "on" && next == "primary" || w == "with" && next is "check" or "nocheck") i += 2;
            else if (w == "with" && next == "(" && i + 2 < end && Hints.Contains(t[i + 2].Lower)) i = Close(t, i + 1) + 1;
            else if (w is "clustered" or "nonclustered") i++;
            else if (w == "not" && next == "like") { Append(sb, "COLLATE \"default\" NOT ILIKE"); i += 2; }
            else if (w == "like") { Append(sb, "COLLATE \"default\" ILIKE"); i++; }
            else if (ddl && w != null && i > 0 && t[i - 1].Kind == K.Word && IsType(w)) Append(sb, Type(t, ref i, true));
            else { Append(sb, k.Kind == K.Word ? Ident(k.Text) : k.Text); i++; }
        }
    }

    static void Append(StringBuilder sb, string s)
    {
        if (sb.Length > 0 && sb[^1] is not ('(' or '.') && s[0] is not ('.' or ',' or ')')) sb.Append(' ');
        sb.Append(s);
    }

    static string Ident(string s) => Regex.IsMatch(s, @"^[\p{L}_][\p{L}\p{N}_$]*$") ? s : "\"" + s.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    static int Close(List<Tok> t, int open)
    {
        int depth = 0;
        for (int i = open; i < t.Count; i++)
            if (t[i].Is("(")) depth++;
            else if (t[i].Is(")") && --depth == 0) return i;
        throw new FormatException("Incorrect syntax: missing ')'.");
    }

    /// <summary>Top-level comma-separated ranges of an argument list.</summary>
    static List<(int From, int To)> Args(List<Tok> t, int from, int to)
    {
        var r = new List<(int, int)>();
        for (int i = from, depth = 0, start = from; i <= to; i++)
        {
            if (i == to || depth == 0 && t[i].Is(",")) { r.Add((start, i)); start = i + 1; }
            else if (t[i].Is("(")) depth++;
            else if (t[i].Is(")")) depth--;
        }
        return r;
    }

    static string Sub(List<Tok> t, (int From, int To) r, bool ddl = false)
    {
        var sb = new StringBuilder();
        Emit(t, r.From, r.To, sb, ddl);
        return sb.ToString();
    }

    /// <summary>T-SQL functions without a PostgreSQL twin of the same meaning.</summary>
    static bool Function(List<Tok> t, ref int i, StringBuilder sb, bool ddl)
    {
        int close = Close(t, i + 1);
        var a = Args(t, i + 2, close);
        string A(int n) => Sub(t, a[n]);
        string r;
        switch (t[i].Lower)
        {
            case "isnull": r = $"tsql_isnull({A(0)}, {A(1)})"; break;
            case "getdate": r = "clock_timestamp()::timestamp(3)"; break;
            case "scope_identity": r = "tsql_identity()"; break;
            case "count": r = $"CAST(count({Sub(t, (i + 2, close))}) AS int)"; break;
            case "datepart": r = DatePart(t[a[0].From].Lower, A(1)); break;
            case "year" or "month" or "day": r = DatePart(t[i].Lower, A(0)); break;
            case "dateadd": r = $"({A(2)} + ({A(1)}) * interval '1 {Unit(t[a[0].From].Lower)}')"; break;
            case "identity" when ddl: r = "GENERATED BY DEFAULT AS IDENTITY"; break;
            case "cast":
            {
                int at = t.FindIndex(i + 2, close - i - 2, x => x.Is("as"));
                int p = at + 1;
                r = $"CAST({Sub(t, (i + 2, at))} AS {Type(t, ref p, false)})";
                break;
            }
            case "convert":
            {
                int p = a[0].From;
                string type = Type(t, ref p, false);
                string style = a.Count > 2 ? A(2) : null;
                // Only the styles listed below become a to_char format, and only when the target
                // is a string type. Any other style is ignored and the value is cast plainly,
                // whereas SQL Server formats it by that style.
                string format = type != "text" ? null : style switch
                {
                    "20" or "120" => "YYYY-MM-DD HH24:MI:SS", "21" or "121" => "YYYY-MM-DD HH24:MI:SS.MS", "101" => "MM/DD/YYYY",
                    "108" => "HH24:MI:SS", "111" => "YYYY/MM/DD", "112" => "YYYYMMDD",
                    "0" => "FM999999999999999990.00", "1" => "FM999,999,999,999,999,990.00", _ => null,
                };
                r = format != null ? $"to_char({A(1)}, '{format}')" : $"CAST({A(1)} AS {type})";
                break;
            }
            default: return false;
        }
        Append(sb, r);
        i = close + 1;
        return true;
    }

    /// <summary>
    /// The weekday always counts Sunday as 1 and Saturday as 7, which matches SQL Server only under
    /// its us_english default of SET DATEFIRST 7. SQL Server shifts the numbering when DATEFIRST is
    /// changed.
    /// </summary>
    static string DatePart(string part, string e) =>
        part is "dw" or "weekday" ? $"(CAST(extract(dow from {e}) AS int) + 1)" : $"CAST(extract({Unit(part)} from {e}) AS int)";

    static string Unit(string p) => p switch
    {
        "yy" or "yyyy" => "year", "mm" or "m" => "month", "dd" or "d" => "day", "hh" => "hour",
        "mi" or "n" => "minute", "ss" or "s" => "second", "dy" or "y" or "dayofyear" => "doy", _ => p,
    };

    static bool IsType(string w) => w is "bit" or "tinyint" or "smallint" or "int" or "bigint" or "datetime" or "datetime2" or "smalldatetime"
        or "money" or "smallmoney" or "float" or "real" or "decimal" or "numeric" or "char" or "nchar" or "varchar" or "nvarchar"
        or "text" or "ntext" or "image" or "varbinary" or "binary" or "uniqueidentifier" or "date";

    /// <summary>A SQL Server type (with its length) at t[i] as PostgreSQL; table columns of string types compare as SQL Server's
    /// case-insensitive default collation does (collation "ci").</summary>
    static string Type(List<Tok> t, ref int i, bool column)
    {
        string w = t[i++].Lower, args = "";
        if (i < t.Count && t[i].Is("("))
        {
            int close = Close(t, i);
            args = string.Concat(t.GetRange(i + 1, close - i - 1).Select(x => x.Text));
            i = close + 1;
        }
        bool max = args.Equals("max", StringComparison.OrdinalIgnoreCase);
        string ci = column ? " COLLATE ci" : "";
        // datetime and datetime2 are both kept to whole milliseconds. SQL Server's datetime rounds
        // to steps of .000, .003 and .007 seconds, and its datetime2 keeps up to 100-nanosecond
        // precision.
        return w switch
        {
            "bit" => "boolean",
            "tinyint" => "smallint",
            "datetime" or "datetime2" => "timestamp(3)",
            "smalldatetime" => "timestamp(0)",
            "money" => "numeric(19,4)",
            "smallmoney" => "numeric(10,4)",
            "float" => "double precision",
            "image" or "varbinary" or "binary" => "bytea",
            "uniqueidentifier" => "uuid",
            "text" or "ntext" => "text" + ci,
            "char" or "nchar" or "varchar" or "nvarchar" when !column || max => "text" + ci,
            "char" or "nchar" => $"char({(args == "" ? "1" : args)}){ci}",
            "varchar" or "nvarchar" => $"varchar({(args == "" ? "1" : args)}){ci}",
            _ => args == "" ? w : $"{w}({args})",
        };
    }
}
