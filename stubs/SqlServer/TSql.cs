// Stand-in for Microsoft SQL Server: the T-SQL side. Runs batches, sp_executesql and stored
// procedures (kept as their T-SQL text in the table __procedures) over one SQLite connection per
// session. Statements are translated rule by rule (only the T-SQL forms the product sends); the
// control statements (DECLARE, SET, SELECT @v =, IF/ELSE, WHILE, BEGIN/END, RETURN, EXEC) are
// run here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace Brabetra.SqlServer
{
    class Tok
    {
        public char K;      // w word, q quoted name, s string, n number, v variable, o operator
        public string T;
        public int Pos;
        public override string ToString() => T;
    }

    class Stmt
    {
        public string Kind;
        public List<Tok> T;
        public Stmt A, B;
        public List<Stmt> Body;
        public string Src;
    }

    class Frame
    {
        public Dictionary<string, object> Vars;
        public Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public bool InProc;
        public long? Return;
    }

    partial class Engine : IDisposable
    {
        public class Arg { public string Name; public object Value; public string OutVar; }

        readonly SqliteConnection conn;
        readonly sqlite3 db;
        readonly TdsWriter w;
        readonly Server server;
        readonly string path;
        public int TranCount;
        long rowCount;
        bool fmtOnly, browse;   // SET FMTONLY: columns without rows; SET NO_BROWSETABLE: with base tables and keys

        public Engine(Server server, string path, TdsWriter writer)
        {
            w = writer;
            this.server = server;
            this.path = path;
            conn = new SqliteConnection("Data Source=" + path + ";Pooling=False");
            conn.Open();
            db = conn.Handle;
            // SQLite is told to wait up to 30 seconds for a lock held by another session; after
            // that the statement fails, and Fail reports it as error 1205. SQL Server by default
            // waits for a lock without a time limit.
            raw.sqlite3_busy_timeout(db, 30000);
            Query("PRAGMA journal_mode=WAL", null, out _);
            // Stored procedures are kept as their CREATE text in this table of the database file,
            // not in SQL Server's catalog. They are keyed by name alone and compared without case,
            // so two schemas cannot each hold a procedure of the same name.
            Query("CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY COLLATE NOCASE, text TEXT)", null, out _);
        }

        public void Dispose() => conn.Dispose();

        public static string VarKey(string name) => name.TrimStart('@').ToLowerInvariant();

        // ---- lexer ----

        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i], d = i + 1 < n ? s[i + 1] : '\0';
                int start = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && d == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && d == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
                if ((c == 'N' || c == 'n') && d == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    var sb = new StringBuilder();
                    for (i++; i < n; i++)
                    {
                        if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i++; } else break; }
                        else sb.Append(s[i]);
                    }
                    if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.", 15);
                    i++;
                    r.Add(new Tok { K = c == '\'' ? 's' : 'q', T = sb.ToString(), Pos = start });
                    continue;
                }
                if (char.IsDigit(c) || c == '.' && char.IsDigit(d))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i + 1 < n && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || (s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2])))
                        for (i += 2; i < n && char.IsDigit(s[i]); i++) { }
                    r.Add(new Tok { K = 'n', T = s.Substring(start, i - start), Pos = start });
                    continue;
                }
                if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    for (i++; i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@'); i++) { }
                    r.Add(new Tok { K = c == '@' ? 'v' : 'w', T = s.Substring(start, i - start), Pos = start });
                    continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<=" || two == ">=" || two == "<>")
                { r.Add(new Tok { K = 'o', T = two, Pos = start }); i += 2; continue; }
                r.Add(new Tok { K = 'o', T = c.ToString(), Pos = start });
                i++;
            }
            return r;
        }

        static bool Is(Tok t, string word) => t != null && t.K == 'w' && string.Equals(t.T, word, StringComparison.OrdinalIgnoreCase);
        static bool IsOp(Tok t, string op) => t != null && t.K == 'o' && t.T == op;
        static Tok At(List<Tok> t, int i) => i >= 0 && i < t.Count ? t[i] : null;

        // ---- statements ----

        static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "RETURN", "EXEC",
            "WHILE", "CREATE",
        };

        /// <summary>Moves i (just past a statement's first keyword) to the start of the next
        /// statement: a statement keyword at depth 0, or ';'.</summary>
        static void ScanEnd(List<Tok> t, ref int i, string first)
        {
            int depth = 0, cases = 0;
            bool values = false, sawSet = false;
            for (; i < t.Count; i++)
            {
                var k = t[i];
                if (k.K == 'o')
                {
                    if (k.T == "(") depth++;
                    else if (k.T == ")") depth--;
                    else if (k.T == ";" && depth == 0) return;
                    continue;
                }
                if (k.K != 'w') continue;
                if (Is(k, "CASE")) { cases++; continue; }
                if (Is(k, "END") && cases > 0) { cases--; continue; }
                if (depth > 0 || cases > 0) continue;
                if (Is(k, "VALUES")) values = true;
                if (!Starts.Contains(k.T)) continue;
                var prev = At(t, i - 1);
                if (Is(k, "SELECT") && (Is(prev, "UNION") || Is(prev, "ALL") || Is(prev, "EXCEPT") || Is(prev, "INTERSECT")
                    || first == "INSERT" && !values)) continue;
                if (Is(k, "SET") && first == "UPDATE" && !sawSet) { sawSet = true; continue; }
                if ((Is(k, "DELETE") || Is(k, "UPDATE")) && Is(prev, "ON")) continue;
                return;
            }
        }

        static List<Tok> Collect(List<Tok> t, ref int i)
        {
            int start = i;
            string first = t[i].T.ToUpperInvariant();
            i++;
            ScanEnd(t, ref i, first);
            return t.GetRange(start, i - start);
        }

        public static List<Stmt> ParseAll(List<Tok> t, string src)
        {
            var r = new List<Stmt>();
            int i = 0;
            while (i < t.Count)
            {
                var s = Parse(t, ref i, r.Count == 0, src);
                if (s != null) r.Add(s);
            }
            return r;
        }

        static Stmt Parse(List<Tok> t, ref int i, bool firstInBatch, string src)
        {
            while (i < t.Count && IsOp(t[i], ";")) i++;
            if (i >= t.Count) return null;
            var k = t[i];
            string u = k.K == 'w' ? k.T.ToUpperInvariant() : "";
            switch (u)
            {
                case "BEGIN":
                    i++;
                    var body = new List<Stmt>();
                    while (i < t.Count && !Is(t[i], "END"))
                    {
                        var s = Parse(t, ref i, false, src);
                        if (s != null) body.Add(s);
                    }
                    if (i >= t.Count) throw new SqlError(102, "Incorrect syntax near the end of the batch: BEGIN has no END.", 15);
                    i++;
                    return new Stmt { Kind = "block", Body = body };
                case "IF":
                case "WHILE":
                {
                    int start = ++i;
                    ScanEnd(t, ref i, u);
                    var st = new Stmt { Kind = u.ToLowerInvariant(), T = t.GetRange(start, i - start) };
                    st.A = Parse(t, ref i, false, src);
                    int j = i;
                    while (j < t.Count && IsOp(t[j], ";")) j++;
                    if (u == "IF" && Is(At(t, j), "ELSE")) { i = j + 1; st.B = Parse(t, ref i, false, src); }
                    return st;
                }
                case "CREATE":
                    if (Is(At(t, i + 1), "PROCEDURE"))
                    {
                        var st = new Stmt { Kind = "createproc", T = t.GetRange(i, t.Count - i), Src = src.Substring(k.Pos) };
                        i = t.Count;
                        return st;
                    }
                    if (Is(At(t, i + 1), "DATABASE"))
                    {
                        i += 3;
                        return new Stmt { Kind = "createdb", T = t.GetRange(i - 1, 1) };
                    }
                    break;
                case "END":
                case "ELSE":
                    throw new SqlError(156, "Incorrect syntax near the keyword '" + u + "'.", 15);
            }
            var toks = Collect(t, ref i);
            string kind;
            switch (u)
            {
                case "DECLARE": kind = "declare"; break;
                case "SET": kind = toks.Count > 1 && toks[1].K == 'v' ? "set" : "option"; break;
                case "SELECT": kind = toks.Count > 2 && toks[1].K == 'v' && IsOp(toks[2], "=") ? "selectset" : "sql"; break;
                case "RETURN": kind = "return"; break;
                case "EXEC": kind = "exec"; toks.RemoveAt(0); break;
                default:
                    // A procedure named as the batch's first word runs it: "CreateJob 1,N'x',...".
                    kind = firstInBatch && k.K != 'o' && !Starts.Contains(k.T) ? "exec" : "sql";
                    break;
            }
            return new Stmt { Kind = kind, T = toks };
        }

        // ---- running ----

        public void RunBatch(string text, Dictionary<string, object> vars, bool inProc)
        {
            var stmts = ParseAll(Lex(text), text);
            var f = new Frame { Vars = vars ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), InProc = inProc };
            Run(stmts, f);
        }

        /// <summary>Runs a script whose batches are separated by GO lines.</summary>
        public void RunScript(string text)
        {
            var batch = new StringBuilder();
            foreach (var line in (text + "\nGO").Split('\n'))
            {
                if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
                {
                    if (batch.ToString().Trim().Length > 0) RunBatch(batch.ToString(), null, false);
                    batch.Clear();
                }
                else batch.Append(line).Append('\n');
            }
        }

        bool Run(List<Stmt> stmts, Frame f)
        {
            foreach (var s in stmts)
                if (Run(s, f)) return true;
            return false;
        }

        /// <summary>Runs one statement; true when it returned.</summary>
        bool Run(Stmt s, Frame f)
        {
            switch (s.Kind)
            {
                case "block": return Run(s.Body, f);
                case "if":
                    if (Cond(s.T, f)) return s.A != null && Run(s.A, f);
                    return s.B != null && Run(s.B, f);
                case "while":
                    while (Cond(s.T, f))
                        if (s.A != null && Run(s.A, f)) return true;
                    return false;
                case "declare":
                    foreach (var item in Split(s.T, 1, s.T.Count, ","))
                    {
                        if (item.Count == 0 || item[0].K != 'v') throw new SqlError(102, "Incorrect syntax near 'DECLARE'.", 15);
                        string key = VarKey(item[0].T);
                        int eq = item.FindIndex(o => IsOp(o, "="));
                        string type = string.Join(" ", item.Skip(1).Take((eq < 0 ? item.Count : eq) - 1).Select(o => o.T));
                        f.Types[key] = type;
                        f.Vars[key] = eq < 0 ? null : Coerce(Eval(item, eq + 1, item.Count, f), type);
                    }
                    return false;
                case "set":
                {
                    string key = VarKey(s.T[1].T);
                    if (!f.Vars.ContainsKey(key)) throw Undeclared(s.T[1].T);
                    if (!IsOp(At(s.T, 2), "=")) throw new SqlError(102, "Incorrect syntax near '" + At(s.T, 2) + "'.", 15);
                    f.Types.TryGetValue(key, out string type);
                    f.Vars[key] = Coerce(Eval(s.T, 3, s.T.Count, f), type);
                    return false;
                }
                // SQL Server does not run the statements under SET FMTONLY ON. Here every later
                // statement still runs, including INSERT, UPDATE and DELETE, and RunSql only drops
                // the rows before sending them.
                case "option":   // SqlClient's SchemaOnly / KeyInfo queries; other options change nothing here
                    if (Is(At(s.T, 1), "FMTONLY")) fmtOnly = Is(At(s.T, 2), "ON");
                    else if (Is(At(s.T, 1), "NO_BROWSETABLE")) browse = Is(At(s.T, 2), "ON");
                    return false;
                case "selectset": SelectSet(s.T, f); return false;
                case "return":
                    f.Return = s.T.Count > 1 ? ToLong(Eval(s.T, 1, s.T.Count, f) ?? 0L) : 0;
                    return true;
                case "exec": Exec(s.T, f); return false;
                case "createproc": CreateProc(s); return false;
                case "createdb": CreateDatabase(s.T[0].T); return false;
                default: RunSql(s.T, f); return false;
            }
        }

        bool Cond(List<Tok> cond, Frame f)
        {
            var t = new List<Tok> { new Tok { K = 'w', T = "CASE" }, new Tok { K = 'w', T = "WHEN" } };
            t.AddRange(cond);
            t.AddRange(Lex("THEN 1 ELSE 0 END"));
            return ToLong(Eval(t, 0, t.Count, f)) != 0;
        }

        object Eval(List<Tok> t, int from, int to, Frame f)
        {
            if (from >= to) return null;
            var binds = new Dictionary<string, object>();
            string sql = "SELECT " + Translate(t, from, to, f, binds, false);
            var rows = Query(sql, binds, out _);
            return rows.Count > 0 ? rows[0][0] : null;
        }

        void SelectSet(List<Tok> t, Frame f)
        {
            int end = 1, depth = 0;
            for (; end < t.Count; end++)
            {
                if (IsOp(t[end], "(")) depth++; else if (IsOp(t[end], ")")) depth--;
                else if (depth == 0 && (Is(t[end], "FROM") || Is(t[end], "WHERE") || Is(t[end], "ORDER"))) break;
            }
            var targets = new List<string>();
            var exprs = new List<string>();
            var binds = new Dictionary<string, object>();
            foreach (var item in Split(t, 1, end, ","))
            {
                if (item.Count < 3 || item[0].K != 'v' || !IsOp(item[1], "=")) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 15);
                string key = VarKey(item[0].T);
                if (!f.Vars.ContainsKey(key)) throw Undeclared(item[0].T);
                targets.Add(key);
                exprs.Add(Translate(item, 2, item.Count, f, binds, false));
            }
            string sql = "SELECT " + string.Join(", ", exprs) + " " + Translate(t, end, t.Count, f, binds, false);
            var rows = Query(sql, binds, out _);
            rowCount = rows.Count;
            if (rows.Count == 0) return;
            for (int i = 0; i < targets.Count; i++)
            {
                f.Types.TryGetValue(targets[i], out string type);
                f.Vars[targets[i]] = Coerce(rows[rows.Count - 1][i], type);
            }
        }

        void RunSql(List<Tok> t, Frame f)
        {
            var binds = new Dictionary<string, object>();
            string sql = Translate(t, 0, t.Count, f, binds, true);
            var rows = Query(sql, binds, out var cols, CastHints(t));
            byte done = f.InProc ? (byte)0xFF : (byte)0xFD;
            string first = t[0].T.ToUpperInvariant();
            if (cols.Count > 0)
            {
                if (fmtOnly) rows.Clear();
                w.ColMetaData(cols, browse);
                foreach (var r in rows) w.Row(cols, r);
                rowCount = rows.Count;
                w.Done(done, 0x11, 0xC1, rows.Count);
            }
            else
            {
                int cmd = first == "INSERT" ? 0xC3 : first == "DELETE" ? 0xC4 : first == "UPDATE" ? 0xC5 : 0;
                rowCount = cmd == 0 ? 0 : raw.sqlite3_changes(db);
                w.Done(done, cmd == 0 ? 0x01 : 0x11, cmd, rowCount);
            }
        }

        // ---- procedures ----

        class ProcParam { public string Key, Type; public bool Output; }

        static List<Tok> ProcName(List<Tok> t, ref int i)
        {
            var parts = new List<Tok>();
            while (i < t.Count && (t[i].K == 'w' || t[i].K == 'q'))
            {
                parts.Add(t[i++]);
                if (!IsOp(At(t, i), ".")) break;
                while (IsOp(At(t, i), ".")) i++;
            }
            return parts;
        }

        void CreateProc(Stmt s)
        {
            int i = 2;
            var name = ProcName(s.T, ref i);
            if (name.Count == 0) throw new SqlError(102, "Incorrect syntax near 'PROCEDURE'.", 15);
            // Only the last part of a dotted name is stored, so dbo.P and P are the same
            // procedure. A second CREATE PROCEDURE with that name replaces the stored text, where
            // SQL Server refuses a name that already exists.
            Query("INSERT OR REPLACE INTO __procedures (name, text) VALUES (@n, @t)",
                new Dictionary<string, object> { ["@n"] = name.Last().T, ["@t"] = s.Src }, out _);
        }

        (List<ProcParam>, List<Stmt>) LoadProc(string name)
        {
            var rows = Query("SELECT text FROM __procedures WHERE name = @n", new Dictionary<string, object> { ["@n"] = name }, out _);
            if (rows.Count == 0) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            string src = (string)rows[0][0];
            var t = Lex(src);
            int i = 2;
            ProcName(t, ref i);
            int asAt = i, depth = 0;
            for (; asAt < t.Count; asAt++)
            {
                if (IsOp(t[asAt], "(")) depth++; else if (IsOp(t[asAt], ")")) depth--;
                else if (depth == 0 && Is(t[asAt], "AS")) break;
            }
            var ps = new List<ProcParam>();
            foreach (var item in Split(t, i, asAt, ","))
            {
                if (item.Count == 0) continue;
                var p = new ProcParam { Key = VarKey(item[0].T) };
                int end = item.Count;
                // A default given in the parameter list (@p int = 0) is not split off; it stays in
                // the joined type text. CallProc then raises 201 for a parameter with no argument,
                // where SQL Server would use the default.
                if (Is(item[end - 1], "OUTPUT")) { p.Output = true; end--; }
                p.Type = string.Join(" ", item.Skip(1).Take(end - 1).Select(o => o.T));
                ps.Add(p);
            }
            var bodyToks = t.GetRange(asAt + 1, t.Count - asAt - 1);
            return (ps, ParseAll(bodyToks, src));
        }

        /// <summary>Runs a stored procedure; OUTPUT arguments are written back into callerVars.</summary>
        public int CallProc(string name, List<Arg> args, Dictionary<string, object> callerVars)
        {
            var (ps, body) = LoadProc(name);
            var f = new Frame { Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), InProc = true };
            var positional = args.Where(a => a.Name == null).ToList();
            foreach (var a in args)
                if (a.Name != null && !ps.Any(p => p.Key == a.Name))
                    throw new SqlError(8145, "@" + a.Name + " is not a parameter for procedure " + name + ".");
            if (positional.Count > ps.Count) throw new SqlError(8144, "Procedure or function " + name + " has too many arguments specified.");
            for (int j = 0; j < ps.Count; j++)
            {
                var p = ps[j];
                var a = j < positional.Count ? positional[j] : args.FirstOrDefault(o => o.Name == p.Key);
                if (a == null) throw new SqlError(201, "Procedure or function '" + name + "' expects parameter '@" + p.Key + "', which was not supplied.");
                f.Types[p.Key] = p.Type;
                f.Vars[p.Key] = Coerce(a.Value, p.Type);
            }
            Run(body, f);
            for (int j = 0; j < ps.Count; j++)
            {
                var a = j < positional.Count ? positional[j] : args.FirstOrDefault(o => o.Name == ps[j].Key);
                // An argument marked OUTPUT is written back only when it is a single variable and
                // the parameter is also declared OUTPUT; otherwise it is left as it was. SQL
                // Server raises an error when OUTPUT is passed for a parameter not declared
                // OUTPUT.
                if (a?.OutVar != null && ps[j].Output) callerVars[a.OutVar] = f.Vars[ps[j].Key];
            }
            return (int)(f.Return ?? 0);
        }

        void Exec(List<Tok> t, Frame f)
        {
            int i = 0;
            string retVar = null;
            if (At(t, 0)?.K == 'v' && IsOp(At(t, 1), "=")) { retVar = VarKey(t[0].T); i = 2; }
            var name = ProcName(t, ref i);
            if (name.Count == 0) throw new SqlError(102, "Incorrect syntax near 'EXEC'.", 15);
            var args = new List<Arg>();
            foreach (var item in Split(t, i, t.Count, ","))
            {
                if (item.Count == 0) continue;
                var a = new Arg();
                int from = 0, end = item.Count;
                if (item[0].K == 'v' && IsOp(At(item, 1), "=")) { a.Name = VarKey(item[0].T); from = 2; }
                bool output = Is(item[end - 1], "OUTPUT");
                if (output) end--;
                if (output && end - from == 1 && item[from].K == 'v') a.OutVar = VarKey(item[from].T);
                a.Value = Eval(item, from, end, f);
                args.Add(a);
            }
            if (Is(name.Last(), "xp_cmdshell") && args.Count == 1) { XpCmdShell(ToText(args[0].Value)); return; }
            int ret = CallProc(name.Last().T, args, f.Vars);
            if (retVar != null) f.Vars[retVar] = (long)ret;
        }

        // ---- transactions ----

        public void Begin()
        {
            // SQLite's BEGIN IMMEDIATE takes the write lock of the whole database file at once.
            // While one session holds a transaction, every other session's write waits on it (see
            // the busy timeout), where SQL Server locks rows and pages.
            if (TranCount == 0) Query("BEGIN IMMEDIATE", null, out _);
            TranCount++;
        }

        public void Commit()
        {
            if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--TranCount == 0) Query("COMMIT", null, out _);
        }

        public void Rollback()
        {
            if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            TranCount = 0;
            if (raw.sqlite3_get_autocommit(db) == 0) Query("ROLLBACK", null, out _);
        }

        // ---- SQLite ----

        /// <summary>Runs one SQLite statement; rows come back as SQLite values (long, double,
        /// string, byte[], null), cols typed from the declared column types.</summary>
        List<object[]> Query(string sql, Dictionary<string, object> binds, out List<Col> cols, List<Col> hints = null)
        {
            cols = new List<Col>();
            var rows = new List<object[]>();
            int rc = raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt st);
            if (rc != raw.SQLITE_OK) throw Fail(sql);
            try
            {
                for (int j = 1; j <= raw.sqlite3_bind_parameter_count(st); j++)
                {
                    string pn = raw.sqlite3_bind_parameter_name(st, j).utf8_to_string();
                    object v = binds != null && binds.TryGetValue(pn, out var bv) ? ToSqlite(bv) : null;
                    switch (v)
                    {
                        case null: raw.sqlite3_bind_null(st, j); break;
                        case long l: raw.sqlite3_bind_int64(st, j, l); break;
                        case double d: raw.sqlite3_bind_double(st, j, d); break;
                        case byte[] b: raw.sqlite3_bind_blob(st, j, b); break;
                        default: raw.sqlite3_bind_text(st, j, (string)v); break;
                    }
                }
                int n = raw.sqlite3_column_count(st);
                while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
                {
                    var row = new object[n];
                    for (int c = 0; c < n; c++)
                        switch (raw.sqlite3_column_type(st, c))
                        {
                            case raw.SQLITE_INTEGER: row[c] = raw.sqlite3_column_int64(st, c); break;
                            case raw.SQLITE_FLOAT: row[c] = raw.sqlite3_column_double(st, c); break;
                            case raw.SQLITE_TEXT: row[c] = raw.sqlite3_column_text(st, c).utf8_to_string(); break;
                            case raw.SQLITE_BLOB: row[c] = raw.sqlite3_column_blob(st, c).ToArray(); break;
                        }
                    rows.Add(row);
                }
                if (rc != raw.SQLITE_DONE) throw Fail(sql);
                for (int c = 0; c < n; c++)
                {
                    string name = raw.sqlite3_column_name(st, c).utf8_to_string() ?? "";
                    string decl = raw.sqlite3_column_decltype(st, c).utf8_to_string();
                    Col col = decl != null ? Col.FromDecl(decl) : hints != null && c < hints.Count && hints[c] != null ? hints[c] : Col.FromValue(rows.Select(r => r[c]).FirstOrDefault(v => v != null));
                    // An nvarchar column whose values are longer than its declared length in bytes
                    // (two per character) is sent as nvarchar(max). SQLite does not enforce
                    // declared lengths, so such values can be stored, where SQL Server would
                    // refuse them on insert.
                    if (col.Type == 0xE7 && col.Len != 0xFFFF && rows.Any(r => r[c] != null && ToText(r[c]).Length * 2 > col.Len)) col.Len = 0xFFFF;
                    col.Name = name.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '#') ? name : "";
                    col.Table = browse ? raw.sqlite3_column_table_name(st, c).utf8_to_string() : null;
                    if (col.Table != null)
                    {
                        // a table column: its declared nullability, primary key and identity (AUTOINCREMENT, read-only)
                        col.Base = raw.sqlite3_column_origin_name(st, c).utf8_to_string();
                        raw.sqlite3_table_column_metadata(db, raw.sqlite3_column_database_name(st, c).utf8_to_string(), col.Table, col.Base,
                            out _, out _, out int notNull, out int pk, out int autoInc);
                        col.Key = pk != 0;
                        col.Flags = (notNull != 0 ? 0 : 0x01) | (autoInc != 0 ? 0x10 : 0x08);
                    }
                    cols.Add(col);
                }
            }
            finally { raw.sqlite3_finalize(st); }
            // SQLite can end a transaction on its own, for example when a statement's error rolls
            // it back. Resetting the count here keeps a later COMMIT from being sent to SQLite
            // with no transaction open.
            if (TranCount > 0 && raw.sqlite3_get_autocommit(db) != 0) TranCount = 0;
            return rows;
        }

        SqlError Fail(string sql)
        {
            int code = raw.sqlite3_extended_errcode(db) & 0xFF;
            string msg = raw.sqlite3_errmsg(db).utf8_to_string();
            if (TranCount > 0 && raw.sqlite3_get_autocommit(db) != 0) TranCount = 0;
            // SQLite's error text is turned into the nearest SQL Server error number by its
            // prefix: a unique violation gives 2627, NOT NULL 515, FOREIGN KEY 547, a missing
            // table 208, a missing column 207, and a syntax error 102. Everything else becomes
            // 50000, and the message keeps SQLite's wording plus the translated SQL, not SQL
            // Server's text.
            int number = code == raw.SQLITE_BUSY || code == raw.SQLITE_LOCKED ? 1205
                : msg.StartsWith("UNIQUE") ? 2627 : msg.StartsWith("NOT NULL") ? 515 : msg.StartsWith("FOREIGN KEY") ? 547
                : msg.StartsWith("no such table") ? 208 : msg.StartsWith("no such column") ? 207
                : code == raw.SQLITE_ERROR && msg.Contains("syntax error") ? 102 : 50000;
            return new SqlError(number, msg + " (in: " + sql + ")");
        }

        /// <summary>The types that CONVERT(type, x) gives the items of a SELECT list (SQLite
        /// keeps no type for an expression).</summary>
        static List<Col> CastHints(List<Tok> t)
        {
            if (!Is(t[0], "SELECT")) return null;
            int i = 1, end, depth = 0;
            if (Is(At(t, i), "DISTINCT") || Is(At(t, i), "ALL")) i++;
            if (Is(At(t, i), "TOP")) i += IsOp(At(t, i + 1), "(") ? Match(t, i + 1, t.Count) - i + 1 : 2;
            for (end = i; end < t.Count; end++)
            {
                if (IsOp(t[end], "(")) depth++; else if (IsOp(t[end], ")")) depth--;
                else if (depth == 0 && (Is(t[end], "FROM") || Is(t[end], "WHERE") || Is(t[end], "UNION") || Is(t[end], "ORDER") || Is(t[end], "GROUP"))) break;
            }
            var hints = new List<Col>();
            foreach (var item in Split(t, i, end, ","))
            {
                Col hint = null;
                if (item.Count > 1 && Is(item[0], "CONVERT") && IsOp(item[1], "("))
                {
                    int close = Match(item, 1, item.Count);
                    if (close == item.Count - 1 || close == item.Count - 2 || Is(At(item, close + 1), "AS"))
                        hint = Col.FromDecl(string.Join("", Split(item, 2, close, ",")[0].Select(o => o.T)));
                }
                hints.Add(hint);
            }
            return hints;
        }

        static SqlError Undeclared(string name) => new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);

        // ---- values ----

        public static object ToSqlite(object v)
        {
            switch (v)
            {
                case null: case DBNull _: return null;
                case bool b: return b ? 1L : 0L;
                case long _: case double _: case string _: case byte[] _: return v;
                case int _: case short _: case byte _: case sbyte _: case ushort _: case uint _: return Convert.ToInt64(v);
                case float _: case decimal _: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case DateTime _: case Guid _: return ToText(v);
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        public static string ToText(object v)
        {
            switch (v)
            {
                case string s: return s;
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case DateTime t: return t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case Guid g: return g.ToString().ToUpperInvariant();
                case bool b: return b ? "1" : "0";
                case byte[] b: return Encoding.UTF8.GetString(b);
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        public static long ToLong(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return (long)d;
                case bool b: return b ? 1 : 0;
                case string s:
                    if (s.Trim().Length == 0) return 0;
                    if (s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)) return 1;
                    if (s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase)) return 0;
                    if (long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long r)) return r;
                    if (decimal.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal m)) return (long)m;
                    throw new SqlError(245, "Conversion failed when converting the nvarchar value '" + s + "' to data type int.");
                default: return Convert.ToInt64(ToSqlite(v) is string s2 ? ToLong(s2) : ToSqlite(v), CultureInfo.InvariantCulture);
            }
        }

        public static double ToDouble(object v) =>
            v is string s ? double.Parse(s.Trim(), CultureInfo.InvariantCulture) : Convert.ToDouble(ToSqlite(v), CultureInfo.InvariantCulture);

        public static byte[] ToBytes(object v) => v is byte[] b ? b : Encoding.UTF8.GetBytes(ToText(v));

        public static Guid ToGuid(object v) => v is Guid g ? g : v is byte[] b && b.Length == 16 ? new Guid(b) : Guid.Parse(ToText(v));

        public static DateTime ToDate(object v)
        {
            switch (v)
            {
                case DateTime t: return t;
                case long l: return new DateTime(1900, 1, 1).AddDays(l);
                case double d: return new DateTime(1900, 1, 1).AddDays(d);
                case string s when s.Trim().Length == 0: return new DateTime(1900, 1, 1);
                default:
                    if (DateTime.TryParse(ToText(v), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var r)) return r;
                    throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            }
        }

        /// <summary>A value as a variable of the declared type keeps it.</summary>
        static object Coerce(object v, string decl)
        {
            if (v == null || string.IsNullOrEmpty(decl)) return v;
            var c = Col.FromDecl(decl);
            switch (c.Type)
            {
                case 0x26: case 0x68: return ToLong(v);
                case 0x6D: return ToDouble(v);
                // A variable whose declared type maps to 0x6F keeps its value as text in the
                // "yyyy-MM-dd HH:mm:ss.fff" form of ToText, where SQL Server keeps a datetime.
                // Comparisons on it in SQLite are therefore comparisons of text.
                case 0x6F: return ToText(ToDate(v));
                case 0xE7: return ToText(v);
                default: return v;
            }
        }

        /// <summary>Splits t[from..to) at the separator at depth 0.</summary>
        static List<List<Tok>> Split(List<Tok> t, int from, int to, string sep)
        {
            var r = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (IsOp(t[i], "(")) depth++; else if (IsOp(t[i], ")")) depth--;
                if (depth == 0 && IsOp(t[i], sep)) { r.Add(cur); cur = new List<Tok>(); continue; }
                cur.Add(t[i]);
            }
            if (cur.Count > 0 || r.Count > 0) r.Add(cur);
            return r;
        }
    }
}
