/*
 * Declares querying the Node rows for a job ID, and backing up a list of node IDs to a path, which
 * yields an INodeRestore.
 */
using System.Collections.Generic;
using System.Linq;
using Beldevo.Collections;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Backup.Template
{
    public interface INodeBackup
    {
        IQueryable<Node> Nodes(DBContext db, int jobID);

        INodeRestore Backup(List<int> nodes, string path);
    }
}
