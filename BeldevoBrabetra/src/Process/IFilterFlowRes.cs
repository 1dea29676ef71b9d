/*
 * Filters an array of resources by string conditions and returns the kept ones as a list.
 */
using System.Collections.Generic;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.Process
{
    public interface IFilterFlowRes
    {
        List<IResource> FilterResources(string[] conditions, IResource[] resources);
    }
}
