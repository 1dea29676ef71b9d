using System.Web;


namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// Placement, rotation, transparency and colour for one page-number stamp on a sheet page.
    /// </summary>
    public class OtherNumberInfo
    {
        public int m_nPageIndex;		//加页码对应的印张页序号
        public int m_nRotate;			//页码图片旋转角度 90;180;270;0
        public string m_strCornor;		//页码位置 BL,TR,BM,TL,TM
        public float m_fXPos;			//页码X坐标：相对页码
        public float m_fYPos;			//页码Y坐标：相对页码
        public float m_fActualXPos;	    //实际X坐标 
        public float m_fActualYPos;	    //实际Y坐标
        public int m_ntransparency;				//页码是否透明 0不透明 1透明
        public int m_nR;				//颜色统计中颜色通道R
        public int m_nG;				//颜色统计中颜色通道G
        public int m_nB;				//颜色统计中颜色通道B
        public bool m_bFind;			//是否找到对应的打印页 放OTHERLABEL
    }
}
