/*
 * Passes the resource IDs onward only when the operation result is 0; any other result returns
 * null.
 */
using System.Collections.Generic;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process
{
    public class NodeProcessFlowDef : INodeProcessFlow
    {
        public IEnumerable<int> OpOverFlow(int procID, int result, IEnumerable<int> resID)
        {
            if (result != 0) return null;
            else return resID;
        }
        
        public Node DBRow { get; set; }
    }
}
