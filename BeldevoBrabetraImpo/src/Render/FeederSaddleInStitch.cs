/*
 * Maps slots outward from the middle of the whole job. The second half of the slots counts down
 * from num, which drops by GN for each signature consumed. The first half counts upward from past
 * the middle.
 */
using System;


namespace Beldevo.Brabetra.Impo.Render
{
    public class FeederSaddleInStitch : PageFeed
    {
        public override int[] MapPage(int Count)
        {
            int i;
            int GN = Count / 2; // 组页码数量
            int[] j = new Int32[Count];
            int num = (FCount / 2 - (FConsume / Count) * GN); // 偶数位起始页码, 当前的第一个交界码 = 总页码数/2 - 已消耗组数*GN
            int startCount = FConsume / Count * Count + GN; // 奇数位起始页码,当前的最后一个码加1

            // For FCount 16 and Count 4, FConsume 0 gives 8,9,6,7 and FConsume 4 gives 10,11,4,5.
            for (i = 0; i < GN; i++)
            {
                // Values outside the page range are clamped to the first or the last page.
                if (num - i - 1 < 0)  // 为了不超出所以页码范围
                    j[Count - i - 1] = 0;
                else if (num - i > FCount)
                    j[Count - i - 1] = (FCount - 1);
                else
                    j[Count - i - 1] = num - i - 1; //偶数位从 num -1 位开始
            }

            for (i = 0; i < GN; i++)
            {
                if ((j[Count - 1] + startCount) - (GN - i - 1) < 0)
                    j[i] = 0;
                else if ((j[Count - 1] + startCount) - (GN - i - 1) > (FCount - 1))
                    j[i] = (FCount - 1);
                else
                    j[i] = (j[Count - 1] + startCount) - (GN - i - 1); // 奇数位从 j[Count - 1] + FConsume + 1 开始
            }

            return j;
        }
    }
}
