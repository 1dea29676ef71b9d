/*
 * The first half of the slots counts up from FConsume/2, and the second half mirrors it from the
 * last page. For example, FCount 16 and Count 4 give 0,1,14,15.
 */
using System;

namespace Beldevo.Brabetra.Impo.Render
{
    public class FeederSaddleStitch : PageFeed
    {
        public override int[] MapPage(int Count)
        {
            int[] i = new Int32[Count];
            int k;
            int GN = Count / 2;
            for (k = 0; k < GN; k++)
            {
                i[k] = FConsume / 2 + k;
            }
            for (k = 0; k < GN; k++)
            {
                i[Count - k - 1] = FCount - i[k] - 1;
            }
            return i;
        }
    }
}
