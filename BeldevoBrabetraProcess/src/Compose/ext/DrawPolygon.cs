/*
 * Reads a closed polygon mark from an XML element and draws it two ways: into the preview through
 * GenPreview, and into the PDF content stream as a path. ParseXmlElem must run before Draw,
 * because Draw uses only the fields it fills. The same instance is reused for each Polygon
 * element, so every field is reset during parsing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing;

namespace Beldevo.Brabetra.Process.Compose.ext
{
    public class DrawPolygon : DrawObj
    {
        List<PointF> _pos = new List<PointF>();
        /// <summary>
        /// Holds X1, X2, Y1, Y2 in that order, as read from the ExtLine attributes; Draw reorders
        /// them into a preview line from (X1, Y1) to (X2, Y2).
        /// </summary>
        float[] _linePos = new float[4];
        float _lineWidth;
        bool _bFill;
        bool _bStroke;

        public override void ParseXmlElem(XmlElement xm)
        {
            _bFill = false;
            _bStroke = false;
            _pos.Clear();
            float.TryParse(xm.GetAttribute("ExtLineWidth"), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _lineWidth);
            float.TryParse(xm.GetAttribute("ExtLineX1"), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _linePos[0]);
            float.TryParse(xm.GetAttribute("ExtLineX2"), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _linePos[1]);
            float.TryParse(xm.GetAttribute("ExtLineY1"), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _linePos[2]);
            float.TryParse(xm.GetAttribute("ExtLineY2"), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _linePos[3]);

            // Fill "true" (any case) fills only, "false" strokes only, and a missing or other
            // value sets neither, in which case Draw discards the path.
            if (string.Compare(xm.GetAttribute("Fill"), "true", true) == 0)
            {
                _bFill = true;
            }
            if (string.Compare(xm.GetAttribute("Fill"), "false", true) == 0)
            {
                _bStroke = true;
            }
            string strX = xm.GetAttribute("XPoints");
            // Coordinates are space-separated; a token that fails to parse becomes 0 rather than
            // being dropped, so X and Y positions stay paired by index.
            string[] stringX = strX.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float[] posx = stringX.Select(o =>
            {
                float result = 0;
                float.TryParse(o, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out result);
                return result;
            }).ToArray();

            string strY = xm.GetAttribute("YPoints");
            string[] stringY = strY.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float[] posY = stringY.Select(o =>
            {
                float result = 0;
                float.TryParse(o, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out result);
                return result;
            }).ToArray();

            // Points pair by index, and extra values in the longer list are ignored: XPoints "0 10
            // 10" with YPoints "0 5" gives (0,0) and (10,5).
            int nLen = Math.Min(posx.Count(), posY.Count());
            for (int i = 0; i < nLen; i++)
            {
                _pos.Add(new PointF(posx[i], posY[i]));
            }
        }

        public override void Draw(ref PdfContentByte cb, GenPreview genPreview, int nPageNum, int nPdfUnFix)
        {
            // An empty point list throws on _pos[0]; that and any other drawing failure is
            // swallowed, so the mark is silently skipped.
            try
            {
                // The preview is drawn only on the first pass (page index 0) and not when the flag
                // is -1; PDF output needs the flag to be exactly 0.
                if (nPageNum == 0 && nPdfUnFix != -1)
                {
                    genPreview.SetLineWidth(_lineWidth);
                    genPreview.DrawLine(_linePos[0], _linePos[2], _linePos[1], _linePos[3]);
                    genPreview.DrawPolygon(_pos, _bFill);
                }
                if (nPdfUnFix == 0)
                {

                    cb.MoveTo(_pos[0].X, _pos[0].Y);

                    for (int i = 1; i < _pos.Count; i++)
                    {
                        cb.LineTo(_pos[i].X, _pos[i].Y);
                    }

                    // Returns to the first point so the outline is closed before it is filled or
                    // stroked.
                    cb.LineTo(_pos[0].X, _pos[0].Y);
                    if (_bFill)
                    {
                        cb.Fill();
                    }
                    if (_bStroke)
                    {
                        cb.ClosePathStroke();
                    }
                    // With neither mode chosen, NewPath ends the path without painting it.
                    if (!_bFill && !_bStroke)
                    {
                        cb.NewPath();
                    }
                }
            }
            catch
            {

            }
        }
    }
}
