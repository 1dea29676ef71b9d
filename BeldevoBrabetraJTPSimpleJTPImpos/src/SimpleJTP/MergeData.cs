using System;
using System.IO;
using Beldevo.Collections;
using Beldevo.Brabetra.JTP.SimpleJTP.JDF;

namespace Beldevo.Brabetra.JTP.SimpleJTP.JDF
{
    /// <summary>
    /// How MergePdf merges: merge_sheet writes the signatures into files (each face a page, a new
    /// file when one would pass its size cap), merge_surface writes each face into a file of its
    /// own. Sig and AllFace are the names the imposition gives them.
    /// </summary>
    public enum MergeType
    {
        merge_sheet,
        merge_surface,
        Sig = merge_sheet,
        AllFace = merge_surface,
    }

    /// <summary>A page placed on a face.</summary>
    public class MergePage
    {
        public bool IsDoc;
        /// <summary>x0 y0 x1 y1 on the face.</summary>
        public float[] ClipBox;
        /// <summary>a b c d e f.</summary>
        public float[] CTM;
        /// <summary>The page's box, x0 y0 x1 y1.</summary>
        public float[] BBox;
        /// <summary>From 1.</summary>
        public int PageNumber;
        public string PathName;
        /// <summary>0: the CTM takes the lower left of the page's crop box as its origin; 1: the page's own origin.</summary>
        public int bLockOrg;
    }

    /// <summary>A face (one side of a sheet) and the pages placed on it.</summary>
    public class MergeFace
    {
        public string FaceName;
        public string SideName;
        /// <summary>The ID of the surface resource.</summary>
        public int ResID;
        /// <summary>x0 y0 x1 y1.</summary>
        public float[] BBox;
        public MergePage[] Pages;
    }

    /// <summary>A signature and its faces.</summary>
    public class MergeSig
    {
        public string SigName;
        public MergeFace[] Faces;
    }
}

namespace Beldevo.Brabetra.JTP.SimpleJTP.MergePDF
{
    /// <summary>What is merged (Sigs for merge_sheet, Faces for merge_surface) and where to.</summary>
    public class MergedData
    {
        public MergeSig[] Sigs = new MergeSig[0];
        public MergeFace[] Faces = new MergeFace[0];
        public string DestPathName;
        /// <summary>How many files the merge wrote (merge_sheet starts another when one is full).</summary>
        public int DestPDFDocNumber;

        /// <summary>File index of the merge: 0 is DestPathName, index i "name_i.pdf" beside it.</summary>
        public string GetChildDestPathName(int index)
        {
            if (index == 0)
                return DestPathName;
            return Path.Combine(Path.GetDirectoryName(DestPathName),
                Path.GetFileNameWithoutExtension(DestPathName) + "_" + index + Path.GetExtension(DestPathName));
        }
    }

    /// <summary>The parameters of a merge.</summary>
    public class PDFParam
    {
        public MergedData Source;
        public MergeType mergetype;
        /// <summary>The first document page's file, which tells whether the sources are encrypted.</summary>
        public string FirstFileName;

        /// <summary>Sets the parameters of a merge that has no job ticket of its own.</summary>
        public void SetParamNoJdf(MergeType type, string destPathName)
        {
            mergetype = type;
            Source.DestPathName = destPathName;
        }
    }

    public static class MergedDataParser
    {
        /// <summary>True for a custom mark of the imposition: a PDF in the server's Marks folder.</summary>
        public static bool IsImpCustomMark(string pathName)
        {
            string marks = Path.Combine(ExtPoint.Services.Find<ISystemPath>().ServerRoot, "Marks");
            return string.Compare(Path.GetFullPath(Path.GetDirectoryName(pathName)).TrimEnd(Path.DirectorySeparatorChar),
                Path.GetFullPath(marks).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
