// Stand-in for Beldevo.DocGen, the maker's renamed copy of iText: each class is the iText class of
// the same name in iTextSharp.LGPLv2.Core, with the constructors the product calls.
using System.IO;

namespace Beldevo.DocGen.text.pdf
{
    public class PdfReader : iTextSharp.text.pdf.PdfReader
    {
        public PdfReader(string filename)
            : base(filename)
        {
        }
    }

    public class PdfStamper : iTextSharp.text.pdf.PdfStamper
    {
        /// <summary>append: keep the original bytes and add the changes as an incremental update.</summary>
        public PdfStamper(PdfReader reader, Stream os, char pdfVersion, bool append)
            : base(reader, os, pdfVersion, append)
        {
        }
    }
}

namespace Beldevo.DocGen.text.xml.xmp
{
    /// <summary>The XMP writer of the older iText (About and AddRdfDescription).</summary>
    public class XmpWriterOld : iTextSharp.text.xml.xmp.XmpWriter
    {
        public XmpWriterOld(Stream os)
            : base(os)
        {
        }
    }
}
