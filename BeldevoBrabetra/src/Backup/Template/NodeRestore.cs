/*
 * Base link of a chain of restore extensions: each holds the next one in Next, and the base
 * Restore passes the node map and path on to it, stopping when Next is null.
 */
using System.Collections.Generic;
using Beldevo.Brabetra.Backup.Template;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.JTP;
using System.Runtime.Serialization;
using Beldevo.Brabetra.Backup;

namespace Beldevo.Brabetra.Backup.Template
{
    /// <summary>
    /// 快照Restore扩展，需要实现此接口
    /// </summary>
    [DataContract]
    public abstract class NodeRestore : INodeRestore
    {
        private INodeRestore _next;
        [DataMember]
        public INodeRestore Next { get { return _next; } set { _next = value; } }
        public virtual void Restore(Dictionary<int, int> nodeMap, string path)
        {
            if (Next != null)
                Next.Restore(nodeMap, path);
        }
    }
}
