/*
 * The base for page creep. Reset copies the start offsets csx/csy into initx/inity and stores the
 * page count. Creep then derives each page's offset from these values, taking off cx/cy for each
 * page pair counted from the nearer end of the sequence. Subclasses decide when Reset runs.
 */
using System.Drawing;

namespace Beldevo.Brabetra.Impo.Render
{
	public abstract class CreepBase : IPageCreep
	{
        #region IPageCreep 成员
        public abstract void NewSignature(int SigNo, int cSheet, int[] Page);
        public abstract void NewSheet(int SheetID);
        public abstract void Init(int cSheet, int cPage);

        public virtual System.Drawing.PointF Creep(int PageNo)
        {
            int tem = PageNo;
            // Pages in the second half are counted from the end. For example, with 8 pages, page 5
            // gives 2 and then 1 pair, so X becomes -(initx - cx) because 5 is odd.
            if (PageNo >= FPageCount / 2) tem = FPageCount - PageNo - 1;
            tem /= 2;

            float addX = tem * cx;
            float addY = tem * cy;

            addX = initx - addX;
            addY = inity - addY;

            if ((PageNo & 1) != 0)
            {
                addX = -addX;
            }
            return new PointF(addX, addY);
        }

        #endregion

		public float cx;
		public float cy;

        #region 私有变量
        public float csx;		//CreepStart
		public float csy;
				
		protected float initx;
		protected float inity;

		protected int FSheet;		// 当前第几个 面
		protected int FPageCount;	// 总页数
        #endregion

        #region 保护函数
        protected void Reset(int cSheet, int cPage)
		{
			initx = csx;
			inity = csy;
			FSheet = -1;
			FPageCount = cPage;
		}
        #endregion

        #region 构造函数
        protected CreepBase()
		{
		}
        #endregion
    }
}
