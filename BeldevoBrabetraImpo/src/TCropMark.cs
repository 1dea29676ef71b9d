/*
 * Crop marks that draw short corner lines around their local rectangle. A mark is held either by
 * the imposition, whose base constructor sets it up, or by a page; a page-held mark records the
 * page as its parent and applies its own defaults at once. LocalBox sizes the mark from the mark
 * length plus two amendment values. OnDraw draws one line for each enabled corner flag.
 */
using Beldevo.Brabetra.Impo.Contract;
using System.Drawing;

namespace Beldevo.Brabetra.Impo
{
	public class TCropMark: TSymmetryMark
	{
		/// <summary>
		/// True only for page-attached marks; Parent uses it to choose the page over the inherited
		/// parent.
		/// </summary>
		protected bool inPage = false;
        public TCropMark(TImpose Impose, PlaceObjType TypeID):base(Impose, TypeID)
		{
			inPage = false; //引用在impose中的TCropMark
		}
		public TCropMark(ILocalSite page, PlaceObjType TypeID)
			: base(page)
		{
			_parent = page;
            FTypeID = TypeID; 
			inPage = true;
			SetDefaults();
		}

        public override void SetDefaults()
		{
            float pmarkLength = 8.503937F;
            // Marks start hidden, so a mark draws nothing until Visible is set.
            Bag.SetBool(PropName.Visible, false);               //缺省值	
            Bag.SetFloat(PropName.PenWidth, 1);
            Bag.SetFloat(PropName.MarkLength, pmarkLength);  //LocalBox中的r[3]
            Bag.SetBool(PropName.EnablePenCMYK, false);
            Bag.SetAnchorPoint(PropName.ExtraRefPoint, ReferencePoint.BOTTOM_LEFT);
            Bag.SetAnchorPoint(PropName.AnchorPoint, ReferencePoint.BOTTOM_LEFT);
            Bag.SetBool(PropName.CornerLeftTop, true);  //Contains [default Y]
            Bag.SetBool(PropName.CornerRightTop, true); //Contains [default Y]
            Bag.SetBool(PropName.CornerLeftBottom, true);//Contains [default Y]
            Bag.SetBool(PropName.CornerRightBottom, true);//Contains [default Y]

            Bag.SetBool(PropName.AlwaysInside, false);//<!-- Contains [default Y|N] -->

		}

		public override ILocalSpace Parent()
		{
			if(inPage)
				return _parent;
			return base.Parent();
		}
        public override RectangleF LocalBox()
        {
            float[] r = new float[4];
            float x, y, iBleed;
            // Both sides start at MarkLength; AmendValue adds to the height and AmenReference adds
            // to the width.
            iBleed = Bag.GetFloat(PropName.MarkLength);
            x = y = iBleed;
            y += Bag.GetFloat(PropName.AmendValue);
            x += Bag.GetFloat(PropName.AmenReference); 
            r[0] = r[1] = 0;
            return new RectangleF(r[0], r[1], x, y);
        }

        public override bool Visible
        {
            get
            {
                // The bag flag and the inherited visibility must both be true.
                if (Bag.GetBool(PropName.Visible))
                    return base.Visible;

                return false;
            }
        }

        public override void OnDraw(IGenerateAgent g)
        {
            //开始计算画图需要的参数
            g.SetPenWidth(Bag.GetFloat(PropName.PenWidth));
            if (Bag.GetBool(PropName.EnablePenCMYK))
                g.SetPenCMYK(0.0F, 0.0F, 0.0F, 1.0F); /* set pen to be black, although it shouldn't matter */
            else
                g.SetPenColor(1.0F); /* black */
            float[] r;
            float[] rxRectPen = new float[3];
            float[] tYRectpen = new float[3];
            r = new float[4];
            ConvertLocal.LocalRect(LocalRect, r);
            float iHeight ;
            iHeight = Bag.GetFloat(PropName.MarkLength);

            // Index 0 is the rect origin, index 1 the origin plus MarkLength, and index 2 the far
            // edge. With MarkLength 8.5 and a 20×20 rect at 0,0, the x values are 0, 8.5 and 20.
            rxRectPen[0] = r[0];
            tYRectpen[0] = r[1];
            rxRectPen[1] = rxRectPen[0] + iHeight;
            tYRectpen[1] = tYRectpen[0] + iHeight;
            rxRectPen[2] = rxRectPen[0] + LocalRect.Width;
            tYRectpen[2] = tYRectpen[0] + LocalRect.Height;

            if( Bag.GetBool(PropName.CornerLeftTop))
                g.DrawLine( new PointF(rxRectPen[0],tYRectpen[2]), new PointF(rxRectPen[1],tYRectpen[2]));
            if( Bag.GetBool(PropName.CornerRightTop))
                g.DrawLine( new PointF(rxRectPen[2],tYRectpen[0]), new PointF(rxRectPen[2],tYRectpen[1]));
            if( Bag.GetBool(PropName.CornerLeftBottom))
                g.DrawLine( new PointF(rxRectPen[0],tYRectpen[1]), new PointF(rxRectPen[1],tYRectpen[1]));
            if( Bag.GetBool(PropName.CornerRightBottom))
                g.DrawLine( new PointF(rxRectPen[1],tYRectpen[0]), new PointF(rxRectPen[1],tYRectpen[1]));

        }
   	}
}
