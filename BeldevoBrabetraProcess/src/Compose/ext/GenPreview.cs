using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Beldevo.Brabetra.Process.Compose.ext
{
    /// <summary>
    /// The preview image of a composed surface, drawn with GDI+ in the surface's PDF space (y up,
    /// 72 units an inch) at the preview's resolution: white, the pages' thumbnails, the marks in
    /// black (text colour names in their colours). Dispose saves it to its path as a JPEG.
    /// </summary>
    public class GenPreview : IDisposable
    {
        readonly Bitmap _bmp;
        readonly Graphics _g;
        readonly Matrix _base;
        readonly string _path;
        Matrix _mark = new Matrix();
        float _lineWidth = 1;

        public GenPreview(float fWidth, float fHeight, int nDPI, string strPath)
        {
            _path = strPath;
            float scale = nDPI / 72f;
            _bmp = new Bitmap(Math.Max(1, (int)Math.Ceiling(fWidth * scale)), Math.Max(1, (int)Math.Ceiling(fHeight * scale)));
            _bmp.SetResolution(nDPI, nDPI);
            _g = Graphics.FromImage(_bmp);
            _g.Clear(Color.White);
            _g.SmoothingMode = SmoothingMode.AntiAlias;
            _base = new Matrix(scale, 0, 0, -scale, 0, _bmp.Height);
            _g.Transform = _base;
        }

        static float[] Numbers(string text)
        {
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(o =>
            {
                float v;
                float.TryParse(o, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
                return v;
            }).ToArray();
        }

        static Matrix ToMatrix(string ctm)
        {
            float[] m = Numbers(ctm);
            return m.Length < 6 ? new Matrix() : new Matrix(m[0], m[1], m[2], m[3], m[4], m[5]);
        }

        /// <summary>The transform ("a b c d e f") of the mark whose operations are drawn next.</summary>
        public void SetMarkTransForm(string strTransform)
        {
            _mark = ToMatrix(strTransform);
        }

        void InMark(Action draw)
        {
            var m = _base.Clone();
            m.Multiply(_mark);
            _g.Transform = m;
            try
            {
                draw();
            }
            finally
            {
                _g.Transform = _base;
            }
        }

        /// <summary>
        /// The page's thumbnail image in its box (x0 y0 x1 y1) through ctm, clipped to clipBox on
        /// the surface; a page without a thumbnail shows its box.
        /// </summary>
        public void DrawPdfThumb(string strFileName, string strCTM, string strClipBox, float[] bbox)
        {
            float[] clip = Numbers(strClipBox);
            var state = _g.Save();
            try
            {
                if (clip.Length >= 4)
                    _g.SetClip(RectangleF.FromLTRB(clip[0], clip[1], clip[2], clip[3]));
                var m = _base.Clone();
                m.Multiply(ToMatrix(strCTM));
                _g.Transform = m;
                var rect = RectangleF.FromLTRB(bbox[0], bbox[1], bbox[2], bbox[3]);
                if (!File.Exists(strFileName))
                {
                    using (var pen = new Pen(Color.Gray, 0))
                        _g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
                    return;
                }
                using (var fs = File.OpenRead(strFileName))
                using (var image = Image.FromStream(fs))
                {
                    // The image's top row goes to the top of the box in y-up space.
                    image.RotateFlip(RotateFlipType.RotateNoneFlipY);
                    _g.DrawImage(image, rect);
                }
            }
            finally
            {
                _g.Restore(state);
                _g.Transform = _base;
            }
        }

        public void SetLineWidth(float fWidth)
        {
            _lineWidth = fWidth;
        }

        public void DrawLine(float x1, float y1, float x2, float y2)
        {
            InMark(() =>
            {
                using (var pen = new Pen(Color.Black, _lineWidth))
                    _g.DrawLine(pen, x1, y1, x2, y2);
            });
        }

        public void DrawPolygon(List<PointF> points, bool bFill)
        {
            if (points.Count < 2)
                return;
            InMark(() =>
            {
                if (bFill)
                    _g.FillPolygon(Brushes.Black, points.ToArray());
                else
                    using (var pen = new Pen(Color.Black, _lineWidth))
                        _g.DrawPolygon(pen, points.ToArray());
            });
        }

        /// <summary>
        /// Text in the box x, y, width, height; nAlign 1 centres it both ways, 7 across, 5 up and
        /// down, 6 not at all. With bColorName the names of the colours follow, each in its colour.
        /// </summary>
        public void DrawString(string strText, float x, float y, float width, float height, string strFont, float fSize,
            FontStyles style, int nAlign, Dictionary<string, float[]> spots, bool bColorName)
        {
            if (fSize <= 0)
                return;
            InMark(() =>
            {
                var m = _g.Transform;
                // Text is drawn y down: flip the box about its top edge.
                m.Translate(x, y + height);
                m.Scale(1, -1);
                _g.Transform = m;
                using (var font = new Font(strFont, fSize, style == FontStyles.Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
                using (var format = new StringFormat())
                {
                    format.Alignment = nAlign == 1 || nAlign == 7 ? StringAlignment.Center : StringAlignment.Near;
                    format.LineAlignment = nAlign == 1 || nAlign == 5 ? StringAlignment.Center : StringAlignment.Near;
                    _g.DrawString(strText, font, Brushes.Black, new RectangleF(0, 0, width, height), format);
                    if (!bColorName)
                        return;
                    float left = _g.MeasureString(strText, font).Width;
                    foreach (var spot in spots)
                    {
                        float[] c = spot.Value;
                        var rgb = Color.FromArgb(Cmyk2Rgb(c[0], c[3]), Cmyk2Rgb(c[1], c[3]), Cmyk2Rgb(c[2], c[3]));
                        using (var brush = new SolidBrush(rgb))
                            _g.DrawString(spot.Key, font, brush, left, 0);
                        left += _g.MeasureString(spot.Key, font).Width;
                    }
                }
            });
        }

        static int Cmyk2Rgb(float ink, float black)
        {
            return (int)Math.Round(255 * (1 - Math.Min(1, ink)) * (1 - Math.Min(1, black)));
        }

        public void Dispose()
        {
            _g.Dispose();
            _bmp.Save(Path.GetFullPath(_path), ImageFormat.Jpeg); // GDI+ opens the file by its name itself
            _bmp.Dispose();
        }
    }
}
