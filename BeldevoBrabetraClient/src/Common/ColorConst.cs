/*
 * Returns the color-correction resource folder under the server root, with a trailing backslash so
 * file names append directly.
 */
using System;

namespace Beldevo.Brabetra.Client.Common
{
	/// <summary>
	/// ColorConst 的摘要说明。
	/// </summary>
	public class ColorConst
	{
        public static String GetColorCorrectionDir()
        {
            return ElecrocSvc.Instance.ServerRoot + "\\Resources\\Proof2\\ColorCorrection\\";
           
        }
	}
}
