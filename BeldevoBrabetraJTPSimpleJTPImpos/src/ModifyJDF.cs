/*
 * Writes an imposition result into a JDF file in two passes and can later turn the result back
 * into a plain JDF. WriteToJDF first calls WriteToOutMarkJDF, which reads each result PDF, appends
 * one Run per page to the out_Mark RunList and saves the file. It then reloads the file and calls
 * WriteToLayoutJDF, which builds Signature, Sheet and Surface entries under out_Layout whose Ord
 * values index input LayoutElements and in_Mark Runs. GenerateLastJDF later drops the layout and
 * mark lists and renames out_Mark to in_Page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Beldevo.Brabetra.Stock;
using Beldevo.Brabetra;
using Beldevo.Brabetra.Jdf;
using System.Xml;
using System.Globalization;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    /// <summary>
    /// 文件名: ModifyJDF.cs<br />
    /// 描述: 修改 JDF（包括生成 .isMark.jdf）
    /// </summary>
    public class ModifyJDF
    {
        /// <summary>
        /// Copies the placed object's clip box and CTM strings onto e and writes ord as its Ord;
        /// callers pass -1 for objects with no matching input LayoutElement.
        /// </summary>
        static void SetPlaceObject(XmlElement e, int ord, PlaceObj p)
        {
            e.SetAttribute("ClipBox", p.ClipBox);
            e.SetAttribute("Ord", XmlConvert.ToString(ord));
            e.SetAttribute("CTM", p.CTM);
        }

        /// <summary>
        /// Writes a placeholder placement with a zero clip box and the identity CTM "1 0 0 1 0 0",
        /// so a blank surface still refers to an Ord.
        /// </summary>
        static void SetEmptyObject(XmlElement e, int ord)
        {
            e.SetAttribute("ClipBox", "0 0 0 0");
            e.SetAttribute("Ord", XmlConvert.ToString(ord));
            e.SetAttribute("CTM", "1 0 0 1 0 0");
        }

        /// <summary>
        /// Builds the chain Run &gt; RunSeparation &gt; LayoutElement &gt; FileSpec in the run
        /// list's document and appends the Run to Runlist. It returns the LayoutElement so callers
        /// can add page attributes or child specs to it.
        /// </summary>
        private static XmlElement CreateElement(XmlElement Runlist, string FileName)
        {
            XmlElement Layout, Run, runSpe, FileSpec;
            Run = Runlist.OwnerDocument.CreateElement("Run");
            runSpe = Runlist.OwnerDocument.CreateElement("RunSeparation");
            Layout = Runlist.OwnerDocument.CreateElement("LayoutElement");
            FileSpec = Runlist.OwnerDocument.CreateElement("FileSpec");
            Run.AppendChild(runSpe);
            runSpe.AppendChild(Layout);
            Layout.AppendChild(FileSpec);
            FileSpec.SetAttribute("FileName", FileName);
            Runlist.AppendChild(Run);
            return Layout;
        }

        /// <summary>
        /// Builds the same chain as the two-argument overload and also stores the colour mode on
        /// FileSpec as a decimal string.
        /// </summary>
        private static XmlElement CreateElement(XmlElement Runlist, string FileName, int colorMode)
        {
            XmlElement Layout, Run, runSpe, FileSpec;
            Run = Runlist.OwnerDocument.CreateElement("Run");
            runSpe = Runlist.OwnerDocument.CreateElement("RunSeparation");
            Layout = Runlist.OwnerDocument.CreateElement("LayoutElement");
            FileSpec = Runlist.OwnerDocument.CreateElement("FileSpec");
            Run.AppendChild(runSpe);
            runSpe.AppendChild(Layout);
            Layout.AppendChild(FileSpec);
            FileSpec.SetAttribute("FileName", FileName);
            FileSpec.SetAttribute("ColorMode", colorMode.ToString());
            Runlist.AppendChild(Run);
            return Layout;
        }

        /// <summary>
        /// Adds the page number and clip path to the new LayoutElement and one SpotInfo child per
        /// spot colour. Each byte array is read as cyan, magenta, yellow and black at indexes 0 to
        /// 3, so it needs at least four entries.
        /// </summary>
        private static XmlElement CreateElement(XmlElement Runlist, string pageNo, string clipPath, string FileName, Dictionary<string, byte[]> spots, int colorMode)
        {
            XmlElement Layout;
            Layout = CreateElement(Runlist, FileName, colorMode);
            Layout.SetAttribute("FZ_PageNo", pageNo);
            Layout.SetAttribute("ClipPath", clipPath);
            //SpotInfo appendix
            XmlElement spot;
            foreach (var spotP in spots)
            {
                spot = Runlist.OwnerDocument.CreateElement("SpotInfo");
                spot.SetAttribute("FZ_SpotName", spotP.Key);
                spot.SetAttribute("FZ_Cyan", CMYK256To100(spotP.Value[0]).ToString(CultureInfo.InvariantCulture));
                spot.SetAttribute("FZ_Magenta", CMYK256To100(spotP.Value[1]).ToString(CultureInfo.InvariantCulture));
                spot.SetAttribute("FZ_Yellow", CMYK256To100(spotP.Value[2]).ToString(CultureInfo.InvariantCulture));
                spot.SetAttribute("FZ_Black", CMYK256To100(spotP.Value[3]).ToString(CultureInfo.InvariantCulture));

                Layout.AppendChild(spot);
            }
            return Layout;
        }

        /// <summary>
        /// Divides a byte channel by 256: 0 gives 0, 128 gives 0.5 and 255 gives 0.99609375.
        /// </summary>
        private static float CMYK256To100(byte cmyk256)
        {
            return cmyk256 / 256f;
        }

        /// <summary>
        /// Adds one SeparationSpec child per name in sep, in array order; this overload is used for
        /// mark objects appended to in_Mark.
        /// </summary>
        private static XmlElement CreateElement(XmlElement Runlist, string FileName, string[] sep)
        {
            XmlElement Layout;
            Layout = CreateElement(Runlist, FileName);
            XmlElement sepSpec;
            foreach (var o in sep)
            {
                sepSpec = Layout.OwnerDocument.CreateElement("SeparationSpec");
                sepSpec.SetAttribute("SeparationName", o);
                Layout.AppendChild(sepSpec);
            }
            return Layout;

        }

        /// <summary>
        /// Appends one Run per PDF page to the out_Mark RunList and creates that list when it is
        /// absent. Any exception, including a failure on a single file, returns false before the
        /// document is saved.
        /// </summary>
        private static bool WriteToOutMarkJDF(string jdfPath, string fileNameParam, List<Surface> imposeSurface, bool isSep,
            List<string> childrenFileName)
        {
            float x0 = 0, y0 = 0, x1 = 0, y1 = 0;
            List<string> fileNames;
            // With no child list, the single fileNameParam is the only PDF that is read.
            if (childrenFileName == null)
            {
                fileNames = new List<string>(1);
                fileNames.Add(fileNameParam);
            }
            else
            {
                fileNames = childrenFileName;
            }
            PageInfoClass pi = new PageInfoClass(MergePdf.PageInfo);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(jdfPath);
                XmlElement _root = doc.DocumentElement;
                JdfXML jdf = new JdfXML(_root);
                XmlElement Runlist = jdf.OutputMark;
                // The newly created list is fetched again by XPath on its ID, and its ResType is
                // set to Surface.
                if (Runlist == null)
                {
                    Runlist = jdf.CreateRunlist("out_Mark", "available", "Parameter");
                    Runlist = _root.SelectSingleNode("//ResourcePool//RunList[@ID = 'out_Mark']") as XmlElement;
                    Runlist.SetAttribute("ResType", "Surface");
                }
                // This running page total across files matches pages to surfaces by global
                // position: with a 4-page first file, page 2 of the second file takes
                // imposeSurface[5]. Too few surfaces throws, which returns false.
                int totalPage = 0;
                for (int j = 0; j < fileNames.Count; j++)
                {
                    try
                    {
                        var fileName = fileNames[j];
                        if (!isSep)
                        {
                            pi.OpenPDF(fileName);
                            var pageCount = pi.GetPageCount();
                            string clipbox;

                            for (var i = 1; i < pageCount + 1; i++)
                            {
                                pi.SetCurPage(i);
                                var spotDict = pi.SpotColors();
                                // The crop box is written as "x0 y0 x1 y1" with invariant culture,
                                // so decimals use a dot regardless of locale.
                                pi.GetPageCropBBox(ref x0, ref y0, ref x1, ref y1);
                                clipbox = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", x0, y0, x1, y1);
                                CreateElement(Runlist, i.ToString(), clipbox, fileName, spotDict, imposeSurface[totalPage + i - 1].GetColorMode());
                            }
                            totalPage += pageCount;
                        }
                        else
                        {
                            // Separated mode ignores page counts. For each listed file it reads
                            // page 1 of a PDF named after each surface's DisplayInfo in that
                            // file's folder, so with several file names every surface is added
                            // once per name.
                            foreach (Surface surface in imposeSurface)
                            {
                                var pdfName = Path.Combine(Path.GetDirectoryName(fileName), surface.DisplayInfo) + ".pdf";
                                pi.OpenPDF(pdfName);
                                pi.SetCurPage(1);
                                var spotDict = pi.SpotColors();
                                pi.GetPageCropBBox(ref x0, ref y0, ref x1, ref y1);
                                var clipbox = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", x0, y0, x1, y1);
                                var layoutE = CreateElement(Runlist, "1", clipbox, pdfName, spotDict, surface.GetColorMode());
                                // Splits the page's colorant order string on '|' and turns each
                                // part into a SeparationSpec, keeping that order.
                                var sp = pi.GetPageColorantOrder().Split('|');
                                foreach (var les in sp)
                                {
                                    var separationSpec = layoutE.OwnerDocument.CreateElement("SeparationSpec");
                                    separationSpec.SetAttribute("SeparationName", les);
                                    layoutE.AppendChild(separationSpec);
                                }
                            }
                        }
                    }
                    catch
                    {
                        return false;
                    }
                    finally
                    {
                        // Runs on both success and failure, so the PDF opened for this file is
                        // closed before the next file or before returning false.
                        pi.ClosePDF();
                    }
                }
                doc.Save(jdfPath);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Groups the surfaces into signatures and writes Signature, Sheet and Surface elements
        /// under out_Layout. A non-mark object that matches an input LayoutElement by file name and
        /// page becomes a ContentObject whose Ord is that element's position; otherwise it becomes
        /// a MarkObject with Ord -1. Each mark object gets a MarkObject plus a new Run in in_Mark.
        /// </summary>
        private static void WriteToLayoutJDF(XmlElement doc, IEnumerable<IResource> res, bool deleteMarkPdf)
        {
            var markPdfPaths = new List<string>();
            var jdf = new JdfXML(doc);
            // 拆分成拼大版
            var resD = res.Cast<Surface>().Select(o => new { Face = o, Name = o.ParseName() }).GroupBy(o => o.Name,
                SurfaceGroupBySig.Value);
            {
                ((XmlElement)jdf.ReslinkPool.ParentNode).SetAttribute("Type", "FZ_AutoImposition");
            }
            // A missing out_Layout or in_Mark is created and then fetched again by ID, so both are
            // non-null below.
            var outLayout = jdf.OutputLayout;
            if (outLayout == null)
            {
                //如果没有outLayout，创建Layout节点
                jdf.CreateLayout("out_Layout", "available", "Parameter");
                outLayout = jdf.Root.SelectSingleNode("//ResourcePool//Layout[@ID = 'out_Layout']") as XmlElement;
            }
            // 获得 inDocMark
            var inDocMark = jdf.InputMark;
            if (jdf.InputMark == null)
            {
                //如果没有inDocMark，创建inDocMark节点
                jdf.CreateRunlist("in_Mark", "available", "Parameter");
                inDocMark = jdf.Root.SelectSingleNode("//ResourcePool//RunList[@ID = 'in_Mark']") as XmlElement;
            }
            // The group key supplies the signature number, and sheets are matched by SheetNo so
            // surfaces of one sheet share a Sheet element. Because of the ParentNode check, the
            // signature is appended to out_Layout once, after its first surface.
            foreach (var sig in resD)
            {
                var signature = outLayout.OwnerDocument.CreateElement("Signature");
                // 设置序号
                signature.SetAttribute("Name", sig.Key.SigNo.ToString());

                foreach (var surface in sig.Select(o => o.Face))
                {
                    var info = surface.CopyInfo();
                    var sheet = signature.SelectSingleNode(string.Format("Sheet[@Name=\"{0}\"]", info.SheetNo)) as XmlElement;
                    if (sheet == null)
                    {
                        sheet = outLayout.OwnerDocument.CreateElement("Sheet");
                        sheet.SetAttribute("Name", info.SheetNo.ToString());
                        sheet.SetAttribute("LockOrigins", "false");
                        signature.AppendChild(sheet);
                    }
                    //添加面
                    var face = outLayout.OwnerDocument.CreateElement("Surface");
                    sheet.AppendChild(face);
                    //添加面属性
                    face.SetAttribute("Side", info.Side);
                    face.SetAttribute("SurfaceContentsBox", info.BBox);
                    face.SetAttribute("Name", info.DisplayName);
                    face.SetAttribute("ResID", surface.ID.ToString());
                    if (info.EnableProofLine)
                        face.SetAttribute("EnableProofLine", "true");
                    else
                        face.SetAttribute("EnableProofLine", "false");
                    if (info.EnableRename)
                        face.SetAttribute("EnableRename", "true");
                    else
                        face.SetAttribute("EnableRename", "false");
                    var objs = info.Objs.Where(o => !o.isMark);
                    //正式内容
                    foreach (var obj in objs)
                    {
                        var contentObj = face.OwnerDocument.CreateElement("ContentObject");
                        #region 设置contentObj 和 markObj

                        // Ord is the index of the first input LayoutElement whose FileSpec name
                        // equals the object's path and whose FZ_PageNo equals its page; a missing
                        // or unparsable FZ_PageNo counts as page 1. For example, a match at the
                        // third LayoutElement gives Ord 2.
                        var layoutElementList = jdf.InputDoc.SelectNodes(".//LayoutElement");
                        var ord = 0;
                        foreach (XmlElement node in layoutElementList)
                        {
                            var fileSpec = (XmlElement)node.SelectSingleNode("FileSpec");
                            var pageNoStr = node.GetAttribute("FZ_PageNo");
                            int pageNo;
                            if (!int.TryParse(pageNoStr, out pageNo))
                                pageNo = 1;
                            var fileName = fileSpec.GetAttribute("FileName");
                            if (fileName == obj.PathName && pageNo == obj.PageNo)
                            {
                                SetPlaceObject(contentObj, ord, obj);
                                break;
                            }
                            ord++;
                        }
                        // 没有找到对应的 LayoutElement, 作为 MarkObject 添加
                        if (ord == layoutElementList.Count)
                        {
                            // With no match, ord equals the element count, so the object is placed
                            // as a MarkObject with Ord -1 and its PDF path is queued for optional
                            // deletion.
                            var markObj = face.OwnerDocument.CreateElement("MarkObject");
                            SetPlaceObject(markObj, -1, obj);
                            face.AppendChild(markObj);
                            markPdfPaths.Add(obj.Page.PathName);
                        }
                        else
                            face.AppendChild(contentObj);
                        #endregion
                    }
                    // 填补空白
                    if (!info.Objs.Any(o => !o.isMark))
                    {
                        // A surface with only mark objects still gets one ContentObject, which
                        // points at a LayoutElement with an empty file name on page 1. If none
                        // exists, Ord becomes the current count and a blank LayoutElement is
                        // appended to the input documents at that position.
                        var contentObj = face.OwnerDocument.CreateElement("ContentObject");
                        var layoutElementList = jdf.InputDoc.SelectNodes(".//LayoutElement");
                        var ord = 0;
                        foreach (XmlElement node in layoutElementList)
                        {
                            var fileSpec = (XmlElement)node.SelectSingleNode("FileSpec");
                            var pageNoStr = node.GetAttribute("FZ_PageNo");
                            int pageNo;
                            if (!int.TryParse(pageNoStr, out pageNo))
                                pageNo = 1;
                            var fileName = fileSpec.GetAttribute("FileName");
                            if (fileName == string.Empty && pageNo == 1)
                            {
                                SetEmptyObject(contentObj, ord);
                                break;
                            }
                            ord++;
                        }
                        // 没有找到对应的 LayoutElement, 创建新 LayoutElement
                        if (ord == layoutElementList.Count)
                            SetEmptyObject(contentObj, ord);
                        face.AppendChild(contentObj);
                        // 添加空白 LayoutElement
                        if (ord == layoutElementList.Count)
                        {
                            contentObj = CreateElement(jdf.InputDoc, string.Empty);
                            contentObj.SetAttribute("FZ_PageNo", XmlConvert.ToString(1));
                            contentObj.SetAttribute("ClipPath", "0 0 0 0");
                        }
                    }
                    #region 添加MarkObject
                    // Numbering starts at in_Mark's current child count and rises by one per mark,
                    // so each MarkObject's Ord matches the position of the Run appended for it
                    // just below, provided in_Mark holds only Runs.
                    var index = inDocMark.ChildNodes.Count;
                    var markObjs = info.Objs.Where(o => o.isMark);
                    foreach (var o in markObjs)
                    {
                        XmlElement markObj = face.OwnerDocument.CreateElement("MarkObject");
                        SetPlaceObject(markObj, index++, o);
                        face.AppendChild(markObj);
                        //添加输入
                        markObj = CreateElement(inDocMark, o.PathName, o.Separation);
                        markObj.SetAttribute("FZ_PageNo", XmlConvert.ToString(o.PageNo));
                        markObj.SetAttribute("ClipPath", o.BBoxString());
                    }
                    #endregion
                    //放到Layout中
                    if (signature.ParentNode == null)
                        outLayout.AppendChild(signature);
                    //删除标记 PDF
                    if(deleteMarkPdf)
                        try
                        {
                            // Runs after each surface over every path collected so far; each
                            // file's existence is checked first, and an exception ends this pass
                            // without being reported.
                            foreach (var f in markPdfPaths)
                            {
                                if(File.Exists(f))
                                    File.Delete(f);
                            }
                        }
                        catch (Exception)
                        {
                        }
                }
            }
        }

        /// <summary>
        /// Removes the RunList with the given ID from ResourcePool and the RunListLink whose rRef
        /// names it under JDF/ResourceLinkPool; setting a flag to false keeps that half. A node
        /// that is missing when its removal is requested throws.
        /// </summary>
        private static void DeleteRunlist(XmlElement _root, string id, bool isDeleteRunList = true, bool isDeleteRunListLink = true)
        {
            XmlNode resNode = _root.SelectSingleNode("ResourcePool");
            XmlNode linkNode = _root.SelectSingleNode("JDF/ResourceLinkPool");
            XmlNode rlist = resNode.SelectSingleNode("RunList[@ID=\"" + id + "\"]");
            if (isDeleteRunList)
                rlist.ParentNode.RemoveChild(rlist);
            XmlNode rlinklist = linkNode.SelectSingleNode("RunListLink[@rRef=\"" + id + "\"]");
            if (isDeleteRunListLink)
                rlinklist.ParentNode.RemoveChild(rlinklist);
        }

        /// <summary>
        /// Changes only the RunList's ID; links that name the old ID are left as they are.
        /// </summary>
        private static void RenameRunlist(XmlElement _root, string id, string newid)
        {
            XmlNode resNode = _root.SelectSingleNode("ResourcePool");
            XmlNode linkNode = _root.SelectSingleNode("JDF/ResourceLinkPool");
            var rlist = (XmlElement)resNode.SelectSingleNode("RunList[@ID=\"" + id + "\"]");
            rlist.SetAttribute("ID", newid);
        }

        /// <summary>
        /// The out_Mark pass must run first because it saves the file that is reloaded here. The
        /// layout pass is not wrapped in a try, so its exceptions reach the caller instead of
        /// becoming false.
        /// </summary>
        public static bool WriteToJDF(string jdfPath, string fileName, List<Surface> imposeSurface, bool isSep, bool deleteMarkPdf = false, List<string> resultPdfNames = null)
        {
            var result = WriteToOutMarkJDF(jdfPath, fileName, imposeSurface, isSep, resultPdfNames);

            if (result)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(jdfPath);
                XmlElement _root = doc.DocumentElement;

                #region 建立关系

                WriteToLayoutJDF(_root, imposeSurface.Cast<IResource>(), deleteMarkPdf);

                #endregion 建立关系

                doc.Save(jdfPath);
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// 将 runlist 部分删除，将生成的 isMark.jdf 转化为正常的 JDF
        /// </summary>
        public static bool GenerateLastJDF(string jdfPath)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(jdfPath);

                XmlElement _root = doc.DocumentElement;
                var jdf = new JdfXML(_root);
                jdf.DeleteLayout();
                // Order matters here. The in_Page RunList is removed but its link is kept, and the
                // out_Mark link is removed but its RunList is kept. Only then is that RunList
                // renamed to in_Page, so the surviving in_Page link now refers to the former
                // out_Mark list. Any missing node or load error returns false without saving.
                DeleteRunlist(_root, "in_Mark");
                DeleteRunlist(_root, "in_Page", true, false);
                DeleteRunlist(_root, "out_Mark", false);
                RenameRunlist(_root, "out_Mark", "in_Page");

                doc.Save(jdfPath);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
