/*
 * Renders a layout face onto a GDI+ Graphics by handling sink callbacks in order. BeginFace
 * obtains the canvas from CreateCanvas, and EndFace calls DrawComplete and then releases it. Pages
 * and custom marks go to the DrawPage and DrawCustomMark delegates, each inside its own container
 * with a clip and transform. Marks and gutters draw through a DrawMark that is created lazily on
 * that canvas and reused until the face ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Render;

namespace Beldevo.Brabetra.Process.Impo
{
    public class LayoutImage : ILayoutSink
    {
        /// <summary>
        /// Called once per face in BeginFace. Every Lay method needs the canvas it returns.
        /// </summary>
        public System.Func<LayoutImage, Graphics> CreateCanvas { get; set; }
        public System.Action<LayoutImage> DrawComplete { get; set; }
        public System.Action<LayoutImage, IPage> DrawPage { get; set; }
        public System.Action<LayoutImage, IPlaceObj> DrawCustomMark { get; set; }
        public Func<Dictionary<string, float[]>> SurfaceSpots { get; set; }
        public Graphics Canvas { get; private set; }
        /// <summary>
        /// Shared by every mark and gutter on a face, so pen, brush and font settings carry over
        /// from one to the next. It is cleared in EndFace, so the next face gets one bound to its
        /// new canvas.
        /// </summary>
        DrawMark _markGen;

        public void BeginTemplate(ITemplate tpl)
        {
        }

        public void BeginSheet(ISheet sheet)
        {
        }

        public void BeginFace(bool isBack)
        {
            Canvas = CreateCanvas(this);
        }

        public void PreparePage(IPlaceObj page)
        {
        }

        //告知目标渲染器,发现了一个定制标记需要绘制,用于预先创建合适的颜色空间。
        public void PrepareCustomMark(IPlaceObj mark)
        {
        }

        public void LayPage(IPage page, RectangleF clipBox)
        {
            // The clip is set before the transform, so clipBox is in face coordinates. The page
            // must also be an IPlaceObj, or the cast throws, and the container restores clip and
            // transform even if DrawPage throws.
            var pgs = Canvas.BeginContainer();
            try
            {
                Canvas.SetClip(clipBox);
                Canvas.MultiplyTransform(((IPlaceObj)page).GetCTM());
                DrawPage(this, page);
            }
            finally
            {
                Canvas.EndContainer(pgs);
            }
        }

        public void LayCustomMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox)
        {
            var pgs = Canvas.BeginContainer();
            try
            {
                Canvas.SetClip(clipBox);
                Canvas.MultiplyTransform(ctm);
                DrawCustomMark(this, mark);
            }
            finally
            {
                Canvas.EndContainer(pgs);
            }
        }

        public void LayMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox)
        {
            // Created on the first mark or gutter of a face, with the current Canvas and the spot
            // table returned by SurfaceSpots.
            if (_markGen == null)
                _markGen = new DrawMark() { Canvas = this.Canvas, Spots = SurfaceSpots() };
            {
                var pgs = Canvas.BeginContainer();
                try
                {
                    // The container undoes any clip, transform or unrestored SaveTransForm that
                    // the mark leaves on the canvas.
                    mark.Draw(_markGen);
                }
                finally
                {
                    Canvas.EndContainer(pgs);
                }
            }
        }

        public void LayGutter(IGutter gutter, Matrix ctm, RectangleF clipBox)
        {
            if (_markGen == null)
                _markGen = new DrawMark() { Canvas = this.Canvas, Spots = SurfaceSpots() };
            {
                var pgs = Canvas.BeginContainer();
                try
                {
                    gutter.Draw(_markGen);
                }
                finally
                {
                    Canvas.EndContainer(pgs);
                }
            }
        }

        public void EndFace()
        {
            // DrawComplete runs while Canvas is still set, before the mark drawer is disposed and
            // the canvas reference is cleared.
            DrawComplete(this);
            if (_markGen != null)
            {
                _markGen.Dispose();
                _markGen = null;
            }
            this.Canvas = null;
        }

        public void EndSheet()
        {
        }

        public void EndTemplate()
        {
        }
        [Obsolete]
        public void BeginClip(int ClipNo, float[] BBox)
        {
            throw new NotImplementedException();
        }
        [Obsolete]
        public void EndClip()
        {
            throw new NotImplementedException();
        }
        [Obsolete]
        public void BeginClip(float[] ClipBox)
        {
            throw new NotImplementedException();
        }
    };
}
