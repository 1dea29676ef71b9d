// Stand-in for the workflow engine's processing skeleton (Beldevo.Workflow.Process.ProcessSkeleton):
// the plug-ins a JTP installs to have its host run an operation as one piece of work. The host
// runs each item that no filter divides (the submitted operation itself when nothing divides it)
// through the chain of IProcessing filters. The engine's own reporting and bookkeeping plug-ins
// are not rebuilt: they register and do nothing more.
using System;

namespace Beldevo.Workflow.Process.ProcessSkeleton
{
    /// <summary>Processes an item of work; the first filter of the chain runs it.</summary>
    public interface IProcessing : IFilter
    {
        ItemStatus Process(IProcessHost host, IWorkItem item);
    }

    /// <summary>Makes the host run its items through the IProcessing chain; an item that no filter processes fails.</summary>
    [Serializable]
    public class ProcessingEntry : IPlugin, IPluginInit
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
            ((ProcessHost)host).LeafRunner = (h, item) =>
            {
                var head = h.CurrentFilters.Head<IProcessing>();
                return head == null ? ItemStatus.StatusFailed : head.Process(h, item);
            };
        }

        public void Shutdown(IProcessHost host)
        {
        }
    }

    /// <summary>Puts the operation of a submitted item among the step parameters (keyed by OperItem); it ends the wrapper chain.</summary>
    [Serializable]
    public class WrapOperItem : WrapInputV
    {
        public override int Ordinal
        {
            get { return int.MaxValue; }
        }

        public override bool Wrap(object input, IEnqueue call)
        {
            var item = input as IWorkItem;
            if (item != null && item.Origin is OperItem)
                item.Step[typeof(OperItem)] = item.Origin;
            return false;
        }
    }

    /// <summary>A plug-in of the engine that is not rebuilt: it registers with the host, and that is all.</summary>
    [Serializable]
    public abstract class PlainPlugin : IPlugin
    {
        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }
    }

    /// <summary>The engine's reporter of the host's messages.</summary>
    [Serializable]
    public class PIMsgReporter : PlainPlugin
    {
    }

    /// <summary>The engine's messages of simple processes.</summary>
    [Serializable]
    public class PISimpleprocMsg : PlainPlugin
    {
    }

    /// <summary>The engine's bookkeeping of work items.</summary>
    [Serializable]
    public class PIWorkItem : PlainPlugin
    {
    }
}
