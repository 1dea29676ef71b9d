/*
 * Runs RenderEngine on the fixture template with a sink that logs each layout callback, then
 * checks the whole sequence for one run. That sequence covers faces, prepared pages, page clip
 * boxes and CTMs, mark positions and comment text. A second run on the same engine checks that the
 * saddle-stitch feeder moves on to the next pages and that the comment counts the signature. The
 * sink is both the layout and the contents source; it reports every page as 200 x 300 and subject
 * to creep.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Render;
using Xunit;
using static Brabetra.Tests.Impo.ImpoFixture;

namespace Brabetra.Tests.Impo
{
    /// <summary>
    /// RenderEngine.Run drives a layout sink through the template's sheet, both faces, pages and
    /// marks, with the saddle feeder, the page adjustment, bleed and creep.
    /// </summary>
    public class RenderEngineTests
    {
        /// <summary>
        /// Logs one line per callback. LayMark draws only Comment marks into its agent and keeps
        /// their text calls, so other marks log just their type and clip box.
        /// </summary>
        class Sink : ILayoutSink, ILayoutContents
        {
            public readonly List<string> Log = new List<string>();
            readonly RecordingAgent agent = new RecordingAgent();
            public void BeginTemplate(ITemplate tpl) { Log.Add("BeginTemplate"); }
            public void BeginSheet(ISheet sheet) { Log.Add("BeginSheet " + sheet.SheetName); }
            public void BeginFace(bool isBack) { Log.Add(isBack ? "Back" : "Front"); }
            /// <summary>
            /// Page objects passed here are cast to IPage to log the page number being prepared.
            /// </summary>
            public void PreparePage(IPlaceObj page) { Log.Add("Prepare " + ((IPage)page).PageNo()); }
            public void PrepareCustomMark(IPlaceObj mark) { }
            public void LayPage(IPage page, RectangleF clipBox)
            {
                // Logs the page number, its clip box and its CTM, e.g. "Page 0 98,47,204,305
                // 1,0,0,1,104,55".
                Log.Add("Page " + page.PageNo() + " " + F(clipBox) + " " + F(((IPlaceObj)page).GetCTM()));
            }
            public void LayCustomMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox) { }
            public void LayMark(IPlaceObj mark, Matrix ctm, RectangleF clipBox)
            {
                // Cleared first so the log line holds only this mark's text.
                agent.Calls.Clear();
                if (mark.TypeID == PlaceObjType.Comment)
                    mark.Draw(agent);
                Log.Add(string.Join(" ", new[] { "Mark", mark.TypeID.ToString(), F(clipBox) }.Concat(agent.Calls.Where(c => c.StartsWith("Txt")))));
            }
            public void LayGutter(IGutter gutter, Matrix ctm, RectangleF clipBox) { Log.Add("Gutter"); }
            public void EndFace() { Log.Add("EndFace"); }
            public void EndSheet() { Log.Add("EndSheet"); }
            public void EndTemplate() { Log.Add("EndTemplate"); }
            [Obsolete] public void BeginClip(int ClipNo, float[] BBox) { }
            [Obsolete] public void EndClip() { }
            [Obsolete] public void BeginClip(float[] ClipBox) { }
            /// <summary>
            /// Every part and page has the same 200 x 300 box, so differences between pages come
            /// only from the adjuster, the bleed and the creep.
            /// </summary>
            public RectangleF PageBBox(string partName, int pageNo) { return new RectangleF(0, 0, 200, 300); }
            public bool IsCreep(string partName, int pageNo) { return true; }
        }

        [Fact]
        public void RunLaysTheSheetFacesPagesAndMarks()
        {
            bool loaded;
            ITemplate tpl = Load(Xml, out loaded);
            var sink = new Sink();
            // Page 0's translation 104,55 traces from its cell at 100,50: creep adds 4 to x and
            // OddAdj adds 5 to y. Page 1's translation 306,50 is its cell at 310 less 4 of creep.
            var adj = new TPageAdj { OddAdj = new PointF(0, 5) };
            // Page 0's clip 98,47,204,305 is the cell at 100,50 grown by 2 on the left and right
            // and by 3 below (5 capped) and 2 above, giving 204 x 305. The clip follows the cell,
            // not the creep or the adjustment.
            adj.SetBleed(new RectangleF(2, 5, 2, 2), EdgeOption.BleedNone);
            var creep = new CreepSaddle { cx = 1, csx = 4 };
            creep.Init(0, 8);
            // On the back, marks and clips are mirrored across the 600-wide sheet as 600 - x -
            // width. For example, the comment's 600-110-100 = 390 and the register mark's
            // 600-295-20 = 285.
            var engine = new RenderEngine
            {
                Layout = sink, Contents = sink, Adjuster = adj, Creeper = creep, NoPartName = true,
                Feeder = new FeederSaddleStitch { TotalPages = 8 },
            };
            // The first run takes the outer sheet of the 8-page saddle stitch. The back lays page
            // 7 in the mirror of page 0's clip (600-98-204 = 298) and page 6 in the mirror of page
            // 1's clip (88).
            engine.Run(tpl);

            // Slots 0..3 take pages 0 1 6 7; even pages move by OddAdj; creep moves pages 0 and 6
            // out by 4 and 1 and 7 in by 4; the bleed is capped by the page's own bleed of 3.
            Assert.Equal(new[] {
                "BeginTemplate", "BeginSheet S1", "Front", "Prepare 0", "Prepare 1",
                "Page 0 98,47,204,305 1,0,0,1,104,55", "Mark CropMark 80,30,10,10",
                "Page 1 308,47,204,305 1,0,0,1,306,50", "Mark Comment 110,42,100,6 Txt S1-正面-1-1",
                "Mark RegMark 295,10,20,6", "Mark BarCodeMark 390,10,72,18", "EndFace",
                "Back", "Prepare 7", "Prepare 6",
                "Page 7 298,47,204,305 1,0,0,1,296,50", "Mark CropMark 510,30,10,10",
                "Page 6 88,47,204,305 1,0,0,1,94,55", "Mark Comment 390,42,100,6 Txt S1-背面-1-1",
                "Mark RegMark 285,10,20,6", "Mark BarCodeMark 138,10,72,18", "EndFace",
                "EndSheet", "EndTemplate" }, sink.Log);

            // The next signature takes the next pages, and its marks count it.
            sink.Log.Clear();
            // Same engine, so the feeder continues from where the first run stopped instead of
            // starting again at page 0.
            engine.Run(tpl);
            // Only "Page n" is compared. The back again lays the higher page first, 5 then 4, like
            // 7 then 6.
            Assert.Equal(new[] { "Page 2", "Page 3", "Page 5", "Page 4" },
                sink.Log.Where(l => l.StartsWith("Page ")).Select(l => string.Join(" ", l.Split(' ').Take(2))));
            // The comment rule's signature and sheet fields now read 2 instead of 1.
            Assert.Contains("Mark Comment 110,42,100,6 Txt S1-正面-2-2", sink.Log);
        }
    }
}
