/*
 * Holds one page-number bitmap with its bottom-left drawing position and its pixel size.
 */
using System.Web;
using System.Drawing;


namespace Beldevo.Brabetra.Client
{
    public class NumberDrawInfo
    {
        public Bitmap	m_bmpNumber;//数字图片
        public float	m_fX;//数字左下角x
        public float	m_fY;//数字左下角y
        public int		m_nWidth;//数字图片宽度
        public int		m_nHeight;//数字图片高度
    }
   
}
