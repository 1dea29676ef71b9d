/*
 * The state a template reads while it is rendered, such as page numbers per part, page boxes,
 * bleed, page offsets, the back-face flag, and the sheet and signature indices.
 */
using System.Drawing;

namespace Beldevo.Brabetra.Impo
{
    public interface IRunState
    {
        int PageNo(int TemplateNo, string PartName);
        RectangleF PageBBox(IPage page);
        EdgeOption Bleed(IPage page, out RectangleF val);
        PointF PageOffset(IPage page);
        RectangleF MarkBBox(IPropBag prop);
        bool isBack { get; }
        int SheetInx { get; }
        int SignatureInx { get; }
        string JobLayOutPath { get; set; }
    }
}
