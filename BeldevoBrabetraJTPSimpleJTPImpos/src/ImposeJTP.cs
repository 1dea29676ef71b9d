/*
 * Init creates Slave, ties it to resources through Processing.ResourceBasedV, and installs the
 * components and two input filters. RunOP forwards each operation to the base overload with the
 * impose-specific resource strings.
 */
using Beldevo.Workflow.Process;
using Beldevo.Brabetra;
using Beldevo.Brabetra.JTP;

using Beldevo.Workflow.Process.ProcessSkeleton;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    class ImposeJTP : SimpleJTP
    {
        #region 重写父类的方法

        protected override void Init()
        {
            Slave = ProcessingExAct.Activate();
            Processing.ResourceBasedV(Slave);

            Slave.Install(new FailSafe());
            //组件
            Slave.Install(new ProcessingEntry());
            Slave.Install(new PIProcInitial());
            Slave.Install(new PIMsgReporter());
            Slave.Install(new PISimpleprocMsg());
            Slave.Install(new PIWorkItem());
            Slave.Install(new PIProcParam());

            // Both filters are installed on Slave for the same IWrapInputV input type, after all
            // the components above.
            FilterChain.InstallFilter<IWrapInputV, WrapOperItem>(Slave);
            FilterChain.InstallFilter<IWrapInputV, WrapImpoProduct>(Slave);

        }

        protected override void RunOP(IOper iOper)
        {
            RunOP(iOper, Resource.Running_On, Resource.ImposeName, Resource.Param_Error);
        }

        #endregion
    }
}
