/*
 * Node wrapper with no detail data, built from a database Node row or empty.
 */
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process
{
    public class ComposeNode: NodeBase<NodeDetailNull>, INode
    {
        public ComposeNode(Node node) : base(node){ }
        public ComposeNode() { }
    }
}
