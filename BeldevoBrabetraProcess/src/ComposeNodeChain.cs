/*
 * Gives composed nodes a chain service with no parents or children that rejects every link or
 * unlink call.
 */
using System;
using System.Collections.Generic;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process
{
    public class ComposeNodeChain : INodeChain, INodeService
    {
        /// <summary>
        /// Each read allocates a new empty array, so enumeration always yields nothing.
        /// </summary>
        public IEnumerable<Node> Parents { get { return new Node[0]; } }
        public IEnumerable<Node> Children { get { return new Node[0]; } }
        public void ChainNext(Node child)
        {
            throw new NotSupportedException();
        }
        public void BreakNext(Node child)
        {
            throw new NotSupportedException();
        }

        public Beldevo.Brabetra.DB.Node DBRow { get; set; }
    }
}
