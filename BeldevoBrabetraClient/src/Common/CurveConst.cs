/*
 * Holds the file extensions and type names for curve files, and builds the server folders they
 * live in. Each path ends in a backslash so a file name can be appended directly. GetCurvePath
 * picks a folder by device ID: three reserved negative IDs map to the shared Tone, Press and
 * ProofTone folders, and any other ID maps to a per-device calibration folder.
 */
using System;
using System.Text;

namespace Beldevo.Brabetra.Client.Common
{
	/// <summary>
	/// CurveConst 的摘要说明。
	/// </summary>
	public class CurveConst
	{
        public const String CURVE_FILE_POSTFIX = ".crv";
        public const String PROOF_CURVE_FILE_POSTFIX = ".pcrv";

        public const String DIGITAL_CURVE_FILE_POSTFIX = ".crv";
        public const String DIGITAL_CURVE_DUV_FORMAT = ".duv";
        public const String DIGITAL_CALIB_FILE_POSTFIX = ".luv";

        public const String CMF_FILE_POSTFIX = ".cmf";

        public const String SPOT_FILE_POSTFIX = ".spt";

        public const String CALIBRATION = "CALIBRATION_CURVE";

        public const String PRESS = "PRESS_CURVE";

        public const String TONE = "TONE_CURVE";

        public const String PROOF_TONE_CMYK = "PROOF_TONE_CMYK";
        public const String PROOF_TONE_SPOT = "PROOF_TONE_SPOT";

        /// <summary>
        /// These are the reserved IDs that GetCurvePath compares against; a real device ID must
        /// differ from all three to reach the Calibration branch.
        /// </summary>
        public const int TONE_ID = -2;
        public const int PRESS_ID = -3;
        public const int PROOF_TONE_ID = -4;

        public static String GetCurvePath(int deviceID, String colorMode)
        {
            StringBuilder url = new StringBuilder(ElecrocSvc.Instance.ServerRoot + "\\Resources\\Curve\\");
            if (deviceID == CurveConst.TONE_ID)
            {
                url.Append("Tone\\" + colorMode + "\\");
            }
            else if (deviceID == CurveConst.PRESS_ID)
            {
                url.Append("Press\\" + colorMode + "\\");
            }
            else if (deviceID == CurveConst.PROOF_TONE_ID)
            {
                url.Append("ProofTone\\" + colorMode + "\\");
            }
            else
            {
                // Example: deviceID 7 with colorMode "CMYK" gives
                // ServerRoot\Resources\Curve\Calibration\7\CMYK\; a negative ID other than the
                // three reserved ones also lands here.
                url.Append("Calibration\\" + deviceID + "\\" + colorMode + "\\");
            }

            return url.ToString();
        }

        public static String GetProofToneCurveDir(String curveType)
        {
            // Any value other than PROOF_TONE_CMYK, including PROOF_TONE_SPOT and null, selects
            // the Spot folder.
            String typeDir = curveType == PROOF_TONE_CMYK ? "CMYK" : "Spot";

            return ElecrocSvc.Instance.ServerRoot + "\\Resources\\Proof2\\ToneCurve\\" + typeDir + "\\";
        }

        public static String GetDigiCurveDir()
        {
            return ElecrocSvc.Instance.ServerRoot + "\\Resources\\DigiCurve\\";
        }

        public static String GetDigiCalibDir()
        {
            return ElecrocSvc.Instance.ServerRoot + "\\Resources\\DigiCalib\\";
        }

        public static String GetTicketDir()
        {
            return ElecrocSvc.Instance.ServerRoot + "\\jt\\";
        }
    }
}
