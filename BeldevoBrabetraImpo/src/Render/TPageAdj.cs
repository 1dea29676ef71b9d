/*
 * Holds fixed page adjustments: slot 0 (OddAdj) is used for even PageNo values and slot 1
 * (EvenAdj) for odd ones, as chosen by PageNo % 2. It also keeps one bleed rectangle and one set
 * of bleed-edge flags that every page gets. MoveOdd shifts slot 0 in place, and SetBleed replaces
 * the bleed and its flags together.
 */
using System.Drawing;

namespace Beldevo.Brabetra.Impo.Render
{
    public class TPageAdj : IPageAdj
    {
        private PointF[] _adj = { new PointF(0, 0), new PointF(0, 0) };

        private EdgeOption FBleedMax = 0;
        public EdgeOption BleedMax
        {
            get { return FBleedMax; }
            set { FBleedMax = value; }
        }
        private RectangleF FBleed;

        /// <summary>
        /// Exposes the bleed as x, y, width and height. The setter reads the first four values of
        /// the array.
        /// </summary>
        public float[] BleedVal
        {
            get
            {
                return new float[4] { FBleed.X, FBleed.Y, FBleed.Width, FBleed.Height };
            }
            set
            {
                FBleed = new RectangleF(value[0], value[1], value[2], value[3]);
            }
        }
       
        public PointF EvenAdj
        {
            get { return _adj[1]; }
            set { _adj[1] = value; }
        }

        public PointF OddAdj
        {
            get { return _adj[0]; }
            set { _adj[0] = value; }
        }

        public PointF AdjPos(int PageNo)
        {
            return _adj[PageNo % 2];
        }

        /// <summary>
        /// The page argument is not used; every page gets the same bleed and flags.
        /// </summary>
        public EdgeOption PageBleed(IPage page, out RectangleF bleed)
        {
            bleed = FBleed;
            return FBleedMax;
        }

        public void MoveOdd(float MoveX, float MoveY)
        {
            _adj[0].X += MoveX;
            _adj[0].Y += MoveY;
        }

        private void MoveEven(float MoveX, float MoveY)
        {
            _adj[1].X += MoveX;
            _adj[1].Y += MoveY;
        }

        public void SetBleed(RectangleF v, EdgeOption Max)
        {
            FBleed = v;
            FBleedMax = Max;
        }
    }
}
