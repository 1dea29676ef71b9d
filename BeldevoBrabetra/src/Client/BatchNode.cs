/*
 * Builds database queries over a graph of nodes and resources and packs the results into ResBox
 * records. NodeInOrdered and NodeOutOrdered return deferred, Inx-ordered queries for a node's
 * entry and exit resources. Their results can be passed straight to ParentsByType, ParentIDByType
 * or ChildrenByType, which follow dependency links up or down to resources of a given type. A
 * second group filters a task's operations by finish tag or status. The delegates only fix the
 * signatures of list readers that take a DBContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Stock;
using Beldevo.Brabetra.Process;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// Holds only static extension methods, a nested record type and delegate signatures, with no
    /// shared state.
    /// </summary>
    public static class BatchNode
    {
        # region 数据转换

        /// <summary>
        /// One row of a dependency walk: the resource to show, the ID of the resource it hangs
        /// under, and an optional stamp copied from the node entry.
        /// </summary>
        public class ResBox
        {
            /// <summary>
            /// What this holds depends on the method: a parent's own ID, a node entry's ResID, or
            /// the owning resource's ID.
            /// </summary>
            public int ParentID;
            public IResource Res;
            /// <summary>
            /// Null when the result was built from Resource rows or from distinct parents, because
            /// no entry stamp is carried there.
            /// </summary>
            public DateTime? RefStamp;
        }

        #endregion

        # region 网络流的求解

        #region Node

        /// <summary>
        /// 获取节点的所有的入口资源的有序序列
        /// </summary>
        /// <param name="db"></param>
        /// <param name="nodeID"></param>
        /// <returns></returns>
        public static IQueryable<NodeResIn> NodeInOrdered(this DBContext db, int nodeID)
        {
            // Deferred query; the caller can keep composing it before it runs against the
            // database.
            return from o in db.Context.NodeResIns where o.NodeID == nodeID orderby o.Inx select o;
        }

        /// <summary>
        /// 获取节点的所有的出口资源的有序序列
        /// </summary>
        /// <param name="db"></param>
        /// <param name="nodeID"></param>
        /// <returns></returns>
        public static IQueryable<Resource> NodeOutOrdered(this DBContext db, int nodeID)
        {
            // Exit resources are Resource rows carrying the node's NodeID, not a separate link
            // table.
            return from o in db.Context.Resources where o.NodeID == nodeID orderby o.Inx select o;
        }

        /// <summary>
        /// 查找指定类型的上层资源ID
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="parentResType"></param>
        /// <returns></returns>
        public static IEnumerable<ResBox> ParentsByType(this IQueryable<NodeResIn> obj, int parentResType)
        {
            // For each entry, only the first linked parent of the requested type is kept, so other
            // parents of that type are ignored.
            var parents = from o in obj select o.Resource.Depend_Parents.Select(d => d.Resource_Parent).Where(c => c.Type == parentResType).First();
            // Distinct runs in the query, so two entries sharing a parent give one box; null rows
            // are dropped, and Res and ParentID both describe the parent.
            return parents.Distinct().AsEnumerable().Where(o => o != null).Select(o => new ResBox { Res = o.WrapRes(), ParentID = o.ID });
        }

        /// <summary>
        /// 获取上级资源ID表
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="parentResType"></param>
        /// <returns></returns>
        public static IEnumerable<ResBox> ParentIDByType(this IQueryable<NodeResIn> obj, int parentResType)
        {
            // Unlike ParentsByType, Res is the entry resource itself and the entry's stamp is
            // kept, giving one box per entry.
            var IDs = from o in obj select o.Resource.Depend_Parents.Select(d => d.Resource_Parent).Where(c => c.Type == parentResType).Select(c => new { Child = o.Resource, ParentID = c.ID, Stamp = o.ResStamp }).First();
            return IDs.AsEnumerable().Where(o => o != null).Select(o => new ResBox { Res = o.Child.WrapRes() , ParentID = o.ParentID , RefStamp = o.Stamp });
        }

        /// <summary>
        /// 获取下级资源ID表
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="childResType"></param>
        /// <returns></returns>
        public static IEnumerable<ResBox> ChildrenByType(this IQueryable<NodeResIn> obj, int childResType)
        {
            // SelectMany flattens the children of every entry; children are sorted by Inx within
            // each entry, and the entry order comes from the source query.
            var IDs = obj.SelectMany(o => o.Resource.Depend_Children.Select(d => d.Resource_Child).Where(c => c.Type == childResType).OrderBy(c => c.Inx)
                .Select(c => new { Child = c, ParentID = o.ResID, Stamp = o.ResStamp }));
            // ParentID is the entry's ResID, so each child can be grouped back under the entry it
            // came from.
            return IDs.AsEnumerable().Select(o => new ResBox { Res = o.Child.WrapRes(), ParentID = o.ParentID, RefStamp = o.Stamp });
        }

        /// <summary>
        /// 获取下级资源ID表
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="childResType"></param>
        /// <returns></returns>
        public static IEnumerable<ResBox> ChildrenByType(this IQueryable<Resource> obj, int childResType)
        {
            // Same walk as the NodeResIn overload, but starting from Resource rows, so no stamp is
            // available.
            var IDs = obj.SelectMany(o => o.Depend_Children.Select(d => d.Resource_Child).Where(c => c.Type == childResType).OrderBy(c => c.Inx)
                      .Select(c => new { Child = c, ParentID = o.ID }));
            return IDs.AsEnumerable().Select(o => new ResBox { Res = o.Child.WrapRes(), ParentID = o.ParentID });
        }

        #endregion

        #region oper
        /// <summary>
        /// 获取任务下的所有作业
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static IEnumerable<OperClass> FetchAll(this INodeOper obj)
        {
            return obj.Opers().WrapOper();
        }

        /// <summary>
        /// 获取任务下的所有未完结的作业
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static IEnumerable<OperClass> NotFinish(this INodeOper obj)
        {
            // Keeps only operations whose process has FinishTag equal to 0.
            return obj.Opers().Where(o=>o.Process.FinishTag == 0).WrapOper();
        }

        /// <summary>
        /// 获取任务下运行中的作业
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static IEnumerable<OperClass> Running(this INodeOper obj)
        {
            // Filters on the operation's own Status, not on its process.
            return obj.Opers().Where(o => o.Status == 1).WrapOper();
        }

        /// <summary>
        /// 获取任务下尚未完结的作业的数量
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int CountNotFinish(this INodeOper obj)
        {
            // Uses the same filter as NotFinish but returns a count instead of wrapped operations.
            return obj.Opers().Where(o => o.Process.FinishTag ==0).Count();
        }

        #endregion

        /// <summary>
        /// 门空间列表读取
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public delegate IEnumerable<INode> Portal(DBContext db);

        /// <summary>
        /// 流程列表读取
        /// </summary>
        /// <param name="db"></param>
        /// <param name="nodeID"></param>
        /// <returns></returns>
        public delegate IEnumerable<INode> FlowFrom(DBContext db, int nodeID);

        /// <summary>
        /// 流程列表读取
        /// </summary>
        /// <param name="db"></param>
        /// <param name="nodeID"></param>
        /// <returns></returns>
        public delegate IEnumerable<INode> FlowTo(DBContext db, int nodeID);

        /// <summary>
        /// 获取节点的入口资源
        /// </summary>
        /// <param name="db"></param>
        /// <param name="nodeID"></param>
        /// <returns></returns>
        public delegate IEnumerable<ResBox> InList(DBContext db, int nodeID);
        /// <summary>
        /// 获取节点的出口资源
        /// </summary>
        /// <param name="db"></param>
        /// <param name="nodeID"></param>
        /// <returns></returns>
        public delegate IEnumerable<ResBox> OutList(DBContext db, int nodeID);

        # endregion
    }
}
