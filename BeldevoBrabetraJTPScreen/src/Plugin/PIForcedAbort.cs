/*
 * Plugin that adds a RIP filter when the process host starts. For each RIP run, the filter
 * attaches an abort timer to the work item. When the timer fires, the RIP COM host is forced to
 * exit and a ForcedAbortArgs event is fired on the run's context, so other participants can react.
 */
using System;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Interop;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    [Serializable]
    public class PIForcedAbort: IPlugin, IPluginInit
    {
        public void Initiate(IProcessHost host)
        {
            host.Starting += delegate
            {
                FilterChain.Chain(PluginHelper.Filters(host), new Filter());
            };
        }

        public void Shutdown(IProcessHost host)
        {
        }


        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }
        
        class Filter : RipFilter
        {
            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                // The cast throws if the RIP's COM host does not implement IComHostRun.
                var ripHost = (IComHostRun)rip.COMHost;

                WorkItem.ChainAbortTimer(item, delegate
                {
                    // A failure to force the host to exit is swallowed, so the abort event below
                    // is still fired.
                    try
                    {
                        ripHost.ForceExit(2);
                    }
                    catch { }
                    context.Fire(new ForcedAbortArgs ());
                }, 6413);

                return base.Init(rip, item, context);
            }
        }
    } // class PIForcedAbort
} // namespace Beldevo.Brabetra.JTP.Screen.Plugin
