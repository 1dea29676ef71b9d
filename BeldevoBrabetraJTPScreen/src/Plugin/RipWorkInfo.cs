/*
 * RipWorkInfo gives typed access to a work item's operation, document, sheet face and presep
 * colour. PIRipInitial chains a filter with ordinal -128 into the host's RIP filters at start-up.
 * For each run, the filter puts a RipWorkInfo, a new Guid and the RIP parameter dictionary into
 * the context, keyed by type, and adds a participant. That participant completes the work item
 * after the RIP, and reloads the RIP after a failure unless a RipReloadArgs handler marks it
 * handled.
 */
using System;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Resource;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    /// <summary>
    /// 对 IWorkItem 的类型化辅助
    /// </summary>
    public class RipWorkInfo : IRipWorkInfo
    {
        public RipWorkInfo(IWorkItem item)
        {
            Item = item;
            // Oper comes from the origin of the item's ancestor, while DocItem is found by
            // searching the item's origins. The sheet face is the document item's data.
            Oper = (OperItem)(DivideHelper.Ancestor(item).Origin);
            DocItem = DivideHelper.FindOrigin<IDocItem>(item);
            Sheet = (ISheetFace)DocItem.ItemData;
            // Only presep items get Color and Presep; for other items both stay null, so isPresep
            // is false.
            if (item.Origin is PresepOrigin)
            {
                var dividedItem = (IDividedWorkItem)item;
                // For a presep item, the divide index is taken as the colour name.
                Color = (string)dividedItem.DivideIndex;
                Presep = (PresepOrigin)item.Origin;
            }
        }

        public OperItem Oper { get; set; }

        public IWorkItem Item { get; set; }

        public IDocItem DocItem { get; set; }

        public ISheetFace Sheet { get; set; }

        public bool isPresep
        { get { return Color != null; } }

        public string Color { get; set; }

        public PresepOrigin Presep { get; set; }
    } //RipWorkInfo

    #region plugins

    [Serializable]
    public class PIRipInitial : IPlugin, IPluginInit
    {
        #region IPluginInit 成员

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

        #endregion

        #region IPlugin 成员

        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
            ((IProcessHost)site).Install(new PIBrokenWatch());
        }

        public void Uninstall(IPlugSite site)
        {
        }

        #endregion

        public class Participant : RipParticipant
        {
            IWorkItem _work;

            public Participant(IWorkItem work)
            {
                _work = work;
            }

            public override int Ordinal
            {
                get { return -128; }
            }

            public override void PostRip(ContextDict context, int result)
            {
                base.PostRip(context, result);

                // The work item is completed with the RIP result first. A result of 0 ends here;
                // any other value leads to a pause and a reload.
                RipHelper.Complete(_work, result);
                if (result == 0)
                    return;

                System.Threading.Thread.Sleep(5000);// 确保RIP重启完全

                ReloadRip(context, new RipReloadArgs { Result = result });
            }

            /// <summary>
            /// A broken run is completed as result -1. The reload sits in finally, so it still
            /// happens if the base handler or the completion throws.
            /// </summary>
            public override void Broken(ContextDict context, Exception e)
            {
                try
                {
                    base.Broken(context, e);
                    RipHelper.Complete(_work, -1);
                }
                finally
                {
                    ReloadRip(context, new RipReloadArgs { Error = e });
                }
            }

            /// <summary>
            /// Listeners of the fired args can set Handled to take over the reload; otherwise the
            /// RIP held in the context is reloaded here.
            /// </summary>
            static void ReloadRip(ContextDict context, RipReloadArgs e)
            {
                context.Fire(e);
                if (e.Handled)
                    return;

                var rip = context.Find<RipHold>().Rip;
                rip.Reload();
            }
        }

        class Filter : RipFilter
        {
            public override int Ordinal
            {
                get { return -128; }
            }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                var dict = (System.Collections.IDictionary)item.RipParam().RawDict;

                // Context entries are keyed by type, so later participants look up the work info,
                // the per-run Guid and the parameter dictionary by those types.
                context[typeof(IRipWorkInfo)] = new RipWorkInfo(item);
                context[typeof(Guid)] = Guid.NewGuid();
                context[typeof(Beldevo.Workflow.Process.RIP.Ticket.RipDict)] = DictString.CloneDict(dict);

                // The participant is chained after whatever the base filter returns, so both take
                // part in the run.
                return FilterChain.Chain(base.Init(rip, item, context), new Participant(item));
            }
        }

    } // class PIRipInitial

#endregion

} // namespace Beldevo.Brabetra.JTP.Screen.Plugin
