/*
 * Draws marks, text, shapes and images onto a GDI+ Graphics set in Canvas, with colours given in
 * CMYK. Callers first set the pen, brush and font through the Set methods, then call the Draw/Fill
 * methods, which all read that shared pen, brush and font state. Spot colours are looked up by
 * name in Spots and scaled by a tint value. When gstate is on, they combine with a running CMYK
 * held in gc, gm, gy and gk. The text methods and DrawImage mirror their output vertically inside
 * a graphics container, so the caller's transform is restored afterwards.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Beldevo.Brabetra.Impo;
using System.Drawing;

namespace Beldevo.Brabetra.Process.Impo
{
    public class DrawMark : IGenerateAgent, IDisposable
    {
        #region ************* private fiedls *************
        /// <summary>
        /// Set by SetGState: while true, spot colours are merged into gc..gk by per-channel maximum
        /// instead of replacing the colour outright.
        /// </summary>
        bool gstate;
        /// <summary>
        /// Running CMYK: SetPenCMYK sets these four, and the spot setters only raise them while
        /// gstate is true; SetBrushCMYK leaves them unchanged.
        /// </summary>
        float gc;
        float gm;
        float gy;
        float gk;
        /// <summary>
        /// Starts as Regular (the enum's zero value) until SetFont with a style changes it.
        /// </summary>
        System.Drawing.FontStyle fontStyle;
        #endregion


        #region ************* public fiedls *************
        public Graphics Canvas { get; set; }
        /// <summary>
        /// Maps a spot name to {C, M, Y, K}. It must be assigned before any spot call; AddSpotColor
        /// adds or overwrites entries in it.
        /// </summary>
        public Dictionary<string, float[]> Spots { get; set; }

        #endregion


        #region ************* private methods *************

        /// <summary>
        /// Each RGB channel is 255 times (1 minus the larger of its CMY ink and K), rounded by
        /// adding 0.5 before truncating. For example, c = 0.2 and k = 0.5 give (1 - 0.5) * 255 +
        /// 0.5 = 128 for red.
        /// </summary>
        Color CMYK2RGB(float c, float m, float y, float k)
        {
            int r, g, b;
            r = (int)((1 - Math.Max(c, k)) * 255 + 0.5);
            g = (int)((1 - Math.Max(m, k)) * 255 + 0.5);
            b = (int)((1 - Math.Max(y, k)) * 255 + 0.5);
            // Inks above 1 drive a channel negative and are clamped to 0 here. There is no upper
            // clamp, so inputs must not be below 0, or Color.FromArgb gets a value over 255 and
            // throws.
            if (r < 0)
            {
                r = 0;
            }
            if (g < 0)
            {
                g = 0;
            }
            if (b < 0)
            {
                b = 0;
            }
            Color color = Color.FromArgb(r, g, b);
            return color;
        }
        #endregion


        #region ************* IGenerateAgent *************

        /// <summary>
        /// Pen and brush are shared by every drawing call and keep their colour and width between
        /// calls until a Set method changes them.
        /// </summary>
        Pen _pen = new Pen(Color.Black, 0.3f);
        SolidBrush _brush = new SolidBrush(Color.White);
        /// <summary>
        /// Holds containers opened by SaveTransForm; 6 is only the initial capacity.
        /// </summary>
        Stack<System.Drawing.Drawing2D.GraphicsContainer> _save =
            new Stack<System.Drawing.Drawing2D.GraphicsContainer>(6);
        /// <summary>
        /// Keys are lower-case because SetFont lowercases its argument before the lookup.
        /// </summary>
        public Dictionary<string, string> Fonts = new Dictionary<string, string>
        {
            {"simsun", "SimSun"},
            {"simhei", "SimHei"},
            {"tahoma", "Tahoma"},
            {"batang", "Batang"},
            {"mingliu", "MingLiu"},
            {"ms gothic", "MS Gothic"}
        };
        String _font = "SimSun";
        /// <summary>
        /// An unknown name leaves the current font unchanged, and a null name throws on ToLower.
        /// </summary>
        public void SetFont(String font)
        {
            if (Fonts.ContainsKey(font.ToLower()))
            {
                _font = Fonts[font.ToLower()];
            }
        }

        public void SetFont(String font, Beldevo.Brabetra.Impo.FontStyle fontStyle)
        {
            if (Fonts.ContainsKey(font.ToLower()))
            {
                _font = Fonts[font.ToLower()];
            }
            // Any style other than Regular or Bold leaves the previous style in place.
            if (fontStyle == Beldevo.Brabetra.Impo.FontStyle.Regular)
            {
                this.fontStyle = System.Drawing.FontStyle.Regular;
            }
            else if (fontStyle == Beldevo.Brabetra.Impo.FontStyle.Bold)
            {
                this.fontStyle = System.Drawing.FontStyle.Bold;
            }
        }

        /// <summary>
        /// The text is sized so that its measured line height equals the requested fUnit. It is
        /// measured at 100 pt, scaled, and drawn with the brush, not the pen, mirrored about a
        /// horizontal line.
        /// </summary>
        public bool DrawTxt(RectangleF ClipRc, float fUnit, string str, bool bXCenter, bool bYCenter)
        {
            float dpix = Canvas.DpiX;//用于横向取DPI的函数  
            float drawpoint = dpix / 72;//与72进行比较得出缩放比。  
            Font ft = new Font(this._font, 100, this.fontStyle);
            SizeF sizef = Canvas.MeasureString(str, ft);
            if (sizef.Height != 0)
            {
                // For example, at 96 DPI drawpoint is 1.333. With fUnit = 10 and a measured height
                // of 150 at 100 pt, fUnit becomes 10 * 100 * 1.333 / 150 = 8.89 pixels, giving a
                // 6.67 pt font whose line height is 10. When the height is 0, fUnit is kept to
                // avoid dividing by zero.
                fUnit = ((fUnit * 100) * drawpoint) / sizef.Height;
            }
            Font font = new Font(this._font, fUnit / drawpoint, this.fontStyle);
            // From here on, fUnit is the scaled em size, and it is what centres the text
            // vertically in ClipRc.
            PointF point = new PointF(ClipRc.X, ClipRc.Y - (ClipRc.Height - fUnit) / 2);
            System.Drawing.Drawing2D.GraphicsContainer state =
                Canvas.BeginContainer();
            // This reflection maps y to 2 * ClipRc.Y + fUnit - y, mirroring about y = ClipRc.Y +
            // fUnit / 2. It is the same vertical flip DrawImage applies to images.
            System.Drawing.Drawing2D.Matrix mx = new System.Drawing.Drawing2D.Matrix(
                1, 0, 0, -1, 0f, 2 * ClipRc.Y + fUnit);
            Canvas.MultiplyTransform(mx);

            Canvas.DrawString(str, font, _brush, point);
            // Closing the container undoes the reflection, so later drawing uses the caller's
            // transform again.
            Canvas.EndContainer(state);
            return true;
        }

        /// <summary>
        /// Draws one character per step down a column in the mirrored space, with the font sized as
        /// in DrawTxt, and clipped to ClipRc.
        /// </summary>
        public bool DrawVertTxt(RectangleF ClipRc, float fUnit, string str, bool bCenter)
        {
            float dpix = Canvas.DpiX;//用于横向取DPI的函数  
            float drawpoint = dpix / 72;//与72进行比较得出缩放比。  
            Font ft = new Font(this._font, 100 , this.fontStyle);
            SizeF sizef = Canvas.MeasureString(str, ft);
            if (sizef.Height != 0)
            {
                fUnit = ((fUnit * 100) * drawpoint) / sizef.Height;
            }
            Font font = new Font(this._font, fUnit / drawpoint, this.fontStyle);
            PointF point = new PointF(ClipRc.X, ClipRc.Y - ClipRc.Height);
            // Each glyph's X is centred for an fUnit-wide character in the box.
            point.X = ClipRc.X + (ClipRc.Width - fUnit) / 2;
            
            System.Drawing.Drawing2D.GraphicsContainer state =
                Canvas.BeginContainer();
            System.Drawing.Drawing2D.Matrix mx = new System.Drawing.Drawing2D.Matrix(
                1, 0, 0, -1, 0f, 2 * ClipRc.Y + fUnit);
            // The clip is set before the reflection, so ClipRc is taken in the caller's
            // coordinates; EndContainer removes it again.
            Canvas.SetClip(ClipRc, System.Drawing.Drawing2D.CombineMode.Intersect);
            Canvas.MultiplyTransform(mx);
            for (int i = 0; i < str.Length; i++)
            {
                float offset = point.X;
                char letter = str[i];
                // Characters above 255, such as CJK ideographs, start so that an fUnit-wide glyph
                // is centred in the box. X is restored after each character.
                if (letter > 255)
                {
                    point.X = ClipRc.X + (ClipRc.Width - fUnit) / 2;
                }
                // Y advances by 1.4 times the em size before each character, so even the first
                // glyph sits one step past the start. With fUnit = 10, glyphs land at start + 14,
                // + 28 and so on.
                point.Y = point.Y + fUnit * 1.4f;
                Canvas.DrawString(new string(letter, 1), font, _brush, point);
                point.X = offset;
            }
            
            Canvas.EndContainer(state);
            return true;
        }
        /// <summary>
        /// Right-aligns the text in ClipRc, using the same sizing and mirroring as DrawTxt.
        /// </summary>
        public bool DrawBackTxt(RectangleF ClipRc, float fUnit, string str)
        {
            float dpix = Canvas.DpiX;//用于横向取DPI的函数  
            float drawpoint = dpix / 72;//与72进行比较得出缩放比。  
            Font ft = new Font(this._font, 100, this.fontStyle);
            SizeF sizef = Canvas.MeasureString(str, ft);
            if (sizef.Height != 0)
            {
                fUnit = ((fUnit * 100) * drawpoint) / sizef.Height;
            }
            Font font = new Font(this._font, fUnit / drawpoint, this.fontStyle);
            PointF point = new PointF(ClipRc.X, ClipRc.Y - (ClipRc.Height - fUnit) / 2);
            
            System.Drawing.Drawing2D.GraphicsContainer state =
                Canvas.BeginContainer();
            System.Drawing.Drawing2D.Matrix mx = new System.Drawing.Drawing2D.Matrix(
                1, 0, 0, -1, 0f, 2 * ClipRc.Y + fUnit);
            RectangleF rect = new RectangleF();
            rect.Size = Canvas.MeasureString(str, font);
            // The shift puts the text's right end at the box's right edge. For example, a width of
            // 100 and a text width of 60 move the start 40 to the right.
            if (rect.Width < ClipRc.Width)
            {
                point.X = point.X + (ClipRc.Width - rect.Width);
            }
            else
            {
                // When the text is at least as wide as the box, the shift is zero or negative. The
                // clip is then moved to the new start and widened to the text width plus 20, so
                // the whole string stays visible.
                point.X = point.X + (ClipRc.Width - rect.Width);
                ClipRc.X = point.X;
                ClipRc.Width = rect.Width + 20;
            }
            Canvas.SetClip(ClipRc, System.Drawing.Drawing2D.CombineMode.Intersect);
            Canvas.MultiplyTransform(mx);
            Canvas.DrawString(str, font, _brush, point);
            Canvas.EndContainer(state);
            return true;
        }

        public bool DrawRc(PointF pLB, float fWidth, float fHeight)
        {
            Canvas.DrawRectangle(_pen, pLB.X, pLB.Y, fWidth, fHeight);
            return true;
        }

        public bool FillRc(PointF pLB, float fWidth, float fHeight)
        {
            Canvas.FillRectangle(_brush, pLB.X, pLB.Y, fWidth, fHeight);
            return true;
        }

        /// <summary>
        /// The bottom edge runs from pLB for fBottomWidth. The top edge, fHeight above, is
        /// fTopWidth wide and centred over it: with bottom 10 and top 4, it spans pLB.X + 3 to
        /// pLB.X + 7.
        /// </summary>
        public bool FillTrapezoidal(PointF pLB, float fBottomWidth, float fHeight, float fTopWidth)
        {
            PointF[] pt = new PointF[4];
            pt[0] = new PointF(pLB.X, pLB.Y);
            pt[1] = new PointF(pLB.X + fBottomWidth, pLB.Y);
            pt[2] = new PointF(pLB.X + (fBottomWidth + fTopWidth) / 2, pLB.Y + fHeight);
            pt[3] = new PointF(pLB.X + (fBottomWidth - fTopWidth) / 2, pLB.Y + fHeight);
            // The anti-alias mode is not reset, so it stays on Canvas for every later drawing
            // call.
            Canvas.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Canvas.FillPolygon(_brush, pt);
            return true;
        }

        public bool DrawCircle(RectangleF bRc)
        {
            Canvas.DrawEllipse(_pen, bRc);
            return true;
        }

        public bool FillCircle(PointF CenterPt, float fRad)
        {
            // The bounding square has side 2 * fRad, centred on CenterPt.
            RectangleF bRc = new RectangleF(CenterPt.X - fRad, CenterPt.Y - fRad, 2 * fRad, 2 * (fRad));
            Canvas.FillEllipse(_brush, bRc);
            return true;
        }

        public bool DrawLine(PointF p1, PointF p2)
        {
            Canvas.DrawLine(_pen, p1, p2);
            return true;
        }

        /// <summary>
        /// Returns false without drawing when the file does not exist. The image is disposed after
        /// being drawn.
        /// </summary>
        public bool DrawImage(string strImgPath, RectangleF bRc)
        {
            if (!System.IO.File.Exists(strImgPath))
                return false;

            using (System.Drawing.Image image = System.Drawing.Image.FromFile(strImgPath))
            {
                // Rotate180FlipX is the same as a vertical flip (RotateNoneFlipY).
                image.RotateFlip(RotateFlipType.Rotate180FlipX);//画出的笑脸和文字都要反一下,不能直接用Arc写,会出现问题。
                Canvas.DrawImage(image, bRc);
            }
            return true;
        }

        public void SetPenWidth(float fWidth)
        {
            _pen.Width = fWidth;
        }

        /// <summary>
        /// Equal C, M, Y and K give a grey: all = 0.3 yields 0.7 * 255 + 0.5 = 179 for each
        /// channel.
        /// </summary>
        public void SetPenColor(float all)
        {
            _pen.Color=CMYK2RGB(all,all,all,all);
        }

        /// <summary>
        /// Besides setting the colour, this stores the base CMYK that spot colours merge into while
        /// gstate is true.
        /// </summary>
        public void SetPenCMYK(float C, float M, float Y, float K)
        {
            _pen.Color=CMYK2RGB(C, M, Y, K);
            gc = C;
            gm = M;
            gy = Y;
            gk = K;
        }

        public void SetGState(bool tag)
        {
            gstate = tag;
        }

        public void SetPenStyle(int dashType)
        {
        }

        public void SetBrushColor(float all)
        {
            _brush.Color=CMYK2RGB(all,all,all,all);
        }

        public void SetBrushCMYK(float C, float M, float Y, float K)
        {
            _brush.Color = CMYK2RGB(C, M, Y, K);
        }

        public void SetTransForm(System.Drawing.Drawing2D.Matrix mx)
        {
            Canvas.MultiplyTransform(mx);
        }

        /// <summary>
        /// Must be paired with RestoreTransForm in last-in, first-out order; restoring with nothing
        /// saved makes Pop throw InvalidOperationException.
        /// </summary>
        public void SaveTransForm()
        {
            _save.Push(Canvas.BeginContainer());
        }

        public void RestoreTransForm()
        {
            Canvas.EndContainer(_save.Pop());
        }

        public void BeginObj()
        {
        }

        public void EndObj()
        {
        }

        public IEnumerable<string> SpotNames()
        {
            return Spots.Keys;
        }

        public void AddSpotColor(string name, float C, float M, float Y, float K)
        {
            Spots[name] = new float[4] { C, M, Y, K };
        }

        /// <summary>
        /// An unknown name makes the Spots indexer throw KeyNotFoundException. While gstate is
        /// true, each channel keeps the larger of its running value and spot ink times val: gc =
        /// 0.2 with spot C = 0.5 and val = 0.6 becomes 0.3. The raised values persist for later pen
        /// and brush spot calls.
        /// </summary>
        public void SetPenSpot(string name, float val)
        {
            var scolor = Spots[name];
            if (gstate)
            {
                gc = Math.Max(gc, scolor[0] * val);
                gm = Math.Max(gm, scolor[1] * val);
                gy = Math.Max(gy, scolor[2] * val);
                gk = Math.Max(gk, scolor[3] * val);
                _pen.Color= CMYK2RGB(gc, gm, gy, gk);
            }
            else
            {
                _pen.Color = CMYK2RGB(scolor[0] * val, scolor[1] * val, scolor[2] * val, scolor[3] * val);
            }
        }

        public void SetBrushSpot(string name, float val)
        {
            var scolor = Spots[name];
            if (gstate)
            {
                gc = Math.Max(gc, scolor[0] * val);
                gm = Math.Max(gm, scolor[1] * val);
                gy = Math.Max(gy, scolor[2] * val);
                gk = Math.Max(gk, scolor[3] * val);
                _brush.Color = CMYK2RGB(gc, gm, gy, gk);
            }
            else
            {
                _brush.Color = CMYK2RGB(scolor[0] * val, scolor[1] * val, scolor[2] * val, scolor[3] * val);
            }
        }

        public bool IsSpotEmpty()
        {
            return true;
        }

        public bool FindSpotName(int spotNum, out string name)
        {
            throw new NotImplementedException();
        }

        public bool IsDrawLockLine()//是否画锁线,Aibox不实现
        {
            throw new NotImplementedException();
        }

        public int GetSpotNum()
        {
            throw new NotImplementedException();
        }

        public bool FindSpotName(int spotNum, string name, string srcName)
        {
            throw new NotImplementedException();
        }


        public bool IsDrawPreview()
        {
            throw new NotImplementedException();
        }


        public void SetSeparationMode(bool sepMode, uint len)
        {
            throw new NotImplementedException();
        }

        public void SetSeparationMode(string sepModeStr, uint len)
        {
            throw new NotImplementedException();
        }

        public bool GetSeparationMode()
        {
            throw new NotImplementedException();
        }

        public bool isHiFi()
        {
            throw new NotImplementedException();
        }
        #endregion


        /// <summary>
        /// Pen and brush are disposed and nulled, so any later drawing call throws. Canvas is only
        /// dropped, not disposed, and stays with whoever created it.
        /// </summary>
        public void Dispose()
        {
            _pen.Dispose();
            _pen = null;
            _brush.Dispose();
            _brush = null;
            Canvas = null;
        }
    }
}
