/*
 * Serves an ASP.NET page whose request parameter "act" selects one operation on ink-save plans.
 * Each plan is a subdirectory of InkSaveParam.INK_SAVE_DIR holding params.ini and other plan
 * files, plus an optional temp subdirectory that save and import create and whose existence the
 * check action reports. Responses start with a status line "0"; any exception replaces the whole
 * output with "-1" and the message, while some actions signal failure by clearing the output and
 * writing "-1" alone. ICC generation is driven through service objects passed to
 * ElecrocSvc.Instance: saving parameters may start it, and separate actions query, finish or
 * cancel it. Export packs a plan into an XML document, and import accepts that document in
 * uploaded blocks and unpacks it into temp.
 */
using Beldevo.Brabetra.Util;
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.IO;

namespace Beldevo.Brabetra.Client
{
    public class InkSave : System.Web.UI.Page
    {
        /// <summary>
        /// Without "act" the method returns before writing anything, so the page renders normally;
        /// an unrecognised act produces only the "0" line.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            String act = Request.Params.Get("act");
            if (act == null) return; //显示主页面
            // Written before dispatch, so data from the handlers follows it; handlers that fail
            // call ClearContent, which discards this line.
            Response.Write("0\n");
            try
            {
                if (act == "listplan")
                {
                    ListInkSavePlans();
                }
                else if (act == "getParams")
                {
                    GetInkSaveParams();
                }
                else if (act == "saveParams")
                {
                    SaveInkSaveParams();
                }
                else if (act == "export")
                {
                    ExportInkSavePlan();
                }
                else if (act == "import")
                {
                    ImportInkSavePlan();
                }
                else if (act == "delete")
                {
                    DeleteInkSavePlan();
                }
                else if (act == "getStatus")
                {
                    GetICCGenProgress();
                }
                else if (act == "finish")
                {
                    FinishGenProcess();
                }
                else if (act == "cancel")
                {
                    CancelGenProcess();
                }
                else if (act == "check")
                {
                    CheckGenProcess();
                }
                else if (act == "getRootDir")
                {
                    Response.Output.WriteLine(InkSaveParam.INK_SAVE_DIR);
                }
            }
            catch (Exception ex)
            {
                // ClearContent drops the "0" and any partial handler output, so the client sees
                // "-1" followed by the exception message.
                Response.ClearContent();
                Response.Write("-1\n");
                Response.Output.WriteLine(ex.Message);
                Response.Flush();
            }
        }

        /// <summary>
        /// Writes True or False depending on whether the plan's temp directory exists; both
        /// SaveInkSaveParams and the first import block create that directory.
        /// </summary>
        private void CheckGenProcess()
        {
            String planName = Request.Params.Get("planName");
            String tempDir = ChildPath(InkSaveParam.INK_SAVE_DIR, planName) + "\\temp";
            Response.Output.WriteLine(Directory.Exists(tempDir));
        }

