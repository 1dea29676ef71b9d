/*
 * Checks single web pages for naming rules, path checks on file names, preferences, device
 * resources, clip recording and JTP and impose templates. Each test asks a page, then looks at the
 * answer and at the files the page leaves under the server's folder. Only the JTP template test
 * writes to the database, to make the JTP row that its templates belong to.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>The web service's jobs, each asked over HTTP as the client asks them.</summary>
    [Collection("registry")]
    public class WebTests : IClassFixture<WebHost>
    {
        readonly WebHost web;

        public WebTests(WebHost web)
        {
            this.web = web;
        }

        [Fact]
        public void NameRuleFilesAreWrittenListedReadAndDeleted()
        {
            Assert.Equal("0\nJobName\nPageNumber\nDate\nTime\n", web.Get("namerule.aspx?act=getbasicrule"));
            Assert.Equal("0\n", web.Get("namerule.aspx?act=writefile&filename=rule1.xml", "<rule/>"));
            // The list gives each rule file as a line starting with its name and "|".
            Assert.Contains("\nrule1.xml|", web.Get("namerule.aspx?act=filelist&type=list"));
            Assert.Equal("0\n<rule/>\n", web.Get("namerule.aspx?act=readextrule&filename=rule1.xml"));
            // The del type of filelist removes the file; its answer is not checked, only the
            // file's absence.
            web.Get("namerule.aspx?act=filelist&type=del&filename=rule1.xml");
            Assert.False(File.Exists(web.Server("SERVER/Resources/proof2/NamingRule/rule1.xml")));
        }

        [Fact]
        public void PagesRefuseFilesOutsideTheirFolder()
        {
            // A name that climbs out of the rule folder is refused, and no file appears above it.
            Assert.Contains("Invalid file name", web.Get("namerule.aspx?act=writefile&filename=../../escape.txt", "x"));
            Assert.False(File.Exists(web.Server("SERVER/Resources/escape.txt")));
            // The impose template page refuses "../" names with "-1" and a message.
            string tpl = web.Get("Archive/ArcJtpTemplate.aspx?act=resumeImposeTpl&imposeTplName=../escape.tpl", "x");
            Assert.StartsWith("-1\n", tpl);
            Assert.Contains("Invalid file name", tpl);
            Assert.False(File.Exists(web.Server("escape.tpl")));
        }

        [Fact]
        public void PreferencesAreFlushedAndLoaded()
        {
            // jobID=-1 stores the user's preferences in SERVER/Sysdata/config as
            // <user>_Preferences.xml.
            const string q = "elecroc/Preferences.ashx?jobID=-1&username=webtest&nodepath=/client/view&act=";
            Assert.Equal("0\n", web.Get(q + "flushnode", "<Changes><Put Key=\"zoom\" Value=\"150\"/></Changes>"));
            Assert.Contains("<entry key=\"zoom\">150</entry>", web.Get(q + "loadnode"));
            Assert.True(File.Exists(web.Server("SERVER/Sysdata/config/webtest_Preferences.xml")));
            // A job's, in the job's folder.
            Directory.CreateDirectory(web.Server("jobs/0000007B"));
            const string job = "elecroc/Preferences.ashx?jobID=123&username=&nodepath=/view&act=";
            Assert.Equal("0\n", web.Get(job + "flushnode", "<Changes><Put Key=\"zoom\" Value=\"75\"/></Changes>"));
            Assert.Contains("<entry key=\"zoom\">75</entry>", web.Get(job + "loadnode"));
            Assert.True(File.Exists(web.Server("jobs/0000007B/Preferences.xml")));
        }

        [Fact]
        public void DeviceListsTheIndigoResources()
        {
            string dir = web.Server("SERVER/Resources/profile/ICC/Devicetarget");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "press.icc"), "icc");
            string ini = web.Get("Device.aspx?act=loadindigores&jtpID=5");
            // The one .icc file gives Number=1, and the first entry's path ends with the file,
            // followed by the next section.
            Assert.Contains("[Devicetarget]\nNumber=1\nNumber0=", ini);
            Assert.Contains(@"\Resources\profile\ICC\Devicetarget\press.icc" + "\nNumber=1\n[HighQuality]", ini);
        }

        [Fact]
        public void ClipperRecordsTheNodeInput()
        {
            // Job 122 is 0000007A. The recorder file is removed so that inputs from an earlier run
            // don't remain; File.Delete does nothing when the file is missing.
            Directory.CreateDirectory(web.Server("jobs/0000007A"));
            File.Delete(web.Server("jobs/0000007A/ClipRecorder.xml"));
            const string q = "ClipperJTP.aspx?jobID=122&nodeID=3&act=";
            Assert.Equal("0\n", web.Get(q + "addNode"));
            Assert.Equal("0\n", web.Get(q + "writeRefIn", "11\n12"));
            // Removes input 11 by its "Page:Pages\" key, so only 12 is listed, with its Pages
            // folder and "Finish".
            web.Get(q + "delRefIn", "Page:Pages\\11");
            string list = web.Get(q + "getInputList");
            Assert.Matches(@"^0\nPage:Pages\\12\|12\|.*\\Jobs\\0000007A\\Pages\|Finish\n$", list);
        }

        [Fact]
        public void JtpTemplatesAreSavedAgainstTheServersDtdAndListed()
        {
            int jtp;
            using (var c = new SqlConnection("Data Source=127.0.0.1,1433;Initial Catalog=Elecroc;User ID=sa;Password=sa;Encrypt=false;Pooling=false"))
            {
                c.Open();
                // The JTP row is made directly, with a fresh WorkCLSID and JTPType 16, so the
                // template gets a folder named by the new ID.
                var cmd = new SqlCommand("INSERT INTO JTPs (JTPName, JTPType, WorkCLSID, XMLLoc, XMLName) VALUES (@n, 16, @w, '', ''); SELECT SCOPE_IDENTITY()", c);
                cmd.Parameters.AddWithValue("@n", "webtest");
                cmd.Parameters.AddWithValue("@w", Guid.NewGuid());
                jtp = Convert.ToInt32(cmd.ExecuteScalar());
            }
            string dir = web.Server("SERVER/Template/" + jtp);
            // Clears that folder in case an earlier run left files there.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            // The uploaded XML names another DTD, and the saved copy must refer to the server's
            // sysdata JDF.DTD instead.
            const string xml = "<?xml version=\"1.0\"?><!DOCTYPE JDF SYSTEM \"C:\\old\\JDF.DTD\"><JDF Type=\"t\"/>";
            Assert.Equal("0\n", web.Get("Archive/ArcJtpTemplate.aspx?act=resumeTemplate&templateName=webtest&uploadPolicy=1&jtpID=" + jtp, xml));
            Assert.Contains(@"\SERVER\sysdata\JDF.DTD""", File.ReadAllText(web.Server("SERVER/Template/" + jtp + "/webtest.xml")));
            // getTemplatePath lists "<jtp>:<folder>;<template name>" for each template.
            Assert.Matches(@"\n" + jtp + @":.*\\SERVER\\Template\\" + jtp + @";webtest\n", web.Get("Archive/ArcJtpTemplate.aspx?act=getTemplatePath"));
        }

        [Fact]
        public void ImposeTemplatesAreUploadedAndListed()
        {
            // A name with a subfolder is accepted, unlike the "../" name in the path test.
            Assert.Equal("0\n", web.Get("Archive/ArcJtpTemplate.aspx?act=resumeImposeTpl&imposeTplName=webtest/t.tpl", "tpl"));
            Assert.Contains("/Upload/webtest/t.tpl\n", web.Get("Archive/ArcJtpTemplate.aspx?act=getImposeTplPath"));
            Assert.Matches(@"^0\nimpose_template:\d+:\d+\n$", web.Get("Archive/ArcJtpTemplate.aspx?act=getImposeTplInfo"));
        }
    }
}
