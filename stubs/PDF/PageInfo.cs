// Stand-in for Beldevo.PDF, the COM interop of the maker's PDF component: the page information
// of an opened PDF (its pages, boxes, separations, spot colours, transparency, encryption).
// DoPageInfoClass (DoPageInfo.cs) reads them with iTextSharp.LGPLv2.Core.
namespace Beldevo.PDF
{
    /// <summary>An opened PDF.</summary>
    public interface IDoPageInfo
    {
        /// <summary>Opens the file (closing the one open before).</summary>
        void Open(string pathName);

        void Close();

        int GetTotalPages();

        /// <summary>The name of the encryption filter of the file ("Standard", ...); empty when it is not encrypted.</summary>
        string EncryptType();

        /// <summary>1 when the page (numbered from 1) is a separation of a pre-separated file, else 0.</summary>
        void IsSepPDF(int pageNo, ref int isSep);

        /// <summary>The colorant a separation page (numbered from 1) stands for; empty for a composite page.</summary>
        string GetSepName(int pageNo);

        /// <summary>The crop box of the page (numbered from 1).</summary>
        void GetCropBox(int pageNo, ref float x0, ref float y0, ref float x1, ref float y1);

        /// <summary>The information of a page, numbered from 1.</summary>
        IPageInfoObj GetPageInfo(int pageNo);

        /// <summary>How many transparent objects the page (numbered from 0) holds, and of which kind.</summary>
        void IsTransparencyEx(out int transparencyCount, out int transparencyType, int pageNo);
    }

    /// <summary>The information of a page: its spot colours, each with its CMYK bytes.</summary>
    public interface IPageInfoObj
    {
        void GetSpotsCount(ref int count);

        void GetSpotNameTable(int index, ref string name);

        /// <summary>Fills the four bytes C, M, Y, K (0..255) of the spot.</summary>
        void GetSpotValue(int index, byte[] cmyk);
    }
}
