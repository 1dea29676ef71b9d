using System;
using Beldevo.Interop;
using Beldevo.PDF;

namespace Beldevo.Brabetra.JTP.Norm
{
    /// <summary>
    /// Opens PDF files for the JTPs (the IPDFOpen service). Files encrypted with the standard
    /// filter open without a password, as the PDF component reads them; the maker's own filters
    /// (fnrc_brabetra, fnrc_pep) cannot be opened.
    /// </summary>
    public class PDFSecurity : IPDFOpen
    {
        class Hosted : IHosted<IDoPageInfo>
        {
            public IDoPageInfo Instance { get; set; }

            public void Dispose()
            {
                Instance.Close();
            }
        }

        public IHosted<IDoPageInfo> Open(string pathName)
        {
            var info = new DoPageInfoClass();
            info.Open(pathName);
            return new Hosted { Instance = info };
        }

        public Action<object> Cryptor(IComHost host, IDoPageInfo pageInfo)
        {
            string type = pageInfo.EncryptType();
            if (type.Length == 0 || string.Compare(type, "Standard", true) == 0)
                return merger => { };
            throw new NotSupportedException("PDF encryption " + type);
        }
    }
}
