/*
 * Fold mark made of several lines. Its box width comes from ExtraLength, AlignPoint and half of
 * Length. Depending on Direction, OnDraw draws either one centered vertical line or a baseline
 * with three verticals.
 */
using Beldevo.Brabetra.Impo.Contract;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// 中心对称标记 
    /// </summary>
    public class TFoldThreeMark : TSymmetryMark
    {
        public TFoldThreeMark(TImpose Impose, PlaceObjType TypeID) : base(Impose, TypeID)
        {

        }
        public TFoldThreeMark(ILocalSite Sheet, PlaceObjType TypeID) : base(Sheet, TypeID)
        {

        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            //缺省值
            Bag.SetFloat(PropName.PenWidth, 1.7638888F);
            Bag.SetFloat(PropName.Length, 17F);
            Bag.SetBool(PropName.Visible, true);
            Bag.SetInt(PropName.InkZonesX, 0);
            Bag.SetInt(PropName.InkZonesY, 0);

        }

        public override RectangleF LocalBox()
        {
            float iHeight;
            float iAdd, iStop;
            float[] rectPageBBox = new float[4];

            iHeight = Bag.GetFloat(PropName.Length);
            iAdd = Bag.GetFloat(PropName.ExtraLength);
            iStop = Bag.GetFloat(PropName.AlignPoint);

            // Example: Length 17, ExtraLength 10 and AlignPoint 5 give a 23.5×17 box.
            float iWidth = iAdd + iStop + iHeight / 2;
            rectPageBBox[0]=0 ;
            rectPageBBox[1]=0 ;
            return new RectangleF( rectPageBBox[0], rectPageBBox[1], iWidth, iHeight);
        }

        public override void OnDraw(IGenerateAgent g)
        {
            //开始计算画图需要的参数
            g.SetPenWidth(Bag.GetFloat(PropName.PenWidth));
            if (Bag.GetBool(PropName.EnablePenCMYK))
                g.SetPenCMYK(0.0F, 0.0F, 0.0F, 1.0F); /* set pen to be black, although it shouldn't matter */
            else
                g.SetPenColor(1.0F); /* black */

            // When Direction is set, only a vertical line at half the rect width is drawn.
            if (Bag.GetBool(PropName.Direction))
            {
                g.DrawLine(new PointF(LocalRect.Width / 2, 0), new PointF(LocalRect.Width / 2, LocalRect.Height));
            }
            else
            {
                float[] rectPageBBox;
                float iHeight;
                float iAdd, iStop;
                rectPageBBox = new float[4];
                iHeight = Bag.GetFloat(PropName.Length);
                ConvertLocal.LocalBox(LocalBox(), rectPageBBox);

                iAdd = Bag.GetFloat(PropName.ExtraLength);
                iStop = Bag.GetFloat(PropName.AlignPoint);

                // A horizontal line at y = Length spans the box. A full-height vertical stands at
                // ExtraLength + Length/4, and two shorter verticals start at Length/4: one
                // Length/4 from the left, the other AlignPoint beyond the long line. With 17, 10
                // and 5, the x values are 4.25, 14.25 and 19.25.
                g.DrawLine(new PointF(rectPageBBox[0], iHeight), new PointF(rectPageBBox[2], iHeight));
                g.DrawLine(new PointF(iAdd + iHeight / 4, 0), new PointF(iAdd + iHeight / 4, iHeight));
                g.DrawLine(new PointF((iHeight / 4), iHeight / 4), new PointF((iHeight / 4), iHeight));
                g.DrawLine(new PointF((iAdd + iHeight / 4) + iStop, iHeight / 4), new PointF((iAdd + iHeight / 4) + iStop, iHeight));
            }
        }
    }
}
