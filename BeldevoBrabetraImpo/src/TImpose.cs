/*
 * Models one imposition layout loaded from XML: a grid of cells bounded by row and column gutters,
 * the pages placed in those cells, and the marks placed around them. Load reads the element's
 * properties and applies aliases, then builds gutters and pages from "GroupElements" and marks
 * from "ChildElements". The gutter lists drive all geometry: their counts give Rows and Columns,
 * and their sizes and positions give the page offsets and the local box. AdjustByRealPage, when
 * enabled, shifts the stored positions of gutters and fold marks by the difference between the
 * real page size and the margin-based cell size. Visit walks all held objects in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Beldevo.Brabetra.Impo.Contract;
using System.Drawing;

/************************************************************************/
/*   class TImpose is container for TGutter and TPlaceObj               */
/************************************************************************/

namespace Beldevo.Brabetra.Impo
{
    public class TImpose : ILocalSite, IImpose, IPropAccess
    {
        protected ILocalSite _parent;
        protected List<TPlaceObj> FCross = new List<TPlaceObj>();
        protected List<TPlaceObj> FPage = new List<TPlaceObj>();

        protected List<TGutter> FGutterH = new List<TGutter>();
        protected List<TGutter> FGutterV = new List<TGutter>();
        protected List<TPlaceObj> FMarks = new List<TPlaceObj>();
        private List<TPlaceObj> FSigMarks = new List<TPlaceObj>();


        #region root_ele
        private PropBag bag = new PropBag();
        public IPropBag Bag
        {
            get { return bag; }
            set { bag = (PropBag)value; }
        }

        /// <summary>
        /// The parent supplies the sheet through Sheet() and the box that Offset aligns against.
        /// </summary>
        public TImpose(ILocalSite parent)
        { _parent = parent; }

        /// <summary>
        /// Properties are loaded and aliased before the children are built, so gutters, pages and
        /// marks are created once the layout's own bag is filled.
        /// </summary>
        public bool Load(XNode Node)
        {
            PropXML.LoadImposeXML(Node, bag.FProp);
            PropAlias.Apply(bag.FProp);
            LoadChildren(Node);
            return true;
        }

        /// <summary>
        /// Row and column gutters and pages come only from "GroupElements", and each child of
        /// "ChildElements" is tried as a mark. If either container element is absent, that part
        /// stays empty.
        /// </summary>
        private void LoadChildren(XNode root)
        {
            XElement groups = ((XElement)root).Element("GroupElements");
            if (groups != null)
            {
                LoadGutters(groups, FGutterH, true);
                LoadGutters(groups, FGutterV, false);
                LoadPages(groups, FPage);
            }

            XElement elements = ((XElement)root).Element("ChildElements");
            if (elements != null)
            {
                foreach (XElement e in elements.Elements())
                {
                    LoadMarks(e, FMarks);
                }
            }
        }

        /// <summary>
        /// Gutters get indices 0, 1, 2… in document order, separately for row and column gutters.
        /// </summary>
        private  void LoadGutters(XNode node, List<TGutter> v, bool Horz)
        { 
            String name = Horz ? "RowGutter" : "ColumnGutter";
            int nr = 0;
            TGutter gu;
            foreach (XElement e in ((XElement)node).Elements(name))
            {
                gu = new TGutter(this, nr++, Horz);
                gu.Load(e);
                v.Add(gu);
            }
        }

        private void LoadPages(XNode node, List<TPlaceObj> v)
        {
            int nr = 0;
            TPage page;
            foreach (XElement e in ((XElement)node).Elements("Page"))
            {
                page = new TImpoPage(this, nr++);
                page.Load(e);
                v.Add(page);
            }
        }

