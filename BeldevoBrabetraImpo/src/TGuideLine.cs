/*
 * Guide line mark: a horizontal bar, a centered vertical stem and a filled trapezoid. It is drawn
 * in process colors chosen by CMYK flags and, when enabled, again in each spot color. Its box
 * width is a quarter of Length unless Width is set. On the back of a tumble sheet it builds its
 * matrix itself rather than using the inherited CalcMatrix.
 */
using System;
using System.Linq;
using Beldevo.Brabetra.Impo.Contract;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// 中心对称标记 
    /// </summary>
    public class TGuideLine : TSymmetryMark
    {
        public TGuideLine(ILocalSite Sheet, PlaceObjType TypeID) : base(Sheet, TypeID)
        {

        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            Bag.SetFloat(PropName.PenWidth, 14.173228F);
            Bag.SetBool(PropName.FollowRotate, false);
        }

        public override void CalcMatrix(Matrix mt, ILocalSpaceRule rule)
        {
            //判断是否在输出页面大小内
            WorkStyle WorkType = FSheet.GetWorkStyle();
            // A virtual back counts as a back side.
            bool IsBack = FSheet.isBack() || FSheet.isVirtualBack;
            if (WorkType == WorkStyle.Tumble)
            {
                if (IsBack)
                {
                    ILocalSpace p = null;
                    ILocalSpace tp = this;
                    Matrix mm = new Matrix();
                    Matrix mtBox = new Matrix();
                    // Walks from this mark up through each parent until Parent returns null.
                    // Appending each CoreMatrix applies the mark's own transform first and its
                    // outermost parent's last.
                    do
                    {
                        p = tp;
                        Matrix m = new Matrix();
                        p.CoreMatrix(m);
                        mm.Multiply(m, MatrixOrder.Append);
                        p = tp.Parent();
                        tp = p;
                    } while (tp != null);
                    // Ornament fills mtBox with the rule's transform. Multiply prepends by
                    // default, so this transform acts before the parent chain, and the combined
                    // result is then prepended to mt.
                    Ornament(mtBox, rule);
                    mm.Multiply(mtBox);
                    mt.Multiply(mm);
                }
                else
                {
                    base.CalcMatrix(mt, rule);
                }
            }
            else
                base.CalcMatrix(mt, rule);
        }
        public override RectangleF LocalBox()
        {
            float[] r = new float[4];
            float iHeight = Bag.GetFloat(PropName.Length);
            // Example: Length 40 gives a width of 10 unless Width is in the bag.
            float iWidth = iHeight * 0.25F;
            if (Bag.IsContain(PropName.Width))
                iWidth = Bag.GetFloat(PropName.Width);

            r[0] = 0;
            r[1] = 0;
            return new RectangleF(r[0], r[1], iWidth, iHeight);
        }

        public override void OnDraw(IGenerateAgent g)
        {
            if (!Bag.GetBool(PropName.Visible))
                return;
            float iHeight = Bag.GetFloat(PropName.Length);
            // A zero Length draws nothing.
            if (iHeight == 0.0)
                return;
            float zDeep = Bag.GetFloat(PropName.PenWidth);
            float zBrushWidth = zDeep;
            // Brush width falls back to the pen width when BrushWidth is absent.
            if( Bag.IsContain(PropName.BrushWidth) )
                zBrushWidth = Bag.GetFloat(PropName.BrushWidth);
            g.SetPenWidth(zDeep);
            long C, M, Y, K;
            // Each flag sets its ink to either full or none.
            C = Bag.GetBool(PropName.PenC) ? 1 : 0;
            M = Bag.GetBool(PropName.PenM) ? 1 : 0;
            Y = Bag.GetBool(PropName.PenY) ? 1 : 0;
            K = Bag.GetBool(PropName.PenK) ? 1 : 0;
            g.SetPenCMYK(C, M, Y, K);

            float[] r;
            r = new float[ 4];
            ConvertLocal.LocalRect(LocalRect, r);
            float iWidth = LocalRect.Width;  
            float izHeight = LocalRect.Height;
            PointF LTRightpt = new PointF( 0, izHeight/4);
            PointF LTLeftpt = new PointF( iWidth, izHeight/4);
            PointF TopDownpt = new PointF( iWidth/2, 0 );
            PointF BottomDownpt = new PointF( iWidth / 2, izHeight);
            g.DrawLine(LTRightpt, LTLeftpt);
            // The stem is drawn only when IsSpotEmpty is true, using the narrower of the pen and
            // brush widths.
            if (g.IsSpotEmpty())
            {
                g.SetPenWidth(Math.Min(zDeep, zBrushWidth));
                g.DrawLine(TopDownpt, BottomDownpt);
            }
            g.SetBrushCMYK(C, M, Y, K);
            // The fill starts at x = (width − pen width)/2, which centers a pen-wide base; for
            // example, width 10 and pen 4 start at x = 3.
            g.FillTrapezoidal(new PointF((iWidth - zDeep) / 2, 0.0f), zDeep, izHeight, zBrushWidth);
            // Restores the pen width that was narrowed for the stem.
            g.SetPenWidth(zDeep);
            //-------------------------
            //如果是专色
            if(Bag.GetBool(PropName.SpotVisible))
            { 
                // Each spot name repeats the bar, stem and fill at full tint, restoring the pen
                // width after the stem.
                g.SetGState(true);
                foreach(string spot in g.SpotNames())
                {
                    g.SetPenSpot(spot, 1.0F);
                    g.DrawLine(LTRightpt, LTLeftpt);
                    if (g.IsSpotEmpty())
                    {
                        g.SetPenWidth(Math.Min(zDeep, zBrushWidth));
                        g.DrawLine(TopDownpt, BottomDownpt);
                        g.SetPenWidth(zDeep);
                    }
                    g.SetBrushSpot(spot, 1.0F);
                    g.FillTrapezoidal(new PointF((iWidth - zDeep) / 2, 0.0f), zDeep, izHeight, zBrushWidth);
                }
            }


        }
    }
}
