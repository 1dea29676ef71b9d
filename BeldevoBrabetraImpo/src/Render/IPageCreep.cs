/*
 * Declares new-signature and new-sheet notifications plus a creep offset lookup by page number.
 */
namespace Beldevo.Brabetra.Impo.Render
{
    public interface IPageCreep
    {
        void NewSignature(int sigNo, int cSheet, int[] page);
        void NewSheet(int sheetID);
        System.Drawing.PointF Creep(int pageNo);
    }
}
