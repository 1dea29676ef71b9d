using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.IO;
using Beldevo.Brabetra.Backup.Template;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.JobSvc.TicketSvc;
using Beldevo.Collections;

namespace Beldevo.Brabetra.JobSvc.TicketSvc
{
    /// <summary>
    /// How a page holds a job while it works on it. The files name the levels in several forms;
    /// the forms that mean the same are one value.
    /// </summary>
    public enum LockLevel
    {
        /// <summary>No lock: the page only reads what the server keeps.</summary>
        None = 0,
        ResNone = None,
        Release = None,

        /// <summary>Shared: other readers may hold the job at the same time.</summary>
        Read = 1,
        READ = Read,
        ReadOnly = Read,
        P_READ = Read,

        /// <summary>Exclusive: the page changes the job's ticket, files or resources.</summary>
        Write = 2,
        WRITE = Write,
        WriteLock = Write,
        READ_WRITE = Write,
        P_WRITE = Write,
        ResWrite = Write,
        Modify = Write,
        Edit = Write,
        EDIT = Write,
        Editive = Write,
        ExWrite = Write,
        EXCLUSIVE = Write,
        Process = Write,
        MAM = Write,
    }

    /// <summary>
    /// Resource types of the ticket (the numbers of Beldevo.Brabetra.Stock.ResTypeID).
    /// </summary>
    public enum ResType
    {
        /// <summary>Any resource type.</summary>
        General = 0,
        /// <summary>A page inside a multi-page PDF file (ResTypeID.PagePDFInFile).</summary>
        AdditionalPage = 3,
        /// <summary>A surface laid out by imposition (ResTypeID.LayoutSurface).</summary>
        Surface = 8,
    }

    /// <summary>
    /// A command that runs on a job's ticket (Ticket.ProcessService), under the job's lock.
    /// </summary>
    public abstract class TicketService
    {
        internal abstract object Process(JobService job);
    }

    public enum RenameOp
    {
        /// <summary>Does the page resource exist in the job?</summary>
        CHECK_EXIST,
        /// <summary>Renames a page resource.</summary>
        PAGE,
    }

    /// <summary>Checks or renames a page resource of the node; answers true or false.</summary>
    public class ResRename : TicketService
    {
        private readonly RenameOp _op;
        private readonly int _nodeID;
        private readonly string _resID;
        private readonly string _newName;

        private ResRename(RenameOp op, int nodeID, string resID, string newName)
        {
            _op = op;
            _nodeID = nodeID;
            _resID = resID;
            _newName = newName;
        }

        public static ResRename CreateCheckExistsCmd(RenameOp op, int nodeID, string resID)
        {
            return new ResRename(op, nodeID, resID, null);
        }

        public static ResRename CreateRenameCmd(RenameOp op, int nodeID, string resID, string newName)
        {
            return new ResRename(op, nodeID, resID, newName);
        }

        internal override object Process(JobService job)
        {
            string sql = _op == RenameOp.CHECK_EXIST
                ? "SELECT COUNT(*) FROM Resources WHERE ID = @ResID AND JobID = @JobID"
                : "UPDATE Resources SET Name = @Name WHERE ID = @ResID AND JobID = @JobID";
            using (var conn = new SqlConnection(Beldevo.Brabetra.Common.DBConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@ResID", int.Parse(_resID));
                cmd.Parameters.AddWithValue("@JobID", job.JobID);
                if (_op != RenameOp.CHECK_EXIST)
                    cmd.Parameters.AddWithValue("@Name", _newName);
                conn.Open();
                object n = _op == RenameOp.CHECK_EXIST ? cmd.ExecuteScalar() : cmd.ExecuteNonQuery();
                return Convert.ToInt32(n) > 0;
            }
        }
    }