        /// <summary>
        /// The element name must parse as a PlaceObjType and map to a class in TObjCreator.
        /// Otherwise markObj stays null and the element is skipped without an error, because the
        /// parse exception is swallowed.
        /// </summary>
        private void LoadMarks(XNode node, List<TPlaceObj> v)
        {
            String strId = ((XElement)node).Name.ToString();
            TPlaceObj markObj = null;
            try
            {
                PlaceObjType type = (PlaceObjType)Enum.Parse(typeof(PlaceObjType), strId);
                markObj = TObjCreator(type);
            }
            catch
            {
            }
            if (markObj != null)
            {
                // The mark is added only after Load succeeds; an exception from Load propagates.
                markObj.Load(node);
                FMarks.Add(markObj);
            }
        }

        /// <summary>
        /// Returns null for any type with no case here, which LoadMarks treats as "skip this
        /// element".
        /// </summary>
        private TPlaceObj TObjCreator(PlaceObjType Type)
        {
            switch (Type)
            {
                case PlaceObjType.RegMark:
                case PlaceObjType.ToolMark:
                case PlaceObjType.CarryMark:
                case PlaceObjType.CheckMark:
                case PlaceObjType.CheckColorBar:
                case PlaceObjType.ColorBar:
                case PlaceObjType.Gray:
                case PlaceObjType.DesityBar:
                case PlaceObjType.PageRegMark:
                case PlaceObjType.AnchorMark:
                case PlaceObjType.PageNoteMark:
                    return new TRegMark(this, Type);
                case PlaceObjType.SideStitchMark:
                case PlaceObjType.BackStitchMark:
                case PlaceObjType.DotLineMark:
                case PlaceObjType.LaserMark:
                case PlaceObjType.SpineTextMark:
                    return new TBarMark(this, Type);
                case PlaceObjType.SpineAreaMark:
                    return new TCommentMark(this, Type);
                case PlaceObjType.BarCodeMark:
                    return new TBarCodeMark(this, Type);
                case PlaceObjType.SigMark:
                    return new TSigMark(this, Type);
                case PlaceObjType.CustomMark:
                    return new TCustomMark(this, Type);
                case PlaceObjType.CenterMark:
                    return new TCentralMark(this,Type);
                case PlaceObjType.CutMark:
                    return new TCropMark(this,Type);
                case PlaceObjType.FoldThreeMark:
                    return new TFoldThreeMark(this, Type);
                case PlaceObjType.FoldSingleMark:
                    return new TFoldSingleMark(this,Type);
                case PlaceObjType.FoldCrossMark:
                    return new TFoldCross(this, Type);
                default:
                    return null;
            }
        }
        #endregion

        #region ILocalBox...
        /// <summary>
        /// There is one more gutter than cells along each axis, since gutters bound the cells on
        /// both sides. For example, 4 column gutters give 3 columns. With no gutters this returns
        /// -1.
        /// </summary>
        public int Columns
        {
            get { return FGutterV.Count - 1; }
        }

        public int Rows
        {
            get { return FGutterH.Count - 1; }
        }

        /// <summary>
        /// Gets the layout's local box as a float array, builds the transform from CalcMatrix with
        /// the sheet's space rule, transforms the box, and turns the corner pair back into x, y,
        /// width and height.
        /// </summary>
        public RectangleF BBox
        {
            get
            {
                float[] FBox = new float[4];
                System.Drawing.Drawing2D.Matrix mt = new System.Drawing.Drawing2D.Matrix();
                ConvertLocal.LocalBox(this.LocalBox(), FBox);
                this.CalcMatrix(mt, Sheet().SpaceRule());
                ILocalSpace.TransRect(mt, FBox);
                return new RectangleF(FBox[0], FBox[1], FBox[2] - FBox[0], FBox[3] - FBox[1]);
            }
        }
        #endregion

