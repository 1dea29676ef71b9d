/*
 * Serves two ASP.NET pages that answer plain-text requests about print jobs. Each page reads the
 * "act" request parameter in Page_Load and dispatches to one private handler. Some handlers first
 * go through AccessJob.Access with a lock level and a JobCall delegate; others read the jobID
 * themselves. Every response begins with a "0" line. Handlers that must control the whole body
 * call Response.ClearContent to drop it, and errors replace it with "-1" and a message. ImposRes
 * handles imposition resources, preview-image lookup, node XML naming settings and name-template
 * files. PDFToolJTP keeps per-node input and output resource lists in one PDFToolRecorder.xml file
 * per job.
 */
using System;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Web;
using Beldevo.Brabetra.JobSvc.TicketSvc;
using System.Web.UI.WebControls;
using System.Web.UI;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// Page whose Page_Load picks one handler by the "act" parameter and reports results as lines
    /// of text in the response.
    /// </summary>
    public class ImposRes : System.Web.UI.Page
    {

        #region private methods
        /// <summary>
        /// Page_Load
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // The "0" line is written before dispatch, so on success the handler's output follows
            // it. The catch blocks and some handlers call Response.ClearContent to remove it.
            Response.Output.WriteLine(0);
            string act = Request.Params.Get("act");
            // With no act the response is just the "0" line. PDFToolJTP differs: there a missing
            // act raises "parameter error".
            if (act == null)
            {
                return;
            }
            try
            {
                if (act == "load")
                {
                    // A missing jobID makes int.Parse throw ArgumentNullException and a
                    // non-numeric one throws FormatException. The general catch below turns both
                    // into "-1" plus the message.
                    int jobid = int.Parse(Request.Params.Get("jobID"));
                    // AccessJob.Access receives the id, a read lock level and the handler as a
                    // JobCall. The handler then gets a JobService for that job instead of the raw
                    // id.
                    AccessJob.Access(jobid, LockLevel.Read, new JobCall(LoadImposRes));
                }
                else if (act == "loadForPDFTool")
                {
                    int jobid = int.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobid, LockLevel.Read, new JobCall(LoadImposResForPDFTool));
                }
                else if (act == "preview")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    // PreviewSignature writes one more "0", so the body becomes two "0" lines.
                    PreviewSignature(jobID);
                }
                else if (act == "getPreviewName")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    // Called with the bare id, not through AccessJob.Access; the handler builds
                    // its own JobService.
                    GetSignaturePreviewName(jobID);
                }
                else if (act == "delete")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobID, LockLevel.Read, new JobCall(DeleteSignature));
                }
                else if (act == "manager")
                {
                    // Name-template management uses a server-wide folder, so no jobID is parsed
                    // for this act.
                    ManagerNameTPL();
                }
                else if (act == "checkManualNameParam")//检查指定工作节点关于手动命名的参数设置
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    CheckManualNameParam(jobID);
                }
                else if (act == "updateManualName")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    UpdateManualName(jobID);
                }
                else if (act == "checkName")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobID, LockLevel.Read, new JobCall(CheckName));
                }
                else
                {
                    // Any other act value ends up in the general catch below, which answers "-1"
                    // and "Invalid Request Act".
                    throw new Exception("Invalid Request Act");
                }

            }
            catch (ExceptionBase ee)
            {
                // ExceptionBase errors are written by their own WriteTo after the leading "0" is
                // cleared. ManagerNameTPL's download raises this kind with code -1.
                Response.ClearContent();
                ee.WriteTo(Response.Output);
            }
            catch (Exception ee)
            {
                // Other exceptions give a two-line body: "-1", then the exception message.
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ee.Message);
            }
        }


        /// <summary>
        /// 载入工作的拼大版资源
        /// </summary>
        /// <param name="job">对应的工作</param>
        private void LoadImposRes(JobService job)
        {
            // Asks the service for the job's resource info with ResType 8 and writes it after the
            // leading "0" through LocalRes.WriteResInfo.
            var getResInfo = new GetResInfo();
            getResInfo.JobID = job.JobID;
            getResInfo.ResType = 8;
            var resInfo = ClientExtension.Request<RetResInfo>(getResInfo).Info;
            LocalRes.WriteResInfo(resInfo, this.Response.Output);
        }

        private void LoadImposResForPDFTool(JobService job)
        {
            var getResInfo = new GetResInfo();
            getResInfo.JobID = job.JobID;
            getResInfo.ResType = 8;
            // Setting IgnoreOldImpo is the only difference from LoadImposRes.
            getResInfo.IgnoreOldImpo = true;
            var resInfo = ClientExtension.Request<RetResInfo>(getResInfo).Info;
            LocalRes.WriteResInfo(resInfo, this.Response.Output);
        }

        private void PreviewSignature(int jobID)
        {
            // Adds a second "0" line after the one Page_Load wrote; jobID is not read.
            Response.Output.WriteLine(0);
        }

        private void GetSignaturePreviewName(int jobID)
        {
            string resID = Request.Params.Get("ResID");
            string name = Request.Params.Get("Name");
            string simpName = Request.Params.Get("SimpName");
            JobService job = new JobService(jobID);
            string jobpath = job.PathRoot;
            // Plain concatenation, so the result is a valid folder only if PathRoot ends with a
            // separator.
            string surfacePath = jobpath + @"Surfaces\";
            string FrontEmg = "Front";
            string BackEmg = "Back";
            string FrontChn = "正面";
            string BackChn = "背面";
            // First candidate: the full name plus "_Pre.jpg". When found, only the file name (not
            // the path) is written after the leading "0".
            string psName = name + "_Pre.jpg";
            string psPath = surfacePath + psName;
            if (File.Exists(psPath))
            {
                Response.Output.WriteLine(psName);
                return;
            }
            // Second candidate uses SimpName. A null SimpName yields "_Pre.jpg", because string
            // concatenation treats null as empty.
            psName = simpName + "_Pre.jpg";
            psPath = surfacePath + psName;
            if (File.Exists(psPath))
            {
                Response.Output.WriteLine(psName);
                return;
            }
            string chn = name;
            // Third candidate swaps a trailing English side word for the Chinese word for front or
            // back: "Sig1Front" becomes "Sig1正面_Pre.jpg". A null Name throws here and Page_Load
            // reports it as "-1".
            if (name.EndsWith(FrontEmg)) chn = name.Substring(0, name.Length - FrontEmg.Length) + FrontChn;
            else if (name.EndsWith(BackEmg)) chn = name.Substring(0, name.Length - BackEmg.Length) + BackChn;
            psName = chn + "_Pre.jpg";
            psPath = surfacePath + psName;
            if (File.Exists(psPath))
            {
                Response.Output.WriteLine(psName);
                return;
            }


            // If no candidate exists, the body is "0", "-1", then the message, because the leading
            // "0" is not cleared here.
            Response.Output.WriteLine(-1);
            Response.Output.WriteLine("Preview image not exists!");
        }

        private void CheckManualNameParam(int jobID)
        {
            //前端发来节点ID
            int nodeID = int.Parse(Request.Params.Get("nodeID"));

            try
            {
                // The node file sits next to the job's other data. For example, nodeID 5 reads
                // "<jobPath>\Node5.xml".
                string jobPath = Beldevo.Brabetra.ElecrocSvc.JobPath(jobID);
                string nodePath = jobPath + "\\Node" + nodeID + ".xml";
                XmlDocument doc = new XmlDocument();
                doc.Load(nodePath);
                XmlElement elemDoc = doc.DocumentElement;

                // A missing element makes the cast return null, and the next GetAttribute throws
                // NullReferenceException; the local catch turns that into "-1". A missing
                // attribute reads as an empty string.
                XmlElement FZ_AutomaticImpositionParams = (XmlElement)elemDoc.SelectSingleNode("//ResourcePool//FZ_AutoImpositionParams");
                string FZ_ManualName = FZ_AutomaticImpositionParams.GetAttribute("FZ_ManualName");

                // An XPath starting with "//" searches from the document root whatever the context
                // node is. It therefore returns the first FZ_Naming anywhere in the file, not only
                // one inside FZ_AutoImpositionParams.
                XmlElement FZ_Naming = (XmlElement)FZ_AutomaticImpositionParams.SelectSingleNode("//FZ_Naming");
                string ManualName = FZ_Naming.GetAttribute("ManualName");


                // Clearing first makes the success body exactly two lines, FZ_ManualName then
                // ManualName, with no leading "0".
                Response.ClearContent();
                Response.Output.WriteLine(FZ_ManualName);
                Response.Output.WriteLine(ManualName);
            }
            catch (Exception err)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(err.Message);
            }
        }

        private void UpdateManualName(int jobID)
        {
            //前端发来节点ID
            int nodeID = int.Parse(Request.Params.Get("nodeID"));
            //前端发来手动命名规则
            string manualName = Request.Params["manualName"];

            try
            {
                string jobPath = Beldevo.Brabetra.ElecrocSvc.JobPath(jobID);
                string nodePath = jobPath + "\\Node" + nodeID + ".xml";
                XmlDocument doc = new XmlDocument();
                doc.Load(nodePath);
                XmlElement elemDoc = doc.DocumentElement;

                //更新手动命名规则
                XmlElement FZ_Naming = (XmlElement)elemDoc.SelectSingleNode("//ResourcePool//FZ_Naming");
                // Overwrites ManualName on the first FZ_Naming under ResourcePool; the other
                // attributes and elements in the file are kept.
                FZ_Naming.SetAttribute("ManualName", manualName);

                // Save rewrites the whole node file from the in-memory document loaded above.
                doc.Save(nodePath);

                Response.ClearContent();

                // Success is a single "0" line, because the one from Page_Load was cleared just
                // before.
                Response.Output.WriteLine(0);
            }
            catch (Exception err)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(err.Message);
            }
        }

        private void ManagerNameTPL()
        {
            string type = Request.Params.Get("type");
            ElecrocSvc svc = ElecrocSvc.Instance;
            // All template operations share this folder under ServerRoot. It is created on first
            // use, so "list" on a fresh server returns only the leading "0".
            string dpath = svc.ServerRoot + @"\Resources\NameTPL\";
            DirectoryInfo dir = new DirectoryInfo(dpath);
            if (!dir.Exists) dir.Create();
            // The file list is taken before the type is checked and is used only by "list".
            FileInfo[] fis = dir.GetFiles();
            //List
            if (type == "list")
            {
                foreach (FileInfo fi in fis)
                {
                    // Each entry is "name|time" ending in "\n", written after the leading "0".
                    Response.Write(fi.Name + "|" + DateTimeUtils.FormatTime(fi.LastWriteTime) + "\n");
                }
            }
            //Delete
            else if (type == "delete")
            {
                string filename = Request.Params.Get("filename");
                // The name is resolved through GetNameTPLFilePath, so a name outside the folder
                // throws before any file is touched.
                string fpath = GetNameTPLFilePath(dpath, filename);
                if (File.Exists(fpath))
                {
                    File.Delete(fpath);
                }
                // "0" is written whether or not the file existed, so deleting twice gives the same
                // answer.
                Response.Write(0);
            }
            //Check
            else if (type == "check")
            {
                string filename = Request.Params.Get("filename");
                FileInfo fi = new FileInfo(GetNameTPLFilePath(dpath, filename));
                if (fi.Exists)
                {
                    // "check" answers "1" when the template exists and "0" when it does not,
                    // appended to the leading "0".
                    Response.Write(1);
                }
                else
                {
                    Response.Write(0);
                }
            }
            else if (type == "upload")
            {
                string filename = Request.Params.Get("filename");

                string fpath = GetNameTPLFilePath(dpath, filename);
                StreamReader sr = new StreamReader(Request.InputStream);
                // Passing false for append makes an upload replace any template with the same
                // name.
                StreamWriter sw = new StreamWriter(fpath, false);
                string s = "";
                // Copying line by line rewrites every line ending as the writer's newline. A final
                // line with no ending gains one.
                while ((s = sr.ReadLine()) != null)
                {
                    sw.WriteLine(s);
                }
                sw.Close();
            }
            else if (type == "download")
            {
                // Download clears the leading "0", so the body is just the file's lines, or "-1"
                // when the file is missing.
                Response.ClearContent();
                string filename = Request.Params.Get("filename");
                string fpath = GetNameTPLFilePath(dpath, filename);
                FileInfo fi = new FileInfo(fpath);
                if (!fi.Exists)
                {
                    Response.Write("-1");
                    return;
                }
                TextReader sr = new StreamReader(fpath);
                try
                {
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        Response.Output.WriteLine(line);
                    }
                }
                catch (Exception err)
                {
                    // A read failure is rethrown as ExceptionBase with code -1, and Page_Load
                    // writes it with WriteTo. The finally still closes the reader first.
                    throw ExceptionBase.Instance(-1, err.Message);
                }
                finally
                {
                    sr.Close();
                }
            }
            // Reached by every type, including unknown ones, which send only the leading "0".
            Response.Flush();
        }

        /// <summary>
        /// Resolves a template name to an absolute path and requires the result to lie strictly
        /// inside the template folder.
        /// </summary>
        private static string GetNameTPLFilePath(string dpath, string filename)
        {
            string root = Path.GetFullPath(dpath);
            string full = Path.GetFullPath(Path.Combine(root, filename ?? ""));
            // root keeps dpath's trailing backslash, so the prefix test matches whole folder names
            // only. "a.txt" gives root+"a.txt". "..\x.txt" resolves above root and throws. A null
            // or empty name resolves to root itself, whose length equals root's, and also throws.
            if (full.Length <= root.Length || !full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Invalid file name");
            }
            return full;
        }

        private void DeleteSignature(JobService job)
        {
            // The resource to remove is taken from the "ResID" parameter and passed to the job's
            // ticket under the read-level access from Page_Load.
            job.Ticket.DeleteResource(Request.Params["ResID"]);
        }
        private void CheckName(JobService jobSvc)
        {
            // The answer is always "None" after the leading "0", whatever the job holds.
            Response.Output.WriteLine("None");
        }
        #endregion
        #region Web 窗体设计器生成的代码
        /// <summary>
        /// InitializeComponent attaches Page_Load to Load before base.OnInit runs, so the handler
        /// is in place before the Load event is raised.
        /// </summary>
        override protected void OnInit(System.EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }

    /// <summary>
    /// Page that keeps a per-job PDFToolRecorder.xml, which has a "Recorder" root with one "Node"
    /// per tool node. Each Node holds a "ResIn" list of "ResRef" elements and a "ResOut" list of
    /// "Resource" elements, read and written by the acts below.
    /// </summary>
    public class PDFToolJTP : System.Web.UI.Page
    {
        private void Page_Load(object sender, System.EventArgs e)
        {
            // As in ImposRes, success output follows this "0" and every failure clears it.
            Response.Output.WriteLine(0);
            try
            {
                // Unlike ImposRes, a missing act falls through to the final else and is reported
                // as "parameter error".
                string act = Request.Params.Get("act");

                if (act == "writeRefIn")
                {
                    // The recorder-file handlers are called directly and read jobID through
                    // GetPDFToolRecorder. Only writeRefOut, delRefOut, delNode and
                    // getThumbnailResolution go through AccessJob.Access.
                    WriteRefIn();
                }
                else if (act == "writeRefOut")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    // writeRefOut is the only act here that asks for LockLevel.WriteLock; the
                    // others routed through AccessJob use LockLevel.Read.
                    AccessJob.Access(jobID, LockLevel.WriteLock, new JobCall(WriteRefOut));
                }
                else if (act == "delRefIn")
                {
                    DelRefIn();
                }
                else if (act == "delRefOut")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobID, LockLevel.Read, new JobCall(DelRefOut));
                }
                else if (act == "addNode")
                {
                    AddPDFToolNode();
                }
                else if (act == "delNode")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobID, LockLevel.Read, new JobCall(DelPDFToolNode));
                }
                else if (act == "getInputList")
                {
                    GetInputList();
                }
                else if (act == "getOutputList")
                {
                    GetOutputList();
                }
                else if (act == "getThumbnailResolution")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobID, LockLevel.Read, new JobCall(GetThumbnailResolution));
                }
                else if (act == "saveRefIn")
                {
                    SaveRefIn();
                }
                else
                {
                    throw new Exception("parameter error");
                }
            }
            catch (XmlException ee)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ee.Message);
                Response.Output.WriteLine(ee.StackTrace);
            }
            catch (Exception ee)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ee.Message);
                Response.Output.WriteLine(ee.StackTrace);
            }

        }

        #region private methods

        /// <summary>
        /// The job folder name is the jobID as eight uppercase hex digits. For example, 255 gives
        /// "/jobs\000000FF\PDFToolRecorder.xml" under the mapped path, and -1 gives "FFFFFFFF".
        /// </summary>
        private string GetPDFToolRecorder()
        {
            int jobID = int.Parse(Request.Params.Get("jobID"));
            string jobidEx = string.Format("{0:X8}", jobID);
            return Server.MapPath("/jobs") + "\\" + jobidEx + "\\PDFToolRecorder.xml";
        }

        /// <summary>
        /// Uses the same hex folder name. A local service builds the path from ServerSetup;
        /// otherwise it builds a UNC path on this machine, such as "\\HOST\Jobs\000000FF\Pages".
        /// jobID is parsed again on each call.
        /// </summary>
        private string GetPagePath()
        {
            int jobID = int.Parse(Request.Params.Get("jobID"));
            string jobidEx = string.Format("{0:X8}", jobID);
            if (Beldevo.Brabetra.ElecrocSvc.Instance.IsLocal)
                return Beldevo.Brabetra.ElecrocSvc.Instance.ServerSetup + "\\Jobs\\" + jobidEx + "\\Pages";
            else
                return @"\\" + Server.MachineName + "\\Jobs\\" + jobidEx + @"\Pages";
        }

        private void AddPDFToolNode()
        {
            string nodeID = Request.Params.Get("nodeID");
            string PDFToolRecorder = GetPDFToolRecorder();
            XmlDocument doc = new XmlDocument();
            FileInfo prfi = new FileInfo(PDFToolRecorder);
            // The first node of a job creates the recorder with an empty "Recorder" root, so the
            // Load below always finds a file.
            if (!prfi.Exists)
            {
                Stream st = prfi.Create();

                doc.AppendChild(doc.CreateElement("Recorder"));

                doc.Save(st);
                st.Close();
            }
            doc.Load(PDFToolRecorder);
            XmlElement ele = doc.CreateElement("Node");
            ele.SetAttribute("NodeID", nodeID);
            XmlElement ele1 = doc.CreateElement("ResIn");
            XmlElement ele2 = doc.CreateElement("ResOut");
            ele.AppendChild(ele1);
            ele.AppendChild(ele2);
            // A new Node is appended without checking for an existing one with the same NodeID.
            // Every lookup below stops at the first match, so a duplicate's lists are never read.
            doc.DocumentElement.AppendChild(ele);
            // FileMode.Create truncates the file before the whole document is saved back.
            // FileShare.None blocks other opens while it is written.
            FileStream fs = new FileStream(PDFToolRecorder, FileMode.Create, FileAccess.Write, FileShare.None);
            doc.Save(fs);
            fs.Close();
        }

        private void DelPDFToolNode(JobService job)
        {
            // A non-integer nodeID throws FormatException here, which Page_Load reports as "-1".
            int nodeID = int.Parse(Request.Params.Get("nodeID"));
        }

        private void DelPDFToolNode()
        {
            string nodeID = Request.Params.Get("nodeID");
            string PDFToolRecorder = GetPDFToolRecorder();
            XmlDocument doc = new XmlDocument();
            doc.Load(PDFToolRecorder);
            // Reads the root through FirstChild, which assumes the first node of the file is the
            // Recorder element.
            XmlElement recorder = (XmlElement)doc.FirstChild;
            XmlNodeList nodeList = recorder.GetElementsByTagName("Node");
            foreach (XmlNode node in nodeList)
            {
                XmlElement xe = (XmlElement)node;
                if (xe.GetAttribute("NodeID") == nodeID)
                {
                    recorder.RemoveChild(xe);
                    // The break right after RemoveChild stops the loop, so the live node list is
                    // not enumerated again after it changes. Only the first Node with the matching
                    // id is removed.
                    break;
                }
            }
            FileStream fs = new FileStream(PDFToolRecorder, FileMode.Create, FileAccess.Write, FileShare.None);
            doc.Save(fs);
            fs.Close();
        }

        private void SaveRefIn()
        {
            string nodeID = Request.Params.Get("nodeID");
            string PDFToolRecorder = GetPDFToolRecorder();

            var reader = new StreamReader(Request.InputStream);

            ArrayList refIDs = new ArrayList();
            string resID = null;
            // The request body holds one resource ID per line. An empty line still counts as an
            // (empty) ID.
            while ((resID = reader.ReadLine()) != null)
            {
                refIDs.Add(resID);
            }

            if (refIDs.Count == 0)
                throw new Exception("none input resource");

            XmlDocument doc = new XmlDocument();
            doc.Load(PDFToolRecorder);
            XmlElement elementDocument = doc.DocumentElement;

            // nodeID is inserted without quotes, so XPath compares NodeID as a number: "5" matches
            // NodeID="5" and NodeID="05". With no match, nodes is null and the next line throws.
            XmlNode nodes = elementDocument.SelectSingleNode(string.Format("Node[@NodeID={0}]", nodeID));
            XmlNode nResIn = nodes.SelectSingleNode("ResIn");

            // SaveRefIn replaces the node's whole input list: the old ResRef children are dropped,
            // and every body line, duplicates included, is written back with Status "Finish".
            nResIn.RemoveAll();

            for (int i = 0; i < refIDs.Count; i++)
            {
                XmlElement ele = doc.CreateElement("ResRef");
                ele.SetAttribute("ResID", refIDs[i].ToString());
                ele.SetAttribute("Status", "Finish");

                nResIn.AppendChild(ele);
            }

            var fs = new FileStream(PDFToolRecorder, FileMode.Create, FileAccess.Write, FileShare.None);
            doc.Save(fs);
            fs.Close();
        }

        private void WriteRefIn()
        {
            string nodeID = Request.Params.Get("nodeID");
            string PDFToolRecorder = GetPDFToolRecorder();

            var reader = new StreamReader(Request.InputStream);

            ArrayList refIDs = new ArrayList();
            string resID = null;
            while ((resID = reader.ReadLine()) != null)
            {
                refIDs.Add(resID);
            }

            if (refIDs.Count == 0)
                throw new Exception("none input resource");

            XmlDocument doc = new XmlDocument();
            doc.Load(PDFToolRecorder);

            XmlNodeList nodeList = doc.GetElementsByTagName("Node");
            foreach (XmlNode node in nodeList)
            {
                XmlElement xe = (XmlElement)node;
                if (xe.GetAttribute("NodeID") == nodeID)
                {
                    XmlElement xeResIn = (XmlElement)(xe.GetElementsByTagName("ResIn"))[0];
                    if (xeResIn != null)
                    {
                        XmlNodeList xnlResIn = xeResIn.GetElementsByTagName("ResRef");
                        foreach (XmlNode xn in xnlResIn)
                        {
                            XmlElement xn1 = (XmlElement)xn;
                            string resID1 = xn1.GetAttribute("ResID");
                            // Incoming IDs already in ResIn are dropped so that only new ones are
                            // appended. ArrayList.Remove drops one occurrence only, so a body of
                            // "A","A" with A already stored still appends one A.
                            if (refIDs.Contains(resID1))
                            {
                                refIDs.Remove(resID1);
                            }
                        }
                    }

                    for (int i = 0; i < refIDs.Count; i++)
                    {
                        XmlElement ele = doc.CreateElement("ResRef");
                        ele.SetAttribute("ResID", refIDs[i].ToString());
                        ele.SetAttribute("Status", "Finish");

                        xeResIn.AppendChild(ele);
                    }

                    // Only the first Node with this id is updated. If none matches, the file is
                    // rewritten unchanged.
                    break;
                }
            }

            FileStream fs = new FileStream(PDFToolRecorder, FileMode.Create, FileAccess.Write, FileShare.None);
            doc.Save(fs);
            fs.Close();
        }

        private void DelRefIn()
        {
            string nodeID = Request.Params.Get("nodeID");
            string PDFToolRecorder = GetPDFToolRecorder();

            var reader = new StreamReader(Request.InputStream);

            ArrayList refIDs = new ArrayList();
            string resID = null;
            while ((resID = reader.ReadLine()) != null)
            {
                // IDs in the "Page:Pages\<id>" form produced by GetInputList are cut back to the
                // stored form: "Page:Pages\p1.pdf" becomes "p1.pdf".
                if (resID.StartsWith("Page:Pages\\"))
                    resID = resID.Substring(resID.IndexOf("\\") + 1);

                refIDs.Add(resID);
            }

            if (refIDs.Count == 0)
                throw new Exception("none input resource");

            XmlDocument doc = new XmlDocument();
            doc.Load(PDFToolRecorder);

            XmlNodeList nodeList = doc.GetElementsByTagName("Node");
            foreach (XmlNode node in nodeList)
            {
                XmlElement xe = (XmlElement)node;
                if (xe.GetAttribute("NodeID") == nodeID)
                {
                    XmlElement xeResIn = (XmlElement)(xe.GetElementsByTagName("ResIn"))[0];
                    XmlNodeList xnlResIn = xeResIn.GetElementsByTagName("ResRef");
                    if (xnlResIn == null)
                        break;

                    // Matches are collected first and removed after the loop, because
                    // GetElementsByTagName returns a live list that would shift if children were
                    // removed during enumeration.
                    ArrayList arlDels = new ArrayList(refIDs.Count);
                    foreach (XmlNode xn in xnlResIn)
                    {
                        XmlElement xn1 = (XmlElement)xn;
                        string resID1 = xn1.GetAttribute("ResID");
                        if (refIDs.Contains(resID1))
                        {
                            arlDels.Add(xn1);
                            // Removing the matched ID means each body line deletes at most one
                            // ResRef. If "A" is stored twice and sent once, one copy stays.
                            refIDs.Remove(resID1);
                        }
                    }

                    for (int i = 0; i < arlDels.Count; i++)
                    {
                        xeResIn.RemoveChild((XmlNode)arlDels[i]);
                    }

                    break;
                }
            }

            FileStream fs = new FileStream(PDFToolRecorder, FileMode.Create, FileAccess.Write, FileShare.None);
            doc.Save(fs);
            fs.Close();
        }

        private void WriteRefOut(JobService job)
        {
            string nodeID = Request.Params.Get("nodeID");
            string resID = Request.Params.Get("resID");
        }

        private void DelRefOut(JobService job)
        {
            // Parsed as an integer here, so a non-numeric nodeID fails before the body is read.
            int nodeID = int.Parse(Request.Params.Get("nodeID"));

            StreamReader reader = new StreamReader(Request.InputStream);

            ArrayList refIDs = new ArrayList();
            string resID = null;
            while ((resID = reader.ReadLine()) != null)
            {
                refIDs.Add(resID);
            }
            reader.Close();

            if (refIDs.Count == 0)
                throw new Exception("none input resource");

            // The body's lines become a string array. As elsewhere, an empty body raises "none
            // input resource", and Page_Load returns it as "-1".
            string[] resIDs = (string[])refIDs.ToArray(typeof(string));
        }

        private void DelRefOut()
        {
            string nodeID = Request.Params.Get("nodeID");
            string PDFToolRecorder = GetPDFToolRecorder();

            var reader = new StreamReader(Request.InputStream);

            ArrayList refIDs = new ArrayList();
            string resID = null;
            while ((resID = reader.ReadLine()) != null)
            {
                refIDs.Add(resID);
            }
            reader.Close();

            if (refIDs.Count == 0)
                throw new Exception("none input resource");

            XmlDocument doc = new XmlDocument();
            doc.Load(PDFToolRecorder);

            XmlNodeList nodeList = doc.GetElementsByTagName("Node");
            foreach (XmlNode node in nodeList)
            {
                XmlElement xe = (XmlElement)node;
                if (xe.GetAttribute("NodeID") == nodeID)
                {
                    // Same removal pattern as DelRefIn, but applied to the "Resource" elements
                    // under ResOut, with no prefix stripping of the incoming IDs.
                    XmlElement xeResIn = (XmlElement)(xe.GetElementsByTagName("ResOut"))[0];
                    XmlNodeList xnlResIn = xeResIn.GetElementsByTagName("Resource");

                    ArrayList arlDels = new ArrayList(refIDs.Count);
                    foreach (XmlNode xn in xnlResIn)
                    {
                        XmlElement xn1 = (XmlElement)xn;
                        string resID1 = xn1.GetAttribute("ResID");
                        if (refIDs.Contains(resID1))
                        {
                            arlDels.Add(xn1);
                            refIDs.Remove(resID1);
                        }
                    }

                    for (int i = 0; i < arlDels.Count; i++)
                    {
                        xeResIn.RemoveChild((XmlNode)arlDels[i]);
                    }

                    break;
                }
            }

            FileStream fs = new FileStream(PDFToolRecorder, FileMode.Create, FileAccess.Write, FileShare.None);
            doc.Save(fs);
            fs.Close();
        }

        private void GetInputList()
        {
            string PDFToolRecorder = GetPDFToolRecorder();
            string nodeID = Request.Params.Get("nodeID");

            XmlDocument doc = new XmlDocument();
            doc.Load(PDFToolRecorder);

            XmlNodeList nodeList = doc.GetElementsByTagName("Node");
            foreach (XmlNode node in nodeList)
            {
                XmlElement xe = (XmlElement)node;
                if (xe.GetAttribute("NodeID") == nodeID)
                {
                    XmlElement xeResIn = (XmlElement)(xe.GetElementsByTagName("ResIn"))[0];
                    XmlNodeList xnlResIn = xeResIn.GetElementsByTagName("ResRef");
                    foreach (XmlNode xn in xnlResIn)
                    {
                        XmlElement xn1 = (XmlElement)xn;
                        string resID1 = xn1.GetAttribute("ResID");
                        // Each stored input becomes "Page:Pages\<id>|<id>|<pages folder>|Finish";
                        // the stored Status is not read. For jobID 255 on a local service,
                        // "p1.pdf" gives
                        // "Page:Pages\p1.pdf|p1.pdf|<ServerSetup>\Jobs\000000FF\Pages|Finish".
                        Response.Output.WriteLine("Page:Pages\\" + resID1 + "|" + resID1 + "|" + GetPagePath() + "|Finish");
                    }

                    break;
                }
            }
        }

        private void GetOutputList()
        {
            string PDFToolRecorder = GetPDFToolRecorder();
            string nodeID = Request.Params.Get("nodeID");

            XmlDocument doc = new XmlDocument();
            doc.Load(PDFToolRecorder);

            XmlNodeList nodeList = doc.GetElementsByTagName("Node");
            foreach (XmlNode node in nodeList)
            {
                XmlElement xe = (XmlElement)node;
                if (xe.GetAttribute("NodeID") == nodeID)
                {
                    XmlElement xeResIn = (XmlElement)(xe.GetElementsByTagName("ResOut"))[0];
                    XmlNodeList xnlResIn = xeResIn.GetElementsByTagName("Resource");
                    foreach (XmlNode xn in xnlResIn)
                    {
                        XmlElement xn1 = (XmlElement)xn;
                        string resID = xn1.GetAttribute("ResID");
                        // The second field is the text after the first backslash, or the whole ID
                        // when there is none, since IndexOf then returns -1. For example,
                        // "Page:Pages\out1.pdf" gives "Page:Pages\out1.pdf|out1.pdf|<pages
                        // folder>".
                        Response.Output.WriteLine(resID + "|" + resID.Substring(resID.IndexOf("\\") + 1) + "|" + GetPagePath());
                    }

                    break;
                }
            }
        }

        public void GetThumbnailResolution(JobService job)
        {
            string pdfFilePath = Request.Params.Get("pdfFile");
            // Every case-sensitive ".pdf" in the path becomes "_Pre.jpg", so "C:\x\a.pdf" maps to
            // "C:\x\a_Pre.jpg". "a.PDF" is left unchanged. A missing pdfFile makes Replace throw,
            // which Page_Load reports as "-1".
            string jpgFilePath = pdfFilePath.Replace(".pdf", "_Pre.jpg");
            if (!File.Exists(jpgFilePath))
            {
                Response.ClearContent();
                // A missing preview gives a body of just "-2", because the leading "0" was
                // cleared.
                Response.Output.WriteLine(-2);
                return;
            }
            // When the preview exists, the response body is empty.
            Response.ClearContent();
        }
        #endregion

        #region Web 窗体设计器生成的代码
        override protected void OnInit(System.EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
