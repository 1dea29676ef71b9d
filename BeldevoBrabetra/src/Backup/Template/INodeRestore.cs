/*
 * Declares restoring nodes from a path using an int-to-int node map.
 */
using System.Collections.Generic;

namespace Beldevo.Brabetra.Backup.Template
{
    public interface INodeRestore
    {
        void Restore(Dictionary<int, int> nodeMap, string path);
    }
}
