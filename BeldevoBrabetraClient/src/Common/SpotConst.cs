/*
 * Holds spot-rule file extensions and builds spot resource folders under the server root, each
 * ending in a backslash so a file name can be appended. GetProofSpotTableDir and GetSpotColor
 * return the same folder.
 */
using System;

namespace Beldevo.Brabetra.Client.Common
{
	/// <summary>
	/// SpotConst 的摘要说明。
	/// </summary>
	public class SpotConst
	{
        public const String OUTPUT_SPOTRULE_POSTFIX  = ".spt";
        public const String ZIP_SPOTRULE_POSTFIX = ".sptz";
        public const String PROOF_SPOTTABLE_POSTFIX = ".pspt";

        public static String GetSpotRuleDir()
        {
            return ElecrocSvc.Instance.ServerRoot + "\\Resources\\SpotcolorRules\\";
        }

        public static String GetProofSpotTableDir()
        {
            return ElecrocSvc.Instance.ServerRoot + "\\Resources\\Spots\\";
        }

        public static String GetSpotColor()
        {
            return ElecrocSvc.Instance.ServerRoot + "\\Resources\\Spots\\";
        }
    }
}
