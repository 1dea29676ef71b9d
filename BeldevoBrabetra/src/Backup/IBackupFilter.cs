/*
 * Declares a generic filter that maps one sequence of items to another.
 */
using System.Collections.Generic;

namespace Beldevo.Brabetra.Backup 
{
    public interface IBackupFilter<T>
    {
        IEnumerable<T> Filter(IEnumerable<T> list);
    }
}
