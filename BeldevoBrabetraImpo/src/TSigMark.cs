/*
 * Draws a signature collation mark: a small block stepped along a control strip by sheet sequence,
 * a number inside it, optional start and end bars, and a text line whose tokens are filled from
 * sheet state. Settings live in Bag with defaults written by SetDefaults, while SequenceNo,
 * SurfaceName and the first/last sheet flags are plain fields that callers assign before drawing.
 * LocalBox sizes the strip. OnDraw computes the same zero-based position as SignatureNum, derives
 * the block offset from it and calls BuildTxt for the text.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
    public class TSigMark : TMark, ISignatureMark
    {
        /// <summary>
        /// Used only when paIsIncrease is set, and treated as one-based because SignatureNum and
        /// OnDraw subtract one from it.
        /// </summary>
        private int m_SequenceNo;
        private string m_SurfaceName;
        private bool m_bIsFirstSheet;
        private bool m_bIsLastSheet;
        private bool m_bNoDraw;
        public TSigMark(ILocalSite Sheet, PlaceObjType TypeID)
            : base(Sheet, TypeID)
        {
        }

        public TSigMark(TImpose Impose, PlaceObjType TypeID)
            : base(Impose, TypeID)
        {
        }

        #region ISignatureMark 成员

        public bool Sequential
        {
            get
            {
                return Bag.GetBool(PropName.paIsIncrease);
            }
        }

        public int SequenceID
        {
            get
            {
                return 2;
            }
        }

        public int InitialNo
        {
            get
            {
                return Bag.GetInt(PropName.paStart);
            }
        }

        public int Step
        {
            get
            {
                return Bag.GetInt(PropName.paStep);
            }
        }

        public int SequenceNo
        {
            get
            {
                return m_SequenceNo;
            }
            set
            {
                m_SequenceNo = value;
            }
        }

        public string SurfaceName
        {
            get { return m_SurfaceName; }
            set { m_SurfaceName = value; }
        }

        public bool IsFirstSheet
        {
            get { return m_bIsFirstSheet; }
            set { m_bIsFirstSheet = value; }
        }

        public bool IsLastSheet
        {
            get { return m_bIsLastSheet; }
            set { m_bIsLastSheet = value; }
        }

        public string SignatureName
        {
            get
            {
                return Bag.GetStr(PropName.paSignatureName);
            }
        }

        public int SignatureNum
        {
            get
            {
                // Returns a one-based number. With paIsIncrease it is SequenceNo unchanged.
                // Otherwise it is SignatureID*Step+Start, so signature 2 with step 1 and start 1
                // gives 3.
                int iPos = 0;
                bool IsIncrease = Bag.GetBool(PropName.paIsIncrease );
                if (IsIncrease)
                {
                    iPos = SequenceNo - 1;
                }
                else
                {
                    iPos = FSheet.Tpl().SignatureID();
                    iPos *= Bag.GetInt(PropName.paStep);
                    iPos += Bag.GetInt(PropName.paStart) - 1;
                }



                return iPos + 1;
            }
            set { }
        }

        public string BindSigMarkName
        {
            get { return ""; }
        }

        public bool NoDraw
        {
            get { return m_bNoDraw; }
            set { m_bNoDraw = value; }
        }

        #endregion

        public override void SetDefaults()
        {
            base.SetDefaults();
            // Block width and height both default to this value and the control strip to 15 times
            // it, so the default strip holds 15 block positions.
            float fx = 14.173228f;
            Bag.SetFloat(PropName.paWidth, fx);
            Bag.SetFloat(PropName.paHeight, fx);
            Bag.SetVisableSide(PropName.paVisableSide, VisableSide.FRONT);
            Bag.SetBool(PropName.paPerfectProduct, true);
            Bag.SetBool(PropName.paOnEdge, false);
            Bag.SetFloat(PropName.paControlWidth, fx * 15);
            Bag.SetDirection(PropName.paDirection, Beldevo.Brabetra.Impo.Contract.Direction.DOWN);
            Bag.SetInt(PropName.paStep, 1);
            // paIncrease chooses bouncing rather than wrapping placement in OnDraw. It is a
            // separate key from paIsIncrease below, which chooses the numbering source.
            Bag.SetBool(PropName.paIncrease, false);
            Bag.SetInt(PropName.paLockStart, 0);
            Bag.SetBool(PropName .paPreview ,true );

            Bag.SetInt(PropName.paStart , 1);

            Bag.SetInt(PropName.paCornerRadius, 0);
            Bag.SetStr(PropName.paExpressText, "");
            Bag.SetStr(PropName.paText, "");
            Bag.SetStr(PropName.paSignatureName , "");

            Bag.SetStr(PropName.paJobName, "");


            Bag.SetColor(PropName.paMarkColor ,new float[] {1,1,1,1});

            Bag.SetShape(PropName.paShape , Shape.Rectangle);

            Bag.SetStyle(PropName.paStyle , Style.Negative );

            Bag.SetBool(PropName.paIsIncrease, false);

            Bag.SetBool(PropName.paAscending, false);

            // paBorder holds the font family name passed to SetFont in OnDraw, and paFontID is
            // cast to FontStyle, where 0 is Regular.
            Bag.SetStr(PropName .paBorder , "simsun");
              

            Bag.SetInt(PropName.paFontID , 0);
        }

        #region 修改 ISheetObj



        public override RectangleF LocalBox()
        {
            float[] res = new float[4];

            float fControlWidth = Bag.GetFloat(PropName.paControlWidth);

            res[0] = res[1] = 0;



            float width = Bag.GetFloat(PropName.paWidth);
            float height = Bag.GetFloat(PropName.paHeight);
            // The box starts at the origin and its long side is always the control strip. Off the
            // edge it is paWidth wide and paControlWidth tall; on the edge it is paControlWidth
            // wide and paWidth tall.
            if (Bag.GetBool(PropName.paOnEdge))
            {
                res[3] = width;

                res[2] = height;
                res[2] = fControlWidth;
            }
            else
            {
                res[2] = width;
                res[3] = height;
                res[3] = fControlWidth;
            }
            return new RectangleF(res[0], res[1], res[2], res[3]);



        }
        #endregion

        #region 修改 ILocalSpace
        public override float Rotation()
        {

            // Takes the angle from Bag's paRotation instead of the base rotation.
            return Bag.GetRotation(PropName.paRotation);
        }
        #endregion

        #region IGenerate 
        private string BuildTxt()
        {

            // Fills placeholders in paText. Each Replace swaps every occurrence, and text without
            // a given token is left unchanged.
            string str = Bag.GetStr(PropName.paText);

            string tempstr;

            bool bNotSign = false;
            if (Bag.IsContain(PropName.paBind2))
                bNotSign = Bag.GetBool(PropName.paBind2);
            // Buffer for NumberToChinese; trailing NUL characters left after the number are
            // trimmed off.
            char[] chArr = new char[748];

            int pos = FSheet.Tpl().SignatureID();//Signature从0开始的印张id
            // Unlike SignatureNum this ignores paIsIncrease: signature 3 with step 2 and start 1
            // gives pos 6 and a ($SIG_ID) of 7.
            pos *= Bag.GetInt(PropName.paStep);
            pos += Bag.GetInt(PropName.paStart) - 1;



            string stringBack = global::Beldevo.Brabetra.Impo.Resource.IDS_BACK;
            if (!Bag.GetBool(PropName.paOnEdge))
            {

                // Chinese numerals are used only when the back-side resource equals this literal
                // and the mark is not on the edge; otherwise decimal digits are used.
                if (stringBack == "背面")
                {
                    NumberFormat.NumberToChinese((uint)(pos + 1), chArr);
                    tempstr = new String(chArr);

                    tempstr = tempstr.TrimEnd(new char[] { '\0' });
                }
                else
                    tempstr = (pos + 1).ToString();
            }
            else tempstr = (pos + 1).ToString();
            str = str.Replace("($SIG_ID)", tempstr);




            long sheetId = State().SheetInx + 1;//所在印张从0开始的id
            if (!Bag.GetBool(PropName.paOnEdge))
            {

                if (stringBack == "背面")
                {
                    NumberFormat.NumberToChinese((uint)sheetId, chArr);
                    tempstr = new String(chArr);
                    tempstr = tempstr.TrimEnd(new char[] { '\0' });
                }
                else
                    tempstr = sheetId.ToString();
            }
            else tempstr = sheetId.ToString();
            str = str.Replace("($SHEET_ID)", tempstr);



            // The side counts as back on a real or virtual back, and paBind2 inverts that choice.
            // paFront then picks between the IDS_BACK/IDS_FRONT pair and the IDS_BACK1/IDS_FRONT1
            // pair.
            bool b = State().isBack || Sheet().Object().isVirtualBack;
            if (bNotSign)
                b = !b;
            if (b)
            {
                if (Bag.GetBool(PropName.paFront ))
                    tempstr = global::Beldevo.Brabetra.Impo.Resource.IDS_BACK;
                else
                    tempstr = global::Beldevo.Brabetra.Impo.Resource.IDS_BACK1;
            }
            else
            {
                if (Bag.GetBool(PropName.paFront ))
                    tempstr = global::Beldevo.Brabetra.Impo.Resource.IDS_FRONT;
                else
                    tempstr = global::Beldevo.Brabetra.Impo.Resource.IDS_FRONT1;
            }

            str = str.Replace("($SURFACE)", tempstr);
            // Time and date come from the clock at each call, so the output changes between draws.
            DateTime dt = DateTime.Now;
            str = str.Replace("($TIME)", dt.ToString("HH:mm:ss"));
            str = str.Replace("($DATE)", dt.ToString("MM/dd/yy"));
            str = str.Replace("($JOB)", Bag.GetStr(PropName.paJobName));
            // A null SurfaceName removes the token, since string.Replace removes matches when the
            // new value is null.
            str = str.Replace("($SURFACENAME)", SurfaceName);
            // Read from the sheet's Bag, not from the mark's own paSignatureName.
            string strParName = FSheet.Bag.GetStr(PropName.paSignatureName);
            str = str.Replace("($SHEET_NAME)", strParName);
            return str;
        }
        public override void OnDraw(IGenerateAgent g)
        {
            g.SetFont(Bag.GetStr(PropName.paBorder), (FontStyle)Bag.GetInt(PropName.paFontID));
            string str = BuildTxt();
            long len = str.Length;

            // Zero-based slot index, computed the same way as SignatureNum minus one.
            int pos = 0;
            bool IsIncrease = Bag.GetBool(PropName.paIsIncrease);
            if (IsIncrease)
            {
                pos = SequenceNo - 1;
            }
            else
            {
                pos = FSheet.Tpl().SignatureID();
                pos *= Bag.GetInt(PropName.paStep);
                pos += Bag.GetInt(PropName.paStart) - 1;
            }

            float mHeight = Bag.GetFloat(PropName.paControlWidth);
            int corner = Bag.GetInt(PropName.paCornerRadius);



            float mul = 1.0f;
            float width, width1, start;
            width = Bag.GetFloat(PropName.paWidth);
            width1 = Bag.GetFloat(PropName.paHeight);
            bool rev = Bag.GetStyle(PropName.paStyle ) == Beldevo.Brabetra.Impo.Contract.Style .Negative ;
            float boardMargin;



            // On the edge, width and width1 are swapped arithmetically. In both branches
            // boardMargin ends up as paHeight, the step between slots along the strip.
            if (Bag.GetBool(PropName.paOnEdge))
            {
                width += width1;
                width1 = width - width1;
                width -= width1;
                boardMargin = width;
            }
            else boardMargin = width1;

            // The strip length is raised to at least the block size, so nmax below is at least 1
            // before the clamp.
            if (mHeight < width1) mHeight = width1;
            if (mHeight < width) mHeight = width;

            // Number of slots on the strip. The +0.05 absorbs float error before truncation, and
            // the minimum of 2 keeps nmax-1 from being zero; the defaults give 212.6/14.17 = 15.
            int nmax = (int)(mHeight / boardMargin + 0.05);
            int nsize = pos;
            if (nmax < 2) nmax = 2;
            // A nonzero corner radius inserts one skipped slot after every corner positions:
            // corner 4 with pos 9 gives nsize 11.
            if (corner != 0)
                nsize += (pos / corner);
            bool b = Bag.GetBool(PropName.paAscending );
            // With paAscending, every odd group of corner positions is drawn at half tint through
            // mul.
            if (b)
                if (corner != 0)
                    if ((pos / corner) % 2 != 0) mul = 0.5f;
            int len1, len2;

            // Bounces over nmax-1 intervals and reverses on odd passes: with nmax 15 and nsize 16,
            // len1 is 1 and len2 2, which reverses to slot 12. Without paIncrease the slot wraps
            // instead, here to slot 1.
            if (Bag.GetBool(PropName.paIncrease ))
            {
                len1 = nsize / (nmax - 1);
                len2 = nsize % (nmax - 1);

                if (len1 % 2 != 0)
                    len2 = nmax - len2 - 1;
                start = len2 * boardMargin;
            }
            else
                start = ((nsize % nmax) * boardMargin);

            int lockBackup = Bag.GetInt(PropName.paLockStart );
            // paLockStart groups that many slots and mirrors the position inside odd groups.
            // Positions past the strip end are then wrapped back when paIncrease is set, or
            // reflected otherwise.
            if (lockBackup != 0)
            {


                len2 = (nsize % nmax);
                len1 = len2 / lockBackup;
                long mLen = (long)(len1 * boardMargin * lockBackup);
                len2 = (int)(lockBackup * boardMargin);
                if (len1 % 2 != 0)
                    start = 2 * mLen + len2 - start - boardMargin;

                if (Bag.GetBool(PropName.paIncrease ) && start > mHeight)
                    start -= mHeight;
                else if (!Bag.GetBool(PropName.paIncrease ) && start > mHeight)
                    start = 2 * mHeight - start;


            }
            // Any direction other than UP counts slots from the far end, so slot 0 lands at
            // mHeight-boardMargin.
            if (Bag.GetDirection(PropName.paDirection) != Beldevo.Brabetra.Impo.Contract.Direction.UP)
                start = mHeight - start - boardMargin;



            var pt = new PointF(0.0f, start);
            // On the edge the strip runs along x, so the offset moves to X.
            if (Bag.GetBool(PropName.paOnEdge))
            {
                pt.Y = 0;
                pt.X = start;
            }
            float[] mBackColor = new float[4];
            // A zero colour code selects the grey-level brush and pen calls; any other code
            // selects CMYK.
            int color = (int)Bag.GetColor(PropName.paMarkColor, mBackColor);


            // Perfect product forces solid CMYK black and a nonzero code, so the CMYK calls are
            // taken.
            if (Bag.GetBool (PropName .paPerfectProduct ))
            {
                color = 7;
                mBackColor[0] = 0;
                mBackColor[1] = 0;
                mBackColor[2] = 0;
                mBackColor[3] = 1.0f;
            }

            int k;
            for (k = 0; k < 4; k++)
                mBackColor[k] *= mul;

            // Negative style fills the block with the mark colour and draws no outline. Otherwise
            // the block is filled with zero values and outlined in the mark colour.
            if (rev)
            {
                if (color == 0) g.SetBrushColor(1.0f * mul);

                else g.SetBrushCMYK(mBackColor[0], mBackColor[1], mBackColor[2], mBackColor[3]);
            }
            else
            {
                if (color == 0) g.SetBrushColor(0);

                else g.SetBrushCMYK(0, 0, 0, 0);
            }

            var point = new PointF();
            PointF backup = new PointF();
            RectangleF rc = new RectangleF();
            Shape shape = Bag.GetShape(PropName.paShape);
            if (shape == Beldevo.Brabetra.Impo.Contract.Shape.Circle)
            {
                // A circle uses width as its diameter and ignores width1.
                point.X = pt.X + width / 2;
                point.Y = pt.Y + width / 2;
                g.FillCircle(point, width / 2);//填充
                if (!rev)
                {

                    if (color == 0) g.SetPenColor(1.0f * mul);

                    else g.SetPenCMYK(mBackColor[0], mBackColor[1], mBackColor[2], mBackColor[3]);

                    rc = new RectangleF(pt.X, pt.Y, width, width);
                    g.DrawCircle(rc);//画线
                }
            }
            else
            {
                g.FillRc(pt, width, width1);//填充

                if (!rev)
                {
                    if (color == 0) g.SetPenColor(1.0f * mul);

                    else g.SetPenCMYK(mBackColor[0], mBackColor[1], mBackColor[2], mBackColor[3]);
                    g.DrawRc(pt, width, width1);//画线
                }
            }
            // backup is the point just past the block along the strip, where the bars and the text
            // start.
            backup = pt;
            if (!Bag.GetBool(PropName.paOnEdge))
            {
                backup.Y += width1;
            }
            else
            {
                backup.X += width;
            }
            bool bBegin = false;
            bool bEnd = false;
            if (Bag.IsContain(PropName.paShowName))
            {

                {
                    bBegin = Bag.GetBool(PropName.paShowName);
                }
            }
            if (Bag.IsContain(PropName.pa2sided))
            {

                {
                    bEnd = Bag.GetBool(PropName.pa2sided);
                }
            }
            bool bSingle = false;
            if (Bag.IsContain(PropName.paAutoCreate))
            {
                // paAutoCreate turns on both bars regardless of paShowName and pa2sided.
                bSingle = Bag.GetBool(PropName.paAutoCreate);
                if (bSingle)
                {
                    bBegin = true;
                    bEnd = true;
                }
            }
            if (bBegin || bEnd)
            {
                // fSpace is the gap before a bar and fLine is the bar thickness.
                float fSpace = 2.8346457f;

                float fLine = 2.8346457f;
                // A sheet flagged both first and last gets only the start bar.
                if ((IsFirstSheet) && (bBegin))
                {
                    if (Bag.GetBool(PropName.paOnEdge))
                    {
                        backup.X += fSpace;
                        g.FillRc(backup, fLine, width);
                        if (!rev)
                            g.DrawRc(backup, fLine , width );
                        backup.X += fLine ;
                    }
                    else
                    {
                        backup.Y += fSpace;
                        g.FillRc(backup, width, fLine );
                        if (!rev)
                            g.DrawRc(backup, width, fLine );
                        backup.Y += fLine;
                    }
                }
                else if ((IsLastSheet) && (bEnd))
                {
                    // Two end bars are stepped back from the block's leading edge, each
                    // fSpace+fLine apart. With the block top at y, the bars start at y-5.67 and
                    // y-11.34.
                    PointF temp = new PointF(backup.X, backup.Y);
                    if (Bag.GetBool(PropName.paOnEdge))
                    {

                        temp.X -= width;
                        temp.X -= (fSpace + fLine);
                        g.FillRc(temp, fLine, width);
                        if (!rev)
                            g.DrawRc(temp, fLine , width );


                        temp.X -= (fSpace + fLine);
                        g.FillRc(temp, fLine , width );
                        if (!rev)
                            g.DrawRc(temp, fLine , width );
                    }
                    else
                    {
                        temp.Y -= width1;
                        temp.Y -= (fSpace + fLine);
                        g.FillRc(temp, width , fLine );
                        if (!rev)
                            g.DrawRc(temp, width, fLine );


                        temp.Y -= (fSpace + fLine);
                        g.FillRc(temp, width , fLine );
                        if (!rev)
                            g.DrawRc(temp, width , fLine );
                    }

                }
            }
            float[] tt = { pt.X, pt.Y, pt.X + width, pt.Y + width1 };
            float fFont;
            // The number sits in a square whose side is the block's shorter side, centred across
            // the longer side.
            if (width > width1)
            {
                start = (width - width1) / 2;
                fFont = width1;
                pt.X += start;
                tt[0] += start;
                tt[2] -= start;
            }
            else
            {
                start = (width1 - width) / 2;
                fFont = width;
                pt.Y += start;
                tt[1] += start;
                tt[3] -= start;
            }
            Matrix mt = new Matrix();
            float fFontsize = fFont;
            string numtext = (pos + 1).ToString();
            // With paPreview off a single space is drawn, so the layout stays but the number is
            // hidden.
            if (!Bag.GetBool(PropName.paPreview))
            {
                numtext = " ";
            }
            int txtLen = numtext.Length;
            // Multi-digit numbers shrink: two digits give fFont*0.75, which the 1.2 factor in
            // DrawTxt turns into 0.9*fFont.
            if (txtLen > 1)
            {
                fFontsize /= txtLen;
                fFontsize *= 1.5f;
            }
            // The number colour is the inverse of the block fill, so it stays visible against it.
            if (rev)
            {
                if (color == 0) g.SetBrushColor(0);

                else g.SetBrushCMYK(0, 0, 0, 0);

            }
            else
            {
                if (color == 0) g.SetBrushColor(1.0f * mul);

                else g.SetBrushCMYK(mBackColor[0], mBackColor[1], mBackColor[2], mBackColor[3]);

            }
            g.DrawTxt(new RectangleF(pt.X, pt.Y, fFont, fFont), fFontsize * 1.2f, numtext, true, true);
            string expressText = Bag.GetStr(PropName.paExpressText);
            // The text line is BuildTxt's result with paExpressText appended.
            str += expressText;
            if (Bag.GetBool(PropName.paPerfectProduct ))
            {
                g.SetBrushCMYK(0, 0, 0, 1);

            }
            else
            {
                if (color == 0) g.SetBrushColor(1.0f);

                else g.SetBrushCMYK(mBackColor[0], mBackColor[1], mBackColor[2], mBackColor[3]);

            }

            int len3 = str.Length;
            // Off the edge the text is vertical, and its box height grows with character count at
            // width*24/25 per character. On the edge it is horizontal across the strip length left
            // after the block.
            if (!Bag.GetBool(PropName.paOnEdge))
                g.DrawVertTxt(new RectangleF(backup.X, backup.Y, width, width * len3 * 24 / 25), width, str, true);
            else g.DrawTxt(new RectangleF(backup.X, backup.Y, mHeight - width, width1), width1, str, false, true);

        }


        #endregion

    }
}
