using System.Web;


namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// One PDF page from the resource database, joined to front-end pages through m_nSubmitInx.
    /// </summary>
    public class PDFInfoInResDB
    {
        public int m_nPageNo;		    //PDF中的第几页m_nPageNo
        public int m_nSubmitInx;		//对应与PageInfoInFrontDB中SubmitInx相同
        public int m_nResType;		    //3  PDF 放imposetemplate中 判断当前页面是否缺失/5插入pdf放OTHERLABEL
        public float[] m_fBBox;        //用于判断拼大版后pdf是否超出边界
        public bool m_bImpose;		    //是否拼版 放imposetemplate中
        public bool m_bBlank;		    //是否空白页/非文本域 
        public string m_strPdfPath;	    //pdf文件路径 
        public string m_strActualPreName; //待印版实名
    }
}
