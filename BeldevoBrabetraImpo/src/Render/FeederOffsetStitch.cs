/*
 * Splits the pages into Count equal bands and takes one page from each band. The pick moves one
 * page further each time Count pages are consumed. With SetDBT(true) it takes consecutive pairs
 * instead.
 */
using System;

namespace Beldevo.Brabetra.Impo.Render
{
    public class FeederOffsetStitch : PageFeed
    {
        public override int[] MapPage(int Count)
        {
            int[] i = new Int32[Count];
            for (int k = 0; k < Count; k++)
            {
                if (m_bDBT)
                {
                    for (k = 0; k < Count; k++)
                    {
                        if (k % 2 == 0)
                        {
                            i[k] = FCount / Count * k + (FConsume * 2) / Count;
                        }
                        else
                        {
                            i[k] = i[k - 1] + 1;
                        }
                    }
                    // The inner loop fills every slot, and this break ends the outer loop, so the
                    // DBT case uses only its own formula.
                    break;
                }
                if (k % 2 == 0)
                {
                    // For FCount 8 and Count 2, FConsume 0 gives 0,4 and FConsume 2 gives 1,5.
                    i[k] = FCount / Count * k + FConsume / Count;
                }
                else
                {
                    i[k] = i[k - 1] + FCount / Count;
                }
            }
            return i;
        }
    }
}
