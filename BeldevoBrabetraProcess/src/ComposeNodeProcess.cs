/*
 * Turns a surface layout XML file into a stored surface resource, with its PDF and a preview
 * image. Commit parses the XML, then GenSurface reads the surface attributes and walks the enabled
 * elements. The walk draws the preview, batches non-page graphics into mark PDFs and collects the
 * placed content pages. Under a node lock and a snapshot transaction, GenSurface then builds the
 * Surface record, its template link and the merged PDF. UpdateResInStamp then marks each content
 * page as latest on the node. The fields carry state from one step to the next, so DBRow must be
 * set first and the steps must run in this order.
 */
using Beldevo.Brabetra.JTP.SimpleJTP.Impose;
using Beldevo.Brabetra.Stock;
using System;
using System.Collections.Generic;
using Beldevo.Brabetra.Process.Compose.Contract;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Xml;
using Beldevo.Brabetra.Process.Compose.ext;
using Beldevo.Brabetra.JTP;
using System.Diagnostics;
using Beldevo.Collections;

namespace Beldevo.Brabetra.Process
{
    public class ComposeNodeProcess : IComposeNodeProcess, INodeService
    {
        GenMarkPdf _genMarkPdf;
        GenPreview _genPreview;
        SurfaceAttr _surfaceAttr;
        CommentInfo _commenfInfo;
        string _strSurfacekPath;
        ParseSurfaceXml _parsexml;
        /// <summary>
        /// These two lists are filled by ParseSurfaceObj and read by AddObjs; each Commit replaces
        /// them.
        /// </summary>
        List<MarkObjInfo> _markObjList;
        List<ContentObjInfo> _contentObjList;
        /// <summary>
        /// Element Type values that carry placed PDF pages; ParseSurfaceObj treats every other type
        /// as a possible graphics mark.
        /// </summary>
        List<string> _pageTypeList = new List<string>()
        {
            "PageContent"
            ,"CustomMark"
            ,"ImposeMark"
        };

        List<string> _markTypeList = new List<string>() 
        {
             "TMARK"
            ,"SquareMark"
            ,"SolidMark"
            ,"Line"
            ,"HollowCircle"
            ,"CrossMark"
            ,"CornerMark"
            ,"CircleMark"
            ,"AntiCross"
            ,"GuideLine"
            ,"GrayBar"
            ,"ColorBar"
            ,"CMYKBarCom"
            ,"CMYKBarBH"
            ,"CMYKBar0"
            ,"CMYKBar"
            ,"SpeMark"
            ,"CenterMark"
            ,"Comment"
            ,"CropMark"
            ,"WhiteSubstrate"
            ,"FoldThree"
            ,"FoldCross"
        };
        /// <summary>
        /// Template name read from the XML in ParseSurfaceObj; SetSurface uses it to load or create
        /// the ComposerTpl.
        /// </summary>
        string _strTplName;

        /// <summary>
        /// Returns 1 when the surface was generated and the page resources were updated, or 0 if
        /// any step threw. The exception is swallowed, and fields set before the failure keep their
        /// values.
        /// </summary>
        public int Commit(string strXmlPath)
        {
            try
            {
                // The job's layout folder; the mark PDFs, the preview image and the merged surface
                // PDF are all written under it.
                _strSurfacekPath = ExtPoint.Services.Find<ISystemPath>().JobLayoutPath(DBRow.JobID);

                _genMarkPdf = new GenMarkPdf(_strSurfacekPath);

                _parsexml = new ParseSurfaceXml(strXmlPath);
                GenSurface();
                // Runs in its own repeatable-read transaction, after the surface transaction has
                // been submitted.
                UpdateResInStamp();
            }
            catch
            {
                return 0;
            }
            return 1;
        }


        /// <summary>
        /// Node row this service works on. Its ID and JobID are used in every step, so it must be
        /// assigned before Commit.
        /// </summary>
        public Beldevo.Brabetra.DB.Node DBRow { get; set; }

