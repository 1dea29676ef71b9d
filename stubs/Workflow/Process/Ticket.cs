// Stand-in for the workflow engine's RIP ticket (Beldevo.Workflow.Process.RIP.Ticket): the RIP
// parameters are a dictionary of sections (device, prepress, design, compression, printer) keyed
// by RipDictKey, which the engine would write out as the ticket text; and the screening read from
// a JDF ScreenSelector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Beldevo.Workflow.Process.RIP.Ticket
{
    /// <summary>
    /// The keys of the RIP parameters. Names that stand for the same entry are aliases of one
    /// value; the colorant names are the separation names of the JDF.
    /// </summary>
    public enum RipDictKey
    {
        // sections
        Device,
        PrePress,
        Design,
        Compression,
        Printer,
        OverrideParameters,

        // device
        DevicePageSize,
        DeviceSize = DevicePageSize,
        Size = DevicePageSize,
        DevicePageResolution,
        DeviceBitsPerPixel,
        DevicePageColor,
        DevicePageHandleOtherSpot,
        DevicePageColorsConvert,
        DevicePageColorSequence,
        COMPONENTS = DevicePageColorSequence,
        DeviceTransfer,
        DeviceScreen,
        DeviceScreenType,
        DeviceScreenGray,
        DeviceScreenRuling,
        DeviceScreenAngle,
        DeviceScreenLucky8AngleSDLevels,
        DeviceScreenFmPointSize,
        DeviceScreenSepName,
        SpotSeprationScreenlist,
        PageScales,
        image_scale = PageScales,
        LockedKeys,
        SepAngle,
        CMMInfo,
        ChineseFontInfo,
        TrapInfo,

        // prepress: the sheet box and its pages
        PageBBox,
        OverBox,
        Pages,
        PathName,
        PageNo,
        Components,
        ContentBBox,
        Transparency,

        // design, compression, printer
        FinalScale,
        ColorCompress,
        Angle,

        // colorants
        Cyan,
        Magenta,
        Yellow,
        Black,
        Orange,
        Green,
        Blue,
        Red,
        Gray,
    }

    public enum RipColorMode
    {
        RIP_TIFF_Auto = 0,
        RIP_TIFF_GRAY = 1,
        Gray = RIP_TIFF_GRAY,
        RIP_TIFF_RGB = 2,
        RIP_TIFF_CMYK = 3,
        CMYK = RIP_TIFF_CMYK,
        /// <summary>The device's own colorants (COMPONENTS).</summary>
        Comps = 4,
        /// <summary>CMYK with Orange, Green and Blue.</summary>
        HiFi = 5,
    }

    /// <summary>The RIP parameters, over their raw dictionary.</summary>
    [Serializable]
    public class RipDict
    {
        public RipDict(IDictionary raw)
        {
            RawDict = raw;
        }

        public IDictionary RawDict { get; private set; }

        public object this[object key]
        {
            get { return RawDict[key]; }
            set { RawDict[key] = value; }
        }

        public DeviceDict DeviceDict()
        {
            lock (RawDict.SyncRoot)
            {
                var device = RawDict[RipDictKey.Device] as IDictionary;
                if (device == null)
                    RawDict[RipDictKey.Device] = device = new Hashtable();
                return new DeviceDict(device);
            }
        }

        /// <summary>Empty parameters: the sections, a final scale of 1 and no colour compression.</summary>
        public static IDictionary NewRaw()
        {
            return new Hashtable
            {
                { RipDictKey.Device, new Hashtable() },
                { RipDictKey.PrePress, new Hashtable() },
                { RipDictKey.Design, new Hashtable { { RipDictKey.FinalScale, new float[] { 1, 1 } } } },
                { RipDictKey.Compression, new Hashtable { { RipDictKey.ColorCompress, new Hashtable() } } },
                { RipDictKey.Printer, new Hashtable() },
            };
        }
    }

    /// <summary>The device section of the RIP parameters.</summary>
    [Serializable]
    public class DeviceDict
    {
        public DeviceDict(IDictionary raw)
        {
            RawDict = raw;
        }

        public IDictionary RawDict { get; private set; }

        public object this[object key]
        {
            get { return RawDict[key]; }
            set { RawDict[key] = value; }
        }

        public RipColorMode ColorMode()
        {
            object mode = RawDict[RipDictKey.DevicePageColor];
            return mode == null ? RipColorMode.RIP_TIFF_Auto : (RipColorMode)mode;
        }

        /// <summary>The resolution, X then Y.</summary>
        public float[] ResXY()
        {
            return (float[])RawDict[RipDictKey.DevicePageResolution];
        }

        /// <summary>How each spot is put out, keyed "(name)"; "(OtherSpotsInJob)" holds the rule of the others.</summary>
        public IDictionary SpotOutputControl()
        {
            lock (RawDict.SyncRoot)
            {
                var table = RawDict[RipDictKey.DevicePageColorsConvert] as IDictionary;
                if (table == null)
                    RawDict[RipDictKey.DevicePageColorsConvert] = table = new Hashtable();
                return table;
            }
        }
    }

    public static class RipDictHelper
    {
        /// <summary>The RIP parameters of a run.</summary>
        public static RipDict RipDict(this ContextDict context)
        {
            return new RipDict((IDictionary)context[typeof(RipDict)]);
        }
    }

    /// <summary>The screening of one separation.</summary>
    [Serializable]
    public struct ScreenInfo
    {
        /// <summary>The separation; "Default spot" for the spots that have no screening of their own.</summary>
        public string Pane;
        /// <summary>The screening family (dot type) name.</summary>
        public string Type;
        /// <summary>Lines per inch, -1 when not given.</summary>
        public int Frequency;
        /// <summary>Degrees, -1 when not given.</summary>
        public float Angle;
        public int GrayLevel;
        /// <summary>The FM dot size.</summary>
        public float FMPointSize;
        /// <summary>The FAM2 dot sizes of low and high density.</summary>
        public float DotSizeLD;
        public float DotSizeHD;
    }

    public static class ParseScreenInfo
    {
        /// <summary>The angles that Lucky8 spots take in turn.</summary>
        public static readonly float[] SpotFmMap = { 15, 75, 0, 45, 30, 60, 90, 105 };

        /// <summary>
        /// Reads a ScreenSelector (its Separation) or a SpotColorSelector (its spotSeparation):
        /// ScreeningFamily, Frequency, Angle, FZ_GrayscaleLevel (1024 when not given),
        /// FZ_FrequencyPointSize, FZ_LowDensityDotSize and FZ_HighDensityDotSize.
        /// </summary>
        public static ScreenInfo Parse(XmlElement e)
        {
            string pane = e.HasAttribute("Separation") ? e.GetAttribute("Separation") : e.GetAttribute("spotSeparation");
            return new ScreenInfo
            {
                Pane = pane,
                Type = e.GetAttribute("ScreeningFamily"),
                Frequency = (int)Math.Round(Number(e, "Frequency", -1)),
                Angle = Number(e, "Angle", -1),
                GrayLevel = (int)Number(e, "FZ_GrayscaleLevel", 1024),
                FMPointSize = Number(e, "FZ_FrequencyPointSize", 0),
                DotSizeLD = Number(e, "FZ_LowDensityDotSize", 0),
                DotSizeHD = Number(e, "FZ_HighDensityDotSize", 0),
            };
        }

        static float Number(XmlElement e, string name, float def)
        {
            float val;
            return float.TryParse(e.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out val) ? val : def;
        }
    }
}

namespace Beldevo.Workflow.Process.RIP
{
    /// <summary>Copies the RIP parameters.</summary>
    public static class DictString
    {
        /// <summary>A deep copy: dictionaries, lists and arrays are copied, other values shared.</summary>
        public static IDictionary CloneDict(IDictionary dict)
        {
            var copy = new Hashtable();
            foreach (DictionaryEntry e in dict)
                copy[e.Key] = CloneValue(e.Value);
            return copy;
        }

        static object CloneValue(object value)
        {
            if (value is IDictionary)
                return CloneDict((IDictionary)value);
            var array = value as Array;
            if (array != null)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CloneValue(array.GetValue(i)), i);
                return copy;
            }
            var list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                    copy.Add(CloneValue(item));
                return copy;
            }
            return value;
        }
    }

    /// <summary>Whether the sheet is fitted to the device's page.</summary>
    [Serializable]
    public struct DeviceFitToPage
    {
        public bool FitToPage;
    }
}
