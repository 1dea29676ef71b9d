// Stand-in for the Elecroc workflow server (see Program.cs): committing a node, which runs its JTP
// (JTPHost), and starting or stopping a JTP.
using System;
using System.Xml;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.Jdf;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Stock;
using Beldevo.Collections;
using Beldevo.Workflow.DigiPress.PlatformService;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        /// <summary>
        /// The node's input takes the resources and its JTP runs on them as a new process of the job.
        /// With PopOut 1 it is a run on the node's temporary parameters (SetJTPParamTemp's
        /// Node{n}_temp.xml), which leaves the node's input as it is.
        /// </summary>
        RetNodeCommit Answer(NodeCommit r)
        {
            using (new UserContext(r.UserID))
            {
                if (r.PopOut != 1)
                    return new RetNodeCommit { ProcID = CommitHelper.Commit(r.NodeID, r.ResID) };
                using (DBContext db = DBContext.Default())
                {
                    var node = (IJTPNode)db.LoadNode(r.NodeID);
                    XmlElement xml = JTPExtension.LoadParamFile(TempParamFile(node.JobID, node.JobNodeID));
                    ExtPoint.Services.Find<IKeyedPackager<int, JdfWrapper>>().Make(node.JtpType).PrepareCommit(xml, ResourceExtension.Load(db, r.ResID));
                    return new RetNodeCommit { ProcID = ExtPoint.Services.Find<IOperService>().Submit(node, xml, 60, string.Empty) };
                }
            }
        }

        RetIntList Answer(StoreAutoCommit r)
        {
            using (new UserContext(r.UserID))
                return new RetIntList { Value = new[] { CommitHelper.Commit(r.NodeID, r.ResID) } };
        }

        /// <summary>0 when the JTP started or stopped; WrapperJTP's code, or -1 when the JTP failed to start.</summary>
        RetInt Answer(ControlJTP r)
        {
            if (r.Code == ControlJTPCode.Stop)
                return new RetInt { Value = JTPHost.Stop(r.JTPID) };
            IPlatformJTP jtp;
            string error;
            return new RetInt { Value = JTPHost.Start(r.JTPID, out jtp, out error) };
        }
    }
}
