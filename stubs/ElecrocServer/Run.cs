// Stand-in for the Elecroc workflow server (see Program.cs): committing a node, which runs its JTP
// (JTPHost), and starting or stopping a JTP.
using System;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.Process;
using Beldevo.Workflow.DigiPress.PlatformService;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        /// <summary>The node's input takes the resources and its JTP runs on them as a new process of the job.</summary>
        RetNodeCommit Answer(NodeCommit r)
        {
            using (new UserContext(r.UserID))
                return new RetNodeCommit { ProcID = CommitHelper.Commit(r.NodeID, r.ResID) };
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
