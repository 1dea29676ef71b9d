/*
 * Serves curve files over HTTP: the "act" request parameter picks one action, which lists, reads,
 * saves, copies, deletes, imports or exports ".crv" XML files in a per-device, per-color-mode
 * folder. Each action writes a plain-text reply to the response, normally a status line "0"
 * followed by data lines. Every name taken from the request is resolved through GetCurveFolder and
 * GetCurveFile, which reject a color mode or curve name that would leave the curve folder. An
 * import replaces any existing file, restores the old bytes if saving fails, and then rewrites the
 * tone curves under the server root.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.IO;
using Beldevo.Brabetra.Client.Common;
using System.Text;
using System.Xml.Linq;
using System.Globalization;
using System.Collections.Generic;

namespace Beldevo.Brabetra.Client
{
    public partial class CurveManager2 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // A request without "act" gets an empty reply, and so does an "act" that matches none
            // of the branches below.
            String act = Request.Params.Get("act" );
            if (act == null)
            {
                return;
            }

            try
            {
                if (act == "getCurveList")
                {
                    GetCurveList();
                }
                else if (act == "getCurve")
                {
                    GetCurve();
                }
                else if (act == "saveCurve")
                {
                    String curveName = Request.Params.Get("curveName");
                    // Int32.Parse throws on a missing or non-numeric deviceID, and the catch below
                    // turns that into an error reply.
                    Int32 deviceID = Int32.Parse(Request.Params.Get("deviceID"));
                    SaveCurve(curveName,deviceID);
                }
                else if (act == "removeCurve")
                {
                    String curveName = Request.Params.Get("curveName");
                    String colorMode = Request.Params.Get("colorMode");
                    Int32 deviceID = Int32.Parse(Request.Params.Get("deviceID"));
                    RemoveCurve(curveName, colorMode, deviceID);
                }
                else if (act == "updateCurve")
                {
                    UpdateCurve();
                }
                else if (act == "exportCurve")
                {
                    ExportCurve();
                }
                else if (act == "importCurve")
                {
                    ImportCurve();
                }
                else if (act == "checkExists")
                {
                    CheckExists();
                }
                else if (act == "saveAs")
                {
                    SaveAs();
                }
                else if (act == "getToneCurveList")
                {
                    GetToneCurveList();
                }
            }
            catch (Exception ex)
            {
                // ClearContent drops anything an action already wrote, such as its leading "0", so
                // a failed request replies with only "-1" and the exception text.
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex);
            }
        }

        #region Methods
        private static object synchronizedObject = new object();

        /// <summary>
        /// A null color mode passes straight through, while "." and ".." and any name with invalid
        /// file-name characters throw. Path separators are among those characters, so the color
        /// mode can only name one folder level.
        /// </summary>
        private static String GetCurveFolder(Int32 deviceID, String colorMode)
        {
            if (colorMode != null && (colorMode == "." || colorMode == ".." || colorMode.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
            {
                throw new ArgumentException("Invalid color mode.", "colorMode");
            }
            return CurveConst.GetCurvePath(deviceID, colorMode);
        }

        /// <summary>
        /// The curve name is appended directly to the folder string. The file is accepted only if
        /// its full directory equals the folder's full path, compared without case. Example: the
        /// name "..\x" resolves to the folder's parent, and "a\b" to a subfolder, so both throw.
        /// </summary>
        private static String GetCurveFile(Int32 deviceID, String colorMode, String curveName)
        {
            String folder = GetCurveFolder(deviceID, colorMode);
            String curveFile = folder + curveName + ".crv";
            Char[] separators = new Char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            String folderFull = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(separators);
            String fileFolder = (Path.GetDirectoryName(Path.GetFullPath(curveFile)) ?? String.Empty).TrimEnd(separators);
            if (!String.Equals(folderFull, fileFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid curve name.", "curveName");
            }
            return curveFile;
        }

        private void GetCurveList()
        {
            Int32 deviceID = Int32.Parse(Request.Params.Get("deviceID"));
            String colorMode = Request.Params.Get("colorMode");

            // The status line goes out before the folder check, so a missing folder replies "0"
            // then "NONE". GetToneCurveList writes these two in the other order.
            Response.Output.WriteLine("0");

            String path = GetCurveFolder(deviceID, colorMode);
            if (!Directory.Exists(path))
            {
                Response.Output.WriteLine("NONE");
                return;
            }

            String[] filePath = Directory.GetFiles(path, "*.crv");

            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, the loaded files cannot pull in external resources.
            xmlDocument.XmlResolver = null;

            foreach (String file in filePath)
            {
                try
                {
                    // The same XmlDocument is reused, and Load replaces its previous content for
                    // each file.
                    xmlDocument.Load(file);
                    //第一个节点 根节点
                    XmlElement rootElement = xmlDocument.DocumentElement;
                    // The name is the file name without the ".crv" extension that GetFiles
                    // matched. Example: "C:\c\Fine.crv" gives "Fine".
                    String curveName = Path.GetFileNameWithoutExtension(file);

                    XmlNode param = rootElement.SelectSingleNode("Parameter");
                    XmlNode resParam = param.SelectSingleNode("ResParam");
                    XmlNode screenParam = param.SelectSingleNode("ScreenParam");

                    // Convert.ToBoolean throws on an empty or non-boolean attribute. The catch
                    // below then writes the exception message in place of that file's line, and
                    // the loop goes on.
                    Boolean ignoreRes = Convert.ToBoolean(((XmlElement)resParam).GetAttribute("IgnoreRes"));
                    String resolution = "Any";
                    String dotType = "Any";
                    String freq = "Any";

                    if (!ignoreRes)
                    {
                        resolution = ((XmlElement)resParam).GetAttribute("ResX") + " * " + ((XmlElement)resParam).GetAttribute("ResY");
                    }

                    Boolean ignoreDotType = Convert.ToBoolean(((XmlElement)screenParam).GetAttribute("IgnoreDotType"));
                    Boolean ignoreFreq = Convert.ToBoolean(((XmlElement)screenParam).GetAttribute("IgnoreFreq"));
                    if (!ignoreDotType)
                    {
                        dotType = ((XmlElement)screenParam).GetAttribute("DisplayName");
                    }

                    if (!ignoreFreq)
                    {
                        freq = ((XmlElement)screenParam).GetAttribute("ScreenFreq");
                    }

                    // Example: ResX "1200", ResY "1200", IgnoreDotType "true", ScreenFreq "150"
                    // with IgnoreFreq "false" gives "Fine:1200 * 1200:Any:150".
                    String curve = curveName + ":" + resolution + ":" + dotType + ":" + freq;
                    Response.Output.WriteLine(curve);
                }
                catch (Exception e)
                {
                    Response.Output.WriteLine(e.Message);
                }

            }
        }

        private void GetCurve()
        {
            String curveName = Request.Params.Get("curveName");
            String colorMode = Request.Params.Get("colorMode");
            Int32 deviceID = Int32.Parse(Request.Params.Get("deviceID"));

            String path = GetCurveFile(deviceID, colorMode, curveName);
            // The file is echoed line by line with no leading status line, so the reply is the raw
            // curve XML. A missing file throws and gets the error reply.
            using(StreamReader reader=new StreamReader(path))
            {
                String line = null;
                while((line = reader.ReadLine()) != null)
                {
                    Response.Output.WriteLine(line);
             }
            }
        }

        private void UpdateCurve()
        {
            String curveName = Request.Params.Get("curveName");
            String colorMode = Request.Params.Get("colorMode");
            Int32 deviceID = Int32.Parse(Request.Params.Get("deviceID"));

            //先保存文件再删除索引信息
            SaveCurve(curveName, deviceID);
            // The saved file's folder comes from the body's DeviceColorMode attribute, while this
            // colorMode from the request only goes to RemoveIndex.
            RemoveIndex(curveName, colorMode, deviceID);
        }

        private void SaveCurve(String curveName, Int32 deviceID, String colorMode)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(Request.InputStream);
            //第一个节点 根节点
            XmlElement rootElement = xmlDocument.DocumentElement;
            // Stamping the color mode and device id into the root makes the stored file carry the
            // folder it was saved under.
            rootElement.SetAttribute("DeviceColorMode", colorMode);
            rootElement.SetAttribute("DeviceID", deviceID.ToString());

            String path = GetCurveFolder(deviceID, colorMode);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            //Gray曲线删掉CMYK
            XmlElement transferCurveNode = null ;
             // The XPath is absolute, so these removals only work when the root element is named
             // Curve. SelectSingleNode finds only the first match, so at most one Cyan, one
             // Magenta and one Yellow TransferCurve are removed, and the first Black one is
             // relabelled Gray.
             transferCurveNode= (XmlElement)rootElement.SelectSingleNode("/Curve/TransferCurveSet/TransferCurve[@Separation='Cyan']");
            if (transferCurveNode != null)
            {
                transferCurveNode.ParentNode.RemoveChild(transferCurveNode);
            }
             transferCurveNode= (XmlElement)rootElement.SelectSingleNode("/Curve/TransferCurveSet/TransferCurve[@Separation='Magenta']");
             if (transferCurveNode != null)
             {
                 transferCurveNode.ParentNode.RemoveChild(transferCurveNode);
             }
             transferCurveNode= (XmlElement)rootElement.SelectSingleNode("/Curve/TransferCurveSet/TransferCurve[@Separation='Yellow']");
             if (transferCurveNode != null)
             {
                 transferCurveNode.ParentNode.RemoveChild(transferCurveNode);
             }
             transferCurveNode= (XmlElement)rootElement.SelectSingleNode("/Curve/TransferCurveSet/TransferCurve[@Separation='Black']");
             if (transferCurveNode != null)
             {
                 transferCurveNode.SetAttribute("Separation", "Gray");
             }

             // For device ids other than -2 and -4, the ResParam and ScreenParam elements must
             // exist and their Ignore attributes must parse as booleans. Otherwise this block
             // throws before the file is written below.
             if (deviceID != -2 && deviceID != -4)
             {
                 XmlElement resParam = (XmlElement)rootElement.SelectSingleNode("//ResParam");
                 XmlElement screenParam = (XmlElement)rootElement.SelectSingleNode("//ScreenParam");

                 Boolean ignoreRes = Boolean.Parse(resParam.GetAttribute("IgnoreRes"));
                 String resolution = "Any";
                 if (!ignoreRes)
                 {
                     resolution = resParam.GetAttribute("ResX") + " X " + resParam.GetAttribute("ResY");
                 }

                 String dotType = "Any";
                 Boolean ignoreDotType = Boolean.Parse(screenParam.GetAttribute("IgnoreDotType"));
                 if (!ignoreDotType)
                 {
                     dotType = screenParam.GetAttribute("DisplayName");
                 }

                String freq = "Any";
                 Boolean ignoreFreq = Boolean.Parse(screenParam.GetAttribute("IgnoreFreq"));
                 if (!ignoreFreq)
                 {
                     freq = screenParam.GetAttribute("ScreenFreq");
                 }
             }

            String curveFile = GetCurveFile(deviceID, colorMode, curveName);
            // XmlTextWriter creates the file or overwrites an existing one, and writes the whole
            // document as indented UTF-8.
            using (XmlTextWriter xmlWriter = new XmlTextWriter(curveFile, Encoding.UTF8))
            {
                xmlWriter.Formatting = System.Xml.Formatting.Indented;
                xmlDocument.WriteContentTo(xmlWriter);
            }

            Response.Output.WriteLine("0");
        }

        private void SaveCurve(String curveName, Int32 deviceID)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(Request.InputStream);
            //第一个节点 根节点
            XmlElement rootElement = xmlDocument.DocumentElement;
            rootElement.SetAttribute("DeviceID", deviceID.ToString());

            // Here the target folder is taken from the uploaded XML itself rather than from a
            // request parameter.
            String colorMode = rootElement.GetAttribute("DeviceColorMode");

            String path = GetCurveFolder(deviceID, colorMode);
            String curveFile = GetCurveFile(deviceID, colorMode, curveName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // The file is written before the attribute checks below. A missing ResParam, a missing
            // ScreenParam or a non-boolean flag therefore still leaves the file saved, but the
            // reply becomes the error reply.
            using (XmlTextWriter xmlWriter = new XmlTextWriter(curveFile, Encoding.UTF8))
            {
                xmlWriter.Formatting = System.Xml.Formatting.Indented;
                xmlDocument.WriteContentTo(xmlWriter);
            }

            if (deviceID != -2 && deviceID != -4)
            {
                XmlElement resParam = (XmlElement)rootElement.SelectSingleNode("//ResParam");
                XmlElement screenParam = (XmlElement)rootElement.SelectSingleNode("//ScreenParam");

                Boolean ignoreRes = Boolean.Parse(resParam.GetAttribute("IgnoreRes"));
                String resolution = "Any";
                if (!ignoreRes)
                {
                    resolution = resParam.GetAttribute("ResX") + " X " + resParam.GetAttribute("ResY");
                }

                String dotType = "Any";
                Boolean ignoreDotType = Boolean.Parse(screenParam.GetAttribute("IgnoreDotType"));
                if (!ignoreDotType)
                {
                    dotType = screenParam.GetAttribute("DisplayName");
                }

                String freq = "Any";
                Boolean ignoreFreq = Boolean.Parse(screenParam.GetAttribute("IgnoreFreq"));
                if (!ignoreFreq)
                {
                    freq = screenParam.GetAttribute("ScreenFreq");
                }
            }

            Response.Output.WriteLine("0");
        }

        private void RemoveCurve(String curveName, String colorMode, Int32 deviceID)
        {
            String curvePath = GetCurveFile(deviceID, colorMode, curveName);
            // File.Delete does nothing if the file is absent but its folder exists, so removing an
            // unknown curve still replies "0".
            File.Delete(curvePath);
            RemoveIndex(curveName, colorMode, deviceID);
            Response.Output.WriteLine("0");
        }

        private void RemoveIndex(String curveName, String colorMode, Int32 deviceID)
        {
        }

        private void CheckExists()
        {
            // "0" is written before the request is parsed. If parsing fails, Page_Load clears it.
            Response.Output.WriteLine("0");

            Int32 deviceID = Int32.Parse(Request.Params.Get("deviceID"));
            String colorMode = Request.Params.Get("colorMode");
            
            String path = GetCurveFolder(deviceID, colorMode);

            // Both the request body and the response writer go to IOUtils, which writes the rest
            // of the reply.
            IOUtils.CheckFileExists(path, ".crv", Request.InputStream, Response.Output);
        }

        private void ImportCurve()
        {
            // Import takes the curve name from "fileName", not "curveName" like the other actions.
            String curveName = Request.Params.Get("fileName");
            String colorMode = Request.Params.Get("colorMode");
            Int32 deviceID = Int32.Parse(Request.Params.Get("deviceID"));

            String curvePath = GetCurveFile(deviceID, colorMode, curveName);
            byte[] originalCurve = null;
            if (File.Exists(curvePath))
            {
                // The old bytes are kept in memory before deletion so the catch below can put them
                // back. RemoveCurve also writes its own "0", so a successful import replies with
                // two "0" lines.
                originalCurve = File.ReadAllBytes(curvePath);
                RemoveCurve(curveName, colorMode, deviceID);
            }

            try
            {
                //gray再保存
                if (colorMode.Equals("Gray"))
                {
                    SaveCurve(curveName, deviceID, colorMode);
                }
                else
                {
                    // For non-Gray imports the folder comes from the body's DeviceColorMode. If
                    // that differs from the request's colorMode, the new file lands in another
                    // folder than the one backed up and restored.
                    SaveCurve(curveName, deviceID);
                }
            }
            catch
            {
                if (originalCurve != null)
                {
                    // The restore writes back to the request-derived path, then rethrows so
                    // Page_Load sends the error reply.
                    File.WriteAllBytes(curvePath, originalCurve);
                }
                throw;
            }

            //更新调子曲线
            AdjustToneCurve();
        }
        /// <summary>
        /// 根据控制点反算三次样条的参数，并求出256和36点的曲线数据更新调子曲线
        /// </summary>
        private void AdjustToneCurve()
        {
            //调子曲线的目录路径
            string root = ElecrocSvc.Instance.ServerRoot;
            // The Tone folder is searched with all subfolders, and DirectoryInfo.GetFiles throws
            // if it does not exist.
            string dicPath = root + "\\Resources\\Curve\\Tone\\";
            var dicInfo = new DirectoryInfo(dicPath);

            List<string> curveDicInfo = (from o in dicInfo.GetFiles("*.crv", SearchOption.AllDirectories)
                                         select o.FullName).ToList();
            //获取这个目录下的所有tone_curve
            var toneCurveInfoNew = from o in curveDicInfo
                                   where (from m in XDocument.Load(o).Root.Attributes() where m.Name.LocalName == "CurveType" select m).Count() == 0
                                   select o;

            //对stone_curveInfo按顺序循环修改curvetype属性
            toneCurveInfoNew.ToList().ForEach(old =>
            {
                // The query above is lazy and is fully evaluated by ToList before any file is
                // rewritten, so every candidate is loaded once to filter and again here.
                XDocument newdoc = XDocument.Load(old);

                //正名
                newdoc.Root.Name = "ToneCurve";

                //加CurveType属性
                newdoc.Root.Add(new XAttribute("CurveType", "TONE_CURVE"));

                //修改环
                foreach (XElement xel in newdoc.Descendants("TransferCurve"))
                {
                    //转换控制点画界面的范围到Photoshop界面的范围
                    String[] controlPoints = xel.Attribute("UICtrlPoints").Value.Split(' ');
                    // Both arrays hold 36 entries, so a UICtrlPoints value with more than 36
                    // space-separated points throws IndexOutOfRangeException.
                    int[] x = new int[36];  //UI界面输入
                    float[] y = new float[36];
                    for (int i = 0; i < controlPoints.Length; i++)
                    {
                        // Each "x,y" pair is scaled from 0..100 to 0..240 and rounded by
                        // Convert.ToInt32 after adding 0.5. Example: x = 1 gives 2.4, plus 0.5 is
                        // 2.9, which becomes 3.
                        x[i] = Convert.ToInt32(((int.Parse(controlPoints[i].Split(',')[0], NumberStyles.Any, CultureInfo.InvariantCulture) * 240f)/ 100f) + 0.5f);
                        y[i] = Convert.ToInt32(((float.Parse(controlPoints[i].Split(',')[1], NumberStyles.Any, CultureInfo.InvariantCulture) * 240f)/ 100f) + 0.5f);                    
                    }

                    // Only the first controlPoints.Length entries of x and y are filled, and that
                    // count is passed so the SanCiYangTiao routines use just those.
                    Beldevo.Brabetra.Client.Common.SanCiYangTiao.calcParam(controlPoints.Length, x, y);      //求系数

                    double[] f256y = new double[256];
                    double[] f36y = new double[36];               // 根据控制点来计算的特别为小数则用double
                    f256y = Beldevo.Brabetra.Client.Common.SanCiYangTiao.calc256Y(x, y, controlPoints.Length);
                    f36y = Beldevo.Brabetra.Client.Common.SanCiYangTiao.calcY36(x, y, controlPoints.Length);

                    //添加Curve256        
                    xel.Add(new XAttribute("Curve256", string.Join(" ", (from o in f256y select (Math.Truncate(o*1000)/1000).ToString(CultureInfo.InvariantCulture)).ToArray())));
                    //添加或修改36点曲线数据
                    xel.SetAttributeValue("Curve", string.Join(" ", (from o in f36y select (Math.Truncate(o*1000)/1000).ToString(CultureInfo.InvariantCulture)).ToArray()));
                }

                // The converted document overwrites the same file in place.
                newdoc.Save(old);
            });
        }

        private void ExportCurve()
        {
            String curveName = Request.Params.Get("curveName");
            String colorMode = Request.Params.Get("colorMode");
            Int32 deviceID = Int32.Parse(Request.Params.Get("deviceID"));
            // The path check runs before IOUtils streams the file into the response.
            String curvePath = GetCurveFile(deviceID, colorMode, curveName);
            IOUtils.WriteTxtFileToStream(curvePath, Response.Output);
        }

        private void SaveAs()
        {
            String oldName = Request.Params.Get("curveName");
            String newName = Request.Params.Get("newName");
            Int32 deviceID = Int32.Parse(Request.Params.Get("deviceID"));
            String colorMode = Request.Params.Get("colorMode");

            String oldPath = GetCurveFile(deviceID, colorMode, oldName);
            String newPath = GetCurveFile(deviceID, colorMode, newName);

            // File.Copy does not overwrite, so an existing newName throws and gets the error
            // reply. Both names must pass the folder check first.
            File.Copy(oldPath, newPath);
            Response.Output.WriteLine("0");
        }


        protected void GetToneCurveList()
        {
            String curveTypeStr = Request.Params.Get("curveType");
            String colorModel = Request.Params.Get("colorMode");
            // The curve type is passed to GetCurveFolder as the device id. Convert.ToInt32 turns a
            // missing parameter into 0 and throws on non-numeric text.
            var toneCurveType = Convert.ToInt32(curveTypeStr);
            String path = GetCurveFolder(toneCurveType, colorModel);
            if (!Directory.Exists(path))
            {
                Response.Output.WriteLine("NONE");
                return;
            }

            String[] filePath = Directory.GetFiles(path, "*.crv");
            Response.Output.WriteLine("0");
            foreach (String file in filePath)
            {
                FileInfo fileInfo = new FileInfo(file);
                int index = fileInfo.Name.LastIndexOf('.');
                // The name is cut at the last dot, so "Soft.v2.crv" is listed as "Soft.v2",
                // followed by "@" and the last write time.
                String fileName = fileInfo.Name.Substring(0, index);
                String lastTime = DateTimeUtils.FormatTime(fileInfo.LastWriteTime);
                Response.Output.WriteLine(fileName + "@" + lastTime);
            }
        }
        #endregion
    }
}
