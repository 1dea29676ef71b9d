// Stand-in for Beldevo.PDF, the COM interop of the maker's PDF component: the page information
// of an opened PDF (its spot colours, its transparency). The interfaces the JTPs call; the object
// behind them is opened by the host's IPDFOpen service.
namespace Beldevo.PDF
{
    /// <summary>An opened PDF.</summary>
    public interface IDoPageInfo
    {
        /// <summary>The information of a page, numbered from 1.</summary>
        IPageInfoObj GetPageInfo(int pageNo);

        /// <summary>How many transparent objects the page holds, and of which kind.</summary>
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
