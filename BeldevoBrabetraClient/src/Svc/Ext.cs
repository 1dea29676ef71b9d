using System;
using System.Collections.Generic;

namespace Beldevo.Brabetra.Ext
{
    public static class EnumerableExt
    {
        /// <summary>
        /// Runs the action on each item; an item whose action throws is traced and does not stop
        /// the others.
        /// </summary>
        public static void TryEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                try
                {
                    action(item);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e);
                }
            }
        }
    }
}
