/*
 * Declares a generic backup step that takes an item list and a restore action list.
 */
using System.Collections.Generic;

namespace Beldevo.Brabetra.Backup
{
    public interface IBackup<T>
    {
        void Backup(IList<T> list, RestoreActList acts);
    }

}
