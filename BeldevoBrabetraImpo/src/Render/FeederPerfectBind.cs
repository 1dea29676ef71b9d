/*
 * Maps the slots to consecutive pages starting at the consumed count. For example, FConsume 8 and
 * Count 4 give 8 to 11.
 */
using System;

namespace Beldevo.Brabetra.Impo.Render
{
    public class FeederPerfectBind : PageFeed
    {
        public override int[] MapPage(int Count)
        {
            int[] i = new Int32[Count];
            for (int k = 0; k < Count; k++)
            {
                i[k] = FConsume + k;
            }
            return i;
        }
    }
}
