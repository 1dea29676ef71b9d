/*
 * Renders templates by visiting them, and also acts as the run state the template queries. Run
 * registers the engine as the template's state and maps template page numbers to real pages
 * through Feeder, or through one feeder per part. It then consumes those pages, starts the creep
 * signature and visits the template. Each sheet is drawn as a front face and, when FrontAndBack is
 * false, again as a back face. Each face is visited twice: first PrepareSheet lets Layout prepare
 * pages and custom marks and records bound signature numbers, then the engine lays gutters, pages
 * and marks into Layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Beldevo.Brabetra.Stock;
using System.Linq;


namespace Beldevo.Brabetra.Impo.Render
{
    public class RenderEngine : IVisitTpl, IRunState
    {
        #region IVisitTpl Members

        public void VisitGutterH(IGutter g)
        {
            // Only gutters with WhiteSubstrate are laid; the rest are skipped here.
            if (g.WhiteSubstrate)
            {
                Layout.LayGutter(g, g.GetCTM(), g.Rect);
            }
        }

        public void VisitGutterV(IGutter g)
        {
            if (g.WhiteSubstrate)
            {
                Layout.LayGutter(g, g.GetCTM(), g.Rect);
            }
        }
        public void VisitSheet(ISheet sheet)
        {
            // PrepareSheet fills this dictionary for each face and HandleSigMark reads it.
            // Clearing it here keeps numbers from passing to the next sheet, while the back face
            // still sees the front face's entries.
            _sigMakNameNum.Clear(); //每开始一个印张都清空印张标记序号的字典  2012.8.30

            _curSheetBBox = sheet.BBox;

            WorkStyle = sheet.WorkStyle;
            Layout.BeginSheet(sheet);
            // The single shared creeper is told the sheet index before the faces are drawn.
            // Per-part creepers get no NewSheet call.
            if (NoPartName)
            {
                Creeper.NewSheet(SheetInx);
            }
            // The template reads this through isBack while DrawFace runs, so it must be set before
            // each DrawFace call.
            _isBack = false;
            DrawFace(sheet);
            // When FrontAndBack is false, the same sheet is drawn a second time as the back face.
            if (!sheet.FrontAndBack)
            {
                _isBack = true;
                DrawFace(sheet);
            }
            Layout.EndSheet();
            // Run never resets _sheetInx, so it counts sheets across all templates rendered by
            // this engine.
            ++_sheetInx;
        }

        public void VisitImpose(IImpose impose)
        {
            // Lets the impose pass this engine on to its children.
            impose.Visit(this);
        }

        public void VisitPage(IPlaceObj page)
        {
            if (page.Visible)
            {
                // The casts assume every page object passed here also implements IPage. Hidden
                // pages are neither laid nor have their crops visited.
                Layout.LayPage((IPage)page, page.Rect());

                ((IPage)page).VisitCrop(this);
            }
        }

        public void VisitMark(IPlaceObj mark)
        {
            // Signature numbering is updated even for marks that turn out to be invisible, because
            // it runs before the Visible check.
            ISignatureMark sigMark = mark as ISignatureMark;
            if (sigMark != null)
            {
                HandleSigMark(sigMark);
            }

            if (!mark.Visible) return;
            if (mark.TypeID != PlaceObjType.CustomMark)
            {
                Layout.LayMark(mark, mark.GetCTM(), mark.Rect());
            }
            else
            {
                // A custom mark takes its box from the PageFile stored under the mark's name. A
                // missing name throws KeyNotFoundException. The BBox array holds corners, so
                // 10,20,110,70 becomes a box at (10,20) with size 100×50.
                var tag = CustomMarks[((ICustomMark)mark).Name];
                var f = tag.CopyInfo().BBox;
                ((ICustomMark)mark).MarkBox = new RectangleF(f[0], f[1], f[2] - f[0], f[3] - f[1]);
                Layout.LayCustomMark(mark, mark.GetCTM(), mark.Rect());
            }
        }

        /// <summary>
        /// Both properties are set from outside. MaxSeqNo is the base added to each sequential
        /// mark's InitialNo. TempMaxSeqNo only grows here and keeps the highest number assigned.
        /// </summary>
        public int MaxSeqNo { get; set; }
        public int TempMaxSeqNo { get; set; }
        private void HandleSigMark(ISignatureMark sig)
        {
            sig.IsFirstSheet = IsFirstSheet;
            sig.IsLastSheet = IsLastSheet;

            if (sig.Sequential)
            {
                // For example, MaxSeqNo 100 and InitialNo 3 give SequenceNo 103, and TempMaxSeqNo
                // becomes at least 103.
                sig.SequenceNo = MaxSeqNo + sig.InitialNo;
                TempMaxSeqNo = Math.Max(TempMaxSeqNo, sig.SequenceNo);
            }

            // The number comes from PrepareSheet. It stored the number under the name of the
            // SequenceID 2 mark during the first pass over this face, using the same MaxSeqNo +
            // InitialNo formula.
            if (sig.SequenceID == 1 && _sigMakNameNum.ContainsKey(sig.BindSigMarkName)) //找出与2有绑定关系的1
            {
                sig.SignatureNum = _sigMakNameNum[sig.BindSigMarkName];
            }
        }


        [Obsolete]
        public void VisitCutLine(ICutLine cutLine)
        {
            throw new NotSupportedException();
        }

        #endregion
        private bool _isBack;
        /// <summary>
        /// Counts Run calls, one per template, and is exposed as SignatureInx.
        /// </summary>
        private int _sigInx = 0;
        private int _sheetInx = 0;
        public int[] PageMap { get; private set; }	// Map PlaceNo -> PageNo
        private RectangleF _curSheetBBox;
        private Dictionary<int, int> _seqNo = new Dictionary<int, int>();// [sequenceNo] = initNo
        // 印张组件比较的时候不能依赖 seq，因为这个信息只有印刷库有。所以要将该信息传出来供组件比较。
        private Dictionary<string, int> _sigMakNameNum = new Dictionary<string, int>();  //保存印张标记序号(@@)

        #region IRunState Members

        public ILayoutContents Contents { get; set; }
        public ILayoutSink Layout { get; set; }
        public IPageFeed Feeder { get; set; }
        public IPageAdj Adjuster { get; set; }
        public IPageCreep Creeper { get; set; }
        public bool IsFirstSheet { get; set; }
        public bool IsLastSheet { get; set; }
        /// <summary>
        /// Keyed by custom mark name and read by VisitMark.
        /// </summary>
        public Dictionary<string, PageFile> CustomMarks { get; set; }

        /// <summary>
        /// Both maps are built in Run, so template page lookups are only valid during or after Run.
        /// </summary>
        public int PageNo(int TemplateNo, string partName)
        {
            if (NoPartName)
            {
                return PageMap[TemplateNo];
            }
            else
            {
                return PartPageMap[partName][TemplateNo];
            }
        }

        public RectangleF PageBBox(IPage page)
        {
            // Contents is looked up by the page's part name and its own PageNo.
            return Contents.PageBBox(page.PartName, page.PageNo());
        }

        public EdgeOption Bleed(IPage page, out RectangleF val)
        {
            return Adjuster.PageBleed(page, out val);
        }

        /// <summary>
        /// Starts from the adjuster's offset for the page. PointF is a struct, so changing it here
        /// leaves the adjuster's stored value alone. Creep is added only for pages that Contents
        /// marks, with X added and Y subtracted.
        /// </summary>
        public PointF PageOffset(IPage page)
        {
            int pageNo = page.PageNo();

            PointF offset = Adjuster.AdjPos(pageNo);

            bool isProtLine = Contents.IsCreep(page.PartName, page.PageNo());
            if (isProtLine)
            {
                if (NoPartName)
                {
                    PointF creepOffset = Creeper.Creep(pageNo);
                    offset.X += creepOffset.X;
                    offset.Y -= creepOffset.Y;
                }
                else
                {
                    // The per-part creeper is found by the page's PartName; a part missing from
                    // the dictionary throws.
                    PointF creepOffset = PartCreeper[page.PartName].Creep(pageNo);
                    offset.X += creepOffset.X;
                    offset.Y -= creepOffset.Y;
                }


            }
            return offset;
        }

        public RectangleF MarkBBox(IPropBag prop)
        {
            throw new NotSupportedException();
        }

        public void Run(ITemplate tpl)
        {
            // Must come first, because the template's pages call PageNo, PageOffset and Bleed back
            // on this engine while they are visited.
            tpl.SetState(this);	// 这里加入实现模版不依赖具体实现的算法。
            Layout.BeginTemplate(tpl);
            if (NoPartName)
            {
                // The page count is one more than the highest template page number over all parts,
                // so a maximum of 15 gives 16 slots. If the template has no pages, Max throws.
                int ctPage = tpl.MaxPageNo().Select(item => item.Value).Max() + 1;
                PageMap = Feeder.MapPage(ctPage);
                // Consume must come after MapPage, because MapPage uses the consumed count from
                // before this signature.
                Feeder.Consume(ctPage);
                Creeper.NewSignature(_sigInx, tpl.SheetCount, PageMap);
            }
            else
            {
                // Rebuilt on every Run, so only the current template's per-part maps are kept.
                PartPageMap = new Dictionary<string, int[]>();
                foreach (var i in tpl.MaxPageNo())
                {

                    var maxCount = i.Value + 1;
                    PartPageMap.Add(i.Key, PartFeeder[i.Key].MapPage(maxCount));
                    PartFeeder[i.Key].Consume(maxCount);
                    PartCreeper[i.Key].NewSignature(_sigInx, tpl.SheetCount, PartPageMap[i.Key]);
                }
            }
            // The visit comes after the maps are built, because page lookups during the visit read
            // them.
            tpl.Visit(this);
            Layout.EndTemplate();
            // Advances once per template.
            ++_sigInx;
        }

        public bool isBack
        {
            get
            {
                return _isBack;
            }
        }

        public int SheetInx
        {
            get
            {
                return _sheetInx;
            }
            set
            {
                _sheetInx = value;
            }
        }

        public int SignatureInx
        {
            get
            {
                return _sigInx;
            }
            set
            {
                _sigInx = value;
            }
        }

        public WorkStyle WorkStyle { get; private set; }

        /// <summary>
        /// The first pass over a face. It lets the sink prepare every page and custom mark before
        /// anything is laid. It also records the numbers of SequenceID 2 signature marks under
        /// their SignatureName for the engine's second pass. DrawFace starts it at a sheet's
        /// children, so reaching VisitSheet throws.
        /// </summary>
        private class PrepareSheet : IVisitTpl
        {
            public Dictionary<string, int> SigMakNameNum { get; set; }
            public int MaxSeqNo { get; set; }
            public ILayoutSink Sink { get; set; }

            #region IVisitTpl Members

            public void VisitGutterH(IGutter g)
            {
            }

            public void VisitGutterV(IGutter g)
            {
            }

            public void VisitSheet(ISheet sheet)
            {
                throw new InvalidOperationException("Unexpected !");
            }

            public void VisitImpose(IImpose impose)
            {
                impose.Visit(this);
            }

            public void VisitPage(IPlaceObj page)
            {
                Sink.PreparePage(page);
            }

            public void VisitMark(IPlaceObj mark)
            {
                if (mark.TypeID == PlaceObjType.CustomMark)
                {
                    Sink.PrepareCustomMark(mark);
                }

                var sigMark = mark as ISignatureMark;
                if (sigMark != null)
                {
                    HandleSigMark(sigMark);
                }
            }

            private void HandleSigMark(ISignatureMark sig)
            {
                // Only the first mark with a given name is stored; later ones are ignored, so no
                // key is ever added twice.
                if (sig.SequenceID == 2 && !SigMakNameNum.ContainsKey(sig.SignatureName))  //将与2有绑定关系的1记入
                {
                    if (sig.Sequential)
                    {
                        SigMakNameNum.Add(sig.SignatureName, MaxSeqNo + sig.InitialNo);
                    }
                    else
                    {
                        SigMakNameNum.Add(sig.SignatureName, sig.SignatureNum);
                    }
                }
            }

            [Obsolete]
            public void VisitCutLine(ICutLine cutLine)
            {
                throw new NotSupportedException();
            }

            #endregion
        }
        #endregion

        #region RenderEngine 成员

        private void DrawFace(ISheet sheet)
        {

            Layout.BeginFace(_isBack);
            // PrepareSheet gets the engine's own dictionary, not a copy, so its entries are seen
            // by HandleSigMark in the second pass. MaxSeqNo is copied at this moment.
            sheet.VisitChild(new PrepareSheet
            {
                Sink = this.Layout,
                SigMakNameNum = this._sigMakNameNum,
                MaxSeqNo = this.MaxSeqNo
            });
            sheet.VisitChild(this);
            Layout.EndFace();

        }
        #endregion


        #region 多码制

        /// <summary>
        /// These are used in place of Feeder, Creeper and PageMap when NoPartName is false, and
        /// their keys are the part names of the template's pages.
        /// </summary>
        public Dictionary<string, IPageFeed> PartFeeder { get; set; }
        public Dictionary<string, IPageCreep> PartCreeper { get; set; }
        public Dictionary<string, int[]> PartPageMap { get; private set; }
        /// <summary>
        /// Chooses between the single feeder and creeper and the per-part dictionaries in Run,
        /// PageNo, PageOffset and VisitSheet.
        /// </summary>
        public bool NoPartName { get; set; }
        public string JobLayOutPath { get; set; }
        #endregion
    }

}
