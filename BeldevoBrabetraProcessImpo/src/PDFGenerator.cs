using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Beldevo.Brabetra.Impo;
using iTextSharp.text.pdf;
using FontStyle = Beldevo.Brabetra.Impo.FontStyle;

namespace Beldevo.Platform
{
    /// <summary>
    /// Draws the printer's marks into the open page of Writer, in PDF user space (y up). Colour
    /// values are ink amounts from 0 to 1; text is drawn with the brush.
    /// </summary>
    public class PDFGenerator
    {
        private float _penWidth = 1;
        private readonly Dictionary<string, PdfSpotColor> _spots = new Dictionary<string, PdfSpotColor>();

        public PdfWriter Writer { get; set; }

        private PdfContentByte Content
        {
            get { return Writer.DirectContent; }
        }

        #region 状态

        public void Save()
        {
            Content.SaveState();
        }

        public void Restore()
        {
            Content.RestoreState();
        }

        public void SetTransForm(Matrix mx)
        {
            float[] e = mx.Elements;
            Content.ConcatCtm(e[0], e[1], e[2], e[3], e[4], e[5]);
        }

        public void SetPenWidth(float fWidth)
        {
            _penWidth = fWidth;
            Content.SetLineWidth(fWidth);
        }

        /// <summary>
        /// Dash types as System.Drawing's DashStyle numbers them (0 solid, 1 dash, 2 dot, 3 dash
        /// dot, 4 dash dot dot), in units of the pen width.
        /// </summary>
        public void SetPenStyle(int dashType)
        {
            float w = _penWidth > 0 ? _penWidth : 1;
            switch (dashType)
            {
                case 1: Content.SetLineDash(new[] { 3 * w, w }, 0); break;
                case 2: Content.SetLineDash(new[] { w, w }, 0); break;
                case 3: Content.SetLineDash(new[] { 3 * w, w, w, w }, 0); break;
                case 4: Content.SetLineDash(new[] { 3 * w, w, w, w, w, w }, 0); break;
                default: Content.SetLineDash(0); break;
            }
        }

        /// <summary>
        /// Overprint on or off for the marks that follow.
        /// </summary>
        public void SetGState(bool tag)
        {
            Content.SetGState(new PdfGState
            {
                OverPrintStroking = tag,
                OverPrintNonStroking = tag,
                OverPrintMode = tag ? 1 : 0
            });
        }

        #endregion

        #region 颜色

        /// <summary>
        /// The registration colour: a tint of the separation "All", which prints on every plate.
        /// </summary>
        public void SetPenColor(float all)
        {
            Content.SetColorStroke(Spot("All", new[] { 1f, 1f, 1f, 1f }), all);
        }

        public void SetBrushColor(float all)
        {
            Content.SetColorFill(Spot("All", new[] { 1f, 1f, 1f, 1f }), all);
        }

        public void SetPenCMYK(float C, float M, float Y, float K)
        {
            Content.SetCmykColorStrokeF(C, M, Y, K);
        }

        public void SetBrushCMYK(float C, float M, float Y, float K)
        {
            Content.SetCmykColorFillF(C, M, Y, K);
        }

        /// <summary>
        /// The ink amount on a separated page: 1 is full ink (black), 0 none (white).
        /// </summary>
        public void SetPenGray(float val)
        {
            Content.SetGrayStroke(1 - val);
        }

        public void SetBrushGray(float val)
        {
            Content.SetGrayFill(1 - val);
        }

        public void SetPenSpot(string name, float val, float[] cmyk)
        {
            Content.SetColorStroke(Spot(name, cmyk), val);
        }

        public void SetBrushSpot(string name, float val, float[] cmyk)
        {
            Content.SetColorFill(Spot(name, cmyk), val);
        }

        private PdfSpotColor Spot(string name, float[] cmyk)
        {
            PdfSpotColor spot;
            if (!_spots.TryGetValue(name, out spot))
            {
                spot = new PdfSpotColor(name, 1, new CmykColor(cmyk[0], cmyk[1], cmyk[2], cmyk[3]));
                _spots[name] = spot;
            }
            return spot;
        }

        #endregion

        #region 图形

        public bool DrawRc(PointF pLB, float fWidth, float fHeight)
        {
            Content.Rectangle(pLB.X, pLB.Y, fWidth, fHeight);
            Content.Stroke();
            return true;
        }

        public bool FillRc(PointF pLB, float fWidth, float fHeight)
        {
            Content.Rectangle(pLB.X, pLB.Y, fWidth, fHeight);
            Content.Fill();
            return true;
        }

