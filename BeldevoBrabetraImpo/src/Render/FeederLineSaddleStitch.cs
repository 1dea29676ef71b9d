/*
 * A saddle-style mapping inside groups of m_nGroupCount × Count pages, with the group chosen by
 * the pages consumed so far. The first half of the slots counts up, and the second half mirrors
 * down from the group's end. MapPage divides by the group size, so SetGroupCount needs a nonzero
 * value first.
 */
using System;

namespace Beldevo.Brabetra.Impo.Render
{
    public class FeederLineSaddleStitch : PageFeed
    {
        int m_nGroupCount;

        public override int[] MapPage(int Count)
        {
            int i;

            int GN = Count / 2;
            int[] j = new Int32[Count];
            int num = m_nGroupCount * Count; // 组数*叠数

            int consumeNo = FConsume / num; // 	当前消耗的第几个
            int groupTotal = (consumeNo + 1) * num;
            int startCount = consumeNo * num;
            if (groupTotal > FCount)
                groupTotal = FCount;

            //每色组叠序从里向外,奇数位（0开始）的值大于偶数位,如：1-20P(4轴，prodVol.PrtSets=5) 的顺序为 9,10,7,12,5,14,3,16,1,18	
            for (i = 0; i < GN; i++)
            {
                // With 2 groups, Count 4 and FCount 16, FConsume 0 gives 0,1,6,7 and FConsume 4
                // gives 2,3,4,5.
                j[i] = (FConsume + startCount)/ 2 + i;
            }
            for (i = 0; i < GN; i++)
            {
                j[Count - i - 1] = groupTotal + startCount - j[i] - 1;
            }

            return j;
        }

        public void SetGroupCount(int n)
        {
            m_nGroupCount = n;
        }
    }
}