        /// <summary>
        /// Order matters here. The attributes feed the comment info, and both must be ready before
        /// CreateSurfaceObjs passes them to the mark generator. The object lists it fills are then
        /// placed inside the transaction.
        /// </summary>
        private void GenSurface()
        {
            _surfaceAttr = _parsexml.GetSurfaceAttr(DBRow.ID);
            GenCommentInfo(DBRow.Job.JobName);
            CreateSurfaceObjs();


            // Holds the node's resource-out lock for the whole database write and PDF merge; the
            // lock is released when the using block ends.
            using (NodeLocker.LockResOut(DBRow.ID))
            {
                DBExtension.AutoSubmit(DBTrans.Snapshot(), (db) =>
                {
                    // The name parsed here is the compose name that GetSurfaceAttr built from the
                    // original name, node, signature, sheet and side.
                    Stock.Surface surface = Stock.Surface.ParseName(_surfaceAttr.strSurfaceName);
                    SetSurface(ref surface, db);
                    // The merge runs only after SetSurface has attached the SurfaceInfo to the
                    // surface.
                    GenSurfacePdf(surface, Path.Combine(_strSurfacekPath, surface.PdfName()), DBRow.ID, DBRow.JobID);

                    db.SubmitChanges();
                });
            }
        }

        /// <summary>
        /// Merges the single surface into one PDF at path, then passes that file to RunAfterImpose,
        /// tagged as a Surface sub-page for this node and job.
        /// </summary>
        private void GenSurfacePdf(Beldevo.Brabetra.Stock.Surface surface, string path, int nodeID, int jobID)
        {
            //合并surface
            MergeSheetToPdf.MergeSheetToSinglePDF(new List<Stock.Surface> { surface }, path);
            RunAfterImpose.CreateSinglePDFFile(path, nodeID, jobID, new List<Stock.Surface> { surface }, SubPageType.Surface);
        }

        private void UpdateResInStamp()
        {
            //把surface中的内容页更新到stamp
            List<int> nPageIdList = _parsexml.GetPageIDList();
            // All pages are marked inside one repeatable-read transaction; IDs whose resource does
            // not load are skipped.
            DBExtension.AutoSubmit(DBTrans.RepeatableRead(), (db) =>
            {
                foreach (int nPageId in nPageIdList)
                {
                    IResource res = ResourceExtension.TryLoad(db, nPageId);
                    if (res != null)
                    {
                        // The node and its INodeProcess2 service are reloaded for every page. It
                        // is always the node in DBRow, inside this transaction's context.
                        INode stampNode = NodeResolverExtension.LoadNode(db, DBRow.ID);
                        INodeProcess2 stampProcess = stampNode.Service<INodeProcess2>();
                        stampProcess.MarkLatest(res);
                    }
                }
            });
        }

        public int ComposeID { get; set; }
        public string ComposerPreviewFullName { get; set; }          // 预览图片路径

        /// <summary>
        /// Builds the ordered object list, then loads or creates the template resource named in the
        /// XML and stamps it with the job. It then attaches a SurfaceInfo to the surface and
        /// records the surface as a dependency of the template.
        /// </summary>
        private void SetSurface(ref Stock.Surface res, DBContext ctx)
        {
            List<ContentObj> surfaceObjs;
            AddObjs(ctx, out surfaceObjs);

            ComposerTpl tpl = ResourceExtension.LoadOrCreate<ComposerTpl>(ctx, (byte)ResType.PICA_CFG_FC_TEMPLATE, _strTplName);
            tpl.FileName = _strTplName;
            tpl.SetJobID( DBRow.JobID);
            ctx.SubmitChanges();

            SurfaceInfo info = new SurfaceInfo()
            {
                BBox = _parsexml.BuildSurfaceBox(),
                DisplayName = GenDisplayName(),
                EnableProofLine = _surfaceAttr.bProofLine,
                IsBack = _surfaceAttr.isBack,
                SheetNo = _surfaceAttr.sheetNo,
                SigNo = _surfaceAttr.sigNo,
                Objs = surfaceObjs.ToArray()
            };
            // The label is the display name. For example, original name "Sheet1" on the back gives
            // "Sheet1_" followed by the back-side resource text.
            res.Label = info.DisplayName;
            res.SetInfo(info);
            tpl.AddDependOn(res);

            ctx.SubmitChanges();
        }

        /// <summary>
        /// Content pages are added first in their sorted order, then mark PDFs are inserted at
        /// their recorded indices. Swapping the two calls would make the mark indices point at the
        /// wrong slots.
        /// </summary>
        void AddObjs(DBContext ctx, out List<ContentObj> surfaceObjs)
        {
            surfaceObjs = new List<ContentObj>(_markObjList.Count + _contentObjList.Count);

            PlaceContentObj placeContentObj = new PlaceContentObj(_contentObjList);
            placeContentObj.AddObjs(ctx, ref surfaceObjs);

            PlaceMarkObj placeMarkObj = new PlaceMarkObj(_markObjList);
            placeMarkObj.AddObjs(ctx, ref surfaceObjs);
        }

