/*
 * Base classes for the backup and restore chains: handlers, filters, backup steps and restore
 * fixups each hold a Next link, and their default methods just pass the call on to it. A subclass
 * that overrides a method must call base, or the later links never run. BackupExtension.Backup
 * runs the optional filter chain, then the backup chain, on one list. The small holder classes let
 * the factory look up shared state by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Collections;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Backup
{
	/// <summary>
	/// T only separates one map from another when they are looked up by type; RestoreJobMap uses
	/// MapRowID&lt;Job&gt;. The dictionary starts empty and cannot be replaced, only edited.
	/// </summary>
	public class MapRowID<T>
	{
		Dictionary<int, int> map;
		public MapRowID()
		{
			Map = new Dictionary<int, int>();
		}

		public Dictionary<int, int> Map
		{
			get { return map; }
			private set { map = value; }
		}
	}

	/// <summary>
	/// Fixup is Remove + 48 = 80, which places it between Remove (32) and Observe (128).
	/// </summary>
	public class FilterOrder
	{
        public const int Add = 0;
		public const int Remove = 32;
        public const int Fixup = Remove + 48;
		public const int Observe = 128;
	}

    /// <summary>
    /// StoreRes is Store - 2 = -12, just below Store.
    /// </summary>
    public class BackupOrder
    {
        public const int Store = -10;
        public const int StoreRes = Store - 2;
        public const int Divert = 0;
        public const int Observe = 128;
    }

	public static class BackupExtension
	{
		/// <summary>
		/// The filter is optional, but an IBackup&lt;T&gt; must be registered. The list is built
		/// with ToList once, after filtering, so the backup step and the caller get the same items.
		/// acts is passed on unchanged.
		/// </summary>
		public static List<T> Backup<T>(this IKeyedFactory<Type, object> obj, IEnumerable<T> list,
			RestoreActList acts)
		{
			var f = obj.Find<IBackupFilter<T>>();
			if (f != null)
				list = f.Filter(list);
			var l = list.ToList();
			obj.Find<IBackup<T>>().Backup(l, acts);
			return l;
		}

		public static HashSet<int> BackupJobs(this IKeyedFactory<Type, object> obj)
		{
			// Returns the factory's own set, so changes the caller makes are seen by everyone who
			// uses that factory.
			return obj.Find<BackupJobs>().JobID;
		}

		public static Dictionary<int, int> RestoreJobMap(this IKeyedFactory<Type, object> obj)
		{
			return obj.Find<MapRowID<Job>>().Map;
		}
	}

	public abstract class BackupHandler : IBackupHandler
	{
		IBackupHandler next;
		public IBackupHandler Next
		{
			get { return next; }
			set { next = value; }
		}

		public virtual void Init(IKeyedFactory<Type, object> ctx)
		{
			if (Next != null) Next.Init(ctx);
		}

		public virtual void Backup(IKeyedFactory<Type, object> ctx)
		{
			if (Next != null) Next.Backup(ctx);
		}
	}

	public abstract class BackupFilter<T> : IBackupFilter<T>
	{
        IBackupFilter<T> next;
        public IBackupFilter<T> Next
        {
            get { return next; }
            set { next = value; }
        }

        public virtual IEnumerable<T> Filter(IEnumerable<T> list)
        {
            // The last link, whose Next is null, returns its input unchanged, so a chain of base
            // filters removes nothing.
            return Next == null ? list : Next.Filter(list);
        }
	}

	public abstract class BackupBase<T> : IBackup<T>
	{
		IBackup<T> next;
		public IBackup<T> Next
		{
			get { return next; }
			set { next = value; }
		}

		public virtual void Backup(IList<T> list, RestoreActList acts)
		{
			if (Next != null) Next.Backup(list, acts);
		}
	}

	public class FixupOrder
	{
        public const int Reference = 8;
		public const int FilePath = 32;
		public const int Observe = 128;
        public const int ParamPath = 512;
        /// <summary>
        /// ParamFix is 512 - 256 = 256, between Observe (128) and ParamPath (512).
        /// </summary>
        public const int ParamFix = ParamPath - 256;
	}

	public abstract class RestoreFix : IRestoreFix
	{
		IRestoreFix next;
		public IRestoreFix Next
		{
			get { return next; }
			set { next = value; }
		}

		public virtual void Init(IKeyedFactory<Type, object> ctx)
		{
			if (Next != null) Next.Init(ctx);
		}

		public virtual void Fixup(IKeyedFactory<Type, object> ctx)
		{
			if (Next != null) Next.Fixup(ctx);
		}
	}

	public class BackupJobs
	{
		public HashSet<int> JobID;
	}

	public class NodeJTPMap
	{
		public Dictionary<int, int> Map;
	}

	public class JobBoundError : ApplicationException
	{
		IEnumerable<int> jobs;
		/// <summary>
		/// Stays null unless the code that throws the error sets it.
		/// </summary>
		public IEnumerable<int> JobNeeded
		{
			get { return jobs; }
			set { jobs = value; }
		}
	}
}
