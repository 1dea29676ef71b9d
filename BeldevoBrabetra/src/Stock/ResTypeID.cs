/*
 * Shared integer codes for resource types. The values are sparse, and each one must stay unique.
 * All of them fall between 1 and 162, so they fit the byte ResType that IResource exposes.
 */
namespace Beldevo.Brabetra.Stock
{
    /// <summary>
    /// 定义资源的统一ID
    /// </summary>
    public static class ResTypeID
    {
        public const int FilePDL = 1;
        public const int PagePDF = 2;
        public const int PagePDFInFile = 3;//文件中的PDF页 File_Page
        public const int FilePDF = 4;
        public const int INX = 7;
        public const int LayoutSurface = 8;
        public const int ComposerTPL = 9;

        public const int PageDot = 12;
        public const int DotFile = 13;  //DOT文件,iEditor
        public const int CustomMarkPDF = 161;
        public const int ProcessMarkPDF = 162;
        public const int PreflightPDF = 163;
    }
}
