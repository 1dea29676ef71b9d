// Stand-in for Beldevo.PDFMark, the maker's printer's-mark library: the names of the standard
// marks, the colour modes and mark positions of a mark description, and the joining of its
// records. Versions of the library name the same values differently; such names are aliases.
using System;

namespace Beldevo.PDFMark
{
    public static class GlobalData
    {
        /// <summary>The standard marks (FZ_Mark MarkType), by their type number; 0 is the outline.</summary>
        public static readonly string[] StdMarkList =
        {
            "OutLine", "CropMark", "RegMark", "CenterMark", "CentralMark",
            "BarMark", "SigMark", "SymmetryMark", "FoldCross", "FoldSingleMark",
            "FoldThreeMark", "GuideLine", "CustomMark", "Gutter", "CommentMark",
        };

        /// <summary>The colours marks are drawn in: 0 unchanged, 1 RGB, 2 CMYK.</summary>
        public enum DEVICECOLORMODE
        {
            DEVCOLORMODE_NONE = 0,
            DEVCOLORMODE_RGB = 1,
            DEVCOLORMODE_CMYK = 2,
            DEVICECOLORMODE_NONE = DEVCOLORMODE_NONE,
            DEVICECOLORMODE_RGB = DEVCOLORMODE_RGB,
            DEVICECOLORMODE_CMYK = DEVCOLORMODE_CMYK,
        }

        public enum STANDARDMARK_POS
        {
            MARK_POS_BOTTOM = 0,
            MARK_POS_UP = 1,
            MARK_POS_MIDDLE = 2,
            /// <summary>At the edge of the sheet.</summary>
            MARK_POS_OTHER = 3,
            /// <summary>In the middle of a book's spread.</summary>
            MARK_POS_MID = 4,
            STANDARDMARK_POS_Default = MARK_POS_BOTTOM,
            STANDARDMARK_POS_Top = MARK_POS_UP,
            STANDARDMARK_POS_middle = MARK_POS_MIDDLE,
            STANDARDMARK_POS_edge = MARK_POS_OTHER,
            STANDARDMARK_POS_bookmiddle = MARK_POS_MID,
        }
    }

    public static class GlobalFunction
    {
        /// <summary>The records of a mark description joined into one value, separated by ";".</summary>
        public static string FormatMarkComponent(string[] components)
        {
            return string.Join(";", components);
        }
    }
}
