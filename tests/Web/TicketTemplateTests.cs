/*
 * Checks ticket templates through the web pages. SaveTemplate writes a job's chained nodes
 * straight into the database and saves them with JT's savetemplate. The tests then load that
 * template into another job, or turn it into a proof job, and read the resulting nodes back
 * through DBContext.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Beldevo.Brabetra;
using Beldevo.Brabetra.DB;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>
    /// Ticket templates through the web service: a job's nodes saved as a template (JT's
    /// savetemplate), loaded into another job (loadtemplate) and made into a proof job
    /// (ProofManager's createprooffile). The nodes are written and read through BeldevoBrabetra's data classes.
    /// </summary>
    [Collection("registry")]
    public class TicketTemplateTests : IClassFixture<WebHost>
    {
        /// <summary>
        /// Reads the connection string named Elecroc from the configuration; each DBContext in this
        /// class opens with it.
        /// </summary>
        static readonly string Conn = ConfigurationManager.ConnectionStrings["Elecroc"].ConnectionString;
        readonly WebHost web;

        public TicketTemplateTests(WebHost web)
        {
            this.web = web;
        }

        /// <summary>
        /// Inserts the job row straight into Jobs and returns the new ID from SCOPE_IDENTITY().
        /// </summary>
        static int Job(string name)
        {
            return Convert.ToInt32(PagesTests.Sql("INSERT INTO Jobs (JobName, PlanFinishTime) VALUES (@p0, '2026-01-01'); SELECT SCOPE_IDENTITY()", name));
        }

        /// <summary>A job whose nodes (type, box) are chained one to the next, saved as a template.</summary>
        string SaveTemplate(params object[] nodes)
        {
            string name = "webjt" + DateTime.Now.Ticks.ToString("x");
            int job = Job(name);
            using (var db = new DBContext(Conn))
            {
                // nodes is a flat list of type and box pairs: (16, "100 50 0 0", 16, "300 80 0 0")
                // gives NodeIDs 10 and 11 with aliases n0 and n1. An odd trailing item is dropped
                // by the halving.
                var rows = Enumerable.Range(0, nodes.Length / 2).Select(i => new Node { JobID = job, NodeID = 10 + i, Alias = "n" + i, NodeType = (int)nodes[2 * i], BBox = (string)nodes[2 * i + 1] }).ToList();
                rows.ForEach(db.AddNode);
                // The rows are saved before they are chained, because the chain is built from
                // their ID values.
                db.SubmitChanges();
                for (int i = 1; i < rows.Count; i++)
                    db.AddNodeChain(rows[i - 1].ID, rows[i].ID);
                db.SubmitChanges();
            }
            Assert.Equal("0\n", web.Get("JT.aspx?act=savetemplate&jobID=" + job + "&name=" + name + "&userName=tester&date=2026-12-14"));
            return name;
        }

        [Fact]
        public void TemplateIsSavedAndLoadedIntoAJobMovedByTheOffset()
        {
            string name = SaveTemplate(16, "100 50 0 0", 16, "300 80 0 0");
            // Listed with its creator and time (the workflow server's GetBackInfo); a folder without a template is not.
            string empty = name + "x";
            // An empty folder beside the template checks that only folders holding a template are
            // listed.
            Directory.CreateDirectory(web.Server("SERVER/jt/" + empty));
            string list = web.Get("JT.aspx?act=listtemplate");
            Assert.Contains(name + "|tester|2026-12-14\n", list);
            Assert.DoesNotContain(empty, list);
            // In getJTList the name is followed by a double quote.
            Assert.Contains(name + "\"", web.Get("JT.aspx?act=getJTList"));

            int job = Job(name + "b");
            Assert.Equal("0\n", web.Get("JT.aspx?act=loadtemplate&jobID=" + job + "&name=" + name + "&XOffset=500&YOffset=400"));
            using (var db = new DBContext(Conn))
            {
                var nodes = db.NodesFromJob(job).OrderBy(o => o.NodeID).ToList();
                // Every box moves by the amount that puts the first box at the offset: 100,50 to
                // 500,400 is +400,+350, so 300,80 becomes 700,430.
                Assert.Equal(new[] { "10 n0 500 400 0 0", "11 n1 700 430 0 0" }, nodes.Select(o => o.NodeID + " " + o.Alias + " " + o.BBox));
                // The chain between the two nodes survives loading.
                Assert.Equal(new[] { nodes[1].ID }, db.ChildNodeIDs(nodes[0].ID).ToList());
            }
        }

        [Fact]
        public void ProofFileMakesTheProofJobsNodesForTheProofJtp()
        {
            // The normalizer (type 100) has no JTP of its type here.
            string name = SaveTemplate(100, "10 20 0 0", 164, "40 60 0 0");
            // The proof JTP's XMLLoc is the server's Template folder, so its XML is read from
            // there.
            Directory.CreateDirectory(web.Server("SERVER/Template"));
            File.WriteAllText(web.Server("SERVER/Template/webproof.xml"), "<JDF Type=\"Proof\"/>");
            int jtp = Convert.ToInt32(PagesTests.Sql("INSERT INTO JTPs (JTPName, JTPType, WorkCLSID, XMLLoc, XMLName) VALUES ('webproof', 164, @p0, @p1, 'webproof.xml'); SELECT SCOPE_IDENTITY()",
                Guid.NewGuid(), web.Server("SERVER/Template/")));

            // Ticket names the saved template that the proof job is built from.
            string answer = web.Get("ProofManager.aspx?act=createprooffile",
                "[ProofInfo]\nJobName=" + name + "p\nCreator=tester\nUserID=1\nPlanFinishTime=2026-01-01\nJtpID=" + jtp + "\nTicket=" + name + "\n");
            Assert.StartsWith("0\n[JobInfo]\nJobID=", answer);
            // The answer's third line is JobID=<n>, and Substring(6) cuts off the JobID= key.
            int job = int.Parse(answer.Split('\n')[2].Substring(6));
            using (var db = new DBContext(Conn))
            {
                var nodes = db.NodesFromJob(job).OrderBy(o => o.NodeID).ToList();
                // The type 100 node keeps its template alias and gets no JtpID.
                Assert.Equal(new object[] { 10, 100, null, "n0" }, new object[] { nodes[0].NodeID, nodes[0].NodeType, nodes[0].JtpID, nodes[0].Alias });
                // The type 164 node is bound to the new proof JTP and takes that JTP's name as its
                // alias.
                Assert.Equal(new object[] { 11, 164, jtp, "webproof" }, new object[] { nodes[1].NodeID, nodes[1].NodeType, nodes[1].JtpID, nodes[1].Alias });
            }
            // Node11.xml is written from the proof JTP's template, so it contains that template's
            // Proof type.
            Assert.Contains("Proof", File.ReadAllText(web.Server("jobs/" + job.ToString("X8") + "/Node11.xml")));
        }
    }
}
