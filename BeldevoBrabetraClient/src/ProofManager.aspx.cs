/*
 * Serves an ASP.NET page that acts as a text-protocol endpoint for proofing resources. Page_Load
 * reads the "act" parameter and dispatches to one handler. The handlers list, read, save, import,
 * export or delete tone curve files (.pcrv), spot color tables (.pspt), color correction folders
 * and driver INI files, or create a proof job. Most handlers answer with a first line "0" followed
 * by data, and any exception becomes "-1" plus the exception text. Curve and spot table writes and
 * deletes go through one static lock. Each handler that writes or deletes under a name from a
 * request parameter first checks the joined path with CheckInsideFolder.
 */
using System;
using System.Web.UI;
using System.IO;
using System.Xml;
using Beldevo.Brabetra.Client.Common;
using System.Data;
using System.Diagnostics;
using Beldevo.Brabetra.ParamAnalysis;
using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.DBSvc;
using Beldevo.Brabetra.Util;

namespace Beldevo.Brabetra.Client
{
    using Process = System.Diagnostics.Process;
    public partial class ProofManager : Page
    {
        /// <summary>
        /// Static, so one lock object is shared by every request in the application domain. It
        /// guards saving and deleting curve and spot table files and GetProofToneCurve's read, so
        /// that read does not run while another request in this process holds the lock to write or
        /// delete.
        /// </summary>
        private static object synchronizedObj = new object();
        /// <summary>
        /// INI section name that CreateProofFile and NewProofJob read every job field from.
        /// </summary>
        private const string ProofInfo = "ProofInfo";
        /// <summary>
        /// Process name matched by ResetProofNode; every running process with this name is killed
        /// there.
        /// </summary>
        private const string COLORTOOL = "ColorTools";
               
        private Job proofJob = new Job();

        /// <summary>
        /// Dispatches on the "act" request parameter. A missing act or an unrecognized value
        /// returns without writing anything. Any exception from a handler lands in the catch below,
        /// including int.Parse failures on missing or non-numeric parameters.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            string act = Request.Params.Get("act");

            if (act == null) return;

            try
            {
                if (act == "getProofCurveList") 
                {
                    GetProofCurveList();
                }
                else if (act == "addProofCurve")
                {
                    string curveName = Request.Params.Get("curveName");
                    string curveType = Request.Params.Get("curveType");
                    SaveProofCurve(curveName, curveType);
                }
                else if (act == "removeProofCurve")
                {
                    RemoveProofCurve();
                }
                else if (act == "getProofSpotFileList")//获取专色表列表
                {
                    GetSpotTableList();
                }
                else if (act == "getSpotTableData")
                {
                    GetSpotTableData();
                }
                else if(act == "saveColorTools") //保存色彩工具
                {
                    SaveColorTools();
                }
                else if (act == "saveProofSpotTable")
                {
                    string tableName = Request.Params.Get("tableName");
                    SaveProofSpotTable(tableName);
                }
				else if (act == "getToneCurveList")
                {
                    GetToneCurveList();
                }
                else if (act == "getProofToneCurve")
                {
                    GetProofToneCurve();
                }
                else if (act == "getColorCorrectionlist")
                {
                    GetColorCorrectionList();
                }
                else if (act == "getColorCorrection")
                {
                    GetColorCorrectionParam();
                }
                else if (act == "delProofSpotTable")
                {
                    RemoveProofSpotTable();
                }              
                else if(act == "checkExists") //检查专色表是否存在
                {
                    CheckSpotTableExists();
                }
                else if (act == "importProofSpotTable")
                {
                    ImportProofSpotTable();
                }
                else if (act == "exportProofSpotTable") 
                {
                    ExportProofSpotTable();
                }
                else if (act == "checkProofCurveExists")
                {
                    CheckProofCurveExists();
                }
                else if (act == "importProofCurve")
                {
                    ImportProofCurve();
                }
                else if (act == "exportProofCurve")
                {
                    ExportProofCurve();
                }
                else if(act == "getProofDevice")
                {
                    GetProofDevice();
                }
                else if(act == "getAllCCInfo")
                {
                    GetAllCCInfo();
                }
                else if (act == "checkCCExists")
                {
                    CheckCCExists();
                }
                else if (act == "checkjobexist")
                {
                    JobIsExist();
                }
                else if (act == "removeCC")
                {
                    RemoveCC();
                }
                else if (act == "reset")
                {
                    ResetProofNode();
                }
                else if (act == "importCC")
                {
                    ImportCC();
                }
                else if (act == "listCC") 
                {
                    ListCC();
                }
                else if(act == "getCCSize")
                {
                    GetCCSize();
                }
                else if (act == "getPaperWhite")
                {
                    // getPaperWhite writes no status line itself, so its "0" is written here
                    // before its [PaperWhite] section.
                    Response.Output.WriteLine("0");
                    getPaperWhite();
                }
                else if(act == "getProofDriver") 
                {
                    GetProofDriver();
                }
                else if (act == "createprooffile") 
                { 
                    CreateProofFile();
                }
                else if (act == "getColorToolsPath")
                {
                    ColorToolsInstallDir();
                }
                else if (act == "getColorToolsInfo")
                {
                    GetColorToolsInfo();
                }                
            }
            catch(Exception ex)
            {
                // ClearContent discards whatever the handler had already buffered, such as a
                // leading "0". The client then sees "-1" as the first line, followed by the
                // exception's ToString text.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex);
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; for example
        /// it's becomes it''s. Null is returned unchanged, and string concatenation then turns it
        /// into an empty literal.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Throws ArgumentException unless path resolves to a location below baseDir. The base is
        /// expanded with GetFullPath, stripped of trailing separators and given exactly one, so
        /// C:\data and C:\data\ both become C:\data\; an empty baseDir means the current directory.
        /// The test is a case-insensitive prefix match, so C:\data\..\x.pcrv resolves to C:\x.pcrv
        /// and is rejected. The base folder itself without a trailing separator is also rejected.
        /// The exception reaches Page_Load and becomes a "-1" response.
        /// </summary>
        private static void CheckInsideFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid path: " + path);
            }
        }

