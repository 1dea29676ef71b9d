/*
 * Node type codes split into a 4-bit flag field in the top bits and a 28-bit type number below it.
 * Combine(FlagPortal, 301) gives 0x1000012D; FlagPart of that is 0x10000000 and TypePart is 301.
 * FlagInvalid is the full flag mask.
 */
using Beldevo.Brabetra.DB;


namespace Beldevo.Brabetra.Process
{
    public static class NodeTypeID
    {
        public const int FlagMask = unchecked(((int)0xF0000000));

        public const int FlagInvalid = unchecked(((int)FlagMask));
        public const int FlagPortal = 0x10000000;
        public const int FlagPortalConnect = 0x20000000;

        public const int HotFolder = -1;
        public const int Clipper = 301;
        public const int Composer = 401;
        public const int NewImpose = 69;

        public const int HotFolder2 = -4;

        public static int FlagPart(int typeID)
        {
            return typeID & FlagMask;
        }

        public static int TypePart(int typeID)
        {
            return typeID & ~FlagMask;
        }

        public static int Combine(int flag, int type)
        {
            return (flag & FlagMask) | type;
        }
    }
}
