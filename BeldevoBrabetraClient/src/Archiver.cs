/*
 * Handles archive export, import, upload and progress polling for the client. Page_Load reads
 * "act" and copies request parameters into the instance fields. For export and import it then
 * starts a background thread that reads those same fields after the request handler returns.
 * Progress is kept in application state under the client's ArcID: SetProgress writes it through
 * the Archive.ISetProgress interface, and the GetProgress act reads it back. A client therefore
 * starts a job and then polls with the same ArcID. Uploaded archives land in the user's upload
 * path, where ImportJob later looks them up by file name.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.IO;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.DBSvc;
using System.Threading;


namespace Beldevo.Brabetra.Client
{
    [Obsolete("即将废弃，归档使用新的方式实现，减少了中间环节，不再调用Archive.dll模块。@since 4.5_com")]
	public partial class Archiver : System.Web.UI.Page, global::Archive.ISetProgress
	{
        /// <summary>
        /// Shared between the request thread and the worker thread. The Obtain*Params methods must
        /// run before the thread starts, because ExportJobs and ImportJob read these fields.
        /// </summary>
        string FArcID="";
        string FJobID="";
        string FDesfile="";
        string FSrcArcFile="";
        string FUserID = "";

        public void SetProgress(float fSize)
        {
            // Stored as a string in invariant culture, so 0.3F becomes "0.3", and the GetProgress
            // act returns it unchanged.
            Application.Contents[FArcID]=fSize.ToString(CultureInfo.InvariantCulture);
        }

		private void Page_Load(object sender, System.EventArgs e)
		{
            Trace.Write("Begin pack");
            try
            {
                string act = Request.Params.Get("act");
                if (act == "GetProgress")
                {
                    //获得进度参数
                    ObtainProgressParams();

                    //返回进度条
                    Response.Write(Application.Contents[FArcID]);                    
                }
                else if (act == "export")
                {
                    // A false result, returned when reading a job's PathRoot fails, answers
                    // "false" and starts no thread. Otherwise the request ends with no body while
                    // the export runs.
                    if (ObtainExportParams())
                    {
                        //异步打包发单
                        Thread t = new Thread(new ThreadStart(ExportJobs));
                        t.Start();
                    }
                    else
                        Response.Write("false");
                }
                else if (act == "GetDesfileName")
                {
                    //获得稿件参数
                    ObtainGetDesNameParams();

                    //返回desName
                    int jid = int.Parse(FJobID);
                    string desf = GetDesfileName(jid);
                    Response.Write(desf);
                }
                else if (act == "import")
                {
                    //获得打包参数
                    ObtainImportParams();

                    //异步回收稿件
                    Thread t = new Thread(new ThreadStart(ImportJob));
                    t.Start();
                }
                else if (act == "upload")
                {
                    UploadFile();
                }
                else
                {
                    Response.Output.WriteLine("parameter error!");
                }
            }
            catch (ExceptionBase ex1)
            {
                // ExceptionBase errors, such as those raised by UploadFile, are written as text
                // without the "-1" status line, and output already written is kept.
                Response.Output.WriteLine(ex1.ToString());
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex);
            }
            
        }

        private bool ObtainExportParams()
        {
            //取得用于进度报告的session对象
            FArcID = Request.Params.Get("ArcID");

            string jobID = Request.Params.Get("jobID");
            FDesfile = Request.Params.Get("desfile");

            //存储归档信息到application
            Application.Add(FArcID, 0);

            // Progress was just set to integer 0 under ArcID. FJobID becomes each job's PathRoot
            // followed by '|', so jobID "3|7" gives root3|root7|. A non-numeric part makes
            // int.Parse throw before any thread starts.
            string[] jobarr = jobID.Split("|".ToCharArray());

            //取得待归档的稿件ID
            foreach (string jobstr in jobarr)
            {
                int id = int.Parse(jobstr);
                // The JobService is built outside the try, so only a failure reading PathRoot
                // returns false; other failures propagate to Page_Load.
                JobService jsvc = new JobService(id);
                try
                {
                    FJobID += jsvc.PathRoot;
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    return false;
                }
                FJobID += "|";
            }

            return true;
        }

        /// <summary>
        /// 获得回收参数
        /// </summary>
        private void ObtainImportParams()
        {
            FArcID = Request.Params.Get("ArcID");
            FSrcArcFile = Request.Params.Get("SrcFile");
            FJobID = Request.Params.Get("jobID");
            FUserID = Request.Params.Get("UserID");
        }

        /// <summary>
        /// 获得稿件参数
        /// </summary>
        private void ObtainGetDesNameParams()
        {
            FJobID = Request.Params.Get("jobID");
        }

        /// <summary>
        /// 获得进度参数
        /// </summary>
        private void ObtainProgressParams()
        {
            FArcID = Request.Params.Get("ArcID");
        }
        
        private void ImportJob()
        {
            string ArPath=null;
            // Progress moves to 0.3 before extraction, 0.9 after it, and 1 once the archive is
            // deleted; any failure records -6.25 instead.
            SetProgress(0.3F);
            
            global::Archive.CUnPackClass csp = new global::Archive.CUnPackClass();

            try
            {
                int id = Int32.Parse(FJobID);
                JobService jobsvc = new JobService(id);
                string userUploadPath = ElecrocSvc.Instance.UploadPath(FUserID);
                // Only the file name part of SrcFile is kept, so the archive is always looked up
                // directly in this user's upload path.
                string arcfile = Path.GetFileName(FSrcArcFile);
                ArPath = userUploadPath + arcfile; 
                csp.ExtractJob(ArPath, jobsvc.PathRoot);
                SetProgress(0.9F);
                if (File.Exists(ArPath))
                {
                    File.Delete(ArPath);
                }
                SetProgress(1);
            }
            catch(Exception Ex)
            {
                // The uploaded archive is deleted after extraction and, as far as possible, after
                // a failure, with errors from this cleanup ignored.
                try
                {
                    if (File.Exists(ArPath))
                    {
                        File.Delete(ArPath);
                    }
                }
                catch (Exception)
                {
                }
                Ex.ToString();
                SetProgress(-6.25F);
            }
        }

        private string GetDesfileName(int id)
        {
            JobService jsvc = new JobService(id);
            string path = jsvc.PathRoot;
            // For example, a PathRoot of D:\jobs\J42\ yields directory D:\jobs\J42 and returns
            // "J42"; without the trailing separator, the parent name "jobs" is returned.
            string dir = Path.GetDirectoryName(path);
            return Path.GetFileName(dir);
        }
        /// <summary>
        /// 上传文件，文件保存在web服务器
        /// </summary>
        private void UploadFile()
        {
            string user = Request.Params.Get("user");
            string filename = Request.Params.Get("filename");
            // Type 0 creates the file or truncates an existing one, 1 appends to it, and any other
            // value uses CreateNew, which fails if the file already exists.
            int uploadType = int.Parse(Request.Params.Get("type")); // 0 - create; 1 - append
            Stream stream = Request.InputStream;
            //获得上传路径
            string path= ElecrocSvc.Instance.UploadPath(user);
            DirectoryInfo di = new DirectoryInfo(path);
            if(! di.Exists)
                di.Create();
            byte[] buffer = new byte[4096];
            FileMode mode = FileMode.CreateNew;
            if (uploadType == 0)
            {
                mode = FileMode.Create;
            }
            else if(uploadType==1)
            {
                mode=FileMode.Append; 
            }
            // The file name must resolve inside the user's upload directory; otherwise
            // ArgumentException reaches Page_Load before any file is opened.
            Stream rs = new FileStream(ResolveUnder(path, filename), mode);
            try
            {
                while (true)
                {
                    // Copies the request body in 4 KB chunks until Read returns zero.
                    int bytesRead = stream.Read(buffer, 0, buffer.Length);
                    if (bytesRead <= 0)
                        break;

                    rs.Write(buffer, 0, bytesRead);
                }
            }
            catch (Exception ex)
            {
                // Copy failures are rethrown as ExceptionBase with code -1, which Page_Load writes
                // through its ExceptionBase branch.
                throw ExceptionBase.Instance(-1, ex.Message);
            }
            finally
            {
                // Both streams are closed whether or not the copy succeeded.
                stream.Close();
                rs.Flush();
                rs.Close();
            }
        }

        private static string ResolveUnder(string baseDir, string relative)
        {
            // The path must resolve below the base directory and not to the directory itself, so a
            // name like ..\x.bin is rejected.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath((baseDir ?? "") + relative);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || full.Length == root.Length)
                throw new ArgumentException("Invalid file name: " + relative);
            return full;
        }

        protected override void OnInit(EventArgs e)
        {
            // Load is wired to Page_Load here, before base.OnInit runs.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        public class param
        {
            public string desfile;
            public int jobID;
        }
    }
}
