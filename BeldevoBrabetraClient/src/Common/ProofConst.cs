/*
 * Reads the proof setup folder once from the local-machine registry on first use of the class, and
 * builds the drivers folder path from it.
 */
using System;
using Microsoft.Win32;

namespace Beldevo.Brabetra.Client.Common
{
	/// <summary>
	/// ProofConst 的摘要说明。
	/// </summary>
	public class ProofConst
	{
		private static readonly String proofSetupDir;
		
		static ProofConst()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Elecroc");
			proofSetupDir = (String)key.GetValue("PostProof_SetupDir");
			key.Close(); 
		}

		public static String GetProofDriversDir()
		{
			return proofSetupDir + @"\Drivers";
		}
	}
}
