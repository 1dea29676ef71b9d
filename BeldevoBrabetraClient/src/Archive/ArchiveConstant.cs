/*
 * Compile-time constants for two template names and the current archive edition and edition type;
 * the private constructor prevents instances.
 */
using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client.Archive
{
	public class ArchiveConstant
	{
		private ArchiveConstant() { }

		public const string Jtp_Template = "jtp_template";
		public const string Impose_Template = "impose_template";


		public const ArcFileEdition CurrentVersion = ArcFileEdition.Arc_46EN;
		public const EidtionType currentEidtionType = EidtionType.OEM;

	}
}
