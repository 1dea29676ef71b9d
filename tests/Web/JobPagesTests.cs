/*
 * Drives several job pages over HTTP and checks the files, database rows or PDFs each one leaves
 * behind. The tests cover copying TIFFs to the server, exporting a job to an archive and importing
 * it into another job, saving a calibration curve, listing resources, deleting missing fonts by
 * name, and merging separated pages. Jobs come from `web.CreateJob`, and their folders are
 * jobs/<id in eight hex digits>. Archive work runs in the background, so it is polled until the
 * progress answer reads "1".
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using iTextSharp.text.pdf;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>The TIFF archive, archiver, digital calibration, source resource, font and separation merge pages, each at its job.</summary>
    [Collection("registry")]
    public class JobPagesTests : IClassFixture<WebHost>
    {
        readonly WebHost web;

        public JobPagesTests(WebHost web)
        {
            this.web = web;
        }

        [Fact]
        public void TheTiffsOfAJobAreCopiedToTheServer()
        {
            // The job folder sits under PrinterJTP/Output_FrameBmp. The copy is expected under
            // SERVER/TiffTemp with the same folder name.
            string name = PagesTests.Name("tif"), dir = web.Server("PrinterJTP/Output_FrameBmp/" + name);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "f_Cyan.tif"), "dots");
            // The full local path is passed in the query, so it is escaped.
            Assert.Equal("0\n", web.Get("Archive/TiffArchive.aspx?act=copyTiffToServer&tiffPath=" + Uri.EscapeDataString(dir)));
            Assert.Equal("dots", File.ReadAllText(web.Server("SERVER/TiffTemp/" + name + "/f_Cyan.tif")));
        }

        [Fact]
        public void AJobIsExportedAndImportedIntoAnother()
        {
            int from = web.CreateJob(PagesTests.Name("exp")), to = web.CreateJob(PagesTests.Name("imp"));
            // `arc` is the export target in the user's upload folder. `file` is the path, relative
            // to the job folder, of the one file that should travel.
            string user = PagesTests.Name("u"), arc = web.Server("Upload/" + user + "/a.zip"), file = "/in/" + user;
            Directory.CreateDirectory(Path.GetDirectoryName(arc));
            // The format "X8" names job 26, for example, as "0000001A".
            Directory.CreateDirectory(web.Server("jobs/" + from.ToString("X8") + "/in"));
            File.WriteAllText(web.Server("jobs/" + from.ToString("X8") + file), "page");
            // Polls up to 100 times, 100 ms apart, so it waits about 10 s at most. It then reads
            // once more, so the caller's assert sees the final answer even when the wait ran out.
            Func<string, string> progress = id =>
            {
                for (int i = 0; i < 100 && web.Get("Archiver.aspx?act=GetProgress&ArcID=" + id) != "1"; i++)
                    Thread.Sleep(100);
                return web.Get("Archiver.aspx?act=GetProgress&ArcID=" + id);
            };

            // Export answers an empty body at once, and the work goes on under the `ArcID`.
            // Suffixing "e" and "i" keeps the export and import progress separate.
            Assert.Equal("", web.Get("Archiver.aspx?act=export&ArcID=" + user + "e&jobID=" + from + "&desfile=" + Uri.EscapeDataString(arc)));
            Assert.Equal("1", progress(user + "e"));
            // The import names only C:\a.zip and the user. The asserts below expect the archive in
            // that user's upload folder to be the one read.
            web.Get("Archiver.aspx?act=import&ArcID=" + user + "i&SrcFile=C:%5Ca.zip&jobID=" + to + "&UserID=" + user);
            Assert.Equal("1", progress(user + "i"));
            Assert.Equal("page", File.ReadAllText(web.Server("jobs/" + to.ToString("X8") + file)));
            // The archive is gone after the import.
            Assert.False(File.Exists(arc));
        }

        [Fact]
        public void ADigitalCalibrationCurveIsSavedAndListed()
        {
            string name = PagesTests.Name("calib");
            Assert.Equal("0\n", web.Get("DigitCalibManager.aspx?act=addDigiCalib&curveName=" + name, "<DigiCalib><Point In=\"50\" Out=\"42\"/></DigiCalib>"));
            // The saved .luv shows " />" with a space, so the page writes the XML back out rather
            // than storing the posted text.
            Assert.Contains("<Point In=\"50\" Out=\"42\" />", File.ReadAllText(web.Server("SERVER/Resources/DigiCalib/" + name + ".luv")));
            // Each list entry is expected as a line starting with the name followed by "@".
            Assert.Contains("\n" + name + "@", web.Get("DigitCalibManager.aspx?act=getDigiCalibList"));
        }

        [Fact]
        public void TheResourcesOfAJobAreListed()
        {
            int job = web.CreateJob(PagesTests.Name("src"));
            int file = ServerRunTests.Res(job, "a.pdf", 1), page = ServerRunTests.Res(job, "a.pdf|1", 3);
            // The page answers one line per resource, as id|type|…, with the file listed before
            // its page.
            Assert.Matches("^0\n" + file + @"\|1\|[^\n]+\n" + page + @"\|3\|[^\n]+\n$", web.Get("SourceRes.aspx?act=load&jobID=" + job));
        }

        [Fact]
        public void MissingFontsAreListedAndDeleted()
        {
            string a = PagesTests.Name("fa"), b = PagesTests.Name("fb");
            PagesTests.Sql("INSERT INTO LackFonts (LackFontName) VALUES (@p0); INSERT INTO LackFonts (LackFontName) VALUES (@p1)", a, b);
            // The font list is one line of names joined by '|'.
            string[] fonts = web.Get("font.aspx?act=getfonts").TrimEnd('\n').Split('|');
            Assert.Contains(a, fonts);
            Assert.Contains(b, fonts);
            web.Get("font.aspx?act=delbyname&lackfontname=" + a);
            Assert.Equal(0, Convert.ToInt32(PagesTests.Sql("SELECT COUNT(*) FROM LackFonts WHERE LackFontName = @p0", a)));
            // Deleting by name removes only that name's rows, so b's row stays.
            Assert.Equal(1, Convert.ToInt32(PagesTests.Sql("SELECT COUNT(*) FROM LackFonts WHERE LackFontName = @p0", b)));
        }

        [Fact]
        public void TheSeparationsOfEachPageAreMergedIntoOnePdf()
        {
            int job = web.CreateJob(PagesTests.Name("sep"));
            string dir = web.Server("jobs/" + job.ToString("X8")), pdl = Path.Combine(dir, "sep.pdf"), merged = PagesTests.Name("m");
            // Two pages, each separated into Cyan and Black: pages 1 and 3 are the first page's.
            var reader = new PdfReader(ServerRunTests.Pdf(dir, "plain.pdf", 4));
            for (int i = 1; i <= 4; i++)
            {
                var info = new PdfDictionary();
                // Pages 1 and 2 are marked Cyan and pages 3 and 4 Black. With a step of 2, pages 1
                // and 3 then make up the first page's pair.
                info.Put(new PdfName("DeviceColorant"), new PdfName(i <= 2 ? "Cyan" : "Black"));
                reader.GetPageN(i).Put(new PdfName("SeparationInfo"), info);
            }
            // Stamping rewrites the reader, with the added `SeparationInfo` dictionaries, into
            // sep.pdf.
            using (var fs = File.Create(pdl))
                new PdfStamper(reader, fs).Close();
            int res = ServerRunTests.Res(job, pdl, 1);
            string q = "pdfmerge.aspx?jobID=" + job + "&resID=" + res + "&act=";

            // "info" answers the file, its page range 1–4 and the separations it found.
            Assert.Equal("0\n" + pdl + "|1|4\nCyan|Black\n", web.Get(q + "info"));
            // `place_holder` is "#" escaped. The expected outputs are m1.pdf from pages 1 and 3
            // and m2.pdf from pages 2 and 4, with the number put in place of "#" in `dest_head`.
            Assert.Equal("0\n", web.Get(q + "merge&PDLFileName=" + Uri.EscapeDataString(pdl) + "&dest_head=" + Uri.EscapeDataString(dir + "/" + merged + "#.pdf")
                + "&source_begin=1&source_end=4&step=2&group=2&sep_list=Cyan|Black&place_holder=%23"));
            foreach (string n in new[] { "1", "2" })
            {
                var r = new PdfReader(Path.Combine(dir, merged + n + ".pdf"));
                Assert.Equal(2, r.NumberOfPages);
                // `PdfName.ToString()` keeps the leading slash, hence "/Cyan". Each output must
                // list Cyan then Black.
                Assert.Equal(new[] { "/Cyan", "/Black" }, new[] { 1, 2 }.Select(p => r.GetPageN(p).GetAsDict(new PdfName("SeparationInfo")).Get(new PdfName("DeviceColorant")).ToString()));
                r.Close();
            }
        }
    }
}
