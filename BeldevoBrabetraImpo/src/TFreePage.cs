/*
 * Models a page placed freely on a sheet site. Its trim size, rotation, offsets and bleed limits
 * come from the page's property bags, while the run state from State() supplies the side being
 * laid out and each page's bleed, content box and content offset. LocalBox is the trim box at the
 * origin, LocalRect widens it by bleed, and Offset positions the page on its parent through
 * ConvertLocal's anchor arithmetic. ContentCTM turns the front or back content settings into a
 * PageContent whose CalcMatrix fills the caller's matrix, and SetDefaults seeds the bags with a
 * 595 by 842 trim, bottom-left anchors and zero offsets.
 */
using System;
using System.Drawing; 
using System.Drawing.Drawing2D;
using Beldevo.Brabetra.Impo.Contract;


namespace Beldevo.Brabetra.Impo
{
   public class TFreePage : TPage
   {
       /// <summary>
       /// The site this page sits on. Parent returns it and Offset calls its LocalBox, so it must
       /// be non-null before Offset runs.
       /// </summary>
       protected ILocalSite FSheet;

       public override PlaceObjType TypeID{get {return PlaceObjType.Free;}}

       public TFreePage(ILocalSite Sheet)
       {
           Init();
           this.FSheet = Sheet;
       }

       public override ILocalSpace Parent()
       { 
            return FSheet; 
       }

       public override RectangleF LocalRect
       {
	       get 
	       { 

		        float[] bleed = new float[4];		
		        float[] minbleed = new float[4];
		        float[] maxbleed = new float[4];
                RectangleF rectBleed = new RectangleF();

                EdgeOption o = State().Bleed(this, out rectBleed);

                // Edges are read as left, bottom, right, top: State().Bleed gives X, Y, Width,
                // Height in that order, and the bag gives the maxima. Each edge keeps the run
                // state's bleed unless that edge is flagged in the returned option or exceeds the
                // bag value. In either of those cases the bag value is used.
                minbleed[0] = rectBleed.X;
                minbleed[1] = rectBleed.Y;
                minbleed[2] = rectBleed.Width;
                minbleed[3] = rectBleed.Height;

                maxbleed[0] = Bag.GetFloat(PropName.BleedLeft);
                maxbleed[1] = Bag.GetFloat(PropName.BleedBottom);
                maxbleed[2] = Bag.GetFloat(PropName.BleedRight);
                maxbleed[3] = Bag.GetFloat(PropName.BleedTop);

		        ConvertLocal.LocalBox(LocalBox(), bleed);

                // Example with the default run state and SetDefaults: the state bleed is zero with
                // Left flagged, so left becomes BleedLeft 8.503937. Bottom and top stay 0, because
                // 0 does not exceed their bag values. Right stays 0 unless BleedRight is negative.
                if ((o & EdgeOption.Left)>0 || minbleed[0] > maxbleed[0]) minbleed[0] = maxbleed[0];
                if ((o & EdgeOption.Bottom)>0 || minbleed[1] > maxbleed[1]) minbleed[1] = maxbleed[1];
                if ((o & EdgeOption.Right)>0 || minbleed[2] > maxbleed[2]) minbleed[2] = maxbleed[2];
                if ((o & EdgeOption.Top)>0 || minbleed[3] > maxbleed[3]) minbleed[3] = maxbleed[3];

                // On the back, real or virtual, the box is shifted left by the right bleed instead
                // of the left one, mirroring the page; width and height still add both sides. With
                // the example above, the front rect is (-8.503937, 0, 603.503937, 842) and the
                // back rect starts at x 0.
                if (State().isBack || Sheet().Object().isVirtualBack)
                {
	                return new RectangleF(
                        bleed[0] - minbleed[2],
		                bleed[1] - minbleed[1],
		                bleed[2]+ minbleed[0]+minbleed[2],
		                bleed[3]+ minbleed[1]+minbleed[3]);
                                }
                else
                {
                    return new RectangleF(
                    bleed[0] - minbleed[0],
     	             bleed[1] - minbleed[1],
     	             bleed[2]+ minbleed[0]+minbleed[2],
     	             bleed[3]+ minbleed[1]+minbleed[3]);
                }

             }
       }


