// Stand-in for the Elecroc workflow server (see Program.cs): PDF pages, surfaces and screened
// TIFFs. A page's box, part and colour mode are its PagePDFInfo in the database; its type and
// numbering and creep, and the log of replaced pages, are in the job's ResFacts.xml
// (JobFacts). Copied pages go to the destination job's Pages folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Stock;
using SurfaceInfo = Beldevo.Brabetra.Stock.SurfaceInfo;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        RetPageInfo Answer(GetPageInfo r)
        {
            using (DBContext db = DBContext.Default())
            {
                Resource row = ResView.Row(db, r.ResID);
                var page = new PageFile(row);
                PagePDFInfo info = ResView.PageInfo(page);
                Resource src = row.ResDependOnTree().FirstOrDefault(o => o.Type == ResTypeID.FilePDL);
                return new RetPageInfo
                {
                    PathName = page.PathName,
                    PageNo = page.PageNo,
                    ResType = row.Type,
                    BBox = PageView.Four(info.BBox),
                    PDLFile = src == null ? string.Empty : src.Name,
                    FileSize = info.FileSize != 0 || !File.Exists(page.PathName) ? info.FileSize : new FileInfo(page.PathName).Length,
                    LastUpdate = row.LastUpdate ?? DateTime.MinValue,
                    PDFVersion = PageView.PdfVersion(page.PathName),
                    SepColor = string.Join("|", info.SepColor),
                    SpotUsage = string.Empty,
                    Spots = info.Spots.ToDictionary(o => o.Key, o => PageView.Four(o.Value)),
                };
            }
        }

        /// <summary>A page turned by 90 or 270 degrees has its box turned: width and height change places.</summary>
        RetModifyPageInfo Answer(SetPageInfo r)
        {
            using (DBContext db = DBContext.Default())
            {
                Resource row = db.ResourceFromID(r.ResID);
                if (row == null)
                    return new RetModifyPageInfo { Success = -1 };
                var page = new PageFile(row);
                PagePDFInfo info = ResView.PageInfo(page);
                float[] b = PageView.Four(info.BBox);
                if (r.Rotate == 90 || r.Rotate == 270)
                    info.BBox = new[] { b[1], b[0], b[3], b[2] };
                page.SetInfo(info);
                page.Version = DateTime.Now;
                db.SubmitChanges();
                return new RetModifyPageInfo { Success = 0 };
            }
        }

        /// <summary>The pages get the type, and numbers within it from StartPageNo, in the order given.</summary>
        void Answer(SetPageType r)
        {
            int[] ids = r.PageResID ?? new int[0];
            foreach (var job in PageView.ByJob(ids))
                JobFacts.Change(job.Key, root =>
                {
                    foreach (int id in job)
                    {
                        XElement page = JobFacts.Of(root, "Page", id);
                        page.SetAttributeValue("TypeCode", r.TypeCode);
                        page.SetAttributeValue("TypePageNo", r.StartPageNo + Array.IndexOf(ids, id));
                    }
                });
        }

        void Answer(SetPart r)
        {
            PageView.ChangePages(r.PageResID, info => info.ExtInfos[ExtInfoKey.PARTNAME.ToString()] = r.PartName ?? string.Empty);
        }

        void Answer(ChangeColor r)
        {
            PageView.ChangePages(r.ResID, info => info.ColorMode = r.ColorMode);
        }

        void Answer(ChangeCreep r)
        {
            foreach (var job in PageView.ByJob(r.ResID ?? new int[0]))
                JobFacts.Change(job.Key, root =>
                {
                    foreach (int id in job)
                        JobFacts.Of(root, "Page", id).SetAttributeValue("Creep", r.Creep.ToString(CultureInfo.InvariantCulture));
                });
        }

        /// <summary>The state of each page, in the order asked: its Status (the schema's one column for a page's state).</summary>
        RetPagePreflyStatus Answer(GetPagePreflyStatus r)
        {
            using (DBContext db = DBContext.Default())
                return new RetPagePreflyStatus { Status = (r.ResID ?? new int[0]).Select(id => ResView.Row(db, id).Status).ToArray() };
        }

        /// <summary>The files that copying the pages into the node would overwrite, by name.</summary>
        RetPreCopyPage Answer(PreCopyPage r)
        {
            using (DBContext db = DBContext.Default())
            {
                string dir = PageView.PagesFolder(ResView.NodeOf(db, r.DestNodeID));
                return new RetPreCopyPage
                {
                    Overwrites = (r.PageIDs ?? new int[0]).Select(id => new PageFile(ResView.Row(db, id)))
                        .Where(p => !PageView.SamePath(p.PathName, dir + p.FileName) && File.Exists(dir + p.FileName))
                        .Select(p => p.FileName).Distinct(StringComparer.OrdinalIgnoreCase).ToArray()
                };
            }
        }

        /// <summary>
        /// Copies the pages' files into the Pages folder of the node's job, registers the copied pages
        /// there (with the facts and label of their original) and adds them to the node's input.
        /// Answers the copies' IDs.
        /// </summary>
        RetIntList Answer(CopyPage r)
        {
            using (DBContext db = DBContext.Default())
            {
                INode node = ResView.NodeOf(db, r.DestNodeID);
                string dir = PageView.PagesFolder(node);
                Directory.CreateDirectory(dir);
                var copied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var copies = new Dictionary<string, IResource>(StringComparer.OrdinalIgnoreCase);
                foreach (int id in r.PageIDs ?? new int[0])
                {
                    Resource src = ResView.Row(db, id);
                    var page = new PageFile(src);
                    string dest = dir + page.FileName;
                    if (!PageView.SamePath(page.PathName, dest) && copied.Add(dest))
                        File.Copy(page.PathName, dest, true);
                    string name = PageFile.BuildName(dest, page.PageNo);
                    IResource copy;
                    if (!copies.TryGetValue(name, out copy))
                        copies[name] = copy = db.LoadOrCreate(src.Type, name, node.JobID, 0, src.Inx, src.Status);
                    if (copy.DBRow != src)
                    {
                        copy.DBRow.DisplayInfo = src.DisplayInfo;
                        copy.TagXML = src.Tag == null ? null : new XElement(src.Tag);
                        copy.Version = DateTime.Now;
                    }
                }
                db.SubmitChanges();
                node.Service<INodeProcess>().Merge(copies.Values);
                db.SubmitChanges();
                return new RetIntList { Value = copies.Values.Select(o => o.ID).ToArray() };
            }
        }

        RetSurfaceInfo Answer(GetSurfaceInfo r)
        {
            using (DBContext db = DBContext.Default())
            {
                var surface = new Surface(ResView.Row(db, r.ResID));
                SurfaceInfo info = surface.TagXML == null ? new SurfaceInfo() : surface.CopyInfo();
                float[] box = PageView.Box(info.BBox);
                return new RetSurfaceInfo
                {
                    SurfacePath = ResView.SurfacePath(surface),
                    Side = info.Side,
                    Width = box[2] - box[0],
                    Height = box[3] - box[1],
                    LastUpdate = surface.DBRow.LastUpdate ?? DateTime.MinValue,
                    Contents = (info.Objs ?? new PlaceObj[0]).Where(o => !o.isMark).Select(o => PageView.Content(db, o)).ToArray(),
                };
            }
        }

        /// <summary>A screened TIFF: its file's facts; its box is its size in pixels, "width height". A missing file is a fault.</summary>
        RetDotFileInfo Answer(GetDotFileInfo r)
        {
            using (DBContext db = DBContext.Default())
            {
                Resource row = ResView.Row(db, r.ResID);
                var ret = new RetDotFileInfo
                {
                    PathName = row.Name,
                    LastUpdate = row.LastUpdate ?? DateTime.MinValue,
                    SeparationName = row.DisplayInfo ?? string.Empty,
                    FileSize = new FileInfo(row.Name).Length,
                };
                // through a stream: GDI+ is given no path, which it would not read with backslashes
                using (FileStream fs = File.OpenRead(row.Name))
                using (Image tiff = Image.FromStream(fs))
                {
                    ret.BBox = tiff.Width.ToString(CultureInfo.InvariantCulture) + " " + tiff.Height.ToString(CultureInfo.InvariantCulture);
                    ret.ResolutionX = (int)tiff.HorizontalResolution;
                    ret.ResolutionY = (int)tiff.VerticalResolution;
                }
                return ret;
            }
        }

        /// <summary>
        /// Each old page (strOldList) is replaced by the new one at the same place: the nodes take the
        /// new page as input and what depended on the old page depends on the new one. The job's log
        /// keeps what the old page was.
        /// </summary>
        void Answer(PageSubstituteRequest r)
        {
            string[] olds = r.strOldList ?? new string[0], news = r.strNewList ?? new string[0];
            var log = new List<XElement>();
            using (DBContext db = DBContext.Default())
            {
                XElement facts = JobFacts.Read(r.JobID);
                for (int i = 0; i < olds.Length && i < news.Length; i++)
                {
                    int oldID = int.Parse(olds[i]), newID = int.Parse(news[i]);
                    Resource old = ResView.Row(db, oldID), replacement = ResView.Row(db, newID);
                    foreach (NodeResIn input in db.Context.NodeResIns.Where(o => o.ResID == oldID).ToList())
                        input.Resource = replacement;
                    foreach (Depend dep in db.Context.Depends.Where(o => o.Source == oldID).ToList())
                    {
                        db.addOrUpdateDepend(newID, dep.Destination, replacement.LastUpdate);
                        db.Context.Depends.DeleteOnSubmit(dep);
                    }
                    string newName = PageView.PageName(new PageFile(replacement));
                    PagePDFDetail d = ResView.PageDetail(old, facts);
                    string detail = string.Join("|", new object[] { oldID, d.PathName, d.PageNo, d.OrgPageNo, d.TypeCode, d.TypePageNo,
                        d.PageFlags, d.SrcFileName, d.PartName, newName }.Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)).ToArray());
                    log.Add(new XElement("Substitute", new XAttribute("Old", oldID), new XAttribute("New", newID),
                        new XAttribute("NewName", newName), new XAttribute("User", r.User ?? string.Empty),
                        new XAttribute("Time", DateTime.Now.ToString("s", CultureInfo.InvariantCulture)), new XAttribute("Detail", detail)));
                }
                db.SubmitChanges();
            }
            JobFacts.Change(r.JobID, root => root.Add(log));
        }

        /// <summary>The job's log of replaced pages: the old page's line as GetNodeSubstituteLog gives it, then the user and the time.</summary>
        RetPageSubstituteLog Answer(GetPageSubstituteLog r)
        {
            return new RetPageSubstituteLog
            {
                Log = JobFacts.Read(r.JobID).Elements("Substitute")
                    .Select(o => (string)o.Attribute("Detail") + "|" + (string)o.Attribute("User") + "|" + (string)o.Attribute("Time")).ToArray()
            };
        }

        void Answer(ClearPageSubstituteLog r)
        {
            JobFacts.Change(r.JobID, root => root.Elements("Substitute").Remove());
        }
    }

    /// <summary>How the server reads and changes pages, for the answers.</summary>
    static class PageView
    {
        /// <summary>Changes the facts of each page in the database.</summary>
        public static void ChangePages(int[] ids, Action<PagePDFInfo> change)
        {
            using (DBContext db = DBContext.Default())
            {
                foreach (int id in ids ?? new int[0])
                {
                    var page = new PageFile(ResView.Row(db, id));
                    PagePDFInfo info = ResView.PageInfo(page);
                    change(info);
                    page.SetInfo(info);
                }
                db.SubmitChanges();
            }
        }

        /// <summary>The resources by the job they belong to.</summary>
        public static ILookup<int, int> ByJob(int[] ids)
        {
            using (DBContext db = DBContext.Default())
                return ids.Distinct().Select(id => ResView.Row(db, id)).ToLookup(o => o.JobID, o => o.ID);
        }

        public static string PagesFolder(INode node)
        {
            return ElecrocSvc.JobPath(node.JobID) + @"Pages\";
        }

        public static bool SamePath(string a, string b)
        {
            return string.Equals(a.Replace('/', '\\'), b.Replace('/', '\\'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>What a page shows as its name: its label's title, or its file's name.</summary>
        public static string PageName(PageFile page)
        {
            PagePDFLabel label = page.Label;
            return label != null && !string.IsNullOrEmpty(label.Title) ? label.Title : page.FileName;
        }

        public static ContentInfo Content(DBContext db, PlaceObj o)
        {
            float[] box = Four(o.PDFInfo == null ? null : o.PDFInfo.BBox);
            Resource page = o.ResID > 0 ? db.ResourceFromID(o.ResID) : null;
            string path = o.PathName ?? string.Empty;
            return new ContentInfo
            {
                IsBlank = path.Length == 0,
                FileName = ElecrocClientService.FileName(path),
                Width = box[2] - box[0],
                Height = box[3] - box[1],
                FileSize = o.PDFInfo == null ? 0 : o.PDFInfo.FileSize,
                LastUpdate = page != null && page.LastUpdate.HasValue ? page.LastUpdate.Value : DateTime.MinValue,
                PageNo = o.PageNo,
            };
        }

        /// <summary>"x0 y0 x1 y1" as four numbers.</summary>
        public static float[] Box(string box)
        {
            return Four((box ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(o => float.Parse(o, CultureInfo.InvariantCulture)).ToArray());
        }

        /// <summary>At least four values: the pages read four.</summary>
        public static float[] Four(float[] values)
        {
            values = values ?? new float[0];
            return values.Length >= 4 ? values : values.Concat(new float[4 - values.Length]).ToArray();
        }

        /// <summary>The version in the PDF file's header ("%PDF-1.4" gives "1.4"), or empty.</summary>
        public static string PdfVersion(string path)
        {
            if (!File.Exists(path))
                return string.Empty;
            var head = new byte[16];
            int n;
            using (FileStream fs = File.OpenRead(path))
                n = fs.Read(head, 0, head.Length);
            string text = Encoding.ASCII.GetString(head, 0, n);
            return text.StartsWith("%PDF-") ? new string(text.Substring(5).TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()) : string.Empty;
        }
    }
}
