/*
 * Maps a process ID, a result code and resource IDs to integer IDs.
 */
using System.Collections.Generic;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.Process
{
    public interface INodeProcessFlow : INodeService
    {
        IEnumerable<int> OpOverFlow(int procID, int result, IEnumerable<int> resID);
    }
}
