/*
 * Builds node behaviour on top of database node rows. A resolver turns rows into INode objects
 * through a pluggable creator and optional cleaner, and there are string helpers and a service
 * wrapper that forwards its row to an inner service. Two kinds of output resource list,
 * parent/child links and per-node locks complete the set. MergeResIn(int, ...) combines them: it
 * holds the node's input lock, runs a retried snapshot transaction that loads the node and
 * resources, and passes them to the node's INodeProcess service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.DB;
using System.Data.Linq;
using Beldevo.Collections;
using Beldevo.Threading;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.Process
{
	public class NodeResolver : INodeResolver
	{
		public NodeResolver()
		{
			Services = new KeyedPackager<Type, object>();
			// Every resolver gets its own service table holding a new EventHub under IEventHub;
			// the creator overload also gets it through this().
			Services.Register<IEventHub>(new EventHub());
		}
		public NodeResolver(Func<Node, INode> creator) : this()
		{
			Creator = creator;
		}
		public Func<Node, INode> Creator { get; set; }
		public Action<Node, IDeleteContext<Node>> Cleaner { get; set; }
		public IKeyedPackager<Type, object> Services { get; private set; }
		public INode Wrap(DB.Node node)
		{
			// Relies on Creator having been set, by the second constructor or the property.
			return Creator(node);
		}
		public void Delete(DB.Node node, IDeleteContext<DB.Node> ctx)
		{
			// With no Cleaner set, Delete does nothing.
			if (Cleaner != null)
				Cleaner(node, ctx);
		}
	}
	
	public static class StringExtensions
	{
		public static string FormatWith(this string @string, params object[] args)
		{
			return string.Format(@string, args); // The default culture is good for format strings.
		}
		public static string Right(this string @string, int length)
		{
			// "abcdef".Right(2) gives "ef"; a length at or above the string's length returns the
			// string itself; a length of zero or less gives an empty string.
			if (length <= 0 || @string.Length == 0)
			{
				return string.Empty;
			}
			else if (@string.Length <= length)
			{
				return @string;
			}
			else
			{
				return @string.Substring(@string.Length - length, length);
			}
		}
		public static string Left(this string @string, int length)
		{
			// "abcdef".Left(2) gives "ab", with the same edge cases as Right.
			if (length <= 0 || @string.Length == 0)
			{
				return string.Empty;
			}
			else if (@string.Length <= length)
			{
				return @string;
			}
			else
			{
				return @string.Substring(0, length);
			}
		}
	}
	
	public abstract class NodeServiceWrap<T> : INodeService where T : INodeService
	{
		public T Next { get; set; }
		public DB.Node DBRow
		{
			get
			{
				return Next.DBRow;
			}
			set
			{
				// If T is a struct, the assignment changes only this local copy, not Next.
				T next = Next;
				next.DBRow = value;
			}
		}
	}
	public class NodeChainDef : INodeChain
	{
		public DB.Node DBRow { get; set; }

		/// <summary>
		/// 得到父结点对象。
		/// </summary>
		public IEnumerable<DB.Node> Parents
		{
			get
			{
				// Takes the parent end of each link row in NodeChain_Parents.
				return from o in DBRow.NodeChain_Parents select o.Node_Parent;
			}
		}
		/// <summary>
		/// 得到子结点对象。
		/// </summary>
		public IEnumerable<DB.Node> Children
		{
			get
			{
				return from o in DBRow.NodeChain_Children select o.Node_Child;
			}
		}

		public void ChainNext(Node child)
		{
			// The new link row has this node as parent and the given node as child.
			DBRow.NodeChain_Children.Add(new NodeChain
			{
				Node_Child = child,
				Node_Parent = DBRow
			});
		}
		public void BreakNext(Node child)
		{
			// Single throws unless exactly one link to this child exists. Clearing both ends
			// detaches that row from both nodes.
			NodeChain ch = (from o in DBRow.NodeChain_Children where o.Node_Child == child select o).Single();
			ch.Node_Child = null;
			ch.Node_Parent = null;
		}
	}

	public class NodeResListDef : INodeResList
	{
		public IEnumerable<IResource> Output
		{
			get
			{
				return from o in DBRow.Resources orderby o.Inx select o.WrapRes();
			}
			set
			{
				// Throws if any resource already on this node has another NodeID. The setter then
				// only numbers the given rows 0, 1, 2 in the order supplied; Node and Job are not
				// set here.
				if (DBRow.Resources.Any(o => o.NodeID != DBRow.ID))
					throw new InvalidOperationException(); // 所有的 Resource 对象都应该是新构造的。
				Resource[] resOut = (from o in value select o.DBRow).ToArray();
				for (int i = 0; i < resOut.Length; i++)
					resOut[i].Inx = i;
			}
		}
		public void Merge(IEnumerable<IResource> res)
		{
			IEnumerable<Resource> rows = from o in res select o.DBRow;
			// Only rows not yet on the node are appended. Numbering continues after the highest
			// Inx: with existing 0 and 3, new rows get 4 and 5; with none, they start at 0.
			IEnumerable<Resource> add = rows.Except(DBRow.Resources);
			int nIn = 0; // new input start index
			if (DBRow.Resources.Count > 0)
			{
				nIn = DBRow.Resources.Select(o => o.Inx).Max();
				nIn++;
			}
			// ToArray fixes the set of new rows before they are changed.
			foreach (Resource r in add.ToArray())
			{
				r.Node = DBRow;
				r.Job = DBRow.Job;
				r.Inx = nIn++;
			}
		}

		public DB.Node DBRow { get; set; }
	}
	
	/// <summary>
	/// 结点相关操作的并发工具。
	/// </summary>
	public static class NodeLocker
	{
		/// <summary>
		/// 表征一个结点的输入端。对应于一个结点的 Indock 操作。
		/// </summary>
		private class NodeLockKeyIn : NodeLockKey<NodeLockKeyIn>
		{
		}
		/// <summary>
		/// 表征一个结点的输出端。对应于一个结点的 OutputChanged 事件响应操作。
		/// </summary>
		private class NodeLockKeyOut : NodeLockKey<NodeLockKeyOut>
		{
		}
		/// <summary>
		/// 为一个结点的输入操作加锁。
		/// </summary>
		public static IDisposable NodeLockResIn(this LockShop obj, int nodeID)
		{
			// Node IDs of zero or below get a shared no-op lock, so callers can always dispose the
			// result.
			if (nodeID <= 0)
				return FakeLock.Value;
			else
				return obj.LockWrite(new NodeLockKeyIn { NodeID = nodeID });
		}
		/// <summary>
		/// 为一个结点的输出加锁。
		/// </summary>
		public static IDisposable NodeLockResOut(this LockShop obj, int nodeID)
		{
			if (nodeID <= 0)
				return FakeLock.Value;
			else
				return obj.LockWrite(new NodeLockKeyOut { NodeID = nodeID });
		}
		
		public static IDisposable LockResIn(int nodeID)
		{
			// The LockShop is looked up from ExtPoint's services on every call.
			LockShop shop = ExtPoint.Services.Find<LockShop>();
			return shop.NodeLockResIn(nodeID);
		}
		public static IDisposable LockResOut(int nodeID)
		{
			LockShop shop = ExtPoint.Services.Find<LockShop>();
			return shop.NodeLockResOut(nodeID);
		}
		
		/// <summary>
		/// Keys are equal only when they have the same concrete type and NodeID. The In and Out
		/// keys for node 5 share a hash but differ, so the two locks don't block each other.
		/// </summary>
		private class NodeLockKey<T> where T : NodeLockKey<T>
		{
			public int NodeID { get; set; }
			
			public override bool Equals(object obj)
			{
				T a = obj as T;
				if (a == null)
					return false;
				return NodeID == a.NodeID;
			}
			public override int GetHashCode()
			{
				return NodeID;
			}
		}
		private class FakeLock : IDisposable
		{
			static readonly public FakeLock Value = new FakeLock();
			public void Dispose()
			{
			}
		}
	}

	public class NodeResListWhole : INodeResList
	{
		public DB.Node DBRow { get; set; }
		
		public IEnumerable<IResource> Output
		{
			get
			{
				return from o in DBRow.Resources orderby o.Inx select o.WrapRes();
			}
			set
			{
				// Replaces the whole list: the given rows get Inx 0 onward and are moved to this
				// node and its job.
				List<Resource> resOut = (from o in value select o.DBRow).ToList();
				for (int i = 0; i < resOut.Count; i++)
				{
					Resource o = resOut[i];
					o.Inx = i;
					o.Node = DBRow;
					o.Job = DBRow.Job; // force res.job = node.job
				}
				IEnumerable<Resource> old = DBRow.Resources.Except(resOut);
				// Rows the node held that are not in the new list are deleted.
				old.ToList().DeleteRow();
			}
		}
		public void Merge(IEnumerable<IResource> res)
		{
			// Resources not passed in are deleted, unlike in NodeResListDef.Merge.
			Output = res;
		}
	}
	
	public static class NodeExtension
	{
		public static void UpdateOutput(this INodeResList obj, params IResource[] res)
		{
			obj.Merge(res);
		}
		public static void UpdateOutput(this INode obj, params IResource[] res)
		{
			obj.Service<INodeResList>().UpdateOutput(res);
		}
		public static void MergeResIn(this DB.Node DBRow, IEnumerable<IResource> res)
		{
			EntitySet<NodeResIn> list = DBRow.NodeResIns;
			var oldRow = from o in DBRow.NodeResIns select o.Resource;
			IEnumerable<Resource> add = from o in res select o.DBRow;
			// Each resource not already an input gets a new NodeResIn, numbered after the current
			// highest Inx. The row is only constructed with Node and Resource set; it is not added
			// to the list here.
			add = add.Except(oldRow); // 得到新增的输入资源列表
			int nIn = 0; // new input start index
			if (list.Count > 0)
			{
				nIn = list.Select(o => o.Inx).Max();
				nIn++;
			}
			foreach (Resource r in add.ToArray())
			{
				NodeResIn costedRes = new NodeResIn { Node = DBRow, Resource = r };
				costedRes.Inx = nIn++;
			}
		}
		public static void MergeResIn(int nodeID, IEnumerable<int> resIn)
		{
			// The input lock is held across every retry of the transaction.
			using (NodeLocker.LockResIn(nodeID))
			{
				DBTrans.Snapshot().AutoSubmit(db => {
					INode me = db.LoadNode(nodeID);
					IEnumerable<IResource> res = db.Load(resIn);
					INodeProcess proc = me.Service<INodeProcess>();
					proc.Merge(res);
				});
			}
		}
	}
}
