/*
 * Writes a one-signature layout JDF to a temporary file, loads it through PrePSJDFTranslate and
 * runs the translation. It then checks the structures the translation returns: the surfaces'
 * content and mark objects with their CTMs and clip boxes, the total page count and the mark page
 * list. The file exists only for the test, because Load takes a path.
 */
using System.IO;
using System.Linq;
using Beldevo.Brabetra.Process.Impo;
using Xunit;

namespace Brabetra.Tests.Layout
{
    /// <summary>
    /// A pre-press layout JDF becomes the layout of the surfaces and the list of mark pages.
    /// </summary>
    public class PrePSJDFTranslateTests
    {
        /// <summary>
        /// The front holds content ordinals 0 and 3, the second turned 180 degrees by its CTM, and
        /// mark ordinal 1; the back holds content ordinal 1. The Marks run list has a range 0~1 and
        /// a single page 4.
        /// </summary>
        const string Jdf =
            "<JDF xmlns='http://www.CIP4.org/JDFSchema_1_1' xmlns:SSi='http://www.creo.com/SSI/JDFExtensions.xsd' Version='1.2'>"
            + "<ResourcePool><Layout><Signature>"
            + "<ExternalImpositionTemplate><SSi:ExternalImpositionTemplateDelivery SSi:StartPage='2'/></ExternalImpositionTemplate>"
            + "<Sheet><Surface Side='Front' SurfaceContentsBox='0 0 600 400'>"
            + "<ContentObject Ord='0' CTM='1 0 0 1 100 50' ClipBox='100 50 300 350'/>"
            + "<ContentObject Ord='3' CTM='-1 0 0 -1 500 350' ClipBox='300 50 500 350'/>"
            + "<MarkObject Ord='1' CTM='1 0 0 1 0 0' ClipBox='0 0 600 400'/></Surface>"
            + "<Surface Side='Back' SurfaceContentsBox='0 0 600 400'>"
            + "<ContentObject Ord='1' CTM='1 0 0 1 100 50' ClipBox='100 50 300 350'/></Surface>"
            + "</Sheet></Signature></Layout>"
            + "<RunList ID='Pages'/>"
            + "<RunList ID='Marks'><RunList Pages='0~1'><LayoutElement><FileSpec URL='marks.pdf'/></LayoutElement></RunList>"
            + "<RunList Pages='4'><LayoutElement><FileSpec URL='marks.pdf'/></LayoutElement></RunList></RunList>"
            + "</ResourcePool></JDF>";

        [Fact]
        public void TranslatesSurfacesAndMarkPages()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".jdf");
            File.WriteAllText(path, Jdf);
            try
            {
                var t = new PrePSJDFTranslate();
                Assert.True(t.Load(path));
                Assert.Equal(0, t.TranslateJDF());

                LAYOUT layout = t.GetLayout();
                Assert.Equal(1, layout.lSignatureNum);
                SHEET sheet = layout.pSignatureArray[0].pSheetArray.Single();
                PLACED_OBJECT[] front = sheet.pFrontSurface.pContentObjArray;
                // Content objects keep the document's order, 0 then 3, and are not sorted by
                // ordinal.
                Assert.Equal(new long[] { 0, 3 }, front.Select(o => o.lOrd));
                Assert.Equal(new float[] { -1, 0, 0, -1, 500, 350 }, new[] { front[1].CTM.fA, front[1].CTM.fB, front[1].CTM.fC, front[1].CTM.fD, front[1].CTM.fTX, front[1].CTM.fTY });
                Assert.Equal(new float[] { 300, 50, 500, 350 }, new[] { front[1].ClipBox.fX1, front[1].ClipBox.fY1, front[1].ClipBox.fX2, front[1].ClipBox.fY2 });
                Assert.Equal(1, sheet.pFrontSurface.pMarkObjArray.Single().lOrd);
                Assert.Equal(600, sheet.pBackSurface.SurfaceContentsBox.fX2);
                // Three is the count of content objects across both surfaces; the highest ordinal
                // plus one would be 4.
                Assert.Equal(3, t.LayoutGetTotalPage());

                // The mark pages are those of the ranges (a single page is one), moved by the
                // template's start page, in the file its FileSpec names.
                PAGE_RANGE[] marks = t.GetMarkList();
                // Worked: range 0~1 gives pages 0 and 1, and page 4 gives 4; adding the start page
                // 2 gives 2, 3 and 6.
                Assert.Equal(new long[] { 2, 3, 6 }, marks.Select(m => m.PageNo));
                Assert.All(marks, m => Assert.Equal("marks.pdf", m.bstrFileName));
            }
            finally
            {
                // Runs even when an assertion throws, so no temporary file is left behind.
                File.Delete(path);
            }
        }
    }
}
