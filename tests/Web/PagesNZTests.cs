/*
 * Drives the web service's pages through the shared WebHost fixture: Get sends an action URL with
 * an optional body, and Server maps a server-relative path to its place on disk. Each test seeds
 * files or database rows, calls a sequence of actions and checks the reply text. Most replies
 * start with a status line, 0 on success and -1 on failure, followed by data. Several tests also
 * check that path arguments using .. to leave their folder are refused. The class shares server
 * folders and database tables with other tests, so each test uses its own names.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>The web service's pages N–Z, each job asked over HTTP as the client asks it.</summary>
    [Collection("registry")]
    public class PagesNZTests : IClassFixture<WebHost>
    {
        /// <summary>
        /// IClassFixture gives all tests in the class one WebHost, so anything one test leaves on
        /// disk or in the database is visible to the next.
        /// </summary>
        readonly WebHost web;

        public PagesNZTests(WebHost web)
        {
            this.web = web;
        }

        /// <summary>
        /// Escapes a Windows path for a query string; backslashes become %5C, so the page receives
        /// the path as typed.
        /// </summary>
        static string P(string windowsPath)
        {
            return Uri.EscapeDataString(windowsPath);
        }

        [Fact]
        public void NumberPreviewDrawsTheNumberOnABlankPage()
        {
            // The page keeps job 123 under the folder named by its eight-digit hex form, 0000007B;
            // jobs 124 and 125 below follow the same rule.
            Directory.CreateDirectory(web.Server("jobs/0000007B/Pages"));
            string jpg = web.Server("jobs/0000007B/Pages/blank_addNumber.jpg");
            // Removing an older preview first makes the later Bitmap read prove that this request
            // wrote the file.
            File.Delete(jpg);
            // Page 1, left top corner 20 mm / 30 mm in, 4 digits from 12, prefix "No.", 18 pt, red.
            string ini = "[JTPParams_AutoNumber]\nJTPParams_SetNumCount=1\n[AutoNumber_NumberSet]\n"
                + "NumberParams0=1\tLeftUp\t4\t12\tNo.\t\t20\t30\t18\t2\t0\t0\t0\t0\t0\t255 0 0\n";
            string reply = web.Get("NumberPreview.aspx?act=numberpreview&jobID=123&pageIndex=0", ini);
            Assert.StartsWith("0\n", reply);
            Assert.EndsWith(@"\jobs\0000007B\Pages\blank_addNumber.jpg", reply);
            using (var bmp = new Bitmap(jpg))
            {
                Assert.Equal(595, bmp.Width);
                // Only the left 300 columns are scanned. A pixel with strong red and little green
                // or blue counts as part of the number.
                int inside = 0, outside = 0;
                for (int y = 0; y < bmp.Height; y += 1)
                    for (int x = 0; x < 300; x += 1)
                    {
                        Color c = bmp.GetPixel(x, y);
                        if (c.R > 180 && c.G < 90 && c.B < 90)
                        {
                            // The box x 50 to 159, y 80 to 109 brackets 20 mm and 30 mm, about 57
                            // and 85 points, at one pixel per point.
                            if (x >= 50 && x < 160 && y >= 80 && y < 110) inside++;
                            else outside++;
                        }
                    }
                Assert.True(inside > 50, "red pixels of the number: " + inside);
                // Any red pixel outside the box fails the test, so a misplaced number cannot pass.
                Assert.Equal(0, outside);
            }
        }

        [Fact]
        public void ReportedJobsAreFoundAndReset()
        {
            const string q = "reportjobover.aspx?jobName=webjob&act=";
            Assert.Equal("0\n", web.Get(q + "report"));
            // The first check follows report and must be true; the second follows reset and must
            // be false.
            Assert.Equal("0\ntrue\n", web.Get(q + "checkjobstatus"));
            Assert.Equal("0\n", web.Get(q + "resetjobstatus"));
            Assert.Equal("0\nfalse\n", web.Get(q + "checkjobstatus"));
        }

        [Fact]
        public void PreflightReportsAreListedAndDeleted()
        {
            string dir = web.Server("jobs/0000007C/Pages");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "p1_Report.XML"), "<r/>");
            File.WriteAllText(Path.Combine(dir, "p1.pdf"), "");
            // Only the _Report.XML file is listed; p1.pdf in the same folder is left out.
            Assert.Equal("0\np1_Report.XML\n", web.Get("PreflightReport.aspx?act=getReportList&jobID=124"));
            Assert.Equal("0\n", web.Get("PreflightReport.aspx?act=deleteReport&jobID=124&reportFile=p1_Report.XML"));
            Assert.False(File.Exists(Path.Combine(dir, "p1_Report.XML")));
        }

        [Fact]
        public void RemoteFilesAreWrittenListedMovedAndDeleted()
        {
            const string q = "RemoteFS.aspx?act=";
            // Clears what an earlier run left behind; the reply is not checked, since the folder
            // may not exist.
            web.Get(q + "delete&path=" + P(@"Upload\webfs"));
            Assert.Equal("0\n", web.Get(q + "mkdir&path=" + P(@"Upload\webfs")));
            Assert.Equal("0\n", web.Get(q + "upload&path=" + P(@"Upload\webfs\a.txt"), "hello"));
            Assert.Equal("0\n", web.Get(q + "setmetadata&path=" + P(@"Upload\webfs\a.txt"), "[a.txt]\nOwner=web\n"));
            Assert.Contains("Owner=web", web.Get(q + "getmetadata&path=" + P(@"Upload\webfs\a.txt")));
            // The destination folder sub does not exist yet, and the later listing shows it, so
            // copyfile creates it.
            Assert.Equal("0\n", web.Get(q + "copyfile&path=" + P(@"Upload\webfs\a.txt") + "&destpath=" + P(@"Upload\webfs\sub\b.txt")));
            Assert.Equal("0\n", web.Get(q + "move&path=" + P(@"Upload\webfs\a.txt") + "&destpath=" + P(@"Upload\webfs\c.txt")));
            // The listing is INI text: a Dirs section and a Files section, each with its entries
            // and a Number count. After the move, only c.txt is at the top.
            Assert.Equal("0\n[Dirs]\nNumber=1\nDir0=sub\n[Files]\nFile0=c.txt\nNumber=1\n", web.Get(q + "list&path=" + P(@"Upload\webfs")));
            Assert.Equal("0\nhello", web.Get(q + "download&path=" + P(@"Upload\webfs\c.txt")));
            // a.txt is gone because move renamed it to c.txt.
            Assert.Equal("0\nfalse\n", web.Get(q + "exists&path=" + P(@"Upload\webfs\a.txt")));
            // Upload\..\SERVER climbs out of the upload area, so the page answers -1 with no data.
            Assert.Equal("-1\n", web.Get(q + "list&path=" + P(@"Upload\..\SERVER")));
            Assert.Equal("0\n", web.Get(q + "delete&path=" + P(@"Upload\webfs")));
            // The delete removes the folder together with sub and c.txt.
            Assert.False(Directory.Exists(web.Server("Upload/webfs")));
        }

        [Fact]
        public void RoomInfoAnswersTheFreeSpaceAndTheAlert()
        {
            // The reply lines are the status, the free space in megabytes, and the alert level.
            string[] reply = web.Get("RoomInfo.aspx?act=getJobRoomSize").Split('\n');
            Assert.Equal("0", reply[0]);
            DriveInfo drive = null;
            // Picks the drive whose root is the longest prefix of the jobs folder, which is the
            // drive that holds it.
            foreach (DriveInfo d in DriveInfo.GetDrives())
                if (web.Server("jobs").StartsWith(d.RootDirectory.FullName) && (drive == null || d.RootDirectory.FullName.Length > drive.RootDirectory.FullName.Length))
                    drive = d;
            // Bytes divided by 1024 * 1024 give megabytes; the ±512 MB window allows for other
            // writes between the server's reading and this one.
            long free = drive.AvailableFreeSpace / (1024 * 1024);
            Assert.InRange(long.Parse(reply[1]), free - 512, free + 512);
            Assert.Equal("500", reply[2]);
        }

        [Fact]
        public void SpotCatalogsAreWrittenReadAndModified()
        {
            const string q = "SpecialColor.aspx?catalog=webcat&act=";
            // appendMode=true adds the body's spots A and B to the catalog webcat.
            Assert.Equal("0\n", web.Get(q + "addCustomSpotTable&appendMode=true", "<Spots><Spot Name=\"A\" Value=\"1 2 3 4\"/><Spot Name=\"B\" Value=\"5 6 7 8\"/></Spots>"));
            // Spot names come as body lines, and each is answered as name:c:m:y:k.
            Assert.Equal("0\nB:5:6:7:8\n", web.Get("SpecialColor.aspx?act=getSpotValueFromCustom&catName=webcat", "B\n"));
            // Changes A to all 9s and adds C; the list below shows A changed, B untouched, C new,
            // and 0.5 kept as written.
            Assert.Equal("0\n", web.Get("ResourceInfo.aspx?act=modifypage&jobID=5&catName=webcat", "[SpecialColor]\nSpot0=A|9|9|9|9|0\nSpot1=C|1|0.5|1|1|0\n"));
            Assert.Equal("0\nA:9:9:9:9\nB:5:6:7:8\nC:1:0.5:1:1\n", web.Get(q + "getSpotColorList"));
            // A catalog name containing .. is refused with a message instead of naming a file
            // outside the spot folder.
            Assert.StartsWith("-1\nInvalid catalog name", web.Get("SpecialColor.aspx?act=getSpotColorList&catalog=" + P(@"..\..\x")));
            Assert.Equal("0\n", web.Get(q + "removeCustomSpotTable"));
            // Removing the catalog deletes its .spt file.
            Assert.False(File.Exists(web.Server("SERVER/Resources/Spots/webcat.spt")));
        }

        [Fact]
        public void SpecialColorsAreKeptInTheDatabase()
        {
            // Eight random hex characters keep each run's colour apart in the shared table.
            string name = "Web" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string added = web.Get("SpecialColor.aspx?act=insert&colorname=" + name + "&colorc=0&colorm=100&colory=90&colork=0&colorAngle=15&type=7");
            Assert.StartsWith("specialcolor Start\ncolorid=", added);
            // The second reply line is colorid=<id>; cutting off the prefix leaves the id used by
            // the later calls.
            string id = added.Split('\n')[1].Substring("colorid=".Length);
            Assert.Contains("colorid=" + id + "\ncolorname=" + name + "\ncolorc=0\ncolorm=100\n", web.Get("SpecialColor.aspx?act=refresh&type=7"));
            // SpotColor.aspx updates by name, and getSpotValue reads c, m, y and k back one per
            // line.
            Assert.Equal("0\n", web.Get("SpotColor.aspx?act=update&name=" + name + "&c=1&m=2&y=3&k=4&angle=45&type=7"));
            Assert.Equal("0\n1\n2\n3\n4\n", web.Get("SpecialColor.aspx?act=getSpotValue&spotName=" + name));
            // The reply is not checked; the refresh that follows proves the row is gone.
            web.Get("SpecialColor.aspx?act=delete&colorid=" + id);
            Assert.DoesNotContain("colorname=" + name, web.Get("SpecialColor.aspx?act=refresh&type=7"));
        }

        [Fact]
        public void SpotRulesAreConvertedFromTheRipFormat()
        {
            const string q = "SpotColor.aspx?act=";
            Assert.Equal("0\n0\n", web.Get(q + "uploadRule&ruleName=webrule&mode=0", "[SpotEdit]\nBase=Base/0/0.09/2/55.45/0\nSub=Sub/1/Base\nSec=Sec/2\n"));
            // Worked: Base/0/0.09/2/55.45/0 drops its repeated name and becomes mode 0, then its
            // values joined by colons. Sub/1/Base keeps mode 1 and Base's name and copies Base's
            // values. Sec/2 keeps only mode 2.
            Assert.Equal("0\n[SpotColorRule]\nBase=0/0.09:2:55.45:0\nSub=1/Base/0.09:2:55.45:0\nSec=2\n", web.Get(q + "getRulesData&ruleFile=webrule"));
            // The body lists names to look up; only existing ones come back, so webrule is
            // answered and none is not.
            Assert.Equal("0\nwebrule\n", web.Get(q + "checkExists", "webrule\nnone\n"));
            // The .. path makes the page throw, and the reply carries -1 and the exception text.
            Assert.StartsWith("-1\nSystem.Exception: Illegal Argument Exception", web.Get(q + "getRulesData&ruleFile=" + P(@"..\..\x")));
            web.Get(q + "removeRules", "webrule\n");
            // Entries read name@..., so the absence of webrule@ proves the rule was removed.
            Assert.DoesNotContain("webrule@", web.Get(q + "getRuleFileList"));
        }

        [Fact]
        public void ToneCurvesAreListedBySeparation()
        {
            // The curve files are written straight to disk without insert, so the listing must
            // come from the files' Separation attribute.
            string dir = web.Server("SERVER/Resources/TuneCurve");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "webgray.xml"), "<TransferCurve Separation=\"Gray\"/>");
            File.WriteAllText(Path.Combine(dir, "webcyan.xml"), "<TransferCurve Separation=\"Cyan\"/>");
            // Splitting on newline and colon gives bare names. A Gray curve is listed as gray, not
            // as CMYK.
            Assert.Contains("webgray", web.Get("ToneCurve.aspx?act=getGrayCurve").Split('\n', ':'));
            Assert.DoesNotContain("webgray", web.Get("ToneCurve.aspx?act=getCmykCurve").Split('\n', ':'));
        }

        [Fact]
        public void ColorToneCurvesAreInsertedAndLoaded()
        {
            // Hex ticks give a fresh curve name each run.
            string name = "webtc" + DateTime.Now.Ticks.ToString("x");
            string id = web.Get("ToneCurve.aspx?act=insert&CurveType=1&DirectValue=1&Creator=tester&CurveName=" + name
                + "&StandardSeparation=" + P("(Cyan) 123 0 0 255") + "&SpotSeparation=" + P("(Red) 456 0 0 128"));
            // The reply is id= with a positive number and a newline; Substring(3) drops the id=
            // prefix.
            Assert.Matches("^id=[1-9][0-9]*\n$", id);
            string curve = web.Get("ToneCurve.aspx?act=loadColorToneCurve&ID=" + id.Substring(3).Trim());
            Assert.Contains("\nCurveName=" + name + "\nCreator=tester\n", curve);
            Assert.Contains("\nCurveType=1\n", curve);
            // The loaded curve lists its separations numbered from 0, with a count per kind.
            // Negative is empty because the insert set none.
            Assert.EndsWith("\nDirectValue=1\nNegative=\nIsToneCurve=False\nStandardSeparation0=(Cyan) 123 0 0 255\n"
                + "SpotSeparation0=(Red) 456 0 0 128\nStandardNumbers=1\nSpotNumbers=1\n", curve);
            // Insert writes <name>.xml into TuneCurve, which the test removes itself.
            File.Delete(web.Server("SERVER/Resources/TuneCurve/" + name + ".xml"));

            // A curve of standard separations alone; an update that fails keeps its file.
            string gray = name + "g", file = web.Server("SERVER/Resources/TuneCurve/" + gray + ".xml");
            Assert.Matches("^id=[1-9][0-9]*\n$", web.Get("ToneCurve.aspx?act=insert&CurveType=1&DirectValue=1&Creator=tester&CurveName=" + gray
                + "&StandardSeparation=" + P("(Gray) 123 0 0 255")));
            // This update answers -1, and the file read next still names the Gray separation.
            Assert.StartsWith("-1\n", web.Get("ToneCurve.aspx?act=update&SameValue=1&DirectValue=1&curveName=" + gray + "&StandardSeparation=Gray"));
            Assert.Contains("Separation=\"Gray\"", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void ProcessHistoryIsBackedUpRestoredIntoElecrocBakAndListed()
        {
            string des = "web" + DateTime.Now.Ticks.ToString("x");
            // Seeds a Process row for job 7 and takes its new key from SCOPE_IDENTITY; the
            // trailing arguments fill @p0, @p1 in order.
            int proc = Convert.ToInt32(PagesTests.Sql("INSERT INTO Process (JobID, SubmitTime, Priority, UpdatePrioTime) VALUES (7, @p0, 1, @p0); SELECT SCOPE_IDENTITY()", DateTime.Now));
            PagesTests.Sql("INSERT INTO RunInfo (JobID, ProcessID, JTPID, SubModule, ReportTime, Quality, Des) VALUES (7, @p0, 3, 'web', @p1, 0, @p2)",
                proc, new DateTime(2026, 5, 1, 8, 0, 0), des);
            Assert.Equal("0\n", web.Get("ProcessInfo.aspx?act=bakDataTable"));
            // The dump is tab-separated, with times written to milliseconds.
            Assert.Contains("\t7\t" + proc + "\t3\tweb\t2026-05-01 08:00:00.000\t0\t" + des + "\n", File.ReadAllText(web.Server("SERVER/TiffTemp/RunInfo.txt")));
            // Loads the dump into the backup database, which the type=bak query below reads.
            Assert.Equal("0\n0\n", web.Get("ProcessInfo.aspx?act=restoreDataToDB"));
            string q = "ProcessInfo.aspx?act=getruninfo&type=bak&infoid=0&processid=" + proc;
            // Fields are joined by ||, and the time comes back without milliseconds.
            Assert.EndsWith("||3||2026-05-01 08:00:00||0||" + des + "\n", web.Get(q));

            // A client's history file replaces the table's rows.
            string row = "4242\t7\t" + proc + "\t3\tweb\t2026-05-02 09:00:00.000\t2\tback\n";
            // mode=0 with a body replaces the table's rows, so only the row with ID 4242 remains.
            Assert.Equal("0\n0\n", web.Get("ProcessInfo.aspx?act=restoreDataTable&mode=0&name=RunInfo.txt", row));
            Assert.Equal("getprocessruninfo Start\n4242||3||2026-05-02 09:00:00||2||back\n", web.Get(q));

            // JTP 901 is a fixed ID, so any row left by an earlier run is removed before the
            // insert.
            PagesTests.Sql("DELETE ElecrocBak..JTPs WHERE JTPID = 901");
            PagesTests.Sql("INSERT INTO ElecrocBak..JTPs (JTPID, JTPName, JTPType, MachineName, WorkCLSID, SetUpCLSID, JTPStatus) VALUES (901, N'webbak', 5, N'm', @p0, @p0, 1)", Guid.Empty);
            // listbakjtp reads its rows from the backup database's JTPs table.
            Assert.Contains("\nJtpID=901\nName=webbak\n", web.Get("JTPProerty.aspx?act=listbakjtp"));
        }

        [Fact]
        public void PdfsAreUploadedIntoTheFolderOfTheClientsJob()
        {
            using (var c = new SqlConnection("Data Source=127.0.0.1,1433;Initial Catalog=Elecroc;User ID=sa;Password=sa;Encrypt=false;Pooling=false"))
            {
                c.Open();
                // Adds a job named gdiprint only when none exists, so repeated runs create no
                // duplicates.
                if ((int)new SqlCommand("SELECT COUNT(*) FROM Jobs WHERE JobName LIKE 'gdiprint%'", c).ExecuteScalar() == 0)
                    new SqlCommand("INSERT INTO Jobs (JobName, PlanFinishTime) VALUES (N'gdiprint', '2026-01-01')", c).ExecuteNonQuery();
            }
            // The upload name's leading ArtWork_10 becomes the folder, and its trailing a.pdf
            // becomes the file name.
            string pdf = web.Server("Upload/ArtWork_10/a.pdf");
            File.Delete(pdf);
            const string q = "SubmitPrintJob.aspx?act=UploadPdfFileViaHttp&Name=ArtWork_10_000502_1_a.pdf&Finished=1&Append=";
            Assert.Equal("0\nArtWork_10_000502_1_a.pdf", web.Get(q + "0", "%PDF"));
            // Append=1 adds its body to the end of the file, so the two bodies join into %PDF-1.4.
            web.Get(q + "1", "-1.4");
            Assert.Equal("%PDF-1.4", File.ReadAllText(pdf));
        }

        [Fact]
        public void ProofCurvesAreSavedListedReplacedAndRemoved()
        {
            const string q = "ProofManager.aspx?curveType=PROOF_TONE_CMYK&act=";
            // curveType in q applies the same curve kind to every action below.
            Assert.Equal("0\n", web.Get(q + "addProofCurve&curveName=webproof", "<Curve Points='0,0 100,100'/>"));
            // Entries read name@ followed by a timestamp beginning with four year digits.
            Assert.Matches(@"\nwebproof@\d{4}-", web.Get(q + "getProofCurveList"));
            Assert.Contains("\nwebproof\n", web.Get("ProofManager.aspx?act=getToneCurveList"));
            Assert.Equal("0\nwebproof\n", web.Get(q + "checkProofCurveExists", "webproof\nnone\n"));
            // Importing under the same name replaces the curve; the read returns the new points
            // re-serialised with double quotes.
            Assert.Equal("0\n", web.Get(q + "importProofCurve&fileName=webproof", "<Curve Points='0,0 100,90'/>"));
            Assert.Equal("<Curve Points=\"0,0 100,90\" />\n", web.Get(q + "getProofToneCurve&curveName=webproof"));
            // A .. name is refused with an ArgumentException.
            Assert.StartsWith("-1\nSystem.ArgumentException: Invalid path", web.Get(q + "addProofCurve&curveName=" + P(@"..\..\x"), "<C/>"));
            Assert.Equal("0\n", web.Get(q + "removeProofCurve&curveName=webproof"));
            Assert.DoesNotContain("webproof", web.Get(q + "getProofCurveList"));
        }

        [Fact]
        public void ProofSpotTablesAreSavedCheckedReplacedAndDeleted()
        {
            const string q = "ProofManager.aspx?act=";
            Assert.Equal("0\n", web.Get(q + "saveProofSpotTable&tableName=webspots", "<Spots><Spot Name='A'/></Spots>"));
            // Spot tables are listed like curves, as name@timestamp.
            Assert.Matches(@"\nwebspots@\d{4}-", web.Get(q + "getProofSpotFileList"));
            Assert.Equal("0\nwebspots\n", web.Get(q + "checkExists", "webspots\nnone\n"));
            Assert.Equal("0\n", web.Get(q + "importProofSpotTable&fileName=webspots", "<Spots/>"));
            // Export returns the imported table re-serialised, so <Spots/> comes back as <Spots
            // />.
            Assert.Equal("<Spots />\n", web.Get(q + "exportProofSpotTable&fileName=webspots"));
            Assert.Equal("0\n", web.Get(q + "delProofSpotTable&tableName=webspots"));
            // Deleting the table removes its .pspt file beside the .spt catalogs.
            Assert.False(File.Exists(web.Server("SERVER/Resources/Spots/webspots.pspt")));
        }

        [Fact]
        public void ColorCorrectionsAreImportedListedReadAndRemoved()
        {
            const string q = "ProofManager.aspx?jtpID=9&ccName=webcc&act=";
            string dir = web.Server("SERVER/Resources/Proof2/ColorCorrection/9/");
            // ColorSet.ini is told whether the colour correction is remote.
            Assert.Equal("0\n", web.Get(q + "importCC&fileName=ColorSet.ini&Remote=1", "[General_Infor]\r\nName=cc\r\n"));
            // The Remote=1 line is appended after the body, and the CRLF line ends are kept.
            Assert.Equal("[General_Infor]\r\nName=cc\r\nRemote=1\r\n", File.ReadAllText(dir + "webcc/ColorSet.ini"));
            Assert.Equal("0\n", web.Get(q + "importCC&fileName=a.cmf&Remote=0", "cmf"));
            Assert.Contains("\nwebcc\n", web.Get(q + "getColorCorrectionlist"));
            // Worked: ColorSet.ini is 26 bytes plus 10 for the added Remote=1 line, and a.cmf is 3
            // bytes, giving 39.
            Assert.Equal("0\n39\n", web.Get(q + "getCCSize"));
            Assert.Equal("0\nwebcc\n", web.Get(q + "checkCCExists", "webcc\nnone\n"));
            // A colour package's device parameters, read through the package library.
            File.WriteAllText(dir + "webpress.cmf", "[Device]\r\nName=press\r\n");
            // .cmf files in the jtpID folder are listed as name|timestamp.
            Assert.Matches(@"\nwebpress\.cmf\|\d{4}-", web.Get(q + "getAllCCInfo"));
            // path names the folder under the resources root, and jtpID the subfolder inside it.
            Assert.Contains("Name=press", web.Get("ProofManager.aspx?act=getColorCorrection&jtpID=9&ccName=webpress.cmf&path=" + P(@"Proof2\ColorCorrection\")));
            Assert.Equal("0\n", web.Get(q + "removeCC"));
            Assert.False(Directory.Exists(dir + "webcc"));
            // Resetting the proof node frees its colour correction.
            Directory.CreateDirectory(web.Server("jobs/0000007D"));
            File.WriteAllText(web.Server("jobs/0000007D/Node2.xml"), "<JDF><General_Infor CMFIsInUse='1'/></JDF>");
            // Resetting job 125's node 2 rewrites CMFIsInUse in Node2.xml to 0.
            Assert.Equal("0\n", web.Get("ProofManager.aspx?act=reset&jobID=125&nodeID=2"));
            Assert.Contains("CMFIsInUse=\"0\"", File.ReadAllText(web.Server("jobs/0000007D/Node2.xml")));
        }

        [Fact]
        public void ColorToolsSettingsAndProofDriversAreKept()
        {
            // This page answers a bare 0 without a newline.
            Assert.Equal("0", web.Get("ProofManager.aspx?act=saveColorTools", "[Device]\nName=web\n"));
            Assert.Contains("Name=web", File.ReadAllText(web.Server("SERVER/Sysdata/params.ini")));
            // The path comes back with no status line.
            Assert.EndsWith(@"\run\server\ColorTools", web.Get("ProofManager.aspx?act=getColorToolsPath"));
            Directory.CreateDirectory(web.Server("PostProof/Drivers"));
            File.WriteAllText(web.Server("PostProof/Drivers/webjet.ini"), "[Driver]\nName=webjet\n");
            // The driver INI is returned verbatim after the status line; a missing file gives -1.
            Assert.Equal("0\n[Driver]\nName=webjet\n", web.Get("ProofManager.aspx?act=getProofDriver&deviceType=webjet.ini"));
            Assert.Equal("-1\n", web.Get("ProofManager.aspx?act=getProofDriver&deviceType=none.ini"));
        }

        [Fact]
        public void PdfPagesAreRemovedWithTheirLinks()
        {
            // Creates a PDF resource for job 127 and links it to node 1 through NodeResIn.
            int res = Convert.ToInt32(PagesTests.Sql("INSERT INTO Resources (Name, Type, JobID, NodeID) VALUES ('p', 2, 127, 0); SELECT SCOPE_IDENTITY()"));
            PagesTests.Sql("INSERT INTO NodeResIn (NodeID, ResID, Inx) VALUES (1, @p0, 0)", res);
            Assert.Equal("0\n", web.Get("PdfRes.aspx?act=remove&jobID=127&ResID=" + res));
            // The sum of both counts is 0 only when remove deleted the resource and its link.
            Assert.Equal(0, Convert.ToInt32(PagesTests.Sql("SELECT (SELECT COUNT(*) FROM Resources WHERE ID = @p0) + (SELECT COUNT(*) FROM NodeResIn WHERE ResID = @p0)", res)));
            // A non-numeric body line makes changeColor answer -1 with the format exception's
            // message.
            Assert.Equal("-1\nInput string was not in a correct format.\n", web.Get("PdfRes.aspx?act=changeColor&color=1", "x\n"));
        }
    }
}
