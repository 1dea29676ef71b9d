/*
 * Reads print-mark settings from a JDF-style XmlDocument and packs them into a MarkInfoParam
 * struct. ParseMark is the entry point. It finds FZ_MarkParams, and only when that element has
 * FZ_Mark descendants or EnableInfo is true does it fill the global fields, then the standard
 * marks, then the additional info marks, each step writing into the same struct passed by ref.
 * Helper methods turn attribute strings into integer enum codes and fall back to a default when
 * nothing matches. When no marks are requested, the struct comes back with its default values, so
 * S_Enable and A_Enable stay 0.
 */
using Beldevo.Brabetra.JTP;
using Beldevo.PDFMark;
using System;
using System.Xml;
namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose.JDF
{
    public static class NewMarkJDF
    {
        #region 标准印刷标记
        #region 辅助函数函数
        /// <summary>
        /// 根据字符串返回标准印刷标记的Type
        /// </summary>
        private static int GetStandardMarkType(string strMark)
        {
            // The type code is the index of the first of the first 15 GlobalData.StdMarkList
            // entries that equals the string, ignoring case; for example, a match at entry 3
            // returns 3.
            int nMarkType = 0; //外框线
            for (; nMarkType < 15; nMarkType++)
            {
                if (String.Compare(strMark, GlobalData.StdMarkList[nMarkType], true) == 0) //比较大小写不敏感
                    break;
            }
            // Reaching 15 means the loop never broke, so an unknown name gets code 0, the same
            // code as the first entry.
            if (nMarkType == 15)
            {
                nMarkType = 0;
            }
            return nMarkType;
        }
        /// <summary>
        /// 根据输出颜色返回颜色模式
        /// </summary>
        private static int GetColorMode(string strColorMode)  //颜色模式0表示不转换，1RGB，2CMYK
        {
            GlobalData.DEVICECOLORMODE eColormode = GlobalData.DEVICECOLORMODE.DEVICECOLORMODE_NONE;
            // Any string not listed here, including null, keeps DEVICECOLORMODE_NONE.
            if (strColorMode == "CMYK" || strColorMode == "CMY" || strColorMode == "RGBK" || strColorMode=="N")
                eColormode = GlobalData.DEVICECOLORMODE.DEVICECOLORMODE_CMYK;
            else if (strColorMode == "RGB")
                eColormode = GlobalData.DEVICECOLORMODE.DEVICECOLORMODE_RGB;
            return (int)eColormode;
        }
        private static int GetStandardMarkPos(string pos)
        {
            // Positions are matched ignoring case; an empty, null or unknown value gives
            // STANDARDMARK_POS_Default.
            GlobalData.STANDARDMARK_POS eMarkPos = GlobalData.STANDARDMARK_POS.STANDARDMARK_POS_Default;
            if (String.Compare(pos, "top", true) == 0)
                eMarkPos = GlobalData.STANDARDMARK_POS.STANDARDMARK_POS_Top;
            else if (String.Compare(pos, "middle", true) == 0)
                eMarkPos = GlobalData.STANDARDMARK_POS.STANDARDMARK_POS_middle;
            else if (String.Compare(pos, "edge", true) == 0)
                eMarkPos = GlobalData.STANDARDMARK_POS.STANDARDMARK_POS_edge;
            else if (String.Compare(pos, "bookmiddle", true) == 0)
                eMarkPos = GlobalData.STANDARDMARK_POS.STANDARDMARK_POS_bookmiddle;
            return (int)eMarkPos;
        }
        #endregion
        //解析全局标记信息
        private static void ParseGlobalMark(XmlDocument doc, ref MarkInfoParam param)
        {
            XmlElement root = doc.DocumentElement;
            XmlElement imageNode = (XmlElement)root.SelectSingleNode(".//JTPParams_Image");
            param.G_DeviceColorMode = imageNode.JDFInt("IMAGE_ColorModel");
            // An IMAGE_ColorModel of 1 is stored as 2; every other value passes through unchanged.
            if (param.G_DeviceColorMode == 1) //RGB
                param.G_DeviceColorMode += 1;//添加mark不修改颜色
            imageNode = (XmlElement)root.SelectSingleNode(".//LayoutElement");
            // The ClipPath text is stored as is, and a missing attribute gives an empty string.
            param.G_MediaBox = imageNode.GetAttribute("ClipPath");

            //出数字印版标记
            imageNode = (XmlElement)root.SelectSingleNode(".//FZ_MarkParams");
            // Any nonzero DigitalPress value collapses to the flag 1.
            int isEn = imageNode.JDFInt("DigitalPress",0);
            if (isEn != 0)
                param.G_EnDigitalPress = 1;
            else
                param.G_EnDigitalPress = 0;

            //附加参数
            bool isEnableInfo = imageNode.JDFBool("EnableInfo", false);
            // The font comes from InfoFont and wordSize (default 12) only when EnableInfo is set;
            // otherwise it is fixed at SimHei, size 8.
            if (isEnableInfo)
            {
                param.G_FontName = imageNode.GetAttribute("InfoFont");
                param.G_FontSize = imageNode.JDFInt("wordSize",12);
            }
            else
            {
                param.G_FontName = "SimHei";
                param.G_FontSize = 8;
            }
            // Sizes below 6 are raised to 6, so a wordSize of 4 becomes 6.
            if (param.G_FontSize < 6)
                param.G_FontSize = 6;
        }
        private static void ParseStandardMark(XmlElement node, ref MarkInfoParam param)
        {
            param.S_Enable = 1;
            // ParseMark uses the same XPath, so the array size equals the count it already
            // checked.
            XmlNodeList list = node.SelectNodes(".//FZ_Mark");
            string[] marks = new string[list.Count];
            int cnt = 0;
            foreach(XmlElement elem in list)
            {
                int type = GetStandardMarkType(elem.GetAttribute("MarkType"));
                int pos = GetStandardMarkPos(elem.GetAttribute("MarkPos"));
                float width = elem.JDFFloat("MarkLineWidth");
                // For type 2, position 1 and width 0.5, this gives "2 1 0.5".
                string markinfo = String.Format("{0} {1} {2}",type,pos,width);
                //产品出血，标记线偏移，标记出血
                string matkSize = elem.GetAttribute("MarkSize");
                string matkOffset = elem.GetAttribute("MarkLineOffset");
                string matkBleed = elem.GetAttribute("MarkBleed");
                // Each entry has six space-separated fields, for example "2 1 0.5 3 1 2"; a
                // missing attribute leaves an empty field between the spaces.
                marks[cnt++] = String.Format("{0} {1} {2} {3}", markinfo, matkSize, matkOffset, matkBleed);
            }
            // The per-mark strings are joined into a single value by
            // GlobalFunction.FormatMarkComponent.
            param.S_stdinfo = GlobalFunction.FormatMarkComponent(marks);
        }
        #endregion
        //解析附加标记信息
        private static void ParseAdditionalMark(XmlElement node, ref MarkInfoParam param)
        {
            param.A_Enable = 1;
            // InfoType is read as hexadecimal, and each bit turns on one item. For example, "13"
            // is 0x13, which enables file info, current time and RIP info and leaves the colour
            // bar and comments off.
            int type = Convert.ToInt32(node.GetAttribute("InfoType"),16);
            param.A_EnFileInfo = ((type & 0x01) > 0) ? 1 : 0;
            param.A_EnCurrentTime = ((type & 0x02) > 0) ? 1 : 0;
            param.A_EnColorBar = ((type & 0x04) > 0) ? 1 : 0;
            param.A_EnComments = ((type & 0x08) > 0) ? 1 : 0;            
            param.A_EnRipInfo = ((type & 0x10) > 0) ? 1 : 0;
            // 10 stays in place when ColorBarScaleRate is missing or empty.
            param.A_ColorbarBox = 10.0f;
            string colorBarBoxStr = node.GetAttribute("ColorBarScaleRate");
            if (!String.IsNullOrEmpty(colorBarBoxStr))
            {
                param.A_ColorbarBox = node.JDFFloat("ColorBarScaleRate");
            }
            param.A_Comments = node.GetAttribute("Comment");
            param.A_MarkPos = GetAdditionalMarkPos(node.GetAttribute("InfoPos"));
            // Source-file info is switched off here, and the string below is a fixed value.
            param.A_EnScrFileInfo = 0;//暂时不启用
            param.A_SrcFileInfo = "TEST:1234567890_Brabetra";
        }
        private static int GetAdditionalMarkPos(string pos)
        {
            // Unlike the standard-mark helper, the fallback here is Top; only the text "Default",
            // in any case, yields code 0.
            ADDITIONALMARK_POS eMarkPos = ADDITIONALMARK_POS.MarkInfoPos_Top; 
            if (String.Compare(pos, "Default", true) == 0)
                eMarkPos = ADDITIONALMARK_POS.MarkInfoPos_Default;
            else if (String.Compare(pos, "Bottom", true) == 0)
                eMarkPos = ADDITIONALMARK_POS.MarkInfoPos_Bottom;
            else if (String.Compare(pos, "Left", true) == 0)
                eMarkPos = ADDITIONALMARK_POS.MarkInfoPos_Left;
            else if (String.Compare(pos, "Right", true) == 0)
                eMarkPos = ADDITIONALMARK_POS.MarkInfoPos_Right;
            return (int)eMarkPos;
        }

        /// <summary>
        /// 分离出padding印刷标记信息
        /// </summary>
        public static MarkInfoParam ParseMark(XmlDocument doc)
        {
            // The fresh struct has all its fields at 0 or null until the parse steps fill them.
            MarkInfoParam param = new MarkInfoParam();
            XmlElement root = doc.DocumentElement;
            // SelectNodes is called directly on this element, so the document needs an
            // FZ_MarkParams element.
            XmlElement element = (XmlElement)root.SelectSingleNode(".//FZ_MarkParams");
            bool isEnableInfo = element.JDFBool("EnableInfo",false);
            XmlNodeList list = element.SelectNodes(".//FZ_Mark");
            // When neither condition holds, none of the parse steps run.
            if (list.Count > 0 || isEnableInfo)
            {
                //全局信息
                ParseGlobalMark(doc, ref param);
                //标准印刷标记
                if (list.Count > 0)
                {
                    ParseStandardMark(element, ref param);
                }
                //附加印刷标记
                if (isEnableInfo)
                {
                    ParseAdditionalMark(element, ref param);
                }
            }
            // Being a struct, the result is returned by value.
            return param;
        }
    }
    /// <summary>
    /// 附加标记位置
    /// </summary>
    public enum ADDITIONALMARK_POS : int
    {
        /// <summary>
        /// These values are the integer codes that GetAdditionalMarkPos returns into A_MarkPos.
        /// </summary>
        MarkInfoPos_Default = 0,
        MarkInfoPos_Top = 1,
        MarkInfoPos_Bottom = 2,
        MarkInfoPos_Left = 3,
        MarkInfoPos_Right = 4,
    }
    /// <summary>
    /// 标记信息
    /// </summary>
    public struct MarkInfoParam
    {
        //全局参数
        public int G_DeviceColorMode;    //色彩模式
        /// <summary>
        /// Holds the LayoutElement ClipPath text unparsed.
        /// </summary>
        public string G_MediaBox;        //产品大小
        public string G_FontName;
        public int G_FontSize;      //标记字体大小

        //数字印版
        public int G_EnDigitalPress;             //总控数字印版产品
        //标准印刷标记
        public int S_Enable;                 //是否有标记标记
        /// <summary>
        /// Holds the string that FormatMarkComponent builds from the per-mark entries.
        /// </summary>
        public string S_stdinfo;             //标准印刷标记信息
    
        //附加印刷标记
        public int A_Enable;                 //是否有附加印刷标记
        /// <summary>
        /// Holds an ADDITIONALMARK_POS code, 0 to 4.
        /// </summary>
        public int A_MarkPos;                //附加标记位置
        public int A_EnFileInfo;             //启用文件信息
        public int A_EnCurrentTime;          //启用时间
        public int A_EnComments;             //启用备注
        public int A_EnColorBar;             //启用色标
        /// <summary>
        /// Holds the ColorBarScaleRate value, or 10 when that attribute is absent.
        /// </summary>
        public float A_ColorbarBox;          //色标大小
        public int A_EnRipInfo;              //启用创建图像文件
        /// <summary>
        /// ParseMark leaves this field, A_Seps, A_ComSpot and A_RipInfo at null.
        /// </summary>
        public string A_FileName;            //文件名
        public string A_Comments;            //作业备注
        public string A_Seps; //分色
        public string A_ComSpot;
        public string A_RipInfo;              //创建图像信息
        public int A_EnScrFileInfo;          //启用scr文件
        public string A_SrcFileInfo;         //scr文件信息
    }
}
