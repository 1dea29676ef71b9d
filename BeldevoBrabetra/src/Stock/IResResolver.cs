/*
 * Wraps resource rows as IResource, removes a dependency between two resources, deletes a resource
 * within a context, and holds services keyed by type.
 */
using System;
using Beldevo.Collections;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Stock
{
    public interface IResResolver
    {
        IKeyedPackager<Type, object> Services { get; }
        bool BreakDepend(Resource res, Resource resDependOn);
        void ChainDelete(Resource res, IDeleteContext<Resource> ctx);
        IResource Wrap(Resource res);
    }
}
