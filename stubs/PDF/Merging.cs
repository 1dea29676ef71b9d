// Stand-in for Beldevo.PDF's PDFMergingClass, the maker's component that merges placed PDF pages
// into sheets: each sheet is a page of the output, each placed page is drawn on it through its
// matrix and clipped to its clip box. iTextSharp.LGPLv2.Core does the work.
using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Beldevo.PDF
{
    /// <summary>A sheet being filled: pages are placed on it, then it is finished.</summary>
    public interface IMergeSheet
    {
        /// <summary>
        /// Draws page pageNo (from 1) of the file, clipped to clipBox (x0 y0 x1 y1 on the sheet),
        /// through ctm (a b c d e f). With lockOrg 0 the matrix takes the lower left corner of the
        /// page's crop box as the page's origin; otherwise the page's own origin.
        /// </summary>
        void Place(string pathName, int pageNo, float[] clipBox, float[] ctm, int lockOrg);

        void FinishSheet();
    }

    /// <summary>Merges sheets into one PDF file.</summary>
    public interface IPDFMerging
    {
        /// <summary>Starts the file (written when it is closed).</summary>
        void Create(string pathName);

        /// <summary>A new sheet (page) whose box is bbox (x0 y0 x1 y1).</summary>
        IMergeSheet CreateSheet(float[] bbox);

        void Close();
    }

    public class PDFMergingClass : IPDFMerging
    {
        Document doc;
        PdfWriter writer;
        FileStream output;
        readonly Dictionary<string, PdfReader> readers = new Dictionary<string, PdfReader>(StringComparer.OrdinalIgnoreCase);

        public void Create(string pathName)
        {
            Close();
            doc = new Document();
            output = new FileStream(pathName, FileMode.Create, FileAccess.Write);
            writer = PdfWriter.GetInstance(doc, output);
        }

        public IMergeSheet CreateSheet(float[] bbox)
        {
            if (doc == null)
                throw new InvalidOperationException("No merged file is created.");
            doc.SetPageSize(new Rectangle(bbox[0], bbox[1], bbox[2], bbox[3]));
            if (!doc.IsOpen())
                doc.Open();
            else
                doc.NewPage();
            return new Sheet(this);
        }

        public void Close()
        {
            if (doc != null)
            {
                if (!doc.IsOpen())
                    doc.Open();
                writer.PageEmpty = false;
                doc.Close();
                output.Dispose();
            }
            foreach (var r in readers.Values)
                r.Close();
            readers.Clear();
            doc = null;
            writer = null;
            output = null;
        }

        PdfReader Reader(string pathName)
        {
            PdfReader r;
            if (!readers.TryGetValue(pathName, out r))
                readers.Add(pathName, r = new PdfReader(pathName));
            return r;
        }

        class Sheet : IMergeSheet
        {
            readonly PDFMergingClass owner;

            public Sheet(PDFMergingClass owner)
            {
                this.owner = owner;
            }

            public void Place(string pathName, int pageNo, float[] clipBox, float[] ctm, int lockOrg)
            {
                // A blank page (no file) leaves its place empty.
                if (string.IsNullOrEmpty(pathName))
                    return;
                var reader = owner.Reader(pathName);
                var page = owner.writer.GetImportedPage(reader, pageNo);
                float a = ctm[0], b = ctm[1], c = ctm[2], d = ctm[3], e = ctm[4], f = ctm[5];
                if (lockOrg == 0)
                {
                    var crop = reader.GetCropBox(pageNo);
                    e -= a * crop.Left + c * crop.Bottom;
                    f -= b * crop.Left + d * crop.Bottom;
                }
                var cb = owner.writer.DirectContent;
                cb.SaveState();
                if (clipBox != null && clipBox.Length >= 4)
                {
                    cb.Rectangle(clipBox[0], clipBox[1], clipBox[2] - clipBox[0], clipBox[3] - clipBox[1]);
                    cb.Clip();
                    cb.NewPath();
                }
                cb.AddTemplate(page, a, b, c, d, e, f);
                cb.RestoreState();
            }

            public void FinishSheet()
            {
                // The sheet stays a page of the file even when nothing was placed on it.
                owner.writer.PageEmpty = false;
            }
        }
    }
}
