/*
 * Rebuilds node rows from backup data: each NodeBK holds the serialized fields of one node, and
 * RestoreNodeAction turns its list into new Node rows. Job IDs are translated through the
 * context's restore job map and JTP IDs through a NodeJTPMap keyed by old node ID. After
 * insertion, the old-to-new node ID pairs are written into the MapRowID<Node> map held by the
 * context.
 */
namespace Beldevo.Brabetra.DB
{
	using System;
	using System.Linq;
	using System.Runtime.Serialization;
	using Beldevo.Brabetra;
	using Beldevo.Brabetra.Backup;
	using Beldevo.Collections;
	using Beldevo.Brabetra.Stock;
	using System.Collections.Generic;
	using System.Xml.Linq;

	[DataContract]
	public class NodeBK
	{
		[DataMember]
		public int ID;

		[DataMember]
		public int NodeID;

		[DataMember]
		public int JobID;

		[DataMember]
		public string Alias;

		[DataMember]
		public int? JtpID;

		[DataMember]
		public int NodeType;

		[DataMember]
		public string BBox;

		[DataMember]
		public int Status;

		[DataMember]
		public XElement Tag;
	}

	[DataContract]
	[KnownType(typeof(NodeBK))]
	[BackupContract()]
	public class RestoreNodeAction : IRestoreAction
	{
		/// <summary>
		/// Order matters: WriteNodeMap pairs the i-th entry here with the i-th inserted row.
		/// </summary>
		[DataMember]
		public List<NodeBK> List { get; set; }

		public bool Restore(IKeyedFactory<Type, object> ctx)
		{
			// A null result is tolerated below; nodes are then inserted with no JtpID.
			var mapJTP = ctx.Find<NodeJTPMap>();
			using (var db = DBContext.Default())
			{
				var jobMap = ctx.RestoreJobMap();
				var insert = List.Select(o =>
				{
					var node = new Node
					{
						Alias = o.Alias,
						BBox = o.BBox,
						JobID = jobMap[o.JobID],
						NodeID = o.NodeID,
						NodeType = o.NodeType,
						Status = o.Status,
						Tag = o.Tag
					};
					// Only node types 0 to 256 inclusive get a JTP lookup; for example, type 300
					// or -1 returns the node with JtpID left unset.
					if (mapJTP == null || node.NodeType < 0 || node.NodeType > 256)
						return node;
					int jtpID;
					// Keyed by the old backup row ID o.ID, not by NodeID; with no entry, JtpID
					// stays null.
					if (mapJTP.Map.TryGetValue(o.ID, out jtpID))
						node.JtpID = jtpID;
					return node;
				}).ToList();

				db.Context.Nodes.InsertAllOnSubmit(insert);
				db.SubmitChanges();

				// Runs after SubmitChanges so that each inserted row's ID is read once the insert
				// has been submitted.
				WriteNodeMap(ctx, insert);
			}
			return true;
		}

		void WriteNodeMap(IKeyedFactory<Type, object> ctx, List<Node> r)
		{
			var nodeMap = ctx.Find<MapRowID<Node>>();
			var map = nodeMap.Map;
			for (int i = 0; i < r.Count; i++)
				map[List[i].ID] = r[i].ID;
		}
	}
}
