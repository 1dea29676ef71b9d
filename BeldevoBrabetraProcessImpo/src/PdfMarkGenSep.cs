/*
 * Produces one PDF page per separation colour. Drawing calls are not executed when made; each is
 * stored as a delegate in _draw. Dispose then replays the whole list once for every entry in
 * SepColor, passing that entry's index, and starts a new page after each pass. During a pass the
 * colour setters reduce the current colour to the single component for that plate and use it as a
 * gray level, and set CanStroke and CanFill so later shapes paint only on plates where their
 * colour is present. After the base class has written the file, UpdatePageDict reopens it and tags
 * each page with PDF SeparationInfo naming its colorant, so every drawing call must come before
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using Beldevo.Brabetra.Impo;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Beldevo.Brabetra.Process.Impo
{
    public partial class PDFMarkGenSEP : PDFMarkGen, IGenerateAgent
    {
        /// <summary>
        /// Recorded drawing steps in call order. Arguments are captured by the closures when the
        /// call is made, and each delegate takes the index of the separation being replayed.
        /// </summary>
        private List<Action<int>> _draw;

        public PDFMarkGenSEP(string pathName, RectangleF box, string[] sepColor) : base(pathName, box)
        {
            SepColor = sepColor;
            _draw = new List<Action<int>>();
        }

        #region cmyk 拆分输出，
        public string[] SepColor { get; private set; }

        /// <summary>
        /// Per-plate switches read by the wrapped draw actions at replay time. Dispose resets both
        /// to false before each plate, so shapes drawn before any colour setter runs are skipped on
        /// every plate.
        /// </summary>
        private bool CanStroke
        {
            get;
            set;
        }

        private bool CanFill
        {
            get;
            set;
        }

        /// <summary>
        /// Defers the check: the flag is tested when the action is replayed, so the result depends
        /// on the last pen setter that ran earlier in the same pass.
        /// </summary>
        private Action<int> WrapStroke(Action<int> drawAction)
        {
            return (int inx) => { if (CanStroke)drawAction.Invoke(inx); };
        }

        private Action<int> WrapFill(Action<int> drawAction)
        {
            return (int inx) => { if (CanFill)drawAction.Invoke(inx); };
        }

        /// <summary>
        /// Case-insensitive linear search of SepColor; throws ArgumentOutOfRangeException when the
        /// name is not in the list.
        /// </summary>
        private int ColorInx(string name)
        {
            for (int i = 0; i < SepColor.Length; i++)
            {
                if (String.Compare(name, SepColor[i], true) == 0)
                    return i;
            }
            throw new ArgumentOutOfRangeException();
        }

        private bool IsColor(int inx, string name)
        {
            return String.Compare(SepColor[inx], name, true) == 0;
        }

        /// <summary>
        /// Picks the component matching the plate name, ignoring case. Example: with SepColor
        /// {"Cyan","Magenta","Yellow","Black","Spot1"} and values (0.2, 0.7, 0, 0), index 1 yields
        /// 0.7; index 4 matches none of the four names and yields -1, which callers treat as
        /// nothing to paint.
        /// </summary>
        private float SelectCMYK(int colorInx, float c, float m, float y, float k)
        {
            if (IsColor(colorInx, "Cyan"))
                return c;
            else if (IsColor(colorInx, "Magenta"))
                return m;
            else if (IsColor(colorInx, "Yellow"))
                return y;
            else if (IsColor(colorInx, "Black"))
                return k;
            return -1;
        }

        #endregion

        #region IGenerateAgent 成员

        public bool DrawTxt(RectangleF ClipRc, float fUnit, string str, bool bXCenter, bool bYCenter)
        {
            _draw.Add(WrapFill((inx) =>
            {
                Generator.DrawTxt(ClipRc, _font, _fontStyle, fUnit, isEmbedFont, str, bXCenter, bYCenter);
            }));   
			return true;
		}

		public bool DrawVertTxt(RectangleF ClipRc, float fUnit, string str, bool bCenter)
		{
			_draw.Add(WrapFill((inx) =>
				{
					Generator.DrawVertTxt(ClipRc, _font, _fontStyle, fUnit, isEmbedFont, str, bCenter);
				}));
			return true;
		}

		public bool DrawBackTxt(RectangleF ClipRc, float fUnit, string str)
		{
			_draw.Add(WrapFill((inx) =>
				{
					Generator.DrawBackTxt(ClipRc, _font, _fontStyle, fUnit, isEmbedFont, str);
				}));
			return true;
		}

		public bool DrawRc(PointF pLB, float fWidth, float fHeight)
		{
			_draw.Add(WrapStroke((inx) =>
				{
					Generator.DrawRc(pLB, fWidth, fHeight);
				}));
			return true;
		}

		public bool FillRc(PointF pLB, float fWidth, float fHeight)
		{
			_draw.Add(WrapFill((inx) =>
				{
					Generator.FillRc(pLB, fWidth, fHeight);
				}));
			return true;
		}

		public bool FillTrapezoidal(PointF pLB, float fBottomWidth, float fHeight, float fTopWidth)
		{
			_draw.Add(WrapFill((inx) =>
				{
					Generator.FillTrapezoidal(pLB, fBottomWidth, fHeight, fTopWidth);
				}));
			return true;
		}

		public bool DrawCircle(RectangleF bRc)
		{
			_draw.Add(WrapStroke((inx) =>
				{
					Generator.DrawCircle(bRc);
				}));
			return true;
		}

		public bool FillCircle(PointF CenterPt, float fRad)
		{
			_draw.Add(WrapFill((inx) =>
				{
					Generator.FillCircle(CenterPt, fRad);
				}));
			return true;
		}

		public bool DrawLine(PointF p1, PointF p2)
		{
			_draw.Add(WrapStroke((inx) =>
				{
					Generator.DrawLine(p1, p2);
				}));
			return true;
		}

		/// <summary>
		/// Unlike the other drawing calls, this one is not queued; it draws immediately, before any
		/// plate is replayed.
		/// </summary>
		public bool DrawImage( string strImgPath, RectangleF bRc)
		{
			if(!System.IO.File.Exists(strImgPath))
				return false;

			return Generator.DrawImage(strImgPath, bRc);
		}

		public void SetPenWidth(float fWidth)
		{
			_draw.Add((inx) =>
				{
					Generator.SetPenWidth(fWidth);
				});
		}

		/// <summary>
		/// A plain gray pen turns stroking on for every plate.
		/// </summary>
		public void SetPenColor(float all)
		{
			_draw.Add((inx) =>
				{
					CanStroke = true;
					Generator.SetPenGray(all);
				});
		}

		/// <summary>
		/// A component of exactly 0 still counts as present (0 &gt;= 0), so the stroke is drawn on
		/// that plate with gray 0; only the -1 from SelectCMYK suppresses it.
		/// </summary>
		public void SetPenCMYK(float C, float M, float Y, float K)
		{
			_draw.Add((inx) =>
				{
					float c = SelectCMYK(inx, C, M, Y, K);
					CanStroke = c >= 0;
					if (CanStroke)
						Generator.SetPenGray(c);
				});
		}

        public void SetGState(bool tag)
        {
            _draw.Add((inx) =>
                {
                    Generator.SetGState(tag);
                });
        }

		public void SetPenStyle(int dashType)
		{
			_draw.Add((inx) =>
				{
					Generator.SetPenStyle(dashType);
				});
		}

		public void SetBrushColor(float all)
		{
			_draw.Add((inx) =>
				{
					CanFill = true;
					Generator.SetBrushGray(all);
				});
		}

		public void SetBrushCMYK(float C, float M, float Y, float K)
		{
			_draw.Add((inx) =>
				{
					float c = SelectCMYK(inx, C, M, Y, K);
					CanFill = c >= 0;
					if (CanFill)
						Generator.SetBrushGray(c);
				});
		}

		public void SetTransForm(Matrix mx)
		{
			_draw.Add((inx) =>
				{
					Generator.SetTransForm(mx);
				});
		}

		public void SaveTransForm()
		{
			_draw.Add((inx) =>
				{
					Generator.Save();
				});
		}

		public void RestoreTransForm()
		{
			_draw.Add((inx) =>
				{
					Generator.Restore();
				});
		}

		public void BeginObj()
		{
		}

		public void EndObj()
		{
		}

		/// <summary>
		/// Stores the component values under the spot name, replacing any earlier entry with the
		/// same name.
		/// </summary>
		public void AddSpotColor(string name, float C, float M, float Y, float K)
		{
			Spots[name] = new[] { C, M, Y, K };
		}

		/// <summary>
		/// Stroking is enabled only on the plate whose name equals the spot name, and there the
		/// transfer value becomes the gray level.
		/// </summary>
		public void SetPenSpot(string name, float transfer)
		{
			_draw.Add((inx) =>
				{
					CanStroke = IsColor(inx, name);
					if (CanStroke)
						Generator.SetPenGray(transfer);
				});
		}

		public void SetBrushSpot(string name, float transfer)
		{
			_draw.Add((inx) =>
				{
					CanFill = IsColor(inx, name);
					if (CanFill)
						Generator.SetBrushGray(transfer);
				});
		}

		public bool IsSpotEmpty()
		{
			return false;
		}

		#endregion

		/// <summary>
		/// For each plate index L, flags are cleared and the full recorded list is replayed, so
		/// transform, width and save/restore steps run on every plate while coloured marks land
		/// only on matching plates.
		/// </summary>
		public override void Dispose()
		{
			for (int L = 0; L < SepColor.Length; L++)
			{
				CanStroke = false;
				CanFill = false;
				foreach (var d in _draw)
				{
					d.Invoke(L);
				}
				PDFDoc.NewPage();
			}
			// The base class is disposed first because UpdatePageDict reads the finished file back
			// from PathName.
			base.Dispose();
			UpdatePageDict();
		}

        /// <summary>
        /// Rewrites the output through a PdfStamper into PathName plus ".temp.pdf", then swaps that
        /// file in for the original. Each page gets a SeparationInfo dictionary whose Pages entry
        /// is the Kids array of the page's parent node and whose DeviceColorant is the matching
        /// plate name.
        /// </summary>
        private void UpdatePageDict()
        {
            string newtempFileName = PathName + ".temp.pdf";
            PdfReader reader = new PdfReader(PathName);
            PdfStamper stamper = new PdfStamper(reader, new FileStream(newtempFileName, FileMode.Create));
            try
            {
                PdfWriter writer = stamper.Writer;
                int n = reader.NumberOfPages;
                for (int i = 1; i <= n; i++)
                {
                    PdfDictionary pn = reader.GetPageN(i);
                    PdfIndirectReference parentRef = pn.GetAsIndirectObject(PdfName.Parent);
                    PdfDictionary parent = (PdfDictionary)(reader.GetPdfObject(parentRef.Number));
                    PdfArray kids = parent.GetAsArray(PdfName.Kids);
                    PdfDictionary ph = new PdfDictionary();
                    // Assumes page i was produced by plate i-1 of the Dispose loop; a file with
                    // more pages than SepColor entries would index past the array.
                    ph.Put(new PdfName("DeviceColorant"), new PdfString(SepColor[i - 1]));
                    ph.Put(PdfName.Pages, kids);
                    pn.Put(new PdfName("SeparationInfo"), ph);
                }
                stamper.Close();
                reader.Close();
            }
            finally
            {
                reader.Close();
                stamper.Close();
            }
            // Deleting before the move is required because File.Move does not overwrite an
            // existing target.
            System.IO.File.Delete(PathName);
            System.IO.File.Move(newtempFileName, PathName);
        }
    
    }
}
