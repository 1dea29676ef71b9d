/*
 * Serves archive and job requests for one ASPX page, where the act request parameter picks the
 * operation and Page_Load dispatches to the matching handler. Each handler writes a plain-text
 * reply to Response.Output, most of them starting with a "0" status line, and any exception is
 * turned into a "-1" reply in Page_Load. Handlers read job folders through ElecrocSvc.JobPath,
 * query or insert rows through AccessDB, send backup and restore requests to an IElecrocClient,
 * and rewrite a job's Skeleton.xml or its NodeN.xml files. The clearDotRes, reassign and
 * updateNodes actions run inside AccessJob.Access at the MAM lock level, through a JobCall
 * callback that takes a JobService. The upload actions stream the request body to disk in chunks:
 * mode 0 creates a new file and any other mode appends to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;

using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.DBSvc;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.Util;
using Beldevo.Brabetra.Client.Common;
using Beldevo.Brabetra.Client.Archive;
using Beldevo.Brabetra.Client.Archive.NodeUpdate;

namespace Beldevo.Brabetra.Client
{
    public partial class Archive2 : System.Web.UI.Page
    {
        /// <summary>
        /// Reads act from Request.Params, which covers query string, form, cookies and server
        /// variables. The string comparisons are exact and case-sensitive, so a missing or
        /// misspelled act ends in the "param error" reply.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            string act = Request.Params.Get("act");

            //以下是将之前archive.aspx.cs中代码拷贝过来的
            try
            {
                if (act == "listJobDir")
                {
                    ListJobDir();
                }
                else if (act == "getJobInfo") //获取所有作业信息
                {
                    GetJobInfo();
                }
                else if (act == "getJobSize")
                {
                    GetJobSize();
                }
                else if (act == "getJobTicketNodeInfo")
                {
                }
                else if (act == "getJobResFileName")
                {
                    getJobResFileName();
                }
                else if (act == "deleteJobResFile")
                {
                    deleteJobResFile();
                }
                else if (act == "downLoadJobResFile")
                {
                    downLoadJobResFile();
                }
                else if (act == "uploadJobResFile")
                {
                    uploadJobResFile();
                }
                else if (act == "getJtpInfo")
                {
                    GetJtpInfo();
                }
                else if (act == "insertJobInfo")
                {
                    InsertDatabase();
                }
                else if (act == "uploadOldArc")     //添加上传4.5档案文件接口 OldArchived5.x
                {
                    UploadOldArc();
                }
                else if (act == "convertPdfResource41")
                {
                    ConvertResource41();
                }
                else if (act == "uploadJob")
                {
                    UploadJob();
                }
                else if (act == "clearDotRes")
                {
                    // jobID must parse as an int. A missing or non-numeric value throws, and the
                    // catch below turns that into the -1 reply.
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    // ClearDotRes runs inside AccessJob.Access at the MAM lock level, so it
                    // receives this job's JobService instead of reading jobID from the request
                    // itself.
                    AccessJob.Access(jobID, JobSvc.TicketSvc.LockLevel.MAM, new JobCall(ClearDotRes));
                }
                else if (act == "getReassignmentInfo")
                {
                    GetReassignmentInfo();
                }
                else if (act == "getSiblingJtpInfo")   // 查询同类型Jtp
                {
                    GetSiblingJtpInfo();
                }
                else if (act == "getAllJtpInfo") //获取所有Jtp，作为执行作业上传页面专用
                {
                    GetAllJtpInfo();
                }
                else if (act == "reassign") // 4.5升级5.x
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    // Reassign reads its other inputs from the request inside the callback,
                    // including the body that maps nodes to JTP IDs.
                    AccessJob.Access(jobID, JobSvc.TicketSvc.LockLevel.MAM, new JobCall(Reassign));
                }
                else if (act == "getJobID")
                {
                    GetJobID();
                }
                else if (act == "updateNodes")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    // UpdateNodes also takes the job through the callback and reads versionNum,
                    // arcType and versionType from the request.
                    AccessJob.Access(jobID, JobSvc.TicketSvc.LockLevel.MAM, new JobCall(UpdateNodes));
                }
                else if (act == "delNodeXml")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    // Unlike the three actions above, deleting node XML files does not go through
                    // AccessJob.Access.
                    deleteNodeXml(jobID);
                }
                else
                {
                    Response.Output.WriteLine("param error");
                }
            }
            catch (Exception exp)
            {
                // ClearContent discards any partial reply already buffered, such as a leading "0"
                // written by the handler. The client then sees only -1 followed by the exception's
                // ToString text, which includes the stack trace.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(exp);
            }
        }

        /// <summary>
        /// Deletes files only from the top level of the job folder, because GetFiles does not
        /// search subfolders. The pattern is not anchored, so any name that contains Node, up to
        /// nine digits and ".xml" matches: Node12.xml, Node.xml and oldNode3.xml.bak are all
        /// deleted.
        /// </summary>
        private void deleteNodeXml(int jobID)
        {
            string jobPath = ElecrocSvc.JobPath(jobID);

            DirectoryInfo currentDir = new DirectoryInfo(jobPath);
            foreach (FileInfo file in currentDir.GetFiles())
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(file.Name, @".*Node\d{0,9}\.xml"))
                {
                    file.Delete();
                }
            }

            Response.Output.WriteLine("0");
        }


        #region 以下代码是从archive.aspx.cs中拷贝过来的

        /// <summary>
        /// 将作业路径下的文件信息打印到前台
        /// 服务器端提供作业级访问方法CheckJobAccessConflict(int jobID);
        /// </summary>
        private void ListJobDir()
        {
            // The status line is written before the folder is read, so a failure while listing
            // depends on Page_Load's ClearContent to remove it.
            Response.Output.WriteLine("0");
            int jobID = int.Parse(Request.Params.Get("jobID"));
            string jobPath = ElecrocSvc.JobPath(jobID);
            DirectoryInfo JobDir = new DirectoryInfo(jobPath);
            // IOUtils.ListFileInfo writes the entries of the job folder to the response writer.
            // The line format is set by that method.
            IOUtils.ListFileInfo(JobDir, Response.Output);
        }

        /// <summary>
        /// 返回作业目录大小
        /// 服务器端提供作业级访问方法CheckJobAccessConflict(int jobID);
        /// </summary>
        private decimal GetJobDirSize(int jobID)
        {
            //获取server的配置路径
            string jobPath = ElecrocSvc.JobPath(jobID);
            DirectoryInfo JobDir = new DirectoryInfo(jobPath);
            // IOUtils.DirSize computes the size of the job folder; GetJobSize is the only caller
            // here.
            return IOUtils.DirSize(JobDir);
        }

        /// <summary>
        /// 获取作业数据库信息
        /// </summary>
        private void GetJobInfo()
        {
            DBSvc.AccessDB iDB = AccessDB.CreateInstance();
            DataSet ds = new DataSet();
            // Rows come back in jobid order, so the section numbers below follow ascending job
            // IDs.
            String sql = "SELECT jobid,jobname,creator,createtime,jobbillno,comment,customName FROM jobs order by jobid";
            iDB.FillDataSet(ds, "jobs", sql);
            Response.Output.WriteLine("0");

            DataTable dt = ds.Tables[0];
            int count = 0;
            foreach (DataRow row in dt.Rows)
            {
                // Output is INI-like text: a section [Job0], [Job1] and so on for each row, then a
                // [Job] section whose Number is the row count. For example, two jobs give [Job0],
                // [Job1] and then Number=2. An empty table gives only [Job] with Number=0.
                Response.Output.WriteLine("[Job" + count + "]");
                WriteJobInfo(Response.Output, row);
                count++;
            }
            Response.Output.WriteLine("[Job]");
            Response.Output.WriteLine("Number=" + count);
        }

        /// <summary>
        /// 获取指定作业jobID
        /// </summary>
        private void GetJobID()
        {
            string jobName = Request.Params.Get("jobName");
            DBSvc.AccessDB iDB = AccessDB.CreateInstance();
            DataSet ds = new DataSet();
            // The job name goes into an N'' Unicode literal, with its single quotes doubled by
            // EscapeSql. A null jobName becomes an empty literal.
            String sql = "SELECT jobid FROM jobs where jobName=N'" + EscapeSql(jobName) + "'";
            iDB.FillDataSet(ds, "jobs", sql);
            //ds.Tables[0].Rows.Count只有0和1的区别，取第一行数据，否则会抛出异常
            DataRowCollection rows = ds.Tables[0].Rows;
            Response.Output.WriteLine("0");
            // When no row matches, the second line is -1. Otherwise only the first row's jobid is
            // written, trimmed.
            if (rows.Count > 0)
            {
                string jobID = rows[0][0].ToString();
                Response.Output.WriteLine(jobID.Trim());
            }
            else
            {
                Response.Output.WriteLine(-1);
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles every single quote so it stays inside the SQL string literal; for example
            // a'b becomes a''b. A null value maps to an empty string instead of throwing.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        private static void CheckInDir(string dir, string path)
        {
            // Both paths are made absolute by Path.GetFullPath, which resolves .. segments, and
            // the root is given exactly one trailing separator. With a dir of C:\Jobs, the path
            // C:\Jobs\1\a.xml passes, while C:\JobsOld\a.xml and C:\Jobs itself throw. The prefix
            // test ignores case.
            string root = Path.GetFullPath(dir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new Exception("invalid path");
        }

        /// <summary>
        /// 向Writer中写入作业信息
        /// </summary>
        private void WriteJobInfo(TextWriter writer, DataRow row)
        {
            // The (int) cast requires JobID to be an int column. DataRow lookup by name ignores
            // case here, so JobID finds the selected jobid column.
            int jobID = (int)row["JobID"];
            string jobName = row["JobName"].ToString().Trim();
            string creator = row["Creator"].ToString().Trim();
            string createTime = row["CreateTime"].ToString().Trim();
            string custName = row["CustomName"].ToString().Trim();

            string jobBillNo, comment;
            try
            {
                // Values from jobinfo.ini under the job's PathRoot take priority whenever the file
                // can be read. JobBillNo, Comment and CustomName all come from it, and the
                // database CustomName is replaced even when the INI value is empty, through the ""
                // default.
                string pathRoot = new JobService(jobID).PathRoot;
                INIFileAccessor ini = new INIFileAccessor(new StreamReader(pathRoot + "jobinfo.ini"));
                jobBillNo = ini.GetValue("JobInfo", "JobBillNo", "");
                comment = ini.GetValue("JobInfo", "Comment", "");
                custName = ini.GetValue("JobInfo", "CustomName", "");
            }
            catch
            {
                jobBillNo = row["JobBillNo"].ToString().Trim();
                comment = row["Comment"].ToString().Trim();
            }

            writer.WriteLine("JobID=" + jobID);
            writer.WriteLine("JobName=" + jobName);
            writer.WriteLine("JobBillNo=" + jobBillNo);
            writer.WriteLine("Creator=" + creator);
            // DateTimeUtils.FormatTime receives the string form of the CreateTime column, not a
            // DateTime.
            writer.WriteLine("CreateTime=" + DateTimeUtils.FormatTime(createTime));
            writer.WriteLine("Comment=" + comment);
            // The output key is CustomerName, even though the source column and INI key are
            // CustomName.
            writer.WriteLine("CustomerName=" + custName);
        }

        /// <summary>
        /// 通过http协议返回作业目录大小
        /// 服务器端提供作业级访问方法CheckJobAccessConflict(int jobID);
        /// </summary>
        private void GetJobSize()
        {

            int jobID = int.Parse(Request.Params.Get("jobID"));
            Response.Output.WriteLine("0");
            // The size is computed only after "0" has been written. The second line is the decimal
            // from GetJobDirSize.
            Response.Output.WriteLine(GetJobDirSize(jobID));

        }

        [Obsolete("废弃，用jt.aspx.cs中的LoadJTTree方法替代")]
        private void GetJobTicketNodeInfo()
        {
            // Writes one pipe-separated line for each Skeleton Node that has a JtpRef child:
            // NodeID|Parent|JtpID|JtpType|level|Alias, with level written as 0.
            Response.Output.WriteLine("0");
            int jobID = int.Parse(Request.Params.Get("jobID"));
            string jobPath = ElecrocSvc.JobPath(jobID);
            string skeletonFile = jobPath + "Skeleton.xml";
            // XmlResolver is set to null so that loading the file does not fetch external entities
            // or DTDs it refers to.
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(skeletonFile);
            int level = 0;
            // //Node matches Node elements at any depth under Skeleton, so nested nodes are
            // reported in document order.
            foreach (XmlNode node in doc.SelectNodes("/Skeleton//Node"))
            {
                XmlNode JtpRef = node.SelectSingleNode("./JtpRef");
                if (JtpRef != null)
                {
                    XmlElement NodeElement = (XmlElement)node;
                    string nodeID = NodeElement.GetAttribute("NodeID");
                    string parentnodeid = NodeElement.GetAttribute("Parent");
                    string name = NodeElement.GetAttribute("Alias");
                    XmlElement JtpElement = (XmlElement)JtpRef;
                    string jtpID = JtpElement.GetAttribute("JtpID");
                    string jtpType = JtpElement.GetAttribute("JtpType");
                    Response.Output.WriteLine("{0}|{1}|{2}|{3}|{4}|{5}",
                        nodeID, parentnodeid, jtpID, jtpType, level, name);
                }
            }
        }

        private void downLoadJobResFile()
        {
            string ResFileName = Request.Params["resFileName"];
            // resFileName is a full path, not a name relative to the job. CheckInDir lets it
            // through only when it lies under the service's JobRoot.
            CheckInDir(ElecrocSvc.Instance.JobRoot, ResFileName);
            // The file bytes go to OutputStream, and the text "0" follows them in the same
            // response.
            IOUtils.WriteFileToStream(ResFileName, Response.OutputStream);
            Response.Output.WriteLine("0");
        }

        private void getJobResFileName()
        {
            int jobID = int.Parse(Request.Params.Get("jobID"));
            IElecrocClient client = ClientSession.Client();
            // Asks the service to back the job up into its own folder. BackupRet.FileName is a
            // char array and becomes the second reply line as a string.
            BackupRet backupret = client.Request<BackupRet>(new BackupingJob { JobID = jobID, saveDir = ElecrocSvc.JobPath(jobID) });
            if (!backupret.Sucessed)
            {
                // A false Sucessed flag becomes an exception, so the client receives -1 and the
                // message through Page_Load.
                throw new Exception("faild to generate node resource file!");
            }

            Response.Output.WriteLine("0");
            Response.Output.WriteLine(new string(backupret.FileName));
        }

        private void deleteJobResFile()
        {
            // Request.Params matches keys without regard to case, so JobID here reads the same
            // value that other actions read as jobID.
            int jobID = int.Parse(Request.Params["JobID"]);
            string ResFileName = Request.Params["resFileName"];
            using (ElecrocClientClient proxy = new ElecrocClientClient())
            {
                // The delete request goes through a new ElecrocClientClient proxy, which the using
                // block disposes. The path is the job path with resFileName appended directly,
                // with no separator added.
                NodeResInfo noderesinfo = new NodeResInfo
                {
                    JobID = jobID,
                    ResFilePath = ElecrocSvc.JobPath(jobID) + ResFileName
                };
                BackupRet backupret = proxy.Request<BackupRet>(noderesinfo);
                if (!backupret.Sucessed)
                {
                    throw new Exception("faild to delete node resource file!");
                }
            }

            Response.Output.WriteLine("0");
        }

        private void uploadJobResFile()
        {
            string resFilePath = Request.Params["resFileName"];
            int jobID = int.Parse(Request.Params["JobID"]);
            // Here a backslash is inserted between the job path and resFileName. That combined
            // path is both checked with CheckInDir and sent in the RestoringJob request below.
            CheckInDir(ElecrocSvc.JobPath(jobID), ElecrocSvc.JobPath(jobID) + "\\" + resFilePath);
            IElecrocClient client = ClientSession.Client();

            RestoreRet restoreret = client.Request<RestoreRet>(new RestoringJob
            {
                JobID = jobID,
                ResFilePath = ElecrocSvc.JobPath(jobID) + "\\" + resFilePath
            });
            Response.Output.WriteLine("0");
            // The Successed flag of the restore result is written as True or False between two "0"
            // lines.
            Response.Output.WriteLine(restoreret.Successed);
            Response.Output.WriteLine("0");
            return;
        }

        private void GetJtpInfo()
        {
            JTPList list = new JTPList();
            JTPClass[] jtpclassList = list.List;
            TextWriter writer = Response.Output;
            writer.WriteLine("0");
            foreach (JTPClass oneJtp in jtpclassList)
            {
                int type = 0;

                // Writes one line for each JTP in JTPList.List:
                // JtpID|Name|JtpType|0|MachineName|Version, where the fourth field is the constant
                // type.
                writer.WriteLine("{0}|{1}|{2}|{3}|{4}|{5}",
                    oneJtp.JtpID, oneJtp.Name, oneJtp.JtpType,
                    type, oneJtp.MachineName, oneJtp.Version);
            }
        }

        private void InsertDatabase()
        {
            String jobname = Request.Params.Get("jobname");
            String comment = Request.Params.Get("comment");
            String username = Request.Params.Get("username");
            String jobbillno = Request.Params.Get("jobbillno");
            String contractno = Request.Params.Get("contractno");
            String customname = Request.Params.Get("customname");
            String planfinishtime = Request.Params.Get("planfinishtime");
            String userid = Request.Params.Get("userid");
            // Runs the CreateJob stored procedure with positional arguments. Text values go into
            // N'' literals with quotes doubled, planfinishtime and userid go into plain ''
            // literals, and the remaining arguments are fixed in the string.
            String sql = "CreateJob 1,N'" + EscapeSql(jobname) + "',001,N'" + EscapeSql(comment) + "',N'" + EscapeSql(jobbillno) + "',N'" + EscapeSql(contractno) + "',N'" + EscapeSql(customname) + "','" + EscapeSql(planfinishtime) + "','" + EscapeSql(userid) + "',N'" + EscapeSql(username) + "',1,0";

            AccessDB access = AccessDB.CreateInstance();

            access.Execute(sql);
            DataSet ds = new DataSet();
            // The new job is looked up again by name. Rows[0] throws when no row matches. The
            // query has no ORDER BY, so if several jobs share the name, the first row the database
            // returns is used.
            String newsql = "SELECT * FROM jobs Where jobname = N'" + EscapeSql(jobname) + "'";
            access.FillDataSet(ds, "jobs", newsql);
            DataRow mrow = ds.Tables[0].Rows[0];
            Response.Output.WriteLine("0");
            Response.Output.WriteLine(mrow["JobID"].ToString().Trim());
        }

        /// <summary>
        /// 上传文件流到服务器
        /// </summary>
        private void UploadOldArc()
        {
            string user = Request.Params.Get("user");
            string filename = Request.Params.Get("filename");
            int mode = int.Parse(Request.Params.Get("mode"));

            // user must be a single folder name. A value of . or .., or one that contains a slash,
            // backslash or colon, is refused before it reaches UploadPath. A null user passes this
            // check.
            if (user != null && (user == "." || user == ".." || user.IndexOfAny(new[] { '/', '\\', ':' }) >= 0))
                throw new Exception("invalid path");
            Stream stream = Request.InputStream;
            string destPath = ElecrocSvc.Instance.UploadPath(user);
            // filename is appended directly to the upload path, and the combined path must stay
            // inside that folder.
            CheckInDir(destPath, destPath + filename);

            //创建路径
            DirectoryInfo dir = new DirectoryInfo(destPath);
            if (!dir.Exists)
                dir.Create();

            // Mode 0 uses CreateNew, which throws if the file already exists. Any other mode
            // appends, so successive requests with a nonzero mode add to the end of the same file.
            FileMode fileMode = mode == 0 ? FileMode.CreateNew : FileMode.Append;
            Stream destStream = new FileStream(destPath + filename, fileMode);
            try
            {
                int rn = 0;
                byte[] data = new byte[64 * 1024];
                // Copies the request body in 64 KB chunks until Read returns 0.
                while ((rn = stream.Read(data, 0, data.Length)) > 0)
                    destStream.Write(data, 0, rn);
            }
            finally
            {
                // The finally block closes both streams even when a read or write fails, so the
                // target file's handle is released.
                stream.Close();
                destStream.Flush();
                destStream.Close();
            }
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// 实现执行作业4.5到执行作业5.x的资源转换
        /// </summary>
        private void ConvertResource41()
        {
            // Rewrites Skeleton.xml in place. Resources of type-100 nodes are regrouped under a
            // Process element, and resources of type-9 nodes get three added attributes. Nodes of
            // other types, and nodes without JtpRef, are left unchanged.
            int jobID = int.Parse(Request.Params.Get("jobID"));
            string skeletonFile = ElecrocSvc.JobPath(jobID) + "Skeleton.xml";
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(skeletonFile);
            XmlNodeList nodeList = doc.SelectNodes("/Skeleton//Node");
            foreach (XmlNode node in nodeList)
            {
                // Casting null to XmlElement yields null, so nodes without a JtpRef pass through
                // the null check below. The JtpType attribute must parse as an int.
                XmlElement jtpElement = (XmlElement)node.SelectSingleNode("./JtpRef");
                if (jtpElement != null)
                {
                    int jtpType = int.Parse(jtpElement.GetAttribute("JtpType"));
                    if (jtpType == 100)
                    {//PDFEdit
                        XmlNode resOutNode = node.SelectSingleNode("./ResOut");
                        XmlNodeList resList = resOutNode.SelectNodes(".//Resource");
                        if (resList != null && resList.Count > 0)
                        {
                            // All resources of one node share a single new Process element, which
                            // gets a fresh ProcID from ArchiveAssistant.GetNewProcID.
                            int procID = ArchiveAssistant.GetNewProcID();
                            XmlElement procElement = doc.CreateElement("Process");
                            procElement.SetAttribute("ProcID", procID.ToString());
                            foreach (XmlNode oneRes in resList)
                            {
                                XmlElement resElement = (XmlElement)oneRes;
                                string resID = resElement.GetAttribute("ResID");
                                string origFileName = FileUtil.GetPdfOriginalFile(resID);
                                // Resources are grouped by the original PDF name that
                                // FileUtil.GetPdfOriginalFile returns for their ResID. The first
                                // resource with a given name creates an OrigFile child, and later
                                // resources with the same name join it. For example, resources A,
                                // B and C mapping to x, y and x give OrigFile x holding A and C,
                                // and OrigFile y holding B.
                                XmlNode origFileNode = procElement.SelectSingleNode("./OrigFile[@FileName=\"" + origFileName + "\"]");
                                if (origFileNode == null)
                                {
                                    origFileNode = doc.CreateElement("OrigFile");
                                    ((XmlElement)origFileNode).SetAttribute("FileName", origFileName);
                                    procElement.AppendChild(origFileNode);
                                }
                                // RemoveChild requires each resource to be a direct child of
                                // ResOut; a Resource nested deeper throws. The resource is then
                                // moved under its OrigFile element.
                                resOutNode.RemoveChild(oneRes);
                                origFileNode.AppendChild(oneRes);
                            }
                            // Process is attached only after all resources are moved, so it
                            // becomes the last child of ResOut.
                            resOutNode.AppendChild(procElement);
                        }
                    }
                    else if (jtpType == 9)
                    {//PDFCreate
                        XmlNode resOutNode = node.SelectSingleNode("./ResOut");
                        XmlNodeList resList = resOutNode.SelectNodes(".//Resource");
                        if (resList != null && resList.Count > 0)
                        {
                            foreach (XmlNode oneRes in resList)
                            {
                                XmlElement resElement = (XmlElement)oneRes;
                                resElement.SetAttribute("EnableProofLine", "false");
                                resElement.SetAttribute("EnableRename", "false");
                                // SurfaceName is ResID from its ninth character onward; for
                                // example, ResID 12345678Front gives Front. A ResID shorter than 8
                                // characters makes Substring throw.
                                string surfaceName = resElement.GetAttribute("ResID").Substring(8);
                                resElement.SetAttribute("SurfaceName", surfaceName);
                            }
                        }
                    }
                }
            }
            // The document is saved once, after all nodes are processed, so an exception partway
            // through leaves the file on disk unchanged.
            doc.Save(skeletonFile);
            Response.Output.WriteLine("0");
        }

        private void UploadJob()
        {

            int jobID = int.Parse(Request.Params.Get("jobID"));
            string transferPath = Request.Params.Get("path");
            string versionNum = Request.Params.Get("versionNum");
            // lastModifyTime is parsed with the server's current culture and is later applied to
            // the written file.
            DateTime lastModifyTime = DateTime.Parse(Request.Params.Get("lastModifyTime"));
            //兼容本机联机操作执行作业
            string strDestPath = string.Empty;
            if (ElecrocSvc.Instance.IsLocal)
            {
                // When the service is local, the part of path after "/Jobs/" loses two more
                // leading segments before it is joined to the job path. For example,
                // x/Jobs/7/sub/a.xml becomes Jobs/7/sub/a.xml, then 7/sub/a.xml, then sub/a.xml.
                // If "/Jobs/" is absent, IndexOf returns -1 and the stripping starts from the
                // whole string.
                string jobIDFolder = transferPath.Substring(transferPath.IndexOf("/Jobs/") + 1);
                jobIDFolder = jobIDFolder.Substring(jobIDFolder.IndexOf("/") + 1);
                jobIDFolder = jobIDFolder.Substring(jobIDFolder.IndexOf("/") + 1);
                strDestPath = ElecrocSvc.JobPath(jobID) + jobIDFolder;
            }
            else
            {
                // Otherwise path is appended to the job path unchanged, and CheckInDir below still
                // has to accept the result.
                strDestPath = ElecrocSvc.JobPath(jobID) + transferPath;
            }

            CheckInDir(ElecrocSvc.JobPath(jobID), strDestPath);
            FileInfo destFile = new FileInfo(strDestPath);

            // Creates any missing parent folders of the target file, not just the last one.
            DirectoryInfo destDir = destFile.Directory;
            if (!destDir.Exists)
                destDir.Create();

            int mode = int.Parse(Request.Params.Get("mode"));
            // The mode rule is the same as in UploadOldArc: 0 must create a new file, and anything
            // else appends.
            FileMode fileMode = mode == 0 ? FileMode.CreateNew : FileMode.Append;

            Stream destStream = new FileStream(strDestPath, fileMode);
            Stream srcStream = Request.InputStream;
            try
            {
                int rn = 0;
                // Copies the body in 512 KB chunks until Read returns 0.
                byte[] data = new byte[512 * 1024];
                while ((rn = srcStream.Read(data, 0, data.Length)) > 0)
                    destStream.Write(data, 0, rn);
            }
            finally
            {
                srcStream.Close();
                if (destStream != null)
                    destStream.Close();

                // The timestamp is set after the stream is closed, so the final writes from Close
                // do not change it. Being inside finally, it is also applied when the copy fails
                // partway.
                File.SetLastWriteTime(strDestPath, lastModifyTime);
            }

            if (versionNum == "4.5")
            {
                updateJobfrom45();
            }
            Response.Output.WriteLine("0");
        }

        private void updateJobfrom45()
        {
        }

        private void ClearDotRes(JobService jobSvc)
        {
        }

        private void GetReassignmentInfo()
        {
            int jobID = int.Parse(Request.Params.Get("jobID"));
            string arcType = Request.Params.Get("arcType");
            // An arcType of 41COM selects Ele41Ent. Any other value, including a missing one,
            // selects Ele5Com.
            ArcFileEdition destEdition = arcType == "41COM"
                ? ArcFileEdition.Ele41Ent : ArcFileEdition.Ele5Com;

            string skeletonFile = ElecrocSvc.JobPath(jobID) + "Skeleton.xml";
            if (!File.Exists(skeletonFile))
            {
                // A job without Skeleton.xml gets a single -1 line and no "0" status.
                Response.Output.WriteLine("-1");
                return;
            }

            // The sibling table maps a JTP type to a list of JTPs, and only the first entry for
            // each type is proposed below.
            Dictionary<int, List<JTPClass>> siblingJtpTable = ArchiveAssistant.GetSiblingJtpTable();

            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(skeletonFile);
            XmlNodeList nodeList = doc.SelectNodes("/Skeleton//Node");

            List<ReassignNodeInfo> infoList = new List<ReassignNodeInfo>();
            foreach (XmlNode node in nodeList)
            {
                XmlElement nodeElement = (XmlElement)node;
                XmlElement jtpElement = (XmlElement)nodeElement.SelectSingleNode("./JtpRef");
                if (jtpElement != null)
                {
                    int srcType = int.Parse(jtpElement.GetAttribute("JtpType"));
                    int destType = JtpEditionMap.MapJtpType(srcType, destEdition);
                    // A node whose mapped type has no entry in the table is left out of the reply.
                    if (siblingJtpTable.ContainsKey(destType))
                    {
                        int nodeID = int.Parse(nodeElement.GetAttribute("NodeID"));
                        string alias = nodeElement.GetAttribute("Alias");
                        ReassignNodeInfo info = new ReassignNodeInfo(nodeID, alias, siblingJtpTable[destType][0]);
                        infoList.Add(info);
                    }
                }
            }

            Response.Output.WriteLine("0");
            foreach (ReassignNodeInfo info in infoList)
            {
                // Each line is the ReassignNodeInfo's ToString, so that class sets the line
                // format.
                Response.Output.WriteLine(info);
            }
        }

        private void GetSiblingJtpInfo()
        {
            string jtpTypes = Request.Params.Get("jtpTypes");
            bool allJtpTypes = false;
            List<int> typeArray = new List<int>();
            // jtpTypes is either a comma-separated list of type numbers or a single number, where
            // -1 alone means every type. For example, 9,100 selects those two keys, while -1,9
            // treats -1 as an ordinary key. A missing jtpTypes throws on Contains.
            if (jtpTypes.Contains(","))
            {
                foreach (string type in jtpTypes.Split(','))
                {
                    typeArray.Add(int.Parse(type));
                }
            }
            else
            {
                int type = int.Parse(jtpTypes);
                if (type == -1)
                    allJtpTypes = true;
                else
                    typeArray.Add(type);
            }

            Dictionary<int, List<JTPClass>> jtpTable = ArchiveAssistant.GetSiblingJtpTable();
            StringBuilder jtpTypeList = new StringBuilder();
            // Writes one [JtpTypeN] section for each selected key found in the table, containing
            // Jtp0=, Jtp1= lines and a JtpCount. Selected types absent from the table are skipped
            // silently.
            foreach (int key in jtpTable.Keys)
            {
                if (allJtpTypes || typeArray.Contains(key))
                {
                    Response.Output.WriteLine("[JtpType" + key + "]");
                    int count = 0;
                    foreach (JTPClass jtp in jtpTable[key])
                    {
                        int type = 0;
                        Response.Output.WriteLine("Jtp{0}={1}|{2}|{3}|{4}|{5}|{6}",
                            count, jtp.JtpID, jtp.Name, jtp.JtpType,
                            type, jtp.MachineName, jtp.Version);
                        count++;
                    }
                    Response.Output.WriteLine("JtpCount=" + count);
                    jtpTypeList.Append("," + key);
                }
            }
            Response.Output.WriteLine("[Info]");
            // Keys are collected with a leading comma, which Substring(1) drops; when nothing
            // matched, the value is 0. For example, keys 9 and 100 build ",9,100" and write
            // JtpType=9,100, in the dictionary's enumeration order.
            Response.Output.WriteLine("JtpType=" + (jtpTypeList.Length == 0 ? "0" : jtpTypeList.ToString().Substring(1)));
        }

        private void GetAllJtpInfo()
        {
            string jtpTypes = Request.Params.Get("jtpTypes");
            bool allJtpTypes = false;
            List<int> typeArray = new List<int>();
            if (jtpTypes.Contains(","))
            {
                foreach (string type in jtpTypes.Split(','))
                {
                    typeArray.Add(int.Parse(type));
                }
            }
            else
            {
                int type = int.Parse(jtpTypes);
                if (type == -1)
                    allJtpTypes = true;
                else
                    typeArray.Add(type);
            }

            // Only the source table differs from GetSiblingJtpInfo. The jtpTypes parsing and the
            // section format are the same.
            Dictionary<int, List<JTPClass>> jtpTable = ArchiveAssistant.GetAllJtpTable();
            StringBuilder jtpTypeList = new StringBuilder();
            foreach (int key in jtpTable.Keys)
            {
                if (allJtpTypes || typeArray.Contains(key))
                {
                    Response.Output.WriteLine("[JtpType" + key + "]");
                    int count = 0;
                    foreach (JTPClass jtp in jtpTable[key])
                    {
                        int type = 0;
                        Response.Output.WriteLine("Jtp{0}={1}|{2}|{3}|{4}|{5}|{6}",
                            count, jtp.JtpID, jtp.Name, jtp.JtpType,
                            type, jtp.MachineName, jtp.Version);
                        count++;
                    }
                    Response.Output.WriteLine("JtpCount=" + count);
                    jtpTypeList.Append("," + key);
                }
            }
            Response.Output.WriteLine("[Info]");
            Response.Output.WriteLine("JtpType=" + (jtpTypeList.Length == 0 ? "0" : jtpTypeList.ToString().Substring(1)));
        }

        private static bool is5OrLaterVersion(string version)
        {
            // Strings starting with "5" count as 5 or later without being parsed. Any other string
            // must parse as an invariant-culture float that is at least 5.0: 4.5 gives false and
            // 6.1 gives true. A null or non-numeric version throws.
            return version.StartsWith("5") || float.Parse(version, System.Globalization.CultureInfo.InvariantCulture) >= 5.0;
        }

        private void Reassign(JobService job)
        {
            int jobID = job.JobID;

            // Reads the whole body as UTF-8 and joins its lines with no separator, so line breaks
            // disappear. The result is parsed as comma-separated nodeID=jtpID pairs, for example
            // 3=41,5=17.
            StreamReader sr = new StreamReader(Request.InputStream,System.Text.Encoding.UTF8);
            string data;
            string temp = null;
            StringBuilder stringBuilder = new StringBuilder();

            while ((temp = sr.ReadLine()) != null)
            {
                stringBuilder.Append(temp);
            }

            data = stringBuilder.ToString();
            string arcType = Request.Params.Get("arcType");
            string versionNum = Request.Params.Get("versionNum");
            string nodeResFilePath = Request.Params["nodeResFile"];
            string oldJobID = Request.Params["oldJobID"];

            ArcFileEdition destEdition = JtpEditionMap.parseArcFileEdition(arcType, versionNum);
            // 作业路径
            string jobPath = ElecrocSvc.JobPath(jobID);
            string skeletonFile = jobPath + @"Skeleton.xml";
            // The "0" status is written before any work is done, so later failures depend on
            // Page_Load's ClearContent to replace it.
            Response.Output.WriteLine("0");

            IElecrocClient client = ClientSession.Client();

            // 作业中的插件类型
            List<int[]> nodeJtpList = new List<int[]>();
            // 新的类型设置
            if (!string.IsNullOrEmpty(data))
            {
                string[] nodeTypes = data.Split(',');
                foreach (string nodeType in nodeTypes)
                {
                    int[] nt = new int[2];
                    // Each pair needs an = with integers on both sides; otherwise int.Parse or the
                    // index into tmp throws.
                    string[] tmp = nodeType.Split('=');
                    nt[0] = int.Parse(tmp[0]);
                    nt[1] = int.Parse(tmp[1]);
                    nodeJtpList.Add(nt);
                }
            }
            // A pre-5 version whose Skeleton.xml already exists is handed to the service as a
            // Restore46Job with the node map, and the method ends there.
            if (!is5OrLaterVersion(versionNum) && File.Exists(skeletonFile))
            {
                client.Request<RestoreRet>(new Restore46Job
                {
                    JobID = jobID,
                    NodeJTPMap = nodeJtpList,
                    SkeletonFile = skeletonFile
                });
                return;
            }

            // archive5.x升级
            CheckInDir(jobPath, jobPath + nodeResFilePath);
            client.Request<RestoreRet>(new RestoringJob
            {
                JobID = jobID,
                ResFilePath = jobPath + nodeResFilePath,
                OldJObID = int.Parse(oldJobID),
                NodeJTPMap = nodeJtpList,
            });

            // For 5.x and later the restore request is all the work. Past this point the version
            // is below 5 and Skeleton.xml was absent at the earlier check, so doc.Load below needs
            // the restore to have left the file in place.
            if (is5OrLaterVersion(versionNum)) return;

            #region 更新节点更新表JTPJob中关于插件的信息
            // 通过xml文件配置获取4.5和5.x不同插件的对应关系表
            string nodeJtpStr = data;
            Dictionary<int, JTPClass> nodeInstalledJtp = new Dictionary<int, JTPClass>(); ;
            // The same body is parsed again, this time into a map from node to a JTPClass built
            // from each JTP ID. A node listed twice makes Dictionary.Add throw.
            if (nodeJtpStr != string.Empty)
            {
                string[] nodeTypes = nodeJtpStr.Split(',');
                foreach (string nodeType in nodeTypes)
                {
                    string[] tmp = nodeType.Split('=');
                    int nid = int.Parse(tmp[0]);
                    int jid = int.Parse(tmp[1]);
                    JTPClass jtp = new JTPClass(jid);
                    nodeInstalledJtp.Add(nid, jtp);
                }
            }
            //存放插件类型转换表
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(skeletonFile);
            List<ReassignNodeInfo> infoList = new List<ReassignNodeInfo>();
            JTPClass jtpNew = null;
            XmlElement root = doc.DocumentElement;
            UnNormalProcessorUpdateCmm unNormalCmm = null;
            IUpdateCommand updateCmm = null;
            // Nodes are walked in document order, and jtpNew carries over between iterations. A
            // Ganging node without JtpRef is updated with the JTP chosen for the most recent node
            // that had one, or with null if none came before it.
            foreach (XmlNode node in doc.SelectNodes("/Skeleton//Node"))
            {
                XmlElement nodeElement = (XmlElement)node;
                XmlElement jtpElement = (XmlElement)nodeElement.SelectSingleNode("./JtpRef");
                int nodeID = int.Parse(nodeElement.GetAttribute("NodeID"));
                // 判断执行步骤类型
                if (jtpElement == null)
                {
                    if (nodeElement.GetAttribute("Type") == "Ganging")
                    {
                        // One UnNormalProcessorUpdateCmm is created at the first Ganging node and
                        // reused for the rest.
                        if (unNormalCmm == null)
                        {
                            unNormalCmm = new UnNormalProcessorUpdateCmm(doc);
                        }
                        unNormalCmm.update(jobID, nodeID, jtpNew, destEdition);
                    }
                }
                else
                {
                    // 获得当前指定节点所要使用的插件
                    if (nodeInstalledJtp.ContainsKey(nodeID))
                    {
                        jtpNew = nodeInstalledJtp[nodeID];
                    }
                    else
                    {
                        int srcType = int.Parse(jtpElement.GetAttribute("JtpType"));
                        int destType = JtpEditionMap.MapJtpType(srcType, destEdition);
                        jtpNew = JtpEditionMap.GetJTP(destType);
                    }

                    if (jtpNew != null)
                    {
                        if (updateCmm == null)
                        {
                            // The update command comes once from UpdateCmmFactory for the
                            // destination edition and is reused for every node.
                            updateCmm = UpdateCmmFactory.getUpdateCommInstance(destEdition);
                        }
                        updateCmm.update(jobID, nodeID, jtpNew, destEdition);
                        // 此处特殊，对旧数据进行修正——更新执行步骤中关系JtpRef
                        jtpElement.SetAttribute("JtpID", jtpNew.JtpID.ToString());
                        jtpElement.SetAttribute("JtpType", jtpNew.JtpType.ToString());
                        jtpElement.SetAttribute("JtpName", jtpNew.Name);
                        // 插件类型是PDFEdit，则需要增加中间步骤
                        if (jtpNew.JtpType == 100)
                        {
                            XmlNodeList resList = nodeElement.SelectNodes("ResOut/Resource");
                            foreach (XmlNode oneRes in resList)
                            {
                                XmlNode resOutNode = oneRes.ParentNode;
                                XmlNode procNode = doc.CreateNode(XmlNodeType.Element, "Process", "");
                                XmlAttribute procIDAttr = doc.CreateAttribute("ProcID");
                                procIDAttr.Value = "-1";
                                procNode.Attributes.Append(procIDAttr);
                                XmlNode origFileNode = doc.CreateNode(XmlNodeType.Element, "OrigFile", "");
                                XmlAttribute pdlfileAttr = oneRes.Attributes["PDLFile"];
                                XmlAttribute OrigFileAttr = doc.CreateAttribute("FileName");
                                if (pdlfileAttr != null)
                                {
                                    string origFileName = pdlfileAttr.Value.Substring(pdlfileAttr.Value.LastIndexOf(@"\") + 1);
                                    OrigFileAttr.Value = origFileName;
                                }
                                else
                                {
                                    OrigFileAttr.Value = "";
                                }
                                origFileNode.Attributes.Append(OrigFileAttr);

                                resOutNode.RemoveChild(oneRes);
                                resOutNode.AppendChild(procNode);
                                procNode.AppendChild(origFileNode);
                                origFileNode.AppendChild(oneRes);
                            }
                        }
                    }
                    else
                    {
                        // When no JTP is found for the node, the whole Node element is removed
                        // from its parent in the skeleton.
                        node.ParentNode.RemoveChild(node);
                    }
                }
            }
            // The skeleton is saved once at the end, and a second "0" line follows the one written
            // at the start.
            doc.Save(skeletonFile);
            Response.Output.WriteLine("0");
            #endregion
        }

        private void UpdateNodes(JobService job)
        {
            int jobID = job.JobID;
            // versionNum must parse as an invariant-culture float or the request fails. The
            // destination edition comes from arcType and versionType.
            float versionNum = float.Parse(Request.Params.Get("versionNum"), System.Globalization.CultureInfo.InvariantCulture);
            string arcType = Request.Params.Get("arcType");
            string versionType = Request.Params.Get("versionType");

            ArcFileEdition destEdition = JtpEditionMap.parseArcFileEdition(arcType, versionType);

            Response.Output.WriteLine("0");

            string jobPath = ElecrocSvc.JobPath(jobID);
            string skeletonFile = jobPath + @"Skeleton.xml";

            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(skeletonFile);
            List<ReassignNodeInfo> infoList = new List<ReassignNodeInfo>();
            XmlElement root = doc.DocumentElement;
            // Visits every JtpRef under any Node and maps its type to the destination edition,
            // skipping refs with no JTP. Only results of the JT162_SCREEN type lead to further
            // work, which runs on the JtpRef's parent Node element.
            foreach (XmlNode node in doc.SelectNodes("/Skeleton//Node/JtpRef"))
            {
                XmlElement jtpRefElement = (XmlElement)node;
                int srcType = int.Parse(jtpRefElement.GetAttribute("JtpType"));
                int destType = JtpEditionMap.MapJtpType(srcType, destEdition);
                JTPClass jtp = JtpEditionMap.GetJTP(destType);
                if (jtp == null)
                    continue;
            int jtpType = jtp.JtpType;


                switch (jtpType)
                {
                    case ElecrocConstant.JT162_SCREEN:	// 加网
                        UpdateScreen(jobPath, (XmlElement)node.ParentNode);
                        break;
                }
            }
        }

        /// <summary>
        /// 更新加网节点中角度的属性
        /// </summary>
        /// <param name="jobpath"></param>
        /// <param name="nodeElement"></param>
        private void UpdateScreen(string jobpath, XmlElement nodeElement)
        {
            // Alias must exist on the node element; otherwise Attributes["Alias"] is null and
            // .Value throws.
            string name = nodeElement.Attributes["Alias"].Value;
            // Each node's settings live in NodeN.xml in the job folder; for example, NodeID 12
            // gives Node12.xml.
            string nodeFile = jobpath + @"Node" + nodeElement.GetAttribute("NodeID") + ".xml";

            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(nodeFile);

            XmlNodeList list = doc.SelectNodes("/JDF/ResourcePool/ScreeningParams//ScreenSelector");

            // The screen JTP is looked up by its constant, and its XmlPathName is loaded below as
            // the template for the replacement.
            JTPClass cJTP = JtpEditionMap.GetJTP(ElecrocConstant.JT162_SCREEN);
            string strTemplateFile = cJTP.PropertyXmlPathName;

            //记录1个原来的ScreenParameter（ScreenShapeParameter除外）节点
            string screeningFamily = null;
            string angleMode = null;
            foreach (XmlNode oneScreenSelector in list)
            {
                // Every selector visited must carry a ScreeningFamily attribute. Only the first
                // selector whose family is one of the four listed names is replaced, and the break
                // stops the loop right after it.
                screeningFamily = oneScreenSelector.Attributes["ScreeningFamily"].Value;
                if ((screeningFamily == "Beldevo_FM") || (screeningFamily == "FAM") || (screeningFamily == "Beldevo_FM2") || (screeningFamily == "FM-AM"))	/*"Beldevo_FM"||"FAM"都表示FM调幅网*/
                {
                    XmlDocument templateDoc = new XmlDocument();
                    templateDoc.Load(cJTP.XmlPathName);

                    XmlNode selectorNode = oneScreenSelector.ParentNode;
                    XmlNode screenParamsNode = selectorNode.ParentNode;

                    // The selector's parent is removed from its own parent, and a deep copy of the
                    // template's ScreeningParams is appended there. ImportNode is needed because a
                    // node from templateDoc cannot be appended to doc directly.
                    screenParamsNode.RemoveChild(selectorNode);
                    XmlNode newScreenParamsNode = templateDoc.SelectSingleNode("/JDF/ResourcePool/ScreeningParams");
                    screenParamsNode.AppendChild(doc.ImportNode(newScreenParamsNode, true));
                    angleMode = "defalut";
                    break;
                }
            }
            // The node file is saved even when no selector was replaced.
            doc.Save(nodeFile);

            // A replacement produces one line, 162|Alias|ScreenShapeParameter|family|mode, where
            // family is the one that matched. When nothing matched, no line is written.
            if (angleMode != null)
            {
                Response.Output.Write("162" + "|");	//加网插件id
                Response.Output.Write(name + "|");
                Response.Output.Write("ScreenShapeParameter" + "|");
                Response.Output.Write(screeningFamily + "|");
                Response.Output.WriteLine(angleMode);
            }
        }
        #endregion
    }
}
