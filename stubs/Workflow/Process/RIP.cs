// Stand-in for the workflow engine's RIP processing (Beldevo.Workflow.Process.RIP): for each
// part to be rasterised the RIP filters build a chain of participants, which set up the context,
// the RIP parameters and the page events, and hear how the RIP ended. The RIP itself (PDFRIP) and
// the engine cannot be had: Ripping runs the chain around the RIP instance of the host's cluster.
using System;
using System.Collections;
using System.Linq;
using Beldevo.Interop;
using Beldevo.RIP;
using Beldevo.RIP.Local;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Process.RIP.Ticket;
using Beldevo.Workflow.Resource;
using Beldevo.Workflow.Resource.RIP;

namespace Beldevo.Workflow.Process.RIP
{
    public enum RipLogType
    {
        Message = 0,
        Warning = 1,
        Error = 2,
    }

    /// <summary>The RIP instance that runs a part, and the COM host it lives in.</summary>
    [Serializable]
    public class RipHold
    {
        public RipInstIA Rip { get; set; }

        public IComHost COMHost { get; set; }
    }

    /// <summary>What is handed to the RIP: the ticket text and the callback of its messages.</summary>
    [Serializable]
    public struct RipItem
    {
        public IRipCallback callBack;
        public string ticket;
    }

    public interface IRipCallback
    {
        void ReportMsg(uint code, string param);
    }

    public class RipCallbackWrap : IRipCallback
    {
        readonly IRipCallback next;

        public RipCallbackWrap(IRipCallback next)
        {
            this.next = next;
        }

        public virtual void ReportMsg(uint code, string param)
        {
            if (next != null)
                next.ReportMsg(code, param);
        }
    }

    /// <summary>What the RIP tells while it writes the dots of a page.</summary>
    public interface IPageDotEvents
    {
        int InitPage(ref PageBmpInfo2 info, string[] colors, object data);

        int PaneStart(string name, object data);

        int PaneReady(string name, object data);

        int UninitPage(int pageNo, object data);

        void DotCompleted(object data);
    }

    /// <summary>Hands each page event on to the next sink (none at the end of the chain).</summary>
    public class PageDotEventsWrap : IPageDotEvents
    {
        readonly IPageDotEvents next;

        public PageDotEventsWrap(IPageDotEvents next)
        {
            this.next = next;
        }

        public virtual int InitPage(ref PageBmpInfo2 info, string[] colors, object data)
        {
            return next == null ? 0 : next.InitPage(ref info, colors, data);
        }

        public virtual int PaneStart(string name, object data)
        {
            return next == null ? 0 : next.PaneStart(name, data);
        }

        public virtual int PaneReady(string name, object data)
        {
            return next == null ? 0 : next.PaneReady(name, data);
        }

        public virtual int UninitPage(int pageNo, object data)
        {
            return next == null ? 0 : next.UninitPage(pageNo, data);
        }

        public virtual void DotCompleted(object data)
        {
            if (next != null)
                next.DotCompleted(data);
        }
    }

    public interface IRipParticipant : IFilter
    {
        void BuildContext(ContextDict context);

        void RipParam(ContextDict context, ref RipItem item);

        void PostRip(ContextDict context, int result);

        void Broken(ContextDict context, Exception e);
    }

    /// <summary>A participant of a RIP run; each step is handed on to the next participant.</summary>
    [Serializable]
    public class RipParticipant : ChainedFilter<IRipParticipant>, IRipParticipant
    {
        public virtual void BuildContext(ContextDict context)
        {
            if (Next != null)
                Next.BuildContext(context);
        }

        public virtual void RipParam(ContextDict context, ref RipItem item)
        {
            if (Next != null)
                Next.RipParam(context, ref item);
        }

        public virtual void PostRip(ContextDict context, int result)
        {
            if (Next != null)
                Next.PostRip(context, result);
        }

        public virtual void Broken(ContextDict context, Exception e)
        {
            if (Next != null)
                Next.Broken(context, e);
        }
    }

