/*
 * Tracks a node's input resource references with timestamps. It can list them, mark one ID with an
 * optional stamp, look up stamps for given IDs, and list the outputs meant for downstream nodes.
 */
using System.Collections.Generic;
using Beldevo.Brabetra.Stock;
using System;
namespace Beldevo.Brabetra.Process
{
    public interface INodeProcess2 : INodeService
    {
        /// <summary>
        /// 返回书签列表
        /// </summary>
        IEnumerable<ResRefStamp> ResInStamp();

        /// <summary>
        /// 标记资源ID
        /// </summary>
        void Mark(int resID, DateTime? stamp);

        IEnumerable<ResRefStamp> ResInRef(IEnumerable<int> resID);

        /// <summary>
        /// 返回输出对象（致下游节点）
        /// </summary>
        IEnumerable<ResRefBox> ResRef();
    }
}
