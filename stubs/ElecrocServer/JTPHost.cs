// Stand-in for the Elecroc workflow server (see Program.cs): the host of the JTPs. It loads the
// plug-in assemblies as the server does (their extensions through ExtPoint.Load, their JTP classes
// registered as JTPs rows under the class's GUID), takes the operations the base library submits
// (IOperService: a Process and an Oper row through WrapperOP, the node's ticket written to the
// job's folder), and runs each on its JTP through the workflow stand-in's IPlatformJTP, starting
// the JTP through WrapperJTP when it does not run yet. What a JTP reports goes back through
// WrapperOP (RunInfo, progress, the end of the operation), and the process is then closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Jdf;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Stock;
using Beldevo.Collections;
using Beldevo.PDF;
using Beldevo.Workflow.DigiPress.PlatformService;
using Beldevo.Workflow.Process;

namespace Beldevo.Brabetra.ElecrocServer
{
    static class JTPHost
    {
        /// <summary>The plug-in assemblies the server loads.</summary>
        static readonly string[] PlugIns = { "BeldevoBrabetraJTPSimpleJTPImpos", "BeldevoBrabetraJTPScreen", "BeldevoBrabetraProcess" };

        /// <summary>The JTP type each hosted JTP class is installed as.</summary>
        static readonly Dictionary<string, byte> Types = new Dictionary<string, byte>
        {
            { "ImposeJTP", JTPTypeID.NewImpose },
            { "ScreenJTP", JTPTypeID.Screen },
        };

        static readonly Dictionary<Guid, Type> classes = new Dictionary<Guid, Type>();
        static readonly Dictionary<int, IPlatformJTP> running = new Dictionary<int, IPlatformJTP>();

        public static void Register(IKeyedPackager<Type, object> services)
        {
            services.Register<IOperService>(new OperService());
            // The writers of the node tickets by JTP type: the JTPs read their input pages from in_Page.
            var writers = new KeyedPackager<int, JdfWrapper>();
            foreach (byte type in Types.Values)
                writers.Register(type, hub => new RunListJdf());
            services.Register<IKeyedPackager<int, JdfWrapper>>(writers);
            foreach (string name in PlugIns)
            {
                Assembly asm = Assembly.Load(name);
                ExtPoint.Load(asm);
                foreach (Type t in asm.GetTypes().Where(o => !o.IsAbstract && typeof(IPlatformJTP).IsAssignableFrom(o) && Types.ContainsKey(o.Name)))
                    Install(t);
            }
        }

        /// <summary>Registers the JTP class as a JTPs row (once), stopped; without the database it is registered on the next start.</summary>
        static void Install(Type t)
        {
            classes[t.GUID] = t;
            try
            {
                Install(t, Types[t.Name]);
            }
            catch (Exception e)
            {
                Console.WriteLine("JTP " + t.Name + " not registered: " + e.Message);
            }
        }

        static void Install(Type t, byte jtpType)
        {
            int jtpID;
            using (DBContext db = DBContext.Default())
                jtpID = db.Context.JTPs.Where(o => o.WorkCLSID == t.GUID).Select(o => o.JTPID).FirstOrDefault();
            var wrapper = new WrapperJTP();
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Params") + Path.DirectorySeparatorChar;
            if (jtpID == 0)
                wrapper.AddJTP(t.Name, jtpType, t.Assembly.GetName().Version.ToString(), Environment.MachineName, t.GUID, 128, t.Name + ".xml", dir, string.Empty, string.Empty, out jtpID);
            else
            {
                string name; byte type, status; string ver, machine, error, units; int balance, balanceID;
                wrapper.GetJTPInfoEx(jtpID, out name, out type, out ver, out machine, out status, out error, out units, out balance, out balanceID);
                wrapper.PostStopJTP(jtpID);
            }
        }

        /// <summary>The running JTP of the ID, started first when it does not run (0 ok, else WrapperJTP's code or -1).</summary>
        public static int Start(int jtpID, out IPlatformJTP jtp, out string error)
        {
            error = null;
            lock (running)
            {
                if (running.TryGetValue(jtpID, out jtp))
                    return 0;
                var wrapper = new WrapperJTP();
                string name, ver, machine, units; byte type, status; int balance, balanceID;
                if (wrapper.GetJTPInfoEx(jtpID, out name, out type, out ver, out machine, out status, out error, out units, out balance, out balanceID) != 0)
                    return 1;
                Guid cls;
                int rc = wrapper.PreStartJTP(jtpID, out machine, out cls);
                if (rc != 0)
                    return rc;
                Type t;
                try
                {
                    if (!classes.TryGetValue(cls, out t))
                        throw new InvalidOperationException("No JTP class " + cls + " in this host");
                    jtp = (IPlatformJTP)Activator.CreateInstance(t, true);
                    jtp.Initialize();
                    jtp.AddSlaveHost(machine);
                    jtp.ConnectPlatform(null, (uint)jtpID);
                    jtp.StartMonitor();
                }
                catch (Exception e)
                {
                    Console.WriteLine("JTP " + jtpID + ": " + e);
                    jtp = null;
                    error = e.GetType().Name + ": " + e.Message;
                    wrapper.PostStartJTP(jtpID, 1);
                    return -1;
                }
                wrapper.PostStartJTP(jtpID, 0);
                running[jtpID] = jtp;
                return 0;
            }
        }

