/*
 * Adapts a result-returning worker so its return value completes the operation.
 */
using System;

namespace Beldevo.Brabetra
{
    public static class AsyncOPExtension
    {
        public static void Start(this IAsyncOP obj, Func<IAsyncOP, object> worker)
        {
            obj.Start(o => o.Complete(worker(o)));
        }
    }
}
