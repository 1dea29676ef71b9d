using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Beldevo.Brabetra.Backup;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Stock;
using Beldevo.Collections;
using Beldevo.Threading;
using Xunit;

namespace Brabetra.Tests.Base
{
    public class BaseTests
    {
        [Fact]
        public void SelectorParsesPageRanges()
        {
            var s = new Selector("1-3,5,2+4,7-12", 8);
            Assert.Equal(new[] { 1, 2, 3, 5, 4, 7, 8 }, s.getSelectedPages().Cast<int>());
            Assert.False(s.SelectedAll);
            Assert.False(s.SelectAPage(9));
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

            Assert.Equal(new[] { 1, 2, 3 }, hub.Backup(new[] { 1, 2, 3 }, acts));

            hub.Register<IBackupFilter<int>>(new Even { Next = new Below { Max = 5 } });
            Assert.Equal(new[] { 0, 2, 4 }, hub.Backup(Enumerable.Range(0, 8), acts));
            Assert.Equal(new[] { 1, 2, 3, 0, 2, 4 }, second.Seen);
            Assert.Equal(4, acts.Actions.Count);

            Assert.Throws<NullReferenceException>(() => new KeyedPackager<Type, object>().Backup(new[] { 1 }, acts));
        }

        [Fact]
        public void RestoreChainFailsWhenANodeIsNotMapped()
        {
            var hub = new KeyedPackager<Type, object>();
            var map = new MapRowID<Node>();
            map.Map[1] = 51;
            hub.Register(map);
            var act = new RestoreNodeChainAction { List = new List<NodeChainBK> { new NodeChainBK { Parent = 1, Child = 2 } } };
            Assert.False(act.Restore(hub));
        }

        [Fact]
        public void LockShopSharesReadsAndSerialisesWrites()
        {
            var shop = new LockShop();
            Task writer;
            using (shop.LockRead("k"))
            {
                Assert.True(Task.Run(() => { using (shop.LockRead("k")) { } }).Wait(5000));
                writer = Task.Run(() => { using (shop.LockWrite("k")) { } });
                Assert.False(writer.Wait(300));
                Assert.True(Task.Run(() => { using (shop.LockWrite("other")) { } }).Wait(5000));
            }
            Assert.True(writer.Wait(5000));

            Task resIn;
            using (shop.NodeLockResIn(5))
            {
                // a node's input and output are locked apart; a node ID <= 0 takes no lock
                Assert.True(Task.Run(() => { using (shop.NodeLockResOut(5)) { } }).Wait(5000));
                Assert.True(Task.Run(() => { using (shop.NodeLockResIn(0)) using (shop.NodeLockResIn(0)) { } }).Wait(5000));
                resIn = Task.Run(() => { using (shop.NodeLockResIn(5)) { } });
                Assert.False(resIn.Wait(300));
            }
            Assert.True(resIn.Wait(5000));
        }

        [Fact]
        public void SurfaceKeepsItsPlacedPagesInItsTag()
        {
            var page = new PageFile { Name = PageFile.BuildName(@"D:\jobs\7\a.pdf", 3) };
            page.SetInfo(new PagePDFInfo { BBox = new[] { 0f, 0f, 595.5f, 842f }, SepColor = new[] { "Cyan" } });
            Assert.Equal(@"D:\jobs\7\a.pdf", page.PathName);
            Assert.Equal("a.pdf", page.FileName);
            Assert.Equal(3, page.PageNo);
            Assert.Equal(@"D:\jobs\7\a_p0003_Tmb.jpg", page.Thumbnail());

            var surface = new Surface { Name = Surface.BuildComposeName("Cover.v2", 12, 1, 2, true) };
            var objs = new List<ContentObj> { new ContentObj { Page = page, CTM = "1 0 0 1 0 0", ClipBox = "0 0 10 10", isMark = true } };
            surface.SetInfo(new SurfaceInfo { SigNo = 1, SheetNo = 2, IsBack = true, BBox = "0 0 100 200", Objs = objs.ToArray() });

            SurfaceInfo info = surface.CopyInfo();
            PlaceObj obj = Assert.IsType<ContentObj>(info.Objs.Single());
            Assert.Equal("Back", info.Side);
            Assert.Equal(new[] { "Cyan" }, obj.Separation);
            Assert.Equal("0 0 595.5 842", obj.BBoxString());
            Assert.Equal(page.Name, obj.Page.Name);
            Assert.Equal(new[] { 0f, 0f, 595.5f, 842f }, obj.Page.CopyInfo().BBox);

            SurfaceID id = surface.ParseName();
            Assert.Equal(new object[] { 12, 1, 2, true, "Cover.v2" }, new object[] { id.NodeID, id.SigNo, id.SheetNo, id.IsBack, id.Name });
            Assert.Equal("12_Signature1_Sheet2_Back_Pre.jpg", surface.PrevImgName());
        }
    }
}
