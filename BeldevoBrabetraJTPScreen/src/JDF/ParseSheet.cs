/*
 * Reads a JDF imposition document into sheet faces whose pages point back to the page and mark
 * layout elements. Init runs from the constructor. It collects the in_Page and in_Mark
 * LayoutElement lists. If the file has no LayoutLink, it builds and saves a layout with one Sheet
 * per page. It then caches every Sheet/Surface and reads the proof-line switch. GetSheet and
 * FaceList turn each cached surface into a SheetFace, resolving each ContentObject or MarkObject
 * through its Ord index into those lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Beldevo.Collections;
using Beldevo.Brabetra.JTP.Screen.Plugin;

namespace Beldevo.Brabetra.JTP.Screen.JDF
{
    /// <summary>
    /// 解析结构树
    /// </summary>
    public class ParseSheet
    {
        public readonly XmlDocument Doc;
        public readonly string JdfFile;

        /// <summary>
        /// ContentObject and MarkObject entries use their Ord attribute to index these
        /// LayoutElement lists. _marks stays null when the document has no in_Mark RunList.
        /// </summary>
        private XmlNodeList _pages;
        private XmlNodeList _marks;
        private XmlNodeList _faces;

        /// <summary>
        /// 是否需要输出参考线
        /// </summary>
        private bool outputProofLine = true;

        /// <summary>
        /// Parsing starts in the constructor, so the file at jdf may already have been rewritten
        /// when the object is returned.
        /// </summary>
        public ParseSheet(XmlDocument doc,string jdf)
        {
            Doc = doc;
            JdfFile = jdf;
            Init();
        }

        public XmlElement DocElement
        {
            get { return Doc.DocumentElement; }
        }

        private void Init()
        {
            XmlNode ndPage, ndMark;
            // The in_Page RunList is required, because SelectNodes on a missing node throws.
            ndPage = DocElement.SelectSingleNode(".//RunList[@ID='in_Page']");
            _pages = ndPage.SelectNodes(".//LayoutElement");

            ndMark = DocElement.SelectSingleNode(".//RunList[@ID='in_Mark']");
            if (ndMark != null)
            {
                _marks = ndMark.SelectNodes(".//LayoutElement");
            }


            // A document without any LayoutLink gets one generated from the page list. This step
            // must follow the _pages lookup, which BuildSign reads, and come before the surface
            // query so that the generated surfaces are found.
            if (DocElement.SelectNodes(".//LayoutLink").Count == 0)
            {
                BuildLayout(Doc, JdfFile);
            }
            _faces = DocElement.SelectNodes(".//Sheet/Surface");
            // ImageSetterParams must exist. FZ_CheckLine overrides the default only when
            // bool.TryParse accepts it ("true" or "false" in any case); a missing or other value
            // keeps proof lines on.
            var xlImageSetter = (XmlElement)DocElement.SelectSingleNode(".//ResourcePool/ImageSetterParams");
            bool proof;
            if (bool.TryParse(xlImageSetter.GetAttribute("FZ_CheckLine"), out proof))
                outputProofLine = proof;
        }

        /// <summary>
        /// Adds an output LayoutLink to Layout0 in the first ResourceLinkPool. It places a new
        /// ResourcePool holding Layout0 and its Signature before the children of the first JDF
        /// element below the root, then saves to jdf, so the next load skips this step.
        /// </summary>
        private void BuildLayout(XmlDocument doc, string jdf)
        {
            XmlNode ndRslPool = DocElement.SelectSingleNode(".//ResourceLinkPool");
            XmlElement xlLayout = doc.CreateElement("LayoutLink");
            xlLayout.SetAttribute("rRef", "Layout0");
            xlLayout.SetAttribute("Usage", "output");
            xlLayout.SetAttribute("CombinedProcessType", "Imposition");
            ndRslPool.AppendChild(xlLayout);

            XmlNode ndPool = doc.CreateElement("ResourcePool");
            var xlLayout0 = doc.CreateElement("Layout");
            xlLayout0.SetAttribute("ID", "Layout0");
            xlLayout0.SetAttribute("Class", "Parameter");
            xlLayout0.SetAttribute("Status", "available");

            var xlSign = doc.CreateElement("Signature");
            BuildSign(doc, xlSign, _pages);

            xlLayout0.AppendChild(xlSign);
            ndPool.AppendChild(xlLayout0);

            XmlNode jdfnode = DocElement.SelectSingleNode(".//JDF");
            jdfnode.PrependChild(ndPool);

            Doc.Save(jdf);
        }

        /// <summary>
        /// 根据页面列表构建Signature内容
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="xlSign"></param>
        /// <param name="pageList"></param>
        private static void BuildSign(XmlDocument doc, XmlElement xlSign, XmlNodeList pageList)
        {
            // Each page becomes one Sheet with a single Front Surface holding one ContentObject.
            // Its Ord is the loop index, which ReadPlaceObj later uses to find this same page in
            // the in_Page list.
            for (var i = 0; i < pageList.Count; i++)
            {
                var xlPlace = (XmlElement)pageList[i];
                var xlPdfFile = (XmlElement)xlPlace.SelectSingleNode(".//FileSpec");
                string pdfFile = xlPdfFile.GetAttribute("FileName");
                // Keeps the text after the last backslash: "C:\jobs\card.pdf" gives "card.pdf",
                // and with no backslash the whole string is kept.
                string baseName = pdfFile.Substring(pdfFile.LastIndexOf('\\') + 1);
                string fileSize;
                // The page's ClipPath is copied unchanged into both the Surface contents box and
                // the ContentObject clip box.
                fileSize = xlPlace.GetAttribute("ClipPath");
                var xlSheet = doc.CreateElement("Sheet");// 每个PDF页对应 RIP中的Sheet

                xlSheet.SetAttribute("Name", baseName);
                xlSheet.SetAttribute("LockOrigins", "false");
                string name = baseName;
                int pos = baseName.LastIndexOf('.');
                if (pos >= 0) name = baseName.Substring(0, pos);
                int nResID = int.Parse(xlPlace.GetAttribute("ResID"));
                var resService = ExtPoint.Services.Find<IResourceService>();
                // For a multi-page resource, the FZ_PageNo is appended zero-padded to four digits,
                // so page 3 of "card" becomes "card_p0003".
                if (resService.MultiPage(nResID))
                {
                    var s = xlPlace.GetAttribute("FZ_PageNo");
                    if (!string.IsNullOrEmpty(s))
                        name = string.Format("{0}_p{1:D4}", name, int.Parse(s));
                }
                var xlSurface = doc.CreateElement("Surface");//每个PDF页的参考线对应 RIP中的Surface
                xlSurface.SetAttribute("Name", name);
                xlSurface.SetAttribute("SurfaceContentsBox", fileSize);
                xlSurface.SetAttribute("Side", "Front");

                var xlConObj = doc.CreateElement("ContentObject");//每个本PDF页对应 RIP中的ContentObject
                xlConObj.SetAttribute("ClipBox", fileSize);
                xlConObj.SetAttribute("Ord", string.Format("{0}", i));
                xlConObj.SetAttribute("CTM", "1 0 0 1 0 0");

                xlSurface.AppendChild(xlConObj);
                xlSheet.AppendChild(xlSurface);
                xlSign.AppendChild(xlSheet);
            }
        }

        /// <summary>
        /// PlaceObject -> FileSpec(Spot Separation) -> Page Number
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        private static SheetPage ReadPlaceObj(XmlElement obj, XmlNodeList elements, bool isDoc)
        {
            // Returns null when the referenced FileSpec has an empty FileName; GetSheet drops such
            // entries.
            SheetPage page = new SheetPage();
            page.IsDoc = isDoc;
            page.ClipBox = obj.JDFFloatArray("ClipBox");
            page.CTM = obj.JDFFloatArray("CTM");
            // Ord indexes the given list: ContentObject entries resolve against pages and
            // MarkObject entries against marks.
            int ord = int.Parse(obj.GetAttribute("Ord"));
            var pageref = (XmlElement)elements[ord];
            var pdf = (XmlElement)pageref.SelectSingleNode("FileSpec");
            page.PathName = pdf.GetAttribute("FileName");
            if (page.PathName.Length == 0) return null;
            page.BBox = pageref.JDFFloatArray("ClipPath");
            var pageNo = pageref.GetAttribute("FZ_PageNo");
            if (!string.IsNullOrEmpty(pageNo))
                page.PageNo = int.Parse(pageNo) - 1;

            page.SepList = pageref.SelectNodes("SeparationSpec").Cast<XmlElement>().Select(e => e.GetAttribute("SeparationName")).ToArray();
            string str = pdf.GetAttribute("PDFVersion");
            if (!string.IsNullOrEmpty(str)) page.PDFVersion = int.Parse(str);

            return page;
        }
        #region 公共方法

        /// <summary>
        /// 面的数量
        /// </summary>
        /// <returns></returns>
        public int FaceCount()
        {
            return _faces.Count;
        }

        /// <summary>
        /// Lazy: each enumeration calls GetSheet again and yields new SheetFace objects.
        /// </summary>
        public IEnumerable<SheetFace> FaceList()
        {
            for (int i = 0; i < FaceCount(); i++)
            {
                yield return GetSheet(i);
            }
        }

        /// <summary>
        /// 获取指定上版面的信息
        /// </summary>
        /// <param name="inx"></param>
        /// <returns></returns>
        public SheetFace GetSheet(int inx)
        {
            XmlElement xlSurface;
            SheetFace sheet;
            xlSurface = (XmlElement)_faces[inx];

            sheet = new SheetFace();
            sheet.FaceName = xlSurface.GetAttribute("Name");
            sheet.SideName = xlSurface.GetAttribute("Side");
            // A surface with a following sibling node pairs with the next index; otherwise one
            // with a preceding sibling pairs with the previous index. With Front at 4 and Back at
            // 5, Front gets 5 and Back gets 4. A lone surface, as BuildSign creates, leaves
            // OppositeSide unset.
            if (xlSurface.NextSibling != null)
                sheet.OppositeSide = inx + 1;
            else if (xlSurface.PreviousSibling != null)
                sheet.OppositeSide = inx - 1;
            sheet.BBox = xlSurface.JDFFloatArray("SurfaceContentsBox");
            var pls = xlSurface.SelectNodes(".//ContentObject");
            var mrks = xlSurface.SelectNodes(".//MarkObject");
            // Document pages come first, then marks, and null results are dropped. When proof
            // lines are off, entries whose file name ends in "_proofline.pdf" (any case) are also
            // removed.
            if (outputProofLine) sheet.Pages = pls.Cast<XmlElement>().Select(e => ReadPlaceObj(e, _pages, true))
                .Concat(mrks.Cast<XmlElement>().Select(e => ReadPlaceObj(e, _marks, false))).Where(e => e != null).ToArray();
            else sheet.Pages = pls.Cast<XmlElement>().Select(e => ReadPlaceObj(e, _pages, true))
                .Concat(mrks.Cast<XmlElement>().Select(e => ReadPlaceObj(e, _marks, false)))
                .Where(e => e != null && !e.PathName.EndsWith("_proofline.pdf", StringComparison.CurrentCultureIgnoreCase)).ToArray();
            return sheet;
        }

        #endregion
    }
}
