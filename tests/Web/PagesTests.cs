/*
 * Drives the server's web pages over HTTP through the shared WebHost fixture and checks their
 * plain-text answers, whose first line is mostly a status code such as 0 or -1. Facts prepare what
 * they need themselves, either as files under the server folder found through web.Server or as
 * rows written with the Sql helper. They then call pages with web.Get, sometimes passing a second
 * argument as the request content, and check the reply, the files left behind or the database.
 * Generated names from Name keep one run's rows and folders apart from another's. All facts share
 * one server instance and one database.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>The pages of the jobs, resources and files, asked over HTTP as the client asks them.</summary>
    [Collection("registry")]
    public class PagesTests : IClassFixture<WebHost>
    {
        /// <summary>
        /// The one host of the class, created by xUnit and handed to the constructor; every fact
        /// talks to the same server through it.
        /// </summary>
        readonly WebHost web;

        public PagesTests(WebHost web)
        {
            this.web = web;
        }

        internal static object Sql(string sql, params object[] args)
        {
            using (var c = new SqlConnection("Data Source=127.0.0.1,1433;Initial Catalog=Elecroc;User ID=sa;Password=sa;Encrypt=false;Pooling=false"))
            {
                // Pooling is off in the connection string, so each call opens and closes a real
                // connection.
                c.Open();
                var cmd = new SqlCommand(sql, c);
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, args[i]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Appends the current tick count in hex to the prefix, e.g. "job" plus "8dc1a2b3f4e5d6c".
        /// Jobs, plans, users and tickets made by one run are thus unlikely to meet leftovers from
        /// another.
        /// </summary>
        internal static string Name(string prefix)
        {
            return prefix + DateTime.Now.Ticks.ToString("x");
        }

        [Fact]
        public void JobsAreCreatedListedAnnouncedAndTheirTemplatesCounted()
        {
            string name = Name("job");
            int id = web.CreateJob(name);
            // Job folders are named by the id as eight upper-case hex digits. Job 126, for
            // example, lives in jobs/0000007E.
            Assert.True(File.Exists(web.Server("jobs/" + id.ToString("X8") + "/jobinfo.ini")));
            // Each job entry is a block of key=value lines; the job must appear both in the policy
            // list for the user and in the plain list.
            Assert.Contains("JobID=" + id + "\nJobName=" + name + "\n", web.Get("job.aspx?act=loadPolicyJobs&user=administrator"));
            Assert.Contains("JobID=" + id + "\nJobName=" + name + "\n", web.Get("job.aspx?act=listjob"));
            // The answer is the status line followed by the id found for the name.
            Assert.Equal("0\n" + id + "\n", web.Get("archive2.aspx?act=getJobID&jobName=" + name));
            // Fetching from event 0 returns the event log as XML. The job's creation must appear
            // as a directory event carrying the id and the name as its two arguments.
            Assert.Matches("<Event ID=\"\\d+\" Type=\"EVT_BUILD_JOB_DIR\" Time=\"[^\"]+\">\\s*<Arg>" + id + "</Arg>\\s*<Arg>" + name + "</Arg>",
                web.Get("EventEntry.aspx?act=fetch&eventID=0"));

            // A template dropped straight into the job's imposetpl folder is found by the listing
            // without any registration call.
            File.WriteAllText(web.Server("jobs/" + id.ToString("X8") + "/imposetpl/a.tpl"), Impo.ImpoFixture.Xml);
            Assert.Contains("Name=a.tpl\n", web.Get("job.aspx?act=listtpl&jobID=" + id));
            Assert.Contains("PageNumber=4\n", web.Get("job.aspx?act=listtpl&jobID=" + id));
        }

        [Fact]
        public void UploadedTemplatesAreRegisteredWithTheirPageCounts()
        {
            string dir = web.Server("Upload/tplmgr/");
            Directory.CreateDirectory(dir);
            // The layout has a front surface with two content objects and a back surface with one.
            // The server is expected to count three pages from it.
            const string jdf = "<JDF Version='1.2'><ResourcePool><Layout><Signature><Sheet>"
                + "<Surface Side='Front' SurfaceContentsBox='0 0 20 10'><ContentObject Ord='0' CTM='1 0 0 1 0 0' ClipBox='0 0 10 10'/>"
                + "<ContentObject Ord='1' CTM='1 0 0 1 10 0' ClipBox='10 0 20 10'/></Surface>"
                + "<Surface Side='Back' SurfaceContentsBox='0 0 20 10'><ContentObject Ord='2' CTM='1 0 0 1 0 0' ClipBox='0 0 10 10'/></Surface>"
                + "</Sheet></Signature></Layout><RunList ID='Pages'/><RunList ID='Marks'/></ResourcePool></JDF>";
            // The upload query names the target folder as an escaped absolute path; the file name
            // is appended per call.
            string q = "TemplateManager.aspx?act=upload&user=tplmgr&type=0&userid=1&path=" + Uri.EscapeDataString(dir) + "&filename=";
            Assert.Equal("0\n", web.Get(q + "t.tpl", Impo.ImpoFixture.Xml));
            Assert.Equal("0\n", web.Get(q + "l.jdf", jdf));
            string list = web.Get("TemplateManager.aspx?act=listtpl");
            // (.*\n){2} skips the two lines between Path and PageNumber, so only the name, folder
            // and page count are pinned. The .tpl fixture counts 4 pages; the JDF counts 3, one
            // per content object.
            Assert.Matches(@"Name=t\.tpl\nPath=" + Regex.Escape(dir) + @"\n(.*\n){2}PageNumber=4\n", list);
            Assert.Matches(@"Name=l\.jdf\nPath=" + Regex.Escape(dir) + @"\n(.*\n){2}PageNumber=3\n", list);
        }

        [Fact]
        public void LicenceChecksRefuse()
        {
            // Every licence query here is expected to answer with its negative or zero form, each
            // page in its own format.
            Assert.Equal("-3\n", web.Get("verify.aspx?act=isAuthorized&clientName=pc1"));
            Assert.Equal("0\n0\n", web.Get("StdJDF/Licence.aspx?act=getLicence"));
            Assert.Equal("-1\n", web.Get("Inx.aspx?act=checklicence&address=pc1"));
            // The workflow server's licence answers: no dongle, no extended licence, no Compose licence.
            Assert.Equal("-1\n0\nNoDongle\n", web.Get("verify.aspx?act=getTimeDongleInfo"));
            Assert.Equal("0\n0\n", web.Get("StdJDF/Licence.aspx?act=getExtLicence"));
            Assert.Equal("0\n0\n", web.Get("Composer.aspx?act=getComposeLicense&jobID=1"));
        }

        [Fact]
        public void ClientsAreSavedListedAndKicked()
        {
            string guid = Name("g");
            // Saving a client by ip, machine name and guid answers 0. The list page then returns
            // it as JSON with those fields.
            Assert.Equal("0\n", web.Get("ClientManager.aspx?act=save&ip=127.0.0.1&machinename=pc1&guid=" + guid));
            Assert.Contains("\"machineName\":\"pc1\",\"guid\":\"" + guid + "\"", web.Get("ClientManager.aspx?act=list"));
            // Only the list afterwards is checked, not the kick's own answer.
            web.Get("ClientManager.aspx?act=kickbyguid&guid=" + guid);
            Assert.DoesNotContain(guid, web.Get("ClientManager.aspx?act=list"));
        }

        [Fact]
        public void NodeResourcesAreOrderedSortedByTimeAndDeleted()
        {
            // The job gives the node and its resources a valid JobID. The node row's own identity,
            // not NodeID 1, is what the pages receive as nodeID.
            int job = web.CreateJob(Name("res"));
            int node = Convert.ToInt32(Sql("INSERT INTO Nodes (NodeID, JobID) VALUES (1, @p0); SELECT SCOPE_IDENTITY()", job));
            var res = new int[3];
            // Three output resources get Inx 0, 1, 2 and run backwards in time. res[0] is the
            // newest (day 3) and res[2] the oldest (day 1), so a time sort reverses the insertion
            // order. Each one is also linked as an input of the node in NodeResIn.
            for (int i = 0; i < 3; i++)
            {
                res[i] = Convert.ToInt32(Sql("INSERT INTO Resources (Name, Type, JobID, NodeID, Inx, LastUpdate) VALUES ('r', 2, @p0, @p1, @p2, @p3); SELECT SCOPE_IDENTITY()",
                    job, node, i, new DateTime(2026, 1, 3 - i)));
                Sql("INSERT INTO NodeResIn (NodeID, ResID, Inx) VALUES (@p0, @p1, @p2)", node, res[i], i);
            }
            // Reads a resource's Inx, from Resources by ID or from NodeResIn by ResID.
            Func<string, int, object> inx = (table, r) => Sql("SELECT Inx FROM " + table + " WHERE " + (table == "Resources" ? "ID" : "ResID") + " = @p0", r);
            string q = "local.aspx?jobID=" + job + "&nodeID=" + node + "&act=";

            // The body lists ids one per line in the new order, and anything after a bar is
            // ignored for ordering. res[1], res[2], res[0] get positions 0, 1, 2, so read in array
            // order the Inx values are 2, 0, 1.
            Assert.Equal("0\n", web.Get(q + "saveoutput", res[1] + "|Page\n" + res[2] + "\n" + res[0] + "\n"));
            Assert.Equal(new object[] { 2, 0, 1 }, Array.ConvertAll(res, r => inx("Resources", r)));
            // A descending time sort puts the newest first: res[0]=0, res[1]=1, res[2]=2.
            web.Get(q + "sortoutput&descent=1");
            Assert.Equal(new object[] { 0, 1, 2 }, Array.ConvertAll(res, r => inx("Resources", r)));
            // The input sort, with no descent flag, orders by time ascending in NodeResIn. The
            // oldest res[2] takes 0 and res[0] takes 2, giving 2, 1, 0.
            web.Get(q + "sortinput");
            Assert.Equal(new object[] { 2, 1, 0 }, Array.ConvertAll(res, r => inx("NodeResIn", r)));

            // Deleting res[0] removes its row from Resources. An empty body is answered with the
            // "no resource" error.
            Assert.Equal("0\n0\n", web.Get(q + "deleteCheckLine", res[0] + "\n"));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM Resources WHERE ID = @p0", res[0])));
            Assert.StartsWith("-1\nno resource\n", web.Get(q + "deleteCheckLine", ""));
        }

        [Fact]
        public void InkSavePlansAreSavedExportedImportedAndDeleted()
        {
            // Two source profiles are written where the plan's ini points, relative to the icc
            // folder (cmyk\in.icc, cmyk\out.icc).
            string icc = web.Server("SERVER/Resources/profile/icc/cmyk/");
            Directory.CreateDirectory(icc);
            File.WriteAllText(icc + "in.icc", "cmyk profile");
            File.WriteAllText(icc + "out.icc", "press profile");
            string plan = Name("plan"), dir = web.Server("SERVER/Resources/profile/icc/inksave/" + plan + "/");
            string ini = "[ICC]\nCMYKInputIccFile=cmyk\\in.icc\nDestIccFile=cmyk\\out.icc\n[InkSave]\nTAC=300\n";
            string q = "InkSave.aspx?planName=" + plan + "&act=";

            // New parameters make the plan's profiles anew; the plan takes them when finished.
            Assert.Equal("0\n1\n", web.Get(q + "saveParams", ini));
            // After the first save, check reports True and the status is Finished at 100.
            Assert.Equal("0\nTrue\n", web.Get(q + "check"));
            Assert.Equal("0\nFinished|100\n", web.Get(q + "getStatus"));
            // Finish copies the input profile into the plan folder as cmyk_src, and check turns
            // False.
            web.Get(q + "finish");
            Assert.Equal("cmyk profile", File.ReadAllText(dir + "cmyk_src"));
            Assert.Equal("0\nFalse\n", web.Get(q + "check"));
            // Saving the same ini again answers 0, meaning nothing changed. Changing TAC from 300
            // to 280 answers 1.
            Assert.Equal("0\n0\n", web.Get(q + "saveParams", ini));
            Assert.Equal("0\n1\n", web.Get(q + "saveParams", ini.Replace("300", "280")));
            // Cancel drops the unfinished change, so the stored parameters still read TAC=300.
            web.Get(q + "cancel&force=false");
            Assert.Contains("TAC=300", web.Get(q + "getParams"));
            // The plan list carries each plan with a bar and a four-digit year after it.
            Assert.Matches("\n" + plan + @"\|\d{4}-", web.Get("InkSave.aspx?act=listplan"));

            string copy = plan + "b";
            // The export text is fed back as one block, index 0 of a count of 1, to make a copy
            // under another name. importSrcIcc=false, yet the copy still holds the destination
            // profile as dest_src.
            string xml = web.Get(q + "export");
            Assert.Equal("0\n", web.Get("InkSave.aspx?act=import&blockCount=1&blockIndex=0&importSrcIcc=false&planName=" + copy, xml));
            Assert.Equal("press profile", File.ReadAllText(web.Server("SERVER/Resources/profile/icc/inksave/" + copy + "/dest_src")));
            // The first delete of the copy succeeds; the second finds nothing and answers -1.
            Assert.Equal("0\n", web.Get("InkSave.aspx?act=delete&planName=" + copy));
            Assert.Equal("-1\n", web.Get("InkSave.aspx?act=delete&planName=" + copy));
            // A plan name of ../.., escaped in the query, is refused before any folder is touched.
            Assert.StartsWith("-1\nInvalid name", web.Get("InkSave.aspx?act=getParams&planName=..%2F.."));
        }

        [Fact]
        public void ClientFoldersAreMappedAndListedAndIccProfilesRead()
        {
            string user = Name("u");
            Directory.CreateDirectory(web.Server("Upload/" + user + "/sub"));
            // The dir argument is a "file:" path relative to the server root. The only entry, sub,
            // comes back followed by a question mark.
            Assert.Equal("0\nsub?\n", web.Get("filesysutil.aspx?act=lsdir&dir=file:Upload\\" + user));
            // A folder named in fewer than eleven characters is listed too.
            Assert.StartsWith("0\n", web.Get("filesysutil.aspx?act=getallfiles&dir=file:jobs"));
            // mappath resolves the relative path to the absolute folder under the host's
            // run\server directory.
            Assert.EndsWith(@"\run\server\Upload\" + user, web.Get("filesysutil.aspx?act=mappath&path=file:Upload\\" + user));
            Assert.Equal("True", web.Get("filesysutil.aspx?act=netPathExists&netPath=" + Uri.EscapeDataString(web.Server("Upload"))));

            Directory.CreateDirectory(web.Server("SERVER/Resources/profile/icc/cmyk"));
            // An ICC header is 128 bytes, and the data colour space and profile connection space
            // sit at offsets 16 and 20. Writing "CMYKLab " there gives a CMYK profile with a Lab
            // connection space; every other byte is zero.
            byte[] header = new byte[128];
            Encoding.ASCII.GetBytes("CMYKLab ").CopyTo(header, 16);
            // Code page 28591 (ISO-8859-1) maps each byte to the character of the same value, so
            // the zero bytes travel through the string body unchanged.
            Assert.Equal("0\n", web.Get("filesysutil.aspx?act=import&type=cmyk&fileName=" + user + ".icc", Encoding.GetEncoding(28591).GetString(header)));
            Assert.Contains("\n" + user + ".icc\n", web.Get("filesysutil.aspx?act=checkIccExists&type=cmyk"));
            // The body is the absolute profile path; the answer is the eight header characters
            // read back.
            Assert.Equal("0\nCMYKLab \n", web.Get("filesysutil.aspx?act=iccColorMode", web.Server("SERVER/Resources/profile/icc/cmyk/" + user + ".icc")));
        }

        [Fact]
        public void ArchivedPdfResourcesAreGroupedUnderTheirProcessAndOriginalFile()
        {
            int job = web.CreateJob(Name("arc"));
            // A source PDF resource (type 1) and a page resource (type 2) are linked through
            // Depends, so the page can be traced back to orig.pdf.
            int src = Convert.ToInt32(Sql("INSERT INTO Resources (Name, Type, JobID, NodeID) VALUES ('orig.pdf', 1, @p0, 0); SELECT SCOPE_IDENTITY()", job));
            int page = Convert.ToInt32(Sql("INSERT INTO Resources (Name, Type, JobID, NodeID) VALUES ('p1', 2, @p0, 0); SELECT SCOPE_IDENTITY()", job));
            Sql("INSERT INTO Depends (Source, Destination) VALUES (@p0, @p1)", src, page);
            string skeleton = web.Server("jobs/" + job.ToString("X8") + "/Skeleton.xml");
            // The skeleton's node has a JTP of type 100, takes the page by a Page:Pages reference
            // as input, and also lists it as output.
            File.WriteAllText(skeleton, "<Skeleton><Node NodeID='1'><JtpRef JtpType='100'/><ResIn><ResRef ResID='Page:Pages\\" + page + "'/></ResIn><ResOut><Resource ResID='" + page + "'/></ResOut></Node></Skeleton>");

            Assert.Equal("0\n", web.Get("CheckResRef.aspx?act=check&nodeID=1&jobID=" + job));
            // The conversion rewrites the skeleton, placing the page resource under a Process
            // element and, inside it, an OrigFile element named after the source PDF. The process
            // id is read back from there.
            Assert.Equal("0\n", web.Get("archive2.aspx?act=convertPdfResource41&jobID=" + job));
            // Groups[1] is empty when the pattern does not match, which the next assertion
            // rejects.
            string proc = Regex.Match(File.ReadAllText(skeleton), "<Process ProcID=\"(\\d+)\">\\s*<OrigFile FileName=\"orig.pdf\">\\s*<Resource ResID=\"" + page + "\"").Groups[1].Value;
            Assert.NotEqual("", proc);
            // The resource list of that process holds just the page id. Process 0 has no JDF and
            // gets the not-exist message instead.
            Assert.Equal("getholdresourcelist Start\n" + page + "\n", web.Get("ProcessInfo.aspx?act=getresourcelist&jobID=" + job + "&procID=" + proc));
            Assert.Equal("getholdresourcelist Start\njdf is not exist!\n", web.Get("ProcessInfo.aspx?act=getresourcelist&jobID=" + job + "&procID=0"));
        }

        [Fact]
        public void TicketFilesAreImportedListedAndTheirDescriptionSaved()
        {
            string ticket = Name("t");
            // Importing with refType ticket stores the content under a folder named by the path's
            // first part; the listing shows it under that ticket.
            Assert.Equal("0\n0\n", web.Get("Archive/Archive.aspx?act=importRes&refType=ticket&mode=0&path=" + ticket + "/a.xml", "<a/>"));
            Assert.Contains(ticket + "/a.xml", web.Get("ticket.aspx?act=listTicketFiles&ticketName=" + ticket).Replace('\\', '/'));
            // jt.ini is emptied first, so the description found afterwards can only come from this
            // save.
            File.WriteAllText(web.Server("SERVER/jt/jt.ini"), "");
            // The body is an ini section named by the ticket; its Des line must end up in jt.ini.
            Assert.Equal("0\n", web.Get("JT.aspx?act=saveTicketDes", "[" + ticket + "]\nDes=d\n"));
            Assert.Contains("Des=d", File.ReadAllText(web.Server("SERVER/jt/jt.ini")));
            Assert.Equal("0\n", web.Get("JT.aspx?act=deletetemplate&name=" + ticket));
            Assert.False(Directory.Exists(web.Server("SERVER/jt/" + ticket)));
            // An escaped ../jobs name is refused as a parameter error.
            Assert.StartsWith("-1\nparameter error", web.Get("JT.aspx?act=deletetemplate&name=..%2Fjobs"));
            // without a name nothing is deleted, least of all the template folder
            Assert.StartsWith("-1\nparameter error", web.Get("JT.aspx?act=deletetemplate"));
            // jt.ini still existing shows the template folder was left alone.
            Assert.True(File.Exists(web.Server("SERVER/jt/jt.ini")));
        }

        [Fact]
        public void JtpBalanceIsSavedAndLoaded()
        {
            // A JTP row of type 16 with a new GUID as its WorkCLSID.
            int jtp = Convert.ToInt32(Sql("INSERT INTO JTPs (JTPName, JTPType, WorkCLSID) VALUES ('bal', 16, @p0); SELECT SCOPE_IDENTITY()", Guid.NewGuid()));
            Assert.Equal("0\n0\n", web.Get("JTPProerty.aspx?act=savejtpblance&useblance=1&blanceID=7&jtpID=" + jtp));
            // The saved flag and balance id come back joined by '#', as 1#7.
            Assert.Equal("0\n1#7\n", web.Get("JTPProerty.aspx?act=loadjtpblance&jtpID=" + jtp));
            Assert.Contains("JtpID=" + jtp + "\nName=bal\nJtpType=16\n", web.Get("JTPProerty.aspx?act=listjtp"));
        }

        [Fact]
        public void NameTemplatesTrayNamesAndPdfToolInputsAreKept()
        {
            string q = "ImposRes.aspx?act=manager&filename=n.xml&type=";
            // One name template goes through upload, check, download, list and delete. check
            // answers 1 while the file exists and 0 afterwards, with no trailing newline.
            web.Get(q + "upload", "<Rule/>");
            Assert.Equal("0\n1", web.Get(q + "check"));
            Assert.Equal("<Rule/>\n", web.Get(q + "download"));
            Assert.Contains("\nn.xml|", web.Get(q + "list"));
            web.Get(q + "delete");
            Assert.Equal("0\n0", web.Get(q + "check"));
            // A name with ../ is refused before any file is looked at.
            Assert.Equal("-1\nInvalid file name\n", web.Get("ImposRes.aspx?act=manager&type=check&filename=..%2Fn.xml"));
            Directory.CreateDirectory(web.Server("SERVER/jtp"));
            // The tray list XML holds num entries named Value0, Value1 and so on.
            File.WriteAllText(web.Server("SERVER/jtp/TrayNameList.xml"), "<List num='2'><Value0 str='A4'/><Value1 str='A3'/></List>");
            // The parameter is an escaped ini request. The names come back as one pageType value
            // joined by form feeds, here A4 and A3.
            Assert.Equal("[PageTypeList]\npageType=A4\fA3", web.Get("jtpparam.aspx?act=loadtraynamelist&param=" + Uri.EscapeDataString("[BasicParam]\noper=get")));

            int job = web.CreateJob(Name("pdft"));
            string tool = "PDFToolJTP.aspx?nodeID=3&jobID=" + job + "&act=";
            web.Get(tool + "addNode");
            // The body names input resource 21. The input list then shows it as a Page:Pages
            // reference with its id, the job's Pages folder path under Jobs and the state Finish.
            Assert.Equal("0\n", web.Get(tool + "writeRefIn", "21\n"));
            Assert.Matches(@"^0\nPage:Pages\\21\|21\|.*\\Jobs\\" + job.ToString("X8") + @"\\Pages\|Finish\n$", web.Get(tool + "getInputList"));
        }

        [Fact]
        public void PagesAnswerMissingParametersAndUnknownActs()
        {
            // No act, no answer; an unknown act in each form a page answers it: the error and its
            // message (a handler's too), the exception, the message alone.
            Assert.Equal("", web.Get("job.aspx"));
            Assert.Equal("-1\nInvalid Request Act\n", web.Get("ImposRes.aspx?act=nothing"));
            Assert.StartsWith("-1\nIllegal Argument Exception\n", web.Get("elecroc/Preferences.ashx?act=nothing&jobID=-1&username="));
            Assert.StartsWith("-1\nSystem.Exception: Invalid Action Argument", web.Get("job.aspx?act=nothing"));
            Assert.Equal("param error\n", web.Get("archive2.aspx?act=nothing"));
            // A missing parameter; a node or job that is not there.
            Assert.StartsWith("-1\nValue cannot be null", web.Get("local.aspx?act=sortinput"));
            Assert.StartsWith("-1\nNodeCommit: Exception of type 'Beldevo.Brabetra.Process.ENodeMissing'", web.Get("ProcessInfo.aspx?act=gang&jobID=1&nodeID=0&userID=1", "5\n"));
            Assert.StartsWith("-1\n", web.Get("Composer.aspx?act=addNode&jobID=0"));
        }

        [Fact]
        public void LoginClearsStaleClientsAndStopsAtTheLicenceCount()
        {
            string guid = Name("stale");
            Assert.Equal("0\n", web.Get("ClientManager.aspx?act=save&ip=127.0.0.1&machinename=pc2&guid=" + guid));
            // Logging in as administrator with an empty password answers a code starting -4#. This
            // call is also what starts the background removal of the client saved above, which has
            // no session.
            Assert.StartsWith("-4#", web.Get("login.aspx?act=login&user=administrator&pwd="));
            // A client that has no session is dropped from the Client table in the background.
            Func<int> rows = () => Convert.ToInt32(Sql("SELECT COUNT(*) FROM Client WHERE guid = @p0", guid));
            // Waits up to about five seconds, 50 checks 100 ms apart, for the row to go, and stops
            // early once it is gone.
            for (int i = 0; i < 50 && rows() > 0; i++)
                Thread.Sleep(100);
            Assert.Equal(0, rows());
        }

        [Fact]
        public void ManualNamesOfAnImpositionNodeAreReadAndUpdated()
        {
            // 0000007E is job 126 in the eight-digit hex folder form, and Node4.xml is node 4's
            // file; both match the query below.
            Directory.CreateDirectory(web.Server("jobs/0000007E"));
            File.WriteAllText(web.Server("jobs/0000007E/Node4.xml"), "<JDF><ResourcePool><FZ_AutoImpositionParams FZ_ManualName='1'>"
                + "<FZ_Naming ManualName='old'/></FZ_AutoImpositionParams></ResourcePool></JDF>");
            const string q = "ImposRes.aspx?jobID=126&nodeID=4&act=";
            // The answer is the FZ_ManualName flag, then the current ManualName.
            Assert.Equal("1\nold\n", web.Get(q + "checkManualNameParam"));
            // The new name is escaped because % must reach the page literally.
            Assert.Equal("0\n", web.Get(q + "updateManualName&manualName=" + Uri.EscapeDataString("job_%d")));
            Assert.Equal("1\njob_%d\n", web.Get(q + "checkManualNameParam"));
            // Node 5 has no file, so the page answers with the file-not-found message.
            Assert.StartsWith("-1\nCould not find file", web.Get("ImposRes.aspx?jobID=126&nodeID=5&act=checkManualNameParam"));
        }

        [Fact]
        public void ReferenceResourcesAreUploadedAndConverted()
        {
            const string q = "Archive/Archive.aspx?mode=0&act=importRes&refType=";
            // An old spot table (.spot) becomes a catalogue (.spt); a proof curve gets its points;
            // a ganging template its creator.
            Assert.Equal("0\n0\n", web.Get(q + "spottable&path=webold.spot", "<Spots><Spot SpotName='Red' C='0' M='100' Y='90' K='0'/></Spots>"));
            // The converted catalogue holds each spot as a Name and a Value of its four C, M, Y, K
            // numbers, and the .spot upload itself is not kept.
            Assert.Contains("<Spot Name=\"Red\" Value=\"0 100 90 0\" />", File.ReadAllText(web.Server("SERVER/Resources/Spots/webold.spt")));
            Assert.False(File.Exists(web.Server("SERVER/Resources/Spots/webold.spot")));
            web.Get(q + "proof_tonecurve&path=ToneCurve/CMYK/webarc.pcrv", "<C><TransferCurve UICtrlPoints='0,0 100,100'/></C>");
            XElement curve = XDocument.Load(web.Server("SERVER/Resources/Proof2/ToneCurve/CMYK/webarc.pcrv")).Root;
            Assert.Equal("ProofCurve", curve.Name.LocalName);
            // Two control points are expanded into 36 Curve values under a ProofCurve root.
            Assert.Equal(36, ((string)curve.Element("TransferCurve").Attribute("Curve")).Split(' ').Length);
            web.Get(q + "ganging&path=template/web.gang&creator=tester", "<Template/>");
            Assert.Contains("Creator=\"tester\"", File.ReadAllText(web.Server("SERVER/ganging/template/web.gang")));
            // Mode 1 appends; a path outside the folder is refused.
            web.Get(q + "marks&path=webm.pdf", "ab");
            // Mode 1 appends to the file written by mode 0, so "ab" then "cd" gives "abcd".
            web.Get("Archive/Archive.aspx?mode=1&act=importRes&refType=marks&path=webm.pdf", "cd");
            Assert.Equal("abcd", File.ReadAllText(web.Server("SERVER/marks/webm.pdf")));
            // The attempt fails with UnauthorizedAccessException, and no file appears one level
            // up.
            Assert.StartsWith("-1\nSystem.UnauthorizedAccessException", web.Get(q + "marks&path=../webescape.pdf", "x"));
            Assert.False(File.Exists(web.Server("SERVER/webescape.pdf")));
        }

        [Fact]
        public void ReferenceResourcesAreListedAndCountedForTheirJtps()
        {
            // A proof JTP of type 164 on machine pc1. Its id names the colour-correction folder
            // below, which ties the file to this JTP.
            int jtp = Convert.ToInt32(Sql("INSERT INTO JTPs (JTPName, JTPType, WorkCLSID, MachineName) VALUES ('proof', 164, @p0, 'pc1'); SELECT SCOPE_IDENTITY()", Guid.NewGuid()));
            string cc = web.Server("SERVER/Resources/Proof2/ColorCorrection/" + jtp + "/cc/");
            Directory.CreateDirectory(cc);
            File.WriteAllText(cc + "ColorSet.ini", "12345");
            Directory.CreateDirectory(web.Server("SERVER/jt/PreProof"));
            File.WriteAllText(web.Server("SERVER/jt/PreProof/proof.xml"), "<JDF/>");
            const string q = "Archive/Archive.aspx?act=";
            // Each JTP line reads id|name|type|machine.
            Assert.Contains("\n" + jtp + "|proof|164|pc1\n", web.Get(q + "getRefResJtpInfo&refType=colorcorrection"));
            Assert.Contains("/ColorCorrection/" + jtp + "/cc/ColorSet.ini\n", web.Get(q + "listResRelativePath&type=colorcorrection"));
            // The summary has one line per type as type:number:number. colorcorrection must show a
            // nonzero first figure now that a file exists, and ticket is the last line.
            Assert.Matches(@"\ncolorcorrection:[1-9]\d*:\d+\n(.*\n)*ticket:\d+:\d+\n$", web.Get(q + "getRefResInfo"));
            // The proof drivers' ticket folders are no tickets.
            Assert.DoesNotContain("/PreProof/", web.Get(q + "listTicket"));
        }

        [Fact]
        public void CalibrationCurvesAreSavedListedCopiedAndRemoved()
        {
            const string q = "CurveManager2.aspx?deviceID=5&colorMode=CMYK&act=";
            // The curve lists by its resolution as "2400 * 2400", its dot name and "Any" for the
            // frequency, since IgnoreFreq is true though ScreenFreq is 150.
            Assert.Equal("0\n", web.Get(q + "saveCurve&curveName=webfine", "<Curve DeviceColorMode='CMYK'><Parameter><ResParam IgnoreRes='false' ResX='2400' ResY='2400'/>"
                + "<ScreenParam IgnoreDotType='false' DisplayName='Round' IgnoreFreq='true' ScreenFreq='150'/></Parameter></Curve>"));
            Assert.Contains("\nwebfine:2400 * 2400:Round:Any\n", web.Get(q + "getCurveList"));
            Assert.Equal("0\n", web.Get(q + "saveAs&curveName=webfine&newName=webfine2"));
            // The body lists names to look up; only the existing one, webfine2, is returned.
            Assert.Equal("0\nwebfine2\n", web.Get(q + "checkExists", "webfine2\nnone\n"));
            // The copy carries the deviceID of the query.
            Assert.Contains("DeviceID=\"5\"", web.Get(q + "getCurve&curveName=webfine2"));
            // A name with ..\ is refused with an ArgumentException.
            Assert.StartsWith("-1\nSystem.ArgumentException: Invalid curve name.", web.Get(q + "getCurve&curveName=" + Uri.EscapeDataString(@"..\x")));
            web.Get(q + "removeCurve&curveName=webfine");
            web.Get(q + "removeCurve&curveName=webfine2");
            Assert.DoesNotContain("webfine", web.Get(q + "getCurveList"));
        }

        [Fact]
        public void ImportedGrayToneCurvesKeepTheirBlackAsGrayWithItsCurvePoints()
        {
            const string q = "CurveManager2.aspx?deviceID=-2&colorMode=Gray&act=";
            // A two-channel tone curve is imported for the Gray mode of device -2.
            Assert.Equal("0\n", web.Get(q + "importCurve&fileName=webtone", "<Curve><TransferCurveSet><TransferCurve Separation='Cyan' UICtrlPoints='0,0 100,100'/>"
                + "<TransferCurve Separation='Black' UICtrlPoints='0,0 100,100'/></TransferCurveSet></Curve>"));
            // The stored curve becomes a TONE_CURVE with a single TransferCurve, Black turned into
            // Gray, whose points expand to 256 Curve256 values; Cyan is dropped.
            XElement curve = XDocument.Parse(web.Get(q + "getCurve&curveName=webtone")).Root;
            Assert.Equal("TONE_CURVE", (string)curve.Attribute("CurveType"));
            XElement gray = Assert.Single(curve.Descendants("TransferCurve"));
            Assert.Equal("Gray", (string)gray.Attribute("Separation"));
            Assert.Equal(256, ((string)gray.Attribute("Curve256")).Split(' ').Length);
            // The tone-curve list shows it as the name followed by '@'.
            Assert.Contains("\nwebtone@", web.Get("CurveManager2.aspx?act=getToneCurveList&curveType=-2&colorMode=Gray"));
            web.Get(q + "removeCurve&curveName=webtone");
        }

        [Fact]
        public void DigitalCurvesAreSavedImportedListedAndRemoved()
        {
            const string q = "DigiCurveManager.aspx?act=";
            Assert.Equal("0\n", web.Get(q + "addDigiCurve&curveName=webdigi", "<DigiCurve/>"));
            // The import answers a bare 0 with no newline. The list then shows the saved .crv and
            // the imported .duv, each name followed by '@'.
            Assert.Equal("0", web.Get(q + "importDigiCurve&fileName=webdigi&fileEx=.duv", "duv"));
            Assert.Matches(@"\nwebdigi\.crv@.*\n(.*\n)*webdigi\.duv@", web.Get(q + "getDigiCurveList"));
            // Export returns the stored XML re-serialised, hence the space before the slash.
            Assert.Equal("<DigiCurve />\n", web.Get(q + "exportDigiCurve&fileName=webdigi"));
            // Of the names in the body, only the existing webdigi.duv is echoed.
            Assert.Equal("0\nwebdigi.duv\n", web.Get(q + "checkDigiCurveExistsEx", "webdigi.duv\nnone.crv\n"));
            Assert.StartsWith("-1\nIllegal Argument Exception", web.Get(q + "getDigiCurve&curveName=..%2F..%2Fx"));
            // Removal takes the name with its extension, so each file is removed on its own.
            web.Get(q + "removeDigiCurve&curveName=webdigi.crv");
            web.Get(q + "removeDigiCurve&curveName=webdigi.duv");
            Assert.DoesNotContain("webdigi", web.Get(q + "getDigiCurveList"));
        }

        [Fact]
        public void CurveManagerImportsExportsAndRemovesTheCurveFileWithItsRow()
        {
            const string q = "CurveManager.aspx?curveType=TONE_CURVE&act=";
            // The body is the curve XML, a "------" line, then the row's fields as key=value
            // lines. The stored set takes the query's curveName, replacing 't', and the row takes
            // deviceName x instead of 'd'.
            Assert.Equal("0\n", web.Get(q + "importCurve&curveName=webcm&deviceName=x", "<TransferCurveSet Name='t'/>\n------\nID=9\nCurveName='t'\nDeviceName='d'\nCurveType=1\nResX=2400\n"));
            Assert.Contains("<TransferCurveSet Name=\"webcm\" />", File.ReadAllText(web.Server("SERVER/Resources/TuneCurve/webcm.xml")));
            // checkExist gets names joined by ':' and answers the existing ones, each followed by
            // ':'.
            Assert.Equal("0\nwebcm:", web.Get(q + "checkExist", "webcm:none"));
            // The export rebuilds the same two-part form, with the row's new ID and the replaced
            // name and device.
            Assert.Matches("<TransferCurveSet Name=\"webcm\" />\n------\nID=\\d+\nCurveName='webcm'\n(.*\n)*DeviceName='x'\n(.*\n)*CurveType=1\nResX=2400\n", web.Get(q + "exportCurve&curveName=webcm"));
            // remove takes the name as the body and drops both the XML file and the Curve row.
            Assert.Equal("0\n", web.Get(q + "remove", "webcm"));
            Assert.Equal(0, PagesTests.Sql("SELECT COUNT(*) FROM Curve WHERE CurveName = 'webcm'"));
        }

        [Fact]
        public void InkSaveReportsAreSummedOverTheirDays()
        {
            // Reports on days 1, 2 and 5 get Ink_C of 0.5, 1.0 and 2.5. Every other ink value is 1
            // and every no-ink value is 2.
            foreach (var day in new[] { 1, 2, 5 })
                Sql("INSERT INTO InkSaveReport (ResID, SrcResID, ResName, FileName, OPTime, Ink_C, Ink_M, Ink_Y, Ink_K, NoInk_C, NoInk_M, NoInk_Y, NoInk_K)"
                    + " VALUES (1, 1, N'webink', N'a.pdf', @p0, @p1, 1, 1, 1, 2, 2, 2, 2)", new DateTime(2031, 3, day, 10, 0, 0), day * 0.5);
            // The range covers days 1 and 2 only, so there are two reports. Ink_C sums to 0.5 +
            // 1.0 = 1.5, Ink_M to 2, and the four inks total 1.5 + 2 + 2 + 2 = 7.5. NoInk_C sums
            // to 4, giving per_C = (1.5 - 4) / 4 = -62.50 %.
            string sum = web.Get("InkSaveReport.aspx?act=SumReport&starttime=2031-03-01&endtime=2031-03-02");
            Assert.StartsWith("0\n2\nink_C=1.5000\nink_M=2.0000\n", sum);
            Assert.Contains("\nink_Total=7.5000\nnoink_C=4.0000\n", sum);
            Assert.Contains("\nper_C=-62.50 %\n", sum);
            // a delete without its day count deletes nothing
            Sql("INSERT INTO InkSaveReport (ResID, SrcResID, ResName, FileName, OPTime, Ink_C, Ink_M, Ink_Y, Ink_K, NoInk_C, NoInk_M, NoInk_Y, NoInk_K)"
                + " VALUES (1, 1, N'webold', N'a.pdf', @p0, 1, 1, 1, 1, 2, 2, 2, 2)", new DateTime(2020, 1, 1));
            // Without a day count the page answers with the parameter error, and the old row is
            // still there afterwards.
            Assert.Equal("0\n-1\nError parameters\n", web.Get("InkSaveReport.aspx?act=deleteReport"));
            Assert.NotEqual(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM InkSaveReport WHERE ResName = N'webold'")));
        }
    }
}