        /// <summary>
        /// Lists the *.pcrv files in the directory for the requested curve type, one line per file
        /// as name@time. The time is the file's last write time formatted by DateTimeUtils.
        /// </summary>
        private void GetProofCurveList()
        {
            string curveType = Request.Params.Get("curveType");
            string dir = CurveConst.GetProofToneCurveDir(curveType);
            string[] files = Directory.GetFiles(dir, "*.pcrv");
            Response.Output.WriteLine("0");
            foreach (string file in files) 
            {
                FileInfo info = new FileInfo(file);
                // Only the last extension is dropped, so Gray.v2.pcrv is listed as Gray.v2.
                int iPos = info.Name.LastIndexOf('.');
                Response.Output.WriteLine(info.Name.Substring(0, iPos) + "@" + DateTimeUtils.FormatTime(info.LastWriteTime));
            }
        }
        /// <summary>
        /// Writes the configured ColorTools InstallDir value, or an empty string when unset, with
        /// no "0" status line in front of it.
        /// </summary>
        private void ColorToolsInstallDir()
        {
            string xmlSetting = ServerConfig.ColorToolsValue<string>("InstallDir", string.Empty);
            Response.Output.Write(xmlSetting);
        }

        /// <summary>
        /// Performs the same steps as SaveColorTools: it replaces ServerRoot\SysData\params.ini
        /// with the INI content posted in the request body. "0" is written first, without a line
        /// break, before any file work starts.
        /// </summary>
        private void GetColorToolsInfo()
        {
            Response.Output.Write("0");
            string color_path = ElecrocSvc.Instance.ServerRoot + "\\SysData\\";
            string m_path = Path.Combine(color_path, "params.ini");
            if (File.Exists(m_path))
                File.Delete(m_path);
            // The file is deleted and recreated empty, so the reader below opens an existing,
            // empty file.
            FileStream fs = File.Create(m_path);
            fs.Close();
            using (StreamReader stream = new StreamReader(m_path, System.Text.Encoding.ASCII))
            {
                StreamReader m_stream = new StreamReader(Request.InputStream);
                INIFileAccessor INIFile = new INIFileAccessor(m_stream);
                // The reader is closed before the writer opens the same path. StreamReader holds
                // the file with read-only sharing, and leaving it open would make the StreamWriter
                // constructor fail with an IOException.
                stream.Close();
                using (StreamWriter w = new StreamWriter(m_path, false, System.Text.Encoding.ASCII))
                {
                    // The INI is re-serialized in ASCII, so any non-ASCII character in the posted
                    // values is written as '?'.
                    INIFile.SaveToStream(w);
                    w.Close();
                }
            }
        }
       
        /// <summary>
        /// Looks up the job named Proof_ plus the jtpname parameter; jtpname A1 gives Proof_A1. It
        /// writes that job's jobid, or the text JOB NOT EXIST! when no row matches, and uses only
        /// the first returned row when several match. No "0" status line is sent, and ClearContent
        /// drops anything buffered before.
        /// </summary>
        private void JobIsExist()
        {
            string jtpname = Request.Params.Get("jtpname");
            string newjobname = string.Format("Proof_{0}", jtpname);
            string strSql = "SELECT jobid FROM jobs Where jobname = N'" + EscapeSqlLiteral(newjobname) + "'";
            DBSvc.AccessDB item = DBSvc.AccessDB.CreateInstance();
            DataSet ds = new DataSet();
            item.FillDataSet(ds, "Jobs", strSql);
            DataTable lstJobs = ds.Tables[0];
            string id = "JOB NOT EXIST!";
            if (lstJobs.Rows.Count > 0)
            {
                DataRow row = lstJobs.Rows[0];
                id = row[0].ToString().Trim();
            }
            Response.ClearContent();
            Response.Output.WriteLine(id);
        }

