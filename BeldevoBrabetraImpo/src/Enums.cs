using System;

namespace Beldevo.Brabetra.Impo
{
    public enum BarcodeGenType
    {
        BIT32_MEMORY = 0,
        BIT1_MEMROY = 1,
        VECT_GRAPHICPATH = 2,
        BCGT_NoSpace = 3,
    }

    /// <summary>
    /// Flags, so edges combine; Left|Bottom is 9.
    /// </summary>
    [Flags]
    public enum EdgeOption
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        // The other names the callers give these edges: TGutter.OnEdge, and the bleed flags of
        // the pages and the imposition JTP.
        LEFT = Left,
        TOP = Top,
        RIGHT = Right,
        BOTTOM = Bottom,
        BleedNone = 0,
        BleedLeft = Left,
        BleedTop = Top,
        BleedRight = Right,
        BleedBottom = Bottom,
    }

    [Flags]
    public enum FaceOption
    {
        Front = 1,
        Back = 2,
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Regular = Normal,
    }
}
