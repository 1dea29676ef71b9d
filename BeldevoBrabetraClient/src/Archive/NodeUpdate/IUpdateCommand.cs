/*
 * Single-method contract that updates a job node from a JTP and archive edition.
 */
using Beldevo.Brabetra.Client.Common;
using Beldevo.Brabetra.DBSvc;

namespace Beldevo.Brabetra.Client.Archive.NodeUpdate
{
    public interface IUpdateCommand
    {
        void update(int jobID,int nodeID,JTPClass jtp,ArcFileEdition editon );
    }
}
