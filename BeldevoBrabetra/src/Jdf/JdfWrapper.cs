/*
 * Abstract base for per-JTP-type JDF handlers. Subclasses build minimal JDF, prepare a commit,
 * write parameter text into JDF, read it back, and resolve external links. The base class supplies
 * XML helpers and helpers that write INI-style "[Section]" and "key=value" lines to a TextWriter.
 * It also loads files under the server root (the JDF template, curve files, and a "_para.xml" list
 * file beside XMLLoc). PageRange, PageSplit and ExportInx are static, so they are shared by every
 * instance and thread; JTPExtension.Submit sets them under its lock for one preparation at a time.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;

using Beldevo.Collections;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Jdf;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.Jdf
{
    public abstract class JdfWrapper
    {
        /// <summary>
        /// Resolved once, when the type is first used, from the ISystemPath service; a server root
        /// that changes later is not picked up.
        /// </summary>
        public static string ServerPath = ExtPoint.Services.Find<ISystemPath>().ServerRoot;

        
        private string _path;  
        /// <summary>
        /// loadParamXml treats this as the full path of a ".xml" file.
        /// </summary>
        public string XMLLoc
        {
            get { return _path; }
            set { _path = value; }
        }

     
        public abstract XmlElement CreateMinimal();
        public abstract void PrepareCommit(XmlElement root, IEnumerable<IResource> res);
        public abstract void WriteJdf(string param, XmlElement root);  //writes parameter  to root
        public abstract string ReadJdf(XmlElement root);  //reads parameter from jdf

        /// <summary>
        /// Reads the whole stream as text for the abstract string overload; disposing the reader
        /// also closes the caller's stream.
        /// </summary>
        public void WriteJdf(Stream param, XmlElement root)
        {
            using (var stream = new StreamReader(param))
            {
                WriteJdf(stream.ReadToEnd(), root);
            }
        }

        /// <summary>
        /// Despite the name, this writes the parameter text read from root into the stream;
        /// disposing the writer flushes it and closes the caller's stream.
        /// </summary>
        public void ReadJdf(Stream param, XmlElement root)
        {
            using (var stream = new StreamWriter(param))
            {
                stream.Write(ReadJdf(root));
            }
        }

        public abstract void ResolveExtLink(XmlElement root, string JobPath);     //resolve external file link

        /// <summary>
        /// Root must have a ResourcePool child, or the second lookup throws on null.
        /// </summary>
        protected XmlElement GetCurrentChildNode(XmlElement root, string nodeName)
        {
            var currentResource = (XmlElement)root.SelectSingleNode("ResourcePool");
            return (XmlElement)currentResource.SelectSingleNode(nodeName);
        }

        /// <summary>
        /// Index is shared by reference with the caller so numbering continues across sections.
        /// Starting at 2, two Media and one FitMedia write Param2 to Param4 and leave Index at 5.
        /// MediaList is required, while FitMediaList is optional.
        /// </summary>
        private void responseMediaList(XmlElement paramRoot, TextWriter writer, ref int Index)
        {
            var node = paramRoot.SelectSingleNode("MediaList");
            var mediaList = node.SelectNodes("Media");

            foreach (XmlElement media in mediaList)
            {
                var param = "Media|Name=" + media.GetAttribute("Name") + "|Dimmension=" + media.GetAttribute("Dimmension");
                var info = string.Format("Param{0}=", Index) + param;
                writer.WriteLine(info);
                Index++;
            }

            node = paramRoot.SelectSingleNode("FitMediaList");
            if (node != null)
            {
                mediaList = node.SelectNodes("FitMedia");

                foreach (XmlElement media in mediaList)
                {
                    var param = "FitMedia|Name=" + media.GetAttribute("Name") + "|Dimmension=" + media.GetAttribute("Dimmension");
                    var info = string.Format("Param{0}=", Index) + param;
                    writer.WriteLine(info);
                    Index++;
                }
            }
        }

        private XmlElement loadParamXml()
        {
            var doc = new XmlDocFile();

            //去除.xml扩展名
            var path = XMLLoc.Substring(0, XMLLoc.Length - 4);
            path += "_para.xml";
            try
            {
                doc.Load(path);
            }
            catch
            {
                // responseParamList checks for a null root in case Raise returns without throwing,
                // since the empty document's DocumentElement is then null.
                ExceptionBase.Raise(ErrorNo.JdfLoadError, path);
            }
            return doc.DocumentElement;
        }

        /// <summary>
        /// Param1 is always the device type, so numbering starts at 2. The final "number" line is
        /// Index minus 1, which is the count of Param lines. Device, two media and three list
        /// entries leave Index at 7 and write number=6. The explicit "\n" plus WriteLine leaves a
        /// blank line after it.
        /// </summary>
        public void responseParamList(TextWriter writer, ArrayList list)
        {
            var paramroot = loadParamXml();

            if (paramroot == null)
            {
                writer.WriteLine("load list params failed");
                return;
            }

            var Index = 2;
            writer.WriteLine("[ListParams]");
            var deviceType = paramroot.GetAttribute("Device");
            writer.WriteLine("Param1=DeviceType=" + deviceType);
            responseMediaList(paramroot, writer, ref Index);

            foreach (string value in list)
            {
                responseInfoFromValue(paramroot, value, writer, ref Index);
            }            

            writer.WriteLine(string.Format("number={0}\n", (Index - 1)));
        }

        /// <summary>
        /// For a name such as "Ink", entries come from "Ink" children of an "InkList" element; if
        /// there is no such list, nothing is written and Index is unchanged.
        /// </summary>
        private void responseInfoFromValue(XmlElement paramRoot, string name, TextWriter writer, ref int Index)
        {
            var node = paramRoot.SelectSingleNode(name + "List");
            if (node == null)
            {
                return;
            }
            var nodeList = node.SelectNodes(name);
            foreach (XmlElement element in nodeList)
            {
                var param = name + "|Name=" + element.GetAttribute("Name") +
                    "|DisplayName=" + element.GetAttribute("DisplayName");

                var info = string.Format("Param{0}=", Index) + param;
                writer.WriteLine(info);
                Index++;
            }
        }
        

        /// <summary>
        /// A null node writes nothing, not even the section header; ID, Class and Status attributes
        /// are always left out.
        /// </summary>
        protected void WriteAttributes(TextWriter writer, XmlElement xmlNode, string sectionname)
        {
            if (xmlNode != null)
            {
                writer.WriteLine("[" + sectionname + "]");
                foreach (XmlAttribute attribute in xmlNode.Attributes)
                {
                    var aStr = attribute.LocalName;
                    if (aStr.Equals("ID") || aStr.Equals("Class") || aStr.Equals("Status"))
                    {
                        continue;
                    }
                    writer.WriteLine(attribute.LocalName + "=" + attribute.Value);
                }
            }
        }

       
        /// <summary>
        /// Joins attribute values in document order: a="1" b="2" with '/' gives "1/2", and an
        /// element with no attributes gives "". The string overload below does the same with a
        /// string delimiter.
        /// </summary>
        protected string GetAttrString(XmlElement element, char delimiter)
        {
            StringBuilder sb = new StringBuilder();
            int count = element.Attributes.Count;
            if (count >= 1)
            {
                XmlAttribute attr = (XmlAttribute)element.Attributes.Item(0);
                sb.Append(attr.Value);
                for (int i = 1; i < count; i++)
                {
                    attr = (XmlAttribute)element.Attributes.Item(i);
                    sb.Append(delimiter).Append(attr.Value);
                }
            }
            return sb.ToString();
        }

        protected string GetAttrString(XmlElement element, string delimiter)
        {
            StringBuilder sb = new StringBuilder();
            int count = element.Attributes.Count;
            if (count >= 1)
            {
                XmlAttribute attr = (XmlAttribute)element.Attributes.Item(0);
                sb.Append(attr.Value);
                for (int i = 1; i < count; i++)
                {
                    attr = (XmlAttribute)element.Attributes.Item(i);
                    sb.Append(delimiter).Append(attr.Value);
                }
            }
            return sb.ToString();
        }
      
        /// <summary>
        /// Returns the first match by ordinal, case-sensitive comparison, or null. A child without
        /// an ID attribute yields "", so it matches only an empty id.
        /// </summary>
        protected XmlElement GetChildNodeByID(XmlElement parentNode, string nodeName, string id)
        {
            XmlNodeList children = parentNode.SelectNodes(nodeName);
            foreach (XmlNode node in children)
            {
                XmlElement childElement = (XmlElement)node;
                string childId = childElement.GetAttribute("ID");
                if (childId.Equals(id))
                {
                    return childElement;
                }
            }
            return null;
        }

        protected void WriteLine(TextWriter writer, string info)
        {
            writer.WriteLine(info);
        }

        /// <summary>
        /// Loads the JDF template at ServerPath\Sysdata\JDF.xml; load errors go to
        /// ExceptionBase.Raise.
        /// </summary>
        public static XmlElement LoadJDFMinimal()
        {
            var doc = new XmlDocFile();
            var path = ServerPath + "\\Sysdata\\JDF.xml";
            try
            {
                doc.Load(path);
            }
            catch
            {
                ExceptionBase.Raise(ErrorNo.JdfLoadError, path);
            }
            return doc.DocumentElement;
        }

        /// <summary>
        /// A TuneCurve named "std" resolves to ServerPath\Resources\TuneCurve\std.xml. A missing
        /// file or a parse error returns null, with the parse error only written to debug output.
        /// Any other CurveType throws.
        /// </summary>
        public static XmlElement LoadCurve(CurveType type, string name)
        {
            XmlElement curverRoot = null;
            var path = ServerPath + "\\Resources\\";
            switch (type)
            {
                case CurveType.CalibrationCurve: path += "CalibrationCurve"; break;
                case CurveType.TuneCurve: path += "TuneCurve"; break;
                case CurveType.PressCurve: path += "PressCurve"; break;
                default: throw new Exception("Illeagl Argument Exception");
            }
            path += "\\";
            path += name;
            path += ".xml";

            if (!File.Exists(path)) return curverRoot;

            var doc = new XmlDocFile();
            try
            {
                doc.Load(path);
                curverRoot = doc.DocumentElement;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
            return curverRoot;
        }

        /// <summary>
        /// Appends a new JDF element with fixed ID, Version and Status and returns it; it does not
        /// check for an existing JDF child.
        /// </summary>
        protected XmlElement CreateJDFNode(XmlElement root)
        {
            var JDF = root.OwnerDocument.CreateElement("JDF");
            JDF.SetAttribute("ID", "JTP");
            JDF.SetAttribute("Version", "0.9");
            JDF.SetAttribute("Status", "waiting");
            return (XmlElement)root.AppendChild(JDF);
        }

        protected void WriteAttributes(TextWriter writer, XmlElement xmlNode, int index)
        {
            if (xmlNode != null)
            {
                foreach (XmlAttribute attri in xmlNode.Attributes)
                {
                    // The index is appended to each key, so Name with index 0 is written as
                    // Name0=value.
                    writer.WriteLine(attri.LocalName + index + "=" + attri.Value);
                }
            }
        }

        protected void WriteAttributes(TextWriter writer, XmlElement xmlNode)
        {
            if (xmlNode != null)
            {
                foreach (XmlAttribute attri in xmlNode.Attributes)
                {
                    writer.WriteLine(attri.LocalName + "=" + attri.Value);
                }
            }
        }

        /// <summary>
        /// Each Hashtable value is cast to string, so a non-string value throws
        /// InvalidCastException; a null table is ignored.
        /// </summary>
        protected virtual void SaveAttributes(XmlElement element, Hashtable table)
        {
            if (table != null)
            {
                foreach (string key in table.Keys)
                {
                    element.SetAttribute(key, (string)table[key]);
                }
            }
        }

        protected virtual void SaveAttributes(XmlElement element, Dictionary<string, string> table)
        {
            if (table != null)
            {
                foreach (string key in table.Keys)
                {
                    element.SetAttribute(key, table[key]);
                }
            }
        }

        /// <summary>
        /// Get-or-create: returns the first matching child, or appends a new empty one, so repeated
        /// calls do not add duplicates.
        /// </summary>
        protected XmlElement GetChildNode(XmlElement parentNode, string nodeName)
        {
            var node = (XmlElement)parentNode.SelectSingleNode(nodeName);
            if (node == null)
            {
                node = parentNode.OwnerDocument.CreateElement(nodeName);
                parentNode.AppendChild(node);
            }
            return node;
        }

        protected XmlElement CreateChildNode(XmlElement parentNode, string nodeName)
        {
            var node = parentNode.OwnerDocument.CreateElement(nodeName);
            parentNode.AppendChild(node);
            return node;
        }

        /// <summary>
        /// Writes a Number line followed by one line per element, such as Mark0=v1/v2, with that
        /// element's attribute values joined by '/'.
        /// </summary>
        protected void WriteNodeList(TextWriter writer, XmlNodeList nodeList)
        {
            writer.WriteLine("Number=" + nodeList.Count);
            for (var i = 0; i < nodeList.Count; i++)
            {
                var node = (XmlElement)nodeList.Item(i);
                writer.WriteLine(node.LocalName + i + "=" + GetAttrString(node, '/'));
            }
        }

        #region 保存曲线数据

        protected void SaveCurveNode(XmlElement parentNode, Hashtable table, CurveType type)
        {
            // RemoveAll clears both attributes and children, so Name and Path are set again
            // afterwards, and an empty name leaves the node with just those two.
            parentNode.RemoveAll();
            var curvename = (string)table["Name"];
            parentNode.SetAttribute("Name", curvename);
            var path = (string)table["Path"];
            parentNode.SetAttribute("Path", path);

            if (string.IsNullOrEmpty(curvename))
                return;

            var curverRoot = LoadCurve(type, curvename);
            if (curverRoot != null)
            {
                // The curve file must contain TransferCurveSet, and its child nodes must all be
                // elements, or the cast in the loop throws. Each child is copied with its
                // attributes only, not its own children.
                var curveNode = (XmlElement)curverRoot.SelectSingleNode("TransferCurveSet");
                parentNode.SetAttribute("DirectValue", curveNode.GetAttribute("DirectValue"));
                foreach (XmlElement child in curveNode.ChildNodes)
                {
                    var element = parentNode.OwnerDocument.CreateElement(child.LocalName);
                    foreach (XmlAttribute attri in child.Attributes)
                    {
                        element.SetAttribute(attri.LocalName, attri.Value);
                    }
                    parentNode.AppendChild(element);
                }
            }
        }

        protected void WriteCurveNode(XmlElement parentNode, TextWriter writer)
        {
            var nodeList = parentNode.SelectNodes("TransferCurve");
            writer.WriteLine("Number=" + nodeList.Count);
            for (var i = 0; i < nodeList.Count; i++)
            {
                var node = (XmlElement)nodeList.Item(i);
                var separation = node.GetAttribute("Separation");
                var spotCoror = node.GetAttribute("SpotColor");
                var info = node.GetAttribute("Info");
                var curve = node.GetAttribute("Curve");

                // A curve with Separation "Cyan" at position 0 is written as
                // TransferCurve0=(Cyan)/spot/info/curve, with the separation in parentheses.
                var sb = new StringBuilder("TransferCurve").Append(i).Append('=');
                sb.Append('(').Append(separation).Append(')').Append('/');
                sb.Append(spotCoror).Append('/').Append(info).Append('/');
                sb.Append(curve);

                writer.WriteLine(sb.ToString());
            }
        }

        #endregion

        protected void SaveStdMark(XmlElement node, string desc)
        {
            // desc needs at least six comma-separated fields in the order MarkType, MarkSize,
            // MarkPos, MarkBleed, MarkLineWidth, MarkLineOffset, as in "a,b,c,d,e,f". Extra fields
            // are ignored, and fewer than six throw IndexOutOfRangeException.
            var elems = desc.Split(',');
            node.SetAttribute("MarkType", elems[0]);
            node.SetAttribute("MarkSize", elems[1]);
            node.SetAttribute("MarkPos", elems[2]);
            node.SetAttribute("MarkBleed", elems[3]);
            node.SetAttribute("MarkLineWidth", elems[4]);
            node.SetAttribute("MarkLineOffset", elems[5]);
        }

        protected void SaveCustomMark(XmlElement root, string desc)
        {
        }

        /// <summary>
        /// Static, so one value is shared by every wrapper and thread; outside
        /// JTPExtension.Submit's lock a concurrent change is visible to any PrepareCommit running
        /// at that time.
        /// </summary>
        public static string PageRange { get; set; }
        public static int PageSplit { get; set; }
        public static string ExportInx { get; set; }
    }
}
