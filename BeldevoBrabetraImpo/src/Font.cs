/*
 * Declares the value sets the imposition template model uses to name things: placed object and
 * mark types, property keys, where bar code digits are shown, and the printing work style. Members
 * without an explicit value are numbered from 0 in declaration order. Names assigned from an
 * earlier member are aliases that share its value, so parsing any alias yields that member's
 * value. Turning a shared value back into text may give any of its names. Inserting a member
 * mid-list shifts the value of every implicit member after it.
 */
using System;

namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// 放置对象图元类型
    /// 0为最低值
    /// </summary>
    public enum PlaceObjType 
    {
        /// <summary>
        /// Cross is 0 and each later member is one more than the last, so Page is 1, CropMark 3 and
        /// CrossMark 12, matching the numbers in the trailing comments.
        /// </summary>
        Cross, //0:正交色靶
        Page, //1:书页
        IndependentPage, //2:独立页
        CropMark, //3:角线
        FoldSingle, //4:单折页
        FoldThree, //5:三折页
        TShape, //6:T形线
        TShapeLine, //7:带线T形线
        CrossFold,//8:折页式色靶
        AntiCross,//9:反色靶
        CircleMark,//10:圆形打孔线
        CornerMark,//11:角裁切线
        CrossMark,//12:十字打孔线
        HollowCircle,//13:空心圆线
        SolidMark,//14:粗粘版线
        SquareMark,//15:方形图文部分
        RectangleMark,//16:长方形图文
        ColorBar,//17:彩色信号条
        GrayBar,//18:灰度信号条
        CMYKBar,//19:主色信号条
        TMARK,//20:T形检漏线
        Comment,//21:批注
        Line,//22:线条
        VerticalLine,//23:垂直线
        CenterMark,//24:中心印刷线
        SignatureMark,//25:顺序标注
        RefSigMark,//26:参考顺序线
        /// <summary>
        /// PageCrop has no number in a comment but still takes 27, so GuideLine is 28 and
        /// BarCodeMark 35.
        /// </summary>
        PageCrop,
        GuideLine,//齐切线 
        CustomMark,//自定义线          
        InnerCropMark,//内部角线
        FoldCross,//折色靶
        CMYKBarCom,//颜色加网线全色
        CentralMark,//多折一中心线
        CMYKBar0,
        BarCodeMark, //条码线
        // Element names of the template's marks (TImpose, TGutter) and the mark types that
        // TImpoLib and the imposition JTP use, appended so that no earlier value moves.
        ToolMark,
        CarryMark,
        CheckMark,
        CheckColorBar,
        DesityBar,
        PageRegMark,
        AnchorMark,
        PageNoteMark,
        SideStitchMark,
        BackStitchMark,
        DotLineMark,
        LaserMark,
        SpineTextMark,
        SpineAreaMark,
        AlignMarkV,
        AlignMarkH,
        RunInMarkH,
        RunInMarkV,
        ContrastColor,
        TrimMarkHLeft,
        TrimMarkHRight,
        TrimMarkVLeft,
        TrimMarkVRight,
        CornerMark_MC,
        CornerMark_TRBL,
        Silver_Bar,
        Pulling,
        Dot_Lin,
        LTV_Bar,
        MachineWheel,
        AutoSig,
        CnstClrBar,
        PlaceObjHalfTone,
        velocity,
        SymMark,
        AsymMark,
        FoldPerpendicular,
        FoldParallel,
        FoldCrimss,
        FoldConcertina,
        ColorBox,
        ConverTemplate,
        LineWork,
        PlateCode,
        Plate,
        CheckColor,
        Color,
        // Other names of the types above, with their values; only aliases may follow here.
        page = Page,
        Free = IndependentPage,
        CutMark = CropMark,
        FoldSingleMark = FoldSingle,
        FoldThreeMark = FoldThree,
        /// <summary>
        /// FoldThreeMark and FoldThreePart both give 5, so three names share FoldThree's value.
        /// </summary>
        FoldThreePart = FoldThree,
        FoldCrossMark = FoldCross,
        CenttralLine = CentralMark,
        SigMark = SignatureMark,
        Gray = GrayBar,
        /// <summary>
        /// The pobj names map to the mark members from AntiCross at 9 through RectangleMark at 16,
        /// then to TMARK at 20, Line at 22 and VerticalLine at 23.
        /// </summary>
        pobjAntiCross = AntiCross,
        pobjCircle = CircleMark,
        pobjCorner = CornerMark,
        pobjCrossMark = CrossMark,
        pobjRegMark2 = HollowCircle,
        pobjRegMark3 = SolidMark,
        pobjRegMark1 = SquareMark,
        pobjRegMark = RectangleMark,
        /// <summary>
        /// RegMark and pobjRegMark both map to 16, so turning 16 back into text may return either
        /// of them or RectangleMark.
        /// </summary>
        RegMark = RectangleMark,
        pobjTMark = TMARK,
        pobjLineMark = Line,
        pobjLineMakVertical = VerticalLine,
        PlaceObjColorBar = ColorBar,
        /// <summary>
        /// Gray and PlaceObjG both resolve to GrayBar's value, 18.
        /// </summary>
        PlaceObjG = GrayBar,
        PlaceObjCMYKBar = CMYKBar,
        PlaceObjCMYKBarCom = CMYKBarCom,
        /// <summary>
        /// PlaceObjColorBar, PlaceObjG, PlaceObjCMYKBar, PlaceObjCMYKBarCom and this name give 17,
        /// 18, 19, 32 and 34, the values of the bar members they name.
        /// </summary>
        PlaceObjCMYKBar0 = CMYKBar0,
    }
    /// <summary>
    /// 属性名称
    /// </summary>
    public enum PropName 
    {
        /// <summary>
        /// Name is 0 and values rise by one per member, with no aliases in this enum, so every key
        /// name here has its own value.
        /// </summary>
        Name,
        WorkStyle,
        Enabled,
        Width,
        Height,
        PaperWidth,
        PaperHeight,
        XOffset,
        YOffset,
        GuideLineSide,
        Length,
        LineWidth,
        /// <summary>
        /// One line but four members: C is 12, M 13, K 14 and Y 15, so K comes before Y in value
        /// order.
        /// </summary>
        C, M, K, Y,
        WithSpot,
        PunchSide,
        PunchArea,
        VisableSide,
        LockState,
        ElementAnchorPoint,
        Rotation,
        LinkFrontAndBack,
        SymmetricOnBack,
        MirrorOnBack,
        Text,
        BlackOnly,
        Color,
        Size,
        CrossLength,
        CrossSurface,
        HalfColor,
        BlockSize,
        InSheet,
        Horizontal,
        OnRight,
        PageNo,
        PageWidth,
        PageHeight,
        TopMargin,
        BottomMargin,
        LeftMargin,
        RightMargin,
        LineLength,
        StartSheetID,
        Sequence,
        Wise,
        FBOrAB,
        SurfaceName,
        AdditionText,//附加文字
        Range,//范围
        Direction,//方向
        Step,//步长
        Turnback,//翻向
        Reflex,//反映
        ShowNum,//显示数字
        StartSigID,//起始顺序号
        SigComment,//顺序批注
        Group, //组名
        Shape,//形状
        Style,//风格
        BottomBleed,
        TopBleed,
        LeftBleed,
        RightBleed,
        ParentAnchorPoint,
        DrawAsFoldSingle,
        LeftGap,
        RightGap,
        HorGap,
        VerGap,
        DivColor,
        MarkName,//线名称
        VerticalMirrorOnBackSide,//反面垂直镜向
        HorizontalMirror,//水平镜像
        VerticalMirror,//垂直镜像
        WhiteSubstrate,//白衬底
        Font, //字体名称
        BindSigMark,//顺序线绑定
        FontStyle,//字体风格
        SigMarkName,//顺序线名称
        FBSwap,//正反交换
        FirstAndLast,
        FirstMark,
        LastMark,
        PartName,//组件名称       
        Hidden,
        BindPart,         
        LineWidthTop,
        HorLine,
        VerLine,
        HorBleedLine,
        VerBleedLine,
        ColumnIndex,
        RowIndex,
        WithFont, //条码线字体样式
        CropSingleLine,//4角单线
        BarCodeName,//条码线名称,需要在各面中保持一致
        BarCodeStartID,//起始条码ID,需要单独手动输入
        IsShowBarCodeText,//是否显示条码数字
        ShowTextPosition,//条码数字显示位置
        FontSize,//条码文字字号大小
        /// <summary>
        /// BothCrossSurface is 103; the members after the next comment continue from Visible at
        /// 104.
        /// </summary>
        BothCrossSurface,//正反面均色靶
        // The names the template model (BeldevoBrabetraImpo) and the imposition JTP read and write. A PropBag key
        // is the member's name, so each name stands once, with its own value.
        Visible,
        PenWidth,
        EnablePenCMYK,
        MarkLength,
        AmendValue,
        AmenReference,
        AlwaysInside,
        CornerLeftTop,
        CornerRightTop,
        CornerLeftBottom,
        CornerRightBottom,
        InkZonesX,
        InkZonesY,
        ExtraLength,
        AlignPoint,
        BrushWidth,
        FollowRotate,
        PenC,
        PenM,
        PenY,
        PenK,
        SpotVisible,
        AnchorPoint,
        ExtraRefPoint,
        ReferencePoint,
        PagePoint,
        OffsetX,
        OffsetY,
        BleedLeft,
        BleedTop,
        BleedRight,
        BleedBottom,
        PageSide,
        StateFlag,
        TrimSizeWidth,
        TrimSizeHeight,
        PrintOn,
        Mode,
        IsZoomToFit,
        POS_X,
        POS_Y,
        POS_ROW,
        POS_COL,
        ANCHOR_POINT,
        ANCHOR_OBJ_POINT,
        /// <summary>
        /// ROTATION and Rotation, like ANCHORPOINT and AnchorPoint or WHITESUBSTRATE and
        /// WhiteSubstrate, are separate members with separate values, so a key must match its exact
        /// spelling, case included, to reach the intended entry.
        /// </summary>
        ROTATION,
        SHEET_WIDTH,
        SHEET_HEIGHT,
        MarginL,
        MarginT,
        MarginR,
        MarginB,
        POSX,
        POSY,
        ANCHORPOINT,
        ANCHORPOINT1,
        WHITESUBSTRATE,
        eMRK_TxtRule,
        eMRK_JobInfo,
        eMRK_Width,
        eMRK_Height,
        eMRK_Color,
        eMRK_FontName,
        eMRK_FontSize,
        eMRK_FontStyle,
        eMRK_BoundTplWorkByPart,
        eMRK_FrontToFront,
        eMRK_ChinessFront,
        eMRK_PartName,
        eMRK_BindSigMarkID,
        eMRK_RightToLeft,
        eMRK_Thick,
        eMRK_Diameter,
        eMRK_Length,
        eMRK_LineWidth,
        eTPL_ItemName,
        eTPL_ItemParent,
        eSequential,
        eInitialNo,
        eBlack,
        eVertical,
        eEmFactor,
        eVisible,
        eBarCodeRule,
        eStrCodeType,
        eBarCodePrintable,
        eShowTextPosition,
        paWidth,
        paHeight,
        paVisableSide,
        paPerfectProduct,
        paOnEdge,
        paControlWidth,
        paDirection,
        paStep,
        paIncrease,
        paIsIncrease,
        paLockStart,
        paPreview,
        paStart,
        paCornerRadius,
        paExpressText,
        paText,
        paSignatureName,
        paJobName,
        paMarkColor,
        paShape,
        paStyle,
        paAscending,
        paBorder,
        paFontID,
        paRotation,
        paBind2,
        paFront,
        paShowName,
        pa2sided,
        paAutoCreate,
        paUseSizeX,
        paUseSizeY,
        paExtBoxWidth,
        paVertFlip,
        paHorzFlip,
        paXFlip,
        paYFlip,
        paName,
        pnRegMarkWidth,
        pnRegMarkColor,
        pnMarkColorBlack,
        pnRectWidth,
        pnRectHeight,
        pnRectSize,
        pnBarColor,
        pnBarLength,
        pnDefineLenBol,
        pnCMYKZeroSurr,
        pnbMagnifyHalf,
        pnSheetWidth,
        pnbCBLeft,
        pnbCBUp,
        pnbCBRight,
        pnbCBDown,
        pnbFileCut,
        pnbVisible,
        MarkComment,
        ColorCommentName,
        /// <summary>
        /// CustomMarkName is the last key, at 249.
        /// </summary>
        CustomMarkName,
    }

    /// <summary>
    /// TopLeft is 0, BottomDistribute 7 and STP_none 8.
    /// </summary>
    public enum ShowTextPosition
    {
        TopLeft,
        TopRight,
        TopCenter,
        TopDistribute,
        BottomLeft,
        BottomRight,
        BottomCenter,
        BottomDistribute,
        STP_none,
        /// <summary>
        /// STP_bottome adds no position: it shares BottomCenter's 6, so formatting 6 may give
        /// either name.
        /// </summary>
        STP_bottome = BottomCenter
    }

    /// <summary>
    /// 印刷方式
    /// </summary>
    public enum WorkStyle
    {
        /// <summary>
        /// SINGLE_SIDED is 0, SHEETWISE 1, WORK_AND_TURN 2, WORK_AND_TUMBLE 3, PERFECTOR 4 and
        /// AutoImpo 5; SHEETWISE and AutoImpo have no other name.
        /// </summary>
        SINGLE_SIDED,
        SHEETWISE,
        WORK_AND_TURN,
        WORK_AND_TUMBLE,
        PERFECTOR,
        AutoImpo,
        // The other names the callers give these styles.
        SingleSided = SINGLE_SIDED,
        SingleSide = SINGLE_SIDED,
        WorkAndTurn = WORK_AND_TURN,
        WorkAndTumble = WORK_AND_TUMBLE,
        /// <summary>
        /// WorkAndTumble and Tumble both give 3.
        /// </summary>
        Tumble = WORK_AND_TUMBLE,
        Perfect = PERFECTOR,
        WORK_STYLE_PERFECT = PERFECTOR,
        /// <summary>
        /// Perfect, WORK_STYLE_PERFECT and WorkStyleVerso all equal PERFECTOR's 4, so any of them
        /// parses to the same style.
        /// </summary>
        WorkStyleVerso = PERFECTOR
    }
}
