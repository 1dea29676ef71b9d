/*
 * Tests the job, JTP, process, font and transaction wrappers against a database reached through
 * the "Elecroc" connection string. The static constructor registers the context factory and the
 * JTP cache once per process, before any test opens a context. Names get a random suffix from
 * Unique, so runs sharing one database do not collide. The tests mostly check wrapper return
 * codes: 0 when a call succeeds, and the other values for a repeated or refused call.
 */
using System;
using System.Configuration;
using System.Linq;
using Beldevo.Brabetra;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Process;
using Beldevo.Collections;
using Elecroc.Cache;
using Xunit;

namespace Brabetra.Tests.Data
{
    /// <summary>
    /// BeldevoBrabetra's data jobs against the SQL Server stand-in that .ci/run starts. The tests stand for the
    /// host: it registers the data context (from the connection string "Elecroc" of the tests'
    /// App.config, reusing the current context as BeldevoBrabetraJTPSimpleJTPImpos's ImposeJTP does) and the JTP cache.
    /// </summary>
    public class DataTests
    {
        static DataTests()
        {
            string conn = ConfigurationManager.ConnectionStrings["Elecroc"].ConnectionString;
            // A new context wraps the current one when there is one, so work stays in the caller's
            // context. Otherwise it opens the connection string.
            ExtPoint.Services.Register<DBContext>(hub => DBContext.Current != null ? new DBContext(DBContext.Current) : new DBContext(conn));
            ExtPoint.Services.Register<IIntKeyCache<JTPClass>>(new IntKeyCache<JTPClass>());
        }

