/*
 * Holds the settings for one barcode: its text, bitmap size, displayed text, font, resolution,
 * check-sum and text-display options, text position and generation type.
 */
using System.Runtime.InteropServices;

namespace Beldevo.Brabetra.Impo
{
    public struct BarCode_Paramater
    {
        public string strText;
        public float nBmpWidth;
        public float nBmpHeight;
        public string strTextShow;
        public float nFontSize;
        public float nTextHeight;
        public float fxDpi;
        public float fyDpi;
        /// <summary>
        /// When the struct is marshalled, each of the three bool fields takes one byte instead of
        /// the four-byte default.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool bCheckSum;
        [MarshalAs(UnmanagedType.I1)]
        public bool bShowText;
        [MarshalAs(UnmanagedType.I1)]
        public bool bRealShowText;
        public string strFontStyle;
        public ShowTextPosition eShowTextPosition;
        public BarcodeGenType barcodeGenType;
    }
}
