/*
 * Exercises the server's marks, stores, node backup and restore, issue reports, job removal and
 * TIFF previews over HTTP. Jobs, nodes and resources are seeded by direct SQL rather than through
 * the pages. Each test builds its own rows and files under the server's run folder, then checks
 * the page answers against the database and the file system. Page answers are split on newlines,
 * with "0" first on success. The two long-running acts, the report and the job removal, are polled
 * every 100 ms, up to fifty times each.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>The workflow server's marks, stores, job backups and TIFF previews, asked over HTTP as the client asks them.</summary>
    [Collection("registry")]
    public class ServerStoresTests : IClassFixture<WebHost>
    {
        const string Conn = "Data Source=127.0.0.1,1433;Initial Catalog=Elecroc;User ID=sa;Password=sa;Encrypt=false;Pooling=false";
        readonly WebHost web;

        public ServerStoresTests(WebHost web)
        {
            this.web = web;
        }

        static int Sql(string sql, params object[] values)
        {
            using (var c = new SqlConnection(Conn))
            {
                c.Open();
                var cmd = new SqlCommand(sql, c);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        static int NewJob(string name)
        {
            // Inserts the job directly, without the job page, so no job folder is made; callers
            // create it themselves.
            return Sql("INSERT INTO Jobs (JobName, PlanFinishTime) VALUES (@p0, '2026-01-01'); SELECT SCOPE_IDENTITY()", name);
        }

        /// <summary>
        /// A single 200 x 100 page that holds the text "mark".
        /// </summary>
        static void Pdf(string path)
        {
            using (var fs = File.Create(path))
            {
                var doc = new Document(new iTextSharp.text.Rectangle(200, 100));
                PdfWriter.GetInstance(doc, fs);
                doc.Open();
                doc.Add(new Paragraph("mark"));
                doc.Close();
            }
        }

        [Fact]
        public void MarksAreRegisteredCopiedMappedAndDeleted()
        {
            // Eight random hex digits keep the mark's name distinct between runs.
            string name = "m" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(web.Server("SERVER/marks/web"));
            Pdf(web.Server("SERVER/marks/web/" + name + ".pdf"));
            // Scans the marks folder named by path=web and registers its files in the database.
            Assert.Equal("0\n0\n", web.Get("Archive/Archive.aspx?act=saveMarksToDB&refType=marks&path=web"));
            string[] id = web.Get("mark.aspx?act=getID&name=" + name + ".pdf").Split('\n');
            Assert.NotEqual("0", id[1]);

            // Copies the mark to a new file in the same folder; the answer's third line is the
            // copy's ID.
            string[] copy = web.Get("mark.aspx?act=add&jobID=1&resID=" + id[1] + "&newFileName=" + name + "b.pdf").Split('\n');
            Assert.Equal(new[] { "0", "0" }, new[] { copy[0], copy[1] });
            Assert.True(File.Exists(web.Server("SERVER/marks/web/" + name + "b.pdf")));
            Assert.Equal("0\n" + copy[2] + "\n", web.Get("mark.aspx?act=getID&name=" + name + "b.pdf"));
            // resJobMap lists the file name followed by "|" for the copy.
            Assert.Equal("0\n0\n" + name + "b.pdf|\n", web.Get("mark.aspx?act=resJobMap&resID=" + copy[2]));

            web.Get("mark.aspx?act=delete&resID=" + copy[2]);
            Assert.Equal("0\n0\n", web.Get("mark.aspx?act=getID&name=" + name + "b.pdf"));
            // Deleting the mark removes both its row and its file.
            Assert.False(File.Exists(web.Server("SERVER/marks/web/" + name + "b.pdf")));
        }

        [Fact]
        public void StoresKeepTheResourcesOfTheirJob()
        {
            int job = NewJob("webstore");
            string dir = web.Server("jobs/" + job.ToString("X8"));
            Directory.CreateDirectory(dir);
            Pdf(Path.Combine(dir, "p.pdf"));
            int res = Sql("INSERT INTO Resources (Name, Type, JobID, NodeID, LastUpdate) VALUES (@p0, 2, @p1, 0, '2026-02-03T04:05:06'); SELECT SCOPE_IDENTITY()",
                Path.Combine(dir, "p.pdf").Replace('/', '\\') + "|1", job);
            string q = "Store.aspx?JobID=" + job + "&act=";

            // The store is sent as an INI section; the third line of the answer is "StoreID=<id>".
            string store = web.Get(q + "AddStore", "[Store]\nJobID=" + job + "\nName=s1\nCreator=web\nDescription=first\n");
            Assert.Contains("\nName=s1\nCreator=web\nDescription=first\n", store);
            string storeID = store.Split('\n')[2].Substring("StoreID=".Length);
            Assert.StartsWith("0\n[" + storeID + "]\n", web.Get(q + "ListStore"));
            Assert.Equal("0\n", web.Get(q + "AddStoreRes&StoreID=" + storeID + "&StoredUser=web", res + "\n"));
            // FindStoreRes answers, under [ID], each posted resource ID that the store holds as
            // "id=id".
            Assert.Equal("0\n[ID]\n" + res + "=" + res + "\n", web.Get(q + "FindStoreRes&StoreID=" + storeID, res + "\n"));
            Assert.Equal("0\n0\n", web.Get(q + "VerifyStore&StoreID=" + storeID));
            // The answer joins the resource's ID, type and LastUpdate with two zero fields by "|".
            Assert.Equal("0\n" + res + "|2|2026-02-03T04:05:06|0|0\n", web.Get(q + "FindJobResByID&ResID=" + res));

            string list = web.Get(q + "ListStoreRes&StoreID=" + storeID);
            Assert.Contains("\nResID=" + res + "\nFileName=p.pdf\n", list);
            Assert.Contains("\nStoredUser=web\n", list);
            // The list's third line carries the store entry's own ID, which differs from ResID;
            // DeleteStoreRes takes that ID.
            string storeRes = list.Split('\n')[2].Substring("ID=".Length);
            Assert.Equal("0\n", web.Get(q + "DeleteStoreRes", storeRes + "\n"));
            // A store with no entries lists nothing beyond "0".
            Assert.Equal("0\n", web.Get(q + "ListStoreRes&StoreID=" + storeID));

            Assert.Equal("0\n", web.Get(q + "DeleteStore&StoreID=" + storeID));
            Assert.Equal("0\n", web.Get(q + "FindStoreByID&StoreID=" + storeID));
            // res + 1000000 is far past the inserted row, and like the deleted store it answers a
            // bare "0".
            Assert.Equal("0\n", web.Get(q + "FindJobResByID&ResID=" + (res + 1000000)));
        }

        [Fact]
        public void AJobsNodesAreBackedUpRestoredAndTheJobRemoved()
        {
            int from = NewJob("webbackup"), to = NewJob("webrestore");
            // Node numbers 10 and 11 of the source job, chained parent to child by their row IDs.
            int a = Sql("INSERT INTO Nodes (NodeID, JobID, Alias, JtpID, NodeType) VALUES (10, @p0, N'first', 3, 5); SELECT SCOPE_IDENTITY()", from);
            int b = Sql("INSERT INTO Nodes (NodeID, JobID, Alias, JtpID, NodeType) VALUES (11, @p0, N'second', 4, 5); SELECT SCOPE_IDENTITY()", from);
            Sql("INSERT INTO NodeChain (Parent, Child) VALUES (@p0, @p1); SELECT 0", a, b);
            string fromDir = web.Server("jobs/" + from.ToString("X8")), toDir = web.Server("jobs/" + to.ToString("X8"));
            Directory.CreateDirectory(fromDir);
            Directory.CreateDirectory(toDir);

            // The act writes NodeResource.xml into the source job's folder and answers its name;
            // the next line copies it.
            Assert.Equal("0\nNodeResource.xml\n", web.Get("archive2.aspx?act=getJobResFileName&jobID=" + from));
            File.Copy(Path.Combine(fromDir, "NodeResource.xml"), Path.Combine(toDir, "NodeResource.xml"), true);
            // Loading the file into the target job rebuilds the nodes and their chain under that
            // job's ID, as the two counts check.
            Assert.Equal("0\nTrue\n0\n", web.Get("archive2.aspx?act=uploadJobResFile&resFileName=NodeResource.xml&JobID=" + to));
            Assert.Equal(1, Sql("SELECT COUNT(*) FROM Nodes WHERE JobID = @p0 AND NodeID = 11 AND Alias = N'second'", to));
            Assert.Equal(1, Sql("SELECT COUNT(*) FROM NodeChain c JOIN Nodes p ON p.ID = c.Parent JOIN Nodes n ON n.ID = c.Child WHERE p.JobID = @p0 AND p.NodeID = 10 AND n.NodeID = 11", to));
            // Deleting the backup file removes it from the source job's folder.
            Assert.Equal("0\n", web.Get("archive2.aspx?act=deleteJobResFile&resFileName=NodeResource.xml&JobID=" + from));
            Assert.False(File.Exists(Path.Combine(fromDir, "NodeResource.xml")));

            // A bare Process row of the source job, for the report to describe.
            int proc = Sql("INSERT INTO Process (JobID, SubmitTime, Priority, UpdatePrioTime) VALUES (@p0, GETDATE(), 1, GETDATE()); SELECT SCOPE_IDENTITY()", from);
            string zip = web.Server("jobs/Issues/" + proc + ".zip");
            Assert.Equal("0\n0\n", web.Get("feedback.aspx?act=genreport&progressid=1&resin=0&procid=" + proc));
            string status = "";
            // Polls until the status starts with "0\n0\n"; its last line then holds the zip's
            // path.
            for (int i = 0; i < 50 && !status.StartsWith("0\n0\n"); i++, System.Threading.Thread.Sleep(100))
                status = web.Get("feedback.aspx?act=status&procid=" + proc);
            Assert.EndsWith("\\Issues\\" + proc + ".zip\n", status);
            string unpacked = Path.Combine(Path.GetTempPath(), "webzip" + proc);
            // Unpacks the report so that its Process.xml can be checked for the process and job
            // IDs.
            new Archive.CUnPackClass().ExtractJob(zip, unpacked);
            Assert.Contains("<Process ProcessID=\"" + proc + "\" JobID=\"" + from + "\"", File.ReadAllText(Path.Combine(unpacked, "Process.xml")));
            Directory.Delete(unpacked, true);

            // The remove act answers the ID of an asynchronous operation that verify.aspx polls.
            string op = web.Get("job.aspx?act=remove&jobname=webrestore&jobid=" + to).Trim();
            string poll = "";
            for (int i = 0; i < 50 && !poll.StartsWith("100\n"); i++, System.Threading.Thread.Sleep(100))
                poll = web.Get("verify.aspx?act=PollAsync&ID=" + op);
            // The finished operation answers "100" and "0"; the target job's nodes and its folder
            // are then gone.
            Assert.Equal("100\n0\n", poll);
            Assert.Equal(0, Sql("SELECT COUNT(*) FROM Nodes WHERE JobID = @p0", to));
            Assert.False(Directory.Exists(toDir));
        }

        [Fact]
        public void ATiffPreviewSessionComposesTheChosenSeparations()
        {
            // Job 126 in eight hex digits is 0000007E.
            string dir = web.Server("jobs/0000007E/tiffs");
            Directory.CreateDirectory(dir);
            // Cyan inks the left half, black the top half; at 72 dpi (GDI+ here writes no other).
            foreach (string color in new[] { "Cyan", "Black" })
                using (var bmp = new Bitmap(100, 50))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.White);
                        // Each separation is painted in black: Cyan covers the left half, x 0–49,
                        // and Black the top band, y 0–24.
                        g.FillRectangle(Brushes.Black, color == "Cyan" ? new System.Drawing.Rectangle(0, 0, 50, 50) : new System.Drawing.Rectangle(0, 0, 100, 25));
                    }
                    bmp.Save(Path.Combine(dir, "face_" + color + ".tif"), ImageFormat.Tiff);
                }
            string q = "TiffPreviewNew.aspx?jobID=126&nodeID=3&tiffName=face_Cyan.tif&tiffPath=" + Uri.EscapeDataString(dir);
            string session = web.Get(q + "&act=createSession").Split('\n')[1];
            q += "&sessionID=" + session + "&act=";
            Assert.Equal("0\n100,50\n", web.Get(q + "getDotImageSize"));
            Assert.Equal("0\nBlack=0,0,0,100\nCyan=100,0,0,0\n", web.Get(q + "getColorCMYKValues"));
            // At resolution 36, the 72-dpi image is halved: 100 x 50 becomes 50 x 25.
            Assert.Equal("0\n50,25\n", web.Get(q + "getThumbSize&resolution=36&stripheight=8"));
            // The session is reported as false while it is still open.
            Assert.Equal("0\nfalse\n", web.Get(q + "checkSession"));

            Assert.Equal("0\n", web.Get(q + "getThumbImage&thumbName=t.png&colorComposite=Cyan"));
            // The thumbnail is written under Preview/<job>/<node>/<tiff name>/, and it keeps the
            // full 100 x 50 size despite the 36 resolution.
            using (var thumb = new Bitmap(web.Server("Preview/126/3/face_Cyan.tif/t.png")))
            {
                Assert.Equal(new Size(100, 50), thumb.Size);
                // Both points lie below Black's band. (20,40) falls in the cyan half and must come
                // out cyan, while (70,40) is outside both and must stay white.
                Color inked = thumb.GetPixel(20, 40), blank = thumb.GetPixel(70, 40);
                Assert.True(inked.R < 40 && inked.G > 200 && inked.B > 200, "cyan: " + inked);
                Assert.True(blank.R > 240 && blank.G > 240 && blank.B > 240, "white: " + blank);
            }
        }
    }
}
