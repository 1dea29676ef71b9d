using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Beldevo.Collections;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Backup.Template
{
    /// <summary>
    /// 快照：把作业的节点和连接保存为模版文件夹里的TicketTemplate，再恢复到作业中
    /// </summary>
    public class TicketBackup : ITicketBackup
    {
        /// <summary>
        /// The file in the template folder that holds its TicketTemplate.
        /// </summary>
        public const string FileName = "TicketTemplate.xml";

        /// <summary>
        /// Saves the nodes that the INodeBackup chain picks (all the job's nodes when it picks
        /// none), the chains between them and what the chain backs up itself.
        /// </summary>
        public void Backup(int jobID, string path, string creator, string createTime)
        {
            var template = new TicketTemplate { Creator = creator, CreateTime = createTime };
            Directory.CreateDirectory(path);
            using (DBContext db = DBContext.Default())
            {
                INodeBackup backup = ExtPoint.Services.Find<INodeBackup>();
                var nodes = ((backup == null ? null : backup.Nodes(db, jobID)) ?? db.NodesFromJob(jobID)).OrderBy(o => o.NodeID).ToList();
                var ids = nodes.Select(o => o.ID).ToList();
                template.Node = new NodeRestoreNode
                {
                    Nodes = nodes.Select(o => new NodeBK { ID = o.ID, NodeID = o.NodeID, JobID = o.JobID, Alias = o.Alias, JtpID = o.JtpID, NodeType = o.NodeType, BBox = o.BBox, Status = o.Status, Tag = o.Tag }).ToList()
                };
                template.Chain = new NodeRestoreChain
                {
                    Chains = db.Context.NodeChains.Where(o => ids.Contains(o.Parent) && ids.Contains(o.Child))
                        .Select(o => new NodeChainBK { Parent = o.Parent, Child = o.Child }).ToList()
                };
                if (backup != null)
                    template.Restore = backup.Backup(ids, path);
            }
            using (Stream file = File.Create(Path.Combine(path, FileName)))
                Serializer().WriteObject(file, template);
        }

        /// <summary>
        /// Adds the template's nodes to the job, moved by the offsets, then its chains and the
        /// restore chain.
        /// </summary>
        public void Restore(int jobID, string path, int xOffset, int yOffset, params object[] obj)
        {
            TicketTemplate template = Load(path);
            var nodeMap = new Dictionary<int, int>();
            template.Node.Restore(jobID, nodeMap, xOffset, yOffset);
            RestoreLinks(template, jobID, nodeMap, path);
        }

        /// <summary>
        /// Reads the template saved in the folder.
        /// </summary>
        public static TicketTemplate Load(string path)
        {
            using (Stream file = File.OpenRead(Path.Combine(path, FileName)))
                return (TicketTemplate)Serializer().ReadObject(file);
        }

        internal static void RestoreLinks(TicketTemplate template, int jobID, Dictionary<int, int> nodeMap, string path)
        {
            template.Chain.Restore(jobID, nodeMap);
            if (template.Restore != null)
                template.Restore.Restore(nodeMap, path);
        }

        /// <summary>
        /// The restore chain's classes are the types that the host's IBackupTypes names.
        /// </summary>
        static DataContractSerializer Serializer()
        {
            IBackupTypes types = ExtPoint.Services.Find<IBackupTypes>();
            return new DataContractSerializer(typeof(TicketTemplate), types == null ? Type.EmptyTypes : types.KnownTypes());
        }
    }

    /// <summary>
    /// 打样作业的快照模版：节点由AutoCreateNode按打样JTP创建
    /// </summary>
    public class ProofTicket : CreateProof
    {
        /// <summary>
        /// obj[0] is the proof JTP's ID, which the proof and hot folder nodes are made for.
        /// </summary>
        public override void Restore(int jobID, string path, int xOffset, int yOffset, params object[] obj)
        {
            TicketTemplate template = TicketBackup.Load(path);
            var nodeMap = new Dictionary<int, int>();
            using (DBContext db = DBContext.Default())
                template.Node.AutoCreateNode(db, jobID, nodeMap, obj);
            TicketBackup.RestoreLinks(template, jobID, nodeMap, path);
        }
    }
}
