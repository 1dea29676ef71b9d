using System.Collections.Generic;
using System.IO;
using System.Linq;
using Beldevo.PDF;

namespace Beldevo.Brabetra.Stock
{
    /// <summary>
    /// The pages of a PDF file as the stock records them, read through the PDF component: open a
    /// file, choose a page, read its box, spots and separations, or its whole PagePDFInfo.
    /// </summary>
    public class PageInfoClass
    {
        static readonly string[] Process = { "Cyan", "Magenta", "Yellow", "Black" };

        readonly IDoPageInfo info;
        string pathName;
        int curPage = 1;

        public PageInfoClass(IDoPageInfo info)
        {
            this.info = info;
        }

        public void OpenPDF(string pathName)
        {
            info.Open(pathName);
            this.pathName = pathName;
            curPage = 1;
        }

        public void ClosePDF()
        {
            info.Close();
        }

        public int GetPageCount()
        {
            return info.GetTotalPages();
        }

        /// <summary>The page (from 1) the other calls read.</summary>
        public void SetCurPage(int pageNo)
        {
            curPage = pageNo;
        }

        /// <summary>The spot colours of the current page, each with its CMYK bytes; the "All" colorant is none.</summary>
        public Dictionary<string, byte[]> SpotColors()
        {
            var spots = new Dictionary<string, byte[]>();
            IPageInfoObj obj = info.GetPageInfo(curPage);
            int count = 0;
            obj.GetSpotsCount(ref count);
            for (int i = 0; i < count; i++)
            {
                string name = null;
                obj.GetSpotNameTable(i, ref name);
                if (string.Compare(name, "All", true) == 0 || spots.ContainsKey(name))
                    continue;
                var cmyk = new byte[4];
                obj.GetSpotValue(i, cmyk);
                spots.Add(name, cmyk);
            }
            return spots;
        }

        public void GetPageCropBBox(ref float x0, ref float y0, ref float x1, ref float y1)
        {
            info.GetCropBox(curPage, ref x0, ref y0, ref x1, ref y1);
        }

        /// <summary>
        /// The colorants of the current page joined by "|": for a separation page those of all the
        /// file's separation pages, in page order; otherwise the process colours and the page's spots.
        /// </summary>
        public string GetPageColorantOrder()
        {
            int isSep = 0;
            info.IsSepPDF(curPage, ref isSep);
            if (isSep > 0)
                return string.Join("|", Enumerable.Range(1, info.GetTotalPages()).Select(p => info.GetSepName(p)).Where(s => s.Length > 0).ToArray());
            return string.Join("|", Process.Concat(SpotColors().Keys).ToArray());
        }

        /// <summary>
        /// What the stock records of pageCount pages from pageNo taken as one page (the separations
        /// of a pre-separated page follow each other): the first page's crop box and spots, the
        /// separations among them, their share of the file's size. A composite page counts as colour;
        /// a separated one as gray when black is its only separation.
        /// </summary>
        public PagePDFInfo ConvertInfo(int pageNo, int pageCount)
        {
            int total = info.GetTotalPages();
            float x0 = 0, y0 = 0, x1 = 0, y1 = 0;
            info.GetCropBox(pageNo, ref x0, ref y0, ref x1, ref y1);
            var seps = Enumerable.Range(pageNo, pageCount).Select(p => info.GetSepName(p)).Where(s => s.Length > 0).ToArray();
            int saved = curPage;
            curPage = pageNo;
            var spots = SpotColors().ToDictionary(o => o.Key, o => o.Value.Select(b => b / 255f).ToArray());
            curPage = saved;
            long size = pathName != null && File.Exists(pathName) ? new FileInfo(pathName).Length : 0;
            return new PagePDFInfo
            {
                FileSize = total == 0 ? 0 : (int)(size * pageCount / total),
                BBox = new[] { x0, y0, x1, y1 },
                SepColor = seps,
                Spots = spots,
                ColorMode = (int)(seps.Length > 0 && seps.All(s => s == "Black") ? PDFPageColorMode.Gray : PDFPageColorMode.Color),
            };
        }
    }

    public static class PageFileExtension
    {
        /// <summary>The page resource of page pageNo of the file (made when there is none) with its facts.</summary>
        public static PageFile WritePDFPage(DBContext db, byte resType, string pathName, int pageNo, PagePDFInfo info)
        {
            PageFile page = db.LoadOrCreate<PageFile>(resType, PageFile.BuildName(pathName, pageNo));
            page.SetInfo(info);
            return page;
        }

        /// <summary>As above, the facts read from the open file.</summary>
        public static PageFile WritePDFPage(DBContext db, byte resType, string pathName, int pageNo, PageInfoClass pageInfo)
        {
            return WritePDFPage(db, resType, pathName, pageNo, pageInfo.ConvertInfo(pageNo, 1));
        }
    }
}
