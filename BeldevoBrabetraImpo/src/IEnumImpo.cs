/*
 * Provides the library entry point and the imposed page. TImpoLib turns a mark index into a mark
 * type code and creates templates. TImpoPage is one cell of a TImpose grid and takes its size,
 * offset, row and column from that imposition and from its own property bags. LocalRect grows the
 * page box by bleed chosen from the sheet state. ContentCTM combines the anchor, side-specific
 * rotation and offset, scaling and page spacing into a PageContent, which writes the content
 * matrix through the page's rule.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// 实现库接口  
    /// </summary>
    public class TImpoLib : IImpoLib
    {
        /// <summary>
        /// 枚举指定的印刷标记 
        /// </summary>
        public int EnumMark(int Inx)
        {
            // Fixed order of mark types for index lookup. Indexes 13 and 14 both give LineWork,
            // and the table has 15 entries.
            int[] Enum ={(int)PlaceObjType.velocity,(int)PlaceObjType.RegMark,(int)PlaceObjType.ColorBar,(int)PlaceObjType.SymMark,(int)PlaceObjType.AsymMark
						,(int)PlaceObjType.GuideLine,(int)PlaceObjType.FoldCross,(int)PlaceObjType.FoldPerpendicular,(int)PlaceObjType.FoldParallel, (int)PlaceObjType.FoldCrimss,(int)PlaceObjType.FoldConcertina 
	                    ,(int)PlaceObjType.ColorBox,(int)PlaceObjType.ConverTemplate,(int)PlaceObjType.LineWork,(int)PlaceObjType.LineWork  //为了一造图， (int)PlaceObjType.ConverTemplate原来是20，现在是25
					};

            // Any index from 15 upward returns -1, so callers can stop enumerating at the first
            // -1.
            if (Inx >= Enum.Length)
                return -1;

            return Enum[Inx];
        }

        public ITemplate CreateTpl()
        {
            return TTemplate.Create();
        }
    }

    /// <summary>
    /// 拼版页面
    /// </summary>
    public class TImpoPage : TPage
    {

        /// <summary>
        /// The owning imposition supplies the parent space, the real-page size switch, the grid
        /// columns and the page offsets.
        /// </summary>
        protected TImpose FImp;
        public TImpoPage(TImpose Imp, int PageNo)
        {
            Init(Imp, PageNo);
        }
        /// <summary>
        /// Resets the base state first, then stores the owner and the page number, which Row and
        /// Column use as the cell index.
        /// </summary>
        protected void Init(TImpose Imp, int PageNo)
        {
            base.Init();
            FImp = Imp;
            FPageNo = PageNo;
        }

        public override ILocalSpace Parent()
        {
            return FImp;
        }

        public override PlaceObjType TypeID
        { get { return PlaceObjType.page; } }
        /// <summary>
        /// 页面内容的旋转角度
        /// </summary>
        /// <returns></returns>
        public override float Rotation()
        {
            return Bag.GetRotation(PropName.Rotation);
        }

        /// <summary>
        /// LocalBox返回的PageSize
        /// </summary>
        public override RectangleF LocalBox()
        {

            return new RectangleF(new PointF(0, 0), PageSize);
        }
        public override SizeF PageSize
        {
            //获取Page的逻辑大小
            get
            {
                SizeF size = new SizeF();
                float width = Bag.GetFloat(PropName.Width);
                float height = Bag.GetFloat(PropName.Height);

                // When the imposition adjusts by real page, every page takes the shared real size
                // and the bag's Width and Height are ignored.
                if (!FImp.IsAdjustByRealPage)
                {
                    size.Width = width;
                    size.Height = height;
                }
                else
                {
                    size.Width = FImp.RealPageSize.Width; 
                    size.Height = FImp.RealPageSize.Height;
                }
                return size;
            }
        }

        private SizeF BleedSize
        {
            get
            {
                // Total bleed per axis: left plus right for the width, top plus bottom for the
                // height.
                return new SizeF(
                Bag.GetFloat(PropName.BleedLeft) + Bag.GetFloat(PropName.BleedRight),
                Bag.GetFloat(PropName.BleedTop) + Bag.GetFloat(PropName.BleedBottom));
            }
        }

        public override void Offset2(out float x, out float y)
        {
            x = 0;
            y = 0;
        }
        /// <summary>
        /// 根据offset的参数计算位移
        /// </summary>
        public override void Offset(out float x, out float y)
        {
            // With real-page adjustment, the imposition computes the position from the page
            // number. Otherwise the bag offset is shifted by ConvertLocal.Offset, using the page's
            // reference and anchor points against the imposition box and the page box.
            if (FImp.IsAdjustByRealPage)
                FImp.MapPage(FPageNo, out x, out y);
            else
            {
                x = Bag.GetFloat(PropName.OffsetX);
                y = Bag.GetFloat(PropName.OffsetY);

                ConvertLocal.Offset(
                    Bag.GetAnchorPoint(PropName.ExtraRefPoint),
                    Bag.GetAnchorPoint(PropName.AnchorPoint),
                    FImp.LocalBox(), LocalBox(),
                    ref  x, ref  y);
            }
        }
        public override RectangleF LocalRect        //all page export
        {
            get
            {
                float[] r = new float[4];
                float[] rt = new float[4];
                float[] offset = new float[4];
                RectangleF rZone;
                // rZone holds the bleed the sheet state allows on each side (X left, Y top, Width
                // right, Height bottom). iOption flags the sides that take the full bag bleed.
                EdgeOption iOption = State().Bleed((IPage)this, out rZone);//iOption为出血状态
                offset[0] = rZone.X;
                offset[1] = rZone.Y;
                offset[2] = rZone.Width;
                offset[3] = rZone.Height;
                rt[0] = Bag.GetFloat(PropName.BleedLeft);
                rt[1] = Bag.GetFloat(PropName.BleedTop);
                rt[2] = Bag.GetFloat(PropName.BleedRight);
                rt[3] = Bag.GetFloat(PropName.BleedBottom);
                ConvertLocal.LocalBox(LocalBox(), r);
                // For each side, the bag's bleed is used when the side is flagged or the zone is
                // larger, so no side extends by more than the bag value.
                if ((iOption & EdgeOption.BleedLeft) > 0 || offset[0] > rt[0])
                    offset[0] = rt[0];
                if ((iOption & EdgeOption.BleedTop) > 0 || offset[1] > rt[1])
                    offset[1] = rt[1];
                if ((iOption & EdgeOption.BleedRight) > 0 || offset[2] > rt[2])
                    offset[2] = rt[2];
                if ((iOption & EdgeOption.BleedBottom) > 0 || offset[3] > rt[3])
                    offset[3] = rt[3];
                // On a back or virtual back side the page is mirrored, so the right bleed is added
                // on the left. For a box 595 wide with effective left bleed 8.5 and right bleed 3,
                // the front rect starts at x −8.5 and the back rect at −3, and both are 606.5
                // wide.
                if (State().isBack || Sheet().Object().isVirtualBack)
                {
                    return new RectangleF(
                    r[0] - offset[2],
                    r[1] - offset[1],
                    r[2] + offset[0] + offset[2],
                    r[3] + offset[1] + offset[3]);
                }
                else
                {
                    return new RectangleF(
                    r[0] - offset[0],
                    r[1] - offset[1],
                    r[2] + offset[0] + offset[2],
                    r[3] + offset[1] + offset[3]);
                }


            }
        }

        /// <summary>
        /// Page numbers fill the grid row by row: with 4 columns, page 6 is column 2 and row 1.
        /// Columns must be nonzero, or the modulo here and the division in Row throw.
        /// </summary>
        public override int Column
        {
            get
            {
                int cols = FImp.Columns;
                return FPageNo % cols;
            }
        }

        public override int Row
        {
            get
            {
                int cols = FImp.Columns;
                return FPageNo / cols;
            }
        }

        /// <summary>
        /// Builds this page's content transformation in mt. It gathers placement data into a
        /// PageContent, and PageContent.CalcMatrix then applies that data with this page's rule.
        /// </summary>
        public override void ContentCTM(Matrix mt)
        {
            PageContent PageInner = new PageContent(this);
            float[] SheetBBox = new float[4]; ;

            //获取SheetBBox
            ConvertLocal.LocalBox(LocalBox(), SheetBBox);

            //获取页码对齐点
            bool baBackSide = State().isBack;
            int iAnchorPoint;
            // The anchor follows only State().isBack, while rotation and offset below also switch
            // to the back bag for a virtual back sheet.
            if (baBackSide)
            {
                iAnchorPoint = (int)(BackPageBag.GetAnchorPoint(PropName.AnchorPoint));
            }
            else
            {
                iAnchorPoint = (int)(FrontPageBag.GetAnchorPoint(PropName.AnchorPoint));
            }

            PageInner.Pos = iAnchorPoint;
            float offsetX, offsetY;
            if (baBackSide || Sheet().Object().isVirtualBack)
            {
                PageInner.Rotate = BackPageBag.GetRotation(PropName.Rotation);
                offsetX = BackPageBag.GetFloat(PropName.OffsetX);
                offsetY = BackPageBag.GetFloat(PropName.OffsetY);
            }
            else
            {
                PageInner.Rotate = FrontPageBag.GetRotation(PropName.Rotation);
                offsetX = FrontPageBag.GetFloat(PropName.OffsetX);
                offsetY = FrontPageBag.GetFloat(PropName.OffsetY);
            }
            PageInner.IsZoomToFit = IsZoomToFit;
            // The scale depends on rotation, anchor and offset. It is computed before the box so
            // that the zoom step below can use it.
            PageInner.PageScaleXY = GetPageScaleXY(PageInner.Rotate, iAnchorPoint, offsetX, offsetY);    //根据旋转来返回scaleXY
            PageInner.OriginX = offsetX;
            PageInner.OriginY = offsetY;
            if (iAnchorPoint == 4) PageInner.Center = true; else PageInner.Center = false;
            ConvertLocal.PageBBox(State().PageBBox((IPage)this), PageInner.Box); //获取BBox ,页面大小+bleed
            // Scales the box about its lower-left corner, treating Box[2] and Box[3] as the far
            // edges: a 0,0,600,800 box at scale 0.5 becomes 0,0,300,400. Rotation is not applied
            // in this step.
            if (IsZoomToFit)     //pmpage width>pageBBox
            {
                PageInner.Box[2] = PageInner.Box[0] + (PageInner.Box[2] - PageInner.Box[0]) * PageInner.PageScaleXY;
                PageInner.Box[3] = PageInner.Box[1] + (PageInner.Box[3] - PageInner.Box[1]) * PageInner.PageScaleXY;  //此处计算未考虑旋转
            }
            PointF ptOffset = new PointF();
            ptOffset = State().PageOffset((IPage)this);   //相邻页面的间隔
            PageInner.OffsetX = ptOffset.X;
            PageInner.OffsetY = ptOffset.Y;
            // Anchors 0–8 form a 3×3 grid. Anchors 0–2 put the box at the top, with Y measured
            // down from the sheet height; 3 and 5 center it vertically; 6–8 rest on offsetY.
            // Anchors 0, 3 and 6 sit left, 1 and 7 are centered horizontally, and 2, 5 and 8 align
            // right. Anchor 4 keeps the raw offsets and relies on Center. With sheet height 842,
            // offsetY 10 and Box[3] 800, anchor 0 gives Y = 32. This switch does not set X or Y
            // for any other anchor value.
            switch (iAnchorPoint)
            {
                case 0: PageInner.X = offsetX; PageInner.Y = SheetBBox[3] - offsetY - PageInner.Box[3]; break;
                case 1: PageInner.X = SheetBBox[2] / 2.0f - PageInner.Box[2] / 2.0f; PageInner.Y = SheetBBox[3] - offsetY - PageInner.Box[3]; break;
                case 2: PageInner.X = SheetBBox[2] - offsetX - PageInner.Box[2]; PageInner.Y = SheetBBox[3] - offsetY - PageInner.Box[3]; break;
                case 3: PageInner.X = offsetX; PageInner.Y = SheetBBox[3] / 2.0f - PageInner.Box[3] / 2.0f; break;
                case 4: PageInner.X = offsetX; PageInner.Y = offsetY; PageInner.Center = true; break;
                case 5: PageInner.X = SheetBBox[2] - offsetX - PageInner.Box[2]; PageInner.Y = SheetBBox[3] / 2.0f - PageInner.Box[3] / 2.0f; break;
                case 6: PageInner.X = offsetX; PageInner.Y = offsetY; break;
                case 7: PageInner.X = SheetBBox[2] / 2.0f - PageInner.Box[2] / 2.0f; PageInner.Y = offsetY; break;
                case 8: PageInner.X = SheetBBox[2] - offsetX - PageInner.Box[2]; PageInner.Y = offsetY; break;
            }//根据页面和offset调整左下角位置


            PageInner.CalcMatrix(mt, Rule());
        }


        /// <summary>
        /// Defaults mark the front and back sides as 1 and 2, set no rotation and bottom-left
        /// anchors, zero the front offsets, and put bleed only on the left and bottom edges.
        /// </summary>
        public override void SetDefaults()
        {
            FrontPageBag.SetInt(PropName.PageSide, 1);
            BackPageBag.SetInt(PropName.PageSide, 2);
            FrontPageBag.SetRotation(PropName.Rotation, Contract.Rotation.R0);
            BackPageBag.SetRotation(PropName.Rotation, Contract.Rotation.R0);
            Bag.SetAnchorPoint(PropName.AnchorPoint, ReferencePoint.BOTTOM_LEFT);   //Contains
            Bag.SetBool(PropName.StateFlag, true);                                  //Contains
            FrontPageBag.SetFloat(PropName.OffsetX, 0);                              //page offset
            FrontPageBag.SetFloat(PropName.OffsetY, 0);

            Bag.SetFloat(PropName.BleedLeft, 8.503937F);                         //printout的出血线
            Bag.SetFloat(PropName.BleedBottom, 8.503937F);                         //printout的出血线
            Bag.SetAnchorPoint(PropName.ExtraRefPoint, ReferencePoint.BOTTOM_LEFT);     //Contains
            Bag.SetAnchorPoint(PropName.AnchorPoint, ReferencePoint.BOTTOM_LEFT);       //Contains
            Bag.SetRotation(PropName.Rotation, Contract.Rotation.R0);
        }
    }

}
