// Stand-in for Microsoft SQL Server: the program. Listens on 127.0.0.1 (port 1433 unless --port
// says otherwise) and serves the database --database ("Elecroc" by default; --alias gives it
// another name it answers to) kept in one SQLite file (--db), and each database that CREATE
// DATABASE makes, as the file <name>.db beside it. With --load script.sql it first runs that
// T-SQL script (batches split at GO lines) when the file does not exist yet.
//   dotnet SqlServer.dll --db run/server/Elecroc.db --load BeldevoBrabetra/db/Elecroc.sql
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Brabetra.SqlServer
{
    class Server
    {
        public string Name = Environment.MachineName, Database = "Elecroc", DbPath = "Elecroc.db";
        public readonly System.Collections.Generic.List<string> Aliases = new System.Collections.Generic.List<string>();

        public string Dir => Path.GetDirectoryName(DbPath);

        /// <summary>The names of the databases: the main one, then one for each other file *.db.</summary>
        public string[] Databases() =>
            new[] { Database }.Concat(Directory.GetFiles(Dir, "*.db").Where(p => p != DbPath).Select(Path.GetFileNameWithoutExtension)).ToArray();

        /// <summary>The file of a database (the main one for an empty name); null when there is none.</summary>
        public string PathOf(string db)
        {
            if (db.Length == 0 || Aliases.Exists(o => string.Equals(db, o, StringComparison.OrdinalIgnoreCase))) return DbPath;
            string name = Databases().FirstOrDefault(n => string.Equals(db, n, StringComparison.OrdinalIgnoreCase));
            return name == null ? null : name == Database ? DbPath : Path.Combine(Dir, name + ".db");
        }

        static int Main(string[] args)
        {
            var server = new Server();
            int port = 1433;
            string load = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--db": server.DbPath = Path.GetFullPath(args[i + 1]); break;
                    case "--database": server.Database = args[i + 1]; break;
                    case "--alias": server.Aliases.Add(args[i + 1]); break;
                    case "--load": load = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            if (load != null && !File.Exists(server.DbPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(server.DbPath));
                try
                {
                    using (var e = new Engine(server, server.DbPath, new TdsWriter())) e.RunScript(File.ReadAllText(load));
                }
                catch (SqlError e)
                {
                    Console.Error.WriteLine("loading " + load + ": " + e.Message);
                    File.Delete(server.DbPath);
                    return 1;
                }
                Console.WriteLine("loaded " + load + " into " + server.DbPath);
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1," + port + " (database " + server.Database + " in " + server.DbPath + ")");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() =>
                {
                    using (client)
                        try { new TdsSession(client, server).Run(); }
                        catch (Exception ex) { Console.Error.WriteLine("session ended: " + ex); }
                }) { IsBackground = true }.Start();
            }
        }
    }
}
