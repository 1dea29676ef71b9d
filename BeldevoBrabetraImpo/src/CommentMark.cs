/*
 * Defines two print marks and a native barcode helper, all keeping their settings in the inherited
 * Bag. TCommentMark expands a text rule of ($...) tokens in BuildTxt, using the sheet number
 * chosen by ComputeSheetID. OnDraw then draws that caption, optionally followed by the process and
 * spot ink names. On the back of a perfect-work sheet, CalcMatrix mirrors the comment mark's
 * placement. TBarCodeMark turns its numeric rule plus the template's signature ID into barcode
 * text. BarCodeWrap renders that text to a temporary bitmap through a native library; the mark
 * draws the image into its local rectangle and then deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using Beldevo.Brabetra.Impo.Contract;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// Text mark whose caption is rebuilt on every draw, so date, time and sheet tokens reflect the
    /// moment and sheet of drawing.
    /// </summary>
    public class TCommentMark : TMark, ISignatureMark
    {
        /// <summary>
        /// Value substituted for ($SURFACENAME) in BuildTxt. SetDefaults loads it from a resource,
        /// and the SurfaceName setter can replace it.
        /// </summary>
        protected string strSurfaceName;
        private bool _noDraw = false;

        public TCommentMark(ILocalSite Sheet, PlaceObjType TypeID)
            : base(Sheet, TypeID)
        {

        }

        public TCommentMark(TImpose Impose, PlaceObjType TypeID)
            : base(Impose, TypeID)
        {

        }
        /*
         * implemenet inherited interfaces
         */
        public bool Sequential
        {
            get
            {
                // ComputeSheetID reads the same flag: when it is true the printed sheet number is
                // SequenceNo instead of the sheet index.
                return Bag.GetBool(PropName.eSequential);
            }
        }

        public int SequenceID
        {
            get
            {
                return 1;
            }
        }

        public int InitialNo
        {
            get
            {
                return Bag.GetInt(PropName.eInitialNo);
            }
        }

        public int Step
        {
            get
            {
                return 1;
            }
        }

        private int sequenceNo;

        /// <summary>
        /// Only ComputeSheetID reads this, and only when eSequential is true. Nothing here defaults
        /// it, so it stays 0 until it is assigned.
        /// </summary>
        public int SequenceNo
        {
            get
            {
                return sequenceNo;
            }
            set
            {
                sequenceNo = value;
            }
        }

        private bool isFirstSheet;

        public bool IsFirstSheet
        {
            get
            {
                return isFirstSheet;
            }
            set
            {
                isFirstSheet = value;
            }
        }

        private bool isLastSheet;

        public bool IsLastSheet
        {
            get
            {
                return isLastSheet;
            }
            set
            {
                isLastSheet = value;
            }
        }

        public string SignatureName
        {
            get
            {
                return "";
            }
        }
        private int signatureNum;
        /// <summary>
        /// Feeds ($SIG_MARK_ID) through the Resource.SigMarkID format string when
        /// eMRK_BindSigMarkID is present and true.
        /// </summary>
        public int SignatureNum
        {
            get
            {
                return signatureNum;
            }
            set
            {
                signatureNum = value;
            }
        }

        public string BindSigMarkName
        {
            get
            {
                // A missing eTPL_ItemParent entry yields an empty name rather than a Bag lookup.
                if (Bag.IsContain(PropName.eTPL_ItemParent))
                    return Bag.GetStr(PropName.eTPL_ItemParent);
                else
                    return "";
            }
        }

        public bool NoDraw
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public override void SetDefaults()
        {
            // Base defaults run first so that every value set below overrides them; the mark takes
            // the sheet's item name as its own.
            base.SetDefaults();
            /*
             * Supply Sheet Name
             */
            string strSheetName = FSheet.Bag.GetStr(PropName.eTPL_ItemName);

            string strID = strSheetName;
            Bag.SetStr(PropName.eTPL_ItemName, strID);

            // The default rule comes from a resource. Job info starts empty, so ($JOB) expands to
            // nothing until it is set.
            string str = Resource.IDS_COMMENT_DEF;
            Bag.SetStr(PropName.eMRK_TxtRule, str);
            Bag.SetStr(PropName.eMRK_JobInfo, "");
            /*
             *  Set Initial Default
             */
            Bag.SetFloat(PropName.eMRK_Width, 20f * (72 / 2.54f));
            // 72/2.54 converts centimetres to points, so the default box is 20 cm by 0.5 cm, about
            // 566.9 by 14.2 points.
            Bag.SetFloat(PropName.eMRK_Height, 0.5f * (72 / 2.54f));

            // With eBlack off, OnDraw uses eMRK_Color. eVertical true selects the DrawTxt branches
            // in OnDraw and plain digits in BuildTxt; false selects DrawVertTxt.
            Bag.SetBool(PropName.eBlack, false);
            Bag.SetBool(PropName.eVertical, true);
            Bag.SetBool(PropName.eEmFactor, true);
            Bag.SetInt(PropName.eInitialNo, 1);
            strSurfaceName = Resource.IDS_DEFAULTNAME;
            Bag.SetInt(PropName.eMRK_FontStyle, (int)FontStyle.Regular);
            Bag.SetColor(PropName.eMRK_Color, new float[]{ 1, 1, 1, 1 });
            // While this is false, BuildTxt leaves ($PART) untouched in the text.
            Bag.SetBool(PropName.eMRK_BoundTplWorkByPart, false);
        }

        public override RectangleF LocalBox()
        {
            // The box sits at the local origin and only its size comes from the Bag; its position
            // is left to the matrix chain.
            float[] box = new float[4];
            box[0] = box[1] = 0;
            box[2] = Bag.GetFloat(PropName.eMRK_Width);
            box[3] = Bag.GetFloat(PropName.eMRK_Height);
            return new RectangleF(box[0], box[1], box[2], box[3]);
        }


        public string SurfaceName
        {
            get
            {
                return strSurfaceName;
            }
            set
            {
                strSurfaceName = value;
            }

        }
        protected string BuildTxt(int nSheetID)
        {
            // Replaces tokens in a fixed order with case-sensitive string replacement, and a token
            // absent from the rule is just not found. Because each replacement runs on the
            // previous result, a substituted value that itself holds a later token is expanded
            // too, for example a sheet name containing ($TIME).
            string strRet = Bag.GetStr(PropName.eMRK_TxtRule);
            /*
             * replace sheet number
             */
            string strTmp;
			bool bFB = false;
			// eMRK_FrontToFront is optional; when it is absent the front/back choice is not
			// inverted.
			if(Bag.IsContain(PropName.eMRK_FrontToFront))
				bFB = Bag.GetBool(PropName.eMRK_FrontToFront);
			char[] arr = new char[374*2];
            // The signature number is 1-based, so SignatureInx 2 prints as 3.
            long l = State().SignatureInx + 1;
            String cn = Resource.IDS_BACK;
            // Chinese numerals are used only for marks with eVertical false and only when the
            // back-surface resource equals the literal compared here. NumberToChinese fills the
            // zeroed buffer, and trimming removes the trailing '\0' padding. Every other case
            // prints invariant-culture digits.
            if (Bag.GetBool(PropName.eVertical) == false)
            {
                if (cn == "背面")
                {
                    NumberFormat.NumberToChinese((uint)l, arr);
                    strTmp = new string(arr);
                    strTmp = strTmp.TrimEnd(new char[1]);
                }
                else
                    strTmp = l.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
                strTmp = l.ToString(System.Globalization.CultureInfo.InvariantCulture);
            strRet = strRet.Replace("($SIG_ID)", strTmp);
            /*
             * build the string that display sheet ID
             */
            l = nSheetID;
            // The same numeral choice as for ($SIG_ID), applied here to the number produced by
            // ComputeSheetID.
            if (Bag.GetBool(PropName.eVertical) == false)
            {
                if (cn == "背面")
                {
                    NumberFormat.NumberToChinese((uint)l, arr);
                    strTmp = new string(arr);
                    strTmp = strTmp.TrimEnd(new char[1]);
                }
                else
                    strTmp = l.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
                strTmp = l.ToString(System.Globalization.CultureInfo.InvariantCulture);
            strRet = strRet.Replace("($SHEET_ID)", strTmp);
            string name = FSheet.Bag.GetStr(PropName.eTPL_ItemName);
            string strName = name;
            strRet = strRet.Replace("($SHEET_NAME)", strName);
            /*
             *  build string that display surface info
             */
            bool bSurfBack = false;
            // A surface counts as back when the state says so or the sheet object is a virtual
            // back. FrontToFront then swaps the result, so a real back with the flag set prints
            // the front label.
            if (State().isBack || Sheet().Object().isVirtualBack)
				bSurfBack = true;
			if(bFB)
				bSurfBack = !bSurfBack;
            if (bSurfBack)
            {
                // eMRK_ChinessFront chooses between the IDS_BACK/IDS_FRONT pair and the
                // IDS_BACK1/IDS_FRONT1 pair.
                if (Bag.GetBool(PropName.eMRK_ChinessFront))
                    strTmp = Resource.IDS_BACK;
                else
                    strTmp = Resource.IDS_BACK1;
            }
            else
            {
                if (Bag.GetBool(PropName.eMRK_ChinessFront))
                    strTmp = Resource.IDS_FRONT;
                else
                    strTmp = Resource.IDS_FRONT1;
            }
            strRet = strRet.Replace("($SURFACE)", strTmp);

            // Time and date come from one clock read, so they agree with each other. In the custom
            // format, '/' becomes the current culture's date separator.
            DateTime dt = DateTime.Now;
            strRet = strRet.Replace("($TIME)", dt.ToString("HH:mm:ss"));
            strRet = strRet.Replace("($DATE)", dt.ToString("MM/dd/yy"));
            strRet = strRet.Replace("($JOB)", Bag.GetStr(PropName.eMRK_JobInfo));


            strRet = strRet.Replace("($SURFACENAME)", strSurfaceName);

            if (Bag.GetBool(PropName.eMRK_BoundTplWorkByPart))
            {
                // eMRK_PartName is read only while part binding is enabled.
                strRet = strRet.Replace("($PART)", Bag.GetStr(PropName.eMRK_PartName));
            }

            bool bSigMarkBindID = false;
            // ($SIG_MARK_ID) stays literally in the text unless eMRK_BindSigMarkID exists and is
            // true.
            if (Bag.IsContain(PropName.eMRK_BindSigMarkID))
            {
                bSigMarkBindID = Bag.GetBool(PropName.eMRK_BindSigMarkID);
                if (bSigMarkBindID)
                {
                    strRet = strRet.Replace("($SIG_MARK_ID)", string.Format(Resource.SigMarkID, SignatureNum));
                }
            }
            return strRet;
        }

        protected int ComputeSheetID(IGenerateAgent g)
        {
            // Sequential marks show SequenceNo; otherwise the result is the 0-based sheet index
            // plus one, so SheetInx 0 shows 1.
            int nRet = 0;
            bool bSequential = Bag.GetBool(PropName.eSequential);
            if (bSequential)
            {
                nRet = SequenceNo;
            }
            else
            {
                nRet = State().SheetInx + 1;
            }
            return nRet;
        }

        public override void OnDraw(IGenerateAgent g)
        {
            // Font and brush are set before any text call, because every Draw call below relies on
            // the current agent state.
            g.SetFont(Bag.GetStr(PropName.eMRK_FontName), (FontStyle)Bag.GetInt(PropName.eMRK_FontStyle));

            int nSheetID = ComputeSheetID(g);
            string str = BuildTxt(nSheetID);
            long strLength = str.Length;
            float[] box = new float[4];
            List<string> spotTexts = new List<string>();
            List<string> spotTWithBlank = new List<string>();
            List<string> spotTNames = new List<string>();
            List<int> idxColors = new List<int>();

            // After conversion, box[2]-box[0] and box[3]-box[1] give the drawable width and
            // height.
            ConvertLocal.LocalRect(LocalRect, box);
            float width = box[2] - box[0];
            float height = box[3] - box[1];
            PointF pt = new PointF(box[0], box[1]);

            System.Drawing.RectangleF orig = new RectangleF(box[0], box[1], width, height);

            float[] color = new float[4];
            int colorModel = Bag.GetColor(PropName.eMRK_Color, color);
            // eBlack overrides the stored colour with pure CMYK black and forces the CMYK branch.
            // Colour model 0 uses SetBrushColor(1) instead.
            if (Bag.GetBool(PropName.eBlack))
            {
                colorModel = 1;
                color[0] = 0;
                color[1] = 0;
                color[2] = 0;
                color[3] = 1f;
            }
            if (0 == colorModel)
                g.SetBrushColor(1);
            else
                g.SetBrushCMYK(color[0], color[1], color[2], color[3]);
            // Together with right-to-left, bOneCell defers horizontal drawing to the DrawBackTxt
            // block at the end instead of drawing in place.
            bool bOneCell = FSheet.isDrawBackTxt();
            bool bRightToLeft = Bag.GetBool(PropName.eMRK_RightToLeft);
            bool bWithColorName = false;
            int colorIdx = str.IndexOf("($COLORNAME)");
            if (colorIdx >= 0)
            {
                bWithColorName = true;
            }
            // When the rule contains ($COLORNAME), the caption is followed by the four process ink
            // names and every spot ink name of the agent, each in its own ink.
            if (bWithColorName)
            {             //if needed, draw the colors names
                float[,] _clr = { { 0, 0, 0, 1 }, 
                                  { 1, 0, 0, 0 }, 
                                  { 0, 1, 0, 0 }, 
                                  { 0, 0, 1, 0 }, 
                                  { 0, 0.5f, 1, 0 }, 
                                  { 1, 0, 1, 0 }, 
                                  { 1, 1, 0, 0 } };
                string[] clrStr = { "Black", "Cyan", "Magenta", "Yellow", "Orange", "Green", "Blue" };
                // The token is removed and trailing spaces are trimmed, so the ink names follow
                // directly after the visible text.
                str = str.Replace("($COLORNAME)", "");
                str = str.TrimEnd();
                if (false == Bag.GetBool(PropName.eVertical))
                {
                    g.DrawVertTxt(orig, width, str, true);
                }
                else
                {
                    if (bRightToLeft)
                    {
                        // In the right-to-left one-cell case the main text is not drawn here; the
                        // final block draws it last with DrawBackTxt.
                        if (!bOneCell)
                        {
                            g.DrawTxt(orig, height, str, false, true);
                        }
                        else
                        {
                        }
                    }
                    else
                    {
                        g.DrawTxt(orig, height, str, false, true);
                    }
                }

                int len = str.Length;

                // Advances past the main text using estimated glyph sizes. Vertical text moves Y
                // by len*width*4/5+10 when spot inks exist, else by len*width. Horizontal text
                // moves X by 3/5 of the height per character, so 10 characters at height 14.2
                // advance about 85.
                if (false == Bag.GetBool(PropName.eVertical))
                {
                    if (!g.IsSpotEmpty())
                        orig.Y -= len * width * 4 / 5 + 10f;
                    else
                        orig.Y -= len * width;
                }
                else
                {
                    orig.X += len * height * 3 / 5;
                }

                // Since k is 4, indexes 0 to 3 are drawn: Black, Cyan, Magenta and Yellow, each
                // with the matching CMYK row of _clr.
                int k = 4;
                bool bSkipSpotNames = false;

                for (int i = 0; i < k; ++i)
                {
                    if (i < 4)
                    {
                        g.SetBrushCMYK(_clr[i, 0], _clr[i, 1], _clr[i, 2], _clr[i, 3]);
                        if (false == Bag.GetBool(PropName.eVertical))
                        {
                            g.DrawVertTxt(orig, width, clrStr[i], true);
                            orig.Y -= 10f;
                            // Vertical layout steps past each ink name by a fixed 10 plus seven
                            // widths, whatever the name's length.
                            orig.Y -= width * 7;
                        }
                        else
                        {
                            if (bRightToLeft)
                            {
                                if (!bOneCell)
                                {
                                    g.DrawTxt(orig, height, clrStr[i], false, true);
                                }
                                else
                                {
                                    // Queued together with its colour index, so the final block
                                    // can redraw it in the same ink.
                                    spotTexts.Add(clrStr[i]);
                                    idxColors.Add(i);
                                }
                            }
                            else
                            {
                                g.DrawTxt(orig, height, clrStr[i], false, true);
                            }
                            orig.X += height * 3 / 5 * clrStr[i].Length;
                        }
                    }

                }
                if (false == bSkipSpotNames)
                {
                    // Each spot name is drawn in its own spot ink at full tint. The brush is keyed
                    // by the untrimmed name, while the trimmed copy is displayed.
                    IEnumerable<string> t = g.SpotNames();
                    var count = t.Count();
                    for (int i = 0; i < count; ++i)
                    {
                        string spotname = t.ElementAt(i);
                        string tmp = spotname;
                        tmp = tmp.Trim();
                        g.SetBrushSpot(spotname, 1);
                        if (false == Bag.GetBool(PropName.eVertical))
                        {
                            g.DrawVertTxt(orig, width, tmp, true);
                            // The advance uses the byte count in the system default encoding, so a
                            // character taking two bytes advances twice as far as an ASCII one.
                            orig.Y -= width * System.Text.Encoding.Default.GetByteCount(tmp);
                        }
                        else
                        {
                            if (bRightToLeft)
                            {
                                if (!bOneCell)
                                {
                                    g.DrawTxt(orig, height, tmp, false, true);
                                }
                                else
                                {
                                    spotTNames.Add(tmp);
                                    spotTWithBlank.Add(spotname);
                                }
                            }
                            else
                            {
                                g.DrawTxt(orig, height, tmp, false, true);
                            }
                            orig.X += height * 3 / 5 * System.Text.Encoding.Default.GetByteCount(tmp);
                        }
                    }
                }
                if (!(Bag.GetBool(PropName.eVertical) && bRightToLeft) || !bOneCell)
                {
                }
                else
                {
                    // Reached only for horizontal right-to-left one-cell marks, starting from the
                    // unconverted LocalRect. Queued spot names are drawn last-first, then queued
                    // process names last-first, then the main text. Each one reduces origin.Width
                    // by its estimated advance, so the next is placed in the remaining space.
                    RectangleF origin = LocalRect;
                    for (int i = spotTNames.Count - 1; i >= 0; i--)
                    {
                        g.SetBrushSpot(spotTWithBlank[i], 1);
                        g.DrawBackTxt(origin, height, spotTNames[i]);
                        origin.Width -= height * 3 / 5 * System.Text.Encoding.Default.GetByteCount(spotTNames[i]);
                    }
                    for (int i = spotTexts.Count - 1; i >= 0; i--)
                    {
                        g.SetBrushCMYK(_clr[idxColors[i], 0], _clr[idxColors[i], 1], _clr[idxColors[i], 2], _clr[idxColors[i], 3]);
                        g.DrawBackTxt(origin, height, spotTexts[i]);
                        origin.Width -= height * 3 / 5 * spotTexts[i].Length;
                    }
                    // The main text here uses CMYK black or SetBrushColor(1f), not eMRK_Color.
                    if (Bag.GetBool(PropName.eBlack))
                        g.SetBrushCMYK(0, 0, 0, 1);
                    else
                        g.SetBrushColor(1f);
                    g.DrawBackTxt(origin, height, str);
                }
            }
            else
            {
                // Without ($COLORNAME) only the caption is drawn: DrawVertTxt when eVertical is
                // false, DrawBackTxt for right-to-left one-cell marks, DrawTxt otherwise.
                if (!Bag.GetBool(PropName.eVertical)) // no vertical
                    g.DrawVertTxt(orig, width, str, true);
                else //mark是沿水平方向的
                {
                    if (bRightToLeft && bOneCell)
                    {
                        float ox = 0, oy = 0;
                        ox = Bag.GetFloat(PropName.eMRK_Width);
                        oy = Bag.GetFloat(PropName.eMRK_Height);
                        g.DrawBackTxt(orig, height, str);
                    }
                    else
                        g.DrawTxt(orig, height, str, false, true);
                }
            }
        }

        public override void CalcMatrix(Matrix mt, ILocalSpaceRule rule)
        {
            WorkStyle ws = FSheet.GetWorkStyle();
            bool bBack = FSheet.isBack() || FSheet.isVirtualBack;

            // Only the back of a perfect-work sheet gets a mirrored placement; all other cases use
            // the base matrix.
            if (ws == WorkStyle.WORK_STYLE_PERFECT && bBack)
            {
                //水平向右偏移到top的right,垂直向下偏移到底部
                ILocalSpace iTop = null;
                ILocalSpace it = (ILocalSpace)this;
                Matrix mx = new Matrix();
                Matrix am = new Matrix();
                Matrix bm = new Matrix();
                Matrix m = null;
                // mx collects the core matrix of this node and of every ancestor up to the root.
                // Each is appended after the previous one, so this node's own transform acts
                // first.
                do
                {
                    m = new Matrix();
                    it.CoreMatrix(m);
                    mx.Multiply(m, MatrixOrder.Append);
                    it = it.Parent();
                } while (it != null);
                // am is a point reflection. Translate uses the default Prepend order, so the shift
                // acts before the reflection and x maps to 2X+W-x: with X 10 and W 20, x 10 goes
                // to 30 and 30 goes to 10.
                am.Scale(-1f, -1f);
                float x, y;
                //计算to x轴对称的matrix: 缩放－1
                //计算plate左下角（0，0）点处的启示坐标
                Parent().Offset(out x, out y);
                float x1, y1;
                float x2, y2;
                // y maps to 2Y+H-y plus the parent's height minus twice the parent's y offset.
                // When a grandparent exists, the shift is instead its height minus the parent's
                // height, minus 2y, minus the difference of its two offsets.
                if (Parent().Parent() == null)
                {
                    am.Translate(-2 * LocalBox().X - LocalBox().Width,
                                 -(Parent().LocalBox().Height - 2 * y) - 2 * LocalBox().Y - LocalBox().Height);
                }
                else
                {
                    Parent().Parent().Offset(out x1, out y1);
                    Parent().Parent().Offset2(out x2, out y2);
                    am.Translate(-2 * LocalBox().X - LocalBox().Width,
                                 -(Parent().Parent().LocalBox().Height - Parent().LocalBox().Height
                                   - 2 * y - (y1 - y2)) - 2 * LocalBox().Y - LocalBox().Height);
                }
                //LocalBox得到本届点的box,本节点在父节点中的坐标
                mx.Multiply(am);
                // mx.Multiply(am) prepends, so the reflection acts on points before the ancestor
                // chain; the combined result is then prepended to mt.
                mt.Multiply(mx);
            }
            else
                base.CalcMatrix(mt, rule); // calc core matrix of this node
        }

    }

    /// <summary>
    /// Barcode mark: the encoded number is its Bag rule offset by the template's signature ID,
    /// drawn as an image generated on each draw.
    /// </summary>
    public class TBarCodeMark : TMark
    {
        protected string strSurfaceName;

        public TBarCodeMark(ILocalSite Sheet, PlaceObjType TypeID)
            : base(Sheet, TypeID)
        {

        }

        public TBarCodeMark(TImpose Impose, PlaceObjType TypeID)
            : base(Impose, TypeID)
        {

        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            // Six zeros give six-digit codes starting at the signature ID. Code 128 subset C
            // encodes digits in pairs.
            Bag.SetStr(PropName.eBarCodeRule, "000000");//初始化条码文本
            Bag.SetStr(PropName.eStrCodeType, "Code 128_C");//设置条码为code128_c
            Bag.SetBool(PropName.eBarCodePrintable, true);//设置条码可显示
            Bag.SetStr(PropName.eMRK_FontName, "Arial");//设置条码显示文本字体
            Bag.SetShowTextPosition(PropName.eShowTextPosition, ShowTextPosition.STP_bottome);//设置显示文本位置在底部
            Bag.SetFloat(PropName.eMRK_FontSize, 3F);//设置文本字体大小
        }

        /// <summary>
        /// Origin-anchored box sized from eMRK_Width and eMRK_Height, matching the comment mark.
        /// </summary>
        public override RectangleF LocalBox()
        {
            float[] box = new float[4];
            box[0] = box[1] = 0;
            box[2] = Bag.GetFloat(PropName.eMRK_Width);
            box[3] = Bag.GetFloat(PropName.eMRK_Height);
            return new RectangleF(box[0], box[1], box[2], box[3]);
        }

        public override void OnDraw(IGenerateAgent g)
        {
            string barcodetext = GetBarCodeID();
            // The temporary directory defaults to C:\ and is replaced by the JobPath value of a
            // LocalMachine registry key when that key exists.
            string barcodetempfilepath = @"C:\";
            Microsoft.Win32.RegistryKey pRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Elecroc");
            if (pRegKey != null)
            {
                 barcodetempfilepath = (string)pRegKey.GetValue("JobPath", @"C:\");
                System.Diagnostics.Debug.WriteLine("the barcode tempfile path is " + barcodetempfilepath);
            }
            BarCodeWrap bw = new BarCodeWrap(Bag.GetStr(PropName.eStrCodeType));
            
            bw.Parameter.strText = barcodetext;
            bw.Parameter.strTextShow = barcodetext;
            bw.Parameter.bShowText = Bag.GetBool(PropName.eBarCodePrintable);
            bw.Parameter.strFontStyle = Bag.GetStr(PropName.eMRK_FontName);
            bw.Parameter.eShowTextPosition = Bag.GetShowTextPosition(PropName.eShowTextPosition);
            bw.Parameter.nFontSize = Bag.GetFloat(PropName.eMRK_FontSize);
            //picture width 
            bw.Parameter.nBmpWidth = Bag.GetFloat(PropName.eMRK_Width) / 72f * bw.Parameter.fxDpi;
            //picture height 
            bw.Parameter.nBmpHeight = Bag.GetFloat(PropName.eMRK_Height) / 72f * bw.Parameter.fxDpi;
            // The bitmap size above and this text height all convert points to pixels as
            // points/72*fxDpi. At the default 360 dpi a 72-point width becomes 360 pixels and the
            // 3-point font 15 pixels.
            bw.Parameter.nTextHeight = Bag.GetFloat(PropName.eMRK_FontSize) / 72f * bw.Parameter.fxDpi; //然后就个文本的高度设置为和字体大小一样大小分辨率还是1200
            bw.Parameter.barcodeGenType = BarcodeGenType.BCGT_NoSpace;
            // The file is named after the barcode text, so marks with the same code share a path;
            // each draw overwrites the file and then deletes it.
            string savepath = System.IO.Path.Combine(barcodetempfilepath, barcodetext + ".bmp");
            bw.GenerateBarCodeJpg(savepath);
            //draw barcode image
            float[] box = new float[4];
            ConvertLocal.LocalRect(LocalRect, box);
            RectangleF show = new RectangleF(box[0], box[1], box[2]-box[0], box[3]-box[1]);
            // The image is stretched into the converted local rectangle, and the file is deleted
            // only after drawing; a failed delete is just logged.
            g.DrawImage(savepath, show);
            //try to delete image after draw it
            try
            {
                System.IO.File.Delete(savepath);
            }
            catch (Exception r)
            {
                System.Diagnostics.Debug.WriteLine(string.Format("delete file {0} fail,error message {1}",savepath,r.Message));
            }
        }

        private string GetBarCodeID() 
        {
            // Parses the rule as a 64-bit integer, throwing FormatException on non-digit text. It
            // adds the template's SignatureID and left-pads with zeros to the rule's length. Rule
            // 000100 with SignatureID 7 gives 000107; longer results stay whole, so rule 99 with 5
            // gives 104.
            Int64 barCodeID = System.Convert.ToInt64(Bag.GetStr(PropName.eBarCodeRule));
            return (barCodeID + FSheet.Tpl().SignatureID()).ToString().PadLeft(Bag.GetStr(PropName.eBarCodeRule).Length, '0'); 
        }
    }

    /// <summary>
    /// Wraps one cdecl native export. Parameter starts with the defaults below, and callers
    /// overwrite its fields before calling GenerateBarCodeJpg.
    /// </summary>
    public class BarCodeWrap
    {
        [DllImport("BarCodeWrap.dll", EntryPoint = "GenerateBarCode", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GenerateBarCode(string strPath, string strBCName, BarCode_Paramater para);
        
                string strBCName = @"Code 128_C";
        public BarCode_Paramater Parameter;
        public BarCodeWrap(string bcName)
        {
            Parameter.nFontSize = 3f;
            Parameter.nTextHeight = 15;
            Parameter.strFontStyle = "Arial";
            Parameter.nBmpHeight = 65f;
            Parameter.nBmpWidth = 130f;
            Parameter.bCheckSum = false;
            Parameter.bShowText = true;
            Parameter.bRealShowText = true;
            Parameter.eShowTextPosition = ShowTextPosition.STP_none;
            Parameter.fxDpi = 360;
            Parameter.fyDpi = 360;
            // bcName replaces the Code 128_C default symbology name that the native call receives.
            strBCName = bcName;
        }

        public bool GenerateBarCodeJpg(string savePath)
        {
            // Returns false only when the native call throws, for example when the library cannot
            // be loaded. The int it returns is not inspected.
            try
            {
                GenerateBarCode(savePath, strBCName, Parameter);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                return false;
            }
            return true;
        }
    }
}
