/*
 * Reads mark settings from an operation item's JDF and stores them as its MarkInfoParam step
 * parameter when S_Enable or A_Enable equals 1.
 */
using Beldevo.Workflow.Execute;
using Beldevo.Workflow.Process;
using Beldevo.Brabetra.JTP.Screen.JDF;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    public class WrapNewMarkParam : WrapInputV
    {

        public override int Ordinal
        {
            get { return -10; }
        }

        public override bool Wrap(object input, Beldevo.Workflow.Process.IEnqueue call)
        {
            var item = input as IExecItem;
            if (item == null) return false;
            var ole = (OperItem)item.Origin;
            var markInfo = NewMarkJDF.ParseMark(ole.Jdf);
            if (markInfo.S_Enable==1 || markInfo.A_Enable==1)
                Extension.StepParam(item).Add(typeof(MarkInfoParam), markInfo);
            // Returns false on every path, including after the parameter is added.
            return false;
        }
    }
}
