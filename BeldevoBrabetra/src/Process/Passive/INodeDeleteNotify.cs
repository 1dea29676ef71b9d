/*
 * Callbacks run before and after a node is deleted.
 */
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process.Passive
{
    public interface INodeDeleteNotify
    {
        void PreDelete(Node node);
        void PostDelete(Node node);
    }
}
