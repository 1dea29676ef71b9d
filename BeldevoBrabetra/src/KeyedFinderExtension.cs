/*
 * Two extension methods on IKeyedPackager: Register forwards the key and value to AddSingleton,
 * and LocalCache returns the result of CacheMake.
 */
using Beldevo.Collections;

namespace Beldevo.Brabetra
{
    public static   class KeyedFinderExtension
    {
        public static void Register<K, V>(this IKeyedPackager<K, V> obj, K key, V val)
        {
            obj.AddSingleton(key, val);
        }

        public static KeyedCache<TKey, TValue> LocalCache<TKey, TValue>(this IKeyedPackager<TKey, TValue> obj)
        {
            return obj.CacheMake();
        }
    
    }
}
