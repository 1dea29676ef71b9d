// Stand-in for the Elecroc workflow server (see Program.cs): removing a job (an asynchronous
// operation the verify page polls), the node backups of archive2 and their restore (the base
// library's restore actions, written by BackupManager), the issue zips of feedback (with
// clientZipStatus.xml), and the files the pages name: INX and GDI-print registration, file facts,
// hot-folder moves, previews, page colours, separations and their merging.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using Beldevo.Brabetra.Backup;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Stock;
using Beldevo.Collections;
using Job = Beldevo.Brabetra.DB.Job;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        readonly ConcurrentDictionary<Guid, IAsyncOP> _asyncOps = new ConcurrentDictionary<Guid, IAsyncOP>();

        /// <summary>Removes the job (WrapperJob.DelJob) and, when that succeeds (0), its folder; PollAsyncOP tells the result.</summary>
        RetAsyncOP Answer(DestroyJob r)
        {
            var op = new AsyncOPDef();
            var id = Guid.NewGuid();
            _asyncOps[id] = op;
            op.Start(o =>
            {
                int ret = new WrapperJob().DelJob(r.JobID);
                string dir = ElecrocSvc.JobPath(r.JobID);
                if (ret == 0 && Directory.Exists(dir))
                    Directory.Delete(dir, true);
                o.SetProgress(100);
                return ret;
            });
            return new RetAsyncOP { ID = id };
        }

        RetAsyncOP Answer(PollAsyncOP r)
        {
            IAsyncOP op;
            if (!_asyncOps.TryGetValue(r.ID, out op))
                throw new ExceptionBase(-1, "No operation " + r.ID);
            bool done = op.IsComplete;
            return new RetAsyncOP { ID = r.ID, Progress = done ? 100 : (int)op.Progress, Result = done && op.Result != null ? op.Result.ToString() : null };
        }

        /// <summary>Writes the job's nodes and their links as NodeResource.xml in saveDir; FileName is its name.</summary>
        BackupRet Answer(BackupingJob r)
        {
            const string name = "NodeResource.xml";
            var acts = new List<IRestoreAction>();
            using (var db = DBContext.Default())
            {
                var nodes = db.NodesFromJob(r.JobID).ToList();
                var ids = nodes.Select(o => o.ID).ToList();
                acts.Add(new RestoreNodeAction
                {
                    List = nodes.Select(o => new NodeBK { ID = o.ID, NodeID = o.NodeID, JobID = o.JobID, Alias = o.Alias, JtpID = o.JtpID, NodeType = o.NodeType, BBox = o.BBox, Status = o.Status, Tag = o.Tag }).ToList(),
                });
                acts.Add(new RestoreNodeChainAction
                {
                    List = db.Context.NodeChains.Where(o => ids.Contains(o.Child)).ToList().Select(o => new NodeChainBK { Parent = o.Parent, Child = o.Child }).ToList(),
                });
            }
            var ctx = new KeyedPackager<Type, object>();
            ctx.Register<BackupJobs>(new BackupJobs { JobID = new HashSet<int> { r.JobID } });
            ctx.Register<RestoreActList>(new RestoreActList { Actions = acts });
            new BackupManager().Backup(ctx, Path.Combine(r.saveDir, name));
            return new BackupRet { Sucessed = true, FileName = name.ToCharArray() };
        }

        /// <summary>Deletes a node backup file of the job's folder.</summary>
        BackupRet Answer(NodeResInfo r)
        {
            string file = r.ResFilePath;
            if (!File.Exists(file))
                return new BackupRet { Sucessed = false, FileName = new char[0] };
            File.Delete(file);
            return new BackupRet { Sucessed = true, FileName = Path.GetFileName(file).ToCharArray() };
        }

        /// <summary>
        /// Restores a node backup into the job: the backed-up job (or OldJObID) maps to JobID, and
        /// NodeJTPMap (node, JTP) pairs give the nodes their JTPs.
        /// </summary>
        RestoreRet Answer(RestoringJob r)
        {
            string file = r.ResFilePath;
            var manager = new BackupManager();
            var ctx = RestoreContext(r.NodeJTPMap);
            Dictionary<int, int> jobs = ctx.RestoreJobMap();
            foreach (int old in manager.Jobs(file).Concat(new[] { r.OldJObID }).Where(o => o != 0))
                jobs[old] = r.JobID;
            return new RestoreRet { Successed = manager.TryRestore(ctx, file) };
        }

        /// <summary>Makes the nodes and links of a 4.x job from its Skeleton.xml (Node: NodeID, Parent, Alias, JtpRef JtpID and JtpType); each node gets the box a new node gets.</summary>
        RestoreRet Answer(Restore46Job r)
        {
            var doc = XDocument.Load(r.SkeletonFile);
            var nodes = new List<NodeBK>();
            var chains = new List<NodeChainBK>();
            foreach (XElement node in doc.Descendants("Node"))
            {
                XElement jtp = node.Element("JtpRef");
                if (jtp == null)
                    continue;
                int id = (int)node.Attribute("NodeID");
                nodes.Add(new NodeBK { ID = id, NodeID = id, JobID = r.JobID, Alias = (string)node.Attribute("Alias"), JtpID = (int?)jtp.Attribute("JtpID"), NodeType = (int?)jtp.Attribute("JtpType") ?? 0, BBox = "0 0 0 0" });
                int parent;
                if (int.TryParse((string)node.Attribute("Parent"), out parent) && parent > 0)
                    chains.Add(new NodeChainBK { Parent = parent, Child = id });
            }
            var ctx = RestoreContext(r.NodeJTPMap);
            ctx.RestoreJobMap()[r.JobID] = r.JobID;
            var node46 = new RestoreNodeAction { List = nodes };
            var chain46 = new RestoreNodeChainAction { List = chains.Where(o => nodes.Any(n => n.ID == o.Parent)).ToList() };
            return new RestoreRet { Successed = node46.Restore(ctx) && chain46.Restore(ctx) };
        }

        static KeyedPackager<Type, object> RestoreContext(List<int[]> nodeJTP)
        {
            var ctx = new KeyedPackager<Type, object>();
            ctx.Register<MapRowID<Job>>(new MapRowID<Job>());
            ctx.Register<MapRowID<Node>>(new MapRowID<Node>());
            if (nodeJTP != null && nodeJTP.Count > 0)
                ctx.Register<NodeJTPMap>(new NodeJTPMap { Map = nodeJTP.ToDictionary(o => o[0], o => o[1]) });
            return ctx;
        }

        /// <summary>
        /// The restore cache is SERVER\Restore, one folder per job: the job's folder goes, or the
        /// whole cache when no job is named (JobID 0).
        /// </summary>
        void Answer(DelRestoreRes r)
        {
            string cache = ElecrocSvc.Instance.ServerRoot + @"\Restore";
            string dir = r.JobID > 0 ? cache + @"\" + r.JobID.ToString("X8") : cache;
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// Packs the process's rows (Process and Oper, as Process.xml) and its job's folder into
        /// PathName (the archive stand-in), and records the outcome in the jobs' clientZipStatus.xml.
        /// </summary>
        RetZipRequest Answer(ZipRequest r)
        {
            ZipStatus(r.ProcID, false, false);
            bool ok = false;
            string issue = ElecrocSvc.Instance.JobRoot + @"\Issues\" + r.ProcID;
            try
            {
                var dirs = new List<string> { issue };
                Directory.CreateDirectory(issue);
                using (var db = DBContext.Default())
                {
                    DB.Process proc = db.ProcessFromID(r.ProcID);
                    if (proc == null)
                        throw new ExceptionBase(-1, "No process " + r.ProcID);
                    new XElement("Process", Row(proc),
                        db.Context.Opers.Where(o => o.ProcessID == r.ProcID).ToList().Select(Row))
                        .Save(issue + @"\Process.xml");
                    string job = ElecrocSvc.JobPath(proc.JobID);
                    if (Directory.Exists(job))
                        dirs.Add(job);
                }
                new global::Archive.CPackClass().PackJobs(dirs.ToArray(), r.PathName, null);
                ok = true;
            }
            finally
            {
                if (Directory.Exists(issue))
                    Directory.Delete(issue, true);
                ZipStatus(r.ProcID, ok, true);
            }
            return new RetZipRequest { ZipOk = ok };
        }

        /// <summary>The process's entry in clientZipStatus.xml (attributes id, result, complete, in that order).</summary>
        static void ZipStatus(int procID, bool result, bool complete)
        {
            string path = ElecrocSvc.Instance.JobRoot + @"\clientZipStatus.xml";
            lock (typeof(ElecrocClientService))
            {
                XDocument doc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("Clients"));
                doc.Root.Elements().Where(o => (string)o.Attribute("id") == procID.ToString()).Remove();
                doc.Root.Add(new XElement("Client", new XAttribute("id", procID), new XAttribute("result", result), new XAttribute("complete", complete)));
                doc.Save(path);
            }
        }

        /// <summary>An entity's columns as the attributes of an element named after it.</summary>
        static XElement Row(object entity)
        {
            return new XElement(entity.GetType().Name, entity.GetType().GetProperties()
                .Where(p => p.IsDefined(typeof(ColumnAttribute), false) && p.GetValue(entity, null) != null && !(p.GetValue(entity, null) is XElement))
                .Select(p => new XAttribute(p.Name, p.GetValue(entity, null))));
        }

        /// <summary>Registers path\name as an INX resource (type 7) of the job, made by the node; answers 0.</summary>
        RetInt Answer(AddInxFile r)
        {
            string file = (r.path ?? "").TrimEnd('\\', '/') + "\\" + r.name;
            if (!File.Exists(file))
                throw new ExceptionBase(-1, "No INX file " + file);
            using (var db = DBContext.Default())
            {
                Resource row = db.LoadOrCreate((byte)ResTypeID.INX, file, r.jobID, r.nodeID, 0, 0).DBRow;
                row.LastUpdate = row.LastUpdate ?? DateTime.Now;
                db.SubmitChanges();
            }
            return new RetInt { Value = 0 };
        }

        /// <summary>Registers a PDF to print as a PDF file resource of the job, its print parameter in Tag; answers its ID.</summary>
        RetAddGDIFile Answer(AddGDIFile r)
        {
            if (!File.Exists(r.FileName))
                throw new ExceptionBase(-1, "No file " + r.FileName);
            using (var db = DBContext.Default())
            {
                Resource row = db.LoadOrCreate((byte)ResTypeID.FilePDF, r.FileName, r.jobID, 0, 0, 0).DBRow;
                row.LastUpdate = row.LastUpdate ?? DateTime.Now;
                row.Tag = new XElement("GDIPrint", new XAttribute("Parameter", r.parameter ?? ""));
                db.SubmitChanges();
                return new RetAddGDIFile { ID = row.ID };
            }
        }

        /// <summary>No office program (WPS) is on this machine to print the file to PostScript: -2.</summary>
        RetInt Answer(Office2PSInfo r)
        {
            return new RetInt { Value = -2 };
        }

        /// <summary>The size and time of each file that is there, in the order asked.</summary>
        RetListFileItems Answer(ListFileItems r)
        {
            return new RetListFileItems
            {
                FileInfos = (r.PathName ?? new string[0]).Select(p => new FileInfo(p)).Where(f => f.Exists)
                    .Select(f => new FileItemInfo { FileName = f.Name, Size = f.Length, DateModified = f.LastWriteTime }).ToArray(),
            };
        }

        /// <summary>
        /// Moves the hot-folder files, named by resource ID or by path, into the folder strNewPath;
        /// a resource of the file takes its new path name. Answers how many were moved.
        /// </summary>
        RetHFFileMove Answer(HFFileMoveRequest r)
        {
            int moved = 0;
            string dest = (r.strNewPath ?? "").TrimEnd('\\', '/');
            Directory.CreateDirectory(dest);
            using (var db = DBContext.Default())
            {
                foreach (string s in r.strID ?? new string[0])
                {
                    int id;
                    Resource res = int.TryParse(s.Trim(), out id) ? db.ResourceFromID(id) : db.ResourceFromName(s.Trim());
                    string from = res != null ? res.Name : s.Trim();
                    if (!File.Exists(from))
                        continue;
                    string to = dest + "\\" + FileName(from);
                    File.Move(from, to);
                    if (res != null)
                    {
                        res.Name = to;
                        res.LastUpdate = DateTime.Now;
                    }
                    moved++;
                }
                db.SubmitChanges();
            }
            return new RetHFFileMove { Value = moved };
        }

        /// <summary>
        /// The page's preview (72 dpi) and thumbnail (18 dpi) beside the PDF, "a.pdf" page 2 giving
        /// a_p0002_Prv.jpg and a_p0002_Tmb.jpg, through the preview renderer stand-in.
        /// </summary>
        GeneratePreviewResponse Answer(GeneratePreviewRequest r)
        {
            string pdf = r.PdfFileName ?? "";
            string dir = pdf.Substring(0, pdf.Length - FileName(pdf).Length);
            string head = Path.GetFileNameWithoutExtension(FileName(pdf)) + string.Format("_p{0:D4}", r.PageNumber);
            string tmp = Local(dir) + head + ".tmp";
            Directory.CreateDirectory(tmp);
            try
            {
                var pages = Enumerable.Range(1, r.PageNumber).Select(i => i == r.PageNumber ? "page.jpg" : "skip" + i + ".jpg").ToList();
                var gen = new Elecroc.AdobeGenPreview.GenPreview();
                if (r.PageNumber < 1 || !gen.ConvertPdf2Image(pdf, tmp, pages, 1))
                    return new GeneratePreviewResponse { IsSucceed = false, PreviewFileName = "", ThumbnailFileName = "" };
                using (var page = System.Drawing.Image.FromFile(tmp + "/page.jpg"))
                {
                    page.Save(Local(dir) + head + "_Prv.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                    using (var thumb = new System.Drawing.Bitmap(page, Math.Max(1, page.Width / 4), Math.Max(1, page.Height / 4)))
                        thumb.Save(Local(dir) + head + "_Tmb.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                return new GeneratePreviewResponse { IsSucceed = true, PreviewFileName = dir + head + "_Prv.jpg", ThumbnailFileName = dir + head + "_Tmb.jpg" };
            }
            finally
            {
                Directory.Delete(tmp, true);
            }
        }

        /// <summary>The colours of a PDF page: its separation when the page is one, else the process colours and its spot colours (BeldevoBrabetraJTPSimpleJTPImpos's colorant order).</summary>
        RetStrList Answer(GetPageColors r)
        {
            var pdf = new Beldevo.PDF.DoPageInfoClass();
            pdf.Open(r.PathName);
            try
            {
                int sep = 0;
                pdf.IsSepPDF(r.PageNo, ref sep);
                if (sep != 0)
                    return new RetStrList { Value = new[] { pdf.GetSepName(r.PageNo) } };
                var info = new PageInfoClass(pdf);
                info.SetCurPage(r.PageNo);
                return new RetStrList { Value = info.GetPageColorantOrder().Split('|') };
            }
            finally
            {
                pdf.Close();
            }
        }

        /// <summary>The page's PDF file, the range of its pages (1 to the count) and the separations its pages are, in page order.</summary>
        RetSepInfo Answer(GetSepInfo r)
        {
            string path;
            using (var db = DBContext.Default())
            {
                Resource res = db.ResourceFromID(r.PageResID);
                if (res == null)
                    throw new EResourceMissing(r.PageResID);
                path = PathOf(res);
            }
            var pdf = new Beldevo.PDF.DoPageInfoClass();
            pdf.Open(path);
            try
            {
                int pages = pdf.GetTotalPages();
                var colors = new List<string>();
                for (int i = 1; i <= pages; i++)
                {
                    string name = pdf.GetSepName(i);
                    if (name.Length > 0 && !colors.Contains(name))
                        colors.Add(name);
                }
                return new RetSepInfo { Info = new SepInfoResult { PdlFile = path, Min = 1, Max = pages, Colors = colors.ToArray() } };
            }
            finally
            {
                pdf.Close();
            }
        }

        /// <summary>
        /// Merges the separations of a separated PDF page by page: pages Head to Tail of the PDL file
        /// hold Group separations of each page, Step pages apart; a page's separations that SepList
        /// names ('|' between the names, as GetSepInfo gives them; all when empty) go into one PDF,
        /// DstFile with PlaceHolder (or its end) standing for the page's number.
        /// </summary>
        void Answer(MergeSepPDF r)
        {
            string src = r.PdlFile;
            string[] keep = (r.SepList ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var info = new Beldevo.PDF.DoPageInfoClass();
            info.Open(src);
            var reader = new iTextSharp.text.pdf.PdfReader(src);
            try
            {
                for (int k = 0; k < (r.Tail - r.Head + 1) / r.Group; k++)
                {
                    string number = (k + 1).ToString();
                    string dst = !string.IsNullOrEmpty(r.PlaceHolder) && r.DstFile.Contains(r.PlaceHolder)
                        ? r.DstFile.Replace(r.PlaceHolder, number) : r.DstFile + number;
                    if (Path.GetExtension(dst) == "")
                        dst += ".pdf";
                    var doc = new iTextSharp.text.Document();
                    var copy = new iTextSharp.text.pdf.PdfCopy(doc, new FileStream(dst, FileMode.Create));
                    doc.Open();
                    for (int j = 0; j < r.Group; j++)
                    {
                        int page = r.Head + k % r.Step + k / r.Step * r.Step * r.Group + j * r.Step;
                        if (keep.Length == 0 || keep.Contains(info.GetSepName(page)))
                            copy.AddPage(copy.GetImportedPage(reader, page));
                    }
                    doc.Close();
                }
            }
            finally
            {
                reader.Close();
                info.Close();
            }
        }

        /// <summary>
        /// A Windows path of the web service as GDI+ (images) opens or writes it: MONO_IOMAP=all
        /// (scripts/start-web.sh) maps backslashes in the managed file, path and XML calls, which
        /// take the paths as they are, but not in the native image library.
        /// </summary>
        static string Local(string path)
        {
            return (path ?? "").Replace('\\', '/');
        }
    }

    /// <summary>
    /// The backup manager of this host: a backup file is the restore actions (the base library's
    /// [BackupContract] classes) with the backed-up jobs, as DataContract XML; restoring runs the
    /// actions in order, within the restore context.
    /// </summary>
    class BackupManager
    {
        [DataContract(Namespace = "")]
        class BackupFile
        {
            [DataMember] public int[] Jobs;
            [DataMember] public List<IRestoreAction> Actions;
        }

        static DataContractSerializer Serializer()
        {
            var known = typeof(IRestoreAction).Assembly.GetTypes().Where(t => t.IsDefined(typeof(BackupContractAttribute), false)).ToList();
            return new DataContractSerializer(typeof(BackupFile), known);
        }

        public void Backup(IKeyedFactory<Type, object> ctx, string pathName)
        {
            var file = new BackupFile { Jobs = ctx.BackupJobs().ToArray(), Actions = ctx.Find<RestoreActList>().Actions };
            using (var w = XmlWriter.Create(pathName, new XmlWriterSettings { Indent = true }))
                Serializer().WriteObject(w, file);
        }

        /// <summary>Runs every action; false when one of them did not restore.</summary>
        public bool TryRestore(IKeyedFactory<Type, object> ctx, string pathName)
        {
            bool all = true;
            foreach (IRestoreAction act in Read(pathName).Actions)
                all &= act.Restore(ctx);
            return all;
        }

        /// <summary>The jobs a backup file was made of.</summary>
        public int[] Jobs(string pathName)
        {
            return Read(pathName).Jobs ?? new int[0];
        }

        static BackupFile Read(string pathName)
        {
            using (var r = XmlReader.Create(pathName))
                return (BackupFile)Serializer().ReadObject(r);
        }
    }
}
