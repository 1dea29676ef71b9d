// Stand-in for JDFTRANSLATELib, the COM library that reads a pre-press layout JDF (PrePS). There
// is no COM here: JDFTranslateClass hands the file to the product's own reader, BeldevoBrabetraProcessImpo's
// PrePSJDFTranslate, and counts the pages of its layout.
using System.Runtime.InteropServices;
using Beldevo.Brabetra.Process.Impo;

namespace JDFTRANSLATELib
{
    public interface JDFTranslate
    {
        /// <summary>Reads the layout of the JDF file; a file that cannot be read throws.</summary>
        void LoadPrePSJDFFile(string fileName);

        /// <summary>The pages the layout places, on the fronts and backs of all its sheets.</summary>
        int GetPageNumber();
    }

    public class JDFTranslateClass : JDFTranslate
    {
        private PrePSJDFTranslate _jdf;

        public void LoadPrePSJDFFile(string fileName)
        {
            var jdf = new PrePSJDFTranslate();
            if (!jdf.Load(fileName) || jdf.TranslateJDF() != 0)
                throw new COMException("Cannot read the layout of " + fileName);
            _jdf = jdf;
        }

        public int GetPageNumber()
        {
            return _jdf == null ? 0 : (int)_jdf.LayoutGetTotalPage();
        }
    }
}
