/*
 * Turns a job ticket's XML into the imposition parameter objects. Both Parse overloads find
 * FZ_AutoImpositionParams under ResourcePool through Params, which throws FormatException when it
 * is missing. They read each field from an attribute through the private helpers, with a default
 * where the attribute may be absent. The ImpoParam overload works on the operation's
 * already-parsed root, while the BookletImpoParam overload loads the ticket from a path itself.
 * Both take their per-page lists from the in_Page run list's layout elements, in document order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Beldevo.Brabetra.Impo;
using Beldevo.Workflow.Process;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose.JDF
{
    /// <summary>
    /// Reads the imposition parameters from the job ticket. The node's parameters are the
    /// attributes of ResourcePool/FZ_AutoImpositionParams (FZ_ and the ImpoParam field's name;
    /// numbers in invariant culture, lists of numbers separated by spaces, enums by name or
    /// number), its FZ_Naming (ManualName, used when FZ_ManualName is true), its FZ_TemplateList
    /// and FZ_CustomMarkList (FileSpec FileName; a custom mark's FZ_PreSep tells whether it is
    /// pre-separated). The pages are the in_Page run list: their ResID, and whether they are
    /// pre-separated (SeparationSpec children). The booklet's parameters are attributes of the same
    /// FZ_AutoImpositionParams, FZ_ and the BookletImpoParam member's name.
    /// </summary>
    public static class ParseParam
    {
        static XmlElement Params(XmlElement root, string name)
        {
            // The path is relative to the root, so the element must sit in a ResourcePool child of
            // the root.
            var e = root.SelectSingleNode("ResourcePool/" + name) as XmlElement;
            if (e == null)
                throw new FormatException("The job ticket has no " + name + ".");
            return e;
        }

        static float[] Floats(XmlElement e, string name, int count)
        {
            var val = e.JDFFloatArray(name);
            // Pads with zeros up to count but never cuts. A single value 3 with count 4 gives [3,
            // 0, 0, 0], and five values stay five.
            return val.Concat(new float[Math.Max(0, count - val.Length)]).ToArray();
        }

        static T Enum<T>(XmlElement e, string name, T def)
        {
            string text = e.GetAttribute(name);
            // An absent or empty attribute gives def. Otherwise case is ignored, a name or a
            // number is accepted, and an unknown name throws ArgumentException.
            return text.Length == 0 ? def : (T)System.Enum.Parse(typeof(T), text, true);
        }

        static string[] Files(XmlElement e, string list)
        {
            // A FileSpec without a FileName yields an empty string, since GetAttribute returns
            // empty for a missing attribute.
            return e.SelectNodes(list + "/FileSpec").Cast<XmlElement>().Select(o => o.GetAttribute("FileName")).ToArray();
        }

        static IEnumerable<XmlElement> Pages(XmlElement root)
        {
            // Any RunList with ID in_Page below the root counts, and its LayoutElements at any
            // depth come back in document order.
            return root.SelectNodes(".//RunList[@ID='in_Page']//LayoutElement").Cast<XmlElement>();
        }

        public static ImpoParam Parse(OperItem oper)
        {
            XmlElement root = oper.Root;
            XmlElement e = Params(root, "FZ_AutoImpositionParams");
            var naming = e.SelectSingleNode("FZ_Naming") as XmlElement;
            var marks = new Dictionary<string, bool>();
            // Keys are upper-cased, so file names that differ only in case share one entry, and
            // the last one's FZ_PreSep wins.
            foreach (XmlElement mark in e.SelectNodes("FZ_CustomMarkList/FileSpec"))
                marks[mark.GetAttribute("FileName").ToUpper()] = mark.JDFBool("FZ_PreSep");
            // NameFormat is empty unless FZ_ManualName is true and FZ_Naming exists. PerfectBound
            // is the binding default here, while the booklet overload uses SaddleStitch.
            // PageSeparation holds one flag per page, true when that layout element has a direct
            // SeparationSpec child, in the same order as Pages.
            return new ImpoParam
            {
                NameFormat = e.JDFBool("FZ_ManualName") && naming != null ? naming.GetAttribute("ManualName") : string.Empty,
                DrawFold = e.JDFBool("FZ_DrawFold"),
                IsMergePdf = e.JDFBool("FZ_MergePdf", true),
                IsWriteJdf = e.JDFBool("FZ_WriteJdf", true),
                Comment = e.GetAttribute("FZ_Comment"),
                NoBlankAdd = e.JDFBool("FZ_NoBlankAdd"),
                Binding = Enum(e, "FZ_Binding", BindingMethod.PerfectBound),
                OuterCreep = Floats(e, "FZ_OuterCreep", 2),
                InnerCreep = Floats(e, "FZ_InnerCreep", 2),
                BleedMax = Enum(e, "FZ_BleedMax", EdgeOption.BleedNone),
                BleedVal = Floats(e, "FZ_BleedVal", 4),
                MoveOdd = Floats(e, "FZ_MoveOdd", 2),
                MoveEven = Floats(e, "FZ_MoveEven", 2),
                Templates = Files(e, "FZ_TemplateList"),
                PreviewResolution = e.JDFFloat("FZ_PreviewResolution", 72),
                SignatureNum = e.JDFInt("FZ_SignatureNum", 1),
                CustomMarkPool = marks,
                PageSeparation = Pages(root).Select(o => o.SelectSingleNode("SeparationSpec") != null).ToList(),
                EmbedFont = e.JDFBool("FZ_EmbedFont"),
                CheckPageSize = e.JDFBool("FZ_CheckPageSize"),
                CheckTolerance = e.JDFFloat("FZ_CheckTolerance"),
                LineGroupNum = e.JDFInt("FZ_LineGroupNum", 1),
                IsZoomToFit = e.JDFBool("FZ_IsZoomToFit"),
                AutoFitImpose = e.JDFBool("FZ_AutoFitImpose"),
                AutoFitSurface = e.JDFBool("FZ_AutoFitSurface"),
            };
        }

        public static BookletImpoParam Parse(string jdfPath)
        {
            // With a null XmlResolver, Load does not fetch external DTDs or entities that the file
            // refers to.
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(jdfPath);
            XmlElement root = doc.DocumentElement;
            XmlElement e = Params(root, "FZ_AutoImpositionParams");
            // PageIDs takes each layout element's ResID, in the same page order as the other
            // overload's PageSeparation.
            return new BookletImpoParam
            {
                ImposeType = Enum(e, "FZ_ImposeType", ImposeType.Booklet),
                Alignment = Enum(e, "FZ_Alignment", PageAlignment.Center),
                Direction = Enum(e, "FZ_Direction", BindingDirection.Left),
                PageSpace = e.JDFFloat("FZ_PageSpace"),
                BindArea = e.JDFFloat("FZ_BindArea"),
                PageFit = e.JDFBool("FZ_PageFit"),
                FitToPage = e.JDFBool("FZ_FitToPage"),
                Binding = Enum(e, "FZ_Binding", BindingMethod.SaddleStitch),
                OuterCreep = Floats(e, "FZ_OuterCreep", 2),
                InnerCreep = Floats(e, "FZ_InnerCreep", 2),
                DoubleFace = Enum(e, "FZ_DoubleFace", DoubleFace.None),
                IsCover = e.JDFBool("FZ_IsCover"),
                FrontCover = e.JDFBool("FZ_FrontCover"),
                FrontCover2 = e.JDFBool("FZ_FrontCover2"),
                BackCover = e.JDFBool("FZ_BackCover"),
                BackCover3 = e.JDFBool("FZ_BackCover3"),
                LineGroupNum = e.JDFInt("FZ_LineGroupNum", 1),
                PageIDs = Pages(root).Select(o => o.JDFInt("ResID")).ToList(),
            };
        }
    }
}