        /// <summary>
        /// Appends the first 8 hex digits of a fresh GUID, for example "job" + "3fa2c91b".
        /// </summary>
        static string Unique(string name) { return name + Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>A job as job.aspx creates it: its CreateJob batch.</summary>
        static int CreateJob(string name)
        {
            using (DBContext db = DBContext.Default())
            {
                // The {0} parameter carries the job name. The job is found again by that unique
                // name, since the batch returns no ID.
                db.Context.ExecuteCommand("CreateJob 1,{0},001,N'comment',N'bill',N'contract',N'custom','','1',N'administrator',1,0", name);
                return db.Jobs().ToList().Single(o => o.JobName == name).JobID;
            }
        }

        static int AddJTP(string name)
        {
            int jtpID;
            // Type 160 and status 128 are read back unchanged in the JTP test. A return of 0 means
            // the row was added.
            Assert.Equal(0, new WrapperJTP().AddJTP(name, 160, "1.0", "127.0.0.1", Guid.NewGuid(), 128, "impo.xml", "jtp/", "", "", out jtpID));
            return jtpID;
        }

        [Fact]
        public void JobIsCreatedListedAndRemoved()
        {
            string name = Unique("job");
            int jobID = CreateJob(name);
            using (DBContext db = DBContext.Default())
            {
                JobClass job = db.LoadJob(jobID);
                Assert.Equal("comment", job.Comment);
                Assert.False(job.IsDeleting);
                Assert.Contains(jobID, db.JobIDs().ToList());
            }

            var wrapper = new WrapperJob();
            Assert.Equal(0, wrapper.DelJob(jobID));
            using (DBContext db = DBContext.Default())
                Assert.Null(db.LoadJob(jobID));
            // Deleting a job that is already gone returns 1.
            Assert.Equal(1, wrapper.DelJob(jobID));
        }

        [Fact]
        public void JTPIsRegisteredListedMovedAndDeleted()
        {
            var wrapper = new WrapperJTP();
            string name = Unique("jtp");
            int jtpID = AddJTP(name);
            // The ID list is "|"-separated. Wrapping both sides in "|" matches whole IDs only, so
            // 12 does not match inside 112.
            Assert.Contains("|" + jtpID + "|", "|" + wrapper.GetAllJTPID());

            string n, ver, machine, error, units;
            byte type, status;
            int useBalance, balanceID;
            Assert.Equal(0, wrapper.GetJTPInfo(jtpID, out n, out type, out ver, out machine, out status, out error, out units, out useBalance, out balanceID));
            Assert.Equal(new object[] { name, (byte)160, "1.0", "127.0.0.1", (byte)128 }, new object[] { n, type, ver, machine, status });

            // Offered (128): the start marks it busy, a failed start takes the offer back.
            string startOn;
            Guid cls;
            Assert.Equal(0, wrapper.PreStartJTP(jtpID, out startOn, out cls));
            Assert.Equal(3, wrapper.PreStartJTP(jtpID, out startOn, out cls));
            Assert.Equal(0, wrapper.PostStartJTP(jtpID, 0));
            Assert.Equal(2, wrapper.PreStartJTP(jtpID, out startOn, out cls));

            // The new ID is derived from the first listed ID plus 100.
            int newID = int.Parse(wrapper.GetAllJTPID().Split('|')[0]) + 100;
            Assert.Equal(0, wrapper.ModifyExistJTPID(jtpID, newID));
            // After the move, the old ID is no longer found (1), and GetJTPInfoEx finds the row
            // under the new ID.
            Assert.Equal(1, wrapper.GetJTPInfo(jtpID, out n, out type, out ver, out machine, out status, out error, out units, out useBalance, out balanceID));
            Assert.Equal(0, wrapper.GetJTPInfoEx(newID, out n, out type, out ver, out machine, out status, out error, out units, out useBalance, out balanceID));
            Assert.Equal(name, n);

            Assert.Equal(0, wrapper.DelJTP(newID));
            Assert.DoesNotContain("|" + newID + "|", "|" + wrapper.GetAllJTPID());
            Assert.Equal(1, wrapper.DelJTP(newID));
        }

        [Fact]
        public void ProcessIsSubmittedTakenReportedAndOver()
        {
            int jobID = CreateJob(Unique("op"));
            int jtpID = AddJTP(Unique("opjtp"));
            var op = new WrapperOP();

            int procID, none;
            // A job ID of -1 returns JobNotExist and leaves procID unset.
            Assert.Equal(WrapperDBError.JobNotExist, op.SubmitProc(-1, 2, 1, out none));
            Assert.Equal(0, op.SubmitProc(jobID, 2, 1, out procID));
            Assert.Equal(0, op.SubmitOp(jobID, procID, 7, jtpID));
            // Submitting the same operation again returns OpExist.
            Assert.Equal(WrapperDBError.OpExist, op.SubmitOp(jobID, procID, 7, jtpID));

            int count, takenJob, takenProc, operID;
            op.RequestOp(jtpID, out count, out takenJob, out takenProc, out operID);
            Assert.Equal(new[] { 1, jobID, procID, 7 }, new[] { count, takenJob, takenProc, operID });
            // An operation is handed out only once, so the second request gets count 0.
            op.RequestOp(jtpID, out count, out takenJob, out takenProc, out operID);
            Assert.Equal(0, count);

            op.ReportPrg(procID, 7, jtpID, "50");
            op.ReportOpInfo(jobID, procID, jtpID, "impose", 0, "half done");
            Assert.Equal(0, op.OpOver(procID, 7, jtpID, (int)OTRCode.Success));
            // A second OpOver for the same operation returns 1.
            Assert.Equal(1, op.OpOver(procID, 7, jtpID, (int)OTRCode.Success));
            using (DBContext db = DBContext.Default())
            {
                var oper = db.Context.Opers.Single(o => o.ProcessID == procID);
                // The stored progress comes back padded, hence TrimEnd.
                Assert.Equal("50", oper.Progress.TrimEnd());
                Assert.Equal((byte)OperStatus.OpSucceed, oper.Status);
                Assert.Equal(1, db.ProcessFromID(procID).OpsCount);
                Assert.Equal(1, db.Context.ExecuteQuery<int>("SELECT COUNT(*) FROM RunInfo WHERE ProcessID = {0} AND Des = {1}", procID, "half done").Single());
            }
            // A job with a process still active is not removed.
            Assert.Equal(2, new WrapperJob().DelJob(jobID));
        }

        [Fact]
        public void FontsAreAddedListedAndDeleted()
        {
            int jtpID = AddJTP(Unique("fontjtp"));
            string a = Unique("Song"), b = Unique("Hei");
            var fonts = new WrapperFont();
            // Several fonts go in one string, separated by "|".
            Assert.Equal(0, fonts.AddFont(jtpID, "/usr/share/fonts/TrueType/" + a + "|TrueType/" + b));

            Func<string> list = () =>
            {
                string chunk, all = "";
                // JTP ID 0 returns 2. For a real JTP, each call returning 1 yields one more chunk,
                // and the chunks are joined into the full list.
                Assert.Equal(2, fonts.GetAllFontInfo(0, out chunk));
                while (fonts.GetAllFontInfo(jtpID, out chunk) == 1) all += chunk;
                return all;
            };
            Assert.Contains("TrueType/" + a + "|", list());
            Assert.Contains("TrueType/" + b + "|", list());

            Assert.Equal(0, fonts.DelFont(jtpID, "TrueType/" + a));
            Assert.DoesNotContain("TrueType/" + a + "|", list());
            Assert.Contains("TrueType/" + b + "|", list());
        }

        [Fact]
        public void AutoSubmitRollsBackWhenTheCallFails()
        {
            int jtpID = AddJTP(Unique("tx"));
            // The change is submitted inside AutoSubmit before the throw. The exception still
            // reaches the caller.
            Assert.Throws<InvalidOperationException>(() => DBTrans.RepeatableRead().AutoSubmit(db =>
            {
                db.JTPFromID(jtpID).ErrDes = "changed";
                db.SubmitChanges();
                throw new InvalidOperationException();
            }));
            using (DBContext db = DBContext.Default())
                Assert.Equal("", db.JTPFromID(jtpID).ErrDes);
        }
    }
}
