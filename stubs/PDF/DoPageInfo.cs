// Stand-in for Beldevo.PDF's DoPageInfoClass, the maker's PDF page-information component: it reads
// an opened PDF with iTextSharp.LGPLv2.Core. A file that iTextSharp cannot open (one encrypted by
// the maker's own filters among them) fails to open.
using System;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.pdf;

namespace Beldevo.PDF
{
    public class DoPageInfoClass : IDoPageInfo
    {
        static readonly PdfName SeparationInfo = new PdfName("SeparationInfo");
        static readonly PdfName DeviceColorant = new PdfName("DeviceColorant");
        static readonly PdfName DeviceN = new PdfName("DeviceN");
        static readonly PdfName FillAlpha = new PdfName("ca");

        PdfReader reader;

        public void Open(string pathName)
        {
            Close();
            reader = new PdfReader(pathName);
        }

        public void Close()
        {
            if (reader != null)
                reader.Close();
            reader = null;
        }

        PdfReader Reader
        {
            get
            {
                if (reader == null)
                    throw new InvalidOperationException("No PDF is open.");
                return reader;
            }
        }

        public int GetTotalPages()
        {
            return Reader.NumberOfPages;
        }

        public string EncryptType()
        {
            var encrypt = Reader.Trailer.GetAsDict(PdfName.Encrypt);
            var filter = encrypt == null ? null : encrypt.GetAsName(PdfName.Filter);
            return filter == null ? string.Empty : PdfName.DecodeName(filter.ToString());
        }

        public void IsSepPDF(int pageNo, ref int isSep)
        {
            isSep = Reader.GetPageN(pageNo).GetAsDict(SeparationInfo) != null ? 1 : 0;
        }

        public string GetSepName(int pageNo)
        {
            var info = Reader.GetPageN(pageNo).GetAsDict(SeparationInfo);
            if (info == null)
                return string.Empty;
            var colorant = info.Get(DeviceColorant);
            if (colorant is PdfName)
                return PdfName.DecodeName(colorant.ToString());
            return colorant == null ? string.Empty : ((PdfString)colorant).ToUnicodeString();
        }

        public void GetCropBox(int pageNo, ref float x0, ref float y0, ref float x1, ref float y1)
        {
            var box = Reader.GetCropBox(pageNo);
            x0 = box.Left;
            y0 = box.Bottom;
            x1 = box.Right;
            y1 = box.Top;
        }

        public IPageInfoObj GetPageInfo(int pageNo)
        {
            var spots = new Dictionary<string, byte[]>();
            CollectSpots(Reader.GetPageN(pageNo).GetAsDict(PdfName.Resources), spots, new HashSet<PdfDictionary>());
            return new PageInfoObj(spots.ToList());
        }

        /// <summary>
        /// Counts the page's transparency groups and the graphics states that blend (an alpha below
        /// 1 or a soft mask); the kind is 1 for a group, 2 for a blending state, 3 for both.
        /// </summary>
        public void IsTransparencyEx(out int transparencyCount, out int transparencyType, int pageNo)
        {
            transparencyCount = 0;
            transparencyType = 0;
            var page = Reader.GetPageN(pageNo + 1);
            var group = page.GetAsDict(PdfName.Group);
            if (group != null && PdfName.Transparency.Equals(group.GetAsName(PdfName.S)))
            {
                transparencyCount++;
                transparencyType |= 1;
            }
            var states = new List<PdfDictionary>();
            CollectStates(page.GetAsDict(PdfName.Resources), states, new HashSet<PdfDictionary>());
            foreach (var gs in states)
            {
                var smask = gs.Get(PdfName.Smask);
                bool blends = (smask != null && !PdfName.None.Equals(smask)) || Below1(gs.GetAsNumber(PdfName.CA)) || Below1(gs.GetAsNumber(FillAlpha));
                if (blends)
                {
                    transparencyCount++;
                    transparencyType |= 2;
                }
            }
        }

        static bool Below1(PdfNumber n)
        {
            return n != null && n.FloatValue < 1;
        }

