// Stand-in for the Elecroc workflow server (see Program.cs): the Compose node (BeldevoBrabetraProcess's
// ComposeNodeProcess on the composer's surface XML), the clip node and the PDF tool's nodes and
// page operations. The clip and the page operations write a new PDF into the job's folder with
// iTextSharp.LGPLv2.Core (rotate and zoom extract their pages through DocGenWrapper's PDFToolBox)
// and record it as a PDF file made by the node; their Result is 0 when done. A surface's page is
// its page of the merged PDF that its imposition node wrote (ResView.MergedPage).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Process.Compose.Contract;
using Beldevo.Brabetra.Stock;
using Beldevo.Collections;
using Beldevo.DocGenWrapper;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        #region nodes and their input

        /// <summary>A new node of the job (Nodes.cs: its number the next after the job's highest).</summary>
        static int CreateNode(int jobID, int nodeType)
        {
            return DBTrans.Snapshot().AutoSubmit(db =>
            {
                if (db.LoadJob(jobID) == null)
                    throw new WrapperDBError(WrapperDBError.JobNotExist);
                INode node = NewNode(db, nodeType, string.Empty, jobID);
                db.SubmitChanges();
                return node.ID;
            });
        }

        RetCreateComposeNode Answer(CreateComposeNode r) { return new RetCreateComposeNode { NodeID = CreateNode(r.JobID, NodeTypeID.Composer) }; }
        RetCreateClipNode Answer(CreateClipNode r) { return new RetCreateClipNode { NodeID = CreateNode(r.JobID, NodeTypeID.Clipper) }; }
        RetCreatePDFToolNode Answer(CreatePDFToolNode r) { return new RetCreatePDFToolNode { NodeID = CreateNode(r.JobID, JTPTypeID.PDFTools) }; }
        void Answer(WriteComposeRefIn r) { ResView.SetInput(r.NodeID, r.ResID, null, null); }
        void Answer(WriteRefIn r) { ResView.SetInput(r.NodeID, r.ResID, null, null); }
        void Answer(PDFToolWriteRefIn r) { ResView.SetInput(r.NodeID, r.ResID, null, null); }

        #endregion

        #region compose

        /// <summary>
        /// The content pages of the surface resource, or of the surface XML that the surface name
        /// gives (BeldevoBrabetraProcess's ParseSurfaceXml); 1 when there is neither.
        /// </summary>
        RetAnalyseSurface Answer(AnalyseSurface r)
        {
            using (DBContext db = DBContext.Default())
            {
                var surface = db.TryLoad(r.ResID) as Stock.Surface;
                PlaceObj[] objs = surface == null || surface.TagXML == null ? null : surface.CopyInfo().Objs;
                if (surface != null)
                    return new RetAnalyseSurface { PageIDList = (objs ?? new PlaceObj[0]).Where(o => !o.isMark).Select(o => o.ResID).ToArray() };
            }
            if (string.IsNullOrEmpty(r.SurfaceName) || !File.Exists(r.SurfaceName))
                return new RetAnalyseSurface { Result = 1, PageIDList = new int[0] };
            return new RetAnalyseSurface { PageIDList = new ParseSurfaceXml(r.SurfaceName).GetPageIDList().ToArray() };
        }

        /// <summary>Lays the surface XML out as the node's surface (1 done, 0 failed); the ID is the surface's.</summary>
        RetDoCompose Answer(DoCompose r)
        {
            using (DBContext db = DBContext.Default())
            {
                INode node = db.LoadNode(r.NodeID);
                var compose = (ComposeNodeProcess)node.Service<IComposeNodeProcess>();
                var ret = new RetDoCompose { Result = compose.Commit(r.strXmlPathName), ComposerPreviewFullName = compose.ComposerPreviewFullName ?? string.Empty };
                if (ret.Result == 1)
                {
                    string name = new ParseSurfaceXml(r.strXmlPathName).GetSurfaceAttr(r.NodeID).strSurfaceName;
                    var surface = db.ResourceFromName(name);
                    ret.ComposeID = surface == null ? 0 : surface.ID;
                }
                return ret;
            }
        }

        #endregion

        #region clip and the PDF tool

        /// <summary>A new file of the node's job: a name in the job's folder (.pdf added when it has no extension).</summary>
        static string Dest(int jobID, string name)
        {
            if (!Path.HasExtension(name))
                name += ".pdf";
            return Path.IsPathRooted(name) ? name : ExtPoint.Services.Find<ISystemPath>().JobPath(jobID) + name;
        }

        static int NodeJob(int nodeID)
        {
            using (DBContext db = DBContext.Default())
                return ResView.NodeOf(db, nodeID).JobID;
        }

        /// <summary>
        /// The PDF and page a resource stands for (Stores.cs PathOf): a page of a file, a surface's
        /// page of the merged PDF of its node (else the surface's PDF), a file's first page.
        /// </summary>
        static string Source(int resID, string file, ref int pageNo)
        {
            if (resID <= 0)
                return file;
            using (DBContext db = DBContext.Default())
            {
                var res = ResView.Row(db, resID);
                PageFile page = res.Type == ResTypeID.LayoutSurface ? ResView.MergedPage(res) : PageOf(res);
                pageNo = page != null ? page.PageNo : res.Type == ResTypeID.LayoutSurface ? 1 : pageNo;
                return page != null ? page.PathName : PathOf(res);
            }
        }

        /// <summary>Records the new file as a PDF file made by the node.</summary>
        static void Output(int nodeID, int jobID, string path)
        {
            using (DBContext db = DBContext.Default())
            {
                IResource res = db.LoadOrCreate((byte)ResTypeID.FilePDF, path, jobID, nodeID, 0, 0);
                res.DBRow.LastUpdate = DateTime.Now;
                db.SubmitChanges();
            }
        }

        /// <summary>
        /// Writes one page of the given size, drawing the source page through the matrix (a b c d e
        /// f), clipped to the page; then records the file.
        /// </summary>
        static int DrawPage(int nodeID, int jobID, string src, int pageNo, string dst, Rectangle size, float[] m, Action<PdfContentByte> after = null)
        {
            var reader = new PdfReader(src);
            using (var fs = new FileStream(dst, FileMode.Create))
            {
                var doc = new Document(size);
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                writer.DirectContent.AddTemplate(writer.GetImportedPage(reader, pageNo), m[0], m[1], m[2], m[3], m[4], m[5]);
                if (after != null)
                    after(writer.DirectContent);
                doc.Close();
            }
            reader.Close();
            Output(nodeID, jobID, dst);
            return 0;
        }

        static readonly float[] Identity = { 1, 0, 0, 1, 0, 0 };

        static float[] Floats(string text)
        {
            return (text ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(o => float.Parse(o, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>The page's rectangle (in the page's space) as the one page of the new file.</summary>
        RetDoClip Answer(DoClip r)
        {
            int jobID = NodeJob(r.NodeID), pageNo = 1;
            string src = Source(r.ResID, null, ref pageNo);
            return new RetDoClip { Result = DrawPage(r.NodeID, jobID, src, pageNo, Dest(jobID, r.DesFileName),
                new Rectangle(r.X, r.Y, r.X + r.Width, r.Y + r.Height), Identity) };
        }

        RetCheckExist Answer(CheckExist r)
        {
            return new RetCheckExist { FileExist = File.Exists(Dest(NodeJob(r.NodeID), r.DesFileName)) ? 1 : 0 };
        }

        /// <summary>The page range of the source (a surface's page) into a new file (PDFToolBox's extract), each page turned by Rotate and scaled to HorSize x VerSize.</summary>
        PDFToolResponse Answer(RotateZoomPageRequest r)
        {
            int pageNo = r.PageNo;
            string src = Source(r.ResID, r.PDFFileName, ref pageNo);
            string dst = Dest(r.JobID, r.PdfDstPath);
            string range = string.IsNullOrEmpty(r.PageRange) || r.IsSurface ? pageNo.ToString() : r.PageRange;
            string extract = dst + ".part.pdf";
            int rc = PDFToolBox.PDF_Extract(string.Format("<Extract_PDF><DstFile path=\"{0}\"/><SrcFile password=\"{1}\"><FileName path=\"{2}\" pagerange=\"{3}\"/></SrcFile></Extract_PDF>",
                Esc(extract), Esc(r.Pwd), Esc(src), Esc(range)));
            if (rc != PDFToolBox.OK)
                return new PDFToolResponse { Result = rc, Message = string.Empty };
            var reader = new PdfReader(extract);
            using (var fs = new FileStream(dst, FileMode.Create))
            {
                var doc = new Document();
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                for (int p = 1; p <= reader.NumberOfPages; p++)
                {
                    Rectangle box = reader.GetPageSize(p);
                    float sx = r.HorSize > 0 ? r.HorSize / box.Width : 1, sy = r.VerSize > 0 ? r.VerSize / box.Height : 1;
                    float w = box.Width * sx, h = box.Height * sy;
                    doc.SetPageSize(r.Rotate % 180 == 0 ? new Rectangle(w, h) : new Rectangle(h, w));
                    if (p == 1) doc.Open(); else doc.NewPage();
                    // counter-clockwise turns about the new page's origin
                    float[] m;
                    switch ((r.Rotate % 360 + 360) % 360)
                    {
                        case 90: m = new[] { 0, sx, -sy, 0, h, 0 }; break;
                        case 180: m = new[] { -sx, 0, 0, -sy, w, h }; break;
                        case 270: m = new[] { 0, -sx, sy, 0, 0, w }; break;
                        default: m = new[] { sx, 0, 0, sy, 0, 0 }; break;
                    }
                    writer.DirectContent.AddTemplate(writer.GetImportedPage(reader, p), m[0], m[1], m[2], m[3], m[4] - box.Left * m[0] - box.Bottom * m[2], m[5] - box.Left * m[1] - box.Bottom * m[3]);
                }
                doc.Close();
            }
            reader.Close();
            File.Delete(extract);
            Output(r.NodeID, r.JobID, dst);
            return new PDFToolResponse { Result = 0, Message = string.Empty };
        }

        static string Esc(string s)
        {
            return System.Security.SecurityElement.Escape(s ?? string.Empty);
        }

        /// <summary>The page cut into tiles of Width x Height overlapping by OverlapX/Y, one page each, row by row from the top.</summary>
        PDFToolResponse Answer(SplitPageRequest r)
        {
            int pageNo = r.PageNo;
            string src = Source(r.ResID, r.PDFFileName, ref pageNo);
            string dst = Dest(r.JobID, r.PdfDstPath);
            var reader = new PdfReader(src);
            Rectangle box = reader.GetCropBox(pageNo);
            using (var fs = new FileStream(dst, FileMode.Create))
            {
                var doc = new Document(new Rectangle(r.Width, r.Height));
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                PdfImportedPage page = writer.GetImportedPage(reader, pageNo);
                float stepX = Math.Max(1, r.Width - r.OverlapX), stepY = Math.Max(1, r.Height - r.OverlapY);
                bool first = true;
                for (float y = box.Top - r.Height; y + r.Height > box.Bottom; y -= stepY)
                    for (float x = box.Left; x < box.Right; x += stepX)
                    {
                        if (!first) doc.NewPage();
                        first = false;
                        writer.DirectContent.AddTemplate(page, -x, -y);
                    }
                doc.Close();
            }
            reader.Close();
            Output(r.NodeID, r.JobID, dst);
            return new PDFToolResponse { Result = 0, Message = string.Empty };
        }

        /// <summary>The page moved by Src2DstX/Y onto a page of DstPageSizeX x DstPageSizeY.</summary>
        PDFToolResponse Answer(TranslatePageRequest r)
        {
            int pageNo = 1;
            string src = Source(r.ResID, r.SrcPDFFileName, ref pageNo);
            return new PDFToolResponse { Message = string.Empty, Result = DrawPage(r.NodeID, r.JobID, src, pageNo, Dest(r.JobID, r.DstName),
                new Rectangle(r.DstPageSizeX, r.DstPageSizeY), new[] { 1, 0, 0, 1, r.Src2DstX, r.Src2DstY }) };
        }

        /// <summary>The page with the rectangles of DelRegion ("x0 y0 x1 y1" each, joined by ";" or "|") covered in white.</summary>
        PDFToolResponse Answer(DeleteRegionRequest r)
        {
            int pageNo = 1;
            string src = Source(r.ResID, r.SrcPDFFileName, ref pageNo);
            return new PDFToolResponse { Message = string.Empty, Result = DrawPage(r.NodeID, r.JobID, src, pageNo, Dest(r.JobID, r.DstName),
                new Rectangle(r.SrcPageSizeX, r.SrcPageSizeY), Identity, cb =>
                {
                    cb.SetRgbColorFill(255, 255, 255);
                    foreach (string region in (r.DelRegion ?? string.Empty).Split(new[] { ';', '|' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        float[] v = Floats(region);
                        cb.Rectangle(v[0], v[1], v[2] - v[0], v[3] - v[1]);
                    }
                    cb.Fill();
                }) };
        }

        /// <summary>The merge page drawn through MovePageCTM over the main page, on a page of MainPageSize ("w h").</summary>
        PDFToolResponse Answer(MergePageRequest r)
        {
            int mainNo = r.MainPageNo, mergeNo = r.MergePageNo;
            string main = Source(r.MainPageResID, r.MainPDFFileName, ref mainNo);
            string merge = Source(r.MergePageResID, r.SubPDFFileName, ref mergeNo);
            float[] size = Floats(r.MainPageSize);
            float[] ctm = Floats(r.MovePageCTM);
            var sub = new PdfReader(merge);
            int result = DrawPage(r.NodeID, r.JobID, main, mainNo, Dest(r.JobID, string.IsNullOrEmpty(r.NewFile) ? r.NewName : r.NewFile),
                new Rectangle(size[0], size[1]), Identity, cb =>
                    cb.AddTemplate(cb.PdfWriter.GetImportedPage(sub, mergeNo), ctm[0], ctm[1], ctm[2], ctm[3], ctm[4], ctm[5]));
            sub.Close();
            return new PDFToolResponse { Result = result, Message = string.Empty };
        }

        #endregion
    }
}
