/*
 * Declares lookups, by part name and page number, of a page's bounding box and whether it creeps.
 */
using System.Drawing;
namespace Beldevo.Brabetra.Impo.Render
{
    /// <summary>
    /// 页面相关内容接口
    /// </summary>
    public interface ILayoutContents
    {
        RectangleF PageBBox(string partName, int pageNo);
        bool IsCreep(string partName, int pageNo);
    }
}
