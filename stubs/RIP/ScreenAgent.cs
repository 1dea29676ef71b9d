// Stand-in for ScreenAgent, the RIP's agent for marks and reports: the INI sections of a mark
// description, the spot and screening records it lists, and CMarkGen, its mark generator. The
// mark renderer cannot be had: CMarkGen writes no mark file and answers -1.
using System;
using System.Globalization;

namespace ScreenAgent
{
    /// <summary>The sections and keys of a mark description (INI).</summary>
    public static class MarkSectionInfo
    {
        public const string Global = "Global";
        public const string Standard = "Standard";
        public const string Additional = "Additional";

        public const string G_DeviceMode = "DeviceMode";
        public const string G_Box = "Box";
        public const string G_FontName = "FontName";
        public const string G_FontSize = "FontSize";

        public const string S_Enable = "Enable";
        public const string S_MarkInfo = "MarkInfo";

        public const string A_Enable = "Enable";
        public const string A_MarkPos = "MarkPos";
        public const string A_EnFileInfo = "EnFileInfo";
        public const string A_EnCurrentTime = "EnCurrentTime";
        public const string A_EnComments = "EnComments";
        public const string A_EnColorBar = "EnColorBar";
        public const string A_ColorbarBox = "ColorbarBox";
        public const string A_EnRipInfo = "EnRipInfo";
        public const string A_FileName = "FileName";
        public const string A_Comments = "Comments";
        public const string A_Seps = "Seps";
        public const string A_ComSpot = "ComSpot";
        public const string A_RipInfo = "RipInfo";
        public const string A_EnSrcFileInfo = "EnSrcFileInfo";
        public const string A_SrcFileInfo = "SrcFileInfo";
    }

    /// <summary>A spot colour of the colour bar: "name,C,M,Y,K".</summary>
    [Serializable]
    public class ComSpotComponent
    {
        public string SpotName { get; set; }
        public float C { get; set; }
        public float M { get; set; }
        public float Y { get; set; }
        public float K { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", SpotName, C, M, Y, K);
        }
    }

    /// <summary>The screening of a separation, as the mark text shows it: "pane,resolution,angle,shape,frequency,gray levels".</summary>
    [Serializable]
    public class RipInfoComponent
    {
        public string PaneName { get; set; }
        public string Resolution { get; set; }
        public string DotAngle { get; set; }
        public string DotShape { get; set; }
        public string DotFrequency { get; set; }
        public string GrayscaleLevel { get; set; }

        public override string ToString()
        {
            return string.Join(",", new[] { PaneName, Resolution, DotAngle, DotShape, DotFrequency, GrayscaleLevel });
        }
    }

    /// <summary>The mark generator, which makes the mark file of a mark description.</summary>
    public class CMarkGen
    {
        /// <summary>
        /// 0 when the marks are written. The mark renderer cannot be had: it writes no file and
        /// answers -1.
        /// </summary>
        public int GenerateMark(string markInfo, string markFile)
        {
            return -1;
        }
    }
}
