/*
 * Extension methods that fill per-page PDF data on sheet pages: spot colours and a transparency
 * flag. Each opens the page's PDF through the IPDFOpen service, reads the page info and stores the
 * result on the page. Separation pages are skipped. The face-level overloads walk the face's
 * pages, and pages that use the same file share one transparency result.
 */
using Beldevo.PDF;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra;
using Beldevo.Collections;

namespace Beldevo.Brabetra.JTP.Screen
{
   static  class PDFInfo
    {
       /// <summary>
       /// Lazily yields one SpotItem per spot entry. It reads the count first, then each entry's
       /// name and four CMYK bytes by index. Bytes scale to 0..1, so 255 becomes 1.0 and 51 becomes
       /// 0.2.
       /// </summary>
       static IEnumerable<SpotItem> GetSpots(IPageInfoObj infobj)
       {
           int nSpotCount = 0;
           string strSpotName = null;
           byte[] btCMKYValue = null;
           infobj.GetSpotsCount(ref nSpotCount);
           for (int i = 0; i < nSpotCount; i++)
           {
               infobj.GetSpotNameTable(i, ref strSpotName);
               // Entries named all, in any letter case, are left out.
               if (string.Compare(strSpotName, "all", true) == 0)
                   continue;
               btCMKYValue = new byte[4];
               infobj.GetSpotValue(i, btCMKYValue);

               yield return new SpotItem
               {
                   SpotName = strSpotName,
                   C = btCMKYValue[0] / 255f,
                   M = btCMKYValue[1] / 255f,
                   Y = btCMKYValue[2] / 255f,
                   K = btCMKYValue[3] / 255f,
               };
           }
       }

       public static void FillSpots(this SheetPage page)
       {
           // Separation pages get an empty spot list without opening the PDF.
           if (page.IsSep)
           {
               page.Spots = new SpotItem[0];
               return;
           }
           // Locking the page and returning when spots already exist means concurrent callers read
           // the PDF at most once per page.
           lock (page)
           {
               if (page.Spots != null)
                   return;
               var pdfopen = ExtPoint.Services.Find<IPDFOpen>();
               using (var hosted = pdfopen.Open(page.PathName))
               {
                   // GetPageInfo receives PageNo + 1, so page 0 asks for page 1, while
                   // IsTransparencyEx below gets PageNo unchanged.
                   var infobj = hosted.Instance.GetPageInfo(page.PageNo + 1);
                   page.Spots = GetSpots(infobj).ToArray();
               }
           }
       }

       public static void FillTransparency(this SheetPage page, IPDFOpen open)
       {
           if (page.IsSep)
               return;
           using (var hosted = open.Open(page.PathName))
           {
               int transpcount;
               int wisetranstype;
               hosted.Instance.IsTransparencyEx(out transpcount, out wisetranstype, page.PageNo);
               // Any non-zero count of transparent objects marks the page as transparent.
               page.IsTransparency = transpcount != 0;
           }
       }

       public static void FillTransparency(this ISheetFace face)
       {
           var open = ExtPoint.Services.Find<IPDFOpen>();
           var pages = face.Pages.Where(o => !o.IsSep);
           // hard coding: 区分是否共用了低档案
           Dictionary<string, bool> dict = new Dictionary<string, bool>();
           foreach (var page in pages)
           {
               var path = page.PathName;
               // Pages that share a file reuse the result of the first page seen with that path,
               // so each file is opened once per face.
               if (dict.ContainsKey(path))
               {
                   page.IsTransparency = dict[path];
               }
               else
               {
                   page.FillTransparency(open);
                   dict.Add(path, page.IsTransparency);
               }
           }//foreach+If
       }

       public static void FillSpots(this ISheetFace face)
       {
           // Every page is visited here, including separation pages, which just receive an empty
           // spot list.
           foreach (var page in face.Pages)
           {
               page.FillSpots();
           }
       }
    }
}