        /// <summary>
        /// The CTM must be computed first, because the clip box is found by mapping the PDFPage
        /// clip box through that matrix.
        /// </summary>
        private void SetContentInfo(ref ContentObjInfo content, XmlElement xmObj, XmlNode node)
        {
            content.strCTM = ComposeSurfaceHelper.CalPageTransform(xmObj, (XmlElement)node);
            content.strClipBox = ComposeSurfaceHelper.CalPageClipBox((XmlElement)node, content.strCTM);
        }

        private string GenDisplayName()
        {
            string strSide = _surfaceAttr.isBack ? global::Elecroc.Process.Compose.ext.Resource.SIDE_BACK : global::Elecroc.Process.Compose.ext.Resource.SIDE_FRONT;
            return string.Format("{0}_{1}", _surfaceAttr.strOrigiName, strSide);
        }

        /// <summary>
        /// Copies the job name (trailing whitespace removed) and the surface's name, sheet,
        /// signature and side into the info later given to the mark generator. _surfaceAttr must
        /// already be set.
        /// </summary>
        private void GenCommentInfo(string strJobName)
        {
            _commenfInfo.strJobName = strJobName.TrimEnd();
            _commenfInfo.strSurfaceName = _surfaceAttr.strOrigiName;
            _commenfInfo.nSheetNo = _surfaceAttr.sheetNo;
            _commenfInfo.nSigNo = _surfaceAttr.sigNo;
            _commenfInfo.isBack = _surfaceAttr.isBack;
        }

        /// <summary>
        /// The preview image is named after the surface and sized from the XML width, height and
        /// DPI. ParseSurfaceObj draws into it before it is disposed, and its path is exposed
        /// through ComposerPreviewFullName.
        /// </summary>
        private void CreateSurfaceObjs()
        {
            string path = Path.Combine(_strSurfacekPath, Stock.Surface.ParseName(_surfaceAttr.strSurfaceName).PrevImgName());
            ComposerPreviewFullName = path;
            _genPreview = new GenPreview(_parsexml.GetWidth(), _parsexml.GetHeight(), _parsexml.GetDPI(), path);
            ParseSurfaceObj();
            _genPreview.Dispose();
        }

