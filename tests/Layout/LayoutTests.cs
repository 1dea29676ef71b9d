using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Render;
using Beldevo.Brabetra.Process.Impo;
using Beldevo.Brabetra.Stock;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using Xunit;

namespace Brabetra.Tests.Layout
{
    /// <summary>
    /// The layout of a template's sheet without the database: Layout records each face's placed
    /// pages and mark PDFs (composite, or one page a separation) and LayoutImage draws its preview,
    /// both driven by the render engine through a LayoutChain as LayoutController joins them.
    /// SystemRoot must name a folder with the marks' fonts (scripts/windows-fonts.sh).
    /// </summary>
    [Collection("registry")]
    public class LayoutTests : JobPathFixture
    {
        public LayoutTests()
            : base("layout-")
        {
        }

        static PageFile Page(string path, int no, float[] bbox, params string[] seps)
        {
            var page = new PageFile { Name = PageFile.BuildName(path, no) };
            page.SetInfo(new PagePDFInfo { BBox = bbox, SepColor = seps });
            return page;
        }

        class Run
        {
            public readonly List<PlaceObj[]> Surfaces = new List<PlaceObj[]>();
            public readonly List<string> Marks = new List<string>(), SizeReports = new List<string>();
            public readonly List<Bitmap> Previews = new List<Bitmap>();
            public readonly List<PDFMarkGen> Gens = new List<PDFMarkGen>();
        }

        /// <summary>
        /// Runs the fixture's template (one sheet, two slots of 200 x 300 a face) over
        /// four pages of 190 x 300.
        /// </summary>
        Run Lay(params string[] seps)
        {
            bool loaded;
            ITemplate tpl = Impo.ImpoFixture.Load(Impo.ImpoFixture.Xml, out loaded);
            RectangleF sheetBox = tpl.SheetAt(0).BBox;
            var run = new Run();
            var layout = new Beldevo.Brabetra.Process.Impo.Layout
            {
                NoPartName = true,
                Pages = Enumerable.Range(1, 4).Select(i => Page(Path.Combine(jobPath, "book.pdf"), i, new float[] { 0, 0, 190, 300 }, seps)).ToList(),
                GetSurfaceName = () => "S",
                NewMarkGen = l =>
                {
                    string path = Path.Combine(jobPath, "Mark." + run.Marks.Count + ".pdf");
                    run.Marks.Add(path);
                    PDFMarkGen gen = l.CurSepColor.Length > 0 ? (PDFMarkGen)new PDFMarkGenSEP(path, sheetBox, l.CurSepColor) : new PDFMarkGenCOM(path, sheetBox);
                    gen.Spots = l.CurSpots;
                    run.Gens.Add(gen);
                    return (IGenerateAgent)gen;
                },
                CreateMark = (l, g) => new ContentObj { Page = Page(((PDFMarkGen)g).PathName, 1, sheetBox.Rect2BBox()), isMark = true },
                CreateSurface = (l, objs) => run.Surfaces.Add(objs.ToArray()),
                ReportSizeNotMatch = (file, no, w, h) => run.SizeReports.Add(file + " " + no + " " + w + " " + h),
            };
            var image = new LayoutImage
            {
                CreateCanvas = li =>
                {
                    var bmp = new Bitmap((int)sheetBox.Width / 4, (int)sheetBox.Height / 4);
                    run.Previews.Add(bmp);
                    Graphics g = Graphics.FromImage(bmp);
                    g.Clear(Color.White);
                    g.TranslateTransform(0, bmp.Height);
                    g.ScaleTransform(0.25f, -0.25f);
                    return g;
                },
                SurfaceSpots = () => layout.CurSpots,
                DrawPage = (li, page) => li.Canvas.FillRectangle(Brushes.Silver, 0, 0, 200, 300),
                DrawComplete = li => li.Canvas.Dispose(),
            };
            var chain = new LayoutChain();
            chain.Chain.Add(layout);
            chain.Chain.Add(image);
            var creep = new CreepPerfect();
            new RenderEngine
            {
                Layout = chain, Contents = layout, NoPartName = true, Adjuster = new TPageAdj(), Creeper = creep,
                Feeder = new FeederPerfectBind { TotalPages = 4 },
            }.Run(tpl);
            return run;
        }

