using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;
using iTextSharp.text.pdf;

namespace Beldevo.Brabetra.Process.Compose.ext
{
    /// <summary>
    /// A drawing operation of a mark (a child of GraphicsOperations): it reads its element, then
    /// draws into the mark PDF and the preview. nPageNum is the page (separation) being drawn; with
    /// nPdfUnFix 0 it goes into the PDF, with 1 into the preview only, with -1 nowhere (the preview
    /// takes the first page only).
    /// </summary>
    public abstract class DrawObj
    {
        public abstract void ParseXmlElem(XmlElement xm);

        public abstract void Draw(ref PdfContentByte cb, GenPreview genPreview, int nPageNum, int nPdfUnFix);

        protected static float Attr(XmlElement xm, string name)
        {
            float val;
            float.TryParse(xm.GetAttribute(name), NumberStyles.Any, CultureInfo.InvariantCulture, out val);
            return val;
        }
    }

    /// <summary>A line from X1,Y1 to X2,Y2.</summary>
    public class DrawLine : DrawObj
    {
        float[] _pos = new float[4];

        public override void ParseXmlElem(XmlElement xm)
        {
            _pos = new[] { Attr(xm, "X1"), Attr(xm, "Y1"), Attr(xm, "X2"), Attr(xm, "Y2") };
        }

        public override void Draw(ref PdfContentByte cb, GenPreview genPreview, int nPageNum, int nPdfUnFix)
        {
            if (nPageNum == 0 && nPdfUnFix != -1)
                genPreview.DrawLine(_pos[0], _pos[1], _pos[2], _pos[3]);
            if (nPdfUnFix == 0)
            {
                cb.MoveTo(_pos[0], _pos[1]);
                cb.LineTo(_pos[2], _pos[3]);
                cb.Stroke();
            }
        }
    }

    /// <summary>A rectangle at X,Y of Width and Height, filled when Fill is "true", else stroked.</summary>
    public class DrawRectangle : DrawObj
    {
        protected RectangleF _rect;
        protected bool _bFill;

        public override void ParseXmlElem(XmlElement xm)
        {
            _rect = new RectangleF(Attr(xm, "X"), Attr(xm, "Y"), Attr(xm, "Width"), Attr(xm, "Height"));
            _bFill = string.Compare(xm.GetAttribute("Fill"), "true", true) == 0;
        }

        protected virtual List<PointF> Outline()
        {
            return new List<PointF> { new PointF(_rect.Left, _rect.Top), new PointF(_rect.Right, _rect.Top),
                new PointF(_rect.Right, _rect.Bottom), new PointF(_rect.Left, _rect.Bottom) };
        }

        protected virtual void Path(PdfContentByte cb)
        {
            cb.Rectangle(_rect.X, _rect.Y, _rect.Width, _rect.Height);
        }

        public override void Draw(ref PdfContentByte cb, GenPreview genPreview, int nPageNum, int nPdfUnFix)
        {
            if (nPageNum == 0 && nPdfUnFix != -1)
                genPreview.DrawPolygon(Outline(), _bFill);
            if (nPdfUnFix == 0)
            {
                Path(cb);
                if (_bFill)
                    cb.Fill();
                else
                    cb.Stroke();
            }
        }
    }

    /// <summary>The ellipse inside the rectangle X,Y,Width,Height, filled when Fill is "true", else stroked.</summary>
    public class DrawEllipse : DrawRectangle
    {
        protected override List<PointF> Outline()
        {
            var pts = new List<PointF>();
            for (int i = 0; i < 72; i++)
            {
                double a = i * System.Math.PI / 36;
                pts.Add(new PointF(_rect.X + _rect.Width / 2 * (1 + (float)System.Math.Cos(a)),
                    _rect.Y + _rect.Height / 2 * (1 + (float)System.Math.Sin(a))));
            }
            return pts;
        }

        protected override void Path(PdfContentByte cb)
        {
            cb.Ellipse(_rect.Left, _rect.Top, _rect.Right, _rect.Bottom);
        }
    }
}

namespace Beldevo.Brabetra.Process.Compose.ext
{
    /// <summary>The iTextSharp 5 call the mark PDFs use, on iTextSharp.LGPLv2.Core.</summary>
    public static class PdfContentByteExtension
    {
        /// <summary>Concatenates the matrix to the current transformation matrix.</summary>
        public static void Transform(this PdfContentByte cb, System.Drawing.Drawing2D.Matrix m)
        {
            float[] e = m.Elements;
            cb.ConcatCtm(e[0], e[1], e[2], e[3], e[4], e[5]);
        }
    }
}
