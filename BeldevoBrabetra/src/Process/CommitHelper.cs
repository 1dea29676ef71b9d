/*
 * Loads a node and resources by ID in a default database context and hands them to the node's
 * process services. Commit goes to the node's INodeProcess. FlowNext takes priority and user from
 * a parent process, runs the node's flow as that user, then links the returned process IDs back to
 * the parent. The result-based overload lets an INodeProcessFlow filter the IDs first. CommitJTP
 * and CommitJTPEx submit a wrapped JTP node through the registered IOperService and flag the node
 * ERROR when submission throws.
 */
using Beldevo.Collections;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Stock;
using System.Collections.Generic;
using System.Linq;

namespace Beldevo.Brabetra.Process
{
    public static class CommitHelper
    {
        public static int Commit(int nodeID, IList<int> res, params string[] extensions)
        {
            // 60 is the default priority, the same value used when no process is found.
            return Commit(nodeID, res, 60, extensions);
        }

        /// <summary>
        /// The context is disposed on return, so the loaded node and resources are used only for
        /// this one Commit call.
        /// </summary>
        public static int Commit(int nodeID, IList<int> res, int prior, params string[] extensions)
        {
            using (DBContext db = DBContext.Default())
            {
                INode node = db.LoadNode(nodeID);
                IEnumerable<IResource> res1 = ResourceExtension.Load(db, res);
                INodeProcess processor = node.Service<INodeProcess>();
                
                int result = processor.Commit(res1, prior, extensions);

                return result;
            }
        }

        /// <summary>
        /// The returned IDs are treated by the overload below as the IDs of newly created
        /// processes.
        /// </summary>
        public static IList<int> FlowNext(int nodeID, IList<int> res, int prior)
        {
            using (DBContext db = DBContext.Default())
            {
                INode node = db.LoadNode(nodeID);
                IEnumerable<IResource> res1 = ResourceExtension.Load(db, res);
                
                return node.FlowNext(res1, prior);
            }
        }
        public static IList<int> FlowNext(int nodeID, int procID, IList<int> res)
        {
            // Priority and user come from the parent process. Without one, priority 60 is used
            // with user 0.
            int prior;
            int userID;
            // This context is closed before the user context opens, so the FlowNext call below
            // loads the node again in a fresh context.
            using (DBContext db = DBContext.Default())
            {
                ProcessClass proc = db.TryLoadProcess(procID);
                if (proc == null)
                {
                    prior = 60;
                    userID = 0;
                }
                else
                {
                    prior = proc.Priority;
                    userID = proc.FromWhich;
                }
            }

            // Follow-on work runs as the user who started the parent process.
            using (new UserContext(userID))
            {
                var res2 = FlowNext(nodeID, res, prior);
                // The lambda returns the list it was given, so callers get the IDs FlowNext
                // produced once the parent links are saved.
                return DBTrans.RepeatableRead().AutoCommit(res2, (db, children) =>
                {
                    // Each child process created is linked to procID as its parent, inside a
                    // repeatable-read transaction.
                    IEnumerable<Beldevo.Brabetra.DB.Process> created = db.ProcessesFromIDs(children);
                    foreach (var proc2 in created)
                        proc2.ParentProcID = procID;
                    db.SubmitChanges();
                    return children;
                });
            }
        }
        /// <summary>
        /// res is replaced, not changed in place, so the caller's list is left as it was.
        /// </summary>
        public static IList<int> FlowNext(int nodeID, int procID, int result, IList<int> res) //Place新流程发射的结果集
        {
            using (DBContext db = DBContext.Default())
            {
                INode node = db.LoadNode(nodeID);
                INodeProcessFlow processor = node.Service<INodeProcessFlow>();
                // A flow service can narrow or cancel the result. When it returns null, nothing
                // flows on.
                if (processor != null)
                {
                    var tmp = processor.OpOverFlow(procID, result, res);
                    if (tmp == null)
                        res = new int[] { };
                    else
                        res = tmp.ToList();
                }
            }

            // With nothing to start, no parent lookup or transaction takes place.
            if (res.Count == 0) return res;
            return FlowNext(nodeID, procID, res);
        }

        /// <summary>
        /// Unlike CommitJTP, this passes the extensions on to Submit. The ERROR bit is ORed in, so
        /// other status bits stay set, and the bare throw rethrows the original exception after the
        /// flag is set.
        /// </summary>
        public static int CommitJTPEx(Node row, IEnumerable<IResource> res, int prior, params string[] extension)
        {
            IJTPNode jtpSvc = (IJTPNode)row.WrapNode();
            try
            {
                return ExtPoint.Services.Find<IOperService>().Submit(jtpSvc, res, prior, extension);
            }
            catch
            {
                //节点挂起并做异常标记
                jtpSvc.Status |= DBNodeStatus.ERROR;
                throw;
            }
        }

        /// <summary>
        /// Same as CommitJTPEx but without extensions.
        /// </summary>
        public static int CommitJTP(Node row, IEnumerable<IResource> res, int prior)
        {
            IJTPNode jtpSvc = (IJTPNode)row.WrapNode();
            try
            {
                return ExtPoint.Services.Find<IOperService>().Submit(jtpSvc, res, prior);
            }
            catch
            {
                //节点挂起并做异常标记
                jtpSvc.Status |= DBNodeStatus.ERROR;
                throw;
            }
        }
    }
}
