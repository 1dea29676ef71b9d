/// <summary>
/// 临时填写的JDF解析代码，没有加错误处理
/// </summary>

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Beldevo.Brabetra.Process.Impo
{
    /// <summary>
    /// Parses an imposition JDF file into LAYOUT and PAGE_LIST structures. Load must run first to
    /// set root, then TranslateJDF fills the layout and mark list that GetLayout, GetMarkList and
    /// LayoutGetTotalPage read back.
    /// </summary>
    public class PrePSJDFTranslate
    {
        /// <summary>
        /// Replaced by the root element's namespace in TranslateJDF; every later element lookup is
        /// qualified with it.
        /// </summary>
        XNamespace nameSpace = XNamespace.None;

        /// <summary>
        /// Read from the root Version attribute; values above 1.2 switch signature and sheet lookup
        /// to nested Layout elements.
        /// </summary>
        double version = 1.0f;

        /// <summary>
        /// Set by Load; TranslateJDF reads everything from this element.
        /// </summary>
        XElement root;

        /// <summary>
        /// Only the file name without its directory; used as the file name of a run list entry that
        /// has no FileSpec URL.
        /// </summary>
        String m_strJDFFileName;

        /// <summary>
        /// Filled by TranslateJDF; stays at its default until then.
        /// </summary>
        LAYOUT m_pLayout;

        /// <summary>
        /// One entry per RunList page range, built at the end of TranslateJDF; GetMarkList expands
        /// it per page.
        /// </summary>
        PAGE_LIST m_pMarkList;

        /// <summary>
        /// Any exception from loading or parsing the XML is swallowed and reported as false; root
        /// then keeps whatever it held before.
        /// </summary>
        public bool Load(string FileName)
        {
            try
            {

                var doc = XDocument.Load(FileName);
                root = doc.Root;

                m_strJDFFileName = Path.GetFileName(FileName);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取Layout
        /// </summary>
        /// <returns></returns>
        public LAYOUT GetLayout()
        {
            return m_pLayout;
        }

        /// <summary>
        /// 获取排版的关联文件，比如PDF
        /// </summary>
        /// <returns></returns>
        public PAGE_RANGE[] GetMarkList()
        {
            // Turns each stored range into one entry per page, copying the file name, box and
            // separation data. For example lStart 3 and lEnd 5 give three entries with PageNo 3, 4
            // and 5.
            List<PAGE_RANGE> markList = new List<PAGE_RANGE>();
            for (int i = 0; i < m_pMarkList.lPageRangeNum; i++)
            {
                // The difference is one less than the page count, hence the num + 1 loop bound; if
                // lEnd is below lStart, no entry is added for that range.
                var num = m_pMarkList.pPageRangeArray[i].PageRange.lEnd - m_pMarkList.pPageRangeArray[i].PageRange.lStart;
                for (int j = 0; j < num + 1; j++)
                {
                    markList.Add(new PAGE_RANGE()
                    {
                        bstrFileName = m_pMarkList.pPageRangeArray[i].bstrFileName,
                        BoundingBox = m_pMarkList.pPageRangeArray[i].BoundingBox,
                        lSepNum = m_pMarkList.pPageRangeArray[i].lSepNum,
                        pbstrSepName = m_pMarkList.pPageRangeArray[i].pbstrSepName,
                        PageNo = m_pMarkList.pPageRangeArray[i].PageRange.lStart + j
                    });
                }
            }
            return markList.ToArray();
        }

        /// <summary>
        /// 获取layout里的页面总数
        /// </summary>
        /// <returns></returns>
        public long LayoutGetTotalPage()
        {
            // Counts content objects rather than document pages: each ContentObject on a front or
            // back surface adds one.
            if (m_pLayout.pSignatureArray == null)
            {
                return 0;
            }

            long totalPage = 0;
            for (int i = 0; i < m_pLayout.lSignatureNum; i++)
            {
                for (int j = 0; j < m_pLayout.pSignatureArray[i].lSheetNum; j++)
                {
                    // A surface whose content array is null was never filled from a Front or Back
                    // element, so it adds nothing.
                    if (m_pLayout.pSignatureArray[i].pSheetArray[j].pFrontSurface.pContentObjArray != null)
                    {
                        totalPage += m_pLayout.pSignatureArray[i].pSheetArray[j].pFrontSurface.lContentNum;
                    }
                    if (m_pLayout.pSignatureArray[i].pSheetArray[j].pBackSurface.pContentObjArray != null)
                    {
                        totalPage += m_pLayout.pSignatureArray[i].pSheetArray[j].pBackSurface.lContentNum;
                    }
                }
            }
            return totalPage;
        }

        /// <summary>
        /// 把当前实例的JDF解析出来的数据填充到排版结构体中（配合后续流程）
        /// </summary>
        public int TranslateJDF()
        {
            // Returns 0 on success and 1 when no Layout is found or the RunList data can't be
            // reached.
            nameSpace = root.Name.Namespace;
            XElement resourcePool = root.Element(nameSpace + "ResourcePool");
            // When the root ResourcePool has no Layout, the first child JDF node whose
            // ResourcePool holds a Layout is used instead.
            if (resourcePool.Element(nameSpace + "Layout") == null)
            {
                resourcePool = root.Elements(nameSpace + "JDF").Where(l => l.Element(nameSpace + "ResourcePool").Element(nameSpace + "Layout") != null).Select(l => l.Element(nameSpace + "ResourcePool")).FirstOrDefault();
            }
            // Parsed before any Signature or Sheet lookup, since those depend on the version.
            version = Convert.ToDouble(root.Attribute(("Version")).Value);

            var Layout = resourcePool.Element(nameSpace + "Layout");
            if (Layout == null)
            {
                return 1;
            }

            //此处补填RunList的属性，用于获取对应PDFURL
            m_pLayout = new LAYOUT();
            // This RunList is used only as a position marker: the page ranges are read from the
            // node right after it.
            var Element = resourcePool.Element(nameSpace + "RunList");
            // Page offset from an SSi ExternalImpositionTemplateDelivery; each signature that has
            // one overwrites it, so the last value found is added to every run list range.
            long StartPage = 0;

            var Signatures = Layout.Elements(nameSpace + "Signature");
            // Above version 1.2, signatures and sheets are read as nested Layout elements instead
            // of Signature and Sheet elements.
            if (version > 1.2)
            {
                Signatures = Layout.Elements(nameSpace + "Layout");
            }
            var numSignatures = Signatures.Count();
            if (numSignatures == 0)
            {
                m_pLayout.lSignatureNum = 0;
                m_pLayout.pSignatureArray = null;
            }
            else
            {
                m_pLayout.lSignatureNum = numSignatures;
                m_pLayout.pSignatureArray = new SIGNATURE[numSignatures];
            }

            // Index into pSignatureArray, kept in step with the foreach order of Signatures.
            int ind_num = 0;
            foreach (XElement Sp in Signatures)
            {
                var Sheets = Sp.Elements(nameSpace + "Sheet");
                if (version > 1.2)
                {
                    Sheets = Sp.Elements(nameSpace + "Layout");
                }
                var templateInstances = Sp.Elements(nameSpace + "ExternalImpositionTemplate");
                if (templateInstances.Count() > 0)
                {
                    var templateInstance = templateInstances.ElementAt(0);
                    // The delivery element and its StartPage attribute are looked up in the
                    // namespace bound to the SSi prefix.
                    XNamespace ssi = templateInstance.GetNamespaceOfPrefix("SSi");
                    var templateDeliverys = templateInstance.Elements(ssi + "ExternalImpositionTemplateDelivery");
                    if (templateDeliverys.Count() > 0)
                    {
                        var templateDelivery = templateDeliverys.ElementAt(0);
                        StartPage = Convert.ToInt32(templateDelivery.Attribute(ssi + "StartPage").Value);
                    }
                }
                var numSheets = Sheets.Count();
                if (numSheets == 0)
                {
                    m_pLayout.pSignatureArray[ind_num].lSheetNum = 0;
                    m_pLayout.pSignatureArray[ind_num].pSheetArray = null;
                }
                else
                {
                    m_pLayout.pSignatureArray[ind_num].lSheetNum = numSheets;
                    m_pLayout.pSignatureArray[ind_num].pSheetArray = new SHEET[numSheets];
                }
                int ind_Sheet = 0;
                foreach (var Sheet in Sheets)
                {
                    // Every child of a sheet is taken as a surface and sorted by its Side
                    // attribute; values other than Front and Back are skipped. If two children
                    // share a side, the later one replaces the earlier.
                    var Surfaces = Sheet.Elements();
                    var numSurface = Surfaces.Count();
                    if (numSurface > 0)
                    {
                        foreach (var Surface in Surfaces)
                        {
                            if (Surface.Attribute("Side").Value == "Front")
                            {
                                m_pLayout.pSignatureArray[ind_num].pSheetArray[ind_Sheet].pFrontSurface = new SURFACE();
                                m_pLayout.pSignatureArray[ind_num].pSheetArray[ind_Sheet].pFrontSurface.eSurfaceSide = SURFACE_SIDE.FRONT;
                                // Set whenever a sheet gets either side, so it is true for any
                                // sheet with at least one surface.
                                m_pLayout.pSignatureArray[ind_num].pSheetArray[ind_Sheet].bLockOrigins = true;
                                SetSurfaceProperty(ref m_pLayout.pSignatureArray[ind_num].pSheetArray[ind_Sheet].pFrontSurface, Surface);
                            }
                            if (Surface.Attribute("Side").Value == "Back")
                            {
                                m_pLayout.pSignatureArray[ind_num].pSheetArray[ind_Sheet].pBackSurface = new SURFACE();
                                m_pLayout.pSignatureArray[ind_num].pSheetArray[ind_Sheet].pBackSurface.eSurfaceSide = SURFACE_SIDE.BACK;
                                m_pLayout.pSignatureArray[ind_num].pSheetArray[ind_Sheet].bLockOrigins = true;
                                SetSurfaceProperty(ref m_pLayout.pSignatureArray[ind_num].pSheetArray[ind_Sheet].pBackSurface, Surface);
                            }
                        }
                    }
                    ind_Sheet += 1;
                }
                ind_num += 1;
            }
            //*************Layout是排版结果文件，RunList是关联的排版文件（PDF），需要单独再做一次RunList的解析********************
            var su = resourcePool.Elements();
            // Stops with 1 when the chosen ResourcePool has no child elements.
            if (su.Count() < 1)
            {
                return 1;
            }
            //此处读取123做Layout，456做RunList——跳过Layout，读下一个，对应的数字也不对，因此使用读上一个Element
            var fa = su.ElementAt(1);
            var ms = Element.Elements();
            var pg = ms.Count();

            // The RunList that holds the page ranges must directly follow the RunList found above;
            // if that RunList is the last node, the method returns 1.
            var nn = Element.NextNode;
            if (nn == null)
            {
                return 1;
            }
            // Each RunList child of that next node becomes one PAGE_RANGE, in document order.
            var ee = (nn as XElement).Elements(nameSpace + "RunList");
            var en = ee.Count();
            m_pMarkList = new PAGE_LIST();
            m_pMarkList.pPageRangeArray = new PAGE_RANGE[en];
            m_pMarkList.lPageRangeNum = en;
            int n = 0;
            foreach (var e in ee)
            {
                var bound = e.Element(nameSpace + "LayoutElement");
                var filepath = bound.Element(nameSpace + "FileSpec");
                m_pMarkList.pPageRangeArray[n].BoundingBox.fX1 = 0;
                m_pMarkList.pPageRangeArray[n].BoundingBox.fX2 = 0;
                m_pMarkList.pPageRangeArray[n].BoundingBox.fY1 = 0;
                m_pMarkList.pPageRangeArray[n].BoundingBox.fY2 = 0;
                // Uses the FileSpec URL under LayoutElement when present, otherwise the JDF file
                // name stored by Load.
                m_pMarkList.pPageRangeArray[n].bstrFileName = filepath != null && filepath.Attribute("URL") != null ? filepath.Attribute("URL").Value : m_strJDFFileName;
                long start = 0;
                long end = 0;
                string Pageinfo = e.Attribute("Pages").Value;

                // Pages is either "a~b" or a single number. For "4", IndexOf gives -1, so both
                // start and end strings become "4".
                string start_str = Pageinfo.IndexOf('~') < 0 ? Pageinfo : Pageinfo.Substring(0, Pageinfo.IndexOf('~'));
                // With no '~', Substring(0) returns the whole string, so end equals start.
                string end_str = Pageinfo.Substring(Pageinfo.IndexOf('~') + 1);
                // StartPage shifts both ends. For example Pages "2~5" with StartPage 10 gives
                // lStart 12 and lEnd 15.
                start = Convert.ToInt32(start_str) + StartPage;
                end = Convert.ToInt32(end_str) + StartPage;
                m_pMarkList.pPageRangeArray[n].PageRange.lStart = start;
                m_pMarkList.pPageRangeArray[n].PageRange.lEnd = end;
                m_pMarkList.pPageRangeArray[n].lSepNum = 0;
                m_pMarkList.pPageRangeArray[n].pbstrSepName = null;

                n += 1;
            }
            // 0 means both the layout and the mark list were filled.
            return 0;
        }

        /// <summary>
        /// 设置排版surface信息
        /// </summary>
        /// <param name="surface"></param>
        /// <param name="pSurfaceNode"></param>
        private void SetSurfaceProperty(ref SURFACE surface, XElement pSurfaceNode)
        {
            // Both arrays below are sized from these counts, so every MarkObject and ContentObject
            // child gets exactly one slot, filled in document order.
            long MarkNum = pSurfaceNode.Elements(nameSpace + "MarkObject").Count();
            long ContentNum = pSurfaceNode.Elements(nameSpace + "ContentObject").Count();
            float fx1 = 0, fx2 = 0, fy1 = 0, fy2 = 0;
            // The arguments fill fx1, fy1, fx2, fy2 from the string's tokens in that order, so "0
            // 0 612 792" gives fX1 0, fY1 0, fX2 612 and fY2 792.
            SplitValueToFloat4(pSurfaceNode.Attribute("SurfaceContentsBox").Value, ref fx1, ref fy1, ref fx2, ref fy2);
            surface.SurfaceContentsBox.fX1 = fx1;
            surface.SurfaceContentsBox.fX2 = fx2;
            surface.SurfaceContentsBox.fY1 = fy1;
            surface.SurfaceContentsBox.fY2 = fy2;
            surface.lContentNum = ContentNum;
            surface.lMarkNum = MarkNum;
            surface.pMarkObjArray = new PLACED_OBJECT[MarkNum];
            surface.pContentObjArray = new PLACED_OBJECT[ContentNum];
            var MarkObjectList = pSurfaceNode.Elements(nameSpace + "MarkObject");
            int ind_num = 0;
            foreach (XElement Mark in MarkObjectList)
            {
                float fA = 0, fB = 0, fC = 0, fD = 0, fTX = 0, fTY = 0;
                // CTM holds six numbers in the order a b c d tx ty, copied into the matching CTM
                // fields.
                SplitValueToFloat6(Mark.Attribute("CTM").Value, ref fA, ref fB, ref fC, ref fD, ref fTX, ref fTY);
                surface.pMarkObjArray[ind_num].eObjType = OBJECT_TYPE.MARK;
                surface.pMarkObjArray[ind_num].CTM.fA = fA;
                surface.pMarkObjArray[ind_num].CTM.fB = fB;
                surface.pMarkObjArray[ind_num].CTM.fC = fC;
                surface.pMarkObjArray[ind_num].CTM.fD = fD;
                surface.pMarkObjArray[ind_num].CTM.fTX = fTX;
                surface.pMarkObjArray[ind_num].CTM.fTY = fTY;

                float X1 = 0, X2 = 0, Y1 = 0, Y2 = 0;
                // ClipBox is read the same way as SurfaceContentsBox: tokens x1 y1 x2 y2.
                SplitValueToFloat4(Mark.Attribute("ClipBox").Value, ref X1, ref Y1, ref X2, ref Y2);
                surface.pMarkObjArray[ind_num].ClipBox.fX1 = X1;
                surface.pMarkObjArray[ind_num].ClipBox.fX2 = X2;
                surface.pMarkObjArray[ind_num].ClipBox.fY1 = Y1;
                surface.pMarkObjArray[ind_num].ClipBox.fY2 = Y2;

                // Ord is parsed as a 32-bit integer and then widened into the long field.
                long Ord = Convert.ToInt32(Mark.Attribute("Ord").Value);
                surface.pMarkObjArray[ind_num].lOrd = Ord;
                ind_num += 1;
            }
            // Content objects are filled the same way as marks, with OBJECT_TYPE.CONTENT; their
            // count is what LayoutGetTotalPage sums.
            var ContentObjectList = pSurfaceNode.Elements(nameSpace + "ContentObject");
            int ind_con = 0;
            foreach (var Content in ContentObjectList)
            {
                float fA = 0, fB = 0, fC = 0, fD = 0, fTX = 0, fTY = 0;
                SplitValueToFloat6(Content.Attribute("CTM").Value, ref fA, ref fB, ref fC, ref fD, ref fTX, ref fTY);
                surface.pContentObjArray[ind_con].eObjType = OBJECT_TYPE.CONTENT;
                surface.pContentObjArray[ind_con].CTM.fA = fA;
                surface.pContentObjArray[ind_con].CTM.fB = fB;
                surface.pContentObjArray[ind_con].CTM.fC = fC;
                surface.pContentObjArray[ind_con].CTM.fD = fD;
                surface.pContentObjArray[ind_con].CTM.fTX = fTX;
                surface.pContentObjArray[ind_con].CTM.fTY = fTY;
                float x1 = 0, x2 = 0, y1 = 0, y2 = 0;
                SplitValueToFloat4(Content.Attribute("ClipBox").Value, ref x1, ref y1, ref x2, ref y2);
                surface.pContentObjArray[ind_con].ClipBox.fX1 = x1;
                surface.pContentObjArray[ind_con].ClipBox.fX2 = x2;
                surface.pContentObjArray[ind_con].ClipBox.fY1 = y1;
                surface.pContentObjArray[ind_con].ClipBox.fY2 = y2;

                long Ord = Convert.ToInt32(Content.Attribute("Ord").Value);
                surface.pContentObjArray[ind_con].lOrd = Ord;
                ind_con += 1;
            }
        }

        /// <summary>
        /// 转换字符串到float数组
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fx1"></param>
        /// <param name="fx2"></param>
        /// <param name="fy1"></param>
        /// <param name="fy2"></param>
        public void SplitValueToFloat4(string data, ref float fx1, ref float fx2, ref float fy1, ref float fy2)
        {
            // Splits on spaces and drops empty tokens, so repeated spaces are allowed. The first
            // four tokens are assigned by position and any further tokens are ignored.
            string[] str = data.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Each token is parsed as a double with the current culture, then narrowed to float.
            fx1 = (float)Convert.ToDouble(str[0]);
            fx2 = (float)Convert.ToDouble(str[1]);
            fy1 = (float)Convert.ToDouble(str[2]);
            fy2 = (float)Convert.ToDouble(str[3]);
        }

        /// <summary>
        /// 获取JDF排版里页面的坐标
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fA"></param>
        /// <param name="fB"></param>
        /// <param name="fC"></param>
        /// <param name="fD"></param>
        /// <param name="fTX"></param>
        /// <param name="fTY"></param>
        public void SplitValueToFloat6(string data, ref float fA, ref float fB, ref float fC, ref float
             fD, ref float fTX, ref float fTY)
        {
            // Same parsing as SplitValueToFloat4, but with six tokens read by position and any
            // extra tokens ignored.
            string[] str = data.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            fA = (float)Convert.ToDouble(str[0]);
            fB = (float)Convert.ToDouble(str[1]);
            fC = (float)Convert.ToDouble(str[2]);
            fD = (float)Convert.ToDouble(str[3]);
            fTX = (float)Convert.ToDouble(str[4]);
            fTY = (float)Convert.ToDouble(str[5]);
        }
    }
}
