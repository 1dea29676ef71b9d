/*
 * Keeps process and operation rows in the database: a process is submitted for a job, gets at most
 * one operation, and that operation moves from waiting to running when a client claims it for its
 * JTPID, then to a final status when its outcome is reported. Cancellation can arrive at any step.
 * Most calls run inside a DBTrans transaction via AutoSubmit and return 0 on success or a small
 * code otherwise. Process.OpsCount, CancelTag and Oper.Status are the shared state these calls
 * keep consistent.
 */
using System;
using System.Linq;

using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process
{
    /// <summary>
    /// WrapperOP IWrapperOP接口的实现。本实现使用事务隔离的通用模式。
    /// </summary>
    public class WrapperOP: IWrapperOP
    {
        #region IWrapperOP 成员
        
        public int SubmitProc(int jobID, byte priority, byte userID, out int procID)
        {
            try
            {
                // The catch turns a WrapperDBError thrown inside the transaction into its code and
                // sets procID to 0. On success the method returns 0, and procID is the new process
                // key.
                procID = DBTrans.RepeatableRead().AutoSubmit(db => 
                {
                    // 检查目定作业是否存在
                    JobClass job = db.LoadJob(jobID);
                    if (job == null) throw new WrapperDBError(WrapperDBError.JobNotExist);
                    if (job.IsDeleting) throw new WrapperDBError(WrapperDBError.JOBDELETING);

                    // 插入新的流程。
                    Beldevo.Brabetra.DB.Process proc = new Beldevo.Brabetra.DB.Process
                    {
                        JobID = jobID,
                        Priority = priority,
                        FromWhich = userID,
                        SubmitTime = DateTime.Now,
                    };
                    // UpdatePrioTime starts equal to SubmitTime, and SubmitOp copies it onto the
                    // operation.
                    proc.UpdatePrioTime = proc.SubmitTime;
                    db.Context.Processes.InsertOnSubmit(proc);

                    // Changes are submitted before ProcessID is read, so that the key assigned
                    // when the row is inserted can be returned.
                    db.SubmitChanges();
                    return proc.ProcessID;
                }
                );
                return 0;
            }
            catch (WrapperDBError e)
            {
                procID = 0;
                return e.Code;
            }
        }

        /// <summary>
        /// Errors are returned as codes rather than thrown. A process may hold only one operation,
        /// and that operation inherits the process's priority and UpdatePrioTime.
        /// </summary>
        public int SubmitOp(int jobID, int procID, int operID, int JTPID)
        {
            return DBTrans.RepeatableRead().AutoSubmit(db =>
            {
                // 检查目定作业是否存在
                JobClass job = db.LoadJob(jobID);
                if (job == null) return WrapperDBError.JobNotExist;

                // 检查目定流程是否存在
                Beldevo.Brabetra.DB.Process proc = db.ProcessFromID(procID);
                if (proc == null) return WrapperDBError.ProcessNotExist;

                // 检查操作是否已存在
                if (proc.Oper != null) return WrapperDBError.OpExist;

                // 创建新的操作
                Oper oper = new Oper
                {
                    JobID = jobID,
                    JTPID = JTPID,
                    OperID = operID,
                    Priority = proc.Priority,
                    ProcessID = procID,
                    SubmitTime = DateTime.Now,
                    UpdatePrioTime = proc.UpdatePrioTime,
                };
                // 如果流程已取消，操作也直接取消
                if (proc.CancelTag == (byte)CancelationTag.TagCanceling) oper.Status = (byte)OperStatus.OpCanceled;
                else proc.OpsCount += 1;
                // An operation added while the process is canceling is stored already canceled and
                // is not counted, so OpsCount grows only for operations that may still run.
                db.Context.Opers.InsertOnSubmit(oper);

                return 0;
            });
        }
        /// <summary>
        /// The same codes are used before and inside the transaction: 1 for a bad or missing
        /// process, and 2 for a bad count or a count above OpsCount. For example, OpsCount 3 with
        /// count 5 returns 2 and changes nothing, while count 2 leaves 1.
        /// </summary>
        public int SubOpsCount(int procID, int count)
        {
            if (!(procID > 0)) return 1;
            if (!(count > 0)) return 2;

            return DBTrans.Snapshot().AutoSubmit(db =>
            {
                Beldevo.Brabetra.DB.Process proc = db.ProcessFromID(procID);
                if (proc == null) return 1;
                if (proc.OpsCount < count) return 2;
                proc.OpsCount -= count;
                return 0;
            }
            );
        }
        public int CancelOp(int procID, out string operJTPs)
        {
            // The output stays "|" unless a running operation with nonzero IDs is found. For
            // example, OperID 4 and JTPID 7 give "4/7||" and return code 3.
            operJTPs = "|";
            try
            {
                Oper curOper = DBTrans.Snapshot().AutoSubmit(db =>
                {
                    // 检查目定流程是否存在
                    Beldevo.Brabetra.DB.Process proc = db.ProcessFromID(procID);
                    if (proc == null) throw new WrapperDBError(1);

                    // 检查流程是否已取消
                    if (proc.CancelTag != (byte)CancelationTag.Normal) throw new WrapperDBError(2);

                    // 流程操作更改为取消状态
                    proc.CancelTag = (byte)CancelationTag.TagCanceling;
                    Oper oper = db.Context.Opers.SingleOrDefault(o => o.ProcessID == procID); // at most one oper(after fixed)
                    // A waiting operation is canceled in place and released from OpsCount. A
                    // running one is returned so that its IDs can be reported.
                    if (oper == null) return null;
                    if (oper.Status == (byte)OperStatus.OpWaiting) // 等待执行的操作更改为取消状态
                    {
                        oper.Status = (byte)OperStatus.OpCanceled;
                        proc.OpsCount -= 1;
                        return null;
                    }
                    return oper; // Oper状态正在处理中的,executor 会不断查询状态
                });
                if (curOper == null) return 0;

                // A running operation with a zero OperID or JTPID still yields 0, with the output
                // left as "|".
                if (curOper.OperID != 0 && curOper.JTPID != 0)
                {
                    operJTPs = String.Format("{0}/{1}||", curOper.OperID, curOper.JTPID);
                    return 3;
                }

                return 0;
            }
            catch (WrapperDBError  e)
            {
                return e.Code;
            }
        }

        // 操作执行完毕的通知。
        public int OpOver(int procID, int operID, int JTPID, int Result)
        {
            // Returns 1 when the process, the matching operation or its running state is missing.
            // It returns 2 when the process should stop because of a failure or cancellation, and
            // 0 for success in a normal process. OpsCount is decremented only on the paths that
            // return 2.
            return DBTrans.Snapshot().AutoSubmit(db =>
            {
                // 检查目定流程是否存在
                Beldevo.Brabetra.DB.Process proc = db.ProcessFromID(procID);
                if (proc == null) return 1;
                Oper oper = db.Context.Opers.SingleOrDefault(o => o.ProcessID == procID && o.OperID == operID && o.JTPID == JTPID);
                if (oper == null) return 1; //Op不存在,Op执行完后,异步要求取消该Op
                if (oper.Status != (byte)OperStatus.OpRunning) return 1; // 状态出错必定是bug，取消该Op
                if (Result != (byte)OTRCode.Success)
                {
                    oper.OverTime = DateTime.Now;
                    // The status code is derived from Result: for example, Result 3 stores status
                    // 5.
                    oper.Status = (byte)(Result + 2);
                    
                    // 同时发生了用户取消流程操作及操作失败的情况下，优先为流程取消
                    if (proc.CancelTag == (byte)CancelationTag.Normal && Result == (byte)OTRCode.Failed)
                    {
                        // This override applies only when the process is not canceling, so a
                        // canceling process keeps the Result-derived status.
                        oper.Status = (byte)OperStatus.OpOtherFailed;
                    }

                    // 操作为流程中的最后一个操作
                    if (Result == (byte)OTRCode.LastFailed)
                    {
                        proc.ErrorTag = (byte)ErrorTag.YesError;
                    }

                    proc.OpsCount -= 1;

                    return 2;
                }
                else if (proc.CancelTag == (byte)CancelationTag.TagCanceling)
                {
                    // Success in a canceling process still returns 2 and releases the operation
                    // from OpsCount.
                    proc.OpsCount -= 1;
                    oper.Status = (byte)OperStatus.OpSucceed;
                    oper.OverTime = DateTime.Now;
                    return 2;
                }
                else
                {
                    oper.Status = (byte)OperStatus.OpSucceed;
                    oper.OverTime = DateTime.Now;
                    return 0;
                }
            });
        }

        // 操作中一页成功完成的通知。
        public int OpPageOver(int procID, int operID, int JTPID, int Result)
        {
            // Returns 0 without touching the database.
            return 0;
        }

        // 报告操作日志。
        public void ReportOpInfo(int jobID, int procID, int JTPID, String modName, byte severity, String info)
        {
            // Forwards the log entry straight to the data context without a DBTrans transaction,
            // and disposes the context on exit.
            using (DBContext ct = DBContext.Default())
            {
                ct.Context.ReportOpInfo(jobID, procID, JTPID, modName, severity, info);
            }
        }

        // 报告操作进度。
        public void ReportPrg(int procID, int operID, int JTPID, String prg)
        {
            try
            {
                // Any exception is caught and traced, so progress reporting does not throw to the
                // caller. The value passed back through opN is discarded.
                using (DBContext ct = DBContext.Default())
                {
                    int? opN = 0;
                    ct.Context.ReportPrg(procID, operID, JTPID, prg, ref opN);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("WrapperOp ReportPrg exception = {0}", ex.Message));
            }
        }
        #endregion

//customer service
        // 客户端获取某一JTP的一个操作
        public int RequestOp(int JTPID, out int count, out int jobID, out int procID, out int operID)
        {
            int opCount = 0;
            // opCount is captured before claiming and counts all waiting operations for this
            // JTPID. The one claimed has the highest Priority and then the earliest SubmitTime.
            // For example, with waiting priorities 5, 5 and 2, the earlier of the two 5s is chosen
            // and count is 3.
            Oper oper = DBTrans.Snapshot().AutoSubmit(db => 
            {
                var opers = from o in db.Context.Opers
                            where o.JTPID == JTPID && o.Status == (byte)OperStatus.OpWaiting
                            select o;
                opCount = opers.Count();
                if (opCount == 0) return null;
                Oper op = opers.OrderByDescending(o => o.Priority).ThenBy(o => o.SubmitTime).FirstOrDefault();
                // Marking the operation running inside the transaction takes it out of the waiting
                // set that later calls query.
                if (op != null) op.Status = (byte)OperStatus.OpRunning;
                return op;
            }
            );
            // The return value is 0 in both cases, so an empty queue is signalled only by all
            // outputs being zero.
            if (oper == null)
            {
                count = 0;
                jobID = 0;
                procID = 0;
                operID = 0;
            }
            else
            {
                count = opCount;
                jobID = oper.JobID;
                procID = oper.ProcessID;
                operID = oper.OperID;
            }
            return 0;
        }
    }
}
