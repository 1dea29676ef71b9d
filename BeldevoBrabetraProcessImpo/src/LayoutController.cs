using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using Beldevo.Collections;
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Render;
using Beldevo.Brabetra.Stock;
using iTextSharp.text.pdf;

namespace Beldevo.Brabetra.Process.Impo
{
    /// <summary>
    /// Lays the job's page PDFs out on the templates' sheets: each face becomes a Surface resource
    /// holding its placed pages and mark PDFs, and a preview image. In pre-press mode it builds the
    /// surfaces of a prepared layout JDF instead (PrePSJDFRun).
    /// </summary>
    public class LayoutController
    {
        /// <summary>
        /// The spot the fold and guide lines of a proof are drawn in.
        /// </summary>
        public const string ProofSpot = "PROOF200402041614";

        /// <summary>
        /// What a surface's name is made from: signature and sheet from 1, the side, the sheet's
        /// work style and name.
        /// </summary>
        public class SurfaceArgv
        {
            public int SignatureInx;
            public int SheetInx;
            public bool isBack;
            public WorkStyle style;
            public string sheetName;
        }

        /// <summary>
        /// The node a surface belongs to and the name it shows.
        /// </summary>
        public class SurfaceName
        {
            public int NodeID;
            public int NodeRowID;
            public string DisplayName;
        }

        #region 参数

        public RenderEngine Engine { get; set; }
        public List<ITemplate> Templates { get; set; }
        /// <summary>
        /// How many times a template is run; the templates are used in turn.
        /// </summary>
        public int TemplateCount { get; set; }
        public List<int> PageIDs { get; set; }
        public Dictionary<string, List<int>> PartNamePageIDs { get; set; }
        public int JobID { get; set; }
        /// <summary>
        /// The node row whose outputs the surfaces become.
        /// </summary>
        public int NodeID { get; set; }
        /// <summary>
        /// Dots per inch of the preview images.
        /// </summary>
        public float PreviewResolution { get; set; }
        /// <summary>
        /// The number of the first signature, from 1.
        /// </summary>
        public int SignatureInx { get; set; }
        public bool isDrawFold { get; set; }
        public bool isEmbedFont { get; set; }
        public bool NoPartName { get; set; }
        public bool IsZoomToFit { get; set; }
        /// <summary>
        /// A booklet's surfaces are only a step to its PDF: they do not become the node's outputs.
        /// </summary>
        public bool IsBooklet { get; set; }
        public bool IsPrePS { get; set; }
        /// <summary>
        /// The layout JDF of pre-press mode.
        /// </summary>
        public string PrePSTemplate { get; set; }

        #endregion

        #region 回调

        /// <summary>
        /// The path name of a mark PDF, from its file name.
        /// </summary>
        public Func<string, string> MarkPath { get; set; }
        /// <summary>
        /// Keeps the preview of a face: image, signature and sheet from 1, back.
        /// </summary>
        public Action<Image, int, int, bool> SavePreview { get; set; }
        public Func<SurfaceArgv, SurfaceName> GenSurfaceName { get; set; }
        /// <summary>
        /// Told the resource ID of each surface as it is made.
        /// </summary>
        public Action<int> SurfaceGen { get; set; }
        /// <summary>
        /// The part done, from 0 to 1.
        /// </summary>
        public Action<float> ReportProgress { get; set; }
        /// <summary>
        /// File name, page number and the width and height by which the page's box misses its
        /// slot; false makes the run an error.
        /// </summary>
        public Func<string, int, float, float, bool> ReportSizeNotMatch { get; set; }

        #endregion

        #region 结果

        /// <summary>
        /// Set to stop the run at the next face.
        /// </summary>
        public bool isAbort { get; set; }
        public bool isAborted { get; private set; }
        public bool isError { get; private set; }
        public List<Surface> ImposeSurface { get; private set; }

        #endregion

        private LayoutSink _sink;
        private Layout _layout;
        private int _layer;

        public static ITemplate CreateTpl()
        {
            return new TImpoLib().CreateTpl();
        }

        /// <summary>
        /// The ID of the blank page resource, which fills the slots no page is left for.
        /// </summary>
        public static int BlankPageID()
        {
            return DBTrans.ReadCommitted().AutoCommit(db => PageFile.Blank(db).ID);
        }

        /// <summary>
        /// The page IDs by the part their page belongs to, in the order given; pages of no part go
        /// under the empty name.
        /// </summary>
        public static Dictionary<string, List<int>> PartNamePageID(List<int> pageIDs)
        {
            var parts = new Dictionary<string, List<int>>();
            DBTrans.ReadCommitted().AutoCommit(db =>
            {
                foreach (PageFile page in db.Load(pageIDs))
                {
                    string part;
                    page.CopyInfo().ExtInfos.TryGetValue(ExtInfoKey.PARTNAME.ToString(), out part);
                    part = part ?? string.Empty;
                    List<int> ids;
                    if (!parts.TryGetValue(part, out ids))
                        parts[part] = ids = new List<int>();
                    ids.Add(page.ID);
                }
            });
            return parts;
        }