        static string Content(PdfReader r, int page)
        {
            return Encoding.ASCII.GetString(r.GetPageContent(page));
        }

        [Fact]
        public void CompositeFacesPlaceThePagesBetweenMarkPdfsAndDrawPreviews()
        {
            Run run = Lay();

            // Each face: page, its crop mark, page, the other marks; a mark layer ends at a page.
            Assert.Equal(2, run.Surfaces.Count);
            PlaceObj[] front = run.Surfaces[0];
            Assert.Equal(new[] { false, true, false, true }, front.Select(o => o.isMark));
            Assert.Equal("100.00000 50.00000 300.00000 350.00000", front[0].ClipBox);
            Assert.Equal("1.00000 0.00000 0.00000 1.00000 100.00000 50.00000", front[0].CTM);
            Assert.Equal(new[] { 1, 2 }, new[] { front[0].PageNo, front[2].PageNo });
            Assert.Equal(4, run.Marks.Count);
            // The slot is 10 wider than the page's box.
            Assert.Equal("book.pdf 1 10 0", run.SizeReports[0]);

            var r = new PdfReader(run.Marks[1]);
            Assert.Equal(1, r.NumberOfPages);
            Assert.Equal(new[] { 0f, 0f, 600f, 400f }, new[] { r.GetPageSize(1).Left, r.GetPageSize(1).Bottom, r.GetPageSize(1).Right, r.GetPageSize(1).Top });
            PdfDictionary res = r.GetPageN(1).GetAsDict(PdfName.Resources);
            // The comment's text is set in the font its mark names, simsun: SystemRoot's simsun.ttc,
            // its second face (here WenQuanYi Zen Hei Mono, embedded as a subset); the barcode is its bitmap.
            Assert.EndsWith(@"fonts\simsun.ttc,1", run.Gens[1]._font);
            PdfDictionary font = res.GetAsDict(PdfName.Font);
            Assert.EndsWith("+WenQuanYiZenHeiMono", font.Keys.Cast<PdfName>().Select(k => font.GetAsDict(k).GetAsName(PdfName.Basefont).ToString()).Single());
            PdfDictionary xobj = res.GetAsDict(PdfName.Xobject);
            Assert.Equal(PdfName.Image, ((PdfDictionary)PdfReader.GetPdfObject(xobj.Get(xobj.Keys.Cast<PdfName>().Single()))).GetAsName(PdfName.Subtype));
            Assert.Contains(")Tj", Content(r, 1));
            r.Close();

            // The preview: white paper, the pages in silver, the crop mark's lines in black.
            Bitmap front0 = run.Previews[0];
            Assert.Equal(new Size(150, 100), front0.Size);
            Assert.Equal(Color.White.ToArgb(), front0.GetPixel(5, 5).ToArgb());
            Assert.Equal(Color.Silver.ToArgb(), front0.GetPixel(50, 50).ToArgb());
            Assert.Contains(Enumerable.Range(18, 8).SelectMany(x => Enumerable.Range(88, 8).Select(y => front0.GetPixel(x, y))), c => c.R < 100);
        }

        [Fact]
        public void SeparatedPagesGetOneMarkPagePerInkTaggedWithItsColorant()
        {
            Run run = Lay("Cyan", "Black");

            var r = new PdfReader(run.Marks[1]);
            Assert.Equal(2, r.NumberOfPages);
            for (int i = 1; i <= 2; i++)
            {
                PdfDictionary sep = r.GetPageN(i).GetAsDict(new PdfName("SeparationInfo"));
                Assert.Equal(i == 1 ? "Cyan" : "Black", sep.GetAsString(new PdfName("DeviceColorant")).ToString());
                Assert.Equal(2, sep.GetAsArray(PdfName.Pages).Size);
            }
            // The register mark is black only: full ink on the Black page, none (white) on the Cyan.
            Assert.Contains("1 g\n0 0 20 6 re\nf", Content(r, 1));
            Assert.Contains("0 g\n0 0 20 6 re\nf", Content(r, 2));
            r.Close();
            Assert.False(File.Exists(run.Marks[1] + ".temp.pdf"));
        }
    }
}