    /// <summary>
    /// JTP types the pages name.
    /// </summary>
    public enum JTPType
    {
        /// <summary>The normalizer, which opens the job's files (type 100).</summary>
        JTPOpen = 100,
        /// <summary>The printer JTP (type 160).</summary>
        JOB_TYPE_PJTP = 160,
    }
}

namespace Beldevo.Brabetra.JobSvc
{
    /// <summary>
    /// What deleting a job answers: the results of the DelJobInfo procedure (0, or 1 for a job
    /// that does not exist) and of the checks before it, as WrapperJob.DelJob numbers them.
    /// </summary>
    public enum DeleteJobEnum
    {
        DELETE_JOB_SUCC = 0,
        DELETE_JOB_NONE_EXIST = 1,
        /// <summary>The job still has processes that have not finished.</summary>
        DELETE_JOB_UNFINISHED = 2,
        /// <summary>The job is not idle (Jobs.brdStatus).</summary>
        DELETE_JOB_STATUS_ERROR = 3,
    }

    /// <summary>Values of Jobs.brdStatus.</summary>
    public enum JobDBCID
    {
        /// <summary>Published and idle: the job may be deleted (JobStatus.Normal).</summary>
        JOB_PUBLISH_STATUS_PPZDONE = 0,
    }

    /// <summary>
    /// A job of the server as a page holds it: its folder, its lock and its ticket.
    /// </summary>
    public class JobService
    {
        private static readonly Dictionary<int, ReaderWriterLockSlim> _locks = new Dictionary<int, ReaderWriterLockSlim>();

        private readonly int _jobID;
        private readonly Ticket _ticket;
        private ReaderWriterLockSlim _held;
        private LockLevel _level;

        public JobService(int jobID)
        {
            _jobID = jobID;
            _ticket = new Ticket(this);
        }

        public int JobID
        {
            get { return _jobID; }
        }

        /// <summary>The job's folder, ending in a backslash.</summary>
        public string PathRoot
        {
            get { return ElecrocSvc.JobPath(_jobID); }
        }

        public Ticket Ticket
        {
            get { return _ticket; }
        }

        /// <summary>
        /// Takes the job's lock at the given level, waiting at most timeout milliseconds.
        /// </summary>
        public void AcquireService(LockLevel level, int timeout)
        {
            if (level == LockLevel.None)
                return;
            ReaderWriterLockSlim rw;
            lock (_locks)
            {
                if (!_locks.TryGetValue(_jobID, out rw))
                    _locks[_jobID] = rw = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            }
            bool got = level == LockLevel.Read ? rw.TryEnterReadLock(timeout) : rw.TryEnterWriteLock(timeout);
            if (!got)
                throw ExceptionBase.Instance(-1, "The job " + _jobID + " is in use");
            _held = rw;
            _level = level;
        }

        public void ReleaseService()
        {
            if (_held == null)
                return;
            if (_level == LockLevel.Read)
                _held.ExitReadLock();
            else
                _held.ExitWriteLock();
            _held = null;
        }
    }

    /// <summary>
    /// The job's ticket: its nodes and resources, as the server's database holds them.
    /// </summary>
    public class Ticket
    {
        private readonly JobService _job;

        public Ticket(JobService job)
        {
            _job = job;
        }

        /// <summary>The IDs of the job's nodes.</summary>
        public int[] NodeID()
        {
            var ids = new List<int>();
            using (var conn = new SqlConnection(Beldevo.Brabetra.Common.DBConnectionString))
            using (var cmd = new SqlCommand("SELECT ID FROM Nodes WHERE JobID = @JobID ORDER BY ID", conn))
            {
                cmd.Parameters.AddWithValue("@JobID", _job.JobID);
                conn.Open();
                using (IDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                        ids.Add(r.GetInt32(0));
                }
            }
            return ids.ToArray();
        }

        /// <summary>Deletes a resource of the job, with its links to nodes and other resources.</summary>
        public void DeleteResource(string resID)
        {
            Execute(new[]
            {
                "DELETE FROM NodeResIn WHERE ResID = @ResID",
                "DELETE FROM Depends WHERE Source = @ResID OR Destination = @ResID",
                "DELETE FROM Resources WHERE ID = @ResID AND JobID = @JobID",
            }, "@ResID", int.Parse(resID));
        }

