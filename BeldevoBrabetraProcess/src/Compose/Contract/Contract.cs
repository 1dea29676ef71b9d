using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.Process.Compose.Contract
{
    /// <summary>The Compose node's process: lays out one surface from its XML description; 1 on success, 0 on failure.</summary>
    public interface IComposeNodeProcess : INodeService
    {
        int Commit(string strXmlPath);
    }

    /// <summary>
    /// The kind of a composed surface (the surface's Type attribute): the free layout (大运河拼版), whose
    /// pages keep their Ord and whose imposed marks count as marks only with ProofLine, or the
    /// traditional imposition (传统拼版).
    /// </summary>
    public enum SurfaceType
    {
        GrandCanal = 0,
        Traditional = 1,
    }

    /// <summary>The attributes of a surface, as its XML gives them.</summary>
    public class SurfaceAttr
    {
        /// <summary>The row ID of the Compose node.</summary>
        public int nodeID;
        /// <summary>The surface's own name.</summary>
        public string strOrigiName;
        public int sigNo;
        public int sheetNo;
        public bool bProofLine;
        public bool isBack;
        public float fWidth;
        public float fHeight;
        /// <summary>The name of the Surface resource (Surface.BuildComposeName).</summary>
        public string strSurfaceName;
        public SurfaceType sType;
    }

    /// <summary>The ExtProperties of a surface made from another node's surface.</summary>
    public class SurfaceExtInfo
    {
        public int GangingNodeID;
        public int ImposeNodeID;
        public int JobID;
        public int SurfaceID;
        public string SurfaceName;
        public bool OverrideOriginal;
    }
}

namespace Beldevo.Brabetra.Process.Compose.ext
{
    /// <summary>What the text marks' placeholders ($JOB, $SURFACENAME, ...) are replaced with.</summary>
    public struct CommentInfo
    {
        public string strJobName;
        public string strSurfaceName;
        public int nSheetNo;
        public int nSigNo;
        public bool isBack;
    }

    /// <summary>A text mark's style (the FontStyle attribute).</summary>
    public enum FontStyles
    {
        Default = 0,
        Bold = 1,
    }
}

namespace Beldevo.Brabetra.Process
{
    /// <summary>A mark PDF made for the surface, placed at nIndex among its objects.</summary>
    public struct MarkObjInfo
    {
        public PagePDFInfo info;
        /// <summary>The name of its page resource (PageFile.BuildName).</summary>
        public string strFileName;
        public int nIndex;
        public int nJobID;
    }

    /// <summary>A page placed on the surface; nIndex -1 places it after the ordered ones.</summary>
    public struct ContentObjInfo
    {
        public int nPageID;
        public bool isMark;
        public string strCTM;
        public string strClipBox;
        public int nIndex;
    }
}
