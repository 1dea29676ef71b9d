// Stand-in for Beldevo.PDF, the COM interop of the maker's PDF component: the page information
// of an opened PDF (its pages, boxes, separations, spot colours, transparency, encryption). The JTPs are handed the
// object by the host's IPDFOpen service; the web service makes a DoPageInfoClass (DoPageInfo.cs).
namespace Beldevo.PDF
{
    /// <summary>An opened PDF.</summary>
    public interface IDoPageInfo
    {
        /// <summary>The information of a page, numbered from 1.</summary>
        IPageInfoObj GetPageInfo(int pageNo);

        /// <summary>How many transparent objects the page holds, and of which kind.</summary>
        void IsTransparencyEx(out int transparencyCount, out int transparencyType, int pageNo);

        /// <summary>1 when the page (numbered from 1) is a separation of a pre-separated file, else 0.</summary>
        void IsSepPDF(int pageNo, ref int isSep);

        /// <summary>The colorant a separation page (numbered from 1) stands for; empty for a composite page.</summary>
        string GetSepName(int pageNo);

        /// <summary>The crop box of the page (numbered from 1).</summary>
        void GetCropBox(int pageNo, ref float x0, ref float y0, ref float x1, ref float y1);

        void Open(string path);
        void Close();
        int GetTotalPages();
        /// <summary>The filter of the document's encryption ("" when it has none).</summary>
        string EncryptType();
        /// <summary>Sets the keep box, bleed and rotation that MoveElecrocEncrypt writes the page with.</summary>
        void SetBleedAndRotate(int page, float[] keepBox, int bleed, int rotate, int fitFlag);
        /// <summary>Writes the document to dst without the maker's encryption.</summary>
        void MoveElecrocEncrypt(string dst, float[] bleed, int previewResolution, int previewType);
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
