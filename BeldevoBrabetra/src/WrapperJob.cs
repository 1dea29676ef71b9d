/*
 * Deletes a job in three steps. It claims the job by setting brdStatus to Deleting, checks that no
 * process of the job is still Active, and only then calls DelJobInfo. It returns 1 if the job is
 * missing, 3 if brdStatus was nonzero, 2 if active processes remain, and otherwise the procedure's
 * result.
 */
using System;
using System.Linq;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra
{
    public class WrapperJob : IWrapperJob
    {
        public int DelJob(int jobID)
        {
            //判断job最初状态
            int ret = DBTrans.Snapshot().AutoSubmit(db =>
            {
                Beldevo.Brabetra.DB.Job job = db.JobFromID(jobID);
                if (job == null)
                    return 1;

                if (job.brdStatus != 0)
                    return 3;

                job.brdStatus = (int)JobStatus.Deleting;

                return 0;
            });
            if (ret != 0)
                return ret;

            //判断该job是否可以被删除 
            ret = DBTrans.Snapshot().AutoSubmit(db =>
            {
                // When a process is still Active, the claim is undone by setting brdStatus to
                // Normal, and 2 is returned.
                var ops = db.Context.Processes.Where(o => o.JobID == jobID).Where(o => o.FinishTag == (int)ProcessState.Active);
                if (ops.Count() == 0)//jobID所有进程都已finish，可删除
                    return 0;

                Beldevo.Brabetra.DB.Job job = db.JobFromID(jobID);
                if (job == null)
                    return 1;
    
                job.brdStatus = (int)JobStatus.Normal;

                return 2;
            });
            if (ret != 0)
                return ret;

            using (DBContext db = DBContext.Default())
            { 
                int? retVal = 0;
                db.Context.DelJobInfo(jobID, ref retVal);
                return retVal.Value;
            }
        }
    }
}
