/*
 * Wraps node rows as INode, deletes nodes within a delete context, and holds services keyed by
 * type.
 */
using Beldevo.Collections;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process
{
    public interface INodeResolver
    {
        IKeyedPackager<System.Type, object> Services { get; }
        INode Wrap(Node node);

        void Delete(Node node, IDeleteContext<Node> ctx);
    }
}
