/*
 * Loads the server's processes from SQL Server or from a DataContract XML backup file, and caches
 * a map from each job to the user who created it. LoadAll and Load build a SELECT on the Process
 * table and pass it to Read. Read fetches the matching rows, then on the same connection reads
 * Oper, Account and Nodes to fill in each process's JTP, status, node and operator name. Filters
 * on JTP and status run in memory after Read, because those values come from Oper, not from
 * Process. Backup writes a LoadAll result to a file that Restore reads back, and refreshMap
 * replaces the static job-to-user cache that every caller shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Beldevo.Brabetra.DBSvc
{
    /// <summary>
    /// A process of the server (a row of Process), with the JTP and state of its first operation
    /// (Oper) and the node of that JTP in the job.
    /// </summary>
    [DataContract]
    public class Process
    {
        /// <summary>
        /// Key of the Process row; Read uses it to join the first Oper row and to look up the
        /// FromWhich user.
        /// </summary>
        [DataMember] public int ProcID;
        /// <summary>
        /// ID of the Nodes row whose JobID and JtpID match this process; stays 0 when there is no
        /// Oper row or no such node.
        /// </summary>
        [DataMember] public int NodeID;
        /// <summary>
        /// Like Status, this comes from the process's Oper row with the lowest OperID and stays 0
        /// when the process has none.
        /// </summary>
        [DataMember] public int JTPID;
        [DataMember] public int JobID;
        /// <summary>The schema keeps no submit mode: always 0.</summary>
        [DataMember] public int SubmitMode;
        /// <summary>Ticks; 0 when there is none.</summary>
        [DataMember] public long SubmitTime;
        /// <summary>
        /// Ticks of EndTime, or 0 when the column is NULL, as with SubmitTime.
        /// </summary>
        [DataMember] public long EndTime;
        [DataMember] public int Priority;
        [DataMember] public int Status;
        /// <summary>
        /// Canceled, Error and Finished hold CancelTag, ErrorTag and FinishTag as read, converted
        /// to int.
        /// </summary>
        [DataMember] public int Canceled;
        [DataMember] public int Error;
        [DataMember] public int Finished;
        /// <summary>The name of the user who submitted it (Process.FromWhich).</summary>
        [DataMember] public string Operator = "";
    }

    /// <summary>
    /// A list of the server's processes, loaded from the database or from a backup file.
    /// </summary>
    public class ProcessList
    {
        /// <summary>
        /// Ends with a space so LoadAll and Load can append a WHERE clause straight after FROM
        /// Process.
        /// </summary>
        private const string Query =
            "SELECT Process.ProcessID, Process.JobID, Process.SubmitTime, Process.EndTime, Process.Priority, " +
            "Process.CancelTag, Process.ErrorTag, Process.FinishTag, Process.FromWhich FROM Process ";

        /// <summary>
        /// Static, so one table serves every caller; null until Get_JobID_UserID_Map first fills
        /// it.
        /// </summary>
        private static Hashtable _jobUsers;
        private readonly Process[] _list;

        private ProcessList(Process[] list)
        {
            _list = list;
        }

        public Process[] Select()
        {
            return _list;
        }

        /// <summary>
        /// The processes of the catalog Elecroc (or ElecrocBak when type is "bak") that match the
        /// filters; -1 (or an empty time) leaves a filter out. submitMode is not kept by the schema.
        /// </summary>
        public static ProcessList LoadAll(int jtpID, int jobID, int status, int submitMode, string type, string startTime, string endTime)
        {
            // Only JobID and the submit-time range go to SQL, as parameters; jtpID and status are
            // stored in Oper, so they are filtered after Read, and submitMode is not used.
            var where = new List<string>();
            var cmd = new SqlCommand();
            if (jobID != -1)
            {
                where.Add("Process.JobID = @JobID");
                cmd.Parameters.AddWithValue("@JobID", jobID);
            }
            DateTime t;
            // An empty or unparsable string fails TryParse and drops that bound; both bounds are
            // inclusive.
            if (DateTime.TryParse(startTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out t))
            {
                where.Add("Process.SubmitTime >= @Start");
                cmd.Parameters.AddWithValue("@Start", t);
            }
            if (DateTime.TryParse(endTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out t))
            {
                where.Add("Process.SubmitTime <= @End");
                cmd.Parameters.AddWithValue("@End", t);
            }
            // Example: jobID 5 with empty times gives "... FROM Process WHERE Process.JobID =
            // @JobID"; with no filters the query has no WHERE at all.
            cmd.CommandText = Query + (where.Count > 0 ? "WHERE " + string.Join(" AND ", where) : "");
            string connection = Common.DBConnectionString;
            // For "bak" only the catalog changes; the server and credentials stay those of
            // Common.DBConnectionString.
            if (type == "bak")
                connection = new SqlConnectionStringBuilder(connection) { InitialCatalog = "ElecrocBak" }.ConnectionString;
            Process[] list = Read(connection, cmd);
            // A process without an Oper row has JTPID and Status 0, so it passes these filters
            // only when they are -1 or 0.
            return new ProcessList(list.Where(p => (jtpID == -1 || p.JTPID == jtpID) && (status == -1 || p.Status == status)).ToArray());
        }

        /// <summary>The processes that the given WHERE clause (on Process) selects.</summary>
        public static ProcessList Load(string where)
        {
            // The where text is appended as is after Query, so it must carry its own WHERE
            // keyword; an empty string loads every process.
            return new ProcessList(Read(Common.DBConnectionString, new SqlCommand(Query + where)));
        }

        /// <summary>Saves the processes that match the filters into the file.</summary>
        public static bool Backup(int jtpID, int jobID, int status, int submitMode, string file)
        {
            // Uses the main catalog and no time bounds; errors from the database or the file are
            // not caught, so true means the write finished.
            Process[] list = LoadAll(jtpID, jobID, status, submitMode, "", "", "").Select();
            // File.Create overwrites an existing file; the XML holds a Process[] that Restore
            // reads back with the same serializer.
            using (var fs = File.Create(file))
                new DataContractSerializer(typeof(Process[])).WriteObject(fs, list);
            return true;
        }

        /// <summary>The processes saved in a backup file.</summary>
        public static ProcessList Restore(string file)
        {
            using (var fs = File.OpenRead(file))
                return new ProcessList((Process[])new DataContractSerializer(typeof(Process[])).ReadObject(fs));
        }

        /// <summary>Job ID to the ID of the user who created it.</summary>
        public static Hashtable Get_JobID_UserID_Map()
        {
            // Reads the static field once into a local, so the null check and the return see the
            // same table even if refreshMap swaps it meanwhile.
            Hashtable map = _jobUsers;
            if (map == null)
                _jobUsers = map = LoadJobUsers();
            return map;
        }

        /// <summary>Reloads the map of jobs to users (after a job is created).</summary>
        public static void refreshMap()
        {
            _jobUsers = LoadJobUsers();
        }

        /// <summary>
        /// Keys and values are boxed ints; if Jobs repeated a JobID, the later row would win.
        /// </summary>
        private static Hashtable LoadJobUsers()
        {
            var map = new Hashtable();
            using (var conn = new SqlConnection(Common.DBConnectionString))
            using (var cmd = new SqlCommand("SELECT JobID, UserID FROM Jobs", conn))
            {
                conn.Open();
                using (IDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                        map[Convert.ToInt32(r[0])] = Convert.ToInt32(r[1]);
                }
            }
            return map;
        }

        /// <summary>
        /// Sets cmd's connection here, reads its rows, then loads Oper, Account and Nodes whole and
        /// joins them in memory.
        /// </summary>
        private static Process[] Read(string connection, SqlCommand cmd)
        {
            var list = new List<Process>();
            var users = new Dictionary<int, string>();
            var opers = new Dictionary<int, int[]>();
            var nodes = new Dictionary<string, int>();
            var fromWhich = new Dictionary<int, int>();
            using (var conn = new SqlConnection(connection))
            {
                conn.Open();
                cmd.Connection = conn;
                using (IDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        list.Add(new Process
                        {
                            ProcID = Convert.ToInt32(r["ProcessID"]),
                            JobID = Convert.ToInt32(r["JobID"]),
                            SubmitTime = r["SubmitTime"] is DBNull ? 0 : Convert.ToDateTime(r["SubmitTime"]).Ticks,
                            EndTime = r["EndTime"] is DBNull ? 0 : Convert.ToDateTime(r["EndTime"]).Ticks,
                            Priority = Convert.ToInt32(r["Priority"]),
                            Canceled = Convert.ToInt32(r["CancelTag"]),
                            Error = Convert.ToInt32(r["ErrorTag"]),
                            Finished = Convert.ToInt32(r["FinishTag"]),
                        });
                        // FromWhich is kept aside by ProcID for the user lookup after all reads;
                        // every ProcID gets an entry, so the indexer in the join cannot miss.
                        fromWhich[list[list.Count - 1].ProcID] = Convert.ToInt32(r["FromWhich"]);
                    }
                }
                // The three queries run one after another on the open connection, each reader
                // disposed before the next starts; the SQL text tells which table a row comes
                // from.
                foreach (string sql in new[] { "SELECT ProcessID, JTPID, Status FROM Oper ORDER BY ProcessID, OperID", "SELECT UserID, UserName FROM Account", "SELECT JobID, JtpID, ID FROM Nodes WHERE JtpID IS NOT NULL" })
                {
                    using (var q = new SqlCommand(sql, conn))
                    using (IDataReader r = q.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Trailing spaces are cut from UserName; Nodes are keyed as
                            // "JobID:JtpID", e.g. "7:162", the same form the join builds from the
                            // process.
                            if (sql.Contains("Oper"))
                            {
                                // Oper is ordered by ProcessID then OperID, so keeping only the
                                // first row per process gives the JTPID and Status of its lowest
                                // OperID.
                                if (!opers.ContainsKey(Convert.ToInt32(r[0])))
                                    opers[Convert.ToInt32(r[0])] = new[] { Convert.ToInt32(r[1]), Convert.ToInt32(r[2]) };
                            }
                            else if (sql.Contains("Account"))
                                users[Convert.ToInt32(r[0])] = Convert.ToString(r[1]).TrimEnd();
                            else
                                nodes[r[0] + ":" + r[1]] = Convert.ToInt32(r[2]);
                        }
                    }
                }
            }
            foreach (Process p in list)
            {
                int[] oper;
                int node;
                string name;
                // The node is looked up only when an Oper row gave a JTPID; otherwise JTPID,
                // Status and NodeID keep 0.
                if (opers.TryGetValue(p.ProcID, out oper))
                {
                    p.JTPID = oper[0];
                    p.Status = oper[1];
                    if (nodes.TryGetValue(p.JobID + ":" + p.JTPID, out node))
                        p.NodeID = node;
                }
                // A FromWhich with no Account row yields an empty Operator.
                p.Operator = users.TryGetValue(fromWhich[p.ProcID], out name) ? name : "";
            }
            return list.ToArray();
        }
    }
}
