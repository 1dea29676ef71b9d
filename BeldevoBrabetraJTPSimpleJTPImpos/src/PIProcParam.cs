/*
 * Plugin that, when the host starts, chains a ParamFilter onto the host's filters. For each work
 * item, the filter reads the step's OperItem and parses it into an ImpoParam. It takes the page
 * IDs from the step's ResInList and stores the result as the param of the SimpleProcItem. Only
 * then does it pass control to the base filter.
 */
using System;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.DigiPress;
using Beldevo.Brabetra.JTP.SimpleJTP.Impose.JDF;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    [Serializable]
    public class PIProcParam : IPlugin, IPluginInit
    {
        #region IPluginInit 成员

        public void Initiate(IProcessHost host)
        {
            // The filter is created and chained only when the host's Starting event fires.
            host.Starting += (o, a) =>
            {
                IFilter chain = new ParamFilter();
                FilterChain.Chain<IFilter>(PluginHelper.Filters(host), chain);
            };
        }
        #endregion

        #region IPlugin 成员

        public void Shutdown(IProcessHost host)
        {
        }

        #endregion

        #region IPluginAct 成员

        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }
        #endregion

        class ParamFilter : JTP.Filter
        {
            public override int Ordinal
            {
                get
                {
                    // A fixed ordinal for this filter; how it affects ordering is decided by the
                    // filter chain.
                    return -8;
                }
            }
            public override void Param(IWorkItem item, ContextDict ctx, ref SimpleProcItem param)
            {
                // The step dictionary must contain both an OperItem and a ResInList. Their lookups
                // feed the parse and the page list below.
                ContextDict dict = item.StepDict();
                OperItem step = dict.Find<OperItem>();
                ImpoParam pram = ParseParam.Parse(step);
                // PageIDs is set after parsing, so it replaces any value Parse may have stored
                // there.
                pram.PageIDs = dict.Find<ResInList>().ResIn;                
                param.param = pram;
                // The base filter runs only after param.param has been replaced with the new
                // ImpoParam.
                base.Param(item, ctx, ref param);
            }
        }
    }
}
