/*
 * Builds small PDFs with iTextSharp and describes two sheet faces as placed objects. It merges
 * them with MergeSheetToPdf, then checks the PDF, the ticket ModifyJDF writes for it, the ticket
 * embedded by RunAfterImpose, and the final ticket. A second test merges separated pages one face
 * per file. A third runs the ImposeJTP through its platform interface against a ticket whose
 * template file does not exist, and checks the failure status and the last reports. The
 * constructor registers the services these classes find through ExtPoint, and Dispose removes the
 * working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Beldevo.Brabetra;
using Beldevo.Brabetra.JTP.Norm;
using Beldevo.Brabetra.JTP.SimpleJTP.Impose;
using Beldevo.Brabetra.Stock;
using Beldevo.Collections;
using Beldevo.Workflow.DigiPress.PlatformService;
using Beldevo.Workflow.Process;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace Brabetra.Tests.Impose
{
    /// <summary>
    /// The imposition's output without the database: the imposed surfaces merged into PDF
    /// (MergeSheetToPdf over MergePdf and the PDF component), the job ticket rewritten for them
    /// (ModifyJDF) and the ticket kept in the PDF (RunAfterImpose); and the JTP run by its platform
    /// up to a template that does not load. Paths are written with backslashes, as the product
    /// writes them (MONO_IOMAP=all).
    /// </summary>
    [Collection("services")]
    public class MergeTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own directory.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "impose-" + Guid.NewGuid().ToString("N"));

        public MergeTests()
        {
            Directory.CreateDirectory(dir);
            // What the host registers: the PDF opener, and the system paths unless it has them.
            ExtPoint.Services.Register<IPDFOpen>(new PDFSecurity());
            // Registered only if absent, so a path service registered earlier, possibly with
            // another root, stays in place for the rest of the run.
            if (ExtPoint.Services.Find<ISystemPath>() == null)
                ExtPoint.Services.Register<ISystemPath>(new Paths { Root = dir });
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Every job path is Root plus "Job&lt;id&gt;" and a trailing separator; the layout path is
        /// the same directory.
        /// </summary>
        class Paths : ISystemPath
        {
            public string Root;
            public string ServerRoot { get { return Root; } }
            public string JobPath(int jobID) { return Path.Combine(Root, "Job" + jobID) + Path.DirectorySeparatorChar; }
            public string JobLayoutPath(int jobID) { return JobPath(jobID); }
        }

        string B(string name)
        {
            // Returns a path under the test directory written with backslashes.
            return Path.Combine(dir, name).Replace('/', '\\');
        }

        /// <summary>
        /// One page of w x h with a rectangle inset by 10 and filled. When a spot name is given,
        /// the fill uses that spot colour with a CMYK alternate of 0, 0.2, 0.8, 0.
        /// </summary>
        string Pdf(string name, float w, float h, string spot)
        {
            using (var fs = new FileStream(B(name), FileMode.Create))
            {
                var doc = new Document(new Rectangle(w, h));
                var writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                if (spot != null)
                    writer.DirectContent.SetColorFill(new SpotColor(new PdfSpotColor(spot, 1f, new CmykColor(0f, 0.2f, 0.8f, 0f)), 1f));
                writer.DirectContent.Rectangle(10, 10, w - 20, h - 20);
                writer.DirectContent.Fill();
                doc.Close();
            }
            return B(name);
        }

        /// <summary>
        /// A page-1 object whose CTM and clip are space-separated strings with a 200 x 300 box.
        /// Passing separation names gives it separations, which the second test uses to get a
        /// separated merge.
        /// </summary>
        static PlaceObj Obj(string path, string ctm, string clip, bool mark, params string[] seps)
        {
            return new PlaceObj { PathName = path, PageNo = 1, CTM = ctm, ClipBox = clip, isMark = mark,
                PDFInfo = new PagePDFInfo { BBox = new float[] { 0, 0, 200, 300 }, SepColor = seps } };
        }

        /// <summary>
        /// One face of signature 1, sheet 1, on a 420 x 320 box; the label Front1 or Back1 names
        /// its file when faces are merged separately.
        /// </summary>
        static Surface Face(bool back, params PlaceObj[] objs)
        {
            string name = back ? "Back1" : "Front1";
            var s = new Surface { Name = Surface.BuildName(7, 2, 1, 1, back), Label = name };
            s.SetInfo(new SurfaceInfo { BBox = "0 0 420 320", DisplayName = name, SigNo = 1, SheetNo = 1, IsBack = back, Objs = objs });
            return s;
        }

        /// <summary>How many XObjects (placed pages) the page's content draws.</summary>
        static int Placed(PdfReader r, int page)
        {
            // Counts the " Do" operators in the page content, one per placed XObject.
            return System.Text.RegularExpressions.Regex.Matches(Encoding.ASCII.GetString(r.GetPageContent(page)), @"\sDo\b").Count;
        }

        [Fact]
        public void SurfacesMergeIntoThePdfThatTheTicketThenDescribes()
        {
            string a = Pdf("a.pdf", 200, 300, "Gold"), b = Pdf("b.pdf", 200, 300, null), m = Pdf("m.pdf", 420, 320, null);
            var faces = new List<Surface>
            {
                Face(false, Obj(a, "1 0 0 1 10 10", "10 10 210 310", false), Obj(b, "1 0 0 1 210 10", "210 10 410 310", false),
                    Obj(m, "1 0 0 1 0 0", "0 0 420 320", true)),
                Face(true, Obj(b, "1 0 0 1 10 10", "10 10 210 310", false)),
            };
            string merged = B("7_Surface.pdf");
            bool sep;
            List<string> names;
            // A return of 0 is success. With no separations, sep is false and only the combined
            // file is written.
            Assert.Equal(0, MergeSheetToPdf.MergeSheet(faces, merged, out sep, out names));
            Assert.False(sep);
            Assert.Equal(new[] { merged }, names);
            var reader = new PdfReader(merged);
            Assert.Equal(2, reader.NumberOfPages);
            // The merged page takes the face's 420-wide box. The front draws two pages and the
            // mark (3); the back draws one.
            Assert.Equal(420, reader.GetPageSize(1).Width);
            Assert.Equal(3, Placed(reader, 1));
            Assert.Equal(1, Placed(reader, 2));
            reader.Close();

            string jdf = B("7.jdf");
            // The ticket lists a and b in in_Page. The child node JTP3_2 links it as input, and
            // that node is where WriteToJDF sets the type.
            File.WriteAllText(jdf, "<JDF ID=\"Node7\" JobID=\"Book\"><ResourcePool><RunList ID=\"in_Page\" Class=\"Parameter\">"
                + "<Run><RunSeparation><LayoutElement FZ_PageNo=\"1\" ResID=\"11\"><FileSpec FileName=\"" + a + "\"/></LayoutElement></RunSeparation></Run>"
                + "<Run><RunSeparation><LayoutElement ResID=\"12\"><FileSpec FileName=\"" + b + "\"/></LayoutElement></RunSeparation></Run>"
                + "</RunList></ResourcePool><JDF ID=\"JTP3_2\"><ResourceLinkPool><RunListLink rRef=\"in_Page\" Usage=\"input\"/>"
                + "</ResourceLinkPool></JDF></JDF>");
            Assert.True(ModifyJDF.WriteToJDF(jdf, merged, faces, false, false, names));
            var doc = new XmlDocument();
            doc.Load(jdf);
            // One out_Mark page per face, numbered 1 and 2, clipped to the face box.
            var outPages = doc.SelectNodes("//RunList[@ID='out_Mark']/Run/RunSeparation/LayoutElement").Cast<XmlElement>().ToArray();
            Assert.Equal(new[] { "1", "2" }, outPages.Select(o => o.GetAttribute("FZ_PageNo")));
            Assert.Equal("0 0 420 320", outPages[0].GetAttribute("ClipPath"));
            var gold = (XmlElement)outPages[0].SelectSingleNode("SpotInfo[@FZ_SpotName='Gold']");
            // The Gold spot's yellow of 0.8 is stored as 0.796875, so the assertion matches that
            // exact text.
            Assert.Equal("0.796875", gold.GetAttribute("FZ_Yellow"));
            Assert.Equal("FZ_AutoImposition", ((XmlElement)doc.SelectSingleNode("/JDF/JDF")).GetAttribute("Type"));
            // Each Surface child is shown as the first letter of its element name plus its Ord.
            // The back's only page b reads C1 as on the front, so Ord follows the file's place in
            // in_Page, not its place on the face.
            var surfaces = doc.SelectNodes("//Layout[@ID='out_Layout']/Signature[@Name='1']/Sheet[@Name='1']/Surface").Cast<XmlElement>()
                .Select(s => s.GetAttribute("Side") + ":" + string.Join(" ", s.ChildNodes.Cast<XmlElement>().Select(o => o.Name[0] + o.GetAttribute("Ord"))));
            Assert.Equal(new[] { "Front:C0 C1 M0", "Back:C1" }, surfaces);
            // The mark PDF m is listed in its own in_Mark run list.
            Assert.Equal(m, ((XmlElement)doc.SelectSingleNode("//RunList[@ID='in_Mark']//FileSpec")).GetAttribute("FileName"));

            // Embeds the layout in the merged PDF's metadata without changing its pages.
            Assert.Equal(0, RunAfterImpose.WriteImposeTemplate(merged, jdf, names));
            reader = new PdfReader(merged);
            Assert.Contains("ImpLayout", Encoding.UTF8.GetString(reader.Metadata));
            Assert.Equal(2, reader.NumberOfPages);
            reader.Close();

            // The final ticket points both in_Page entries at the merged file and drops in_Mark,
            // Layout and out_Mark.
            Assert.True(ModifyJDF.GenerateLastJDF(jdf));
            doc.Load(jdf);
            Assert.Equal(new[] { merged, merged }, doc.SelectNodes("//RunList[@ID='in_Page']//FileSpec").Cast<XmlElement>().Select(o => o.GetAttribute("FileName")));
            Assert.Null(doc.SelectSingleNode("//RunList[@ID='in_Mark'] | //Layout | //RunList[@ID='out_Mark']"));
        }

        [Fact]
        public void SeparatedPagesMergeOneFaceAFileAndBlankFacesMergeNothing()
        {
            string a = Pdf("a.pdf", 200, 300, null);
            // The front page carries a Cyan separation and the back face has no objects.
            var faces = new List<Surface> { Face(false, Obj(a, "1 0 0 1 10 10", "10 10 210 310", false, "Cyan")), Face(true) };
            bool sep;
            List<string> names;
            Assert.Equal(0, MergeSheetToPdf.MergeSheet(faces, B("7_Surface.pdf"), out sep, out names));
            // A separated merge writes one file per face, named by its label, and no combined
            // file.
            Assert.True(sep);
            Assert.True(File.Exists(B("Front1.pdf")) && File.Exists(B("Back1.pdf")));
            Assert.False(File.Exists(B("7_Surface.pdf")));

            // no document page at all: nothing to merge
            Assert.Equal(1, MergeSheetToPdf.MergeSheet(new List<Surface> { Face(false, Obj("", "1 0 0 1 0 0", "0 0 0 0", false)) }, B("x.pdf"), out sep));
        }

        /// <summary>
        /// Gives the JTP fixed ids and the ticket path, collects its reports under a lock and
        /// signals Done when Complete is called.
        /// </summary>
        class Oper : IOper2
        {
            public string Jdf;
            public readonly List<string> Reports = new List<string>();
            public ItemStatus Status;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public void GetProcID(out uint procID) { procID = 5; }
            public void GetOperID(out uint operID) { operID = 1; }
            public void GetJDFile(out string pathName) { pathName = Jdf; }
            public void GetJobName(out string jobName) { jobName = "Book"; }
            public void GetJobRes(out IJobRes jobRes) { jobRes = null; }
            public void GetJobID(out uint jobID) { jobID = 3; }
            public void ReportOpInfo(string title, string message, byte type) { lock (Reports) Reports.Add(title + "|" + type + "|" + message); }
            public void ReportPrg(string progress) { }
            public void Complete(ItemStatus status) { Status = status; Done.Set(); }
        }

        [Fact]
        public void TheJTPRunsAnOperationUntilItsTemplateFailsToLoad()
        {
            // The ticket's template list names a file that does not exist in the test directory.
            var oper = new Oper { Jdf = B("9.jdf") };
            File.WriteAllText(oper.Jdf, "<JDF ID=\"Node7\" JobID=\"Book\"><ResourcePool><FZ_AutoImpositionParams><FZ_TemplateList>"
                + "<FileSpec FileName=\"" + B("missing.tplx") + "\"/></FZ_TemplateList></FZ_AutoImpositionParams></ResourcePool>"
                + "<JDF ID=\"JTP9_2\"><ResourceLinkPool/></JDF></JDF>");
            // ImposeJTP is created by reflection from MergePdf's assembly with nonPublic set to
            // true.
            var jtp = (IPlatformJTP)Activator.CreateInstance(typeof(MergePdf).Assembly.GetType("Beldevo.Brabetra.JTP.SimpleJTP.Impose.ImposeJTP"), true);
            // The JTP is initialized, given a slave host and connected before Run is called.
            jtp.Initialize();
            jtp.AddSlaveHost("here");
            jtp.ConnectPlatform(null, 9);
            jtp.Run(oper);
            // Completion is signalled through Complete; the test waits up to 20 seconds and fails
            // if it never comes.
            Assert.True(oper.Done.WaitOne(20000));
            jtp.Stop();
            Assert.Equal(ItemStatus.StatusFailed, oper.Status);
            // The last two reports are a type-0 report naming the template, then a type-2 report
            // titled Imposition that mentions the missing file.
            string[] reports = oper.Reports.Skip(oper.Reports.Count - 2).ToArray();
            Assert.EndsWith("|0|Template: " + B("missing.tplx"), reports[0]);
            Assert.StartsWith("Imposition|2|", reports[1]);
            Assert.Contains("missing.tplx", reports[1]);
        }
    }
}
