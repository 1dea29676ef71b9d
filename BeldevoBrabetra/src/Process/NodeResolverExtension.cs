/*
 * Extension methods that turn database node rows into INode wrappers and route work to per-type
 * services. Each call looks up an INodeResolver by the row's NodeType through the packager
 * registered at ExtPoint, and that resolver supplies both the wrapper and a service registry;
 * FindService binds the found service to the row before returning it. On this rest loading and
 * creating nodes, linking and unlinking parent and child nodes with events fired around each
 * change, passing resources to child nodes by per-link XML conditions, deleting a node with its
 * links and resource references, and recording resource stamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.Stock;
using Beldevo.Brabetra.DB;
using Beldevo.Collections;
using System.Data.Linq;
using System.IO;
using System.Xml.Linq;
using System.Text.RegularExpressions;


namespace Beldevo.Brabetra.Process
{
    public static class NodeResolverExtension
    {
        /// <summary>
        /// Registers C as the service built for key S in the resolver's own service registry.
        /// </summary>
        public static void NodeSvcMap<S, C>(this INodeResolver obj) where S : INodeService where C : INodeService, new()
        {
            NodeSvcMap<S, C>(obj.Services);
        }

        public static void NodeSvcMap<S, C>(this IKeyedFactory<Type, object> obj) where S : INodeService where C : INodeService, new()
        {
            // The factory ignores its argument and builds a new C each time it is called.
            obj.Register<S>(hub => new C());
        }

        /// <summary>
        /// Looks up T in the resolver's registry and points it at row; when nothing is found, the
        /// null result is returned without binding.
        /// </summary>
        public static T FindService<T>(this INodeResolver obj, Beldevo.Brabetra.DB.Node row) where T : INodeService
        {
            T ret = obj.Services.Find<T>();
            if (ret != null)
                ret.DBRow = row;
            return ret;
        }

        public static T NodeService<T>(this INodeResolver obj, INode node) where T : INodeService
        {
            return FindService<T>(obj, node.DBRow);
        }

        /// <summary>
        /// The resolver comes from the row's own NodeType, so a wrapper always gets the services of
        /// its row's type.
        /// </summary>
        public static T Service<T>(this INode node) where T : INodeService
        {
            Beldevo.Brabetra.DB.Node row = node.DBRow;
            return FindService<T>(NodeResolver(row), row);
        }

        public static T FindService<T>(this Beldevo.Brabetra.DB.Node node) where T : INodeService
        {
            return FindService<T>(NodeResolver(node), node);
        }

        /// <summary>
        /// Null in gives null out, so event arguments with an unset row yield a null wrapper.
        /// </summary>
        public static INode WrapNode(this Beldevo.Brabetra.DB.Node node)
        {
            return node == null ? null : Resolver(node.NodeType).Wrap(node);
        }

        #region resolver
        public static IKeyedPackager<int, INodeResolver> Finder()
        {
            // The keyed packager is fetched anew from ExtPoint services on each call; nodeType is
            // its key.
            return ExtPoint.Services.Find<IKeyedPackager<int, INodeResolver>>();
        }

        public static INodeResolver Resolver(int nodeType)
        {
            return Finder().Make(nodeType);
        }

        public static INodeResolver NodeResolver(this Beldevo.Brabetra.DB.Node node)
        {
            return Resolver(node.NodeType);
        }

        public static INodeResolver Resolver(this INode node)
        {
            return Resolver(node.NodeType);
        }
        #endregion

        #region build
        public static INode TryLoadNode(this DBContext obj, int nodeID)
		{
            // Returns null for an unknown ID, where LoadNode throws ENodeMissing carrying the ID.
            Beldevo.Brabetra.DB.Node row = obj.NodeFromID(nodeID);
            if (row == null)
                return null;
			return row.WrapNode();
		}

        public static INode LoadNode(this DBContext obj, int nodeID)
        {
            Beldevo.Brabetra.DB.Node row = obj.NodeFromID(nodeID);
            if (row == null)
                throw new ENodeMissing(nodeID);
            return row.WrapNode();
        }

        public static IEnumerable<INode> LoadNodeByType(this DBContext obj, int nodeType)
        {
            // The resolver is looked up once and reused for every row; the query is lazy, so rows
            // are read and wrapped only when enumerated.
            var r = Resolver(nodeType);
            return obj.NodesFromType(nodeType).Select(o => r.Wrap(o));
        }

		public static INode CreateNode(this DBContext obj, int nodeType, string alias)
		{
            // BBox starts as an empty string, not null.
            Beldevo.Brabetra.DB.Node row = new Beldevo.Brabetra.DB.Node{
                NodeType = nodeType,
                Alias = alias,
                BBox = string.Empty,
            };
            
            var r = Resolver(nodeType);
            // The optional INodeInit hook sees the row before it is added to the context, so
            // defaults it sets go in with the insert.
            var initObj=r.Services.Find<INodeInit>();
            if (initObj != null)
                initObj.Init(row);
            
			obj.AddNode(row);
			return r.Wrap(row);
		}

        public static IEnumerable<INode> JobNodes(this DBContext obj, int jobID)
        {
            // Lazy: each ID goes through LoadNode, so an ID without a row throws ENodeMissing
            // during enumeration, not here.
            return obj.NodeIDsFromJob(jobID).Select(id => obj.LoadNode(id));
        }
		#endregion

        #region next
        public static IEnumerable<int> ParentIDs(this INode obj)
        {
            // All four navigation helpers read parent or child rows from the node's INodeChain
            // service; IDs come straight from the rows, while nodes are wrapped one by one.
            return obj.Service<INodeChain>().Parents.Select(o => o.ID);
        }

        public static IEnumerable<int> ChildIDs(this INode obj)
        {
            return obj.Service<INodeChain>().Children.Select(o => o.ID);
        }

        public static IEnumerable<INode> ParentNodes(this INode obj)
        {
            return obj.Service<INodeChain>().Parents.Select(o => o.WrapNode());
        }

        public static IEnumerable<INode> ChildNodes(this INode obj)
        {
            return obj.Service<INodeChain>().Children.Select(o => o.WrapNode());
        }

        public static void ChainNext(this INode obj, INode childNode)
        {
            var chlid = childNode.DBRow;
            var parent = obj.DBRow;
            var chain = parent.FindService<INodeChain>();

            // Linking a child that is already linked does nothing and fires no events; otherwise
            // pre and post events, both sourced from the parent row, bracket the INodeChain
            // change.
            if (!chain.Children.Contains(chlid))
            {
                var p = ExtPoint.Services.Events();
                p.Fire(parent, new NodeChainPreChainArgs { Child = chlid, Parent = parent });

                chain.ChainNext(chlid);

                p.Fire(parent, new NodeChainPostChainArgs { Child = chlid, Parent = parent });
            }
        }

        public static void BreakNext(this INode obj, INode childNode)
        {
            var child = childNode.DBRow;
            var parent = obj.DBRow;
            var chain = parent.FindService<INodeChain>();

            // Mirror of ChainNext: only an existing link is broken, and only then are the break
            // events fired.
            if (chain.Children.Contains(child))
            {
                var p = ExtPoint.Services.Events();
                p.Fire(parent, new NodeChainPreBreakArgs { Child = child, Parent = parent });

                chain.BreakNext(child);

                p.Fire(parent, new NodeChainPostBreakArgs { Child = child, Parent = parent });
            }
        }

        /// <summary>
        /// Collects the resources each outgoing link lets through, then offers the whole collected
        /// list to every child's INodeProcess.FlowIn. Condition files are named from the two job
        /// node IDs: parent 3 and child 7 give LineCondition3_7.xml in the job's folder.
        /// </summary>
        public static IList<int> FlowNext(this INode obj, IEnumerable<IResource> res, int prior)
        {
            var filters = new List<IResource>();
            foreach (INode child in obj.ChildNodes())
            {
                int nodeId = obj.JobNodeID;
                int nextNodeId = child.JobNodeID;
                int jobId = obj.JobID;

                string path = ExtPoint.Services.Find<ISystemPath>().JobPath(jobId);
                string file = string.Format("LineCondition{0}_{1}.xml",nodeId,nextNodeId);
                string conditionFile = Path.Combine(path, file);

                // A link with no condition file, or with an empty Summary Value, adds every
                // resource and ends the loop, so the conditions of later children are not read.
                if (!File.Exists(conditionFile))
                {
                    filters.AddRange(res);
                    break;
                }
                // Only the Value attribute of the first Summary element is used; ElementAt throws
                // when there is none.
                XElement xelement = XElement.Load(conditionFile);
                IEnumerable<XElement> summary = xelement.Elements("Summary");
                string strvalue = summary.ElementAt(0).Attribute("Value").Value;

                if (string.IsNullOrEmpty(strvalue))
                {
                    filters.AddRange(res);
                    break;
                }

                // Because the word group is captured, Regex.Split keeps the operators: "A and B or
                // C" becomes A, and, B, or, C after trimming.
                string patt = @"\b(and|or)\b";
                string[] condition = Regex.Split(strvalue, patt).Select(o =>o.TrimEnd().TrimStart()).ToArray(); 
                filters.AddRange(FilterResources(condition, res.ToArray()));
            }

            // ChildNodes is enumerated again here; a child whose FlowIn throws counts as 0, and
            // only positive process IDs are returned.
            IList<int> nextProcID = obj.ChildNodes().Select(child =>
            {
                try
                {
                    return child.Service<INodeProcess>().FlowIn(filters, prior);
                }
                catch
                {
                    return 0;
                }

            }).Where(procID => procID > 0).ToList();
            return nextProcID;
        }

        private static List<IResource> FilterResources(string[] conditions, IResource[] resources)
        {
            List<IResource> filterResources = new List<IResource>();
            IFilterFlowRes filterFlowRes = ExtPoint.Services.Find<IFilterFlowRes>();
            // With no IFilterFlowRes registered, every condition lets no resource through.
            return filterFlowRes == null ? filterResources : filterFlowRes.FilterResources(conditions, resources);
        }

        #endregion


        #region delete

        /// <summary>
        /// Detaches both ends of every chain link the node is part of, then calls RemoveRef on its
        /// resource references and DeleteRow on its resources. ToList snapshots each collection
        /// first, as clearing a link's ends may change the collection being walked.
        /// </summary>
        static void DeleteAssociation(Beldevo.Brabetra.DB.Node node)
        {
            foreach (var o in node.NodeChain_Parents.ToList())
            {
                o.Node_Child = null;
                o.Node_Parent = null;
            }

            foreach (var o in node.NodeChain_Children.ToList())
            {
                o.Node_Child = null;
                o.Node_Parent = null;
            }

            node.NodeResIns.RemoveRef();
            node.Resources.DeleteRow();
        }

        static void DoDelete(Beldevo.Brabetra.DB.Node node)
        {
            IEventHub p = ExtPoint.Services.Events();
            p.Fire(node, new NodePreDeleteArgs { Node = node });

            DeleteAssociation(node);

            // DeleteOnSubmit only queues the row; it is removed when the current context submits,
            // after the post-delete event has fired.
            DBContext.CurData.Nodes.DeleteOnSubmit(node);

            p.Fire(node, new NodePostDeleteArgs { Node = node });
        }

        public static void DeleteRow(this Beldevo.Brabetra.DB.Node node)
        {
            // DelCall lets the resolver's type-specific Delete send dependent rows back through
            // this method.
            var ctx = new DeleteContext<Beldevo.Brabetra.DB.Node>
            {
                DelCall = o => DeleteRow(o)
            };

            // The type-specific step runs before the node's own events and deletion, and deferred
            // work runs after them; recorded flaws are thrown as EDeleteFlawed only once the node
            // is already queued for deletion.
            node.NodeResolver().Delete(node, ctx);

            DoDelete(node);

            if (ctx.Defered != null)
                ctx.Defered();
            if (ctx.Flaws != null)
                throw new EDeleteFlawed(ctx.Flaws);
        }

        public static void DeleteNode<T>(this T node) where T : INode
        {
            node.DBRow.DeleteRow();
        }
        #endregion


        /// <summary>
        /// Query projection of a node row with its key columns copied out as plain fields. The hash
        /// code is the row ID, while Equals compares the DBRow references with ==.
        /// </summary>
        public class NodeBox : IEquatable<NodeBox>
		{
            public int ID;
            public int JobID;
            public int NodeID;
            public int NodeType;
			public int? JTPID;
			public int Status;

			private Beldevo.Brabetra.DB.Node m_DBRow;
			public Beldevo.Brabetra.DB.Node DBRow
			{
				get { return m_DBRow; }
				set { m_DBRow = value; }
			}


			public override int GetHashCode()
			{
                return this.ID;
			}
			public override bool Equals(object obj)
			{
				if (object.ReferenceEquals(this, obj))
					return true;
				var other = obj as NodeBox;
				if (other == null)
					return false;
				return Equals(other);
			}
			public bool Equals(NodeBox other)
			{
				return other.DBRow == this.DBRow;
			}
		}


        public static INode BoxWrap(this NodeBox obj)
        {
            return obj.DBRow.WrapNode();
        }

        /// <summary>
        /// Projects every node in the context into a NodeBox; the result stays an IQueryable, so
        /// further filtering is composed into the same query.
        /// </summary>
        public static IQueryable<NodeBox> Nodes(this DBContext obj)
		{
			return obj.Context.Nodes.Select(o => new NodeBox
			{
				DBRow = o,
                ID = o.ID,
                JobID = o.JobID,
                NodeID = o.NodeID,
                JTPID = o.JtpID,
                NodeType = o.NodeType,
				Status = o.Status,
			});
		}

		public static IQueryable<int> RefResID(this IQueryable<NodeBox> obj)
		{
			// Distinct IDs of the resources that the selected nodes reference through NodeResIns.
			return obj.Select(o => o.DBRow).SelectMany(n => n.NodeResIns.Select(o => o.ResID)).Distinct();
		}


		/// <summary>
		/// Marks the resource as taken in, using its current Stamp; MarkNull passes a null stamp
		/// instead.
		/// </summary>
		public static void MarkResIn<T>(this INode obj, T res) where T : IResource
		{
			obj.MarkResIn(res.ID, res.Stamp());
		}

		public static void MarkResIn(this INode obj, int resID, DateTime? stamp)
		{
			// Routed through the node's INodeProcess2 service.
			obj.Service<INodeProcess2>().Mark(resID, stamp);
		}

		public static void MarkLatest(this INodeProcess2 obj, IResource res)
		{
            obj.Mark(res.ID, res.Stamp());
		}

		public static void MarkLatest<T>(this INodeProcess2 obj, IEnumerable<T> res) where T : IResource
		{
			foreach (var x in res)
                obj.Mark(x.ID, x.Stamp());
		}

		public static void MarkNull(this INodeProcess2 obj, IResource res)
		{
			obj.Mark(res.ID, null);
		}

		public static void MarkNull(this INodeProcess2 obj, IEnumerable<IResource> res)
		{
			foreach (var x in res)
				obj.Mark(x.ID, null);
		}
	}
}
