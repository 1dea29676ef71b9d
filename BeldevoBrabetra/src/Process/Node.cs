/*
 * Event arguments raised before and after a node row is deleted; Wrapped rebuilds the node wrapper
 * from the row on each read.
 */
using System;
using Beldevo.Brabetra.DB;


namespace Beldevo.Brabetra.Process
{
	[Serializable]
    public abstract class NodeEventArgs : EventArgs
	{
		public Beldevo.Brabetra.DB.Node Node { get; set; }
		public INode Wrapped
		{
			get { return Node.WrapNode(); }
		}
	}

	[Serializable]
    public class NodePreDeleteArgs : NodeEventArgs
	{

	}

	[Serializable]
    public class NodePostDeleteArgs : NodeEventArgs
	{

	}
}
