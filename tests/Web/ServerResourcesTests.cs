/*
 * Checks how the resource pages pass data along: source files added to a node's input are
 * reordered, listed and removed, and a page resource is read, rotated, tagged, copied into another
 * job's node and replaced. Jobs are made through `web.CreateJob`. Node and resource rows are
 * inserted straight into the database, and a page resource's `Tag` holds a serialized
 * `PagePDFInfo` with its box. Files live under jobs/<id in eight hex digits>.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Beldevo.Brabetra.Stock;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>
    /// The workflow server's answers on resources, node input and pages, asked over HTTP as the
    /// client asks: what one act writes, another reads.
    /// </summary>
    [Collection("registry")]
    public class ServerResourcesTests : IClassFixture<WebHost>
    {
        readonly WebHost web;

        public ServerResourcesTests(WebHost web)
        {
            this.web = web;
        }

        int CreateJob()
        {
            int id = web.CreateJob("res" + DateTime.Now.Ticks.ToString("x"));
            // left from an earlier run on another database
            string dir = web.Server("jobs/" + id.ToString("X8"));
            // `File.Delete` does nothing when the file is absent, so only the folder needs an
            // existence check.
            File.Delete(Path.Combine(dir, "ResFacts.xml"));
            if (Directory.Exists(Path.Combine(dir, "Pages")))
                Directory.Delete(Path.Combine(dir, "Pages"), true);
            return id;
        }

        /// <summary>A two-page A4 PDF with the preview and thumbnail of its page 2 beside it.</summary>
        static void TwoPagesWithPreviews(string pdf)
        {
            using (var fs = File.Create(pdf))
            {
                var doc = new Document(PageSize.A4);
                PdfWriter.GetInstance(doc, fs);
                doc.Open();
                doc.Add(new Paragraph("one"));
                doc.NewPage();
                doc.Add(new Paragraph("two"));
                doc.Close();
            }
            // The previews are 20 × 10 so that a later rotation shows as 10 × 20. Their names
            // follow <pdf name>_p0002_Pre.jpg and _Tmb.jpg.
            foreach (string kind in new[] { "Pre", "Tmb" })
                using (var bmp = new Bitmap(20, 10))
                    bmp.Save(Path.Combine(Path.GetDirectoryName(pdf), Path.GetFileNameWithoutExtension(pdf) + "_p0002_" + kind + ".jpg"));
        }

        static int CreateNode(int jobID)
        {
            return Convert.ToInt32(PagesTests.Sql("INSERT INTO Nodes (NodeID, JobID, NodeType, BBox) VALUES (10, @p0, 0, '0 0 0 0'); SELECT SCOPE_IDENTITY()", jobID));
        }

        [Fact]
        public void SourceFilesGoIntoTheNodeInputWhichIsReorderedReadAndThinned()
        {
            int job = CreateJob(), node = CreateNode(job);
            string q = "local.aspx?jobID=" + job + "&nodeID=" + node + "&act=";
            string a = @"C:\in\a" + DateTime.Now.Ticks + ".ps", b = @"C:\in\b" + DateTime.Now.Ticks + ".ps";
            // Splitting on '\n' yields 4 parts: the status, one line per file and the empty tail
            // after the last newline.
            string[] added = web.Get(q + "addSrcFile", a + "\n" + b + "\n").Split('\n');
            Assert.Equal(4, added.Length);
            string idA = added[1].Split('|')[0], idB = added[2].Split('|')[0];
            Assert.Matches(@"^\d+\|1\|[-0-9T:]+\|0\|0\|\|0$", added[1]);

            // The body lists b before a, naming them "back" and "front". The input then lists them
            // in that order.
            Assert.Equal("0\n", web.Get(q + "save", idB + "|back\n" + idA + "|front\n"));
            Assert.Matches("^0\n" + idB + @"\|1\|[^|]+\|0\|0\|back\|0" + "\n" + idA + @"\|1\|[^|]+\|0\|0\|front\|0" + "\n$", web.Get(q + "input"));
            // `sortType=1` puts a first, unlike the saved order.
            Assert.StartsWith("0\n" + idA + "|", web.Get(q + "input&sortType=1"));
            Assert.Equal("0\n[" + idA + "]\nPathName=" + a + "\nJobID=" + job + "\n", web.Get(q + "resDetail", idA + "\n"));

            Assert.Equal("0\n0\n", web.Get(q + "deleteHotfolderRes", idB + "\n"));
            // Only a remains, still named "front".
            Assert.Matches("^0\n" + idA + @"\|[^\n]+\|front\|0" + "\n$", web.Get(q + "input"));
        }

        [Fact]
        public void APageIsReadTurnedPartedCopiedIntoANodeAndReplaced()
        {
            int job = CreateJob();
            string hex = job.ToString("X8"), pdf = web.Server("jobs/" + hex + "/doc.pdf");
            TwoPagesWithPreviews(pdf);
            var tag = new StringWriter();
            // The declaration is left out so the `Tag` column holds just the element.
            using (var w = XmlWriter.Create(tag, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new DataContractSerializer(typeof(PagePDFInfo)).WriteObject(w, new PagePDFInfo { BBox = new float[] { 0, 0, 595, 842 } });
            // Backslashes and "|2" make the name the server form of page 2 of doc.pdf, with type
            // 3.
            int page = Convert.ToInt32(PagesTests.Sql("INSERT INTO Resources (Name, Type, JobID, NodeID, LastUpdate, Tag) VALUES (@p0, 3, @p1, 0, GETDATE(), @p2); SELECT SCOPE_IDENTITY()",
                pdf.Replace('/', '\\') + "|2", job, tag.ToString()));

            string view = "ResourceInfo.aspx?act=viewpage&jobID=" + job + "&resID=";
            string info = web.Get(view + page);
            Assert.Contains(@"\jobs\" + hex + "\\doc.pdf\nPageNumber=2\n", info);
            Assert.Contains("PDFVersion=1.", info);
            Assert.Contains("X1=595\nY1=842\n", info);
            // The body asks for one resource to be turned by 90.
            Assert.Equal("0\nModify BBox in DataBase successfully\nRotate Success\n",
                web.Get("pdfrotate.aspx?act=rotate&jobID=" + job, "[Resource_Count]\nCount=1\n[Rotate]\nRotate=90\n[Res]\nResID0=" + page + "\n"));
            // The file's page 2 and its previews are turned; the steps' files are gone.
            var reader = new PdfReader(pdf);
            // Only page 2 is turned and reads 270, while page 1 stays at 0.
            Assert.Equal(new[] { 2, 0, 270 }, new[] { reader.NumberOfPages, reader.GetPageRotation(1), reader.GetPageRotation(2) });
            reader.Close();
            using (var pre = new Bitmap(web.Server("jobs/" + hex + "/doc_p0002_Pre.jpg")))
                Assert.Equal(new Size(10, 20), pre.Size);
            // Only doc.pdf and its two previews remain: 3 files.
            Assert.Equal(3, Directory.GetFiles(web.Server("jobs/" + hex), "doc*").Length);
            // The stored box is swapped to 842 × 595.
            Assert.Contains("X1=842\nY1=595\n", web.Get(view + page));
            Assert.Equal("0\n0\n", web.Get("local.aspx?act=customPart&partName=cover&jobID=" + job, page + "\n"));

            int other = CreateJob(), node = CreateNode(other);
            Assert.Equal("0\n", web.Get("PdfRes.aspx?act=preCopy&NodeID=" + node, page + "\n"));
            string copy = web.Get("PdfRes.aspx?act=copy&UserID=1&NodeID=" + node, page + "\n").Split('\n')[1];
            // `preCopy` answers empty before the copy and the file name after it.
            Assert.Equal("0\ndoc.pdf\n", web.Get("PdfRes.aspx?act=preCopy&NodeID=" + node, page + "\n"));
            info = web.Get(view + copy);
            // The copy lands in the other job's Pages folder and keeps page 2 and the turned box.
            Assert.Contains(@"\jobs\" + other.ToString("X8") + "\\Pages\\doc.pdf\nPageNumber=2\n", info);
            Assert.Contains("X1=842\nY1=595\n", info);
            // The "cover" part name set on the source travels with the copy.
            Assert.Contains("\nPartName=cover\n", web.Get("local.aspx?act=resDetail&jobID=" + other, copy + "\n"));
            Assert.StartsWith("0\n" + copy + "|3|", web.Get("local.aspx?act=input&jobID=" + other + "&nodeID=" + node));

            Assert.Equal("0\n0\n", web.Get("replace.aspx?act=ReplaceResource&user=tester&jobID=" + job, page + "|" + copy + "\n"));
            // The log line holds the page, the file, its page numbers, the part "cover", the
            // replacing file, the user and a timestamp.
            Assert.Matches("^0\n" + page + @"\|[^|]+doc.pdf\|2\|2\|0\|0\|0\|[^|]+\|cover\|doc.pdf\|tester\|[-0-9T:]+" + "\n$",
                web.Get("replace.aspx?act=GetReplacedLog&jobID=" + job));
            Assert.Contains("\nReplacedByName=doc.pdf\n", web.Get("local.aspx?act=resDetail&isReplace=true&jobID=" + job, page + "\n"));
        }
    }
}
