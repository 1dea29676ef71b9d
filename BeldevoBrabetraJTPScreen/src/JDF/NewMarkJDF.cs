/*
 * Builds a MarkInfoParam from a JDF XmlDocument describing printer marks. ParseMark reads the
 * FZ_MarkParams element, counts its FZ_Mark children and reads its EnableInfo flag; only when
 * marks exist or info is enabled does it fill the global color mode and font, then the
 * standard-mark list, then the additional info-mark flags. The private helpers turn JDF strings
 * into the integer values of GlobalData and ADDITIONALMARK_POS enums, falling back to a fixed
 * default on unknown text. Standard marks are each flattened into one space-separated string and
 * handed to GlobalFunction.FormatMarkComponent as an array.
 */
using System;
using System.Xml;
using Beldevo.PDFMark;
using Beldevo.Brabetra.JTP;

namespace Beldevo.Brabetra.JTP.Screen.JDF
{
    public static class NewMarkJDF
    {
        /// <summary>
        /// Returns the index of the first of the first 15 GlobalData.StdMarkList entries that
        /// matches case-insensitively; the list must hold at least 15 entries. A name matching
        /// entry 0 and a name matching nothing both return 0.
        /// </summary>
        static int GetStandardMarkType(string strMark)
        {
            int i;
            for (i = 0; i < 15; i++)
            {
                if (String.Compare(strMark, GlobalData.StdMarkList[i], true) == 0)
                {
                    break;
                }
            }
            if(i == 15)
            {
                i = 0; //unknown
            }
            return i;
        }

        /// <summary>
        /// Matching is case-sensitive and exact; "CMY", "RGBK" and "N" are treated as CMYK, and any
        /// other string, including "rgb", returns 0.
        /// </summary>
        static int GetColorMode(string strColorMode)
        {
            GlobalData.DEVICECOLORMODE colormode = 0;
            if(strColorMode=="CMYK" || strColorMode == "CMY" || strColorMode == "RGBK" || strColorMode == "N")
            {
                colormode = GlobalData.DEVICECOLORMODE.DEVCOLORMODE_CMYK;
            }
            else if( strColorMode == "RGB")
            {
                colormode = GlobalData.DEVICECOLORMODE.DEVCOLORMODE_RGB;
            }

            return (int)colormode;
        }
        /// <summary>
        /// Case-insensitive; anything other than the four listed words, including an empty
        /// attribute, gives the bottom position.
        /// </summary>
        static int GetStandardMarkPos(string pos)
        {
            GlobalData.STANDARDMARK_POS markpos = GlobalData.STANDARDMARK_POS.MARK_POS_BOTTOM;
            if (String.Compare(pos, "top", true) == 0)
            {
                markpos = GlobalData.STANDARDMARK_POS.MARK_POS_UP;
            }
            else if (String.Compare(pos, "middle", true) == 0)
            {
                markpos = GlobalData.STANDARDMARK_POS.MARK_POS_MIDDLE;
            }
            else if (String.Compare(pos, "edge", true) == 0)
            {
                markpos = GlobalData.STANDARDMARK_POS.MARK_POS_OTHER;
            }
            else if (String.Compare(pos, "bookmiddle", true) == 0)
            {
                markpos = GlobalData.STANDARDMARK_POS.MARK_POS_MID;
            }
            return (int)markpos;
        }
        /// <summary>
        /// Unrecognized or empty text yields the top position, not the Default member.
        /// </summary>
        static int GetAdditionalMarkPos(string pos)
        {
            ADDITIONALMARK_POS adpos = ADDITIONALMARK_POS.MarkInfoPos_Top;
            if (String.Compare(pos, "Default", true) == 0)
            {
                adpos = ADDITIONALMARK_POS.MarkInfoPos_Default;
            }
            else if (String.Compare(pos, "Bottom", true) == 0)
            {
                adpos = ADDITIONALMARK_POS.MarkInfoPos_Bottom;
            }
            else if (String.Compare(pos, "Left", true) == 0)
            {
                adpos = ADDITIONALMARK_POS.MarkInfoPos_Left;
            }
            else if (String.Compare(pos, "Right", true) == 0)
            {
                adpos = ADDITIONALMARK_POS.MarkInfoPos_Right;
            }
            return (int)adpos;
        }

