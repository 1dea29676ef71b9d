using System.Collections.Generic;
using Beldevo.Brabetra.Stock;


namespace Beldevo.Brabetra.Process
{
    /// <summary>
    /// Processing node: Input holds resources to process, Output hands them downstream.
    /// </summary>
    public interface INodeProcess : INodeService
    {
        /// <summary>
        /// 该节点为处理节点，处理input中的资源，资源档口为output
        /// </summary>
        IEnumerable<IResource> Input { get; set; }

        /// <summary>
        /// 向节点中添加资源,对应JDF的加性输入
        /// </summary>
        void Merge(IEnumerable<IResource> res);
        /// <summary>
        /// 节点的状态
        /// </summary>
        bool Hold { get; set; }

        /// <summary>
        /// 流出的方法
        /// </summary>
        /// <param name="extensions">扩展字符串列表</param>
        /// <returns>作业输出的资源数</returns>
        int Commit(IEnumerable<IResource> res, int prior, params string[] extensions);

        /// <summary>
        /// 流入的方法
        /// </summary>
        /// <returns>作业输出的资源数</returns>
        int FlowIn(IEnumerable<IResource> res, int prior);

    }
}
