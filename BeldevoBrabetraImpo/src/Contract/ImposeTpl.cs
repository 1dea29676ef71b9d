/*
 * Declares the contracts shared by the imposition code: an interface that applies local coordinate
 * rules to a GDI+ Matrix, an interface that exposes a sheet's parts, and the enums for layout
 * settings such as direction, gutters, reference points, rotation and visible side.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Beldevo.Brabetra.Impo.Contract
{
    /// <summary>
    /// Every method returns void, so any result must be carried by the Matrix passed in.
    /// </summary>
    public interface ILocalSpaceRule
    {
        void MapSymmetry(Matrix mt, float x, float y);
        void MapAsymmetry(Matrix mt);
        void MapAsymmetry(Matrix mt, RectangleF BBox);
        void MapSheet(Matrix mt, RectangleF BBox);
    }
    public interface ISheetInner
    {
        ISheet OwnerSheet();
        TSheet Object();
        ILocalSite Site();
        IRunState State();
        ILocalSpaceRule BackRule();
        ILocalSpaceRule SpaceRule();
    }

    public enum Direction
    {
        UP,
        DOWN,
        LEFT,
        RIGHT
    }
    public enum GuidePunchSide
    {
        LEFT,
        RIGHT,
        TOP,
        BOTTOM
    }
    public enum GutterPosition
    {
        LEFT,
        RIGHT,
        CENTER,
        TOP,
        BOTTOM
    }
    public enum GutterType
    {
        ROW,
        ROW_TOP,
        ROW_BOTTOM,
        COLUMN,
        COLUMN_LEFT,
        COLUMN_RIGHT
    }
    public enum LockState
    {
        NOT_LOCKED,
        LOCKED,
        FROZEN
    }
    public enum Orientation
    {
        HORIZONTAL,
        VERTICAL
    }
    public enum ReferencePoint
    {
        TOP_LEFT,
        TOP_CENTER,
        TOP_RIGHT,
        CENTER_LEFT,
        CENTER,
        CENTER_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_CENTER,
        BOTTOM_RIGHT,
        // The names the imposition JTP gives these points.
        Center = CENTER,
        LeftCenter = CENTER_LEFT,
        RightCenter = CENTER_RIGHT
    }
    public enum Rotation
    {
        /// <summary>
        /// Each value equals its angle in degrees, so (int)Rotation.R270 gives 270.
        /// </summary>
        R0 = 0,
        R90 = 90,
        R180 = 180,
        R270 = 270
    }
    public enum VisableSide
    {
        FRONT = 1,
        BACK = 2,
        /// <summary>
        /// FRONT_AND_BACK is 1 + 2 = 3, both bits set, so it tests true for either side with
        /// HasFlag or a bitwise AND.
        /// </summary>
        FRONT_AND_BACK = FRONT + BACK
    }
    public enum Style
    {
        Negative,
        Positive
    }
    public enum Shape
    {
        Rectangle,
        Circle
    }
}
