/*
 * Gives each execution item passing through a workflow filter chain a fresh document adapter as
 * its product, completes that adapter when the item completes, then passes the input on to the
 * next filter. DocItemValue is a minimal document item that wraps any value, is never invalid or
 * outdated, and reports itself as its own latest version and product.
 */
using System;
using Beldevo.Workflow;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Document;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    [Serializable]
    public class DocItemValue : IDocItem
    {
        #region IDocItem 成员

        public void Destroy()
        {

        }

        public bool Invalid
        {
            get { return false; }
        }

        public object ItemData { get; set; }

        public Type ItemType
        {
            // Throws NullReferenceException when ItemData is null.
            get { return ItemData.GetType(); }
        }

        public IDocItem Latest()
        {
            return this;
        }

        public bool Outdated
        {
            get { return false; }
        }

        public IDocItem Product
        {
            get { return this; }
        }

        public IProperties Tags
        {
            get { return null; }
        }

        #endregion
    }

    [Serializable]
    public class WrapImpoProduct : ChainedFilter<IWrapInputV>, IWrapInputV
    {
        public override int Ordinal
        {
            get { return 0; }
        }

        #region IWrapInput 成员

        public bool Acceptable(Type inputType)
        {
            // Always throws, so callers cannot use this to test input types.
            throw new NotSupportedException();
        }

        public bool Wrap(object input, IEnqueue call)
        {
            IExecItem ex = input as IExecItem;
            if (ex != null)
            {
                // A new adapter is created for each execution item, before the handler, so the
                // closure completes that same adapter.
                IDocAdapter2 doc = DefaultDocAdapterAct.Activate(string.Empty, 
                    null);
                ex.StatusChanged += delegate(IWorkItem o, ItemStatusChangedArgs a)
                {
                    if (WorkItem.IsCompleted(a.Changed))
                    {
                        // If slot 0 was never filled, a placeholder item holding 0 is put there
                        // before Complete.
                        if (!doc.IsReady(0))
                            doc.Ready(0, new DocItemValue() { ItemData = 0 });

                        doc.Complete();
                    }
                };
                ex.SetProduct(doc);
            }

            // Inputs that are not execution items pass on unchanged.
            return ((IWrapInput)Next).Wrap(input, call);
        }

        #endregion
    }
}
