/*
 * A node that stands in for another node, reached through RealNode.
 */
namespace Beldevo.Brabetra.Process
{
    /// <summary>
    /// 代理非本工作手节点，由受端和发端组成
    /// </summary>
    public interface IPortalNode : INode
    {
        INode RealNode { get; }
    }
}
