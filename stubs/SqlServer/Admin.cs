// Stand-in for Microsoft SQL Server: the server's administration as the product sends it. More
// than one database (each a SQLite file, the others attached to a session under their names when
// a three-part name <db>..<table> asks for them), CREATE DATABASE, master..sysdatabases,
// <db>..sysobjects, and xp_cmdshell running bcp's copies of a table out to or in from a file of
// this machine in character format (-c: a tab between fields, a new line after each row).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brabetra.SqlServer
{
    partial class Engine
    {
        readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The SQLite schema of a database: main for the session's own, else the
        /// database's file attached under its name.</summary>
        string Schema(string database)
        {
            string file = server.PathOf(database)
                ?? throw new SqlError(911, "Database '" + database + "' does not exist. Make sure that the name is entered correctly.");
            if (file == path) return "main";
            string name = Path.GetFileNameWithoutExtension(file);
            if (attached.Add(name))
                Query("ATTACH DATABASE @f AS \"" + name + "\"", new Dictionary<string, object> { ["@f"] = file }, out _);
            return name;
        }

        void CreateDatabase(string name)
        {
            if (server.PathOf(name) != null) throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
            if (!name.All(c => char.IsLetterOrDigit(c) || c == '_')) throw new SqlError(102, "Incorrect syntax near '" + name + "'.", 15);
            Query("ATTACH DATABASE @f AS \"" + name + "\"", new Dictionary<string, object> { ["@f"] = Path.Combine(server.Dir, name + ".db") }, out _);
            Query("PRAGMA \"" + name + "\".journal_mode=WAL", null, out _);
            attached.Add(name);
        }

        /// <summary>A three-part name as SQLite names it: a table, or the system tables
        /// master..sysdatabases (name, dbid) and &lt;db&gt;..sysobjects (id, name).</summary>
        string DbObject(string database, string name)
        {
            if (database.Equals("master", StringComparison.OrdinalIgnoreCase) && name.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase))
                return "(" + string.Join(" UNION ALL ", server.Databases().Select((n, j) => "SELECT '" + n + "' COLLATE NOCASE AS name, " + (j + 1) + " AS dbid")) + ")";
            string schema = "\"" + Schema(database) + "\"";
            if (name.Equals("sysobjects", StringComparison.OrdinalIgnoreCase))
                return "(SELECT rowid AS id, name COLLATE NOCASE AS name FROM " + schema + ".sqlite_master WHERE type = 'table')";
            return schema + ".\"" + name + "\"";
        }

        /// <summary>xp_cmdshell: only "bcp &lt;db&gt;..&lt;table&gt; out|in &lt;file&gt; -c -T". Its
        /// output lines come back as the column output.</summary>
        void XpCmdShell(string command)
        {
            var a = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] table = a.Length > 1 ? a[1].Split("..") : null;
            if (a.Length < 5 || a[0] != "bcp" || table.Length != 2 || (a[2] != "out" && a[2] != "in") || !a.Skip(4).Contains("-c"))
                throw new SqlError(50000, "xp_cmdshell: '" + command + "' cannot be run here; only bcp <db>..<table> out|in <file> -c.");
            string name = DbObject(table[0], table[1]);
            string file = a[3].Replace('\\', '/');
            long n = 0;
            try
            {
                if (a[2] == "out")
                {
                    // NULL is an empty field, an empty string one NUL character.
                    var rows = Query("SELECT * FROM " + name, null, out _);
                    File.WriteAllText(file, string.Concat(rows.Select(row => string.Join("\t", row.Select(v =>
                        v == null ? "" : v is byte[] b ? Convert.ToHexString(b) : v as string == "" ? "\0" : ToText(v))) + "\n")));
                    n = rows.Count;
                }
                else
                {
                    // Without -E an identity column takes new values, not those of the file.
                    var cols = Query("SELECT name, type, pk FROM pragma_table_info(@t, @s)",
                        new Dictionary<string, object> { ["@t"] = table[1], ["@s"] = Schema(table[0]) }, out _);
                    bool identity(object[] c) => ToLong(c[2]) == 1 && ToText(c[1]).Equals("integer", StringComparison.OrdinalIgnoreCase);
                    string insert = "INSERT INTO " + name + " VALUES (" + string.Join(", ", cols.Select((c, j) => identity(c) ? "NULL" : "@v" + j)) + ")";
                    foreach (var line in File.ReadAllText(file).Split('\n'))
                    {
                        if (line.Length == 0) continue;
                        var fields = line.Split('\t');
                        if (fields.Length != cols.Count) throw new SqlError(50000, "bcp: row " + (n + 1) + " of " + file + " has " + fields.Length + " fields, " + table[1] + " has " + cols.Count + " columns.");
                        var binds = new Dictionary<string, object>();
                        for (int j = 0; j < fields.Length; j++) binds["@v" + j] = fields[j] == "" ? null : fields[j] == "\0" ? "" : fields[j];
                        Query(insert, binds, out _);
                        n++;
                    }
                }
            }
            catch (IOException e) { throw new SqlError(50000, "bcp: " + e.Message); }
            catch (UnauthorizedAccessException e) { throw new SqlError(50000, "bcp: " + e.Message); }
            var output = new List<Col> { Col.NVarChar(510).Named("output") };
            w.ColMetaData(output);
            w.Row(output, new object[] { n + " rows copied." });
            w.Row(output, new object[] { null });
            w.Done(0xFF, 0x11, 0xC1, 2);
        }
    }
}
