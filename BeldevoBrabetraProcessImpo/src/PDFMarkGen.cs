/*
 * Creates a PDF file through iTextSharp and keeps the writer, document and drawing helper that the
 * rest of this partial class draws with. The constructor opens the file, the document and the
 * writer in one step, so the object is ready to draw as soon as it exists. Dispose closes the
 * document. Font selection keeps a current font path, chosen from a small table of lowercase
 * names.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Beldevo.Brabetra.Impo;
using Beldevo.Platform;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Beldevo.Brabetra.Process.Impo
{
    public partial class PDFMarkGen : IDisposable
    {
        /// <summary>
        /// Keys are lowercase so that SetFont can match names case-insensitively. A ",1" suffix on
        /// a .ttc path selects a face inside the TrueType collection, as iTextSharp expects.
        /// </summary>
        public Dictionary<string, string> Fonts = new Dictionary<string, string>()
        {

            {"simsun",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"),@"fonts\simsun.ttc,1")},
            {"simhei",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"),@"fonts\simhei.ttf")},
            {"tahoma",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"),@"fonts\tahoma.ttf")},
            {"batang",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"),@"fonts\batang.ttc,1")},
            {"mingliu",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"),@"fonts\mingliu.ttc,1")},
            {"ms gothic",Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"),@"fonts\msgothic.ttc,1")}
        };

        public string _font = Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), @"fonts\simsun.ttc,1");
        protected FontStyle _fontStyle;

        public PDFMarkGen(string pathName, System.Drawing.RectangleF box)
        {
            this.PathName = pathName;

            // FileMode.Create replaces any existing file at pathName.
            this.File = new FileStream(pathName, FileMode.Create);

            // iTextSharp's Rectangle takes the lower-left and upper-right corners, so box.Right
            // and box.Bottom supply the far edges. For example, a box at (0,0) sized 500 by 700
            // gives a 500 by 700 page.
            this.PDFDoc = new Document(
             new Rectangle(box.X,box.Y, box.Right, box.Bottom));

            this.Writer = PdfWriter.GetInstance(this.PDFDoc, this.File);
            Writer.SetPdfVersion(PdfWriter.PdfVersion16);
           
            this.Generator = new PDFGenerator()
            {
                Writer = this.Writer,
            };
            
            // The document must be open before anything is drawn into it, which is why the circle
            // below is drawn only after Open.
            this.PDFDoc.Open();

            this.Generator.DrawCircle(new System.Drawing.RectangleF(new System.Drawing.PointF(-10,-10), new System.Drawing.SizeF(0,0)));
        }

        public string PathName { get; private set; }

        public FileStream File { get; private set; }

        public Document PDFDoc { get; private set; }

        public PdfWriter Writer { get; private set; }

        public PdfContentByte Content
        {
            get { return this.Writer.DirectContent; }
        }

        public PDFGenerator Generator { get; private set; }

        public Dictionary<string, float[]> Spots { get; set; }

        public IEnumerable<string> SpotNames()
        {
            return this.Spots.Keys;
        }

        public void SetFont(string font)
        {
            // An unknown name leaves _font unchanged, and a null name throws from ToLower.
            if (Fonts.ContainsKey(font.ToLower()))
            {
                _font = Fonts[font.ToLower()];
            }
        }

        public void SetFont(string font, FontStyle fontStyle)
        {
            if (Fonts.ContainsKey(font.ToLower()))
            {
                _font = Fonts[font.ToLower()];
            }
            // The style is stored even when the font name is not found in the table.
            _fontStyle = fontStyle;
        }

        public bool isEmbedFont { get; set; }
        public virtual void Dispose()
        {
            PDFDoc.Close();
        }
    }
}
