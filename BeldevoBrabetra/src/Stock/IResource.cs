using System;
using Beldevo.Brabetra.DB;
using System.Xml.Linq;

namespace Beldevo.Brabetra.Stock
{
    /// <summary>
    /// Common view of a stored resource; ResType takes values from ResTypeID.
    /// </summary>
    public interface IResource
    {
        /// <summary>
        /// 底层数据库行，禁止调用DataContext.SubmitChanges的方法
        /// </summary>
        Resource DBRow { get; }
        /// <summary>
        /// 资源类型
        /// </summary>
        byte ResType { get; }
        /// <summary>
        /// 唯一ID,主键
        /// </summary>
        int ID { get; }
        /// <summary>
        /// 资源名称
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 用于显示的说明信息
        /// </summary>
        string DisplayInfo { get; }
        /// <summary>
        /// 版本号
        /// </summary>
        DateTime Version { get; set; }
        /// <summary>
        /// 最后更新日志
        /// </summary>
        DateTime LastUpdate { get; }
        /// <summary>
        /// 额外的xml属性，可以记录一些本资源的配置信息
        /// </summary>
        XElement TagXML { get; set; }
        /// <summary>
        /// 序列化资源属性
        /// </summary>
        ResDetail CopyDetail();

        /// <summary>
        /// 反序列化属性到资源属性
        /// </summary>
        void SetDetail(ResDetail info);
    }

    /// <summary>
    /// Typed form whose CopyInfo and SetInfo use the concrete detail type D.
    /// </summary>
    public interface IResource<D>:IResource where D:ResDetail
    {
        /// <summary>
        /// 属性copy
        /// </summary>
        D CopyInfo();

        /// <summary>
        /// 属性设定
        /// </summary>
        /// <param name="info">将被设置到属性的info</param>
        void SetInfo(D info);
    }
}
