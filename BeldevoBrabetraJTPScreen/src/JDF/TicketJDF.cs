/*
 * Turns a JDF job ticket, loaded as an XmlDocument, into the Hashtable parameter sets a RIP
 * consumes: device page settings, rendering and overprint options, calibration curves, screening,
 * trapping, colour management and spot colour output. Each builder finds its source element with a
 * descendant XPath query such as .//SeparationControlParams. It reads attributes through PropBool,
 * PropInt or JDFExtension and stores the results under RipDictKey values or string keys.
 * Calibration follows named curve set elements out to .crv XML files and merges their
 * per-separation curves with DoCalibration before sampling them at 24 fixed percentages. Screening
 * resolves dot type names through a ScreenType.xml read from a server named in the registry, then
 * branches on the returned category; FillScreen picks whole, per-separation or partial screening.
 * The class keeps no fields, so the only state shared between calls is the document and the
 * dictionaries the caller passes in.
 */
namespace Beldevo.Brabetra.JTP.Screen.JDF
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using System.Collections;
    using System.Xml;
    using System.IO;
    using Beldevo.Workflow.Process.RIP.Ticket;

    using Beldevo.RIP;


    public static partial class TicketJDF
    {
        /// <summary>
        /// Builds the device page table from several parameter elements. It sets page size,
        /// resolution, bits per pixel, colour mode, spot handling and separation order.
        /// RenderingParams, ColorantControl and SeparationControlParams must exist, because their
        /// elements are dereferenced directly.
        /// </summary>
        public static IDictionary DeviceDict(XmlDocument doc)
        {
            Hashtable db = new Hashtable();
            XmlElement docroot = doc.DocumentElement;
            XmlElement pelem;

            pelem = (XmlElement)docroot.SelectSingleNode(".//Media");
            // Dimension is read in points and converted to millimetres through inches (72 points,
            // 25.4 mm each), so a width of 595.276 becomes about 210.
            db[RipDictKey.DevicePageSize] = JDFExtension.JDFFloatArray(pelem, "Dimension").Select(s => s / 72 * 25.4f).ToArray();

            pelem = (XmlElement)docroot.SelectSingleNode(".//RenderingResolution");

            // This array is changed in place by the ink zone switch below and then stored. The
            // stored resolution therefore already carries any raised minimum.
            float[] resol = JDFExtension.JDFFloatArray(pelem, "Resolution");

            XmlElement ellis = (XmlElement)doc.DocumentElement.SelectSingleNode(".//InkZoneCalculationParams");
            if (ellis != null)
            {
                // int.Parse throws when InkZoneCalculationParams exists but its Zones attribute is
                // missing or not an integer; only the element's absence skips this block.
                int numZone = int.Parse(ellis.GetAttribute("Zones"));
                // A zone count of zero counts as 50 when IccParams has UseInkSave equal to "true"
                // in any letter case. GetInkParam applies the same substitution.
                if (numZone == 0)
                {
                    // 省墨：
                    XmlElement e2 = (XmlElement)doc.DocumentElement.SelectSingleNode(".//IccParams");
                    if (e2 != null)
                    {
                        string useIns = e2.GetAttribute("UseInkSave");
                        if (string.Compare(useIns, "true", true) == 0)
                        {
                            numZone = 50;
                        }
                    }
                }

                // For 25, 50 or 100 zones, both axes are raised to a floor of 13, 25 or 50 when
                // the X resolution is below it. For example, 50 zones with resolution [12, 12]
                // gives [25, 25]. Only resol[0] is tested, so [30, 10] stays as it is, and any
                // other zone count leaves the resolution untouched.
                switch (numZone)
                {
                    case 25:
                        if (resol[0] < 13)
                        {
                            resol[0] = resol[1] = 13;
                        }
                        break;
                    case 50:
                        if (resol[0] < 25)
                        {
                            resol[0] = resol[1] = 25;
                        }
                        break;
                    case 100:
                        if(resol[0] < 50)
                        {
                            resol[0] = resol[1] = 50;
                        }
                        break;
                }

            }

            // Stored after the zone adjustment so the RIP receives the raised values rather than
            // the raw Resolution attribute.
            db[RipDictKey.DevicePageResolution] = resol;

            pelem = (XmlElement)docroot.SelectSingleNode(".//RenderingParams");

            // PropInt dereferences the element, so a ticket without RenderingParams fails here
            // with a null reference.
            db[RipDictKey.DeviceBitsPerPixel] = pelem.PropInt("ColorantDepth");

            pelem = (XmlElement)docroot.SelectSingleNode(".//ColorantControl");
            // Substring(6) drops the first six characters of ProcessColorModel, so "DeviceCMYK"
            // yields "CMYK" and "DeviceN" yields "N". "DeviceGray" yields "Gray", which falls to
            // the Auto default. A value shorter than six characters throws
            // ArgumentOutOfRangeException. CMY and RGBK share the CMYK mode.
            switch (pelem.GetAttribute("ProcessColorModel").Substring(6))
            {
                case "CMYK":
                case "CMY":
                case "RGBK":
                    db[RipDictKey.DevicePageColor] = RipColorMode.RIP_TIFF_CMYK;
                    break;
                case "RGB":
                    db[RipDictKey.DevicePageColor] = RipColorMode.RIP_TIFF_RGB;
                    break;
                case "N":
                    db[RipDictKey.DevicePageColor] = RipColorMode.RIP_TIFF_GRAY;
                    break;
                default:
                    db[RipDictKey.DevicePageColor] = RipColorMode.RIP_TIFF_Auto;
                    break;
            }

            pelem = (XmlElement)docroot.SelectSingleNode(".//SeparationControlParams");
            // FZ_EnableSpotColor picks the (OtherSpotsInJob) value: 1 when enabled, 2 otherwise.
            // SpotRule later writes its own table under the same DevicePageColorsConvert key,
            // replacing this one when both run on the same dictionary.
            bool bSpot = JDFExtension.JDFBool(pelem, "FZ_EnableSpotColor");
            db[RipDictKey.DevicePageHandleOtherSpot] = (int)2;
            db[RipDictKey.DevicePageColorsConvert] = new Hashtable() { { "(OtherSpotsInJob)", (bSpot ? (int)1 : (int)2) } };

            // Each SeparationName must spell a RipDictKey member name exactly, since Enum.Parse
            // without the ignoreCase flag is case-sensitive and throws ArgumentException
            // otherwise. The array keeps document order and holds boxed enum values.
            db[RipDictKey.DevicePageColorSequence] = docroot.SelectNodes(".//ColorantOrder/SeparationSpec")
                                                    .Cast<XmlElement>()
                                                    .Select(e =>
                                                    {
                                                        String ocolor = e.GetAttribute("SeparationName");
                                                        return Enum.Parse(typeof(RipDictKey), ocolor);
                                                    }).ToArray();

            return db;
        }


        /// <summary>
        /// 取重叠打印属性值(JDF扩展)。
        /// </summary>
        /// <param name="e"></param>
        /// <returns>0 - 禁用；1 - 关闭黑； 2 - 全部开启</returns>
        private static int Overprint(XmlElement e)
        {
            // Maps FZ_OverprintParams case-insensitively: "Enable" gives 2 and "DisableBlack"
            // gives 1. Anything else, including a missing attribute (empty string), gives 0.
            string strcate = e.GetAttribute("FZ_OverprintParams");

            int nOverprint;
            if (String.Compare(strcate, "Enable", true) == 0)
            {
                nOverprint = 2;
            }
            else if (0 == String.Compare(strcate, "DisableBlack", true))
            {
                nOverprint = 1;
            }
            else
            {
                nOverprint = 0;
            }
            return nOverprint;
        }

        /// <summary>
        /// 打印时黑是否作黑。
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private static bool PureOverprint(XmlElement e)
        {
            // Only "Enable" in any letter case returns true; a missing attribute gives false.
            string strcate = e.GetAttribute("FZ_OverprintPureBlack");
            return String.Compare(strcate, "Enable", true) == 0;
        }

        /// <summary>
        /// RIP参数及调色盘参数。
        /// </summary>
        /// <param name="doc"></param>
        public static IDictionary GetRipDict(XmlDocument doc)
        {
            // Collects rendering options: overprint, image and shading quality, scaling, stroke
            // adjust, pattern flattening, page assembly mode and device calibration.
            // SeparationControlParams and RenderingParams must exist because both are dereferenced
            // without checks.
            Hashtable db = new Hashtable();

            XmlElement docroot = doc.DocumentElement;

            db["EnableSubstituteAbsentFont"] = false;

            // 为了优化速度
            // 这三个参数是不用重载JOB的。
            XmlElement pelem = (XmlElement)docroot.SelectSingleNode(".//SeparationControlParams");

            // Computed once and used by both branches below, so the attribute is read only once
            // whatever the user-defined flag says.
            int docst = Overprint(pelem);

            // With user-defined overprint, OverPrintType carries the full 0 to 2 value. Otherwise
            // only 0 and 1 map to OverPrintBlack, and a value of 2 writes no OverPrintBlack key at
            // all.
            if (pelem.PropBool("FZ_UserDefinedOverprintParams"))
            {
                db["OverrideJobDefinedOverPrint"] = true;
                // OverPrintType使用新增加的属性FZ_OverprintParams，该属性的值为Enable/DisableBlack/Disable，默认值为Enable。
                db["OverPrintType"] = docst;
            }
            else
            {
                db["OverrideJobDefinedOverPrint"] = false;
                switch (docst)
                {
                    case 0: db["OverPrintBlack"] = false; break;
                    case 1: db["OverPrintBlack"] = true; break;
                }
            }
            db["OnlyPureBlack"] = PureOverprint(pelem);

            db["EnableIdiom"] = false;

            // Image quality compares case-insensitively: "Fine" gives 1, "Best" gives 2, and
            // anything else gives 0. Shading quality below uses exact, case-sensitive "Low" and
            // "High" around a default of 1.
            string imgqua = pelem.GetAttribute("FZ_ImageQuality");
            int iqua = 0;
            if (String.Compare(imgqua, "Fine", true) == 0)
            {
                iqua = 1;
            }
            if (String.Compare(imgqua, "Best", true) == 0)
            {
                iqua = 2;
            }
            db["ImageQuality"] = iqua;

            string shdqua = pelem.GetAttribute("FZ_ShadingQuality");
            int sqQuality = 1;//default
            if (shdqua == "Low")
            {
                sqQuality = 0;
            }
            if (shdqua == "High")
            {
                sqQuality = 2;
            }
            db["ShadingQuality"] = sqQuality;

            db["Rotation"] = 0;

            pelem = (XmlElement)docroot.SelectSingleNode(".//RenderingParams");
            // FZ_ScaleX and FZ_ScaleY are percentages, and dividing by 100 gives factors. For
            // example, 150 and 100 give [1.5, 1.0].
            db[RipDictKey.image_scale] = new float[]
            {
                JDFExtension.JDFFloat(pelem, "FZ_ScaleX") / 100,
                JDFExtension.JDFFloat(pelem, "FZ_ScaleY") / 100,
            };

            // pelem now points at RenderingParams, so SeparationControlParams is looked up again
            // before reading its stroke and pattern flags.
            pelem = (XmlElement)docroot.SelectSingleNode(".//SeparationControlParams");
            db["StrokeAdjust"] = pelem.PropBool("FZ_StrokeAdjustment");
            db["OverrideJobStrokeAdjust"] = pelem.PropBool("FZ_OverrideStroke");
            db["PatternFlattened"] = pelem.PropBool("FZ_PatternFlattened");

            // Mode 1 is chosen when a trapping file is named and 2 when it is not. FillRipTrapDict
            // keys on the same FZ_Trapping attribute, so the two stay in step.
            if (String.IsNullOrEmpty(pelem.GetAttribute("FZ_Trapping")))
            {
                db["PageAssemblyMode"] = 2;
            }
            else
            {
                db["PageAssemblyMode"] = 1;
            }

            // 在Elecroc5.3版本之前，PatternFlattened参数不用在下面这个IccParams里面判断了，因为这个参数可能是“SeparationControlParams”元素的属性
            // 只好用Elecroc5.4来修实了。。。要注意版本的兼容性
            pelem = (XmlElement)docroot.SelectSingleNode(".//IccParams");
            // IccParams is optional here. Without it, EnableDeviceColorCalibration is not written
            // at all.
            if (pelem != null)
            {
                #region 为了处理省墨一些兼容性的问题
                // Ink saving forces device calibration on; otherwise UseDefaultMethod alone
                // decides.
                if (pelem.PropBool("UseInkSave"))
                {
                    db["EnableDeviceColorCalibration"] = true;
                }
                else
                {
                    db["EnableDeviceColorCalibration"] = pelem.PropBool("UseDefaultMethod");
                }
                #endregion
            }
            return db;
        }

        /// <summary>
        /// Builds one calibration entry per separation from the curve set elements named in
        /// curveName. The position of a name in that array is passed to setCurve as its slot, so
        /// the order of names matters. A first pass collects distinct separation names and creates
        /// a DoCalibration for each; a second pass loads each set's curves into its slot. Returns
        /// null when no set yields any curve.
        /// </summary>
        public static IDictionary GetCalib(XmlDocument doc, string[] curveName)
        {
            int n;
            Hashtable calibDict = new Hashtable();
            XmlElement docroot = doc.DocumentElement;
            string[] tagsInARow = curveName;

            // 这个矩阵和C＃现有的是不一样的
            float[] fixBound = new float[] {
                                 0, 1,  3,  5, 10, 15, 20, 25, 30, 35,
                                 40, 45, 50, 55, 60, 65, 70, 75, 80, 85,
                                 90, 95, 98, 100 };
            // Overwritten for each TransferCurve in the second pass and handed to setCurve each
            // time.
            float[] nMappingTable = new float[24];
            List<string> colorsConv = new List<string>();

            List<DoCalibration> calibration = new List<DoCalibration>();

            int ri;
            bool direct;
            XmlNodeList transNodes;
            string colorName;
            int colorindex;

            // 为构建mult-process做的第一步是把所有参与校准的颜色名称收集起来：
            for (ri = 0; ri < tagsInARow.Length; ri++)
            {
                // Only the separation names matter in this pass, so the direct flag is ignored.
                // GetTransfer loads the .crv file again in the second pass.
                transNodes = GetTransfer(docroot, tagsInARow[ri], out direct);

                foreach (XmlElement tcs in transNodes)
                {
                    colorName = tcs.GetAttribute("Separation");
                    // colorsConv and calibration grow together, so index i in one always refers to
                    // the same separation as index i in the other.
                    colorindex = colorsConv.IndexOf(colorName);
                    if (colorindex < 0)
                    {
                        colorsConv.Add(colorName);
                        calibration.Add(new DoCalibration());
                    }
                }
            }

            for (ri = 0; ri < tagsInARow.Length; ri++)
            {
                // Records which separations this set supplied, so the ones it lacks can receive
                // the default curve afterwards.
                List<int> recordColorIndex = new List<int>(4);
                // float[] also are default param.
                float[] defaultCurve = new float[24];

                transNodes = GetTransfer(docroot, tagsInARow[ri], out direct);

                foreach (XmlElement tcs in transNodes)
                {
                    //2015.4.20 页面转换不能依赖传值顺序。
                    colorName = tcs.GetAttribute("Separation");
                    colorindex = colorsConv.IndexOf(colorName);
                    recordColorIndex.Add(colorindex);
                    string curve = tcs.GetAttribute("Curve");
                    // Curve is split on single spaces and must yield at least 24 tokens, or the
                    // loop below throws IndexOutOfRangeException.
                    string[] ssCurveData = curve.Split(new char[] { ' ' });

                    string ctrlpt = null;
                    ctrlpt =tcs.GetAttribute("UICtrlPoints");

                    // TuneCurveSet holds 256-point data in Curve256, which replaces the Curve
                    // tokens after reduction to 24 points.
                    if (tagsInARow[ri].Equals("TuneCurveSet"))
                    {
                        curve = tcs.GetAttribute("Curve256");
                        ssCurveData = curve.Split(new char[] { ' ' });
                        ssCurveData = ConvertTuneCurve256To24(ssCurveData);
                    }

                    for (n = 0; n < 24; n++)
                    {
                        // TryParse writes 0 for a token it cannot parse, so a malformed value
                        // becomes a zero point instead of an error.
                        float.TryParse(ssCurveData[n], NumberStyles.Any, CultureInfo.InvariantCulture, out nMappingTable[n]);

                        if (colorName == "Default Separation")
                        {
                            defaultCurve[n] = nMappingTable[n];
                        }
                    }
                    // setCurve
                    calibration[colorindex].setCurve(ri, 24, fixBound, nMappingTable, direct);
                    // Control points come from UICtrlPoints and may be empty. They later decide
                    // whether the RIP gets the sampled curve or the control point list.
                    calibration[colorindex].SetCtrlPoints(ctrlpt);
                }

                // 如果有任何一个颜色没有设置，就用默认的曲线(DefaultSeparation)
                if (recordColorIndex.Count > 0)
                {
                    // Separations known from any set but absent from this one get defaultCurve in
                    // this slot. For example, with colorsConv [Cyan, Spot1, Default Separation], a
                    // set holding only Cyan fills indices 1 and 2 with the default. A set with no
                    // curves at all leaves every separation's slot unset.
                    int[] lostIndex = Enumerable.Range(0, colorsConv.Count).Except(recordColorIndex).ToArray();

                    foreach (int ff in lostIndex)
                    {
                        calibration[ff].setCurve(ri, 24, fixBound, defaultCurve, direct);
                    }
                }
            }

            // Null tells TransferCommercial not to attach a DeviceTransfer entry.
            if (colorsConv.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < colorsConv.Count; i++)
            {

                string colorKey;
                // Keys are wrapped in parentheses, and "Default Separation" loses its space to
                // become "(DefaultSeparation)".
                if (colorsConv[i] == "Default Separation")
                {
                    colorKey = "(DefaultSeparation)";
                }
                else
                {
                    colorKey = string.Format("({0})", colorsConv[i]);
                }
                // Recalc runs before RipTicket, which fills calibInRIP with values sampled at
                // fixBound.
                calibration[i].Recalc();
                List<float> calibInRIP = new List<float>();
                calibration[i].RipTicket(fixBound, ref calibInRIP);

                // The last point is forced to 100; this indexing requires RipTicket to have
                // produced at least one value.
                calibInRIP[calibInRIP.Count - 1] = 100;

                if (string.IsNullOrEmpty(calibration[i].GetCtrlPoints()))
                {
                    calibDict[colorKey] = calibInRIP.ToArray();
                }
                else
                {
                    //理论上JDF保持的控制点和R3重算的控制点应该相等
                    //指定控制点传给RIP
                    //RIP中需要将控制点还原到24点之后再重算
                    string strCtrlpts = calibration[i].GetCtrlPoints();
                    string[] arrCtrlpts = strCtrlpts.Split(new char[] { ',', ' ' });
                    List<float> calibCtrlpts = new List<float>();

                    // The list starts with -1 at index 0, followed by the parsed control points.
                    calibCtrlpts.Insert(0, -1);
                    // Up to 24 tokens are all parsed, giving a list one longer than the token
                    // count. With more than 24, only the first 22 are parsed and two 100s are
                    // appended. For example, 30 tokens give [-1, p1..p22, 100, 100], 25 entries
                    // long.
                    int ctrlNum = arrCtrlpts.Length > 24 ? 22 : arrCtrlpts.Length;
                    for (int k = 1; k <= ctrlNum; k++)
                    {
                        float ftCtrl;
                        float.TryParse(arrCtrlpts[k - 1], NumberStyles.Any, CultureInfo.InvariantCulture, out ftCtrl);
                        calibCtrlpts.Insert(k, ftCtrl);
                    }
                    if (arrCtrlpts.Length > 24)
                    {
                        calibCtrlpts.Insert(23, 100);
                        calibCtrlpts.Insert(24, 100);
                    }
                    calibDict[colorKey] = calibCtrlpts.ToArray();
                }

            }

            return calibDict;
        }

        /// <summary>
        /// Convert CurveData256 to CurveData24
        /// </summary>
        /// <param name="strCuveData">256 point data</param>
        /// <returns>24 point data</returns>
        private static string[] ConvertTuneCurve256To24(string[] strCuveData)
        {
            // Reduces 256 curve values on a 0 to 255 scale to 24 values on a 0 to 100 scale, taken
            // at the fixBound percentages. The input must hold at least 256 tokens.
            string[] strRet = new string[24];

            float[] fCuveData = new float[256];
            int n = 0;
            for (n = 0; n < 256; n++)
            {
                float.TryParse(strCuveData[n], NumberStyles.Any, CultureInfo.InvariantCulture, out fCuveData[n]);
            }

            int[] fixBound = new int[] {0,  1,  3,  5, 10, 15, 20, 25, 30, 35,
                                        40, 45, 50, 55, 60, 65, 70, 75, 80, 85,
                                        90, 95, 98, 100 };
            for (n = 0; n < 24; n++)
            {
                // Each percentage becomes an index into the 256 entries. Adding 0.1 before
                // Convert.ToInt32's rounding pushes halves upward. For example, 50 gives 127.5 +
                // 0.1 = 127.6, which becomes 128; 1 gives 2.65, which becomes 3; 100 gives 255.
                int index = Convert.ToInt32(fixBound[n] * 255f / 100f + 0.1f);

                // Scales back to percent and formats invariantly so GetCalib can reparse it. For
                // example, a value of 128 becomes about 50.196.
                strRet[n] = Convert.ToString(fCuveData[index] / 255.0 * 100.0, CultureInfo.InvariantCulture);
            }

            return strRet;
        }

        /// <summary>
        /// 普通印刷页转换设置。
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="devDict"></param>
        public static IDictionary TransferCommercial(XmlDocument doc, IDictionary devDict)
        {
            // Fixed order of the four commercial curve sets; positions 0 to 3 become the
            // calibration slots in GetCalib.
            string[] sTransfer = new string[] { "IntendedCurveSet", "TuneCurveSet", "TransferCurveSet", "DotGainCurveSet" };

            IDictionary db = GetCalib(doc, sTransfer);

            if (db != null)
            {
                // Attached to the device dictionary only when GetCalib found at least one curve.
                // The same table, or null, is also returned.
                devDict[RipDictKey.DeviceTransfer] = db;
            }
            return db;
        }

        /// <summary>
        /// 获得转换参数。
        /// </summary>
        /// <param name="root"></param>
        /// <param name="Name"></param>
        /// <param name="direct"></param>
        /// <returns></returns>
        static XmlNodeList GetTransfer(XmlElement root, string Name, out bool direct)
        {
            // Finds the curve set element by name, which must exist, since GetAttribute is called
            // on it unchecked. An empty Path, or a Name holding characters invalid in file names,
            // returns the ChildNodes of an empty XmlDocument, an empty list, with direct false.
            // XmlResolver is null, so loading does not fetch external resources.
            XmlElement elem = (XmlElement)root.SelectSingleNode(string.Format(".//{0}", Name));
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            string path = elem.GetAttribute("Path");
            string name = elem.GetAttribute("Name");

            // 如果JDF对应的crv为空(path 没指定)
            if (path.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                direct = false;
                return xmlDoc.ChildNodes;
            }

            // Builds the file as Path joined with Name plus ".crv". For example, "curves" and
            // "Plate1" give "curves\Plate1.crv". Load throws if the file is missing or not XML.
            path = Path.Combine(path, elem.GetAttribute("Name")) + ".crv";

            xmlDoc.Load(path);
            string strDirect = xmlDoc.DocumentElement.GetAttribute("DirectInput");

            // Only the exact text "false" clears direct; a missing DirectInput attribute or any
            // other value gives true.
            if (strDirect == "false")
            {
                direct = false;
            }
            else
            {
                direct = true;
            }


            // Curves are the TransferCurve children of a TransferCurveSet directly under the .crv
            // root.
            XmlNodeList transNodes = xmlDoc.DocumentElement.SelectNodes("TransferCurveSet/TransferCurve");

            return transNodes;
        }

        /// <summary>
        /// Builds one screening table for the whole job, taken from the first ScreenSelector. It
        /// throws when there is none, because info[0] is read. The dot type's category decides
        /// which helper fills gray level, ruling and angles. Spot colour screens are appended
        /// afterwards.
        /// </summary>
        public static IDictionary GetScreenDict(XmlDocument doc)
        {
            Hashtable db = new Hashtable();

            XmlElement docroot = doc.DocumentElement;
            // 下面这些参数每作业重载
            XmlElement pelem = (XmlElement)docroot.SelectSingleNode(".//ScreeningParams");
            db["OverrideJobSpotFunction"] = pelem.PropBool("FZ_overrideJobDotType");
            db["OverrideJobFrequency"] = pelem.PropBool("FZ_overrideJobFreq");
            db["OverrideJobAngle"] = pelem.PropBool("FZ_overrideJobAngle");
            db["OverrideJobXScreen"] = pelem.PropBool("FZ_OverrideJobXScreen"); ;
            db["UsePrecisionScreen"] = true;

            // Microdot settings come from ScreeningParams, with FZ_MicroDotSize defaulting to 0
            // when absent.
            db["MicroDotSize"] = JDFExtension.JDFInt(pelem, "FZ_MicroDotSize", 0);
            db["MicroDotDensity"] = JDFExtension.JDFFloat(pelem, "FZ_MicroDotDensity");
            db["MicroDotEndLevel"] = JDFExtension.JDFFloat(pelem, "FZ_MicroDotEndLevel");
            db["ShadingMod"] = JDFExtension.JDFBool(pelem, "FZ_ShadingMod");

            List<ScreenInfo> info = CMYKScreenInfo(doc, "ScreenSelector");
            int category = 0;
            // MapScreen also sets category through ref; an unmatched name returns 0 and leaves the
            // last scanned DotType's category.
            int type = MapScreen(info[0].Type, ref category);

            if (type == (int)SpotFunction.SPOT_FANCY)
            {
                //Fancy1 rewrite to SD45
                type = (int)SpotFunction.SPOT_SD45;
            }

            db[RipDictKey.DeviceScreenType] = type;

            // Category values come from the Type attribute of the matching DotType in
            // ScreenType.xml.
            switch (category)
            {
                case (int)SCategory.Q_DOT:
                    QuickPressDict(doc, db, info[0]);
                    break;
                case (int)SCategory.Fm:
                    FMDict(doc, db, info[0]);
                    break;
                case (int)SCategory.Fm2:
                    // Fm2 stores per-colour angles from every selector before FAM2Dict adds gray,
                    // ruling and the two dot size indices.
                    db[RipDictKey.DeviceScreenAngle] = AngleCMYK(info);
                    FAM2Dict(doc, db, info[0]);
                    break;
                case (int)SCategory.FZ_Lucky8:
                    LuckyCloudDict(doc, db, info, 0);
                    break;
                case (int)SCategory.STANDARD:
                default:
                    DefaultDict(doc, db, info);
                    break;
            }

            // Runs last so spot handlers can overwrite shared FM, FAM2 or Lucky8 keys in db.
            SpotScreenList(doc, db);
                
            return db;
        }

        /// <summary>
        /// 网点类型映射。
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        private static int MapScreen(this string strName, ref int category)
        {
            // Reads ScreenType.xml from the share of the server named in the registry value
            // Server, on every call. Each selector therefore causes a network read, and a missing
            // key throws. DotType elements are scanned in order; SupportName and SupportID are
            // parallel comma lists, and the first case-insensitive name match returns the ID at
            // the same position.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
			using (Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Elecroc", false)){
                string strRipSvr = (string)reg.GetValue("Server");
                string strFile = string.Format(@"\\{0}\Elecroc\Sysdata\screen\dlctp\ScreenType.xml",strRipSvr);
                doc.Load(strFile);                
            }
            

            XmlNodeList nodeList = doc.DocumentElement.SelectNodes(".//DotType");
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlElement elem = (XmlElement)nodeList[i];
                string strSupportNames = elem.GetAttribute("SupportName");
                string strSupportIDs = elem.GetAttribute("SupportID");
                // category is overwritten for every DotType scanned, so after a match it holds
                // that element's Type. Without a match it holds the last element's Type.
                category = int.Parse(elem.GetAttribute("Type"));

                // Splitting does not trim, so "Round, Euclid" stores " Euclid" and never matches
                // "Euclid". A SupportID list shorter than its SupportName list throws on a match
                // past its end.
                string[] ssNames = strSupportNames.Split(new char[] { ',' });
                string[] ssIDs = strSupportIDs.Split(new char[] { ',' });

                for (int j = 0; j < ssNames.Length; j++)
                {
                    if (string.Compare(ssNames[j], strName, true) == 0)
                    {
                        return int.Parse(ssIDs[j]);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Screening per separation: every ScreenSelector is resolved to its own type and category,
        /// and the types are stored as an array. WholeDict lays down defaults first, and then each
        /// separation's handler writes into the same table. Scalar keys such as DeviceScreenGray
        /// keep the value written by the last separation that sets them. No Fancy to SD45
        /// substitution happens on this path.
        /// </summary>
        public static IDictionary GetSeperationScreenDict(XmlDocument doc)
        {
            Hashtable db = new Hashtable();

            XmlElement docroot = doc.DocumentElement;
            // 下面这些参数每作业重载
            XmlElement pelem = (XmlElement)docroot.SelectSingleNode(".//ScreeningParams");
            db["OverrideJobSpotFunction"] = pelem.PropBool("FZ_overrideJobDotType");
            db["OverrideJobFrequency"] = pelem.PropBool("FZ_overrideJobFreq");
            db["OverrideJobAngle"] = pelem.PropBool("FZ_overrideJobAngle");
            db["OverrideJobXScreen"] = pelem.PropBool("FZ_OverrideJobXScreen"); ;
            db["UsePrecisionScreen"] = true;

            db["MicroDotSize"] = JDFExtension.JDFInt(pelem, "FZ_MicroDotSize", 0);
            db["MicroDotDensity"] = JDFExtension.JDFFloat(pelem, "FZ_MicroDotDensity");
            db["MicroDotEndLevel"] = JDFExtension.JDFFloat(pelem, "FZ_MicroDotEndLevel");
            db["ShadingMod"] = JDFExtension.JDFBool(pelem, "FZ_ShadingMod");

            List<ScreenInfo> info = CMYKScreenInfo(doc, "ScreenSelector");
            int[] category = new int[info.Count];
            int[] type = new int[info.Count];
            for (int i = 0; i < info.Count; ++i)
            {
                type[i] = MapScreen(info[i].Type, ref category[i]);
			}

			// 网点类型
            db[RipDictKey.DeviceScreenType] = type;
            // Defaults must be written before the loop, because the loop only overwrites keys for
            // the categories actually present.
            WholeDict(db);

            for (int i = 0; i < info.Count; ++i)
            {
                switch (category[i])
                {
                    case (int)SCategory.Q_DOT:
                        QuickPressDict(doc, db, info[i]);
                        break;
                    case (int)SCategory.Fm:
                        FMDict(doc, db, info[i]);
                        break;
                    case (int)SCategory.Fm2:
                        // Each Fm2 separation rewrites the same angle array from all selectors, so
                        // repeated Fm2 entries give the same result.
                        db[RipDictKey.DeviceScreenAngle] = AngleCMYK(info);
                        FAM2Dict(doc, db, info[i]);
                        break;
                    case (int)SCategory.FZ_Lucky8:
                        LuckyCloudDict(doc, db, info, i);
                        break;
                    case (int)SCategory.STANDARD:
                    default:
                        DefaultDictArr(doc, db, info, i);
                        break;
                }
            }

            SpotScreenList(doc, db);

            return db;
        }

        /// <summary>
        /// Only the gray level depends on i; ruling and angle arrays are built from all selectors
        /// each time, so repeated calls rewrite identical arrays.
        /// </summary>
        private static void DefaultDictArr(XmlDocument doc, IDictionary r, List<ScreenInfo> info, int i)
        {
            ScreenInfo si = info[i];
			// 灰度
            r[RipDictKey.DeviceScreenGray] = si.GrayLevel;
			// 频率
            r[RipDictKey.DeviceScreenRuling] = FreqCMYK(info);
			// 角度
            r[RipDictKey.DeviceScreenAngle] = AngleCMYK(info);
        }

        /// <summary>
        /// Defaults for every screening key any category can set, so the RIP gets a complete table
        /// even if some categories are absent. Ruling and angle arrays follow the CMYK order used
        /// by FreqCMYK and AngleCMYK.
        /// </summary>
        private static void WholeDict(IDictionary r)
        {
            // 灰度
            r[RipDictKey.DeviceScreenGray] = (int)1024;
            // 频率
            r[RipDictKey.DeviceScreenRuling] = new int[] { 175, 175, 175, 175 };
            // 角度
            r[RipDictKey.DeviceScreenAngle] = new int[] { 15, 45, 90, 75 };
            // lucky8
            r[RipDictKey.DeviceScreenLucky8AngleSDLevels] = 175;//default value
            // fm
            r[RipDictKey.DeviceScreenFmPointSize] = 0.0;
            // fam2
            r["LowDensityDotSize"] = 0.0;
            r["HighDensityDotSize"] = 0.0;
        }

        /// <summary>
        /// Same calibration build as TransferCommercial, but over the G-prefixed curve sets. The
        /// result may be null.
        /// </summary>
        private static IDictionary GetGCalibration(XmlDocument doc)
        {
            string[] sTransfer = new string[] {"GIntendedCurveSet", "GTuneCurveSet", "GTransferCurveSet", "GDotGainCurveSet" };
            return GetCalib(doc, sTransfer);
        }
        /// <summary>
        /// Mirrors GetScreenDict for the partial screen, reading GScreenSelector and
        /// GSpotColorSelector. It writes no override or microdot keys.
        /// </summary>
        private static IDictionary GetGScreenDict(XmlDocument doc)
        {
            Hashtable db = new Hashtable();

            XmlElement docroot = doc.DocumentElement;
            // 下面这些参数每作业重载
            XmlElement pelem = (XmlElement)docroot.SelectSingleNode(".//ScreeningParams");
            db["UsePrecisionScreen"] = true;


            List<ScreenInfo> info = CMYKScreenInfo(doc, "GScreenSelector");
            int category = 0;
            int type = MapScreen(info[0].Type, ref category);

            if (type == (int)SpotFunction.SPOT_FANCY)
            {
                //Fancy1 rewrite to SD45
                type = (int)SpotFunction.SPOT_SD45;
            }

            db[RipDictKey.DeviceScreenType] = type;

            switch (category)
            {
                case (int)SCategory.Q_DOT:
                    QuickPressDict(doc, db, info[0]);
                    break;
                case (int)SCategory.Fm:
                    FMDict(doc, db, info[0]);
                    break;
                case (int)SCategory.Fm2:
                    db[RipDictKey.DeviceScreenAngle] = AngleCMYK(info);
                    FAM2Dict(doc, db, info[0]);
                    break;
                case (int)SCategory.FZ_Lucky8:
                    LuckyCloudDict(doc, db, info, 0);
                    break;
                case (int)SCategory.STANDARD:
                default:
                    DefaultDict(doc, db, info);
                    break;
            }

            // The partial screen's spots come from GSpotColorSelector instead of
            // SpotColorSelector.
            SpotScreenList(doc, db, "GSpotColorSelector");
               
            return db;
        }

        private static bool GetContinueWhenTrans(XmlDocument doc)
        {
            // Queries from the document node rather than its root element. Returns true unless
            // FZ_StopWhenTrans is "true".
            XmlElement root = (XmlElement)doc.SelectSingleNode(".//ScreeningParams");
            return !JDFExtension.JDFBool(root, "FZ_StopWhenTrans");
        }
        public static IDictionary GetPartialScreenDict(XmlDocument doc)
        {
            // The three entries are added to a fresh table, so Add cannot hit a duplicate.
            // GCalibration may hold null.
            Hashtable db = new Hashtable();

            db.Add("GScreen", GetGScreenDict(doc));
            db.Add("ContinueWhenTrans", GetContinueWhenTrans(doc));
            IDictionary calib = GetGCalibration(doc);
            db.Add("GCalibration", calib);

            return db;
        }

        public static void FillScreen(XmlDocument doc, Hashtable dict)
        {
            // Chooses the screening layout. With partial screening off, the whole job gets
            // GetScreenDict. Mode 0, which is also the default when the attribute is absent, gets
            // per-separation screens. Mode 1 gets the whole-job screen plus a PartialScreen table.
            // Any other mode throws ArgumentException.
            XmlElement csp = (XmlElement)doc.SelectSingleNode(".//ScreeningParams");
            bool GEnable = JDFExtension.JDFBool(csp, "FZ_EnablePartialScreen");

            if (!GEnable)
            {
                dict[RipDictKey.DeviceScreen] = GetScreenDict(doc);
            }
            else
            {
                int PSMode = JDFExtension.JDFInt(csp, "FZ_PartialScreenParams", 0);

                if (PSMode == 0)
                {
                    dict[RipDictKey.DeviceScreen] = GetSeperationScreenDict(doc);
                }
                else if (PSMode == 1)
                {
                    // 正常四色的处理
                    dict[RipDictKey.DeviceScreen] = GetScreenDict(doc);
                    // 叠印的分色的处理
                    dict["PartialScreen"] = GetPartialScreenDict(doc);
                }
                else
                {
                    throw new ArgumentException("FZ_PartialScreenParams");
                }
            }
        }
        /// <summary>
        /// Picks the index from 4 to 9 whose reference dot size lies closest to dDotSize. The six
        /// references run evenly between two constants divided by fResX, so only fResX affects
        /// them. For example, at fResX 2540 the references are [20, 22, 24, 26, 28, 30]; 23.5 stops
        /// at i = 2, since 0.5 &lt; 2.5, and returns 6.
        /// </summary>
        private static int DensityDotSize(float dDotSize, float fResX, float fResY)
        {
            int[] arrDotSize = { 4, 5, 6, 7, 8, 9 };

            float SCREEN_MAX_DOTSIZE = 50800.0f;
            float SCREEN_MIN_DOTSIZE = 76200.0f;

            SCREEN_MIN_DOTSIZE /= fResX;
            SCREEN_MAX_DOTSIZE /= fResX;

            float fDotHalfStep = (SCREEN_MIN_DOTSIZE - SCREEN_MAX_DOTSIZE) / (arrDotSize[5] - arrDotSize[0]);

            float[] arrDotSizeSet = {
                SCREEN_MAX_DOTSIZE,
                SCREEN_MAX_DOTSIZE + fDotHalfStep,
                SCREEN_MAX_DOTSIZE + fDotHalfStep * 2,
                SCREEN_MAX_DOTSIZE + fDotHalfStep * 3,
                SCREEN_MAX_DOTSIZE + fDotHalfStep * 4,
                SCREEN_MIN_DOTSIZE
                };

            // The strict comparison sends a tie to the larger index: 21 is 1 from both 20 and 22,
            // so it returns 5. Inputs below the first reference return 4, and inputs beyond the
            // fifth reach the final return of 9.
            for (int i = 0; i < 5; ++i)
            {
                if (Math.Abs(dDotSize - arrDotSizeSet[i]) < Math.Abs(dDotSize - arrDotSizeSet[i + 1]))
                    return arrDotSize[i];
            }
            return arrDotSize[5];
        }
        /// <summary>
        /// Fixed gray level and angles for this category; only the ruling comes from the selector.
        /// </summary>
        static void QuickPressDict(XmlDocument doc, IDictionary r, ScreenInfo info)
        {
            // 灰度
            r[RipDictKey.DeviceScreenGray] = (int)1024;
            // 频率
            r[RipDictKey.DeviceScreenRuling] = info.Frequency;
            // 角度
            r[RipDictKey.DeviceScreenAngle] = new float[] { 7.5f, 67.5f, 22.5f, 37.5f };
        }
        /// <summary>
        /// Gray level and ruling come from the first selector, while angles merge all selectors
        /// over the defaults.
        /// </summary>
        static void DefaultDict(XmlDocument doc, IDictionary r, List<ScreenInfo> info)
        {
			ScreenInfo cyan = info[0];
			// 灰度
            r[RipDictKey.DeviceScreenGray] = cyan.GrayLevel;
            // 频率
            r[RipDictKey.DeviceScreenRuling] = cyan.Frequency;
            // 角度
            r[RipDictKey.DeviceScreenAngle] = AngleCMYK(info);


        }
        /// <summary>
        /// Frequency goes to DeviceScreenLucky8AngleSDLevels, not to DeviceScreenRuling, and the
        /// values come from selector n.
        /// </summary>
        static void LuckyCloudDict(XmlDocument doc, IDictionary r, List<ScreenInfo> info, int n)
        {
            ScreenInfo cyan = info[n];
			// 灰度
            r[RipDictKey.DeviceScreenGray] = cyan.GrayLevel;
            // 频率
            r[RipDictKey.DeviceScreenLucky8AngleSDLevels] = cyan.Frequency;
            // 角度
            r[RipDictKey.DeviceScreenAngle] = AngleCMYK(info);
        }

        static void FAM2Dict(XmlDocument doc, IDictionary screenDict, ScreenInfo info)
        {
            XmlElement env = doc.DocumentElement;
            XmlElement pelem;
            pelem = (XmlElement)env.SelectSingleNode(".//ScreeningParams");
            float fResX1200 = 1200.0f;
            float fResY1200 = 1200.0f;

            // The 1200 initial values are replaced by the ticket's RenderingResolution, which must
            // exist with at least two values.
            pelem = (XmlElement)env.SelectSingleNode(".//RenderingResolution");
            float[] resol = JDFExtension.JDFFloatArray(pelem, "Resolution");
            fResX1200 = resol[0];
            fResY1200 = resol[1];

            screenDict[RipDictKey.DeviceScreenGray] = info.GrayLevel;
            screenDict[RipDictKey.DeviceScreenRuling] = info.Frequency;
            // Low and high density dot sizes become indices from 4 to 9 through DensityDotSize at
            // the rendering resolution.
            screenDict["LowDensityDotSize"] = DensityDotSize(info.DotSizeLD, fResX1200, fResY1200);
            screenDict["HighDensityDotSize"] = DensityDotSize(info.DotSizeHD, fResX1200, fResY1200);

        }

        static void FMDict(XmlDocument doc, IDictionary r, ScreenInfo info)
        {
            r[RipDictKey.DeviceScreenFmPointSize] = info.FMPointSize;
        }

        /// <summary>
        /// CMYK 的网点频率。
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        static int[] FreqCMYK(List<ScreenInfo> info)
        {
            // Slot positions follow NameCMYK, then NameRGBA for panes not found there;
            // Array.IndexOf compares exactly, so letter case matters. Unknown panes and
            // frequencies of 0 or less leave 0. A position of 4 or beyond would overflow the
            // four-slot array.
            int[] ints = new int[4];
            string[] a = Beldevo.Brabetra.NameConst.NameRGBA();
            string[] b = Beldevo.Brabetra.NameConst.NameCMYK();

            foreach (ScreenInfo ss in info)
            {
                int j = Array.IndexOf(b, ss.Pane);
				// 如果是青品黄黑
				if (j < 0) 
				{
					// 到红绿蓝白里频率
                    j = Array.IndexOf(a, ss.Pane);
                }
                if (j >= 0 && ss.Frequency > 0)
                {
                    ints[j] = ss.Frequency;
                }
            }
            return ints;
        }

        static float[] AngleCMYK(List<ScreenInfo> info)
        {
			// 默认的角度
            float[] ints = new float[] { 15, 45, 90, 75 };
            string[] a = Beldevo.Brabetra.NameConst.NameRGBA();
            string[] b = Beldevo.Brabetra.NameConst.NameCMYK();

            foreach (ScreenInfo ss in info)
            {
                // Uses the same slot lookup as FreqCMYK. Negative angles keep the default for that
                // slot. For example, a pane at CMYK position 1 with angle 30 gives [15, 30, 90,
                // 75].
                int j = Array.IndexOf(b, ss.Pane);
				// 如果是青品黄黑
				if (j < 0) 
				{
					// 到红绿蓝白里频率
                    j = Array.IndexOf(a, ss.Pane);
                }
                // 如果通道在RIPTicket中，且角度有效，就用JDFTicket的角度值
                if(j>=0 && ss.Angle >= 0)
                {
                    ints[j] = ss.Angle;
                }
            }
            return ints;
        }

        /// <summary>
        /// Builds one table per spot selector, with name, type, angle and ruling. ToArray runs the
        /// lambda once, in document order, so nFMCount counts Lucky8 spots in that order.
        /// </summary>
        static void SpotScreenList(XmlDocument doc, IDictionary screenDict, string selectorName)
        {
            int nFMCount = 0;
            Hashtable[] dbs = GetSpotScreenInfo(doc, selectorName).Select(e =>
            {
                Hashtable db = new Hashtable();
                int category = 0;

                // "Default spot" becomes an empty separation name, the same convention SpotRule
                // uses for its key.
                if (e.Pane == "Default spot")
                {
                    db[RipDictKey.DeviceScreenSepName] = string.Empty;
                }
                else
                {
                    db[RipDictKey.DeviceScreenSepName] = e.Pane;
                }

                int type = MapScreen(e.Type, ref category);

                if (type == (int)SpotFunction.SPOT_FANCY)
                {
                    //Fancy1 rewrite to SD45
                    type = (int)SpotFunction.SPOT_SD45;
                }

                db[RipDictKey.DeviceScreenType] = type;
                // The cast truncates, so any angle in (-2, -1] falls back to 15; a frequency must
                // equal -1 exactly to fall back to 175.
                db[RipDictKey.DeviceScreenAngle] = (int)e.Angle == -1 ? 15f : e.Angle;
                db[RipDictKey.DeviceScreenRuling] = e.Frequency == -1 ? 175 : e.Frequency;

                // Q_DOT fixes the spot angle at 37.5. Fm and Fm2 write into the shared screenDict
                // rather than the spot's own table, replacing the whole-job FM or FAM2 values.
                // STANDARD and unknown categories keep the values set above.
                switch (category)
                {
                    case (int)SCategory.Q_DOT:
                        db[RipDictKey.DeviceScreenAngle] = 37.5f;
                        break;
                    case (int)SCategory.Fm:
                        FMDict(doc, screenDict, e);
                        break;
                    case (int)SCategory.Fm2:
                        FAM2Dict(doc, screenDict, e);
                        break;
                    case (int)SCategory.FZ_Lucky8:
                        // Lucky8 spots also overwrite the job-wide gray and ruling. Their angles
                        // cycle through SpotFmMap, so the first and ninth Lucky8 spot share index
                        // 0.
                        screenDict[RipDictKey.DeviceScreenGray] = e.GrayLevel;
                        screenDict[RipDictKey.DeviceScreenRuling] = e.Frequency;
                        db[RipDictKey.DeviceScreenAngle] = ParseScreenInfo.SpotFmMap[nFMCount % 8];
                        nFMCount++;
                        break;
                    case (int)SCategory.STANDARD:
                        break;
                }

                return db;
            }).ToArray();

            // The key is written only when at least one spot selector exists, so an earlier list
            // is not replaced by an empty one.
            if (dbs.Length > 0)
            {
                screenDict[RipDictKey.SpotSeprationScreenlist] = dbs;
            }
        }

        static void SpotScreenList(XmlDocument doc, IDictionary screenDict)
        { 
            SpotScreenList(doc, screenDict, "SpotColorSelector");
        }

        /// <summary>
        /// CMYK selectors come first, then spot selectors, in document order within each.
        /// </summary>
        public static List<ScreenInfo> AllScreenInfo(XmlDocument doc)
        {
            List<ScreenInfo> info = CMYKScreenInfo(doc);
            info.AddRange(SpotScreenInfo(doc));
            return info;
        }

        /// <summary>
        /// Lazy: ParseScreenInfo.Parse runs only when the result is enumerated, and again on each
        /// enumeration.
        /// </summary>
        public static IEnumerable<ScreenInfo> GetScreenInfo(XmlNodeList list)
        { 
            return list.Cast<XmlElement>().Select(e => ParseScreenInfo.Parse(e));
        }

        public static IEnumerable<ScreenInfo> GetScreenInfo(XmlDocument doc, string selectorName)
        {
            XmlElement el = doc.DocumentElement;
            // Matches the selector name as a descendant anywhere under the root element.
            return GetScreenInfo(el.SelectNodes(".//" + selectorName));
        }

        public static List<ScreenInfo> CMYKScreenInfo(XmlDocument doc)
        {
            return CMYKScreenInfo(doc, "ScreenSelector");
        }
        
        public static List<ScreenInfo> CMYKScreenInfo(XmlDocument doc, string selectorName)
        {
            // ToList parses every selector once, so indexing by the callers does not reparse.
            return GetScreenInfo(doc, selectorName).ToList();
        }

        public static List<ScreenInfo> GetSpotScreenInfo(XmlDocument doc,string selectorName)
        { 
            return GetScreenInfo(doc, selectorName).ToList();
        }

        public static List<ScreenInfo> SpotScreenInfo(XmlDocument doc)
        {
            return GetSpotScreenInfo(doc, "SpotColorSelector");
        }

        /// <summary>
        /// Treats two ScreenInfo values as equal when their Pane strings match ignoring case.
        /// GetHashCode lower-cases the pane so such values hash alike; a null Pane throws there.
        /// </summary>
        [Serializable]
        class ScreenInfoEquality : IEqualityComparer<ScreenInfo>
        {
            #region IEqualityComparer<ScreenInfo> Members

            public bool Equals(ScreenInfo x, ScreenInfo y)
            {
                return String.Compare(x.Pane, y.Pane, true) == 0;
            }

            public int GetHashCode(ScreenInfo obj)
            {
                return obj.Pane.ToLower().GetHashCode();
            }

            #endregion
        }
        public static void FillBeldevoDict(XmlDocument doc, IDictionary dict)
        {
            // Writes the same single-entry table on every call; the document is not read.
            dict[RipDictKey.ChineseFontInfo] =
            new Hashtable() { 
                { "IgnoreAbsentChineseChar", false } };
        }
        public static void FillRipTrapDict(XmlDocument doc, IDictionary dict)
        {
            // Adds TrapInfo only when SeparationControlParams names a trapping file. GetRipDict's
            // PageAssemblyMode tests the same attribute.
            XmlNode pelem = doc.DocumentElement.SelectSingleNode(".//SeparationControlParams");

            // 陷印文件(和其他的JDF相关联)
            string strC = ((XmlElement)pelem).GetAttribute("FZ_Trapping");
            if (string.IsNullOrEmpty(strC))
            {
                // Trapping == NULL,则不处理
                return;
            }
            // Every backslash is doubled, so a path of a\b is stored as a\\b.
            strC = strC.Replace(@"\", @"\\");

            dict[RipDictKey.TrapInfo] = new Hashtable
            {
                { "TrapMode", 0 },
                { "TrapControlFile",strC}
            };
        }

        public static IDictionary GetCMMDict(XmlDocument doc)
        {
            // Builds the colour management table from IccParams, which must exist along with
            // SeparationControlParams, since PropBool dereferences both unchecked. Sections are
            // added only when their switches are on. The Others section is always written.
            Hashtable db = new Hashtable();
            XmlElement docroot = doc.DocumentElement;

            XmlElement pelem = (XmlElement)docroot.SelectSingleNode(".//IccParams");
            db["UseBeldevoTraditionalCMM"] = false;

            XmlElement elem = (XmlElement)docroot.SelectSingleNode(".//SeparationControlParams");
            // CMM is disabled for transparency and overprint only when ink saving is on and
            // overprint is not user-defined.
            if (pelem.PropBool("UseInkSave") && !elem.PropBool("FZ_UserDefinedOverprintParams"))
            {
                db["DisableCMMAccordingToTransAndOP"] = true;
            }

            if (pelem.PropBool("UseICC"))
            {
                Hashtable t = new Hashtable();
                db[RipDictKey.CMMInfo] = t;

                t["CMMModuleType"] = 1;
                t["OverrideCMMInJob"] = pelem.PropBool("CoverColManage");
                t["RegardGrayAsCmyk"] = pelem.PropBool("Gray2CMYK");

                // Each device link flag is false only when its profile attribute equals "Input
                // Profile" ignoring case; a missing attribute gives true.
                t["CmykDeviceLinkCalibration"] = (string.Compare(pelem.GetAttribute("CMYKProfile"),
                    "Input Profile", true) == 0) ? false : true;
                t["RgbDeviceLinkCalibration"] = (string.Compare(pelem.GetAttribute("RGBProfile"),
                    "Input Profile", true) == 0) ? false : true;
                t["GrayDeviceLinkCalibration"] = (string.Compare(pelem.GetAttribute("GrayProfile"),
                    "Input Profile", true) == 0) ? false : true;

                string profile;
                profile = pelem.GetAttribute("CMYKProVal");
                // Empty values and "None" are skipped, so the key is absent rather than empty.
                // Other names go through PathPS.
                if (profile.Length > 0 && string.Compare(profile, "None", true) != 0)
                {
                    t["CmykSourceProfile"] = PathPS(profile);
                }
                profile = pelem.GetAttribute("RGBProVal");
                if (profile.Length > 0 && string.Compare(profile, "None", true) != 0)
                {
                    t["RgbSourceProfile"] = PathPS(profile);
                }
                profile = pelem.GetAttribute("GrayProVal");
                if (profile.Length > 0 && string.Compare(profile, "None", true) != 0)
                {
                    t["GraySourceProfile"] = PathPS(profile);
                }

                profile = pelem.GetAttribute("DesICC");
                if (profile.Length > 0 && string.Compare(profile, "None", true) != 0)
                {
                    t["OutputProfile"] = PathPS(profile);
                }

                // An unrecognised intent name maps to -1 through ColorIntent.
                t["MainIntent"] = ColorIntent(pelem.GetAttribute("MainColorShow"));
                if (pelem.PropBool("CMYKColorShow"))
                {
                    t["CmykImageIntent"] = ColorIntent(pelem.GetAttribute("CMYKColorShowVal"));
                }
                if (pelem.PropBool("RGBColorShow"))
                {
                    t["RgbImageIntent"] = ColorIntent(pelem.GetAttribute("RGBColorShowVal"));
                }
            }

            // Black generation and ink limits are written only when the default method is off.
            if (!pelem.PropBool("UseDefaultMethod"))
            {
                Hashtable t = new Hashtable();
                db["OutputRgbControls"] = t;

                t["OverrideBGInJob"] = pelem.PropBool("CoverBlack");

                // Black generation defaults to 1 for any unmatched value. Ignore, Light, Medium,
                // Heavy, Maximum and UCR give 0 and 2 through 6, compared ignoring case.
                int BlackCreateVal = 1;
                string blackCategory = pelem.GetAttribute("BlackCreateVal");
                if (string.Compare(blackCategory, "Ignore", true) == 0)
                {
                    BlackCreateVal = 0;
                }
                else if (string.Compare(blackCategory, "Light", true) == 0)
                {
                    BlackCreateVal = 2;
                }
                else if (string.Compare(blackCategory, "Medium", true) == 0)
                {
                    BlackCreateVal = 3;
                }
                else if (string.Compare(blackCategory, "Heavy", true) == 0)
                {
                    BlackCreateVal = 4;
                }
                else if (string.Compare(blackCategory, "Maximum", true) == 0)
                {
                    BlackCreateVal = 5;
                }
                else if (string.Compare(blackCategory, "UCR", true) == 0)
                {
                    BlackCreateVal = 6;
                }

                t["BlackGenerationType"] = BlackCreateVal;
                t["ConvertRgbBlackToTrueBlack"] = pelem.PropBool("Convert2Black");

                // 黑墨量
                int iMaxBlack = int.Parse(pelem.GetAttribute("MaxBlackInkVal"));
                // MaxBlackInkVal and MaxInkVal go through int.Parse, which throws when either is
                // missing or not an integer.
                t["MaxBlack"] = iMaxBlack;

                // 油墨量
                int iMaxInk = int.Parse(pelem.GetAttribute("MaxInkVal"));
                t["MaxTotalInk"] = iMaxInk;
            }

            db["Others"] = new Hashtable
            {

                { "SimulatePaperColorInJob", pelem.PropBool("AsPaperWhite") },//设置纸白
                { "PreserveBlack", pelem.PropBool("ReserveBlack") },//黑墨优先
                { "CompoundK100ToPureK100", pelem.PropBool("FZ_CompoundK100ToPureK100") }//K100转换
            };

            // The ink save options are added only with UseInkSave, matching the check at the top
            // of the method.
            if (pelem.PropBool("UseInkSave"))
            {
                db["InkSave"] = new Hashtable
                {
                    { "PureColorPrsv", pelem.PropBool("PureColorPrsv") },
                    { "DualColorPrsv", pelem.PropBool("DualColorPrsv") },
                    { "ThreeColorPrsv", pelem.PropBool("ThreeColorPrsv") },
                    { "SolidColorPrsv", pelem.PropBool("SolidColorPrsv") },
                    { "ApplyToSpot", pelem.PropBool("ApplyToSpot") },
                    { "OnlyArtLine", pelem.PropBool("OnlyArtLine") },
                    { "RgbBlackControl", pelem.PropBool("RgbBlackControl") }
                };
            }

            return db;
        }

        /// <summary>
        /// 从特殊通道生成 出纸方式
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="devDict"></param>
        /// <returns>返回疊印情況</returns>
        public static Dictionary<string, global::Beldevo.RIP.SpotPolicy> SpotRule(XmlDocument doc , DeviceDict devDict) 
        {
            // Collects each SpotColorSelector's output settings, keyed by spotSeparation, with
            // "Default spot" keyed as "". Every selector needs a SpotInfo child. ToDictionary
            // throws ArgumentException on duplicate separation names. The CMYK percentages are
            // divided by 100, so 40 becomes 0.4.
            XmlElement docroot = doc.DocumentElement;
            var spotInfo = docroot.SelectNodes(".//SpotColorSelector").Cast<XmlElement>()
                .Select(o =>
                {
                    var spotSeparation = o.GetAttribute("spotSeparation");
                    var info = (XmlElement)o.SelectSingleNode("SpotInfo");
                    if (spotSeparation == "Default spot")
                    {
                        spotSeparation = "";
                    }
                    return new
                    {
                        Spot = spotSeparation,
                        OutType = JDFExtension.JDFInt(info, "FZ_OutType", 0),
                        ReplaceBy = info.GetAttribute("FZ_ReplaceBy"),
                        CMYK = new float[]
                        {
                            JDFExtension.JDFFloat(info,"FZ_Cyan", 0f)/100,
                            JDFExtension.JDFFloat(info,"FZ_Magenta", 0f)/100,
                            JDFExtension.JDFFloat(info,"FZ_Yellow", 0f)/100,
                            JDFExtension.JDFFloat(info,"FZ_Black", 0f)/100
                        }
                    };
                }).ToDictionary(o => o.Spot);

            // The RIP's spot output table from devDict is edited in place and then stored back
            // into devDict.
            IDictionary spotTable = devDict.SpotOutputControl();

            if (spotInfo.ContainsKey(""))
            {
                var defaultSpot = spotInfo[""];
                int num;
                // The default spot's OutType maps 0 to 2, 2 to 0 and 3 to 1. Any other value, 1
                // included, throws. Without a default spot the value is 2.
                switch (defaultSpot.OutType)
                {
                    case 0:
                        num = 2;
                        break;
                    case 2:
                        num = 0;
                        break;
                    case 3:
                        num = 1;
                        break;
                    default:
                        throw new ArgumentException("Default spot's OutType");
                }
                spotTable["(OtherSpotsInJob)"] = (int)num;
            }
            else
            {
                spotTable["(OtherSpotsInJob)"] = (int)2;
            }

            // This fixed entry is set to 1 on every call.
            spotTable["(PROOF200402041614)"] = (int)1;

            // Overwrites the values DeviceDict wrote under these two keys.
            devDict[RipDictKey.DevicePageHandleOtherSpot] = (int)2;//ALLSPOT1
            devDict[RipDictKey.DevicePageColorsConvert] = spotTable;

            // 没有匹配上的使用默认处理
            Dictionary<string, SpotPolicy> specificSpot = spotInfo
                .Where(e => e.Key.Length > 0)
                .Where(o =>
                {
                    if (spotTable.Contains(o.Key))
                    {
                        spotTable.Remove(o.Key);
                        return true;
                    }
                    return false;
                })
               .ToDictionary(o => o.Key, o =>
                {
                    var ret = new SpotPolicy
                    {
                        useCustom = 1//ALLSPOT2
                    };
                    var v = o.Value;
                    // OutType 0 supplies the CMYK mix, and 1 adds the replacement name as well.
                    // Other values return a policy carrying only useCustom.
                    switch (v.OutType)
                    {
                        case 0:
                            ret.cmyk = v.CMYK;
                            break;
                        case 1:
                            ret.replaced = v.ReplaceBy;
                            ret.cmyk = v.CMYK;
                            break;
                    }
                    return ret;
                });

            return specificSpot;
        }

        /// <summary>
        /// 省墨相关参数。
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="inkParam"></param>
        /// <returns></returns>
        public static bool GetInkParam(XmlDocument doc, out InkParam inkParam)
        {
            // Returns false, leaving inkParam at its defaults, when the effective zone count is
            // below 10. A count of 0 becomes 50 when UseInkSave is "true", as in DeviceDict.
            // Otherwise it fills the zone count, rotation flag and ink path.
            XmlElement pelem = (XmlElement)doc.DocumentElement.SelectSingleNode(".//InkZoneCalculationParams");
            inkParam = new InkParam();
            float fInkRes = JDFExtension.JDFFloat(pelem, "Zones");
            // 小于10,2格不启动省墨
            if (fInkRes == 0)
            {
                //checkbox
                XmlElement ellis2 = (XmlElement)doc.DocumentElement.SelectSingleNode(".//IccParams");
                if (ellis2 != null)
                {
                    string useIns = ellis2.GetAttribute("UseInkSave");
                    if (string.Compare(useIns, "true", true) == 0)
                    {
                        fInkRes = 50;
                    }
                }
            }

            if (fInkRes < 10)
            {
                return false;
            }

            inkParam.fInkRes = fInkRes;
            inkParam.bCIPRotate = JDFExtension.JDFBool(pelem, "CIPRotate");
            // InkPath comes from the registry; a missing key throws on reg.GetValue.
            using (Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Elecroc"))
            {
                inkParam.strInkPath = (string)reg.GetValue("InkPath");
            }

            return true;
        }

        /// <summary>
        ///Screen获取配置信息
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static Beldevo.Brabetra.JTP.Screen.Plugin.RipDotParam GetDotParam(XmlDocument doc)
        {
            // Reads output bitmap options from ImageSetterParams and SeparationControlParams,
            // which must both exist.
            XmlElement pelem = doc.DocumentElement;
            Beldevo.Brabetra.JTP.Screen.Plugin.RipDotParam para = new Beldevo.Brabetra.JTP.Screen.Plugin.RipDotParam();

            XmlElement img = (XmlElement)pelem.SelectSingleNode(".//ImageSetterParams");
            // mirror the bitmap      
            string mirrorStr = img.GetAttribute("MirrorAround");
            // Mirroring is on for any MirrorAround value other than "None", including a missing
            // attribute.
            if (string.Compare(mirrorStr, "None", true) != 0)
            {
                para.Mirror = true;
            }

            // invert the bitmap      
            mirrorStr = img.GetAttribute("Polarity");
            // Negate is set for any Polarity other than "Negative" ignoring case, including a
            // missing attribute.
            if (string.Compare(mirrorStr, "Negative", true) != 0)
            {
                para.Negate = true;
            }

            // rotate the bitmap
            mirrorStr = img.GetAttribute("Rotate");
            // A Rotate value that is missing or not an integer is stored as -1.
            if (!int.TryParse(mirrorStr, out para.Rotate))
            {
                para.Rotate = -1;
            }

            pelem = (XmlElement)pelem.SelectSingleNode(".//SeparationControlParams");
            // Blank planes are suppressed unless FZ_OutputBlankPlane is "true".
            para.NoBlank = !pelem.PropBool("FZ_OutputBlankPlane");

            return para;
        }

        private static int ColorIntent(string intent)
        {
            // Accepts the intent name in any letter case; unmatched names fall through to -1.
            switch (intent.ToUpper())
            {
                case "PERCEPTUAL":
                    return 0;

                case "SATURATION":
                    return 1;

                case "RELATIVE":
                    return 2;

                case "ABSOLUTE":
                    return 3;
            }

            return -1;
        }

        public static bool GetFitToPage(XmlDocument doc)
        {
            bool fitToPage = false;

            XmlElement docroot = doc.DocumentElement;
            XmlElement pelem = (XmlElement)docroot.SelectSingleNode(".//RenderingParams");
            // Fit to page is off unless FZ_FitToPage is set; false is the default passed to
            // JDFBool.
            fitToPage = JDFExtension.JDFBool(pelem, "FZ_FitToPage", false);
            return fitToPage;
        }

        public static bool PropBool(this XmlElement e,string name)
        {
            // Only "true" in any letter case counts; "1", "yes" or a missing attribute give false.
            return String.Compare((e as XmlElement).GetAttribute(name), "true", true) == 0;
        }

        public static int PropInt(this XmlElement e, string name)
        {
            int ret = 8;
            // int.TryParse sets ret to its result, so the value comes only from the attribute;
            // missing or non-numeric text yields 0.
            int.TryParse((e as XmlElement).GetAttribute(name), out ret);
            return ret;
        }
    }
}
