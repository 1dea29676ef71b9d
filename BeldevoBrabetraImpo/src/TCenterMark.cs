/*
 * Draws a centre mark: a circle with a crosshair, sized from a diameter kept in the Bag. On the
 * back of a perfect-work sheet, CalcMatrix builds a mirrored placement through the ancestor chain
 * and rotates ornament roots and the mark itself by 180 degrees. Elsewhere it uses the base
 * matrix.
 */
using Beldevo.Brabetra.Impo.Contract;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace Beldevo.Brabetra.Impo
{
    public class TCenterMark : TMark
    {
        public TCenterMark(ILocalSite Sheet, PlaceObjType TypeID)
            : base(Sheet, TypeID)
        {
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            // 0.5 mm expressed in points (72/25.4), about 1.42.
            Bag.SetFloat(PropName.eMRK_Thick, 0.5f * (72 / 25.4f));
            Bag.SetFloat(PropName.eMRK_Diameter, 15f);
        }

        public override void CalcMatrix(Matrix mt, ILocalSpaceRule rule)
        {
            WorkStyle ws = FSheet.GetWorkStyle();
            bool bBack = FSheet.isBack() || FSheet.isVirtualBack;

            if (ws == WorkStyle.WORK_STYLE_PERFECT && bBack)
            {
                //水平向右偏移到top的right,垂直向下偏移到底部
                ILocalSpace iTop = null;
                ILocalSpace it = (ILocalSpace)this;
                Matrix mx = new Matrix();
                Matrix am = new Matrix();
                Matrix bm = new Matrix();
                Matrix m = null;
                RectangleF orgin = new RectangleF();
                // Walks from this node to the root, appending core matrices. The first ornament
                // root also contributes its Ornament matrix first. Each ornament root's core
                // matrix goes through RotateRect with its own box and 180.
                do
                {
                    m = new Matrix();

                    if (iTop == null && it.IsOrnamentRoot)
                    {
                        iTop = (ILocalSpace)it;
                        iTop.Ornament(bm, rule);
                        mx.Multiply(bm, MatrixOrder.Append);//append
                    }
                    if (it.IsOrnamentRoot)
                    {
                        it.CoreMatrix(m);
                        orgin = it.LocalBox();
                        RotateRect(m, TemplateExtension.Rect2BBox(orgin), 180);
                    }
                    else
                    {
                        it.CoreMatrix(m);
                    }
                    mx.Multiply(m, MatrixOrder.Append);//append
                    it = it.Parent();
                } while (it != null);
                // Adds this mark's ornament, then applies the same reflection and shift as the
                // comment mark. x maps to 2X+W-x, and y is flipped within the box and shifted by
                // the parent terms.
                Ornament(am, rule);
                am.Scale(-1f, -1f);
                float x, y;
                //计算to x轴对称的matrix: 缩放－1
                //计算plate左下角（0，0）点处的启示坐标
                Parent().Offset(out x, out y);
                float x1, y1;
                float x2, y2;
                if (Parent().Parent() == null)
                {
                    am.Translate(-2 * LocalBox().X - LocalBox().Width,
                                 -(Parent().LocalBox().Height - 2 * y) - 2 * LocalBox().Y - LocalBox().Height);
                }
                else
                {
                    Parent().Parent().Offset(out x1, out y1);
                    Parent().Parent().Offset2(out x2, out y2);

                    am.Translate(-2 * LocalBox().X - LocalBox().Width,
                                 -(Parent().Parent().LocalBox().Height - Parent().LocalBox().Height
                                   - 2 * y - (y1 - y2)) - 2 * LocalBox().Y - LocalBox().Height);
                }
                //LocalBox得到本届点的box,本节点在父节点中的坐标
                mx.Multiply(am);
                mt.Multiply(mx);
                // A final RotateRect on mt about this mark's own box, a step the comment mark does
                // not take.
                float[] box = TemplateExtension.Rect2BBox(LocalBox());
                RotateRect(mt, box, 180);
            }
            else
                base.CalcMatrix(mt, rule); // calc core matrix of this node
        }

        public override RectangleF LocalBox()
        {
            float width, height;
            float[] box = new float[4];
            // The square side is 1.5 times the diameter, so the default 15 gives 22.5, anchored at
            // the origin.
            width = height = Bag.GetFloat(PropName.eMRK_Diameter) * 1.5f;
            box[0] = -width / 2;
            box[1] = -height / 2;
            box[2] = width / 2;
            box[3] = height / 2;
            return new RectangleF(0, 0, width, height);
        }

        public override void OnDraw(IGenerateAgent g)
        {
            // Nothing is drawn when the mark is hidden or eMRK_LineWidth is 0; the pen width
            // itself comes from eMRK_Thick.
            if (!Bag.GetBool(PropName.eVisible))
                return;
            g.SetPenColor(1);
            float thick = Bag.GetFloat(PropName.eMRK_LineWidth);
            if (thick == 0) return;
            g.SetPenWidth(Bag.GetFloat(PropName.eMRK_Thick));
            float w = LocalRect.Width;   //show length
            float h = LocalRect.Height;
            // The circle fills the middle two thirds: for a side of 22.5 it runs from 3.75 to
            // 18.75, exactly the diameter of 15. Both lines cross the full box through its centre.
            RectangleF rectF = new RectangleF(w / 6f, h * 1 / 6f, w * 2 / 3f, h * 2 / 3f);
            g.DrawCircle(rectF);
            PointF p1 = new PointF(0, h / 2);
            PointF p2 = new PointF(w, h / 2);
            PointF p3 = new PointF(w / 2, 0);
            PointF p4 = new PointF(w / 2, h);
            g.DrawLine(p1, p2);
            g.DrawLine(p3, p4);
        }
    }
}