        /// <summary>The resources of the form XObjects that the resources name.</summary>
        static IEnumerable<PdfDictionary> FormResources(PdfDictionary res)
        {
            var xobjects = res.GetAsDict(PdfName.Xobject);
            if (xobjects == null)
                yield break;
            foreach (PdfName key in xobjects.Keys)
            {
                var xobj = PdfReader.GetPdfObject(xobjects.Get(key)) as PdfDictionary;
                if (xobj != null && PdfName.Form.Equals(xobj.GetAsName(PdfName.Subtype)))
                {
                    var inner = xobj.GetAsDict(PdfName.Resources);
                    if (inner != null)
                        yield return inner;
                }
            }
        }

        static void CollectStates(PdfDictionary res, List<PdfDictionary> states, HashSet<PdfDictionary> seen)
        {
            if (res == null || !seen.Add(res))
                return;
            var gstates = res.GetAsDict(PdfName.Extgstate);
            if (gstates != null)
                foreach (PdfName key in gstates.Keys)
                {
                    var gs = PdfReader.GetPdfObject(gstates.Get(key)) as PdfDictionary;
                    if (gs != null)
                        states.Add(gs);
                }
            foreach (var inner in FormResources(res))
                CollectStates(inner, states, seen);
        }

        /// <summary>
        /// The Separation colour spaces of the resources and their forms, each with the CMYK of its
        /// full tint (C1 of an exponential tint transform into DeviceCMYK; 0 otherwise); the names of
        /// DeviceN spaces come without values.
        /// </summary>
        static void CollectSpots(PdfDictionary res, Dictionary<string, byte[]> spots, HashSet<PdfDictionary> seen)
        {
            if (res == null || !seen.Add(res))
                return;
            var spaces = res.GetAsDict(PdfName.Colorspace);
            if (spaces != null)
                foreach (PdfName key in spaces.Keys)
                {
                    var cs = PdfReader.GetPdfObject(spaces.Get(key)) as PdfArray;
                    if (cs == null || cs.Size < 2)
                        continue;
                    var family = PdfReader.GetPdfObject(cs[0]);
                    if (PdfName.Separation.Equals(family))
                    {
                        string name = PdfName.DecodeName(PdfReader.GetPdfObject(cs[1]).ToString());
                        if (!spots.ContainsKey(name))
                            spots.Add(name, FullTint(cs));
                    }
                    else if (DeviceN.Equals(family))
                    {
                        var names = PdfReader.GetPdfObject(cs[1]) as PdfArray;
                        if (names != null)
                            foreach (var n in names.ArrayList)
                            {
                                string name = PdfName.DecodeName(PdfReader.GetPdfObject(n).ToString());
                                if (!spots.ContainsKey(name))
                                    spots.Add(name, new byte[4]);
                            }
                    }
                }
            foreach (var inner in FormResources(res))
                CollectSpots(inner, spots, seen);
        }

        static byte[] FullTint(PdfArray cs)
        {
            var cmyk = new byte[4];
            if (cs.Size < 4 || !PdfName.Devicecmyk.Equals(PdfReader.GetPdfObject(cs[2])))
                return cmyk;
            var function = PdfReader.GetPdfObject(cs[3]) as PdfDictionary;
            var c1 = function == null ? null : function.GetAsArray(PdfName.C1);
            if (c1 == null || c1.Size != 4)
                return cmyk;
            for (int i = 0; i < 4; i++)
            {
                var n = c1.GetAsNumber(i);
                cmyk[i] = n == null ? (byte)0 : (byte)Math.Round(Math.Max(0, Math.Min(1, n.FloatValue)) * 255);
            }
            return cmyk;
        }

        class PageInfoObj : IPageInfoObj
        {
            readonly List<KeyValuePair<string, byte[]>> spots;

            public PageInfoObj(List<KeyValuePair<string, byte[]>> spots)
            {
                this.spots = spots;
            }

            public void GetSpotsCount(ref int count)
            {
                count = spots.Count;
            }

            public void GetSpotNameTable(int index, ref string name)
            {
                name = spots[index].Key;
            }

            public void GetSpotValue(int index, byte[] cmyk)
            {
                Array.Copy(spots[index].Value, cmyk, 4);
            }
        }
    }
}
