/*
 * Declares a delegate from an int job ID to an int result, and a generic interface that exposes a
 * type-keyed packager named OP.
 */
using System;
using Beldevo.Collections;

namespace Beldevo.Brabetra.Client
{
    public sealed class AtomicDB
    {
        public delegate int DelJob(int jobID);
    }
}

namespace Beldevo.Brabetra
{
    public interface IAtomicOP<T>
    {
        IKeyedPackager<Type, object> OP{ get; }
    }
}
