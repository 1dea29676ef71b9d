/*
 * Exercises the static checks of CheckBeforeRun (part names against templates, page count with
 * covers, mixing separated and composite pages and marks) and GenerateBookletImpoTemplate. Because
 * CheckBeforeRun.ErrorCode is static and keeps the first failure, each helper resets it to NoError
 * before its call and asserts on it after. Tests in one xUnit collection run one after another, so
 * the "registry" collection keeps them from sharing that field at the same time. Generate writes a
 * base template of empty cells, runs the generator and reads back the Page elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Beldevo.Brabetra.Impo.Contract;
using Beldevo.Brabetra.JTP.SimpleJTP.Impose;
using Microsoft.Win32;
using Xunit;

namespace Brabetra.Tests.Impose
{
    /// <summary>
    /// The checks an imposition makes of its templates before it lays out (CheckBeforeRun, whose
    /// static ErrorCode keeps the first failure), and the booklet template it generates.
    /// </summary>
    [Collection("registry")]
    public class CheckTemplateTests
    {
        /// <summary>
        /// Each part name maps to pages 1 and 2; the page lists are the same for every part.
        /// </summary>
        static Dictionary<string, List<int>> Parts(params string[] names)
        {
            return names.ToDictionary(o => o, o => new List<int> { 1, 2 });
        }

        /// <summary>
        /// One template whose listed parts each have a highest page number of 3.
        /// </summary>
        static List<Dictionary<string, int>> Tpl(params string[] names)
        {
            return new List<Dictionary<string, int>> { names.ToDictionary(o => o, o => 3) };
        }

        /// <summary>
        /// Resets the static code, runs the check, asserts the code it left and returns the check's
        /// own result.
        /// </summary>
        static bool PartName(List<Dictionary<string, int>> tpl, Dictionary<string, List<int>> parts, ErrorCode code)
        {
            CheckBeforeRun.ErrorCode = ErrorCode.NoError;
            bool ret = CheckBeforeRun.CheckPartName(tpl, parts);
            Assert.Equal(code, CheckBeforeRun.ErrorCode);
            return ret;
        }

        [Fact]
        public void PartNamesMustMatchTheTemplatesBothWays()
        {
            // true means the pages have no part names (the caller calls it hasPart)
            Assert.True(PartName(Tpl(""), Parts(""), ErrorCode.NoError));
            // The same named parts on both sides: false with no error.
            Assert.False(PartName(Tpl("A", "B"), Parts("A", "B"), ErrorCode.NoError));
            // An extra unnamed part among the pages gives PartNameNotMatch.
            Assert.False(PartName(Tpl("A"), Parts("A", ""), ErrorCode.PartNameNotMatch));
            // A template part (B) missing from the pages gives PartNameNotFoundInRes; a page part
            // missing from the template gives PartNameNotFoundInTemplate.
            Assert.False(PartName(Tpl("A", "B"), Parts("A"), ErrorCode.PartNameNotFoundInRes));
            Assert.False(PartName(Tpl("A"), Parts("A", "B"), ErrorCode.PartNameNotFoundInTemplate));

            CheckBeforeRun.ErrorCode = ErrorCode.NoError;
            // With three covers set, three pages pass and two fail with PageNumTooLittle.
            var covers = new BookletImpoParam { FrontCover = true, FrontCover2 = true, BackCover = true };
            Assert.True(CheckBeforeRun.CheckPageNumWithCover(covers, 3));
            Assert.False(CheckBeforeRun.CheckPageNumWithCover(covers, 2));
            Assert.Equal(ErrorCode.PageNumTooLittle, CheckBeforeRun.ErrorCode);
        }

        /// <summary>
        /// Builds the parameters from one separation flag per page and a pool of mark paths mapped
        /// to their separated flag. It asserts that HasError agrees with CheckMix's result before
        /// returning the code.
        /// </summary>
        static ErrorCode Mix(bool[] pages, Dictionary<string, bool> pool, params string[] marks)
        {
            CheckBeforeRun.ErrorCode = ErrorCode.NoError;
            var p = new ImpoParam { PageSeparation = pages.ToList(), CustomMarkPool = pool };
            bool mixed = CheckBeforeRun.CheckMix(p, marks.ToList());
            Assert.Equal(mixed, CheckBeforeRun.HasError);
            return CheckBeforeRun.ErrorCode;
        }

        [Fact]
        public void CustomMarksAndPagesMayNotMixSeparatedAndComposite()
        {
            // Writes the Server value into HKLM, so the test needs write access to the machine
            // registry. The bare lower-case mark names below still match the pool's upper-case
            // keys under that server.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Beldevo\Brabetra"))
                key.SetValue("Server", "srv");
            var pool = new Dictionary<string, bool> { { @"\\SRV\ELECROC\MARKS\A.PDF", true }, { @"\\SRV\ELECROC\MARKS\B.PDF", false } };
            // Pages that are partly separated and partly composite fail with Mix_Impo even with no
            // marks.
            Assert.Equal(ErrorCode.Mix_Impo, Mix(new[] { true, false }, pool));
            // A mark not in the pool gives Mark_Lost.
            Assert.Equal(ErrorCode.Mark_Lost, Mix(new[] { true }, pool, "c.pdf"));
            // One separated and one composite mark together give Mix_Mark.
            Assert.Equal(ErrorCode.Mix_Mark, Mix(new[] { true }, pool, "a.pdf", "b.pdf"));
            // Composite pages with a separated mark also give Mix_Mark.
            Assert.Equal(ErrorCode.Mix_Mark, Mix(new[] { false }, pool, "a.pdf"));
            // Separated pages with only separated marks pass.
            Assert.Equal(ErrorCode.NoError, Mix(new[] { true, true }, pool, "a.pdf"));
        }

        /// <summary>
        /// A FixedValue of 0; the generator fills in the real sizes and offsets.
        /// </summary>
        static string Fixed(string name)
        {
            return "<" + name + "><FixedValue CalcValue=\"0\" Value=\"0\"/></" + name + ">";
        }

        /// <summary>
        /// A content slot with PageNo 0 and zero offsets, numbered by the generator.
        /// </summary>
        static string Cell(string face)
        {
            return "<" + face + " PageNo=\"0\">" + Fixed("XOffset") + Fixed("YOffset") + "</" + face + ">";
        }

        /// <summary>A booklet base template of n page cells; generated from it with p, its cells.</summary>
        static XElement[] Generate(int n, BookletImpoParam p)
        {
            // Every cell starts with zero size and offset, so any non-zero value read back was
            // written by Generate.
            string cell = "<Page>" + Fixed("Width") + Fixed("Height") + Fixed("XOffset") + Fixed("YOffset")
                + Cell("FrontPageContent") + Cell("BackPageContent") + "</Page>";
            string basePath = Path.GetTempFileName(), outPath = Path.GetTempFileName();
            // The output file is deleted first, so File.Exists afterwards shows whether Generate
            // wrote it.
            File.Delete(outPath);
            File.WriteAllText(basePath, "<Template><Sheets><Sheet><RootElement><Paper><Stock/><ChildElements>"
                + string.Concat(Enumerable.Repeat(cell, n)) + "</ChildElements></Paper></RootElement></Sheet></Sheets></Template>");
            try
            {
                bool ok = new GenerateBookletImpoTemplate(basePath).Generate(outPath, p);
                // Generate reports success exactly when it wrote the output file; on failure the
                // helper returns null.
                Assert.Equal(ok, File.Exists(outPath));
                return ok ? XDocument.Load(outPath).Descendants("Page").ToArray() : null;
            }
            finally
            {
                File.Delete(basePath);
                File.Delete(outPath);
            }
        }

        static string V(XElement e, string name)
        {
            // Reads the Value attribute of the named child's FixedValue. It returns null if the
            // attribute is missing and throws if the element is.
            return (string)e.Element(name).Element("FixedValue").Attribute("Value");
        }

        static string Pages(XElement[] cells)
        {
            // Front then back PageNo of each cell in document order, e.g. "1,2,3,4".
            return string.Join(",", cells.SelectMany(c => new[] { c.Element("FrontPageContent"), c.Element("BackPageContent") })
                .Select(o => (string)o.Attribute("PageNo")));
        }

        [Fact]
        public void BookletTemplateFoldsTwoCellsAtTheSpine()
        {
            // Left binding on 420 x 297 paper halves the width into two 210 x 297 cells side by
            // side. Cell 1 starts at 210 with no gap despite PageSpace 99.
            var p = new BookletImpoParam { ImposeType = ImposeType.Booklet, Direction = BindingDirection.Left,
                Alignment = PageAlignment.AlignToSpine, BindArea = 10, PageSpace = 99, PaperWidth = 420, PaperHeight = 297 };
            var cells = Generate(2, p);
            Assert.Equal(new[] { "210", "297", "0", "0" }, new[] { V(cells[0], "Width"), V(cells[0], "Height"), V(cells[0], "XOffset"), V(cells[0], "YOffset") });
            Assert.Equal("210", V(cells[1], "XOffset"));
            // aligned to the spine, each cell's pages stand at its edge on the spine, moved half the
            // binding area away from it
            Assert.Equal(new[] { ReferencePoint.CENTER_RIGHT, ReferencePoint.CENTER_LEFT },
                cells.Select(c => (ReferencePoint)Enum.Parse(typeof(ReferencePoint), (string)c.Element("FrontPageContent").Attribute("ElementAnchorPoint"))).ToArray());
            // The offsets of -5 and 5 are half of BindArea 10: the left cell's page moves left of
            // the spine and the right cell's moves right.
            Assert.Equal("-5", V(cells[0].Element("FrontPageContent"), "XOffset"));
            Assert.Equal("5", V(cells[1].Element("BackPageContent"), "XOffset"));

            // Top binding halves the height instead: cells are 420 x 148.5 (297 / 2), and cell 0
            // sits at YOffset 148.5, the upper half.
            p.Direction = BindingDirection.Top;
            cells = Generate(2, p);
            Assert.Equal(new[] { "420", "148.5", "148.5" }, new[] { V(cells[0], "Width"), V(cells[0], "Height"), V(cells[0], "YOffset") });
            // The second cell gets LinkFrontAndBack written as false.
            Assert.Equal("false", (string)cells[1].Attribute("LinkFrontAndBack"));
            Assert.Equal("-5", V(cells[0].Element("FrontPageContent"), "YOffset"));

            // stacking two-sided: the turn of the sheet decides the backs; the page space applies
            p = new BookletImpoParam { ImposeType = ImposeType.None, DoubleFace = DoubleFace.ShortSideTurn, PageSpace = 8, PaperWidth = 420, PaperHeight = 297 };
            cells = Generate(2, p);
            Assert.Equal("1,2,3,4", Pages(cells));
            Assert.Equal("4", V(cells[1].Element("FrontPageContent"), "XOffset"));
            // Three cells cannot be generated with these parameters, so Generate fails and writes
            // nothing.
            Assert.Null(Generate(3, p));
        }
    }
}
