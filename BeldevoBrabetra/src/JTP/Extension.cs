using System;
using System.Collections;
using System.Linq;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;

namespace Beldevo.Brabetra.JTP
{
    /// <summary>
    /// What the JTPs call on the work items and operations of the workflow engine: the step
    /// parameters, the RIP parameters, messages to the operator, and the spots of the job.
    /// </summary>
    public static class Extension
    {
        /// <summary>The parameters of the item's step, keyed by their type.</summary>
        public static IDictionary StepParam(this IWorkItem item)
        {
            return item.Step;
        }

        /// <summary>The parameters of the item's step, looked up by type.</summary>
        public static ContextDict StepDict(this IWorkItem item)
        {
            return new ContextDict(item.Step);
        }

        /// <summary>The RIP parameters of the item's step (made with their empty sections on first use).</summary>
        public static RipDict RipParam(this IWorkItem item)
        {
            var step = item.Step;
            lock (step.SyncRoot)
            {
                var raw = step[typeof(RipDict)] as IDictionary;
                if (raw == null)
                    step[typeof(RipDict)] = raw = RipDict.NewRaw();
                return new RipDict(raw);
            }
        }

        /// <summary>Shows a message of the operation to the operator; an empty message shows nothing.</summary>
        public static void Report(this OperItem oper, string message)
        {
            Report(oper, message, RipLogType.Message);
        }

        public static void Report(this OperItem oper, string message, RipLogType type)
        {
            Report(oper, message, (int)type);
        }

        /// <summary>type: 0 a message, 1 a warning, 2 an error.</summary>
        public static void Report(this OperItem oper, string message, int type)
        {
            Report(oper, string.Empty, message, type);
        }

        public static void Report(this OperItem oper, string title, string message, RipLogType type)
        {
            Report(oper, title, message, (int)type);
        }

        static void Report(OperItem oper, string title, string message, int type)
        {
            if (string.IsNullOrEmpty(message))
                return;
            oper.Oper.ReportOpInfo(title, message, (byte)type);
        }

        /// <summary>Shows an exception as an error, after the prefix.</summary>
        public static void ReportExp(this OperItem oper, string prefix, Exception e)
        {
            Report(oper, prefix + e.Message, RipLogType.Error);
        }

        /// <summary>The spot colours of an answer of IJobRes.get_spotList (none for null).</summary>
        public static SpotItem[] GetSpots(this object comps)
        {
            var list = comps as IEnumerable;
            return list == null ? new SpotItem[0] : list.Cast<SpotItem>().ToArray();
        }

        /// <summary>A document item that holds the data.</summary>
        public static IDocItem Activate(this IDocData data)
        {
            return ProductItemAct.Activate(data);
        }
    }
}
