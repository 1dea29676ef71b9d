// Stand-in for Elecroc.AdobeGenPreview, the renderer that turns PDF pages into preview images.
// The renderer cannot be had: each image is the page's crop box in white, at 72 dpi times zoom,
// with no page content drawn (iTextSharp.LGPLv2.Core reads the boxes).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Elecroc.AdobeGenPreview
{
    public class GenPreview
    {
        /// <summary>
        /// Writes the image of page i + 1 of the PDF as names[i] in outPath; false when the PDF
        /// cannot be read or has fewer pages than names.
        /// </summary>
        public bool ConvertPdf2Image(string pdfPathName, string outPath, List<string> names, int zoom)
        {
            try
            {
                var reader = new iTextSharp.text.pdf.PdfReader(pdfPathName);
                try
                {
                    if (reader.NumberOfPages < names.Count)
                        return false;
                    for (int i = 0; i < names.Count; i++)
                    {
                        var box = reader.GetCropBox(i + 1);
                        int w = Math.Max(1, (int)Math.Ceiling(box.Width * zoom));
                        int h = Math.Max(1, (int)Math.Ceiling(box.Height * zoom));
                        using (var bmp = new Bitmap(w, h))
                        {
                            using (var g = Graphics.FromImage(bmp))
                                g.Clear(Color.White);
                            bmp.Save(Path.Combine(outPath, names[i]), ImageFormat.Jpeg);
                        }
                    }
                    return true;
                }
                finally
                {
                    reader.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
