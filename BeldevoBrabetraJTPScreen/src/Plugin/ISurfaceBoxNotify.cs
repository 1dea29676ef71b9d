/*
 * COM callback through which the CIP side reports bounding boxes. Each call passes exactly four
 * floats, marshalled as a fixed-size array: one call for the surface box and one for PEP.
 */
using System;
using System.Runtime.InteropServices;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    /// <summary>
    /// 与 Cip 的接口
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("24C9774B-B3C9-45f0-90ED-CA8F3D841D51")]
    interface ISurfaceBoxNotify
    {
        void ReportBBox([In, MarshalAs (UnmanagedType.LPArray, SizeConst=4)]float[] bbox);
        void ReportPEPBBox([In, MarshalAs (UnmanagedType.LPArray, SizeConst=4)] float[] bbox);
    }
}
