/*
 * Wraps database Oper and Process rows in read-only views that expose their columns, and adds
 * DBContext extensions to load and wrap processes. Hash and equality of a wrapper are delegated to
 * its wrapped row. Loaders either throw EProcessMissing or EOperMissing with the process ID, or
 * return null, when a row is absent.
 */
namespace Beldevo.Brabetra.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Security.Permissions;
    
	public class OperClass : IEquatable<OperClass>
	{
		#region data

		public OperClass(DB.Oper oper)
		{
			this.DBRow = oper;
		}

		/// <summary>
		/// The hash follows DBRow, so reassigning DBRow while the wrapper sits in a hash set or
		/// dictionary breaks lookups.
		/// </summary>
		public override int GetHashCode()
		{
			return DBRow.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(obj, this)) return true;
			OperClass oc = obj as OperClass;
			if (oc == null) return false;
			return Equals(oc);
		}

		public bool Equals(OperClass other)
		{
			// Two wrappers are equal when their rows compare equal with ==, so separate wrappers
			// around the same row match.
			return other != null && DBRow == other.DBRow;
		}

		#endregion

		#region public properties

		public DB.Oper DBRow { get; set; }

		public int JobID { get { return DBRow.JobID; } }
		public int ProcessID { get { return DBRow.ProcessID; } }
		public int OperID { get { return DBRow.OperID; } }
		public int JTPID { get { return DBRow.JTPID; } }
		public DateTime SubmitTime { get { return DBRow.SubmitTime; } }
		public string Progress { get { return DBRow.Progress; } }
		public Byte Status { get { return DBRow.Status; } }
		public byte Priority { get { return DBRow.Priority; } }
		public DateTime UpdatePrioTime { get { return DBRow.UpdatePrioTime; } }
		/// <summary>
		/// A null OverTime and a zero duration both read as 0; for example, 2 seconds gives
		/// 20,000,000 ticks.
		/// </summary>
		public long OverTime { get { if (DBRow.OverTime.HasValue) { return DBRow.OverTime.Value.Ticks; } return 0; } }
		#endregion
	}

	public class ProcessClass : IEquatable<ProcessClass>
	{
		#region data

		public ProcessClass(DB.Process proc)
		{
			this.DBRow = proc;
		}

		#endregion

		public override int GetHashCode()
		{
			return DBRow.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(obj, this)) return true;
			ProcessClass pc = obj as ProcessClass;
			if (pc == null) return false;
			return Equals(pc);
		}

		public bool Equals(ProcessClass other)
		{
			return other != null && DBRow == other.DBRow;
		}

		#region public properties
		public DB.Process DBRow { get; set; }
		public int ProcessID { get { return DBRow.ProcessID; } }
		public int JobID { get { return DBRow.JobID; } }
		public int FromWhich { get { return DBRow.FromWhich; } }
		/// <summary>
		/// Unlike OperClass, submit time is exposed as ticks rather than as a DateTime.
		/// </summary>
		public long SubmitTime { get { return DBRow.SubmitTime.Ticks; } }
		/// <summary>
		/// With no end time yet, this returns 0.
		/// </summary>
		public long EndTime { get { if (DBRow.EndTime.HasValue) { return DBRow.EndTime.Value.Ticks; } return 0; } }
		public byte Priority { get { return DBRow.Priority; } }
		public DateTime UpdatePrioTime { get { return DBRow.UpdatePrioTime; } }
		public int OpsCount { get { return DBRow.OpsCount; } }
		/// <summary>
		/// Only a tag value of exactly 1 counts as true; for example, 2 reads as false.
		/// </summary>
		public bool Canceled { get { return DBRow.CancelTag == 1; } }
		public bool Error { get { return DBRow.ErrorTag == 1; } }
		public bool Finished { get { return DBRow.FinishTag == 1; } }
		/// <summary>
		/// A null parent maps to -1.
		/// </summary>
		public int ParentProcID { get { if (DBRow.ParentProcID.HasValue) { return DBRow.ParentProcID.Value; } return -1; } }
		#endregion
	}

	[Serializable]
	public class EOperMissing : Exception
	{
		public EOperMissing(int procID)
		{
			this.Data["ProcessID"] = procID;
		}

		public int ProcessID {
			get { return (int)Data["ProcessID"]; }
		}
	}

	[Serializable]
	public class EProcessMissing : Exception
	{
		public EProcessMissing(int procID)
		{
			this.Data["ProcessID"] = procID;
		}

		public int ProcessID {
			get { return (int)Data["ProcessID"]; }
		}
	}

    public static class ProcessExtension
    {
        #region WrapRow
        public static ProcessClass WrapRow(this DB.Process proc)
        {
            return new ProcessClass(proc);
        }
        #endregion

		public static ProcessClass LoadProcess(this DBContext db, int procID)
		{
			var data = db.ProcessFromID(procID);
			if (data == null)
			{ throw new EProcessMissing(procID); }
			return data.WrapRow();
		}

		/// <summary>
		/// Same lookup as LoadProcess, but returns null instead of throwing.
		/// </summary>
		public static ProcessClass TryLoadProcess(this DBContext db, int procID)
		{
			var data = db.ProcessFromID(procID);
			if (data == null)
			{ return null; }
            return data.WrapRow();
		}

		public static IEnumerable<ProcessClass> LoadChildrenProcesses(this DBContext db, int parentProcID)
		{
			var list = db.ProcessesFromParent(parentProcID);
			// Select is deferred: rows are wrapped on enumeration, and every enumeration creates
			// new wrappers.
			return list.Select(o => o.WrapRow());
		}

		public static IEnumerable<OperClass> LoadOpersFromProcesses(this DBContext db, IEnumerable<ProcessClass> processes)
		{
			// Yields one wrapper per process, in input order, built from each process's Oper.
			return processes.Select(o => o.DBRow.Oper.WrapRow());
		}

		public static OperClass GetOper(this ProcessClass proc)
		{
			var oper = proc.DBRow.Oper;
			// The exception carries the owning process ID so the caller can tell which process
			// lacks its oper.
			if (oper == null)
			{ throw new EOperMissing(proc.ProcessID); }
			return oper.WrapRow();
		}
    }

    public static class OperExtension
    {
        public static OperClass WrapRow(this DB.Oper oper) { return new OperClass(oper); }

        public static IEnumerable<OperClass> WrapOper(this IEnumerable<DB.Oper> obj) { return obj.Select(o => o.WrapRow()); }
    }
}
