/*
 * Builds resource objects from an operation result's JDF, using the given database context.
 */
using System.Collections.Generic;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.Process
{
    public interface INodeProcessJDF : INodeService
    {
        /// <summary>
        /// 由JTP的输出JDF产生资源对象
        /// </summary>
        IEnumerable<IResource> ReadOutput(DBContext db, OperResult op);
    }
}