        /// <summary>Deletes resources of a node: its input links to them, and those it made itself.</summary>
        public void DeleteResource(int[] resID, int nodeID)
        {
            foreach (int id in resID)
            {
                Execute(new[] { "DELETE FROM NodeResIn WHERE ResID = @ResID AND NodeID = @NodeID" }, "@ResID", id, "@NodeID", nodeID);
                if (Scalar("SELECT COUNT(*) FROM Resources WHERE ID = @ResID AND JobID = @JobID AND NodeID = @NodeID", "@ResID", id, "@NodeID", nodeID) > 0)
                    DeleteResource(id.ToString());
            }
        }

        /// <summary>Puts the node's output (the resources it made) in the given order.</summary>
        public void SetNodeOutput(int nodeID, int[] resIDs)
        {
            Renumber("UPDATE Resources SET Inx = @Inx WHERE ID = @ID AND NodeID = @NodeID AND JobID = @JobID", resIDs, nodeID);
        }

        /// <summary>Orders the node's input by the time its resources were last updated.</summary>
        public void SortNodeInputByTime(int nodeID, bool descent)
        {
            int[] ids = Ids("SELECT i.ID FROM NodeResIn i JOIN Resources r ON r.ID = i.ResID WHERE i.NodeID = @NodeID AND r.JobID = @JobID ORDER BY r.LastUpdate"
                + (descent ? " DESC" : "") + ", i.Inx", nodeID);
            Renumber("UPDATE NodeResIn SET Inx = @Inx WHERE ID = @ID AND NodeID = @NodeID", ids, nodeID);
        }

        /// <summary>Orders the node's output by the time its resources were last updated.</summary>
        public void SortNodeOutputByTime(int nodeID, bool descent)
        {
            int[] ids = Ids("SELECT ID FROM Resources WHERE NodeID = @NodeID AND JobID = @JobID ORDER BY LastUpdate"
                + (descent ? " DESC" : "") + ", Inx", nodeID);
            SetNodeOutput(nodeID, ids);
        }

        /// <summary>Removes a node from the job, with its links.</summary>
        public void RemoveNode(int nodeID)
        {
            Execute(new[]
            {
                "DELETE FROM NodeChain WHERE Parent = @NodeID OR Child = @NodeID",
                "DELETE FROM NodeResIn WHERE NodeID = @NodeID",
                "DELETE FROM Nodes WHERE ID = @NodeID AND JobID = @JobID",
            }, "@NodeID", nodeID);
        }

        /// <summary>True when the job has a surface of that name.</summary>
        public bool SurfaceExist(string name)
        {
            return Scalar("SELECT COUNT(*) FROM Resources WHERE JobID = @JobID AND Type = @Type AND Name = @Name",
                "@Type", (int)TicketSvc.ResType.Surface, "@Name", name) > 0;
        }

        /// <summary>Renames a surface of the job.</summary>
        public void RenameSurface(int nodeID, string resID, string newName)
        {
            Execute(new[] { "UPDATE Resources SET Name = @Name WHERE ID = @ResID AND JobID = @JobID AND Type = @Type" },
                "@ResID", int.Parse(resID), "@Name", newName, "@Type", (int)TicketSvc.ResType.Surface);
        }

        /// <summary>Adds a node of the JTP to the job; the workflow server makes it. Returns its ID.</summary>
        public int CreateNode(int jtpID)
        {
            return ClientExtension.Request<RetCreateJTPNode>(new CreateJTPNode { JobID = _job.JobID, JTPID = jtpID }).NodeID;
        }

        /// <summary>Adds a hot folder node (the JTP ID -1).</summary>
        public int CreateHotFolder()
        {
            return CreateNode(-1);
        }

        /// <summary>Adds a ganging node (the JTP ID -2).</summary>
        public int CreateGanging()
        {
            return CreateNode(-2);
        }

        /// <summary>Adds an output hot folder node (the JTP ID -4).</summary>
        public int CreateOutputHotFolder()
        {
            return CreateNode(-4);
        }

