/*
 * Reads a surface layout XML file whose root element is Surface and answers queries about it.
 * Surface-level attributes are parsed on demand from the root, while GetNodeList and GetPageIDList
 * search its enabled Element descendants. Missing or malformed required attributes make the int,
 * bool and enum parsers throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Process.Compose.Contract;

namespace Beldevo.Brabetra.Process
{
    public class ParseSurfaceXml
    {
        private XmlDocument _doc;
        private XmlElement _xmSurface;

        public ParseSurfaceXml(string strXmlPath)
        {
            _doc = new XmlDocument();
            _doc.Load(strXmlPath);
            // The path is relative to the document, so the root element itself must be named
            // Surface; otherwise _xmSurface is null and every later call fails.
            _xmSurface = (XmlElement)_doc.SelectSingleNode("Surface");
        }

        public float GetWidth()
        {
            return _xmSurface.JDFFloat("Width");
        }

        public float GetHeight()
        {
            return _xmSurface.JDFFloat("Height");
        }

        /// <summary>
        /// PreviewImageResolution is required: an absent attribute reads as an empty string, and
        /// int.Parse then throws.
        /// </summary>
        public int GetDPI()
        {
            return int.Parse(_xmSurface.GetAttribute("PreviewImageResolution"));
        }

        public bool IsPreSep()
        {
            return bool.Parse(_xmSurface.GetAttribute("PreSep"));
        }

        public string GetTplName()
        {
            return _xmSurface.GetAttribute("TplName");
        }

        /// <summary>
        /// Returns false when ExtProperties or its OverrideOriginal property is absent, or when the
        /// value is not a boolean; those failures are swallowed.
        /// </summary>
        public bool GetOverrideOriginal()
        {
            XmlNode xmTmp = _xmSurface.SelectSingleNode(".//ExtProperties");
            if(xmTmp != null)
            {
                try
                {
                    XmlElement xmCc = (XmlElement)xmTmp.SelectSingleNode(".//Property[@Name=\"OverrideOriginal\"]");
                    return bool.Parse(xmCc.GetAttribute("Value"));
                }
                catch (Exception)
                {
                }
            }
            return false;
        }


        /// <summary>
        /// Matches Element nodes at any depth whose Enabled is exactly "true", of every Type, in
        /// document order.
        /// </summary>
        public XmlNodeList GetNodeList()
        {
            return _xmSurface.SelectNodes(".//Element[@Enabled=\"true\"]");
        }

        /// <summary>
        /// Unlike GetNodeList, only PageContent elements count here, so pages under CustomMark or
        /// ImposeMark are left out. Duplicate ResIDs are kept.
        /// </summary>
        public List<int> GetPageIDList()
        {
            List<int> pageListID = new List<int>();
            XmlNodeList pageIDs = _xmSurface.SelectNodes(".//Element[@Enabled=\"true\"][@Type=\"PageContent\"]//PDFPage");
            foreach (XmlNode node in pageIDs)
            {
                int nID = int.Parse(((XmlElement)node).GetAttribute("ResID"));
                pageListID.Add(nID);
            }
            return pageListID;
        }

        /// <summary>
        /// Uses the attribute text as written, not the parsed floats; Width "595.3" and Height
        /// "841.9" give "0 0 595.3 841.9".
        /// </summary>
        public string BuildSurfaceBox()
        {
            return string.Format(CultureInfo.InvariantCulture, "0 0 {0} {1}", _xmSurface.GetAttribute("Width"), _xmSurface.GetAttribute("Height"));
        }

        /// <summary>
        /// SigNo, SheetNo, EnableProofLine and Type are required. Side counts as back only for two
        /// exact labels; any other value, including none, means front. Type must match a
        /// SurfaceType name exactly.
        /// </summary>
        public SurfaceAttr GetSurfaceAttr(int nNodeID)
        {
            SurfaceAttr attr = new SurfaceAttr();
            attr.nodeID = nNodeID;
            attr.strOrigiName = _xmSurface.GetAttribute("Name");
            attr.sigNo = int.Parse(_xmSurface.GetAttribute("SigNo"));
            attr.sheetNo = int.Parse(_xmSurface.GetAttribute("SheetNo"));
            attr.bProofLine = bool.Parse(_xmSurface.GetAttribute("EnableProofLine"));

            string strSide = _xmSurface.GetAttribute("Side");
            attr.isBack = (strSide == "BACK" || strSide == "背面");
            attr.fWidth = GetWidth();
            attr.fHeight = GetHeight();
            attr.strSurfaceName = Stock.Surface.BuildComposeName(attr.strOrigiName, attr.nodeID, attr.sigNo, attr.sheetNo, attr.isBack);
            attr.sType = (SurfaceType)Enum.Parse(typeof(SurfaceType), _xmSurface.GetAttribute("Type"));
            return attr;
        }

        /// <summary>
        /// Returns null without ExtProperties. When it is present, all six properties must exist
        /// and parse, or a NullReferenceException or FormatException propagates.
        /// </summary>
        public SurfaceExtInfo GetSurfaceExtInfo()
        {
            XmlNode xmlNode = _xmSurface.SelectSingleNode(".//ExtProperties");
            if(xmlNode != null)
            {
                bool bOverride = bool.Parse(((XmlElement)xmlNode.SelectSingleNode(".//Property [@Name=\"OverrideOriginal\"]")).GetAttribute("Value"));
                int nGanging = int.Parse(((XmlElement)xmlNode.SelectSingleNode(".//Property [@Name=\"GangingNodeID\"]")).GetAttribute("Value"));
                int nImpose = int.Parse(((XmlElement)xmlNode.SelectSingleNode(".//Property [@Name=\"ImposeNodeID\"]")).GetAttribute("Value"));
                int nJob = int.Parse(((XmlElement)xmlNode.SelectSingleNode(".//Property [@Name=\"JobID\"]")).GetAttribute("Value"));
                int nSurface = int.Parse(((XmlElement)xmlNode.SelectSingleNode(".//Property[@Name=\"SurfaceID\"]")).GetAttribute("Value"));
                string strOutSurfaceName = ((XmlElement)xmlNode.SelectSingleNode(".//Property[@Name=\"SurfaceName\"]")).GetAttribute("Value");
                SurfaceExtInfo info = new SurfaceExtInfo()
                {
                    GangingNodeID = nGanging,
                    ImposeNodeID = nImpose,
                    JobID = nJob,
                    SurfaceID = nSurface,
                    SurfaceName = strOutSurfaceName,
                    OverrideOriginal = bOverride
                };
                return info;
            }
            return null;
        }
    }
}
