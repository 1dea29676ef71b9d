using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Beldevo.Brabetra;
using Beldevo.Brabetra.JTP.SimpleJTP.Impose;
using Beldevo.Brabetra.Stock;
using Beldevo.PDF;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace Brabetra.Tests.Impose
{
    /// <summary>
    /// The booklet imposition as its caller runs it (examples/BookletImpose): Initial for the
    /// database's machine (the SQL Server stand-in that .ci/run starts, as the tests' App.config
    /// names it), a job's pages registered through the data classes, the node's ticket, and Run on
    /// the shipped templates.
    /// </summary>
    public class BookletImposeTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "booklet-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>The numbers of the pages that a merged sheet draws, from left to right.</summary>
        static string Placed(PdfReader r, int page)
        {
            PdfDictionary xobjs = r.GetPageN(page).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            return string.Join(" ", Regex.Matches(Encoding.ASCII.GetString(r.GetPageContent(page)), @"(\S+) \S+ cm /(\S+) Do").Cast<Match>()
                .OrderBy(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture))
                .Select(m => Encoding.ASCII.GetString(PdfReader.GetStreamBytes((PrStream)xobjs.GetAsStream(new PdfName(m.Groups[2].Value)))))
                .Select(s => Regex.Match(s, @"\((P\d)\)").Groups[1].Value));
        }

        [Fact]
        public void FourPagesFoldIntoOneSheetInBookletOrder()
        {
            Directory.CreateDirectory(dir);
            string machine = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["Elecroc"].ConnectionString).DataSource;
            var booklet = new BookletImpose();
            Assert.True(booklet.Initial(machine));

            string pdf = Path.Combine(dir, "pages.pdf").Replace('/', '\\');
            using (var fs = new FileStream(pdf, FileMode.Create))
            {
                var doc = new Document(PageSize.A4);
                var writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                for (int i = 1; i <= 4; i++)
                {
                    doc.NewPage();
                    ColumnText.ShowTextAligned(writer.DirectContent, Element.ALIGN_CENTER, new Phrase("P" + i), 297, 400, 0);
                }
                doc.Close();
            }
            int jobID = 0;
            int[] pageIDs = null;
            DBTrans.ReadCommitted().AutoCommit(db =>
            {
                // A job as the job page makes it (its CreateJob procedure).
            string name = "booklet" + Guid.NewGuid().ToString("N").Substring(0, 8);
            db.Context.ExecuteCommand("CreateJob 1,{0},001,N'',N'',N'',N'','','1',N'test',1,0", name);
            jobID = db.Jobs().ToList().Single(o => o.JobName.Trim() == name).JobID;
                var info = new PageInfoClass(new DoPageInfoClass());
                info.OpenPDF(pdf);
                var pages = Enumerable.Range(1, 4).Select(i => PageFileExtension.WritePDFPage(db, (byte)ResTypeID.PagePDF, pdf, i, info)).ToList();
                info.ClosePDF();
                pages.ForEach(p => p.SetJobID(jobID));
                db.SubmitChanges();
                pageIDs = pages.Select(p => p.ID).ToArray();
            });
            string jdf = Path.Combine(dir, "booklet.jdf");
            File.WriteAllText(jdf, "<JDF ID=\"Node1\" JobID=\"Booklet\"><ResourcePool>"
                + "<FZ_AutoImpositionParams FZ_ImposeType=\"Booklet\" FZ_Binding=\"SaddleStitch\" FZ_Direction=\"Left\"/>"
                + "<RunList ID=\"in_Page\" Class=\"Parameter\">"
                + string.Concat(pageIDs.Select(id => "<Run><RunSeparation><LayoutElement ResID=\"" + id + "\"><FileSpec FileName=\"" + pdf
                    + "\"/></LayoutElement></RunSeparation></Run>"))
                + "</RunList></ResourcePool><JDF ID=\"JTP1_1\"><ResourceLinkPool><RunListLink rRef=\"in_Page\" Usage=\"input\"/>"
                + "</ResourceLinkPool></JDF></JDF>");

            string templates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "templates");
            Assert.Equal(0, booklet.Run(jdf, dir, templates, jobID, 7, 7, 1190.55f, 841.89f));

            var reader = new PdfReader(Path.Combine(Path.Combine(dir, "Surfaces"), "7_Surface.pdf"));
            Assert.Equal(2, reader.NumberOfPages);
            Assert.Equal(1190.55f, reader.GetPageSize(1).Width, 1);
            // Folded at the spine, the outside of the sheet reads 4|1 and the inside 2|3.
            Assert.Equal("P4 P1", Placed(reader, 1));
            Assert.Equal("P2 P3", Placed(reader, 2));
            reader.Close();
            // The ticket now takes the sheets as its pages.
            Assert.Contains("7_Surface.pdf", File.ReadAllText(jdf));
        }
    }
}