       public override RectangleF LocalBox()
       {
        float[] b = new float[4];
        b[0] = b[1] = 0;
        b[2] = PageSize.Width;
        b[3] = PageSize.Height;
        return new RectangleF(b[0], b[1], b[2], b[3]);
       }

       public override int Column{get { return 0; }}

       public override int Row{get { return 0; }}

       /// <summary>
       /// Trim width and height come straight from the bag. LocalBox, and through it Offset and
       /// ContentCTM, take the page size from here.
       /// </summary>
       public override SizeF PageSize
       {
	        get
	        {
                SizeF z = new SizeF();
		        float x=Bag.GetFloat(PropName.TrimSizeWidth); 
		        float y=Bag.GetFloat(PropName.TrimSizeHeight);
                z.Width=x;  z.Height=y;
		        return z;
	        }
       }

       public override float Rotation()
       {
	       float rotate = 0;

	       rotate = Bag.GetRotation(PropName.Rotation);
	       return rotate;
       }


       /// <summary>
       /// Starts from the bag's OffsetX and OffsetY. ConvertLocal.Offset then adds the PagePoint
       /// anchor's position in the parent box and subtracts the ReferencePoint anchor's position in
       /// this page's box. With both anchors at BOTTOM_LEFT, as SetDefaults sets them, the bag
       /// offsets pass through unchanged.
       /// </summary>
       public override void Offset(out float x,out float y)
       {
	       x =Bag.GetFloat(PropName.OffsetX);
	       y =Bag.GetFloat(PropName.OffsetY);

           ConvertLocal.Offset(Bag.GetAnchorPoint(PropName.PagePoint), Bag.GetAnchorPoint(PropName.ReferencePoint),
				        Parent().LocalBox(),LocalBox(),ref x, ref  y);
       }
       
       public override void Offset2(out float x ,out float y )
       { x = y = 0; }

       public override FaceOption OnFace
       {
            get{return (FaceOption)Bag.GetVisableSide(PropName.PrintOn);}
       }