        /// <summary>
        /// Accepts only a single path component directly under baseDir. A null or empty name, or
        /// one containing an invalid file-name character, is rejected. ".." resolves to the parent,
        /// which does not start with fullBase, and "." resolves to baseDir without its trailing
        /// separator, so both throw. The returned path is built from the raw strings, not the
        /// normalised full path. The ArgumentException reaches Page_Load and becomes a "-1"
        /// response.
        /// </summary>
        private static String ChildPath(String baseDir, String name)
        {
            if (String.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException("Invalid name: " + name);
            String fullBase = Path.GetFullPath(baseDir + "\\");
            String fullPath = Path.GetFullPath(baseDir + "\\" + name);
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase) || fullPath.Length <= fullBase.Length)
                throw new ArgumentException("Invalid name: " + name);
            return baseDir + "\\" + name;
        }

        private void CancelGenProcess()
        {
            String planName = Request.Params.Get("planName");
            // bool.Parse throws when "force" is missing or not "true"/"false", so the request ends
            // as "-1" before the service runs.
            bool force = bool.Parse(Request["force"]);
            ElecrocSvc.Instance.ProcessService(new CancelGenProcessSvc(planName, force));
        }

        private void FinishGenProcess()
        {
            String planName = Request.Params.Get("planName");
            ElecrocSvc.Instance.ProcessService(new FinishGenProcessSvc(planName));
        }

        private void GetICCGenProgress()
        {
            String planName = Request.Params.Get("planName");
            // The as-cast yields null when the service returns null or another type; the client
            // then gets only "-1", without the status line.
            var status = ElecrocSvc.Instance.ProcessService(new GetInkSaveICCGenProcessStatusSvc(planName)) as GenICCProcessStatus;
            if (status == null)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                return;
            }
            // WriteLine(object) prints the status through its ToString.
            Response.Output.WriteLine(status);
        }

        /// <summary>
        /// Removes the whole plan folder recursively, temp included. An empty name or a missing
        /// folder yields "-1"; success leaves only "0".
        /// </summary>
        private void DeleteInkSavePlan()
        {
            String planName = Request.Params.Get("planName");
            if (planName == null || planName == "")
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                return;
            }
            String dirName = ChildPath(InkSaveParam.INK_SAVE_DIR, planName);
            if (!Directory.Exists(dirName))
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                return;
            }
            Directory.Delete(dirName, true);
        }

        /// <summary>
        /// Receives an exported plan in blocks, one request body per block, all appended to
        /// temp\&lt;planName&gt;.xml. With blockCount 3, index 0 creates temp, index 1 appends, and
        /// index 2 appends and then unpacks. Block order is taken from blockIndex alone.
        /// </summary>
        private void ImportInkSavePlan()
        {
            String planName = Request.Params.Get("planName");
            int blockCount = int.Parse(Request["blockCount"]);
            int blockIndex = int.Parse(Request["blockIndex"]);
            bool importSrcIcc = bool.Parse(Request["importSrcIcc"]);

            bool lastBlock = blockIndex == blockCount - 1;
            bool firstBlock = blockIndex == 0;
            String planDir = ChildPath(InkSaveParam.INK_SAVE_DIR, planName);
            String iniFile = planDir + "\\params.ini";
            String tempDir = planDir + "\\temp";
            String filePath = tempDir + "\\" + planName + ".xml";

            if (!Directory.Exists(planDir))
            {
                Directory.CreateDirectory(planDir);
            }
            // A first block is refused while temp already exists, so a new import never appends to
            // a leftover file or mixes with another run on the same plan.
            if (firstBlock && Directory.Exists(tempDir))
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                return;
            }
            else if (firstBlock)
            {
                Directory.CreateDirectory(tempDir);
            }

            byte[] data = new byte[10240];
            int read;
            FileStream fs = null;
            try
            {
                fs = new FileStream(filePath, FileMode.Append, FileAccess.Write);
                while ((read = Request.InputStream.Read(data, 0, data.Length)) != 0)
                {
                    fs.Write(data, 0, read);
                }
                fs.Close();
            }
            catch (Exception)
            {
                if (fs != null)
                    fs.Close();
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                // After a write failure the temp folder is removed, so a later first block can
                // start again.
                Directory.Delete(tempDir, true);
                return;
            }

            // Only the last block parses the assembled file, which uses the layout
            // ExportInkSavePlan writes, and restores each element carrying CDATA as a file in
            // tempDir.
            if(lastBlock)
            {
                try
                {
                    //加载XML文档
                    FileStream input = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    XmlDocument xmlDoc = new XmlDocument();
                    XmlReader reader = XmlReader.Create(input);
                    xmlDoc.Load(reader);

                    XmlElement root = xmlDoc.DocumentElement;
                    if (root == null || root.Name != "InkSavePlan")
                    {
                        Response.ClearContent();
                        Response.Output.WriteLine(-1);
                    }

                    foreach (XmlNode child in root.ChildNodes)
                    {
                        if (child is XmlElement)
                        {
                            XmlElement childElem = child as XmlElement;
                            XmlCDataSection cdata = childElem.FirstChild as XmlCDataSection;
                            if (cdata != null)
                            {
                                // The Name attribute goes through ChildPath, so an entry cannot
                                // write outside tempDir; a bad name throws into the catch below.
                                String fileName = ChildPath(tempDir, childElem.GetAttribute("Name"));
                                byte[] fileData = Convert.FromBase64String(cdata.Value);
                                File.WriteAllBytes(fileName, fileData);
                                // LastWriteTime holds DateTime ticks as written by export, so the
                                // restored file keeps its original timestamp.
                                DateTime lastWriteTime = new DateTime(long.Parse(childElem.GetAttribute("LastWriteTime")));
                                File.SetLastWriteTime(fileName, lastWriteTime);
                            }
                        }
                    }

                    input.Close();
                    // The assembled XML is deleted once unpacked, leaving only plan files in temp.
                    File.Delete(filePath);

                    // The restored files are handed to the same finish service the "finish" action
                    // uses.
                    ElecrocSvc.Instance.ProcessService(new FinishGenProcessSvc(planName));

                    // Copies the source profiles stored in the plan folder (cmyk_src, rgb_src,
                    // dest_src) to the SrcPath values read from the plan's params.ini. Every
                    // SrcPath must be empty or inside ServerRoot\Resources\profile\icc, otherwise
                    // nothing is copied.
                    if (importSrcIcc)
                    {
                        INIFileAccessor iniFileAccessor = new INIFileAccessor(new StreamReader(iniFile, Encoding.UTF8));
                        InkSaveParam p = InkSaveParam.CreateFromINI(planName, iniFileAccessor);
                        String iccDir = ElecrocSvc.Instance.ServerRoot + @"\Resources\profile\icc";
                        if (!p.IccFiles.All(icc => icc.SrcPath.Length == 0 || ElecrocSvc.IsInside(icc.SrcPath, iccDir)))
                            throw new UnauthorizedAccessException("A source profile is outside " + iccDir);
                        File.Copy(planDir + "\\cmyk_src", p.CMYKInputIccFile.SrcPath, true);
                        File.Copy(planDir + "\\rgb_src", p.RGBInputIccFile.SrcPath, true);
                        File.Copy(planDir + "\\dest_src", p.DestIccFile.SrcPath, true);
                    }
                }
                catch (Exception)
                {
                    // Any failure while unpacking or copying cancels the process with force false.
                    // The exception is not rethrown, so Page_Load's handler never sees it.
                    ElecrocSvc.Instance.ProcessService(new CancelGenProcessSvc(planName, false));
                }
                return;
            }
        }

        /// <summary>
        /// Clearing first removes the "0" line, so the body is just the XML, or empty with status
        /// 404 when the plan is missing.
        /// </summary>
        private void ExportInkSavePlan()
        {
            Response.ClearContent();
            String planName = Request.Params.Get("planName");
            String planDir = ChildPath(InkSaveParam.INK_SAVE_DIR, planName);
            if (!Directory.Exists(planDir))
            {
                Response.StatusCode = 404;
                return;
            }
            XmlDocument xml = new XmlDocument();
            xml.AppendChild(xml.CreateElement("InkSavePlan"));
            // GetFiles is not recursive, so the temp subdirectory and its contents are left out.
            foreach (String file in Directory.GetFiles(planDir))
            {
                XmlElement fileElem = xml.CreateElement("File");
                fileElem.SetAttribute("Name", new FileInfo(file).Name);
                // Ticks are stored as a decimal string, which import reads back with long.Parse.
                fileElem.SetAttribute("LastWriteTime", File.GetLastWriteTime(file).Ticks.ToString());
                xml.DocumentElement.AppendChild(fileElem);
                byte[] data = File.ReadAllBytes(file);
                // The bytes are base64 text in a CDATA section; import decodes each section with
                // Convert.FromBase64String.
                fileElem.AppendChild(xml.CreateCDataSection(Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks)));
            }

            {
                // Writes UTF-8 with an XML declaration and indentation straight to the response
                // stream.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.OmitXmlDeclaration = false;
                settings.Indent = true;
                XmlWriter writer = XmlWriter.Create(Response.OutputStream, settings);
                xml.WriteContentTo(writer);
                writer.Close();
            }
        }

        /// <summary>
        /// The request body is a complete params.ini, staged as temp\params.ini. If the plan had no
        /// params.ini, or NeedReGenerateICC reports that regeneration is needed, ICC generation
        /// starts and "1" is written with the staged file left in temp. Otherwise the staged file
        /// replaces params.ini, temp is removed and "0" is written.
        /// </summary>
        private void SaveInkSaveParams()
        {
            String planName = Request.Params.Get("planName");
            String planDir = ChildPath(InkSaveParam.INK_SAVE_DIR, planName);
            String tempDir = planDir + "\\temp";
            if (!Directory.Exists(planDir))
                Directory.CreateDirectory(planDir);
            if (!Directory.Exists(tempDir))
                Directory.CreateDirectory(tempDir);
            String iniFile = planDir + "\\params.ini";
            String tempIniFile = tempDir + "\\params.ini";
            InkSaveParam oldParams = null;
            // The current parameters are read before the upload so the new ones can be compared
            // against them.
            if (File.Exists(iniFile))
            {
                INIFileAccessor oldIniFileAccessor = new INIFileAccessor(new StreamReader(iniFile, Encoding.UTF8));
                oldParams = InkSaveParam.CreateFromINI(planName, oldIniFileAccessor);
            }
            FileStream fs = new FileStream(tempIniFile, FileMode.Create);
            byte[] data = new byte[1024];
            int read;
            while ((read = Request.InputStream.Read(data, 0, data.Length)) != 0)
            {
                fs.Write(data, 0, read);
            }
            fs.Close();
            INIFileAccessor iniFileAccessor = new INIFileAccessor(new StreamReader(tempIniFile, Encoding.UTF8));
            InkSaveParam inkSaveParams = InkSaveParam.CreateFromINI(planName, iniFileAccessor);
            if (oldParams == null || inkSaveParams.NeedReGenerateICC(oldParams))
            {
                ElecrocSvc.Instance.ProcessService(new StartInkSaveICCGenSvc(planName));
                Response.Output.WriteLine(1);
                return;
            }

            else
            {
                File.Copy(tempIniFile, iniFile, true);
                Directory.Delete(tempDir, true);
                Response.Output.WriteLine(0);
                return;
            }
        }

        private void GetInkSaveParams()
        {
            String planName = Request.Params.Get("planName");
            // Streams the plan's params.ini after the status line; a missing file raises an
            // exception and the response becomes "-1".
            Response.WriteFile(ChildPath(InkSaveParam.INK_SAVE_DIR, planName) + "\\params.ini");
        }

        /// <summary>
        /// Writes one "name|time" line per plan subdirectory that holds params.ini, with the time
        /// formatted by Common.DateTimeUtils.FormatTime; other directories are skipped.
        /// </summary>
        private void ListInkSavePlans()
        {
            DirectoryInfo defDir = new DirectoryInfo(InkSaveParam.INK_SAVE_DIR);
            DirectoryInfo[] dirs = defDir.GetDirectories();
            foreach (DirectoryInfo d in dirs)
            {
                FileInfo f = new FileInfo(d.FullName + "\\params.ini");
                if (f.Exists)
                {
                    Response.Output.WriteLine(d.Name + "|" + Common.DateTimeUtils.FormatTime(f.LastWriteTime));
                }
            }
        }

        /// <summary>
        /// Attaches Page_Load to the Load event during initialisation, before the base Init
        /// processing runs.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }
    }
}
