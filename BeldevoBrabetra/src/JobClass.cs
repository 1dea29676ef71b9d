/*
 * Wraps a Job row, passing most properties straight through to it. Equality and the hash code
 * follow the wrapped row, so two wrappers over the same row are equal.
 */
using System;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra
{
	public class JobClass : IEquatable<JobClass>
	{
		Job job;
		public JobClass(Job job)
		{
			DBRow = job;
		}

		/// <summary>
		/// Leaves DBRow null; JobExtension.Jobs fills it through an object initializer.
		/// </summary>
		public JobClass() { }

		public override int GetHashCode() { return DBRow.GetHashCode(); }
		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(obj, this)) return true;
            JobClass job = obj as JobClass;
			if (job == null) return false;
			return Equals(job);
		}

		public bool Equals(JobClass other)
		{
			return DBRow == other.DBRow;
		}

		public Job DBRow
		{
			get { return job; }
			set { job = value; }
		}

		public int JobID { get { return DBRow.JobID; } }
		public string JobName
		{
			// Trailing spaces are trimmed on both read and write, so "Job  " is read and stored as
			// "Job".
			get { return DBRow.JobName.TrimEnd(); }
			set { DBRow.JobName = value.TrimEnd(); }
		}
		public DateTime CreateTime { get { return DBRow.CreateTime; } }
		public int UserID { get { return DBRow.UserID; } }
		public string Comment
		{
			get { return DBRow.Comment; }
			set { DBRow.Comment = value; }
		}

		public bool IsDeleting
		{
			// Any nonzero brdStatus counts as deleting. Setting true writes 1 and false writes 0.
			get { return DBRow.brdStatus != 0; }
			set { DBRow.brdStatus = Convert.ToInt32(value); }
		}
	}
}
