using System;

namespace Beldevo.Brabetra.JTP.Screen
{
    /// <summary>A side of a sheet with what is placed on it.</summary>
    public interface ISheetFace
    {
        string FaceName { get; }

        string SideName { get; }

        /// <summary>The index of the other side of the sheet, -1 when there is none.</summary>
        int OppositeSide { get; }

        float[] BBox { get; }

        SheetPage[] Pages { get; }

        SpotItem[] SpotList { get; }
    }

    /// <summary>A page placed on a sheet face: a page of a PDF file, its box and where it goes.</summary>
    [Serializable]
    public class SheetPage
    {
        /// <summary>A page of the document; false for a mark page.</summary>
        public bool IsDoc { get; set; }

        public bool IsMark
        {
            get { return !IsDoc; }
        }

        /// <summary>A pre-separated page: its file holds one page for each separation of SepList.</summary>
        public bool IsSep
        {
            get { return SepList != null && SepList.Length > 0; }
        }

        public float[] ClipBox { get; set; }

        public float[] CTM { get; set; }

        public float[] BBox { get; set; }

        public string PathName { get; set; }

        /// <summary>The page number in the file, from 0.</summary>
        public int PageNo { get; set; }

        public string[] SepList { get; set; }

        /// <summary>The PDF version the file was made for, 0 when it names none.</summary>
        public int PDFVersion { get; set; }

        public SpotItem[] Spots { get; set; }

        public bool IsTransparency { get; set; }

        /// <summary>
        /// The page number of a separation: a pre-separated page is followed by its separations
        /// in SepList order (-1 for one it does not hold); another page holds them all.
        /// </summary>
        public int SepPageNo(string sep)
        {
            if (!IsSep)
                return PageNo;
            int i = Array.IndexOf(SepList, sep);
            return i < 0 ? -1 : PageNo + i;
        }
    }
}
