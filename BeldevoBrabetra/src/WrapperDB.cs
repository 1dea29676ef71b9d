/*
 * Maintains the database around service start and cleanup. ClearDB runs the ClearDB stored
 * procedure with a day count and reports the highest expired process ID. It then resets runtime
 * states: JTPs, online accounts and job statuses. StartUpScan repairs processes and operations
 * left mid-flight, in three separate AutoSubmit calls run in a fixed order.
 */
using System.Linq;
using Beldevo.Brabetra.DB;
using System.Data.Linq.SqlClient;
using System.Data.Linq;

namespace Beldevo.Brabetra
{
    public class WrapperDB : IWrapperDB
    {
        public void ClearDB(int days,out int expiredProcIDMax)
        {
            using (DBContext db = DBContext.Default())
            {
                int? procIDMaxOut =0;
                int? outRetVal =0;
                db.Context.ClearDB(days, ref procIDMaxOut,ref outRetVal);
                // The procedure's output parameter can come back null, and that is reported as 0,
                // the same as its initial value.
                expiredProcIDMax = procIDMaxOut.HasValue ? procIDMaxOut.Value : 0;
            }

            //对后续的过期压缩作为多阶段提交的最后提交事务
            DBTrans.Snapshot().AutoSubmit(db =>
            {
                // ToList reads all matching rows before the loop, so entities are edited after the
                // query has been read rather than while it streams. Every JTP not already Nouse is
                // set to Nouse with its error text cleared. Accounts go Offline and jobs go to
                // status "0" the same way.
                foreach (var o in db.Context.JTPs.Where(o=>o.JTPStatus!=(int)JTPStatus.Nouse).ToList())
                {
                    o.JTPStatus = (int)JTPStatus.Nouse;
                    o.ErrDes = string.Empty;
                }
                foreach (var o in db.Context.Accounts.Where(o => o.UserOnline != (int)UserOnlineState.Offline).ToList())
                {
                    o.UserOnline = (int)UserOnlineState.Offline;
                }
                foreach (var o in db.Context.Jobs.Where(o => o.Status != "0").ToList())
                {
                    o.Status = "0";
                }
            });
        }

        public void StartUpScan()
        {
            //把当前正在Closing的Process对应op作废，最大努力修改Process计数并Finish
            DBTrans.ReadCommitted().AutoSubmit(db =>
            {
                var procs = db.Context.Processes
                    .Where(o => o.CancelTag == (int)ProcessCancel.CancelPending && o.FinishTag != (int)ProcessState.Closed);
                // Each pending-cancel process contributes its Oper, and only those in NoMore or
                // Processing are marked Dead. The loop below then forces each such process to
                // Closed with OpsCount 0.
                var ops = procs.Select(o => o.Oper)
                    .Where(o => o.Status == (int)OperState.NoMore || o.Status == (int)OperState.Processing);
                foreach (var o in ops)
                    o.Status = (int)OperState.Dead;
                foreach (var o in procs)
                {
                    o.OpsCount = 0;
                    o.FinishTag = (int)ProcessState.Closed;
                }
            });

            //将因系统故障非Normal状态的Process最大努力还原
            DBTrans.ReadCommitted().AutoSubmit(db =>
            {
                var ops = db.Context.Opers.Where(o => o.Status == (int)OperState.Processing);
                foreach (var o in ops)
                    o.Status = (int)OperState.Dead;
                // One process is yielded per Processing op, so a process with two stuck ops has
                // OpsCount lowered twice, for example 5 becomes 3.
                foreach (var p in ops.Select(o => o.Process))
                {
                    p.OpsCount = p.OpsCount - 1;
                }
            });

            //将日志处理任务状态扫描
            DBTrans.ReadCommitted().AutoSubmit(db =>
            {
                // Unlike the reset in ClearDB, this one leaves ErrDes untouched.
                var jtps = db.Context.JTPs.Where(o => o.JTPStatus != (int)JTPStatus.Nouse);
                foreach (var o in jtps)
                    o.JTPStatus = (int)JTPStatus.Nouse;
            });
        }

    }
}
