using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Beldevo.Brabetra.Jdf;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.ProcessSkeleton;

namespace Beldevo.Brabetra.JTP
{
    /// <summary>The kind of a message to the operator; the values are those IOper.ReportOpInfo takes.</summary>
    public enum MessageType
    {
        Info = 0,
        Warning = 1,
        Error = 2,
    }

    /// <summary>The severity of an operation's report (IOper.ReportOpInfo).</summary>
    public enum OperException : byte
    {
        ERROR = 2,
    }

    /// <summary>
    /// The input resources of the operation: the ResID of each LayoutElement of the ticket's
    /// in_Page run list, in their order. A step parameter.
    /// </summary>
    [Serializable]
    public class ResInList : IReadResInList
    {
        public IList<int> ResIn;

        public IList<int> Parse(XmlElement jdf)
        {
            var list = new List<int>();
            foreach (XmlElement e in jdf.SelectNodes(".//RunList[@ID='in_Page']//LayoutElement"))
                list.Add(e.JDFInt("ResID"));
            return list;
        }
    }

    /// <summary>Reports the messages of a simple process to the operator, titled with the process's name.</summary>
    [Serializable]
    public class SimpleCallback
    {
        public SimpleCallback(OperItem oper, string title)
        {
            Oper = oper;
            Title = title;
        }

        public OperItem Oper { get; private set; }

        public string Title { get; private set; }

        public void ReportMsg(string message, MessageType type)
        {
            Oper.Oper.ReportOpInfo(Title, message, (byte)type);
        }
    }

    /// <summary>What a simple process works with: the item of work, its parameters, the reporter.</summary>
    public struct SimpleProcItem
    {
        public IWorkItem item;
        public object param;
        public SimpleCallback cb;
    }

    /// <summary>A simple process: runs an item in one go; 0 is success.</summary>
    public interface ISimpleProc
    {
        int Process(SimpleHost hold, ref SimpleProcItem param);
    }

    public interface IInitFilter : IFilter
    {
        /// <summary>Puts into the context what the run of the item needs (the ISimpleProc among it).</summary>
        void Init(IWorkItem item, ContextDict ctx);
    }

    /// <summary>An initialiser of a run; each hands on to the next.</summary>
    [Serializable]
    public class InitFilter : ChainedFilter<IInitFilter>, IInitFilter
    {
        public virtual void Init(IWorkItem item, ContextDict ctx)
        {
            if (Next != null)
                Next.Init(item, ctx);
        }
    }

    public interface IParamFilter : IFilter
    {
        /// <summary>Fills the parameters of the simple process.</summary>
        void Param(IWorkItem item, ContextDict ctx, ref SimpleProcItem param);
    }

    /// <summary>A filter of the parameters of a run; each hands on to the next.</summary>
    [Serializable]
    public class Filter : ChainedFilter<IParamFilter>, IParamFilter
    {
        public virtual void Param(IWorkItem item, ContextDict ctx, ref SimpleProcItem param)
        {
            if (Next != null)
                Next.Param(item, ctx, ref param);
        }
    }

    /// <summary>
    /// Runs an item as a simple process: the initialisers fill a new context, the parameter filters
    /// fill the process's item, the context's ISimpleProc runs it; 0 succeeds.
    /// </summary>
    [Serializable]
    public class SimpleHost : ChainedFilter<IProcessing>, IProcessing
    {
        public ItemStatus Process(IProcessHost host, IWorkItem item)
        {
            var filters = host.Filters();
            var ctx = new ContextDict();
            var init = filters.Head<IInitFilter>();
            if (init != null)
                init.Init(item, ctx);
            var proc = ctx.Find<ISimpleProc>();
            if (proc == null)
                return Next == null ? ItemStatus.StatusFailed : Next.Process(host, item);
            var param = new SimpleProcItem { item = item, cb = item.StepDict().Find<SimpleCallback>() };
            var filter = filters.Head<IParamFilter>();
            if (filter != null)
                filter.Param(item, ctx, ref param);
            return proc.Process(this, ref param) == 0 ? ItemStatus.StatusSucceed : ItemStatus.StatusFailed;
        }
    }
}
