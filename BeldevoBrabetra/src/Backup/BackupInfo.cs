/*
 * Two structs, one wrapping an int-to-int dictionary and one wrapping a list of restore actions.
 */
using System.Collections.Generic;

namespace Beldevo.Brabetra.Backup
{
    public struct MapJobID
    {
        public Dictionary<int, int> Map;
    }

    public struct RestoreActList
    {
        public List<IRestoreAction> Actions;
    }
}
