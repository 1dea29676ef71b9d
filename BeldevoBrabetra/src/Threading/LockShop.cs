using System;
using System.Collections.Generic;
using System.Threading;

namespace Beldevo.Threading
{
    /// <summary>
    /// Named reader/writer locks. A key is any object with value equality (Equals/GetHashCode);
    /// equal keys share one lock. Many readers or one writer hold a key at a time, and the holder
    /// releases it by disposing the handle on the thread that took it. A thread may take a key it
    /// already holds again.
    /// </summary>
    public class LockShop
    {
        private class Entry
        {
            public readonly ReaderWriterLockSlim Lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            public int Users;
        }

        private class Handle : IDisposable
        {
            private LockShop _shop;
            private readonly object _key;
            private readonly Entry _entry;
            private readonly bool _write;

            public Handle(LockShop shop, object key, Entry entry, bool write)
            {
                _shop = shop;
                _key = key;
                _entry = entry;
                _write = write;
            }

            public void Dispose()
            {
                if (_shop == null) return;
                if (_write) _entry.Lock.ExitWriteLock();
                else _entry.Lock.ExitReadLock();
                _shop.Release(_key, _entry);
                _shop = null;
            }
        }

        private readonly Dictionary<object, Entry> _locks = new Dictionary<object, Entry>();

        public IDisposable LockRead(object key)
        {
            Entry e = Acquire(key);
            e.Lock.EnterReadLock();
            return new Handle(this, key, e, false);
        }

        public IDisposable LockWrite(object key)
        {
            Entry e = Acquire(key);
            e.Lock.EnterWriteLock();
            return new Handle(this, key, e, true);
        }

        private Entry Acquire(object key)
        {
            lock (_locks)
            {
                Entry e;
                if (!_locks.TryGetValue(key, out e))
                    _locks[key] = e = new Entry();
                e.Users++;
                return e;
            }
        }

        private void Release(object key, Entry e)
        {
            lock (_locks)
            {
                if (--e.Users == 0)
                {
                    _locks.Remove(key);
                    e.Lock.Dispose();
                }
            }
        }
    }
}
