// Stand-in for the Elecroc workflow server (see Program.cs): the requests on a job's nodes (JT,
// Portal, local's node properties) and the ticket templates' headers. The nodes, their chains,
// hold state, positions, aliases and JTPs are the Nodes and NodeChain rows, changed through the
// base library's node classes and services. A portal is a node of the portal type chained under
// the node it stands for; a job takes it in as a connect node chained under the portal. What the
// schema has no place for is kept in the job's folder: a link's condition in
// LineCondition{head}_{tail}.xml (the file the base library's flow reads) and a node's properties
// in Node{n}_prop.xml (n the node's number in the job).
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Beldevo.Brabetra.Backup;
using Beldevo.Brabetra.Backup.Template;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Process;
using Beldevo.Collections;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        RetNodeList Answer(GetNodeList r)
        {
            return DBTrans.Snapshot().AutoSubmit(db => new RetNodeList { NodeIDs = db.NodeIDsFromJob(r.JobID).OrderBy(o => o).ToArray() });
        }

        /// <summary>
        /// Status is the tree's tag (JT's LoadJTTreeEx): 2 for an error, plus 1 while an operation
        /// of the node is in an unfinished process; a node with no JTP that takes files in (a hot
        /// folder, a portal's connect node) is 1 unless it is held.
        /// </summary>
        RetNodeInfo Answer(GetNodeInfo r)
        {
            return DBTrans.Snapshot().AutoSubmit(db =>
            {
                INode node = db.LoadNode(r.NodeID);
                var row = node.DBRow;
                bool hold = (node.Status & DBNodeStatus.HOLD) != 0;
                int status = (node.Status & DBNodeStatus.ERROR) != 0 ? 2 : 0;
                if (db.Context.Opers.Any(o => o.OperID == row.NodeID && o.JobID == row.JobID && o.Process.FinishTag == 0))
                    status |= 1;
                if (row.JtpID == null && (row.NodeType == NodeTypeID.HotFolder || NodeTypeID.FlagPart(row.NodeType) == NodeTypeID.FlagPortalConnect))
                    status = hold ? 0 : 1;
                return new RetNodeInfo
                {
                    Info = new NodeInfo
                    {
                        NodeID = row.ID,
                        Parents = db.ParentNodeIDs(row.ID).ToArray(),
                        JtpID = row.JtpID ?? -1,
                        NodeType = row.NodeType,
                        JobNodeID = row.NodeID,
                        JobID = row.JobID,
                        Alias = (row.Alias ?? "").TrimEnd(),
                        BBox = node.BoundBox,
                        Hold = hold,
                        Status = status,
                    }
                };
            });
        }

        /// <summary>
        /// A node of the JTP, with the JTP's default parameters as its own; the JTP IDs -1, -2 and
        /// -4 (hot folder, ganging, output hot folder) make a node of that type with no JTP.
        /// </summary>
        RetCreateJTPNode Answer(CreateJTPNode r)
        {
            return new RetCreateJTPNode { NodeID = DBTrans.Snapshot().AutoSubmit(db =>
            {
                JTPClass jtp = r.JTPID < 0 ? null : db.LoadJTP(r.JTPID);
                INode node = db.CreateNode(jtp == null ? r.JTPID : jtp.JTPType, jtp == null ? "" : jtp.JTPName);
                node.JobID = r.JobID;
                node.JobNodeID = NextNodeID(db, r.JobID);
                node.BoundBox = new float[4];
                if (jtp != null)
                {
                    node.DBRow.JTP = jtp.DBRow;
                    ((IJTPNode)node).Parameter = jtp.LoadParamFile();
                }
                db.SubmitChanges();
                return node.ID;
            }) };
        }

        /// <summary>The next node number of the job: one past the largest, 10 in an empty job.</summary>
        static int NextNodeID(DBContext db, int jobID)
        {
            var ids = db.NodesFromJob(jobID).Select(o => o.NodeID).ToList();
            return ids.Count > 0 ? ids.Max() + 1 : 10;
        }

        void Answer(NodeChain r)
        {
            DBTrans.Snapshot().AutoSubmit(db => db.LoadNode(r.ParentID).ChainNext(db.LoadNode(r.ChildID)));
        }

        void Answer(NodeChainBreak r)
        {
            DBTrans.Snapshot().AutoSubmit(db => db.LoadNode(r.ParentID).BreakNext(db.LoadNode(r.ChildID)));
        }

        void Answer(NodeHold r)
        {
            DBTrans.Snapshot().AutoSubmit(db => db.LoadNode(r.NodeID).Service<INodeProcess>().Hold = r.Hold);
        }

        void Answer(PositionNode r)
        {
            DBTrans.Snapshot().AutoSubmit(db => db.LoadNode(r.NodeID).BoundBox = r.BBox);
        }

        void Answer(RenameNode r)
        {
            DBTrans.Snapshot().AutoSubmit(db => db.LoadNode(r.NodeID).Alias = r.Alias ?? "");
        }

        void Answer(SetNodeJTP r)
        {
            DBTrans.Snapshot().AutoSubmit(db => db.LoadNode(r.NodeID).DBRow.JTP = db.LoadJTP(r.JTPID).DBRow);
        }

        /// <summary>The job's node of the JTP; -1 when the job has none.</summary>
        RetInt Answer(GetNodeID r)
        {
            return DBTrans.Snapshot().AutoSubmit(db => new RetInt
            {
                Value = db.NodesFromJob(r.JobID).Where(o => o.JtpID == r.JTPID).OrderBy(o => o.ID).Select(o => (int?)o.ID).FirstOrDefault() ?? -1
            });
        }

        static string LineFile(int jobID, int head, int tail)
        {
            return Path.Combine(ElecrocSvc.JobPath(jobID), string.Format("LineCondition{0}_{1}.xml", head, tail));
        }

        RetLineInfo Answer(GetLine r)
        {
            string file = LineFile(r.JobID, r.StartID, r.EndID);
            return new RetLineInfo { RetStr = File.Exists(file) ? File.ReadAllText(file) : "" };
        }

        void Answer(SaveLine r)
        {
            File.WriteAllLines(LineFile(r.JobID, r.StartID, r.EndID), r.Content ?? new string[0]);
        }

        /// <summary>The resources the node made from the resource (its Depends), in the node's order.</summary>
        RetPMPNormalizerOut Answer(GetPMPNormalizerOut r)
        {
            return DBTrans.Snapshot().AutoSubmit(db =>
            {
                var outs = db.ResourceDesFiles(r.ResID).Join(db.OutputResourcesFromNode(r.NodeID), d => d, o => o.ID, (d, o) => o)
                    .Where(o => o.JobID == r.JobID).OrderBy(o => o.Inx).ToList();
                return new RetPMPNormalizerOut { ResList = outs.Select(o => o.Name ?? "").ToArray(), ResID = outs.Select(o => o.ID).ToArray() };
            });
        }

        /// <summary>The node's properties file in its job's folder, and its properties there.</summary>
        static XElement Props(int nodeID, out string file)
        {
            var row = DBTrans.Snapshot().AutoSubmit(db => db.LoadNode(nodeID).DBRow);
            file = ElecrocSvc.JobPath(row.JobID) + string.Format("Node{0}_prop.xml", row.NodeID);
            return File.Exists(file) ? XElement.Load(file) : new XElement("Properties");
        }

        RetString Answer(GetNodeProp r)
        {
            string file;
            var prop = Props(r.NodeID, out file).Elements("Property").FirstOrDefault(o => (string)o.Attribute("Name") == r.Name);
            return new RetString { Value = prop == null ? "" : (string)prop.Attribute("Value") };
        }

        void Answer(SetNodeProp r)
        {
            string file;
            XElement props = Props(r.NodeID, out file);
            props.Elements("Property").Where(o => (string)o.Attribute("Name") == r.Name).Remove();
            props.Add(new XElement("Property", new XAttribute("Name", r.Name), new XAttribute("Value", r.Value ?? "")));
            props.Save(file);
        }

        /// <summary>A portal of the node: a portal node of its job, chained under it. Answers the portal's ID.</summary>
        RetInt Answer(AddPortal r)
        {
            return new RetInt { Value = DBTrans.Snapshot().AutoSubmit(db =>
            {
                INode real = db.LoadNode(r.NodeID);
                INode portal = NewNode(db, NodeTypeID.Combine(NodeTypeID.FlagPortal, NodeTypeID.TypePart(real.NodeType)), real.Alias, real.JobID);
                real.ChainNext(portal);
                db.SubmitChanges();
                return portal.ID;
            }) };
        }

        static INode NewNode(DBContext db, int type, string alias, int jobID)
        {
            INode node = db.CreateNode(type, alias);
            node.JobID = jobID;
            node.JobNodeID = NextNodeID(db, jobID);
            node.BoundBox = new float[4];
            return node;
        }

        /// <summary>Deletes the portal, given as itself or as the node it stands for.</summary>
        void Answer(DelPortal r)
        {
            DBTrans.Snapshot().AutoSubmit(db =>
            {
                INode node = db.LoadNode(r.NodeID);
                var portals = NodeTypeID.FlagPart(node.NodeType) == NodeTypeID.FlagPortal ? new[] { node.DBRow }
                    : node.Service<INodeChain>().Children.Where(o => NodeTypeID.FlagPart(o.NodeType) == NodeTypeID.FlagPortal).ToArray();
                foreach (var p in portals)
                    p.DeleteRow();
            });
        }

        RetListPortal Answer(ListPortal r)
        {
            return DBTrans.Snapshot().AutoSubmit(db =>
            {
                var portals = db.Context.Nodes.Where(o => (o.NodeType & NodeTypeID.FlagMask) == NodeTypeID.FlagPortal).OrderBy(o => o.ID).ToList()
                    .Select(o => new { o.ID, Real = db.ParentNodeIDs(o.ID).FirstOrDefault() }).Where(o => o.Real != 0).ToList();
                return new RetListPortal { Portal = portals.Select(o => o.ID).ToArray(), RealNode = portals.Select(o => o.Real).ToArray() };
            });
        }

        /// <summary>Takes the portal into the job: a connect node there, chained under the portal. Answers its ID.</summary>
        RetInt Answer(ConnectPortal r)
        {
            return new RetInt { Value = DBTrans.Snapshot().AutoSubmit(db =>
            {
                INode portal = db.LoadNode(r.PortalID);
                INode connect = NewNode(db, NodeTypeID.Combine(NodeTypeID.FlagPortalConnect, NodeTypeID.TypePart(portal.NodeType)), portal.Alias, r.JobID);
                portal.ChainNext(connect);
                db.SubmitChanges();
                return connect.ID;
            }) };
        }

        /// <summary>The portal a connect node takes in; -1 when it is none.</summary>
        RetInt Answer(GetConnectPortalID r)
        {
            return DBTrans.Snapshot().AutoSubmit(db => new RetInt
            {
                Value = db.ParentNodes(r.ConnectNodeID).AsEnumerable()
                    .Where(o => NodeTypeID.FlagPart(o.NodeType) == NodeTypeID.FlagPortal).Select(o => (int?)o.ID).FirstOrDefault() ?? -1
            });
        }

        /// <summary>
        /// The header of the ticket template saved in the folder (SERVER\jt\name): the TicketTemplate
        /// that ITicketBackup writes there, in TicketTemplate.xml. A folder without one is a fault.
        /// </summary>
        RetBackInfo Answer(GetBackInfo r)
        {
            TicketTemplate template = TicketBackup.Load(r.jtPath);
            return new RetBackInfo { creator = template.Creator ?? "", createTime = template.CreateTime ?? "" };
        }
    }
}
