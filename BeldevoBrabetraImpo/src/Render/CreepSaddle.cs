/*
 * Resets creep only in Init. NewSheet stores the given sheet index, and NewSignature does nothing.
 */
namespace Beldevo.Brabetra.Impo.Render
{
	public class CreepSaddle : CreepBase
	{
		public override void NewSignature(int SigNo, int cSheet, int[] Page)
		{
        }

		public override void NewSheet(int SheetID)
		{
			FSheet = SheetID;
		}

		public override void Init(int cSheet, int PageCount)
		{
			Reset(cSheet, PageCount);
		}

	}
}
