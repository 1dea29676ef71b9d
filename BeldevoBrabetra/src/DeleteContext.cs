/*
 * Collects the state of one deletion: a delete callback, deferred actions chained into a single
 * multicast delegate, and a list of errors that is created lazily. RegisterFlawAware wraps a
 * deferred action so that its exception is recorded as a flaw instead of propagating.
 * EDeleteFlawed carries such a list through Exception.Data.
 */
namespace Beldevo.Brabetra
{
	using System;
	using System.Collections.Generic;
	using System.Linq.Expressions;

	/// <summary>标记删除的上下文。</summary>
	public sealed class DeleteContext<T> : IDeleteContext<T>
	{
		public Action<T> DelCall { get; set; }
		/// <summary>
		/// Stays null until the first registration; actions run in registration order when a caller
		/// invokes it.
		/// </summary>
		public Action Defered { get; private set; }
		public List<Exception> Flaws { get; private set; }

		public void Delete(T obj)
		{
			DelCall.Invoke(obj);
		}

		public void RegisterDefered(Action call)
		{
			Defered += call;
		}

		public void DeletionFlawed(Exception e)
		{
			// Created on the first flaw, so Flaws is null when nothing failed.
			if (Flaws == null) Flaws = new List<Exception>();
			Flaws.Add(e);
		}
	}

	/// <summary>Defered action执行异常。</summary>
	[Serializable]
	public class EDeleteFlawed : Exception
	{
		public EDeleteFlawed(List<Exception> flaw)
		{
			this.Data["Flawed"] = flaw;
		}

		public List<Exception> Flaws {
			get { return (List<Exception>)Data["Flawed"]; }
		}
	}

	public static class DeleteContextExtension
	{
		public static void DeleteFile<T>(this IDeleteContext<T> obj, string file)
		{
			try
			{
				// A missing directory is ignored; other IO errors still propagate.
				if (System.IO.File.Exists(file)) System.IO.File.Delete(file);
			}
			catch (System.IO.DirectoryNotFoundException) { }
		}

		public static void RegisterFlawAware<T>(this IDeleteContext<T> obj, Action deferCall)
		{
			obj.RegisterDefered(() =>
			{
				try
				{
					// Catching here lets the later actions in the multicast chain still run after
					// one of them throws.
					deferCall();
				}
				catch (Exception e)
				{
					obj.DeletionFlawed(e);
				}
			});
		}
	}
}
