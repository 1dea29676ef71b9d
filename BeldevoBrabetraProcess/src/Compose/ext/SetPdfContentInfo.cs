using System.Collections.Generic;
using System.Xml;
using Beldevo.Brabetra.JTP;
using iTextSharp.text.pdf;

namespace Beldevo.Brabetra.Process.Compose.ext
{
    /// <summary>
    /// The state of the mark PDF that the non-drawing operations of GraphicsOperations set:
    /// SetPenColor / SetBrushColor (Color "c,m,y,k", or one tint that is on every separation),
    /// SetPenSpotColor / SetBrushSpotColor (Name, Tint, 1 by default) and SetPenWidth (Width).
    /// A composite PDF gets the colours themselves; a pre-separated one has a page for each colour
    /// of SetColor, on which a colour is the gray of its ink on that separation. UnFix tells the
    /// drawing operations where the current colour goes: 0 into the PDF, 1 to the preview only
    /// (no ink on this separation), -1 nowhere (a spot colour the surface does not have).
    /// </summary>
    public class SetPdfContentInfo
    {
        readonly PdfContentByte _cb;
        List<string> _colors = new List<string>();
        Dictionary<string, float[]> _spots = new Dictionary<string, float[]>();

        public SetPdfContentInfo(ref PdfContentByte cb)
        {
            _cb = cb;
        }

        public int UnFix { get; private set; }

        /// <summary>The colours of the pages of a pre-separated PDF, in page order.</summary>
        public void SetColor(List<string> colors)
        {
            _colors = colors;
        }

        /// <summary>The spot colours of a composite PDF with their CMYK alternates.</summary>
        public void SetSpotsDict(Dictionary<string, float[]> spots)
        {
            _spots = spots;
        }

        /// <summary>
        /// Applies the operation to the PDF drawn for page nPageNum; nCMYKIndex is the index of
        /// that page's colour among Cyan, Magenta, Yellow, Black (-1 for a spot colour).
        /// </summary>
        public void SetAttr(XmlNode node, bool bPreSep, int nCMYKIndex, int nPageNum, GenPreview genPreview)
        {
            var xm = node as XmlElement;
            if (xm == null)
                return;
            bool pen = xm.Name.StartsWith("SetPen");
            switch (xm.Name)
            {
                case "SetPenWidth":
                    float width = xm.JDFFloat("Width");
                    _cb.SetLineWidth(width);
                    genPreview.SetLineWidth(width);
                    break;
                case "SetPenColor":
                case "SetBrushColor":
                    float[] color = xm.JDFFloatArray("Color", ',');
                    if (bPreSep)
                        SetInk(pen, color.Length == 1 ? color[0] : nCMYKIndex >= 0 && nCMYKIndex < color.Length ? color[nCMYKIndex] : 0);
                    else if (color.Length == 1)
                        SetColor(pen, new CmykColor(color[0], color[0], color[0], color[0]));
                    else if (color.Length == 4)
                        SetColor(pen, new CmykColor(color[0], color[1], color[2], color[3]));
                    else
                        UnFix = -1;
                    break;
                case "SetPenSpotColor":
                case "SetBrushSpotColor":
                    string name = xm.GetAttribute("Name");
                    float tint = xm.HasAttribute("Tint") ? xm.JDFFloat("Tint") : 1f;
                    float[] alt;
                    if (bPreSep)
                        SetInk(pen, nPageNum < _colors.Count && _colors[nPageNum] == name ? tint : 0);
                    else if (_spots.TryGetValue(name, out alt) && alt.Length == 4)
                        SetColor(pen, new SpotColor(new PdfSpotColor(name, 1f, new CmykColor(alt[0], alt[1], alt[2], alt[3])), tint));
                    else
                        UnFix = -1;
                    break;
            }
        }

        void SetColor(bool pen, iTextSharp.text.BaseColor color)
        {
            if (pen)
                _cb.SetColorStroke(color);
            else
                _cb.SetColorFill(color);
            UnFix = 0;
        }

        /// <summary>The ink of the current separation: drawn as its gray, or not at all without ink.</summary>
        void SetInk(bool pen, float ink)
        {
            if (ink <= 0)
            {
                UnFix = 1;
                return;
            }
            if (pen)
                _cb.SetGrayStroke(1 - ink);
            else
                _cb.SetGrayFill(1 - ink);
            UnFix = 0;
        }
    }
}
