/*
 * Default INodeProcess for a node stored as a Node row. It exposes the node's NodeResIns as a
 * resource list ordered by Inx, and rewrites that list while keeping the stamps of resources that
 * stay. It also toggles the HOLD status bit. Commit and FlowIn merge the incoming IDs into the
 * node's inputs and then pass the resources to the DoCommitEx or DoCommit delegate. DBRow and
 * whichever delegate is used must be set first.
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
    public class NodeProcessDef : INodeProcess
    {
        public static readonly string RIC = ".ric";
        public static readonly string MCF = ".mcf";
        public static readonly string OFD = "_ofd";

        public Func<Node, IEnumerable<IResource>, int, int> DoCommit { get; set; }
        public Func<Node, IEnumerable<IResource>, int, string[], int> DoCommitEx { get; set; }
                
        /// <summary>
        /// Builds a map from resource ID to stamp, using only rows that carry a stamp. If two rows
        /// share a ResID, the later one wins.
        /// </summary>
        static Dictionary<int, DateTime> RefMap(IEnumerable<NodeResIn> resIn)
        {
            Dictionary<int, DateTime> map = new Dictionary<int, DateTime>();
            resIn = resIn.Where(o => o.ResStamp.HasValue);
            foreach (NodeResIn res in resIn)
                map[res.ResID] = res.ResStamp.Value;
            return map;
        }

        //将输入转化为资源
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
                Resource[] res = value.Select(res1 => res1.DBRow).ToArray();
                // Existing rows are taken in the order the collection yields them, not sorted by
                // Inx, and row i is reused for resource i.
                List<NodeResIn> resIn = DBRow.NodeResIns.ToList();
                // The stamps are captured before any row changes, so a stamp follows its resource
                // ID even when that resource lands on another row.
                Dictionary<int, DateTime> test = RefMap(resIn);
                
                // With 5 rows and 3 resources, rows 3 and 4 are removed and the change is
                // submitted at once. With 3 rows and 5 resources, two new rows tied to this node
                // are added.
                if (resIn.Count > res.Length)
                {
                    //清理多余的ResIn
                    resIn.Skip(res.Length).RemoveRef();
                    DBContext.Current.SubmitChanges();
                }
                else
                {
                    //新增ResIn
                    int append = res.Length - resIn.Count;
                    for (int i = 0; i < append; i++)
                        resIn.Add(new NodeResIn { Node = DBRow });
                }
                
                //修改资源
                for (int i = 0; i < res.Length; i++)
                {
                    DateTime stamp;
                    NodeResIn resIn1 = resIn[i];
                    Resource res1 = res[i];
                    // A reused row whose new resource had no stamp is left with no stamp.
                    if (test.TryGetValue(res1.ID, out stamp))
                    {
                        resIn1.ResStamp = stamp;
                    }
                    else
                    {
                        resIn1.ResStamp = null;
                    }
                    // Inx is reset to the list position, so the getter returns the resources in
                    // the order they were assigned.
                    resIn1.Inx = i;
                    resIn1.Resource = res[i];
                }
            }
        }

        //按输出口直接合并节点资源。合并分几个步骤：
        //1. 如果被合并的资源已经有引用，则先去除。
        //2. 如果被合并的资源之前是本节点输入资源，则先去除。
        //3. 新增引用。
        public virtual void Merge(IEnumerable<IResource> res)
        {
            List<IResource> list = res.ToList();
            
            //更新引用
            DBRow.MergeResIn(list);
        }

        //节点流入、流出是否挂起
        public virtual bool Hold
        {
            // Only the HOLD bit is read or changed; the setter leaves the other status bits as
            // they are.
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
            // First throws on an empty list, so Commit needs at least one resource. Only the first
            // item's type decides whether IDs are merged, so a list that starts with a JOB
            // resource skips the merge for every item.
            var first = list.First();
            if (first.ResType != (int)ResType.JOB)
            {
                var idList = list.Select(o => o.ID);
                NodeExtension.MergeResIn(DBRow.ID, idList);
            }
            // DoCommitEx must be set, and it receives the full list whether or not a merge took
            // place.
            return DoCommitEx(DBRow, list, prior, extensions);
        }

        //流入资源。
        //如果节点的InRes是由流程传输而来的参入资源，则需要变动节点资源。否则不变动节点资源。
        //根据ResIn的构造规则，变动必然在节点尾部发生。因此在处理长列表时继续有优化余地。
        public virtual int FlowIn(IEnumerable<IResource> res, int prior)
        {
            List<IResource> list = res.ToList();
            // Any exception from the merge is swallowed, so the hold check and commit still run
            // even if the inputs were not updated.
            try
            {
                var idList = list.Select(o => o.ID);
                NodeExtension.MergeResIn(DBRow.ID, idList);
            }
            catch
            {
            }

            // While HOLD is set, resources are merged but not committed, and 0 is returned.
            if (this.Hold)
                return 0;
            else
                return DoCommit(DBRow, list, prior);
        }

        public Node DBRow { get; set; }
    }
}
