/*
 * Groups operation objects by type: an IAtomicOP<T> holds a packager keyed by Type, and the
 * extensions find the IAtomicOP<T> registered in a factory for T, then take one operation from its
 * packager by type.
 */
using System;
using Beldevo.Collections;

namespace Beldevo.Brabetra
{
	/// <summary>
	/// T appears in no member; it only makes IAtomicOP&lt;A&gt; and IAtomicOP&lt;B&gt; different
	/// keys when looked up in a factory.
	/// </summary>
	public interface IAtomicOP<T>
	{
		IKeyedPackager<Type, object> OP { get; set; }
	}

	public class AtomicOP<T> : IAtomicOP<T>
	{
		IKeyedPackager<Type, object> op;
		public AtomicOP()
		{
			OP = new KeyedPackager<Type, object>();
		}
		public AtomicOP(IKeyedPackager<Type, object> op) { OP = op; }

        public IKeyedPackager<Type, object> OP
        {
            get { return op; }
            set { op = value; }
        }
	}

	public static class AtomicOPExtension
	{
		public static C Find<T, C>(this IAtomicOP<T> obj)
		{
			return obj.OP.Find<C>();
		}

		public static IAtomicOP<T> AtomicOP<T>(this IKeyedFactory<Type, object> obj)
		{
			return obj.Find<IAtomicOP<T>>();
		}

		public static IKeyedPackager<Type, object> Atomic<T>(this IKeyedFactory<Type, object> obj)
		{
			var op = obj.AtomicOP<T>();
			// A factory with no IAtomicOP<T> registered gives null here instead of a packager.
			if (op == null) return null;
			return op.OP;
		}

		public static OPType Atomic<T, OPType>(this IKeyedFactory<Type, object> obj)
		{
			return obj.Atomic<T>().Find<OPType>();
		}
	}
}
