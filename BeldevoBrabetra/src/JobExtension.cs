/*
 * Extension methods that tie a DBContext, JobClass, nodes and resources together. They load or
 * query jobs as JobClass wrappers, attach a node or resource to a job by setting the Job reference
 * on its row, and list a job's nodes and resources through their wrap methods.
 */
using System.Linq;
using System.Linq.Expressions;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Stock;
using System.Collections.Generic;

namespace Beldevo.Brabetra
{
	public static class JobExtension
	{
		public static JobClass LoadJob(this DBContext obj, int jobID)
		{
			var job = obj.JobFromID(jobID);
			// An unknown jobID gives null, not a wrapper around a null row.
			if (job == null) return null;
			return new JobClass(job);
		}

		public static IQueryable<int> JobIDs(this DBContext obj)
		{
			return obj.Context.Jobs.Select(o => o.JobID);
		}

		public static IQueryable<JobClass> Jobs(this DBContext obj)
		{
			// The projection stays deferred and runs only when the query is enumerated.
			return obj.Context.Jobs.Select(o => new JobClass { DBRow = o });
		}

		public static void Add(this JobClass obj, INode node)
		{
			node.DBRow.Job = obj.DBRow;
		}

		public static void Add<T>(this JobClass obj, T res)
			where T : IResource
		{
			res.DBRow.Job = obj.DBRow;
		}

		public static void AddIfOrphan<T>(this JobClass obj, T res)
			where T : IResource
		{
			// A resource already bound to any job, including a different one, is left as it is.
			if (res.DBRow.Job == null)
				obj.Add(res);
		}

		public static JobClass NodeJob<T>(this T obj)
			where T : INode
		{
			// Makes a new wrapper on each call; it still equals any other wrapper over the same
			// Job row.
			return new JobClass(obj.DBRow.Job);
		}

		public static IEnumerable<INode> Nodes(this JobClass obj)
		{
			// Select is lazy, so the rows are wrapped again on each enumeration.
			return obj.DBRow.Nodes.Select(o => o.WrapNode());
		}

		public static IEnumerable<IResource> Resources(this JobClass obj)
		{
			return obj.DBRow.Resources.Select(o=>o.WrapRes());
		}
	}
}