        /// <summary>
        /// The size of the first page that is not blank; empty when all are.
        /// </summary>
        public SizeF RealPageSize()
        {
            SizeF size = SizeF.Empty;
            DBTrans.ReadCommitted().AutoCommit(db =>
            {
                PageFile page = db.Load(PageIDs).Cast<PageFile>().FirstOrDefault(o => !o.IsBlank());
                if (page != null)
                {
                    float[] b = page.CopyInfo().BBox;
                    size = new SizeF(b[2] - b[0], b[3] - b[1]);
                }
            });
            return size;
        }

        public void Run()
        {
            ImposeSurface = new List<Surface>();
            try
            {
                if (IsPrePS)
                    RunPrePS();
                else
                    RunTemplates();
            }
            catch (OperationCanceledException)
            {
                isAborted = true;
            }
        }

        private void RunPrePS()
        {
            var run = new PrePSJDFRun { PageIDs = PageIDs, GenSurfaceName = GenSurfaceName, MarkPath = MarkPath };
            if (!run.Run(PrePSTemplate, JobID))
            {
                isError = true;
                return;
            }
            ImposeSurface = run.ImposeSurface;
            foreach (var s in ImposeSurface)
                SurfaceGen(s.ID);
        }

        private void RunTemplates()
        {
            List<PageFile> pages = null;
            Dictionary<string, List<PageFile>> partPages = null;
            Dictionary<string, PageFile> marks = null;
            DBTrans.ReadCommitted().AutoCommit(db =>
            {
                if (NoPartName)
                    pages = db.Load(PageIDs).Cast<PageFile>().ToList();
                else
                    partPages = PartNamePageIDs.ToDictionary(o => o.Key, o => db.Load(o.Value).Cast<PageFile>().ToList());
                var names = new CustomMarkNames();
                foreach (var t in Templates)
                    t.Visit(names);
                marks = names.Names.Distinct().ToDictionary(o => o, o => CustomMark(db, o));
            });

            _sink = new LayoutSink();
            _layout = new Layout
            {
                Pages = pages,
                PartPages = partPages,
                CustomMarks = marks,
                NoPartName = NoPartName,
                IsZoomToFit = IsZoomToFit,
                GetSurfaceName = () => GenSurfaceName(CurArgv()).DisplayName,
                NewMarkGen = l => (IGenerateAgent)NewMarkGen(MarkName((++_layer).ToString()), l.CurSepColor, l.CurSpots),
                CreateMark = (l, g) => StoreMark((PDFMarkGen)g),
                CreateSurface = (l, objs) => CreateSurface(objs),
                ReportSizeNotMatch = (file, pageNo, w, h) =>
                {
                    if (!ReportSizeNotMatch(file, pageNo, w, h))
                        isError = true;
                },
            };
            var chain = new LayoutChain();
            chain.Chain.Add(_layout);
            chain.Chain.Add(NewPreview(marks));
            _sink.Next = chain;

            Engine.Layout = _sink;
            Engine.Contents = _layout;
            Engine.CustomMarks = marks;
            Engine.SignatureInx = SignatureInx - 1;
            for (int i = 0; i < TemplateCount; i++)
            {
                if (isAbort)
                    throw new OperationCanceledException();
                Engine.SheetInx = 0;
                Engine.IsFirstSheet = i == 0;
                Engine.IsLastSheet = i == TemplateCount - 1;
                Engine.Run(Templates[i % Templates.Count]);
                Engine.MaxSeqNo = Engine.TempMaxSeqNo;
                ReportProgress((i + 1) / (float)TemplateCount);
            }

            if (!IsBooklet && ImposeSurface.Count > 0)
            {
                DBTrans.ReadCommitted().AutoCommit(db =>
                {
                    db.LoadNode(NodeID).UpdateOutput(ImposeSurface.Select(o => db.Load(o.ID)).ToArray());
                    db.SubmitChanges();
                });
            }
        }

        /// <summary>
        /// The current face as the surface name takes it.
        /// </summary>
        private SurfaceArgv CurArgv()
        {
            return new SurfaceArgv
            {
                SignatureInx = Engine.SignatureInx + 1,
                SheetInx = Engine.SheetInx + 1,
                isBack = Engine.isBack,
                style = _sink.CurSheet.WorkStyle,
                sheetName = _sink.CurSheet.SheetName
            };
        }

