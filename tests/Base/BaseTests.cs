/*
 * Tests page-range parsing in Selector, the backup chain that a keyed packager runs, and restoring
 * a node chain through a row ID map. Below and Even are filters that each narrow the list and pass
 * what is left to base.Filter. Collect records every list it is given and adds one restore action
 * per call, so the shared RestoreActList counts how many backups ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.Backup;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Process;
using Beldevo.Collections;
using Xunit;

namespace Brabetra.Tests.Base
{
    public class BaseTests
    {
        [Fact]
        public void SelectorParsesPageRanges()
        {
            // With 8 pages the test expects 7-12 cut to 7 and 8, the 2 in 2+4 dropped as already
            // selected, and the first-seen order kept.
            var s = new Selector("1-3,5,2+4,7-12", 8);
            Assert.Equal(new[] { 1, 2, 3, 5, 4, 7, 8 }, s.getSelectedPages().Cast<int>());
            Assert.False(s.SelectedAll);
            Assert.False(s.SelectAPage(9));
            // A reversed range selects nothing, and "all" sets SelectedAll while leaving the list
            // empty.
            Assert.Equal(0, new Selector("5-2", 8).Count);
            var all = new Selector("all", 8);
            Assert.True(all.SelectedAll);
            Assert.Equal(0, all.Count);
            Assert.Throws<FormatException>(() => new Selector("1,,2", 8));
        }

        class Below : BackupFilter<int>
        {
            public int Max;
            public override IEnumerable<int> Filter(IEnumerable<int> list) { return base.Filter(list.Where(o => o < Max)); }
        }

        class Even : BackupFilter<int>
        {
            public override IEnumerable<int> Filter(IEnumerable<int> list) { return base.Filter(list.Where(o => o % 2 == 0)); }
        }

        class Collect : BackupBase<int>
        {
            public List<int> Seen = new List<int>();
            /// <summary>
            /// Each call adds one action before base.Backup, so acts.Actions.Count is the number of
            /// backup calls that ran.
            /// </summary>
            public override void Backup(IList<int> list, RestoreActList acts)
            {
                Seen.AddRange(list);
                acts.Actions.Add(new RestoreNodeChainAction());
                base.Backup(list, acts);
            }
        }

        [Fact]
        public void BackupRunsTheFilterChainThenEveryBackup()
        {
            var hub = new KeyedPackager<Type, object>();
            var second = new Collect();
            var first = new Collect { Next = second };
            hub.Register<IBackup<int>>(first);
            var acts = new RestoreActList { Actions = new List<IRestoreAction>() };

            // With no filter registered, the hub returns the input unchanged.
            Assert.Equal(new[] { 1, 2, 3 }, hub.Backup(new[] { 1, 2, 3 }, acts));

            hub.Register<IBackupFilter<int>>(new Even { Next = new Below { Max = 5 } });
            // For 0..7, Even keeps 0 2 4 6 and Below with Max 5 keeps 0 2 4.
            Assert.Equal(new[] { 0, 2, 4 }, hub.Backup(Enumerable.Range(0, 8), acts));
            Assert.Equal(new[] { 1, 2, 3, 0, 2, 4 }, second.Seen);
            // Two hub runs, each reaching both Collect nodes, give 4 actions.
            Assert.Equal(4, acts.Actions.Count);
        }

        [Fact]
        public void RestoreChainFailsWhenANodeIsNotMapped()
        {
            var hub = new KeyedPackager<Type, object>();
            var map = new MapRowID<Node>();
            // Only parent 1 is mapped. Child 2 has no entry, so Restore returns false.
            map.Map[1] = 51;
            hub.Register(map);
            var act = new RestoreNodeChainAction { List = new List<NodeChainBK> { new NodeChainBK { Parent = 1, Child = 2 } } };
            Assert.False(act.Restore(hub));
        }
    }
}
