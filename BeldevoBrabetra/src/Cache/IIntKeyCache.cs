using System.Collections.Generic;

namespace Elecroc.Cache
{
    /// <summary>
    /// A cache of objects keyed by an integer ID, shared by the threads of the server.
    /// </summary>
    public interface IIntKeyCache<T>
    {
        /// <summary>
        /// Adds or replaces the object kept for key.
        /// </summary>
        void Add(int key, T val);

        /// <summary>
        /// Returns the object kept for key, or default(T) when there is none.
        /// </summary>
        T Get(int key);

        void Remove(int key);
    }

    public class IntKeyCache<T> : IIntKeyCache<T>
    {
        private readonly Dictionary<int, T> _map = new Dictionary<int, T>();

        public void Add(int key, T val)
        {
            lock (_map) _map[key] = val;
        }

        public T Get(int key)
        {
            T val;
            lock (_map) _map.TryGetValue(key, out val);
            return val;
        }

        public void Remove(int key)
        {
            lock (_map) _map.Remove(key);
        }
    }
}
