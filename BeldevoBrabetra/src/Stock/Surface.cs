using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Stock
{
    /// <summary>
    /// An object placed on a surface: a page, or a mark PDF, with its matrix and clip box. It keeps
    /// the file, page number and PDF facts of its page, so that a surface reads without the
    /// database.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ContentObj))]
    public class PlaceObj
    {
        /// <summary>"a b c d e f", the page's matrix on the surface.</summary>
        [DataMember]
        public string CTM;

        /// <summary>"x0 y0 x1 y1", in surface space.</summary>
        [DataMember]
        public string ClipBox;

        [DataMember]
        public bool isMark;

        /// <summary>The ID of the placed page resource.</summary>
        [DataMember]
        public int ResID;

        [DataMember]
        public string PathName;

        [DataMember]
        public int PageNo;

        [DataMember]
        public PagePDFInfo PDFInfo;

        private PageFile _page;

        /// <summary>
        /// Setting it records the page's ID, file, number and facts. Read back after the surface
        /// was stored, it is the page loaded in the current database context, or without one a page
        /// made from what was recorded.
        /// </summary>
        public PageFile Page
        {
            get
            {
                if (_page == null)
                {
                    DBContext db = DBContext.Current;
                    if (db != null && ResID > 0)
                    {
                        _page = (PageFile)db.Load(ResID);
                    }
                    else
                    {
                        _page = new PageFile { Name = PageFile.BuildName(PathName, PageNo) };
                        if (PDFInfo != null) _page.SetInfo(PDFInfo);
                    }
                }
                return _page;
            }
            set
            {
                _page = value;
                ResID = value.ID;
                PathName = value.PathName;
                PageNo = value.PageNo;
                PDFInfo = value.CopyInfo();
            }
        }

        /// <summary>The separations of a pre-separated page; empty for a composite one.</summary>
        public string[] Separation
        {
            get { return PDFInfo == null ? new string[0] : PDFInfo.SepColor; }
        }

        /// <summary>The page's box, "x0 y0 x1 y1".</summary>
        public string BBoxString()
        {
            if (PDFInfo == null || PDFInfo.BBox == null) return string.Empty;
            return string.Join(" ", PDFInfo.BBox.Select(o => o.ToString(CultureInfo.InvariantCulture)).ToArray());
        }
    }

    /// <summary>
    /// A page resource placed on a surface.
    /// </summary>
    [DataContract]
    public class ContentObj : PlaceObj
    {
    }

    /// <summary>
    /// The layout of one side of a sheet.
    /// </summary>
    [DataContract]
    public class SurfaceInfo : ResDetail
    {
        /// <summary>"x0 y0 x1 y1", the surface contents box.</summary>
        [DataMember]
        public string BBox;

        [DataMember]
        public string DisplayName;

        [DataMember]
        public bool EnableProofLine;

        [DataMember]
        public bool EnableRename;

        [DataMember]
        public bool IsBack;

        /// <summary>From 1.</summary>
        [DataMember]
        public int SigNo;

        /// <summary>From 1.</summary>
        [DataMember]
        public int SheetNo;

        private PlaceObj[] _objs;

        /// <summary>The placed objects, in the order they are drawn.</summary>
        [DataMember]
        public PlaceObj[] Objs
        {
            get { return _objs; }
            // kept as a PlaceObj[] (not, say, a ContentObj[]) so that it serializes as declared
            set { _objs = value == null ? null : value.ToArray<PlaceObj>(); }
        }

        /// <summary>"Front" or "Back", as JDF names the side.</summary>
        public string Side
        {
            get { return IsBack ? "Back" : "Front"; }
        }
    }

    /// <summary>
    /// What a surface's name says: its node, signature, sheet and side.
    /// </summary>
    public struct SurfaceID
    {
        /// <summary>The ID of the node row that made the surface.</summary>
        public int NodeID;
        /// <summary>The node's number within its job.</summary>
        public int JobNodeID;
        public int SigNo;
        public int SheetNo;
        public bool IsBack;
        /// <summary>The name a Compose surface was given; empty for an imposed one.</summary>
        public string Name;
    }

    /// <summary>
    /// One side of a sheet, laid out. Its name says its node, signature, sheet and side
    /// (BuildName); its label lives in DisplayInfo.
    /// </summary>
    public class Surface : ConcreteRes<SurfaceInfo>
    {
        private const string Prefix = "Surface";

        public Surface()
        {
        }

        public Surface(Resource res)
            : base(res)
        {
        }

        /// <summary>
        /// "Surface.{nodeRowID}.{nodeID}.{sigNo}.{sheetNo}.Front|Back".
        /// </summary>
        public static string BuildName(int nodeRowID, int nodeID, int sigNo, int sheetNo, bool isBack)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}.{4}.{5}",
                Prefix, nodeRowID, nodeID, sigNo, sheetNo, isBack ? "Back" : "Front");
        }

        /// <summary>
        /// The name of a surface a Compose node (row nodeID) makes: BuildName with the surface's
        /// own name appended.
        /// </summary>
        public static string BuildComposeName(string name, int nodeID, int sigNo, int sheetNo, bool isBack)
        {
            return BuildName(nodeID, nodeID, sigNo, sheetNo, isBack) + "." + name;
        }

        /// <summary>
        /// The surface of that name: in the current database context it is loaded, or made when
        /// there is none yet; without a context it is a surface of that name that is not stored.
        /// </summary>
        public static Surface ParseName(string name)
        {
            DBContext db = DBContext.Current;
            if (db != null)
                return db.LoadOrCreate<Surface>((byte)ResTypeID.LayoutSurface, name);
            return new Surface { Name = name };
        }

        public SurfaceID ParseName()
        {
            string[] parts = Name.Split(new[] { '.' }, 7);
            if (parts.Length < 6 || parts[0] != Prefix)
                throw new FormatException("not a surface name: " + Name);
            return new SurfaceID
            {
                NodeID = int.Parse(parts[1], CultureInfo.InvariantCulture),
                JobNodeID = int.Parse(parts[2], CultureInfo.InvariantCulture),
                SigNo = int.Parse(parts[3], CultureInfo.InvariantCulture),
                SheetNo = int.Parse(parts[4], CultureInfo.InvariantCulture),
                IsBack = parts[5] == "Back",
                Name = parts.Length > 6 ? parts[6] : string.Empty,
            };
        }

        private string FileBase()
        {
            SurfaceID id = ParseName();
            return string.Format(CultureInfo.InvariantCulture, "{0}_Signature{1}_Sheet{2}_{3}",
                id.JobNodeID, id.SigNo, id.SheetNo, id.IsBack ? "Back" : "Front");
        }

        /// <summary>
        /// The file name of the surface's PDF: "{node}_Signature{sig}_Sheet{sheet}_{Front|Back}.pdf".
        /// </summary>
        public string PdfName()
        {
            return FileBase() + ".pdf";
        }

        /// <summary>
        /// The file name of the surface's preview, named as the imposition names its previews:
        /// "{node}_Signature{sig}_Sheet{sheet}_{Front|Back}_Pre.jpg".
        /// </summary>
        public string PrevImgName()
        {
            return FileBase() + "_Pre.jpg";
        }

        public string Label
        {
            get { return DisplayInfo; }
            set { DisplayInfo = value; }
        }
    }
}
