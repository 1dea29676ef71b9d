// Stand-in for Beldevo.DocGenWrapper's PDFInfoReader: reads what the imposition wrote into a PDF's
// XMP, one rdf:Description per key (its rdf:about), through iTextSharp.LGPLv2.Core.
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text.pdf;

namespace Beldevo.DocGenWrapper
{
    public class PDFInfoReader
    {
        private PdfReader _reader;

        public PDFInfoReader(string path, string password)
        {
            byte[] data = File.ReadAllBytes(path);
            _reader = string.IsNullOrEmpty(password) ? new PdfReader(data) : new PdfReader(data, Encoding.Default.GetBytes(password));
        }

        /// <summary>The content of the XMP description about the key ("" when there is none).</summary>
        public string GetXmlMetaData(string about)
        {
            byte[] xmp = _reader.Metadata;
            if (xmp == null)
                return "";
            Match m = Regex.Match(Encoding.UTF8.GetString(xmp),
                "<rdf:Description[^>]*rdf:about=\"" + Regex.Escape(about) + "\"[^>]*>(.*?)</rdf:Description>", RegexOptions.Singleline);
            return m.Success ? m.Groups[1].Value : "";
        }

        public void Close()
        {
            if (_reader != null)
                _reader.Close();
            _reader = null;
        }
    }
}
