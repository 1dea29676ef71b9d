/*
 * Plugin that registers itself with the plug site. On initiation it subscribes to the host's
 * Starting event. When the host starts, it chains an InitialFilter onto the host's filters. That
 * filter puts a new ImposeProc into the work item's context under the ISimpleProc type key, then
 * runs the inherited initialisation.
 */
using System;
using Beldevo.Workflow.Process;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    /// <summary>
    /// 设置ProcItem的初始值，提供Proc实现 ISimpleProc
    /// </summary>
    [Serializable]
    public class PIProcInitial : IPlugin, IPluginInit
    {

        #region IPluginInit 成员

        public void Initiate(IProcessHost host)
        {
            // The filter is added only when Starting fires, not during Initiate itself.
            host.Starting += (o, a) =>
            {
                IFilter chain = new InitialFilter();
                FilterChain.Chain<IFilter>(PluginHelper.Filters(host), chain);
            };
        }

        class InitialFilter : JTP.InitFilter
        {
            public override void Init(IWorkItem item, ContextDict ctx)
            {
                // A fresh ImposeProc is created for each Init call. It is stored before base.Init
                // runs, so it is already present during the base initialisation.
                ctx[typeof(ISimpleProc)] = new ImposeProc();
                 base.Init(item, ctx);
            }
        }
        #endregion

        #region IPlugin 成员

        public void Shutdown(IProcessHost host)
        {
        }

        #endregion

        #region IPluginAct 成员

        /// <summary>
        /// Registers this plugin as an act sink. Uninstall and Shutdown do nothing.
        /// </summary>
        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }

        #endregion
    }
}
