/*
 * Option enums for imposition type, binding, duplex turning and page alignment, plus a COM
 * interface identified by its GUID. Several members are aliases that share another member's value,
 * so they compare equal and cannot be told apart at run time.
 */
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.JTP.SimpleJTP.Impose;
using System;
using System.Runtime.InteropServices;
using Beldevo.Brabetra.Stock;
using Beldevo.Workflow.Execute;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    [ComImport, Guid("FBB211CB-9FC4-4dbc-A5BC-3C0283BA2639"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPDFMergeSheetLevel
    {
        /// <summary>
        /// bH is passed by reference so the COM implementation can write its result back.
        /// </summary>
        void ReportValid(float fParamW, float fParamH, int type, ref Boolean bH);
    }
    public enum ImposeType
    {
        Stacking,
        Booklet,
        None = Stacking
    }
    public enum BindingDirection
    {
        Left,
        Right,
        Top
    }
    public enum DoubleFace
    {
        None=0,
        LongSideTurn=1,
        ShortSideTurn=2,
        Simple = None
    }
    public enum BindingMethod
    {
        PerfectBound = 0,
        SaddleStitch,
        LineSaddleStitch,
        StackStich,
        InflexedStitch,
        StackAndSaddleStich,
        // The names the imposition and the booklet give perfect binding.
        Perfect = PerfectBound,
        LeftStitch = PerfectBound
    }
    public enum PageAlignment
    {
        Center,
        AlignToSpine
    }
    /// <summary>The page alignments as the booklet template generator names them.</summary>
    public static class Alignment
    {
        public const PageAlignment Center = PageAlignment.Center;
    }
    
}
