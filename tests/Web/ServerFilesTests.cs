/*
 * Checks, over HTTP, that the web pages read profiles, screen families, versions, output devices,
 * archive settings, INX imports, template folders and calibration curves from the run/server tree.
 * Each test writes the files or database rows a page needs, asks the page through WebHost and
 * compares the text answer. Answers listing paths are compared after turning backslashes into
 * slashes. WithFiles swaps a settings file's text for the length of one act and writes the old
 * text back afterwards, so a failed assertion still leaves the shared server tree as it was.
 */
using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>The acts that read the server's settings files, and those whose paths are mended
    /// for Mono's separators, asked over HTTP.</summary>
    [Collection("registry")]
    public class ServerFilesTests : IClassFixture<WebHost>
    {
        readonly WebHost web;

        public ServerFilesTests(WebHost web)
        {
            this.web = web;
        }

        /// <summary>
        /// Appends the current tick count in hex to the prefix, so each run gets a new job, folder
        /// or curve name and earlier leftovers on the server do not clash.
        /// </summary>
        static string Name(string prefix)
        {
            return prefix + DateTime.Now.Ticks.ToString("x");
        }

        /// <summary>Gives the pages the server's files (path, text, ...) for the act, then puts back what was there.</summary>
        void WithFiles(Action act, params string[] files)
        {
            // Only the even slots of kept are filled, mirroring the path positions in files. Each
            // path must already exist, since its old text is read before the new text is written,
            // and files must come in path/text pairs or files[i + 1] runs past the end.
            var kept = new string[files.Length];
            for (int i = 0; i < files.Length; i += 2)
            {
                kept[i] = File.ReadAllText(web.Server(files[i]));
                File.WriteAllText(web.Server(files[i]), files[i + 1]);
            }
            try
            {
                act();
            }
            finally
            {
                // Runs even when the act throws, so every swapped file gets its old text back.
                for (int i = 0; i < files.Length; i += 2)
                    File.WriteAllText(web.Server(files[i]), kept[i]);
            }
        }

        [Fact]
        public void ProfilesScreensAndOutputDevicesAreReadFromTheServersFiles()
        {
            File.WriteAllText(web.Server("SERVER/Resources/Proof2/SpotTable/t.pspt"), "<Spots/>");
            // The listing is compared with slashes, so the assertion holds whichever separator the
            // server answers with.
            Assert.Contains("/Resources/Proof2/SpotTable/t.pspt\n", web.Get("Archive/Archive.aspx?act=listProofSpotTable").Replace('\\', '/'));
            File.WriteAllText(web.Server("SERVER/Resources/profile/trap/t.tfc"), "trap");
            Assert.Contains("/Resources/profile/trap/t.tfc\n", web.Get("Archive/Archive.aspx?act=listTrapProfile").Replace('\\', '/'));
            // The RIP's CMF folder is there, with no JTP's files yet.
            Assert.Equal("0\n", web.Get("Archive/Archive.aspx?act=getRefResJtpInfo&refType=digital_cmf"));
            // Every screening family of the file, a missing attribute empty.
            WithFiles(() => Assert.Equal("0\nRound||AM\nFM20|FM 20um|FM\n", web.Get("JTPProerty.aspx?act=getCtpScreenFamily")),
                "SERVER/Sysdata/screen/dlctp/ScreenFamily.xml", "<L><G><ScreeningFamily Name='Round' Type='AM'/></G><ScreeningFamily Name='FM20' DisplayName='FM 20um' Type='FM'/></L>");
            // The proofer's families: those granted and of the FM/AM screening.
            WithFiles(() => Assert.Equal("0\n1|FM20|FM 20um\n", web.Get("CurveManager.aspx?act=getEagleFamScreen&jtpID=-3")),
                "SERVER/Sysdata/EagleFam2/grant.ini", "pc1:1,2\n",
                "SERVER/Sysdata/EagleFam2/Screen.xml", "<L><ScreeningFamily ID='1' Name='FM20' DisplayName='FM 20um' EagleFAM2='true'/>"
                + "<ScreeningFamily ID='2' Name='AM150' EagleFAM2='false'/><ScreeningFamily ID='3' Name='AM175' EagleFAM2='true'/></L>");
            // serverVersion.ini is swapped only for this request; the page answers with the
            // Version value of its [version] section.
            WithFiles(() => Assert.Equal("6.1.0.2\n", web.Get("verify.aspx?act=getServerVersion")), "SERVER/serverVersion.ini", "[version]\nVersion=6.1.0.2\n");

            // An output JTP of its own: its device's choices (jtpparam names them _para.xml) and its separations' order.
            const string device = "<OutputDevice><ProcessColorModelList/><ResolutionList Default='1200'><Resolution Value='1200'/></ResolutionList>"
                + "<MediaList><Media Name='Film' Dimmension='800 600'/></MediaList><ScreeningFamilyList/></OutputDevice>";
            // The same device is written under both casings, because on a case-sensitive file
            // system _Para.xml and _para.xml are separate files.
            File.WriteAllText(web.Server("SERVER/jtp/webout_Para.xml"), device);
            File.WriteAllText(web.Server("SERVER/jtp/webout_para.xml"), device);
            File.WriteAllText(web.Server("SERVER/jtp/webout.xml"), "<JDF><ResourcePool><RenderingParams><RenderingResolution/></RenderingParams><Media/>"
                + "<ColorantControl ProcessColorModel='DeviceCMYK'><ColorantOrder><SeparationSpec SeparationName='Black'/><SeparationSpec SeparationName='Cyan'/></ColorantOrder></ColorantControl>"
                + "<SeparationControlParams/><TransferCurvePool><TransferCurveSet/><TuneCurveSet/><IntendedCurveSet/><DotGainCurveSet/></TransferCurvePool>"
                + "<ScreeningParams/><ImageSetterParams/><InkZoneCalculationParams/><FZ_MarkParams/></ResourcePool></JDF>");
            string output = web.Get("loadOutputJTP.aspx?jtname=webout.xml");
            // The device's ResolutionList has Default 1200 and a single Resolution of 1200, which
            // gives both the Name and the Default lines.
            Assert.Contains("Resolution/Name=1200\nResolution/Default=1200\n", output);
            // The ColorantOrder lists Black before Cyan, and that order comes back as K>C.
            Assert.Contains("ColorantOrder=K>C\n", output);
            // The JTPs row points at jtp/webout.xml, so jtpparam can reach the output JTP by the
            // ID that the SELECT SCOPE_IDENTITY() returns.
            int jtp = Convert.ToInt32(PagesTests.Sql("INSERT INTO JTPs (JTPName, JTPType, WorkCLSID, XMLLoc, XMLName) VALUES ('out', 16, @p0, 'jtp/', 'webout.xml'); SELECT SCOPE_IDENTITY()", Guid.NewGuid()));
            // The parameter block is INI text escaped into the query string; attrName picks the
            // Media list of the device file.
            string param = Uri.EscapeDataString("[BasicParam]\noper=get\njtpID=" + jtp + "\nattrName=Media\nparamType=2\n");
            // The device has a single Media element, so the answer has param1 with its two
            // attributes and number=1.
            Assert.Equal("[ParamList]\nparam1=Name=Film|Dimmension=800 600\nnumber=1\n", web.Get("jtpparam.aspx?act=operparafilelist&param=" + param));
            // The backup's template names are relative to the server's setup folder.
            Directory.CreateDirectory(web.Server("SERVER/Template/" + jtp));
            // The template is placed under a folder named after the new JTP's ID.
            File.WriteAllText(web.Server("SERVER/Template/" + jtp + "/t.xml"), "<JDF/>");
            // The leading newline requires the relative path to stand on a line of its own after
            // the answer's earlier lines.
            Assert.Contains("\nSERVER/Template/" + jtp + "/t.xml\n", web.Get("BakMgr/Backup.aspx?act=getTpls").Replace('\\', '/'));
        }

        [Fact]
        public void AJobsPartsAreClearedOnTheServerThatArchiveSrvNames()
        {
            // Server("") gives the run/server root, where the job's export files are placed.
            string root = web.Server(""), name = Name("clr");
            // The two files differ in what they export: the first asks for FIT and PS, the second
            // for PDF.
            File.WriteAllText(Path.Combine(root, name + "_1.ini"), "[Export]\nFIT=1\nPS=1\n");
            File.WriteAllText(Path.Combine(root, name + "_2.ini"), "[Export]\nPDF=1\n");
            // The job's own section names this web service as its server (a line with a ':' is key:value).
            WithFiles(() => Assert.Equal("0\n0\n", web.Get("job.aspx?act=assoclearjob&jobName=" + name)),
                "ArchiveSrv.ini", File.ReadAllText(web.Server("ArchiveSrv.ini")) + "\n[" + name + "]\nServerName:" + new Uri(web.Url).Authority + "\n");
            // The export folder is named year-month-day with no zero padding, so a one-digit month
            // or day stays one digit.
            DateTime t = DateTime.Now;
            // The PDF export file is expected to be moved into the dated Export folder.
            Assert.True(File.Exists(Path.Combine(root, "Export", t.Year + "-" + t.Month + "-" + t.Day, name + "_2.ini")));
            // The FIT/PS file is expected to be gone from the root.
            Assert.False(File.Exists(Path.Combine(root, name + "_1.ini")));

            // A clear that fails (here the server has no ArchiveSrv.ini) does not answer 0.
            File.Move(web.Server("ArchiveSrv.ini"), web.Server("ArchiveSrv.kept"));
            // The settings file is moved back in finally, so later tests in the collection still
            // find ArchiveSrv.ini.
            try
            {
                Assert.StartsWith("ClearJobException", web.Get("job.aspx?act=clearjob&jobName=" + name));
            }
            finally
            {
                File.Move(web.Server("ArchiveSrv.kept"), web.Server("ArchiveSrv.ini"));
            }
        }

        [Fact]
        public void AnImportedInxGivesItsPages()
        {
            // Makes the job through job.aspx's create act, so the job's folder exists on the
            // server.
            int id = web.CreateJob(Name("inx"));
            // Builds a three-page A4 PDF in memory with iTextSharp, one paragraph per page, to
            // match the INX's TotalPages and PageRange.
            var pdf = new MemoryStream();
            var doc = new Document(PageSize.A4);
            PdfWriter.GetInstance(doc, pdf);
            doc.Open();
            for (int i = 1; i <= 3; i++)
            {
                doc.NewPage();
                doc.Add(new Paragraph("page " + i));
            }
            doc.Close();
            // The INX names a single file, a_1.pdf, holding pages 1 to 3.
            const string inx = "<INX><FileAttribute Num='1' TotalPages='3' TimeStamp='2026-01-01 10:00:00'>"
                + "<Num1><Name>a_1.pdf</Name><PageNum>3</PageNum><PageRange>1 3</PageRange></Num1></FileAttribute></INX>";
            // relativePath is a client Windows path; the list below shows that only its last
            // folder, paper, is kept.
            string q = "Inx.aspx?jobID=" + id + "&act=import&relativePath=" + Uri.EscapeDataString(@"C:\client\paper\");
            // The INX is posted as a.inx, and its PDF is then uploaded under the name the INX
            // gives it.
            Assert.Equal("0\n0\n", web.Get(q + "a.inx", inx));
            using (var client = new System.Net.WebClient())
                client.UploadData(web.Url + q + "a_1.pdf", pdf.ToArray());
            Assert.Contains("Name=a.inx\nRelativepath=paper\n", web.Get("Inx.aspx?act=getinxlist&jobID=" + id));

            string param = "[Contents]\nJobID=" + id + "\nRelativepath=paper\nInxName=a.inx\nStartpage=2\nEndpage=3\n";
            // Asks for pages 2 to 3; the Message carries the name of the preview file, which
            // starts with a_(2-3)_.
            Assert.StartsWith("0\n[Content]\nResult=0\nMessage=a_(2-3)_", web.Get("Inx.aspx?act=getinxpage&param=" + Uri.EscapeDataString(param)));
            // Job folders are named by the job ID as eight upper-case hex digits, so job 26 is
            // jobs/0000001A.
            string[] pages = Directory.GetFiles(web.Server("jobs/" + id.ToString("X8") + "/InxPreview"), "a_(2-3)_*.pdf");
            // Pages 2 to 3 of the three-page PDF make a two-page preview.
            Assert.Equal(2, new PdfReader(pages[0]).NumberOfPages);

            // Committing it registers the INX file as the job's resource made by the node.
            string inxDir = web.Server("jobs/" + id.ToString("X8") + "/INX/paper").Replace('/', '\\');
            // The path is sent with backslashes, as the client sends Windows paths.
            Assert.Equal("0\n0\n", web.Get("Inx.aspx?act=presubmit&jobID=" + id + "&nodeID=5&name=a.inx&path=" + Uri.EscapeDataString(inxDir)));
            Assert.Equal(5, Convert.ToInt32(PagesTests.Sql("SELECT NodeID FROM Resources WHERE Type = 7 AND JobID = @p0", id)));

            // Num gives the number of folders to delete, and Num0 names the one folder, paper.
            param = "[Contents]\nJobID=" + id + "\nNum=1\nNum0=paper\n";
            Assert.Equal("0\n[Content]\nResult=0\n\n", web.Get("Inx.aspx?act=deleteinxlist&param=" + Uri.EscapeDataString(param)));
            // Deleting the list removes the job's INX/paper folder from disk.
            Assert.False(Directory.Exists(web.Server("jobs/" + id.ToString("X8") + "/INX/paper")));
        }

        [Fact]
        public void ARenamedTemplateFolderTakesItsRowsAlong()
        {
            // The client names the folders as Windows paths.
            string name = Name("tpldir");
            // The old folder gets a subfolder, so the rename must carry rows below the folder
            // itself too.
            Directory.CreateDirectory(web.Server("Upload/" + name + "/old/sub"));
            // The folder path uses backslashes and ends with one, as the paths in the list answer
            // do.
            string dir = web.Server("Upload/" + name + "/").Replace('/', '\\');
            string q = "TemplateManager.aspx?act=upload&user=tplmgr&type=0&userid=1&path=";
            // Uploads the same template XML as t.tpl into old and as s.tpl into old\sub.
            web.Get(q + Uri.EscapeDataString(dir + "old\\") + "&filename=t.tpl", Impo.ImpoFixture.Xml);
            web.Get(q + Uri.EscapeDataString(dir + "old\\sub\\") + "&filename=s.tpl", Impo.ImpoFixture.Xml);

            Assert.Equal("0\n", web.Get("TemplateManager.aspx?act=renameTPLDir&path=" + Uri.EscapeDataString(dir + "old\\") + "&newPath=" + Uri.EscapeDataString(dir + "new\\")));
            string list = web.Get("TemplateManager.aspx?act=listtpl");
            // Renaming old to new replaces the path prefix of both rows, so the subfolder's row
            // reads new\sub.
            Assert.Contains("Name=t.tpl\nPath=" + dir + "new\\\n", list);
            Assert.Contains("Name=s.tpl\nPath=" + dir + "new\\sub\\\n", list);
            // No row may keep any path under the old folder.
            Assert.DoesNotContain(dir + "old\\", list);

            Assert.Equal("0\n", web.Get("TemplateManager.aspx?act=removeTPLDir&path=" + Uri.EscapeDataString(dir + "new\\")));
            // Removing the renamed folder takes all of the test's rows out of the list.
            Assert.DoesNotContain(dir, web.Get("TemplateManager.aspx?act=listtpl"));
        }

        [Fact]
        public void ColorTuneLoadsAStoredCalibrationCurve()
        {
            string name = Name("tune");
            // The curve row and the XML file share the curve's name, which links the ID to its
            // file in CalibrationCurve.
            int id = Convert.ToInt32(PagesTests.Sql("INSERT INTO Curve (CurveName, CurveType, IgnoreDotType) VALUES (@p0, 0, 1); SELECT SCOPE_IDENTITY()", name));
            string dir = web.Server("SERVER/Resources/CalibrationCurve");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name + ".xml"), "<Curve><TransferCurveSet DirectValue='1'>"
                + "<TransferCurve SpotColor='0' Separation='Cyan' Curve='0 0 1 1'/><TransferCurve SpotColor='1' Separation='Gold' Info='255' Curve='0 0 1 0.5'/>"
                + "</TransferCurveSet></Curve>");
            // loadcurve is given the row's ID.
            string curve = web.Get("ColorTune.aspx?act=loadcurve&id=" + id);
            Assert.StartsWith("[Calibration]\nID=" + id + "\nCurveName=" + name + "\n", curve);
            Assert.Contains("IgnoreDotType=1\n", curve);
            // Cyan, with SpotColor 0, goes to the standard list and Gold, with SpotColor 1, to the
            // spot list, so each count is 1. Gold's Info 255 follows its name, each line ends with
            // its curve's points, and DirectValue comes from the TransferCurveSet.
            Assert.EndsWith("DirectValue=1\nStandardSeparation0=(Cyan) 16777215 0 0 0 1 1\nSpotSeparation0=(Gold) 255 0 0 0 1 0.5\nStandardNumbers=1\nSpotNumbers=1\n", curve);
        }
    }
}
