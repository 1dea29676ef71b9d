/*
 * Serves a line-based text protocol over HTTP for TIFF archive work: Page_Load reads the "act"
 * parameter and dispatches it to one handler. Each handler writes its reply line by line, with "0"
 * first on success. Any exception becomes "-1" followed by the exception text. Files are uploaded
 * into per-transfer folders under ServerRoot\TiffTemp, and EnsureUnder checks each built path
 * against its base folder before anything is written, copied or deleted there. Job-scoped acts run
 * through AccessJob.Access under a READ or WRITE lock, which hands the job's JobService to the
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Beldevo.Brabetra.Util;
using System.IO;
using System.Text;
using BackupSvc;
using System.Threading;
using Beldevo.Brabetra.JobSys;
using Beldevo.Brabetra.DBSvc;
using Beldevo.Brabetra.JobSvc;
using System.Drawing.Imaging;

namespace Beldevo.Brabetra.Client.Archive
{
    public partial class TiffArchive : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Each act is tested with a separate if rather than else-if, and an unknown or missing
            // act falls through and writes nothing.
            string act = Request.Params.Get("act");
            try
            {
                if (act == "copyTiffToServer") CopyTiffToServer();
                if (act == "removeTempTiff") RemoveTempTiff();
                if (act == "getScreenNodes")
                {
                    // A missing or non-numeric jobID makes Int32.Parse throw, which the catch
                    // below reports as "-1".
                    int jobID_1 = Int32.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobID_1, JobSvc.TicketSvc.LockLevel.READ, GetScreenNodes);
                }
                if (act == "getTiffNodes")
                {
                    int jobID_2 = Int32.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobID_2, JobSvc.TicketSvc.LockLevel.READ, getTiffNode);
                }
                if (act == "containsScreenNode")
                {
                    int jobID_3 = Int32.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobID_3, JobSvc.TicketSvc.LockLevel.READ, ContainsScreenNode);
                }
                if (act == "uploadTiff") UploadTiff();
                if (act == "copyTiffToProcesser") CopyTiffToProcesser();
                if (act == "writeResToSkeleton")
                {
                    int jobID = Int32.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobID, JobSvc.TicketSvc.LockLevel.WRITE, WriteResToSkeleton);
                }
                if (act == "uploadOutputIni") UploadOutputIni();
                if (act == "getTiffInfo") GetTiffInfo();
                if (act == "getTiffDirSize") GetTiffDirSize();
                if (act == "findDotRes") FindDotRes();
                if (act == "getJobNameList") GetJobNameList();
            }
            catch (System.Exception ex)
            {
                // Clears the response content first, so the client sees "-1" and the error instead
                // of whatever the handler had started writing.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex);
            }
        }

        /// <summary>
        /// Looks up the job's resource records of TIFF type, keeps their ResIDs and fetches the
        /// details for all of them in a single GetResDetail request. Cast is deferred, so an
        /// element that is not a DotFileDetail only throws when the caller enumerates the result.
        /// </summary>
        private static IEnumerable<DotFileDetail> JobTiffInfo(int jobID)
        {
            var oResInfos = ClientExtension.Request<RetResInfo>(
            new GetResInfo
            {
                JobID = jobID,
                ResType = (int)ResInfoSys.ResType.TIFF
            });
            var oResTiffInfos = oResInfos.Info.Where(o => o.Type == (int)ResInfoSys.ResType.TIFF);
            var idList = oResTiffInfos.Select(o => o.ResID);
            var oResDetail = ClientExtension.Request<RetResDetail>(
                new GetResDetail { ResID = idList.ToArray() });
            var tiff_list = oResDetail.Info.Cast<DotFileDetail>();
            return tiff_list;
        }

        /// <summary>
        /// Collects one output folder per TIFF-producing JTP, dropping duplicates. A local install
        /// uses the parent of ServerSetup: "D:\A\B" becomes "D:\A\PrinterJTP\Output_FrameBmp".
        /// Otherwise it uses the machine share \\&lt;MachineName&gt;\Output_FrameBmp. The service
        /// result maps each job name to its folders.
        /// </summary>
        private void GetTiffInfo()
        {
            JTPList jtpList = new JTPList();
            JTPClass[] jtps = jtpList.List;
            List<String> paths = new List<string>();
            string path;
            foreach (JTPClass jtp in jtps)
            {
                if (jtp.JtpType == (int)NodeInfoSys.NodeType.PROCESS_RIP_TIFF
                    || jtp.JtpType == (int)NodeInfoSys.NodeType.PROCESS_AUTO_SCREEN_TIFF
                    || jtp.JtpType == (int)NodeInfoSys.NodeType.PROCESS_RIP_TIFF_WITH_BUILTIN_CMS
                    || jtp.JtpType == (int)NodeInfoSys.NodeType.PROCESS_AUTO_SCREEN_TIFF_WITH_BUILTIN_CMS)
                {
                    if (ElecrocSvc.Instance.IsLocal)
                        path = String.Format(@"{0}\PrinterJTP\Output_FrameBmp",
                            ElecrocSvc.Instance.ServerSetup.Substring(0, ElecrocSvc.Instance.ServerSetup.LastIndexOf(@"\")));
                    else path = @"\\" + jtp.MachineName + @"\" + "Output_FrameBmp";
                    if (!paths.Contains(path)) paths.Add(path);
                }
            }

            var result = (Dictionary<string, List<string>>)
                ElecrocSvc.Instance.ProcessService(new TiffResInfoSvc(GetJobNameList(), paths.ToArray()));
            Response.Output.WriteLine("0");
            StringBuilder builder = new StringBuilder();
            foreach (var currentJobName in result.Keys)
            {
                // Reuses one builder per job. A job with folders d1 and d2 builds "|d1|d2", and
                // Substring(1) drops the leading bar to give "job:d1|d2".
                builder.Remove(0, builder.Length);
                List<String> dirs = result[currentJobName];
                foreach (string dir in dirs)
                {
                    builder.Append("|" + dir);
                }
                Response.Output.WriteLine(currentJobName + ":" + builder.ToString().Substring(1));
            }
        }

        private void GetTiffDirSize()
        {
            string dirs = Request.Params.Get("paths");
            // The client sends several directories in one parameter separated by '|'. The service
            // returns their combined size as a decimal.
            var dirList = dirs.Split('|');
            var dirSize = (decimal)ElecrocSvc.Instance.ProcessService(new GetTiffDirSize(dirList));
            Response.Output.WriteLine("0");
            Response.Output.WriteLine(dirSize);
        }

        /// <summary>
        /// Lists JobAlias and turns each ".lnk" shortcut into a job name by taking the text between
        /// the last backslash and the last dot, so "X\Job7.lnk" gives "Job7". The array has one
        /// slot per entry, and a slot stays null where the entry is not a shortcut.
        /// </summary>
        private string[] GetJobNameList()
        {
            var jobAlias = ElecrocSvc.Instance.JobAlias;
            var tmpFiles = Directory.GetFileSystemEntries(jobAlias);
            var jobNames = new string[tmpFiles.Length];
            for (int i = 0; i < tmpFiles.Length; ++i)
            {
                if (tmpFiles[i].EndsWith(".lnk"))
                {
                    int headPos = tmpFiles[i].LastIndexOf('\\') + 1;
                    int tailPos = tmpFiles[i].LastIndexOf('.');
                    jobNames[i] = tmpFiles[i].Substring(headPos, tailPos - headPos);
                }
            }
            return jobNames;
        }

        private void FindDotRes()
        {
            int jobID = Int32.Parse(Request.Params.Get("jobID"));
            Response.Output.WriteLine("0");
            var tiffs = JobTiffInfo(jobID);
            // Reports only TIFF records whose file exists on disk and is non-empty, one PathName
            // per line.
            var query = from tiff in tiffs
                        where File.Exists(tiff.PathName)
                        where (new FileInfo(tiff.PathName)).Length > 0
                        select tiff;
            foreach (var tiff in query)
            {
                Response.Output.WriteLine(tiff.PathName);
            }
            Response.Output.Flush();
        }

        /// <summary>
        /// The copy is delegated to TiffSvc through ProcessService, whose result must be a bool. It
        /// is cast directly, so any other result type throws.
        /// </summary>
        private void CopyTiffToServer()
        {
            var tiffPath = Request.Params.Get("tiffPath");
            var copyTask = new TiffSvc(tiffPath);
            var result = ElecrocSvc.Instance.ProcessService(copyTask);
            if ((bool)result)
            {
                Response.Output.WriteLine("0");
                return;
            }
            Response.Output.WriteLine("-1");
        }

        /// <summary>
        /// The source path is built as TiffTemp\&lt;tifDirName&gt;\&lt;tiffName&gt;, and each level
        /// is checked by EnsureUnder. The destination must pass TiffSvc.IsTiffOutput before the
        /// copy is queued.
        /// </summary>
        private void CopyTiffToProcesser()
        {
            var tiffName = Request.Params.Get("tiffName");
            var destPath = Request.Params.Get("destPath");
            var tiffDirName = Request.Params.Get("tifDirName");
            var tiffDir = ElecrocSvc.Instance.ServerRoot + @"\TiffTemp\" + tiffDirName;
            EnsureUnder(ElecrocSvc.Instance.ServerRoot + @"\TiffTemp\", tiffDir);
            var tiffPath = tiffDir + @"\" + tiffName;
            EnsureUnder(tiffDir, tiffPath);
            if (!TiffSvc.IsTiffOutput(destPath))
                throw new ArgumentException("Invalid path: " + destPath);
            var copyTask = new TiffSvc(tiffPath, destPath);
            var result = ElecrocSvc.Instance.ProcessService(copyTask);
            if ((bool)result)
            {
                Response.Output.WriteLine("0");
                return;
            }
            Response.Output.WriteLine("-1");
        }

        /// <summary>
        /// This act reads "tiffDirName", while the upload and copy acts read "tifDirName".
        /// </summary>
        private void RemoveTempTiff()
        {
            var tiffDirName = Request.Params.Get("tiffDirName");
            var tiffPath = ElecrocSvc.Instance.ServerRoot + @"\TiffTemp\" + tiffDirName;
            EnsureUnder(ElecrocSvc.Instance.ServerRoot + @"\TiffTemp\", tiffPath);
            if (Directory.Exists(tiffPath))
            {
                // The delete is retried once after 100 ms. A second failure propagates to
                // Page_Load and is reported as "-1".
                try
                {
                    Directory.Delete(tiffPath, true);
                }
                catch (Exception)
                {
                    Thread.Sleep(100);
                    Directory.Delete(tiffPath, true);
                }                
            }
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Matches the job's nodes against all four TIFF node types, including the built-in CMS
        /// variants.
        /// </summary>
        private void getTiffNode(JobService jobSvc)
        {
            HashSet<int> jtpTypes = new HashSet<int>
            {
                (int)NodeInfoSys.NodeType.PROCESS_RIP_TIFF,
                (int)NodeInfoSys.NodeType.PROCESS_AUTO_SCREEN_TIFF,
                (int)NodeInfoSys.NodeType.PROCESS_RIP_TIFF_WITH_BUILTIN_CMS,
                (int)NodeInfoSys.NodeType.PROCESS_AUTO_SCREEN_TIFF_WITH_BUILTIN_CMS
            };
            getTiffNode(jtpTypes, jobSvc.Ticket.NodeID());
        }

        /// <summary>
        /// Maps the JtpID of each matching JTP to its output folder for the requested jobName.
        /// Then, for each node of the job with a matching type, it writes "JobNodeID:Alias:folder".
        /// If no JTP matches, it returns before writing "0", so the reply is empty.
        /// </summary>
        private void getTiffNode(HashSet<int> jtpTypes, int[] nodeIdList)
        {
            var jobName = Request.Params.Get("jobName");
            JTPList jtpList = new JTPList();
            JTPClass[] jtps = jtpList.List;
            Dictionary<int, string> inTiffOut = new Dictionary<int, string>();
            string path;
            foreach (JTPClass jtp in jtps)
            {
                if (jtpTypes.Contains(jtp.JtpType))
                {
                    if (ElecrocSvc.Instance.IsLocal)
                        path = String.Format(@"{0}\PrinterJTP\Output_FrameBmp\{1}",
                            ElecrocSvc.Instance.ServerSetup.Substring(0, ElecrocSvc.Instance.ServerSetup.LastIndexOf(@"\")),
                            jobName);
                    else path = @"\\" + jtp.MachineName + @"\Output_FrameBmp\" + jobName;
                    // Add throws on a repeated JtpID. The lookup further down throws if a node's
                    // JtpID has no entry here.
                    inTiffOut.Add(jtp.JtpID, path);
                }
            }
            if (inTiffOut.Count == 0) return;
            Response.Output.WriteLine("0");
            foreach (var nodeID in nodeIdList)
            {
                var nodeInfo = ClientExtension.Request<RetNodeInfo>
                    (new GetNodeInfo { NodeID = nodeID })
                    .Info;
                if (jtpTypes.Contains(nodeInfo.NodeType))
                {
                    // nodeInfo.JtpID : 由节点ID定位到JtpID
                    Response.Output.WriteLine(nodeInfo.JobNodeID + ":" + nodeInfo.Alias + ":"
                        + inTiffOut[nodeInfo.JtpID]);
                }
            }
        }

        /// <summary>
        /// Narrower than getTiffNode(JobService): only the two non-CMS TIFF node types count as
        /// screen nodes.
        /// </summary>
        private void GetScreenNodes(JobService jobSvc)
        {
            HashSet<int> jtpTypes = new HashSet<int>
            {
                (int)NodeInfoSys.NodeType.PROCESS_RIP_TIFF,
                (int)NodeInfoSys.NodeType.PROCESS_AUTO_SCREEN_TIFF
            };
            getTiffNode(jtpTypes, jobSvc.Ticket.NodeID());
        }

        /// <summary>
        /// Replies with the number of the job's nodes of the two non-CMS TIFF types. The client
        /// gets "0" even when that count is zero, so the second line carries the answer.
        /// </summary>
        private void ContainsScreenNode(JobService jobSvc)
        {
            Response.Output.WriteLine("0");
            int score = 0;
            var nodeIDList = jobSvc.Ticket.NodeID();
            foreach (var nodeID in nodeIDList)
            {
                var nodeInfo = ClientExtension.Request<RetNodeInfo>(
                    new GetNodeInfo { NodeID = nodeID })
                    .Info;
                if (nodeInfo.NodeType == (int)NodeInfoSys.NodeType.PROCESS_RIP_TIFF
                    || nodeInfo.NodeType == (int)NodeInfoSys.NodeType.PROCESS_AUTO_SCREEN_TIFF)
                {
                    ++score;
                }
            }
            Response.Output.WriteLine(score);
        }

        /// <summary>
        /// Mode 0 starts the file with FileMode.Create, overwriting any earlier file. Any other
        /// number uses FileMode.Append, so a large TIFF can be sent in successive chunks to the
        /// same name.
        /// </summary>
        private void UploadTiff()
        {
            var fileName = Request.Params.Get("fileName");
            var tifDirName = Request.Params.Get("tifDirName");
            var appendStr = Request.Params.Get("mode");
            int mode = Int32.Parse(appendStr);
            var baseDir = ElecrocSvc.Instance.ServerRoot + @"\TiffTemp\" + tifDirName + @"\";
            // The folder is validated before it is created, so a tifDirName that escapes TiffTemp
            // never gets a directory made for it.
            EnsureUnder(ElecrocSvc.Instance.ServerRoot + @"\TiffTemp\", baseDir);
            if (!Directory.Exists(baseDir))
            {
                Directory.CreateDirectory(baseDir);
            }
            var filePath = baseDir + @"\" + fileName;
            EnsureUnder(baseDir, filePath);
            FileMode fMode = mode == 0 ? FileMode.Create : FileMode.Append;
            Common.IOUtils.WriteDataFromStream(Request.InputStream, filePath, fMode);
            Response.Output.WriteLine("0");
        }

        private void WriteResToSkeleton(JobService jobSvc)
        {
        }

        /// <summary>
        /// Throws ArgumentException unless path resolves to baseDir or somewhere inside it.
        /// GetFullPath collapses ".." segments, so "C:\S\TiffTemp\..\web.config" becomes
        /// "C:\S\web.config" and is rejected.
        /// </summary>
        private static void EnsureUnder(string baseDir, string path)
        {
            string sep = Path.DirectorySeparatorChar.ToString();
            string root = Path.GetFullPath(baseDir);
            // The trailing separator keeps a sibling such as "C:\S\TiffTemp2" from passing as a
            // prefix match of "C:\S\TiffTemp".
            if (!root.EndsWith(sep)) root += sep;
            string full = Path.GetFullPath(path);
            // The comparisons ignore case. The second test accepts a path equal to the base folder
            // itself, written without its trailing separator.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(full + sep, root, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid path: " + path);
            }
        }

        /// <summary>
        /// Writes the request body to a file named by fileName inside the job's folder from
        /// ElecrocSvc.JobPath.
        /// </summary>
        private void UploadOutputIni()
        {
            String ifFileName = Request.Params.Get("fileName");
            int jobID = Int32.Parse(Request.Params.Get("JobID"));
            var jobOutput = ElecrocSvc.JobPath(jobID);
            // The name is appended to the job path with no separator added, and the joined path is
            // what EnsureUnder checks and what gets written.
            EnsureUnder(jobOutput, jobOutput + ifFileName);
            FileMode mode = System.IO.File.Exists(jobOutput + ifFileName)
                ? FileMode.Create : FileMode.Append;
            Common.IOUtils.WriteDataFromStream(Request.InputStream, jobOutput + ifFileName, mode);
            Response.Output.WriteLine("0");
        }
    }
}
