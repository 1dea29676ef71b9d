// Stand-in for Beldevo.DocGenWrapper's PDF page tools: each takes the action as XML and does it
// with iTextSharp.LGPLv2.Core. Each returns 0 when done and a number else.
//   Extract_PDF     <DstFile path/> <SrcFile [rangetype] [password]><FileName path [pagerange]/>...</SrcFile>
//   Concat_PDF      <DstFile path/> <SrcFile><FileName path [rotate]/>...</SrcFile>
//   ReplacePage_PDF <FileName path dstpath/> <SrcFile path pagepair="page,srcPage"/> (page -1: the last)
// The number: 1 when the XML or a value in it is wrong, 2 when a file cannot be read or written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Beldevo.DocGenWrapper
{
    /// <summary>Counter-clockwise turns of a page, as Concat_PDF's rotate attribute gives them.</summary>
    public enum Rotate
    {
        Rotate90 = 90,
        Rotate180 = 180,
        Rotate270 = 270,
    }

    public static class PDFToolBox
    {
        public const int OK = 0;

        /// <summary>Writes the chosen pages of the source files into one file.</summary>
        public static int PDF_Extract(string xml)
        {
            return Run(xml, root =>
            {
                string dst = Attr(root, "DstFile", "path");
                XmlElement src = (XmlElement)root.SelectSingleNode("SrcFile");
                var parts = new List<KeyValuePair<PdfReader, int[]>>();
                foreach (XmlElement f in src.SelectNodes("FileName"))
                {
                    string password = f.HasAttribute("password") ? f.GetAttribute("password") : src.GetAttribute("password");
                    PdfReader r = Open(f.GetAttribute("path"), password);
                    string range = f.GetAttribute("pagerange");
                    parts.Add(new KeyValuePair<PdfReader, int[]>(r, string.IsNullOrEmpty(range) ? AllPages(r) : Pages(range, r.NumberOfPages)));
                }
                Copy(dst, parts, null);
            });
        }

        /// <summary>Writes all pages of the source files into one file, each file turned by its rotate.</summary>
        public static int PDF_Concat(string xml)
        {
            return Run(xml, root =>
            {
                string dst = Attr(root, "DstFile", "path");
                var parts = new List<KeyValuePair<PdfReader, int[]>>();
                var turns = new List<int>();
                foreach (XmlElement f in root.SelectNodes("SrcFile/FileName"))
                {
                    PdfReader r = Open(f.GetAttribute("path"), null);
                    parts.Add(new KeyValuePair<PdfReader, int[]>(r, AllPages(r)));
                    turns.Add(f.HasAttribute("rotate") ? int.Parse(f.GetAttribute("rotate")) : 0);
                }
                Copy(dst, parts, turns);
            });
        }

        /// <summary>Writes the file with one page replaced by a page of another file.</summary>
        public static int PDF_ReplacePages(string xml)
        {
            return Run(xml, root =>
            {
                XmlElement file = (XmlElement)root.SelectSingleNode("FileName");
                XmlElement src = (XmlElement)root.SelectSingleNode("SrcFile");
                PdfReader main = Open(file.GetAttribute("path"), null);
                PdfReader with = Open(src.GetAttribute("path"), null);
                string[] pair = src.GetAttribute("pagepair").Split(',');
                int page = int.Parse(pair[0]);
                int srcPage = int.Parse(pair[1]);
                if (page == -1)
                    page = main.NumberOfPages;
                if (page < 1 || page > main.NumberOfPages || srcPage < 1 || srcPage > with.NumberOfPages)
                    throw new ArgumentException("No page " + src.GetAttribute("pagepair"));
                var parts = new List<KeyValuePair<PdfReader, int[]>>();
                if (page > 1)
                    parts.Add(new KeyValuePair<PdfReader, int[]>(main, Range(1, page - 1)));
                parts.Add(new KeyValuePair<PdfReader, int[]>(with, new[] { srcPage }));
                if (page < main.NumberOfPages)
                    parts.Add(new KeyValuePair<PdfReader, int[]>(main, Range(page + 1, main.NumberOfPages)));
                Copy(file.GetAttribute("dstpath"), parts, null);
            });
        }

        private static int Run(string xml, Action<XmlElement> action)
        {
            XmlElement root;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                root = doc.DocumentElement;
            }
            catch (XmlException)
            {
                return 1;
            }
            try
            {
                action(root);
                return OK;
            }
            catch (IOException)
            {
                return 2;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        private static string Attr(XmlElement root, string element, string name)
        {
            var e = (XmlElement)root.SelectSingleNode(element);
            if (e == null || !e.HasAttribute(name))
                throw new ArgumentException("No " + element + "/@" + name);
            return e.GetAttribute(name);
        }

        private static PdfReader Open(string path, string password)
        {
            byte[] data = File.ReadAllBytes(path);
            return string.IsNullOrEmpty(password) ? new PdfReader(data) : new PdfReader(data, Encoding.Default.GetBytes(password));
        }

        private static int[] AllPages(PdfReader r)
        {
            return Range(1, r.NumberOfPages);
        }

        private static int[] Range(int from, int to)
        {
            var pages = new int[Math.Max(0, to - from + 1)];
            for (int i = 0; i < pages.Length; i++)
                pages[i] = from + i;
            return pages;
        }

        /// <summary>"3", "2-5" or "1,3-4": the pages in that order.</summary>
        private static int[] Pages(string range, int count)
        {
            var pages = new List<int>();
            foreach (string part in range.Split(','))
            {
                string[] ends = part.Split('-');
                int from = int.Parse(ends[0]);
                int to = ends.Length > 1 ? int.Parse(ends[1]) : from;
                if (from < 1 || to > count || from > to)
                    throw new ArgumentException("Pages " + range + " not in 1-" + count);
                pages.AddRange(Range(from, to));
            }
            return pages.ToArray();
        }

        private static void Copy(string dst, List<KeyValuePair<PdfReader, int[]>> parts, List<int> turns)
        {
            var bytes = new MemoryStream();
            var document = new Document();
            var copy = new PdfCopy(document, bytes);
            document.Open();
            for (int i = 0; i < parts.Count; i++)
            {
                PdfReader r = parts[i].Key;
                foreach (int page in parts[i].Value)
                {
                    if (turns != null && turns[i] != 0)
                    {
                        // A counter-clockwise turn: the page's /Rotate (clockwise) goes back by it.
                        PdfDictionary dict = r.GetPageN(page);
                        int rotate = (r.GetPageRotation(page) + 360 - turns[i] % 360) % 360;
                        dict.Put(PdfName.Rotate, new PdfNumber(rotate));
                    }
                    copy.AddPage(copy.GetImportedPage(r, page));
                }
            }
            document.Close();
            File.WriteAllBytes(dst, bytes.ToArray());
        }
    }
}
