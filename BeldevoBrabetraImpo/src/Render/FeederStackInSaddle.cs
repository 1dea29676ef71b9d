/*
 * Fills the slots in pairs, switching between front pairs and back pairs. Front pairs step up by 2
 * for each signature consumed, and back pairs step down from the end of each band. Any value
 * outside the page range becomes 0.
 */
using System;

namespace Beldevo.Brabetra.Impo.Render
{
    public class FeederStackInSaddle : PageFeed //骑缝订
    {

        # region FeederStackInSaddle 成员
        public override int[] MapPage(int Count)
        {
            int n = FConsume / Count;
            int cp = FCount / Count; //第一个插页间隔
            int[] j = new Int32[Count];
            bool isBack = false;
            // For FCount 16 and Count 4, FConsume 0 gives 0,1,14,15 and FConsume 4 gives
            // 2,3,12,13.
            for (int i = 0; i < Count; i = i + 2)
            {
                if (isBack)
                {
                    j[i] = (i + 2) * cp - 2-n*2;
                }
                else
                {
                    j[i] = n * 2 + i*cp ;
                }
                if (j[i] < 0 || j[i] > FCount - 1) j[i] = 0;
                if(i+1<Count)
                {
                    j[i + 1] = j[i] + 1;
                    if (j[i + 1] < 0 || j[i + 1] > FCount - 1) j[i + 1] = 0;
                }
                isBack = !isBack;
            }
            return j;
        }
        #endregion
    }
}
