/*
 * Tests how Compose reads a surface XML file, and how GenMarkPdf draws one mark element into a
 * mark PDF and a JPEG preview. Gen builds the common input: a 400 by 300 sheet, back-side comment
 * info for job "Book", and two spot colours of which the marks use only Gold. It returns the PDF
 * path along with the separations and spots used. One test asks for a composite PDF and the other
 * for a pre-separated one. Each test instance gets its own temp folder, and Dispose deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Process.Compose.Contract;
using Beldevo.Brabetra.Process.Compose.ext;
using Beldevo.PDF;
using iTextSharp.text.pdf;
using Xunit;

namespace Brabetra.Tests.Compose
{
    /// <summary>
    /// The Compose node's reading of a surface's XML, and its marks drawn into a mark PDF
    /// (composite, or a page a separation) and the preview. SystemRoot must name a folder with
    /// the fonts (scripts/windows-fonts.sh).
    /// </summary>
    public class ComposeTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "compose-" + Guid.NewGuid().ToString("N"));

        public ComposeTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SurfaceXmlGivesTheSurfaceAndItsEnabledPages()
        {
            string path = Path.Combine(dir, "s.xml");
            File.WriteAllText(path, "<Surface Name=\"Cover\" SigNo=\"2\" SheetNo=\"3\" Side=\"背面\" EnableProofLine=\"true\" Width=\"400.5\""
                + " Height=\"300\" PreviewImageResolution=\"36\" PreSep=\"false\" TplName=\"t.xml\" Type=\"Traditional\">"
                + "<ExtProperties><Property Name=\"OverrideOriginal\" Value=\"true\"/></ExtProperties>"
                + "<Element Type=\"PageContent\" Enabled=\"true\"><PDFPage ResID=\"5\"/></Element>"
                + "<Element Type=\"PageContent\" Enabled=\"false\"><PDFPage ResID=\"6\"/></Element>"
                + "<Element Type=\"ImposeMark\" Enabled=\"true\"><PDFPage ResID=\"7\"/></Element></Surface>");
            var xml = new ParseSurfaceXml(path);
            SurfaceAttr attr = xml.GetSurfaceAttr(9);
            Assert.True(attr.isBack && attr.bProofLine);
            Assert.Equal(SurfaceType.Traditional, attr.sType);
            Assert.Equal(400.5f, attr.fWidth);
            // The name combines the 9 passed in, SigNo 2, SheetNo 3, the side and the surface
            // Name.
            Assert.Equal("Surface.9.9.2.3.Back.Cover", attr.strSurfaceName);
            // Only enabled PageContent elements give page IDs. The disabled one with ResID 6 is
            // left out.
            Assert.Equal(new[] { 5 }, xml.GetPageIDList());
            // Two of the three elements are enabled, and the count is 2.
            Assert.Equal(2, xml.GetNodeList().Count);
            // The box runs from 0 0 to Width and Height, as text.
            Assert.Equal("0 0 400.5 300", xml.BuildSurfaceBox());
            Assert.True(xml.GetOverrideOriginal());
            // The DPI comes from PreviewImageResolution.
            Assert.Equal(36, xml.GetDPI());
        }

        static List<XmlNode> Marks()
        {
            var doc = new XmlDocument();
            // The text is drawn with the black brush set first. The spot brush is set before the
            // filled polygon, so each shape has a different colour.
            doc.LoadXml("<Elements><Element id=\"m1\" Type=\"Comment\" Transform=\"1 0 0 1 10 20\"><GraphicsOperations>"
                + "<SetBrushColor Color=\"0,0,0,1\"/>"
                + "<DrawText Text=\"($JOB)-($SURFACE[F,B])\" X=\"0\" Y=\"0\" Width=\"200\" Height=\"20\" Unit=\"10\"/>"
                + "<SetBrushSpotColor Name=\"Gold\"/>"
                + "<Polygon XPoints=\"0 50 50\" YPoints=\"0 0 50\" Fill=\"true\"/>"
                + "</GraphicsOperations></Element></Elements>");
            return doc.DocumentElement.ChildNodes.Cast<XmlNode>().ToList();
        }

        string Gen(bool preSep, List<string> seps, out List<string> sepList, out Dictionary<string, float[]> spots)
        {
            var gen = new GenMarkPdf(dir);
            gen.SetSize(400, 300);
            gen.SetCommentInfo(new CommentInfo { strJobName = "Book", isBack = true });
            // "Unused" is offered but never drawn, so it must not come back in spots.
            var allSpots = new Dictionary<string, float[]> { { "Gold", new[] { 0f, 0.2f, 0.8f, 0f } }, { "Unused", new[] { 1f, 0f, 0f, 0f } } };
            // The preview is disposed, and so closed, once GenMarks returns.
            using (var preview = new GenPreview(400, 300, 36, Path.Combine(dir, "s_Pre.jpg")))
                return gen.GenMarks(Marks(), seps, allSpots, preSep, out sepList, out spots, preview);
        }

        static string Content(PdfReader r, int page)
        {
            return Encoding.ASCII.GetString(r.GetPageContent(page));
        }

        [Fact]
        public void MarksDrawIntoACompositeMarkPdfAndThePreview()
        {
            List<string> seps;
            Dictionary<string, float[]> spots;
            string pdf = Gen(false, new List<string>(), out seps, out spots);
            // The PDF is named after the element's id, m1.
            Assert.Equal(Path.Combine(dir, "m1.pdf"), pdf);
            Assert.Equal(new[] { "Gold" }, spots.Keys);
            var r = new PdfReader(pdf);
            string content = Content(r, 1);
            r.Close();
            Assert.Contains("Tj", content);
            // A line holding only "f" is the PDF fill operator of the polygon. "Tj" shows the
            // text.
            Assert.Contains("f", content.Split('\n').Select(l => l.Trim()));
            var info = new DoPageInfoClass();
            info.Open(pdf);
            int n = 0;
            info.GetPageInfo(1).GetSpotsCount(ref n);
            info.Close();
            // The page reports exactly one spot colour, Gold.
            Assert.Equal(1, n);
        }

        [Fact]
        public void PreSeparatedMarksDrawEachColourOnItsOwnPage()
        {
            List<string> seps;
            Dictionary<string, float[]> spots;
            string pdf = Gen(true, new List<string> { "Gold", "Black", "Cyan" }, out seps, out spots);
            // The separations come back as Cyan, Black, Gold, not in the Gold, Black, Cyan order
            // passed in.
            Assert.Equal(new[] { "Cyan", "Black", "Gold" }, seps);
            var info = new DoPageInfoClass();
            info.Open(pdf);
            Assert.Equal(seps, Enumerable.Range(1, 3).Select(info.GetSepName));
            info.Close();
            var r = new PdfReader(pdf);
            var pages = Enumerable.Range(1, 3).Select(p => Content(r, p)).ToArray();
            r.Close();
            // the text is black: on the Black page only; the polygon is gold: on the Gold page only
            Assert.Equal(new[] { false, true, false }, pages.Select(c => c.Contains("Tj")));
            Assert.Equal(new[] { false, false, true }, pages.Select(c => c.Split('\n').Any(l => l.Trim() == "f")));
            // Only the combined m1.pdf remains. No per-page file m1_1.pdf is left behind.
            Assert.False(File.Exists(Path.Combine(dir, "m1_1.pdf")));
        }
    }
}
