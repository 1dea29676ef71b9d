using System.Drawing;
using System.Drawing.Drawing2D;
namespace Beldevo.Brabetra.Impo.Render
{
    /// <summary>
    /// 排版结果输出接口
    /// </summary>
    public interface ILayoutSink
    {
        /// <summary>
        /// 开始模板
        /// </summary>
        void BeginTemplate(ITemplate tpl);
        /// <summary>
        /// 开始输出印张
        /// </summary>
        void BeginSheet(ISheet sheet);
        /// <summary>
        /// 开始输出面
        /// </summary>
        void BeginFace(bool isBack);
        /// <summary>
        /// 准备就绪后进行绘制，以便调架（打印或输出）
        /// </summary>
        void PreparePage(IPlaceObj page);
        /// <summary>
        /// Counterpart of PreparePage for custom marks, called before they are laid.
        /// </summary>
        void PrepareCustomMark(IPlaceObj mark);
        /// <summary>
        /// 输出页面数据
        /// </summary>
        void LayPage(IPage page, RectangleF clipBox);
        /// <summary>
        /// 自定义线
        /// </summary>
        void LayCustomMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox);
        /// <summary>
        /// 输出印刷标记
        /// </summary>
        void LayMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox);

        /// <summary>
        /// 绘制印边
        /// </summary>
        void LayGutter(IGutter gutter, Matrix ctm, RectangleF clipBox);
        /// <summary>
        /// 结束输出面
        /// </summary>
        void EndFace();
        /// <summary>
        /// 结束输出印张
        /// </summary>
        void EndSheet();
        /// <summary>
        /// 结束模板
        /// </summary>
        void EndTemplate();
        /// <summary>
        /// Kept only so existing implementations still compile; the obsolete clip calls are not
        /// part of the begin/end sequence.
        /// </summary>
        [System.Obsolete()]
        void BeginClip(int ClipNo, float[] BBox);
        [System.Obsolete()]
        void EndClip();
        [System.Obsolete()]
        void BeginClip(float[] ClipBox);
    }
}
