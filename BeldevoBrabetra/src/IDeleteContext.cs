using System;

namespace Beldevo.Brabetra
{
    /// <summary>
    /// 表示一个删除场景，并提供添加一个资源引起的链式删除过程。
    /// </summary>
    /// <remarks>
    /// 每个被添加的对象将在方法返回之前被删除，
    /// </remarks>
    public interface IDeleteContext<T>
    {
        /// <summary>
        /// 将一个对象加入删除序列
        /// </summary>
        /// <param name="obj"></param>
        void Delete(T obj);

        /// <summary>
        /// 登记一个延迟删除调用
        /// </summary>
        /// <remarks>
        /// 链式删除中，出于删除顺序的考虑，
        /// 某些文件系统删除调用需要延迟功能
        /// </remarks>
        /// <param name="call"></param>
        void RegisterDefered(Action call);


        /// <summary>
        /// 通知链式删除过程遇到错误
        /// </summary>
        /// <remarks>
        /// 会触发全局事件进行数据一致性检验工作
        /// </remarks>
        /// <param name="e"></param>
        void DeletionFlawed(Exception e);
    }

}
