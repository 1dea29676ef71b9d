/*
 * Serves an ASP.NET page that reads the "act" request parameter and runs one job-management action
 * for a client: creating, updating, deleting and listing jobs, filtering job lists by user and
 * role permissions, clearing job history, reading server settings from ArchiveSrv.ini, and
 * copying, listing, previewing or removing imposition templates. Job data comes from the database,
 * either through AccessDB with SQL text built from quote-doubled values or through Dapper on a
 * DBConfig connection; job text fields are also mirrored to a jobinfo.ini file in each job's
 * folder. Page_Load writes a "0" status line before dispatch, and handlers that need a different
 * body clear it; any exception that reaches Page_Load replaces the body with "-1" and the
 * exception text. Most replies are plain INI-style text: numbered sections followed by a summary
 * section with a Number count. A static cache of job creators, guarded by a lock object and
 * refreshed on a time interval, is shared by every request in the process.
 */
using System;
using System.Collections;
using System.Net;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using Beldevo.Brabetra.Util;
using Beldevo.Brabetra.DBSvc;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.JobSvc.TicketSvc;
using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.Client.Common;
using Beldevo.Brabetra.Preview;
using Dapper;
using System.Linq;
using System.Text;

namespace Beldevo.Brabetra.Client
{
	public partial class Job : System.Web.UI.Page
	{
		/// <summary>
		/// Name of the per-job subfolder that holds imposition templates; GetLocalTPLPath appends
		/// it to the job's PathRoot and creates it on demand.
		/// </summary>
		public const string TPL_FOLDER_NAME = "imposetpl";
		/// <summary>
		/// Key passed to ServerAppConfig to look up both the trace switch and the per-action
		/// optimization table for this page.
		/// </summary>
		public static string AspxName = "JobAspx";

        public class JOBR
        {
            
            public int jtpID { get; set; }
        }
		/// <summary>
		/// Row shape Dapper maps in CheckCanDelete; only the brdStatus column is selected and read.
		/// </summary>
		public class JobDB
		{
			public int brdStatus { get; set; }
		}
        /// <summary>
        /// Time of the last rebuild of the cached creator list; static, so it is shared by all
        /// requests in the application domain.
        /// </summary>
        private static DateTime lastGetAllJobCreatorTime = DateTime.Now;

        /// <summary>
        /// Age in minutes after which GetAllJobCreator rebuilds the cache; it is compared against
        /// TimeSpan.TotalMinutes, so a 2.5-minute-old cache is rebuilt and a 1.5-minute-old one is
        /// not.
        /// </summary>
        private const int getAllJobCreatorTimeInterval = 2;
        /// <summary>
        /// Lock object guarding reads and writes of strGetAllJobCreator.
        /// </summary>
        private static object getAllJobCreatorObj = new object();
        /// <summary>
        /// Cached block of "jobid|creator" lines; an empty string means nothing has been built yet
        /// and forces a rebuild on the next optimized request.
        /// </summary>
        private static string strGetAllJobCreator = "";
		/// <summary>
		/// Per-request flag set at the start of Page_Load; when true, each action's elapsed time is
		/// written to System.Diagnostics.Trace.
		/// </summary>
		private bool bTrace = false;
        /// <summary>
        /// Per-request flag taken from the optimization table for the current action; it switches
        /// "remove" to DeleteJobEx and "getAllJobCreator" to the cached path.
        /// </summary>
        private bool bOptimizeEnable = false;

