// Stand-in for the workflow engine's process host (Beldevo.Workflow.Process): plug-ins install
// into a host, the host initiates them and raises Starting, and each start chains the filters
// anew. The engine cannot be had; this runs the JTP's plug-ins in this process, plainly, with the
// members the JTPs call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Beldevo.Workflow.Process
{
    public interface IPlugSite
    {
        /// <summary>Registers a plug-in, so that the host initiates and shuts it down.</summary>
        void RegisterActSink(object sink);
    }

    public interface IPlugin
    {
        void Install(IPlugSite site);
        void Uninstall(IPlugSite site);
    }

    public interface IPluginInit
    {
        void Initiate(IProcessHost host);
        void Shutdown(IProcessHost host);
    }

    public interface IProcessHost : IPlugSite
    {
        void Install(IPlugin plugin);

        /// <summary>Initiates the registered plug-ins, then starts: the filters of the last start are dropped and Starting is raised.</summary>
        void Initiate();

        void Shutdown();

        /// <summary>Unloads the resources (RIPs) the host holds.</summary>
        void UnloadResource();

        event EventHandler Starting;

        /// <summary>Host-wide signals, keyed by the type of their arguments.</summary>
        EventSignal Signal { get; }
    }

    /// <summary>Handlers keyed by the type of the arguments; a fired argument reaches the handlers of its type and of its base types.</summary>
    [Serializable]
    public class EventSignal
    {
        readonly List<KeyValuePair<Type, KeyValuePair<Delegate, Action<object, object>>>> handlers =
            new List<KeyValuePair<Type, KeyValuePair<Delegate, Action<object, object>>>>();

        public void Connect<T>(Action<object, T> handler)
        {
            Action<object, object> call = (o, a) => handler(o, (T)a);
            lock (handlers)
                handlers.Add(new KeyValuePair<Type, KeyValuePair<Delegate, Action<object, object>>>(typeof(T),
                    new KeyValuePair<Delegate, Action<object, object>>(handler, call)));
        }

        public void Disconnect<T>(Action<object, T> handler)
        {
            lock (handlers)
                handlers.RemoveAll(o => o.Key == typeof(T) && Equals(o.Value.Key, handler));
        }

        public void Fire(object sender, object args)
        {
            var calls = new List<Action<object, object>>();
            lock (handlers)
                foreach (var h in handlers)
                    if (h.Key.IsInstanceOfType(args))
                        calls.Add(h.Value.Value);
            foreach (var call in calls)
                call(sender, args);
        }
    }

    /// <summary>The host of a JTP's plug-ins.</summary>
    public class ProcessHost : IProcessHost
    {
        readonly List<object> sinks = new List<object>();
        readonly List<Func<object>> installedFilters = new List<Func<object>>();
        readonly Dictionary<Type, object> resources = new Dictionary<Type, object>();
        readonly EventSignal signal = new EventSignal();

        public event EventHandler Starting;

        public EventSignal Signal { get { return signal; } }

        /// <summary>The filters of the current start.</summary>
        public FilterSet CurrentFilters { get; private set; }

        /// <summary>Runs a submitted item that no filter divides; ProcessingEntry sets it. Without it the item just succeeds.</summary>
        public Func<ProcessHost, IWorkItem, ItemStatus> LeafRunner { get; set; }

        public ProcessHost()
        {
            CurrentFilters = new FilterSet();
        }

        public void RegisterActSink(object sink)
        {
            lock (sinks) sinks.Add(sink);
        }

        public void Install(IPlugin plugin)
        {
            plugin.Install(this);
        }

        internal void InstallFilter(Func<object> make)
        {
            installedFilters.Add(make);
        }

        public void Initiate()
        {
            foreach (var sink in Sinks())
            {
                var init = sink as IPluginInit;
                if (init != null)
                    init.Initiate(this);
            }
            CurrentFilters = new FilterSet();
            foreach (var make in installedFilters)
                CurrentFilters.Add(make());
            var starting = Starting;
            if (starting != null)
                starting(this, EventArgs.Empty);
        }

        public void Shutdown()
        {
            foreach (var sink in Sinks())
            {
                var init = sink as IPluginInit;
                if (init != null)
                    init.Shutdown(this);
            }
        }

        public void UnloadResource()
        {
            lock (resources)
                foreach (var res in resources.Values)
                {
                    var unload = res as IDisposable;
                    if (unload != null)
                        unload.Dispose();
                }
        }

        object[] Sinks()
        {
            lock (sinks) return sinks.ToArray();
        }

        public void AddResource(Type type, object res)
        {
            lock (resources) resources[type] = res;
        }

        public object Request(Type type)
        {
            object res;
            lock (resources) return resources.TryGetValue(type, out res) ? res : null;
        }

        /// <summary>
        /// Runs a submitted item: it goes through the IWrapInputV chain, then runs. Dividing it
        /// into parts is not rebuilt (WrapDivideV): an item that a filter divides fails.
        /// </summary>
        public void Run(IWorkItem root)
        {
            var status = ItemStatus.StatusFailed;
            try
            {
                var head = CurrentFilters.Head<IWrapInputV>();
                if ((head == null || !head.Wrap(root, null)) && !WorkItem.IsAbort(root.Status))
                    status = LeafRunner == null ? ItemStatus.StatusSucceed : LeafRunner(this, root);
            }
            catch
            {
                status = ItemStatus.StatusFailed;
            }
            root.Complete(status);
        }
    }

    public static class ProcessingExAct
    {
        public static IProcessHost Activate()
        {
            return new ProcessHost();
        }
    }

    public static class Processing
    {
        /// <summary>Makes the host run on a cluster of resources (the RIPs that AddSlave adds).</summary>
        public static void ResourceBasedV(IProcessHost host)
        {
            ((ProcessHost)host).AddResource(typeof(Beldevo.Workflow.Resource.IResCluster), new Beldevo.Workflow.Resource.ResCluster());
        }
    }

    /// <summary>Keeps a failing item from stopping the host: a run that throws completes its item as failed (ProcessHost.Run does so).</summary>
    [Serializable]
    public class FailSafe : IPlugin
    {
        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }
    }

    public static class PluginHelper
    {
        /// <summary>The filters of the host's current start.</summary>
        public static FilterSet Filters(this IProcessHost host)
        {
            return ((ProcessHost)host).CurrentFilters;
        }

        /// <summary>A resource of the host (ResourceBasedV gives an IResCluster).</summary>
        public static T Request<T>(IProcessHost host)
        {
            return (T)((ProcessHost)host).Request(typeof(T));
        }

        /// <summary>Sets the one implementation of the feature T.</summary>
        public static void Feature<T>(FilterSet filters, T feature)
        {
            filters.SetFeature(typeof(T), feature);
        }

        public static T Feature<T>(FilterSet filters)
        {
            return (T)filters.GetFeature(typeof(T));
        }
    }
}
