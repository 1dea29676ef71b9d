/*
 * Builds a text mark from an XML element, substituting job placeholders, and draws it into the
 * preview and, when enabled, into the PDF with an embedded system font. ParseXmlElem reads font,
 * size, box, alignment and style, then calls ReplaceInfo, which reads the static GenMarkPdf._info,
 * so that info must be set before parsing. Draw writes the text either as a vertical column with
 * one character per line or horizontally. When the text held the ($COLORNAME) placeholder, Draw
 * also writes each colour name from SpotsDict in its own spot colour.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using iTextSharp.text;
using iTextSharp.text.pdf;


namespace Beldevo.Brabetra.Process.Compose.ext
{
    public class DrawText : DrawObj
    {
        /// <summary>
        /// Static, so it is shared by every DrawText and keeps the last valid FontName seen; an
        /// element with an unknown or missing FontName draws with whatever font an earlier element
        /// chose.
        /// </summary>
        static string _strFont = "simsun";
        /// <summary>
        /// Maps lower-case font names to files under the Windows fonts folder; a ",1" suffix
        /// selects face 1 inside a .ttc collection, as iTextSharp's BaseFont expects.
        /// </summary>
        static Dictionary<string, string> font = new Dictionary<string, string>
        {
            {"simsun",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "fonts\\simsun.ttc,1")},
            {"simhei",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "fonts\\simhei.ttf")},
            {"tahoma",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "fonts\\tahoma.ttf")},
            {"batang",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "fonts\\batang.ttc,1")},
            {"mingliu",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "fonts\\mingliu.ttc,1")},
            {"ms gothic",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "fonts\\msgothic.ttc,1")}
        };


        string _strText;
        float[] _textPos = new float[4];    //Left,Top,Width,Height;

        /// <summary>
        /// The same code is handed to GenPreview and, for 1 and 5, passed straight to ColumnText as
        /// its alignment argument.
        /// </summary>
        int _nFontAlign;	//1水平垂直居中，5垂直居中，7水平居中，6不居中
        float _fFontSize;
        bool _bVerText;     //垂直排列文本标记
        bool _bFBOrAB;      //正背面标记 相对于 A B面
        bool fbSwap;
        bool isContainColor;//是否输出色名
        /// <summary>
        /// Not reset on parse: an element without FontStyle keeps the style of the previous element
        /// drawn by this reused instance.
        /// </summary>
        FontStyles style;

        public DrawText(bool bVerText)
        {
            _bVerText = bVerText;
        }

        public override void ParseXmlElem(XmlElement xm)
        {
            // A missing FontName yields an empty key, which is not in the table, so _strFont stays
            // unchanged.
            string str = xm.GetAttribute("FontName").ToLower();
            if (font.ContainsKey(str))
            {
                _strFont = str;
            }

            float.TryParse(xm.GetAttribute("Unit"), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _fFontSize);

            // FBOrAB and FBSwap are reset and read before ReplaceInfo runs, because ReplaceInfo
            // uses both to pick the ($SURFACE) text.
            _bFBOrAB = false;
            fbSwap = false;
            if (xm.HasAttribute("FBOrAB"))
            {
                bool.TryParse(xm.GetAttribute("FBOrAB"), out _bFBOrAB);
            }
            if (xm.HasAttribute("FBSwap"))
            {
                bool.TryParse(xm.GetAttribute("FBSwap"), out fbSwap);
            }

            string textStr = xm.GetAttribute("Text");
            ReplaceInfo(textStr);

            float.TryParse(xm.GetAttribute("X"), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _textPos[0]);
            float.TryParse(xm.GetAttribute("Y"), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _textPos[1]);
            float.TryParse(xm.GetAttribute("Width"), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _textPos[2]);
            float.TryParse(xm.GetAttribute("Height"), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _textPos[3]);

            bool bHorCenter = true;
            if (xm.HasAttribute("HorCenter"))
			{
				// Unlike the TryParse calls above, bool.Parse throws on a value other than true or
				// false, and ParseXmlElem has no catch, so the exception propagates out of
				// parsing.
				bHorCenter = bool.Parse(xm.GetAttribute("HorCenter"));
			}
            bool bVerCenter = false;
			if (xm.HasAttribute("VerCenter"))
            {
                bVerCenter = bool.Parse(xm.GetAttribute("VerCenter"));
            }

			// Horizontal centring defaults to on and vertical to off: with both attributes missing
			// the code is 7; HorCenter false with VerCenter true gives 5.
			if (bHorCenter)
			{
				if (bVerCenter)
					this._nFontAlign = 1;
				else
					this._nFontAlign = 7;
			}
			else
            {
				if (bVerCenter)
                    _nFontAlign = 5;
				else
                    _nFontAlign = 6;
            }

            if (xm.HasAttribute("FontStyle"))
            {
                // The integer is cast to FontStyles without a range check; Draw uses bold for Bold
                // and normal weight for every other value.
                style = (FontStyles)int.Parse(xm.GetAttribute("FontStyle"));
            }
        }
        /// <summary>
        /// Parallel lists: each name pairs with the CMYK array at the same index, e.g. Black with
        /// (0,0,0,1).
        /// </summary>
        List<string> CMYKlist = new List<string> { "Black", "Cyan", "Magenta", "Yellow" };
        List<float[]> CMYKlistValue = new List<float[]>() { new float[] { 0, 0, 0, 1 }, new float[] { 1, 0, 0, 0 }, new float[] { 0, 1, 0, 0 }, new float[] { 0, 0, 1, 0 } };
        private Dictionary<string, float[]> _spotsDict;
        public Dictionary<string, float[]> SpotsDict
        {
            get
            {
                // The getter creates an empty dictionary on first use, so Draw can enumerate it
                // even if the setter never ran.
                if (_spotsDict == null)
                {
                    _spotsDict = new Dictionary<string, float[]>();
                }
                return _spotsDict;
            }
            set
            {
                // The setter does not keep the given dictionary: it builds a new one starting with
                // the four process colours, then adds entries from value whose names are not
                // already present, so value's own Black or Cyan entries are ignored.
                _spotsDict = new Dictionary<string, float[]>();
                int cmykIndex = 0;
                foreach (var item in CMYKlist)
                {
                    if (!_spotsDict.ContainsKey(item))
                    {
                        _spotsDict.Add(item, CMYKlistValue[cmykIndex++]);
                    }
                }
                foreach (var item in value)
                {
                    if (!_spotsDict.ContainsKey(item.Key))
                    {
                        _spotsDict.Add(item.Key, item.Value);
                    }
                }
            }
        }
        public override void Draw(ref PdfContentByte cb, GenPreview genPreview, int nPageNum, int nPdfUnFix)
        {
            try
            {
                if (nPageNum == 0 && nPdfUnFix != -1)
                {
                    genPreview.DrawString(_strText, _textPos[0], _textPos[1], _textPos[2], _textPos[3], _strFont, _fFontSize, style, _nFontAlign, SpotsDict, isContainColor);
                }
                if (nPdfUnFix == 0)
                {
                    // The font is embedded with Identity-H encoding so CJK characters from the
                    // table's fonts can be written; a missing font file throws, the catch below
                    // swallows it, and the text is skipped.
                    BaseFont bfChinese = BaseFont.CreateFont(font[_strFont], BaseFont.IDENTITY_H, true);
                    iTextSharp.text.Font FontChinese;
                    if (style == FontStyles.Default)
                    {
                        FontChinese = new iTextSharp.text.Font(bfChinese, _fFontSize, iTextSharp.text.Font.NORMAL);
                    }
                    else if (style == FontStyles.Bold)
                    {
                        FontChinese = new iTextSharp.text.Font(bfChinese, _fFontSize, iTextSharp.text.Font.BOLD);
                    }
                    else
                    {
                        FontChinese = new iTextSharp.text.Font(bfChinese, _fFontSize, iTextSharp.text.Font.NORMAL);
                    }

                    // Vertical text relies on the newlines ReplaceInfo inserted; the column spans
                    // X to X+Width and Y to Y+Height, with leading of 1.5 times the font size.
                    if (_bVerText == true)
                    {
                        ColumnText ct = new ColumnText(cb);
                        Phrase myText = new Phrase(_strText, FontChinese);
                        ct.SetSimpleColumn(myText, _textPos[0], _textPos[1], _textPos[0] + _textPos[2], _textPos[1] + _textPos[3], 1.5F * _fFontSize, Element.ALIGN_CENTER);
                        if (isContainColor)
                        {
                            _textPos[0] = _textPos[0] + _strText.Length * (_textPos[3] - _textPos[1]) * 0.5f;
                            foreach (var item in SpotsDict)
                            {
                                string Name = item.Key;
                                float[] value = item.Value;
                                PdfSpotColor c1 = new PdfSpotColor(Name, 1f, new CmykColor(value[0], value[1], value[2], value[3]));
                                SpotColor spc1 = new SpotColor(c1, 1f);
                                cb.SetColorFill(spc1);
                                Phrase myText1 = new Phrase(Name, FontChinese);
                                ct.SetSimpleColumn(myText1, _textPos[0], _textPos[1], _textPos[0] + _textPos[2], _textPos[1] + _textPos[3], 1.5F * _fFontSize, Element.ALIGN_CENTER);
                                // After each name, the y origin moves down by the name's byte
                                // count in the default encoding times (Width - X).
                                _textPos[1] = _textPos[1] - System.Text.Encoding.Default.GetByteCount(Name) * (_textPos[2] - _textPos[0]);
                                ct.Go();
                            }
                        }
                    }
                    else
                    {
                        // Codes 7 and 6 write a single unwrapped line anchored at Y; 7 centres it
                        // on X + Width/2, and 6 passes the code itself as the alignment.
                        if ((_nFontAlign == 7) || (_nFontAlign == 6))
                        {
                            Phrase myText = new Phrase(_strText, FontChinese);
                            if (_nFontAlign == 7)
                                ColumnText.ShowTextAligned(cb, PdfContentByte.ALIGN_CENTER, myText, _textPos[0] + _textPos[2] / 2, _textPos[1], 0);
                            else
                                ColumnText.ShowTextAligned(cb, _nFontAlign, myText, _textPos[0], _textPos[1], 0);
                        }
                        else
                        {
                            // Codes 1 and 5 lay the text out in the full box, wrapping within
                            // Width, with leading equal to the font size.
                            ColumnText ct = new ColumnText(cb);
                            Phrase myText = new Phrase(_strText, FontChinese);
                            ct.SetSimpleColumn(myText, _textPos[0], _textPos[1], _textPos[0] + _textPos[2], _textPos[1] + _textPos[3], _fFontSize, _nFontAlign);
                            ct.Go();
                        }
                        if (isContainColor)
                        {
                            ColumnText ct = new ColumnText(cb);
                            // Colour names start to the right of the text. Example: 4 characters
                            // with X 10, Y 2 and Height 8 puts the first name at 10 + 4 * 6 * 0.5
                            // = 22. A 4-byte name such as Cyan then moves X by 4 * 6 * 0.6 = 14.4,
                            // to 36.4. These moves change _textPos itself, and the next
                            // ParseXmlElem restores it.
                            _textPos[0] = _textPos[0] + _strText.Length * (_textPos[3] - _textPos[1]) * 0.5f;
                            foreach (var item in SpotsDict)
                            {
                                string Name = item.Key;
                                float[] value = item.Value;
                                PdfSpotColor c1 = new PdfSpotColor(Name, 1f, new CmykColor(value[0], value[1], value[2], value[3]));
                                SpotColor spc1 = new SpotColor(c1, 1f);
                                // Fills with this name as a Separation colour whose alternate is
                                // the stored CMYK values.
                                cb.SetColorFill(spc1);
                                Phrase myText = new Phrase(Name, FontChinese);
                                ct.SetSimpleColumn(myText, _textPos[0], _textPos[1], _textPos[2], _textPos[1] + _textPos[3], _fFontSize, Element.ALIGN_LEFT);
                                _textPos[0] = _textPos[0] + System.Text.Encoding.Default.GetByteCount(Name) * (_textPos[3] - _textPos[1]) * (float)3 / (float)5;
                                ct.Go();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void ReplaceInfo(string strText)
        {
            DateTime dt = DateTime.Now;
            // Placeholders come from the static GenMarkPdf._info; if SetCommentInfo was never
            // called, this line throws a NullReferenceException.
            _strText = strText.Replace("($JOB)", GenMarkPdf._info.strJobName);
            _strText = _strText.Replace("($SURFACENAME)", GenMarkPdf._info.strSurfaceName);
            _strText = _strText.Replace("($SIG_ID)", GenMarkPdf._info.nSigNo.ToString());
            _strText = _strText.Replace("($SHEET_ID)", GenMarkPdf._info.nSheetNo.ToString());
            _strText = _strText.Replace("($SHEET_NAME)", "");
            // ($SURFACE[F,B]) is always F or B, while ($SURFACE) depends on _bFBOrAB after the
            // FBSwap toggle: true gives the Chinese words for front or back, false gives A or B.
            _strText = _strText.Replace("($SURFACE[F,B])", GenMarkPdf._info.isBack ? "B" : "F");
            if (fbSwap) _bFBOrAB = !_bFBOrAB;
            if (_bFBOrAB)
            {
                _strText = _strText.Replace("($SURFACE)", GenMarkPdf._info.isBack ? "背面" : "正面");
            }
            else
            {
                _strText = _strText.Replace("($SURFACE)", GenMarkPdf._info.isBack ? "B" : "A");
            }
            _strText = _strText.Replace("($TIME)", dt.ToString("HH:mm:ss"));
            // The date is formatted with the invariant culture, so the separators stay '/'
            // whatever the system culture.
            _strText = _strText.Replace("($DATE)", dt.ToString("MM/dd/yy", DateTimeFormatInfo.InvariantInfo));
            // Reset for each element; the placeholder is removed from the text and only sets the
            // flag that makes Draw list the colour names.
            isContainColor = false;
            int index = _strText.IndexOf("($COLORNAME)");
            if (index >= 0)
            {
                isContainColor = true;
                _strText = _strText.Replace("($COLORNAME)", "");
            }
            if (_bVerText == true)
            {
                int iLen = _strText.Length;
                // Inserts a newline after every character except the last: "ABC" becomes
                // "A\nB\nC", because each insert at 2i+1 lands after the i-th original character
                // in the growing string.
                for (int i = 0; i < (iLen - 1); i++)
                {
                    _strText = _strText.Insert((2 * i + 1), "\n");
                }
            }
        }
    }
}
