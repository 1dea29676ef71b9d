/*
 * A visitor called for the gutters, sheets, imposes, pages and marks of a template. Each
 * implementation chooses which children to descend into.
 */
using System;

namespace Beldevo.Brabetra.Impo
{
    public interface IVisitTpl
    {
        void VisitGutterH(IGutter g);
        void VisitGutterV(IGutter g);
        void VisitSheet(ISheet sheet);
        void VisitImpose(IImpose impose);
        void VisitPage(IPlaceObj page);
        void VisitMark(IPlaceObj mark);
        [Obsolete]
        void VisitCutLine(ICutLine cutLine);
    }
}
