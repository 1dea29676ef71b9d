/*
 * Plain data types that describe a print imposition as a tree: a LAYOUT holds signatures, each
 * SIGNATURE holds sheets, each SHEET has a front and a back SURFACE, and each surface lists placed
 * content and mark objects. A PAGE_LIST names source page ranges by file, with their bounding box
 * and separation names. The bleed, creep, collating-mark and imposition-parameter structs keep all
 * their fields private and declare no members.
 */
namespace Beldevo.Brabetra.Process.Impo
{
    public enum  SURFACE_SIDE
    {
        FRONT,
        BACK
    };

    public enum  OBJECT_TYPE
    {
        CONTENT,
        MARK
    }



    enum BIND_TYPE
    {
        PERFECTBOUND,
        SADDLESTITCH
    }
    enum LENGTH_UNIT
    {
        MM,
        INCH,
        POUND
    }

    /// <summary>
    /// Two corners, (fX1, fY1) and (fX2, fY2); nothing here requires the first corner to be the
    /// lower one.
    /// </summary>
    public struct FLOAT_RECT
    {
        public float fX1;
        public float fY1;
        public float fX2;
        public float fY2;
    }

    /// <summary>
    /// One item placed on a surface: whether it is page content or a mark, the box it is clipped
    /// to, the transform that positions it, and an ordering number held in a 64-bit long.
    /// </summary>
    public struct PLACED_OBJECT
    {
        public OBJECT_TYPE eObjType;
        public FLOAT_RECT ClipBox;
        public MATRIX CTM;
        public long lOrd;
    }

    /// <summary>
    /// The counts lContentNum and lMarkNum are stored apart from their arrays, and nothing in this
    /// struct keeps them equal to the array lengths, so code that builds a surface has to set both.
    /// </summary>
    public struct SURFACE
    {
        public SURFACE_SIDE eSurfaceSide;
        public long lContentNum;
        public PLACED_OBJECT[] pContentObjArray;
        public long lMarkNum;
        public PLACED_OBJECT[] pMarkObjArray;
        public FLOAT_RECT SurfaceContentsBox;
    }


    /// <summary>
    /// Six float coefficients of a 2D affine transform; by their names fTX and fTY carry the
    /// translation.
    /// </summary>
    public struct MATRIX
    {
        public float fA;
        public float fB;
        public float fC;
        public float fD;
        public float fTX;
        public float fTY;
    }


    public struct BLEED
    {
        private bool bTopBleedToFold;
        private float fTopBleedValue;
        private bool bBottomBleedToFold;
        private float fBottomBleedValue;
        private bool bLeftBleedToFold;
        private float fLeftBleedValue;
        private bool bRightBleedToFold;
        private float fRightBleedValue;
    }

    public struct CREEP
    {
        private float fInitCreepValue;
        private int dwCreepIncrementType;
        private float fMaxCreepValue;
        private float fPaperThickness;
        private float fPaperWeight;
    }

    public struct COLLATING_MARK
    {
        private float fCMPosition;
        private bool bHasCollatingSpineID;
        private float fSIDSize;
        private long lCollatingOffset;
        private float fCollatingLength;
        private float fCollatingHeight;
        private string stringCollatingText;
        private float fCSSize;
        private float fCSPosition;
        private long dwCollatingGroup;
    }

    /// <summary>
    /// Every field is private and the struct declares no constructor or accessors, so only its
    /// default value can be made outside it.
    /// </summary>
    public struct IMPOSITION_PARAM
    {
        private string stringComment;
        private long lImpositionPageNum;
        private LENGTH_UNIT eImpositionLengthUnit;
        private BIND_TYPE eBindType;
        private bool bImpositionTile;
        private BLEED pBleed;
        private CREEP pCreep;
        private COLLATING_MARK pCollatingMark;
        private COLLATING_MARK pSecondCM;
        private long lTemplateNum;
        private string pstringTemplateNameArray;
        private string stringSystemMarkPath;
        private string stringCustomMarkPath;
    }
    public struct INTEGER_RANGE
    {
        public long lStart;
        public long lEnd;
    };
    /// <summary>
    /// One contiguous page range taken from a single source file; lSepNum sits beside pbstrSepName
    /// in the same way the surface counts sit beside their arrays.
    /// </summary>
    public struct PAGE_RANGE
    {
        public INTEGER_RANGE PageRange;
        public string bstrFileName;
        public FLOAT_RECT BoundingBox;
        public long lSepNum;
        public string[] pbstrSepName;
        public long PageNo;
    };
    public struct PAGE_LIST
    {
        public long lPageRangeNum;
        public PAGE_RANGE[] pPageRangeArray;
    };


    public struct SHEET
    {
        public SURFACE pFrontSurface;
        public SURFACE pBackSurface;
        public bool bLockOrigins;
    };
    public struct SIGNATURE
    {
        public long lSheetNum;
        public SHEET[] pSheetArray;
    };
    public struct LAYOUT
    {
        public long lSignatureNum;
        public SIGNATURE[] pSignatureArray;
    };




}
