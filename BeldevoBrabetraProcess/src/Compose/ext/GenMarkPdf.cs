/*
 * Renders a list of mark XML nodes into one PDF file and, alongside it, a preview through
 * GenPreview. SetSize and SetCommentInfo must run before GenMarks: the first gives the page size,
 * and the second fills the static _info that DrawText reads while parsing. GenMarks picks the
 * colours in use with CalColorList, then for each pass walks every node and applies its Transform
 * and overprint state. Each child element goes either to a reused DrawObj from mapMark or to
 * SetPdfContentInfo.SetAttr. In pre-separated mode each colour gets its own page, and
 * UpdatePageDict rewrites the file to tag each page with its colorant.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Beldevo.Brabetra.JTP;

namespace Beldevo.Brabetra.Process.Compose.ext
{
    public class GenMarkPdf
    {
        /// <summary>
        /// Set by BuildName or CreatePdf and reused by UpdatePageDict for the final file name.
        /// </summary>
        string _nameID;
        string _pdfpath;
        float _fWidth;
        float _fHeight;

        /// <summary>
        /// Static, so the last info set by any instance is what every DrawText sees.
        /// </summary>
        public static CommentInfo _info;
        /// <summary>
        /// One instance per element name, reused for every matching element across all nodes and
        /// passes; each use calls ParseXmlElem then Draw, so any state a parse does not reset
        /// carries over to the next element.
        /// </summary>
        Dictionary<string, DrawObj> mapMark = new Dictionary<string, DrawObj>
        {
            {"Line", new DrawLine()},
            {"Rectangle", new DrawRectangle()},
            {"Ellipse", new DrawEllipse()},
            {"DrawText", new DrawText(false)},
            {"DrawVerText", new DrawText(true)},
            {"Polygon", new DrawPolygon()},
        };
        /// <summary>
        /// Fixes the order of process colours in ColorList, and so the page order in pre-separated
        /// output; this differs from DrawText's Black-first order.
        /// </summary>
        List<string> CMYKlist = new List<string> { "Cyan", "Magenta", "Yellow", "Black" };
        List<string> ColorList = new List<string>();
        public GenMarkPdf(string strMarkPath)
		{
            _pdfpath = strMarkPath;
		}

        public void SetSize(float x,float y)
        {
            _fWidth = x;
            _fHeight = y;
        }
        public void SetCommentInfo(CommentInfo info)
        {
            _info = info;
        }
        /// <summary>
        /// Pre-separated output first goes to "&lt;id&gt;_1.pdf", because UpdatePageDict later
        /// writes the final "&lt;id&gt;.pdf" from it.
        /// </summary>
        private string BuildName(XmlNode node, bool tag)
        {
            _nameID = ((XmlElement)node).GetAttribute("id");
            if (tag)
            {
                return Path.Combine(_pdfpath, _nameID + "_1.pdf");
            }
            else
            {
                return Path.Combine(_pdfpath, _nameID + ".pdf");
            }

        }

        public string GenMarks(List<XmlNode> xmNodeList, List<string> allSepColors, Dictionary<string, float[]> allSpotsDict, bool bPreSep, out List<string> sepList, out Dictionary<string, float[]> spotsDict, GenPreview genPreview)
        {
            sepList = new List<string>();
            spotsDict = new Dictionary<string, float[]>();
            // The id of the first node names the file; an empty node list throws here.
            string strPdfName = BuildName(xmNodeList[0], bPreSep);
            Rectangle pagesize = new Rectangle(_fWidth, _fHeight);
            Document doc = new Document(pagesize);
            PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(strPdfName, FileMode.Create));
            writer.SetPdfVersion(PdfWriter.PdfVersion16);
            doc.Open();
            PdfContentByte cb = writer.DirectContent;
            if (cb == null)
            {
                return string.Empty;
            }

            // One pass normally; in pre-separated mode, one pass and one page per colour in
            // ColorList.
            int forCount = 1;
            if (bPreSep)
            {
                CalColorList(allSepColors, xmNodeList);
                // sepList is the same object as ColorList, so a later GenMarks call on this
                // instance clears and refills what the caller holds.
                sepList = ColorList;
                forCount = ColorList.Count;
            }
            else
            {
                // Only names taken from allSpotsDict's keys can enter ColorList, so the lookup
                // below always finds its key.
                CalColorList(allSpotsDict.Keys.ToList(), xmNodeList);
                foreach (var item in ColorList)
                {
                    spotsDict.Add(item, allSpotsDict[item]);
                }
            }

            SetPdfContentInfo cInfo = new SetPdfContentInfo(ref cb);
            // A copy is passed, so cInfo keeps its own list.
            cInfo.SetColor(ColorList.ToList());
            if (!bPreSep)
            {
                cInfo.SetSpotsDict(spotsDict);
            }
        
            for (int i = 0; i < forCount; i++)
            {
                XmlNode graphicsOp;
                bool bGuideLine;
                XmlNodeList childNodes;
                string strTransform;
                float[] pTransform;
                Matrix newtransofrm;
                foreach (XmlNode node in xmNodeList)
                {
                    graphicsOp = node.SelectSingleNode("GraphicsOperations");
                    if (graphicsOp != null)
                    {
                        bGuideLine = ((XmlElement)node).GetAttribute("Type") == "GuideLine";
                        // GuideLine nodes overprint both stroke and fill, and all other nodes
                        // knock out. The state is set outside SaveState, so it stays in effect
                        // until the next node sets its own.
                        cb.SetGState(AddOverPrintTag(bGuideLine));

                        childNodes = graphicsOp.ChildNodes;
                        strTransform = ((XmlElement)node).GetAttribute("Transform");
                        genPreview.SetMarkTransForm(strTransform);
                        // Transform holds six space-separated numbers a b c d e f, and fewer than
                        // six throws here. SaveState and RestoreState keep one node's matrix from
                        // affecting the next node.
                        pTransform = ((XmlElement)node).JDFFloatArray("Transform", ' ');
                        newtransofrm = new Matrix(pTransform[0], pTransform[1], pTransform[2], pTransform[3], pTransform[4], pTransform[5]);
                        cb.SaveState();
                        cb.Transform(newtransofrm);

                        foreach (XmlNode childNode in childNodes)
                        {
                            if (mapMark.ContainsKey(childNode.Name))
                            {
                                // Text marks receive this call's spotsDict, which the setter
                                // merges with the process colours; in pre-separated mode spotsDict
                                // is empty.
                                if (childNode.Name == "DrawText" || childNode.Name == "DrawVerText")
                                {
                                    (mapMark[childNode.Name] as DrawText).SpotsDict = spotsDict;
                                }

                                mapMark[childNode.Name].ParseXmlElem((XmlElement)childNode);
                                // The pass index goes in as the page number, so marks draw their
                                // preview only on pass 0.
                                mapMark[childNode.Name].Draw(ref cb, genPreview, i, cInfo.UnFix);
                            }
                            else if (bPreSep)
                            {
                                // Process colours map to their CMYKlist index (Cyan 0 to Black 3);
                                // a spot colour gives -1.
                                var index = CMYKlist.IndexOf(ColorList[i]);
                                cInfo.SetAttr(childNode, bPreSep, index, i, genPreview);
                            }
                            else
                            {
                                cInfo.SetAttr(childNode, bPreSep,0, i, genPreview);
                            }
                        }
                        cb.RestoreState();
                    }
                }
                // A new page starts between passes but not after the last one, so the page count
                // equals forCount.
                if (bPreSep && i < (forCount - 1))
                {
                    doc.NewPage();
                }
            }
            doc.Close();
            if (bPreSep)
            {
                // Only pre-separated output is rewritten; otherwise the file written above is
                // returned as it is.
                strPdfName = UpdatePageDict(strPdfName);
            }
            return strPdfName;
        }

        /// <summary>
        /// Update pdf enhancement for preview use
        /// </summary>
        /// <param name="strOldPdfName"></param>
        private string UpdatePageDict(string strOldPdfName)
        {
            // Writes "<id>.pdf" using the _nameID left by BuildName; afterwards the "_1" source
            // file is deleted, on the catch path as well.
            string strPdfName = Path.Combine(_pdfpath, _nameID + ".pdf");
            PdfReader reader = new PdfReader(strOldPdfName);
            PdfStamper stamper = new PdfStamper(reader, new FileStream(strPdfName, FileMode.Create));
            PdfWriter writer = stamper.Writer;
            try
            {
                // Page i (counted from 1) is tagged with ColorList[i - 1]: with ColorList Cyan,
                // Black, page 1 gets DeviceColorant Cyan and page 2 gets Black. This needs one
                // page per colour, which the pass loop in GenMarks produces.
                for (int i = 1, pagenum = reader.NumberOfPages; i <= pagenum; ++i)
                {
                    PdfDictionary pagedict = reader.GetPageN(i);
                    PdfIndirectReference f = pagedict.GetAsIndirectObject(PdfName.Parent);
                    PdfDictionary namedept = (PdfDictionary)reader.GetPdfObject(f.Number); //获取父节点（节点树root）的数组
                    PdfArray kids = namedept.GetAsArray(PdfName.Kids); //获取父节点的所有字节点（页）
                    PdfDictionary dict = new PdfDictionary();
                    dict.Put(new PdfName("DeviceColorant"), new PdfString(ColorList[i - 1]));
                    // Pages takes the parent's Kids array, so every page of the set refers to the
                    // same list of pages.
                    dict.Put(PdfName.Pages, kids);
                    pagedict.Put(new PdfName("SeparationInfo"), dict);
                }
                stamper.Close();
                reader.Close();
            }
            catch
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (stamper != null)
                {
                    stamper.Close();
                }
            }
            File.Delete(strOldPdfName);
            return strPdfName;
        }

        public void CreatePdf(List<XmlNode> xmNodeList, bool bPreSep, out string strPdfName, out Document doc)
        {
            // Builds the same file name as BuildName and a sized Document, but neither opens the
            // document nor attaches a writer.
            _nameID = ((XmlElement)xmNodeList[0]).GetAttribute("id");
            if (bPreSep)
            {
                strPdfName = Path.Combine(_pdfpath, _nameID + "_1.pdf");
            }
            else
            {
                strPdfName = Path.Combine(_pdfpath, _nameID + ".pdf");
            }
            Rectangle pagesize = new Rectangle(_fWidth, _fHeight);
            doc = new Document(pagesize);
        }

        // Calculate the correct ColorList output
        private void CalColorList(List<string> Spots, List<XmlNode> list)
        {
            // Process colours found in Spots come first, in CMYK order. If any node has a
            // one-value Color, every other name in Spots follows in Spots order. Otherwise only
            // spot names that are referenced by SetPenSpotColor or SetBrushSpotColor and present
            // in Spots are added, in first-seen order and without duplicates. Example: Spots
            // Black, Cyan, S1, S2 with only S2 referenced gives Cyan, Black, S2.
            ColorList.Clear();
            foreach (var item in CMYKlist)
            {
                if (Spots.Contains(item))
                {
                    ColorList.Add(item);
                }
            }
            if (InAllSep(list))
            {
                foreach (var item in Spots)
                {
                    if (!ColorList.Contains(item))
                    {
                        ColorList.Add(item);
                    }
                }
                return;
            }
            XmlNodeList penSpotColors;
            string penSpotColorName;
            string brushSpotColorName;
            foreach (var node in list)
            {
                penSpotColors = node.SelectNodes(".//SetPenSpotColor");             // 可能存在色标
                foreach (XmlNode item in penSpotColors)
                {
                    penSpotColorName = ((XmlElement)item).GetAttribute("Name");
                    if (Spots.Contains(penSpotColorName) && !ColorList.Contains(penSpotColorName))
                    {
                        ColorList.Add(penSpotColorName);
                    }
                }
                penSpotColors = node.SelectNodes(".//SetBrushSpotColor");           // 可能存在色标
                foreach (XmlNode item in penSpotColors)
                {
                    brushSpotColorName = ((XmlElement)item).GetAttribute("Name");
                    if (Spots.Contains(brushSpotColorName) && !ColorList.Contains(brushSpotColorName))
                    {
                        ColorList.Add(brushSpotColorName);
                    }
                }

            }
        }

        /// <summary>
        /// Returns true at the first SetPenColor or SetBrushColor whose comma-separated Color has
        /// exactly one value, searching all descendants of each node, and false if none is found.
        /// </summary>
        private bool InAllSep(List<XmlNode> nodelist)
        {
            XmlNodeList penColors;
            XmlNodeList brushColors;
            foreach (var node in nodelist)
            {
                penColors = node.SelectNodes(".//SetPenColor");
                foreach (XmlNode item in penColors)
                {
                    float[] color = ((XmlElement)item).JDFFloatArray("Color", ',');
                    if (color.Length == 1)
                    {
                        return true;
                    }
                }
                brushColors = node.SelectNodes(".//SetBrushColor");
                foreach (XmlNode item in brushColors)
                {
                    float[] color = ((XmlElement)item).JDFFloatArray("Color", ',');
                    if (color.Length == 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        private PdfGState AddOverPrintTag(bool tag)
        {
            PdfGState OverPrintPic = new PdfGState();
            if (tag)
            {
                OverPrintPic.OverPrintStroking = true;
                OverPrintPic.OverPrintNonStroking = true;
            }
            else
            {
                OverPrintPic.OverPrintStroking = false;
                OverPrintPic.OverPrintNonStroking = false;
            }
            return OverPrintPic;
        }
    }
}
