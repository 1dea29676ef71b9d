using System;
using System.Collections.Generic;

namespace Beldevo.Collections
{
    /// <summary>
    /// A keyed factory: each key is bound to a creator, and Make runs the creator bound to the key.
    /// </summary>
    public interface IKeyedFactory<K, V>
    {
        /// <summary>
        /// Returns what the creator bound to key makes, or default(V) when nothing is bound.
        /// </summary>
        V Make(K key);

        /// <summary>
        /// Binds key to creator, replacing an earlier binding. The creator runs on every Make.
        /// </summary>
        void Register(K key, Func<IKeyedFactory<K, V>, V> creator);
    }

    /// <summary>
    /// A keyed factory that also holds single instances and makes local caches.
    /// </summary>
    public interface IKeyedPackager<K, V> : IKeyedFactory<K, V>
    {
        /// <summary>
        /// Binds key to one instance that every Make returns.
        /// </summary>
        void AddSingleton(K key, V val);

        /// <summary>
        /// A cache over this packager that makes each key at most once.
        /// </summary>
        KeyedCache<K, V> CacheMake();
    }

    public class KeyedPackager<K, V> : IKeyedPackager<K, V>
    {
        private readonly Dictionary<K, Func<IKeyedFactory<K, V>, V>> _creators = new Dictionary<K, Func<IKeyedFactory<K, V>, V>>();

        public V Make(K key)
        {
            Func<IKeyedFactory<K, V>, V> creator;
            lock (_creators)
            {
                if (!_creators.TryGetValue(key, out creator))
                    return default(V);
            }
            return creator(this);
        }

        public void Register(K key, Func<IKeyedFactory<K, V>, V> creator)
        {
            lock (_creators)
                _creators[key] = creator;
        }

        public void AddSingleton(K key, V val)
        {
            Register(key, hub => val);
        }

        public KeyedCache<K, V> CacheMake()
        {
            return new KeyedCache<K, V>(this);
        }
    }

    /// <summary>
    /// Makes each key once through its factory and keeps the result. Not thread-safe: meant for one
    /// pass of work.
    /// </summary>
    public class KeyedCache<K, V>
    {
        private readonly IKeyedFactory<K, V> _factory;
        private readonly Dictionary<K, V> _made = new Dictionary<K, V>();

        public KeyedCache(IKeyedFactory<K, V> factory)
        {
            _factory = factory;
        }

        public V Make(K key)
        {
            V val;
            if (!_made.TryGetValue(key, out val))
            {
                val = _factory.Make(key);
                _made[key] = val;
            }
            return val;
        }
    }

    /// <summary>
    /// A list whose indexer reads default(T) past the end and grows when written past the end.
    /// </summary>
    public class DefaultList<T> : List<T>
    {
        public new T this[int index]
        {
            get { return index < Count ? base[index] : default(T); }
            set
            {
                while (Count <= index) Add(default(T));
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Events keyed by the type of their arguments.
    /// </summary>
    public interface IEventHub
    {
        void Connect<TArgs>(Action<object, TArgs> handler) where TArgs : EventArgs;

        void Disconnect<TArgs>(Action<object, TArgs> handler) where TArgs : EventArgs;

        /// <summary>
        /// Calls the handlers connected for the type of args and for each of its base types.
        /// </summary>
        void Fire(object sender, EventArgs args);
    }

    public class EventHub : IEventHub
    {
        private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();

        public void Connect<TArgs>(Action<object, TArgs> handler) where TArgs : EventArgs
        {
            lock (_handlers)
            {
                List<Delegate> list;
                if (!_handlers.TryGetValue(typeof(TArgs), out list))
                    _handlers[typeof(TArgs)] = list = new List<Delegate>();
                list.Add(handler);
            }
        }

        public void Disconnect<TArgs>(Action<object, TArgs> handler) where TArgs : EventArgs
        {
            lock (_handlers)
            {
                List<Delegate> list;
                if (_handlers.TryGetValue(typeof(TArgs), out list))
                    list.Remove(handler);
            }
        }

        public void Fire(object sender, EventArgs args)
        {
            var calls = new List<Delegate>();
            lock (_handlers)
            {
                for (Type t = args.GetType(); t != null && t != typeof(object); t = t.BaseType)
                {
                    List<Delegate> list;
                    if (_handlers.TryGetValue(t, out list))
                        calls.AddRange(list);
                }
            }
            foreach (Delegate d in calls)
                d.DynamicInvoke(sender, args);
        }
    }

    /// <summary>
    /// The service-hub view of a keyed factory: services are keyed by the type asked for.
    /// </summary>
    public static class ServiceHubExtension
    {
        /// <summary>
        /// Returns the service registered for T, or default(T) when there is none.
        /// </summary>
        public static T Find<T>(this IKeyedFactory<Type, object> hub)
        {
            object val = hub.Make(typeof(T));
            return val == null ? default(T) : (T)val;
        }

        /// <summary>
        /// Registers one instance of T.
        /// </summary>
        public static void Register<T>(this IKeyedFactory<Type, object> hub, T val)
        {
            hub.Register(typeof(T), h => val);
        }

        /// <summary>
        /// Registers a creator of the service T; each Find makes a new one.
        /// </summary>
        public static void Register<T>(this IKeyedFactory<Type, object> hub, Func<IKeyedFactory<Type, object>, object> creator)
        {
            hub.Register(typeof(T), creator);
        }

        public static IEventHub Events(this IKeyedFactory<Type, object> hub)
        {
            return hub.Find<IEventHub>();
        }

        public static void Connect<TArgs>(this IKeyedFactory<Type, object> hub, Action<object, TArgs> handler) where TArgs : EventArgs
        {
            hub.Events().Connect(handler);
        }

        public static void Fire(this IKeyedFactory<Type, object> hub, object sender, EventArgs args)
        {
            hub.Events().Fire(sender, args);
        }
    }
}
