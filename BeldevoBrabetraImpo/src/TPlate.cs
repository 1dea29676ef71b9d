/*
 * Acts as the top of the local-space chain: a plate with a settable size, offset and contained
 * sheet. Its parent is null, and its own rotation, offsets and anchor are fixed at zero and
 * bottom-left. Its LocalBox is the plate size at the origin, which a child page such as TFreePage
 * reads through Parent() when anchoring. Ornament hands that same box to the rule's MapSheet.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Beldevo.Brabetra.Impo.Contract;


namespace Beldevo.Brabetra.Impo
{
    public class TPlate: ILocalSite
    {
        private SizeF size;
        private PointF xyOffset;
        private ISheetInner sheetInPlate;

        public SizeF PlateSize
        {
            get { return size; }
            set { size = value; }
        }

        public PointF XYOffset
        {
            get { return xyOffset; }
            set { xyOffset = value; }
        }

        public ISheetInner SheetInPlate
        {
            get { return sheetInPlate; }
            set { sheetInPlate = value; }
        }

        public override ISheetInner Sheet() 
        { 
            return SheetInPlate;
        }

        public override RectangleF LocalBox()
        {
 	        float[] b=new float[4];
	        b[0]=b[1]=0;
	        b[2]=PlateSize.Width;
	        b[3]=PlateSize.Height;
            return new RectangleF(b[0], b[1], b[2], b[3]);
        }

        /// <summary>
        /// Returning null marks this plate as the root of the parent chain.
        /// </summary>
        public override ILocalSpace Parent()
        {
             return null;
        }

        public override bool IsOrnamentRoot { get { return true; } }

        public override void Ornament(Matrix mt, ILocalSpaceRule rule)
        {
            RectangleF rf = LocalBox();
            rule.MapSheet(mt, rf);
        }

        public override void CoreMatrix(Matrix mt)
        {
            this.CoreAsymmetry(mt);
        }

        public override float Rotation()
        {
            return 0;
        }

        public override ReferencePoint ElementAnchorPoint { get { return ReferencePoint.BOTTOM_LEFT; } }


        public override void Offset(out float x, out float y)
        {
            x = y = 0;
        }

        public override void Offset2(out float x, out float y)
        {
            x = y = 0;
        }
    }

}
