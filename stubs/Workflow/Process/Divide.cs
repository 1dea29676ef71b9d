// Stand-in for the workflow engine's division of work (Beldevo.Workflow.Process): an item is
// divided into parts, each part knows its index in the division (a face number, a colour name),
// and helpers walk up from a part to the items it came from.
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Workflow.Document;

namespace Beldevo.Workflow.Process
{
    public interface IDividedWorkItem : IWorkItem
    {
        object DivideIndex { get; }
    }

    public interface IDividedWorkItem<T> : IDividedWorkItem
    {
        new T DivideIndex { get; }
    }

    /// <summary>A part of a divided item.</summary>
    [Serializable]
    public class DividedWorkV : WorkItem, IDividedWorkItem
    {
        protected DividedWorkV(IWorkItem parent, object origin)
            : base(parent, origin)
        {
        }

        public object DivideIndex { get; protected set; }

        /// <summary>The part number index of parent, working on origin.</summary>
        public static DividedWorkV Activate<T>(IWorkItem parent, T index, object origin)
        {
            return new DividedWorkV<T>(parent, index, origin);
        }
    }

    [Serializable]
    public class DividedWorkV<T> : DividedWorkV, IDividedWorkItem<T>
    {
        public DividedWorkV(IWorkItem parent, T index, object origin)
            : base(parent, origin)
        {
            DivideIndex = index;
        }

        T IDividedWorkItem<T>.DivideIndex
        {
            get { return (T)base.DivideIndex; }
        }
    }

    /// <summary>The parts an item was divided into (their running is not rebuilt: see WrapDivideV).</summary>
    public interface IDividedInput
    {
    }

    [Serializable]
    public class DividedInputListV : IDividedInput
    {
        public DividedInputListV(IWorkItem item, IEnumerable<IWorkItem> parts)
        {
        }
    }

    /// <summary>Divides the operation of an item into the documents (parts) it is made of.</summary>
    public interface IDivideOper<T>
    {
        IEnumerable<T> Divide(IWorkItem item, OperItem oper);
    }

    public static class DivideHelper
    {
        static IEnumerable<IWorkItem> Up(IWorkItem item)
        {
            for (; item != null; item = item.Parent)
                yield return item;
        }

        /// <summary>The submitted item that item was divided from (item itself when it was submitted).</summary>
        public static IWorkItem Ancestor(this IWorkItem item)
        {
            return Up(item).Last();
        }

        /// <summary>The nearest origin of type T, from item up; default(T) when there is none.</summary>
        public static T FindOrigin<T>(this IWorkItem item)
        {
            var found = AncestorWithOrigin<T>(item);
            return found == null ? default(T) : (T)found.Origin;
        }

        /// <summary>The nearest item, from item up, whose origin is a T.</summary>
        public static IWorkItem AncestorWithOrigin<T>(this IWorkItem item)
        {
            return Up(item).FirstOrDefault(o => o.Origin is T);
        }

        /// <summary>The nearest part, from item up, whose index is a T.</summary>
        public static IDividedWorkItem<T> AncestorWithIndex<T>(this IWorkItem item)
        {
            return Up(item).OfType<IDividedWorkItem<T>>().FirstOrDefault();
        }

        /// <summary>The data of the nearest document origin that holds a T.</summary>
        public static T FindDocData<T>(this IWorkItem item)
        {
            var doc = Up(item).Select(o => o.Origin).OfType<IDocItem>().FirstOrDefault(o => o.ItemData is T);
            return doc == null ? default(T) : (T)doc.ItemData;
        }

        /// <summary>The product of a submitted item (IExecItem.Product); null for any other item.</summary>
        public static IDocAdapter2 Product(this IWorkItem item)
        {
            var exec = item as IExecItem;
            return exec == null ? null : exec.Product();
        }

        public static T IndexOf<T>(this IDividedWorkItem item)
        {
            return (T)item.DivideIndex;
        }
    }
}
