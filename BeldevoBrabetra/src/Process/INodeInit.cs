/*
 * Hook that initializes a node, given its database row.
 */
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process
{
    /// <summary>
    /// 用于节点的初始化
    /// </summary>
    public interface INodeInit
    {
        void Init(Node node);
    }
}
