// Stand-in for the workflow engine's filter chains (Beldevo.Workflow.Process): filters of one
// kind are kept in one chain ordered by their Ordinal (the lowest first), and each calls the next.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Beldevo.Workflow.Process
{
    public interface IFilter
    {
        /// <summary>The place in the chain: lower ordinals come first; equal ones keep the order they were chained in.</summary>
        int Ordinal { get; }
    }

    /// <summary>A filter that knows the next one of its chain.</summary>
    public interface IChainedFilter : IFilter
    {
        object NextFilter { get; set; }
    }

    [Serializable]
    public abstract class ChainedFilter<T> : IChainedFilter where T : class
    {
        public virtual int Ordinal
        {
            get { return 0; }
        }

        /// <summary>The next filter of the chain, null at its end.</summary>
        public T Next { get; set; }

        object IChainedFilter.NextFilter
        {
            get { return Next; }
            set { Next = (T)value; }
        }
    }

    /// <summary>The filters of one start of a host: a chain for each filter interface, and the features.</summary>
    public class FilterSet
    {
        readonly Dictionary<Type, object> heads = new Dictionary<Type, object>();
        readonly Dictionary<Type, object> features = new Dictionary<Type, object>();

        /// <summary>Chains the filter into the chain of each filter interface it implements.</summary>
        public void Add(object filter)
        {
            var kinds = filter.GetType().GetInterfaces()
                .Where(i => typeof(IFilter).IsAssignableFrom(i) && i != typeof(IFilter) && i != typeof(IChainedFilter))
                .Where(i => !filter.GetType().GetInterfaces().Any(o => o != i && i.IsAssignableFrom(o)))
                .ToArray();
            if (kinds.Length == 0)
                kinds = new[] { filter.GetType() };
            lock (heads)
                foreach (var kind in kinds)
                {
                    object head;
                    heads.TryGetValue(kind, out head);
                    heads[kind] = FilterChain.Chain<object>(head, filter);
                }
        }

        /// <summary>The first filter of the chain of I, null when none is chained.</summary>
        public I Head<I>() where I : class
        {
            object head;
            lock (heads)
                heads.TryGetValue(typeof(I), out head);
            return head as I;
        }

        internal void SetFeature(Type type, object feature)
        {
            lock (features) features[type] = feature;
        }

        internal object GetFeature(Type type)
        {
            object feature;
            lock (features) return features.TryGetValue(type, out feature) ? feature : null;
        }
    }

    public static class FilterChain
    {
        /// <summary>Adds a filter to the host's filters.</summary>
        public static void Chain<T>(this FilterSet filters, T filter) where T : class
        {
            filters.Add(filter);
        }

        /// <summary>Puts item into the chain that starts at head, by its Ordinal, and returns the new head.</summary>
        public static T Chain<T>(this T head, T item) where T : class
        {
            if (item == null)
                return head;
            if (head == null)
                return item;
            var added = (IChainedFilter)item;
            var cur = (IChainedFilter)head;
            if (added.Ordinal < cur.Ordinal)
            {
                added.NextFilter = head;
                return item;
            }
            while (cur.NextFilter != null && ((IFilter)cur.NextFilter).Ordinal <= added.Ordinal)
                cur = (IChainedFilter)cur.NextFilter;
            added.NextFilter = cur.NextFilter;
            cur.NextFilter = item;
            return head;
        }

        /// <summary>Chains a new T into the I chain at every start of the host.</summary>
        public static void InstallFilter<I, T>(IProcessHost host) where T : I, new()
        {
            ((ProcessHost)host).InstallFilter(() => new T());
        }
    }

    /// <summary>Takes the parts of a divided input (dividing is not rebuilt: see WrapDivideV).</summary>
    public interface IEnqueue
    {
    }

    public interface IWrapInput : IFilter
    {
        bool Acceptable(Type inputType);

        /// <summary>True when the input was taken (divided into parts); false hands it on.</summary>
        bool Wrap(object input, IEnqueue call);
    }

    public interface IWrapInputV : IWrapInput
    {
    }

    /// <summary>A wrapper that looks at each input and hands it on to the next, unless Wrap says it took it.</summary>
    [Serializable]
    public abstract class WrapInputV : ChainedFilter<IWrapInputV>, IWrapInputV
    {
        public abstract bool Wrap(object input, IEnqueue call);

        public virtual bool Acceptable(Type inputType)
        {
            return true;
        }

        bool IWrapInput.Wrap(object input, IEnqueue call)
        {
            if (Wrap(input, call))
                return true;
            return Next != null && Next.Wrap(input, call);
        }
    }

    /// <summary>
    /// A wrapper that divides an input into parts, to be run in its place. Only the screening
    /// divides, and its items never run here (no RIP loads): dividing an item throws.
    /// </summary>
    [Serializable]
    public abstract class WrapDivideV : ChainedFilter<IWrapInputV>, IWrapInputV
    {
        protected abstract IDividedInput Divide(IWorkItem item);

        public virtual bool Acceptable(Type inputType)
        {
            return typeof(IWorkItem).IsAssignableFrom(inputType);
        }

        public bool Wrap(object input, IEnqueue call)
        {
            var item = input as IWorkItem;
            if (item == null || Divide(item) == null)
                return Next != null && Next.Wrap(input, call);
            throw new NotSupportedException("Dividing a work item is not rebuilt");
        }
    }
}
