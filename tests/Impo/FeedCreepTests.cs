using System.Drawing;
using Beldevo.Brabetra.Impo.Render;
using Xunit;

namespace Brabetra.Tests.Impo
{
    /// <summary>The binding rules that give each sheet slot its book page, and the creep rules.</summary>
    public class FeedCreepTests
    {
        static PageFeed Feeder(string binding)
        {
            switch (binding)
            {
                case "perfect": return new FeederPerfectBind();
                case "saddle": return new FeederSaddleStitch();
                case "saddle-in": return new FeederSaddleInStitch();
                case "stack-in-saddle": return new FeederStackInSaddle();
                case "offset": return new FeederOffsetStitch();
                case "offset-dbt": var f = new FeederOffsetStitch(); f.SetDBT(true); return f;
                default: var l = new FeederLineSaddleStitch(); l.SetGroupCount(2); return l;
            }
        }

        /// <summary>Maps three signatures of 4 slots of a 16 page book, each consuming its slots.</summary>
        [Theory]
        [InlineData("perfect", "0 1 2 3|4 5 6 7|8 9 10 11")]
        [InlineData("saddle", "0 1 14 15|2 3 12 13|4 5 10 11")]
        [InlineData("saddle-in", "8 9 6 7|10 11 4 5|12 13 2 3")]
        [InlineData("stack-in-saddle", "0 1 14 15|2 3 12 13|4 5 10 11")]
        [InlineData("offset", "0 4 8 12|1 5 9 13|2 6 10 14")]
        [InlineData("offset-dbt", "0 1 8 9|2 3 10 11|4 5 12 13")]
        [InlineData("line-saddle", "0 1 6 7|2 3 4 5|8 9 14 15")]
        public void FeederMapsSlotsToBookPages(string binding, string expected)
        {
            PageFeed feeder = Feeder(binding);
            feeder.TotalPages = 16;
            var maps = new string[3];
            for (int i = 0; i < 3; i++)
            {
                maps[i] = string.Join(" ", feeder.MapPage(4));
                feeder.Consume(4);
            }
            Assert.Equal(expected, string.Join("|", maps));
            Assert.False(feeder.Exhaust());
            feeder.Consume(4);
            Assert.True(feeder.Exhaust());
        }

        /// <summary>Inserted saddle of 8-page signatures: the second signature wraps the first.</summary>
        [Fact]
        public void InsertedSaddleNestsSignaturesOfEightPages()
        {
            PageFeed feeder = Feeder("saddle-in");
            feeder.TotalPages = 16;
            Assert.Equal("8 9 10 11 4 5 6 7", string.Join(" ", feeder.MapPage(8)));
            feeder.Consume(8);
            Assert.Equal("12 13 14 15 0 1 2 3", string.Join(" ", feeder.MapPage(8)));
        }

        /// <summary>
        /// Creep grows toward the middle of the signature in steps of two pages, and odd pages go
        /// the other way in X; perfect binding counts from each signature's first page.
        /// </summary>
        [Fact]
        public void PerfectCreepStartsAgainWithEachSignature()
        {
            var creep = new CreepPerfect { cx = 1, cy = 0.5f, csx = 4, csy = 2 };
            creep.NewSignature(1, 1, new[] { 8, 9, 10, 11, 12, 13, 14, 15 });
            Assert.Equal(new PointF(4, 2), creep.Creep(8));
            Assert.Equal(new PointF(-4, 2), creep.Creep(9));
            Assert.Equal(new PointF(3, 1.5f), creep.Creep(10));
            Assert.Equal(new PointF(-3, 1.5f), creep.Creep(13));
            Assert.Equal(new PointF(-4, 2), creep.Creep(15));
        }

        /// <summary>Saddle creep runs over the whole book: a new signature does not reset it.</summary>
        [Fact]
        public void SaddleCreepRunsOverTheBook()
        {
            var creep = new CreepSaddle { cx = 1, cy = 0, csx = 4, csy = 0 };
            creep.Init(0, 16);
            creep.NewSignature(1, 1, new[] { 4, 5, 10, 11 });
            Assert.Equal(new PointF(2, 0), creep.Creep(4));
            Assert.Equal(new PointF(-2, 0), creep.Creep(11));
            Assert.Equal(new PointF(-4, 0), creep.Creep(15));
        }
    }
}
