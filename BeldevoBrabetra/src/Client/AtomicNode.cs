/*
 * Groups delegate signatures for node operations that each touch a single entity. They cover
 * linking and unlinking a parent and child, adding to or setting a node's input resource list,
 * creating and connecting portals, and deleting a node. Each delegate is atomic only for its own
 * entity, so an operation built from several of them must run inside one transaction. INodeOper is
 * a separate node service that exposes operation records as a query.
 */
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Process;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// 实体级原子操作封装;请谨记，操作级的原子操作必须在一个事务中实现
    /// </summary>
    public static class AtomicNode
    {
        /// <summary>
        /// 为一个node链接子
        /// </summary>
        public delegate void Chain(int parentID, int childID);

        /// <summary>
        /// 为一个node拆卸子
        /// </summary>
        public delegate void Break(int parentID, int childID);

        /// <summary>
        /// 批量添加资源到加性列表中，如果资源以前已经在列表中，不产生任何作用。
        /// 该操作是幂等的。
        /// </summary>
        public delegate void AddInList(int nodeID, IEnumerable<int> resID);

        /// <summary>
        /// 批量设置输入列表
        /// </summary>
        public delegate void SetInList(int nodeID, IEnumerable<int> resID);

        /// <summary>
        /// 产生一个node的Portal
        /// </summary>
        /// <param name="nodeID"></param>
        /// <returns>创建的portal节点ID</returns>
        public delegate int PortalNode(int nodeID);

        public delegate int AddPortal(int nodeID);

        public delegate int ConnectPortal(int portalID, int jobID);

        /// <summary>
        /// 删除node
        /// </summary>
        public delegate void Delete(int nodeID);
    }

    public interface INodeOper : INodeService
    {
        /// <summary>
        /// Returned as IQueryable, so callers can add filters that the LINQ provider translates
        /// before the query runs.
        /// </summary>
        IQueryable<Oper> Opers();
    }
}