        #region LocalPoint
        /// <summary>
        /// Visitors see pages first, then row gutters, then column gutters, then cross objects,
        /// then marks. Each gutter is visited itself before the visitor's VisitGutterH or
        /// VisitGutterV callback for it.
        /// </summary>
        public void Visit(IVisitTpl v)
        { int i;
            for (i = 0; i < FPage.Count; i++)
                FPage[i].Visit(v);
            for (i = 0; i < FGutterH.Count; i++)
            {
                FGutterH[i].Visit(v);
                v.VisitGutterH(FGutterH[i]);
            }
            for (i = 0; i < FGutterV.Count; i++)
            {
                FGutterV[i].Visit(v);
                v.VisitGutterV(FGutterV[i]); 
            }
            for (i = 0; i < FCross.Count; i++)
                FCross[i].Visit(v);
            for (i = 0; i < FMarks.Count; i++)
                FMarks[i].Visit(v);
        }
        #endregion

        [Obsolete]
        public void Impose(int Col, int Row)
        {
            throw new NotSupportedException();
        }

        [Obsolete]
        public void Remove()
        {
            throw new NotSupportedException();
        }

        [Obsolete]
        public IPlaceObj NewCustomMark()
        {
            throw new NotSupportedException();
        }

        [Obsolete]
        public IPlaceObj NewMark(PlaceObjType type)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws if Inx is outside 0..PageCount-1, and also if the stored page does not implement
        /// IPage.
        /// </summary>
        public IPage GetPage(int Inx)
        {
            IPage r = (IPage)FPage[Inx];
            return r;
        }

        public int GetPageCount()
        {
            return PageCount;
        }


        public int PageCount
        {
            get { return FPage.Count; }
        }

        /// <summary>
        /// Shifts each gutter by its GutterIndex times the per-cell size difference from MinusSize.
        /// For example, a real width of 210 and MarginL of 200 give 10, so a column gutter with
        /// index 3 moves 30 along X. Each call adds the shift again to the stored value.
        /// </summary>
        private void AdjustGutterForRealPage()
        { 
            SizeF sz = MinusSize;
            TGutter gt;
            IPropBag bag;
            float f, nr;
            for (int i = 0; i < FGutterH.Count; i++)
            {
                gt = FGutterH[i];
                bag = gt.Bag;
                f = bag.GetFloat(PropName.POS_Y);
                f += gt.GutterIndex * sz.Height;
                bag.SetFloat(PropName.POS_Y,f);

            }
            for (int i = 0; i < FGutterV.Count; i++)
            {
                gt = FGutterV[i];
                bag = gt.Bag;
                nr = bag.GetFloat(PropName.POS_X);
                nr += gt.GutterIndex * sz.Width;
                bag.SetFloat(PropName.POS_X, nr);
            }
        }

        /// <summary>
        /// Only the three fold mark types are moved. Each is shifted by its row and column count
        /// times MinusSize, relative to the edge its ANCHOR_OBJ_POINT refers to.
        /// </summary>
        private void AdjustMarksForRealPage()
        {
           IPropBag bag;
           ReferencePoint anchor;
           int nrow, ncol;
           float x, y;
           SizeF sz;
            foreach (TPlaceObj obj in FMarks)
            {
                if (obj.TypeID != PlaceObjType.FoldSingleMark &&
                    obj.TypeID != PlaceObjType.FoldThreeMark && obj.TypeID != PlaceObjType.FoldCrossMark)
                    continue;
                bag = obj.Bag;
                anchor = bag.GetAnchorPoint(PropName.ANCHOR_OBJ_POINT);
                nrow = bag.GetInt(PropName.POS_ROW);
                ncol = bag.GetInt(PropName.POS_COL);
                x = bag.GetFloat(PropName.POS_X);
                y = bag.GetFloat(PropName.POS_Y);
                sz = MinusSize;
                // With Rows 4, nrow 1 and a height difference of 10: top anchors move by -(4-1)*10
                // = -30, center anchors by 1*10 - 2*10 = -10, and bottom anchors by +10.
                switch (anchor)
                { 
                    case ReferencePoint.TOP_LEFT:
                    case ReferencePoint.TOP_CENTER:
                    case ReferencePoint.TOP_RIGHT:
                        y -= (Rows - nrow) * sz.Height;
                        break;
                    case ReferencePoint.CENTER_LEFT:
                    case ReferencePoint.CENTER:
                    case ReferencePoint.CENTER_RIGHT:
                        y += nrow * sz.Height - Rows /2f* sz.Height;
                        break;
                    case ReferencePoint.BOTTOM_LEFT:
                    case ReferencePoint.BOTTOM_CENTER:
                    case ReferencePoint.BOTTOM_RIGHT:
                        y += nrow * sz.Height;
                        break;
                }

                // The horizontal shift mirrors the vertical one. Right anchors count from the last
                // column, centers from the middle, and left anchors from column 0.
                switch (anchor)
                { 
                    case ReferencePoint.TOP_RIGHT:
                    case ReferencePoint.CENTER_RIGHT:
                    case ReferencePoint.BOTTOM_RIGHT:
                        x -= (Columns - ncol) * sz.Width;
                        break;
                    case ReferencePoint.TOP_CENTER:
                    case ReferencePoint.CENTER:
                    case ReferencePoint.BOTTOM_CENTER:
                        x += ncol * sz.Width - Columns / 2f * sz.Width;
                        break;
                    case ReferencePoint.TOP_LEFT:
                    case ReferencePoint.CENTER_LEFT:
                    case ReferencePoint.BOTTOM_LEFT:
                        x += ncol * sz.Width;
                        break;
                }
                bag.SetFloat(PropName.POS_X, x);
                bag.SetFloat(PropName.POS_Y, y);
            }
        }

