/*
 * An object placed on a sheet, with local and placed rectangles, a transform, visibility, faces,
 * type, owner sheet and Draw.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Beldevo.Brabetra.Impo
{
    public interface IPlaceObj
    {
        RectangleF LocalRect { get; }
        Matrix GetCTM();
        RectangleF Rect();
        bool Visible { get; }
        FaceOption OnFace { get; }
        PlaceObjType TypeID { get; }
        ISheet OwnerSheet { get; }
        void Draw(IGenerateAgent g);
    }
}
