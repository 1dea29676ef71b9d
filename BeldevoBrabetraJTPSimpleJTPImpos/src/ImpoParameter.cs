using System.Collections.Generic;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    /// <summary>
    /// Empty base class so that template generators take any parameter set.
    /// </summary>
    public abstract class ImpoParameter
    {
        protected ImpoParameter()
        { }
    }
    
    /// <summary>
    /// 排临时参数信息
    /// </summary>
    public class BookletImpoParam : ImpoParameter
    {
        /// <summary>
        ///设置拼大版纸张类型
        /// </summary>
        public ImposeType ImposeType { get; set; }

        /// <summary>
        /// 页面对齐方式
        /// </summary>
        public PageAlignment Alignment { private get; set; }

        /// <summary>
        /// 页面对齐方式获得器
        /// </summary>
        public PageAlignment GetAlignment
        {
            // Booklet-only settings fall back to fixed defaults for other impose types: Center
            // alignment, Left binding and StackStich binding.
            get
            {
                //小册特有属性，但通过继承扩展将简化结构
                return ImposeType == ImposeType.Booklet ? Alignment : PageAlignment.Center;
            }
        }

        /// <summary>
        /// 装订方向
        /// </summary>
        public BindingDirection Direction { private get; set; }

        /// <summary>
        /// 装订方向
        /// </summary>
        public BindingDirection GetDirection
        {
            get
            {
                //小册特有属性，但通过继承扩展将简化结构
                return ImposeType == ImposeType.Booklet ? Direction : BindingDirection.Left;
            }
        }

        /// <summary>
        /// 页面间距
        /// </summary>
        public float PageSpace { private get; set; }

        /// <summary>
        /// 订口
        /// </summary>
        public float BindArea { private get; set; }

        /// <summary>
        /// 页面间距
        /// </summary>
        public float GetPageSpace
        {
            // For booklets the binding area takes the place of page spacing, so only the field
            // that matches the impose type is used.
            get
            {
                //注意二者合并，仅为统一
                return ImposeType == ImposeType.Booklet ? BindArea : PageSpace;
            }
        }

        public bool PageFit { get; set; }
        public bool FitToPage { get; set; }
        /// <summary>
        /// Booklets use PageFit and other types use FitToPage.
        /// </summary>
        public bool IsZoomToFit
        {
            get
            {
                //注意二者合并，仅为统一
                return ImposeType == ImposeType.Booklet ? PageFit : FitToPage;
            }
        }

        /// <summary>
        /// 设置装订方式
        /// </summary>
        public BindingMethod Binding;

        /// <summary>
        /// 设置外爬移
        /// </summary>
        public float[] OuterCreep;

        /// <summary>
        /// 设置内爬移
        /// </summary>
        public float[] InnerCreep;

        /// <summary>
        /// 装订方式获得器
        /// </summary>
        public BindingMethod GetBinding
        {
            get
            {
                //小册特有属性，但通过继承扩展将简化结构
                return ImposeType == ImposeType.Booklet ? Binding : BindingMethod.StackStich;
            }
        }

        /// <summary>
        /// 是否双面印刷
        /// </summary>
        public bool IsDuplex
        {
            get
            {
                // Anything other than DoubleFace.Simple counts as duplex.
                return DoubleFace == DoubleFace.Simple ? false : true;
            }
        }

        /// <summary>
        /// 是否单面叠印
        /// </summary>
        public bool IsStackingSingle
        {
            get
            {
                // Stacking is ImposeType.None; single or duplex depends only on the DoubleFace
                // setting.
                return ImposeType == ImposeType.None && !IsDuplex;
            }
        }

        /// <summary>
        /// 是否双面叠印
        /// </summary>
        public bool IsStackingDuplex
        {
            get
            {
                return ImposeType == ImposeType.None && IsDuplex;
            }
        }

        /// <summary>
        /// 设置拼版参数页面顺序:任意叠印/正面/反面
        /// </summary>
        public System.Collections.Generic.IList<int> PageIDs;

        /// <summary>
        /// 单双面设置
        /// </summary>
        public DoubleFace DoubleFace { get; set; }

        /// <summary>
        /// 纸张宽度
        /// </summary>
        public float PaperWidth { get; set; }

        /// <summary>
        /// 纸张高度
        /// </summary>
        public float PaperHeight { get; set; }

        /// <summary>
        /// 是否添加书封
        /// </summary>
        public bool IsCover = false;

        /// <summary>
        /// 是否添加书封--前
        /// </summary>
        public bool FrontCover = false;

        /// <summary>
        /// 书封--前
        /// </summary>
        public bool FrontCover2 = false;

        /// <summary>
        /// 书封--后
        /// </summary>
        public bool BackCover = false;

        /// <summary>
        /// 书封--后
        /// </summary>
        public bool BackCover3 = false;

        /// <summary>
        /// 连印组数
        /// </summary>
        public int LineGroupNum;
    }
}
