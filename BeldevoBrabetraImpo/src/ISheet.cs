/*
 * A sheet whose imposes, pages and marks a visitor walks through VisitChild. It gives its name,
 * bounding box, work style and FrontAndBack flag. It converts points and rectangles with TurnBack
 * after SetSide, draws itself, and can be adjusted to a real page size. Its members marked
 * Obsolete create or remove children.
 */
using System;
using System.Drawing;

namespace Beldevo.Brabetra.Impo
{
    public interface ISheet
    {
        [Obsolete]
        ICutLine NewCut(bool Horz);
        [Obsolete]
        IImpose NewImpose();
        [Obsolete]
        void Remove();
        [Obsolete]
        IPlaceObj NewPage();
        [Obsolete]
        IPlaceObj NewCustomMark();
        [Obsolete]
        IPlaceObj NewMark(PlaceObjType type);
        void SetSheetID(int SheetID);
        void SetSide(bool Back);
        PointF TurnBack(PointF pt);
        RectangleF TurnBack(RectangleF rect);
        void VisitChild(IVisitTpl visitor);
        IImpose ImposeAt(int inx);
        int PageCount { get; }
        IPage GetPage(int inx);
        string SheetName { get; }
        bool FrontAndBack { get; }
        RectangleF BBox { get; }
        WorkStyle WorkStyle { get; }
        void Draw(IGenerateAgent g);
        bool AdjustByRealPage(SizeF realPageSize, bool isAdjustSheetSize);
    }
}
