/*
 * Fold cross mark: a square of side Length with one horizontal and one vertical black line through
 * its middle, placed like other symmetric marks.
 */
using Beldevo.Brabetra.Impo.Contract;
using System.Drawing;


namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// 中心对称标记 
    /// </summary>
    public class TFoldCross : TSymmetryMark
    {
        public TFoldCross(ILocalSite Sheet, PlaceObjType TypeID): base(Sheet, TypeID)
        {

        }
		public TFoldCross( TImpose Impose, PlaceObjType TypeID): base(Impose, TypeID)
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
            // With the default Length of 17, the box is 17×17.
            float Height = Bag.GetFloat(PropName.Length);
            return new RectangleF(0, 0, Height, Height);
        }

        public override void OnDraw(IGenerateAgent g)
        {
            //计算画图需要的参数
            float[] r;
            r = new float[4];
            ConvertLocal.LocalRect(LocalRect, r);


            g.SetPenWidth(Bag.GetFloat(PropName.PenWidth));
            if (Bag.GetBool(PropName.EnablePenCMYK))
                g.SetPenCMYK(0.0F, 0.0F, 0.0F, 1.0F); /* set pen to be black, although it shouldn't matter */
            else
                g.SetPenColor(1.0F); /* black */


            // The lines sit at half of r[3] and half of r[2], which for the 17-wide box puts both
            // at 8.5.
            g.DrawLine( new PointF(r[0],r[3]/2), new PointF(r[2],r[3]/2));
            g.DrawLine( new PointF(r[2]/2,r[1]), new PointF(r[2]/2, r[3]));

			
		}
	}
}
