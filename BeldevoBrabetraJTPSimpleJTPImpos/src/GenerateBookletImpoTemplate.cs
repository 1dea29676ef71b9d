/*
 * Builds a four-page booklet imposition template as XML. It loads a base template, sets the paper
 * stock size from the booklet parameters, and splits the sheet into two page slots. It then gives
 * each slot's front and back face a page number, anchor points and offsets, and saves the result.
 * Generate does the full build. ModifySingleTemplate reopens a file that was already saved and
 * redoes only the stock and slot geometry, so the page numbers and offsets already in it are kept.
 * Both need the first Sheets child to hold RootElement/Paper with exactly two Page elements, and
 * return false otherwise.
 */
using Beldevo.Brabetra.Impo.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;


namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    /// <summary>
    /// Uses the inherited Load, SetAttributesValue and SetElementsFixedValue for every read and
    /// write of template XML.
    /// </summary>
    public class GenerateBookletImpoTemplate : BasicGenerateImpoTemplate
    {
        /// <summary>
        /// Only stores the template name; nothing is read until Generate calls Load.
        /// </summary>
        public GenerateBookletImpoTemplate(string basicTemplate)
        {
            BasicTemplateName = basicTemplate;
        }

        /// <summary>
        /// The parameter must be a BookletImpoParam, or the cast throws. The method returns false
        /// if Load yields null, Paper is missing or there are not two Page slots, and it saves only
        /// when all steps succeed.
        /// </summary>
        public override bool Generate(string savePath, ImpoParameter parameter)
        {
            BookletImpoParam info = (BookletImpoParam)parameter;
            XElement xRoot = this.Load();
            if (xRoot == null)
            {
                return false;
            }

            XElement xSingleTemplate = xRoot.Descendants("Sheets").First().Elements().First();
            XElement paper = xSingleTemplate.Element("RootElement").Element("Paper");
            if (paper != null)
            {

                SetAttributesValue(paper.Element("Stock"), new Dictionary<string, string>{
                     {"Width",info.PaperWidth.ToString(CultureInfo.InvariantCulture)},
                     {"Height",info.PaperHeight.ToString(CultureInfo.InvariantCulture)}
                 });
                IEnumerable<XElement> pages = paper.Element("ChildElements").Elements("Page");
                if (pages.Count() != 2)
                {
                    return false;
                }
                SetPageValue(pages, info);

                // Each slot's content moves half the page gap away from the middle. Example: left
                // binding with GetPageSpace 10 gives xdis 5 and ydis 0, so slot 0 content gets
                // XOffset -5 and slot 1 content gets +5. Top binding moves the content vertically
                // instead.
                float xdis = info.GetDirection == BindingDirection.Top ? 0 : info.GetPageSpace / 2;
                float ydis = info.GetDirection == BindingDirection.Top ? info.GetPageSpace / 2 : 0;
                // Page numbers by binding. Right binding gives front0=1, back0=2, front1=4,
                // back1=3. Left binding gives 4, 3, 1, 2. Top binding gives 4, 2, 1, 3. Stacking
                // duplex fixes front0 at 1 and front1 at 3, and the turn type picks the back
                // faces.
                int pageNo = (info.GetDirection == BindingDirection.Right) ? 1 : 4;
                if (info.IsStackingDuplex)
                {
                    pageNo = 1;
                }
                // With Center alignment, content is centred in its slot. Otherwise slot 0 anchors
                // on its right edge and slot 1 on its left. When the pages sit side by side, both
                // of these edges are the sheet's middle.
                ReferencePoint point = info.GetAlignment == Alignment.Center ? ReferencePoint.Center : ReferencePoint.RightCenter;
                XElement pageFront = pages.ElementAt(0).Element("FrontPageContent");
                Dictionary<string, string> dicFrontProp = new Dictionary<string, string> {{"PageNo",pageNo.ToString()},
                     {"ElementAnchorPoint",point.ToString()},{"ParentAnchorPoint",point.ToString()}
                };
                // The offsets are negated so slot 0 content moves left or up.
                SetPageContent(pageFront, dicFrontProp, new Dictionary<string, string>{
                    {"XOffset",((-1f)*xdis).ToString(CultureInfo.InvariantCulture)},
                     {"YOffset",((-1) * ydis).ToString(CultureInfo.InvariantCulture)}});

                // For stacking duplex, LongSideTurn gives back0 the value 4 and ShortSideTurn
                // gives it 2. Any other turn type keeps the value chosen by binding direction.
                pageNo = info.GetDirection == BindingDirection.Left ? 3 : 2;
                if (info.IsStackingDuplex)
                {
                    if (info.DoubleFace == DoubleFace.LongSideTurn)
                    {
                        pageNo = 4;
                    }

                    if (info.DoubleFace == DoubleFace.ShortSideTurn)
                    {
                        pageNo = 2;
                    }
                }
                XElement pageback = pages.ElementAt(0).Element("BackPageContent");
                Dictionary<string, string> dicBackProp = new Dictionary<string, string> {{"PageNo",pageNo.ToString()},
                    {"ElementAnchorPoint",point.ToString()},{"ParentAnchorPoint",point.ToString()}};
                // The back face of a slot takes the opposite vertical shift from its front, while
                // the horizontal shift keeps its sign.
                SetPageContent(pageback, dicBackProp, new Dictionary<string, string>{
                    {"XOffset",((-1)*xdis).ToString(CultureInfo.InvariantCulture)},
                    {"YOffset", ydis.ToString(CultureInfo.InvariantCulture)} });

                pageNo = info.GetDirection == BindingDirection.Right ? 4 : 1;
                if (info.IsStackingDuplex)
                {
                    pageNo = 3;
                }

                // This anchor is set again here and is then used for both faces of slot 1.
                point = info.GetAlignment == Alignment.Center ? ReferencePoint.Center : ReferencePoint.LeftCenter;
                XElement pageFront2 = pages.ElementAt(1).Element("FrontPageContent");
                Dictionary<string, string> dicFronProp2 = new Dictionary<string, string> {{"PageNo",pageNo.ToString()},
                    {"ElementAnchorPoint",point.ToString()},{"ParentAnchorPoint",point.ToString()}};
                SetPageContent(pageFront2, dicFronProp2, new Dictionary<string, string>{
                    {"XOffset",xdis.ToString(CultureInfo.InvariantCulture)},
                    {"YOffset",ydis.ToString(CultureInfo.InvariantCulture)}});

                // This mirrors the back of slot 0: LongSideTurn gives 2 and ShortSideTurn gives 4.
                pageNo = info.GetDirection == BindingDirection.Left ? 2 : 3;
                if (info.IsStackingDuplex)
                {
                    if (info.DoubleFace == DoubleFace.LongSideTurn)
                    {
                        pageNo = 2;
                    }

                    if (info.DoubleFace == DoubleFace.ShortSideTurn)
                    {
                        pageNo = 4;
                    }
                }

                XElement pageback2 = pages.ElementAt(1).Element("BackPageContent");
                Dictionary<string, string> dicBackProp2 = new Dictionary<string, string> {{"PageNo",pageNo.ToString()},
                    {"ElementAnchorPoint",point.ToString()},{"ParentAnchorPoint",point.ToString()}};
                SetPageContent(pageback2, dicBackProp2, new Dictionary<string, string>{
                     {"XOffset",xdis.ToString(CultureInfo.InvariantCulture)},
                    {"YOffset",(-1f * ydis).ToString(CultureInfo.InvariantCulture)}});
            }
            else
            {
                return false;
            }

            // The whole document, with the updated stock, slots and contents, is written to
            // savePath.
            xRoot.Save(savePath);
            return true;
        }

        /// <summary>
        /// Reads the template from savePath and writes it back to the same path. Any exception,
        /// including a failed parameter cast, a missing file or a missing Sheets element, returns
        /// false instead of throwing.
        /// </summary>
        public bool ModifySingleTemplate(string savePath, ImpoParameter parameter)
        {
            try
            {
                BookletImpoParam info = (BookletImpoParam)parameter;
                XDocument document = XDocument.Load(savePath);
                XElement xRoot = document.Root;
                XElement xSingleTemplate = xRoot.Descendants("Sheets").First().Elements().First();
                XElement paper = xSingleTemplate.Element("RootElement").Element("Paper");
                if (paper != null)
                {
                    SetAttributesValue(paper.Element("Stock"), new Dictionary<string, string>{
                    {"Width",info.PaperWidth.ToString(CultureInfo.InvariantCulture)},
                     {"Height",info.PaperHeight.ToString(CultureInfo.InvariantCulture)}
                 });

                    IEnumerable<XElement> pages = paper.Element("ChildElements").Elements("Page");
                    if (pages.Count() != 2)
                    {
                        return false;
                    }
                    SetPageValue(pages, info);
                }
                else
                {
                    return false;
                }
                xRoot.Save(savePath);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Halves the sheet across its width for left or right binding and across its height for
        /// top binding. Example: paper 420×297 with left binding gives two 210×297 slots at (0,0)
        /// and (210,0). With top binding it gives 420×148.5 slots, with slot 0 at (0,148.5) and
        /// slot 1 at (0,0).
        /// </summary>
        private void SetPageValue(IEnumerable<XElement> pages, BookletImpoParam info)
        {
            float width = info.GetDirection != BindingDirection.Top ? info.PaperWidth / 2 : info.PaperWidth;
            float height = info.GetDirection != BindingDirection.Top ? info.PaperHeight : info.PaperHeight / 2;
            float xoffset = info.GetDirection != BindingDirection.Top ? width : 0;
            float yoffset = info.GetDirection != BindingDirection.Top ? 0 : height;

            XElement page1 = pages.ElementAt(0);
            SetElementsFixedValue(page1, new Dictionary<string, string>{
                {"Width",width.ToString(CultureInfo.InvariantCulture)},
                {"Height",height.ToString(CultureInfo.InvariantCulture)},
                {"XOffset","0"},
                {"YOffset",yoffset.ToString(CultureInfo.InvariantCulture)}});

            SetElementsFixedValue(pages.ElementAt(1), new Dictionary<string, string>{
                {"Width",width.ToString(CultureInfo.InvariantCulture)},
                {"Height",height.ToString(CultureInfo.InvariantCulture)},
                {"XOffset",xoffset.ToString(CultureInfo.InvariantCulture)},
                {"YOffset","0"}});

            // Only top binding clears LinkFrontAndBack. Other bindings keep whatever value the
            // template already holds.
            if (info.GetDirection == BindingDirection.Top)
            {
                SetAttributesValue(page1, new Dictionary<string, string>
                {
                    {"LinkFrontAndBack","false" }
                });
                SetAttributesValue(pages.ElementAt(1), new Dictionary<string, string>
                {
                    {"LinkFrontAndBack","false" }
                });
            }
        }

        /// <summary>
        /// Sets page number and anchors as attributes on the content element itself. The offsets go
        /// through SetElementsFixedValue, the same helper that writes slot geometry.
        /// </summary>
        private void SetPageContent(XElement element, Dictionary<string, string> attributes, Dictionary<string, string> fixedValue)
        {
            this.SetAttributesValue(element, attributes);
            SetElementsFixedValue(element, fixedValue);
        }
    }
}
