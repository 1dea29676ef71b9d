/*
 * Geometry and color helpers for placing PDF pages on a surface. GetSurfaceColorInfo gathers the
 * colors of the placed content pages. CalPageTransform combines a page's own transform and scale
 * with its element's transform into one CTM string. CalPageClipBox maps the page clip box through
 * that CTM with TransferClipBox and intersects it with the clip box. Matrices use System.Drawing
 * Matrix, and numbers are written with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Beldevo.Brabetra.Stock;
using System.Xml;
using Beldevo.Brabetra.JTP;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Beldevo.Brabetra.Process.Compose.Contract;
using System.Diagnostics;

namespace Beldevo.Brabetra.Process
{
    public class ComposeSurfaceHelper
    {
        /// <summary>
        /// Loads each page listed by GetPageIDList in its own context. Pre-separated mode collects
        /// distinct separation names in first-seen order; otherwise spot colors are keyed by name,
        /// and the first page to list a name keeps its values.
        /// </summary>
        public static void GetSurfaceColorInfo(ParseSurfaceXml parseXml, bool bPreSep, out List<string> sepColors, out Dictionary<string, float[]> spotsDict)
        {
            sepColors = new List<string>();
            spotsDict = new Dictionary<string, float[]>();
            List<int> pageIdList = parseXml.GetPageIDList();
            foreach (int nPageId in pageIdList)
            {
                PagePDFInfo info;
                using (DBContext ctx = DBContext.Default())
                {
                    info = ((PageFile)(ResourceExtension.Load(ctx, nPageId))).CopyInfo();
                }
                if (bPreSep)
                {
                    foreach (string strColor in info.SepColor)
                    {
                        if (!sepColors.Contains(strColor))
                        {
                            sepColors.Add(strColor);
                        }
                    }
                }
                else
                {
                    foreach (string strKey in info.Spots.Keys.ToList())
                    {
                        if (!spotsDict.ContainsKey(strKey))
                        {
                            spotsDict.Add(strKey, info.Spots[strKey]);
                        }
                    }
                }
            }
        }

        public static string CalPageTransform(XmlElement obj, XmlElement node)       // 计算面上PageContent的Transform
        {
            char[] charSplit = new char[] { ' ' };  // 数组分隔符

            float fHorScale = node.JDFFloat("HorScale");
            float fVerScale = node.JDFFloat("VerScale");

            // Transform needs at least six numbers and PageClipBox at least two, or the indexing
            // below throws.
            float[] Pagetransform = node.JDFFloatArray("Transform", charSplit);
            float[] PageClipBox = node.JDFFloatArray("PageClipBox", charSplit);
            // Shifting the translation by the scaled clip-box origin puts the clip box's
            // lower-left corner, after scaling, at the page Transform's own offset. For example,
            // offset (10, 20), clip origin (5, 5) and scale 2 give offset (0, 10).
            Pagetransform[4] -= PageClipBox[0] * fHorScale;
            Pagetransform[5] -= PageClipBox[1] * fVerScale;
            Matrix matPage = new Matrix(Pagetransform[0],
                                            Pagetransform[1],
                                            Pagetransform[2],
                                            Pagetransform[3],
                                            Pagetransform[4],
                                            Pagetransform[5]);

            float[] fTransform = obj.JDFFloatArray("Transform", charSplit);
            Matrix matAll = new Matrix(fTransform[0],
                                       fTransform[1],
                                       fTransform[2],
                                       fTransform[3],
                                       fTransform[4],
                                       fTransform[5]);
            // Multiply and Scale prepend by default, so a point is scaled first, then mapped by
            // the page matrix, then by the element matrix. Continuing the example with element
            // offset (100, 50), the result is "2 0 0 2 100 60".
            matAll.Multiply(matPage);
            matAll.Scale(fHorScale, fVerScale);
            return
                string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5}", matAll.Elements[0], matAll.Elements[1],
                matAll.Elements[2], matAll.Elements[3], matAll.Elements[4], matAll.Elements[5]);
        }

        /// <summary>
        /// Here obj is the PDFPage element. The result is the overlap of its ClipBox with its
        /// PageClipBox mapped through the CTM, written as x1 y1 x2 y2; with no overlap,
        /// RectangleF.Intersect leaves an empty rectangle and the result is "0 0 0 0". Example: CTM
        /// "2 0 0 2 100 60" maps PageClipBox "5 5 55 105" to 110 70 210 270, and ClipBox "0 0 200
        /// 300" yields "110 70 200 270".
        /// </summary>
        public static string CalPageClipBox(XmlElement obj, string strCTM)
        {
            char[] charSplit = new char[] { ' ' };
            float[] fPageContentClipBox = obj.JDFFloatArray("ClipBox", charSplit);
            // ClipBox is read as two corners, so width and height are differences of corner
            // coordinates.
            RectangleF srcRect1 = new RectangleF(fPageContentClipBox[0], fPageContentClipBox[1], fPageContentClipBox[2] - fPageContentClipBox[0], fPageContentClipBox[3] - fPageContentClipBox[1]);
            string strPagePageClipBox = obj.GetAttribute("PageClipBox");
            string strNewClipbox = TransferClipBox(strCTM, strPagePageClipBox);
            float[] fPageClipBox = strNewClipbox.Split(' ').Select(o =>
            {
                float val;
                float.TryParse(o, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
                return val;
            }).ToArray();
            RectangleF srcRect2 = new RectangleF(fPageClipBox[0], fPageClipBox[1], fPageClipBox[2] - fPageClipBox[0], fPageClipBox[3] - fPageClipBox[1]);
            srcRect1.Intersect(srcRect2);
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", srcRect1.X, srcRect1.Y, srcRect1.X + srcRect1.Width, srcRect1.Y + srcRect1.Height);
        }

        public static string TransferClipBox(string strCTM, string strClipBox) // 用CTM转换clipbox
        {
            // Tokens that fail to parse become 0; fewer than six CTM numbers or four box numbers
            // make the indexing throw.
            float[] tfm = strCTM.Split(' ').Select(o =>
            {
                float val;
                float.TryParse(o, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
                return val;
            }).ToArray();
            Matrix matAll = new Matrix(tfm[0], tfm[1], tfm[2], tfm[3], tfm[4], tfm[5]);
            string[] strPts = strClipBox.Split(' ');
            float x1;
            float.TryParse(strPts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out x1);
            float y1;
            float.TryParse(strPts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out y1);
            float x2;
            float.TryParse(strPts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out x2);
            float y2;
            float.TryParse(strPts[3], NumberStyles.Any, CultureInfo.InvariantCulture, out y2);
            PointF[] pfPoints = { new PointF(x1, y1), new PointF(x2, y2) };
            // Only the two given corners are mapped; min/max reorders them so a mirroring CTM
            // still yields x1 <= x2 and y1 <= y2.
            matAll.TransformPoints(pfPoints);
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", Math.Min(pfPoints[0].X, pfPoints[1].X),
                Math.Min(pfPoints[0].Y, pfPoints[1].Y), Math.Max(pfPoints[0].X, pfPoints[1].X), Math.Max(pfPoints[0].Y, pfPoints[1].Y));
        }
    }
}
