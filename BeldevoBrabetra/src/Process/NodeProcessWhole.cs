/*
 * Node process that handles the node's inputs as a whole. The Input setter rewrites the rows in
 * Inx order and clears a stamp only where a row's resource changes. Commit replaces the whole
 * input list under a lock, inside a snapshot transaction, and then calls a commit delegate. FlowIn
 * merges the incoming IDs and, unless the node is held, commits the node's entire current Input
 * rather than just the incoming resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Stock;
using System.Diagnostics;
using System.Data.Linq.SqlClient;
using Beldevo.Collections;

namespace Beldevo.Brabetra.Process
{
    public class NodeProcessWhole : INodeProcess
    {
        public Func<Node, IEnumerable<IResource>, int, int> DoCommit { get; set; }
        public Func<Node, IEnumerable<IResource>, int, string[], int> DoCommitEx { get; set; }
        /// <summary>
        /// Points the first count rows at the resources in the same positions and sets each row's
        /// Inx to its position. A row whose resource changes loses its stamp, while an unchanged
        /// row keeps it. For example, rows [A, B] given [A, C] keep A's stamp, and row 1 becomes C
        /// with no stamp.
        /// </summary>
        void Replace(List<NodeResIn> list, List<Resource> res, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var resIn = list[i];
                if (resIn.Resource != res[i])
                {
                    resIn.Resource = res[i];
                    resIn.ResStamp = default(DateTime?);
                }
                resIn.Inx = i;
            }
        }

        public virtual IEnumerable<IResource> Input
        {
            get
            {
                return from o in DBRow.NodeResIns
                       orderby o.Inx
                       select o.Resource.WrapRes();
            }
            set
            {
                //增删改资源，尽量不破坏ResIn
                //尤其要保持节点生产资源的时间戳，因此尽量利用原有的ResIn
                List<Resource> res = value.Select(res1 => res1.DBRow).ToList();
                // Unlike NodeProcessDef, the rows are sorted by Inx, so reuse follows the current
                // input order.
                List<NodeResIn> resIn = (from o in DBRow.NodeResIns
                                         orderby o.Inx
                                         select o).ToList();
                if (resIn.Count > res.Count)
                {
                    //清理多余的ResIn
                    
                    Replace(resIn, res, res.Count);
                    // The rows past the first res.Count are the ones removed, and the removal is
                    // submitted at once.
                    resIn.Skip(res.Count).RemoveRef();
                    DBContext.Current.SubmitChanges();
                }
                else
                {
                    //新增ResIn
                    Replace(resIn, res, resIn.Count);

                    int append = resIn.Count;
                    foreach (var res1 in res.Skip(append))
                    {
                        // New rows are linked to the node through Node and are not added to resIn.
                        // Inx continues from the old row count, so 2 rows and 4 resources give new
                        // rows with Inx 2 and 3.
                        NodeResIn resIn1 = new NodeResIn();
                        resIn1.Node = DBRow;
                        resIn1.Resource = res1;
                        resIn1.Inx = append;
                        append++;
                    }
                }
            }
        }

        //按输出口直接合并节点资源。合并分几个步骤：
        //1. 如果被合并的资源已经有引用，则先去除。
        //2. 如果被合并的资源之前是本节点输入资源，则先去除。
        //3. 新增引用。
        public virtual void Merge(System.Collections.Generic.IEnumerable<IResource> res)
        {
            DBRow.MergeResIn(res);
        }

        //节点流入、流出是否挂起
        public virtual bool Hold
        {
            get { return (((DBNodeStatus)DBRow.Status) & DBNodeStatus.HOLD) != 0; }
            set
            {
                if (value) DBRow.Status |= (int)DBNodeStatus.HOLD;
                else DBRow.Status &= ~(int)DBNodeStatus.HOLD;
            }
        }

        //扩展流出。
        //如果节点的InRes是由流程传输而来的参入资源，则需要变动节点资源。否则不变动节点资源。
        //根据ResIn的构造规则，变动必然在节点尾部发生。因此在处理长列表时继续有优化余地。
        public virtual int Commit(IEnumerable<IResource> res, int prior, params string[] extensions)
        {
            List<IResource> list = res.ToList();

            // The lock covers only the rewrite of the inputs; the commit delegates run after it is
            // released.
            using (NodeLocker.LockResIn(DBRow.ID))
            {
                DBTrans.Snapshot().AutoSubmit(db =>
                {
                    // The node is loaded again inside the snapshot transaction, and Input is set
                    // through that node's own INodeProcess. This means the write goes through db,
                    // not through this instance's DBRow.
                    INode node = db.LoadNode(DBRow.ID);
                    INodeProcess processor = node.Service<INodeProcess>();
                    processor.Input = ResourceExtension.Load(db, list.Select(o => o.ID));
                });
            }
            
            // The delegate gets the committed list itself; extensions are passed on to DoCommitEx when it is set.
            if (DoCommitEx != null && extensions != null && extensions.Length > 0)
                return DoCommitEx(DBRow, list, prior, extensions);
            // Otherwise DoCommit is called and the extensions are dropped, so DoCommit must be
            // non-null here.
            return DoCommit(DBRow, list, prior);
        }

        //流入资源。
        //如果节点的InRes是由流程传输而来的参入资源，则需要变动节点资源。否则不变动节点资源。
        //根据ResIn的构造规则，变动必然在节点尾部发生。因此在处理长列表时继续有优化余地。
        public virtual int FlowIn(IEnumerable<IResource> res, int prior)
        {
            List<IResource> list = res.ToList();
            var idList = list.Select(o => o.ID);

            // Unlike NodeProcessDef.FlowIn, an exception from this merge is not caught and leaves
            // FlowIn.
            NodeExtension.MergeResIn(DBRow.ID, idList);

            // Input is read from DBRow, so every input of the node is committed in Inx order, not
            // only the resources in list.
            if (this.Hold) return 0;
            else return DoCommit(DBRow, Input, prior);
        }


        public Node DBRow { get; set; }
    }
}
