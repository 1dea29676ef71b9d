using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Stock
{
    /// <summary>
    /// What is known of a PDF page: its file size, box and colours.
    /// </summary>
    [DataContract]
    public class PagePDFInfo : ResDetail
    {
        private string[] _sepColor;
        private Dictionary<string, float[]> _spots;
        private Dictionary<string, string> _extInfos;

        [DataMember]
        public int FileSize { get; set; }

        /// <summary>x0 y0 x1 y1.</summary>
        [DataMember]
        public float[] BBox { get; set; }

        /// <summary>The separations of a pre-separated page; empty for a composite page.</summary>
        [DataMember]
        public string[] SepColor
        {
            get { return _sepColor ?? (_sepColor = new string[0]); }
            set { _sepColor = value; }
        }

        /// <summary>The spot colours of the page, by name, with their alternate values.</summary>
        [DataMember]
        public Dictionary<string, float[]> Spots
        {
            get { return _spots ?? (_spots = new Dictionary<string, float[]>()); }
            set { _spots = value; }
        }

        /// <summary>Further facts about the page, by name.</summary>
        [DataMember]
        public Dictionary<string, string> ExtInfos
        {
            get { return _extInfos ?? (_extInfos = new Dictionary<string, string>()); }
            set { _extInfos = value; }
        }

        /// <summary>A PDFPageColorMode.</summary>
        [DataMember]
        public int ColorMode { get; set; }

        /// <summary>A SubPageType, or 0 for an ordinary page.</summary>
        [DataMember]
        public int SubPageType { get; set; }
    }

    /// <summary>
    /// The label a page shows: its title and its page number in the original file.
    /// </summary>
    public class PagePDFLabel
    {
        public string Title;
        public int OrgPageNo;
    }

    /// <summary>
    /// A page of a PDF file. Its name is the file's path name and the page number
    /// (BuildName); its label lives in DisplayInfo.
    /// </summary>
    public class PageFile : ConcreteRes<PagePDFInfo>
    {
        private const char PageSep = '|';

        public PageFile()
        {
        }

        public PageFile(Resource res)
            : base(res)
        {
        }

        /// <summary>
        /// The resource name of page pageNo (1-based) of the file pathName.
        /// </summary>
        public static string BuildName(string pathName, int pageNo)
        {
            return pathName + PageSep + pageNo.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The blank page, which stands in for missing pages: an empty path name, page 1. It is made
        /// and stored the first time it is asked for.
        /// </summary>
        public static PageFile Blank(DBContext db)
        {
            PageFile page = db.LoadOrCreate<PageFile>((byte)ResTypeID.PagePDF, BuildName(string.Empty, 1));
            if (page.IsCreated())
            {
                page.SetInfo(new PagePDFInfo { BBox = new float[4] });
                db.SubmitChanges();
            }
            return page;
        }

        public bool IsBlank()
        {
            return PathName.Length == 0;
        }

        /// <summary>The path name of the PDF file.</summary>
        public string PathName
        {
            get
            {
                int i = Name.LastIndexOf(PageSep);
                return i < 0 ? Name : Name.Substring(0, i);
            }
        }

        /// <summary>The file name of the PDF file, without its folder.</summary>
        public string FileName
        {
            get
            {
                string path = PathName;
                return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            }
        }

        /// <summary>The page number in the file, from 1.</summary>
        public int PageNo
        {
            get
            {
                int i = Name.LastIndexOf(PageSep);
                int no;
                if (i < 0 || !int.TryParse(Name.Substring(i + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out no))
                    return 1;
                return no;
            }
        }

        /// <summary>
        /// The thumbnail image of the page, beside the file: "a.pdf" page 3 gives "a_p0003_Tmb.jpg".
        /// </summary>
        public string Thumbnail()
        {
            return Path.ChangeExtension(PathName, null) + string.Format(CultureInfo.InvariantCulture, "_p{0:D4}_Tmb.jpg", PageNo);
        }

        /// <summary>
        /// Stored in DisplayInfo as the title and the original page number on two lines.
        /// </summary>
        public PagePDFLabel Label
        {
            get
            {
                string[] lines = LineSplit(DisplayInfo);
                if (lines == null) return null;
                int no;
                int.TryParse(lines.Length > 1 ? lines[1] : null, NumberStyles.Integer, CultureInfo.InvariantCulture, out no);
                return new PagePDFLabel { Title = lines[0], OrgPageNo = no };
            }
            set
            {
                DisplayInfo = value == null ? null : LineJoin(value.Title, value.OrgPageNo);
            }
        }

        /// <summary>
        /// Makes this page a page of file, at index inx of it (kept in Inx).
        /// </summary>
        public void SetPDFFile(PDFFile file, int inx)
        {
            DBRow.Inx = inx;
            this.SetDependOn(file);
        }
    }

    /// <summary>
    /// A PDF file; its pages are PageFile resources that depend on it. Its name is its path name,
    /// its label lives in DisplayInfo.
    /// </summary>
    public class PDFFile : ConcreteRes<ResDetailNull>
    {
        public PDFFile()
        {
        }

        public PDFFile(Resource res)
            : base(res)
        {
        }

        public static string BuildName(string pathName)
        {
            return pathName;
        }

        public string PathName
        {
            get { return Name; }
        }

        public string Label
        {
            get { return DisplayInfo; }
            set { DisplayInfo = value; }
        }

        /// <summary>
        /// Deletes the pages of the file numbered above pageCount, left from an earlier, longer
        /// version of the file.
        /// </summary>
        public void DeleteDeadPages(int pageCount)
        {
            foreach (PageFile page in this.DependBy().OfType<PageFile>().Where(o => o.PageNo > pageCount).ToList())
                page.Delete();
        }

        public override ResDetailNull CopyInfo()
        {
            return new ResDetailNull();
        }
    }

    /// <summary>
    /// The template a Compose node lays out with; its file name lives in DisplayInfo.
    /// </summary>
    public class ComposerTpl : ConcreteRes<ResDetailNull>
    {
        public ComposerTpl()
        {
        }

        public ComposerTpl(Resource res)
            : base(res)
        {
        }

        public string FileName
        {
            get { return DisplayInfo; }
            set { DisplayInfo = value; }
        }

        public override ResDetailNull CopyInfo()
        {
            return new ResDetailNull();
        }
    }
}