        /// <summary>
        /// "Mark.{signature}.{sheet}.{0 front, 1 back}.{name}.pdf", as the pre-press marks are named.
        /// </summary>
        private string MarkName(string name)
        {
            var a = CurArgv();
            return MarkPath(string.Format("Mark.{0}.{1}.{2}.{3}.pdf", a.SignatureInx, a.SheetInx, Convert.ToInt32(a.isBack), name));
        }

        /// <summary>
        /// A mark PDF over the whole sheet: one page a separation when the pages are separated,
        /// else one composite page.
        /// </summary>
        private PDFMarkGen NewMarkGen(string pathName, string[] sepColor, Dictionary<string, float[]> spots)
        {
            RectangleF box = _sink.CurSheet.BBox;
            PDFMarkGen gen;
            if (sepColor.Length > 0)
                gen = new PDFMarkGenSEP(pathName, box, sepColor);
            else
                gen = new PDFMarkGenCOM(pathName, box);
            gen.Spots = spots;
            gen.isEmbedFont = isEmbedFont;
            return gen;
        }

        /// <summary>
        /// Stores a finished mark PDF as a page resource and places it over the sheet.
        /// </summary>
        private PlaceObj StoreMark(PDFMarkGen gen)
        {
            float[] box = _sink.CurSheet.BBox.Rect2BBox();
            var sep = gen as PDFMarkGenSEP;
            var info = new PagePDFInfo
            {
                FileSize = (int)new FileInfo(gen.PathName).Length,
                BBox = box,
                SepColor = sep != null ? sep.SepColor : new string[0],
                Spots = gen.Spots
            };
            PlaceObj obj = null;
            DBTrans.ReadCommitted().AutoCommit(db =>
            {
                PageFile mark = db.LoadOrCreate<PageFile>((byte)ResType.PagePDFInfo, PageFile.BuildName(gen.PathName, 1));
                mark.SetJobID(JobID);
                mark.SetInfo(info);
                db.SubmitChanges();
                obj = new ContentObj
                {
                    Page = mark,
                    ClipBox = box.ToJDFList(),
                    CTM = new Matrix().Elements.ToJDFList(),
                    isMark = true
                };
            });
            return obj;
        }

        /// <summary>
        /// Ends a face: its fold lines when asked for, then the surface resource.
        /// </summary>
        private void CreateSurface(List<PlaceObj> objs)
        {
            if (isAbort)
                throw new OperationCanceledException();
            if (isDrawFold)
            {
                var spots = new Dictionary<string, float[]>(_layout.CurSpots);
                spots[ProofSpot] = new float[] { 0, 0, 0, 1 };
                string[] sepColor = _layout.CurSepColor;
                if (sepColor.Length > 0)
                    sepColor = sepColor.Concat(new[] { ProofSpot }).ToArray();
                PDFMarkGen gen = NewMarkGen(MarkName("Fold"), sepColor, spots);
                using (gen)
                {
                    _sink.CurSheet.DrawFoldLine((IGenerateAgent)gen);
                }
                objs.Add(StoreMark(gen));
            }

            SurfaceArgv argv = CurArgv();
            SurfaceName name = GenSurfaceName(argv);
            var info = new SurfaceInfo
            {
                EnableProofLine = isDrawFold,
                SigNo = argv.SignatureInx,
                SheetNo = argv.SheetInx,
                IsBack = argv.isBack,
                BBox = _sink.CurSheet.BBox.Rect2BBox().ToJDFList(),
                Objs = objs.ToArray(),
                DisplayName = name.DisplayName
            };
            Surface f = null;
            DBTrans.ReadCommitted().AutoCommit(db =>
            {
                f = db.LoadOrCreate<Surface>((byte)WorkResource.Surface, Surface.BuildName(name.NodeRowID, name.NodeID, argv.SignatureInx, argv.SheetInx, argv.isBack));
                f.Label = name.DisplayName;
                f.SetJobID(JobID);
                f.SetInfo(info);
                db.SubmitChanges();
            });
            ImposeSurface.Add(f);
            SurfaceGen(f.ID);
            _layer = 0;
        }