        /// <summary>
        /// Walks the enabled elements in document order. Consecutive non-page elements that have
        /// graphics operations are collected, and the batch is flushed into one mark PDF when a
        /// page element or the last element is reached. Each PDFPage of a page element becomes a
        /// content object. isStart is shared by both kinds, so marks and pages get interleaved slot
        /// numbers. Example with a non-default surface type: CropMark, GrayBar, PageContent with
        /// two pages, ColorBar gives mark 0, pages 1 and 2, then mark 3.
        /// </summary>
        private void ParseSurfaceObj()
        {
            _markObjList = new List<MarkObjInfo>();
            _contentObjList = new List<ContentObjInfo>();

            // In pre-separated mode the color info is a list of separation names; otherwise it is
            // a spot-color dictionary. Only one of the two comes back filled.
            bool bPreSep = _parsexml.IsPreSep();
            _strTplName = _parsexml.GetTplName();

            List<string> sepColors;
            Dictionary<string, float[]> spots;
            ComposeSurfaceHelper.GetSurfaceColorInfo(_parsexml, bPreSep, out sepColors, out spots);

            XmlNodeList nodeList = _parsexml.GetNodeList();

            List<XmlNode> graphicNodeList = new List<XmlNode>();
            int isStart = 0;
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlElement xmNode = (XmlElement)nodeList[i];
                string strType = xmNode.GetAttribute("Type");

                if (!_pageTypeList.Contains(strType))
                {
                    XmlNode graphicNode = nodeList[i].SelectSingleNode("GraphicsOperations");
                    if (graphicNode != null && graphicNode.HasChildNodes)         // 判断节点下是否有元素
                    {
                        graphicNodeList.Add(xmNode);
                    }

                    // A non-page element is held back unless it is the last one, so a trailing run
                    // of marks is still flushed.
                    if (i != nodeList.Count - 1)
                    {
                        continue;
                    }
                }

                // Reached on a page element or on the final element; the pending graphics become
                // one mark PDF that takes the slot before this element's pages.
                if (graphicNodeList.Count > 0)
                {
                    _genMarkPdf.SetSize(_surfaceAttr.fWidth, _surfaceAttr.fHeight);
                    _genMarkPdf.SetCommentInfo(_commenfInfo);
                    List<string> sepColorList;
                    Dictionary<string, float[]> spotDict;
                    string strMarkFileName = _genMarkPdf.GenMarks(graphicNodeList, sepColors, spots, bPreSep, out sepColorList, out spotDict, _genPreview);
                    // An empty file name means no mark PDF was produced. The batch is still
                    // cleared, and isStart does not advance.
                    if (strMarkFileName != string.Empty)
                    {
                        // The box covers the full surface. It is built as text and parsed back to
                        // floats, so width 595.3 and height 841.9 give [0, 0, 595.3, 841.9]; any
                        // token that fails to parse becomes 0.
                        string strBbox = string.Format(CultureInfo.InvariantCulture, "0 0 {0} {1}", _surfaceAttr.fWidth, _surfaceAttr.fHeight);
                        MarkObjInfo objInfo = new MarkObjInfo();
                        PagePDFInfo markInfo = new PagePDFInfo
                        {
                            FileSize = (int)new FileInfo(strMarkFileName).Length,
                            BBox = strBbox.Split(' ').Select(o =>
                                 {
                                     float val;
                                     float.TryParse(o, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out val);
                                     return val;
                                 }).ToArray(),
                            SepColor = sepColorList.ToArray(),
                            Spots = spotDict,
                        };
                        objInfo.info = markInfo;

                        objInfo.strFileName = PageFile.BuildName(strMarkFileName, 1);
                        objInfo.nIndex = isStart;
                        objInfo.nJobID = DBRow.JobID;
                        _markObjList.Add(objInfo);
                        isStart++;
                    }
                    graphicNodeList.Clear();
                }

                if (_pageTypeList.Contains(strType))
                {
                    XmlNodeList pageList = xmNode.SelectNodes(".//PDFPage");
                    foreach (XmlNode node in pageList)
                    {
                        // A missing or non-numeric ResID throws here, which makes Commit return 0.
                        int nPageID = int.Parse(((XmlElement)node).GetAttribute("ResID"));
                        ContentObjInfo objInfo = new ContentObjInfo();
                        objInfo.nPageID = nPageID;
                        objInfo.isMark = false;
                        // Only ImposeMark pages can become marks; PageContent and CustomMark pages
                        // always stay non-mark.
                        if (strType.CompareTo("ImposeMark") == 0)                                   // 传统拼版内容页不加处理
                        {
                            // With the default surface type, the ProofLine attribute decides; any
                            // other type makes every ImposeMark page a mark.
                            if (_surfaceAttr.sType == default(SurfaceType))                         //大运河拼版若有标记属性，按标记处理
                            {
                                if (xmNode.HasAttribute("ProofLine") && Convert.ToBoolean(xmNode.GetAttribute("ProofLine")))
                                {
                                    objInfo.isMark = true;
                                }
                                else
                                {
                                    objInfo.isMark = false;
                                }
                            }
                            else
                            {
                                objInfo.isMark = true; //传统拼版标记处理
                            }
                        }

                        SetContentInfo(ref objInfo, xmNode, node);
                        // For the default type, the element's Ord attribute sets the slot, and -1
                        // places the page after all ordered ones in PlaceContentObj. Other types
                        // use the running counter.
                        if (_surfaceAttr.sType == default(SurfaceType))                             //大运河拼版若有Ord属性，按照顺序摆放
                        {
                            if (xmNode.HasAttribute("Ord"))
                            {
                                objInfo.nIndex = Convert.ToInt32(xmNode.GetAttribute("Ord"));
                            }
                            else
                            {
                                objInfo.nIndex = -1;
                            }
                        }
                        else
                        {
                            objInfo.nIndex = isStart;
                        }
                        _contentObjList.Add(objInfo);
                        isStart++;

                        PagePDFInfo info;
                        string strFileName;
                        // Each page is loaded in its own short-lived context to get its PDF info
                        // and thumbnail file. The thumbnail is drawn into the preview at the
                        // computed CTM and clip box.
                        using (var ctx = DBContext.Default())
                        {
                            PageFile _res = (PageFile)ResourceExtension.Load(ctx, nPageID);
                            info = _res.CopyInfo();
                            strFileName = _res.Thumbnail();
                        }
                        _genPreview.DrawPdfThumb(strFileName, objInfo.strCTM, objInfo.strClipBox, info.BBox);
                    }
                }
            }
        }
    }
}
