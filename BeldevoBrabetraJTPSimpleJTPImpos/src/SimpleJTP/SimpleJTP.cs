using System;
using System.Collections;
using Beldevo.Workflow.DigiPress.PlatformService;
using Beldevo.Workflow.Execute;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.ProcessSkeleton;

namespace Beldevo.Brabetra.JTP.SimpleJTP
{
    /// <summary>
    /// A JTP that runs each operation as one simple process on its host (Slave): the subclass's
    /// Init installs the plug-ins, Connect starts the host with the SimpleHost that runs the
    /// processes, RunOP submits an operation with its inputs (ResInList) and its reporter
    /// (SimpleCallback) as step parameters.
    /// </summary>
    public abstract class SimpleJTP : PlatformedJTP
    {
        public IProcessHost Slave { get; protected set; }

        protected override void AddSlave(string host)
        {
            MachineName = host;
        }

        protected override void Connect(object pIUnk, uint dwJTPID)
        {
            FilterChain.InstallFilter<IProcessing, SimpleHost>(Slave);
            Slave.Initiate();
            base.Connect(pIUnk, dwJTPID);
        }

        protected override void StopJTP()
        {
            Slave.Shutdown();
            Slave.UnloadResource();
        }

        protected override void MonitorLoad()
        {
        }

        /// <summary>
        /// Submits the operation: runningOn ("... runs on {0}") is reported with the machine's
        /// name, under the title processName, as are the process's messages; when the operation
        /// cannot be submitted, paramError is reported and it fails.
        /// </summary>
        protected void RunOP(IOper iOper, string runningOn, string processName, string paramError)
        {
            uint procID;
            iOper.GetProcID(out procID);
            IExecution exec = null;
            try
            {
                IWorkflow workflow = FlowTreeAct.Activate();
                exec = ExecutionAct.Activate(workflow);
                workflow.Add(Slave, null);
                OperItem op = new OperItem(iOper, JtpID());
                Map(procID, exec);
                iOper.ReportOpInfo(processName, string.Format(runningOn, MachineName), (byte)MessageType.Info);
                var resIn = new ResInList();
                resIn.ResIn = resIn.Parse(op.Root);
                exec[0].Parameter = new Hashtable
                {
                    { typeof(ResInList), resIn },
                    { typeof(SimpleCallback), new SimpleCallback(op, processName) },
                };
                exec[0].Submit(op);
            }
            catch
            {
                RemoveMap(procID);
                iOper.ReportOpInfo(processName, paramError, (byte)MessageType.Error);
                iOper.Complete(ItemStatus.StatusFailed);
                return;
            }
            ExecutionHelper.OnComplete(exec, o => RemoveMap(procID));
        }
    }
}
