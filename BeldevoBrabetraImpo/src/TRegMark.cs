/*
 * Defines registration and line marks that draw one of several shapes into their local box.
 * SetDefaults seeds the shared property bag with a line width and box sizes. LocalBox derives the
 * box from those properties, adjusted for the mark type. OnDraw reads the bag to pick pen and
 * brush colours, then dispatches on FTypeID to one drawing helper. Each helper builds its geometry
 * from LocalRect, or from the array that ConvertLocal.LocalRect fills from it, so the drawing
 * follows whatever size the bag holds when drawing happens.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;

using System.Runtime.Serialization.Formatters.Binary;



using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
   public class TRegMark : TMark
    {
        /// <summary>
        /// Both constructors only forward to TMark, so all state lives in the base class and its
        /// Bag.
        /// </summary>
        public TRegMark(ILocalSite Sheet, PlaceObjType TypeID)
            : base(Sheet, TypeID)
        {
        
        }
        public TRegMark(TImpose Impose, PlaceObjType TypeID)
            : base(Impose, TypeID)
        { }

        public override void SetDefaults()
        {
            // The base defaults are applied first so the values below overwrite any the base sets
            // for the same properties.
            base.SetDefaults();
            bool NeedOnly = false;
            switch (this.FTypeID)
            {
                case PlaceObjType.pobjRegMark2:
                case PlaceObjType.pobjRegMark3:
                    {
                        NeedOnly = true;
                        break;
                    }
                default:
                    {
                        NeedOnly = false;
                        break;
                    }
            }
            // Only the hollow-circle and solid marks have pnMarkColorBlack forced off; every other
            // type keeps whatever the base defaults left.
            if (NeedOnly == true)
            {
                Bag.SetBool(PropName.pnMarkColorBlack, false);
            }
            // One size is written to the width, height and square-size properties, so the box
            // starts out square whichever of them LocalBox reads.
            float smallsize = 14.173228f;
            float RegMarkWidth = 0.28346458f;
            Bag.SetFloat(PropName.pnRegMarkWidth, RegMarkWidth);
            Bag.SetFloat(PropName.pnRectWidth, smallsize);
            Bag.SetFloat(PropName.pnRectHeight, smallsize);
            Bag.SetFloat(PropName.pnRectSize, smallsize);
        }

        public override void Ornament(Matrix mt, ILocalSpaceRule rule)
        {
            OrnamentSymmetry(mt, rule);
        }
        public override void CoreMatrix(Matrix mt)
        {
            CoreSymmetry(mt);//本类没有自己的Core，所以可直接调用Symmetry
        }
        public override RectangleF LocalBox()//为了局部坐标系的，即x方向的长度，y方向的长度，其实就是基础性的矩形的属性
        {
            //因为方形和十字型都可能当作线标记用，所以要特别处理下（只处理长度和宽度）
            float w, h;
            float[] a = new float[4];
            // The starting box is a square of pnRectSize with its origin at (0, 0); types not
            // handled below keep it unchanged.
            w = h = Bag.GetFloat(PropName.pnRectSize);
            a[0] = 0;
            a[1] = 0;
            a[2] = w;
            a[3] = h;
            float ws = Bag.GetFloat(PropName.pnRegMarkWidth);
            switch (FTypeID)
            {
                case PlaceObjType.pobjLineMark:
                    {
                        // A horizontal line mark's height is the line width, but never less than
                        // 8.503937. With the default width of 0.28346458 and the default size, the
                        // box is 14.173228 wide and 8.503937 high.
                        if (Bag.GetFloat(PropName.pnRegMarkWidth) < 8.503937f)
                            a[3] = 8.503937f;
                        else
                            a[3] = ws;
                        break;
                    }
                case PlaceObjType.pobjLineMakVertical:
                    {
                        // Mirrors the horizontal case: here the width gets the same floor, and the
                        // height stays pnRectSize.
                        if (Bag.GetFloat(PropName.pnRegMarkWidth) < 8.503937f)
                            a[2] = 8.503937f;
                        else
                            a[2] = ws;
                        break;
                    }
                case PlaceObjType.pobjRegMark:
                    {
                        // Only this type reads the separate width and height properties, so it
                        // alone can be non-square.
                        a[2] = Bag.GetFloat(PropName.pnRectWidth);
                        a[3] = Bag.GetFloat(PropName.pnRectHeight);
                        break;
                    }
            }
            return new RectangleF(a[0], a[1], a[2] - a[0], a[3] - a[1]);
        }
        public override void OnDraw(IGenerateAgent g)
        {
            // These colours are only a starting state; the line-mark helpers replace the pen
            // colour, and the anti-cross and solid helpers switch to pen colour 0 partway through.
            if (Bag.GetBool(PropName.pnMarkColorBlack) == true)
            {
                g.SetPenCMYK(0, 0, 0, 1);
                g.SetBrushCMYK(0, 0, 0, 1);
            }
            else
            {
                g.SetPenColor(1);
                g.SetBrushColor(1);
            }
            // The helpers' boolean results are discarded here, and types without a case draw
            // nothing.
            switch (FTypeID)
            {
                case PlaceObjType.pobjAntiCross:
                    DrawAntiCross(g);
                    break;
                case PlaceObjType.pobjCircle:
                    DrawCircle(g);
                    break;
                case PlaceObjType.pobjCorner:
                    DrawCorner(g);
                    break;
                case PlaceObjType.pobjCrossMark:
                    DrawCrossMark(g);
                    break;
                case PlaceObjType.pobjRegMark2:
                    DrawHollowCircle(g);
                    break;
                case PlaceObjType.pobjRegMark3:
                    DrawSolid(g);
                    break;
                case PlaceObjType.pobjRegMark1:
                    DrawSquare(g);
                    break;
                case PlaceObjType.pobjRegMark:
                    DrawRectangle(g);
                    break;
                case PlaceObjType.pobjTMark:
                    DrawTmark(g);
                    break;
                case PlaceObjType.pobjLineMark:
                    DrawLinemark(g);
                    break;
                case PlaceObjType.pobjLineMakVertical:
                    DrawLinemarkVertical(g);
                    break;
                default:
                    break;
            }
        }

        protected bool DrawCrossMark(IGenerateAgent g)
        {
            g.SetPenWidth(Bag.GetFloat(PropName.pnRegMarkWidth));
            RectangleF ra = LocalRect;
            PointF p1 = new PointF(0, ra.Height / 2);
            PointF p2 = new PointF(ra.Width, ra.Height / 2);
            PointF p3 = new PointF(ra.Width / 2, 0);
            PointF p4 = new PointF(ra.Width / 2, ra.Height);
            // If the horizontal stroke fails, the method returns false and the vertical stroke is
            // not drawn.
            if (!(g.DrawLine(p1, p2))) return false;
            if (!(g.DrawLine(p3, p4))) return false;
            return true;
        }
        protected bool DrawTmark(IGenerateAgent g)
        {
            g.SetPenWidth(Bag.GetFloat(PropName.pnRegMarkWidth));
            RectangleF ra = LocalRect;
            PointF p1 = new PointF(0, ra.Height / 2);
            PointF p2 = new PointF(ra.Width, ra.Height / 2);
            PointF p3 = new PointF(ra.Width / 2, ra.Height / 2);
            // The vertical stroke runs only from the centre to the edge at y equal to the full
            // height, which gives the T shape instead of a full cross.
            PointF p4 = new PointF(ra.Width / 2, ra.Height);
            if (!(g.DrawLine(p1, p2))) return false;
            if (!(g.DrawLine(p3, p4))) return false;
            return true;
        }
        /// <summary>
        /// 14.3.17:线性水平方向标记
        /// </summary>
        /// <param name="g"></param>
        /// <returns></returns>
        protected bool DrawLinemark(IGenerateAgent g)
        {
            float ws = Bag.GetFloat(PropName.pnRegMarkWidth);
            g.SetPenWidth(ws);
            float[] a = new float[4];
            ConvertLocal.LocalRect(LocalRect, a);
            float W = a[2] - a[0];
            // H is half the box height and is used directly as the y of both endpoints, so the
            // line spans the full width at that y.
            float H = (a[3] - a[1]) / 2;
            PointF p1 = new PointF(a[0], H);
            PointF p2 = new PointF(a[0] + W, H);

            float[] Mclr = new float[4];
            // The mark colour's four components are written into Mclr, and the Int32 result
            // decides below whether they are used at all.
            Int32 Cor = Bag.GetColor(PropName.pnRegMarkColor, Mclr);
            float cc = Mclr[0];
            float cm = Mclr[1];
            float cy = Mclr[2];
            float ck = Mclr[3];
            // With the black flag set, only the K component of the mark colour is kept, so the pen
            // darkness follows that colour's K value instead of the solid K of 1 set in OnDraw.
            if (Bag.GetBool(PropName.pnMarkColorBlack) == true) // 套准线颜色用黑色显示
                g.SetPenCMYK(0, 0, 0, ck);
            else
            {
                // When GetColor returns 0, pen colour 1 is used and the CMYK components read above
                // are ignored.
                if (Cor == 0) g.SetPenColor(1);
                else g.SetPenCMYK(cc, cm, cy, ck);
            }
            // The DrawLine result is ignored; this method returns true either way.
            g.DrawLine(p1, p2);
            return true;
        }
        /// <summary>
        /// 14.3.17:线性垂直方向标记
        /// </summary>
        /// <param name="g"></param>
        /// <returns></returns>
        protected bool DrawLinemarkVertical(IGenerateAgent g)
        {
            g.SetPenWidth(Bag.GetFloat(PropName.pnRegMarkWidth));
            float[] a = new float[4];
            ConvertLocal.LocalRect(LocalRect, a);
            float H = a[3] - a[1];
            // Same pattern as DrawLinemark with the axes swapped: the line runs the full height at
            // x equal to half the box width.
            float W = (a[2] - a[0]) / 2;
            PointF p1 = new PointF(W, a[1]);
            PointF p2 = new PointF(W, a[1] + H);
            float[] Mclr = new float[4];
            Int32 Cor = Bag.GetColor(PropName.pnRegMarkColor, Mclr);
            float cc = Mclr[0];
            float cm = Mclr[1];
            float cy = Mclr[2];
            float ck = Mclr[3];
            if (Bag.GetBool(PropName.pnMarkColorBlack) == true) // 套准线颜色用黑色显示
                g.SetPenCMYK(0, 0, 0, ck);
            else
            {
                if (Cor == 0) g.SetPenColor(1);
                else g.SetPenCMYK(cc, cm, cy, ck);
            }
            g.DrawLine(p1, p2);
            return true;
        }

        protected bool DrawAntiCross(IGenerateAgent g)
        {
            //drawSquare/crossMark/两条白线
            float[] a = new float[4];
            ConvertLocal.LocalRect(LocalRect, a);
            // The filled rectangle starts at a quarter of the width and height and is half their
            // size. For a 16 by 16 box it covers 4 to 12 on both axes.
            PointF pr = new PointF(a[2] / 4, a[3] / 4);
            if (!g.FillRc(pr, a[2] / 2, a[3] / 2)) return false;
            if (!DrawCrossMark(g)) return false;
            RectangleF ra = LocalRect;
            PointF p1 = new PointF(ra.Width / 4, ra.Height / 2);
            PointF p2 = new PointF(ra.Width * 3 / 4, ra.Height / 2);
            PointF p3 = new PointF(ra.Width / 2, ra.Height / 4);
            PointF p4 = new PointF(ra.Width / 2, ra.Height * 3 / 4);
            g.SetPenWidth(Bag.GetFloat(PropName.pnRegMarkWidth));
            // The pen colour is changed here and not reset, which is harmless only because OnDraw
            // sets colours again on every call.
            g.SetPenColor(0);
            // Each of these segments spans a quarter to three quarters of its axis, so both stay
            // inside the filled square; their results are not checked.
            g.DrawLine(p1, p2);
            g.DrawLine(p3, p4);

            return true;
        }

        protected bool DrawCircle(IGenerateAgent g)
        {
            g.SetPenWidth(Bag.GetFloat(PropName.pnRegMarkWidth));
            float[] a = new float[4];
            ConvertLocal.LocalRect(LocalRect, a);
            // The circle fills the whole local box, and the cross drawn next reaches its edges.
            RectangleF ra = new RectangleF(a[0], a[1], a[2] - a[0], a[3] - a[1]);
            if (!(g.DrawCircle(ra))) return false;
            if (!DrawCrossMark(g)) return false;
            return true;

        }

        protected bool DrawCorner(IGenerateAgent g)
        {
            g.SetPenWidth(Bag.GetFloat(PropName.pnRegMarkWidth));
            float[] a = new float[4];
            ConvertLocal.LocalRect(LocalRect, a);
            // This gives a flattened ellipse centred in the box. For a 16 by 16 box with its
            // origin at (0, 0), it starts at (4, 6) and is 8 wide and 4 high.
            RectangleF ra = new RectangleF(a[2] / 4, 3 * a[3] / 8, (a[2] - a[0]) / 2, (a[3] - a[1]) / 4);
            if (!(g.DrawCircle(ra))) return false;
            if (!DrawCrossMark(g)) return false;
            return true;
        }

        protected bool DrawHollowCircle(IGenerateAgent g)
        {
            g.SetPenWidth(Bag.GetFloat(PropName.pnRegMarkWidth));
            float[] a = new float[4];
            ConvertLocal.LocalRect(LocalRect, a);
            // The circle is half the box size and centred: for a 16 box it spans 4 to 12, while
            // the cross still runs edge to edge.
            RectangleF ra = new RectangleF(a[2] / 4, a[3] / 4, (a[2] - a[0]) / 2, (a[3] - a[1]) / 2);
            if (!(g.DrawCircle(ra))) return false;
            if (!DrawCrossMark(g)) return false;
            return true;
        }

        protected bool DrawSolid(IGenerateAgent g)
        {
            float ra = Bag.GetFloat(PropName.pnRegMarkWidth);
            g.SetPenWidth(ra);
            float[] a = new float[4];
            ConvertLocal.LocalRect(LocalRect, a);
            RectangleF rb = new RectangleF(a[2] / 4, a[3] / 4, (a[2] - a[0]) / 2, (a[3] - a[1]) / 2);
            if (!(g.DrawCircle(rb))) return false;
            if (!DrawCrossMark(g)) return false;
            // The disc is centred, and its size argument is one fifth of the box width; for a 20
            // wide box that is 4.
            if (!g.FillCircle(new PointF(a[2] / 2, a[3] / 2), (a[2] - a[0]) / 5)) return false;
            // The inner strokes use pen colour 0 over the disc. They span 3/10 to 7/10 of each
            // axis, which is 6 to 14 for a 20 box.
            g.SetPenColor(0);
            RectangleF ls = LocalRect;
            PointF p1 = new PointF(ls.Width * 3 / 10, ls.Height / 2);
            PointF p2 = new PointF(ls.Width * 7 / 10, ls.Height / 2);
            PointF p3 = new PointF(ls.Width / 2, ls.Height * 3 / 10);
            PointF p4 = new PointF(ls.Width / 2, ls.Height * 7 / 10);
            if (!(g.DrawLine(p1, p2))) return false;
            if (!(g.DrawLine(p3, p4))) return false;
            return true;
        }

        protected bool DrawSquare(IGenerateAgent g)
        {
            float[] a = new float[4];
            ConvertLocal.LocalRect(LocalRect, a);
            // This fills the whole local box. It has the same body as DrawRectangle, so any
            // difference between the two marks comes only from LocalRect for each type.
            return g.FillRc(new PointF(a[0], a[1]), a[2] - a[0], a[3] - a[1]);
        }
        protected bool DrawRectangle(IGenerateAgent g)
        {
            float[] a = new float[4];
            ConvertLocal.LocalRect(LocalRect, a);
            return g.FillRc(new PointF(a[0], a[1]), a[2] - a[0], a[3] - a[1]);
        }

      

    }
}
