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
        /// Values are implicit and sequential from 0, so inserting or reordering members renumbers
        /// every later type and changes any stored or compared integer.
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
        /// The numbered trailing comments stop here; members from this one on still take the next
        /// implicit value, one past the member above.
        /// </summary>
        PageCrop,
        GuideLine,//齐切线 
        CustomMark,//自定义线          
        InnerCropMark,//内部角线
        FoldCross,//折色靶
        CMYKBarCom,//颜色加网线全色
        CentralMark,//多折一中心线
        CMYKBar0,
        BarCodeMark //条码线
    }
    /// <summary>
    /// 属性名称
    /// </summary>
    public enum PropName 
    {
        /// <summary>
        /// Members have implicit sequential values, so new property names are safest appended at
        /// the end rather than inserted.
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
        /// <summary>
        /// The barcode mark name must stay the same on every face.
        /// </summary>
        BarCodeName,//条码线名称,需要在各面中保持一致
        /// <summary>
        /// The starting barcode ID is entered by hand, not derived.
        /// </summary>
        BarCodeStartID,//起始条码ID,需要单独手动输入
        IsShowBarCodeText,//是否显示条码数字
        ShowTextPosition,//条码数字显示位置
        FontSize,//条码文字字号大小
        BothCrossSurface,//正反面均色靶
    }

    /// <summary>
    /// Text placement for barcode digits: which edge, top or bottom, and alignment along it.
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
        BottomDistribute
    }

    /// <summary>
    /// 印刷方式
    /// </summary>
    public enum WorkStyle
    {
        /// <summary>
        /// Printing methods for a sheet; only single-sided has no back face.
        /// </summary>
        SINGLE_SIDED,
        SHEETWISE,
        WORK_AND_TURN,
        WORK_AND_TUMBLE,
        PERFECTOR
    }
}
