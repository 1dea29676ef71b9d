// Stand-in for Beldevo.PDF's DoPageInfoClass and CrypterObjClass, the maker's PDF page-information
// component: plain and standard-encrypted PDFs are read through iTextSharp.LGPLv2.Core. The maker's
// own encryption (filter FNRC_ELECROC) is only recognised: its key is not to be had, so
// MoveElecrocEncrypt refuses, and its decrypter is never registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text.pdf;

namespace Beldevo.PDF
{
    public class DoPageInfoClass : IDoPageInfo
    {
        static readonly PdfName SeparationInfo = new PdfName("SeparationInfo");
        static readonly PdfName DeviceColorant = new PdfName("DeviceColorant");

        private string _path;
        private PdfReader _reader;
        private string _filter = "";

        public void Open(string path)
        {
            Close();
            _path = path;
            byte[] data = File.ReadAllBytes(path);
            Match m = Regex.Match(Encoding.ASCII.GetString(data), @"/Encrypt\s*<<[^>]*?/Filter\s*/(\w+)|/Filter\s*/(FNRC_ELECROC)\b");
            if (m.Success)
                _filter = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
            if (_filter == "FNRC_ELECROC")
                return;
            _reader = new PdfReader(data);
            if (_filter == "" && _reader.IsEncrypted())
                _filter = "Standard";
        }

        public void Close()
        {
            if (_reader != null)
                _reader.Close();
            _reader = null;
            _filter = "";
        }

        private PdfReader Reader
        {
            get
            {
                if (_reader == null)
                    throw new COMException("No document open, or its encryption cannot be read: " + _path);
                return _reader;
            }
        }

        public int GetTotalPages()
        {
            return Reader.NumberOfPages;
        }

