/*
 * Backs up a table over HTTP, deletes a row and restores the table from the backup text, and
 * checks that templates survive a failed restore. Each answer starts with a status line, "0" for
 * success or "-1" for failure, and the restore is posted the backup text without that line. The
 * Role test names its row uniquely so it can find and remove only that row.
 */
using System;
using System.IO;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>BakMgr's backup and restore of a table, asked over HTTP as the client asks them.</summary>
    [Collection("registry")]
    public class BakMgrTests : IClassFixture<WebHost>
    {
        readonly WebHost web;

        public BakMgrTests(WebHost web)
        {
            this.web = web;
        }

        [Fact]
        public void ATableBackedUpIsRestored()
        {
            // The tick count in hex makes the role name unique to this run.
            string name = "role" + DateTime.Now.Ticks.ToString("x");
            PagesTests.Sql("INSERT INTO Role (RoleName, RolePermission) VALUES (@p0, N'2,5')", name);
            string backup = web.Get("BakMgr/Backup.aspx?act=backupDB&tableName=Role");
            // A backup answers a "0" status line followed by the table as XML.
            Assert.StartsWith("0\n<", backup);
            PagesTests.Sql("DELETE FROM Role WHERE RoleName = @p0", name);

            // `Substring(2)` drops the "0\n" status, so only the XML is posted back.
            Assert.Equal("0\n", web.Get("BakMgr/Restore.aspx?act=restoreDb&tableName=Role", backup.Substring(2)));
            Assert.Equal("2,5", PagesTests.Sql("SELECT RolePermission FROM Role WHERE RoleName = @p0", name));
            // any other table is cleared before its backup's rows are written
            PagesTests.Sql("INSERT INTO Curve (CurveName) VALUES (@p0)", name);
            // The row count is taken after the extra row is added, so it includes that row.
            int curves = Convert.ToInt32(PagesTests.Sql("SELECT COUNT(*) FROM Curve"));
            backup = web.Get("BakMgr/Backup.aspx?act=backupDB&tableName=Curve");
            Assert.Equal("0\n", web.Get("BakMgr/Restore.aspx?act=restoreDb&tableName=Curve", backup.Substring(2)));
            // An equal count after the restore shows the Curve rows were replaced rather than
            // added a second time.
            Assert.Equal(curves, Convert.ToInt32(PagesTests.Sql("SELECT COUNT(*) FROM Curve")));
        }

        [Fact]
        public void ATemplateThatFailsToRestoreLeavesTheOldOne()
        {
            // The identity of the new JTP names its template folder, SERVER/Template/<id>.
            int jtp = Convert.ToInt32(PagesTests.Sql("INSERT INTO JTPs (JTPName, JTPType, WorkCLSID, XMLLoc, XMLName) VALUES ('bak', 16, @p0, 'jtp/', 'bak.xml'); SELECT SCOPE_IDENTITY()", Guid.NewGuid()));
            Directory.CreateDirectory(web.Server("SERVER/Template/" + jtp));
            File.WriteAllText(web.Server("SERVER/Template/" + jtp + "/t.xml"), "<JDF/>");
            // Restoring "<JDF/>" as t.xml answers "-1". The next line then checks that the file on
            // disk is unchanged.
            Assert.StartsWith("-1\n", web.Get("BakMgr/Restore.aspx?act=restoreTpl&tplName=t.xml&JTPID=" + jtp, "<JDF/>"));
            Assert.Equal("<JDF/>", File.ReadAllText(web.Server("SERVER/Template/" + jtp + "/t.xml")));
        }
    }
}
