/*
 * Node service for walking and editing parent–child links. ChainNext adds a child in the direction
 * data flows, and BreakNext removes that link.
 */
using System.Collections.Generic;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Stock;
using Beldevo.Brabetra.JTP;


namespace Beldevo.Brabetra.Process
{
    public interface INodeChain : INodeService
    {
        IEnumerable<Node> Parents { get; }
        IEnumerable<Node> Children { get; }

        /// <summary>
        /// node链接child,父子的关系和数据流的流向是一致的。
        /// </summary>
        void ChainNext(Node child);

        void BreakNext(Node child);
    }
}
