using System.Drawing;
using System.Drawing.Drawing2D;
using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// A local coordinate space of the template tree: a box placed in its parent's space by an
    /// offset and a rotation. Every Matrix here maps points as row vectors, so a core matrix takes
    /// local points into the parent's space.
    /// </summary>
    public abstract class ILocalSpace
    {
        public abstract RectangleF LocalBox();
        public abstract ILocalSpace Parent();
        public abstract float Rotation();
        public abstract ReferencePoint ElementAnchorPoint { get; }
        public abstract void Offset(out float x, out float y);
        public abstract void Offset2(out float x, out float y);

        /// <summary>
        /// The mapping the side rule gives this space itself: the sheet turn at the root, or the
        /// correction that keeps a mark readable once the sheet is turned.
        /// </summary>
        public virtual void Ornament(Matrix mt, ILocalSpaceRule rule)
        {
            OrnamentAsymmetry(mt, rule);
        }

        public virtual void CoreMatrix(Matrix mt)
        {
            CoreAsymmetry(mt);
        }

        public virtual bool IsOrnamentRoot { get { return false; } }

        /// <summary>
        /// Local space to sheet: this space's ornament, the core matrices from here up to the
        /// root, and the first ornament root's ornament before its core. The result is prepended
        /// to mt.
        /// </summary>
        public virtual void CalcMatrix(Matrix mt, ILocalSpaceRule rule)
        {
            Matrix chain = new Matrix();
            Ornament(chain, rule);
            bool rootDone = IsOrnamentRoot;
            for (ILocalSpace it = this; it != null; it = it.Parent())
            {
                if (!rootDone && it.IsOrnamentRoot)
                {
                    Matrix o = new Matrix();
                    it.Ornament(o, rule);
                    chain.Multiply(o, MatrixOrder.Append);
                    rootDone = true;
                }
                Matrix m = new Matrix();
                it.CoreMatrix(m);
                chain.Multiply(m, MatrixOrder.Append);
            }
            mt.Multiply(chain);
        }

        /// <summary>
        /// Places a space that looks the same turned: rotated about its centre, then moved to its
        /// offset.
        /// </summary>
        protected void CoreSymmetry(Matrix mt)
        {
            float x, y, x2, y2;
            Offset(out x, out y);
            Offset2(out x2, out y2);
            RectangleF b = LocalBox();
            float cx = b.X + b.Width / 2, cy = b.Y + b.Height / 2;
            mt.Translate(x + x2 + cx, y + y2 + cy);
            mt.Rotate(Rotation());
            mt.Translate(-cx, -cy);
        }

        /// <summary>
        /// Places a space that has a reading direction: rotated so that its box keeps its lower
        /// left corner, then moved to its offset.
        /// </summary>
        protected void CoreAsymmetry(Matrix mt)
        {
            float x, y, x2, y2;
            Offset(out x, out y);
            Offset2(out x2, out y2);
            mt.Translate(x + x2, y + y2);
            RotateRect(mt, LocalBox().Rect2BBox(), Rotation());
        }

        protected void OrnamentSymmetry(Matrix mt, ILocalSpaceRule rule)
        {
            RectangleF b = LocalBox();
            rule.MapSymmetry(mt, b.X + b.Width / 2, b.Y + b.Height / 2);
        }

        protected void OrnamentAsymmetry(Matrix mt, ILocalSpaceRule rule)
        {
            rule.MapAsymmetry(mt, LocalBox());
        }

        /// <summary>
        /// Prepends a rotation by angle degrees, shifted so that the rotated box (x0,y0,x1,y1)
        /// starts where the box did: 180 maps the box onto itself, 90 turns a w x h box into an
        /// h x w box at the same corner.
        /// </summary>
        protected void RotateRect(Matrix mt, float[] box, float angle)
        {
            Matrix r = new Matrix();
            r.Rotate(angle);
            float[] b = (float[])box.Clone();
            TransRect(r, b);
            mt.Translate(box[0] - b[0], box[1] - b[1]);
            mt.Rotate(angle);
        }

        /// <summary>
        /// Maps the box (x0,y0,x1,y1) through mt and writes back the box that bounds the four
        /// mapped corners.
        /// </summary>
        public static void TransRect(Matrix mt, float[] box)
        {
            PointF[] p = {
                new PointF(box[0], box[1]), new PointF(box[2], box[1]),
                new PointF(box[2], box[3]), new PointF(box[0], box[3]) };
            mt.TransformPoints(p);
            box[0] = box[2] = p[0].X;
            box[1] = box[3] = p[0].Y;
            foreach (PointF q in p)
            {
                if (q.X < box[0]) box[0] = q.X;
                if (q.X > box[2]) box[2] = q.X;
                if (q.Y < box[1]) box[1] = q.Y;
                if (q.Y > box[3]) box[3] = q.Y;
            }
        }
    }

    /// <summary>
    /// A local space that belongs to a sheet: it reaches the sheet, the run state and the rule of
    /// the side being drawn.
    /// </summary>
    public abstract class ILocalSite : ILocalSpace
    {
        public abstract ISheetInner Sheet();

        public virtual IRunState State()
        {
            return Sheet().State();
        }

        public virtual ILocalSpaceRule Rule()
        {
            return Sheet().SpaceRule();
        }
    }
}
