/*
 * Implements the IGenerateAgent drawing calls by forwarding each one straight to the inherited
 * Generator, so shapes, text, colours and transforms reach the output in a single pass in the
 * order they are called. The drawing methods return true once the forward is made, except
 * DrawImage, which checks the image file first. Spot colours are looked up by name in the
 * inherited Spots collection at the moment a pen or brush is set.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using Beldevo.Brabetra.Impo;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Beldevo.Brabetra.Process.Impo
{
    public partial class PDFMarkGenCOM : PDFMarkGen, IGenerateAgent
    {
        public PDFMarkGenCOM(string pathName, RectangleF box) : base (pathName, box)
        {
            
        }

        #region IGenerateAgent 成员

        /// <summary>
        /// Returns true unconditionally; any failure inside Generator.DrawTxt shows up only as an
        /// exception, not as a false result.
        /// </summary>
        public bool DrawTxt(RectangleF ClipRc, float fUnit, string str, bool bXCenter, bool bYCenter)
        {
			Generator.DrawTxt(ClipRc, _font, _fontStyle, fUnit, isEmbedFont, str, bXCenter, bYCenter);
			return true;
		}

		public bool DrawVertTxt(RectangleF ClipRc, float fUnit, string str, bool bCenter)
		{
            Generator.DrawVertTxt(ClipRc, _font, _fontStyle, fUnit, isEmbedFont, str, bCenter);
			return true;
		}

		public bool DrawBackTxt(RectangleF ClipRc, float fUnit, string str)
		{
            Generator.DrawBackTxt(ClipRc, _font, _fontStyle, fUnit, isEmbedFont, str);
			return true;
		}

		public bool DrawRc(PointF pLB, float fWidth, float fHeight)
		{
            Generator.DrawRc(pLB, fWidth, fHeight);
			return true;
		}

		public bool FillRc(PointF pLB, float fWidth, float fHeight)
		{
            Generator.FillRc(pLB, fWidth, fHeight);
			return true;
		}

		public bool FillTrapezoidal(PointF pLB, float fBottomWidth, float fHeight, float fTopWidth)
		{
            Generator.FillTrapezoidal(pLB, fBottomWidth, fHeight, fTopWidth);
			return true;
		}

		public bool DrawCircle(RectangleF r)
		{
			Generator.DrawCircle(r);
			return true;
		}

		public bool FillCircle(PointF org, float fRad)
		{
			Generator.FillCircle(org,fRad);
			return true;
		}

		public bool DrawLine(PointF p1, PointF p2)
		{
            Generator.DrawLine(p1,p2);
			return true;
		}

		/// <summary>
		/// Returns false without drawing when the path does not exist on disk; otherwise the result
		/// of Generator.DrawImage is passed through.
		/// </summary>
		public bool DrawImage(string strImgPath, RectangleF bRc)
		{
			if(!System.IO.File.Exists(strImgPath))
				return false;

			return Generator.DrawImage(strImgPath, bRc);
		}

		public void SetPenWidth(float fWidth)
		{
			Generator.SetPenWidth(fWidth);
		}

		public void SetPenColor(float all)
		{
			Generator.SetPenColor(all);
		}

		public void SetPenCMYK(float C, float M, float Y, float K)
		{
			Generator.SetPenCMYK(C, M, Y, K);
		}

        public void SetGState(bool tag)
        {
            Generator.SetGState(tag);
        }

		public void SetPenStyle(int dashType)
		{
		}

		public void SetBrushColor(float all)
		{
			Generator.SetBrushColor(all);
		}

		public void SetBrushCMYK(float C, float M, float Y, float K)
		{
			Generator.SetBrushCMYK(C, M, Y, K);
		}

		public void SetTransForm(Matrix mx)
		{
			Generator.SetTransForm(mx);
		}

		/// <summary>
		/// Maps onto Generator.Save, and RestoreTransForm maps onto Generator.Restore, so callers
		/// must balance each save with a restore around any SetTransForm they want undone.
		/// </summary>
		public void SaveTransForm()
		{
			Generator.Save();
		}

		public void RestoreTransForm()
		{
			Generator.Restore();
		}

		public void BeginObj()
		{
		}

		public void EndObj()
		{
		}

		public void AddSpotColor(string name, float C, float M, float Y, float K)
		{
		}

		/// <summary>
		/// The component array for the spot is fetched by name from Spots and handed over together
		/// with the tint, so the name must already be present there when this is called.
		/// </summary>
		public void SetPenSpot(string name, float val)
		{
			float[] c = Spots[name];
			Generator.SetPenSpot(name, val,c);
		}

		public void SetBrushSpot(string name, float val)
		{
			float[] c = Spots[name];
			Generator.SetBrushSpot(name, val, c);
		}

		/// <summary>
		/// Always reports false.
		/// </summary>
		public bool IsSpotEmpty()
		{
			return false;
		}

		#endregion
    }
}
