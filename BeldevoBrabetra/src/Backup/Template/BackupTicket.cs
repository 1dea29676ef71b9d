/*
 * Restores a saved job template into a job: NodeRestoreNode recreates node rows under fresh
 * per-job node IDs and fills a map from each backed-up node's ID to its new row's ID, and
 * NodeRestoreChain then rebuilds the parent/child links through that map. Before a node is
 * created, both restore paths keep its JTP ID only if a JTP with that ID and the node's type
 * exists, otherwise taking the first JTP of that type or none. AutoCreateNode hands each node to
 * AutoCreateControler, which picks a creation strategy by node type. NodeBackup links backup
 * extensions through Next, and each base call defers to the next link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using Beldevo.Collections;
using Beldevo.Brabetra;
using Beldevo.Brabetra.DB;
using System.Runtime.Serialization;
using Beldevo.Brabetra.Process;
using System.Globalization;
using Beldevo.Brabetra.Backup;
using Beldevo.Brabetra.JTP;

namespace Beldevo.Brabetra.Backup.Template
{
    /// <summary>
    /// Node创建服务的扩展接口
    /// </summary>
    public abstract class NodeBackup : INodeBackup
    {
        private INodeBackup _next;
        [DataMember]
        public INodeBackup Next { get { return _next; } set { _next = value; } }
        /// <summary>
        /// 创建分拣快照服务，扩展的实例需要检查jobID与type是否误配置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="jobID"></param>
        /// <returns></returns>
        public virtual IQueryable<Node> Nodes(DBContext db, int jobID)
        {
            // The base class handles nothing itself: it forwards to the next link, and the end of
            // the chain yields null.
            if (Next != null) return Next.Nodes(db, jobID);
            return null;
        }
        /// <summary>
        /// 备份Node节点，扩展的实例需要检查jobID与type是否误配置
        /// </summary>
        /// <param name="nodes">要备份的节点</param>
        /// <returns></returns>
        public virtual INodeRestore Backup(List<int> nodes, string path)
        {
            // Same forwarding as Nodes, so a subclass that does not handle a request can call the
            // base to pass it on.
            if (Next != null) return Next.Backup(nodes, path);
            return null;
        }
    }
    /// <summary>
    /// 快照模版
    /// </summary>
    public abstract class CreateProof : ITicketBackup
    {
        /// <summary>
        /// Being an explicit implementation, this backup is reachable only through ITicketBackup,
        /// where it throws; templates of this kind are only restored.
        /// </summary>
        void ITicketBackup.Backup(int jobID, string path, string creator, string createTime)
        {
            throw new NotSupportedException();
        }

        public abstract void Restore(int jobID, string path, int xOffset, int yOffset, params object[] obj);
    }

    /// <summary>
    /// Node恢复服务配置模版
    /// </summary>
    [BackupContract]
    [KnownType(typeof(NodeBK))]
    [DataContract]
    public class NodeRestoreNode
    {
        /// <summary>
        /// Both restore methods pair Nodes[i] with the i-th created row when filling the node map,
        /// which relies on Select keeping list order.
        /// </summary>
        [DataMember]
        public List<NodeBK> Nodes;

        /// <summary>
        /// 获取作业中下一个可用的节点ID，作业中无节点时返回10
        /// </summary>
        /// <param name="db"></param>
        /// <param name="jobID"></param>
        /// <returns></returns>
        private int NextNodeID(DBContext db, int jobID)
        {
            var nodeIDs = db.Nodes().Where(o => o.JobID == jobID).Select(o => o.NodeID).ToList();
            // Example: existing node IDs 10, 11 and 15 in the job give 16, and a job with no nodes
            // starts at 10.
            if (nodeIDs.Count > 0) return nodeIDs.Max() + 1;

            return 10;
        }
        /// <summary>
        /// 恢复Node,有nodeMap返回nodeID映射 不选择矩阵偏移
        /// </summary>
        /// <param name="nodeMap"></param>
        /// <param name="obj">扩展的参数，AutoCreateProofNode类的参数</param>
        public void AutoCreateNode(DBContext db, int jobID, Dictionary<int, int> nodeMap, params object[] obj)
        {
            // IDs are handed out in list order through nodeID++, so three nodes starting at 16 get
            // 16, 17 and 18.
            var nodeID = NextNodeID(db, jobID);
            var nodes = Nodes.Select(o =>
            {
                int? jtp = o.JtpID;
                // The saved JTP is kept only if one with that ID and the node's own type exists;
                // otherwise it is cleared on the backup record and replaced by the first JTP of
                // that type, or null when there is none.
                if (!db.AllJTP().Any(j => j.JTPID == o.JtpID && j.JTPType == o.NodeType))
                {
                    o.JtpID = null;
                    jtp = null;
                    var jtpID = db.JTPFromType(o.NodeType);
                    if (jtpID.Count() > 0)
                    {
                        jtp = jtpID.First().JTPID;
                    }
                }
                // tag :JTP type 164,165,168,169,170,174,176,177 hot folder  proof restore fail 
                if ((164 == o.NodeType) || (165 == o.NodeType) || (168 == o.NodeType) || (169 == o.NodeType) || (170 == o.NodeType) || (174 == o.NodeType) || (-1 == o.NodeType) || (176 == o.NodeType) || (177 == o.NodeType))
                {
                    // For these proof and hot-folder types the JTP comes from the caller's first
                    // extra argument, replacing the lookup result; type 100 also goes to the proof
                    // creator but keeps the looked-up JTP.
                    jtp = int.Parse(obj[0].ToString());
                }
                // The creators read this array as param[0] = jobID, param[1] = JTP ID and param[2]
                // = node ID.
                return AutoCreateControler.createNode(db, o, new object[] { jobID, jtp, nodeID++ });
            }).ToList();
            // The proof creator only queues its rows, so this submit writes them; hot-folder rows
            // were already submitted inside their creator.
            db.SubmitChanges();
            for (int i = 0; i < Nodes.Count; i++)
                nodeMap[Nodes[i].ID] = nodes[i].ID;
        }

        /// <summary>
        /// 恢复Node,有nodeMap返回nodeID映射
        /// </summary>
        /// <param name="nodeMap"></param>
        /// <param name="xOffset">快照选择的位置的x偏移值（快照右键上下文菜单获得）</param>
        /// <param name="yOffset">快照选择的位置的y偏移值（快照右键上下文菜单获得）</param>
        public void Restore(int jobID, Dictionary<int, int> nodeMap, int xOffset, int yOffset)
        {
            using (DBContext db = DBContext.Default())
            {
                var nodeID = NextNodeID(db, jobID);
                int minx = 0;
                int miny = 0;
                int ix = xOffset;
                int iy = yOffset;
                // Offsetting runs only when at least one offset is positive; the smallest x and y
                // over the first two BBox fields of all nodes are found so that the group's
                // top-left corner can be moved to the chosen point.
                if (xOffset > 0 || yOffset > 0)
                {
                    for (int i = 0; i < Nodes.Count; i++)
                    {
                        var coordinates = Nodes[i].BBox.Split(' ');
                        if (i == 0)
                        {
                            minx = int.Parse(coordinates[0], CultureInfo.InvariantCulture);
                            miny = int.Parse(coordinates[1], CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            minx = Math.Min(minx, int.Parse(coordinates[0], CultureInfo.InvariantCulture));
                            miny = Math.Min(miny, int.Parse(coordinates[1], CultureInfo.InvariantCulture));
                        }
                    }
                    // Example: nodes at "30 40 …" and "20 50 …" give minimums 20 and 40; offsets
                    // (100, 200) make a shift of (80, 160), moving them to 110 200 and 100 210. If
                    // either offset is negative the shift is zero and positions stay.
                    if (ix >= 0 && iy >= 0)
                    {
                        ix -= minx;
                        iy -= miny;
                    }
                    else
                    {
                        ix = 0;
                        iy = 0;
                    }
                }
                var nodes = Nodes.Select(o =>
                {
                    int? jtp = o.JtpID;
                    if (!db.AllJTP().Any(j => j.JTPID == o.JtpID && j.JTPType == o.NodeType))
                    {
                        o.JtpID = null;
                        jtp = null;
                        var jtpID = db.JTPFromType(o.NodeType);
                        if (jtpID.Count() > 0)
                        {
                            jtp = jtpID.First().JTPID;
                        }
                    }

                    // Only the first two BBox fields move; the third and fourth are copied
                    // unchanged, and the new string is stored back on the backup record before it
                    // is copied to the new row.
                    if (xOffset > 0 || yOffset > 0)
                    {
                        var coordinates = o.BBox.Split(' ');
                        int x = ix + int.Parse(coordinates[0], CultureInfo.InvariantCulture);
                        int y = iy + int.Parse(coordinates[1], CultureInfo.InvariantCulture);
                        coordinates[0] = x.ToString(CultureInfo.InvariantCulture);
                        coordinates[1] = y.ToString(CultureInfo.InvariantCulture);
                        o.BBox = coordinates[0] + " " + coordinates[1] + " " + coordinates[2] + " " + coordinates[3];
                    }
                    return new Node()
                    {
                        Alias = o.Alias,
                        BBox = o.BBox,
                        JobID = jobID,
                        JtpID = jtp,
                        NodeID = nodeID++,
                        NodeType = o.NodeType,
                        Status = o.Status,
                        Tag = o.Tag
                    };
                }).ToList();
                // Unlike AutoCreateNode, this path builds plain rows itself and inserts them in
                // one batch, with no hot-folder directories and no JTP parameter loading.
                db.Context.Nodes.InsertAllOnSubmit(nodes);
                db.SubmitChanges();
                // The map is filled after the submit, so it reads each new row's ID as it stands
                // after the insert.
                for (int i = 0; i < Nodes.Count; i++)
                    nodeMap[Nodes[i].ID] = nodes[i].ID;
            }
        }
    }

    /// <summary>
    /// Hot-folder settings kept as XML in a node's Tag; HotFolderAutoCreate reads them, rewrites
    /// Paths[0] and writes them back.
    /// </summary>
    [DataContract]
    public class NodeHFDetail : NodeDetail
    {
        [DataMember]
        public string[] Paths;
        [DataMember]
        public bool IncludeSubDir;
        [DataMember]
        public int Priority = 50;
        [DataMember]
        public string[] Filters;
        [DataMember]
        public string PostProcess;
    }
    /// <summary>
    /// NodeChain恢复服务配置模版
    /// </summary>
    [BackupContract]
    [KnownType(typeof(NodeChainBK))]
    [DataContract]
    public class NodeRestoreChain
    {
        [DataMember]
        public List<NodeChainBK> Chains;
        public void Restore(int jobID, Dictionary<int, int> nodeMap)
        {
            using (var db = DBContext.Default())
            {
                // This must run after a node restore has filled nodeMap: both ends of every chain
                // are looked up by backed-up ID, and an ID missing from the map makes the
                // Dictionary indexer throw KeyNotFoundException.
                var chains = Chains.Select(o => new NodeChain()
                {
                    Child = nodeMap[o.Child],
                    Parent = nodeMap[o.Parent]
                }).ToList();
                db.Context.NodeChains.InsertAllOnSubmit(chains);
                db.SubmitChanges();
            }
        }
    }
    [DataContract]
    public class TicketTemplate
    {
        [DataMember]
        public NodeRestoreNode Node;
        [DataMember]
        public NodeRestoreChain Chain;
        /// <summary>
        /// Restore extension whose Restore(nodeMap, path) takes the same kind of node map that
        /// Chain's Restore takes.
        /// </summary>
        [DataMember]
        public INodeRestore Restore;
        [DataMember]
        public string Creator;
        [DataMember]
        public string CreateTime;
    }

    /// <summary>
    /// 自动创建Proof/HotFolder的扩展接口
    /// </summary>
    public abstract class AutoCreateProofNode
    {
        /// <summary>
        /// obj carries jobID, JTP ID and node ID in that order, as built by AutoCreateNode.
        /// </summary>
        public abstract Node AutoCreate(DBContext db, NodeBK o, object[] obj);
    }

    /// <summary>
    /// 自动创建controler ，根据node 类型返回指定的自动创建策略
    /// </summary>
    internal class AutoCreateControler
    {
        public static Node createNode(DBContext db, NodeBK o, object[] param)
        {
            AutoCreateProofNode node = null;
            // Type -1 gets the hot-folder creator and the listed types the proof creator; for any
            // other type node stays null and null is returned.
            switch (o.NodeType)
            {
                case -1:
                    node = new HotFolderAutoCreate();
                    break;

                case 100:
                case 164:
                case 165:
                case 168:
                case 169:
                case 170:
                case 174:
                case 176:
                case 177:
                    node = new ProofAutoCreate();
                    break;
            }
            if (node == null)
                return null;
            return node.AutoCreate(db, o, param);
        }
    }

    /// <summary>
    /// 网络文件夹
    /// </summary>
    class HotFolderAutoCreate : AutoCreateProofNode
    {
        public override Node AutoCreate(DBContext db, NodeBK o, object[] param)
        {
            NodeHFDetail d = o.Tag.ReadToObj<NodeHFDetail>();
            // Only the last segment of the first saved path is kept: for example "D:\Share\HF"
            // with JTP 7 on machine M becomes \\M\HF\Proof\7, and the directory is created if it
            // does not exist.
            var dir = d.Paths[0].Substring(d.Paths[0].LastIndexOf('\\') + 1);
            d.Paths[0] = string.Format("\\\\{0}\\{1}\\Proof\\{2}", Environment.MachineName, dir, param[1].ToString());
            if (!System.IO.Directory.Exists(d.Paths[0]))
            {
                System.IO.Directory.CreateDirectory(d.Paths[0]);
            }
            o.Tag = new XDocument().WriteToXML(d);
            // The row's fields are set after CreateNode and submitted here, before Hold is
            // cleared, so the node is stored before its process is released.
            var hf = (NodeBase<NodeHFDetail>)db.CreateNode(-1, o.Alias);
            hf.DBRow.BBox = o.BBox;
            hf.DBRow.JobID = int.Parse(param[0].ToString());
            hf.DBRow.JtpID = o.JtpID;
            hf.DBRow.NodeID = int.Parse(param[2].ToString());
            hf.DBRow.Status = o.Status;
            hf.DBRow.Tag = o.Tag;
            db.SubmitChanges();
            hf.Service<INodeProcess>().Hold = false;
            return hf.DBRow;
        }
    }

    /// <summary>
    /// AutoCreateProofNode的默认实现，创建并返回jtp子类，没有加入数据库的Node
    /// </summary>
    class ProofAutoCreate : AutoCreateProofNode
    {
        public override Node AutoCreate(DBContext db, NodeBK o, object[] param)
        {
            // param[1] is null when no JTP of the node's type exists. The node is then kept
            // without a JTP, as a template's plain restore keeps it.
            if (param[1] == null)
            {
                var row = new Node { Alias = o.Alias, BBox = o.BBox, JobID = int.Parse(param[0].ToString()), NodeID = int.Parse(param[2].ToString()), NodeType = o.NodeType, Status = o.Status, Tag = o.Tag };
                db.Context.Nodes.InsertOnSubmit(row);
                return row;
            }
            // A null JTP was handled above, so param[1] here holds a JTP ID whose class is read
            // from the shared cache.
            var jtpID = int.Parse(param[1].ToString());
            var jtpClass = ExtPoint.Services.Find<global::Elecroc.Cache.IIntKeyCache<JTPClass>>().Get(jtpID);
            var model = (IJTPNode)db.CreateNode(jtpClass.JTPType, jtpClass.JTPName);
            model.DBRow.JtpID = jtpClass.JTPID;
            model.JobID = int.Parse(param[0].ToString());
            // Trailing spaces are trimmed first so that Split yields no empty last field; any
            // field TryParse rejects becomes 0.
            model.BoundBox = o.BBox.TrimEnd().Split(' ').Select(l =>
            {
                float f;
                float.TryParse(l, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out f);
                return f;
            }).ToArray();
            model.JobNodeID = int.Parse(param[2].ToString());
            model.Parameter = jtpClass.LoadParamFile();
            var dbNode = model.DBRow;
            // The row is only queued here; the SubmitChanges in AutoCreateNode writes it.
            db.Context.Nodes.InsertOnSubmit(dbNode);
            return dbNode;
        }
    }

}
