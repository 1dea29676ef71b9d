/*
 * Loads the fixture template directly, without the render engine, and checks that it has a back
 * and what MaxPageNo reports. It collects its marks with a visitor and draws the register and
 * barcode marks into a RecordingAgent. The barcode test reads the bitmap it draws while it exists
 * and checks it is gone afterwards. A template whose Sheet is not inside Sheets must fail to load.
 * The class shares the "registry" collection and takes jobPath from JobPathFixture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Beldevo.Brabetra.Impo;
using Microsoft.Win32;
using Xunit;
using static Brabetra.Tests.Impo.ImpoFixture;

namespace Brabetra.Tests.Impo
{
    /// <summary>
    /// The template model without the render engine: a template loads through TImpoLib, and what
    /// the render engine's test does not show: its back and page count, its register and barcode
    /// marks drawn.
    /// </summary>
    [Collection("registry")]
    public class TemplateTests : JobPathFixture
    {
        public TemplateTests()
            : base("impo-")
        {
        }

        /// <summary>
        /// Descends from each sheet into its impose and keeps only marks; pages and gutters are
        /// skipped.
        /// </summary>
        class Collect : IVisitTpl
        {
            public readonly List<IPlaceObj> Marks = new List<IPlaceObj>();
            public void VisitSheet(ISheet sheet) { sheet.VisitChild(this); }
            public void VisitImpose(IImpose impose) { impose.Visit(this); }
            public void VisitPage(IPlaceObj page) { }
            public void VisitMark(IPlaceObj mark) { Marks.Add(mark); }
            public void VisitGutterH(IGutter g) { }
            public void VisitGutterV(IGutter g) { }
            [Obsolete] public void VisitCutLine(ICutLine cutLine) { }
        }

        /// <summary>
        /// Returns a copy, so a later draw into the same agent does not change a list already
        /// returned.
        /// </summary>
        static List<string> Draw(IPlaceObj mark, RecordingAgent agent)
        {
            agent.Calls.Clear();
            mark.Draw(agent);
            return agent.Calls.ToList();
        }

        [Fact]
        public void LoadedTemplateKnowsItsBackAndPagesAndDrawsItsRegisterAndBarcodeMarks()
        {
            bool loaded;
            var tpl = (TTemplate)Load(Xml, out loaded);
            Assert.True(loaded);
            Assert.True(tpl.IsContainBack());
            Assert.Equal(3, tpl.MaxPageNo()["A1"]);
            var c = new Collect();
            tpl.Visit(c);
            var agent = new RecordingAgent();
            // The mark is translated to its absolute place 295,10 (90+205, 40-30) and then fills
            // its 20 x 6 rectangle at the local origin.
            Assert.Equal(new[] { "Transform 1,0,0,1,295,10", "FillRc 0,0 20x6" }, Draw(c.Marks.Single(m => m.TypeID == PlaceObjType.RegMark), agent));

            // The barcode's bitmap is written under JobPath, drawn, then deleted.
            string bmp = Path.Combine(jobPath, "000120.bmp");
            // The file is read inside DrawImage, while it still exists. A BMP's width and height
            // are little-endian Int32 at header offsets 18 and 22. 360 x 90 is five times the
            // mark's 72 x 18.
            agent.OnImage = path =>
            {
                byte[] head = File.ReadAllBytes(path).Take(26).ToArray();
                return path + " " + BitConverter.ToInt32(head, 18) + "x" + BitConverter.ToInt32(head, 22);
            };
            Assert.Contains("Image " + bmp + " 360x90", Draw(c.Marks.Single(m => m.TypeID == PlaceObjType.BarCodeMark), agent));
            // The bitmap is deleted once the mark has drawn it.
            Assert.False(File.Exists(bmp));
        }

        [Fact]
        public void TemplateWithoutSheetsDoesNotLoad()
        {
            bool loaded;
            // Sheet sits directly under Template instead of inside Sheets, so no sheet is found
            // and the load fails with SheetCount 0.
            ITemplate tpl = Load("<Template Name=\"T\"><Sheet/></Template>", out loaded);
            Assert.False(loaded);
            Assert.Equal(0, tpl.SheetCount);
        }
    }
}
