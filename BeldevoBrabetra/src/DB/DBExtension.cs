/*
 * Restores parent-child node links from a backup. Each saved link's Parent and Child are
 * translated through the node ID map in the restore context. All links are inserted in one submit,
 * or none are if any endpoint is unmapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Collections;
using Beldevo.Brabetra;
using System.Linq.Expressions;
using Beldevo.Brabetra.DB;
using System.Runtime.Serialization;
using Beldevo.Brabetra.Backup;
using Beldevo.Brabetra.Process;


namespace Beldevo.Brabetra.DB
{
    [DataContract]
    public class NodeChainBK
    {
        [DataMember]
        public int Parent;
        [DataMember]
        public int Child;
    }

    [DataContract]
    [BackupContract]
    [KnownType(typeof(NodeChainBK))]
    public class RestoreNodeChainAction : IRestoreAction
    {

        private List<NodeChainBK> _list;
        [DataMember]
        public List<NodeChainBK> List { get { return _list; } set { _list = value; } }

        public bool Restore(Collections.IKeyedFactory<Type, Object> ctx)
        {
            // Keys are the saved node IDs and values are the IDs to link instead. For example, a
            // saved link 5→7 with the map {5:20, 7:21} becomes 20→21.
            var map = ctx.Find<MapRowID<Node>>().Map;
            // 确认map中包含节点
            if (List.All(o => map.ContainsKey(o.Child) && map.ContainsKey(o.Parent)))
            {
                using (var db = DBContext.Default())
                {
                    db.Context.NodeChains.InsertAllOnSubmit(List.Select(o => new NodeChain()
                    {
                        Parent = map[o.Parent],
                        Child = map[o.Child]
                    }));
                    db.SubmitChanges();
                }
                return true;
            }
            // One unmapped endpoint blocks the whole list, and false reports that no link was
            // written.
            return false;
        }
    }
}
