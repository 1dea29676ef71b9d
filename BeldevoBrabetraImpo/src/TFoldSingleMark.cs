/*
 * Single fold mark: one vertical black line in a box as wide as the pen and as tall as Length,
 * with defaults of 1.7638888 and 17.
 */
using Beldevo.Brabetra.Impo.Contract;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// 中心对称标记 
    /// </summary>
    public class TFoldSingleMark : TSymmetryMark
    {
        public TFoldSingleMark(TImpose Impose, PlaceObjType TypeID) : base(Impose, TypeID)
        {

        }
        public TFoldSingleMark(ILocalSite Sheet, PlaceObjType TypeID) : base(Sheet, TypeID)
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
            float[] r = new float[4];
            iHeight = Bag.GetFloat(PropName.Length);
            r[0] = 0;
            r[1] = 0;
            r[3] = iHeight;
            // The box width equals the pen width, so the stroke fills it; the defaults give a
            // 1.7638888 × 17 box.
            float iWidth = Bag.GetFloat(PropName.PenWidth);
            r[2] = iWidth;
            return new RectangleF(r[0], r[1],  r[2] - r[0], r[3] - r[1]); 
        }


        public override void OnDraw(IGenerateAgent g)
        {
            g.SetPenWidth(Bag.GetFloat(PropName.PenWidth));
            if (Bag.GetBool(PropName.EnablePenCMYK))
                g.SetPenCMYK(0.0F, 0.0F, 0.0F, 1.0F); /* set pen to be black, although it shouldn't matter */
            else
                g.SetPenColor(1.0F); /* black */
            float iWidth  = Bag.GetFloat(PropName.PenWidth);
            g.SetPenWidth(iWidth);
            float[] r;
            r = new float[ 4];
            ConvertLocal.LocalRect(LocalRect, r);
            float iHeight = (r[3] - r[1]);
            // The line runs at half the rect width, from r[1] upward by the rect height; for the
            // default box, x is about 0.88.
            float xValue = (r[2]-r[0])/2;
            PointF TopDownpt = new PointF(xValue, r[1]);
            PointF BottomDownpt = new PointF(xValue, r[1]+iHeight );
            g.DrawLine(TopDownpt, BottomDownpt);
        }
    }
}
