namespace Beldevo.Brabetra
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Transactions;
	using Beldevo.Brabetra.DB;
	
	/// <summary>
	/// 提供DBTrans事务与DBContext上下文的自动事务重试支持。
	/// </summary>
	public static class DBExtension
	{
		/// <summary>
		/// 重试次数的默认值。
		/// </summary>
		public const int RetryTimesDef = 32;

		/// <summary>
		/// 在指定的事务模式下执行一次数据库上下文的操作。
		/// </summary>
		/// <typeparam name="TArg">调用时传递的数据类型。</typeparam>
		/// <typeparam name="TRet">操作返回的数据类型。</typeparam>
		/// <param name="obj">事务模式。DBTrans类型。</param>
		/// <param name="arg">调用时传递的数据。</param>
		/// <param name="call">要执行的操作。</param>
		/// <returns>返回call的返回值。</returns>
		public static TRet TryCommit<TArg, TRet>(this DBTrans obj, TArg arg, Func<DBContext, TArg, TRet> call)
		{
			// Runs call once inside a TransactionScope built from the DBTrans scope and options;
			// any failure in Complete is rethrown as ElecrocDataException so the retry loop can
			// catch it.
			TRet val;
			DBContext kept = null;
			try
			{
			using (TransactionScope co = new TransactionScope(
				obj.Scope, obj.Options))
			{
				// The context is disposed before Complete (on Mono after the scope, see
				// DisposedHere), so call must finish all its database work inside this block.
				DBContext db = DBContext.Default();
				using (DisposedHere(db, ref kept))
				{
					// An exception thrown by call is not wrapped, so it passes through
					// TimedTryCommit without any retry.
					val = call(db, arg);
				}
				try
				{
					// Without Complete the scope rolls back on dispose and nothing done by call is
					// kept.
					co.Complete();
				}
				catch (Exception e)
				{
					throw new ElecrocDataException(e);
				}
			}
			}
			finally
			{
				if (kept != null) kept.Dispose();
			}
			return val;
		}

		/// <summary>
		/// Host adaptation (Mono, mono/mono#16440): a SqlConnection closed inside a TransactionScope
		/// is detached from the transaction when it ends, and Mono's Transaction.Dispose of its copy
		/// then rolls back once more through the closed connection, so that the scope's Dispose
		/// throws TransactionAbortedException (after a commit) or ObjectDisposedException (after a
		/// rollback). On Mono the context, and with it its connection, is therefore disposed right
		/// after the scope ends instead of inside it; the scope commits or rolls back as before.
		/// On .NET the context is disposed where the using block ends, as written.
		/// </summary>
		private static DBContext DisposedHere(DBContext db, ref DBContext kept)
		{
			if (!OnMono) return db;
			kept = db;
			return null;
		}

		private static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;

		/// <summary>
		/// 当提交时产生数据修改的冲突时，重试指定次数。
		/// </summary>
		private static TRet TimedTryCommit<TArg, TRet>(DBTrans obj, int timesRetry, TArg arg, Func<DBContext, TArg, TRet> call)
		{
			// Tries at most timesRetry times; a value of zero or less never enters the loop and
			// goes straight to the TimeoutException.
			int i = 0;
			for (; i < timesRetry; i++)
			{
				try
				{
					return TryCommit<TArg, TRet>(
						obj, arg, call);
				}
				catch (ElecrocDataException e)
				{
					// Only ElecrocDataException is retried, and the whole call runs again on each
					// attempt, so call must be repeatable.
					System.Diagnostics.Debug.Write(e);
				}
				// nap a while
				int sl = Environment.TickCount;
				// Mixing in the thread id keeps threads that fail at the same tick from sleeping
				// the same amount and clashing again.
				sl ^= System.Threading.Thread.CurrentThread.ManagedThreadId;
				// The mask keeps the pause within 0 to 63 ms; for example sl = 5 gives 85 & 63 =
				// 21 ms.
				System.Threading.Thread.Sleep(sl * 17 & 63);
			}
			throw new TimeoutException("retry times out.");
		}
		/// <summary>
		/// 在指定的事务模式下执行一次数据库上下文的操作。如果提交时产生数据修改的冲突，则将重试指定次数。
		/// </summary>
		/// <typeparam name="TArg">调用时传递的数据类型。</typeparam>
		/// <typeparam name="TRet">操作返回的数据类型。</typeparam>
		/// <param name="obj">事务模式。DBTrans类型。</param>
		/// <param name="timesRetry">重试的次数。</param>
		/// <param name="arg">调用时传递的数据。</param>
		/// <param name="call">要执行的操作。</param>
		/// <returns>返回call的返回值。</returns>
		public static TRet AutoCommit<TArg, TRet>(this DBTrans obj, int timesRetry, TArg arg, Func<DBContext, TArg, TRet> call)
		{
			// Zero or a negative count means the default of 32 tries.
			if (timesRetry <= 0) timesRetry = RetryTimesDef;
			return TimedTryCommit<TArg, TRet>(
				obj, timesRetry, arg, call);
		}
		/// <summary>
		/// 自动重试 db.Commit() 以处理偶然出现的数据更新冲突。
		/// </summary>
		public static TRet AutoCommit<TRet>(this DBTrans obj, Func<DBContext, TRet> call)
		{
			// Passing 0 for the count selects RetryTimesDef through the overload above.
			return AutoCommit <int, TRet>(
				obj, 0, (db, arg) => call(db));
		}
		/// <summary>
		/// 自动重试 db.Commit() 以处理偶然出现的数据更新冲突。
		/// </summary>
		public static void AutoCommit(this DBTrans obj, Action<DBContext> call)
		{
			AutoCommit<int, int>(
				obj, 0, (db, arg) => { call(db); return 0; });
		}
		/// <summary>
		/// 使用 DBTrans 的快捷重载。
		/// </summary>
		public static TRet AutoCommit<TArg, TRet>(this DBTrans obj, TArg arg, Func<DBContext, TArg, TRet> call)
		{
			return TimedTryCommit<TArg, TRet>(
				obj, RetryTimesDef, arg, (db, arg2) => call(db, arg2));
		}
		/// <summary>
		/// 通常的 DBContext 操作实现，使用自动事务重试。
		/// </summary>
		public static void AutoSubmit(this DBTrans obj, Action<DBContext> call)
		{
			obj.AutoCommit(db => {
				call(db);
				// SubmitChanges runs inside the retried transaction, so a conflict on submit
				// repeats call as well.
				db.SubmitChanges();
			});
		}
		/// <summary>
		/// 通常的 DBContext 操作实现，使用自动事务重试。
		/// </summary>
		public static TRet AutoSubmit<TRet>(this DBTrans obj, Func<DBContext, TRet> call)
		{
			return obj.AutoCommit(db =>
			{
				TRet ret = call(db);
				db.SubmitChanges();
				return ret;
			});
		}
		/// <summary>
		/// 通常的 DBContext 操作实现，使用自动事务重试。
		/// </summary>
		public static TRet AutoSubmit<TArg, TRet>(this DBTrans obj, TArg arg, Func<DBContext, TArg, TRet> call)
		{
			return obj.AutoCommit(arg, (db, argV) =>
			{
				// Uses the captured arg rather than argV; both hold the same value here.
				TRet ret = call(db, arg);
				db.SubmitChanges();
				return ret;
			});
		}
	}
	public class UserClass
	{
		public Account DBRow { get; set; }

		public int UserID
		{
			get
			{
				return DBRow.UserID;
			}
		}

		public string Name
		{
			get
			{
				return DBRow.UserName;
			}
			set
			{
				DBRow.UserName = value;
			}
		}

		public string Password
		{
			get
			{
				// Trailing spaces are stripped on read but not on write.
				return DBRow.UserPassword.TrimEnd();
			}
			set
			{
				DBRow.UserPassword = value;
			}
		}
		
		public string Role
		{
			get
			{
				return DBRow.UserRole;
			}
			set
			{
				DBRow.UserRole = value;
			}
		}
		
		public DateTime CreateTime
		{
			get
			{
				return DBRow.UserCreateTime;
			}
			set
			{
				DBRow.UserCreateTime = value;
			}
		}
		
		public bool OnLine
		{
			get
			{
				// Only the stored byte 1 counts as online; any other value reads as false.
				return DBRow.UserOnline == 1;
			}
			set
			{
				DBRow.UserOnline = Convert.ToByte(value);
			}
		}
		
		public string Permission
		{
			get
			{
				return DBRow.UserPermission;
			}
			set
			{
				DBRow.UserPermission = value;
			}
		}
	}
	public static class UserExtension
	{
		public static UserClass WrapUser(this Account obj)
		{
			return new UserClass
			{
				DBRow = obj
			};
		}
		public static UserClass LoadUser(this DBContext obj, int userID)
		{
			// Single throws when no account, or more than one, matches.
			return (from o in obj.Context.Accounts where o.UserID == userID select o).Single().WrapUser();
		}
		public static UserClass LoadUser(this DBContext obj, string userName)
		{
			return (from o in obj.Context.Accounts where o.UserName == userName select o).Single().WrapUser();
		}
		public static IEnumerable<UserClass> Users(this DBContext obj)
		{
			// Deferred query; each enumeration builds new wrappers.
			return from o in obj.Context.Accounts select new UserClass { DBRow = o };
		}
	}
}
