using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Beldevo.Threading;

namespace Beldevo.Collections
{
    /// <summary>
    /// Marks a class whose private static ExtMain(IKeyedFactory&lt;Type, object&gt; hub) the loader
    /// calls once when it loads the assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ElecrocExtensionAttribute : Attribute
    {
    }

    /// <summary>
    /// The process-wide extension point: the service hub that extensions register into and look
    /// services up in, and the loader of extension assemblies.
    /// </summary>
    public static class ExtPoint
    {
        private static readonly List<Func<bool>> _pending = new List<Func<bool>>();

        static ExtPoint()
        {
            Services = new KeyedPackager<Type, object>();
            Services.Register<IEventHub>(new EventHub());
            Services.Register<LockShop>(new LockShop());
        }

        /// <summary>
        /// The services, keyed by the type asked for. Events() and LockShop are always there; the
        /// host registers the rest.
        /// </summary>
        public static IKeyedPackager<Type, object> Services { get; private set; }

        /// <summary>
        /// Runs an initialisation now. One that returns false (what it needs is not registered yet)
        /// is kept and run again after each later Load, until it returns true.
        /// </summary>
        public static void InitCall(Func<bool> call)
        {
            if (!call())
                lock (_pending) _pending.Add(call);
        }

        /// <summary>
        /// Calls ExtMain(Services) of every [ElecrocExtension] class of the assembly, then retries
        /// the pending initialisations.
        /// </summary>
        public static void Load(Assembly asm)
        {
            foreach (Type t in asm.GetTypes().Where(o => o.IsDefined(typeof(ElecrocExtensionAttribute), false)))
            {
                MethodInfo main = t.GetMethod("ExtMain", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { typeof(IKeyedFactory<Type, object>) }, null);
                if (main != null)
                    main.Invoke(null, new object[] { Services });
            }
            RetryPending();
        }

        public static void RetryPending()
        {
            Func<bool>[] calls;
            lock (_pending)
            {
                calls = _pending.ToArray();
                _pending.Clear();
            }
            foreach (var call in calls)
                InitCall(call);
        }
    }
}
