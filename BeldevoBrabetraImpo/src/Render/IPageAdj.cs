/*
 * Declares per-page adjustments: a position offset by page number, and a page's bleed rectangle
 * returned through an out parameter with an EdgeOption.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Beldevo.Brabetra.Impo;
namespace Beldevo.Brabetra.Impo.Render
{
    public interface IPageAdj
    {
        /// <summary>
        /// 单页定位
        /// </summary>
        PointF AdjPos(int pageNo);
        EdgeOption PageBleed(IPage page, out RectangleF bleed);
    }
}
