/*
 * Builds the XML of a one-sheet imposition template from small string helpers and loads it through
 * the library from a temporary file. It also formats floats, rectangles and matrices as invariant
 * strings, so tests can compare positions as text. RecordingAgent implements IGenerateAgent and
 * turns the text, rectangle, line, image and transform calls of a mark into strings in Calls. It
 * ignores pen, brush, spot, font and mode settings. Tests clear Calls, draw a mark into the agent,
 * and assert on the recorded sequence.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using Beldevo.Brabetra.Impo;

namespace Brabetra.Tests.Impo
{
    /// <summary>
    /// A small imposition template: one sheetwise sheet 600 x 400 with a 2 x 1 imposition at
    /// (90,40), cells 200 x 300 between gutters of 10, holding slots 1/4 and 2/3 (front/back); a
    /// crop mark on the first page, a register and a barcode mark, a comment mark in the bottom
    /// gutter.
    /// </summary>
    static class ImpoFixture
    {
        /// <summary>
        /// Wraps a value as a FixedValue element whose CalcValue and Value are both v. For example,
        /// Fixed("Width", "200") gives &lt;Width&gt;&lt;FixedValue CalcValue="200"
        /// Value="200"/&gt;&lt;/Width&gt;. The value is concatenated as it stands, so callers pass
        /// plain numeric text.
        /// </summary>
        static string Fixed(string name, string v)
        {
            return "<" + name + "><FixedValue CalcValue=\"" + v + "\" Value=\"" + v + "\"/></" + name + ">";
        }

        /// <summary>
        /// A page content slot anchored at its bottom left and unrotated, holding slot number
        /// `slot`, with the given X offset and a Y offset of 0.
        /// </summary>
        static string Content(string face, int slot, string x)
        {
            return "<" + face + " PageNo=\"" + slot + "\" ElementAnchorPoint=\"BOTTOM_LEFT\" Rotation=\"R0\">"
                + Fixed("XOffset", x) + Fixed("YOffset", "0") + "</" + face + ">";
        }

        /// <summary>
        /// A 200 x 300 cell at (x, 10) inside the impose, with a bleed of 3 on every side and one
        /// front and one back slot. `crop` is raw XML placed first in the cell; pass "" for none.
        /// </summary>
        static string Page(string x, int front, int back, string crop)
        {
            return "<Page>" + crop + Fixed("Width", "200") + Fixed("Height", "300") + Fixed("XOffset", x) + Fixed("YOffset", "10")
                + Fixed("LeftBleed", "3") + Fixed("TopBleed", "3") + Fixed("RightBleed", "3") + Fixed("BottomBleed", "3")
                + Content("FrontPageContent", front, "0") + Content("BackPageContent", back, "0") + "</Page>";
        }

        /// <summary>
        /// Mark positions add the impose offset (90,40). The comment is at 90+20, 40+2 = 110,42.
        /// The crop mark on the first cell (10,10) is at 90+10-20, 40+10-20 = 80,30. The register
        /// mark is at 90+205, 40-30 = 295,10 and the barcode at 390,10, matching the render test's
        /// log. Column gutters at 0, 210 and 420 frame the cells at x 10 and 220.
        /// </summary>
        public static readonly string Xml =
            "<Template><Sheets><Sheet Name=\"S1\" WorkStyle=\"SHEETWISE\"><RootElement><Paper>"
            + "<Stock Width=\"600\" Height=\"400\"/>" + Fixed("XOffset", "0") + Fixed("YOffset", "0") + "<ChildElements>"
            + "<Impose Rotation=\"R0\" ElementAnchorPoint=\"BOTTOM_LEFT\" ParentAnchorPoint=\"BOTTOM_LEFT\">"
            + "<ImposeCreationParams MarginL=\"200\" MarginT=\"300\"/>" + Fixed("XOffset", "90") + Fixed("YOffset", "40")
            + "<GroupElements>"
            + "<RowGutter TopMargin=\"0\" BottomMargin=\"10\" XOffset=\"0\" YOffset=\"0\"><ChildElements>"
            + "<Comment XOffset=\"20\" YOffset=\"2\" eMRK_Width=\"100\" eMRK_Height=\"6\" eMRK_FontName=\"simsun\""
            + " eSequential=\"false\" eMRK_RightToLeft=\"false\" eMRK_ChinessFront=\"false\""
            + " eMRK_TxtRule=\"($SHEET_NAME)-($SURFACE)-($SIG_ID)-($SHEET_ID)\"/></ChildElements></RowGutter>"
            + "<RowGutter TopMargin=\"10\" BottomMargin=\"0\" XOffset=\"0\" YOffset=\"310\"/>"
            + "<ColumnGutter LeftMargin=\"0\" RightMargin=\"10\" XOffset=\"0\" YOffset=\"0\"/>"
            + "<ColumnGutter LeftMargin=\"5\" RightMargin=\"5\" XOffset=\"210\" YOffset=\"0\"/>"
            + "<ColumnGutter LeftMargin=\"10\" RightMargin=\"0\" XOffset=\"420\" YOffset=\"0\"/>"
            + Page("10", 1, 4, "<CropMark XOffset=\"-20\" YOffset=\"-20\" Visible=\"true\" MarkLength=\"10\" AmendValue=\"0\" AmenReference=\"0\"/>")
            + Page("220", 2, 3, "")
            + "</GroupElements><ChildElements>"
            + "<RegMark XOffset=\"205\" YOffset=\"-30\" pnMarkColorBlack=\"true\" pnRectWidth=\"20\" pnRectHeight=\"6\"/>"
            + "<BarCodeMark XOffset=\"300\" YOffset=\"-30\" eBarCodeRule=\"000120\" eMRK_Width=\"72\" eMRK_Height=\"18\"/>"
            + "</ChildElements></Impose></ChildElements></Paper></RootElement></Sheet></Sheets></Template>";

        /// <summary>Writes the XML to a temporary file and loads it through TImpoLib.CreateTpl.</summary>
        public static ITemplate Load(string xml, out bool loaded)
        {
            // GetTempFileName already creates the empty file that WriteAllText overwrites. The
            // finally block deletes it even if loading throws, so the template must read all it
            // needs inside Load.
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, xml);
                // The template is returned even when Load reports failure, so a test can inspect a
                // template that did not load, such as its SheetCount.
                ITemplate tpl = new TImpoLib().CreateTpl();
                loaded = tpl.Load(path);
                return tpl;
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// "0.##" rounds to at most two decimals and drops trailing zeros, and the invariant
        /// culture keeps '.' as the separator. For example, 104f gives "104" and 148.5f gives
        /// "148.5".
        /// </summary>
        public static string F(float v)
        {
            return v.ToString("0.##", CultureInfo.InvariantCulture);
        }

        public static string F(RectangleF r)
        {
            // X, Y, Width, Height in that order. A clip box at 98,47 of 204 x 305 reads
            // "98,47,204,305".
            return F(r.X) + "," + F(r.Y) + "," + F(r.Width) + "," + F(r.Height);
        }

        /// <summary>The translation of a matrix and its scale/flip part, "a,b,c,d,e,f".</summary>
        public static string F(Matrix m)
        {
            // Elements gives m11, m12, m21, m22, dx, dy, so an unscaled matrix translated by
            // (104,55) reads "1,0,0,1,104,55".
            return string.Join(",", m.Elements.Select(F));
        }
    }

    /// <summary>Records the drawing calls of the marks, with the transform in effect.</summary>
    class RecordingAgent : IGenerateAgent
    {
        /// <summary>
        /// Appended in call order and never trimmed here; callers clear it before each draw so it
        /// holds one mark's calls.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Maps an image path before it is recorded; by default the path is recorded as is. A test
        /// can replace it to inspect the file while the mark's drawing call is still running.
        /// </summary>
        public Func<string, string> OnImage = path => path;

        static string P(PointF p) { return ImpoFixture.F(p.X) + "," + ImpoFixture.F(p.Y); }

        /// <summary>
        /// Only the string is recorded, with the prefix "Txt ", which the render test filters on.
        /// The clip box and centring flags are ignored.
        /// </summary>
        public bool DrawTxt(RectangleF ClipRc, float fUnit, string str, bool bXCenter, bool bYCenter) { Calls.Add("Txt " + str); return true; }
        public bool DrawVertTxt(RectangleF ClipRc, float fUnit, string str, bool bCenter) { Calls.Add("VertTxt " + str); return true; }
        /// <summary>
        /// Records the lower-left point and the size, e.g. "Rc 0,0 20x6".
        /// </summary>
        public bool DrawRc(PointF pLB, float fWidth, float fHeight) { Calls.Add("Rc " + P(pLB) + " " + ImpoFixture.F(fWidth) + "x" + ImpoFixture.F(fHeight)); return true; }
        public bool FillRc(PointF pLB, float fWidth, float fHeight) { Calls.Add("FillRc " + P(pLB) + " " + ImpoFixture.F(fWidth) + "x" + ImpoFixture.F(fHeight)); return true; }
        /// <summary>
        /// Unrecorded drawing calls still return true, so a mark that uses them reports success.
        /// </summary>
        public bool FillTrapezoidal(PointF pLB, float fBottomWidth, float fHeight, float fTopWidth) { return true; }
        public bool DrawCircle(RectangleF bRc) { return true; }
        public bool FillCircle(PointF CenterPt, float fRad) { return true; }
        public bool DrawLine(PointF p1, PointF p2) { Calls.Add("Line " + P(p1) + " " + P(p2)); return true; }
        public bool DrawImage(string strImgPath, RectangleF bRc) { Calls.Add("Image " + OnImage(strImgPath)); return true; }
        /// <summary>
        /// Pen, brush and font state is discarded. Only the transform is recorded, so the log shows
        /// where a mark draws but not in what colour.
        /// </summary>
        public void SetPenWidth(float fWidth) { }
        public void SetPenColor(float all) { }
        public void SetPenCMYK(float C, float M, float Y, float K) { }
        public void SetGState(bool tag) { }
        public void SetPenStyle(int dashType) { }
        public void SetBrushColor(float all) { }
        public void SetBrushCMYK(float C, float M, float Y, float K) { }
        /// <summary>
        /// Each matrix set is recorded. SaveTransForm and RestoreTransForm record nothing, so the
        /// log shows no transform stack.
        /// </summary>
        public void SetTransForm(Matrix mx) { Calls.Add("Transform " + ImpoFixture.F(mx)); }
        public void SaveTransForm() { }
        public void RestoreTransForm() { }
        public void BeginObj() { }
        public void EndObj() { }
        public void AddSpotColor(string name, float C, float M, float Y, float K) { }
        public void SetPenSpot(string name, float transfer) { }
        public void SetBrushSpot(string name, float transfer) { }
        /// <summary>
        /// The agent has no spot colours: the name list is empty, IsSpotEmpty is true and both
        /// FindSpotName overloads return false.
        /// </summary>
        public IEnumerable<string> SpotNames() { return new string[0]; }
        public void SetFont(string font) { }
        public void SetFont(string font, Beldevo.Brabetra.Impo.FontStyle fontStyle) { }
        public bool IsSpotEmpty() { return true; }
        public bool FindSpotName(int spotNum, out string name) { name = null; return false; }
        public bool DrawBackTxt(RectangleF ClipRc, float fUnit, string str) { Calls.Add("BackTxt " + str); return true; }
        /// <summary>
        /// No lock lines, preview, separation mode or HiFi output, so marks take their plain
        /// composite path.
        /// </summary>
        public bool IsDrawLockLine() { return false; }
        public int GetSpotNum() { return 0; }
        public bool FindSpotName(int spotNum, string name, string srcName) { return false; }
        public bool IsDrawPreview() { return false; }
        public void SetSeparationMode(bool sepMode, uint len) { }
        public void SetSeparationMode(string sepModeStr, uint len) { }
        public bool GetSeparationMode() { return false; }
        public bool isHiFi() { return false; }
    }
}
