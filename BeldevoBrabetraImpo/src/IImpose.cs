/*
 * A grid of columns and rows that a sheet holds, with a bounding box and indexed pages. It passes
 * a template visitor on to its children, and its create and remove members are marked Obsolete.
 */
using System;
using System.Drawing;

namespace Beldevo.Brabetra.Impo
{
    public interface IImpose
    {
        [Obsolete]
        void Impose(int Col, int Row);
        int Columns { get; }
        int Rows { get; }
        [Obsolete]
        void Remove();
        RectangleF BBox { get; }
        void Visit(IVisitTpl Visitor);
        [Obsolete]
        IPlaceObj NewCustomMark();
        [Obsolete]
        IPlaceObj NewMark(PlaceObjType type);
        int PageCount { get; }
        IPage GetPage(int inx);
    }
}
