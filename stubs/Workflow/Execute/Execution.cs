// Stand-in for the workflow engine's execution (Beldevo.Workflow.Execute): a workflow is a list
// of steps, each run by a process host; an execution submits inputs to its first step, which runs
// them on a thread of its own, and tells when they have completed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Beldevo.Workflow.Process;

namespace Beldevo.Workflow.Execute
{
    public interface IWorkflow
    {
        /// <summary>Adds a step run by the host.</summary>
        void Add(IProcessHost host, object param);
    }

    public interface IExecStep
    {
        /// <summary>The step parameters of the items submitted next.</summary>
        IDictionary Parameter { get; set; }

        void Submit(object input);
    }

    public interface IExecution
    {
        IExecStep this[int step] { get; }
    }

    public static class FlowTreeAct
    {
        public static IWorkflow Activate()
        {
            return new Workflow();
        }
    }

    public static class ExecutionAct
    {
        public static IExecution Activate(IWorkflow workflow)
        {
            return new Execution((Workflow)workflow);
        }
    }

    public static class ExecutionHelper
    {
        /// <summary>Calls onComplete once all that was submitted has completed (at once when it has already).</summary>
        public static void OnComplete(IExecution exec, Action<object> onComplete)
        {
            ((Execution)exec).OnComplete(onComplete);
        }
    }

    class Workflow : IWorkflow
    {
        public readonly List<IProcessHost> Hosts = new List<IProcessHost>();

        public void Add(IProcessHost host, object param)
        {
            Hosts.Add(host);
        }
    }

    class Execution : IExecution
    {
        readonly Workflow workflow;
        readonly List<Step> steps = new List<Step>();
        readonly List<Action<object>> completed = new List<Action<object>>();
        int running;

        public Execution(Workflow workflow)
        {
            this.workflow = workflow;
        }

        /// <summary>The step of the workflow's host of that index (steps added after the execution was made count too).</summary>
        public IExecStep this[int step]
        {
            get
            {
                lock (steps)
                {
                    while (steps.Count < workflow.Hosts.Count)
                        steps.Add(new Step(this, (ProcessHost)workflow.Hosts[steps.Count]));
                    return steps[step];
                }
            }
        }

        internal void Started()
        {
            Interlocked.Increment(ref running);
        }

        internal void Ended()
        {
            if (Interlocked.Decrement(ref running) > 0)
                return;
            Action<object>[] calls;
            lock (completed)
            {
                calls = completed.ToArray();
                completed.Clear();
            }
            foreach (var call in calls)
                call(this);
        }

        public void OnComplete(Action<object> onComplete)
        {
            lock (completed)
            {
                if (running > 0)
                {
                    completed.Add(onComplete);
                    return;
                }
            }
            onComplete(this);
        }

        class Step : IExecStep
        {
            readonly Execution exec;
            readonly ProcessHost host;

            public Step(Execution exec, ProcessHost host)
            {
                this.exec = exec;
                this.host = host;
            }

            public IDictionary Parameter { get; set; }

            /// <summary>Runs the input as an item of the step; an operation item is completed with the item's status.</summary>
            public void Submit(object input)
            {
                var item = new ExecItem(input, Parameter);
                var oper = input as OperItem;
                if (oper != null)
                    item.StatusChanged += (o, a) =>
                    {
                        if (WorkItem.IsCompleted(a.Changed))
                            oper.Oper.Complete(a.Changed);
                    };
                exec.Started();
                ThreadPool.QueueUserWorkItem(s =>
                {
                    try
                    {
                        host.Run(item);
                    }
                    finally
                    {
                        exec.Ended();
                    }
                });
            }
        }
    }
}