        /// <summary>
        /// The preview of each face at PreviewResolution: white, the pages' thumbnails, the marks.
        /// </summary>
        private LayoutImage NewPreview(Dictionary<string, PageFile> marks)
        {
            Bitmap bmp = null;
            return new LayoutImage
            {
                CreateCanvas = li =>
                {
                    RectangleF box = _sink.CurSheet.BBox;
                    float scale = PreviewResolution / 72;
                    bmp = new Bitmap((int)Math.Ceiling(box.Width * scale), (int)Math.Ceiling(box.Height * scale));
                    bmp.SetResolution(PreviewResolution, PreviewResolution);
                    Graphics g = Graphics.FromImage(bmp);
                    g.Clear(Color.White);
                    g.PageUnit = GraphicsUnit.Pixel;
                    // PDF space is y up: the sheet's box fills the image.
                    g.TranslateTransform(0, bmp.Height);
                    g.ScaleTransform(scale, -scale);
                    g.TranslateTransform(-box.X, -box.Y);
                    return g;
                },
                SurfaceSpots = () => _layout.CurSpots,
                DrawPage = (li, page) =>
                {
                    PageFile pf = NoPartName ? _layout.Pages[page.PageNo()] : _layout.PartPages[page.PartName][page.PageNo()];
                    DrawThumb(li.Canvas, pf);
                },
                DrawCustomMark = (li, mark) => DrawThumb(li.Canvas, marks[((ICustomMark)mark).Name]),
                DrawComplete = li =>
                {
                    if (isDrawFold)
                    {
                        using (var g = new DrawMark { Canvas = li.Canvas, Spots = new Dictionary<string, float[]>() })
                        {
                            _sink.CurSheet.DrawFoldLine(g);
                        }
                    }
                    li.Canvas.Dispose();
                    SurfaceArgv argv = CurArgv();
                    SavePreview(bmp, argv.SignatureInx, argv.SheetInx, argv.isBack);
                    bmp.Dispose();
                    bmp = null;
                }
            };
        }

        /// <summary>
        /// Draws the thumbnail of a page into its box; a page without one shows its box's outline.
        /// </summary>
        private static void DrawThumb(Graphics canvas, PageFile page)
        {
            if (page.IsBlank())
                return;
            float[] b = page.CopyInfo().BBox;
            var rect = RectangleF.FromLTRB(b[0], b[1], b[2], b[3]);
            string thumb = page.Thumbnail();
            if (!File.Exists(thumb))
            {
                using (var pen = new Pen(Color.Gray, 0))
                    canvas.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
                return;
            }
            using (var fs = File.OpenRead(thumb))
            using (var image = Image.FromStream(fs))
            {
                // The image's top row goes to the top of the box in y-up space.
                image.RotateFlip(RotateFlipType.RotateNoneFlipY);
                canvas.DrawImage(image, rect);
            }
        }

        /// <summary>
        /// The custom mark of that name, a PDF in the server's Marks folder, as a page resource.
        /// </summary>
        private PageFile CustomMark(DBContext db, string name)
        {
            string path = Path.Combine(Path.Combine(ExtPoint.Services.Find<ISystemPath>().ServerRoot, "Marks"), name);
            PageFile mark = db.LoadOrCreate<PageFile>((byte)ResType.PagePDFInfo, PageFile.BuildName(path, 1));
            if (mark.IsCreated())
            {
                mark.SetJobID(JobID);
                mark.SetInfo(PDFInfo(path));
                db.SubmitChanges();
            }
            return mark;
        }

        /// <summary>
        /// The crop box of the first page, and the separations the pages name (SeparationInfo).
        /// </summary>
        private static PagePDFInfo PDFInfo(string path)
        {
            var reader = new PdfReader(path);
            try
            {
                var box = reader.GetCropBox(1);
                var seps = new List<string>();
                for (int i = 1; i <= reader.NumberOfPages; i++)
                {
                    PdfDictionary sep = reader.GetPageN(i).GetAsDict(new PdfName("SeparationInfo"));
                    PdfObject colorant = sep == null ? null : sep.Get(new PdfName("DeviceColorant"));
                    if (colorant != null)
                        seps.Add(colorant.IsName() ? PdfName.DecodeName(colorant.ToString()) : colorant.ToString());
                }
                return new PagePDFInfo
                {
                    FileSize = (int)new FileInfo(path).Length,
                    BBox = new[] { box.Left, box.Bottom, box.Right, box.Top },
                    SepColor = seps.ToArray()
                };
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Collects the names of the templates' custom marks.
        /// </summary>
        private class CustomMarkNames : IVisitTpl
        {
            public readonly List<string> Names = new List<string>();

            public void VisitGutterH(IGutter g)
            {
            }

            public void VisitGutterV(IGutter g)
            {
            }

            public void VisitSheet(ISheet sheet)
            {
                sheet.VisitChild(this);
            }

            public void VisitImpose(IImpose impose)
            {
                impose.Visit(this);
            }

            public void VisitPage(IPlaceObj page)
            {
            }

            public void VisitMark(IPlaceObj mark)
            {
                if (mark.TypeID == PlaceObjType.CustomMark)
                    Names.Add(((ICustomMark)mark).Name);
            }

            [Obsolete]
            public void VisitCutLine(ICutLine cutLine)
            {
            }
        }
    }
}
