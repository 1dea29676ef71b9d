/*
 * Checks the workflow server's node, portal, JTP parameter and process pages over HTTP, as the
 * client calls them. Every test makes a fresh job and a JTP whose XML files it writes itself, and
 * it inserts that JTP's row directly into the database. Pages that post their change one-way are
 * read through `Until`, which retries until the answer matches. Answers start with a status line,
 * and node ids come back on the second line of an "add".
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>
    /// The workflow server's answers on nodes, JTP parameters and processes, asked through the
    /// pages over HTTP as the client asks them.
    /// </summary>
    [Collection("registry")]
    public class ServerNodesTests : IClassFixture<WebHost>
    {
        readonly WebHost web;

        public ServerNodesTests(WebHost web)
        {
            this.web = web;
        }

        static string Name(string prefix)
        {
            // Hex ticks give names unique to the run. The JTP name doubles as its JDF `Type`,
            // which later regexes match as p[0-9a-f]+.
            return prefix + DateTime.Now.Ticks.ToString("x");
        }

        int CreateJob()
        {
            return web.CreateJob(Name("n"));
        }

        /// <summary>A JTP whose parameter file (and parameter list, with its device) are in a folder of the server.</summary>
        int AddJtp(byte type)
        {
            // The folder is stored as the JTP's `XMLLoc`, next to `XMLName`.
            string dir = web.Server("SERVER/jtpfiles/");
            Directory.CreateDirectory(dir);
            string name = Name("p");
            File.WriteAllText(dir + name + ".xml", "<JDF Type=\"" + name + "\">\n  <ResourcePool />\n</JDF>");
            // The "_para.xml" file sits beside the JTP file. `JTPProerty.aspx` later reports its
            // `Device` attribute.
            File.WriteAllText(dir + name + "_para.xml", "<Param Device=\"CTP\" />");
            return Convert.ToInt32(PagesTests.Sql("INSERT INTO JTPs (JTPName, JTPType, WorkCLSID, XMLLoc, XMLName) VALUES (@p0, @p1, @p2, @p3, @p4); SELECT SCOPE_IDENTITY()",
                name, type, Guid.NewGuid(), dir, name + ".xml"));
        }

        /// <summary>Asks the page until its answer matches (the page posts its change one-way).</summary>
        string Until(string pathAndQuery, string pattern)
        {
            string answer = null;
            // Tries up to 50 times, 100 ms apart, so about 5 s at most. The last answer is
            // returned even when it never matched, so the caller's assert shows it.
            for (int i = 0; i < 50 && !Regex.IsMatch(answer = web.Get(pathAndQuery), pattern); i++)
                Thread.Sleep(100);
            return answer;
        }

        [Fact]
        public void NodesAreAddedChainedHeldRenamedMovedAndReadAsATree()
        {
            int job = CreateJob(), jtp = AddJtp(160), other = AddJtp(160);
            string q = "JT.aspx?jobID=" + job + "&act=";
            int a = int.Parse(web.Get(q + "add&jtpID=" + jtp).Split('\n')[1]);
            // A `jtpID` of -1 adds a node with no JTP.
            int b = int.Parse(web.Get(q + "add&jtpID=-1").Split('\n')[1]);
            Assert.Equal("0\n", web.Get(q + "connect&parentID=" + a + "&childID=" + b + "&head=10&tail=11"));
            Assert.Equal("0\n", web.Get(q + "hold&nodeID=" + a + "&value=true&userID=1"));
            Assert.Equal("0\n", web.Get(q + "rename&nodeID=" + a + "&alias=first"));
            // The body "id_x_y" places node a at 120, 45.
            Assert.Equal("0\n", web.Get(q + "save", a + "_120_45\n"));
            // Node a's line carries parent -1, its JTP and type, 10, its alias "first", position
            // 120,45 and hold True. Node b's line has a as its parent, -1 for JTP and type, 11, an
            // empty alias, 0,0 and False.
            Assert.Equal("0\n" + a + "|-1|" + jtp + "|160|10|first|120,45|True|False|0\n" + b + "|" + a + "|-1|-1|11||0,0|False|False|1\n", web.Get(q + "load"));

            Assert.Equal("0\n", web.Get(q + "hold&nodeID=" + b + "&value=true&userID=1"));
            Assert.Equal("0\n", web.Get(q + "disconnect&parentID=" + a + "&childID=" + b + "&head=10&tail=11"));
            Assert.Equal("0\n", web.Get(q + "replace&nodeID=" + a + "&jtpID=" + other));
            Assert.Equal("0\n" + a + "|-1|" + other + "|160|10|first\n", web.Get(q + "loadJtpById&id=" + a));
            Assert.Equal("0\n" + a + "-0\n" + b + "-0\n", web.Get(q + "status"));
            // After the replace, a is found by the new JTP, and the old JTP answers -1.
            Assert.Equal(a + "\n", web.Get(q + "getpmpnodeid&JtpID=" + other));
            Assert.Equal("-1\n", web.Get(q + "getpmpnodeid&JtpID=" + jtp));

            Assert.Equal("0\n", web.Get(q + "savelinecondition&Head=10&end=11", "<Line>\n<Summary Value=\"x\"/>\n</Line>"));
            Assert.StartsWith("0\n<Line>\n<Summary Value=\"x\"/>\n</Line>\n", web.Get(q + "getlinecondition&Head=10&end=11"));
            // Line conditions are keyed by the head and end pair in order, so the reversed pair
            // finds nothing.
            Assert.Equal("0\n\n", web.Get(q + "getlinecondition&Head=11&end=10"));

            // A fresh key starts empty. The lookup after `putentry` returns the stored path.
            string local = "local.aspx?jobID=" + job + "&nodeID=" + a + "&key=" + Name("k") + "&act=";
            Assert.Equal("0\n\n", web.Get(local + "lookup"));
            web.Get(local + "putentry&value=" + Uri.EscapeDataString(@"D:\out"));
            Assert.Equal("0\n" + @"D:\out" + "\n", web.Get(local + "lookup"));
        }

        [Fact]
        public void PortalsAreAddedListedTakenIntoAJobAndDeleted()
        {
            int job = CreateJob(), into = CreateJob(), jtp = AddJtp(171);
            int real = int.Parse(web.Get("JT.aspx?act=add&jobID=" + job + "&jtpID=" + jtp).Split('\n')[1]);
            Assert.Equal("0\n", web.Get("Portal.aspx?act=Add&nodeID=" + real));
            // Reads the portal id from the list line that names the real node, its job, its JTP
            // and type 171.
            string portal = Regex.Match(web.Get("Portal.aspx?act=list"), @"\n(\d+)\|" + real + @"\|" + job + @"\|" + jtp + @"\|171\|").Groups[1].Value;
            Assert.NotEqual("", portal);

            // Importing answers the id of the connecting node created in the target job.
            string connect = web.Get("Portal.aspx?act=import&jobID=" + into + "&nodeID=" + portal).Split('\n')[1];
            Assert.Equal("0\n" + portal + "\n", web.Get("Portal.aspx?act=getConnectId&connectNodeID=" + connect));
            // The connecting node has the portal as its parent and no JTP. Its type is expected to
            // be 171 with bit 0x20000000 set.
            Assert.Matches("^0\n" + connect + "\\|" + portal + "\\|-1\\|" + (0x20000000 | 171) + "\\|10\\|p[0-9a-f]+\n$", web.Get("JT.aspx?act=loadJtpById&id=" + connect));

            // Deleting the portal by its real node removes its line from the list.
            Assert.Equal("0\n", web.Get("Portal.aspx?act=Delete&nodeID=" + real));
            Assert.DoesNotContain("\n" + portal + "|", web.Get("Portal.aspx?act=list"));
        }

        [Fact]
        public void NodeParametersTemplatesAndJtpPropertiesAreSavedAndRead()
        {
            int job = CreateJob(), jtp = AddJtp(160);
            int node = int.Parse(web.Get("JT.aspx?act=add&jobID=" + job + "&jtpID=" + jtp).Split('\n')[1]);
            string tpl = web.Server("SERVER/Template/" + jtp);
            // The JTP's template folder is cleared first, so the template list later holds only
            // "default".
            if (Directory.Exists(tpl))
                Directory.Delete(tpl, true);
            string q = "jtpparam.aspx?jobID=" + job + "&nodeID=" + node + "&jtpID=" + jtp + "&act=";
            Assert.Matches("^0\n<JDF Type=\"p[0-9a-f]+\">\n  <ResourcePool />\n</JDF>\n$", web.Get(q + "get"));

            Assert.Equal("0\n", web.Get(q + "save", "<JDF>\n<ResourcePool Copies=\"3\"/>\n</JDF>"));
            // `get` returns the saved JDF re-indented and with " />", not the posted text.
            Assert.Equal("0\n<JDF>\n  <ResourcePool Copies=\"3\" />\n</JDF>\n", Until(q + "get", "Copies"));
            // With `temp=true`, the text is written as is to Node10_temp.xml in the job folder,
            // and a newline is added.
            Assert.Equal("0\n", web.Get(q + "save&temp=true", "<JDF Once=\"1\"/>"));
            Assert.Equal("<JDF Once=\"1\"/>\n", File.ReadAllText(web.Server("jobs/" + job.ToString("X8") + "/Node10_temp.xml")));

            web.Get(q + "saveparamtpl&tplname=web", "<JDF Tpl=\"1\"/>");
            Assert.Equal("0\nweb\n", Until(q + "getparamtpllist", "web"));
            Assert.Equal("0\n<JDF Tpl=\"1\"/>\n", web.Get(q + "getparamtpl&tplname=web"));
            Assert.StartsWith("0\n<JDF Type=", web.Get(q + "getdefault"));
            web.Get(q + "savedefault", "<JDF Default=\"1\"/>");
            Assert.Equal("0\n<JDF Default=\"1\"/>\n", Until(q + "getdefault", "Default"));
            Assert.Equal("0\n", web.Get(q + "deleteparamtpl&tplname=web"));
            // After the delete, only "default" is listed again.
            Assert.Equal("0\ndefault\n", Until(q + "getparamtpllist", "^0\ndefault\n$"));

            // The parameter file's attributes are answered as INI lines under `[Parameters]`.
            Assert.Equal("0\n[Parameters]\nDevice=CTP\n", web.Get("JTPProerty.aspx?act=get&jtpID=" + jtp));
        }

        [Fact]
        public void ProcessStatesAndChildrenAreReadAndMarkTheirNodes()
        {
            int job = CreateJob(), jtp = AddJtp(160);
            int node = int.Parse(web.Get("JT.aspx?act=add&jobID=" + job + "&jtpID=" + jtp).Split('\n')[1]);
            DateTime t = new DateTime(2026, 3, 1, 10, 0, 0);
            // The insert takes `@p1` for both submit and priority-update time, then `@p2` end,
            // `@p3` error tag, `@p4` finish tag and `@p5` parent.
            const string proc = "INSERT INTO Process (JobID, SubmitTime, EndTime, Priority, UpdatePrioTime, ErrorTag, FinishTag, ParentProcID) VALUES (@p0, @p1, @p2, 60, @p1, @p3, @p4, @p5); SELECT SCOPE_IDENTITY()";
            const string oper = "INSERT INTO Oper (JobID, ProcessID, OperID, JTPID, SubmitTime, Status, Priority, UpdatePrioTime) VALUES (@p0, @p1, 10, @p2, @p3, @p4, 60, @p3)";
            // The parent has no end time and no flags. The child ends five minutes later with
            // error and finish set, and it points to the parent.
            int parent = Convert.ToInt32(PagesTests.Sql(proc, job, t, DBNull.Value, 0, 0, DBNull.Value));
            int child = Convert.ToInt32(PagesTests.Sql(proc, job, t, t.AddMinutes(5), 1, 1, parent));
            PagesTests.Sql(oper, job, parent, jtp, t, 1);
            PagesTests.Sql(oper, job, child, jtp, t, 2);

            // The subprocess list shows the child with its `Oper` row's status 2, with times
            // formatted as yyyy-MM-dd HH:mm:ss.
            Assert.Equal("0\n[ProcessList]\nNumber=1\n[Process0]\nProcID=" + child + "\nNodeID=" + node + "\nJTPID=" + jtp + "\nJobID=" + job
                + "\nSubmitMode=0\nSubmitTime=2026-03-01 10:00:00\nOverTime=2026-03-01 10:05:00\nPriority=60\nStatus=2\nCanceled=0\nError=1\nFinished=1\n",
                web.Get("ProcessInfo.aspx?act=subprocess&procID=" + parent));
            Assert.Equal("0\n1\n0\n1\n", web.Get("ProcessInfo.aspx?act=getprocessstate&type=0&jobID=" + job + "&processID=" + child));
            // The job status now shows the node with 1, where fresh nodes showed 0.
            Assert.Equal("0\n" + node + "-1\n", web.Get("JT.aspx?act=status&jobID=" + job));
        }
    }
}