        private void GetToneCurveList()
        {
            string dir = CurveConst.GetProofToneCurveDir("PROOF_TONE_CMYK");
            string[] files = Directory.GetFiles(dir, "*.pcrv");
            Response.Output.WriteLine("0");
            foreach (string file in files)
            {
                FileInfo info = new FileInfo(file);
                int iPos = info.Name.LastIndexOf('.');
                Response.Output.WriteLine(info.Name.Substring(0, iPos));
            }
        }

        /// <summary>
        /// Parses the request body as XML before anything touches disk, so a malformed body throws
        /// and no file is written. The target path is then checked to stay inside the curve type
        /// directory. The file is written under the shared lock as indented UTF-8 XML, replacing
        /// any existing file of that name.
        /// </summary>
        private void SaveProofCurve(string curveName,string curveType) 
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(Request.InputStream);
            XmlElement root = xml.DocumentElement;

            string curveFilePath = CurveConst.GetProofToneCurveDir(curveType) + curveName + ".pcrv";
            CheckInsideFolder(CurveConst.GetProofToneCurveDir(curveType), curveFilePath);
            lock (synchronizedObj)
            {                
                using (XmlTextWriter xmlWrite = new XmlTextWriter(curveFilePath, System.Text.Encoding.UTF8))
                {
                    xmlWrite.Formatting = Formatting.Indented;
                    xml.WriteContentTo(xmlWrite);
                }
            }
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Deletes the named curve file under the shared lock after the containment check.
        /// File.Delete does not throw for an absent file, so removing a missing curve still answers
        /// "0".
        /// </summary>
        private void RemoveProofCurve() 
        {
            string curveType = Request.Params.Get("curveType");
            string curveName = Request.Params.Get("curveName");
            string dir = CurveConst.GetProofToneCurveDir(curveType);
            string filePath = dir + curveName + ".pcrv";
            CheckInsideFolder(dir, filePath);
            lock (synchronizedObj)
            {
                File.Delete(filePath);
            }
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Same name@time format as GetProofCurveList, for the *.pspt files in the spot table
        /// directory.
        /// </summary>
        private void GetSpotTableList() 
        {
            Response.Output.WriteLine("0");
            string dir = SpotConst.GetProofSpotTableDir();
            string[] files = Directory.GetFiles(dir, "*.pspt");
            foreach (string file in files)
            {
                FileInfo info = new System.IO.FileInfo(file);
                int iPos = info.Name.LastIndexOf('.');
                Response.Output.WriteLine(info.Name.Substring(0, iPos) + "@" + DateTimeUtils.FormatTime(info.LastWriteTime));
            }
        }

        /// <summary>
        /// Streams the file tableName + ".spt" from the spot table directory through
        /// IOUtils.WriteTxtFileToStream, with no status line of its own.
        /// </summary>
        private void GetSpotTableData()
        {
            string tableName = Request.Params.Get("tableName") + ".spt";
            string filePath = SpotConst.GetProofSpotTableDir() + tableName;
            IOUtils.WriteTxtFileToStream(filePath,Response.Output);
        }
        /// <summary>
        /// Replaces ServerRoot\SysData\params.ini with the INI text posted in the request body,
        /// re-serialized through INIFileAccessor in ASCII. "0" is written first without a line
        /// break, so a later exception is reported by Page_Load after clearing it.
        /// </summary>
        private void SaveColorTools() 
        {
            Response.Output.Write("0");
            string color_path = ElecrocSvc.Instance.ServerRoot + "\\SysData\\";
            string m_path = Path.Combine(color_path, "params.ini");
            if (File.Exists(m_path))
                File.Delete(m_path);
            FileStream fs = File.Create(m_path);
            fs.Close();
            using (StreamReader stream = new StreamReader(m_path, System.Text.Encoding.ASCII))
            {
                StreamReader m_stream = new StreamReader(Request.InputStream);
                INIFileAccessor INIFile = new INIFileAccessor(m_stream);
                // Closed before the writer reopens params.ini, for the same sharing reason as in
                // GetColorToolsInfo.
                stream.Close();
                using (StreamWriter w = new StreamWriter(m_path, false, System.Text.Encoding.ASCII))
                {
                    INIFile.SaveToStream(w);
                    w.Close();
                }
            }
        }
        /// <summary>
        /// Works like SaveProofCurve, for spot tables. The XML is parsed first and the path is
        /// checked to stay in the spot table directory. The file is then written as indented UTF-8
        /// under the shared lock, overwriting any file of that name.
        /// </summary>
        private void SaveProofSpotTable(string spotTableName) 
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(Request.InputStream);
            string tableFilePath = SpotConst.GetProofSpotTableDir() + spotTableName + ".pspt";
            CheckInsideFolder(SpotConst.GetProofSpotTableDir(), tableFilePath);
            lock (synchronizedObj)
            {
                using (XmlTextWriter xmlWrite = new XmlTextWriter(tableFilePath, System.Text.Encoding.UTF8))
                {
                    xmlWrite.Formatting = Formatting.Indented;
                    xml.WriteContentTo(xmlWrite);
                }
            }
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Deletes tableName.pspt under the shared lock after the containment check; a missing file
        /// still answers "0".
        /// </summary>
        private void RemoveProofSpotTable()
        {
            string tableName = Request.Params.Get("tableName");
            CheckInsideFolder(SpotConst.GetProofSpotTableDir(), SpotConst.GetProofSpotTableDir() + tableName + ".pspt");
            lock (synchronizedObj)
            {
                File.Delete(SpotConst.GetProofSpotTableDir() + tableName + ".pspt");
            }
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Streams the curve file under the shared lock, so it is not read while SaveProofCurve or
        /// RemoveProofCurve holds the lock.
        /// </summary>
        private void GetProofToneCurve()
        {
            string curveName = Request.Params.Get("curveName");
            string curveType = Request.Params.Get("curveType");
            string curveFilePath = CurveConst.GetProofToneCurveDir(curveType) + curveName + ".pcrv";
            lock (synchronizedObj)
            {
                IOUtils.WriteTxtFileToStream(curveFilePath, Response.Output);
            }
        }

        /// <summary>
        /// Writes "0", then the name of each subdirectory of the color correction directory joined
        /// directly with jtpID; jtpID 7 gives that directory followed by 7. A missing folder makes
        /// GetDirectories throw after the "0", which Page_Load clears.
        /// </summary>
        private void GetColorCorrectionList()
        {
            string jtpID = Request.Params.Get("jtpID");
            string ccRoot = ColorConst.GetColorCorrectionDir() + jtpID;
            DirectoryInfo ccRootInfo = new DirectoryInfo(ccRoot);
            Response.Output.WriteLine("0");

            foreach (DirectoryInfo info in ccRootInfo.GetDirectories())
            {
                Response.Output.WriteLine(info.Name);
            }
        }

        /// <summary>
        /// A null result from GetCMFUtil.getCMFInfo for ccName, jtpID and path answers "-1" with no
        /// exception text. Otherwise the answer is "0" followed by the INI content.
        /// </summary>
        private void GetColorCorrectionParam()
        {
            string ccName = Request.Params.Get("ccName");
            string jtpID = Request.Params.Get("jtpID");
            string path = Request.Params.Get("path");
            INIFileAccessor iniFile = GetCMFUtil.getCMFInfo(ccName, jtpID,path);
            if (iniFile == null)
            {
                Response.Output.WriteLine("-1");
                return;
            }
            Response.Output.WriteLine("0");
            iniFile.SaveToStream(Response.Output);
        }

        /// <summary>
        /// Asks the service for the JTP's properties and reads Parameters/Device from the INI file
        /// named by ret.Props. Only when a device is set does it request the white point for that
        /// device and the ccName folder. Each value is followed by a space, so values 1.5 and 2
        /// give "originalWhitePoint=1.5 2 ". Without a device only the "0" written by Page_Load is
        /// sent; a non-integer jtpID makes int.Parse throw.
        /// </summary>
        private void getPaperWhite() 
        {
            string ccName = Request.Params.Get("ccName");
            string JTPId = Request.Params.Get("jtpID");


            // The using block disposes the client after both requests.
            using (ElecrocClientClient client = new ElecrocClientClient())
            {
                var ret = client.Request<RetJTPProps>(new LoadJTPProps()
                {
                    isUpdate = false,
                    JTPID = int.Parse(JTPId),
                });
                string ccFilePath = ret.Props;
                INIFileAccessor ccFile = new INIFileAccessor(ccFilePath);
                string device = ccFile.GetValue("Parameters", "Device");

                if (device != null)
                {
                    // ColorSolutionPath is the color correction directory, then JTPId, a
                    // backslash, ccName and a trailing backslash.
                    float[] x = client.Request<RetWhitePoint>(new WhitePointMsg()
                    {
                        JTPID = int.Parse(JTPId),
                        DeviceName = device,
                        ColorSolutionPath = ColorConst.GetColorCorrectionDir() + JTPId + "\\" + ccName+ "\\",
                    }).Value;

                    Response.Output.WriteLine("[PaperWhite]");
                    Response.Output.Write("originalWhitePoint=");
                    foreach (var item in x)
                    {
                        float tmp = item;
                        Response.Output.Write(tmp+" ");                     
                    }
                    Response.Output.WriteLine();
                }
            }
        }
        

        /// <summary>
        /// Reads a [ProofInfo] INI from the request body and creates the job with NewProofJob,
        /// which also writes the response. It then loads the Ticket value into the new job's ticket
        /// for JtpID. The reader is closed only after every value has been taken from iniFile.
        /// </summary>
        private void CreateProofFile() 
        {
            int JobID = -1;
            StreamReader reader = new StreamReader(Request.InputStream);
            INIFileAccessor iniFile = new INIFileAccessor(reader);
            NewProofJob(iniFile, out JobID);

            // JtpID defaults to "0" when absent. A non-numeric value throws here, after the job
            // has already been created.
            int jtpID = int.Parse(iniFile.GetValue(ProofInfo, "JtpID", "0"));
            string ticketContent = iniFile.GetValue(ProofInfo, "Ticket", "");

            JobSvc.JobService job = new JobSvc.JobService(JobID);
            job.Ticket.LoadProofTicket(ticketContent, jtpID);

            reader.Close();//关闭Request.InputStream输入流
        }

        /// <summary>
        /// Builds a CreateJob command from the [ProofInfo] values, each quoted and escaped with
        /// EscapeSqlLiteral; the positional literals around them are passed as written. Execution
        /// is serialized by locking on typeof(Job), then the job is read back by name. With several
        /// jobs of that name, Rows[0] is whichever row the query returns first; with none, Rows[0]
        /// throws. SaveJobInfo, refreshMap and the CreateJob FileOp then follow, in that order.
        /// </summary>
        private void NewProofJob(INIFileAccessor iniFile,out int JobID)
        {
            //从请求流中读取Job信息
            string jobName = iniFile.GetValue(ProofInfo, "JobName", "");
            string comment = iniFile.GetValue(ProofInfo, "Comment", "");
            string creator = iniFile.GetValue(ProofInfo, "Creator", "");
            string billNo = iniFile.GetValue(ProofInfo, "JobBillNo", "");
            string contractNo = iniFile.GetValue(ProofInfo, "ContractNo", "");
            string customName = iniFile.GetValue(ProofInfo, "CustomName", "");
            string finishTime = iniFile.GetValue(ProofInfo, "PlanFinishTime", "");
            string userId = iniFile.GetValue(ProofInfo, "UserID", "");
            DateTime createTime = DateTime.Now;

            //创建作业
            string newJob = "CreateJob 1," + "N'" + EscapeSqlLiteral(jobName) + "'," + "001,N'" + EscapeSqlLiteral(comment) + "',"
                                           + "N'" + EscapeSqlLiteral(billNo) + "'," + "N'" + EscapeSqlLiteral(contractNo) + "'," + "N'" + EscapeSqlLiteral(customName) + "'," + "'" + EscapeSqlLiteral(finishTime) + "'," + "'" + EscapeSqlLiteral(userId) + "'," + "N'" + EscapeSqlLiteral(creator) + "',"
                                           + "1,0";

            DBSvc.AccessDB db = null;
            lock (typeof(Job))
            {
                db = DBSvc.AccessDB.CreateInstance();
                db.Execute(newJob);//创建作业
            }
            
            DataSet ds = new DataSet();
            string selectSql = "SELECT * FROM jobs Where jobname = N'" + EscapeSqlLiteral(jobName) + "'";//获取刚才创建的作业
            db.FillDataSet(ds, "jobs", selectSql);
            DataTable table = ds.Tables[0];
            DataRow row = table.Rows[0];
            string tempID = row["JobID"].ToString();
            JobID = int.Parse(tempID);

            //写入作业信息
            SaveJobInfo(row);                        
            DBSvc.ProcessList.refreshMap();

            //创建作业目录
            string[] param = new string[2];
            // param[0] is the job id as text and param[1] the job name, the order in which they
            // are passed to FileOp CreateJob here.
            param[0] = tempID;
            param[1] = jobName;
            var operation = new FileOp(FileOpEnum.CreateJob, param);
            ElecrocSvc.Instance.ProcessService(operation);
            
        }        

        /// <summary>
        /// Sends "0" and a [JobInfo] section to the response, then writes the same section to
        /// jobinfo.ini in the job's PathRoot. The directory is created if missing, and an existing
        /// file is overwritten. The file name is appended to PathRoot without adding a separator.
        /// </summary>
        public void SaveJobInfo(DataRow row)
        {
            Response.Write("0\n");
            Response.Output.WriteLine("[JobInfo]");
            WriteJobInfo(Response.Output, row, false);//在标准输出写入

            // This is a direct cast, so the JobID column must hold an int.
            int jobId = (int)row["JobID"];
            string pathRoot = new Beldevo.Brabetra.JobSvc.JobService(jobId).PathRoot;
            DirectoryInfo dir = new DirectoryInfo(pathRoot);
            if (!dir.Exists)
            {
                System.IO.Directory.CreateDirectory(pathRoot);
            }
            string iniPath = pathRoot + "jobinfo.ini";//Job目录下创建jobinfo.ini文件，添加[JobInfo]信息
            StreamWriter writer = new StreamWriter(iniPath);
            writer.WriteLine("[JobInfo]");
            WriteJobInfo(writer, row, false);
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Writes the nine JobInfo keys as key=value lines. CreateTime and PlanFinishTime are
        /// parsed from the row's text with the current culture and rewritten in the invariant
        /// yyyy-MM-dd HH:mm:ss form with a 24-hour clock. With isLoadFile true, JobBillNo, Comment,
        /// CustomName and ContractNo come from the existing jobinfo.ini, falling back to the row on
        /// any exception. Both calls in SaveJobInfo pass false.
        /// </summary>
        private void WriteJobInfo(TextWriter writer, DataRow row, bool isLoadFile)
        {
            int JobID = (int)row["JobID"];
            string JobName = row["JobName"].ToString().Trim();
            string Creator = row["Creator"].ToString().Trim();
            string CustomName = row["CustomName"].ToString().Trim();
            string createTimeStr = row["CreateTime"].ToString().Trim();
            DateTime createTime = DateTime.Parse(createTimeStr);
            string CreateTime = createTime.ToString("yyyy-MM-dd HH:mm:ss",
                System.Globalization.DateTimeFormatInfo.InvariantInfo);
            string JobBillNo = null, Comment = null, ContractNo = null;
            string planFinishTimeStr = row["PlanFinishTime"].ToString().Trim();
            DateTime planFinishTime = DateTime.Parse(planFinishTimeStr);
            string PlanFinishTime = planFinishTime.ToString("yyyy-MM-dd HH:mm:ss",
                System.Globalization.DateTimeFormatInfo.InvariantInfo);

            if (isLoadFile)
            {
                try
                {
                    string pathRoot = new Beldevo.Brabetra.JobSvc.JobService(JobID).PathRoot;
                    StreamReader StreamRead = new StreamReader(pathRoot + "jobinfo.ini");
                    INIFileAccessor iniFile = new INIFileAccessor(StreamRead);
                    JobBillNo = iniFile.GetValue("JobInfo", "JobBillNo", "");
                    Comment = iniFile.GetValue("JobInfo", "Comment", "");
                    CustomName = iniFile.GetValue("JobInfo", "CustomName", "");
                    ContractNo = iniFile.GetValue("JobInfo", "ContractNo", "");
                }
                catch
                {
                    JobBillNo = row["JobBillNo"].ToString().Trim();
                    Comment = row["Comment"].ToString().Trim();
                    CustomName = row["CustomName"].ToString().Trim();
                    ContractNo = row["ContractNo"].ToString().Trim();
                }
            }
            else
            {
                JobBillNo = row["JobBillNo"].ToString().Trim();
                Comment = row["Comment"].ToString().Trim();
                CustomName = row["CustomName"].ToString().Trim();
                ContractNo = row["ContractNo"].ToString().Trim();
            }

            writer.WriteLine("JobID=" + JobID);
            writer.WriteLine("JobName=" + JobName);
            writer.WriteLine("JobBillNo=" + JobBillNo);
            writer.WriteLine("CustomName=" + CustomName);
            writer.WriteLine("Creator=" + Creator);
            writer.WriteLine("CreateTime=" + CreateTime);
            writer.WriteLine("Comment=" + Comment);
            writer.WriteLine("ContractNo=" + ContractNo);
            writer.WriteLine("PlanFinishTime=" + PlanFinishTime);
        }

        /// <summary>
        /// Answers "0" plus the INI content of the driver file named by deviceType, read in the
        /// system default ANSI code page, or "-1" if no such file exists. The containment check
        /// runs before the existence test, so a name that resolves outside the drivers folder
        /// throws instead of answering "-1".
        /// </summary>
        private void GetProofDriver() 
        {
            string deviceType = Request.Params.Get("deviceType");            
            string filePath = ProofConst.GetProofDriversDir() + "\\" + deviceType;
            CheckInsideFolder(ProofConst.GetProofDriversDir(), filePath);
            if (File.Exists(filePath))
            {
                using (TextReader input = new StreamReader(filePath, System.Text.Encoding.Default))
                {
                    Response.Output.WriteLine("0");
                    INIFileAccessor ini = new INIFileAccessor(input);
                    ini.SaveToStream(Response.Output);
                }
            }
            else
            {
                Response.Output.WriteLine("-1");
            }            
        }

        /// <summary>
        /// Writes "0", then passes the spot table directory, the .pspt extension, the request body
        /// and Response.Output to IOUtils.CheckFileExists.
        /// </summary>
        private void CheckSpotTableExists()
        {
            Response.Output.WriteLine("0");
            string dir = SpotConst.GetProofSpotTableDir();
            IOUtils.CheckFileExists(dir, ".pspt", Request.InputStream, Response.Output);
        }

        /// <summary>
        /// Follows the same pattern as CheckSpotTableExists, for .pcrv files in the requested curve
        /// type's directory.
        /// </summary>
        private void CheckProofCurveExists ()
        {
            Response.Output.WriteLine("0");
            string curveType = Request.Params.Get("curveType");
            string dir = CurveConst.GetProofToneCurveDir(curveType);            
            IOUtils.CheckFileExists(dir, ".pcrv", Request.InputStream, Response.Output);
        }

        /// <summary>
        /// Deletes any existing file of that name, then saves the body through SaveProofSpotTable,
        /// which repeats the path check. The delete happens before the body is parsed, so a
        /// malformed XML body leaves the old table removed and the request answers "-1".
        /// </summary>
        private void ImportProofSpotTable()
        {
            string fileName = Request.Params.Get("fileName");
            string filePath = SpotConst.GetProofSpotTableDir() + fileName + ".pspt";
            CheckInsideFolder(SpotConst.GetProofSpotTableDir(), filePath);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            SaveProofSpotTable(fileName);
        }

        /// <summary>
        /// Uses the same order as ImportProofSpotTable: an existing curve file is deleted before
        /// SaveProofCurve parses the body.
        /// </summary>
        private void ImportProofCurve ()
        {
            string fileName = Request.Params.Get("fileName");
            string curveType = Request.Params.Get("curveType");
            string filePath = CurveConst.GetProofToneCurveDir(curveType) + fileName + ".pcrv";
            CheckInsideFolder(CurveConst.GetProofToneCurveDir(curveType), filePath);
            if(File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            SaveProofCurve(fileName, curveType);
        }

        /// <summary>
        /// Streams fileName.pspt from the spot table directory through
        /// IOUtils.WriteTxtFileToStream, with no status line of its own.
        /// </summary>
        private void ExportProofSpotTable()
        {
            string fileName = Request.Params.Get("fileName");
            string filePath = SpotConst.GetProofSpotTableDir() + fileName + ".pspt";
            IOUtils.WriteTxtFileToStream(filePath, Response.Output);
        }

        /// <summary>
        /// Works like ExportProofSpotTable, for the .pcrv file of the given curve type.
        /// </summary>
        private void ExportProofCurve()
        {
            string fileName = Request.Params.Get("fileName");
            string curveType = Request.Params.Get("curveType");
            string filePath = CurveConst.GetProofToneCurveDir(curveType) + fileName + ".pcrv";
            IOUtils.WriteTxtFileToStream(filePath, Response.Output);
        }

        /// <summary>
        /// Writes "0" and then one line type:id:name for each JTP in JTPList whose JtpType is 164
        /// or 165; every other type is skipped.
        /// </summary>
        private void GetProofDevice()
        {
            JTPList list = new JTPList();
            Response.Output.WriteLine("0");

            foreach (JTPClass item in list.List)
            {
                if (item.JtpType == 164 || item.JtpType == 165)
                {
                    Response.Output.WriteLine(item.JtpType + ":" + item.JtpID + ":" + item.Name);
                }
            }            
        }

        /// <summary>
        /// Lists the *.cmf files directly in the jtpID folder as name|time, keeping the extension
        /// and using | where the curve lists use @. jtpID is parsed first, so a non-numeric value
        /// fails before "0" is written.
        /// </summary>
        private void GetAllCCInfo()
        {
            int jtpID = int.Parse(Request.Params.Get("jtpID"));
            DirectoryInfo info = new DirectoryInfo(ColorConst.GetColorCorrectionDir() + jtpID);
            Response.Output.WriteLine("0");
            FileInfo[] files = info.GetFiles("*.cmf");
            foreach (FileInfo file in files)
            {
                Response.Output.WriteLine(file.Name + "|" + DateTimeUtils.FormatTime(file.LastWriteTime));
            }
        }

        /// <summary>
        /// jtpID is parsed before "0" is written. The folder, the request body and Response.Output
        /// then go to IOUtils.CheckDirExists.
        /// </summary>
        private void CheckCCExists ()
        {
            int jtpID = int.Parse(Request.Params.Get("jtpID"));
            Response.Output.WriteLine("0");
            string dir = ColorConst.GetColorCorrectionDir() + jtpID;
            IOUtils.CheckDirExists(dir, Request.InputStream, Response.Output);
        }

        /// <summary>
        /// Recursively deletes the ccName folder under the jtpID color correction directory, with
        /// all its files and subfolders, after the containment check. A missing folder makes
        /// Directory.Delete throw, which is reported as "-1".
        /// </summary>
        private void RemoveCC()
        {
            int jtpID = int.Parse(Request.Params.Get("jtpID"));
            string ccName = Request.Params.Get("ccName");
            CheckInsideFolder(ColorConst.GetColorCorrectionDir() + jtpID, ColorConst.GetColorCorrectionDir() + jtpID + "\\" + ccName);
            Directory.Delete(ColorConst.GetColorCorrectionDir() + jtpID + "\\" + ccName, true);
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Kills every running process named ColorTools, then sets CMFIsInUse="0" on the first
        /// General_Infor element anywhere in the node file; nodeID 3 opens Node3.xml in the job
        /// folder. Both ids are parsed as ints before any process is touched.
        /// </summary>
        private void ResetProofNode()
        {
            int jobID = int.Parse(Request.Params.Get("jobID"));
            int nodeID = int.Parse(Request.Params.Get("nodeID"));

            Process[] list = Process.GetProcessesByName(COLORTOOL);
            foreach (Process process in list)
            {
                process.Kill();
                // Close releases the Process object's resources after each kill.
                process.Close();
            }

            string jobPath = ElecrocSvc.JobPath(jobID);
            string jobFile = Path.Combine(jobPath, "Node" + nodeID + ".xml");
            XmlDocument xml = new XmlDocument();
            try
            {
                // A load failure is swallowed here. DocumentElement is then null and the lines
                // below throw, so the request still ends as "-1".
                xml.Load(jobFile);
            }
            catch
            {
            }

            XmlElement root = xml.DocumentElement;
            XmlElement sNode = (XmlElement)root.SelectSingleNode(".//General_Infor");
            sNode.SetAttribute("CMFIsInUse", "0");

            xml.Save(jobFile);
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Writes the request body to fileName inside the ccName folder under the jtpID color
        /// correction directory, creating the folder if needed. Two checks keep ccName inside the
        /// jtpID folder and fileName inside the ccName folder. jtpID and Remote are parsed before
        /// anything is written, so a missing or non-numeric Remote fails the request before any
        /// file changes.
        /// </summary>
        private void ImportCC()
        {
            int jtpId = int.Parse(Request.Params.Get("jtpID"));
            string ccName = Request.Params.Get("ccName");
            string fileName = Request.Params.Get("fileName");
            int Remote = int.Parse(Request.Params.Get("Remote"));
            
            string ccPath = ColorConst.GetColorCorrectionDir() + jtpId + "\\" + ccName + "\\";
            CheckInsideFolder(ColorConst.GetColorCorrectionDir() + jtpId, ccPath);
            CheckInsideFolder(ccPath, ccPath + fileName);
            if (!Directory.Exists(ccPath))
            {
                Directory.CreateDirectory(ccPath);
            }
            IOUtils.WriteDataFromStream(Request.InputStream, ccPath + fileName);
            //更改ColorSet.ini文件
            if ("ColorSet.ini".CompareTo(fileName) == 0)
            {
                string IniFilePath = ColorConst.GetColorCorrectionDir() + jtpId + "\\" + ccName + "\\ColorSet.ini";
                INIClass IniClass = new INIClass(IniFilePath);
                if (Remote == 1)
                {
                    IniClass.IniWriteValue("General_Infor", "Remote", "1");
                }
                else
                {
                    IniClass.IniWriteValue("General_Infor", "Remote", "0");
                }
               
            }
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Writes "0" and, when the ccName folder exists, a recursive listing from
        /// IOUtils.ListRecursive; a missing folder yields just "0".
        /// </summary>
        private void ListCC()
        {
            int jtpId = int.Parse(Request.Params.Get("jtpID"));
            string ccName = Request.Params.Get("ccName");            

            CheckInsideFolder(ColorConst.GetColorCorrectionDir() + jtpId, ColorConst.GetColorCorrectionDir() + jtpId + "\\" + ccName);
            DirectoryInfo ccRootInfo = new DirectoryInfo(ColorConst.GetColorCorrectionDir() + jtpId + "\\" + ccName);
            Response.Output.WriteLine("0");
            if (ccRootInfo.Exists)
            {
                IOUtils.ListRecursive(ccRootInfo, Response.Output);
            }            
        }

        /// <summary>
        /// Writes "0" and then the size that IOUtils.DirSize reports for the ccName folder under
        /// the jtpID directory.
        /// </summary>
        private void GetCCSize()
        {
            int jtpId = int.Parse(Request.Params.Get("jtpID"));
            string ccName = Request.Params.Get("ccName");
            Response.Output.WriteLine("0");
            Response.Output.WriteLine(IOUtils.DirSize(new DirectoryInfo(ColorConst.GetColorCorrectionDir() + jtpId + "\\" + ccName)));
        }
    }
}