       public override void ContentCTM(Matrix mt)
       {
        PageContent rc = new PageContent(this);
        float[] b = new float[4];

        ConvertLocal.LocalBox(this.LocalBox(), b);

        float ox, oy;
        int rp;

        // Placement, rotation and offsets come from BackPageBag when laying out the back or a
        // virtual back, and from FrontPageBag otherwise. The anchor is kept as an int for the
        // switch below.
        if (State().isBack || Sheet().Object().isVirtualBack)
        {
	        rp=(int)BackPageBag.GetAnchorPoint(PropName.ReferencePoint); 
	        rc.Rotate=BackPageBag.GetRotation(PropName.Rotation);

	        ox=BackPageBag.GetFloat(PropName.OffsetX); 
	        oy=BackPageBag.GetFloat(PropName.OffsetY);
        }
        else
        {
	        rp=(int)FrontPageBag.GetAnchorPoint(PropName.ReferencePoint); 
	        rc.Rotate=FrontPageBag.GetRotation(PropName.Rotation);

	        ox=FrontPageBag.GetFloat(PropName.OffsetX); 
	        oy=FrontPageBag.GetFloat(PropName.OffsetY);
        }

        rc.IsZoomToFit =IsZoomToFit;
        // The scale is computed only after rotation, anchor and offsets are known, because
        // GetPageScaleXY takes all of them as inputs.
        rc.PageScaleXY = GetPageScaleXY(rc.Rotate,rp,ox,oy);

        rc.Pos = rp; rc.OriginX=ox; rc.OriginY=oy; rc.Center=(rp==(int) ReferencePoint.CENTER);
        // rc.Box holds edges [x0, y0, x1, y1] from the run state's content box. With zoom-to-fit,
        // the far edges are scaled about x0, y0, so a 500 by 700 box at the origin with scale 0.5
        // becomes 250 by 350.
        ConvertLocal.PageBBox(State().PageBBox(this), rc.Box);

        if (IsZoomToFit)
        {
	        rc.Box[2]=rc.Box[0]+(rc.Box[2]-rc.Box[0])*rc.PageScaleXY;
            rc.Box[3] = rc.Box[1] + (rc.Box[3] - rc.Box[1]) * rc.PageScaleXY;
        }

	        PointF ptff = new PointF();
	        ptff = State().PageOffset(this);
	        rc.OffsetX =ptff.X;
	        rc.OffsetY =ptff.Y;

        // X and Y place the content's lower-left corner in page space, with y growing upward. b[2]
        // and b[3] serve as page width and height, and rc.Box[2] and rc.Box[3] as content width
        // and height; these match when both boxes start at 0. Centered axes ignore the offset on
        // that axis, and CENTER passes ox and oy through with Center set. Example: TOP_LEFT on a
        // 595 by 842 page with 500 by 700 content and oy 10 gives Y = 842 - 10 - 700 = 132.
        switch(rp)
        {
            case (int) ReferencePoint.TOP_LEFT:
	            rc.X=ox;
	            rc.Y=b[3]-oy-rc.Box[3];
            break;
            case (int) ReferencePoint.TOP_CENTER:
	            rc.X=b[2]/2- rc.Box[2]/2;
	            rc.Y=b[3]-oy-rc.Box[3];
            break;
            case (int) ReferencePoint.TOP_RIGHT:
	            rc.X=b[2]-ox-rc.Box[2];
	            rc.Y=b[3]-oy-rc.Box[3];
            break;
            case (int) ReferencePoint.CENTER_LEFT:
	            rc.X=ox;
	            rc.Y=b[3]/2-rc.Box[3]/2;
            break;
            case (int) ReferencePoint.CENTER:
	            rc.X=ox;
	            rc.Y=oy;
	            rc.Center=true;
            break;
            case (int) ReferencePoint.CENTER_RIGHT:
	            rc.X=b[2]-ox-rc.Box[2];
	            rc.Y=b[3]/2-rc.Box[3]/2;
            break;
            case (int) ReferencePoint.BOTTOM_LEFT:
	            rc.X=ox;
	            rc.Y=oy;
            break;
            case (int) ReferencePoint.BOTTOM_CENTER:
	            rc.X=b[2]/2-rc.Box[2]/2;
	            rc.Y=oy;
            break;
            case (int) ReferencePoint.BOTTOM_RIGHT:
	            rc.X=b[2]-ox-rc.Box[2];
	            rc.Y=oy;
            break;
        }

        // Runs after rc is fully populated and fills mt using this page's Rule().
        rc.CalcMatrix(mt, Rule());
       }


       /// <summary>
       /// Only the front bag gets explicit offsets here; the back bag keeps whatever offsets it
       /// already holds. Bleed is set only on the left and top edges, and LocalRect treats these
       /// values as maxima.
       /// </summary>
       public override void SetDefaults()
       {
	        FrontPageBag.SetInt(PropName.Mode, (int) PageMode.Inner);
	        BackPageBag.SetInt(PropName.Mode, (int) PageMode.Back);

	        FrontPageBag.SetRotation(PropName.Rotation, Contract.Rotation.R0);
	        BackPageBag.SetRotation(PropName.Rotation, Contract.Rotation.R0);

	        Bag.SetAnchorPoint(PropName.ReferencePoint, ReferencePoint.BOTTOM_LEFT);

	        Bag.SetBool(PropName.IsZoomToFit, true);

	        FrontPageBag.SetFloat(PropName.OffsetX, 0);
	        FrontPageBag.SetFloat(PropName.OffsetY, 0);

	        Bag.SetVisableSide(PropName.PrintOn, VisableSide.FRONT_AND_BACK);

	        Bag.SetFloat(PropName.OffsetX, 0);
	        Bag.SetFloat(PropName.OffsetY, 0);

	        // PageSize reads these values back, so a page is 595 by 842 after SetDefaults until
	        // they are changed.
	        Bag.SetFloat(PropName.TrimSizeWidth, 595F);
	        Bag.SetFloat(PropName.TrimSizeHeight, 842F);

	        Bag.SetFloat(PropName.BleedLeft, 8.503937F); //3mm
	        Bag.SetFloat(PropName.BleedTop, 8.503937F);
	
	        Bag.SetAnchorPoint(PropName.PagePoint, ReferencePoint.BOTTOM_LEFT);
	        Bag.SetAnchorPoint(PropName.ReferencePoint, ReferencePoint.BOTTOM_LEFT); 
       }

  }
}
