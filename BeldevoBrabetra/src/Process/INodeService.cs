/*
 * Base of the node services, each bound to one node row through DBRow.
 */
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process
{
    public interface INodeService
    {
        Node DBRow { get; set; }
    }
}
