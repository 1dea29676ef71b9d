/*
 * Fans every layout callback out to the sinks held in Chain, so one layout pass can feed several
 * consumers at once. Each method walks the list in order and hands the same arguments to each
 * sink, so the Begin, Prepare, Lay and End sequence a caller produces reaches all of them
 * unchanged. The chain keeps no state of its own beyond the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Render;

namespace Beldevo.Brabetra.Process.Impo
{
    public class LayoutChain : ILayoutSink
    {
        public LayoutChain()
        {
            // The chain starts empty, and with no sinks every callback does nothing. The capacity
            // of 2 is only an initial size, and the list grows as sinks are added.
            this.Chain = new List<ILayoutSink>(2);
        }

        /// <summary>
        /// Callers fill this list directly. Adding or removing sinks while a callback is iterating
        /// the list makes the foreach throw InvalidOperationException.
        /// </summary>
        public List<ILayoutSink> Chain { get; private set; }

        public void BeginTemplate(ITemplate tpl)
        {
            // Sinks are called in list order, and the loop stops at the first exception, so later
            // sinks never receive a call that an earlier sink threw on.
            foreach (var item in this.Chain)
            {
                item.BeginTemplate(tpl);
            }
        }

        public void BeginSheet(ISheet sheet)
        {
            foreach (var item in this.Chain)
            {
                item.BeginSheet(sheet);
            }
        }

        public void BeginFace(bool isBack)
        {
            foreach (var item in this.Chain)
            {
                item.BeginFace(isBack);
            }
        }

		public void PreparePage(IPlaceObj page)
		{
			foreach (var item in this.Chain)
			{
				item.PreparePage(page);
			}
		}

		public void PrepareCustomMark(IPlaceObj mark)
		{
			foreach (var item in this.Chain)
			{
				item.PrepareCustomMark(mark);
			}
		}

        public void LayPage(IPage page, RectangleF clipBox)
        {
            foreach (var item in this.Chain)
            {
                item.LayPage(page, clipBox);
            }
        }

		public void LayCustomMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox)
		{
			foreach (var item in this.Chain)
			{
				item.LayCustomMark(mark, ctm, clipBox);
			}
		}

        public void LayMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox)
        {
            foreach (var item in this.Chain)
            {
                item.LayMark(mark, ctm, clipBox);
            }
        }

        public void LayGutter(IGutter gutter, Matrix ctm, RectangleF clipBox)
        {
            foreach (var item in this.Chain)
            {
                item.LayGutter(gutter, ctm, clipBox);
            }
        }

        public void EndFace()
        {
            foreach (var item in this.Chain)
            {
                item.EndFace();
            }
        }

        public void EndSheet()
        {
            foreach (var item in this.Chain)
            {
                item.EndSheet();
            }
        }

        public void EndTemplate()
        {
            foreach (var item in this.Chain)
            {
                item.EndTemplate();
            }
        }

        /// <summary>
        /// The three clip methods are not forwarded to the sinks; calling any of them raises
        /// NotImplementedException.
        /// </summary>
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
    }
}