        /// <summary>
        /// pLB is the bottom-left corner; the top edge is centred over the bottom edge.
        /// </summary>
        public bool FillTrapezoidal(PointF pLB, float fBottomWidth, float fHeight, float fTopWidth)
        {
            Content.MoveTo(pLB.X, pLB.Y);
            Content.LineTo(pLB.X + fBottomWidth, pLB.Y);
            Content.LineTo(pLB.X + (fBottomWidth + fTopWidth) / 2, pLB.Y + fHeight);
            Content.LineTo(pLB.X + (fBottomWidth - fTopWidth) / 2, pLB.Y + fHeight);
            Content.ClosePath();
            Content.Fill();
            return true;
        }

        public bool DrawCircle(RectangleF bRc)
        {
            Content.Ellipse(bRc.Left, bRc.Top, bRc.Right, bRc.Bottom);
            Content.Stroke();
            return true;
        }

        public bool FillCircle(PointF CenterPt, float fRad)
        {
            Content.Circle(CenterPt.X, CenterPt.Y, fRad);
            Content.Fill();
            return true;
        }

        public bool DrawLine(PointF p1, PointF p2)
        {
            Content.MoveTo(p1.X, p1.Y);
            Content.LineTo(p2.X, p2.Y);
            Content.Stroke();
            return true;
        }

        public bool DrawImage(string strImgPath, RectangleF bRc)
        {
            var image = iTextSharp.text.Image.GetInstance(System.IO.File.ReadAllBytes(strImgPath));
            Content.AddImage(image, bRc.Width, 0, 0, bRc.Height, bRc.X, bRc.Y);
            return true;
        }

        #endregion

        #region 文字

        /// <summary>
        /// One line at the left of ClipRc (centred when bXCenter), its height fUnit, set on the
        /// bottom of ClipRc or centred in its height (bYCenter).
        /// </summary>
        public bool DrawTxt(RectangleF ClipRc, string font, FontStyle fontStyle, float fUnit, bool embed, string str, bool bXCenter, bool bYCenter)
        {
            BaseFont bf = Font(font, embed);
            float x = ClipRc.X;
            if (bXCenter)
                x += (ClipRc.Width - bf.GetWidthPoint(str, fUnit)) / 2;
            float y = ClipRc.Y - bf.GetDescentPoint(str, fUnit);
            if (bYCenter)
                y += (ClipRc.Height - fUnit) / 2;
            ShowText(bf, fontStyle, fUnit, str, x, y);
            return true;
        }

        /// <summary>
        /// One character a line, from the top of ClipRc down, 1.4 fUnit apart, clipped to ClipRc.
        /// </summary>
        public bool DrawVertTxt(RectangleF ClipRc, string font, FontStyle fontStyle, float fUnit, bool embed, string str, bool bCenter)
        {
            BaseFont bf = Font(font, embed);
            Content.SaveState();
            Content.Rectangle(ClipRc.X, ClipRc.Y, ClipRc.Width, ClipRc.Height);
            Content.Clip();
            Content.NewPath();
            float y = ClipRc.Bottom - fUnit;
            foreach (char c in str)
            {
                string s = new string(c, 1);
                float x = ClipRc.X;
                if (bCenter)
                    x += (ClipRc.Width - bf.GetWidthPoint(s, fUnit)) / 2;
                ShowText(bf, fontStyle, fUnit, s, x, y - bf.GetDescentPoint(s, fUnit));
                y -= fUnit * 1.4f;
            }
            Content.RestoreState();
            return true;
        }

        /// <summary>
        /// One line set against the right edge of ClipRc, centred in its height; a longer line
        /// runs out to the left.
        /// </summary>
        public bool DrawBackTxt(RectangleF ClipRc, string font, FontStyle fontStyle, float fUnit, bool embed, string str)
        {
            BaseFont bf = Font(font, embed);
            float x = ClipRc.Right - bf.GetWidthPoint(str, fUnit);
            float y = ClipRc.Y + (ClipRc.Height - fUnit) / 2 - bf.GetDescentPoint(str, fUnit);
            ShowText(bf, fontStyle, fUnit, str, x, y);
            return true;
        }

        /// <summary>
        /// A font file by its path, with ",n" for face n of a collection (.ttc).
        /// </summary>
        private static BaseFont Font(string font, bool embed)
        {
            return BaseFont.CreateFont(font, BaseFont.IDENTITY_H, embed);
        }

        /// <summary>
        /// Bold is drawn as the line twice, the second a thirtieth of the size to the right.
        /// </summary>
        private void ShowText(BaseFont bf, FontStyle fontStyle, float size, string str, float x, float y)
        {
            var cb = Content;
            cb.BeginText();
            cb.SetFontAndSize(bf, size);
            cb.SetTextMatrix(x, y);
            cb.ShowText(str);
            if (fontStyle == FontStyle.Bold)
            {
                cb.SetTextMatrix(x + size / 30, y);
                cb.ShowText(str);
            }
            cb.EndText();
        }

        #endregion
    }
}
