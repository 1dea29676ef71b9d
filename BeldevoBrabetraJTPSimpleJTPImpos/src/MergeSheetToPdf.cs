/*
 * Turns imposed surfaces into merge descriptions and runs the PDF merger on them. MergeSheet first
 * checks whether any object on any surface carries a separation. If one does, every surface
 * becomes a face of one AllFace merge. Otherwise the surfaces are grouped by signature and merged
 * with the Sig type. Both paths convert each object's whitespace-separated clip box, CTM and
 * bounding-box strings into float arrays in the same way. Both then read the output file names
 * back from the merge source after Process returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.Stock;
using Beldevo.Brabetra.JTP.SimpleJTP.MergePDF;
using Beldevo.Brabetra.JTP.SimpleJTP.JDF;
using System.Globalization;
using Beldevo.Brabetra.JTP.JDF;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    public class MergeSheetToPdf
    {
        #region 判断整个拼大版中 大版是否有分色页
        /// <summary>
        /// Stops at the first surface that has an object with a non-empty Separation string. An
        /// empty list returns false. CopyInfo is called once per surface visited.
        /// </summary>
        public static bool IsSepPdf(List<Surface> imposeSurface)
        {
            foreach (var face in imposeSurface)
            {
                if (face.CopyInfo().Objs.Any(o => o.Separation.Length > 0))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 拼大版
        /// <summary>
        /// Convenience overload that drops the list of produced file names.
        /// </summary>
        public static int MergeSheet(List<Surface> imposeSurface, string surfacePdfName, out bool isSep)
        {
            List<string> resultSurfacePDFNameList = null;
            return MergeSheet(imposeSurface, surfacePdfName, out isSep, out resultSurfacePDFNameList);
        }
        public static int MergeSheet(List<Surface> imposeSurface, string surfacePdfName, out bool isSep, out List<string> resultSurfacePDFNameList)
        {
            // The separation check picks the path: with separations, all faces go into one AllFace
            // merge; without them, faces are grouped per signature.
            isSep = IsSepPdf(imposeSurface);
            if (isSep)
            {
                return MergeSheetToSinglePDF(imposeSurface, surfacePdfName,out resultSurfacePDFNameList);
            }
            return  MergeSheetToMultiPDF(imposeSurface, surfacePdfName, out resultSurfacePDFNameList);
        }

        public static int MergeSheetToSinglePDF(List<Surface> imposeSurface, string surfacePdfName)
        {
            List<string> resultSurfacePDFNameList = null;
            return MergeSheetToSinglePDF(imposeSurface, surfacePdfName, out resultSurfacePDFNameList); 
        }
        public static int MergeSheetToSinglePDF(List<Surface> imposeSurface, string surfacePdfName,out List<string> resultSurfacePdfNameList)
        {
            List<MergeFace> faces = new List<MergeFace>();

            foreach (var face in imposeSurface)
            {
                SurfaceInfo surface = face.CopyInfo();
                MergePage[] pages = surface.Objs.Select(obj =>
                {
                    // Objects that are not marks count as document pages.
                    bool isDoc = !obj.isMark;
                    // Marks stay locked (1) unless IsImpCustomMark recognises their path. Document
                    // pages and recognised custom marks get 0.
                    int bLockOrg = 1;
                    if (isDoc || MergedDataParser.IsImpCustomMark(obj.PathName))
                    {
                        bLockOrg = 0;
                    }

                    MergePage merge = new MergePage()
                    {
                        IsDoc = isDoc,
                        ClipBox = obj.ClipBox.Split(new char[0]).Select(c =>
                        {
                            // Split with an empty separator array splits on white space. TryParse
                            // with the invariant culture reads "595.28" the same in any locale. An
                            // unparseable token, including the empty token left by two adjacent
                            // spaces, becomes 0. For example, "0 0 595.28 841.89" gives [0, 0,
                            // 595.28, 841.89], and "0  1" gives [0, 0, 1].
                            float v = 0;
                            float.TryParse(c, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
                            return v;
                        }).ToArray(),
                        CTM = obj.CTM.Split(new char[0]).Select(c =>
                        {
                            float v = 0;
                            float.TryParse(c, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
                            return v;
                        }).ToArray(),
                        BBox = obj.BBoxString().Split(new char[0]).Select(bs =>
                        {
                            float v = 0;
                            float.TryParse(bs, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
                            return v;
                        }).ToArray(),
                        PageNumber = obj.PageNo,
                        PathName = obj.PathName,
                        bLockOrg = bLockOrg
                    };
                    return merge;
                }).ToArray();
                // In this path the face is named after the surface's DisplayName. The signature
                // path uses SheetNo instead.
                faces.Add(new MergeFace()
                {
                    FaceName = surface.DisplayName.ToString(),
                    SideName = surface.Side.ToString(),
                    ResID = face.ID,
                    BBox = surface.BBox.Split(new char[0]).Select(b =>
                    {
                        float v = 0;
                        float.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
                        return v;
                    }).ToArray(),
                    Pages = pages
                });
            }
            // Starts from a single destination document. The name list below is sized from
            // whatever count the source holds after processing.
            MergedData data = new MergedData()
            {
                Faces = faces.ToArray(),
                DestPathName = surfacePdfName,
                DestPDFDocNumber = 1
            };
            PDFParam param = new PDFParam() { Source = data };
            // AllFace merges the faces collected above without any signature grouping.
            param.SetParamNoJdf(MergeType.AllFace, surfacePdfName);
            MergePdf mergepdf = new MergePdf(param);
            int result = mergepdf.Process();
            // One name is returned per destination document, taken from GetChildDestPathName(i)
            // for i from 0 up to DestPDFDocNumber - 1. The return value is whatever code
            // mergepdf.Process returned.
            resultSurfacePdfNameList = new List<string>(param.Source.DestPDFDocNumber);
            for (int i = 0; i < param.Source.DestPDFDocNumber; i++)
            {
                resultSurfacePdfNameList.Add(param.Source.GetChildDestPathName(i));
            }
            return result;
        }

        /// <summary>
        /// Used only when no separations were found. Each signature group becomes one MergeSig
        /// holding its own faces.
        /// </summary>
        private static int MergeSheetToMultiPDF(List<Surface> imposeSurface, string surfacePdfName, out List<string> resultSurfacePdfNameList)
        {
            // Pairs each surface with its parsed SurfaceID, then groups the pairs by Name using
            // the SurfaceGroupBySig.Value comparer. Each resulting group key supplies the SigNo
            // used as the signature name.
            var sigGroup =  ((from o in imposeSurface select new f<Surface,SurfaceID>(o, o.ParseName()))).GroupBy(o=>o.Name,SurfaceGroupBySig.Value);
            List<MergeSig> sigs = new List<MergeSig>();
            foreach (var sig in sigGroup)
            {
                MergeSig mergeSig = new MergeSig();
                mergeSig.SigName = sig.Key.SigNo.ToString();
                mergeSig.Faces = (from o in sig
                                 select o).Select(o =>
                                 {
                                     SurfaceInfo surface = o.Face.CopyInfo();
                                     MergePage[] pages = surface.Objs.Select(obj =>
                                     {
                                         bool isDoc = !obj.isMark;
                                         int bLockOrg = 1;
                                         // Here an exception from IsImpCustomMark is caught and
                                         // ignored, so the object keeps bLockOrg 1. In the
                                         // single-PDF path the same exception would propagate to
                                         // the caller.
                                         try
                                         {
                                             if (isDoc || MergedDataParser.IsImpCustomMark(obj.PathName))
                                             {
                                                 bLockOrg = 0;
                                             }
                                         }
                                         catch (Exception) { }

                                         MergePage merge = new MergePage()
                                         {
                                             IsDoc = isDoc,
                                             ClipBox = obj.ClipBox.Split(new char[0]).Select(c =>
                                             {
                                                 float v = 0;
                                                 float.TryParse(c, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
                                                 return v;
                                             }).ToArray(),
                                             CTM = obj.CTM.Split(new char[0]).Select(c =>
                                             {
                                                 float v = 0;
                                                 float.TryParse(c, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
                                                 return v;
                                             }).ToArray(),
                                             BBox = obj.BBoxString().Split(new char[0]).Select(bs =>
                                             {
                                                 float v = 0;
                                                 float.TryParse(bs, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
                                                 return v;
                                             }).ToArray(),
                                             PageNumber = obj.PageNo,
                                             PathName = obj.PathName,
                                             bLockOrg = bLockOrg
                                         };
                                         return merge;
                                     }).ToArray();
                                     return new MergeFace()
                                     {
                                         FaceName = surface.SheetNo.ToString(),
                                         SideName = surface.Side.ToString(),
                                         ResID = o.Face.ID,
                                         BBox = surface.BBox.Split(new char[0]).Select(b =>
                                         {
                                             float v = 0;
                                             float.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
                                             return v;
                                         }).ToArray(),
                                         Pages = pages
                                     };
                                 }).ToArray();
                sigs.Add(mergeSig);
            }
            MergedData data = new MergedData()
            {
                Sigs = sigs.ToArray(),
                DestPathName = surfacePdfName,
                DestPDFDocNumber=1
            };
            PDFParam param = new PDFParam() { Source = data };
            // The Sig merge type consumes Sigs rather than Faces.
            param.SetParamNoJdf(MergeType.Sig, surfacePdfName);
            MergePdf mergepdf = new MergePdf(param);
            int result= mergepdf.Process();
            // The output names are collected the same way as in the AllFace path.
            resultSurfacePdfNameList = new List<string>(param.Source.DestPDFDocNumber);
            for (int i = 0; i < param.Source.DestPDFDocNumber; i++)
            {
                resultSurfacePdfNameList.Add(param.Source.GetChildDestPathName(i));
            }
            return result;
        }
        #endregion
    }
}
