/*
 * Receives callbacks from an imposition engine as it walks templates, sheets and faces, and turns
 * each face's placed pages, custom marks, marks and gutters into a list of PlaceObj handed to
 * CreateSurface. Page files come from the flat Pages list by page number or from PartPages by part
 * name, depending on NoPartName. Marks and gutters are drawn into one shared generator agent
 * created on demand through NewMarkGen. Each page or custom mark placement, and EndFace, first
 * closes that agent into one object via CreateMark, so runs of marks form a layer that keeps its
 * stacking place between content objects. BeginFace must run before PreparePage, because it
 * creates the separation and spot collections that EndFace sets to null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Render;
using Beldevo.Brabetra.Stock;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Beldevo.Brabetra.Process.Impo
{
    /// <summary>
    /// Layout 对象，用于实现ILayoutSink 和ILayoutContents 与排版引擎交互
    /// </summary>
    public class Layout : ILayoutSink, ILayoutContents
    {
        /// <summary>
        /// Cache of PDF info keyed by PageFile ID and filled only by PDFInfo; nothing here clears
        /// it, so entries outlive the face that created them.
        /// </summary>
        private Dictionary<int, PagePDFInfo> _info = new Dictionary<int, PagePDFInfo>();

        /// <summary>
        /// Used by page number alone when NoPartName is true.
        /// </summary>
        public List<PageFile> Pages { get; set; }

        /// <summary>
        /// Used by part name, then page number, when NoPartName is false.
        /// </summary>
        public Dictionary<string, List<PageFile>> PartPages { get; set; }

        /// <summary>
        /// Keyed by the ICustomMark Name.
        /// </summary>
        public Dictionary<string, PageFile> CustomMarks { get; set; }

        public Func<Layout, IGenerateAgent> NewMarkGen { get; set; }

        public Func<Layout, IGenerateAgent, PlaceObj> CreateMark { get; set; }

        public Action<Layout, List<PlaceObj>> CreateSurface { get; set; }

        public Action<string, int, float, float> ReportSizeNotMatch { get; set; }

        public bool NoPartName { get; set; }

        public bool IsZoomToFit { get; set; }

        /// <summary>
        /// 当前面码的色版
        /// </summary> 
        public string[] CurSepColor { get; private set; }
        /// <summary>
        /// 当前面码的spot
        /// </summary>
        public Dictionary<string, float[]> CurSpots { get; private set; }
        /// <summary>
        /// Resolves the PageFile the same way LayPage does, then returns the cached copy for its ID
        /// or stores a fresh CopyInfo; pages sharing an ID share one cached object. An unknown part
        /// or out-of-range number throws from the indexer.
        /// </summary>
        public PagePDFInfo PDFInfo(string partName, int pageNo)
        {
            int id;
            if (NoPartName)
            {
                id = Pages[pageNo].ID;
            }
            else
            {
                id = PartPages[partName][pageNo].ID;
            }

            PagePDFInfo cache;
            if (_info.TryGetValue(id, out cache))
            {
                return cache;
            }
            else
            {
                if (NoPartName)
                {
                    return _info[id] = Pages[pageNo].CopyInfo();
                }
                else
                {
                    return _info[id] = PartPages[partName][pageNo].CopyInfo();
                }
            }
        }

        private List<PlaceObj> _curObjs = new List<PlaceObj>();

        IGenerateAgent _curMark;

        /// <summary>
        /// Disposes the agent when it is disposable before CreateMark turns it into an object.
        /// Resetting it to null makes the next LayMark or LayGutter start a new layer.
        /// </summary>
        private void FinishCurrentMarkLayer()
        {
            if (_curMark == null)
                return;
            var cur = _curMark as IDisposable;
            if (cur != null)
            {
                cur.Dispose();
            }

            //创建pdf对象
            PlaceObj item = CreateMark(this, _curMark);
            _curObjs.Add(item);

            _curMark = null;
        }

        public void BeginTemplate(ITemplate tpl)
        {

        }

        public void BeginSheet(ISheet sheet)
        {

        }

        public void BeginFace(bool isBack)
        {
            // Fresh collections for each face; 6 is only the initial capacity.
            CurSpots = new Dictionary<string, float[]>(6);
            CurSepColor = new string[0];
        }

        public void PreparePage(IPlaceObj page)
        {
            PagePDFInfo pdfInfo = PDFInfo(((IPage)page).PartName, ((IPage)page).PageNo());

            // Union drops duplicates and keeps first-seen order, e.g. {Cyan, Black} with {Black,
            // Yellow} gives {Cyan, Black, Yellow}. For spots, a later page overwrites an equal
            // key.
            CurSepColor = CurSepColor.Union(pdfInfo.SepColor).ToArray();
            foreach (var item in pdfInfo.Spots)
            {
                CurSpots[item.Key] = item.Value;
            }
        }

        public void PrepareCustomMark(IPlaceObj mark)
        {

        }

        public void LayPage(IPage page, RectangleF clipBox)
        {
            FinishCurrentMarkLayer();

            PageFile pf;
            if (NoPartName)
            {
                pf = Pages[page.PageNo()];
            }
            else
            {
                pf = PartPages[page.PartName][page.PageNo()];
            }

            // Blank pages add nothing and skip the size check, but any open mark layer was already
            // closed above.
            if (pf.IsBlank())
                return;

            var info = pf.CopyInfo();

            float[] bbox = info.BBox;
            // BBox is read as x0, y0, x1, y1, e.g. {0, 0, 595, 842} gives 595 by 842.
            var w = bbox[2] - bbox[0];
            var h = bbox[3] - bbox[1];

            page.IsZoomToFit = IsZoomToFit;


            var obj = new ContentObj
            {
                Page = pf,
                ClipBox = clipBox.Rect2BBox().ToJDFList(),
                CTM = page.GetCTM().Elements.ToJDFList()
            };//创建对象，2个属性：文件信息，矩阵数列
            _curObjs.Add(obj);
            // The object is added before the check; the signed difference is clip minus content,
            // e.g. clip width 600 against 595 reports 5.
            if (Math.Abs(clipBox.Width - w) >= 0.001 || Math.Abs(clipBox.Height - h) >= 0.001)
            {
                ReportSizeNotMatch(pf.FileName, pf.PageNo, clipBox.Width - w, clipBox.Height - h);
            }
        }

        public void LayCustomMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox)
        {
            FinishCurrentMarkLayer();

            var mtMark = (ICustomMark)mark;
            var markBox = mark.LocalRect;

            PageFile markFile = CustomMarks[mtMark.Name];

            var markIC = markFile.CopyInfo();
            
            RectangleF bbox = mtMark.MarkBox;
            // n is the ceiling of the ratio, so the mark is tiled across the box: 250 / 100 gives
            // 3 copies, 200 / 100 gives 2.
            var f = markBox.Width / bbox.Width;
            int n = (int)f;
            if (f != n)
                n++;
            for (int i = 0; i < n; i++)
            {
                // Cloned because Translate changes the matrix it is called on; each copy is offset
                // by i * bbox.Width + markBox.X in the mark's own coordinates.
                var ctm2 = ctm.Clone();
                ctm2.Translate(i * bbox.Width + markBox.X, 0);

                var obj = new ContentObj
                {
                    Page = CustomMarks[mtMark.Name],
                    ClipBox = clipBox.Rect2BBox().ToJDFList(),
                    CTM = ctm2.Elements.ToJDFList()
                };
                _curObjs.Add(obj);
            }
        }

        /// <summary>
        /// Signature marks get their surface name from the GetSurfaceName delegate at the moment
        /// they are drawn.
        /// </summary>
        public void LayMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox)
        {
            if (_curMark == null)
            {
                _curMark = NewMarkGen(this);
            }

            var mtMark = mark as ISignatureMark;
            if (mtMark != null)
            {
                mtMark.SurfaceName = GetSurfaceName();
            }

            mark.Draw(_curMark);
        }

        /// <summary>
        /// Gutters draw into the same open agent as marks, so they share one layer.
        /// </summary>
        public void LayGutter(IGutter gutter, Matrix ctm, RectangleF clipBox)
        {
            if (_curMark == null)
            {
                _curMark = NewMarkGen(this);
            }

            gutter.Draw(_curMark);
        }

        public void EndFace()
        {
            FinishCurrentMarkLayer();

            // CreateSurface gets the live list, which is cleared right after it returns, so it
            // must use the contents before returning.
            CreateSurface(this, _curObjs);
            _curObjs.Clear();

            // PreparePage after EndFace without a new BeginFace would hit these nulls.
            CurSepColor = null;
            CurSpots = null;
        }

        public void EndSheet()
        {

        }

        public void EndTemplate()
        {

        }


        /// <summary>
        /// These clip members always throw.
        /// </summary>
        [Obsolete]
        public void BeginClip(int ClipNo, float[] BBox)
        {
            throw new NotImplementedException();
        }

        [Obsolete]
        public void EndClip()
        {
            throw new NotImplementedException();
        }

        [Obsolete]
        public void BeginClip(float[] ClipBox)
        {
            throw new NotImplementedException();
        }

        public RectangleF PageBBox(string partName, int pageNo)
        {
            var attr = PDFInfo(partName, pageNo).BBox;
            // Converts the cached x0, y0, x1, y1 array into a rectangle.
            return RectangleF.FromLTRB(attr[0], attr[1], attr[2], attr[3]);
        }

        /// <summary>
        /// Bypasses the cache. Returns false only when PS_PAGEMOVED is present and its string form
        /// is "0"; a missing key counts as creep.
        /// </summary>
        public bool IsCreep(string partName, int pageNo)
        {
            PagePDFInfo pdfInfo;
            if (NoPartName)
            {
                pdfInfo = Pages[pageNo].CopyInfo();
            }
            else
            {
                pdfInfo = PartPages[partName][pageNo].CopyInfo();
            }
            var extinfo = pdfInfo.ExtInfos;
            if (extinfo.ContainsKey(ExtInfoKey.PS_PAGEMOVED.ToString()) && extinfo[ExtInfoKey.PS_PAGEMOVED.ToString()].ToString() == "0")
            {
                return false;
            }
            return true;
        }

        public Func<string> GetSurfaceName { get; set; }

        public string SurfaceName { get; set; }
    }
}
