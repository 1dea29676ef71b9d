// Stand-in for Microsoft SQL Server: the rules that turn the T-SQL forms the product sends into
// SQLite's SQL, one small rule each. Variables become bound SQLite parameters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brabetra.SqlServer
{
    partial class Engine
    {
        static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "nvarchar", "varchar", "nchar", "char", "ntext", "text", "sysname", "uniqueidentifier" };

        static int Match(List<Tok> t, int open, int to)
        {
            int depth = 0;
            for (int i = open; i < to; i++)
            {
                if (IsOp(t[i], "(")) depth++;
                else if (IsOp(t[i], ")") && --depth == 0) return i;
            }
            throw new SqlError(102, "Incorrect syntax: '(' has no ')'.", 15);
        }

        /// <summary>The SQLite type a CONVERT target type becomes.</summary>
        static string CastType(List<Tok> type)
        {
            switch (type.FirstOrDefault()?.T.ToLowerInvariant())
            {
                case "int": case "bigint": case "smallint": case "tinyint": case "bit": return "INTEGER";
                case "float": case "real": case "decimal": case "numeric": case "money": return "REAL";
                case "varbinary": case "binary": case "image": return "BLOB";
                default: return "TEXT";
            }
        }

        /// <summary>The clock as a datetime: rounded to the server's 1/300 second, so that the
        /// value a client reads back and sends again (LINQ to SQL's update checks) still equals
        /// the stored one.</summary>
        static string Now() =>
            "strftime('%Y-%m-%d %H:%M:%f', round(julianday('now', 'localtime') * 25920000) / 25920000)";

        static string DateUnit(string part)
        {
            switch (part.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "years";
                case "month": case "mm": case "m": return "months";
                case "hour": case "hh": return "hours";
                case "minute": case "mi": case "n": return "minutes";
                case "second": case "ss": case "s": return "seconds";
                // DATEADD parts not listed here, such as week, quarter and millisecond, fall to
                // days, unlike SQL Server, which adds those units: DATEADD(week, 1, d) adds seven
                // days there but one day here.
                default: return "days";
            }
        }

        string Sub(List<Tok> t, Frame f, Dictionary<string, object> binds) => Translate(t, 0, t.Count, f, binds, false);

        /// <summary>Translates t[from..to) to SQLite; statement is true for a whole statement.</summary>
        string Translate(List<Tok> t, int from, int to, Frame f, Dictionary<string, object> binds, bool statement)
        {
            var o = new List<string>();
            var limits = new List<(int depth, string limit)>();
            int depth = 0, i = from;
            bool createTable = statement && Is(At(t, from), "CREATE") && Is(At(t, from + 1), "TABLE");
            bool skipPk = false;
            void CloseLimits(int d)
            {
                for (int j = limits.Count - 1; j >= 0 && limits[j].depth == d; j--)
                {
                    o.Add("LIMIT " + limits[j].limit);
                    limits.RemoveAt(j);
                }
            }
            // DELETE t WHERE / INSERT t (...) without FROM / INTO.
            if (statement && Is(t[i], "DELETE") && !Is(At(t, i + 1), "FROM")) { o.Add("DELETE FROM"); i++; }
            else if (statement && Is(t[i], "INSERT") && !Is(At(t, i + 1), "INTO")) { o.Add("INSERT INTO"); i++; }
            for (; i < to; i++)
            {
                var k = t[i];
                var next = i + 1 < to ? t[i + 1] : null;
                switch (k.K)
                {
                    case 'o':
                        if (k.T == "(") depth++;
                        else if (k.T == ")") { CloseLimits(depth); depth--; }
                        else if (k.T == "," && createTable && depth == 1) skipPk = false;
                        o.Add(k.T);
                        continue;
                    case 's': o.Add("'" + k.T.Replace("'", "''") + "'"); continue;
                    case 'n': o.Add(k.T); continue;
                    case 'v': o.Add(Var(k.T, f, binds)); continue;
                    case 'q':
                        if (k.T.Equals("dbo", StringComparison.OrdinalIgnoreCase) && IsOp(next, ".")) { i++; continue; }
                        o.Add("\"" + k.T.Replace("\"", "\"\"") + "\"");
                        continue;
                }
                string u = k.T.ToUpperInvariant();
                if (u == "DBO" && IsOp(next, ".")) { i++; continue; }
                if (IsOp(next, ".") && IsOp(At(t, i + 2), ".") && i + 3 < to)   // <db>..<table>
                {
                    o.Add(DbObject(k.T, t[i + 3].T));
                    i += 3;
                    continue;
                }
                if (IsOp(next, "("))
                {
                    int close = Match(t, i + 1, to);
                    switch (u)
                    {
                        case "CONVERT":   // CONVERT(type, x[, style]) -> CAST(x AS type)
                        {
                            var parts = Split(t, i + 2, close, ",");
                            // Any third CONVERT argument, the style, is dropped, so the date and
                            // number formats that SQL Server picks by style are not applied.
                            o.Add("CAST(" + Sub(parts[1], f, binds) + " AS " + CastType(parts[0]) + ")");
                            i = close;
                            continue;
                        }
                        case "GETDATE": o.Add(Now()); i = close; continue;
                        case "DATEADD":   // DATEADD(part, n, d) -> strftime(..., d, n || ' days')
                        {
                            var parts = Split(t, i + 2, close, ",");
                            o.Add("strftime('%Y-%m-%d %H:%M:%f', " + Sub(parts[2], f, binds) + ", (" + Sub(parts[1], f, binds) + ") || ' " + DateUnit(parts[0][0].T) + "')");
                            i = close;
                            continue;
                        }
                        case "IDENTITY" when createTable:   // <int type> IDENTITY(a,b) -> integer PRIMARY KEY AUTOINCREMENT
                            if (o.Last() == ")") o.RemoveRange(o.LastIndexOf("("), o.Count - o.LastIndexOf("("));
                            o.RemoveAt(o.Count - 1);
                            // The seed and increment in IDENTITY(a,b) are skipped, so SQLite
                            // numbers the rows its own way, while SQL Server starts at a and steps
                            // by b.
                            o.Add("integer PRIMARY KEY AUTOINCREMENT");
                            skipPk = true;
                            i = close;
                            continue;
                        case "CHARINDEX":   // CHARINDEX(a, b) -> instr(b, a)
                        {
                            var parts = Split(t, i + 2, close, ",");
                            // A third CHARINDEX argument, which is the start position in SQL
                            // Server, is ignored here.
                            o.Add("instr(" + Sub(parts[1], f, binds) + ", " + Sub(parts[0], f, binds) + ")");
                            i = close;
                            continue;
                        }
                        case "SUBSTRING": o.Add("substr"); continue;
                        case "ISNULL": o.Add("IFNULL"); continue;
                        // SQLite's LENGTH counts trailing spaces, which SQL Server's LEN leaves
                        // out.
                        case "LEN": o.Add("LENGTH"); continue;
                        case "SCOPE_IDENTITY": o.Add("last_insert_rowid"); continue;
                    }
                }
                switch (u)
                {
                    case "SELECT":   // SELECT [DISTINCT] TOP n / TOP (n) -> ... LIMIT n at the end of that SELECT
                        o.Add(k.T);
                        if (Is(next, "DISTINCT") || Is(next, "ALL")) o.Add(t[++i].T);
                        if (Is(At(t, i + 1), "TOP"))
                        {
                            i += 2;
                            string limit;
                            if (IsOp(t[i], "(")) { int close = Match(t, i, to); limit = "(" + Translate(t, i + 1, close, f, binds, false) + ")"; i = close; }
                            else limit = t[i].T;
                            limits.Add((depth, limit));
                        }
                        continue;
                    case "COLLATE":   // COLLATE Chinese_PRC_CS_AS / _CI_AS -> BINARY / NOCASE
                        string c = next?.T.ToUpperInvariant() ?? "";
                        // Only case sensitivity carries over from the named collation; its accent
                        // sensitivity and sort rules are lost.
                        o.Add("COLLATE " + (c.Contains("_CS") ? "BINARY" : "NOCASE"));
                        i++;
                        continue;
                    case "DEFAULT" when createTable && next?.K == 'w' && IsOp(At(t, i + 2), "("):   // DEFAULT f() -> DEFAULT (f())
                    {
                        int close = Match(t, i + 2, to);
                        o.Add("DEFAULT (" + Translate(t, i + 1, close + 1, f, binds, false) + ")");
                        i = close;
                        continue;
                    }
                    case "PRIMARY" when skipPk && Is(next, "KEY"): i++; continue;
                }
                o.Add(k.T);
                if (createTable && depth == 1 && TextTypes.Contains(k.T) && (At(t, i - 1)?.K == 'w' || At(t, i - 1)?.K == 'q'))
                {
                    // text columns compare without case, as in the server's Chinese_PRC_CI_AS
                    if (IsOp(next, "("))
                    {
                        int close = Match(t, i + 1, to);
                        for (i++; i <= close; i++) o.Add(Is(t[i], "MAX") ? "2147483647" : t[i].T);
                        i--;
                    }
                    if (!Is(At(t, i + 1), "COLLATE")) o.Add("COLLATE NOCASE");
                }
                else if (createTable && u == "MAX" && o.Count > 1 && o[o.Count - 2] == "(") o[o.Count - 1] = "2147483647";
            }
            CloseLimits(depth);
            return string.Join(" ", o);
        }

        string Var(string name, Frame f, Dictionary<string, object> binds)
        {
            object v = rowCount;
            if (!name.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase) && !f.Vars.TryGetValue(VarKey(name), out v)) throw Undeclared(name);
            string p = "@b" + binds.Count;
            binds[p] = v;
            return p;
        }
    }
}