        public static int Stop(int jtpID)
        {
            // WrapperJTP updates the JTP's cache entry: load it first.
            string name, ver, machine, error, units; byte type, status; int balance, balanceID;
            var wrapper = new WrapperJTP();
            if (wrapper.GetJTPInfoEx(jtpID, out name, out type, out ver, out machine, out status, out error, out units, out balance, out balanceID) != 0)
                return 1;
            IPlatformJTP jtp;
            lock (running)
            {
                if (running.TryGetValue(jtpID, out jtp))
                {
                    running.Remove(jtpID);
                    jtp.Stop();
                }
            }
            return wrapper.PostStopJTP(jtpID);
        }

        /// <summary>Runs the next waiting operation of the JTP, if there is one.</summary>
        public static void Dispatch(int jtpID)
        {
            int count, jobID, procID, operID;
            new WrapperOP().RequestOp(jtpID, out count, out jobID, out procID, out operID);
            if (procID == 0)
                return;
            var oper = new Operation(jobID, procID, operID, jtpID);
            IPlatformJTP jtp;
            string error;
            if (Start(jtpID, out jtp, out error) != 0)
            {
                oper.ReportOpInfo("JTP", error ?? "The JTP cannot start", (byte)MessageType.Error);
                oper.Complete(ItemStatus.StatusFailed);
                return;
            }
            try
            {
                jtp.Run(oper);
            }
            catch (Exception e)
            {
                oper.ReportOpInfo("JTP", e.Message, (byte)MessageType.Error);
                oper.Complete(ItemStatus.StatusFailed);
            }
        }

        /// <summary>The ticket of an operation in the job's folder.</summary>
        public static string TicketPath(int jobID, int procID, int operID)
        {
            return ExtPoint.Services.Find<ISystemPath>().JobPath(jobID) + string.Format("Proc{0}_Node{1}.jdf", procID, operID);
        }
    }

    /// <summary>The server's submission of work: one process, one operation of the ticket's JTP.</summary>
    class OperService : IOperService
    {
        /// <summary>The ticket's JDF has ID="JTP{jtp}_{node number}"; the operation's ID is the node's number.</summary>
        public int Submit(int jobID, XmlElement jdf, int Priority, string Comment)
        {
            string id = ((XmlElement)jdf.SelectSingleNode("JDF")).GetAttribute("ID");
            int jtpID = int.Parse(id.Substring(3, id.IndexOf('_') - 3));
            int operID = int.Parse(id.Substring(id.IndexOf('_') + 1));
            var op = new WrapperOP();
            int procID;
            int rc = op.SubmitProc(jobID, (byte)Priority, (byte)UserContext.UserID(), out procID);
            if (rc != 0)
                throw new WrapperDBError(rc);
            var doc = new XmlDocument();
            doc.AppendChild(doc.ImportNode(jdf, true));
            string path = JTPHost.TicketPath(jobID, procID, operID);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            doc.Save(path);
            rc = op.SubmitOp(jobID, procID, operID, jtpID);
            if (rc != 0)
                throw new WrapperDBError(rc);
            ThreadPool.QueueUserWorkItem(o => JTPHost.Dispatch(jtpID));
            return procID;
        }

        public int AbortProcess(int ProcID)
        {
            string operJTPs;
            return new WrapperOP().CancelOp(ProcID, out operJTPs) == 1 ? -1 : 0;
        }
    }

    /// <summary>An operation as the platform hands it to a JTP; its reports go to WrapperOP.</summary>
    class Operation : IOper2
    {
        readonly int jobID, procID, operID, jtpID;
        readonly string ticket;
        int completed;

        public Operation(int jobID, int procID, int operID, int jtpID)
        {
            this.jobID = jobID;
            this.procID = procID;
            this.operID = operID;
            this.jtpID = jtpID;
            ticket = JTPHost.TicketPath(jobID, procID, operID);
        }

        public void GetProcID(out uint id) { id = (uint)procID; }
        public void GetOperID(out uint id) { id = (uint)operID; }
        public void GetJobID(out uint id) { id = (uint)jobID; }
        public void GetJDFile(out string pathName) { pathName = ticket; }
        public void GetJobRes(out IJobRes jobRes) { jobRes = null; }

        public void GetJobName(out string jobName)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(ticket);
            jobName = doc.DocumentElement.GetAttribute("JobID");
        }

