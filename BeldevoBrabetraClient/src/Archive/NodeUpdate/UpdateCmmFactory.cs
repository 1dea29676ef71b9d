/*
 * Picks the chain of archive conversions needed to bring a job set from its recorded edition up to
 * the current format, and wraps them in one DefaultUpdateCmm.
 */
using Beldevo.Brabetra.Client.Common;
using System.Collections;

namespace Beldevo.Brabetra.Client.Archive.NodeUpdate
{
    public class UpdateCmmFactory
    {
        private UpdateCmmFactory() { }

        /// <summary>
        /// 根据旧作业集的版本号获取一个更新列表
        /// </summary>
        /// <param name="oldEditon"></param>
        /// <returns></returns>
        public static IUpdateCommand getUpdateCommInstance(ArcFileEdition oldEditon)
        {
            // Steps are added oldest first, so the list runs in upgrade order. NA, Arc_41EN and
            // Arc_45COM get all three conversions, Arc_46EN gets the last two, Arc_46COM and
            // Arc_46HIFI get only the last, and any other edition gets an empty list.
            ArrayList updateList = new ArrayList();
            if (oldEditon == ArcFileEdition.NA ||
                oldEditon == ArcFileEdition.Arc_41EN ||
                oldEditon == ArcFileEdition.Arc_45COM)
            {
                updateList.Add(new ConvertTo4_6en()); 
            }
            if (oldEditon == ArcFileEdition.NA ||
              oldEditon == ArcFileEdition.Arc_41EN ||
              oldEditon == ArcFileEdition.Arc_45COM ||
              oldEditon == ArcFileEdition.Arc_46EN)
            {
                updateList.Add(new Convert4_6enToHifi()); 
               
            }

            if (oldEditon == ArcFileEdition.NA ||
                oldEditon == ArcFileEdition.Arc_41EN ||
                oldEditon == ArcFileEdition.Arc_45COM ||
                oldEditon == ArcFileEdition.Arc_46EN||
                oldEditon == ArcFileEdition.Arc_46COM ||
                oldEditon == ArcFileEdition.Arc_46HIFI)
            {
                updateList.Add(new Convert4_6HifiTo4_61En());
            }

            return new DefaultUpdateCmm(updateList);
        }
    }
}
