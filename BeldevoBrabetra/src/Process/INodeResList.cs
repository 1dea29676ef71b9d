/*
 * Node service for a node's output resource set. Assigning Output and calling Merge both grow the
 * set rather than replace it.
 */
using System.Collections.Generic;
using Beldevo.Brabetra.Stock;


namespace Beldevo.Brabetra.Process
{
    public interface INodeResList : INodeService
    {
        /// <summary>
        /// 输出中的资源集合。该方法只能添加资源。
        /// </summary>
        IEnumerable<IResource> Output { get; set; }

        /// <summary>
        /// 向节点中添加资源,对应JDF的加性输入
        /// </summary>
        void Merge(IEnumerable<IResource> res);
    }
}
