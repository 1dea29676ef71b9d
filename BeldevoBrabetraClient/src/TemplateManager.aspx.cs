/*
 * Serves HTTP requests that manage imposition template files on disk and their rows in the ImpTmpl
 * table, and also accepts uploads into job folders. Page_Load reads the "act" parameter and hands
 * the request to one handler. Each handler takes its arguments from request parameters or from the
 * request body, which holds either plain lines or INI text read through GetPostInfo, and writes
 * its reply to the response. Template rows are keyed by file name plus location, so handlers that
 * add, delete or move files also issue matching SQL, built by concatenation with values escaped by
 * SqlText and SqlNumber.
 */
namespace Beldevo.Brabetra.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using AUTOIMPOLib;
    using Beldevo.Brabetra.DBSvc;
    using JDFTRANSLATELib;

    /// <summary>
    /// Page with no form logic of its own; all work starts from the Load handler that
    /// InitializeComponent wires up.
    /// </summary>
    public class TemplateManager : Page
    {
        /// <summary>
        /// A request without "act" gets an empty response. Otherwise the reply begins with a status
        /// line, and a handler's own output is appended after it.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            string action = Request.Params.Get("act");
            if (action == null) return;


            // Success status written before dispatch, so a handler that returns normally leaves a
            // reply that starts with 0. Both catch blocks clear it away.
            Response.Output.WriteLine((int)0);

            try
            {
                if (action == "upload")
                {
                    UploadFile();
                }
                else if (action == "checkexist")
                {
                    CheckExist();
                }
                else if (action == "remove")
                {
                    RemoveExist();
                }
                else if (action == "listtpl")
                {
                    ListTPL();
                }
                else if (action == "updatetpl")
                {
                    UpdateTPL();
                }
                else if (action == "removetpl")
                {
                    RemoveTPL();
                }
                else if (action == "registtpl")
                {
                    RegistTpl();
                }
                else if (action == "addTPLDir")
                {
                    AddTPLDir();
                }
                else if (action == "removeTPLDir")
                {
                    RemoveTPLDir();
                }
                else if (action == "renameTPLDir")
                {
                    RenameTPLDir();
                }
                else if (action == "uploadToJob")
                {
                    UploadToJob();
                }
                else
                {
                    // Unknown "act" values reach the generic catch below and produce a -1 reply.
                    throw new Exception("Illegal Argument Exception");
                }
            }
            catch (ExceptionBase ex)
            {
                // ClearContent drops the leading 0 and any partial handler output, so that only
                // the error format remains.
                Response.ClearContent();
                ex.WriteTo(Response.Output);
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                // Reply is -1 followed by the exception's full ToString text, which includes the
                // stack trace.
                Response.Output.WriteLine( -1);
                Response.Output.WriteLine(ex);
            }
        }

        #region Template Manager
        /// <summary>
        /// list tpl in db
        /// </summary>
        private void ListTPL()
        {
            // Reply is INI-style text: a [Template] section with the count, one [TemplateN]
            // section per template whose file exists, and a [Directory] section listing upload
            // folders.
            TextWriter w = new StreamWriter(this.Response.OutputStream);

            // Rows are read by column index below, so the order of this select list must stay in
            // step with r[0] to r[6].
            string querySql = "SELECT UserID, TemplateFileName,TemplateFileLocation,Comment,ThumbnailFileName,PageNumber,TemplateInfo FROM imptmpl";

            AccessDB db = AccessDB.CreateInstance();
            DataSet dataset = new DataSet();
            db.FillDataSet(dataset, "ImposeTPL", querySql);
            DataTable table = dataset.Tables[0];

            w.WriteLine("[Template]");
            w.WriteLine("Type=System");

            // Count starts at the row total and drops by one for each file found missing, so
            // Number matches the sections written.
            int templateNum = table.Rows.Count;
            List<int> existIndex = new List<int>(); // 存在的模板索引

            // 检查tpl文件是否存在，不存在的不显示
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow r = table.Rows[i];
                string name = r[1].ToString().Trim();
                string path = r[2].ToString().Trim();

                try
                {
                    FileInfo file = new FileInfo(path + name);
                    if (!file.Exists)
                    {
                        templateNum--;
                    }
                    else
                    {
                        existIndex.Add(i);
                    }
                }
                catch
                {
                    continue;
                }
            }

            w.WriteLine("Number=" + templateNum);
            int iIdx = 0;
            // IDs are renumbered from 0 in output order and are not database keys. If only rows 0
            // and 2 exist, they are written as Template0 and Template1.
            foreach (int index in existIndex)
            {
                DataRow r = table.Rows[index];
                w.WriteLine("[Template" + iIdx + "]");
                w.WriteLine("UserID=" + r[0].ToString().Trim());
                w.WriteLine("Name=" + r[1].ToString().Trim());
                w.WriteLine("Path=" + r[2].ToString().Trim());
                w.WriteLine("Comment=" + r[3].ToString().Trim());
                w.WriteLine("PicPath=" + r[4].ToString().Trim());
                w.WriteLine("PageNumber=" + r[5].ToString().Trim());
                w.WriteLine("SignInfo=" + r[6].ToString().Trim());
                w.WriteLine("ID=" + iIdx++);
            }

            // With no accounts, ListUploadDir returns "", and Split still yields one empty
            // element, so a blank "Directory0=" line is written.
            string[] dirs = ListUploadDir().Split('|');
            w.WriteLine("[Directory]");
            for (int i = 0; i < dirs.Length; i++)
            {
                w.WriteLine("Directory" + i + "=" + dirs[i]);
            }

            w.Flush();
        }

        /// <summary>
        /// For each account name, makes sure a folder of that name exists under UploadRoot
        /// (creating it if needed). It joins the listing of that folder and all of its descendants
        /// with '|' and drops the final separator.
        /// </summary>
        private string ListUploadDir()
        {
            string str = "";
            string root = Beldevo.Brabetra.ElecrocSvc.Instance.UploadRoot;
            AccessDB db = AccessDB.CreateInstance();
            DataSet dataset = new DataSet();
            db.FillDataSet(dataset, "Account", "select UserName From Account");
            DataTable table = dataset.Tables[0];
            foreach (DataRow row in table.Rows)
            {
                string username = (row[0]).ToString().Trim();
                DirectoryInfo info = new DirectoryInfo(root + "\\" + username);
                if (!info.Exists) info.Create();
                str += ListDir(info);
            }

            if (str.EndsWith("|"))
            {
                str = str.Substring(0, str.Length - 1);
            }
            return str;
        }

        /// <summary>
        /// Depth-first listing in which each folder is written before its children, as its full
        /// path plus a backslash and '|'. For root\alice with a child x, the result is
        /// "root\alice\|root\alice\x\|". A subfolder that cannot be enumerated is left out, but its
        /// parent stays in the list.
        /// </summary>
        private string ListDir(DirectoryInfo dir)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(dir.FullName + "\\" + "|");
            try
            {
                DirectoryInfo[] infos = dir.GetDirectories();
                foreach (DirectoryInfo info in infos)
                {
                    builder.Append(ListDir(info));
                }
            }
            catch { }
            return builder.ToString();
        }

        /// <summary>
        /// 删除Template
        /// </summary>
        private void RemoveTPL()
        {
            // The body holds a [Template] section with Number and sections Template0 to
            // Template(Number-1), each with Name and Path. A missing or non-numeric Number makes
            // int.Parse throw, giving a -1 reply.
            INIFileAccessor f = GetPostInfo(); // 通过请求流构造INI文件访问器
            AccessDB db = AccessDB.CreateInstance();
            int templateNumber = int.Parse(f.GetValue("Template", "Number"));
            Hashtable section = null;
            for (int i = 0; i < templateNumber; i++)
            {
                section = f.GetSection("Template" + i);
                string name = (string)section["Name"];
                string path = (string)section["Path"];
                string comment = (string)section["Comment"];
                string signInfo = (string)section["SignInfo"];
                // A failure on one entry writes its message and moves on, so earlier and later
                // entries are still processed.
                try
                {
                    if (!IsUnderUploadRoot(path + name))
                        throw new UnauthorizedAccessException("Path is outside the upload root");
                    // The file is deleted before the row. If the deletion throws, the row is kept.
                    RemoveTPLFile(path, name);
                    StringBuilder builder = new StringBuilder();
                    builder.Append("DELETE FROM ImpTmpl WHERE ");
                    builder.Append("TemplateFileName=").Append("N'").Append(SqlText(name)).Append("' AND ");
                    builder.Append("TemplateFileLocation=").Append("N'").Append(SqlText(path)).Append("'");

                    db.Execute(builder.ToString());
                }
                catch (Exception exception)
                {
                    Response.Write(exception.Message);
                    continue;
                }
            }
        }

        /// <summary>
        /// UpdateTemplate 
        /// </summary>
        private void UpdateTPL()
        {

            // Same INI layout as RemoveTPL. Only Comment and TemplateInfo (sent as SignInfo)
            // change, matched by name and location, and no files are touched. One failing
            // statement ends the loop, but updates already executed stay.
            INIFileAccessor f = GetPostInfo(); // 通过请求流构造INI文件访问器
            AccessDB db = AccessDB.CreateInstance();
            int templateNumber = int.Parse(f.GetValue("Template", "Number"));
            Hashtable section = null;
            for (int i = 0; i < templateNumber; i++)
            {
                section = f.GetSection("Template" + i);
                string name = (string)section["Name"];
                string path = (string)section["Path"];
                string comment = (string)section["Comment"];
                string signInfo = (string)section["SignInfo"];

                StringBuilder builder = new StringBuilder();
                builder.Append("update ImpTmpl set Comment=").Append("N'").Append(SqlText(comment)).Append("', ");
                builder.Append("TemplateInfo=").Append("N'").Append(SqlText(signInfo)).Append("' ");
                builder.Append("where TemplateFileName=").Append("N'").Append(SqlText(name)).Append("' AND ");
                builder.Append("TemplateFileLocation=").Append("N'").Append(SqlText(path)).Append("'");

                db.Execute(builder.ToString());
            }
        }

        /// <summary>
        /// Writes the request body to path plus filename. The type is 0 to overwrite and 1 to
        /// append, which allows chunked uploads; any other value uses CreateNew, which throws if
        /// the file exists.
        /// </summary>
        private void UploadFile()
        {

            string userName = Request.Params.Get("user");
            string fileName = Request.Params.Get("filename");
            int type = int.Parse(Request.Params.Get("type"));
            string userId = Request.Params.Get("userid");

            Stream s = Request.InputStream;
            string path = Request.Params.Get("path");
            // Both the directory and the combined file path are normalized and checked, so a file
            // name containing ".." cannot leave the root either.
            if (!IsUnderUploadRoot(path) || !IsUnderUploadRoot(FullName(path, fileName)))
                throw new UnauthorizedAccessException("Path is outside the upload root");

            //为了解决无法在指定路径创建文件夹的问题，在此创建文件夹路径
            DirectoryInfo dirinfo = new DirectoryInfo(path);
            if (!dirinfo.Exists)
            {
                dirinfo.Create();
            }

            byte[] buffer = new byte[4096];
            FileMode mode = FileMode.CreateNew; // 创建新文件
            if (type == 0) mode = FileMode.Create; // 创建文件，如果存在则覆盖
            else if (type == 1) mode = FileMode.Append; // 打开文件，并添加到文件的尾部

            Stream file = new FileStream(FullName(path, fileName), mode);

            bool transferOK = true;
            try
            {
                // Copies the body in 4 KB blocks until Read returns 0.
                while (true)
                {
                    int bytesRead = s.Read(buffer, 0, buffer.Length);
                    if (bytesRead <= 0) break;
                    file.Write(buffer, 0, bytesRead);
                }
            }
            catch
            {
                // Marks the failure and rethrows, so the finally block skips the database update
                // and Page_Load reports the error.
                transferOK = false;
                throw;
            }
            finally
            {
                s.Close();
                file.Flush();
                file.Close();
                if (transferOK)
                {
                    // The row is created or refreshed after every successful write, including each
                    // appended chunk, so its page count reflects the file as written so far.
                    UpdateDataTableAfterUploadFile(path, fileName, userId);
                }
            }
        }

        /// <summary>
        /// Writes the body to an absolute file name that must lie inside JobRoot. The type values
        /// match UploadFile. Copy errors are written into the reply instead of being rethrown, and
        /// "0" is written in every case.
        /// </summary>
        private void UploadToJob()
        {
            string fileName = Request.Params.Get("fileName");
            int type = int.Parse(Request.Params.Get("type"));
            if (!Beldevo.Brabetra.ElecrocSvc.IsInside(fileName, Beldevo.Brabetra.ElecrocSvc.Instance.JobRoot))
                throw new UnauthorizedAccessException("Path is outside the jobs' folder");

            Stream s = Request.InputStream;
            // The buffer is sized to the whole body length, so the read loop normally needs a
            // single pass.
            byte[] buffer = new byte[s.Length];
            FileMode mode = FileMode.CreateNew; // 创建新文件
            if (type == 0)
                mode = FileMode.Create;// 创建文件，如果存在则覆盖
            else if (type == 1) mode = FileMode.Append; // 打开文件，并添加到文件的尾部

            Stream file = new FileStream(fileName, mode);
            try
            {
                while (s.Read(buffer, 0, buffer.Length) > 0)
                {
                    file.Write(buffer, 0, buffer.Length);
                }
            }
            catch (Exception ex)
            {
                Response.Write(ex.Message);
            }
            finally
            {
                s.Close();
                file.Flush();
                file.Close();

                // 写返回数据TRUE
                Response.Output.WriteLine("0");
            }
        }

        private string FullName(string path, string filename)
        {
            return path + filename;
        }

        /// <summary>
        /// Inserts or updates the ImpTmpl row for an uploaded or registered file, keyed by name and
        /// location. The update also resets Comment and TemplateInfo to empty.
        /// </summary>
        private void UpdateDataTableAfterUploadFile(string path, string filename, string userid)
        {
            string templateFileName = SqlText(filename);
            string templateFileLocation = SqlText(path);
            string templateComment = "";
            // The thumbnail name replaces the text after the last dot, so "cover.v2.tpl" becomes
            // "cover.v2.jpg". A name with no dot makes Substring throw, and the request reports an
            // error.
            string thumbnailFileName = SqlText(filename.Substring(0, filename.LastIndexOf('.')) + ".jpg");
            string thumbnailFileLocation = SqlText(path);
            // PageCount returns -1 when the page count cannot be read.
            string templatePageNumber = this.PageCount(path, filename) + "";
            string templateInfo = "";
            // A missing or non-numeric user id is stored as SQL NULL.
            string userIdValue = SqlNumber(userid);

            string queryCmd = "SELECT * FROM ImpTmpl WHERE TemplateFileName = N'" + templateFileName + "' and TemplateFileLocation=N'" + templateFileLocation + "'";
            AccessDB db = AccessDB.CreateInstance();
            DataSet dataset = new DataSet();
            db.FillDataSet(dataset, "ImpImpl", queryCmd);
            DataTable dataTable = dataset.Tables[0];

            string sqlcmd;
            // The existence query decides between INSERT and UPDATE. Duplicate rows for the same
            // key would all be updated together.
            if (dataTable.Rows.Count <= 0)
            {
                sqlcmd = "INSERT INTO ImpTmpl (" +
                    "UserID, TemplateFileName, TemplateFileLocation, Comment, " +
                    "ThumbnailFileName, ThumbnailFileLocation, PageNumber, TemplateInfo) " +
                    "VALUES (" + userIdValue + ", N'" + templateFileName + "', " +
                    "N'" + templateFileLocation + "', N'" + templateComment + "', " +
                    "N'" + thumbnailFileName + "', N'" + thumbnailFileLocation + "', " +
                    templatePageNumber + ", N'" + templateInfo + "');";
            }
            else
            {
                sqlcmd = "UPDATE ImpTmpl SET UserID = " + userIdValue + ", " +
                    "TemplateFileName = N'" + templateFileName + "', " +
                    "TemplateFileLocation = N'" + templateFileLocation + "', " +
                    "Comment = N'" + templateComment + "', " +
                    "ThumbnailFileName = N'" + thumbnailFileName + "', " +
                    "ThumbnailFileLocation = N'" + thumbnailFileLocation + "', " +
                    "PageNumber = " + templatePageNumber + ", " +
                    "TemplateInfo = N'" + templateInfo + "' " +
                    "WHERE TemplateFileName = N'" + templateFileName + "' and TemplateFileLocation=N'" + templateFileLocation + "'";
            }

            db.Execute(sqlcmd);
        }

        /// <summary>
        /// Chooses a loader from the file extension, ignoring case. Any other extension, a load
        /// result of 0, or any exception from the loaders leaves the result at -1.
        /// </summary>
        private int PageCount(string path, string filename)
        {
            int count = -1;
            string fileName = FullName(path, filename);
            try
            {
                if (filename.ToLower().EndsWith(".tpl"))
                {

                    ITplInfo tpl = new TplInfoClass();
                    int ret = tpl.Load(fileName);
                    if (ret == 0) ExceptionBase.Raise(-1, "Fail to Load");
                    count = tpl.PageCount;
                }
                else if (filename.ToLower().EndsWith(".jdf"))
                {
                    JDFTranslate jdf = new JDFTranslateClass();
                    jdf.LoadPrePSJDFFile(fileName);
                    count = jdf.GetPageNumber();
                }
            }
            catch { }

            return count;
        }

        /// <summary>
        /// Registers a file already on disk without uploading it. parentdir must end with a
        /// separator because it is joined to the name by plain concatenation.
        /// </summary>
        private void RegistTpl()
        {
            string path = Request.Params.Get("parentdir");//模板所在目录
            string filename = Request.Params.Get("filename");//模板文件名
            string userid = Request.Params.Get("userid");//上传用户名
            this.UpdateDataTableAfterUploadFile(path, filename, userid);
        }

        #endregion

        #region Job Uploade&Resource

        /// <summary>
        /// Each body line is a file name relative to path. Names that exist are echoed back one per
        /// line after the status line.
        /// </summary>
        private void CheckExist()
        {
            string userName = Request.Params.Get("user");
            string path = Request.Params.Get("path");

            TextReader reader = new StreamReader(Request.InputStream);

            while (true)
            {
                string fileName = reader.ReadLine();
                if (fileName == null) break;
                FileInfo fi = new FileInfo(path + fileName);
                if (fi.Exists)
                {
                    Response.Output.Write(fileName + "\n");
                }
            }            
        }

        /// <summary>
        /// Deletes the listed files under path and echoes only the names confirmed gone after
        /// Refresh. Missing files are skipped silently. A path outside the root stops the loop with
        /// an error, but deletions already done remain.
        /// </summary>
        private void RemoveExist()
        {
            string userName = Request.Params.Get("user");
            string path = Request.Params.Get("path");

            TextReader reader = new StreamReader(Request.InputStream);

            while (true)
            {
                string file = reader.ReadLine();
                if (file == null) break;
                if (!IsUnderUploadRoot(path + file))
                    throw new UnauthorizedAccessException("Path is outside the upload root");
                FileInfo fi = new FileInfo(path + file);
                if (!fi.Exists) continue;

                fi.Delete();
                fi.Refresh();
                if (!fi.Exists)
                {
                    Response.Output.Write(file + "\n");
                }
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// 取得POST的数据流并构造INI文件访问器
        /// </summary>
        /// <returns></returns>
        private INIFileAccessor GetPostInfo()
        {
            // The request stream is consumed here, so a handler can parse the body only once.
            StreamReader sr = new StreamReader(Request.InputStream);
            INIFileAccessor f = new INIFileAccessor(sr);
            return f;
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside an N'...' literal, for example "O'Neil"
        /// becomes "O''Neil". A null input stays null and then concatenates as empty text.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns a canonical integer or the literal NULL. NumberStyles.Integer allows surrounding
        /// spaces and a sign, so " -42 " gives "-42" and "abc" gives "NULL".
        /// </summary>
        private static string SqlNumber(string value)
        {
            long number;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);
            return "NULL";
        }

        private static bool IsUnderUploadRoot(string path)
        {
            string root = Path.GetFullPath(Beldevo.Brabetra.ElecrocSvc.Instance.UploadRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Also removes the PDF that sits beside a .jdf template, for example "a.jdf" with "a.pdf".
        /// File.Delete does not throw when the file is already gone.
        /// </summary>
        private void RemoveTPLFile(string path, string filename)
        {
            File.Delete(path + filename);

            // 如果原模板文件是JDF，会有一个自动生成的PDF文件在输出目录中，删除
            if (filename.ToLower().EndsWith(".jdf"))
            {
                string file = filename.Substring(0, filename.Length - 4) + ".pdf";
                FileInfo chkFile = new FileInfo(path + file);
                if (chkFile.Exists)
                    File.Delete(path + file);
            }
        }

        /// <summary>
        /// Creates the folder and any missing parents. It handles its own errors and clears the
        /// response, so the reply is only 0, or -1 with a message.
        /// </summary>
        private void AddTPLDir()
        {
            try
            {
                string path = Request.Params.Get("path");
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                if (!dirInfo.Exists) dirInfo.Create();

                this.Response.ClearContent();
                this.Response.Output.WriteLine("0");
            }
            catch (Exception ex)
            {
                this.Response.ClearContent();
                this.Response.Output.WriteLine("-1");
                this.Response.Output.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the ImpTmpl rows for every file in the tree first, then the whole tree on disk.
        /// A missing folder gives -1 with the path in the message.
        /// </summary>
        private void RemoveTPLDir()
        {
            try
            {
                string path = Request.Params.Get("path");
                if (!IsUnderUploadRoot(path))
                    throw new UnauthorizedAccessException("Path is outside the upload root");
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                if (!dirInfo.Exists)
                {
                    this.Response.ClearContent();
                    this.Response.Output.WriteLine("-1");
                    this.Response.Output.WriteLine(path + "不存在");
                    return;
                }
                RemoveTPLByRecursive(dirInfo);
                Directory.Delete(path, true);

                this.Response.ClearContent();
                this.Response.Output.WriteLine("0");
            }
            catch (Exception ex)
            {
                this.Response.ClearContent();
                this.Response.Output.WriteLine("-1");
                this.Response.Output.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Builds the location key from FullName with backslashes and a trailing backslash, the
        /// form the rows are stored in. It deletes one row per file name in each folder, whatever
        /// the file type, then recurses into subfolders.
        /// </summary>
        private void RemoveTPLByRecursive(DirectoryInfo dir)
        {
            string strTemp = dir.FullName.Replace('/', '\\');
            if (!strTemp.EndsWith("\\"))
                strTemp += "\\";
            FileInfo[] fs = dir.GetFiles();
            AccessDB db = AccessDB.CreateInstance();

            foreach (FileInfo fi in fs)
            {
                string fileName = fi.Name;
                StringBuilder builder = new StringBuilder();
                builder.Append("DELETE FROM ImpTmpl WHERE ");
                builder.Append("TemplateFileName=").Append("N'").Append(SqlText(fileName)).Append("' AND ");
                builder.Append("TemplateFileLocation=").Append("N'").Append(SqlText(strTemp)).Append("'");

                db.Execute(builder.ToString());
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            foreach (DirectoryInfo di in dirs)
            {
                RemoveTPLByRecursive(di);
            }
        }

        /// <summary>
        /// Moves the folder, then rewrites the locations of the rows under it. The old path is used
        /// exactly as sent at the top level, so it must match the stored form, including its
        /// trailing backslash.
        /// </summary>
        private void RenameTPLDir()
        {
            try
            {
                string path = Request.Params.Get("path");
                string newPath = Request.Params.Get("newPath");
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                if (!dirInfo.Exists)
                {
                    this.Response.ClearContent();
                    this.Response.Output.WriteLine("-1");
                    this.Response.Output.WriteLine(path + "不存在");
                    return;
                }
                // After MoveTo, dirInfo points at the new location, so the recursion walks the
                // moved tree while matching rows on old locations.
                dirInfo.MoveTo(newPath);
                RenameTPLByRecursive(dirInfo, path);

                this.Response.ClearContent();
                this.Response.Output.WriteLine("0");
            }
            catch (Exception ex)
            {
                this.Response.ClearContent();
                this.Response.Output.WriteLine("-1");
                this.Response.Output.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// dir is the folder's new location and oldPath its former one. Rows for each file at
        /// oldPath get both the template and thumbnail locations set to the new path.
        /// </summary>
        private void RenameTPLByRecursive(DirectoryInfo dir, string oldPath)
        {
            string strTemp = dir.FullName.Replace('/', '\\');
            if (!strTemp.EndsWith("\\"))
                strTemp += "\\";

            FileInfo[] fs = dir.GetFiles();
            AccessDB db = AccessDB.CreateInstance();

            foreach (FileInfo fi in fs)
            {
                string fileName = fi.Name;
                StringBuilder builder = new StringBuilder();

                builder.Append("update ImpTmpl set TemplateFileLocation=N'" + SqlText(strTemp) + "'");
                builder.Append(", ThumbnailFileLocation=N'" + SqlText(strTemp) + "'");
                builder.Append(" where TemplateFileName=").Append("N'").Append(SqlText(fileName)).Append("' AND ");
                builder.Append("TemplateFileLocation=").Append("N'").Append(SqlText(oldPath)).Append("'");
                db.Execute(builder.ToString());
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            foreach (DirectoryInfo di in dirs)
            {
                string subOldPath = oldPath + (di.FullName.Substring(strTemp.Length));
                if (!subOldPath.EndsWith("\\"))
                    subOldPath += "\\";
                RenameTPLByRecursive(di, subOldPath);
            }
        }
        #endregion

        #region Web Form

        /// <summary>
        /// Wires Page_Load to the Load event before the base initialization runs.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        void InitializeComponent()
        {
            this.Load += new System.EventHandler(Page_Load);
        }
        #endregion
    }
}
