/*
 * Splits an operation work item into one divided sub-item per sheet face parsed from its JDF, and
 * gives the parent a document product. The product completes when the parent completes. Each
 * sub-item that reaches the completing state without having filled its slot gets a blank
 * placeholder at its divide index.
 */
using System;
using System.Linq;
using Beldevo.Workflow.Execute;
using Beldevo.Workflow.Process;
using Beldevo.Brabetra.JTP.Screen.JDF;
using Beldevo.Workflow.Document;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    [Obsolete("use PIDivideLayout instead, which utilize DivideOper121.")]
    public class DivideLayout : WrapDivideV
    {
        public override int Ordinal
        {
            get { return 0; }
        }

        protected override IDividedInput Divide(IWorkItem item)
        {
            var oper = item.Origin as OperItem;
            // Items whose origin is not an OperItem are not divided.
            if (oper == null) return null;
            uint operID;
            oper.Oper.GetOperID(out operID);
            var arg = new ParseSheet(oper.Jdf, oper.JDFile);
            var subs = arg.FaceList().Select((face, inx) => Map(item, oper, operID, face, inx)).ToArray();
            var doc = DefaultDocAdapter.Activate(string.Empty);
            IExecItem work = (IExecItem)item;
            Action<IWorkItem, ItemStatusChangedArgs> cz = (o, a) =>
                    {
                        if (Workflow.Process.WorkItem.IsCompleted(a.Changed))
                        {
                            doc.Complete();
                        }
                    };
            work.StatusChanged += new ItemStatusChanged(cz);
            work.SetProduct(doc);
            Action<IWorkItem, ItemStatusChangedArgs> cz1 = (o, a) =>
                {
                    if (Workflow.Process.WorkItem.IsCompleting(a.Changed))
                    {
                        var divided = (IDividedWorkItem)o;
                        // DivideIndex must hold a boxed int, the index given in Map. The check
                        // keeps a slot that is already filled from being overwritten.
                        int index = (int)(object)divided.DivideIndex;
                        if (doc.IsReady(index))
                        {
                            return;
                        }
                        doc.Ready(index, BlankItem.Blank);
                    }
                };
            foreach (var d in subs)
            {
                d.StatusChanged += new ItemStatusChanged(cz1);
            }
            return new DividedInputListV(item, subs);
        }

        private static DividedWorkV Map(IWorkItem item, OperItem oper, uint operID, SheetFace face, int inx)
        {
            // Prefixes the face name with the operation ID: ID 12 and face "card" give "12_card".
            face.FaceName = string.Format("{0}_{1}", operID, face.FaceName);
            var docs = from p in face.Pages
                       where p.IsDoc
                       select p.PathName;
            // The spot list is looked up from the paths of document pages only, joined with "|";
            // mark pages are left out.
            var list = oper.JobRes.get_spotList(string.Join("|",docs.ToArray()));
            face.SpotList = list.GetSpots();
            var face2 = ProductItemAct.Activate(face);
            return DividedWorkV.Activate(item, inx, face2);
        }
    }
}
