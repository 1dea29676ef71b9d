// Stand-in for the workflow engine's RIP processing (Beldevo.Workflow.Process.RIP): for each
// part to be rasterised the RIP filters build a chain of participants, which set up the context,
// the RIP parameters and the page events, and hear how the RIP ended. The RIP itself (PDFRIP) and
// the engine cannot be had: the engine's RIP plug-ins only register (no RIP loads here).
using System;
using Beldevo.Interop;
using Beldevo.RIP;
using Beldevo.Workflow.Process.ProcessSkeleton;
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
    /// The engine's RIP plug-ins: Ripping runs the parts on the RIPs of the host's cluster through
    /// the participants of the RIP filters; the others put the first sink of the page events into
    /// each run, fire PaneReadyArgs, write the finished TIFF pages, and write the RIP parameters
    /// out as the ticket. No RIP loads here (the licence refuses, and ScreenJTP.AddSlave throws),
    /// so no part is ever run: each registers with the host, and that is all.
    /// </summary>
    [Serializable]
    public class Ripping : PlainPlugin
    {
    }

    [Serializable]
    public class DefaultPageDotPlugin : PlainPlugin
    {
    }

    [Serializable]
    public class PaneReadyEventPlugin : PlainPlugin
    {
    }

    [Serializable]
    public class SaveTIFPlugin : PlainPlugin
    {
    }

    [Serializable]
    public class Dict2TicketPlugin : PlainPlugin
    {
    }
}
