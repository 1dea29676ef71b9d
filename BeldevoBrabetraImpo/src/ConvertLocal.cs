/*
 * Turns rectangles into four-float edge arrays, and works out where an element lands when one of
 * its nine anchor points is pinned to an anchor point of its parent. LocalBox, LocalRect, BBox and
 * PageBBox all forward to RecToFloat. The two shorter Offset overloads reduce rectangles to sizes
 * and pass them to the SizeF overload, which does the arithmetic.
 */
using Beldevo.Brabetra.Impo.Contract;
using System.Drawing;

namespace Beldevo.Brabetra.Impo
{
   public static class ConvertLocal
   {
        public static void LocalBox(RectangleF rf, float[] b)
        {
             RecToFloat(rf, b);
        }

        public static void LocalRect(RectangleF rf, float[] b)
        {
             RecToFloat(rf, b);
        }

        public static void BBox(RectangleF rf, float[] b)
        {
             RecToFloat(rf, b);
        }

        public static void PageBBox(RectangleF rf, float[] b)
        {
             RecToFloat(rf, b);
        }

        /// <summary>
        /// Writes edges, not a size: b becomes [X, Y, Right, Bottom], so b must hold at least four
        /// items. For a box at (10, 20) of size 30 by 40 it gets [10, 20, 40, 60].
        /// </summary>
        public static void RecToFloat(RectangleF rf, float[] b)
        {
	        b[0]=rf.X;
	        b[1]=rf.Y;
	        b[2]=rf.Right;
	        b[3]=rf.Bottom;
        }

        public static  void Offset(ReferencePoint parent, ReferencePoint element, RectangleF parentwh,
	        RectangleF elementwh, ref float xoffset,ref float yoffset)
        {
            Offset(parent, element, new SizeF(parentwh.Width, parentwh.Height), new SizeF(elementwh.Width, elementwh.Height), ref xoffset, ref yoffset);
        }

        public static void Offset(ReferencePoint parent, ReferencePoint element, SizeF parentwh,
              RectangleF elementwh, ref float xoffset, ref float yoffset)
        {
            Offset(parent, element, parentwh, new SizeF(elementwh.Width, elementwh.Height), ref xoffset, ref yoffset);
        }

      /// <summary>
      /// Adds to the offsets passed in rather than replacing them. It first adds the parent
      /// anchor's position inside the parent size, then subtracts the element anchor's position
      /// inside the element size. Y grows upward, so TOP anchors add the full height, BOTTOM
      /// anchors add nothing and LEFT anchors add no x. Example: parent TOP_RIGHT of 100 by 200 and
      /// element CENTER of 10 by 20, starting at 0,0, gives x = 100 - 5 = 95 and y = 200 - 10 =
      /// 190.
      /// </summary>
      public static void Offset(ReferencePoint parent,ReferencePoint element,SizeF parentwh,
	          SizeF elementwh,ref float xoffset,ref float yoffset)
      {
          switch(parent)
          {
	      case ReferencePoint.TOP_LEFT:
	      case ReferencePoint.TOP_CENTER:
	      case ReferencePoint.TOP_RIGHT:
		      yoffset=yoffset  +parentwh.Height;
		      break;
	      case ReferencePoint.CENTER_LEFT:
	      case ReferencePoint.CENTER:
	      case ReferencePoint.CENTER_RIGHT:
		      yoffset=yoffset+parentwh.Height/2;
		      break;
          }

          switch(parent)
          {
	      case ReferencePoint.TOP_RIGHT:
	      case ReferencePoint.CENTER_RIGHT:
	      case ReferencePoint.BOTTOM_RIGHT:
		      xoffset=xoffset+ parentwh.Width;
		      break;

	      case ReferencePoint.TOP_CENTER:
	      case ReferencePoint.CENTER:
	      case ReferencePoint.BOTTOM_CENTER:
		      xoffset=xoffset+parentwh.Width/2;
		      break;
          }

          // Subtracting the element's own anchor position makes that anchor, not the element's
          // lower-left corner, land on the parent point.
          switch(element)
          {
	      case ReferencePoint.TOP_LEFT:
	      case ReferencePoint.TOP_CENTER:
	      case ReferencePoint.TOP_RIGHT:
		      yoffset=yoffset+(-elementwh.Height);
		      break;
	      case ReferencePoint.CENTER_LEFT:
	      case ReferencePoint.CENTER:
	      case ReferencePoint.CENTER_RIGHT:
		      yoffset=yoffset+(-elementwh.Height/2);
		      break;
          }

          switch(element)
          {
	      case ReferencePoint.TOP_RIGHT:
	      case ReferencePoint.CENTER_RIGHT:
	      case ReferencePoint.BOTTOM_RIGHT:
		      xoffset=xoffset+(-elementwh.Width);
		      break;
	      case ReferencePoint.TOP_CENTER:
	      case ReferencePoint.CENTER:
	      case ReferencePoint.BOTTOM_CENTER:
		      xoffset=xoffset+(-elementwh.Width/2);
		      break;
          }
     
       } 
   }


}
