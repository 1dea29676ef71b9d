/*
 * Reads and updates the stamp kept on each of a node's NodeResIns rows, keyed by resource ID.
 * DBRow must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process
{
    public class NodeProcess2Def : INodeProcess2
    {
        public IEnumerable<ResRefStamp> ResInStamp()
        {
            return from resIn in DBRow.NodeResIns
                   select new ResRefStamp { ResID = resIn.ResID, Stamp = resIn.ResStamp };
        }

        public void Mark(int resID, DateTime? stamp)
        {
            var resIn =
                from o in DBRow.NodeResIns
                where o.ResID == resID
                select o;

            // Every input row that points to resID gets the stamp, duplicates included. A null
            // stamp clears it, and an unknown ID changes nothing.
            foreach (var o in resIn)
                o.ResStamp = stamp;
        }

        //解析ResID到资源引用关系
        public IEnumerable<ResRefStamp> ResInRef(IEnumerable<int> resID)
        {
            // The join keeps only IDs that appear in the node's inputs. It yields one result per
            // matching pair, so an ID listed twice gives two results.
            return from o in DBRow.NodeResIns
                   join id in resID on o.ResID equals id
                   select new ResRefStamp { ResID = id, Index = o.Inx, Stamp = o.ResStamp };
        }

        public IEnumerable<ResRefBox> ResRef()
        {
            // Sorted by the Index property of each box, after every input row has been wrapped.
            return (from o in DBRow.NodeResIns
                                select new ResRefBox { DBRow = o }).OrderBy(o => o.Index);
        }

        public Node DBRow { get; set; }
    }
}
