/*
 * A gutter with a size, an edge, a rectangle, a transform, a white-substrate flag and two draw
 * methods.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Beldevo.Brabetra.Impo
{
    public interface IGutter
    {
        float Size { get; }
        EdgeOption OnEdge { get; }
        RectangleF Rect { get; }
        void Draw(IGenerateAgent g);
        void Draw3(IGenerateAgent g);
        Matrix GetCTM();
        bool WhiteSubstrate { get; }
    }
}
