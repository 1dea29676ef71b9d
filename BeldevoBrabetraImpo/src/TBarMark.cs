/*
 * Builds a rectangular mark that draws a strip of square colour cells, a row of CMYK letters or a
 * row of dots, depending on its placement type. SetDefaults fills the property bag with the strip
 * height, side flags and the sheet width. LocalBox reads those properties to size the strip.
 * OnDraw calls one draw routine per type, and each routine steps left to right through the strip
 * with the IGenerateAgent. CalcMatrix mirrors the mark on the back side of verso work and
 * otherwise defers to the base class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Beldevo.Brabetra.Impo.Contract;
using System.Linq;
 


namespace Beldevo.Brabetra.Impo
{
    public class TBarMark : TMark
    {
        /// <summary>
        /// Count of spot-colour cells. SetDefaults sets it to 1, and DrawCMYKBarCom recomputes it
        /// on every call: 0 when pnCMYKZeroSurr is off, otherwise the spot count (doubled when
        /// pnbMagnifyHalf is set), raised to at least 1.
        /// </summary>
        public int SpotNum = 0;
        public bool m_bPreview = false;
        public bool m_bHiFi = false;
        public TBarMark(ILocalSite Sheet, PlaceObjType TypeID ) : base(Sheet, TypeID) {}
        public TBarMark(TImpose Impose, PlaceObjType TypeID ) : base(Impose, TypeID) {}

        /// <summary>
        /// Calls the base defaults first so the type-specific values below overwrite them.
        /// </summary>
        public override void SetDefaults() 
        {
            base.SetDefaults();

            float barSipher = 14.173228f;
            switch (FTypeID)
            {
                case PlaceObjType.PlaceObjColorBar:

                    break;
                case PlaceObjType.PlaceObjCMYKBar:

                    break;
                case PlaceObjType.PlaceObjG:

                    // Only the G type gets a full base colour, so DrawGrayBar can ramp each
                    // channel from 0 to 1 in tenths.
                    Bag.SetColor(PropName.pnBarColor, new float[] { 1, 1, 1, 1 });
                    break;
            }      

             // This length becomes the strip height in LocalBox and the side of every square cell,
             // so changing it rescales all types.
             Bag.SetFloat(PropName.pnBarLength  ,barSipher );

             Bag.SetBool(PropName.pnDefineLenBol,  false );
             Bag.SetBool(PropName.pnCMYKZeroSurr,  true );              
             Bag.SetBool(PropName.pnbMagnifyHalf, true);              

             float fWidth, fHeight;
             // LocalBox reads the stored pnSheetWidth rather than asking the sheet again, so the
             // value is the sheet width at the time defaults were set.
             FSheet.SheetSize(out fWidth, out fHeight);
             Bag.SetFloat(PropName.pnSheetWidth, fWidth);

             SpotNum = 1;

             // These four side flags switch the K, C, M and Y cells of DrawCMYKBarCom on or off,
             // in the order Down, Left, Up, Right.
             Bag.SetBool(PropName.pnbCBLeft, true); ;
             Bag.SetBool(PropName.pnbCBUp, true); ;
             Bag.SetBool(PropName.pnbCBRight, true); ;
             Bag.SetBool(PropName.pnbCBDown, true);
             Bag.SetBool(PropName.pnbFileCut, true);
          
        }

        public override void CalcMatrix(Matrix mt, ILocalSpaceRule rule) 
        {  
            WorkStyle workStyle = FSheet.GetWorkStyle();
            bool isBack = FSheet.isBack() || FSheet.isVirtualBack;
            // Only the back side of verso work, real or virtual, takes the custom mirrored path.
            // Every other case falls through to the base matrix.
            if (workStyle == WorkStyle.WorkStyleVerso) 
            {
                if (isBack)
                {
                    ILocalSpace current = null;
                    ILocalSpace spaceParent = this;
                    Matrix tm = new Matrix();
                    Matrix cm = new Matrix();
                    Matrix am = new Matrix();
                    
                    Matrix m;
                    // Walks from this mark up to the root, appending each level's core matrix so
                    // the innermost transform applies first.
                    do 
                    {
                        m = new Matrix();
                        spaceParent.CoreMatrix(m);
                        tm.Multiply(m, MatrixOrder.Append);
                        spaceParent = spaceParent.Parent();
                    } 
                    while (spaceParent != null );

                    // Because Translate prepends, a point is shifted and then negated: x becomes
                    // 2X + W - x. For example, with X = 10 and W = 100, x = 10 maps to 110 and x =
                    // 110 maps to 10, so the box flips onto itself horizontally.
                    cm.Scale(-1, -1);
                    float fox, foy;
                    Parent().Offset(out fox, out foy);

                    // When the parent is the root, the vertical term flips the box within itself
                    // and also shifts it by the parent height minus twice the parent's y offset.
                    if (Parent().Parent() == null)
                    {
                        cm.Translate(-2 * LocalBox().X - LocalBox().Width, -(Parent().LocalBox().Height - 2 * foy) - 2 * LocalBox().Y - LocalBox().Height);
                    }
                    else
                    {
                        // With a grandparent, the vertical shift uses the difference between
                        // grandparent and parent heights, the parent's y offset and the gap
                        // between the grandparent's two y offsets.
                        float fbx, fby, fbx2, fby2;
                        Parent().Parent().Offset(out fbx, out fby);
                        Parent().Parent().Offset2(out fbx2, out fby2);
                        cm.Translate(-2 * LocalBox().X - LocalBox().Width,
                                    -((Parent().Parent().LocalBox().Height - Parent().LocalBox().Height) - 2 * foy - ((fby - fby2))) - 2 * LocalBox().Y - LocalBox().Height);
                    }

                        // Multiply prepends by default, so the mirror cm acts before the
                        // accumulated chain tm, and tm is then prepended to the caller's matrix.
                        tm.Multiply(cm);
                    mt.Multiply(tm);
                    float[] fRc = LocalBox().Rect2BBox();
                    // The bounding box is rotated by 180 degrees on top of the mirror, and the
                    // method returns without calling the base calculation.
                    RotateRect(mt, fRc, 180);
                    return;
                }
            }
            
            base.CalcMatrix(mt, rule);
        }
        /// <summary>
        /// Returns a box at the origin whose height is pnBarLength and whose width depends on the
        /// type, expressed in multiples of that height.
        /// </summary>
        public override RectangleF LocalBox() 
        {
            float[] fBox = new float[4];
            fBox[0] = fBox[1] = 0;
            fBox[3] = Bag.GetFloat(PropName.pnBarLength);
            float fSheetWidth = Bag.GetFloat(PropName.pnSheetWidth);
            bool[] colorArray;
            int colorNum;
            int colorScale;
            if (Bag.GetBool(PropName.pnDefineLenBol)) // 自定义
            {
                // In custom-length mode every type spans the stored sheet width, whatever its cell
                // count.
                fBox[2] = fSheetWidth;
            }
            else 
            {                
                switch (FTypeID) 
                {
                    case PlaceObjType.PlaceObjColorBar:
                        fBox[2] = 11 * fBox[3];
                        break;
                    case PlaceObjType.PlaceObjCMYKBarCom:
                        // The width is (enabled sides × 3 when pnbMagnifyHalf is set, else × 2),
                        // plus one cell when pnCMYKZeroSurr is set. For example, 4 sides with both
                        // flags set give (4 × 3 + 1) = 13 cells. This matches totalNum in
                        // DrawCMYKBarCom when no spot colours exist.
                        colorArray = new bool[] { Bag.GetBool(PropName.pnbCBDown), Bag.GetBool(PropName.pnbCBLeft), Bag.GetBool(PropName.pnbCBUp), Bag.GetBool(PropName.pnbCBRight) };
                        colorNum = colorArray.Sum(bo =>bo? 1 : 0);
                        int dpi = Bag.GetBool(PropName.pnbMagnifyHalf) ? 3 : 2;
                        if (Bag.GetBool(PropName.pnCMYKZeroSurr))
                        {
                            fBox[2] = ((colorNum * dpi) + 1) * fBox[3];
                            
                        }
                        else
                        {
                            fBox[2] = (colorNum * dpi) * fBox[3];
                        }
                         break;
                    case PlaceObjType.PlaceObjCMYKBar:
                        fBox[2] = 4 * fBox[3];
                        break;
                    case PlaceObjType.PlaceObjCMYKBar0:
                        fBox[2] = 5 * fBox[3];
                        break;
                    case PlaceObjType.PlaceObjG:
                        fBox[2] = 11 * fBox[3];
                        break;
                    case PlaceObjType.PlaceObjHalfTone:
                        // Half tone, and any type not listed, keeps width 0.
                        break;
                }
            }
            return new RectangleF(fBox[0], fBox[1], fBox[2], fBox[3]);
        }
        public override void OnDraw(IGenerateAgent g) 
        {            
            // Returns early when pnbVisible is false, so no pen or brush state is changed for a
            // hidden mark.
            if (!Bag.GetBool(PropName.pnbVisible)) // 不显示
                return;

            g.SetPenWidth(0.28f);
            switch (FTypeID) 
            {
                case PlaceObjType.PlaceObjColorBar:
                    DrawColorBar(g);//色标;
                    break;                
                case PlaceObjType.PlaceObjG://灰度条
                    DrawGrayBar(g);
                    break;
                case PlaceObjType.PlaceObjCMYKBar: //CMYK专色色块
                     DrawCMYKBar(g);//青品黄黑需要
                    break;
                case PlaceObjType.PlaceObjCMYKBarCom: //CMYK专色色块
                    DrawCMYKBarCom(g);//存在叠印设试
                    break;
                case PlaceObjType.PlaceObjCMYKBar0: //CMYK专色色块
                 DrawCMYKBar0(g);
                    break;
                // Half tone has no drawing routine, so it produces nothing.
                case PlaceObjType.PlaceObjHalfTone: //半色调
                    
                    break;
            }
           
        }

        // 在一个空间绘制区域中，按顺序循环绘制11种矩形色块。
        public bool DrawColorBar(IGenerateAgent g) 
        {
            float[] fBox = new float[4];
            ConvertLocal.LocalRect(LocalRect, fBox);
            float fSizeY = fBox[3] - fBox[1];
            // Both cell sides use the same vertical extent, so cells are square.
            float fSizeX = fBox[3] - fBox[1];
            PointF ptPos = new PointF(fBox[0], fBox[1]);
            float[,] colorArray = { { 0, 0, 0, 0.5f }, { 0.5f, 0, 0, 0 }, { 0, 0.5f, 0, 0 }, { 0, 0, 0.5f, 0 }, 
                                      { 1,1,1,1},   {0,1,1,0}, { 1, 0, 1, 0}, {1,1,0,0}, { 1,0,0,0},{0,1,0,0},{0,0,1,0}};
            // 计算色块个数
            uint Num = (uint)(fBox[2] / fBox[3] + 0.5);
            // The cell count rounds the width-to-height ratio. A width of 105 with side 10 gives
            // (uint)(10.5 + 0.5) = 11 cells.
            for (int i = 0; i < Num; i++)
            {
                uint colorIndex = (uint)(i % 11);
                float c = colorArray[colorIndex, 0];
                float m = colorArray[colorIndex, 1];
                float y = colorArray[colorIndex, 2];
                float k = colorArray[colorIndex, 3];

                g.SetBrushCMYK(c, m, y, k);//采用当前颜色去描述笔刷颜色
                float widthX;
                // The last cell is clipped so it ends at fBox[2]. In the 105-wide example, the
                // cell starting at 100 is drawn 5 wide.
                if ( ptPos.X + fSizeX > fBox[2])
                    widthX = fBox[2] - ptPos.X;
                else
                    widthX = fSizeX;
                g.FillRc(ptPos, widthX, fSizeY);
                // Every outline uses colour entry 4, the all-ones CMYK value, whichever fill was
                // chosen.
                g.SetPenCMYK(colorArray[4, 0], colorArray[4, 1], colorArray[4, 2], colorArray[4, 3]);

                g.DrawRc(ptPos, widthX, fSizeY);
                ptPos.X += fSizeX;
            }
            return true;
        }

        // // 灰度级色阶
        public bool DrawGrayBar(IGenerateAgent g) 
        {
            float[] fBox = new float[4];
            ConvertLocal.LocalRect(LocalRect, fBox);

            float fSizeY = fBox[3] - fBox[1];
            float fSizeX = fBox[3] - fBox[1];
            PointF ptPos = new PointF(fBox[0], fBox[1]);
            float[] colorArray = new float[4];
            Bag.GetColor(PropName.pnBarColor, colorArray);
            // Cells are not clipped here, so a rounded-up count can draw past the box by up to
            // half a cell.
            uint Num = (uint)(fBox[2] / fBox[3] + 0.5);
            // 计算色块个数
            for (int i = 0; i < Num; i++)
            {
                // Tint steps 0/10 to 10/10 of the bar colour and repeats every 11 cells. With the
                // default all-ones colour, cell 3 fills at 0.3 on every channel, and cell 0 is
                // blank apart from its outline.
                uint colorIndex = (uint)(i % 11);
                float c = colorArray[0] * colorIndex / 10;
                float m = colorArray[1] * colorIndex / 10;
                float y = colorArray[2] * colorIndex / 10;
                float k = colorArray[3] * colorIndex / 10;

                g.SetBrushCMYK(c, m, y, k);//采用当前颜色去描述笔刷颜色
                g.FillRc(ptPos, fSizeX, fSizeY);
                g.SetPenCMYK(colorArray[0], colorArray[1], colorArray[2], colorArray[3]);
                g.DrawRc(ptPos, fSizeX, fSizeY);
                ptPos.X += fSizeX;
            }
            return true;
        }

        // CMYK 青品黄黑 专色色块 叠印控制 
        public bool DrawCMYKBarCom(IGenerateAgent g) 
        {
             bool isHasOverPrint = Bag.GetBool(PropName.pnCMYKZeroSurr);
             bool isHasFileCut = Bag.GetBool(PropName.pnbMagnifyHalf);
             bool includeDev = Bag.GetBool(PropName.pnDefineLenBol);
             // Side flags map to keys by position (Down→K, Left→C, Up→M, Right→Y). colorDict keeps
             // only the enabled ones, and later lookups take them by ElementAt in enumeration
             // order.
             bool[] colorArray = { Bag.GetBool(PropName.pnbCBDown), Bag.GetBool(PropName.pnbCBLeft), Bag.GetBool(PropName.pnbCBUp),  Bag.GetBool(PropName.pnbCBRight) };
             char[] keySet = "KCMY".ToCharArray();
             Dictionary<string, int> colorDict = new Dictionary<string, int>();
             for (int i = 0; i < colorArray.Length; i++)
             {
                 if (colorArray[i])
                     colorDict.Add(keySet[i].ToString(), i);
             }
             bool isBack = FSheet.isBack() || FSheet.isVirtualBack;
           
             Dictionary<string, float[]> colorValueDict  = new Dictionary<string, float[]>() {
              { "K", new float[] {0, 0, 0, 1}},
              { "C", new float[] {1, 0, 0, 0}},
              { "M", new float[] {0, 1, 0, 0}},
              { "Y", new float[] {0, 0, 1, 0}},
              { "HK", new float[] {0, 0, 0, 0.5f}},
              { "HC", new float[] {0.5f,0,0,0}},
              { "HM", new float[] {0,0.5f,0,0}},
              { "HY", new float[] {0,0,0.5f,0}}              //半色调K, C ,M,Y);
             };
            RectangleF fBox = LocalRect;
            float fSizeY = fBox.Height;
            float fSizeX = fBox.Height;
            PointF ptPos = fBox.Location;
            PointF fDrawPos = fBox.Location;
            // 计算色块个数
            uint Num = (uint)(fBox.Width / fBox.Height + 0.5);
            // 一般的青、品、黄、黑 
            int colorNum = colorDict.Count;
            // 专色
            SpotNum = 0;
            // Spot cells are reserved only when pnCMYKZeroSurr is set. Each spot name takes one
            // cell, or two (full and half tint) when pnbMagnifyHalf is set.
            if (isHasOverPrint)
            {
                SpotNum = g.SpotNames().Count();
                SpotNum = g.SpotNames().Count()* (!isHasFileCut? 1 : 2);
                if (isBack && !includeDev)
                {
                    // On the back side without custom length, drawing starts (SpotNum - 1) cells
                    // to the left, using the count before it is raised to 1.
                    fDrawPos.X = fDrawPos.X - SpotNum * fSizeX + fSizeX;
                }
                // Even with no spot names, one slot is kept, which matches the extra cell LocalBox
                // adds for pnCMYKZeroSurr.
                SpotNum = (SpotNum != 0) ? SpotNum : 1;
            }
            // A cycle holds each process colour once as a labelled cell, then once more (or as a
            // solid/half pair when pnbMagnifyHalf is set), then the spot slots. With no enabled
            // sides and no spot slot, nothing is drawn.
            int totalNum = colorDict.Count * (!isHasFileCut ? 2 : 3) + SpotNum;
            if (totalNum == 0)
                return true;
            for (int i = 0; i < Num; i++)
            {
                int colorIndex = i % totalNum;
                // When colorNum is 0, totalNum - SpotNum is 0, so this branch and its modulo by
                // colorNum are never reached.
                if (colorIndex < totalNum- SpotNum)
                {
                    string colorKey = "K";
                    if (colorIndex < colorNum)
                    {
                        colorKey = colorDict.ElementAt(colorIndex % colorNum).Key;
                    }
                    else
                    {
                        // In the second run, index alternates solid and half tint for the same
                        // colour: with K, C enabled, cells 2 to 5 are K, HK, C, HC.
                        if (isHasFileCut)
                        {
                            int index = colorIndex - colorNum;
                            if (index % 2 == 0)
                            {
                                colorKey = colorDict.ElementAt(index / 2 % colorNum).Key;
                            }
                            else
                            {
                                colorKey = "H" + colorDict.ElementAt(index / 2 % colorNum).Key;
                            }                        
                        }
                        else
                        {
                            colorKey = colorDict.ElementAt(colorIndex % colorNum).Key;
                        }
                    }
                    // 采用当前颜色去描述笔刷颜色
                     float[] colorValue = colorValueDict[colorKey];
                     g.SetBrushCMYK(colorValue[0], colorValue[1], colorValue[2], colorValue[3]);
                
                    g.FillRc(fDrawPos, fSizeX, fSizeY);
                    RectangleF r = new RectangleF(fDrawPos.X, fDrawPos.Y, fSizeX, fSizeY);
                    // Only the first run of process cells gets its colour letter, drawn with brush
                    // value 0.0f, and only when pnbFileCut is set.
                    if (colorIndex < colorNum)
                    {
                        g.SetBrushColor(0.0f);
                        if (Bag.GetBool(PropName.pnbFileCut))
                        {
                            g.DrawTxt(r, fSizeY,  colorDict.ElementAt(colorIndex).Key, true, true);
                        }
                       
                    }      
                    fDrawPos.X += fSizeX;
                }
                else
                {
                    // All spot cells are drawn in one pass, and i is advanced for each cell drawn.
                    // In custom-length mode the pass stops when the strip's cell count is reached.
                    var spotColor = g.SpotNames();
                    foreach (var color in spotColor)
                    {
                        g.SetBrushSpot(color, 1.0f);
                        g.FillRc(fDrawPos, fSizeX, fSizeY);
                        fDrawPos.X += fSizeX;
                        i++;
                        if (includeDev && i >= Num)
                        {
                            break;
                        }
                        if (isHasFileCut)
                        {
                            g.SetBrushSpot(color, 0.5f);
                            g.FillRc(fDrawPos, fSizeX, fSizeY);
                            fDrawPos.X += fSizeX;
                            i++;
                            if (includeDev && i >= Num)
                            {
                                break;
                            }
                        }
                    }
                    // Undoes one step so the outer loop's own increment does not skip a cell. For
                    // example, 2 spots with half tint draw 4 cells and advance i by exactly 4
                    // overall.
                    if (spotColor.Count() > 0)
                    {
                        i = i - 1;
                    }
                    else
                    {
                        // With no spot names the slot draws nothing and does not move the
                        // position. In custom-length mode Num grows by one so the empty slot does
                        // not shorten the strip.
                        if (includeDev && colorNum > 0)
                        {
                            Num = Num + 1;// 颜色条上的空格子叠印一条，绘制一样进来的数据
                        }
                    }
                }

            }
            return true;
        }

        //CMYK 颜色条不带专色
        public bool DrawCMYKBar(IGenerateAgent g) 
        {
            float[] fBox = new float[4];
           
            ConvertLocal.LocalRect(LocalRect, fBox);
            // In this routine the custom-length flag decides whether the count follows the box
            // width.
            bool isHasFileCut = Bag.GetBool(PropName.pnDefineLenBol);
            float height = fBox[3] - fBox[1];
            float width = fBox[3] - fBox[1];
            // 青品黄黑
            float[,] colorValue = {  { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, 
                                    { 0, 0, 1, 0 }, { 0, 0, 0, 1}};
            string[] colorStr = { "C", "M", "Y", "K" };
            PointF ptPos = new PointF(fBox[0], fBox[1]);
            PointF ptDrawPos = new PointF(fBox[0], fBox[1]);
           
            // 计算色块个数
            uint Num ;
            // Draws exactly four letters unless spot colours exist or custom length is on. In
            // those cases the count is the rounded width-to-height ratio, and C, M, Y, K repeat.
            if (g.SpotNames().Count() > 0 || isHasFileCut)
                Num = (uint)(fBox[2] / fBox[3] + 0.5);
            else
                Num = 4;

            for (int i = 0; i < Num; i++)
            {
                int index = i % 4;
                RectangleF r = new RectangleF(ptPos.X, ptPos.Y , width, height);
                if (index < 4)
                {
                    g.SetBrushCMYK(colorValue[index, 0], colorValue[index, 1], colorValue[index, 2], colorValue[index, 3]);
                    // The letter is drawn as text in its own colour, with no filled cell behind
                    // it.
                    g.DrawTxt(r, height, colorStr[index], true, true);
                }
                ptPos.X += width;
            }
            return true;
        }

        //CMYK 圆点颜色
        public bool DrawCMYKBar0(IGenerateAgent g) 
        {
            float[] fBox = new float[4];
            
            ConvertLocal.LocalRect(LocalRect, fBox);
            bool isHasFileCut = Bag.GetBool(PropName.pnDefineLenBol);
            float height = fBox[3] - fBox[1];
            float width = fBox[3] - fBox[1];
               //青 品 黄 黑 半色调
            float[,] colorValue = {  { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 0.5f },{0.4f, 0.38f, 0.38f, 0f } };
            PointF ptPos = new PointF(fBox[0], fBox[1]);
            PointF ptDrawPos = new PointF(fBox[0], fBox[1]);
           
            // 计算色块个数
            uint Num;
            // As in DrawCMYKBar, five dots are drawn unless spot colours exist or custom length is
            // on, in which case the five colours repeat across the box.
            if (g.SpotNames().Count() > 0 || isHasFileCut)
                Num = (uint)(fBox[2] / fBox[3] + 0.5); 
            else
                Num = 5;

            for (int i = 0; i < Num; i++)
            {
                int index = i % 5;
                g.SetBrushCMYK(colorValue[index, 0], colorValue[index, 1], colorValue[index, 2], colorValue[index, 3]);
                // Each dot is centred in its square cell with a radius of half the cell side, so
                // neighbouring dots touch but do not overlap.
                PointF ptPosCir = new PointF( ptPos.X + width / 2, ptPos.Y + width / 2);
                 g.FillCircle(ptPosCir, width / 2);
                 ptPos.X += width;
            }
            return true;
        }


    }
}
