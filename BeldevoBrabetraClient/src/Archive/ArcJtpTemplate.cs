/*
 * Serves an ASP.NET page that the client calls with an "act" parameter to list, measure and upload
 * job ticket templates and imposition templates, and to query user accounts. Page_Load dispatches
 * each act to one private handler. Every handler writes "0" as its first response line on success,
 * and any exception replaces the partial output with "-1" plus the exception text. JTP templates
 * live in the directory of each JTPClass returned by JTPList. Imposition templates are gathered
 * from the upload root by GetImposeTplFiles, which GetImposeTplInfo and GetImposeTplPath share.
 * Both upload handlers pass the client-supplied name through ResolveUnder before touching the
 * disk.
 */
using System;
using System.IO;
using System.Xml;
using Beldevo.Brabetra.DBSvc;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client.Archive
{
    public class ArcJtpTemplate : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // An act value that matches none of the branches falls through, and the response stays
            // empty with no status line.
            string act = Request.Params.Get("act");
            try
            {
                if (act == "resumeTemplate")//续传
                {
                    ResumTemplate();
                }
                else if (act == "getTemplatesInfo")//获取template信息
                {
                    GetTemplatesInfo();
                }
                else if (act == "getTemplatePath")//获取模版路径以及模版的名称列表
                {
                    GetTemplatePath();
                }
                else if (act == "getTemplateJtpInfo")//获取模版路径和模版各部分名称,供预归档使用
                {
                    GetTemplateJtpInfo();
                }
                else if (act == "getImposeTplInfo")//获取拼大版模版的信息
                {
                    GetImposeTplInfo();
                }
                else if (act == "getImposeTplPath")//获取拼大版模版的路径
                {
                    GetImposeTplPath();
                }
                else if (act == "resumeImposeTpl")//续传拼大版模板
                {
                    ResumeImposeTpl();
                }
                else if (act == "userExit")//判断当前用户是否已经退出
                {
                    UserExit();
                }
                else if (act == "getUserNameIdMap")//取得所有用户的用户名和id映射
                {
                    getUserNameIdMap();
                }
            }
            catch (Exception ex)
            {
                // ClearContent drops any "0" status and data lines the handler has already
                // buffered, so the client sees only "-1" followed by the exception text.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex);
            }
        }

        private void getUserNameIdMap()
        {
            // Each following line has the form UserName=UserID, one per row of the Account table.
            Response.Output.WriteLine("0");
            string sql = "SELECT UserID,UserName FROM Account";
            AccessDB access = AccessDB.CreateInstance();
            var ds = new System.Data.DataSet();
            access.FillDataSet(ds, "Account", sql);
            DataTable userTable = ds.Tables[0];
            foreach (DataRow row in userTable.Rows)
            {
                Response.Output.WriteLine(row["UserName"] + "=" + row["UserID"]);
            }
        }

        private void GetTemplatePath()
        {
            // Each output line reads JtpID:directory;name1;name2..., with the names from
            // GetTPLNameList listed after the directory.
            JTPClass[] jtpClassList = new JTPList().List;
            Response.Output.WriteLine("0");

            foreach (JTPClass jtp in jtpClassList)
            {
                DirectoryInfo di = new DirectoryInfo(jtp.TPLDirPathName);

                if (!di.Exists)
                    continue;

                // Directories that are missing or whose total size is zero produce no line at all.
                decimal size = IOUtils.DirSize(di);
                if (size == 0)
                    continue;

                IEnumerable<string> list = jtp.GetTPLNameList();
                StringBuilder sb = new StringBuilder(jtp.JtpID + ":");
                sb.Append(jtp.TPLDirPathName);
                foreach (string name in list)
                {
                    sb.Append(";");
                    sb.Append(name);
                }
                Response.Output.WriteLine(sb.ToString());
            }
        }

        private void ResumTemplate()
        {
            // int.Parse throws on a missing or non-numeric jtpID, which Page_Load turns into the
            // "-1" response.
            int jID = int.Parse(Request.Params.Get("jtpID"));
            string templateName = Request.Params.Get("templateName");
            string policy = Request.Params.Get("uploadPolicy");//上传策略 1：不管有无同名文件均更新 其它：有同名文件时不更新


            JTPClass j = new JTPClass(jID);
            XmlDocument doc = new XmlDocument();

            // Clearing the resolver before Load keeps XmlDocument from fetching any external DTD
            // or entities named in the uploaded document.
            doc.XmlResolver = (XmlResolver)null;
            doc.Load(Request.InputStream);

            // The saved template always gets a JDF document type pointing at the DTD under the
            // server's sysdata folder. This replaces any DOCTYPE sent by the client, or is
            // inserted before the root element when there is none.
            string xmlDocTypeFileName = ElecrocSvc.Instance.ServerRoot + @"\sysdata\JDF.DTD";
            var dt = doc.CreateDocumentType("JDF", null, xmlDocTypeFileName, null);//改为本地服务器的安装路径
            if (doc.DocumentType != null)
                doc.ReplaceChild(dt, doc.DocumentType);
            else
                doc.InsertBefore(dt, doc.DocumentElement);

            DirectoryInfo di = new DirectoryInfo(j.TPLDirPathName);
            if (!di.Exists)
                di.Create();
            // ResolveUnder rejects a templateName that resolves outside the template directory, so
            // a name with ".." segments fails with ArgumentException before anything is written.
            string templateFile = ResolveUnder(j.TPLDirPathName + "\\", templateName + ".xml");
            FileInfo fi = new FileInfo(templateFile);

            // With uploadPolicy "1" an existing file is overwritten. With any other value,
            // including a missing one, an existing file is kept and the request still reports "0".
            if (!fi.Exists || policy == "1")
            {
                doc.Save(templateFile);
            }
            Response.Output.WriteLine("0");
        }

        private static string ResolveUnder(string baseDir, string relative)
        {
            // The base is made absolute and given a trailing separator so the prefix test cannot
            // match a sibling directory whose name merely starts with the same text; for example,
            // base C:\tpl must not accept C:\tpl2\x.xml.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            // Base and relative are joined by plain concatenation, so callers pass a base ending
            // in a backslash. The result is rejected when it lies outside root or equals root
            // itself, for example when the relative name is empty.
            string full = Path.GetFullPath((baseDir ?? "") + relative);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || full.Length == root.Length)
                throw new ArgumentException("Invalid file name: " + relative);
            return full;
        }

        private void GetTemplatesInfo()
        {
            string info = "jtp_template:";
            JTPClass[] jtpClassList = new JTPList().List;

            decimal totalSize = 0;
            int totalNum = 0;
            foreach (JTPClass jtp in jtpClassList)
            {
                string path = jtp.TPLDirPathName;
                DirectoryInfo di = new DirectoryInfo(path);

                if (!di.Exists)
                    continue;

                // Sums the bytes of every existing template directory and counts GetTPLNameList
                // entries minus two per directory. The line sent reads jtp_template:size:count,
                // with the size in invariant culture.
                totalSize += IOUtils.DirSize(di);
                totalNum += jtp.GetTPLNameList().Count() - 2;
            }
            info += totalSize.ToString(CultureInfo.InvariantCulture) + ":" + totalNum;

            Response.Output.WriteLine("0");
            Response.Output.WriteLine(info);
        }

        private void GetTemplateJtpInfo()
        {
            Response.Output.WriteLine("0");

            JTPClass[] jtpClassList = new JTPList().List;

            foreach (JTPClass jtp in jtpClassList)
            {
                string path = jtp.TPLDirPathName;
                DirectoryInfo di = new DirectoryInfo(path);

                if (!di.Exists)
                    continue;

                decimal size = IOUtils.DirSize(di);
                if (size <= 0)
                    continue;

                // The output line format is JtpID|Name|JtpType|MachineName| followed by the
                // directory's top-level file names, each ending in ':'.
                FileInfo[] infos = di.GetFiles();
                var sb = new StringBuilder(jtp.JtpID+"|" + jtp.Name + "|" + jtp.JtpType + "|" + jtp.MachineName + "|");
                foreach (FileInfo info in infos)
                {
                    sb.Append(info.Name);
                    sb.Append(":");
                }
                // The final character is dropped. This removes the trailing ':' after the last
                // file name, or the trailing '|' when the directory has no top-level files.
                Response.Output.WriteLine(sb.ToString().Substring(0, sb.Length - 1));
            }
        }

        private void GetImposeTplInfo()
        {
            int num = 0;
            decimal size = 0;

            FileInfo[] tplFiles = GetImposeTplFiles();
            foreach (FileInfo fi in tplFiles)
            {
                // Only .jdf and .tpl names count as templates, while size includes every returned
                // file. So a jdf/pdf pair plus one tpl gives a count of 2 and the size of all
                // three files.
                string fileName = fi.Name.ToLower();
                if (fileName.EndsWith(".jdf") || fileName.EndsWith(".tpl"))
                {
                    num++;
                }

                size += fi.Length;
            }

            Response.Output.WriteLine("0");
            Response.Output.WriteLine("impose_template:" + size + ":" + num);
        }

        private void GetImposeTplPath()
        {
            Response.Output.WriteLine("0");
            FileInfo[] tplFiles = GetImposeTplFiles();
            foreach (FileInfo fi in tplFiles)
            {
                Response.Output.WriteLine(fi.FullName);
            }
        }

        private FileInfo[] GetImposeTplFiles()
        {
            DirectoryInfo diFile = new DirectoryInfo(ElecrocSvc.Instance.UploadRoot);
            ArrayList retList = new ArrayList();
            DirectoryInfo[] impSubDirs = diFile.GetDirectories();//取得文件的子目录

            // Searches the upload root and all subdirectories. A .jdf is returned only when a .pdf
            // with the same path and base name exists, and then as a jdf-pdf pair; all .tpl files
            // are appended after the pairs.
            FileInfo[] tplFiles = diFile.GetFiles("*.tpl", SearchOption.AllDirectories);//子文件夹中的文件
            FileInfo[] jdfFiles = diFile.GetFiles("*.jdf", SearchOption.AllDirectories); //子文件夹中的文件
            FileInfo[] pdfFiles = diFile.GetFiles("*.pdf", SearchOption.AllDirectories);//子文件夹中的文件
            Hashtable hashPdf = new Hashtable();
            foreach (FileInfo pdfFile in pdfFiles)
            {
                // Keys are lower-cased full paths so the lookup below matches regardless of case;
                // for example, ...\A\Plate.JDF looks up ...\a\plate.pdf.
                hashPdf.Add(pdfFile.FullName.ToLower(), pdfFile);
            }

            foreach (FileInfo jdfFile in jdfFiles)
            {
                // Strips everything from the last dot of the full path and appends ".pdf" to form
                // the partner name.
                string pdfName = jdfFile.FullName.Substring(0, jdfFile.FullName.LastIndexOf(".")).ToLower() + ".pdf";//jdf 必须为pdf
                FileInfo pdfFile = (FileInfo)hashPdf[pdfName];
                if (pdfFile != null)
                {
                    retList.Add(jdfFile);
                    retList.Add(pdfFile);
                }
            }
            retList.AddRange(tplFiles);

            return (FileInfo[])retList.ToArray(typeof(FileInfo));
        }

        private void ResumeImposeTpl()
        {
            string uploadFile = Request.Params.Get("imposeTplName");
            // The name is resolved against the upload root and must stay below it; otherwise
            // ArgumentException ends the request.
            string path = ResolveUnder(ElecrocSvc.Instance.UploadRoot + @"\", uploadFile);

            FileInfo fi = new FileInfo(path);
            // Missing parent directories and an empty file are created first, so the target exists
            // before IOUtils.WriteDataFromStream writes the request body.
            if (!fi.Exists)
            {
                DirectoryInfo di = fi.Directory;
                if (!di.Exists)
                {
                    di.Create();
                }
                fi.Create().Close();
            }

            IOUtils.WriteDataFromStream(Request.InputStream, path);
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// 判断指定用户名的账号是否存在
        /// </summary>
        private void UserExit()
        {
            string userName = Request.Params.Get("userName");
            // Single quotes in the name are doubled so the value stays inside the N'...' literal.
            // A missing userName is searched as an empty string.
            string sql = "SELECT COUNT(*) FROM account WHERE UserName=N'" + (userName ?? "").Replace("'", "''") + "'";

            AccessDB access = AccessDB.CreateInstance();
            int count = (int)access.ExecuteScalar(sql);

            Response.Output.WriteLine("0");
            // Writes True when at least one account row has this user name, and False otherwise.
            Response.Output.WriteLine(count != 0);
        }
    }
}