    public interface IRipFilter : IFilter
    {
        /// <summary>Gives the participants of the run of item (null when there are none).</summary>
        IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context);
    }

    [Serializable]
    public class RipFilter : ChainedFilter<IRipFilter>, IRipFilter
    {
        public virtual IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
        {
            return Next == null ? null : Next.Init(rip, item, context);
        }
    }

    public static class RipHelper
    {
        /// <summary>Completes the item by the RIP's result: 0 succeeded, any other failed.</summary>
        public static void Complete(IWorkItem item, int result)
        {
            item.Complete(result == 0 ? ItemStatus.StatusSucceed : ItemStatus.StatusFailed);
        }
    }

    [Serializable]
    public class PaneReadyArgs : EventArgs
    {
        public int PageNo { get; set; }

        /// <summary>The index of the colour in the page's colours.</summary>
        public int ColorNo { get; set; }

        public string Color { get; set; }
    }

    /// <summary>A page whose colour names repeat when case is ignored.</summary>
    [Serializable]
    public class DupColorNameArgs : EventArgs
    {
        public string[] Colors { get; set; }

        public string[] Unique { get; set; }
    }

    /// <summary>Asks for the RIP to be reloaded; a handler that does it sets Handled.</summary>
    [Serializable]
    public class RipReloadArgs : EventArgs
    {
        public int Result { get; set; }

        public Exception Error { get; set; }

        public bool Handled { get; set; }
    }

    [Serializable]
    public class BrokenEventArgs : EventArgs
    {
        public BrokenEventArgs(Exception e)
        {
            Exp = e;
        }

        public string Prefix { get; set; }

        public Exception Exp { get; private set; }
    }

    [Serializable]
    public class ForcedAbortArgs : EventArgs
    {
    }

    /// <summary>A signal about the work item of a sheet face.</summary>
    [Serializable]
    public class FaceEventArgs : EventArgs
    {
        public IWorkItem WorkItem { get; set; }
    }

    /// <summary>The RIP gave no separation for the face.</summary>
    [Serializable]
    public class NoOutputArgs : FaceEventArgs
    {
    }

    /// <summary>The face is not in CMYK while the device wants it.</summary>
    [Serializable]
    public class ModeNotCMYKArgs : FaceEventArgs
    {
    }

    /// <summary>
    /// Runs the parts on the RIPs of the host's cluster: the chain of RIP filters gives the
    /// participants, which build the context and the RIP parameters; the RIP runs; the
    /// participants hear its result, or the exception that broke the run.
    /// </summary>
    [Serializable]
    public class Ripping : IPlugin, IPluginInit
    {
        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }

        public void Initiate(IProcessHost host)
        {
            ((ProcessHost)host).LeafRunner = Run;
        }

        public void Shutdown(IProcessHost host)
        {
        }

        static ItemStatus Run(ProcessHost host, IWorkItem item)
        {
            var cluster = PluginHelper.Request<IResCluster>(host);
            var rip = cluster == null ? null : cluster.Items.OfType<RipInstIA>().FirstOrDefault();
            if (rip == null)
                return ItemStatus.StatusFailed;
            var hold = new RipHold { Rip = rip, COMHost = rip.Inner.COMHost };
            var context = new ContextDict();
            context[typeof(RipHold)] = hold;
            IRipParticipant chain = null;
            int result = -1;
            try
            {
                var head = host.CurrentFilters.Head<IRipFilter>();
                chain = head == null ? null : head.Init(hold, item, context);
                if (chain != null)
                    chain.BuildContext(context);
                var ripItem = new RipItem();
                if (chain != null)
                    chain.RipParam(context, ref ripItem);
                if (!WorkItem.IsAbort(item.Status) && !WorkItem.IsCompleted(item.Status))
                    result = rip.Rip(ripItem.ticket, ripItem.callBack, context.Find<IPageDotEvents>(), context.Find<IPageDotPolicy>());
                if (chain != null)
                    chain.PostRip(context, result);
            }
            catch (Exception e)
            {
                if (chain != null)
                    chain.Broken(context, e);
                return ItemStatus.StatusFailed;
            }
            return result == 0 ? ItemStatus.StatusSucceed : ItemStatus.StatusFailed;
        }
    }

    /// <summary>Puts the first sink of the page events into each run's context.</summary>
    [Serializable]
    public class DefaultPageDotPlugin : IPlugin, IPluginInit
    {
        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }

        public void Initiate(IProcessHost host)
        {
            host.Starting += (o, a) => host.Filters().Chain(new Filter());
        }

        public void Shutdown(IProcessHost host)
        {
        }

        class Filter : RipFilter
        {
            public override int Ordinal
            {
                get { return -256; }
            }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                context[typeof(IPageDotEvents)] = new PageDotEventsWrap(null);
                return base.Init(rip, item, context);
            }
        }
    }

    /// <summary>Fires PaneReadyArgs in the run's context when the RIP has written the dots of a colour.</summary>
    [Serializable]
    public class PaneReadyEventPlugin : IPlugin, IPluginInit
    {
        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }

        public void Initiate(IProcessHost host)
        {
            host.Starting += (o, a) => host.Filters().Chain(new Filter());
        }

        public void Shutdown(IProcessHost host)
        {
        }

        class Events : PageDotEventsWrap
        {
            readonly ContextDict context;
            int page;
            string[] colors = new string[0];

            public Events(IPageDotEvents next, ContextDict context)
                : base(next)
            {
                this.context = context;
            }

            public override int InitPage(ref PageBmpInfo2 info, string[] colors, object data)
            {
                page = (int)info.LogicPage;
                this.colors = colors;
                return base.InitPage(ref info, colors, data);
            }

            public override int PaneReady(string name, object data)
            {
                context.Fire(new PaneReadyArgs { PageNo = page, ColorNo = Array.IndexOf(colors, name), Color = name });
                return base.PaneReady(name, data);
            }
        }

        class Participant : RipParticipant
        {
            public override int Ordinal
            {
                get { return -256; }
            }

            public override void BuildContext(ContextDict context)
            {
                context[typeof(IPageDotEvents)] = new Events(context.Find<IPageDotEvents>(), context);
                base.BuildContext(context);
            }
        }

        class Filter : RipFilter
        {
            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                return base.Init(rip, item, context).Chain<IRipParticipant>(new Participant());
            }
        }
    }

    /// <summary>The engine's writer of finished TIFF pages; the RIP of this stand-in writes no dots, so there is nothing to write.</summary>
    [Serializable]
    public class SaveTIFPlugin : IPlugin
    {
        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }
    }

    /// <summary>
    /// Turns the RIP parameters of a run into the ticket: the page overrides of the face go to
    /// the prepress section, the final scale is the prepress page scale, and the ticket is the
    /// text of the whole dictionary (DictString.Format).
    /// </summary>
    [Serializable]
    public class Dict2TicketPlugin : IPlugin, IPluginInit
    {
        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }

        public void Initiate(IProcessHost host)
        {
            host.Starting += (o, a) => host.Filters().Chain(new Filter());
        }

        public void Shutdown(IProcessHost host)
        {
        }

        class Participant : RipParticipant
        {
            public override int Ordinal
            {
                get { return 127; }
            }

            public override void RipParam(ContextDict context, ref RipItem item)
            {
                var dict = context.RipDict();
                var prepress = (IDictionary)dict[RipDictKey.PrePress];
                var design = (IDictionary)dict[RipDictKey.Design];
                var scales = prepress[RipDictKey.PageScales] as float[];
                if (scales != null)
                    design[RipDictKey.FinalScale] = scales;
                item.ticket = DictString.Format(dict.RawDict);
                base.RipParam(context, ref item);
            }
        }

        class Filter : RipFilter
        {
            public override int Ordinal
            {
                get { return -31; }
            }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                var dict = context.RipDict();
                var overrides = dict[RipDictKey.OverrideParameters] as IDictionary;
                var prepress = (IDictionary)dict[RipDictKey.PrePress];
                if (overrides != null)
                    foreach (DictionaryEntry e in overrides)
                        prepress[e.Key] = e.Value;
                return base.Init(rip, item, context).Chain<IRipParticipant>(new Participant());
            }
        }
    }
}
