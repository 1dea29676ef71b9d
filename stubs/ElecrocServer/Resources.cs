// Stand-in for the Elecroc workflow server (see Program.cs): a job's resources and a node's input
// and output, from the base library's data classes. A node input's prefix and reference, and what
// a page carries that has no column (its type, numbering, creep, the pages that replaced it), are
// in the job's ResFacts.xml (JobFacts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Stock;
using SurfaceInfo = Beldevo.Brabetra.Stock.SurfaceInfo;
using Beldevo.Collections;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        /// <summary>A job's resources of one type (0: of every type), in the order they were made.</summary>
        RetResInfo Answer(GetResInfo r)
        {
            using (DBContext db = DBContext.Default())
            {
                IQueryable<Resource> res = r.ResType == 0 ? db.ResourcesFromJob(r.JobID) : db.JobResourcesFromType(r.JobID, (short)r.ResType);
                // IgnoreOldImpo leaves out the surfaces of the old imposition JTP's nodes.
                return new RetResInfo
                {
                    Info = res.OrderBy(o => o.ID).ToList()
                        .Where(o => !r.IgnoreOldImpo || o.Node == null || o.Node.NodeType != JTPTypeID.Impose)
                        .Select(o => ResView.Info(o, null)).ToArray()
                };
            }
        }

        RetResInfo Answer(GetNodeInput r)
        {
            using (DBContext db = DBContext.Default())
            {
                INode node = ResView.NodeOf(db, r.NodeID);
                Dictionary<int, XElement> inputs = JobFacts.Inputs(JobFacts.Read(node.JobID), node.ID);
                List<Resource> res = db.NodeInOrdered(node.ID).Select(o => o.Resource).ToList();
                return new RetResInfo { Info = ResView.Sorted(res, r.SortType, r.Descent).Select(o => ResView.Info(o, ResView.Find(inputs, o.ID))).ToArray() };
            }
        }

        RetResInfo Answer(GetNodeOutput r)
        {
            using (DBContext db = DBContext.Default())
            {
                List<Resource> res = db.NodeOutOrdered(ResView.NodeOf(db, r.NodeID).ID).ToList();
                return new RetResInfo { Info = ResView.Sorted(res, r.SortType, r.Descent).Select(o => ResView.Info(o, null)).ToArray() };
            }
        }

        void Answer(SetNodeInput r)
        {
            ResView.SetInput(r.NodeID, r.Input, r.Prefix, null);
        }

        void Answer(NewImposeSetNodeInput r)
        {
            ResView.SetInput(r.NodeID, r.Input, r.Prefix, r.RefIDs);
        }

        /// <summary>Drops resources from the node's input; answers 0.</summary>
        RetInt Answer(RemoveNodeInput r)
        {
            int[] ids = r.ResID ?? new int[0];
            int jobID;
            using (DBContext db = DBContext.Default())
            {
                INode node = ResView.NodeOf(db, r.NodeID);
                foreach (int id in ids)
                    db.DeleteNodeResIn(node.ID, id);
                db.SubmitChanges();
                jobID = node.JobID;
            }
            JobFacts.Change(jobID, root => root.Elements("Input")
                .Where(o => (int)o.Attribute("Node") == r.NodeID && ids.Contains((int)o.Attribute("Res"))).Remove());
            return new RetInt { Value = 0 };
        }

        /// <summary>
        /// Registers the files as source files (PDL files) of the node's job, one resource a path
        /// (a path already registered keeps its resource), and adds them to the end of the node's input.
        /// </summary>
        RetResInfo Answer(AddSrcFile r)
        {
            using (DBContext db = DBContext.Default())
            {
                INode node = ResView.NodeOf(db, r.NodeID);
                var files = new List<IResource>();
                foreach (string path in (r.PathName ?? new string[0]).Where(o => o.Trim().Length > 0))
                {
                    IResource res = files.FirstOrDefault(o => string.Equals(o.Name, path, StringComparison.OrdinalIgnoreCase))
                        ?? db.LoadOrCreate((byte)ResTypeID.FilePDL, path, node.JobID, 0, 0, 0);
                    if (res.DBRow.LastUpdate == null)
                        res.Version = File.Exists(path) ? File.GetLastWriteTime(path) : DateTime.Now;
                    if (!files.Contains(res))
                        files.Add(res);
                }
                db.SubmitChanges();
                node.Service<INodeProcess>().Merge(files);
                db.SubmitChanges();
                Dictionary<int, XElement> inputs = JobFacts.Inputs(JobFacts.Read(node.JobID), node.ID);
                return new RetResInfo { Info = files.Select(o => ResView.Info(o.DBRow, ResView.Find(inputs, o.ID))).ToArray() };
            }
        }

        /// <summary>The details of the resources in the order asked, each in the class of its type.</summary>
        RetResDetail Answer(GetResDetail r)
        {
            using (DBContext db = DBContext.Default())
            {
                var facts = new Dictionary<int, XElement>();
                var details = new List<ResInfoDetail>();
                foreach (int id in r.ResID ?? new int[0])
                {
                    Resource row = ResView.Row(db, id);
                    XElement jobFacts;
                    if (!facts.TryGetValue(row.JobID, out jobFacts))
                        facts[row.JobID] = jobFacts = JobFacts.Read(row.JobID);
                    details.Add(ResView.Detail(row, jobFacts));
                }
                return new RetResDetail { Info = details.ToArray() };
            }
        }

        /// <summary>What the replaced pages among the resources were (the lines PageSubstituteRequest logged).</summary>
        RetNodeSubstituteLog Answer(GetNodeSubstituteLog r)
        {
            int[] ids = r.NodeID ?? new int[0];
            return new RetNodeSubstituteLog
            {
                Log = JobFacts.Read(r.JobID).Elements("Substitute")
                    .Where(o => ids.Contains((int)o.Attribute("Old"))).Select(o => (string)o.Attribute("Detail")).ToArray()
            };
        }

        RetResID Answer(GetBlankID r)
        {
            lock (ResView.BlankSync)
                using (DBContext db = DBContext.Default())
                    return new RetResID { ResID = PageFile.Blank(db).ID };
        }

        /// <summary>The resource of that name (names ignore case), or 0.</summary>
        RetResNameExits Answer(ResNameExists r)
        {
            using (DBContext db = DBContext.Default())
            {
                Resource row = db.ResourceFromName(r.resName);
                return new RetResNameExits { ID = row == null ? 0 : row.ID };
            }
        }
    }

    /// <summary>How the server shows a job's resources and a node's input, for the answers.</summary>
    static class ResView
    {
        public static readonly object BlankSync = new object();

        /// <summary>Sets the node's input through the node's process service, and keeps the prefixes and references.</summary>
        public static void SetInput(int nodeID, int[] input, string[] prefix, string[] refIDs)
        {
            input = input ?? new int[0];
            int jobID;
            using (DBContext db = DBContext.Default())
            {
                INode node = NodeOf(db, nodeID);
                node.Service<INodeProcess>().Input = db.Load(input).ToList();
                db.SubmitChanges();
                jobID = node.JobID;
            }
            JobFacts.Change(jobID, root =>
            {
                root.Elements("Input").Where(o => (int)o.Attribute("Node") == nodeID).Remove();
                for (int i = 0; i < input.Length; i++)
                    root.Add(new XElement("Input", new XAttribute("Node", nodeID), new XAttribute("Res", input[i]),
                        new XAttribute("Prefix", At(prefix, i)), new XAttribute("RefID", At(refIDs, i))));
            });
        }

        public static string At(string[] values, int i)
        {
            return values != null && i < values.Length && values[i] != null ? values[i] : string.Empty;
        }

        public static XElement Find(Dictionary<int, XElement> inputs, int resID)
        {
            XElement e;
            return inputs.TryGetValue(resID, out e) ? e : null;
        }

        /// <summary>A resource as the pages list it; input is its node input's prefix and reference, if any.</summary>
        public static ResInfo Info(Resource r, XElement input)
        {
            int refID;
            int.TryParse(input == null ? null : (string)input.Attribute("RefID"), out refID);
            return new ResInfo
            {
                ResID = r.ID,
                Type = r.Type,
                Version = r.LastUpdate ?? DateTime.MinValue,
                ParentID = ParentOf(r),
                Status = r.Status,
                Prefix = input == null ? string.Empty : (string)input.Attribute("Prefix"),
                RefID = refID,
            };
        }

        /// <summary>The resource this one was made from (Depends.Source), or 0.</summary>
        public static int ParentOf(Resource res)
        {
            return res.Depend_Parents.Select(d => d.Source).FirstOrDefault();
        }

        public static IEnumerable<Resource> Sorted(List<Resource> res, ResSortType sort, bool descent)
        {
            IEnumerable<Resource> sorted = res;
            if (sort == ResSortType.Name)
                sorted = res.OrderBy(o => o.Name, StringComparer.OrdinalIgnoreCase);
            else if (sort == ResSortType.Time)
                sorted = res.OrderBy(o => o.LastUpdate);
            else if (sort == ResSortType.Type)
                sorted = res.OrderBy(o => o.Type);
            return descent ? sorted.Reverse() : sorted;
        }

        public static INode NodeOf(DBContext db, int nodeID)
        {
            INode node = db.TryLoadNode(nodeID);
            if (node == null)
                throw ExceptionBase.Instance(-1, "No node " + nodeID);
            return node;
        }

        public static Resource Row(DBContext db, int resID)
        {
            Resource row = db.ResourceFromID(resID);
            if (row == null)
                throw ExceptionBase.Instance(-1, "No resource " + resID);
            return row;
        }

        public static ResInfoDetail Detail(Resource row, XElement facts)
        {
            ResInfoDetail detail;
            switch (row.Type)
            {
                case ResTypeID.PagePDF:
                case ResTypeID.PagePDFInFile:
                    detail = PageDetail(row, facts);
                    break;
                case ResTypeID.LayoutSurface:
                    var surface = new Surface(row);
                    PageFile merged = MergedPage(row);
                    SurfaceInfo info = row.Tag == null ? new SurfaceInfo() : surface.CopyInfo();
                    detail = new SurfaceDetail
                    {
                        SigNo = info.SigNo,
                        SheetNo = info.SheetNo,
                        isBack = info.IsBack,
                        PathName = SurfacePath(surface),
                        DisplayName = info.DisplayName ?? surface.Label ?? string.Empty,
                        ReplacedByName = ReplacedBy(row.ID, facts),
                        PdfResID = merged != null ? merged.ID : row.ResDependBy().Where(o => o.Type == ResTypeID.PagePDF || o.Type == ResTypeID.PagePDFInFile).Select(o => o.ID).FirstOrDefault(),
                        JtpType = JtpType(row),
                    };
                    break;
                case ResTypeID.DotFile:
                    detail = new DotFileDetail { PathName = row.Name, Color = row.DisplayInfo ?? string.Empty };
                    break;
                case ResTypeID.PageDot:
                    detail = new DotPageDetail { PageName = row.Name, BBox = string.Empty, Colors = new string[0], DisplayName = new string[0] };
                    break;
                default:
                    // source files and the other files the server registers are named by their path
                    detail = new SrcFileDetail { PathName = row.Name };
                    break;
            }
            detail.JobID = row.JobID;
            return detail;
        }

        public static PagePDFDetail PageDetail(Resource row, XElement facts)
        {
            var page = new PageFile(row);
            PagePDFInfo info = PageInfo(page);
            PagePDFLabel label = page.Label;
            string part;
            info.ExtInfos.TryGetValue(ExtInfoKey.PARTNAME.ToString(), out part);
            Resource src = row.ResDependOnTree().FirstOrDefault(o => o.Type == ResTypeID.FilePDL);
            return new PagePDFDetail
            {
                PathName = page.PathName,
                PageNo = page.PageNo,
                OrgPageNo = label == null ? page.PageNo : label.OrgPageNo,
                TypeCode = (int)JobFacts.PageValue(facts, row.ID, "TypeCode"),
                TypePageNo = (int)JobFacts.PageValue(facts, row.ID, "TypePageNo"),
                SrcFileName = src == null ? page.PathName : src.Name,
                PartName = part ?? string.Empty,
                ColorMode = info.ColorMode.ToString(CultureInfo.InvariantCulture),
                Creep = JobFacts.PageValue(facts, row.ID, "Creep"),
                ReplacedByName = ReplacedBy(row.ID, facts),
                JtpType = JtpType(row),
                nSubPageType = info.SubPageType,
            };
        }

        /// <summary>The page's facts; a page stored without them has an empty box.</summary>
        public static PagePDFInfo PageInfo(PageFile page)
        {
            return page.TagXML == null ? new PagePDFInfo { BBox = new float[4] } : page.CopyInfo();
        }

        /// <summary>The name of the page that last replaced this one, or null.</summary>
        public static string ReplacedBy(int resID, XElement facts)
        {
            XElement e = facts.Elements("Substitute").LastOrDefault(o => (int)o.Attribute("Old") == resID);
            return e == null ? null : (string)e.Attribute("NewName");
        }

        public static int JtpType(Resource row)
        {
            return row.Node != null && row.Node.JTP != null ? row.Node.JTP.JTPType : 0;
        }

        /// <summary>The surface's PDF: the merged PDF its node wrote (MergedPage), else its own PDF in the job's layout folder.</summary>
        public static string SurfacePath(Surface surface)
        {
            PageFile page = MergedPage(surface.DBRow);
            return page != null ? page.PathName : ExtPoint.Services.Find<ISystemPath>().JobLayoutPath(surface.JobID()) + surface.PdfName();
        }

        /// <summary>
        /// The surface's page of the merged PDF that its node wrote (BeldevoBrabetraJTPSimpleJTPImpos's RunAfterImpose: a page
        /// of a PDF file of the node, its Inx the surface's ID), or null when there is none.
        /// </summary>
        public static PageFile MergedPage(Resource surface)
        {
            return surface.Node == null ? null : surface.Node.Resources.Where(o => o.Type == ResTypeID.FilePDF)
                .SelectMany(o => o.ResDependBy()).Where(o => o.Inx == surface.ID).Select(o => new PageFile(o)).FirstOrDefault();
        }
    }
}
