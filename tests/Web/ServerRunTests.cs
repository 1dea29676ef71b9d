/*
 * Drives the workflow server end to end through its web pages. Each test makes a job with
 * CreateJob, writes a node's parameter file and database row with Node, and registers input PDFs
 * as resources with Res. It then either commits the node through Commit, which polls the Process
 * row until it finishes, or calls a tool page directly. The results are checked in the database
 * tables, in the PDFs and ticket left in the job's folder, and in further page answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>
    /// The workflow server stand-in running a node's JTP, composing, clipping and the PDF tools,
    /// asked through the web service's pages. The job, its nodes and their input are made in the
    /// database as the node pages would make them; the results are read in the database and the
    /// job's folder.
    /// </summary>
    [Collection("registry")]
    public class ServerRunTests : IClassFixture<WebHost>
    {
        readonly WebHost web;

        public ServerRunTests(WebHost web)
        {
            this.web = web;
        }

        static object Sql(string sql, params object[] args)
        {
            return PagesTests.Sql(sql, args);
        }

        int CreateJob(out string dir)
        {
            // The hex tick count keeps each job name distinct between runs.
            int id = web.CreateJob("run" + DateTime.Now.Ticks.ToString("x"));
            // The job's folder is named by its ID as eight hex digits, so job 126 gets
            // "jobs/0000007E".
            dir = web.Server("jobs/" + id.ToString("X8"));
            return id;
        }

        /// <summary>A PDF of pages 190 x 300, each a filled rectangle.</summary>
        internal static string Pdf(string dir, string name, int pages)
        {
            // Each page is 190 x 300 with one filled rectangle from (10,10), 170 wide and 280
            // high, so every page has content to compare.
            string path = Path.Combine(dir, name);
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var doc = new Document(new iTextSharp.text.Rectangle(190, 300));
                var writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                for (int i = 0; i < pages; i++)
                {
                    doc.NewPage();
                    writer.DirectContent.Rectangle(10, 10, 170, 280);
                    writer.DirectContent.Fill();
                }
                doc.Close();
            }
            return path;
        }

        /// <summary>A node of the JTP of the type that the stand-in registered, with its parameters.</summary>
        static int Node(int job, string dir, int number, int jtpType, string param)
        {
            // Finds the JTP row registered for this type; the node points at it through JtpID.
            int jtp = Convert.ToInt32(Sql("SELECT JTPID FROM JTPs WHERE JTPType = @p0", jtpType));
            // The parameter file goes into the job's folder as Node<number>.xml before the row
            // exists.
            File.WriteAllText(Path.Combine(dir, "Node" + number + ".xml"), param);
            // Returns the row's identity ID, which differs from the node number passed in; later
            // queries use this ID for NodeID and Nodes.ID.
            return Convert.ToInt32(Sql("INSERT INTO Nodes (NodeID, JobID, JtpID, NodeType) VALUES (@p0, @p1, @p2, @p3); SELECT SCOPE_IDENTITY()",
                number, job, jtp, jtpType));
        }

        internal static int Res(int job, string name, int type)
        {
            // The resource's name is the file path (for a page, the path followed by "|2"), with
            // NodeID 0, so it belongs to no node; the identity ID is returned.
            return Convert.ToInt32(Sql("INSERT INTO Resources (Name, Type, JobID, NodeID, LastUpdate) VALUES (@p0, @p1, @p2, 0, GETDATE()); SELECT SCOPE_IDENTITY()",
                name, type, job));
        }

        /// <summary>Commits the node through ProcessInfo's submit and waits for its process to end.</summary>
        int Commit(int job, int node, params int[] res)
        {
            // The POST body lists the input resource IDs, one per line.
            string answer = web.Get("ProcessInfo.aspx?act=submit&jobID=" + job + "&nodeID=" + node + "&userID=1", string.Join("\n", res));
            // A successful submit answers "0", a [Process] section and the new ProcID.
            Assert.Matches(@"^0\n\[Process\]\nProcID=\d+\n$", answer);
            int proc = int.Parse(Regex.Match(answer, @"ProcID=(\d+)").Groups[1].Value);
            // Polls FinishTag every half second for at most 240 tries, two minutes in all. The
            // process ID is returned even if the process has not finished, so the caller's asserts
            // decide the outcome.
            for (int i = 0; i < 240 && Convert.ToInt32(Sql("SELECT FinishTag FROM Process WHERE ProcessID = @p0", proc)) == 0; i++)
                Thread.Sleep(500);
            return proc;
        }

        /// <summary>Commits an imposition node (10) of the job on ImpoFixture's template, two PDFs of two pages its input.</summary>
        int Impose(int job, string dir, out int node)
        {
            // File.WriteAllText creates no folder, so the imposetpl folder must already exist in
            // the job's folder.
            string tpl = Path.Combine(dir, "imposetpl", "t.tpl");
            File.WriteAllText(tpl, Impo.ImpoFixture.Xml);
            // Node number 10 on JTP type 69; its parameters name the template file through a
            // FileSpec.
            node = Node(job, dir, 10, 69, "<JDF><ResourcePool><FZ_AutoImpositionParams><FZ_TemplateList><FileSpec FileName=\"" + tpl
                + "\"/></FZ_TemplateList></FZ_AutoImpositionParams></ResourcePool><JDF><ResourceLinkPool/></JDF></JDF>");
            // Two PDFs of two pages each give four input pages.
            return Commit(job, node, Res(job, Pdf(dir, "a.pdf", 2), 4), Res(job, Pdf(dir, "b.pdf", 2), 4));
        }

        [Fact]
        public void ImpositionCommitPutsTheInputPagesOnTheTemplatesSurfaces()
        {
            string dir;
            int job = CreateJob(out dir), node;
            int proc = Impose(job, dir, out node);

            // ErrorTag 0 means the process ended without error; the screening test expects 1.
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT ErrorTag FROM Process WHERE ProcessID = @p0", proc)));
            // The two type-8 resources are the surfaces whose names end in ".Front" and ".Back",
            // as the later queries pick them.
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT COUNT(*) FROM Resources WHERE NodeID = @p0 AND Type = 8", node)));
            // The merged output is named after node number 10 and holds one page per surface; the
            // width of 600 comes from the template.
            var reader = new PdfReader(Path.Combine(dir, "10_Surface.pdf"));
            Assert.Equal(2, reader.NumberOfPages);
            Assert.Equal(600, reader.GetPageSize(1).Width);
            reader.Close();
            // the rewritten ticket: the input pages (a.pdf's, then b.pdf's)
            var ticket = new XmlDocument();
            ticket.Load(Path.Combine(dir, "Proc" + proc + "_Node10.jdf"));
            // The rewritten ticket's input run list names each input page's file once, in commit
            // order.
            Assert.Equal(new[] { "a.pdf", "a.pdf", "b.pdf", "b.pdf" }, ticket.SelectNodes("//RunList[@ID='in_Page']//FileSpec").Cast<XmlElement>()
                .Select(o => Path.GetFileName(o.GetAttribute("FileName"))));
            Assert.EndsWith("10_Surface.pdf", ((XmlElement)ticket.SelectSingleNode("//RunList[@ID='out_Mark']//FileSpec")).GetAttribute("FileName"));
            // the first surface is the merged PDF's first page: its view and its detail's page
            int front = Convert.ToInt32(Sql("SELECT MIN(ID) FROM Resources WHERE NodeID = @p0 AND Type = 8 AND Name LIKE '%.Front'", node));
            Assert.Matches(@"\nSurfacePath=[^\n]*10_Surface\.pdf\n", web.Get("ResourceInfo.aspx?act=viewsurface&jobID=" + job + "&resID=" + front));
            // A surface's detail gives PdfResID, the page resource that the next request looks up.
            string page = Regex.Match(web.Get("local.aspx?act=resDetail&jobID=" + job, front + "\n"), @"\nPdfResID=(\d+)\n").Groups[1].Value;
            Assert.Matches(@"\nPathName=[^\n]*10_Surface\.pdf\nPageNo=1\n", web.Get("local.aspx?act=resDetail&jobID=" + job, page + "\n"));
        }

        [Fact]
        public void PdfToolMovesAnImposedSurfaceAsItsPageOfTheMergedPdf()
        {
            string dir;
            int job = CreateJob(out dir), node;
            Impose(job, dir, out node);
            int back = Convert.ToInt32(Sql("SELECT ID FROM Resources WHERE NodeID = @p0 AND Type = 8 AND Name LIKE '%.Back'", node));
            // addNode answers "0" and then the new node's ID on the second line.
            int tool = int.Parse(web.Get("PDFTool.aspx?act=addNode&jobID=" + job).Split('\n')[1]);
            // imposFlag=1 with an empty source file name makes the page take its source from the
            // surface resource. The destination is 40 points larger each way (600 + 2·20 = 640,
            // 400 + 2·20 = 440), so the page is shifted by 20 points on each side.
            Assert.Equal("0\nResult=0\n", web.Get("PDFTool.aspx?act=translatepage&jobID=" + job + "&nodeID=" + tool + "&resID=" + back + "&imposFlag=1"
                + "&srcPDFFileName=&dstName=moved&srcPageSizeX=600&srcPageSizeY=400&dstPageSizeX=640&dstPageSizeY=440&src2dstX=20&src2dstY=20"));
            // the back is the merged PDF's second page
            var merged = new PdfReader(Path.Combine(dir, "10_Surface.pdf"));
            var moved = new PdfReader(Path.Combine(dir, "moved.pdf"));
            // The moved page draws its source through form XObjects; Keys.Single() throws unless
            // there is exactly one.
            PdfDictionary forms = moved.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            // The form's stream bytes must equal the merged PDF's page-2 content, so the page is
            // placed unchanged.
            Assert.Equal(merged.GetPageContent(2), PdfReader.GetStreamBytes((PrStream)forms.GetAsStream(forms.Keys.Single())));
            merged.Close();
            moved.Close();
        }

        [Fact]
        public void ScreeningCommitEndsFailedOnTheLicence()
        {
            string dir;
            int job = CreateJob(out dir);
            // Node number 11 on JTP type 162 with an empty resource pool.
            int node = Node(job, dir, 11, 162, "<JDF><ResourcePool/><JDF><ResourceLinkPool/></JDF></JDF>");
            int proc = Commit(job, node, Res(job, Pdf(dir, "s.pdf", 1), 4));

            // The failed commit leaves ErrorTag 1, Oper status 4, and one RunInfo row of quality 2
            // whose description starts with "COMException".
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT ErrorTag FROM Process WHERE ProcessID = @p0", proc)));
            Assert.Equal(4, Convert.ToInt32(Sql("SELECT Status FROM Oper WHERE ProcessID = @p0", proc)));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM RunInfo WHERE ProcessID = @p0 AND Quality = 2 AND Des LIKE 'COMException%'", proc)));
            int jtp = Convert.ToInt32(Sql("SELECT JtpID FROM Nodes WHERE ID = @p0", node));
            // Running that JTP directly through JTPCtrl answers "-1".
            Assert.Equal("-1\n", web.Get("JTPCtrl.aspx?act=run&processorID=" + jtp));
        }

        [Fact]
        public void UpdatingAnFMScreeningNodeTakesTheJTPsDefaultScreens()
        {
            string dir;
            int job = CreateJob(out dir);
            // The skeleton ties node 12, alias fm, to JTP type 162, so updateNodes treats
            // Node12.xml as that JTP's parameters.
            File.WriteAllText(Path.Combine(dir, "Skeleton.xml"), "<Skeleton><Node NodeID='12' Alias='fm'><JtpRef JtpType='162'/></Node></Skeleton>");
            File.WriteAllText(Path.Combine(dir, "Node12.xml"), "<JDF><ResourcePool><ScreeningParams><ScreenSelector Separation='Cyan' ScreeningFamily='Beldevo_FM'/></ScreeningParams></ResourcePool></JDF>");
            // The answer line joins the JTP type, the alias and the screen values it found and
            // used.
            Assert.Equal("0\n162|fm|ScreenShapeParameter|Beldevo_FM|defalut\n", web.Get("archive2.aspx?act=updateNodes&jobID=" + job + "&versionNum=4.6&arcType=EN&versionType=4.6"));
            var param = new XmlDocument();
            param.Load(Path.Combine(dir, "Node12.xml"));
            // The single Cyan selector is replaced by four selectors, each with family Round.
            Assert.Equal(new[] { "Round", "Round", "Round", "Round" }, param.SelectNodes("/JDF/ResourcePool/ScreeningParams/ScreenSelector").Cast<XmlElement>().Select(o => o.GetAttribute("ScreeningFamily")));
        }

        [Fact]
        public void ComposeLaysTheSurfaceXmlOutAsTheNodesSurface()
        {
            string dir;
            int job = CreateJob(out dir);
            string added = web.Get("Composer.aspx?act=addNode&jobID=" + job);
            int node = int.Parse(added.Split('\n')[1]);
            string xml = Path.Combine(dir, "cover.xml");
            // A 400 x 300 front surface with one comment element, the text "($JOB)", moved 10,20
            // by its transform.
            File.WriteAllText(xml, "<Surface Name=\"Cover\" SigNo=\"1\" SheetNo=\"1\" Side=\"Front\" EnableProofLine=\"false\" Width=\"400\" Height=\"300\""
                + " PreviewImageResolution=\"36\" PreSep=\"false\" TplName=\"cover.tpl\" Type=\"Traditional\">"
                + "<Element id=\"m1\" Type=\"Comment\" Enabled=\"true\" Transform=\"1 0 0 1 10 20\"><GraphicsOperations>"
                + "<SetBrushColor Color=\"0,0,0,1\"/><DrawText Text=\"($JOB)\" X=\"0\" Y=\"0\" Width=\"200\" Height=\"20\" Unit=\"10\"/>"
                + "</GraphicsOperations></Element></Surface>");
            // The XML path is escaped because it holds slashes and may hold other characters that
            // must not break the query.
            string answer = web.Get("Composer.aspx?act=doCompose&nodeID=" + node + "&xmlPathName=" + Uri.EscapeDataString(xml));
            // The answer holds the new resource ID and the full name of the preview file.
            Match m = Regex.Match(answer, @"^0\n1\n\[ComposeInfo\]\nID=(\d+)\nPreviewFullName=(.+)\n$");
            Assert.True(m.Success, answer);
            // The answer's path uses backslashes; they are turned into slashes before File.Exists
            // checks it.
            Assert.True(File.Exists(m.Groups[2].Value.Replace('\\', '/')), answer);
            Assert.Equal(8, Convert.ToInt32(Sql("SELECT Type FROM Resources WHERE ID = @p0", int.Parse(m.Groups[1].Value))));
            // The surface PDF draws the comment with ($JOB) as the job's name: its glyphs read through the font's ToUnicode map.
            var reader = new PdfReader(Path.Combine(dir, "Cover_Front.pdf"));
            string text = null, cmap = null;
            // Walks every object in the cross-reference table, because the font's CMap and the
            // page content are separate streams.
            for (int i = 1; i < reader.XrefSize; i++)
            {
                var stream = reader.GetPdfObject(i) as PrStream;
                // Code page 28591 maps each byte to one char, so the binary glyph codes survive as
                // chars; objects that are not streams read as "".
                string body = stream == null ? "" : Encoding.GetEncoding(28591).GetString(PdfReader.GetStreamBytes(stream));
                // A stream with "beginbfrange" is the ToUnicode CMap; a stream that sets a font
                // with " Tf" is the page content, whose Tj string operand is kept with its
                // backslash escapes undone. If several streams match, the last one read wins.
                if (body.Contains("beginbfrange"))
                    cmap = body;
                else if (body.Contains(" Tf\n"))
                    text = Regex.Replace(Regex.Match(body, @"\((.*)\)Tj").Groups[1].Value, @"\\(.)", "$1");
            }
            reader.Close();
            // Keeps only bfrange entries whose start and end codes are equal, such as
            // <0005><0005><004A>, mapping glyph 5 to the char 0x4A.
            var map = Regex.Matches(cmap, "<(....)><\\1><(....)>").Cast<Match>().ToDictionary(o => Convert.ToInt32(o.Groups[1].Value, 16), o => (char)Convert.ToInt32(o.Groups[2].Value, 16));
            // Each glyph takes two bytes, high byte first; bytes 0x00 and 0x05 give glyph 5. The
            // decoded string must equal the job's name, which shows that $JOB was replaced.
            Assert.Equal(Sql("SELECT JobName FROM Jobs WHERE JobID = @p0", job), string.Concat(Enumerable.Range(0, text.Length / 2).Select(i => map[text[2 * i] << 8 | text[2 * i + 1]])));
        }

        [Fact]
        public void ClipWritesThePagesRectangleAsTheNodesOutput()
        {
            string dir;
            int job = CreateJob(out dir);
            // Type 3, named by the PDF's path followed by "|2".
            int page = Res(job, Pdf(dir, "c.pdf", 2) + "|2", 3);
            // The tick suffix keeps the clip's file name new on each run, so isexisting first
            // answers 0.
            string clip = "clip" + DateTime.Now.Ticks.ToString("x"), q = "PdfClip.aspx?act=";
            int node = int.Parse(web.Get(q + "addNode&jobID=" + job).Split('\n')[1]);
            Assert.Equal("0\n", web.Get(q + "writeRefIn&nodeID=" + node, page.ToString()));
            Assert.Equal("0\n0\n", web.Get(q + "isexisting&nodeID=" + node + "&resID=" + page + "&name=" + clip));
            // The rectangle x=10, y=20, 100 wide and 50 high becomes the page box 10,20 to 110,70,
            // as checked below.
            Assert.Equal("0\nResult=0\n", web.Get(q + "doClip&nodeID=" + node + "&resID=" + page + "&newName=" + clip + "&x=10&y=20&width=100&height=50"));
            // After the clip, the same name is reported as existing.
            Assert.Equal("0\n1\n", web.Get(q + "isexisting&nodeID=" + node + "&resID=" + page + "&name=" + clip));
            var reader = new PdfReader(Path.Combine(dir, clip + ".pdf"));
            Assert.Equal(new[] { 10f, 20f, 110f, 70f }, new[] { reader.GetPageSize(1).Left, reader.GetPageSize(1).Bottom, reader.GetPageSize(1).Right, reader.GetPageSize(1).Top });
            reader.Close();
            // Exactly one resource of the node is named after the clip's file.
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM Resources WHERE NodeID = @p0 AND Name LIKE @p1", node, "%" + clip + ".pdf")));
            Assert.Equal(page, Convert.ToInt32(Sql("SELECT ResID FROM NodeResIn WHERE NodeID = @p0", node)));
        }

        [Fact]
        public void PdfToolTurnsAndScalesAPageIntoANewFile()
        {
            string dir;
            int job = CreateJob(out dir);
            // Pages are 190 x 300, so HorSize 95 and VerSize 150 halve them.
            int page = Res(job, Pdf(dir, "t.pdf", 3) + "|2", 3);
            int node = int.Parse(web.Get("PDFTool.aspx?act=addNode&jobID=" + job).Split('\n')[1]);
            string turned = "turned" + DateTime.Now.Ticks.ToString("x");
            // Only page 2 is written to the new file. The 90-degree turn swaps the halved sizes,
            // so the single page comes out 150 wide and 95 high.
            Assert.Equal("0\nResult=0\n", web.Get("PDFTool.aspx?act=rotatezoompage&jobID=" + job + "&nodeID=" + node + "&resID=" + page
                + "&imposFlag=0&PdfName=t&DstPdfName=" + turned + "&PageNo=2&HorSize=95&VerSize=150&Password=&Rotate=90&PDFFileName="));
            var reader = new PdfReader(Path.Combine(dir, turned + ".pdf"));
            Assert.Equal(1, reader.NumberOfPages);
            Assert.Equal(150f, reader.GetPageSize(1).Width);
            Assert.Equal(95f, reader.GetPageSize(1).Height);
            reader.Close();
            // The new file is registered as a resource of the tool node.
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM Resources WHERE NodeID = @p0 AND Name LIKE @p1", node, "%" + turned + ".pdf")));
        }
    }
}
