using System.Collections.Generic;

namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// PropXML stores a template's values under the XML names (XOffset, LeftBleed,
    /// ElementAnchorPoint...), while the sheets, imposes, gutters, pages and marks read them under
    /// their own names (OffsetX, POS_X, BleedLeft, AnchorPoint...). After a load the value of each
    /// XML name is copied to the names that read it, over any default.
    /// </summary>
    public static class PropAlias
    {
        static readonly string[][] Names = {
            new[] { "XOffset", "OffsetX", "POS_X", "POSX" },
            new[] { "YOffset", "OffsetY", "POS_Y", "POSY" },
            new[] { "ElementAnchorPoint", "AnchorPoint", "ReferencePoint", "ANCHOR_POINT", "ANCHORPOINT" },
            new[] { "ParentAnchorPoint", "ExtraRefPoint", "PagePoint", "ANCHOR_OBJ_POINT", "ANCHORPOINT1" },
            new[] { "Rotation", "ROTATION" },
            new[] { "LeftBleed", "BleedLeft" },
            new[] { "TopBleed", "BleedTop" },
            new[] { "RightBleed", "BleedRight" },
            new[] { "BottomBleed", "BleedBottom" },
            new[] { "LeftMargin", "MarginL" },
            new[] { "TopMargin", "MarginT" },
            new[] { "RightMargin", "MarginR" },
            new[] { "BottomMargin", "MarginB" },
            new[] { "Width", "TrimSizeWidth" },
            new[] { "Height", "TrimSizeHeight" },
            new[] { "WhiteSubstrate", "WHITESUBSTRATE" },
            new[] { "PaperWidth", "SHEET_WIDTH" },
            new[] { "PaperHeight", "SHEET_HEIGHT" },
            new[] { "ColumnIndex", "POS_COL" },
            new[] { "RowIndex", "POS_ROW" },
            new[] { "MarkName", "paName", "CustomMarkName" },
        };

        public static void Apply(Dictionary<string, string> prop)
        {
            string v;
            foreach (string[] n in Names)
            {
                if (prop.TryGetValue(n[0], out v))
                {
                    for (int i = 1; i < n.Length; i++)
                        prop[n[i]] = v;
                }
            }
        }
    }
}
