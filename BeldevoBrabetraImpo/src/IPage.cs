using System.Drawing;
using System.Drawing.Drawing2D;

namespace Beldevo.Brabetra.Impo
{
    public interface IPage
    {
        int TemplateNo();
        /// <summary>
        /// The highest template slot on a page; it sets the map size in RenderEngine.Run.
        /// </summary>
        int MaxTemplateNo();
        /// <summary>
        /// The book page mapped for this slot through the run state.
        /// </summary>
        int PageNo();
        SizeF PageSize { get; }
        int Column { get; }
        int Row { get; }
        IPlaceObj Crop(int inx);
        void VisitCrop(IVisitTpl visitor);
        string PartName { get; }
        bool IsZoomToFit { get; set; }
        /// <summary>
        /// The matrix that places the page's content on the sheet.
        /// </summary>
        Matrix GetCTM();
    }
}
