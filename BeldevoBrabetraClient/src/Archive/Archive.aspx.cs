/*
 * Answers the archive client's HTTP requests for reference resources kept under the server's
 * resource folders: it summarizes them, lists them, receives uploaded files and reports which JTP
 * entries own per-JTP folders. Page_Load reads the "act" parameter and sends each request to one
 * private handler, and every handler writes plain text lines straight to Response.Output. The
 * summary handlers write lines shaped "key:size:count", where size comes from IOUtils.DirSize and
 * count is a number of files or folders. ImportRes and saveMarksToDB build a path from request
 * parameters and pass it through EnsureInsideFolder before touching it. After an upload, ImportRes
 * may rewrite the stored file with AdjustSpotTable, AdjustToneCurve or AdjustGanging, depending on
 * its refType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Xml;
using Beldevo.Brabetra.DBSvc;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client.Archive
{
    /// <summary>
    /// Page with no state of its own between requests: each handler rebuilds its paths from
    /// ElecrocSvc.Instance and its request parameters on every call.
    /// </summary>
    public class ReferenceArchive : System.Web.UI.Page
    {
        /// <summary>
        /// refType value that makes ImportRes convert uploaded .spot files into .spt tables; the
        /// same word is the key of the line GetSpotInfo writes.
        /// </summary>
        public static readonly string SPOT = "spottable";
        /// <summary>
        /// Each response starts with a status line "0" followed by whatever the chosen handler
        /// writes. An act value that matches no branch, or "listResDir", leaves the response as
        /// that single "0".
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Comparisons are exact and case-sensitive, so "ListIcc" matches no branch and only
            // the initial "0" is returned.
            var act = Request.Params.Get("act");
            try
            {
                Response.Output.WriteLine("0");
                if (act == "importRes")
                {
                    ImportRes();
                }
                else if (act == "saveMarksToDB")
                {
                    saveMarksToDB();
                }
                else if (act == "getRefResJtpInfo")
                {
                    GetRefResBelongings();
                }
                else if (act == "getRefResInfo")
                {
                    GetRefResInfo();
                }
                else if (act == "listResDir")
                {
                }
                else if (act == "listCustomMark")
                {
                    this.ListCustomMark();
                }
                else if (act == "listPreflyProfile")
                {
                    this.ListPreflyProfile();
                }
                else if (act == "listTrapProfile")
                {
                    this.ListTrapProfile();
                }
                else if (act == "listinkfile")
                {
                    this.ListTrapInkfile();
                }
                else if (act == "listProofColorCorrection")
                {
                    this.ListProofColorCorrection();
                }
                else if (act == "listProofToneCurve")
                {
                    this.ListProofToneCurve();
                }
                else if (act == "listDigitalToneCurve")
                {
                    this.ListDigitalToneCurve();
                }

                else if (act == "listDigitalCMF")
                {
                    this.ListDigitalCMF();
                }
                else if (act == "listProofSpotTable")
                {
                    this.ListProofSpotTable();
                }
                else if (act == "listCurve")
                {
                    this.ListOutputCurve();
                }
                else if (act == "listSpotRule")
                {
                    this.ListOutputSpotRule();
                }
                else if (act == "getIccInfo")
                {
                    this.GetIccInfo();
                }
                else if (act == "listIcc")
                {
                    this.ListIcc();
                }
                else if (act == "listResRelativePath")
                {
                    ListResRelativePath();
                }
                else if (act == "listGanging")
                {
                    ListGanging();
                }
                else if (act == "listInkSave")
                {
                    ListInkSave();
                }
                else if (act == "editfilename")
                {
                    renameInkSaveFile();
                }
                else if (act == "listTicket")
                {
                    ListTicket();
                }
                else if (act == "listSpots")
                {
                    ListSpots();
                }
            }
            catch (Exception ex)
            {
                // Throws from any handler end up here: ClearContent drops the buffered "0" and the
                // handler's partial lines, and the client gets "-1" followed by the exception
                // text.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex);
            }
        }
        /// <summary>
        /// Builds the full resource summary. It first scans every JTP to learn which type codes
        /// exist, then writes one summary line per resource group. Groups tied to a type code are
        /// written only when at least one JTP of that type exists. Spot tables, ICC profiles,
        /// ganging, marks, impose templates, JTP templates and tickets are written on every call.
        /// </summary>
        private void GetRefResInfo()
        {
            var jtps = new JTPList().List;
            bool needOutput = false;
            bool needProof = false;
            bool needDig = false;
            bool needInk = false;
            bool needFtrap = false;
            bool otherREs = false;
            // Type codes are matched as bare numbers. Listed codes with no flag, and any unlisted
            // code, are skipped. Type 34 turns on the ink-save summary and type 17 the ink-file
            // summary, matching the calls further down.
            foreach (JTPClass jtp in jtps)
            {
                switch (jtp.JtpType)
                {
                    case 18:
                    case 163:
                    case 166:
                    case 172:
                    case 173:
                    case 175:
                        continue;
                    case 16:
                        needOutput = true;
                        continue;
                    case 164:
                    case 165:
                        needProof = true;
                        continue;
                    case 162:
                        needDig = true;
                        continue;
                    case 17:
                        needInk = true;
                        continue;
                    case 34:
                        needFtrap = true;
                        continue;
                    case 170:
                    case 168:
                    case 169:
                    case 171:
                    case 167:
                    case 176:
                    case 177:
                    case 174:
                        {
                            otherREs = true;
                        }
                        continue;
                    case 178:
                        otherREs = true;
                        continue;
                    default:
                        continue;
                }
            }
            // The order of the calls below sets the order of the lines the client receives, and
            // each line carries its own key.
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            if (needOutput)
            {
                GetPreflyInfo(svrPath);
            }
            if (needFtrap)
            {
                GetInkSaveInfo(svrPath);
            }
            if (needInk)
            {
                GetFTrapInk(svrPath);
            }
            // GetIccInfo resolves the server root on its own, so unlike its neighbours it takes no
            // path argument.
            GetSpotInfo(svrPath);
            GetIccInfo();
            if (needProof)
            {
                GetProofCurveInfo(svrPath);
            }
            if (needDig)
            {
                GetOutputInfo(svrPath);
            }
            if (otherREs)
            {
                GetDigitalCurveInfo(svrPath);
            }
            if (needProof)
            {
                GetProofCMFInfo(svrPath);
            }
            if (otherREs)
            {
                GetDigitalCMFInfo(svrPath);
            }
            GetGangingInfo(svrPath);
            GetCustomMarkInfo(svrPath);
            GetImposeTplInfo();
            GetTemplatesInfo();
            GetTicketInfo();
        }

        /// <summary>
        /// Writes one "impose_template:size:count" line. The size sums every file that
        /// GetImposeTplFiles returns, including the paired PDFs, but the count includes only the
        /// .jdf and .tpl files. Example: a.jdf, a.pdf and c.tpl give size = sum of the three
        /// lengths and count = 2.
        /// </summary>
        private void GetImposeTplInfo()
        {
            int count = 0;
            decimal size = 0;
            var fis = GetImposeTplFiles();
            foreach (var fi in fis)
            {
                string name = fi.Name.ToLower();
                if (name.EndsWith(".jdf") || name.EndsWith(".tpl"))
                {
                    count++;
                }
                size += fi.Length;
            }
            Response.Output.WriteLine("0");
            Response.Output.WriteLine("impose_template:" + size + ":" + count);
        }

        /// <summary>
        /// Collects impose-template files from the whole upload tree. A .jdf is kept only when a
        /// .pdf with the same full path apart from its extension sits beside it, and then both
        /// files are added. Every .tpl is added with no pairing test.
        /// </summary>
        private FileInfo[] GetImposeTplFiles()
        {
            string root = ElecrocSvc.Instance.UploadRoot;
            var d = new DirectoryInfo(root);
            var list = new ArrayList();
            var jdfDirs = d.GetDirectories();
            var tplFiles = d.GetFiles("*.tpl", SearchOption.AllDirectories);
            var jdfFiles = d.GetFiles("*.jdf", SearchOption.AllDirectories);
            var pdfFiles = d.GetFiles("*.pdf", SearchOption.AllDirectories);

            // Keys are lower-cased full paths, so the lookup below matches a.JDF with a.pdf
            // whatever the letter case. Two PDFs whose full paths differ only in case would make
            // Hashtable.Add throw.
            var pdfMap = new Hashtable();
            foreach (var eachPdf in pdfFiles)
            {
                pdfMap.Add(eachPdf.FullName.ToLower(), eachPdf);

            }
            foreach (var eachJdf in jdfFiles)
            {
                string pdfFile = eachJdf.FullName.Substring(0, eachJdf.FullName.LastIndexOf(".")).ToLower() + ".pdf";
                var pdfFi = (FileInfo)pdfMap[pdfFile];
                if (pdfFi != null)
                {
                    list.Add(eachJdf);
                    list.Add(pdfFi);
                }
            }
            // .tpl files go at the end, after all the jdf/pdf pairs, and they need no companion
            // file.
            list.AddRange(tplFiles);
            return (FileInfo[])list.ToArray(typeof(FileInfo));
        }

        /// <summary>
        /// Size is read from the whole marks folder, but the count takes only the .pdf files
        /// directly inside it. A missing folder reports "marks:0:0".
        /// </summary>
        private void GetCustomMarkInfo(string serverPath)
        {
            var di = new DirectoryInfo(serverPath + @"\marks");
            decimal size = 0;
            int count = 0;
            if (di.Exists)
            {
                size = IOUtils.DirSize(di);
                count = di.GetFiles("*.pdf").Length;
            }
            Response.Output.WriteLine("marks:" + size + ":" + count);
        }

        /// <summary>
        /// Writes one line, "ganging:size:c1:...:c7". Each count is the number of files matching
        /// filters[i] anywhere under ganging\folders[i]. A missing subfolder reports 0 in its
        /// position, so the client can rely on the column positions.
        /// </summary>
        private void GetGangingInfo(string serverPath)
        {
            var di = new DirectoryInfo(serverPath + @"\ganging");
            decimal size = IOUtils.DirSize(di);
            Response.Output.Write("ganging:" + size);

            // Parallel to filters: entry i of one array belongs with entry i of the other. Both
            // arrays must keep the same length and order, or counts land under the wrong column.
            string[] folders =
            {
                "media", "stock", "size", "smartmark", "template", "prepsjdf", "imposetpl"
            };
            string[] filters =
            {
                "*.xml", "*.xml", "*.xml", "*.fsm", "*.gang", "*.jdf", "*.tplx"
            };
            for (int i = 0; i < folders.Length; i++)
            {
                var fi = new DirectoryInfo(serverPath + @"\ganging\" + folders[i]);
                int count;
                if (!fi.Exists)
                {
                    count = 0;
                }
                else
                {
                    count = fi.GetFiles(filters[i], SearchOption.AllDirectories).Length;
                }
                Response.Output.Write(":" + count);
            }
            Response.Output.WriteLine();
        }

        /// <summary>
        /// The count here is the number of subfolders in inksave, not a number of files.
        /// </summary>
        private void GetInkSaveInfo(string serverPath)
        {
            var di = new DirectoryInfo(serverPath + @"\Resources\profile\icc\inksave");
            decimal size = 0;
            int count = 0;
            if (di.Exists)
            {
                size = IOUtils.DirSize(di);
                count = di.GetDirectories().Length;
            }
            Response.Output.WriteLine("InkSave:" + size + ":" + count);
        }

        /// <summary>
        /// Preflight profiles (.ppp) and action lists (.eal) are added into one "preflight" line.
        /// Either folder may be missing, and each one's size and count are added only when it
        /// exists.
        /// </summary>
        private void GetPreflyInfo(string serverPath)
        {
            var di = new DirectoryInfo(serverPath + @"\Resources\profile\preflight");
            decimal size = 0;
            int count = 0;
            if (di.Exists)
            {
                size = IOUtils.DirSize(di);
                count = di.GetFiles("*.ppp").Length;
            }
            // This folder is counted only at its top level, as is the preflight folder above.
            var diAc = new DirectoryInfo(serverPath + @"\Resources\profile\actionlist");
            if (diAc.Exists)
            {
                size += IOUtils.DirSize(diAc);
                count += diAc.GetFiles("*.eal").Length;
            }
            Response.Output.WriteLine("preflight:" + size + ":" + count);
        }

        /// <summary>
        /// Trap settings summary: size of the trap folder and the number of .tfc files directly
        /// inside it, written as "trap:size:count".
        /// </summary>
        private void GetTrapInfo(string serverPath)
        {
            var di = new DirectoryInfo(serverPath + @"\Resources\profile\trap");
            decimal size = 0;
            int count = 0;
            if (di.Exists)
            {
                size = IOUtils.DirSize(di);
                count = di.GetFiles("*.tfc").Length;
            }
            Response.Output.WriteLine("trap:" + size + ":" + count);
        }
        /// <summary>
        /// Summarizes the ink folder as "ftrapinkfile:size:count", counting .ink files only at its
        /// top level.
        /// </summary>
        private void GetFTrapInk(string serverPath)
        {
            var di = new DirectoryInfo(serverPath + @"\Resources\profile\ink");
            decimal size = 0;
            int count = 0;
            if (di.Exists)
            {
                size = IOUtils.DirSize(di);
                count = di.GetFiles("*.ink").Length;
            }
            Response.Output.WriteLine("ftrapinkfile:" + size + ":" + count);
        }
        /// <summary>
        /// Color corrections are kept per JTP in ColorCorrection\&lt;JtpID&gt;. Only JTPs of type
        /// 164 or 165 are looked at, and their folders are added together. Every file directly
        /// inside a folder counts, whatever its extension, and other folders under ColorCorrection
        /// are ignored.
        /// </summary>
        private void GetProofCMFInfo(string serverPath)
        {
            string proof2 = serverPath + @"\Resources\Proof2";
            var proof2Dir = new DirectoryInfo(proof2);
            decimal size = 0;
            int count = 0;
            var jtps = new JTPList().List;
            foreach (JTPClass jtp in jtps)
            {
                if (jtp.JtpType == 164 || jtp.JtpType == 165)
                {
                    var fidir = new DirectoryInfo(proof2 + @"\ColorCorrection\" + jtp.JtpID);
                    if (fidir.Exists)
                    {
                        size += IOUtils.DirSize(fidir);
                        count += fidir.GetFiles().Length;
                    }
                }
            }
            Response.Output.WriteLine("colorcorrection:" + size + ":" + count);
        }
        /// <summary>
        /// Size covers the whole ToneCurve folder. Count takes the .pcrv files exactly one level
        /// below it, so files lying directly in ToneCurve or deeper down are not counted.
        /// </summary>
        private void GetProofCurveInfo(string serverPath)
        {
            string proof2 = serverPath + @"\Resources\Proof2";
            var proof2Dir = new DirectoryInfo(proof2);
            decimal size = 0;
            int count = 0;
            var digdir2 = new DirectoryInfo(proof2 + @"\ToneCurve");
            if (digdir2.Exists)
            {
                size = IOUtils.DirSize(digdir2);
                foreach (var fidir in digdir2.GetDirectories())
                {
                    count += fidir.GetFiles("*.pcrv").Length;
                }
            }
            Response.Output.WriteLine("proof_tonecurve:" + size + ":" + count);
        }
        /// <summary>
        /// Same per-JTP scheme as GetProofCMFInfo, applied to Resources\CMF\&lt;JtpID&gt; for this
        /// set of type codes.
        /// </summary>
        private void GetDigitalCMFInfo(string serverPath)
        {
            string res = serverPath + @"\Resources";
            var resdir = new DirectoryInfo(res);
            decimal size = 0;
            int count = 0;
            var jtps = new JTPList().List;
            foreach (JTPClass jtp in jtps)
            {
                if (jtp.JtpType == 170 || jtp.JtpType == 168 || jtp.JtpType == 169
                    || jtp.JtpType == 176 || jtp.JtpType == 177
                     || jtp.JtpType == 174 || jtp.JtpType == 178
                    )
                {
                    var fidir = new DirectoryInfo(res + @"\CMF\" + jtp.JtpID);
                    if (fidir.Exists)
                    {
                        size += IOUtils.DirSize(fidir);
                        count += fidir.GetFiles().Length;
                    }
                }
            }
            Response.Output.WriteLine("digital_cmf:" + size + ":" + count);
        }
        /// <summary>
        /// Writes "digital_tonecurve:size:tonecurve=N, linearcurve=M". The size adds DigiCurve and
        /// DigiCalib together, N counts .crv files and M counts .luv files, each taken from the top
        /// level of its own folder.
        /// </summary>
        private void GetDigitalCurveInfo(string serverPath)
        {
            string res = serverPath + @"\Resources";
            var resdir = new DirectoryInfo(res);
            decimal size = 0;
            int count = 0;
            var digdir = new DirectoryInfo(res + @"\DigiCurve");
            StringBuilder sb = new StringBuilder();
            if (digdir.Exists)
            {
                size = IOUtils.DirSize(digdir);
                count += digdir.GetFiles("*.crv").Length;
            }
            sb.Append("tonecurve=" + count);
            digdir = new DirectoryInfo(res + @"\DigiCalib");
            count = 0;
            if (digdir.Exists)
            {
                size += IOUtils.DirSize(digdir);
                count += digdir.GetFiles("*.luv").Length;
            }
            sb.Append(", linearcurve=" + count);
            Response.Output.WriteLine("digital_tonecurve:" + size + ":" + sb);
        }
        /// <summary>
        /// Sums the template folders of all JTPs whose TPLDirPathName exists and writes
        /// "jtp_template:size:count" after an extra "0" status line.
        /// </summary>
        private void GetTemplatesInfo()
        {
            string stat = "jtp_template:";
            var jtps = new JTPList().List;
            decimal size = 0;
            int count = 0;
            foreach (var jtp in jtps)
            {
                string tmpl = jtp.TPLDirPathName;
                var di = new DirectoryInfo(tmpl);
                // The count comes from GetTPLNameList, not from the folder's files. Example: a
                // list of 5 names adds 3 to the total.
                if (di.Exists)
                {
                    size += IOUtils.DirSize(di);
                    //显示的数量格式：1-20：减去两个desc文件
                    count += (jtp.GetTPLNameList().Count() - 2);
                }
            }
            stat += size.ToString() + ":" + count;

            Response.Output.WriteLine("0");
            Response.Output.WriteLine(stat);
        }
        /// <summary>
        /// Writes "curve:size:calibration=A,tone=B,press=C". Calibration curves are counted two
        /// folder levels below Calibration, as Calibration\x\y\*.crv, while Tone and Press are
        /// counted one level down. When the Curve folder is missing, the line is "curve:0:" with
        /// nothing after the last colon.
        /// </summary>
        private void GetOutputInfo(string serverPath)
        {
            string curve = serverPath + @"\Resources\Curve";
            var curvedir = new DirectoryInfo(curve);
            decimal size = 0;
            int count = 0;
            StringBuilder sb = new StringBuilder();
            if (curvedir.Exists)
            {
                size = IOUtils.DirSize(curvedir);
                DirectoryInfo inkFile = new DirectoryInfo(curve + @"\Calibration");
                if (inkFile.Exists)
                {
                    foreach (var fidir in inkFile.GetDirectories())
                    {
                        // Only the second level is searched: .crv files sitting directly in
                        // Calibration\x are not counted.
                        foreach (var fidir2 in fidir.GetDirectories())
                        {
                            count += fidir2.GetFiles("*.crv").Length;
                        }
                    }
                }
                sb.Append("calibration=" + count);

                count = 0;
                inkFile = new DirectoryInfo(curve + @"\Tone");
                if (inkFile.Exists)
                {
                    foreach (var fidir in inkFile.GetDirectories())
                    {
                        count += fidir.GetFiles("*.crv").Length;
                    }
                }
                sb.Append(",tone=" + count);

                count = 0;
                inkFile = new DirectoryInfo(curve + @"\Press");
                if (inkFile.Exists)
                {
                    foreach (var fidir in inkFile.GetDirectories())
                    {
                        count += fidir.GetFiles("*.crv").Length;
                    }
                }
                sb.Append(",press=" + count);
            }
            Response.Output.WriteLine("curve:" + size + ":" + sb.ToString());
        }
        /// <summary>
        /// Only finished .spt tables are counted. .spot files still waiting for AdjustSpotTable add
        /// to the size but not to the count.
        /// </summary>
        private void GetSpotInfo(string serverPath)
        {
            int count = 0;
            decimal size = 0;
            var ics = new DirectoryInfo(serverPath + @"\Resources\Spots");
            if (ics.Exists)
            {
                size = IOUtils.DirSize(ics);
                count += ics.GetFiles("*.spt").Length;
            }
            Response.Output.WriteLine("spottable:" + size + ":" + count);
        }

        /// <summary>
        /// Stores one chunk of an uploaded resource. The refType, path and mode parameters decide
        /// where the data goes and whether the file is overwritten or extended. The target path is
        /// checked against its base folder before any folder is created or data is written.
        /// </summary>
        private void ImportRes()
        {
            string refType = Request.Params.Get("refType");
            string relPath = Request.Params.Get("path");
            string creator = Request.Params.Get("creator");

            string path = string.Empty;
            string baseDir;
            // .luv uploads always go to DigiCalib, whatever the refType. On a local server only
            // the file name is kept; otherwise the relative path is kept under DigiCalib.
            if (relPath.EndsWith(".luv"))
            {
                baseDir = ElecrocSvc.Instance.ServerRoot + "\\Resources\\DigiCalib";
                path = ElecrocSvc.Instance.IsLocal ?
                    ElecrocSvc.Instance.ServerRoot + "\\Resources\\DigiCalib\\" + System.IO.Path.GetFileName(relPath) :
                      ElecrocSvc.Instance.ServerRoot + "\\Resources\\DigiCalib\\" + relPath;
            }
            else if (ElecrocSvc.Instance.IsLocal)
            {
                // Local case: the client may send a path that repeats the tail of the resource
                // folder. baseFolder is respath without its drive part, and when it appears in the
                // request path, everything up to and including it is dropped. Example: respath
                // C:\Res\Curve gives baseFolder Res\Curve, and "x/Res/Curve/Tone/a.crv" becomes
                // C:\Res\Curve\Tone\a.crv.
                string respath = ArchiveAssistant.GetRefResPath(refType);
                baseDir = respath;
                string baseFolder = respath.Substring(respath.IndexOf(@"\") + 1);
                string tcpr = relPath.Replace("/", "\\");
                // The test uses the backslash form, but the cut is made on relPath itself. This
                // works because Replace keeps the length, so indexes line up between the two
                // strings.
                if (tcpr.Contains(baseFolder))
                {
                    path = respath + relPath.Substring(relPath.Replace("/", "\\").IndexOf(baseFolder) + baseFolder.Length);
                }
                else
                {
                    path = respath + relPath;
                }
            }
            else
            {
                // Remote case: the relative path is appended as sent, so it is expected to start
                // with a separator.
                baseDir = ArchiveAssistant.GetRefResPath(refType);
                path = baseDir + relPath;
            }
            // Runs before the folder is created and before any data is written, so a path that
            // resolves outside baseDir, for example through "..", throws and reaches the "-1"
            // response without touching disk.
            EnsureInsideFolder(baseDir, path);

            // A missing or non-numeric mode throws here. Mode 0 creates or truncates the file; any
            // other number appends, so a large upload can be sent as a first chunk with mode 0 and
            // later chunks with other values.
            int mode = int.Parse(Request.Params.Get("mode"));
            System.IO.FileMode fileMode = mode == 0 ? System.IO.FileMode.Create : System.IO.FileMode.Append;
            FileInfo fi = new FileInfo(path);
            DirectoryInfo pathFileDi = fi.Directory;
            if (!pathFileDi.Exists) { pathFileDi.Create(); }
            IOUtils.WriteDataFromStream(Request.InputStream, path, fileMode);
            // Post-processing is chosen by refType and runs after the data is written. Spot
            // conversion works on the whole Spots folder, while the tone-curve and ganging
            // adjustments rewrite only this file.
            if (refType == SPOT)
            {
                AdjustSpotTable();
            }
            //数字打样曲线xml格式调整
            if (refType == "proof_tonecurve")
            {
                AdjustToneCurve(path);
            }
            if (refType == "ganging")
            {
                AdjustGanging(path, creator);
            }

            // Success leaves two "0" lines in the response: the one Page_Load wrote and this one.
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Throws UnauthorizedAccessException unless path, once fully resolved, is baseDir itself
        /// or lies beneath it. Comparison ignores case. A null or empty baseDir stands for the
        /// current directory.
        /// </summary>
        private static void EnsureInsideFolder(string baseDir, string path)
        {
            // Trailing separators are trimmed so that "C:\Res\" and "C:\Res" give the same root.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(path);
            // Adding the separator stops a sibling folder with a longer name from passing.
            // Example: root C:\Res\Spots rejects C:\Res\SpotsOld\a.spt, and C:\Res\Spots\..\x.spt
            // resolves to C:\Res\x.spt and is rejected as well.
            if (!full.Equals(root, StringComparison.OrdinalIgnoreCase)
                && !full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Path is outside the resource folder: " + path);
            }
        }

        /// <summary>
        /// Fills in missing CreateDate and Creator attributes on a ganging template's root element.
        /// Values already present are kept, and the file is rewritten only when a Template root is
        /// found.
        /// </summary>
        private void AdjustGanging(string filePath, string creator)
        {
            XmlDocument xml = new XmlDocument();
            System.Diagnostics.Trace.WriteLine(filePath);
            xml.Load(filePath);
            // The XPath is evaluated from the document node, so it matches only when the root
            // element itself is named Template.
            XmlElement root = (XmlElement)xml.SelectSingleNode("./Template");
            if (root != null)
            {
                string creatDate = root.GetAttribute("CreateDate");
                if (string.IsNullOrEmpty(creatDate))
                {
                    // Local server time, formatted with a 24-hour clock.
                    root.SetAttribute("CreateDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                string creatorXml = root.GetAttribute("Creator");
                if (string.IsNullOrEmpty(creatorXml))
                {
                    root.SetAttribute("Creator", creator);
                }
                xml.Save(filePath);
            }
        }

        /// <summary>
        /// Rewrites an uploaded proof tone curve. The root is renamed to ProofCurve, and each
        /// TransferCurve gets sampled curves computed by SanCiYangTiao from its UICtrlPoints.
        /// </summary>
        private void AdjustToneCurve(string filePath)
        {
            var e = XDocument.Load(filePath);
            e.Root.Name = "ProofCurve";
            foreach (XElement node in e.Descendants("TransferCurve"))
            {
                // UICtrlPoints holds space-separated "x,y" pairs: x must parse as an integer, and
                // y as a float with invariant culture. The work arrays hold 36 entries, so more
                // than 36 pairs overflow them and the request ends with "-1".
                string[] sKeyPoints = node.Attribute("UICtrlPoints").Value.Split(' ');
                int[] nPointsTmp = new int[36];
                float[] fPointsIndex = new float[36];
                for (int k = 0; k < sKeyPoints.Length; k++)
                {
                    // Both coordinates are scaled from 0–100 to 0–240 and rounded. Example: 33
                    // becomes 79.2 + 0.5 = 79.7, which converts to 80. At an exact .5,
                    // Convert.ToInt32 rounds to the even neighbour.
                    nPointsTmp[k] = System.Convert.ToInt32(Int32.Parse(sKeyPoints[k].Split(',')[0]) * 240f / 100 + 0.5f);
                    fPointsIndex[k] = System.Convert.ToInt32(float.Parse(sKeyPoints[k].Split(',')[1], System.Globalization.CultureInfo.InvariantCulture) * 240f / 100 + 0.5f);
                }
                // calcParam is called before the two sampling calls, with the same point count and
                // arrays.
                SanCiYangTiao.calcParam(sKeyPoints.Length, nPointsTmp, fPointsIndex);
                double[] fp256YTmp = new double[256];
                double[] fp36YTmp = new double[36];
                fp256YTmp = SanCiYangTiao.calc256Y(nPointsTmp, fPointsIndex, sKeyPoints.Length);
                fp36YTmp = SanCiYangTiao.calcY36(nPointsTmp, fPointsIndex, sKeyPoints.Length);

                // Curve256 is written only if the node has none, so one already present in the
                // upload is kept. Curve, by contrast, is overwritten every time.
                if (node.Attribute("Curve256") == null)
                {
                    node.Add(new XAttribute("Curve256", string.Join(" ", (fp256YTmp.Select(o => (Math.Truncate(o * 1000) / 1000).ToString(System.Globalization.CultureInfo.InvariantCulture))).ToArray())));
                }
                // Values are cut, not rounded, to three decimals and written with invariant
                // culture. Example: 0.12399 becomes "0.123".
                node.SetAttributeValue("Curve", string.Join(" ", (fp36YTmp.Select(o => (Math.Truncate(o * 1000) / 1000).ToString(System.Globalization.CultureInfo.InvariantCulture))).ToArray()));
            }
            e.Save(filePath);
        }

        /// <summary>
        /// Turns every pending .spot file in the Spots folder into .spt form and then deletes it. A
        /// .spot whose base name matches an existing .spt (ignoring case) is merged into that
        /// table; the others become new tables.
        /// </summary>
        private void AdjustSpotTable()
        {
            string serverRoot = ElecrocSvc.Instance.ServerRoot;
            var di = new DirectoryInfo(serverRoot + @"\Resources\Spots\");
            var spots = di.GetFiles("*.spot").Select(o => o.FullName);
            var spts = di.GetFiles("*.spt").Select(o => o.FullName);
            // oldSpot and newSpot split the .spot files with no overlap, so each one is handled
            // once.
            var oldSpot = spots.Where(o => spts.Any(m => String.Compare(Path.GetFileNameWithoutExtension(o), Path.GetFileNameWithoutExtension(m), true) == 0)).ToList();
            var newSpot = spots.Except(oldSpot).ToList();

            // For a new table, the SpotSet root gets the file's base name and its Spot count as
            // num. Each Spot element's SpotName becomes Name, and its C, M, Y and K attributes are
            // joined by spaces into Value. A missing attribute throws before the .spot is deleted.
            newSpot.ForEach(each =>
            {
                var sx = XDocument.Load(each);
                string spt = Path.ChangeExtension(each, ".spt");
                XDocument xsx =
                    new XDocument(
                        new XDeclaration("1.0", "utf-8", "yes"),
                        new XElement("SpotSet",
                            new XAttribute("name", Path.GetFileNameWithoutExtension(each)),
                            new XAttribute("num", sx.Descendants("Spot").Count())
                            ));
                // This first save writes the table with its header only; the second save below
                // replaces it with the filled table.
                xsx.Save(spt);
                var spotns = sx.Descendants("Spot").Select(a =>
                  new
                  {
                      name = a.Attribute("SpotName").Value,
                      value = string.Join(" ", a.Attribute("C").Value, a.Attribute("M").Value, a.Attribute("Y").Value, a.Attribute("K").Value)
                  });
                foreach (var eachSpot in spotns)
                {
                    xsx.Root.Add(new XElement("Spot", new XAttribute("Name", eachSpot.name), new XAttribute("Value", eachSpot.value)));
                }
                // The source .spot is deleted only after the .spt has been saved.
                xsx.Save(spt);
                File.Delete(each);
            });

            // Merging appends the new Spot elements to the existing table without checking for
            // names that are already there, and raises num by the number appended.
            oldSpot.ForEach(every =>
            {
                var sxx = XDocument.Load(every);
                var sptt = XDocument.Load(Path.ChangeExtension(every, ".spt"));
                var spotss = sxx.Descendants("Spot").Select(a =>
                    new
                    {
                        name = a.Attribute("SpotName").Value,
                        value = string.Join(" ", a.Attribute("C").Value, a.Attribute("M").Value, a.Attribute("Y").Value, a.Attribute("K").Value)
                    });
                foreach (var eachSpot in spotss)
                {
                    sptt.Root.Add(new XElement("Spot", new XAttribute("Name", eachSpot.name), new XAttribute("Value", eachSpot.value)));
                }
                // Example: an existing table with num="3" plus a .spot holding 2 spots is saved
                // with num="5" and 5 Spot entries more than before only for those appended.
                var count = int.Parse(sptt.Root.Attribute("num").Value);
                sptt.Root.SetAttributeValue("num", count + spotss.Count());//增加旧有spot的数量
                sptt.Save(Path.ChangeExtension(every, ".spt"));
                File.Delete(every);
            });
        }

        /// <summary>
        /// Resolves the marks path from refType and path, checks that it stays inside the resource
        /// base, and sends a BackupMarks request carrying the full path through
        /// ClientExtension.Request.
        /// </summary>
        private void saveMarksToDB()
        {
            string propPath = Request.Params.Get("path");
            string refType = Request.Params.Get("refType");
            string resBase = ArchiveAssistant.GetRefResPath(refType);
            string svrPath = resBase + propPath;
            EnsureInsideFolder(resBase, svrPath);
            // If the request throws, the response becomes "-1" and the closing "0" is never
            // written.
            ClientExtension.Request<RetInt>(new BackupMarks()
            {
                path = svrPath
            });
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Lists the JTPs that own a numbered subfolder in one per-JTP resource folder, one
        /// "id|name|type|machine" line each. The folder and the accepted type codes are chosen by
        /// refType.
        /// </summary>
        private void GetRefResBelongings()
        {
            string refType = Request.Params.Get("refType");
            DirectoryInfo refDir = null;
            bool isProof = refType == "colorcorrection";
            bool isPrinter = refType == "curve";
            bool isRip = refType == "digital_cmf";
            // Only colorcorrection, curve and digital_cmf select a folder. With any other refType,
            // refDir stays null and the loop below throws, which produces the "-1" response.
            if (isProof) { refDir = new DirectoryInfo(ElecrocSvc.Instance.ServerRoot + @"\Resources\Proof2\ColorCorrection\"); }
            else if (isPrinter)
            {
                refDir = new DirectoryInfo(ElecrocSvc.Instance.ServerRoot + @"\Resources\Curve\Calibration");
            }
            else if (isRip) { refDir = new DirectoryInfo(ElecrocSvc.Instance.ServerRoot + @"\Resources\CMF"); }

            var jtps = new JTPList();

            // Subfolders are listed directly, with no existence check on refDir.
            foreach (DirectoryInfo idir in refDir.GetDirectories())
            {
                // Only names that are positive integers without a leading zero qualify: "12"
                // passes, while "012" and "0" are skipped. A digit string too large for int makes
                // int.Parse throw.
                if (Regex.IsMatch(idir.Name, @"^[1-9]\d*$"))
                {
                    int iJtpid = int.Parse(idir.Name);
                    if (jtps.isExist(iJtpid))
                    {
                        var jtp = new JTPClass(iJtpid);
                        // A folder name that is an existing JtpID is still skipped when that JTP's
                        // type does not belong to the refType's code set.
                        if ((isProof && (jtp.JtpType == 164 || jtp.JtpType == 165)
                            || (isPrinter && (jtp.JtpType == 162 ||
                            jtp.JtpType == 163))
                            || (isRip && (
                                     jtp.JtpType == 168
                                            || jtp.JtpType == 173
                                            || jtp.JtpType == 171
                                            || jtp.JtpType == 170
                                            || jtp.JtpType == 169
                                            || jtp.JtpType == 176
                                            || jtp.JtpType == 177)
                            )))
                        {
                            Response.Output.WriteLine(jtp.JtpID + "|" + jtp.Name + "|" + jtp.JtpType + "|" + jtp.MachineName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each List* handler hands one folder, or a few, to IOUtils.ListRecursive, which writes
        /// the listing to the response after the leading "0".
        /// </summary>
        private void ListCustomMark()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\marks");
            IOUtils.ListRecursive(fileDir, Response.Output);
        }

        private void ListPreflyProfile()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\Resources\profile\preflight");
            IOUtils.ListRecursive(fileDir, Response.Output);
            var actionDir = new DirectoryInfo(svrPath + @"\Resources\profile\actionlist");
            IOUtils.ListRecursive(actionDir, Response.Output);
        }

        private void ListTrapProfile()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\Resources\profile\trap");
            IOUtils.ListRecursive(fileDir, Response.Output);
        }

        private void ListTrapInkfile()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\Resources\profile\ink");
            IOUtils.ListRecursive(fileDir, Response.Output);
        }

        /// <summary>
        /// Lists ColorCorrection\&lt;JtpID&gt; for each JTP of type 164 or 165. Missing folders are
        /// skipped, which matches the folders that GetProofCMFInfo measures.
        /// </summary>
        private void ListProofColorCorrection()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var jtps = new JTPList();
            foreach (JTPClass jtp in jtps.List)
            {
                if (jtp.JtpType == 164 || jtp.JtpType == 165)
                {
                    var fileDir = new DirectoryInfo(svrPath + @"\Resources\Proof2\ColorCorrection\" + jtp.JtpID);
                    if (fileDir.Exists)
                    {
                        IOUtils.ListRecursive(fileDir, Response.Output);
                    }
                }
            }
        }

        private void ListProofToneCurve()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\Resources\Proof2\ToneCurve");
            IOUtils.ListRecursive(fileDir, Response.Output);
        }
        private void ListDigitalToneCurve()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\Resources\DigiCurve");
            IOUtils.ListRecursive(fileDir, Response.Output);
            fileDir = new DirectoryInfo(svrPath + @"\Resources\DigiCalib");
            IOUtils.ListRecursive(fileDir, Response.Output);
        }
        /// <summary>
        /// Lists CMF\&lt;JtpID&gt; for the same type codes that GetDigitalCMFInfo uses, skipping
        /// missing folders.
        /// </summary>
        private void ListDigitalCMF()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var jtps = new JTPList();
            foreach (JTPClass jtp in jtps.List)
            {
                if (jtp.JtpType == 170 || jtp.JtpType == 168
                    || jtp.JtpType == 169 || jtp.JtpType == 176 || jtp.JtpType == 177
                    || jtp.JtpType == 174 || jtp.JtpType == 178
                    )
                {
                    var fileDir = new DirectoryInfo(svrPath + @"\Resources\CMF\" + jtp.JtpID);
                    if (fileDir.Exists)
                    {
                        IOUtils.ListRecursive(fileDir, Response.Output);
                    }
                }
            }
        }

        private void ListSpots()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\Resources\Spots\");
            if (fileDir.Exists)
            {
                IOUtils.ListRecursive(fileDir, Response.Output);
            }
        }

        /// <summary>
        /// Uses IOUtils.ListFile instead of ListRecursive for the proof spot-table folder.
        /// </summary>
        private void ListProofSpotTable()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\Resources\Proof2\SpotTable");
            IOUtils.ListFile(fileDir, Response.Output);
        }

        private void ListOutputCurve()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\Resources\Curve");
            IOUtils.ListRecursive(fileDir, Response.Output);
        }

        private void ListOutputSpotRule()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\Resources\SpotcolorRules");
            IOUtils.ListRecursive(fileDir, Response.Output);
        }

        /// <summary>
        /// Reached both through act=getIccInfo and from GetRefResInfo. Counts .icc and .icm files
        /// in every subfolder and writes "icc:size:count", or "icc:0:0" when the folder is missing.
        /// </summary>
        private void GetIccInfo()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var di = new DirectoryInfo(svrPath + @"\Resources\profile\icc");
            decimal size = 0;
            decimal count = 0;
            if (di.Exists)
            {
                size = IOUtils.DirSize(di);
                count = di.GetFiles("*.icc", SearchOption.AllDirectories).Length;
                count += di.GetFiles("*.icm", SearchOption.AllDirectories).Length;
            }
            Response.Output.WriteLine("icc:" + size + ":" + count);
        }

        private void ListIcc()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\Resources\profile\icc");
            IOUtils.ListRecursive(fileDir, Response.Output);
        }
        private void ListGanging()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\ganging");
            IOUtils.ListRecursive(fileDir, Response.Output);
        }

        /// <summary>
        /// Lists every ticket folder under jt except those named in JT.exclude.
        /// </summary>
        private void ListTicket()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var all = Directory.GetDirectories(svrPath + @"\jt");
            List<string> sub = new List<string>();

            // Excluded ticket folders are built as GetDirectories builds its paths and removed by
            // exact, case-sensitive string comparison with them.
            JT.exclude.ToList().ForEach(o => sub.Add(Path.Combine(svrPath + @"\jt", o)));
            var jts = all.Except(sub);
            foreach (string each in jts)
            {
                var fileDir = new DirectoryInfo(each);
                IOUtils.ListRecursive(fileDir, Response.Output);
            }
        }

        /// <summary>
        /// Uses the same exclusion as ListTicket. The count is the number of remaining ticket
        /// folders, not files, and the size adds each one's DirSize.
        /// </summary>
        private void GetTicketInfo()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var all = Directory.GetDirectories(svrPath + @"\jt");
            List<string> sub = new List<string>();
            // As in ListTicket, the exclusion only works if Path.Combine produces exactly the
            // strings GetDirectories returned.
            JT.exclude.ToList().ForEach(o => sub.Add(Path.Combine(svrPath + @"\jt", o)));
            var jts = all.Except(sub);
            decimal count = jts.Count();
            decimal size = 0;

            foreach (string each in jts)
            {
                var fileDir = new DirectoryInfo(each);
                size += IOUtils.DirSize(fileDir);
            }
            Response.Output.WriteLine("ticket:" + size + ":" + count);
        }

        private void ListInkSave()
        {
            string svrPath = ElecrocSvc.Instance.ServerRoot;
            var fileDir = new DirectoryInfo(svrPath + @"\Resources\profile\icc\inksave");
            IOUtils.ListRecursive(fileDir, Response.Output);
        }

        /// <summary>
        /// Maps the "type" parameter to the matching List* handler. "proof_spot" and "spottable"
        /// both list the Spots folder, and an unknown or missing type writes nothing beyond the
        /// initial "0".
        /// </summary>
        private void ListResRelativePath()
        {
            string restype = Request.Params["type"];
            switch (restype)
            {
                case "marks":
                    this.ListCustomMark();
                    break;
                case "preflight":
                    this.ListPreflyProfile();
                    break;
                case "trap":
                    this.ListTrapProfile();
                    break;
                case "colorcorrection":
                    this.ListProofColorCorrection();
                    break;
                case "proof_tonecurve":
                    this.ListProofToneCurve();
                    break;
                case "proof_spottable":
                    this.ListProofSpotTable();
                    break;
                case "curve":
                    this.ListOutputCurve();
                    break;
                case "proof_spot":
                case "spottable":
                    this.ListSpots();
                    break;
                case "spotrule":
                    this.ListOutputSpotRule();
                    break;
                case "icc":
                    this.ListIcc();
                    break;
                case "inksave":
                    this.ListInkSave();
                    break;
                case "ftrapinkfile":
                    this.ListTrapInkfile();
                    break;
                case "ticket":
                    {
                        ListTicket();
                        break;
                    }
                case "ganging":
                    {
                        ListGanging();
                        break;
                    }
                case "digital_tonecurve":
                    this.ListDigitalToneCurve();
                    break;
                case "digital_cmf":
                    this.ListDigitalCMF();
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Adds or removes the ".ink" extension on a file in the ink-save folder. "file" is a path
        /// relative to that folder, and "mode" is "add" or "del"; the path is checked to stay
        /// inside the folder before anything is deleted or moved.
        /// </summary>
        private void renameInkSaveFile()
        {
            string relpath = Request.Params.Get("file");
            string inkBase = ArchiveAssistant.GetRefResPath("inksavename");
            string path = inkBase + relpath;
            EnsureInsideFolder(inkBase, path);
            // Only '/' is treated as a separator. file keeps its leading slash, so for "/p/abc" it
            // is "/abc", and dot is the first '.' in that last segment.
            int slash = relpath.LastIndexOf('/');
            string file = slash < 0 ? relpath : relpath.Substring(slash);
            int dot = file.IndexOf('.');
            string mode = Request.Params.Get("mode");
            FileInfo fileInfo = new FileInfo(path);
            DirectoryInfo pathFileDi = fileInfo.Directory;

            // Any existing "<path>.ink" is removed first, so the rename to that name in "add" mode
            // cannot collide with an existing file. In "del" mode this removes a file named with a
            // doubled ".ink.ink".
            if (File.Exists(path + ".ink"))
            {
                File.Delete(path + ".ink");
            }

            // "add" renames only names with no dot at all: "/p/abc" becomes abc.ink, while
            // "/p/a.b" is left alone. "del" removes the last four characters from names ending in
            // ".ink". Any other mode changes nothing apart from the delete above.
            if (mode == "add")
            {
                if (dot == -1)
                {
                    File.Move(path, path + ".ink");
                }
            }
            else if (mode == "del")
            {
                if (file.EndsWith(".ink"))
                {
                    File.Move(path, path.Substring(0, path.Length - 4));
                }
            }
            Response.Output.WriteLine("0");
        }
    }
}