		/// <summary>
		/// Handles every request: reads "act", decides whether the optimized variant applies,
		/// writes the leading status line, then dispatches. A request with no "act" parameter
		/// returns an empty body.
		/// </summary>
		private void Page_Load(System.Object sender, System.EventArgs e)
		{
            bTrace = ServerAppConfig.IsTraceEnable(AspxName);
            
            string action = Request.Params.Get("act");

            if (action == null)
            {
                return;
            }

            // Reset before the lookup so that an action missing from the table, or a disabled
            // global switch, falls back to the non-optimized handler.
            this.bOptimizeEnable = false; 
            //优化开关打开时，获取当前接口是否启用优化
            if (ServerAppConfig.IsOptimizeEnable())
            {
                // The table maps lowercase action names to on/off values; the key is lowercased
                // below, so "getAllJobCreator" is found as "getalljobcreator" even though dispatch
                // itself compares case-sensitively.
                Dictionary<string, bool> dicOptimization = ServerAppConfig.GetOptimizePropertyTable(AspxName);
                if (dicOptimization != null)
                {
                    string requestName = action.ToLower();
                    bool v = false;
                    if (dicOptimization.TryGetValue(requestName, out v))
                    {
                        this.bOptimizeEnable = v;
                    }
                }
            }

            // Success marker written before any handler runs; handlers that must send only their
            // own data (remove, getjobcreator, jobisexist and the error paths) call ClearContent
            // to drop it.
            Response.Write("0\n");
			try
			{
				// Action names are compared with exact, case-sensitive string equality; a name
				// with different casing reaches the final else and produces the "-1" reply.
				if (action == "create")
				{
                    DateTime t1 = DateTime.Now;

					CreateJob();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::CreateJob () consume time : {1} ms", "[Elecroc_WebServer]", (t1 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "update")
				{
                    DateTime t21 = DateTime.Now;

					UpdateJob();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::UpdateJob () consume time : {1} ms", "[Elecroc_WebServer]", (t21 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "remove")//webserver 删除作业
				{
                    DateTime t31 = DateTime.Now;

					// The remove reply starts without the leading "0" line because both delete
					// paths write their own result values.
					Response.ClearContent();
                    if (this.bOptimizeEnable)
                    {
                        DeleteJobEx();
                    }
                    else
                    {
                        DeleteJob();
                    }

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::DeleteJob () consume time : {1} ms", "[Elecroc_WebServer]", (t31 - DateTime.Now).TotalMilliseconds));
                    }
				}
                else if (action == "getAllJobCreator")
                {
                    DateTime t41 = DateTime.Now;

                    GetAllJobCreator();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::GetAllJobCreator () consume time : {1} ms", "[Elecroc_WebServer]", (t41 - DateTime.Now).TotalMilliseconds));
                    }
                }
				else if (action == "listjob")
				{
                    DateTime t51 = DateTime.Now;

					ListJob();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::ListJob () consume time : {1} ms", "[Elecroc_WebServer]", (t51 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "loadPolicyJobs")
				{
                    DateTime t61 = DateTime.Now;

					ListPolicyJobs();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::ListPolicyJobs () consume time : {1} ms", "[Elecroc_WebServer]", (t61 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "listPolicyJobsByTime")
				{
                    DateTime t71 = DateTime.Now;

					ListPolicyJobsByTime();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::ListPolicyJobsByTime () consume time : {1} ms", "[Elecroc_WebServer]", (t71 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "listtpl")
				{
                    DateTime t81 = DateTime.Now;

					ListTPL();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::ListTPL () consume time : {1} ms", "[Elecroc_WebServer]", (t81 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "getJobInfo")
				{
                    DateTime t91 = DateTime.Now;

					// A missing or non-numeric jobId makes Int32.Parse throw, which reaches the
					// catch and yields the "-1" reply.
					int jobID = Int32.Parse(Request.Params.Get("jobId"));
					GetJobInfo(jobID);

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::GetJobInfo () consume time : {1} ms", "[Elecroc_WebServer]", (t91 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "copytpl")
				{
                    DateTime t101 = DateTime.Now;

					CopyImposeTPL();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::CopyImposeTPL () consume time : {1} ms", "[Elecroc_WebServer]", (t101 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "removetpl")
				{
                    DateTime t111 = DateTime.Now;

					RemoveImposeTPL();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::RemoveImposeTPL () consume time : {1} ms", "[Elecroc_WebServer]", (t111 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "previewtpl")
				{
                    DateTime t121 = DateTime.Now;

					PreviewImposeTPL();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::PreviewImposeTPL () consume time : {1} ms", "[Elecroc_WebServer]", (t121 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "clearsinglejob")
				{
                    DateTime t131 = DateTime.Now;

					string name = Request.Params.Get("jobName");
					// The job ID is parsed here and parsed again from the request inside
					// ClearOtherResource, so both read the same "jobID" parameter.
					int jobID = Int32.Parse(Request.Params.Get("jobID"));
					ClearSingleJob(name, jobID);

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::ClearSingleJob () consume time : {1} ms", "[Elecroc_WebServer]", (t131 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "clearjob")
				{
                    DateTime t141 = DateTime.Now;

					string name = Request.Params.Get("jobName");
					ClearJob(name);

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::ClearJob () consume time : {1} ms", "[Elecroc_WebServer]", (t141 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "assoclearjob")
				{
                    DateTime t151 = DateTime.Now;

					string name = Request.Params.Get("jobName");
					AssoClearJobs(name);

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::AssoClearJobs () consume time : {1} ms", "[Elecroc_WebServer]", (t151 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "getservertype")
				{
                    DateTime t161 = DateTime.Now;

					GetServerType();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::GetServerType () consume time : {1} ms", "[Elecroc_WebServer]", (t161 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "getjobsplit")
				{
                    DateTime t171 = DateTime.Now;

					GetJobSplit();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::GetJobSplit () consume time : {1} ms", "[Elecroc_WebServer]", (t171 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "getjobcreator")
				{
                    DateTime t181 = DateTime.Now;

					GetJobCreator();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::GetJobCreator () consume time : {1} ms", "[Elecroc_WebServer]", (t181 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "jobisexist")
				{
                    DateTime t191 = DateTime.Now;

					JobIsExist();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::JobIsExist () consume time : {1} ms", "[Elecroc_WebServer]", (t191 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "setjobstatus")
				{
                    DateTime t201 = DateTime.Now;

					SetJobStatus();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::SetJobStatus () consume time : {1} ms", "[Elecroc_WebServer]", (t201 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "setuserstatus")
				{
                    DateTime t211 = DateTime.Now;

					SetUserStatus();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::SetUserStatus () consume time : {1} ms", "[Elecroc_WebServer]", (t211 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else if (action == "loadCustomer")
				{
                    DateTime t221 = DateTime.Now;

					LoadCustomer();

                    if (this.bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} job.aspx::LoadCustomer () consume time : {1} ms", "[Elecroc_WebServer]", (t221 - DateTime.Now).TotalMilliseconds));
                    }
				}
				else
				{
					// An unknown action is turned into an exception so the client gets the same
					// "-1" reply as any other failure.
					throw new Exception("Invalid Action Argument");
				}
			}
			catch (Exception ex)
			{
				// On failure the body is reset and rebuilt as "-1" followed by the exception's
				// full text, discarding whatever the handler had already written.
				Response.ClearContent();
                Response.Write("-1\n");
                Response.Write(ex);
                Response.Flush();
			}
		}

		/// <summary>
		/// Doubles every single quote so a value can sit inside a '...' or N'...' SQL literal; for
		/// example O'Hara becomes O''Hara. A null input stays null and concatenates as an empty
		/// string.
		/// </summary>
		private static string SqlEscape(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// WebServer: 新建作业
		/// </summary>
		private void CreateJob()
		{
			//get all params
			StreamReader sr = new StreamReader(Request.InputStream);
			// The request body is an INI document; every field is read from its [JobInfo] section
			// with an empty string as the default when a key is absent.
			INIFileAccessor file = new INIFileAccessor(sr);
			String jobName = file.GetValue("JobInfo", "JobName", "");

            string comment = file.GetValue("JobInfo", "Comment", "");

            string creator = file.GetValue("JobInfo", "Creator", "");
            String sJobBillNo = file.GetValue("JobInfo", "JobBillNo", "");
			String contractNo = file.GetValue("JobInfo", "ContractNo", "");
			String customName = file.GetValue("JobInfo", "CustomName", "");
			String planFinishTime = file.GetValue("JobInfo", "PlanFinishTime", "");
			String userID = file.GetValue("JobInfo", "UserID", "");
			sr.Close();

			DateTime time = DateTime.Now;
			// Calls the CreateJob stored procedure with positional arguments; text arguments use
			// N'' literals so Unicode job and customer names are kept.
			String sql = "CreateJob 1,N'" + SqlEscape(jobName) + "',001,N'" + SqlEscape(comment) + "',N'" + SqlEscape(sJobBillNo) + "',N'" + SqlEscape(contractNo) + "',N'" + SqlEscape(customName) + "','" + SqlEscape(planFinishTime) + "','" + SqlEscape(userID) + "',N'" + SqlEscape(creator) + "',1,0";

			AccessDB db = null;
			// Locking on the Job type serializes stored-procedure calls for job creation across
			// concurrent requests in this process.
			lock (typeof(Job))
			{
				db = AccessDB.CreateInstance();
				db.Execute(sql);
			}
			DataSet ds = new DataSet();
			// The new row is reloaded by name to obtain its generated JobID; Rows[0] throws when
			// no row matches, which ends in the "-1" reply.
			string selectJob = "SELECT * FROM jobs Where jobname = N'" + SqlEscape(jobName) + "'";
			db.FillDataSet(ds, "jobs", selectJob); //select job		
			DataTable jobTable = ds.Tables[0];
			DataRow jobRow = jobTable.Rows[0];
			string jobIDstr = jobRow["JobID"].ToString();
			// Writes the [JobInfo] section both into the response and into jobinfo.ini, so it must
			// run before the template copies that share the job folder.
			SaveJobInfo(jobRow);

			//复制内置拼大版模板
			CopyDefaultImposeTPL((int)jobRow["JobID"]);

			//复制内置拼大版模板
			CopyDefaultNewImposeTPL((int)jobRow["JobID"]);

			// 刷新JTPProcesss映射表
			ProcessList.refreshMap();

			// The folder-build event receives the decimal ID string and the job name, in that
			// order.
			string[] strArg = { jobIDstr, jobName };
			FileOp cJob = new FileOp(FileOpEnum.EVT_BUILD_JOB_DIR, strArg);
			ElecrocSvc.Instance.ProcessService(cJob); // 创建任务目录
		}

		/// <summary>
		/// Queues a job's rendered-output folders for recycling: the folder named after the job
		/// under the frame bitmap output root and, for every PJTP-type process, the matching folder
		/// under that process's BmpPath registry value. The jobid argument is not used in the path.
		/// </summary>
		public void RemoveJobTif(int jobid, string jobname)
		{
			GarbageCollection gc = ElecrocSvc.Instance.gc;

			// Empty, dot-only or invalid-character names return early, so the combined path is a
			// folder named after the job rather than the output root itself; ".." trims to "" and
			// returns, and GetInvalidFileNameChars includes the path separators.
			if (jobname == null || jobname.Trim().Trim('.').Length == 0 || jobname.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				return;
			}

			// 删除 frame 的合批结果
			string jobContentPath = Path.Combine(ServerConfig.OutputFrameBmp, jobname);
			if (Directory.Exists(jobContentPath))
			{
				// Folders are handed to the shared garbage collector instead of being deleted
				// inline, so this call returns without waiting on file removal.
				gc.AddDirectory2RecycleList(new List<string>() { jobContentPath });
			}

			//删除 pjtp的合批结果
			using (var conn = DBConfig.OpenConnection())
			{
				try
				{
					// Only processes of type JOB_TYPE_PJTP are scanned; each one has its own
					// registry subkey with a bitmap root.
					IEnumerable<int> processIDs = conn.Query<int>("select JTPID from JTPs where JTPType = @JTPType", new { JTPType = (int)JTPType.JOB_TYPE_PJTP });
					foreach (int id in processIDs)
					{
						// JTP路由表信息的关键字(即注册表中的路由表子项)
						String szSubKey = String.Format(@"Software\Beldevo\Elecroc\PJTP-{0}", id.ToString("X4"));
						if (ServerConfig.Exist(szSubKey))
						{
							// An empty string is the fallback when BmpPath is absent, in which
							// case the path is relative to the job name only.
							jobContentPath = Path.Combine(ServerConfig.Value<string>(szSubKey, "BmpPath", string.Empty), jobname);
							if (Directory.Exists(jobContentPath))
							{
								gc.AddDirectory2RecycleList(new List<string>() { jobContentPath });
							}
						}
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Non-optimized delete: queues output folders, asks the Elecroc service to destroy the job
		/// and writes the returned async operation ID, then deletes the preview folder and the host
		/// shortcut directly.
		/// </summary>
		private void DeleteJob()
		{
			string name = Request.Params.Get("jobname");
			int jobid = Int32.Parse(Request.Params.Get("jobid"));
			RemoveJobTif(jobid, name);

			// stub for remove job
			IElecrocClient client = ClientSession.Client();
			// DestroyJob is requested through the session client and completes asynchronously; the
			// ID written next identifies that operation for the caller.
			RetAsyncOP op = client.Request<RetAsyncOP>(new DestroyJob() { JobID = jobid });
			Response.Output.WriteLine(op.ID);

			// Preview data lives in a folder named with the decimal job ID under
			// PreviewConfig.DEFAULT_DIR.
			String path = PreviewConfig.DEFAULT_DIR + "\\" + jobid;
			DirectoryInfo infopreview = new DirectoryInfo(path);
			if (infopreview.Exists)
			{
				Directory.Delete(path, true);
			}

			//删除主机客户端对应的快捷方式
			string aliasPath = ElecrocSvc.JobAliasPath(name) + ".lnk";
			if (File.Exists(aliasPath))
			{
				File.Delete(aliasPath);
			}
		}

		/// <summary>
		/// Optimized delete: first checks the job state and removes its database record, then
		/// queues files for recycling, writes the success code and finally requests DestroyJob.
		/// When a check fails it writes that code and returns without touching any file.
		/// </summary>
		private void DeleteJobEx()
		{
			string name = Request.Params.Get("jobname");
			int jobid = Int32.Parse(Request.Params.Get("jobid"));

			using (var conn = DBConfig.OpenConnection())
			{
				try
				{
					// CheckCanDelete also writes brdStatus 3 to the row when every check passes,
					// so the row is updated before DelJobInfo runs.
					int ret = CheckCanDelete(conn, jobid);
					if (ret != (int)DeleteJobEnum.DELETE_JOB_SUCC)
					{
						Response.Output.WriteLine(ret);
						return;
					}
					// DelJobInfo reports its outcome through an output parameter; any code other
					// than DELETE_JOB_SUCC is passed back to the client unchanged.
					int delSucc = DeleteDatabaseJob(conn, jobid);
					if (delSucc != (int)DeleteJobEnum.DELETE_JOB_SUCC)
					{
						Response.Output.WriteLine(delSucc);
						return;
					}
				}
				finally
				{
					conn.Close();
				}
			}

			RemoveJobTif(jobid, name);

			// Starts from the configured job root, then replaces it with the local path the
			// service reports for that root, and falls back to the configured root when the
			// service returns null.
			string localRoot = ElecrocSvc.Instance.JobRoot;
			IElecrocClient client = ClientSession.Client();
			//remote server is same one of local server
			{
				RetPathLocal op = client.Request<RetPathLocal>(new PathLocal() { UncPath = ElecrocSvc.Instance.JobRoot });
				localRoot = op.LocalPath;
			}
			if (localRoot == null)
				localRoot = ElecrocSvc.Instance.JobRoot;

			// 删除 JOBs 目录
			string jobPath = Path.Combine(localRoot, string.Format(@"{0:x8}\", jobid));
			GarbageCollection gc = ElecrocSvc.Instance.gc;

			if (Directory.Exists(jobPath))
			{
				//删除XML的共享文件Publish用于发布是否完成状态
				if (name.StartsWith("Proof_"))
				{
					DirectoryInfo jobdir = new DirectoryInfo(jobPath);
					FileInfo[] xmlFiles = jobdir.GetFiles("*.xml", SearchOption.AllDirectories);
					//pdf转jpg时使用的xml文件
					var verifyxpdf2jpg = new Regex(@".*Node\d{0,9}\.xml");
					foreach (FileInfo fi in xmlFiles)
					{
						if (verifyxpdf2jpg.IsMatch(fi.Name))
						{
							XmlDocument xmldoc = new XmlDocument();
							try
							{
								xmldoc.Load(fi.FullName);
							}
							catch
							{

							}
							XmlElement root = xmldoc.DocumentElement;
							XmlNode area = root.SelectSingleNode(".//General_Infor");
							if (area != null)
							{
								string publishPath = ((XmlElement)area).GetAttribute("PrintPath");
								// The publish marker is a file named "Ready" inside the folder
								// given by the General_Infor element's PrintPath attribute.
								publishPath = Path.Combine(publishPath, "Ready");
								if (File.Exists(publishPath))
								{
									File.Delete(publishPath);
								}
							}
						}
					}
				}



				// The whole job folder is queued after the publish markers are handled, since
				// those are read from XML files inside it.
				gc.AddDirectory2RecycleList(new List<string>() { jobPath });
			}

			// 删除 Proof 目录
			string previewPath = PreviewConfig.DEFAULT_DIR + "\\" + jobid;
			DirectoryInfo infopreview = new DirectoryInfo(previewPath);
			if (infopreview.Exists)
			{
				gc.AddDirectory2RecycleList(new List<string>() { infopreview.FullName });
			}

			// 删除快捷方式
			string jobAliasPath = ElecrocSvc.JobAliasPath(name) + ".lnk";
			if (File.Exists(jobAliasPath))
			{
				gc.AddFiles2RecycleList(new List<string>() { jobAliasPath });
			}

			// The success code is written before the destroy request, so a full reply is the code
			// line followed by the async operation ID line.
			Response.Output.WriteLine((int)DeleteJobEnum.DELETE_JOB_SUCC);
			// stub for remove job
			{
				RetAsyncOP op = client.Request<RetAsyncOP>(new DestroyJob() { JobID = jobid });
				Response.Output.WriteLine(op.ID);
			}
		}

		private int DeleteDatabaseJob(IDbConnection connection, int jobid)
		{
			var dic = new DynamicParameters();
			dic.Add("@nJobID", jobid);
			dic.Add("@nResult", 0, DbType.Int32, ParameterDirection.Output);
			CommandType ct = CommandType.StoredProcedure;
			SqlMapper.Execute(connection, "DelJobInfo", dic, null, null, ct);
			return dic.Get<int>("@nResult");
		}

		/// <summary>
		/// Decides whether a job may be deleted, checking in order: DELETE_JOB_NONE_EXIST unless
		/// exactly one Jobs row matches, DELETE_JOB_STATUS_ERROR unless brdStatus equals
		/// JOB_PUBLISH_STATUS_PPZDONE, DELETE_JOB_UNFINISHED if any Process row for the job has
		/// FinishTag 0, otherwise it marks the row and returns DELETE_JOB_SUCC.
		/// </summary>
		private int CheckCanDelete(IDbConnection connection, int jobid)
		{
			var result1 = connection.Query<JobDB>("select brdStatus from Jobs where jobid = @jobid", new { jobid = jobid });
			if (result1 != null && result1.Count() == 1)
			{
				var element1 = result1.ElementAt(0);
				if (element1.brdStatus != (int)JobDBCID.JOB_PUBLISH_STATUS_PPZDONE)
				{
					return (int)DeleteJobEnum.DELETE_JOB_STATUS_ERROR;
				}
				var result = connection.Query<int>("select count(*) from Process where jobid = @jobid and FinishTag=0", new { jobid = jobid });
				// count(*) always yields exactly one row, so Single succeeds even when the job has
				// no processes.
				int r1 = result.Single<int>();
				if (r1 > 0)
				{
					return (int)DeleteJobEnum.DELETE_JOB_UNFINISHED;
				}

				// The status write happens only after both checks pass; an early return leaves the
				// row unchanged.
				connection.Execute("update Jobs set brdStatus = 3 where jobid = @jobid ", new { jobid = jobid });
			}
			else
			{
				return (int)DeleteJobEnum.DELETE_JOB_NONE_EXIST;
			}
			return (int)DeleteJobEnum.DELETE_JOB_SUCC;
		}

		/// <summary>
		/// 将作业配置 写入 InputBox 
		/// </summary>
		/// <param name="row"></param>
		private void SaveJobInfo(DataRow row)
		{
			Response.Output.WriteLine("[JobInfo]");
			WriteJobInfo(Response.Output, row, false);

			// PathRoot is joined with "jobinfo.ini" by plain concatenation here and in other
			// methods, so it must already end with a separator for the file to land inside the
			// folder.
			string szInfoPath = new JobService((int)row["JobID"]).PathRoot;
			DirectoryInfo pathInfo = new DirectoryInfo(szInfoPath);
			if (!pathInfo.Exists)
			{
				Directory.CreateDirectory(szInfoPath);
			}
			string szInfoFileName = szInfoPath + "jobinfo.ini";
			StreamWriter sw = new StreamWriter(szInfoFileName);
			sw.WriteLine("[JobInfo]");
			WriteJobInfo(sw, row, false);
			sw.Flush();
			sw.Close();
		}

		/// <summary>
		/// Orders FileInfo objects by LastWriteTime ascending, so ListLocalTPL lists the oldest
		/// template first.
		/// </summary>
		class FileTimeComparer : IComparer
		{

			#region IComparer Members

			public int Compare(object x, object y)
			{
				FileInfo fx = (FileInfo)x;
				FileInfo fy = (FileInfo)y;
				DateTime lx = fx.LastWriteTime;
				DateTime ly = fy.LastWriteTime;
				return lx.CompareTo(ly);
			}

			#endregion
		}

		/// <summary>
		/// Lists every job as sections [Job0], [Job1] and so on in JobID order, then a closing
		/// [Job] section with Number set to the count; with no jobs the reply is just [Job] and
		/// Number=0.
		/// </summary>
		private void ListJob()
		{
			string type = Request.Params.Get("type");

			AccessDB db = AccessDB.CreateInstance();
			DataSet ds = new DataSet();
			string selectJob = "SELECT jobid,jobname,creator,createtime,jobbillno,comment,customname,ContractNo,PlanFinishTime FROM jobs order by jobid";
			if (type != "bak")
			{
				db.FillDataSet(ds, "jobs", selectJob); //select job	
			}
			else
			{
				// With type=bak the query runs against the local SQL Server catalog Elecroc using
				// Windows integrated security instead of the AccessDB connection.
				SqlConnection DBConn = new SqlConnection("Integrated Security=true;initial catalog=Elecroc;data source=.");
				DBConn.Open();
				SqlDataAdapter da = new SqlDataAdapter(selectJob, DBConn);
				da.Fill(ds);
				DBConn.Close();
			}
			DataTable jobTable = ds.Tables[0];

			int loopjob = 0;
			foreach (DataRow row in jobTable.Rows)
			{
				Response.Output.WriteLine("[Job" + loopjob + "]");
				// Passing true lets the text fields come from each job's jobinfo.ini, falling back
				// to the database row when the file cannot be read.
				WriteJobInfo(Response.Output, row, true);
				++loopjob;
			}
			Response.Output.WriteLine("[Job]");//

			Response.Output.WriteLine("Number=" + loopjob);
		}
        //根据用户名和排序条件，列出相应的作业
		private void ListPolicyJobs()
		{
			string user = Request.Params.Get("user");
            string hit = Request.Params.Get("hit"); //查看（hit）
            string StartID = Request.Params.Get("startID"); //取得起始ID

            // A missing or empty startID lists from the first job, since every JobID compared
            // against 0 is taken.
            int startjobid = 0;
            if (!String.IsNullOrEmpty(StartID))
            {
                startjobid = int.Parse(StartID);
            }

			AccessDB db = AccessDB.CreateInstance();
			DataSet ds = new DataSet();
            string selectJob = "SELECT jobid,jobname,creator,createtime,users,jobbillno,comment,customname,ContractNo,PlanFinishTime FROM jobs where jobid >" + startjobid + "order by jobid";
			String selecUser = "select userRole, UserPermission from Account where UserName=N'" + SqlEscape(user) + "'";
			db.FillDataSet(ds, "jobs", selectJob); //select job
			db.FillDataSet(ds, "account", selecUser);
			DataTable jobTable = ds.Tables["jobs"];
			DataTable userTable = ds.Tables["account"];
			// Stays null when the account is not found.
			DataRow userRow = null;
			if (userTable.Rows.Count > 0)
			{
				userRow = userTable.Rows[0];
			}
			int loopjob = 0;
			foreach (DataRow row in jobTable.Rows)
			{
				if (policyed(row, user, hit, userRow))
				{
					Response.Output.WriteLine("[Job" + loopjob + "]");
					WriteJobInfo(Response.Output, row, true);
					++loopjob;
				}
			}
			Response.Output.WriteLine("[Job]");//

			Response.Output.WriteLine("Number=" + loopjob);
		}

		/// <summary>
		/// Lists jobs created within a day range that the user may see at level "1". The start day
		/// is widened to 00:00:00 and the end day to 23:59:59, so both whole days are included.
		/// </summary>
		private void ListPolicyJobsByTime()
		{
			string user = Request.Params.Get("user");
			string startTime = Request["startTime"];
			string endTime = Request["endTime"];
			startTime += " 00:00:00";
			endTime += " 23:59:59";

			AccessDB db = AccessDB.CreateInstance();
			DataSet ds = new DataSet();
			string selectJob = "SELECT jobid,jobname,creator,createtime,users,jobbillno,comment,customname,ContractNo,PlanFinishTime FROM jobs where createtime >='" + SqlEscape(startTime) + "' and createtime<='" + SqlEscape(endTime) + "'order by jobid";
			string selecUser = "select userRole, UserPermission from Account where UserName=N'" + SqlEscape(user) + "'";
			db.FillDataSet(ds, "jobs", selectJob); //select job
			db.FillDataSet(ds, "account", selecUser);
			DataTable jobTable = ds.Tables["jobs"];
			DataTable userTable = ds.Tables["account"];
			DataRow userRow = null;
			if (userTable.Rows.Count > 0)
			{
				userRow = userTable.Rows[0];
			}
			int loopjob = 0;
			foreach (DataRow row in jobTable.Rows)
			{
				if (policyed(row, user, "1", userRow))
				{
					Response.Output.WriteLine("[Job" + loopjob + "]");
					WriteJobInfo(Response.Output, row, true);
					++loopjob;
				}
			}
			Response.Output.WriteLine("[Job]");

			Response.Output.WriteLine("Number=" + loopjob);
		}

		/// <summary>
		/// Grants access if any check passes, in order: the user created the job, the user is a
		/// built-in administrator name, the account permission string holds a "2,2" entry, a role
		/// is an administrator group, the job's Users list grants the user or one of its roles at
		/// least "hit", or a role's RolePermission grants it.
		/// </summary>
		private bool policyed(DataRow data, string user, string hit, DataRow account)
		{
            if (data["Creator"].ToString().Trim() == user)
            {
                return true;
            }

            if (user == "administrator" || user == "管理员")
            {
                return true;
            }

            string userPermission = account["UserPermission"].ToString().Trim();
            if (policyed(userPermission))
            {
                return true;
            }

            String roleStr = account["UserRole"].ToString();
            String[] roles = roleStr.Split(',');

            // Contains is a substring test over the raw comma-separated role text, so any role
            // name containing "administrators" passes.
            if (roleStr.Contains("administrators") || roleStr.Contains("管理员组"))
            {
                return true;
            }

            // The Users column holds comma-separated name=level pairs, such as "userA=2,groupB=1".
            String usersStr = data["Users"].ToString();

            // The substring test only pre-filters; checkPolicy then requires an exact name match
            // on each pair.
            if (usersStr.Contains(user))
            {
                String[] jobUsers = usersStr.Split(',');
                if (checkPolicy(jobUsers, user, hit))
                {
                    return true;
                }
            }

            if (roles.Length > 0)
            {
                foreach (var role in roles)
                {
                    if (usersStr.Contains(role))
                    {
                        String[] jobUsers = usersStr.Split(',');
                        if (checkPolicy(jobUsers, role, hit))
                        {
                            return true;
                        }
                    }
                }
            }

            // Splits the same role text again for the role-table lookup, which issues one database
            // query per role.
            String[] rolePolicys = roleStr.Split(',');
            if (checkRolePolicy(rolePolicys, hit))
            {
                {
                    return true;
                }
            }

            return false;
		}

        /// <summary>
        /// Returns true when any ';'-separated entry of the permission string starts with the comma
        /// fields "2" and "2", for example "1,0;2,2".
        /// </summary>
        private bool policyed(String permission)
        {
                String[] node = permission.Split(';');
                if (node.Length > 0)
                {
                    foreach (var item in node)
                    {
                        string[] piont = item.Split(',');
                        if (piont.Length > 0)
                        {
                            if (piont[0] == "2" && piont[1] == "2")
                            {
                                return true;
                            }

                            continue;
                        }

                        return false;
                    }
                }

            return false;
        }

		//检查总权限
		private bool checkPolicy(String[] jobUsers, string user, string hit)
		{
			for (int j = 0; j < jobUsers.Length; j++)
			{
				String[] array = jobUsers[j].Split('=');
				if (array[0] == user && Int32.Parse(array[1]) >= Int32.Parse(hit))
				{
					return true;
				}
			}
			return false;
		}

		//检查作业模式权限
		private bool checkRolePolicy(String[] rolePolicys, string hit)
		{
            AccessDB db = AccessDB.CreateInstance();
            for (int i = 0; i < rolePolicys.Length; i++)
            {
                String SelecRole = "SELECT RolePermission FROM Role where RoleName=N'" + SqlEscape(rolePolicys[i]) + "'";
                DataSet ds = new DataSet();
                db.FillDataSet(ds, "role", SelecRole);
                DataTable roleTable = ds.Tables[0];
                DataRow roleRow = null;
                if (roleTable.Rows.Count > 0)
                {
                    roleRow = roleTable.Rows[0];
                    String rolePolicy = roleRow["RolePermission"].ToString();
                        string[] node = rolePolicy.Split(';');
                        foreach (var item in node)
                        {
                            string[] piont = item.Split(',');
                            if (piont[0] == "2" && Int32.Parse(piont[1]) >= Int32.Parse(hit))
                            {
                                return true;
                            }
                        }
                    
                }
            }
            return false;
		}

		/// <summary>
		/// Writes six key=value lines for one job without a section header; a missing job throws at
		/// Rows[0] and produces the "-1" reply.
		/// </summary>
		private void GetJobInfo(int jobid)
		{
			AccessDB db = AccessDB.CreateInstance();
			DataSet ds = new DataSet();
			string selectJob = "select JobName,creator,createtime,jobbillno,comment,customname from jobs where jobid=" + jobid;
			db.FillDataSet(ds, "jobs", selectJob);
			DataTable jobTable = ds.Tables[0];
			DataRow jobRow = jobTable.Rows[0];
			string creator = jobRow["Creator"].ToString().Trim();
			string jobName = jobRow["JobName"].ToString().Trim();
			string createTime = jobRow["CreateTime"].ToString().Trim();
			string jobBillNo = jobRow["JobBillNo"].ToString().Trim();
			string comment = jobRow["Comment"].ToString().Trim();
			string customName = jobRow["CustomName"].ToString().Trim();
			Response.Output.WriteLine("JobBillNo=" + jobBillNo);
			Response.Output.WriteLine("JobName=" + jobName);
			Response.Output.WriteLine("Creator=" + creator);
			// CreateTime is reparsed and rewritten as yyyy-MM-dd HH:mm:ss with invariant
			// formatting so the client sees one fixed layout regardless of server culture.
			Response.Output.WriteLine("CreateTime=" + DateTime.Parse(createTime).ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
			Response.Output.WriteLine("Comment=" + comment);
			Response.Output.WriteLine("CustomName=" + customName);
		}

		/// <summary>
		/// Writes the nine JobInfo key=value lines; both dates are normalized to yyyy-MM-dd
		/// HH:mm:ss invariant format, so a PlanFinishTime that cannot be parsed throws here.
		/// </summary>
		private void WriteJobInfo(TextWriter writer, DataRow row, bool isLoadFile)
		{
			int id = (int)row["JobID"];
			string jobname = row["JobName"].ToString().Trim();
			string creator = row["Creator"].ToString().Trim();
			string customName = row["CustomName"].ToString().Trim();
			string createTime = row["CreateTime"].ToString().Trim();
			DateTime cTime = DateTime.Parse(createTime);
			createTime = cTime.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
			string jobBillNo;
			string comment;
			string contractNo;
			string planFinishTime = DateTime.Parse(row["PlanFinishTime"].ToString().Trim()).ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
			if (isLoadFile == true)
			{
				try
				{
					// Any failure opening or reading jobinfo.ini, such as a missing file, falls
					// back to the database row for all four text fields.
					string str = new JobService(id).PathRoot;
					INIFileAccessor file = new INIFileAccessor(new StreamReader(str + @"jobinfo.ini"));
					jobBillNo = file.GetValue("JobInfo", "JobBillNo", "");
					comment = file.GetValue("JobInfo", "Comment", "");
					customName = file.GetValue("JobInfo", "CustomName", "");
					contractNo = file.GetValue("JobInfo", "ContractNo", "");
				}
				catch (Exception)
				{

					jobBillNo = row["JobBillNo"].ToString().Trim();
					comment = row["Comment"].ToString().Trim();
					customName = row["CustomName"].ToString().Trim();
					contractNo = row["ContractNo"].ToString().Trim();
				}

			}
			else
			{
				jobBillNo = row["JobBillNo"].ToString().Trim();
				comment = row["Comment"].ToString().Trim();
				customName = row["CustomName"].ToString().Trim();
				contractNo = row["ContractNo"].ToString().Trim();
			}


			writer.WriteLine("JobID=" + id);
			writer.WriteLine("JobName=" + jobname);
			writer.WriteLine("JobBillNo=" + jobBillNo);
			writer.WriteLine("CustomName=" + customName);
			writer.WriteLine("Creator=" + creator);
			writer.WriteLine("CreateTime=" + createTime);
			writer.WriteLine("Comment=" + comment);
			writer.WriteLine("ContractNo=" + contractNo);
			writer.WriteLine("PlanFinishTime=" + planFinishTime);
		}

		private void ClearSingleJob(string name, int jobID)
		{
			// Clears the job's ticket history under a read-write lock through the ClearJobHistory
			// callback, then deletes numeric subfolders and preview data.
			AccessJob.Access(jobID, LockLevel.READ_WRITE, ClearJobHistory);
			ClearOtherResource();
		}

		private string GetClipRecorder()
		{
			int jobID = Int32.Parse(Request.Params.Get("jobID"));
			string strJobID = String.Format("{0:X8}", jobID);
			string path = Server.MapPath("/jobs") + "\\" + strJobID + "\\ClipRecorder.xml";

			return path;
		}

		/// <summary>
		/// Deletes every subfolder of the job's /jobs folder whose name parses as an integer, such
		/// as "3" or "-1", keeping folders like "imposetpl", then removes the job's preview folder.
		/// </summary>
		private void ClearOtherResource()
		{
			int jobID = Int32.Parse(Request.Params.Get("jobID"));
			string strJobID = String.Format("{0:X8}", jobID);
			// The folder name is the job ID as eight uppercase hex digits under the site's mapped
			// /jobs path.
			string jobPath = Server.MapPath("/jobs") + "\\" + strJobID;
			DirectoryInfo info = new DirectoryInfo(jobPath);
			DirectoryInfo[] childInfos = info.GetDirectories();
			foreach (DirectoryInfo i in childInfos)
			{
				string dirName = i.Name;
				try
				{
					// Used only as a test: a name that is not an integer throws and the folder is
					// skipped.
					Int32.Parse(dirName);
				}
				catch
				{
					continue;
				}
				i.Delete(true);
			}

			//删除预览拼版数据
			string path = PreviewConfig.DEFAULT_DIR + "\\" + jobID;
			DirectoryInfo infopreview = new DirectoryInfo(path);
			if (infopreview.Exists)
			{
				Directory.Delete(path, true);
			}
		}

		/// <summary>
		/// Clears history of the two jobs derived from a base name using ArchiveSrv.ini: with
		/// separator "_" and suffixes "x" and "y", base "job" selects "job_x" and "job_y". Jobs not
		/// found are silently skipped.
		/// </summary>
		private void ClearJob(string name)
		{
			try
			{
				AccessDB db = AccessDB.CreateInstance();
				DataSet ds = new DataSet();
				ZBJobProps props = GetZBJobProps();
				string job1name = name + props.JobSeparator + props.E2Job2Suffix;
				string job2name = name + props.JobSeparator + props.E3JobSuffix;
				string selectJob = "SELECT jobid,jobname FROM jobs WHERE jobName=N'" + SqlEscape(job1name) + "' OR jobName=N'" + SqlEscape(job2name) + "'";
				db.FillDataSet(ds, "jobs", selectJob); //select job	
				int jobID;
				DataTable jobTable = ds.Tables[0];
				foreach (DataRow row in jobTable.Rows)
				{
					jobID = (int)row["JobID"];
					AccessJob.Access(jobID, LockLevel.READ_WRITE, ClearJobHistory);
				}
			}
			catch (Exception e)
			{
				// Errors replace the whole response, including the leading "0", with a marker
				// line, the message and the stack trace.
				Response.ClearContent();
				Response.Output.WriteLine("ClearJobException----------------------------------");
				Response.Output.WriteLine(e.Message);
				Response.Output.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// Reads Server_SetupDir from the HKLM SOFTWARE\Beldevo\Elecroc key; this is the folder
		/// ArchiveSrv.ini and the export counters live in.
		/// </summary>
		public string GetServerRoot()
		{
			Microsoft.Win32.RegistryKey reginfo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Beldevo\\Elecroc");
			string root = reginfo.GetValue("Server_SetupDir") as string;
            return root;
		}

		public string GetConfigFileName()
		{
			string root = GetServerRoot();
			return root + "\\ArchiveSrv.ini";
		}

		/// <summary>
		/// Naming settings from the [Job] section of ArchiveSrv.ini that ClearJob uses to form
		/// related job names.
		/// </summary>
		public struct ZBJobProps
		{
		    public string JobSeparator;
			public string E2Job1Suffix;
			public string E2Job2Suffix;
			public string E3JobSuffix;
		}

		private ZBJobProps GetZBJobProps()
		{
			string file = GetConfigFileName();
			StreamReader reader = new StreamReader(file, System.Text.Encoding.Default);
			INIFileAccessor iniFile = new INIFileAccessor(reader);
			reader.Close();
			ZBJobProps props = new ZBJobProps();
			props.JobSeparator = iniFile.GetValue("Job", "JobSeparator");
			props.E2Job1Suffix = iniFile.GetValue("Job", "E2Job1Suffix");
			props.E2Job2Suffix = iniFile.GetValue("Job", "E2Job2Suffix");
			props.E3JobSuffix = iniFile.GetValue("Job", "E3JobSuffix");

			return props;
		}

		/// <summary>
		/// Writes 0 when both export phases are finished, local and remote clears succeed and the
		/// counter files are archived; 1 when either phase is still running; -1 when the remote
		/// clear fails.
		/// </summary>
		private void AssoClearJobs(string name)
		{
			int returnValue = 0;
			string root = GetServerRoot();
			// The "_1" counter file tracks FIT, PS and CEB exports and must be finished before the
			// "_2" file for PDF, LPDF and JPG is checked.
			bool fitOver = ExportIsOver(root + "\\" + name + "_1.ini", new[] { "FIT", "PS", "CEB" });
			if (fitOver)
			{
				bool pdfOver = ExportIsOver(root + "\\" + name + "_2.ini", new[] { "PDF", "LPDF", "JPG" });
				if (pdfOver)
				{
					ClearJob(name);
					// The local clear runs first; only the remote result decides whether the
					// counter files are archived.
					bool clearRemoteJobOver = ClearRemoteJob(name);
					if (clearRemoteJobOver)
					{
						DateTime time = DateTime.Now;
						// The archive folder name joins year, month and day with "-" and no zero
						// padding, so month 3 appears as "3", not "03".
						string conflictPath = time.Year + "-" + time.Month + "-" + time.Day;
						string exportDir = root + @"\Export\" + conflictPath;
						if (!Directory.Exists(exportDir))
						{
							Directory.CreateDirectory(exportDir);
						}
						string count1 = exportDir + "\\" + name + "_1.ini";
						string count2 = exportDir + "\\" + name + "_2.ini";
						// Archives already present in today's folder are replaced, because
						// File.Copy below does not overwrite.
						if (File.Exists(count1))
						{
							File.Delete(count1);
						}
						if (File.Exists(count2))
						{
							File.Delete(count2);
						}
						File.Copy(root + @"\" + name + "_1.ini", count1);
						File.Copy(root + @"\" + name + "_2.ini", count2);
						// The originals are removed only after both copies succeed.
						File.Delete(root + "\\" + name + "_1.ini");
						File.Delete(root + "\\" + name + "_2.ini");

						returnValue = 0;
					}
					else
					{
						returnValue = -1;
					}
				}
				else
				{
					returnValue = 1;
				}
			}
			else
			{
				returnValue = 1;
			}
			Response.Output.WriteLine(returnValue);
		}
		/// <summary>
		/// Returns false as soon as any listed key present in any section has the value "0"; keys
		/// that are absent are ignored, so a file containing none of them counts as finished.
		/// </summary>
		private bool ExportIsOver(string file, string[] keys)
		{
			StreamReader reader = new StreamReader(file, System.Text.Encoding.Default);
			INIFileAccessor iniFile = new INIFileAccessor(reader);
			reader.Close();
			string[] sectiones = iniFile.GetAllSection();
			foreach (string section in sectiones)
			{
				foreach (string key in keys)
				{
					if (iniFile.SectionKeyExist(section, key))
					{
						string value = iniFile.GetValue(section, key, "0");
						if (value == "0")
						{
							return false;
						}
					}
				}
			}


			return true;
		}

		/// <summary>
		/// Writes the ServerType value from ArchiveSrv.ini, or "Elecroc" when the file does not
		/// exist.
		/// </summary>
		private void GetServerType()
		{
			string file = GetConfigFileName();
			if (File.Exists(file))
			{
				StreamReader reader = new StreamReader(file, System.Text.Encoding.Default);
				INIFileAccessor iniFile = new INIFileAccessor(reader);
				reader.Close();
				string type = iniFile.GetValue("Job", "ServerType");
				Response.Output.WriteLine(type);
			}
			else
			{
				Response.Output.WriteLine("Elecroc");
			}
		}

		/// <summary>
		/// Writes the configured job separator, or "_" when ArchiveSrv.ini does not exist.
		/// </summary>
		private void GetJobSplit()
		{
			string file = GetConfigFileName();
			if (File.Exists(file))
			{
				StreamReader reader = new StreamReader(file, System.Text.Encoding.Default);
				INIFileAccessor iniFile = new INIFileAccessor(reader);
				reader.Close();
				string type = iniFile.GetValue("Job", "JobSeparator");
				Response.Output.WriteLine(type);
			}
			else
			{
				Response.Output.WriteLine("_");
			}
		}

		/// <summary>
		/// Reads the ServerName key from the ArchiveSrv.ini section named after the job base name.
		/// </summary>
		private string GetE2Server(string name)
		{
			string file = GetConfigFileName();
			StreamReader reader = new StreamReader(file, System.Text.Encoding.Default);
			INIFileAccessor iniFile = new INIFileAccessor(reader);
			reader.Close();
			string serverName = iniFile.GetValue(name, "ServerName");
			return serverName;
		}

		/// <summary>
		/// Asks the server named for this job to run its own clearjob action and reads the first
		/// reply line. When that server runs this page, a ClearJob failure replaces the leading "0"
		/// with an exception marker, so "0" means the clear did not throw.
		/// </summary>
		private bool ClearRemoteJob(string name)
		{
			try
			{
				bool isClear = false;
				string url = "http://" + GetE2Server(name) + "/elecroc/job.aspx?act=clearjob&jobName=" + name;
				HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
				httpRequest.Method = "GET";

				WebResponse httpResponse = httpRequest.GetResponse();
				StreamReader sr = new StreamReader(httpResponse.GetResponseStream(), System.Text.Encoding.UTF8);
				string result = sr.ReadLine();
				if (result != null)
				{
					if (result == "0")
					{
						isClear = true;
					}
				}
				sr.Close();

				return isClear;
			}
			catch (Exception e)
			{
				// Exceptions are written to this response and reported as failure, which makes
				// AssoClearJobs write -1.
				Response.Output.WriteLine("ClearRemoteJobException----------------------------------");
				Response.Output.WriteLine(e.Message);
				Response.Output.WriteLine(e.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// Callback run by AccessJob.Access with the job's service object; a failure replaces the
		/// response with the exception text instead of propagating.
		/// </summary>
		private void ClearJobHistory(JobService job)
		{
			try
			{
				job.Ticket.ClearJobHistroy();
			}
			catch (Exception e)
			{
				Response.ClearContent();
				Response.Output.WriteLine(e);
			}
		}

		/// <summary>
		/// Writes the trimmed creator of the job with the given ID, or "NULL" when none matches;
		/// the response is cleared first so only the name is sent.
		/// </summary>
		void GetJobCreator()
		{
			string jobID = Request.Params.Get("jobid");
			string getCreator = "SELECT Creator FROM Jobs WHERE JobID=N'" + SqlEscape(jobID) + "'";
			AccessDB db = AccessDB.CreateInstance();
			DataSet ds = new DataSet();
			db.FillDataSet(ds, "Jobs", getCreator);
			DataTable creator = ds.Tables[0];
			String creatorName = "NULL";
			if (creator.Rows.Count > 0)
			{
				DataRow crea = creator.Rows[0];
				creatorName = crea[0].ToString().Trim();
			}
			Response.ClearContent();
			Response.Output.WriteLine(creatorName);
		}

		/// <summary>
		/// Writes one "jobid|creator" line per job. The optimized path serves a shared cached copy
		/// and rebuilds it when it is older than getAllJobCreatorTimeInterval minutes, empty, or
		/// refresh=1 is sent; otherwise the table is queried on every call.
		/// </summary>
		void GetAllJobCreator()
		{
            if (this.bOptimizeEnable)
            {
                string result = "";
                lock (getAllJobCreatorObj)
                {
                    result = strGetAllJobCreator;
                }

                bool refresh = false;
                String strRefresh = Request.Params.Get("refresh");
                if (strRefresh != null)
                {
                    // Only the exact value "1" requests a refresh; any other value, or no
                    // parameter, keeps the cache.
                    refresh = strRefresh.CompareTo("1") == 0 ? true : false;
                }

                //如果距离上次不遍历人员名称和作业ID很久了，就重新遍历
                DateTime now = DateTime.Now;
                // For example, a cache built 1.5 minutes ago with no refresh flag is served as is,
                // while one built 2 minutes ago is rebuilt.
                if ((now - lastGetAllJobCreatorTime).TotalMinutes >= 
                    getAllJobCreatorTimeInterval || result.Length == 0 || refresh)
                {
                    lastGetAllJobCreatorTime = now;

                    lock (getAllJobCreatorObj)
                    {
                        StringBuilder strBuilder = new StringBuilder();

                        string getCreator = "SELECT jobid,ltrim(rtrim(Creator)) FROM Jobs";
                        AccessDB db = AccessDB.CreateInstance();
                        DataSet ds = new DataSet();
                        db.FillDataSet(ds, "Jobs", getCreator);
                        DataTable creator = ds.Tables[0];

                        if (creator.Rows.Count > 0)
                        {
                            foreach (DataRow row in creator.Rows)
                            {
                                // Cached lines end with CRLF, and WriteLine below appends one more
                                // line break after the whole block.
                                strBuilder.Append(string.Format("{0}|{1}\r\n", row[0].ToString(), row[1].ToString()));
                            }
                        }

                        strGetAllJobCreator = strBuilder.ToString();
                        result = strGetAllJobCreator;
                    }
                }

                {
                    TextWriter writer = Response.Output;
                    writer.WriteLine(result);
                    return;
                }
            }
            else
            {
                TextWriter writer = Response.Output;

                string getCreator = "SELECT jobid,ltrim(rtrim(Creator)) FROM Jobs";
                AccessDB db = AccessDB.CreateInstance();
                DataSet ds = new DataSet();
                db.FillDataSet(ds, "Jobs", getCreator);
                DataTable creator = ds.Tables[0];

                if (creator.Rows.Count > 0)
                {
                    foreach (DataRow row in creator.Rows)
                    {
                        writer.WriteLine(string.Format("{0}|{1}", row[0].ToString(), row[1].ToString()));
                    }
                }
            }
		}

		/// <summary>
		/// Writes the ID of the first job with the given name, or "JOB NOT EXIST!" when none
		/// matches; the response is cleared so the reply is just that line.
		/// </summary>
		void JobIsExist()
		{
			string jobName = Request.Params.Get("jobname");
			string selectJob = "SELECT jobid FROM jobs Where jobname = N'" + SqlEscape(jobName) + "'";
			AccessDB db = AccessDB.CreateInstance();
			DataSet ds = new DataSet();
			db.FillDataSet(ds, "Jobs", selectJob);
			DataTable jobTable = ds.Tables[0];
			String jobID = "JOB NOT EXIST!";
			if (jobTable.Rows.Count > 0)
			{
				DataRow jid = jobTable.Rows[0];
				jobID = jid[0].ToString().Trim();
			}
			Response.ClearContent();
			Response.Output.WriteLine(jobID);
		}

		/// <summary>
		/// Sets the Status column of jobs matching the name and appends "0" without a newline after
		/// the leading status line; errors replace the response with the exception text.
		/// </summary>
		void SetJobStatus()
		{
			try
			{
				string name = Request.Params.Get("JobName");
				string status = Request.Params.Get("JobStatus");
				AccessDB db = AccessDB.CreateInstance();
				string updateStatus = "update jobs set Status='" + SqlEscape(status) + "'where JobName='" + SqlEscape(name) + "'";
				db.Execute(updateStatus);
				Response.Output.Write("0");
			}
			catch (Exception e)
			{
				Response.ClearContent();
				Response.Output.WriteLine(e);
			}
		}

		/// <summary>
		/// Sets the account's UserOnline value, then closes the client session held by
		/// ClientSession.
		/// </summary>
		void SetUserStatus()
		{
            string userName = Request.Params.Get("userName");
            string userStatus = Request.Params.Get("userStatus");
            AccessDB db = AccessDB.CreateInstance();
            string updateStatus = "update account set UserOnline='" + SqlEscape(userStatus) + "'where UserName=N'" + SqlEscape(userName) + "'";
            db.Execute(updateStatus);
            ClientSession.CloseClient();
		}

		/// <summary>
		/// Updates a job's text fields by JobID from an INI body, reloads the row and rewrites
		/// jobinfo.ini; replies "0" on success or the exception text after clearing the response.
		/// </summary>
		void UpdateJob()
		{
			try
			{
				StreamReader sr = new StreamReader(Request.InputStream);
				INIFileAccessor file = new INIFileAccessor(sr);
				String jobName = file.GetValue("JobInfo", "JobName", "");
				String jobID = file.GetValue("JobInfo", "JobID", "");
				String comment = file.GetValue("JobInfo", "Comment", "");
				String jobBillNo = file.GetValue("JobInfo", "JobBillNo", "");
				String contractNo = file.GetValue("JobInfo", "ContractNo", "");
				String customName = file.GetValue("JobInfo", "CustomName", "");
				String planFinishTime = file.GetValue("JobInfo", "PlanFinishTime", "");
				sr.Close();
				AccessDB db = AccessDB.CreateInstance();
				string updateJob = "update jobs set JobName=N'" + SqlEscape(jobName) + "', JobBillNo=N'" + SqlEscape(jobBillNo) + "', ContractNo=N'" + SqlEscape(contractNo) + "', CustomName = N'" + SqlEscape(customName) + "',Comment=N'" + SqlEscape(comment) + "',PlanFinishTime=N'" + SqlEscape(planFinishTime) + "'where JobID=N'" + SqlEscape(jobID) + "'";
				db.Execute(updateJob);

				DataSet ds = new DataSet();
				string selectJob = "SELECT * FROM jobs Where JobID = N'" + SqlEscape(jobID) + "'";
				db.FillDataSet(ds, "jobs", selectJob);
				DataTable jobTable = ds.Tables[0];
				DataRow jobRow = jobTable.Rows[0];
				string szInfoPath = new JobService(Int32.Parse(jobID)).PathRoot;
				string szInfoFileName = szInfoPath + "jobinfo.ini";
				StreamWriter sw = new StreamWriter(szInfoFileName);
				sw.WriteLine("[JobInfo]");
				WriteJobInfo(sw, jobRow, true);
				sw.Flush();
				sw.Close();

				Response.Output.Write("0");
			}
			catch (Exception e)
			{
				Response.ClearContent();
				Response.Output.WriteLine(e);
			}
		}


		/// <summary>
		/// Writes each distinct non-blank customer name from the jobs table on its own line.
		/// </summary>
		void LoadCustomer()
		{
			try
			{
				AccessDB db = AccessDB.CreateInstance();
				DataSet ds = new DataSet();
				string selectCustomer = "select distinct CustomName from jobs";
				db.FillDataSet(ds, "jobs", selectCustomer);
				DataTable cusTable = ds.Tables["jobs"];
				foreach (DataRow cusRow in cusTable.Rows)
				{
					if (cusRow[0] != null && cusRow[0].ToString().Trim() != "")
					{
						Response.Output.WriteLine(cusRow[0]);
					}
				}
			}
			catch (Exception e)
			{
				Response.ClearContent();
				Response.Output.WriteLine(e);
			}
		}


		private void CopyAllImposeTPL(int jobID)
		{
			string desPath = GetLocalTPLPath(jobID);
			string selectJob = "select Account.UserID, ImpTmpl.TemplateFileName, ImpTmpl.TemplateFileLocation from ImpTmpl, Account where ImpTmpl.UserID=Account.UserID";
			AccessDB db = AccessDB.CreateInstance();
			DataSet ds = new DataSet();
			db.FillDataSet(ds, "ImposeTPL", selectJob);
			DataTable tplTable = ds.Tables[0];

			foreach (DataRow row in tplTable.Rows)
			{
				string userID = row[0].ToString().Trim();
				string name = row[1].ToString().Trim();
				string path = row[2].ToString().Trim();
				string src = path + name;
				string des = desPath + userID + "_" + name;
				try
				{
					File.Copy(src, des, true);
				}
				catch (Exception)
				{

				}
			}
		}

		/// <summary>
		/// Copies every ImpTmpl row named default.tpl into the job's template folder, overwriting
		/// existing copies; copy failures are ignored so job creation continues.
		/// </summary>
		private void CopyDefaultImposeTPL(int jobID)
		{
			string desPath = GetLocalTPLPath(jobID);
			string selectJob = "select TemplateFileName, TemplateFileLocation from ImpTmpl where TemplateFileName='default.tpl'";
			AccessDB db = AccessDB.CreateInstance();
			DataSet ds = new DataSet();
			db.FillDataSet(ds, "ImposeTPL", selectJob);
			DataTable tplTable = ds.Tables[0];
			foreach (DataRow row in tplTable.Rows)
			{
				string name = row[0].ToString().Trim();
				string path = row[1].ToString().Trim();
				string src = path + name;
				string des = desPath + name;

				try
				{
					File.Copy(src, des, true);
				}
				catch (Exception)
				{

				}
			}
		}

		/// <summary>
		/// Copies default.tplx from the server's Resources\ComposeTPL folder into the job's
		/// template folder, overwriting and ignoring failures.
		/// </summary>
		private void CopyDefaultNewImposeTPL(int jobID)
		{
			string desPath = GetLocalTPLPath(jobID);
			string src = Path.Combine(ElecrocSvc.Instance.ServerRoot, @"Resources\ComposeTPL\default.tplx"); ;
			string des = Path.Combine(desPath, @"default.tplx");

			try
			{
				File.Copy(src, des, true);
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Copy整个列表中的Impose模版
		/// </summary>
		private void CopyImposeTPL()
		{
			int jobID = Int32.Parse(Request.Params.Get("jobID"));

			ArrayList list = GetTemplateList();

			string desPath = GetLocalTPLPath(jobID);
			string selectJob = "select Account.UserID, ImpTmpl.TemplateFileName, ImpTmpl.TemplateFileLocation from ImpTmpl, Account where ImpTmpl.UserID=Account.UserID";
			AccessDB db = AccessDB.CreateInstance();
			DataSet ds = new DataSet();
			ds.EnforceConstraints = false;
			db.FillDataSet(ds, "ImposeTPL", selectJob);
			DataTable tplTable = ds.Tables[0];
			foreach (DataRow row in tplTable.Rows)
			{
				string userID = row[0].ToString().Trim();
				string name = row[1].ToString().Trim();
				string path = row[2].ToString().Trim();
				string src = path + name;
				string des = desPath + userID + "_" + name;
				// List entries are uppercased in GetTemplateList, so uppercasing the source path
				// makes the match case-insensitive.
				if (list.Contains(src.ToUpper()))
				{
					try
					{
						CopyTPLFile(src, des);
					}
					catch (Exception)
					{
						Response.Output.WriteLine(des);
					}
				}
			}
		}
		/// <summary>
		/// 如果列表中有要删除的，则进行删除操作
		/// </summary>
		private void RemoveImposeTPL()
		{
			int jobID = Int32.Parse(Request.Params.Get("jobID"));

			ArrayList deleteList = GetTemplateList();

			foreach (string filepath in deleteList)
			{
				if (File.Exists(filepath))
				{
					RemoveTPLFile(filepath);
				}
			}
		}

		/// <summary>
		///  预览指定的imposetpl文件路径
		/// </summary>
		private void PreviewImposeTPL()
		{
			string filepath = Request.Params.Get("tplfilepath");

			if (filepath == null || !filepath.ToLower().EndsWith(".tpl"))
			{
				Response.Close();
				return;
			}

			if (!File.Exists(filepath))
			{
				Response.Close();
				return;
			}

			Response.WriteFile(filepath);
			Response.Flush();
		}

		/// <summary>
		/// Copies a template and, when present, its companion PDF, found by replacing the last four
		/// characters; a.tpl gives a.pdf, so a three-letter extension is assumed.
		/// </summary>
		private void CopyTPLFile(string srcpath, string despath)
		{
			File.Copy(srcpath, despath, true);

			string srcpdfpath = srcpath.Substring(0, srcpath.Length - 4) + ".pdf";
			string despdfpath = despath.Substring(0, despath.Length - 4) + ".pdf";
			FileInfo fi = new FileInfo(srcpdfpath);
			if (fi.Exists)
			{
				File.Copy(srcpdfpath, despdfpath, true);
			}
		}

		/// <summary>
		/// Deletes a template file; only .jdf templates also have their companion PDF removed.
		/// </summary>
		private void RemoveTPLFile(string filepath)
		{
			File.Delete(filepath);

			if (filepath.ToLower().EndsWith(".jdf"))
			{
				string pdfpath = filepath.Substring(0, filepath.Length - 4) + ".pdf";
				FileInfo fi = new FileInfo(pdfpath);
				if (fi.Exists)
				{
					File.Delete(pdfpath);
				}
			}
		}

		/// <summary>
		/// 获得要操作的模板列表
		/// </summary>
		/// <returns></returns>
		private ArrayList GetTemplateList()
		{
			StreamReader sr = new StreamReader(Request.InputStream);

			ArrayList list = new ArrayList();

			while (true)
			{
				string szLine = sr.ReadLine();
				if (szLine == null)
				{
					sr.Close();
					break;
				}

				list.Add(szLine.Trim().ToUpper());

				//服务器地址可能不同，对IP转换
				if (Regex.IsMatch(szLine, @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}"))
				{
					Microsoft.Win32.RegistryKey reginfo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Beldevo\\Elecroc");
					string localServer = (string)reginfo.GetValue("Server");
					string directoryIP = Regex.Replace(szLine, @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}", localServer);
					list.Add(directoryIP.ToUpper());
				}
			}

			return list;
		}

		/// <summary>
		/// With jobID -1 lists the system templates from the database; otherwise lists templates in
		/// the job's folder. Output goes through a separate writer on the output stream, flushed at
		/// the end.
		/// </summary>
		private void ListTPL()
		{
			int jobID = Int32.Parse(Request.Params.Get("jobID"));
			TextWriter writer = new StreamWriter(Response.OutputStream);
			if (jobID == -1)
			{
				//列出内置拼大版模板
				ListDefaultTPL(writer);
			}
			else
			{
				ListLocalTPL(writer, jobID);
			}
			writer.Flush();
		}

		/// <summary>
		/// Writes one section per template file, oldest first; the section index starts at 0 while
		/// ID starts at 1 because loop is incremented before ID is written. The summary section
		/// with Type=Job comes last.
		/// </summary>
		private void ListLocalTPL(TextWriter writer, int jobID)
		{
			string path = GetLocalTPLPath(jobID);
			DirectoryInfo info = new DirectoryInfo(path);
			FileInfo[] childInfos = info.GetFiles();
			//排序
			Array.Sort(childInfos, new FileTimeComparer());
			int loop = 0;
			//去除非拼大版模版文件
			foreach (FileInfo i in childInfos)
			{
				if (IsTemplateFile(i))
				{
					writer.WriteLine("[Template" + loop + "]");
					// UserID -1 marks a template stored in the job folder rather than owned by a
					// user.
					writer.WriteLine("UserID=" + -1);
					writer.WriteLine("Name=" + i.Name);
					writer.WriteLine("Path=" + path);
					writer.WriteLine("Comment=");
					writer.WriteLine("PicPath=" + GetThumbnailName(i.Name));
					// -1 is written when the template cannot be loaded.
					writer.WriteLine("PageNumber=" + GetTPLPageNumber(i.FullName));
					writer.WriteLine("SignInfo=");
					++loop;
					writer.WriteLine("ID=" + loop);
				}

			}
			writer.WriteLine("[Template]");
			writer.WriteLine("Type=Job");
			writer.WriteLine("Number=" + loop);
		}

		/// <summary>
		/// 判断是否拼大版模版文件
		/// </summary>
		/// <param name="fl"></param>
		/// <returns></returns>
		private bool IsTemplateFile(FileInfo fl)
		{
			// Accepts names ending in "tpl" or "jdf", case-insensitively; no dot is required
			// before the suffix.
			bool fitFile = false;

			if (fl != null)
			{
				string s = fl.Name.ToLower();
				if (s.EndsWith("tpl") || (s.EndsWith("jdf")))
				{
					fitFile = true;
				}
			}
			return fitFile;
		}

		/// <summary>
		/// Writes the summary section with Type=System first, then one section per ImpTmpl row;
		/// here ID equals the 0-based section index, unlike ListLocalTPL.
		/// </summary>
		private void ListDefaultTPL(TextWriter writer)
		{
			string selectJob = "SELECT UserID, TemplateFileName,TemplateFileLocation,Comment,ThumbnailFileName,PageNumber,TemplateInfo FROM imptmpl";
			AccessDB db = AccessDB.CreateInstance();
			DataSet ds = new DataSet();
			db.FillDataSet(ds, "ImposeTPL", selectJob);
			DataTable tplTable = ds.Tables[0];
			writer.WriteLine("[Template]");
			writer.WriteLine("Type=System");
			writer.WriteLine("Number=" + tplTable.Rows.Count);
			for (int loop = 0; loop < tplTable.Rows.Count; loop++)
			{
				DataRow row = tplTable.Rows[loop];
				writer.WriteLine("[Template" + loop + "]");
				writer.WriteLine("UserID=" + row[0].ToString().Trim());
				writer.WriteLine("Name=" + row[1].ToString().Trim());
				writer.WriteLine("Path=" + row[2].ToString().Trim());
				writer.WriteLine("Comment=" + row[3].ToString().Trim());
				writer.WriteLine("PicPath=" + row[4].ToString().Trim());
				writer.WriteLine("PageNumber=" + row[5].ToString().Trim());
				writer.WriteLine("SignInfo=" + row[6].ToString().Trim());
				writer.WriteLine("ID=" + loop);
			}
		}

		/// <summary>
		/// Returns the job's template folder path, creating the job root and the imposetpl
		/// subfolder when missing; the result ends with a backslash so callers append file names
		/// directly.
		/// </summary>
		private string GetLocalTPLPath(int jobID)
		{
			JobService job = new JobService(jobID);
			string szJobInfoPath = job.PathRoot;
			DirectoryInfo jobInfo = new DirectoryInfo(szJobInfoPath);
			if (!jobInfo.Exists)
			{
				Directory.CreateDirectory(szJobInfoPath);
			}

			string path = szJobInfoPath + TPL_FOLDER_NAME;
			DirectoryInfo info = new DirectoryInfo(path);
			if (!info.Exists)
			{
				Directory.CreateDirectory(path);
			}
			return path + '\\';
		}

		/// <summary>
		/// Loads the template through the AUTOIMPOLib COM class and returns its page count; a Load
		/// result of 0 raises an exception that is caught here, so any failure returns -1.
		/// </summary>
		private static int GetTPLPageNumber(string path)
		{
			int lPageNum = -1;

			try
			{
				AUTOIMPOLib.ITplInfo pTplInfo = new AUTOIMPOLib.TplInfoClass();
				if (pTplInfo.Load(path) == 0)
				{
					ExceptionBase.Raise(-1, "Fail to Load");
				}
				lPageNum = pTplInfo.PageCount;
			}
			catch (Exception)
			{
			}
			return lPageNum;
		}

		/// <summary>
		/// Replaces the text after the last dot with "jpg", keeping the dot: a.tpl gives a.jpg. A
		/// name with no dot, or whose only dot is the first character, gives "".
		/// </summary>
		private static string GetThumbnailName(string name)
		{
			int id = name.LastIndexOf('.');
			if (id > 0)
			{
				return name.Substring(0, id) + "jpg";
			}
			return "";
		}

		#region Web 窗体设计器生成的代码
		/// <summary>
		/// Hooks Page_Load to the Load event through InitializeComponent before base initialization
		/// runs, so the handler is in place when the page raises Load.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}

}
