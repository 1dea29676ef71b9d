/*
 * Passes every layout callback straight on to Next while remembering which template, sheet and
 * face the pass is currently in. The Begin methods store the new value before forwarding, and
 * EndSheet and EndTemplate clear it only after forwarding. As a result, the current context stays
 * readable while Next handles the call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Render;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.Process.Impo
{
    public class LayoutSink : ILayoutSink
    {
        /// <summary>
        /// Next must be set before the first callback, because every method dereferences it without
        /// a null check.
        /// </summary>
        public ILayoutSink Next { get; set; }

        public ITemplate CurTemplate { get; private set; }

        public ISheet CurSheet { get; private set; }

        /// <summary>
        /// IsBack keeps the last value passed to BeginFace, because EndFace does not reset it.
        /// </summary>
        public bool IsBack { get; private set; }

        public void BeginTemplate(ITemplate tpl)
        {
            this.CurTemplate = tpl;
            this.Next.BeginTemplate(tpl);
        }

        public void BeginSheet(ISheet sheet)
        {
            this.CurSheet = sheet;
            this.Next.BeginSheet(sheet);
        }

        public void BeginFace(bool isBack)
        {
            this.IsBack = isBack;
            this.Next.BeginFace(isBack);
        }

		public void PreparePage(IPlaceObj page)
		{
			this.Next.PreparePage(page);
		}

		public void PrepareCustomMark(IPlaceObj mark)
		{
			this.Next.PrepareCustomMark(mark);
		}

        public void LayPage(IPage page, RectangleF clipBox)
        {
            this.Next.LayPage(page, clipBox);
        }

		public void LayCustomMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox)
		{
			this.Next.LayCustomMark(mark, ctm, clipBox);
		}

        public void LayMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox)
        {
            this.Next.LayMark(mark, ctm, clipBox);
        }

        public void LayGutter(IGutter gutter, Matrix ctm, RectangleF clipBox)
        {
            this.Next.LayGutter(gutter, ctm, clipBox);
        }

        public void EndFace()
        {
            this.Next.EndFace();
        }

        public void EndSheet()
        {
            this.Next.EndSheet();
            // CurSheet is cleared only after Next.EndSheet returns, so code reading it during that
            // call still sees the sheet being ended.
            this.CurSheet = null;
        }

        public void EndTemplate()
        {
            this.Next.EndTemplate();
            this.CurTemplate = null;
        }

        /// <summary>
        /// As in LayoutChain, the clip methods are not forwarded and throw NotImplementedException.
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
