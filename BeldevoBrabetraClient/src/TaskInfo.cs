/*
 * Data holders for an imposed sheet surface and the pages placed on it. A SurfaceInfo owns a list
 * of PageInfo entries, and each entry carries that page's CTM, clip path and clip box.
 */
using System.Collections.Generic;
using System.Web;

namespace Beldevo.Brabetra.Client
{
   public class PageInfo
   {
        public string m_actualName;//页的实名（主要用于面数统计）
        public int m_nPageInx; //页码（输入PDF中的第nPageInx页）
        public int m_nOrd; //ORD号（PDF参数）
        public float[] m_imposeCtm; //CTM矩阵（PDF参数）
        public float[] m_ClipPath; //自建页面裁剪路径
        public float[] m_ClipBBox; //剪裁包围盒，构建页边界，用于后续检测页位置。
        public bool m_bBlank; //是否是空白页
   }
   /**
    * m_surCtm 表示的是整个印张纸的coor位置
    * 印刷页CTM矩阵与印张纸coor位置一起构成对应印刷页实际印刷位置
    */
   public class SurfaceInfo
   {
        public int m_nPageInx; //印刷页数
        public int m_nCount;    /**<
         页数：1版面信息有多少页，EURO为1。2撞凯版面时为撞凯页数 
        */
        public float[] m_surfaceBBox; //印张边界
        public float[] m_surCtm; //父印张的CTM
        public bool m_bFront; //印张正反面，1为正面
        public string m_strSheet; //印张名
        public string m_strSignature; //书帖名
		
		/// <summary>
		/// This list is not created here, so it stays null until a caller assigns it.
		/// </summary>
		public List<PageInfo> m_PageList;
   }
}
