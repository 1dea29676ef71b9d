/*
 * Serves a web page that routes on the "act" request parameter to handlers that submit and gang
 * jobs, list processes, poll for errors, read run logs, back up and restore process and table
 * data, upload files and copy files between job folders. Page_Load first writes a status line of
 * 0, then runs one handler, which appends its own plain-text output. If an exception escapes, the
 * response is cleared and replaced with -1, the message and the stack trace. Actions that change a
 * job run as callbacks inside AccessJob.Access under a write lock. Error polling keeps static
 * state that every request to this page shares.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.Client.Common;
using Beldevo.Brabetra.DBSvc;
using Beldevo.Brabetra.JobSvc;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// ProcessInfo 的摘要说明。
    /// </summary>
    public partial class ProcessInfo : System.Web.UI.Page
    {
        /// <summary>
        /// CheckErr的读取时间间隔，小于这个间隔则不读库直接返回，否则读库更新lastErrorOrWarningID
        /// </summary>
        const int nCheckErrInterval = 10;//单位：秒
        /// <summary>
        /// Key under which trace and optimize settings for this page are looked up in the server
        /// configuration.
        /// </summary>
        public static string AspxName = "ProcessAspx"; //文件名标识
        Hashtable jobUserMap;
        /// <summary>
        /// Set once per request in Page_Load; when true, the submit and error-ID actions write
        /// their elapsed milliseconds to the diagnostics trace.
        /// </summary>
        bool bTrace;

        /// <summary>
        /// Runs once per request. A missing "act" returns before anything is written, so the client
        /// gets an empty body. An unknown action leaves only the leading 0.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Read before dispatch because the submit and getLastErrorOrWarningID branches check
            // it after their handler returns.
            bTrace = ServerAppConfig.IsTraceEnable(AspxName);

            string action = Request.Params.Get("act");
            if (action == null)	return;

            //取出aspx对应的jobprocess.Optimizeproperty中Optimizeenable字段的值
            bOptimizeEnable = false;
            if (ServerAppConfig.IsOptimizeEnable())
            {
                Dictionary<string, bool> dic2 = ServerAppConfig.GetOptimizePropertyTable(AspxName);
                if (dic2 != null)
                {
                    string key = action.ToLower();
                    bool value = false;
                    if (dic2.TryGetValue(key, out value))
                    {
                        bOptimizeEnable = value;
                    }
                }
            }

            // Default success status. Handlers append after it, and the catch blocks below, along
            // with several handlers, clear it with ClearContent before writing their own status.
            Response.Output.WriteLine(0);

            try
            {
                if(action == "submit")
                {
                    // Wall-clock start for the trace message; the difference with DateTime.Now is
                    // reported in milliseconds.
                    DateTime start = DateTime.Now;
                    int jobID = GetParam("jobID");
                    // CommitProcess runs as a callback under a write lock on the job, so the
                    // commit is made while the job is locked.
                    AccessJob.Access(jobID, JobSvc.TicketSvc.LockLevel.WRITE, CommitProcess);
                    if (bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            string.Format("{0} process.aspx::submit (提交作业) consume time : {1} ms",
                                          "[Elecroc_WebServer]",
                                          (DateTime.Now - start).TotalMilliseconds));
                    }
                }
                else if(action == "gang")
                {
                    int jobID = GetParam("jobID");
                    AccessJob.Access(jobID, JobSvc.TicketSvc.LockLevel.WRITE, CommitGanging);
                }
                else if(action == "SubmitGanging")
                {
                    string strJobID = Request.Params.Get("jobID");
                    // Unlike the other actions, this jobID is parsed as hexadecimal, so "1A"
                    // becomes 26 and a value such as "26" becomes 38.
                    int jobID = int.Parse(strJobID, System.Globalization.NumberStyles.HexNumber);
                    AccessJob.Access(jobID, JobSvc.TicketSvc.LockLevel.WRITE, SubmitGanging);
                }
                else if(action == "checkonline")
                {
                    CheckOnline();
                }
                else if(action == "runlist")
                {
                    LoadProcessList();
                }
                else if(action == "subprocess")
                {
                    int procID = GetParam("procID");
                    LoadProcessListByProcID(procID);
                }
                else if(action == "removeinfo")
                {
                    RemoveProcessInfo();
                }
                else if(action == "test")
                {
                    TestMap();
                }
                else if(action == "backup")
                {
                    BackupProcessInfo();
                }
                else if(action == "restore")
                {
                    RestoreProcessInfo();
                }
                else if (action == "manager") //文件管理
                {
                    ProcessBackupFile();
                }
                else if(action == "getresourcelist")
                {
                    GetResourceList();
                }
                else if (action == "getruninfo")
                {
                    GetRunInfo();
                }
                else if (action == "getLastErrorOrWarningID")
                {
                    DateTime start = DateTime.Now;
                    GetLastErrorOrWarningID();
                    if (bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            string.Format("{0} process.aspx::getLastErrorOrWarningID (得到最近的一个错误或警告信息的ID) consume time : {1} ms",
                                          "[Elecroc_WebServer]",
                                          (DateTime.Now - start).TotalMilliseconds));
                    }
                }
                else if (action == "getErrorProcessInfos")
                {
                    GetErrorProcessInfos();
                }
                else if (action == "filterErrorOrWarning")
                {
                    FilterErrorOrWarning();
                }
                //<!--导出数据库表到tiff-->
                else if (action == "bakDataTable")
                {
                    bakDataTable();
                }
                //<!--备份数据库-文件上传-->
                else if (action == "uploadFile")
                {
                    uploadFile();
                }
                else if (action == "restoreDataToDB")
                {
                    restoreDataToDB();
                }
                else if (action == "restoreDataTable")
                {
                    restoreDataTable();
                }
                else if (action == "deleteRecord")
                {
                    DeleteRecord();
                }
                else if (action == "ImportExternRes")
                {
                    ImportExternRes();
                }
                else if (action == "getprocessstate")
                {
                    GetProcessState();
                }
                else if (action == "GetSeparationInfo")
                {
                    GetSeparationInfo();
                }
            }
            catch (ExceptionBase ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
                ex.WriteTo(Response.Output);
            }
            catch(Exception exp)
            {
                // Clearing drops the leading 0 and any partial handler output, so the client sees
                // -1 as the first line.
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(exp.Message);
                Response.Output.WriteLine(exp.StackTrace);
            }
        }

        /// <summary>
        /// The request body holds one source path per line. Each file is copied, with overwrite,
        /// into DesPath under its own file name, and one result code per path is written, joined by
        /// "|". For example, three paths where the second is missing give "0|-3|0".
        /// </summary>
        private void ImportExternRes()
        {
            string result = "";
            // A backslash is appended so DesPath can be passed as a bare folder. Path.Combine then
            // adds the file name.
            string desPath = Request.Params.Get("DesPath") + "\\";
            StreamReader sr = new StreamReader(Request.InputStream);
            List<String> pathList = new List<String>();
            while (true)
            {
                string path = sr.ReadLine();
                if(path == null)
                {
                    break;
                }
                pathList.Add(path);
            }

            foreach (string path in pathList)
            {
                try
                {
                    // The file name is the text after the last backslash; a path with no backslash
                    // is used whole, since LastIndexOf returns -1.
                    string fileName = path.Substring(path.LastIndexOf("\\") + 1);
                    string[] folders = { ElecrocSvc.Instance.JobRoot, ElecrocSvc.Instance.UploadRoot };
                    // Both the source and the computed destination must lie inside either the job
                    // root or the upload root; otherwise the path gets code -1 without any copy.
                    if (!ElecrocSvc.IsInside(path, folders) || !ElecrocSvc.IsInside(Path.Combine(desPath, fileName), folders))
                        throw new UnauthorizedAccessException(path);
                    File.Copy(path, Path.Combine(desPath, fileName), true);
                    result += "0";
                }
                catch (UnauthorizedAccessException)
                {
                    result += "-1";
                }
                catch (DirectoryNotFoundException)
                {
                    result += "-2";
                }
                catch (FileNotFoundException)
                {
                    result += "-3";
                }
                catch (IOException)	//发生I/O错误
                {
                    result += "-4";
                }
                catch (Exception)
                {
                    result += "-100";
                }
                // A separator is added after every code, and the final Substring removes the last
                // one. An empty body leaves result empty, and Substring(0, -1) then throws, which
                // Page_Load reports as -1.
                result += "|";
            }
            Response.Output.WriteLine(result.Substring(0, result.Length - 1));
        }

        /// <summary>
        /// Looks up the node's JTP ID through the client session, then writes the JTPStatus column
        /// of the matching JTPs row. If no row matches, Rows[0] throws and Page_Load reports -1.
        /// </summary>
        private void CheckOnline()
        {
            int jobID = GetParam("jobID");
            JobService job = new JobService(jobID);

            int nodeID = int.Parse(Request.Params["nodeID"]);
            IElecrocClient client = ClientSession.Client();
            NodeInfo node = client.Request<RetNodeInfo>(new GetNodeInfo { NodeID = nodeID }).Info;
            int jtpID = node.JtpID;

            string cmdText = "select JTPStatus from JTPs where JTPID=" + jtpID;
            AccessDB accessor = AccessDB.CreateInstance();
            DataSet ds = new DataSet();
            accessor.FillDataSet(ds, "JTPs", cmdText);
            DataTable table = ds.Tables[0];
            DataRow row = table.Rows[0];
            Response.Output.WriteLine(row[0]);
        }

        /// <summary>
        /// Callback for the submit action, run while the job is write-locked. It reads one resource
        /// ID per body line, commits them for the node and user through the client, and writes an
        /// INI-style [Process] section with the new ProcID. Any non-integer line, blank ones
        /// included, throws a FormatException.
        /// </summary>
        private void CommitProcess(JobService job)
        {
            int nodeID = int.Parse(Request.Params["nodeID"]);
            int userID = int.Parse(Request.Params["userID"]);

            StreamReader sr = new StreamReader(Request.InputStream);
            List<int> resIDArray = new List<int>(367);

            while (true)
            {
                string line = sr.ReadLine();
                if(line == null)
                {
                    break;
                }
                int resID = int.Parse(line);
                // The value 1 is not sent as is; it is replaced by the ID the client returns for
                // the fixed resource name below.
                if(resID == 1)//临时文件
                {
                    string resName = "FeedPaper.tif.mcf";
                    IElecrocClient client = ClientSession.Client();
                    resID = client.Request<RetResNameExits>(new ResNameExists() { resName = resName }).ID;
                }
                resIDArray.Add(resID);
            }

            // PopOut becomes 1 only when "temp" is exactly "true"; any other value, or a missing
            // one, sends 0.
            int popOut = 0;
            string temp = Request.Params.Get("temp");
            if(temp == "true")
            {
                popOut = 1;
            }

            IElecrocClient client2 = ClientSession.Client();
            int processID = client2.Request<RetNodeCommit>(new NodeCommit
            {
                NodeID = nodeID,
                UserID = userID,
                ResID = resIDArray.ToArray(),
                PopOut = popOut
            }).ProcID;

            TextWriter writer = Response.Output;
            writer.WriteLine("[Process]");
            writer.WriteLine("ProcID=" + processID);
        }

        /// <summary>
        /// The body holds one process ID per line, and blank lines are skipped. Each ID for which
        /// DeleteProcessInfo returns true is echoed on its own line after the leading 0.
        /// </summary>
        private void RemoveProcessInfo()
        {
            TextWriter writer = Response.Output;
            StreamReader sr = new StreamReader(Request.InputStream);
            while (true)
            {
                string line = sr.ReadLine();
                if(line == null)
                {
                    break;
                }
                if(line.Length > 0)
                {
                    int id = int.Parse(line);
                    if (DeleteProcessInfo(id))
                    {
                        writer.WriteLine(id);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the process list that matches the jtpID, jobID, status and submitMode filters into
        /// a file named backupName under the Backup folder of the server root. A missing filter
        /// parameter reaches ProcessList.Backup as -1, from GetParam.
        /// </summary>
        private void BackupProcessInfo()
        {
            int jtpID = GetParam("jtpID");
            int jobID = GetParam("jobID");
            int status = GetParam("status");
            int submitMode = GetParam("submitMode");
            string backupName = Request.Params.Get("backupName");
            ElecrocSvc svc = ElecrocSvc.Instance;
            string folder = svc.ServerRoot + "/Backup";
            DirectoryInfo backupDir = new DirectoryInfo(folder);
            // Creates the Backup folder on first use, so that ProcessList.Backup has a directory
            // to write into.
            if(!backupDir.Exists)
            {
                Directory.CreateDirectory(folder);
            }
            folder += "/" + backupName;
            bool result = ProcessList.Backup(jtpID, jobID, status, submitMode, folder);
            // Removes the leading 0 so the response holds exactly one status line: 0 when Backup
            // returns true, -1 otherwise.
            Response.ClearContent();
            if (result)
            {
                Response.Output.WriteLine(0);
            }
            else
            {
                Response.Output.WriteLine(-1);
            }
        }

        /// <summary>
        /// Loads a backup file from the Backup folder and writes its processes in the same sections
        /// as runlist. It catches its own errors and replaces any partial output with -1, the
        /// message and the stack trace.
        /// </summary>
        private void RestoreProcessInfo()
        {
            try
            {
                string backupName = Request.Params.Get("backupName");
                ElecrocSvc svc = ElecrocSvc.Instance;
                // GetTempFilePath resolves the name and throws for names that leave the Backup
                // folder, so that error reaches this catch.
                string file = GetTempFilePath(svc.ServerRoot + "/Backup/", backupName);
                ProcessList list = ProcessList.Restore(file);
                Beldevo.Brabetra.DBSvc.Process[] array = list.Select();
                WriteProcessList(array);
            }
            catch(Exception e)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(e.Message);
                Response.Output.WriteLine(e.StackTrace);
            }

        }

        /// <summary>
        /// type "list" writes one "name|yyyy-MM-dd HH:mm:ss" line per file in the Backup folder.
        /// type "del" deletes one named file there. Any other type writes nothing beyond the
        /// leading 0. If the folder does not exist, "list" throws from GetFiles, and Page_Load
        /// turns that into -1.
        /// </summary>
        private void ProcessBackupFile()
        {
            string type = Request.Params.Get("type");
            ElecrocSvc svc = ElecrocSvc.Instance;
            string backupDir = svc.ServerRoot + "/Backup";
            DirectoryInfo dirInfo = new DirectoryInfo(backupDir);
            if (type == "list")
            {
                FileInfo[] fileInfos = dirInfo.GetFiles();
                foreach(FileInfo f in fileInfos)
                {
                    Response.Output.WriteLine(f.Name + "|" + f.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
            }
            else if (type == "del")
            {
                string file = Request.Params.Get("file");
                // The name is resolved against the Backup folder's full path with a trailing
                // backslash. A name that resolves outside that folder, or to the folder itself,
                // throws before Delete runs.
                FileInfo fileInfo = new FileInfo(GetTempFilePath(dirInfo.FullName + "\\", file));
                fileInfo.Delete();
            }
            Response.Flush();
        }

        private bool DeleteProcessInfo(int id)
        {
            return false;
        }

        /// <summary>
        /// Loads the processes that match the filters and date range and writes them newest first.
        /// Errors are reported by its own catch as -1, the message and the stack trace.
        /// </summary>
        private void LoadProcessList()
        {
            try
            {

                int jtpID = GetParam("jtpID");
                int jobID = GetParam("jobID");
                int status = GetParam("status");
                int submitMode = GetParam("submitMode");
                string type = Request.Params.Get("type");
                string startTime = Request.Params.Get("startTime");
                string endTime = Request.Params.Get("endTime");
                // The dates arrive as day values without times. Appending 00:00:00 and 23:59:59
                // makes the range cover both whole days, so a start and end on the same day D
                // spans "D 00:00:00" to "D 23:59:59".
                startTime += " 00:00:00";
                endTime += " 23:59:59";

                ProcessList list = null;
                // Only the value "bak" is passed through as the list type; anything else, a
                // missing value included, is passed as an empty string.
                if (type == "bak")
                {
                    list = ProcessList.LoadAll(jtpID, jobID, status, submitMode, type, startTime, endTime);
                }
                else
                {
                    list = ProcessList.LoadAll(jtpID, jobID, status, submitMode, "", startTime, endTime);
                }
                // Sorted by ProcID in descending order, so the highest IDs appear first; for IDs
                // 3, 9 and 5 the sections come out as 9, 5, 3.
                Beldevo.Brabetra.DBSvc.Process[] array = list.Select().OrderByDescending(o => o.ProcID).ToArray();
                WriteProcessList(array);
            }
            catch(Exception e)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(e.Message);
                Response.Output.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Writes an INI-style list: a [ProcessList] header, Number=count, then [Process0],
        /// [Process1] and so on, each followed by its key=value lines. A null or empty array writes
        /// nothing, so the client sees only the leading 0.
        /// </summary>
        void WriteProcessList(ProcInfo[] info)
        {
            if(info == null || info.Length == 0)
            {
                return;
            }
            TextWriter writer = Response.Output;
            writer.WriteLine("[ProcessList]");
            writer.WriteLine("Number=" + info.Length);
            for(int i = 0; i<info.Length; i++)
            {
                writer.WriteLine("[Process" + i + "]");
                WriteProcess(writer, info[i]);
            }
        }

        /// <summary>
        /// Writes the twelve fields of a ProcInfo, one key=value per line. EndTime is written under
        /// the key OverTime, and times go through GetDateTime.
        /// </summary>
        void WriteProcess(TextWriter writer, ProcInfo proc)
        {
            writer.WriteLine("ProcID=" + proc.ProcID);
            writer.WriteLine("NodeID=" + proc.NodeID);
            writer.WriteLine("JTPID=" + proc.JTPID);
            writer.WriteLine("JobID=" + proc.JobID);
            writer.WriteLine("SubmitMode=" + proc.SubmitMode);
            writer.WriteLine("SubmitTime=" + GetDateTime(proc.SubmitTime));
            writer.WriteLine("OverTime=" + GetDateTime(proc.EndTime));
            writer.WriteLine("Priority=" + proc.Priority);
            writer.WriteLine("Status=" + proc.Status);
            writer.WriteLine("Canceled=" + proc.Canceled);
            writer.WriteLine("Error=" + proc.Error);
            writer.WriteLine("Finished=" + proc.Finished);
        }

        /// <summary>
        /// Asks the client for the child processes of the given parent process ID and writes them
        /// with the ProcInfo overload of WriteProcessList.
        /// </summary>
        private void LoadProcessListByProcID(int id)
        {
            IElecrocClient client = ClientSession.Client();
            ProcInfo[] array = client.Request<RetChildrenProcesses>(new GetChildrenProcesses { ParentProcID = id }).ProcInfos;
            WriteProcessList(array);
        }

        /// <summary>
        /// Same section layout as the ProcInfo overload, but each entry also gets an Operator line
        /// from the Process overload of WriteProcess.
        /// </summary>
        void WriteProcessList(Beldevo.Brabetra.DBSvc.Process[] array)
        {
            if(array == null || array.Length == 0)
            {
                return;
            }
            TextWriter writer = Response.Output;
            writer.WriteLine("[ProcessList]");
            writer.WriteLine("Number=" + array.Length);
            for(int i = 0; i<array.Length; i++)
            {
                writer.WriteLine("[Process" + i + "]");
                WriteProcess(writer, array[i]);
            }
        }

        void WriteProcess(TextWriter writer, Beldevo.Brabetra.DBSvc.Process proc)
        {
            writer.WriteLine("ProcID=" + proc.ProcID);
            writer.WriteLine("NodeID=" + proc.NodeID);
            writer.WriteLine("JTPID=" + proc.JTPID);
            writer.WriteLine("JobID=" + proc.JobID);
            writer.WriteLine("SubmitMode=" + proc.SubmitMode);
            writer.WriteLine("SubmitTime=" + GetDateTime(proc.SubmitTime));
            writer.WriteLine("OverTime=" + GetDateTime(proc.EndTime));
            writer.WriteLine("Priority=" + proc.Priority);
            writer.WriteLine("Status=" + proc.Status);
            writer.WriteLine("Canceled=" + proc.Canceled);
            writer.WriteLine("Error=" + proc.Error);
            writer.WriteLine("Finished=" + proc.Finished);
            // A process with an empty operator string is shown as "Hot Folder" instead of an empty
            // value.
            if(proc.Operator == String.Empty)
            {
                writer.WriteLine("Operator=Hot Folder");
            }
            else
            {
                writer.WriteLine("Operator=" + proc.Operator);
            }
        }
        
        /// <summary>
        /// Treats the value as DateTime ticks and formats it with the invariant culture; 0 or any
        /// negative value, meaning no time, becomes an empty string.
        /// </summary>
        string GetDateTime(long l)
        {
            if (l > 0)
            {
                DateTime time = new System.DateTime(l);
                return time.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }
            return "";
        }

        /// <summary>
        /// Returns -1 when the parameter is missing, so -1 serves as the "not given" marker for
        /// filters. A value that is present but not an integer throws a FormatException.
        /// </summary>
        int GetParam(string key)
        {
            int result = -1;
            string str = Request.Params.Get(key);
            if(str != null)
            {
                result = int.Parse(str);
            }
            return result;
        }

        int GetUserID(int jobID)
        {
            if(jobUserMap == null)
            {
                jobUserMap = ProcessList.Get_JobID_UserID_Map();
            }
            return (int)jobUserMap[jobID];
        }

        /// <summary>
        /// Writes each entry of the job-to-user map as "key---&gt;value", one per line, after the
        /// leading 0.
        /// </summary>
        void TestMap()
        {
            Hashtable hash = ProcessList.Get_JobID_UserID_Map();
            foreach(object key in hash.Keys)
            {
                Response.Output.WriteLine(key + "--->" + hash[key]);
            }
        }

        /// <summary>
        /// Loads the process tree for the job and process, then writes each entry of its input list
        /// on its own line. ClearContent removes the leading 0, so the first line is the fixed
        /// start marker. Any failure while loading or reading the tree writes the fixed "not exist"
        /// line instead of a -1 status.
        /// </summary>
        private void GetResourceList()
        {

            int jobID = Int32.Parse(Request.Params.Get("jobID"));
            int procID = Int32.Parse(Request.Params.Get("procID"));
            Response.ClearContent();
            Response.Output.WriteLine("getholdresourcelist Start");
            try
            {
                FILESYSMGRLib.JTPTree jdf = new FILESYSMGRLib.JTPTreeClass();
                jdf.loadProc(jobID, procID);
                FILESYSMGRLib.Collection col = jdf.inputList;
                for (int i = 0, j = col.Count; i < j; i++)
                {
                    Response.Output.WriteLine(col[i]);
                }
            }
            catch
            {
                Response.Output.WriteLine("jdf is not exist!");
            }
        }

        /// <summary>
        /// Returns run-log rows newer than infoid for one process, oldest first, so a client can
        /// pass the last infoid it received to get only the new rows. ClearContent replaces the
        /// leading 0 with the start marker line.
        /// </summary>
        private void GetRunInfo()
        {
            int processid = Int32.Parse(Request.Params.Get("processid"));
            int infoid = Int32.Parse(Request.Params.Get("infoid"));
            string type = Request.Params.Get("type"); //bak /log
            Response.ClearContent();
            Response.Output.WriteLine("getprocessruninfo Start");

            string strSql = "SELECT infoid,jtpid,reporttime,quality,des,jobid FROM runinfo Where infoid > " + infoid + " and processid = " + processid + " order by infoid";

            AccessDB accessor = AccessDB.CreateInstance();
            System.Data.DataSet ds = new System.Data.DataSet();

            // With type "bak" the query runs on its own SqlClient connection, using integrated
            // security and the catalog named in the connection string; any other type uses the
            // default AccessDB connection.
            if (type == "bak")
            {
                System.Data.SqlClient.SqlConnection sqlCon = new System.Data.SqlClient.SqlConnection("Integrated Security=true;initial catalog=ElecrocBak;data source=.");
                sqlCon.Open();
                System.Data.SqlClient.SqlDataAdapter adapt = new System.Data.SqlClient.SqlDataAdapter(strSql, sqlCon);
                adapt.Fill(ds);
                sqlCon.Close();
            }
            else
            {
                accessor.FillDataSet(ds, "infoid", strSql);
            }

            DataTable table = ds.Tables[0];
            // Each row is written as infoid||jtpid||time||quality||des. The selected jobid column
            // is not written. For example, a row 15, 3, some report time, 2, "text" becomes
            // "15||3||<time as yyyy-MM-dd HH:mm:ss>||2||text".
            foreach (DataRow row in table.Rows)
            {
                Response.Output.Write(row[0].ToString().Trim() + "||");
                Response.Output.Write(row[1].ToString().Trim() + "||");

                string strcount = row[2].ToString().Trim();
                DateTime t = Convert.ToDateTime(strcount);
                string s = t.ToString("yyyy-MM-dd HH:mm:ss");
                Response.Output.Write(s + "||");

                Response.Output.Write(row[3].ToString().Trim() + "||");
                Response.Output.WriteLine(row[4].ToString().Trim());
            }

        }

        /// <summary>
        /// Per-request flag set in Page_Load from the optimize table; it chooses which caching
        /// branch GetLastErrorOrWarningID uses.
        /// </summary>
        private bool bOptimizeEnable;
        /// <summary>
        /// These static fields are shared by every request to this page in the process, so the
        /// cached ID and the last check time persist between polls from all clients.
        /// </summary>
        private static DateTime lastCheckTime = DateTime.Now;
        /// <summary>
        /// -1 means the ID has never been read and forces a database query. After the first query
        /// it holds the highest matching InfoID, or 0 when none was found.
        /// </summary>
        private static int lastErrorOrWarningID = -1;
        private static Object lockCheckErr = new Object();
        /// <summary>
        /// Writes the highest RunInfo ID with Quality 1 or 2, which clients can compare against to
        /// see whether new errors or warnings have appeared. The database is queried only when the
        /// cache is unset or stale: more than nCheckErrInterval seconds old in the optimized
        /// branch, or more than 3 seconds in the other branch. Otherwise the cached value is
        /// written.
        /// </summary>
        private void GetLastErrorOrWarningID()
        {
            if (bOptimizeEnable)
            {
                lock (lockCheckErr)
                {
                    DateTime timeAtMoment = DateTime.Now;
                    // For example, with a 10-second interval: after a query at t=0 s, a poll at
                    // t=5 s returns the cached ID and a poll at t=11 s queries again. Only a query
                    // updates lastCheckTime, so cached replies do not extend the window.
                    if (lastErrorOrWarningID == -1 || (timeAtMoment - lastCheckTime).TotalSeconds > nCheckErrInterval)
                    {
                        string cmd = "SELECT MAX(InfoID) FROM RunInfo WHERE Quality=2 OR Quality=1";//'Error1::0'，storef错误；'Error2::1'，JTP错误
                        AccessDB accessor = AccessDB.CreateInstance();

                        object id = accessor.ExecuteScalar(cmd);
                        // Any result that is not a boxed int, null included, is treated as "no
                        // matching rows" and caches 0. That also clears the -1 marker, so the next
                        // poll waits for the interval.
                        if (id != null && id is int)
                        {
                            int newID = (int)id;
                            lastErrorOrWarningID = newID;
                            lastCheckTime = timeAtMoment;
                            Response.Output.WriteLine(newID);
                        }
                        else//id等于null，说明查询的结果集为空
                        {
                            lastErrorOrWarningID = 0;
                            lastCheckTime = timeAtMoment;
                            Response.Output.WriteLine(0);//查找结果集为空,无错误信息
                        }
                    }
                    else
                    {
                        Response.Output.WriteLine(lastErrorOrWarningID);
                    }
                }
            }
            else
            {
                // This branch locks on the page's Type object rather than lockCheckErr, so
                // requests in the two branches do not wait on each other.
                lock (this.GetType())
                {
                    DateTime timeAtMoment = DateTime.Now;
                    if (lastErrorOrWarningID == -1 || timeAtMoment - lastCheckTime > new TimeSpan(0, 0, 3))
                    {
                        string cmd = "SELECT MAX(InfoID) FROM RunInfo WHERE Quality=2 OR Quality=1";//'Error1::0'，storef错误；'Error2::1'，JTP错误
                        AccessDB accessor = AccessDB.CreateInstance();

                        object id = accessor.ExecuteScalar(cmd);
                        if (id != null && id is int)
                        {
                            int newID = (int)id;
                            lastErrorOrWarningID = newID;
                            lastCheckTime = timeAtMoment;
                            Response.Output.WriteLine(newID);
                        }
                        else
                        {
                            lastErrorOrWarningID = 0;
                            lastCheckTime = timeAtMoment;
                            Response.Output.WriteLine(0);
                        }
                    }
                    else
                    {
                        Response.Output.WriteLine(lastErrorOrWarningID);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the text on commas, trims each part and keeps only the parts that parse as
        /// integers, rejoined with commas in their reformatted form. For example, "3, 7,x,012"
        /// becomes "3,7,12". Null returns an empty string, and so does text with no valid integers.
        /// </summary>
        string SafeIDList(string ids)
        {
            if (ids == null)
            {
                return "";
            }
            List<string> list = new List<string>();
            foreach (string part in ids.Split(','))
            {
                int id;
                if (int.TryParse(part.Trim(), out id))
                {
                    list.Add(id.ToString());
                }
            }
            return string.Join(",", list);
        }

        /// <summary>
        /// Writes 1 if at least one RunInfo row after runInfoID matches the quality and the
        /// optional user, job and JTP filters, and 0 otherwise. A filter value of "All" leaves that
        /// condition out.
        /// </summary>
        private void FilterErrorOrWarning()
        {
            bool includeWarning = Request.Params["includeWarning"] == "true";
            int runInfoID = int.Parse(Request.Params["runInfoID"]);
            string jobIDs = Request.Params["jobIDs"];
            string jtpIDs = Request.Params["jtpIDs"];
            string userIDs = Request.Params["userIDs"];

            // Errors are Quality 2; with includeWarning set, Quality 1 rows also count.
            string quality = includeWarning ? "1,2" : "2";
            // runInfoID is inserted as an already parsed int, and the ID list filters below go
            // through SafeIDList, so only digits and commas reach those parts of the query.
            string cmd = string.Format("SELECT COUNT(*) FROM RunInfo INNER JOIN Process ON RunInfo.ProcessID = Process.ProcessID WHERE (RunInfo.Quality IN ({0})) AND (RunInfo.InfoID > {1}) ", quality, runInfoID);
            if (userIDs != "All")
            {
                cmd += string.Format("AND (Process.FromWhich IN ({0})) ", SafeIDList(userIDs));
            }
            if (jobIDs != "All")
            {
                cmd += string.Format("AND (RunInfo.JobID IN ({0})) ", SafeIDList(jobIDs));
            }
            if (jtpIDs != "All")
            {
                cmd += string.Format("AND (RunInfo.JTPID IN ({0}))", SafeIDList(jtpIDs));
            }

            AccessDB accessor = AccessDB.CreateInstance();
            accessor.Execute(cmd);
            int count = (int)accessor.ExecuteScalar(cmd);
            Response.Output.WriteLine(count > 0 ? "1" : "0");
        }

        /// <summary>
        /// Selects the distinct process IDs that have a matching RunInfo row, using the same
        /// filters as FilterErrorOrWarning. It then loads those processes and writes them in the
        /// runlist section layout.
        /// </summary>
        private void GetErrorProcessInfos()
        {
            try
            {
                bool includeWarning = Request.Params["includeWarning"] == "true";
                int runInfoID = int.Parse(Request.Params["runInfoID"]);
                string jobIDs = Request.Params["jobIDs"];
                string jtpIDs = Request.Params["jtpIDs"];
                string userIDs = Request.Params["userIDs"];

                string quality = includeWarning ? "1,2" : "2";
                string cmd = string.Format("SELECT DISTINCT(Process.ProcessID) FROM RunInfo INNER JOIN Process ON RunInfo.ProcessID = Process.ProcessID WHERE (RunInfo.Quality IN ({0})) AND (RunInfo.InfoID > {1}) ", quality, runInfoID);
                if (userIDs != "All")
                {
                    cmd += string.Format("AND (Process.FromWhich IN ({0})) ", SafeIDList(userIDs));
                }
                if (jobIDs != "All")
                {
                    cmd += string.Format("AND (RunInfo.JobID IN ({0})) ", SafeIDList(jobIDs));
                }
                if (jtpIDs != "All")
                {
                    cmd += string.Format("AND (RunInfo.JTPID IN ({0}))", SafeIDList(jtpIDs));
                }

                // The ID query becomes a subquery inside a WHERE clause, the form ProcessList.Load
                // takes as its filter.
                string filterContent = string.Format("WHERE Process.ProcessID IN ({0})", cmd);

                ProcessList list = ProcessList.Load(filterContent);
                Beldevo.Brabetra.DBSvc.Process[] array = list.Select();

                WriteProcessList(array);
            }
            catch (Exception e)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(e.Message);
                Response.Output.WriteLine(e.StackTrace);
            }
        }
        
        /// <summary>
        /// Deletes unfinished processes (FinishTag 0) that have an Oper row whose Status is 1, 4, 5
        /// or 6. The affected row count is written after the leading 0 with no line break.
        /// </summary>
        private void DeleteRecord()
        {
            string PIDs = Request["processIDs"];
            string cmdText = "SELECT Process.ProcessID FROM Process, Oper WHERE Process.ProcessID = Oper.ProcessID AND Process.FinishTag = 0 AND Oper.Status in (1,4,5,6)";
            // An empty processIDs value applies no ID restriction, so every process that matches
            // the status condition is deleted.
            if (PIDs != "")
            {
                cmdText += " AND Process.ProcessID in (" + SafeIDList(PIDs) + ")";
            }
            // The SELECT above is used as a subquery, so the process IDs are chosen and deleted in
            // a single statement.
            string sql = "DELETE Process WHERE ProcessID IN (" + cmdText + ")";

            AccessDB accessor = AccessDB.CreateInstance();
            int affectedRow = accessor.Execute(sql);            

            Response.Output.Write(affectedRow);
        }

        /// <summary>
        /// Exports six tables to text files named after each table, in the TiffTemp folder under
        /// the server root. Each export runs the bcp utility through xp_cmdshell in character mode
        /// (-c) with a trusted connection (-T). Nothing is written beyond the leading 0.
        /// </summary>
        private void bakDataTable()
        {
            #region
            AccessDB accessor = AccessDB.CreateInstance();
            string tempFilePath = ElecrocSvc.Instance.ServerRoot;

            string w3wpPath = tempFilePath + "\\TiffTemp\\RunInfo.txt";
            String sql = "EXEC master..xp_cmdshell 'bcp elecroc..RunInfo out " + w3wpPath + " -c -T'";
            accessor.Execute(sql);

            w3wpPath = tempFilePath + "\\TiffTemp\\Oper.txt";
            sql = "EXEC master..xp_cmdshell 'bcp elecroc..Oper out " + w3wpPath + " -c -T'";
            accessor.Execute(sql);

            w3wpPath = tempFilePath + "\\TiffTemp\\Process.txt";
            sql = "EXEC master..xp_cmdshell 'bcp elecroc..Process out " + w3wpPath + " -c -T'";
            accessor.Execute(sql);

            w3wpPath = tempFilePath + "\\TiffTemp\\Account.txt";
            sql = "EXEC master..xp_cmdshell 'bcp elecroc..Account out " + w3wpPath + " -c -T'";
            accessor.Execute(sql);

            w3wpPath = tempFilePath + "\\TiffTemp\\Jobs.txt";
            sql = "EXEC master..xp_cmdshell 'bcp elecroc..Jobs out " + w3wpPath + " -c -T'";
            accessor.Execute(sql);

            w3wpPath = tempFilePath + "\\TiffTemp\\JTPs.txt";
            sql = "EXEC master..xp_cmdshell 'bcp elecroc..JTPs out " + w3wpPath + " -c -T'";
            accessor.Execute(sql);
            #endregion
        }

        /// <summary>
        /// Writes the request body to a file in the TiffTemp folder, so a large file can be sent in
        /// several requests. mode "0" creates or truncates the file; any other mode, or none,
        /// appends to it. So the first chunk goes with mode=0 and later chunks without it.
        /// </summary>
        private void uploadFile()
        {
            #region
            string tempFilePath = ElecrocSvc.Instance.ServerRoot;
            string fileName = tempFilePath + @"\TiffTemp\";
            string fileName2 = Request.Params.Get("name");
            // Resolves the name against TiffTemp and throws for a name that resolves outside that
            // folder or to the folder itself.
            fileName = GetTempFilePath(fileName, fileName2);
            System.IO.Stream result = null;
            string paramMode = Request.Params.Get("mode");
            if (paramMode == "0")
                result = new FileStream(fileName, FileMode.Create);
            else result = new FileStream(fileName, FileMode.Append);

            Stream sr = Request.InputStream;
            try
            {
                int i = 0;
                // Copies in 16384-byte blocks until Read returns 0. The finally block closes both
                // streams even if a write fails.
                byte[] buffer = new byte[2048 * 8];
                while ((i = sr.Read(buffer, 0, buffer.Length)) > 0)
                {
                    result.Write(buffer, 0, i);
                }
            }
            finally
            {
                sr.Close();
                if (result != null)
                    result.Close();
            }
            #endregion

            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Builds the path by plain string concatenation, so callers must pass a folder ending in a
        /// separator. It rejects results that do not start with the folder's full path
        /// (case-insensitive) or that resolve to the folder itself. With folder "C:\r\B\", the name
        /// "..\x" resolves to "C:\r\x" and throws; a null or empty name resolves to the folder and
        /// also throws.
        /// </summary>
        private static string GetTempFilePath(string folder, string name)
        {
            string baseDir = Path.GetFullPath(folder);
            string fullPath = Path.GetFullPath(folder + name);
            if (fullPath.Length <= baseDir.Length || !fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid file name: " + name);
            }
            return fullPath;
        }

        /// <summary>
        /// Creates the ElecrocBak database and five tables if they are missing. Then, in the order
        /// RunInfo, Process, Oper, Jobs, Account, it empties each table and bulk-loads it with bcp
        /// from the matching TiffTemp text file, as written by bakDataTable.
        /// </summary>
        private void restoreDataToDB()
        {
            #region
            string tempFilePath = ElecrocSvc.Instance.ServerRoot;
            AccessDB accessor = AccessDB.CreateInstance();

            // The creation checks run on every call, and existing tables keep whatever columns
            // they already have.
            String sql = "if not exists(select dbid from master..sysdatabases where name ='ElecrocBak') begin create database ElecrocBak end";
            accessor.Execute(sql);

            // This Oper table has an ID identity column, and the Process table below has
            // ParentProcID. The table definitions in restoreDataTable have neither, so the columns
            // depend on which action first creates the tables.
            string sql1 = "if not exists(select id from ElecrocBak"
            + "..sysobjects where name = 'Oper') begin create table ElecrocBak"
            + @"..Oper(JobID int NOT NULL,ProcessID int NOT NULL,OperID int NOT NULL, JTPID int NOT NULL, SubmitTime datetime NOT NULL, Progress char (64) COLLATE Chinese_PRC_CI_AS NULL, Status tinyint NOT NULL, Priority tinyint NOT NULL, UpdatePrioTime datetime NOT NULL, Reserved int NOT NULL, OverTime datetime NULL, [ID] [int] IDENTITY(1," +
            "1) NOT NULL) end";

            accessor.Execute(sql1);

            string sql2 = "if not exists (select id from ElecrocBak"
            + "..sysobjects where name = 'Process') begin create table ElecrocBak"
            + @"..Process(ProcessID int NOT NULL, JobID int NOT NULL, SubmitTime datetime NOT NULL, EndTime datetime NULL, Priority tinyint NOT NULL, UpdatePrioTime datetime NOT NULL, OpsCount int NOT NULL, CancelTag tinyint NOT NULL, ErrorTag tinyint NOT NULL, FinishTag tinyint NOT NULL, Reserved int NOT NULL, FromWhich int NOT NULL, ParentProcID int NULL) end";
            accessor.Execute(sql2);

            string sql3 = "if not exists (select id from ElecrocBak"
            + "..sysobjects where name = 'RunInfo') begin create table ElecrocBak"
            + @"..RunInfo(InfoID int  NOT NULL, JobID int NOT NULL, ProcessID int NOT NULL, JTPID int NOT NULL, SubModule char(16) COLLATE Chinese_PRC_CI_AS NULL, ReportTime datetime NOT NULL, Quality tinyint NOT NULL, Des nchar(256) COLLATE Chinese_PRC_CI_AS NULL) end";
            accessor.Execute(sql3);

            string sql4 = "if not exists (select id from ElecrocBak"
            + "..sysobjects where name = 'Jobs') begin create table ElecrocBak"
            + @"..Jobs(JobID int NOT NULL,JobName nchar (32) COLLATE Chinese_PRC_CI_AS NOT NULL, brdStatus int NOT NULL, CreateTime datetime NOT NULL, UserID int NOT NULL, Comment nvarchar (4000) COLLATE Chinese_PRC_CI_AS NULL, Reserved int NOT NULL, JobBillNo nchar (32) COLLATE Chinese_PRC_CI_AS NULL, ContractNo nchar (128) COLLATE Chinese_PRC_CI_AS NULL, CustomName nchar (32) COLLATE Chinese_PRC_CI_AS NULL, PlanFinishTime datetime NULL, Users nchar (256) COLLATE Chinese_PRC_CI_AS NULL, Creator nchar (256) COLLATE Chinese_PRC_CI_AS NULL, Status nchar (32) COLLATE Chinese_PRC_CI_AS NULL, HFStatus tinyint NULL, HFFilter nchar (130) COLLATE Chinese_PRC_CI_AS NULL, HFPriorty tinyint NULL) end";
            accessor.Execute(sql4);

            string sql5 = "if not exists (select id from ElecrocBak"
            + "..sysobjects where name = 'Account') begin create table ElecrocBak"
            + @"..Account(UserID int NOT NULL,UserName nchar (256) COLLATE Chinese_PRC_CI_AS NOT NULL, UserPassword nchar (256) COLLATE Chinese_PRC_CI_AS NOT NULL, UserRole nchar (256) COLLATE Chinese_PRC_CI_AS NOT NULL, UserComment nchar (1024) COLLATE Chinese_PRC_CI_AS NOT NULL, UserCreateTime datetime NOT NULL, UsersLastModifyTime datetime NULL, UserOnline tinyint NOT NULL, UserPermission nchar (512) COLLATE Chinese_PRC_CI_AS NULL) end ";
            accessor.Execute(sql5);

            // The JTPs table exported by bakDataTable is not in this list, so it is not reloaded
            // here.
            string[] tabArray = new string[] { "RunInfo", "Process", "Oper", 
            "Jobs", "Account"};
            foreach (string ele in tabArray)
            {
                // Each table is emptied right before its load, so the load replaces the rows
                // rather than adding to them.
                string sql10 = "delete ElecrocBak.." + ele;
                accessor.Execute(sql10);

                string w3wpPath = tempFilePath + "\\TiffTemp\\" + ele + ".txt";
                string sql11 = "EXEC master..xp_cmdshell 'bcp elecrocbak.." + ele + " in " + w3wpPath + " -c -T'";
                accessor.ExecuteCall(sql11);
            }
            #endregion
            Response.Output.WriteLine("0");

        }

        /// <summary>
        /// Handles one upload chunk the same way uploadFile does, then writes 0. It then creates
        /// the database and tables if missing and reloads all five tables from their TiffTemp
        /// files. This happens on every request, whatever the mode, so each chunk triggers a full
        /// reload.
        /// </summary>
        private void restoreDataTable()
        {
            #region
            string tempFilePath = ElecrocSvc.Instance.ServerRoot;
            string fileName = tempFilePath + @"\TiffTemp\";
            string fileName2 = Request.Params.Get("name");
            fileName = GetTempFilePath(fileName, fileName2);
            System.IO.Stream result = null;
            string paramMode = Request.Params.Get("mode");
            if (paramMode == "0")
                result = new FileStream(fileName, FileMode.Create);
            else result = new FileStream(fileName, FileMode.Append);

            Stream sr = Request.InputStream;
            try
            {
                int i = 0;
                byte[] buffer = new byte[2048 * 8];
                while ((i = sr.Read(buffer, 0, buffer.Length)) > 0)
                {
                    result.Write(buffer, 0, i);
                }
            }
            finally
            {
                sr.Close();
                if (result != null)
                    result.Close();
            }

            Response.Output.WriteLine("0");
            AccessDB accessor = AccessDB.CreateInstance();

            // The 0 status line is written before the database work, so a failure after this point
            // still goes through Page_Load's catch, which clears the response and writes -1.
            String sql = "if not exists(select dbid from master..sysdatabases where name ='ElecrocBak') begin create database ElecrocBak end";
            accessor.Execute(sql);

            string sql1 = "if not exists(select id from ElecrocBak"
            + "..sysobjects where name = 'Oper') begin create table ElecrocBak"
            + @"..Oper(JobID int NOT NULL,ProcessID int NOT NULL,OperID int NOT NULL, JTPID int NOT NULL, SubmitTime datetime NOT NULL, Progress char (64) COLLATE Chinese_PRC_CI_AS NULL, Status tinyint NOT NULL, Priority tinyint NOT NULL, UpdatePrioTime datetime NOT NULL, Reserved int NOT NULL, OverTime datetime NULL) end";

            accessor.Execute(sql1);

            string sql2 = "if not exists (select id from ElecrocBak"
            + "..sysobjects where name = 'Process') begin create table ElecrocBak"
            + @"..Process(ProcessID int NOT NULL, JobID int NOT NULL, SubmitTime datetime NOT NULL, EndTime datetime NULL, Priority tinyint NOT NULL, UpdatePrioTime datetime NOT NULL, OpsCount int NOT NULL, CancelTag tinyint NOT NULL, ErrorTag tinyint NOT NULL, FinishTag tinyint NOT NULL, Reserved int NOT NULL, FromWhich int NOT NULL) end";
            accessor.Execute(sql2);

            string sql3 = "if not exists (select id from ElecrocBak"
            + "..sysobjects where name = 'RunInfo') begin create table ElecrocBak"
            + @"..RunInfo(InfoID int  NOT NULL, JobID int NOT NULL, ProcessID int NOT NULL, JTPID int NOT NULL, SubModule char(16) COLLATE Chinese_PRC_CI_AS NULL, ReportTime datetime NOT NULL, Quality tinyint NOT NULL, Des nchar(256) COLLATE Chinese_PRC_CI_AS NULL) end";
            accessor.Execute(sql3);

            string sql4 = "if not exists (select id from ElecrocBak"
            + "..sysobjects where name = 'Jobs') begin create table ElecrocBak"
            + @"..Jobs(JobID int NOT NULL,JobName nchar (32) COLLATE Chinese_PRC_CI_AS NOT NULL, brdStatus int NOT NULL, CreateTime datetime NOT NULL, UserID int NOT NULL, Comment nvarchar (4000) COLLATE Chinese_PRC_CI_AS NULL, Reserved int NOT NULL, JobBillNo nchar (32) COLLATE Chinese_PRC_CI_AS NULL, ContractNo nchar (128) COLLATE Chinese_PRC_CI_AS NULL, CustomName nchar (32) COLLATE Chinese_PRC_CI_AS NULL, PlanFinishTime datetime NULL, Users nchar (256) COLLATE Chinese_PRC_CI_AS NULL, Creator nchar (256) COLLATE Chinese_PRC_CI_AS NULL, Status nchar (32) COLLATE Chinese_PRC_CI_AS NULL, HFStatus tinyint NULL, HFFilter nchar (130) COLLATE Chinese_PRC_CI_AS NULL, HFPriorty tinyint NULL) end";
            accessor.Execute(sql4);

            string sql5 = "if not exists (select id from ElecrocBak"
            + "..sysobjects where name = 'Account') begin create table ElecrocBak"
            + @"..Account(UserID int NOT NULL,UserName nchar (256) COLLATE Chinese_PRC_CI_AS NOT NULL, UserPassword nchar (256) COLLATE Chinese_PRC_CI_AS NOT NULL, UserRole nchar (256) COLLATE Chinese_PRC_CI_AS NOT NULL, UserComment nchar (1024) COLLATE Chinese_PRC_CI_AS NOT NULL, UserCreateTime datetime NOT NULL, UsersLastModifyTime datetime NULL, UserOnline tinyint NOT NULL, UserPermission nchar (512) COLLATE Chinese_PRC_CI_AS NULL) end ";
            accessor.Execute(sql5);

            // Each table is emptied before bcp loads its file, so the table ends up holding only
            // the file's rows; the order is RunInfo, Process, Oper, Jobs, Account.
            string sql6 = "delete ElecrocBak..RunInfo";
            accessor.Execute(sql6);
            string w3wpPath = tempFilePath + "\\TiffTemp\\RunInfo.txt";
            string sql7 = "EXEC master..xp_cmdshell 'bcp elecrocbak..RunInfo in " + w3wpPath + " -c -T'";
            accessor.Execute(sql7);

            sql6 = "delete ElecrocBak..Process";
            accessor.Execute(sql6);
            w3wpPath = tempFilePath + "\\TiffTemp\\Process.txt";
            sql7 = "EXEC master..xp_cmdshell 'bcp elecrocbak..Process in " + w3wpPath + " -c -T'";
            accessor.Execute(sql7);

            sql6 = "delete ElecrocBak..Oper";
            accessor.Execute(sql6);
            w3wpPath = tempFilePath + "\\TiffTemp\\Oper.txt";
            sql7 = "EXEC master..xp_cmdshell 'bcp elecrocbak..Oper in " + w3wpPath + " -c -T'";
            accessor.Execute(sql7);

            sql6 = "delete ElecrocBak..Jobs";
            accessor.Execute(sql6);
            w3wpPath = tempFilePath + "\\TiffTemp\\Jobs.txt";
            sql7 = "EXEC master..xp_cmdshell 'bcp elecrocbak..Jobs in " + w3wpPath + " -c -T'";
            accessor.Execute(sql7);

            sql6 = "delete ElecrocBak..Account";
            accessor.Execute(sql6);
            w3wpPath = tempFilePath + "\\TiffTemp\\Account.txt";
            sql7 = "EXEC master..xp_cmdshell 'bcp elecrocbak..Account in " + w3wpPath + " -c -T'";
            accessor.Execute(sql7);
            #endregion
        }
        /// <summary>
        /// Asks for the process state by job and process ID, then writes three lines after the
        /// leading 0: the finish tag, the cancel tag and the error tag, in that order.
        /// </summary>
        private void GetProcessState()
        {
            int jobID = Int32.Parse(Request.Params.Get("jobID"));
            int processID = Int32.Parse(Request.Params.Get("processID"));
            int type = Int32.Parse(Request.Params.Get("type"));
            RetProcessState pro = ClientExtension.Request<RetProcessState>(new GetProcessState
            {
                JobID = jobID,
                ProcessID = processID,
                Type = type //0：dbo.process表；1：elecrocbak.dbo.process表
            });

            Response.Output.WriteLine(pro.FinishTag.ToString());
            Response.Output.WriteLine(pro.CancleTag.ToString());
            Response.Output.WriteLine(pro.ErrorTag.ToString());
        }

        /// <summary>
        /// Gathers spot-color entries from the pages listed in resID, separated by "|". The output
        /// starts with the four process color names, followed by one entry for each spot name, and
        /// every entry ends with a comma.
        /// </summary>
        private void GetSeparationInfo()
        {
            string resid = Request.Params["resID"];
            string[] resIDs = resid.Split('|');
            string spotInfo = string.Empty;
            string spots = "Cyan,Magenta,Yellow,Black,";
            List<string> spotList = new List<string>();
            //格式：组群名（用逗号隔开）|源（用逗号隔开）|通道（用逗号隔开）|影响的目标（用逗号隔开）|百分比（用逗号隔开）

            foreach (string id in resIDs)
            {
                IElecrocClient client = ClientSession.Client();
                RetPageInfo pageInfo = client.Request<RetPageInfo>(new GetPageInfo
                {
                    ResID = int.Parse(id)
                });
                // Each spot maps to four values, which are written as percentages in the order
                // cyan, magenta, yellow, black.
                Dictionary<string, float[]> nameArray = pageInfo.Spots;
                foreach (string name in nameArray.Keys)
                {//每个页面的分色信息当成复合页来处理
                    bool isAdded = false;
                    // Deduplicates by exact name across all pages, so a spot that appears on
                    // several pages keeps the values of the first page read.
                    foreach (string spotName in spotList)
                    {
                        if (spotName == name)
                        {//此分色已经添加信息，则不用重复添加
                            isAdded = true;
                            break;
                        }
                    }
                    if (!isAdded)
                    {
                        spotList.Add(name);
                        // Each value is multiplied by 100; for example, {0.5, 0, 0.2, 0} gives
                        // "spotName:X|source:1|cyan:50|magenta:0|yellow:20|black:0,".
                        spotInfo =
string.Format("spotName:{0}|source:1|cyan:{1}|magenta:{2}|yellow:{3}|black:{4},"
, name, nameArray[name][0] * 100, nameArray[name][1] * 100, nameArray[name][2] * 100, nameArray[name][3] * 100);
                        spots += spotInfo;
                    }
                }
            }

            Response.Output.Write(spots);
        }

        #region
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            // Page_Load is attached by InitializeComponent before the base OnInit runs, so the
            // Load event reaches it.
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
