// Stand-in for the workflow engine's work items (Beldevo.Workflow.Process): an item of work with
// its origin (what it works on), its parent (the item it was divided from), its status and the
// step parameters it shares with its ancestry; and the context dictionary of a run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Workflow.Document;

namespace Beldevo.Workflow.Process
{
    /// <summary>The status of an item; a new item has none of these (0).</summary>
    public enum ItemStatus
    {
        /// <summary>Abort was asked for; the item completes later.</summary>
        StatusAborted = 2,
        /// <summary>Raised just before the item completes.</summary>
        StatusCompleting = 3,
        StatusSucceed = 4,
        StatusFailed = 5,
        /// <summary>Completed without result because its data did not suit.</summary>
        DataInappropriate = 6,
    }

    public delegate void ItemStatusChanged(IWorkItem item, ItemStatusChangedArgs args);

    [Serializable]
    public class ItemStatusChangedArgs : EventArgs
    {
        public ItemStatus Changed { get; set; }
    }

    public interface IWorkItem
    {
        /// <summary>What the item works on: the operation, a document item, a separation.</summary>
        object Origin { get; }

        /// <summary>The item this one was divided from; null for the submitted item.</summary>
        IWorkItem Parent { get; }

        /// <summary>The parameters of the step, shared by the submitted item and all its parts.</summary>
        IDictionary Step { get; }

        ItemStatus Status { get; }

        event ItemStatusChanged StatusChanged;

        void Abort();

        /// <summary>Completes the item; an item completes once, later calls do nothing.</summary>
        void Complete(ItemStatus status);
    }

    public interface IExecItem : IWorkItem
    {
        void SetProduct(IDocAdapter2 product);

        IDocAdapter2 Product();
    }

    [Serializable]
    public class WorkItem : IWorkItem
    {
        readonly IDictionary step;

        public WorkItem(IWorkItem parent, object origin)
        {
            Parent = parent;
            Origin = origin;
            step = parent == null ? new Hashtable() : null;
        }

        protected WorkItem(IDictionary step, object origin)
        {
            Origin = origin;
            this.step = step;
        }

        public object Origin { get; private set; }

        public IWorkItem Parent { get; private set; }

        public IDictionary Step
        {
            get { return Parent == null ? step : Parent.Step; }
        }

        public ItemStatus Status { get; private set; }

        public event ItemStatusChanged StatusChanged;

        void Change(ItemStatus status)
        {
            Status = status;
            var changed = StatusChanged;
            if (changed != null)
                changed(this, new ItemStatusChangedArgs { Changed = status });
        }

        public void Abort()
        {
            if (!IsCompleted(Status) && Status != ItemStatus.StatusCompleting)
                Change(ItemStatus.StatusAborted);
        }

        public void Complete(ItemStatus status)
        {
            if (IsCompleted(Status) || Status == ItemStatus.StatusCompleting)
                return;
            if (Status == ItemStatus.StatusAborted && status == ItemStatus.StatusSucceed)
                status = ItemStatus.StatusFailed;
            Change(ItemStatus.StatusCompleting);
            Change(status);
        }

        public static bool IsCompleted(ItemStatus status)
        {
            return status >= ItemStatus.StatusSucceed;
        }

        public static bool IsCompleting(ItemStatus status)
        {
            return status == ItemStatus.StatusCompleting;
        }

        public static bool IsAbort(ItemStatus status)
        {
            return status == ItemStatus.StatusAborted;
        }

        /// <summary>
        /// When the item is aborted and has not completed within the time (milliseconds), calls
        /// onTimeout, which forces the work to end.
        /// </summary>
        public static void ChainAbortTimer(IWorkItem item, Action onTimeout, int milliseconds)
        {
            item.StatusChanged += (o, a) =>
            {
                if (!IsAbort(a.Changed))
                    return;
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer(s =>
                {
                    timer.Dispose();
                    if (!IsCompleted(item.Status))
                        onTimeout();
                }, null, milliseconds, System.Threading.Timeout.Infinite);
            };
        }
    }

    /// <summary>A submitted item: its origin is what was submitted, its step parameters those of the execution step.</summary>
    [Serializable]
    public class ExecItem : WorkItem, IExecItem
    {
        IDocAdapter2 product;

        public ExecItem(object origin, IDictionary step)
            : base(step ?? new Hashtable(), origin)
        {
        }

        public void SetProduct(IDocAdapter2 product)
        {
            this.product = product;
        }

        public IDocAdapter2 Product()
        {
            return product;
        }
    }

    /// <summary>
    /// The context of one run: values keyed by their type, and events keyed by the type of their
    /// arguments. Views made over the same dictionary share values and events.
    /// </summary>
    [Serializable]
    public class ContextDict
    {
        readonly IDictionary dict;

        public ContextDict()
            : this(new Hashtable())
        {
        }

        public ContextDict(IDictionary dict)
        {
            this.dict = dict;
        }

        public object this[object key]
        {
            get { return dict[key]; }
            set { dict[key] = value; }
        }

        /// <summary>The value kept under typeof(T), default(T) when there is none.</summary>
        public T Find<T>()
        {
            object val = dict[typeof(T)];
            return val is T ? (T)val : default(T);
        }

        EventSignal Signal
        {
            get
            {
                lock (dict.SyncRoot)
                {
                    var signal = dict[typeof(EventSignal)] as EventSignal;
                    if (signal == null)
                        dict[typeof(EventSignal)] = signal = new EventSignal();
                    return signal;
                }
            }
        }

        public void Connect<T>(Action<object, T> handler)
        {
            Signal.Connect(handler);
        }

        public void Fire<T>(T args)
        {
            Signal.Fire(this, args);
        }
    }
}
