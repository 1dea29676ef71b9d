/*
 * Serves INX requests for a job through one page, with the act parameter choosing the action:
 * list, import, delete or preview INX files under the job's INX folder, check files, pre-submit a
 * file to the job service, or check the client license. Replies are line-oriented text, mostly
 * INI-style sections with Result and Message keys. The first line is 0 unless the action or an
 * error handler clears it. Relative names from the request in import, delete and preview go
 * through IsUnderFolder before the file system is touched with them. InxSession keeps a
 * process-wide set of client addresses, and GetInxNum compares its size with the native license
 * count before registering another address.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;

using Beldevo.Brabetra;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.Client.Common;
using Beldevo.DocGenWrapper;


namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// Process-wide registry of client addresses, held in one container that is created when the
    /// class is first used. Its timer starts at that moment and then reschedules itself every
    /// minute.
    /// </summary>
    public static class InxSession
    {
        /// <summary>
        /// 会话对象的容器
        /// </summary>
        class InxContainer
        {
            /// <summary>
            /// 会话清理的间隔（毫秒）
            /// </summary>
            const int CleanPeriod = 60000;

            /// <summary>
            /// 已启动客户端的地址
            /// </summary>
            HashSet<string> _ipMap;

            /// <summary>
            /// Addresses that were registered at the last timer tick and have not called Fetch
            /// since. It shares the _ipMap lock and the same comparer.
            /// </summary>
            HashSet<string> _watched;

            /// <summary>
            /// 失效会话清理计时器
            /// </summary>
            System.Threading.Timer _cleanTimer;


            public InxContainer()
            {
                // Both sets ignore case, so addresses that differ only in letter case count as one
                // client.
                var comparer = StringComparer.OrdinalIgnoreCase;
                _ipMap = new HashSet<string>(comparer);
                _watched = new HashSet<string>(comparer);

                // The timer is created without a due time, so the callback cannot run until the
                // Change call below. By then _cleanTimer is assigned, and the callback relies on
                // that when it reschedules itself.
                this._cleanTimer = new System.Threading.Timer(
                    (state) =>
                    {
                        // 清理失效的会话
                        ClearDead();
                        lock (_ipMap)
                        {
                            // After the clear, every registered address is marked as watched
                            // again. A Fetch from that address before the next tick removes the
                            // mark.
                            _watched.UnionWith(_ipMap);
                        }
                        // A period of 0 makes the timer one-shot, so the next tick is scheduled
                        // only after this one finishes and two ticks never overlap.
                        this._cleanTimer.Change(CleanPeriod, 0);
                    }
                );
                // The first tick fires one CleanPeriod, 60 seconds, after construction.
                this._cleanTimer.Change(CleanPeriod, 0);
            }

            /// <summary>
            /// 清理无效的会话
            /// </summary>
            private void ClearDead()
            {
                // At each tick _watched holds the addresses that have not called Fetch since the
                // previous tick. On the first tick it is empty and the method returns at once.
                // This step only empties _watched and leaves _ipMap unchanged.
                lock (_ipMap)
                {
                    if (_watched.Count == 0)
                        return;

                    _watched.Clear();
                }
            }

            /// <summary>
            /// 登记客户端
            /// </summary>
            /// <param name="ip">客户端地址</param>
            public void Fetch(string ip)
            {
                // Registering a known address only clears its watched mark. A new address is added
                // to _ipMap, which raises the launched count by one. Repeated calls never add an
                // address twice.
                lock (_ipMap)
                {
                    if (_ipMap.Contains(ip))
                    {
                        _watched.Remove(ip);
                        return;
                    }
                    _ipMap.Add(ip);
                    return;
                }
            }

            /// <summary>
            /// Removes the address from the registry; an unknown address is ignored.
            /// </summary>
            public void Close(string ip)
            {
                lock (_ipMap)
                {
                    if (_ipMap.Contains(ip))
                    {
                        _ipMap.Remove(ip);
                    }
                }
            }

            /// <summary>
            /// 获取启动数目
            /// </summary>
            /// <returns>已启动客户端数目</returns>
            public int GetContainSize()
            {
                // Number of registered addresses. In this code an entry leaves _ipMap only through
                // Close.
                return _ipMap.Count();
            }

            /// <summary>
            /// 获取已启动客户端列表
            /// </summary>
            /// <returns>以@分隔的客户端地址</returns>
            public string getClientList()
            {
                string ret = "";
                // Works on a snapshot array, and each address is followed by @. Two addresses a
                // and b give a@b@, and an empty registry gives an empty string.
                foreach (string ip in _ipMap.ToArray())
                {
                    ret = ret + ip + "@";
                }
                return ret;
            }

        }
        /// <summary>
        /// Single shared container, built during type initialization of InxSession.
        /// </summary>
        private static InxContainer _container = new InxContainer();

        /// <summary>
        /// 登记客户端
        /// </summary>
        /// <param name="ip">客户端地址</param>
        public static void Client(string ip)
        {
            // Adds a new address or refreshes the watched mark of a known one.
            _container.Fetch(ip);
        }

        /// <summary>
        /// 获取启动数目
        /// </summary>
        public static int GetLanchedNumber()
        {
            return _container.GetContainSize();
        }

        /// <summary>
        /// 获取已启动客户端列表
        /// </summary>
        public static string GetLanchedName()
        {
            return _container.getClientList();
        }
    }

    public class Inx : System.Web.UI.Page
    {
        public static readonly string INX_POSTFIX = ".inx";
         /// <summary>
         /// Native call whose result is the licensed client count that GetInxNum compares against.
         /// </summary>
         [DllImport("CheckJoitAndPageCut.dll")]
        public static extern int GetInxLicense();

        /// <summary>
        /// Static, so all requests in the process share it. Once a nonzero dongle id is fetched for
        /// an encrypted INX file, later previews reuse it without asking the job service again. It
        /// stays 0 until a fetch succeeds.
        /// </summary>
        protected static int dongleID = 0;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Every reply starts with a 0 line. The checklicence branch and both error handlers
            // clear it before writing their own output.
            Response.Output.WriteLine(0);
            string action = Request.Params.Get("act");
            // Without act, the reply is just that 0 line.
            if (action == null)
            {
                return;
            }
            Stream sPost = Request.InputStream;
            try
            {
                if (action == "getinxlist")
                {
                    // A missing or non-numeric jobID makes int.Parse throw, and the generic
                    // handler reports that as -1.
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    string strRet = GetInxFileList(jobID);
                    Response.Output.WriteLine(strRet);
                }
                else if (action == "deleteinxlist")
                {
                    // param is handed to INIFileAccessor, whose Contents section lists the folders
                    // to delete.
                    string path = Request["param"];
                    INIFileAccessor iniStream = new INIFileAccessor(path);

                    string strRet = DeleteInxFileList(iniStream);
                    Response.Output.WriteLine(strRet);
                }
                else if (action == "getinxpage")
                {
                    // Same INI form as for deletion, but its Contents keys describe one file and a
                    // page range.
                    string path = Request["param"];
                    INIFileAccessor iniStream = new INIFileAccessor(path);

                    string strRetPage = GetInxPage(iniStream);
                    Response.Output.WriteLine(strRetPage);
                }
                else if (action == "import")
                {
                    int nRet = ImportInx();
                    Response.Output.WriteLine(nRet);
                }
                else if (action == "checkExists")
                {
                    CheckExists();
                }
                else if (action == "presubmit")
                {
                    int nRet = PreCommitInx();
                    Response.Output.WriteLine(nRet);
                }
                else if (action == "checklicence")
                {
                    // Drops the leading 0 so the reply holds only the license result, 0 or -1.
                    Response.ClearContent();
                    string ip = Request.Params.Get("address");
                    int nRet = GetInxNum(ip);
                    Response.Output.WriteLine(nRet);
                }

            }
            catch (ExceptionBase exl)
            {
                // ExceptionBase failures replace the normal output with their own error code,
                // stack trace and details.
                Response.ClearContent();
                Response.Output.WriteLine(exl.ErrorCode);
                Response.Output.WriteLine(exl.StackTrace);
                exl.WriteTo(Response.Output);
            }
            catch (Exception x)
            {
                // Any other failure is written as -1, followed by the message and the stack trace.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(x.Message);
                Response.Output.WriteLine(x.StackTrace);
            }
        }
         /// <summary>
        /// 检查INX许可并登记客户端
        /// </summary>
        /// <returns>0成功，-1超出许可数目</returns>
        private int GetInxNum(string ip)
        {
            // The comparison uses >, so registration still proceeds when the count equals the
            // license. With a license of 3 and 3 addresses registered, a fourth address is added
            // and the count becomes 4. Only a count above the license returns -1, and then nothing
            // is registered.
            if(getLanchedNum() > GetInxLicense())
            {
                return -1;
            }
            InxSession.Client(ip);
            return 0;
        }
		        /// <summary>
        /// 获取INX启动的数目
        /// </summary>
        /// <returns>已启动客户端数目</returns>
        private int getLanchedNum()
        {           
            return InxSession.GetLanchedNumber();
        }
		
		// 获取文件是否存在 Client/INX/inx/..bmp
        private void CheckExists()
        {
            //返回值0成功，其他返回原因
            Response.Output.WriteLine("0");
            // 输出数据
            int jobId = int.Parse(Request.Params.Get("jobID"));
            // The check runs against the job's INX folder. IOUtils is given the request body and
            // the response writer, and writes its answer after this method's own 0 line.
            string subPath = Path.Combine(ElecrocSvc.JobPath(jobId), "INX");
            IOUtils.CheckInxFileExist(subPath, Request.InputStream, Response.Output);
        }

        /// <summary>
        /// 预提交INX文件
        /// </summary>
        private int PreCommitInx()
        {
            int nRet = 0;
            int jobId = int.Parse(Request.Params.Get("jobID"));
            int nodeId = int.Parse(Request.Params.Get("nodeID"));
            string filename = Request.Params.Get("name");
            string filepath = Request.Params.Get("path");
            var client = ClientSession.Client();
            // The job service returns the result code for the AddInxFile request, and Page_Load
            // writes it after the leading 0. parameter is always sent empty.
            nRet = client.Request<RetInt>(new AddInxFile() { path = filepath, name = filename, jobID = jobId, nodeID = nodeId, parameter = string.Empty }).Value;
            return nRet;
        }


        /// <summary>
        /// 获取作业的INX文件清单
        /// </summary>
        /// <returns>INX文件清单</returns>
        private string GetInxFileList(int jobID)
        {
            StringBuilder sb = new StringBuilder();
            // INX files live in the INX subfolder of the job's root path.
            string inxpath = new JobService(jobID).PathRoot;
            inxpath += @"\INX";
            sb.Append("[Inxinfo]\n");

            // A job without an INX folder gets an empty reply, without even the [Inxinfo] header
            // already placed in the builder.
            if (!Directory.Exists(inxpath))
                return "";

            List<InxImp> inxList = EPXOper.GetInxFileList(inxpath);
            // Layout is [Inxinfo] with num=N, then one [InxinfoK] section per file, with K
            // counting from 0. Two files give num=2, [Inxinfo0] and [Inxinfo1].
            sb.Append(string.Format("num={0}\n", inxList.Count));
            int i = 0;
            foreach (InxImp inx in inxList)
            {
                sb.Append(string.Format("[Inxinfo{0}]\n",i));
                sb.Append(inx.ToIniString());
                i++;
            }
            return sb.ToString();
        }

        private static bool IsUnderFolder(string baseDir, string path)
        {
            try
            {
                // The trailing separator stops a sibling folder with the same prefix from
                // matching. A base of D:\jobs\INX accepts D:\jobs\INX\a but not D:\jobs\INX2\a.
                // GetFullPath resolves .. segments first, so a path is judged by where it really
                // lands, and the comparison ignores case.
                string root = Path.GetFullPath(baseDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path that GetFullPath rejects counts as outside the folder.
                return false;
            }
        }

        /// <summary>
        /// Reads the whole request body as lines and closes the reader. An empty body throws no
        /// resource.
        /// </summary>
        private string[] DataFromStream()
        {
            StreamReader m_reader = new StreamReader(Request.InputStream);
                       
            //开始读取
            List<string> sArray = new List<string>();
            string strLine;
            while ((strLine = m_reader.ReadLine()) != null)
            {
                sArray.Add(strLine);
            }
            m_reader.Close();
            if (sArray.Count == 0)
            {
                throw new Exception("no resource");
            }
            return sArray.ToArray();
        }

        /// <summary>
        /// Reads JobID and Num from the Contents section, then entries Num0 to Num{Num-1}, each a
        /// folder relative to the job's INX folder. Num defaults to 0, so a missing count deletes
        /// nothing and returns Result=0.
        /// </summary>
        private string DeleteInxFileList(INIFileAccessor iniStream)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[Content]\n");
            string jobID = iniStream.GetValue("Contents", "JobID", "");
            int nJobID = int.Parse(jobID);
            string inxPath = new JobService(nJobID).PathRoot;            
            inxPath += @"\INX";    
            string fullpath = "";
            int count = int.Parse(iniStream.GetValue("Contents", "Num", "0"));
            for (int i = 0; i < count; i++)
            {
                string path = iniStream.GetValue("Contents", string.Format("Num{0}", i), "");
                // Blank entries are skipped. A blank entry would otherwise resolve to the INX
                // folder itself, which passes the check below.
                if (path.Length == 0)
                    continue;
                fullpath = inxPath + "\\" + path;
                // The first entry outside the INX folder stops the loop with Result=-1 and that
                // entry as Message. Folders removed by earlier entries stay deleted.
                if (!IsUnderFolder(inxPath, fullpath))
                {
                    sb.Append("Result=-1\n");
                    sb.Append(string.Format("Message={0}\n", path));
                    return sb.ToString();
                }
                // Only directories are removed, recursively. An entry that names a file, or names
                // nothing that exists, is passed over silently.
                if (Directory.Exists(fullpath))
                {
                    try
                    {
                        Directory.Delete(fullpath, true);
                    }
                    catch (Exception )
                    {
                        // A failed delete also ends the run with the entry as Message, and later
                        // entries are not tried.
                        sb.Append("Result=-1\n");
                        sb.Append(string.Format("Message={0}\n", path));
                        return sb.ToString();
                    }
                }
            }
            sb.Append("Result=0\n");
            return sb.ToString();
        }

        private int ImportInx()
        {
            // Saves the request body as an INX file under the job's INX folder, keeping only the
            // last folder of relativePath.
            int nJobID = int.Parse(Request.Params.Get("jobID"));
            string strRelativepath = Request.Params.Get("relativePath");

            string inxPath = new JobService(nJobID).PathRoot;
            string folderName = Path.GetDirectoryName(strRelativepath);
            int nIndex = folderName.LastIndexOfAny(new[] { '\\', '/' });
            // For relativePath a\b\c.inx, the folder is a\b and the last separator is at index 1.
            // The name becomes b\c.inx and the target is the job root plus INX\b\c.inx. With no
            // folder part, the file goes straight into INX.
            string inxFilePath = Path.Combine(folderName.Substring(nIndex + 1), Path.GetFileName(strRelativepath));
            string path = string.Format("{0}\\{1}\\{2}",inxPath,"INX",inxFilePath);
            // A name that climbs out through .. is rejected before any folder is created.
            if (!IsUnderFolder(inxPath + "\\INX", path))
                throw new Exception("invalid path");
            if (!Directory.Exists(Path.GetDirectoryName(path)))
                Directory.CreateDirectory(Path.GetDirectoryName(path));

            Stream sPost = Request.InputStream;
            FileStream fs = null;
            // Both modes leave an empty file to write into: Create makes a new one and Truncate
            // empties the existing one.
            if (!File.Exists(path))
                fs = new FileStream(path, FileMode.Create);
            else
                fs = new FileStream(path, FileMode.Truncate);

            // The buffer is sized from the body length and filled by one Read, and the whole body
            // becomes the file content. The method returns 0; failures throw to Page_Load.
            byte[] buffer = new byte[sPost.Length];
            sPost.Read(buffer, 0, buffer.Length);
            fs.Write(buffer, 0, buffer.Length);
            fs.Flush();
            sPost.Close();
            fs.Close();
            return 0;
        }

        /// <summary>
        /// Renders a page range of one INX file into the job's InxPreview folder and answers with a
        /// Contents section. Result is 0 on success and 1 for a path outside INX or when GetInxFile
        /// returns null. It is 2 when an encrypted file has no dongle id, 3 when no action XML is
        /// built or extraction returns nonzero, and 4 when extraction throws.
        /// </summary>
        private string GetInxPage(INIFileAccessor iniStream)
        {
            int nRet = 0;
            StringBuilder sb = new StringBuilder();
            sb.Append("[Content]\n");
            string jobID = iniStream.GetValue("Contents", "JobID", "");
            int nJobID = int.Parse(jobID);
            string pdfpath = "";
            string path = "";
            string inxPath = new JobService(nJobID).PathRoot;
            path = inxPath;
            path += @"\InxPreview";
            // The preview folder is created up front, before the requested file is checked.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            inxPath += @"\INX";            
            string relativepath = iniStream.GetValue("Contents", "Relativepath", "");
            string inxName = iniStream.GetValue("Contents", "InxName", "");
            string inxRoot = inxPath;
            // Relativepath and InxName from the INI are joined under INX and checked as one path.
            inxPath = inxPath + "\\" + relativepath;
            pdfpath = inxPath + "\\" + inxName;
            if (!IsUnderFolder(inxRoot, pdfpath))
            {
                sb.Append("Result=1\n");
                sb.Append("Message=\n");
                return sb.ToString();
            }
            
            InxImp inxImp = EPXOper.GetInxFile(pdfpath);
            if (inxImp == null)
            {
                sb.Append("Result=1\n");
                sb.Append("Message=\n");
                return sb.ToString();
            }

            // Startpage and Endpage default to 0 when absent; a non-numeric value throws to
            // Page_Load.
            string startpage = iniStream.GetValue("Contents", "Startpage", "0");
            int nStartpage = int.Parse(startpage);

            string endpage = iniStream.GetValue("Contents", "Endpage", "0");
            int nEndpage = int.Parse(endpage);
            // A dongle id is fetched only for an encrypted file, where EncryptType is not 0, and
            // only while none is cached. A failed fetch leaves dongleID at 0 and answers Result=2.
            if (dongleID == 0 && inxImp.EncryptType != 0)
            {
                var client = ClientSession.Client();
                dongleID = client.Request<RetDongleID>(new DongleIDMsg()).dongleID;
                if (dongleID == 0)
                {
                    sb.Append("Result=2\n");
                    sb.Append("Message=\n");
                    return sb.ToString();
                }
            }
            string strMsg = "";
            // GetExtractActionXml receives the file, the InxPreview folder, the page range and the
            // dongle id, and may fill strMsg. strMsg is returned as Message on success.
            string strAction = EPXOper.GetExtractActionXml(inxImp, path, nStartpage, nEndpage, dongleID, ref strMsg);
            if (strAction.Length > 0)
            {

                XmlDocument doc = new XmlDocument();
                // Whitespace is preserved so the action XML reaches PDFExtract as it was built.
                doc.PreserveWhitespace = true;
                doc.LoadXml(strAction);
                PDFExtract pdf = new PDFExtract(doc.DocumentElement);
                try
                {
                    nRet = pdf.Extract();
                    if (nRet == 0)
                    {
                        sb.Append("Result=0\n");
                        sb.Append(string.Format("Message={0}\n", strMsg));
                    }
                    else
                    {
                        sb.Append("Result=3\n");
                        sb.Append("Message=\n");
                        return sb.ToString();
                    }
                }
                catch
                {
                    sb.Append("Result=4\n");
                    sb.Append("Message=\n");
                    return sb.ToString();
                }
            }
            else
            {
                sb.Append("Result=3\n");
                sb.Append("Message=\n");
                return sb.ToString();
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Plain holder for a file name, a page count and a page range. The constructor starts every
    /// field empty or at 0.
    /// </summary>
    public class InxSplitFile
    {
        public string m_strFileName;
        public int m_nPageNum;
        public int m_nFromPage;
        public int m_nToPage;
        public InxSplitFile()
        {
            m_strFileName = "";
            m_nPageNum = 0;
            m_nFromPage = 0;
            m_nToPage = 0;
        }
    }
}
