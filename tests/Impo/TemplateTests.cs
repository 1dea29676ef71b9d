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
    /// The template model without the render engine: a template loads through TImpoLib, its pages
    /// and marks are placed on the sheet and drawn, on the front and on the back face.
    /// </summary>
    [Collection("registry")]
    public class TemplateTests : JobPathFixture
    {
        public TemplateTests()
            : base("impo-")
        {
        }

        class Collect : IVisitTpl
        {
            public readonly List<IPlaceObj> Pages = new List<IPlaceObj>(), Marks = new List<IPlaceObj>();
            public void VisitSheet(ISheet sheet) { sheet.VisitChild(this); }
            public void VisitImpose(IImpose impose) { impose.Visit(this); }
            public void VisitPage(IPlaceObj page) { Pages.Add(page); ((IPage)page).VisitCrop(this); }
            public void VisitMark(IPlaceObj mark) { Marks.Add(mark); }
            public void VisitGutterH(IGutter g) { }
            public void VisitGutterV(IGutter g) { }
            [Obsolete] public void VisitCutLine(ICutLine cutLine) { }
        }

        static List<string> Draw(IPlaceObj mark, RecordingAgent agent)
        {
            agent.Calls.Clear();
            mark.Draw(agent);
            return agent.Calls.ToList();
        }

        [Fact]
        public void LoadedTemplatePlacesAndDrawsItsPagesAndMarksOnBothFaces()
        {
            bool loaded;
            var tpl = (TTemplate)Load(Xml, out loaded);
            Assert.True(loaded);
            Assert.Equal(1, tpl.SheetCount);
            Assert.Equal("S1", tpl.GetSheetName());
            Assert.True(tpl.IsContainBack());
            Assert.Equal(3, tpl.MaxPageNo()["A1"]);
            var c = new Collect();
            tpl.Visit(c);
            Assert.Equal(2, c.Pages.Count);
            var types = c.Marks.Select(m => m.TypeID).ToArray();
            Assert.Equal(new[] { PlaceObjType.CropMark, PlaceObjType.Comment, PlaceObjType.RegMark, PlaceObjType.BarCodeMark }, types);

            // Front: page cells at their offsets in the imposition, content at the cell's corner;
            // the default run state flags the left bleed only.
            var agent = new RecordingAgent();
            Assert.Equal("97,50,203,300", F(c.Pages[0].Rect()));
            Assert.Equal("1,0,0,1,100,50", F(c.Pages[0].GetCTM()));
            Assert.Equal("1,0,0,1,310,50", F(c.Pages[1].GetCTM()));
            Assert.Equal(new[] { 0, 1 }, c.Pages.Select(p => ((IPage)p).PageNo()));
            Assert.Equal("80,30,10,10", F(c.Marks[0].Rect()));
            Assert.Equal(4, Draw(c.Marks[0], agent).Count(s => s.StartsWith("Line ")));
            Assert.Equal(new[] { "Transform 1,0,0,1,110,42", "Txt S1-正面-1-1" }, Draw(c.Marks[1], agent));
            Assert.Equal(new[] { "Transform 1,0,0,1,295,10", "FillRc 0,0 20x6" }, Draw(c.Marks[2], agent));

            // The barcode's bitmap is written under JobPath, drawn, then deleted.
            string bmp = Path.Combine(jobPath, "000120.bmp");
            agent.OnImage = path =>
            {
                byte[] head = File.ReadAllBytes(path).Take(26).ToArray();
                return path + " " + BitConverter.ToInt32(head, 18) + "x" + BitConverter.ToInt32(head, 22);
            };
            Assert.Contains("Image " + bmp + " 360x90", Draw(c.Marks[3], agent));
            Assert.False(File.Exists(bmp));

            // Back: the back slots, the cells mirrored on the sheet with their content readable.
            tpl.DefState.isBack = true;
            Assert.Equal(new[] { 3, 2 }, c.Pages.Select(p => ((IPage)p).PageNo()));
            Assert.Equal("1,0,0,1,300,50", F(c.Pages[0].GetCTM()));
            Assert.Equal("300,50,203,300", F(c.Pages[0].Rect()));
            Assert.Equal("510,30,10,10", F(c.Marks[0].Rect()));
            Assert.Equal(new[] { "Transform 1,0,0,1,390,42", "Txt S1-背面-1-1" }, Draw(c.Marks[1], agent));
        }

        [Fact]
        public void TemplateWithoutSheetsDoesNotLoad()
        {
            bool loaded;
            ITemplate tpl = Load("<Template Name=\"T\"><Sheet/></Template>", out loaded);
            Assert.False(loaded);
            Assert.Equal(0, tpl.SheetCount);
        }
    }
}
