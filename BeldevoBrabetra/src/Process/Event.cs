/*
 * Event arguments raised around linking and unlinking a parent and a child node; each carries both
 * raw rows, and the wrapped properties call WrapNode on every read, giving null when the row is
 * null.
 */
using System;


namespace Beldevo.Brabetra.Process
{
	[Serializable]
	public abstract class NodeChainEventArgs : EventArgs
	{
		public Beldevo.Brabetra.DB.Node Parent { get; set; }
        public Beldevo.Brabetra.DB.Node Child { get; set; }

        public INode ParentWrapped
        {
            get { return Parent.WrapNode(); }
        }
        public INode ChildWrapped
        {
            get { return Child.WrapNode(); }
        }
	}

	[Serializable]
	public class NodeChainPreChainArgs : NodeChainEventArgs
	{

	}

	[Serializable]
    public class NodeChainPostChainArgs : NodeChainEventArgs
	{

	}

    [Serializable]
    public class NodeChainPreBreakArgs : NodeChainEventArgs
	{

	}

    [Serializable]
    public class NodeChainPostBreakArgs : NodeChainEventArgs
	{

	}
}