        /// <summary>Deletes the job's processing history: its processes, operations and run reports.</summary>
        public void ClearJobHistroy()
        {
            Execute(new[]
            {
                "DELETE FROM RunInfo WHERE JobID = @JobID",
                "DELETE FROM Oper WHERE JobID = @JobID",
                "DELETE FROM Process WHERE JobID = @JobID",
            });
        }

        /// <summary>Saves the job's ticket as the template jt\name of the server.</summary>
        public void SaveTicket(string name, string creator, string createTime)
        {
            Service<ITicketBackup>().Backup(_job.JobID, TemplatePath(name), creator, createTime);
        }

        /// <summary>Adds the nodes of a ticket template to the job, moved by the offsets.</summary>
        public void LoadTicket(string name, int xOffset, int yOffset)
        {
            Service<ITicketBackup>().Restore(_job.JobID, TemplatePath(name), xOffset, yOffset);
        }

        /// <summary>Adds the nodes of a proof ticket template (jt\ticket) for the proof JTP.</summary>
        public void LoadProofTicket(string ticket, int jtpID)
        {
            Service<CreateProof>().Restore(_job.JobID, TemplatePath(ticket), 0, 0, jtpID);
        }

        private static string TemplatePath(string name)
        {
            return Path.Combine(ElecrocSvc.Instance.ServerRoot + @"\jt", name);
        }

        /// <summary>A service of the workflow server's library, as its host registers it.</summary>
        private static T Service<T>() where T : class
        {
            T svc = ExtPoint.Services.Find<T>();
            if (svc == null)
                throw ExceptionBase.Instance(-1, "No " + typeof(T).Name + " service in this host");
            return svc;
        }

        /// <summary>Runs a command on the ticket (a TicketService) or a server task.</summary>
        public object ProcessService(object service)
        {
            TicketService cmd = service as TicketService;
            if (cmd != null)
                return cmd.Process(_job);
            return ElecrocSvc.Instance.ProcessService(service);
        }

        private void Execute(string[] sqls, params object[] parameters)
        {
            using (var conn = new SqlConnection(Beldevo.Brabetra.Common.DBConnectionString))
            {
                conn.Open();
                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    foreach (string sql in sqls)
                    {
                        using (SqlCommand cmd = Command(sql, conn, parameters))
                        {
                            cmd.Transaction = trans;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                }
            }
        }

        /// <summary>Gives the rows of the IDs the indexes 0, 1, 2... in their order.</summary>
        private void Renumber(string update, int[] ids, int nodeID)
        {
            using (var conn = new SqlConnection(Beldevo.Brabetra.Common.DBConnectionString))
            {
                conn.Open();
                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    for (int i = 0; i < ids.Length; i++)
                    {
                        using (SqlCommand cmd = Command(update, conn, new object[] { "@Inx", i, "@ID", ids[i], "@NodeID", nodeID }))
                        {
                            cmd.Transaction = trans;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                }
            }
        }

        private int[] Ids(string sql, int nodeID)
        {
            var ids = new List<int>();
            using (var conn = new SqlConnection(Beldevo.Brabetra.Common.DBConnectionString))
            using (SqlCommand cmd = Command(sql, conn, new object[] { "@NodeID", nodeID }))
            {
                conn.Open();
                using (IDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                        ids.Add(r.GetInt32(0));
                }
            }
            return ids.ToArray();
        }

        private int Scalar(string sql, params object[] parameters)
        {
            using (var conn = new SqlConnection(Beldevo.Brabetra.Common.DBConnectionString))
            using (SqlCommand cmd = Command(sql, conn, parameters))
            {
                conn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>A command with @JobID and the given name, value pairs as its parameters.</summary>
        private SqlCommand Command(string sql, SqlConnection conn, object[] parameters)
        {
            var cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@JobID", _job.JobID);
            for (int i = 0; i + 1 < parameters.Length; i += 2)
                cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
            return cmd;
        }
    }
}