        static void ParseGlobalMark(XmlDocument doc, ref MarkInfoParam param)
        {
            XmlElement root = doc.DocumentElement;
            XmlElement nodeTemp;
            nodeTemp = root.SelectSingleNode(".//ColorantControl") as XmlElement;
            // Drops the first six characters of the color model, so "DeviceCMYK" becomes "CMYK"
            // and "DeviceN" becomes "N"; the attribute must be at least six characters long.
            string attr = nodeTemp.GetAttribute("ProcessColorModel").Remove(0,6);
            param.G_DeviceColorMode = GetColorMode(attr);

            nodeTemp = root.SelectSingleNode(".//FZ_MarkParams") as XmlElement;
            // With info disabled a fixed SimHei 8 font is used; with it enabled, wordSize defaults
            // to 12 when absent.
            bool bpos = TicketJDF.PropBool(nodeTemp, "EnableInfo");
            if (bpos)
            {
                param.G_FontName = nodeTemp.GetAttribute("InfoFont");
                param.G_FontSize = nodeTemp.JDFInt("wordSize", 12);
            }
            else
            {
                param.G_FontName = "SimHei";
                param.G_FontSize = 8;
            }

            // Clamps the font size to a minimum of 6, so a wordSize of 4 ends up as 6.
            if (param.G_FontSize < 6)
            {
                param.G_FontSize = 6;
            }
        }

        static void ParseStandardMark(XmlElement node, ref MarkInfoParam param)
        {
             param.S_Enable = 1;

            XmlNodeList list = node.SelectNodes(".//FZ_Mark");
            // Sized to the mark count, so every FZ_Mark found by the XPath gets exactly one entry.
            string[] strList = new string[list.Count];
            int r = 0;
            foreach (XmlElement elem in list)
            {
                int type = GetStandardMarkType(elem.GetAttribute("MarkType"));
                int pos = GetStandardMarkPos(elem.GetAttribute("MarkPos"));
                float lwidth = elem.JDFFloat("MarkLineWidth");
                // Each mark becomes "type pos width size offset bleed"; size, offset and bleed are
                // copied as raw attribute text, and an absent attribute becomes an empty field.
                string stype = string.Format("{0} {1} {2}",type,pos,lwidth);
                string stdsize = elem.GetAttribute("MarkSize");
                string offset = elem.GetAttribute("MarkLineOffset");
                string bleed = elem.GetAttribute("MarkBleed");
                strList[r++] = string.Format("{0} {1} {2} {3}", stype, stdsize, offset, bleed);
            }
            param.S_stdinfo = GlobalFunction.FormatMarkComponent(strList);
        }

        static void ParseAdditionalMark(XmlElement node, ref MarkInfoParam param)
        {
          
            param.A_Enable = 1;

            // InfoType is hexadecimal bit flags; "1D" (0x1D) enables file info, color bar,
            // comments and RIP info but not current time.
            int tempinfo = Convert.ToInt32( node.GetAttribute("InfoType"),16);
            param.A_EnFileInfo = (tempinfo & 0x1) > 0 ? 1 : 0; ;
            param.A_EnCurrentTime = (tempinfo & 0x2) > 0 ? 1 : 0; ;
            param.A_EnColorBar = (tempinfo & 0x04) > 0 ? 1 : 0; ;
            param.A_EnComments = (tempinfo & 0x08) > 0 ? 1 : 0; ;
            param.A_EnRipInfo = (tempinfo & 0x10) > 0 ? 1 : 0; ;

            // A color bar scale of 10 is used unless ColorBarScaleRate is present and non-empty.
            param.A_ColorbarBox = 10f;
            string scale = node.GetAttribute("ColorBarScaleRate");
            if (!string.IsNullOrEmpty(scale))
            {
                param.A_ColorbarBox = node.JDFFloat("ColorBarScaleRate");
            }

            param.A_Comments = node.GetAttribute("Comment");
            param.A_MarkPos = GetAdditionalMarkPos(node.GetAttribute("InfoPos"));
            param.A_EnScrFileInfo = 0;
            param.A_SrcFileInfo = "TEST:1234567890_Brabetra";
        }

        public static MarkInfoParam ParseMark(XmlDocument doc)
        {
            MarkInfoParam param = new MarkInfoParam();
            XmlElement root = doc.DocumentElement;
          
            XmlElement paramElemeT;
            paramElemeT = root.SelectSingleNode(".//FZ_MarkParams") as XmlElement;
            bool bpos = TicketJDF.PropBool(paramElemeT, "EnableInfo");
            // The same descendant search that ParseStandardMark later iterates, so the count here
            // equals its array length.
            int nstd = paramElemeT.SelectNodes(".//FZ_Mark").Count;

            // When there are no marks and info is disabled, the parameter is returned exactly as
            // constructed, with neither enable flag set.
            if (nstd != 0 || bpos)
            {
                //获取全局参数
                ParseGlobalMark(doc, ref param);
                if (nstd != 0)
                {
                    ParseStandardMark(paramElemeT, ref param);
                }
                if (bpos)
                {
                    ParseAdditionalMark(paramElemeT, ref param);
                }
            }

            return param;
        }
    }
}