        static string Cut(string s, int n)
        {
            s = s ?? string.Empty;
            return s.Length > n ? s.Substring(0, n) : s;
        }

        public void ReportOpInfo(string title, string message, byte type)
        {
            new WrapperOP().ReportOpInfo(jobID, procID, jtpID, Cut(title, 16), type, Cut(message, 256));
        }

        public void ReportPrg(string progress)
        {
            new WrapperOP().ReportPrg(procID, operID, jtpID, Cut(progress, 64));
        }

        /// <summary>Ends the operation (a failure is the process's last) and closes its process.</summary>
        public void Complete(ItemStatus status)
        {
            if (Interlocked.Exchange(ref completed, 1) != 0)
                return;
            bool ok = status == ItemStatus.StatusSucceed;
            new WrapperOP().OpOver(procID, operID, jtpID, (int)(ok ? OTRCode.Success : OTRCode.LastFailed));
            DBTrans.Snapshot().AutoSubmit(db =>
            {
                DB.Process proc = db.ProcessFromID(procID);
                proc.FinishTag = (byte)ProcessState.Closed;
                proc.EndTime = DateTime.Now;
            });
            ThreadPool.QueueUserWorkItem(o => JTPHost.Dispatch(jtpID));
        }
    }

    /// <summary>
    /// The ticket writer of the JTPs that read their pages from the run list in_Page: each page
    /// resource committed, or the pages of a PDF file committed (made as its page resources).
    /// </summary>
    class RunListJdf : JdfWrapper
    {
        public override void PrepareCommit(XmlElement root, IEnumerable<IResource> res)
        {
            XmlDocument doc = root.OwnerDocument;
            XmlElement pool = (XmlElement)root.SelectSingleNode("ResourcePool") ?? (XmlElement)root.PrependChild(doc.CreateElement("ResourcePool"));
            foreach (XmlNode old in pool.SelectNodes("RunList[@ID='in_Page']"))
                pool.RemoveChild(old);
            XmlElement list = doc.CreateElement("RunList");
            list.SetAttribute("ID", "in_Page");
            list.SetAttribute("Class", "Parameter");
            pool.AppendChild(list);
            foreach (PageFile page in Pages(res))
            {
                XmlElement e = doc.CreateElement("LayoutElement");
                e.SetAttribute("FZ_PageNo", page.PageNo.ToString());
                e.SetAttribute("ResID", page.ID.ToString());
                e.AppendChild(doc.CreateElement("FileSpec")).Attributes.Append(doc.CreateAttribute("FileName")).Value = page.PathName;
                list.AppendChild(doc.CreateElement("Run")).AppendChild(doc.CreateElement("RunSeparation")).AppendChild(e);
            }
            XmlElement jdf = (XmlElement)root.SelectSingleNode("JDF");
            XmlElement links = (XmlElement)jdf.SelectSingleNode("ResourceLinkPool") ?? (XmlElement)jdf.AppendChild(doc.CreateElement("ResourceLinkPool"));
            if (links.SelectSingleNode("RunListLink[@rRef='in_Page']") == null)
            {
                XmlElement link = (XmlElement)links.AppendChild(doc.CreateElement("RunListLink"));
                link.SetAttribute("rRef", "in_Page");
                link.SetAttribute("Usage", "input");
            }
        }

        static IEnumerable<PageFile> Pages(IEnumerable<IResource> res)
        {
            var pages = new List<PageFile>();
            using (DBContext db = DBContext.Default())
            {
                foreach (IResource r in res)
                {
                    if (r is PageFile)
                    {
                        pages.Add((PageFile)r);
                        continue;
                    }
                    string path = r.DBRow.Name;
                    if (path == null || !path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                        continue;
                    var info = new PageInfoClass(new DoPageInfoClass());
                    info.OpenPDF(path);
                    try
                    {
                        for (int no = 1; no <= info.GetPageCount(); no++)
                        {
                            PageFile page = PageFileExtension.WritePDFPage(db, (byte)ResTypeID.PagePDFInFile, path, no, info);
                            page.DBRow.JobID = r.DBRow.JobID;
                            page.DBRow.NodeID = r.DBRow.NodeID;
                            page.DBRow.Inx = no - 1;
                            page.AddDependOn(r);
                            pages.Add(page);
                        }
                    }
                    finally
                    {
                        info.ClosePDF();
                    }
                }
                db.SubmitChanges();
            }
            return pages;
        }

        public override XmlElement CreateMinimal() { throw new NotSupportedException(); }
        public override void WriteJdf(string param, XmlElement root) { throw new NotSupportedException(); }
        public override string ReadJdf(XmlElement root) { throw new NotSupportedException(); }
        public override void ResolveExtLink(XmlElement root, string JobPath) { throw new NotSupportedException(); }
    }
}