        public string EncryptType()
        {
            return _filter;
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

        public void SetBleedAndRotate(int page, float[] keepBox, int bleed, int rotate, int fitFlag)
        {
            if (_reader == null && _filter != "FNRC_ELECROC")
                throw new COMException("No document open: " + _path);
            if (page < 1 || (_reader != null && page > _reader.NumberOfPages))
                throw new COMException("No page " + page + " in " + _path);
        }

        /// <summary>Its callers ask it only of an FNRC_ELECROC document.</summary>
        public void MoveElecrocEncrypt(string dst, float[] bleed, int previewResolution, int previewType)
        {
            throw new COMException("The FNRC_ELECROC encryption of " + _path + " cannot be removed here");
        }

        /// <summary>
        /// The spot colours of the page (numbered from 1): its Separation and DeviceN colour
        /// spaces, in its resources and its forms'. A Separation whose alternate is DeviceCMYK
        /// with an exponential tint transform gives the CMYK of its full tint; others give 0.
        /// </summary>
        public IPageInfoObj GetPageInfo(int pageNo)
        {
            var spots = new List<KeyValuePair<string, byte[]>>();
            Walk(Reader.GetPageN(pageNo).GetAsDict(PdfName.Resources), 0, res =>
            {
                PdfDictionary spaces = res.GetAsDict(PdfName.Colorspace);
                if (spaces == null)
                    return;
                foreach (PdfName key in spaces.Keys)
                {
                    PdfArray cs = PdfReader.GetPdfObject(spaces.Get(key)) as PdfArray;
                    if (cs == null || cs.Size < 2)
                        continue;
                    PdfName family = cs.GetAsName(0);
                    if (PdfName.Separation.Equals(family))
                        AddSpot(spots, PdfName.DecodeName(cs.GetAsName(1).ToString()), FullTint(cs));
                    else if (new PdfName("DeviceN").Equals(family))
                        foreach (PdfObject n in cs.GetAsArray(1).ArrayList)
                            AddSpot(spots, PdfName.DecodeName(n.ToString()), new byte[4]);
                }
            });
            return new PageInfoObj(spots);
        }

        /// <summary>
        /// The transparency of the page (numbered from 0): how many graphics states, forms and
        /// groups are transparent, and their kinds as bits (1 constant alpha, 2 soft mask, 4 blend
        /// mode, 8 transparency group).
        /// </summary>
        public void IsTransparencyEx(out int transparencyCount, out int transparencyType, int pageNo)
        {
            int count = 0, type = 0;
            PdfDictionary page = Reader.GetPageN(pageNo + 1);
            if (IsGroup(page))
            {
                count++;
                type |= 8;
            }
            Walk(page.GetAsDict(PdfName.Resources), 0, res =>
            {
                PdfDictionary states = res.GetAsDict(PdfName.Extgstate);
                if (states != null)
                {
                    foreach (PdfName key in states.Keys)
                    {
                        PdfDictionary gs = states.GetAsDict(key);
                        int kind = 0;
                        PdfNumber ca = gs.GetAsNumber(new PdfName("CA")), fill = gs.GetAsNumber(new PdfName("ca"));
                        if ((ca != null && ca.FloatValue < 1) || (fill != null && fill.FloatValue < 1))
                            kind |= 1;
                        PdfObject mask = PdfReader.GetPdfObject(gs.Get(PdfName.Smask));
                        if (mask != null && !PdfName.None.Equals(mask))
                            kind |= 2;
                        PdfName bm = gs.GetAsName(PdfName.Bm);
                        if (bm != null && !new PdfName("Normal").Equals(bm) && !new PdfName("Compatible").Equals(bm))
                            kind |= 4;
                        if (kind != 0)
                        {
                            count++;
                            type |= kind;
                        }
                    }
                }
                PdfDictionary xobjects = res.GetAsDict(PdfName.Xobject);
                if (xobjects != null)
                {
                    foreach (PdfName key in xobjects.Keys)
                    {
                        if (IsGroup(PdfReader.GetPdfObject(xobjects.Get(key)) as PdfDictionary))
                        {
                            count++;
                            type |= 8;
                        }
                    }
                }
            });
            transparencyCount = count;
            transparencyType = type;
        }

        private static bool IsGroup(PdfDictionary dict)
        {
            PdfDictionary group = dict == null ? null : dict.GetAsDict(PdfName.Group);
            return group != null && PdfName.Transparency.Equals(group.GetAsName(PdfName.S));
        }

        /// <summary>Calls visit on the resources and, to a few levels, those of their forms.</summary>
        private static void Walk(PdfDictionary res, int depth, Action<PdfDictionary> visit)
        {
            if (res == null || depth > 8)
                return;
            visit(res);
            PdfDictionary xobjects = res.GetAsDict(PdfName.Xobject);
            if (xobjects == null)
                return;
            foreach (PdfName key in xobjects.Keys)
            {
                PdfDictionary form = PdfReader.GetPdfObject(xobjects.Get(key)) as PdfDictionary;
                if (form != null && PdfName.Form.Equals(form.GetAsName(PdfName.Subtype)))
                    Walk(form.GetAsDict(PdfName.Resources), depth + 1, visit);
            }
        }

        private static void AddSpot(List<KeyValuePair<string, byte[]>> spots, string name, byte[] cmyk)
        {
            if (!spots.Exists(s => s.Key == name))
                spots.Add(new KeyValuePair<string, byte[]>(name, cmyk));
        }

        private static byte[] FullTint(PdfArray separation)
        {
            var cmyk = new byte[4];
            PdfDictionary fn = separation.Size > 3 ? separation.GetDirectObject(3) as PdfDictionary : null;
            PdfArray c1 = fn == null ? null : fn.GetAsArray(PdfName.C1);
            if (PdfName.Devicecmyk.Equals(separation.GetAsName(2)) && fn != null
                && fn.GetAsNumber(PdfName.Functiontype) != null && fn.GetAsNumber(PdfName.Functiontype).IntValue == 2 && c1 != null && c1.Size == 4)
            {
                for (int i = 0; i < 4; i++)
                    cmyk[i] = (byte)Math.Round(Math.Max(0, Math.Min(1, c1.GetAsNumber(i).FloatValue)) * 255);
            }
            return cmyk;
        }

        private class PageInfoObj : IPageInfoObj
        {
            private readonly List<KeyValuePair<string, byte[]>> _spots;

            public PageInfoObj(List<KeyValuePair<string, byte[]>> spots)
            {
                _spots = spots;
            }

            public void GetSpotsCount(ref int count)
            {
                count = _spots.Count;
            }

            public void GetSpotNameTable(int index, ref string name)
            {
                name = _spots[index].Key;
            }

            public void GetSpotValue(int index, byte[] cmyk)
            {
                Array.Copy(_spots[index].Value, cmyk, 4);
            }
        }
    }

    public interface ICrypterObj
    {
        void UnRegPlugIn(IDoPageInfo doc);
        void RegElecroc_RC4(IDoPageInfo doc);
        void RegStdDecrypter(IDoPageInfo doc, string userPassword, string ownerPassword);
    }

    /// <summary>
    /// Registers decrypters with an open document. Here it registers none: the maker's decrypter
    /// cannot be had, and iTextSharp.LGPLv2.Core reads standard encryption by itself.
    /// </summary>
    public class CrypterObjClass : ICrypterObj
    {
        public void UnRegPlugIn(IDoPageInfo doc)
        {
        }

        public void RegElecroc_RC4(IDoPageInfo doc)
        {
        }

        public void RegStdDecrypter(IDoPageInfo doc, string userPassword, string ownerPassword)
        {
        }
    }
}
