using System;
using System.Linq;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    /// <summary>
    /// Divides an operation into its sheet faces, through the IDivideOper feature (Layout2FaceList
    /// of PIDivideOperJDF): face number i works on the i-th document. The operation's product is a
    /// document with a slot for each face, completed when the operation completes.
    /// </summary>
    [Serializable]
    public class PIDivideLayout : IPlugin, IPluginInit
    {
        class Divider : WrapDivideV
        {
            readonly IProcessHost host;

            public Divider(IProcessHost host)
            {
                this.host = host;
            }

            protected override IDividedInput Divide(IWorkItem item)
            {
                var oper = item.Origin as OperItem;
                var exec = item as IExecItem;
                if (oper == null || exec == null)
                    return null;
                var divide = PluginHelper.Feature<IDivideOper<IDocItem>>(PluginHelper.Filters(host));
                var docs = divide.Divide(item, oper).ToArray();
                var doc = DefaultDocAdapter.Activate(string.Empty);
                exec.StatusChanged += (o, a) =>
                {
                    if (WorkItem.IsCompleted(a.Changed))
                        doc.Complete();
                };
                exec.SetProduct(doc);
                return new DividedInputListV(item, docs.Select((d, inx) => (IWorkItem)DividedWorkV.Activate(item, inx, d)));
            }
        }

        public void Initiate(IProcessHost host)
        {
            host.Starting += (o, a) => FilterChain.Chain(host.Filters(), new Divider(host));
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

    /// <summary>The origin of a part that is one separation of a pre-separated sheet face.</summary>
    [Serializable]
    public class PresepOrigin
    {
        public ISheetFace Sheet { get; set; }
    }

    /// <summary>
    /// Divides a face whose document pages are all pre-separated into its separations: the part
    /// of a colour has the colour as its index and a PresepOrigin of the face as its origin.
    /// </summary>
    [Serializable]
    public class DividePresep : IPlugin, IPluginInit
    {
        class Divider : WrapDivideV
        {
            public override int Ordinal
            {
                get { return 1; }
            }

            protected override IDividedInput Divide(IWorkItem item)
            {
                var doc = item.Origin as IDocItem;
                var face = doc == null ? null : doc.ItemData as ISheetFace;
                if (face == null || face.Pages == null)
                    return null;
                var pages = face.Pages.Where(p => p.IsDoc).ToArray();
                if (pages.Length == 0 || !pages.All(p => p.IsSep))
                    return null;
                var colors = pages.SelectMany(p => p.SepList).Distinct().ToArray();
                return new DividedInputListV(item,
                    colors.Select(c => (IWorkItem)DividedWorkV.Activate(item, c, new PresepOrigin { Sheet = face })));
            }
        }

        public void Initiate(IProcessHost host)
        {
            host.Starting += (o, a) => FilterChain.Chain(host.Filters(), new Divider());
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
    /// Puts the result of each face into its slot of the operation's product: the TIFF page when
    /// it is ready, a blank when the face failed, so that the product is whole in either case.
    /// </summary>
    [Serializable]
    public class PIPickupOnFail : IPlugin, IPluginInit
    {
        class Participant : RipParticipant
        {
            readonly IDocAdapter2 product;
            readonly int slot;

            public Participant(IDocAdapter2 product, int slot)
            {
                this.product = product;
                this.slot = slot;
            }

            public override void BuildContext(ContextDict context)
            {
                context.Connect<TiffPageReadyArgs>((o, a) => product.Ready(slot, a.Item));
                base.BuildContext(context);
            }

            public override void PostRip(ContextDict context, int result)
            {
                base.PostRip(context, result);
                if (result != 0)
                    Pickup();
            }

            public override void Broken(ContextDict context, Exception e)
            {
                base.Broken(context, e);
                Pickup();
            }

            void Pickup()
            {
                if (!product.IsReady(slot))
                    product.Ready(slot, BlankItem.Blank);
            }
        }

        class Filter : RipFilter
        {
            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                var exec = item.Ancestor() as IExecItem;
                var face = item.AncestorWithIndex<int>();
                var product = exec == null ? null : exec.Product();
                if (product == null || face == null)
                    return base.Init(rip, item, context);
                return FilterChain.Chain(base.Init(rip, item, context), new Participant(product, face.DivideIndex));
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
}
