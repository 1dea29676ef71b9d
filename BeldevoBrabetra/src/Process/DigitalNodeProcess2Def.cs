/*
 * Replaces each incoming COMPO resource with the resource whose ID db.PdfResourceID returns. It
 * does this inside one read-committed transaction, reloads every kept resource with a copy of its
 * detail, and then hands the new list to the base NodeProcessDef.FlowIn.
 */
using Beldevo.Brabetra.Stock;
using System.Collections.Generic;

namespace Beldevo.Brabetra.Process
{
    public class DigitalNodeProcess2Def : NodeProcessDef
    {
        public override int FlowIn(IEnumerable<IResource>res,int prior)
        {
            List<IResource> pdfRes = new List<IResource>();
            DBTrans.ReadCommitted().AutoCommit(db =>
            {
                foreach (IResource o in res)
                {
                    int resID = o.ID;
                    if(o.ResType == (int)ResType.COMPO)
                        resID = db.PdfResourceID(o.ID, o.DBRow.NodeID, o.DBRow.JobID);
                    // When PdfResourceID returns -1 the resource is dropped, so the base call can
                    // get fewer items than were passed in.
                    if (resID == -1) continue;
                    var res1 = ResourceExtension.Load(db, resID);
                    res1.SetDetail(res1.CopyDetail());
                    pdfRes.Add(res1);
                }
            });
            return base.FlowIn(pdfRes, prior);
        }
    }
}