        #region Revise ILocalSpace
        /// <summary>
        /// Needs at least one row gutter and one column gutter, or indexing throws. Position fills
        /// three floats. The start value ([0]) of the first gutter and the end value ([2]) of the
        /// last gutter give the outer edges, collected as left, top, right, bottom.
        /// </summary>
        public override RectangleF LocalBox()
        {
            float[] box1 = new float[3];
            float[] box2 = new float[3];
            float[] out4 = new float[4];
            FGutterH[0].Position(box1);
            FGutterH[FGutterH.Count - 1].Position(box2);
            out4[1] = box1[0];
            out4[3] = box2[2];
            FGutterV[0].Position(box1);
            FGutterV[FGutterV.Count - 1].Position(box2);
            out4[0] = box1[0];
            out4[2] = box2[2];
            return new RectangleF(out4[0], out4[1], out4[2] - out4[0], out4[3] - out4[1]);
        }

        public override ILocalSpace Parent()
        {
            return _parent;
        }

        public override float Rotation()
        {
            return Bag.GetRotation(PropName.ROTATION);
        }

        public override ReferencePoint ElementAnchorPoint
        {
            get { return Bag.GetAnchorPoint(PropName.ANCHOR_POINT); }
        }

        /// <summary>
        /// Starts from the stored POS_X/POS_Y. ConvertLocal.Offset then adjusts them using the
        /// object anchor, the element anchor, the parent's box and this box.
        /// </summary>
        public override void Offset(out float x, out float y)
        {
            x = Bag.GetFloat(PropName.POS_X);
            y = Bag.GetFloat(PropName.POS_Y);
            ConvertLocal.Offset(Bag.GetAnchorPoint(PropName.ANCHOR_OBJ_POINT), 
                ElementAnchorPoint, Parent().LocalBox(), LocalBox(), ref x, ref y);
        }

        public override void Offset2(out float x, out float y)
        {
            x = y = 0;
        }

        
        /// <summary>
        /// Throws InvalidCastException if the sheet reached through the parent is not a TSheet.
        /// </summary>
        public SizeF PaperSize()
        {
            return new SizeF(((TSheet)Sheet()).Bag.GetFloat(PropName.SHEET_WIDTH),
                ((TSheet)Sheet()).Bag.GetFloat(PropName.SHEET_HEIGHT));
        }

        public override void Ornament(System.Drawing.Drawing2D.Matrix mt, ILocalSpaceRule rule)
        {
            OrnamentAsymmetry(mt, rule);
        }

        public override void CoreMatrix(System.Drawing.Drawing2D.Matrix mt)
        {
            CoreAsymmetry(mt);
        }

