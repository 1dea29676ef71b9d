/*
 * Resets creep on each new signature with that signature's page count. It remembers the first
 * mapped page and makes page numbers relative to it before the base calculation.
 */
namespace Beldevo.Brabetra.Impo.Render
{
	public class CreepPerfect : CreepBase
	{
        #region CreepBase
        public override void NewSignature(int SigNo, int cSheet, int[] Page)
		{
            FFirstPage = Page[0];
            Reset(cSheet, Page.Length);
        }

        public override void NewSheet(int SheetID)
		{
            // Reset leaves FSheet at -1, so the first sheet becomes 0.
            FSheet++;
        }

        public override System.Drawing.PointF  Creep(int PageNo)
        {
            return base.Creep(PageNo - FFirstPage); ;
        }


        public override void Init(int cSheet, int PageCount)
		{
		}
        #endregion

        #region 私有变量

        protected int FFirstPage;	// 该 插页组的第一个码
        #endregion



    }
}
