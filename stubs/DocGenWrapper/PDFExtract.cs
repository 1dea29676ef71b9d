// Stand-in for Beldevo.DocGenWrapper's PDFExtract: runs an Extract_PDF action (see PDFToolBox).
// A DstFile with preview="1" gets its stringmark text written across each page, turned by its
// rotate degrees, in Helvetica (the one caller names Arial, for which it stands).
using System.IO;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Beldevo.DocGenWrapper
{
    public class PDFExtract
    {
        private readonly XmlElement _action;

        public PDFExtract(XmlElement action)
        {
            _action = action;
        }

        /// <summary>0 when done, else the number PDFToolBox.PDF_Extract gives.</summary>
        public int Extract()
        {
            int ret = PDFToolBox.PDF_Extract(_action.OuterXml);
            var dst = (XmlElement)_action.SelectSingleNode("DstFile");
            if (ret != PDFToolBox.OK || dst.GetAttribute("preview") != "1" || dst.GetAttribute("stringmark") == "")
                return ret;
            string path = dst.GetAttribute("path");
            var reader = new PdfReader(File.ReadAllBytes(path));
            var bytes = new MemoryStream();
            var stamper = new PdfStamper(reader, bytes);
            BaseFont font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false);
            float angle = dst.HasAttribute("rotate") ? float.Parse(dst.GetAttribute("rotate"), System.Globalization.CultureInfo.InvariantCulture) : 0;
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                Rectangle box = reader.GetPageSize(i);
                PdfContentByte over = stamper.GetOverContent(i);
                over.BeginText();
                over.SetFontAndSize(font, System.Math.Min(box.Width, box.Height) / 8);
                over.ShowTextAligned(Element.ALIGN_CENTER, dst.GetAttribute("stringmark"), box.Width / 2, box.Height / 2, angle);
                over.EndText();
            }
            stamper.Close();
            File.WriteAllBytes(path, bytes.ToArray());
            return PDFToolBox.OK;
        }
    }
}
