/*
 * Exercises PDFTool.aspx: a template PDF is dropped in the tool's template folder, listed, sized,
 * placed on a job's page into a new PDF and deleted. Stamping is also refused when no stamp user
 * exists. The placement test learns the template folder from the page itself, and it checks the
 * output both on disk and in the Resources table.
 */
using System;
using System.IO;
using System.Text;
using iTextSharp.text.pdf;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>The PDF tool's templates and stamps, asked through PDFTool.aspx.</summary>
    [Collection("registry")]
    public class PdfToolTests : IClassFixture<WebHost>
    {
        readonly WebHost web;

        public PdfToolTests(WebHost web)
        {
            this.web = web;
        }

        [Fact]
        public void ATemplateIsListedPlacedOnAPageAndDeleted()
        {
            int job = web.CreateJob("tpl" + DateTime.Now.Ticks.ToString("x"));
            string dir = web.Server("jobs/" + job.ToString("X8"));
            // The resource names page 2 of a two-page PDF by the "path|2" form.
            int page = ServerRunTests.Res(job, ServerRunTests.Pdf(dir, "p.pdf", 2) + "|2", 3);
            // The second line of the answer is the new node's id.
            int node = int.Parse(web.Get("PDFTool.aspx?act=addNode&jobID=" + job).Split('\n')[1]);
            // The folder is on the third line. Its first five characters are dropped and
            // backslashes are turned into slashes.
            string folder = web.Get("PDFTool.aspx?act=gettplpath").Split('\n')[2].Substring(5).Replace('\\', '/');
            string name = "tpl" + DateTime.Now.Ticks.ToString("x"), q = "PDFTool.aspx?act=", placed = name + "_out";
            ServerRunTests.Pdf(folder, name + ".pdf", 1);

            Assert.Contains("\n" + name + "\n", web.Get(q + "gettpllist"));
            Assert.Equal("0\nWidth=190\nHeight=300\n", web.Get(q + "gettplpreviewsize&TplName=" + name));
            // "0\n0\n" means no resource of that name yet. After the submit, the same question
            // answers "0\n1\n".
            Assert.Equal("0\n0\n", web.Get(q + "isExisting&nodeID=" + node + "&name=" + placed));
            Assert.Equal("0\nResult=0\n", web.Get(q + "submit&jobID=" + job + "&nodeID=" + node + "&resID=" + page + "&imposFlag=0&PdfName=p&DstPdfName="
                + placed + "&PageNo=2&TplPath=" + name + "&StartX=20&StartY=30&Password=&PDFFileName=&ShowMode=0"));
            Assert.Equal("0\n1\n", web.Get(q + "isExisting&nodeID=" + node + "&name=" + placed));
            var reader = new PdfReader(Path.Combine(dir, placed + ".pdf"));
            Assert.Equal(1, reader.NumberOfPages);
            // The output page takes the template's height of 300, which matches the preview size
            // above.
            Assert.Equal(300f, reader.GetPageSize(1).Height);
            Assert.Equal(2, reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject).Keys.Count);
            // The template is drawn with a translation of 20, 30, which are the `StartX` and
            // `StartY` sent.
            Assert.Contains("1 0 0 1 20 30 cm", Encoding.ASCII.GetString(reader.GetPageContent(1)));
            reader.Close();
            // The placed PDF is also registered as one resource of the node.
            Assert.Equal(1, Convert.ToInt32(PagesTests.Sql("SELECT COUNT(*) FROM Resources WHERE NodeID = @p0 AND Name LIKE @p1", node, "%" + placed + ".pdf")));

            Assert.Equal("0\n[OperationInfo]\ninfo=0\n\n", web.Get(q + "deletetpl&TplName=" + name));
            Assert.False(File.Exists(Path.Combine(folder, name + ".pdf")));
            Assert.DoesNotContain("\n" + name + "\n", web.Get(q + "gettpllist"));
        }

        [Fact]
        public void StampingRefusesWithNoStampUser()
        {
            Assert.Equal("0\n[UserNames]\nnames=\n\n", web.Get("PDFTool.aspx?act=GetStampUsers&usertype=0"));
            // With no stamp user listed, the stamp request answers `Result=1`.
            Assert.Equal("0\nResult=1\n", web.Get("PDFTool.aspx?act=stamppdfex&jobID=1&nodeID=1&resID=0&imposFlag=0&name1=a&pass1=b&name2=&pass2="
                + "&time=1&times=1&stampids=1&stampxywhs=0,0,10,10&PdfName=p&DstPdfName=s&PageNo=1&PDFFileName=p.pdf&isRepeat=0"));
        }
    }
}
