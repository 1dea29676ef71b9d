/*
 * Answers a request that names a job ticket in the server's jtp folder with a plain-text listing
 * in two parts. First it reads the matching _Para.xml file and writes the output device's options:
 * device flags, process color models, resolutions, media and screening families, each list with
 * its default. Then it reads the ticket itself and writes the settings stored in its ResourcePool:
 * rendering, media, colorants, separation, curves, screening, imagesetter, ink zones and marks.
 * Each part has its own try block. A failure in the first writes load failed and lets the second
 * run, while a failure in the second clears the whole response and writes -1.
 */
using Beldevo.Brabetra;
using Beldevo.Brabetra.Client;
using System;
using System.Xml;
using System.Web;

namespace Beldevo.Brabetra.Client
{
    public class loadOutputJTP : System.Web.UI.Page
    {     
        protected void Page_Load(object sender, EventArgs e)
        {
            // The whole reply is produced by loadOutput.
            loadOutput();
        }  

        //加载Out
        private void loadOutput()
        {
			string sAllSeps = "";
            // Section marker: the device part of the reply follows this line.
            Response.Output.WriteLine("loading device");   
            try
            {
                #region 加载设备
                XmlDocument xmlDoc = new XmlDocument();
                // ServerRoot plus jtp is the folder that holds both the ticket and its _Para.xml
                // file.
                string xmlpath = ElecrocSvc.Instance.ServerRoot;
                xmlpath += @"\jtp";
                // GetFileName keeps only the last segment of jtname, so any folders in it are
                // dropped and the file is looked up directly in the jtp folder.
                string jobticket = System.IO.Path.GetFileName(Request.Params.Get("jtname"));
                if (jobticket != null)
                {
                    // Replaces the last four characters with _Para.xml, so job.jtp becomes
                    // job_Para.xml. A name shorter than four characters makes Substring throw.
                    // When jtname is missing, jobticket stays null and the catch below reports the
                    // failed load.
                    jobticket = jobticket.Substring(0, jobticket.Length - 4) + @"_Para.xml";
                }
                xmlpath = xmlpath + @"\" + jobticket ;
             
                // A missing file, list element or attribute node throws and jumps to the catch,
                // which keeps the lines written so far in the reply.
                xmlDoc.Load(xmlpath);
                XmlElement eleOutputDevice = xmlDoc.DocumentElement;
                // Attributes of the root element give the device name and its fixed flags, one
                // Key=Value line each.
                Response.Output.WriteLine("OutputDevice =" + eleOutputDevice.GetAttribute("Device"));
                Response.Output.WriteLine("CutMedia=" + eleOutputDevice.GetAttribute("CutMedia"));
                Response.Output.WriteLine("Punch=" + eleOutputDevice.GetAttribute("Punch"));
                Response.Output.WriteLine("MirrorAround=" + eleOutputDevice.GetAttribute("MirrorAround"));
                Response.Output.WriteLine("Polarity=" + eleOutputDevice.GetAttribute("Polarity"));
                //颜色模式列表
                XmlNode nodeColorModelList = eleOutputDevice.SelectSingleNode("ProcessColorModelList");
                // Each model becomes one line in the form ProcessColorModel/Name=X/Separations=Y.
                // The list element's Default attribute is written after the loop.
                XmlNodeList nodeListColorModel = nodeColorModelList.SelectNodes("ProcessColorModel");
                for (int i = 0; i < nodeListColorModel.Count; i++)
                {
                    XmlNode nodeColorModelTemp = nodeListColorModel.Item(i);
                    XmlElement eleColorModel = (XmlElement)nodeColorModelTemp;
                    Response.Output.WriteLine("ProcessColorModel/Name=" + eleColorModel.GetAttribute("Name")+"/Separations="+eleColorModel.GetAttribute("Separations"));
                }
                Response.Output.WriteLine("ProcessColorModel/Default=" + ((XmlElement)nodeColorModelList).GetAttribute("Default"));
                //分辨率列表
                XmlNode nodeResolutionList = eleOutputDevice.SelectSingleNode("ResolutionList");
                XmlNodeList nodeListResolution = nodeResolutionList.SelectNodes("Resolution");
                for (int i = 0; i < nodeListResolution.Count; i++)
                {
                    XmlNode nodeResolutionTemp = nodeListResolution.Item(i);
                    XmlElement eleResolution = (XmlElement)nodeResolutionTemp;
                    // A resolution with a Begin attribute describes a range and is written with
                    // Begin, End and Step. Any other resolution is a single value, written from
                    // its Value attribute under the key Resolution/Name.
                    if (eleResolution.GetAttribute("Begin") != "")
                    {
                        Response.Output.WriteLine("Resolution/Begin=" + eleResolution.GetAttribute("Begin") + " End=" + eleResolution.GetAttribute("End") + " Step=" + eleResolution.GetAttribute("Step"));
                    }
                    else
                    {
                        Response.Output.WriteLine("Resolution/Name=" + eleResolution.GetAttribute("Value"));
                    }
                }
                Response.Output.WriteLine("Resolution/Default=" + ((XmlElement)nodeResolutionList).GetAttribute("Default"));
                //介质列表
                XmlNode nodeMediaList = eleOutputDevice.SelectSingleNode("MediaList");
                // Each media line carries its name and the Dimmension attribute, with the key
                // spelled as in the device file.
                XmlNodeList nodeListMedia = nodeMediaList.SelectNodes("Media");
                for (int i = 0; i < nodeListMedia.Count; i++)
                {
                    XmlNode nodeMediaTemp = nodeListMedia.Item(i);
                    XmlElement eleMedia = (XmlElement)nodeMediaTemp;
                    Response.Output.WriteLine("Media/Name=" + eleMedia.GetAttribute("Name") + "/Dimmension=" + eleMedia.GetAttribute("Dimmension"));
                }
                //网幕列表
                XmlNode nodeScreenList = eleOutputDevice.SelectSingleNode("ScreeningFamilyList");
                XmlNodeList nodeListScreen = nodeScreenList.SelectNodes("ScreeningFamily");
                for (int i = 0; i < nodeListScreen.Count; i++)
                {
                    XmlNode nodeScreenTemp = nodeListScreen.Item(i);
                    XmlElement eleScreen = (XmlElement)nodeScreenTemp;
                 
                    // The line is built in three writes: the name, then |DisplayName only when
                    // that attribute is present, then /Type. For example:
                    // ScreeningFamily/Name=A|B/Type=C.
                    Response.Output.Write("ScreeningFamily/Name=" + eleScreen.GetAttribute("Name"));
                    if (eleScreen.GetAttribute("DisplayName") != "")
                    {
                        Response.Output.Write("|" + eleScreen.GetAttribute("DisplayName"));
                    }
                    Response.Output.WriteLine("/Type=" + eleScreen.GetAttribute("Type"));
                }
                // Defaults for the screening families come from the list element, as for colors
                // and resolutions.
                Response.Output.WriteLine("ScreeningFamily/Default=" + ((XmlElement)nodeScreenList).GetAttribute("Default"));
            }
            catch(Exception x)
            {
                // The device part fails softly: the error message is appended and the
                // default-parameter part still runs.
                Response.Output.WriteLine("load failed");
                Response.Output.WriteLine(x.Message);
            }
            #endregion
                 
            #region 加载默认属性
            // Section marker: the ticket's stored settings follow this line.
            Response.Output.WriteLine("loading params");
            string strJtp = ElecrocSvc.Instance.ServerRoot;            
            // This time the ticket file itself is read from the jtp folder, again with any folders
            // in jtname dropped.
            string sJt = System.IO.Path.GetFileName(Request.Params.Get("jtname"));
            strJtp += @"\jtp\";
            strJtp += sJt;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(strJtp);
                //将xml解析DOM的节点对象
                XmlElement eleRoot = xmlDoc.DocumentElement;

                // Every node below is taken from ResourcePool. If one is missing, SelectSingleNode
                // gives null and the next attribute read throws, which ends this whole part.
                XmlNode nodeResourcePool = eleRoot.SelectSingleNode("ResourcePool");
                XmlNode nodeClrSpace = nodeResourcePool.SelectSingleNode("ColorSpaceConversionParams");
                XmlNode nodeRenderingParams = nodeResourcePool.SelectSingleNode("RenderingParams");
                XmlElement eleRenderingParams = (XmlElement)nodeRenderingParams;
                // Rendering scale factors, followed by the Resolution of the RenderingResolution
                // child.
                Response.Output.WriteLine("FZ_ScaleX=" + eleRenderingParams.GetAttribute("FZ_ScaleX"));
                Response.Output.WriteLine("FZ_ScaleY=" + eleRenderingParams.GetAttribute("FZ_ScaleY"));
                XmlNode nodeRenderingResolution = nodeRenderingParams.SelectSingleNode("RenderingResolution");
                Response.Output.WriteLine("Resolution=" + ((XmlElement)nodeRenderingResolution).GetAttribute("Resolution"));

                XmlNode nodeMedia = nodeResourcePool.SelectSingleNode("Media");
                // One line joins UserMediaType and Dimension. The key here is Dimension, while the
                // device part uses Dimmension.
                Response.Output.WriteLine("Media/UserMediaType=" + ((XmlElement)nodeMedia).GetAttribute("UserMediaType") + "/Dimension=" + ((XmlElement)nodeMedia).GetAttribute("Dimension"));

                XmlNode nodeColorantControl = nodeResourcePool.SelectSingleNode("ColorantControl");
                string sColorMode = ((XmlElement)nodeColorantControl).GetAttribute("ProcessColorModel");

                if (sColorMode != "")
                {
                    // Characters 6 to 9 are kept, so a value such as DeviceCMYK is written as CMYK
                    // and DeviceGray as Gray. A value shorter than ten characters throws. An empty
                    // attribute is not written and leaves sColorMode empty.
                    sColorMode = sColorMode.Substring(6, 4);
                    Response.Output.WriteLine("ProcessColorModel=" + sColorMode);

                }

                string sSeps = "";
                XmlNode nodeColorantOrder = nodeColorantControl.SelectSingleNode("ColorantOrder");
                XmlNodeList nodeListStyles = nodeColorantOrder.SelectNodes("SeparationSpec");
                // Unless the mode is Gray, each SeparationSpec adds one letter: Black becomes K
                // and any other name its first letter, joined with >. Cyan, Magenta, Yellow and
                // Black give C>M>Y>K. An empty mode also takes this path.
                if (!sColorMode.Equals("Gray",StringComparison.CurrentCultureIgnoreCase))
                {
                    for (int i = 0; i < nodeListStyles.Count; i++)
                    {
                        XmlNode nodeStyleTemp = nodeListStyles.Item(i);
                        string sSepTemp = "";
                        XmlElement eleStyle = (XmlElement)nodeStyleTemp;
                        String sSepName = eleStyle.GetAttribute("SeparationName");
                        if (sSepName.CompareTo("Black") == 0)
                            sSepTemp = "K";
                        else
                            sSepTemp = sSepName.Substring(0, 1);

                        if (sSeps == "")
                        {
                            sSeps = sSepTemp;
                        }
                        else
                            sSeps = sSeps + ">" + sSepTemp;

                    }

                }
                else
                {
                    // In Gray mode the order is just Gray when any separation is listed, and empty
                    // otherwise.
                    if (nodeListStyles.Count > 0)
                    {
                        sSeps = "Gray";
                    }
                }
                // The line is written even when the order is empty.
                Response.Output.WriteLine("ColorantOrder=" + sSeps);

                XmlNode nodeSeparationControl = nodeResourcePool.SelectSingleNode("SeparationControlParams");
                XmlElement eleSeparationControl = (XmlElement)nodeSeparationControl;
                // Separation control flags are copied exactly as stored in the ticket.
                Response.Output.WriteLine("FZ_OverprintParams=" + eleSeparationControl.GetAttribute("FZ_OverprintParams"));
                Response.Output.WriteLine("FZ_UserDefinedOverprintParams=" + eleSeparationControl.GetAttribute("FZ_UserDefinedOverprintParams"));
                Response.Output.WriteLine("FZ_EnableSpotColor=" + eleSeparationControl.GetAttribute("FZ_EnableSpotColor"));
                Response.Output.WriteLine("FZ_OutputBlankPlane=" + eleSeparationControl.GetAttribute("FZ_OutputBlankPlane"));
                Response.Output.WriteLine("FZ_StrokeAdjustment=" + eleSeparationControl.GetAttribute("FZ_StrokeAdjustment"));
                Response.Output.WriteLine("FZ_OverrideStroke=" + eleSeparationControl.GetAttribute("FZ_OverrideStroke"));
				
				// A value of exactly one character makes the two-character network-path check
				// below throw.
				string tiff =  eleSeparationControl.GetAttribute("FZ_Trapping");
				
				//陷印为网络路径时只取文件名
				if(tiff != "" && tiff.Substring(0,2)=="\\\\")
				{
					// For example, \\host\share\t.xml splits on backslashes and keeps the last
					// piece, t.xml. Other values are written unchanged.
					string[] pathIndexs = tiff.Split('\\');
					tiff = pathIndexs[pathIndexs.Length - 1];
				}				
                Response.Output.WriteLine("FZ_Trapping=" + tiff);

                // Each of the four curve sets must exist under TransferCurvePool, and only its
                // Name is written. DotGainCurveSet is written under the key DotgainCurveSet.
                XmlNode nodeCurveSet = nodeResourcePool.SelectSingleNode("TransferCurvePool");
                XmlNode nodeCurveSetTemp = nodeCurveSet.SelectSingleNode("TransferCurveSet");
                Response.Output.WriteLine("TransferCurveSet=" + ((XmlElement)nodeCurveSetTemp).GetAttribute("Name"));
                nodeCurveSetTemp = nodeCurveSet.SelectSingleNode("TuneCurveSet");
                Response.Output.WriteLine("TuneCurveSet=" + ((XmlElement)nodeCurveSetTemp).GetAttribute("Name"));
                nodeCurveSetTemp = nodeCurveSet.SelectSingleNode("IntendedCurveSet");
                Response.Output.WriteLine("IntendedCurveSet=" + ((XmlElement)nodeCurveSetTemp).GetAttribute("Name"));
                nodeCurveSetTemp = nodeCurveSet.SelectSingleNode("DotGainCurveSet");
                Response.Output.WriteLine("DotgainCurveSet=" + ((XmlElement)nodeCurveSetTemp).GetAttribute("Name"));

                XmlNode nodeScreeningParams = nodeResourcePool.SelectSingleNode("ScreeningParams");
                XmlElement eleScreeningParams = (XmlElement)nodeScreeningParams;
                // Job-level screening overrides come first, then one line per ScreenSelector with
                // its separation and screen settings.
                Response.Output.WriteLine("FZ_overrideJobAngle=" + eleScreeningParams.GetAttribute("FZ_overrideJobAngle"));
                Response.Output.WriteLine("FZ_overrideJobDotType=" + eleScreeningParams.GetAttribute("FZ_overrideJobDotType"));
                Response.Output.WriteLine("FZ_overrideJobFreq=" + eleScreeningParams.GetAttribute("FZ_overrideJobFreq"));
                Response.Output.WriteLine("FZ_usePrecisionScreen=" + eleScreeningParams.GetAttribute("FZ_usePrecisionScreen"));
                XmlNodeList nodeListScreens = nodeScreeningParams.SelectNodes("ScreenSelector");

                string sScreeningFamily = "";
                string sGrayscaleLevel = "";
                string sAngle = "";
                string sFrequency = "";
                string sPointSize = "";
                for (int i = 0; i < nodeListScreens.Count; i++)
                {
                    XmlNode nodeScreen =  nodeListScreens.Item(i);
                    XmlElement eleScreen = (XmlElement)nodeScreen;
                    // sPointSize is overwritten on each pass, so after the loop it holds the last
                    // selector's value.
                    sPointSize = eleScreen.GetAttribute("FZ_FrequencyPointSize");
                    Response.Output.WriteLine("ScreenSelector=" + eleScreen.GetAttribute("Separation") + "/ScreeningFamily=" + eleScreen.GetAttribute("ScreeningFamily")
                        + "/FZ_GrayscaleLevel=" + eleScreen.GetAttribute("FZ_GrayscaleLevel") + "/Angle=" + eleScreen.GetAttribute("Angle") + "/Frequency=" + eleScreen.GetAttribute("Frequency") + "/FZ_FrequencyPointSize=" + sPointSize);
                    string sName = eleScreen.GetAttribute("Separation");
                    // The settings of the Black selector are remembered: family, gray level, angle
                    // and frequency. If no selector is named Black, they stay empty.
                    if (sName == "Black")
                    {
                        sScreeningFamily = eleScreen.GetAttribute("ScreeningFamily");
                        sGrayscaleLevel = eleScreen.GetAttribute("FZ_GrayscaleLevel");
                        sAngle = eleScreen.GetAttribute("Angle");
                        sFrequency = eleScreen.GetAttribute("Frequency");
                    }
                    if (sAllSeps != "")
                    {
                        //如果减掉的网幕名称不在前面的话
                        if (sAllSeps.IndexOf("," + sName + ",", 0) != 0)
                        {
                            sAllSeps.Replace("," + sName + ",", ",");
                        }
                    }
                }

                string[] SArray = sAllSeps.Split(',');

                if (SArray.Length > 0)
                {

                    for (int i = 0; i < SArray.Length; i++)
                    {

                        if (SArray[i] != "")
                            Response.Output.WriteLine("ScreenSelector=" + SArray[i] + " /ScreeningFamily=" + sScreeningFamily + " /FZ_GrayscaleLevel=" + sGrayscaleLevel + " /Angle=" + sAngle + " /Frequency=" + sFrequency + " /FZ_FrequencyPointSize=" + sPointSize);



                    }

                }

                // Imagesetter placement and output flags as stored in the ticket. MirrorAround,
                // Polarity, CutMedia and Punch were also written in the device part, so when both
                // parts succeed these keys appear twice, once per part.
                XmlNode nodeImageSetterParams = nodeResourcePool.SelectSingleNode("ImageSetterParams");
                XmlElement eleImageSetterParams = (XmlElement)nodeImageSetterParams;
                Response.Output.WriteLine("CenterAcross=" + eleImageSetterParams.GetAttribute("CenterAcross"));
                Response.Output.WriteLine("MirrorAround=" + eleImageSetterParams.GetAttribute("MirrorAround"));
                Response.Output.WriteLine("Polarity=" + eleImageSetterParams.GetAttribute("Polarity"));
                Response.Output.WriteLine("CutMedia=" + eleImageSetterParams.GetAttribute("CutMedia"));
                Response.Output.WriteLine("Punch=" + eleImageSetterParams.GetAttribute("Punch"));
                Response.Output.WriteLine("Rotate=" + eleImageSetterParams.GetAttribute("Rotate"));

                XmlNode nodeInkZoneParams = nodeResourcePool.SelectSingleNode("InkZoneCalculationParams");
                // The Zones attribute is written under the key InkZones.
                Response.Output.WriteLine("InkZones=" + ((XmlElement)nodeInkZoneParams).GetAttribute("Zones"));
                Response.Output.WriteLine("FZ_Version=" + ((XmlElement)nodeInkZoneParams).GetAttribute("FZ_Version"));

                XmlNode nodeFZMarkParams = nodeResourcePool.SelectSingleNode("FZ_MarkParams");
                XmlElement eleFZMarks = (XmlElement)nodeFZMarkParams;
                // Information-mark settings come first, then one Mark line per FZ_Mark element.
                Response.Output.WriteLine("EnableInfo=" + eleFZMarks.GetAttribute("EnableInfo"));
                Response.Output.WriteLine("InfoFont=" + eleFZMarks.GetAttribute("InfoFont"));
                Response.Output.WriteLine("InfoType=" + eleFZMarks.GetAttribute("InfoType"));
                Response.Output.WriteLine("Comment=" + eleFZMarks.GetAttribute("Comment"));
                Response.Output.WriteLine("InfoPos=" + eleFZMarks.GetAttribute("InfoPos"));

                XmlNodeList nodeListFZMarks = nodeFZMarkParams.SelectNodes("FZ_Mark");
                for (int i = 0; i < nodeListFZMarks.Count; i++)
                {
                    XmlNode nodeMarkStyle = nodeListFZMarks.Item(i);
                    XmlElement eleMarkStyle = (XmlElement)nodeMarkStyle;
                    // Six attributes joined by commas in a fixed order: type, size, position,
                    // bleed, line width and line offset, as in Mark=t,s,p,b,w,o.
                    string sMark = eleMarkStyle.GetAttribute("MarkType") + "," + eleMarkStyle.GetAttribute("MarkSize") + ",";
                    sMark = sMark + eleMarkStyle.GetAttribute("MarkPos") + "," + eleMarkStyle.GetAttribute("MarkBleed") + ",";
                    sMark = sMark + eleMarkStyle.GetAttribute("MarkLineWidth") + "," + eleMarkStyle.GetAttribute("MarkLineOffset");
                    Response.Output.WriteLine("Mark=" + sMark);

                }
            }
            catch(Exception ex)
            {
                // Unlike the first part, a failure here wipes the whole reply, device lines
                // included. It then sends -1, loading fail and the exception text.
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine("loading fail");
                Response.Output.WriteLine(ex);
            }
            #endregion
        }

    }
}
