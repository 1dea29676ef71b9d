/*
 * Places a user-defined mark whose base rectangle comes from MarkBox and builds its transform from
 * it. CoreMatrix offsets, rotates and optionally mirrors the box. CalcMatrix keeps the base
 * calculation except on back sides in Perfect work style, where it composes every ancestor's
 * CoreMatrix with a point flip. LocalBox feeds both, so the size flags and extended width written
 * in SetDefaults change where the mark lands and how large it is.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
    public class TCustomMark : TMark, ICustomMark
    {
        /// <summary>
        /// Read only in CoreMatrix, where together with paUseSizeY it turns on the half-width
        /// re-centring shift; it starts false.
        /// </summary>
        protected bool     FIsNeedTrans      = false;
        /// <summary>
        /// Base rectangle exposed through MarkBox and used as the starting point by LocalBox; it
        /// defaults to an empty rectangle at the origin.
        /// </summary>
        protected RectangleF FBox = new RectangleF();
        public TCustomMark(ILocalSite Sheet, PlaceObjType TypeID)
            : base(Sheet, TypeID)
        {
        }

        public TCustomMark(TImpose Impose, PlaceObjType TypeID)
            : base(Impose, TypeID)
        {
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            Bag.SetBool(PropName.paUseSizeX, false);
            Bag.SetBool(PropName.paUseSizeY, false);
            float Width;
            float Height;
            // The extended width defaults to the full sheet width reported by FSheet, so turning
            // on either size flag stretches the mark across the sheet.
            FSheet.SheetSize(out Width, out Height);
            Bag.SetFloat(PropName.paExtBoxWidth, Width);
            Bag.SetBool(PropName.paVertFlip, false );
            Bag.SetBool(PropName.paHorzFlip, false );
            Bag.SetBool(PropName.paXFlip, false);
            Bag.SetBool(PropName.paYFlip, false);


        }
        #region 修改 ISheetObj
        public override RectangleF LocalBox()
        {

            RectangleF box = FBox;

            // Either flag replaces only the width with paExtBoxWidth, while X, Y and height stay
            // from FBox: FBox (5,5,40,10) with paExtBoxWidth 500 gives (5,5,500,10).
            if ((Bag.GetBool(PropName.paUseSizeX)) || (Bag.GetBool(PropName.paUseSizeY)))
            {
                float width = Bag.GetFloat(PropName.paExtBoxWidth);
                box.Width = width;
            }


            return box;
        }
        #endregion

        #region IGenerate 
        public override void OnDraw(IGenerateAgent g)
        {


        }
        #endregion

        #region ICustomMark 成员

        public RectangleF MarkBox
        {
            get
            {
                return FBox;
            }
            set
            {
                FBox = value;
            }
        }

        public SizeF PlateSize
        {
            get
            {
                return FSheet.PlateSize();
            }
        }

        public string Name
        {
            get
            {
                return Bag.GetStr(PropName.paName);
            }
            set
            {
            }
        }
        public override void CoreMatrix(System.Drawing.Drawing2D.Matrix mt)
        {
            bool bBack = FSheet.isBack() || FSheet.isVirtualBack;
            float fx, fy;
            // Matrix calls here use the default prepend order, so points go through the last call
            // first: the flip, then the centring shift, then the rotation, then the offset.
            RectangleF local = LocalBox();
            Offset(out fx, out fy);
            mt.Translate(fx, fy);
            
            float[] a = local.Rect2BBox();
            RotateRect(mt, a, Rotation());
            if (bBack)
            {
                // Re-centres a widened box by half the width difference, shifting one way on back
                // sides and the opposite way on fronts: FBox width 40 with local width 500 gives
                // -230 on the back and +230 on the front.
                if(Bag.GetBool(PropName.paUseSizeY) && (FIsNeedTrans))
                mt.Translate((FBox.Width - local.Width) / 2, 0);
                if (Bag.GetBool(PropName.paVertFlip ))
                {
                    // Mirrors x about the box's vertical centre line, so x becomes 2X+W-x; with X
                    // 10 and W 20 a point at 10 maps to 30. Back sides read the
                    // paVertFlip/paHorzFlip pair and fronts paXFlip/paYFlip, and the horizontal
                    // mirror wins if both flags are set.
                    mt.Translate(2 * local.X + local.Width, 0);
                    mt.Scale(-1, 1);
                }
                else if (Bag.GetBool(PropName.paHorzFlip ))
                {
                    mt.Translate(0, 2 * local.Y + local.Height );
                    mt.Scale(1, -1);
                }
            }
            else
            {
                if(Bag.GetBool(PropName.paUseSizeY) && (FIsNeedTrans))
                {
                    mt.Translate(-(FBox.Width  - local.Width)/2, 0);
                }
                if (Bag.GetBool(PropName.paXFlip ))
                {
                    mt.Translate(2 * local.X + local.Width , 0);
                    mt.Scale(-1, 1);
                }
                else if (Bag.GetBool(PropName.paYFlip ))
                {
                    mt.Translate(0, 2 * local.Y + local.Height );
                    mt.Scale(1, -1);
                }
            }



        }
        public override void CalcMatrix(Matrix mt, ILocalSpaceRule rule)
        {
            WorkStyle workStyle = FSheet.GetWorkStyle();
            bool bBack = FSheet.isBack() || FSheet.isVirtualBack;
            // Only a back side in Perfect work style takes the custom path, and rule is used only
            // by the base calculation.
            if (workStyle == WorkStyle.Perfect)
            {
                if (bBack)
                {
                    ILocalSpace professory = null;
                    ILocalSpace p = this;
                    Matrix toP = new Matrix();
                    Matrix filp = new Matrix();
                    Matrix sheetUp = new Matrix();
                    int mass = 0;
                    // Appending each CoreMatrix while walking from this mark up to the root
                    // applies the mark's own transform to points first and the root's last.
                    do
                    {
                        Matrix one = new Matrix();
                        p.CoreMatrix(one);
                        toP.Multiply(one, MatrixOrder.Append);
                        p = p.Parent();
                    } while (p != null);
                    // With prepend order the translation runs before the scale, mapping p to
                    // -(p+t). For x this mirrors about the box centre. For y it also shifts by the
                    // parent's height less twice its y offset. This branch needs Parent() to be
                    // non-null.
                    filp.Scale(-1, -1);
                    float fx, fy;
                    Parent().Offset(out fx, out fy);
                    if (Parent().Parent() == null)
                    {
                        filp.Translate(-2 * LocalBox().X - LocalBox().Width, -(Parent().LocalBox().Height - 2 * fy) - 2 * LocalBox().Y - LocalBox().Height );
                    }

                    else
                    {
                        float fxx, fyy,fx1,fy1;
                        Parent().Parent().Offset(out  fxx, out  fyy);
                        Parent().Parent().Offset2(out fx1, out fy1);
                        // In the nested case the grandparent's height is used as well, together
                        // with the difference between its two offsets.
                        filp.Translate(-2 * LocalBox().X - LocalBox().Width, -(Parent().Parent().LocalBox().Height - Parent().LocalBox().Height - 2 * fy - (fyy - fy1)) - 2 * LocalBox().Y - LocalBox().Height   );
                    }
                    // The flip is prepended so it acts before the ancestor chain. The whole chain
                    // is then prepended to mt, and a 180-degree RotateRect on the mark's box
                    // follows.
                    toP.Multiply(filp);
                    mt.Multiply(toP);
                    float[] a = LocalBox().Rect2BBox();
                    RotateRect(mt, a, 180);
                    
                }
                else
                {
                    base.CalcMatrix(mt, rule);
                }
            }
            else
            {
                base.CalcMatrix(mt, rule);
            }
        }
        #endregion
    }

}
