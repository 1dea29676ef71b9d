// Stand-in for the workflow engine's resources (Beldevo.Workflow.Resource): a host runs on a
// cluster of resource instances (the RIPs), with which acquirers register.
using System;
using System.Collections.Generic;
using Beldevo.Workflow.DigiPress.PlatformService;

namespace Beldevo.Workflow.Resource
{
    /// <summary>Hears when a resource is taken for work and given back (no RIP loads here, so none is taken).</summary>
    public interface IAcquire
    {
    }

    public interface IResource
    {
        void Register(IAcquire acquire);
    }

    public interface IResInst
    {
        /// <summary>The machine the instance runs on.</summary>
        string Host { get; }

        IResource Resource { get; }
    }

    public interface IResCluster
    {
        void Add(IResInst inst);

        IList<IResInst> Items { get; }
    }

    [Serializable]
    public class ResCluster : IResCluster, IDisposable
    {
        readonly List<IResInst> items = new List<IResInst>();

        public void Add(IResInst inst)
        {
            lock (items) items.Add(inst);
        }

        public IList<IResInst> Items
        {
            get { lock (items) return items.ToArray(); }
        }

        /// <summary>Unloads the instances.</summary>
        public void Dispose()
        {
            foreach (var inst in Items)
            {
                var unload = inst as IDisposable;
                if (unload != null)
                    unload.Dispose();
            }
            lock (items) items.Clear();
        }
    }

    /// <summary>Tells the platform how busy the JTP's resources are.</summary>
    [Serializable]
    public class IdleMonitor : IAcquire
    {
        public IdleMonitor(PlatformedJTP jtp)
        {
        }
    }
}
