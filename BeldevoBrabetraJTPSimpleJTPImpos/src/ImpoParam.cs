/*
 * Holds the settings for one imposition run as plain public fields that callers fill in and read
 * directly. The only computed member, IsPrePS, is derived from the Templates paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    public class ImpoParam
    {
        /// <summary>The indexes of x and y in the offsets and creeps (MoveOdd, MoveEven, InnerCreep, OuterCreep).</summary>
        public const int OFFSET_X = 0;
        public const int OFFSET_Y = 1;
        public IList<int> PageIDs;
        public string NameFormat;
        public bool DrawFold;
        /// <summary>
        /// Merging the PDF and writing JDF are on by default; every other field keeps its type
        /// default until set.
        /// </summary>
        public bool IsMergePdf = true;
        public bool IsWriteJdf = true;
        public string Comment;
        public Boolean NoBlankAdd;
        public bool IsPrePS
        {
            // True when any template path ends in ".jdf", compared case-insensitively (for
            // example, "a.JDF" gives ".jdf"). Any throws ArgumentNullException if Templates is
            // still null.
            get { return Templates.Any(o => System.IO.Path.GetExtension(o).ToLower() == ".jdf"); }
        }
        public BindingMethod Binding;
        public float[] OuterCreep;
        public float[] InnerCreep;
        public Impo.EdgeOption BleedMax;
        public float[] BleedVal;
        public float[] MoveOdd;
        public float[] MoveEven;        
        public String[] Templates;
        public float PreviewResolution;
        public int SignatureNum;
        public Dictionary<string, bool> CustomMarkPool;
        public List<bool> PageSeparation;
        public bool EmbedFont;
        public bool CheckPageSize;
        public float CheckTolerance;
        public int LineGroupNum;
        public bool IsZoomToFit;
        public bool AutoFitImpose;
        public bool AutoFitSurface;
    }
}
