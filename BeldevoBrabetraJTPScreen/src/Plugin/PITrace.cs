/*
 * Traces RIP runs through two plugins that meet in the run's context. PITraceProvider makes one
 * TraceSource when initiated, and its filter stores it under typeof(TraceSource) and connects the
 * context's broken, reload and forced-abort events to it. PITraceDef's filter chains a participant
 * that writes the run's start, its result and any break to that source, or to Trace when the
 * context holds none. Both plugins register themselves with the plug site at Install and chain
 * their filter whenever the host raises Starting.
 */
using System;
using System.Diagnostics;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    /// <summary>
    /// Traces the RIP runs: where each run starts and how it ends, to the context's TraceSource
    /// (PITraceProvider), or to Trace when there is none.
    /// </summary>
    [Serializable]
    public class PITraceDef : IPlugin, IPluginInit
    {
        class Participant : RipParticipant
        {
            public override int Ordinal
            {
                get { return -128; }
            }

            /// <summary>
            /// Looks up the source and the work info on each call, so it still writes when
            /// PITraceProvider is absent. With a work subject "Job 7", "RIP starts" is written as
            /// "Job 7: RIP starts".
            /// </summary>
            static void Write(ContextDict context, TraceEventType type, string message)
            {
                var source = context.Find<TraceSource>();
                var info = context.Find<IRipWorkInfo>();
                if (info != null)
                    message = info.WorkSubject() + ": " + message;
                if (source != null)
                    source.TraceEvent(type, 0, message);
                else
                    Trace.WriteLine(message);
            }

            public override void BuildContext(ContextDict context)
            {
                Write(context, TraceEventType.Start, "RIP starts");
                base.BuildContext(context);
            }

            public override void PostRip(ContextDict context, int result)
            {
                // A result of zero is traced as Stop and any other result as Error, so 3 gives the
                // Error event "RIP ended: 3".
                Write(context, result == 0 ? TraceEventType.Stop : TraceEventType.Error, "RIP ended: " + result);
                base.PostRip(context, result);
            }

            public override void Broken(ContextDict context, Exception e)
            {
                // The concatenation uses the exception's ToString, so its type, message and stack
                // trace are all written.
                Write(context, TraceEventType.Error, "RIP broken: " + e);
                base.Broken(context, e);
            }
        }

        class Filter : RipFilter
        {
            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                // Joins this participant to the one the base Init returns, rather than replacing
                // it.
                return FilterChain.Chain(base.Init(rip, item, context), new Participant());
            }
        }

        public void Initiate(IProcessHost host)
        {
            host.Starting += (o, a) => FilterChain.Chain(host.Filters(), new Filter());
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
    }

    /// <summary>
    /// Gives each RIP run the TraceSource of the name, and traces the breaks, reloads and forced
    /// aborts fired in its context.
    /// </summary>
    [Serializable]
    public class PITraceProvider : IPlugin, IPluginInit
    {
        readonly string name;

        public PITraceProvider(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Not serialized. Initiate makes it again, and Shutdown skips the flush while it is still
        /// null.
        /// </summary>
        [NonSerialized]
        TraceSource source;

        class Filter : RipFilter
        {
            public TraceSource Source { get; set; }

            public override int Ordinal
            {
                get { return -129; }
            }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                // Copied to a local so the handlers below keep the source this filter was built
                // with.
                var source = Source;
                context[typeof(TraceSource)] = source;
                context.Connect<BrokenEventArgs>((o, a) => source.TraceEvent(TraceEventType.Error, 0, a.Prefix + a.Exp));
                context.Connect<RipReloadArgs>((o, a) => source.TraceEvent(TraceEventType.Warning, 0, "RIP reload: " + (a.Error != null ? a.Error.Message : a.Result.ToString())));
                context.Connect<ForcedAbortArgs>((o, a) => source.TraceEvent(TraceEventType.Warning, 0, "RIP forced to abort"));
                return base.Init(rip, item, context);
            }
        }

        public void Initiate(IProcessHost host)
        {
            source = new TraceSource(name);
            host.Starting += (o, a) => FilterChain.Chain(host.Filters(), new Filter { Source = source });
        }

        public void Shutdown(IProcessHost host)
        {
            // Flushes the source's listeners. The field is null when Initiate never ran on this
            // instance.
            if (source != null)
                source.Flush();
        }

        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }
    }
}
