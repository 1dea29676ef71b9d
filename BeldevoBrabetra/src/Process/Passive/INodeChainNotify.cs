/*
 * Callbacks run before and after a parent–child node link is made or broken, each given both
 * nodes.
 */
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process.Passive
{
    public interface INodeChainNotify
    {
        void PreChain(Node parent, Node child);
        void PostChain(Node parent, Node child);
        void PreBreak(Node parent, Node child);
        void PostBreak(Node parent, Node child);
    }
}