        public override ISheetInner Sheet()
        {
            return _parent.Sheet();
        }

        private bool _isAdjustByRealPage;

        public bool IsAdjustByRealPage
        {
            get { return _isAdjustByRealPage; }
            set { _isAdjustByRealPage = value; }
        } 
        private SizeF _realPageSize;


        public SizeF RealPageSize
        {
            get { return _realPageSize; }
            set { _realPageSize = value; }
        }

        #endregion

        /// <summary>
        /// Gives the real page size minus the margin-based cell size, with MarginL as the width and
        /// MarginT as the height. This is the amount each cell grows when real page sizes are used.
        /// </summary>
        public SizeF MinusSize
        {
            get
            {
                SizeF margin = new SizeF(Bag.GetFloat(PropName.MarginL),
                   Bag.GetFloat(PropName.MarginT));
                SizeF sz = RealPageSize - margin;
                return sz;
            }
        }

        /// <summary>
        /// Nothing happens unless IsAdjustByRealPage is set. The flag must be set and RealPageSize
        /// assigned beforehand, because both adjustments read MinusSize.
        /// </summary>
        public void AdjustByRealPage()
        {
            if (IsAdjustByRealPage)
            {
                AdjustMarksForRealPage();
                AdjustGutterForRealPage();
            }
        }

        /// <summary>
        /// Gives the offset of gutter Num along one axis: Num cell sizes plus the sizes of the Num
        /// gutters before it. The cell size is MarginL/MarginT normally, or RealPageSize when
        /// adjusting. For example, Num 2, cell width 100 and gutter sizes 10 and 5 give 200 + 15 =
        /// 215. Num must not exceed the gutter count.
        /// </summary>
        public float MapGutter(bool Horz, int Num)
        {
            float sz1, sz2, ret;
            List<TGutter> v = new List<TGutter>();
            if (!IsAdjustByRealPage)
            {
                sz1 = Bag.GetFloat(PropName.MarginL);
                sz2 = Bag.GetFloat(PropName.MarginT);
            }
            else
            {
                sz1 = RealPageSize.Width;
                sz2 = RealPageSize.Height;
            }
            if (Horz)
            {
                ret = Num * sz2;
                v = FGutterH;
            }
            else
            {
                ret = Num * sz1;
                v = FGutterV;
            }

            for (int i = 0; i < Num; i++)
                ret += v[i].Size;
            return ret;
        }

        /// <summary>
        /// Crossings are numbered row by row across all column gutters. With 4 column gutters,
        /// CrossNo 6 gives row 1, column 2.
        /// </summary>
        public void MapCross(int CrossNo, out TGutter GutterH, out TGutter GutterV)
        {
            int row = CrossNo / FGutterV.Count;
            int col = CrossNo % FGutterV.Count;
            GutterH = FGutterH[row];
            GutterV = FGutterV[col];
        }


        /// <param name="v">rectangle x,y,w,h</param>
        public void PageBleed(int PageNo, float[] v)
        {
            int row = PageNo / Columns;
            int col = PageNo % Columns;
            v[0] = -FGutterV[col].RightMargin;
            v[1] = -FGutterH[row].TopMargin;
            v[2] = FGutterV[col].RightMargin + FGutterV[col + 1].LeftMargin;
            v[3] = FGutterH[row].TopMargin + FGutterH[row + 1].BottomMargin;
        }

        /// <summary>
        /// The page's corner lies just past gutter col or row. It is that gutter's mapped offset
        /// plus its own size. With the MapGutter example above, a third gutter of size 8 gives x =
        /// 215 + 8 = 223.
        /// </summary>
        public void MapPage(int PageNo, out float x, out float y)
        {
            int row = PageNo / Columns;
            int col = PageNo % Columns;
            x = MapGutter(false, col);
            y = MapGutter(true, row);
            x = x + FGutterV[col].Size;
            y = y + FGutterH[row].Size;
        }
    }
}
