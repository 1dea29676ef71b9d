/*
 * Default run state: it holds whether the back side is being laid out, the current sheet and
 * signature indexes and a job layout path, and it answers layout queries with virtual defaults
 * that subclasses can override. Callers such as TFreePage read isBack and query Bleed, PageBBox
 * and PageOffset for each page.
 */
using System.Drawing;
using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
    public class CDefRunState : IRunState
    {

        private bool _back;
        private int _sheetID;
        private int _sigID;

        /// <summary>
        /// Starts on the front side at sheet and signature index 0. JobLayOutPath stays null until
        /// it is set.
        /// </summary>
        public CDefRunState()
        {
            _back = false;
            _sheetID = _sigID = 0;
        }

        public bool isBack
        {
            get { return _back; }
            set { _back = value; }
        }

        private string _jobLayOutPath;

        public string JobLayOutPath
        {
            get { return _jobLayOutPath; }
            set { _jobLayOutPath = value; }
        }
        

        public int SignatureInx
        {
            get { return _sigID; }
            set { _sigID = value; }
        }

        public int SheetInx
        {
            get { return _sheetID; }
            set { _sheetID = value; }
        }

        /// <summary>
        /// The default ignores partName and maps a template number straight to the same page
        /// number.
        /// </summary>
        public virtual int PageNo(int TemplateNo, string partName)
        {
            return TemplateNo;
        }

        /// <summary>
        /// The box sits at the origin with the page size as width and height, so a 595 by 842 page
        /// gives (0, 0, 595, 842).
        /// </summary>
        public virtual RectangleF PageBBox(IPage page)
        {
            float[] f = new float[4];
	        f[0]=f[1]=0;
	        f[2]=page.PageSize.Width;
	        f[3]=page.PageSize.Height;
            return new RectangleF(f[0], f[1], f[2], f[3]);
        }

        /// <summary>
        /// Reports zero bleed on every edge but flags Left. TFreePage.LocalRect then takes the left
        /// bleed from the page's BleedLeft property instead of zero.
        /// </summary>
        public virtual EdgeOption Bleed(IPage page, out RectangleF val)
        {
  	        float[] bleed=new float[4];

            for (int i = 0; i < 4; i++)
                bleed[i] = 0; 
            val = new RectangleF(bleed[0], bleed[1], bleed[2], bleed[3]);

            return EdgeOption.Left;
        }

        public virtual PointF PageOffset(IPage page)
        { 
            float x = 0;
            float y = 0;
            return new PointF(x, y);
        }

        /// <summary>
        /// Ignores the property bag and always gives a 72 by 72 box at the origin.
        /// </summary>
        public virtual RectangleF MarkBBox(IPropBag prop)
        {
	        float[] b=new float[4];
	        b[0]=b[1]=0;
	        b[2]=b[3]=72;
            return new RectangleF(b[0], b[1], b[2], b[3]);

        }

    }
}
