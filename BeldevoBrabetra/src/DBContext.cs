/*
 * Wraps a LINQ to SQL data context in a per-thread ambient scope and exposes the queries and
 * queued edits the program runs on jobs, nodes, resources, dependencies, JTPs, processes and
 * stores. Building a DBContext opens a data context, makes it the thread's Current and remembers
 * the previous one; Dispose puts that previous one back, so scopes must close in the reverse order
 * they were opened. Query methods mostly return deferred IQueryable results, which run only when
 * enumerated and only while the context is still open. Add and Delete methods only queue inserts
 * and deletions; nothing reaches the database until SubmitChanges runs, and that method rethrows
 * any failure as ElecrocDataException.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using Beldevo.Collections;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra
{
    /// <summary>
    /// Per-thread db context. no thread safety.
    /// </summary>
    public class DBContext : IDisposable
    {
        /// <summary>
        /// The context that was Current when this one was made, restored by Dispose. For example,
        /// opening A and then B gives B.Saved == A, so disposing B makes A current again.
        /// </summary>
        private DBContext Saved { get; set; }


        /// <summary>
        /// ThreadStatic gives each thread its own slot, so a context opened on one thread is never
        /// Current on another. A fresh thread starts with null.
        /// </summary>
        [ThreadStatic]
        private static DBContext _context;
        /// <summary>
        /// Only the constructors and Dispose can change this, which keeps the per-thread chain of
        /// saved contexts consistent.
        /// </summary>
        public static DBContext Current
        {
            get { return _context; }
            private set { _context = value; }
        }

        /// <summary>
        /// Shortcut to the current scope's data context. It dereferences Current, so calling it
        /// with no open scope on this thread throws NullReferenceException.
        /// </summary>
        public static ElecrocDataContext CurData
        {
            get { return DBContext.Current.Context; }
        }

        /// <summary>
        /// Pushes a new scope: the old Current is remembered before this instance replaces it.
        /// </summary>
        public DBContext(string connection)
        {
            _edc = new ElecrocDataContext(connection);
            Saved = Current;
            Current = this;
        }

        //make context inherit
        public DBContext(DBContext outer)
        {
            // Opens a second data context on the outer context's connection object. It links Saved
            // to outer, not to whatever is Current, so disposing it makes outer current even if
            // another scope was opened in between.
            _edc = new ElecrocDataContext(outer.Context.Connection);
            Saved = outer;
            Current = this;
        }

        /// <summary>
        /// Restores the saved scope before releasing the data context. Any changes not yet
        /// submitted are lost.
        /// </summary>
        public void Dispose()
        {
            Current = Saved;
            _edc.Dispose();
        }

        private ElecrocDataContext _edc;

        public ElecrocDataContext Context
        {
            get { return _edc; }
        }

        /// <summary>
        /// Setting a writer makes the data context echo the SQL it generates; null turns that off.
        /// </summary>
        public System.IO.TextWriter SQLog
        {
            get { return Context.Log; }
            set { Context.Log = value; }
        }

        /// <summary>
        /// Sends every queued insert, update and delete in one call. Any exception is passed to an
        /// ElecrocDataException and rethrown, so callers catch that one type.
        /// </summary>
        public void SubmitChanges()
        {
            try
            {
                _edc.SubmitChanges();
            }
            catch (Exception ex)
            {
                throw new ElecrocDataException(ex);
            }
        }

        /// <summary>
        /// Same as SubmitChanges, but failureMode chooses whether to stop at the first
        /// optimistic-concurrency conflict or try every change and report all conflicts.
        /// </summary>
        public void SubmitChanges(System.Data.Linq.ConflictMode failureMode)
        {
            try
            {
                _edc.SubmitChanges(failureMode);
            }
            catch (Exception ex)
            {
                throw new ElecrocDataException(ex);
            }
        }

        /// <summary>
        /// SingleOrDefault returns null when no row matches and throws if more than one row has the
        /// ID.
        /// </summary>
        internal Resource FetchResource(int ResID)
        {
            return _edc.Resources.SingleOrDefault(o => o.ID == ResID);
        }       
      
        /// <summary>
        /// The ignore-case comparison is translated to SQL, so names differing only in letter case
        /// count as equal. More than one match throws.
        /// </summary>
        internal Resource FetchResource(string ResName)
        {
            return _edc.Resources.SingleOrDefault(o => string.Compare(o.Name, ResName, true)==0);
        }

        /// <summary>
        /// 通过ID获得Job
        /// </summary>
        /// <param name="jobID">JobID</param>
        /// <returns></returns>
        public Job JobFromID(int jobID)
        {
            // Returns null when the job does not exist.
            return _edc.Jobs.Where(o => o.JobID == jobID).SingleOrDefault();
        }


        /// <summary>
        /// Retrieve Resource By ID
        /// </summary>
        public Resource ResourceFromID(int ResID)
        {
            
         
            return FetchResource(ResID);
        }

        public IEnumerable<Resource> ResourcesFromIDs(IEnumerable<int> IDs)
        {
            // Lazy: each element runs its own query when enumerated, and an unknown ID yields a
            // null element rather than being dropped.
            return IDs.Select(id => FetchResource(id));
        }

        /// <summary>
        /// Retrieve Resource By Name
        /// </summary>
        public Resource ResourceFromName(string ResName)
        {
         
            return FetchResource(ResName);
        }

        /// <summary>
        /// Retrieve Resource By type
        /// </summary>
        public IQueryable<Resource> ResourceFromType(int resTypeID)
        {
            return _edc.Resources.Where(o => o.Type == resTypeID);
        }

        /// <summary>
        /// Retrieve resource
        /// </summary>
        public IQueryable<Resource> OutputResourcesFromNode(int NodeID)
        {
            return _edc.Resources.Where(o => o.NodeID == NodeID);
        }

        public IQueryable<int> OutputResIDFromNode(int NodeID)
        {
            return OutputResourcesFromNode(NodeID).Select(o => o.ID);
        }


        public IQueryable<Resource> InputResourcesFromNode(int NodeID)
        {
            // Input resources are linked through NodeResIn rows, while output resources carry the
            // node ID themselves (see OutputResourcesFromNode).
            return _edc.NodeResIns.Where(o => o.NodeID == NodeID).Join(_edc.Resources, n => n.ResID, r => r.ID, (n, r) => r);
        }

        public IQueryable<int> InputResIDFromNode(int NodeID)
        {
            return _edc.NodeResIns.Where(o => o.NodeID == NodeID).Select(o => o.ResID);
        }

        public IQueryable<Resource> ResourcesFromJob(int JobID)
        {
            return _edc.Resources.Where(o => o.JobID == JobID);
        }

        public IQueryable<int> ResIDFromJob(int JobID)
        {
            return ResourcesFromJob(JobID).Select(o => o.ID);
        }

        public IQueryable<Resource> JobResourcesFromType(int JobID, short ResType)
        {
            return _edc.Resources.Where(o => o.JobID == JobID && o.Type == ResType);
        }


        /// <summary>
        /// Pairs a source resource ID with the stamp stored on its dependency row.
        /// </summary>
        public struct SourceStamp
        {
            public int Source;
            public DateTime Stamp;
        }

        public IEnumerable<SourceStamp> ResourceSrcStamp(int ResID)
        {
            // The cast to DateTime expects every matching dependency row to carry a SourceStamp
            // value.
            return _edc.Depends.Where(o => o.Destination == ResID)
                        .Select(x => new SourceStamp {Source = x.Source, Stamp = (DateTime) x.SourceStamp});
        }

        public IQueryable<int> ResourceDesFiles(int ResID)
        {

            return _edc.Depends.Where(o => o.Source == ResID).Select(o => o.Destination);
        }

        public int TopIndexResIn(int NodeID)
        {
            // Highest input slot index for the node. When the node has no input rows, the SQL MAX
            // comes back null, which cannot become an int, so the call throws instead of returning
            // 0.
            return _edc.NodeResIns.Where(o => o.NodeID == NodeID).Max(o => o.Inx);
        }

        public int TopIndexResOut(int NodeID)
        {
            // Same as TopIndexResIn, but for output resources, which carry their own Inx. A node
            // with no outputs throws.
            return _edc.Resources.Where(o => o.NodeID == NodeID).Max(o => o.Inx);
        }


        /// <summary>
        /// 依赖文件：com文件或是ins文件
        /// </summary>
        public int PdfResourceID(int ResID, int nodeID, int jobID)
        {
            // Candidates are the job's resources whose Inx equals the ResID argument.
            IQueryable<Resource> r1 = _edc.Resources.Where(o => o.Inx == ResID && o.JobID == jobID);
            IQueryable<Resource> r2 = r1.Where(res => res.Type == (int) (ResType.OUTPUT_FILE) && res.NodeID == nodeID);

            // An output file produced by the node itself wins. FirstOrDefault runs the query twice
            // here, once for the test and once for the ID.
            if (r2.FirstOrDefault() != null) //输出优先
                return r2.FirstOrDefault().ID;

            // Otherwise, it takes the first candidate that has a dependency whose source resource
            // belongs to the node. Each dependency costs one lookup query.
            foreach (Resource r in r1)
            {
                EntitySet<Depend> s1 = r.Depend_Parents;

                foreach (Depend d in s1)
                {
                    Resource nb = _edc.Resources.Where(o => o.ID == d.Source).FirstOrDefault();

                    if (nb != null && nb.NodeID == nodeID)
                        return r.ID;
                }

            }
            // -1 means no candidate qualified.
            return -1;
        }

        /// <summary>
        /// Retrieve Node By ID
        /// </summary>
        public Node NodeFromID(int NodeID)
        {
            return _edc.Nodes.Where(o => o.ID == NodeID).SingleOrDefault();
        }

        public IEnumerable<Node> NodesFromIDs(IEnumerable<int> IDs)
        {
            // Enumerable.Join reads the whole Nodes table into memory to match the IDs. Output
            // follows the order of IDs, repeats a node for a repeated ID, and skips unknown IDs.
            return IDs.Join(_edc.Nodes, x => x, y => y.ID, (x, y) => y);
        }

        public IQueryable<int> NodeIDsFromJob(int JobID)
        {
            return _edc.Nodes.Where(o => o.JobID == JobID).Select(o => o.ID);
        }

        public IQueryable<Node> NodesFromJob(int JobID)
        {
            return _edc.Nodes.Where(o => o.JobID == JobID);
        }

        /// <summary>
        /// Retrieve Node By Type
        /// </summary>
        public IQueryable<Node> NodesFromType(int nodeType)
        {
            return _edc.Nodes.Where(o => o.NodeType == nodeType);
        }

        public IQueryable<Node> JobNodesFromType(int JobID, short JTPType)
        {
            // Selects the job's nodes whose JTP has the given type, joining JTP.JTPID to
            // Node.JtpID inside a single SQL query.
            return _edc.JTPs.Where(o => o.JTPType == JTPType).Join(_edc.Nodes.Where(o => o.JobID == JobID),
                x => x.JTPID, y => y.JtpID, (x, y) => y);
        }

        public IQueryable<DB.JTP> JTPFromType(int JTPType)
        {
            return _edc.JTPs.Where(o => o.JTPType == JTPType);
        }

        public IQueryable<int> ChildNodeIDs(int NodeID)
        {
            return _edc.NodeChains.Where(o => o.Parent == NodeID).Select(o => o.Child);
        }

        public IQueryable<Node> ChildNodes(int NodeID)
        {
            var cs = ChildNodeIDs(NodeID);

            // The join runs in SQL, so a node with several chain rows to the same parent appears
            // once per row.
            return cs.Join(_edc.Nodes, x => x, y => y.ID, (x, y) => y);
        }

        public IQueryable<int> ParentNodeIDs(int NodeID)
        {
            return _edc.NodeChains.Where(o => o.Child == NodeID).Select(o => o.Parent);
        }

        public IQueryable<Node> ParentNodes(int NodeID)
        {
            var cs = ParentNodeIDs(NodeID);

            return cs.Join(_edc.Nodes, x => x, y => y.ID, (x, y) => y);
        }

        /// <summary>
        /// Retrieve JTP By ID. Return null if search failed.
        /// </summary>
        public DB.JTP JTPFromID(int jtpID)
        {
            return _edc.JTPs.Where(o => o.JTPID == jtpID).SingleOrDefault();
        }

        /// <summary>
        /// 返回一个balance包含的所有JTP的ID。
        /// </summary>
        public IQueryable<int> JTPFromBalanceID(int balanceID)
        {
            return _edc.JTPs.Where(o => o.BalanceID == balanceID).Select(o => o.JTPID);
        }

        /// <summary>
        /// 返回所有的JTP的ID
        /// </summary>
        /// <returns></returns>
        public IQueryable<DB.JTP> AllJTP()
        {
            return _edc.JTPs;
        }


        /// <summary>
        /// Retrieve Proc By ID
        /// </summary>
        public DB.Process ProcessFromID(int ProcID)
        {
            return _edc.Processes.Where(o => o.ProcessID == ProcID).SingleOrDefault();
        }

        public IEnumerable<DB.Process> ProcessesFromIDs(IEnumerable<int> IDs)
        {
            // Like NodesFromIDs: the whole Processes table is read and matched in memory, in the
            // order of IDs.
            return IDs.Join(_edc.Processes, x => x, y => y.ProcessID, (x, y) => y);
        }


        public IQueryable<DB.Process> ProcessesFromParent(int parentProcID)
        {

            return _edc.Processes.Where(o => o.ParentProcID == parentProcID);
        }

        public IQueryable<int> ResourceSourceFiles(int ResID)
        {
            return _edc.Depends.Where(o => o.Destination == ResID).Select(o => o.Source);
        }

        public void AddResource(Resource res)
        {
            // Resource names must be unique, ignoring case. The check runs against the database,
            // so a resource queued but not yet submitted is not seen.
            Resource ret = FetchResource(res.Name);

            if (ret == null)
            {
                _edc.Resources.InsertOnSubmit(res);
            }
            else
            {
                // Thrown when a stored resource already has that name; nothing is queued.
                throw new InvalidOperationException();
            }
        }

        public void AddNode(Node node)
        {
            _edc.Nodes.InsertOnSubmit(node);
        }

        public void AddDepend(int src, int des, DateTime? stamp)
        {
            _edc.Depends.InsertOnSubmit(new Depend {Source = src, Destination = des, SourceStamp = stamp});
        }

        public void addOrUpdateDepend(int src, int des, DateTime? stamp)
        {
            // SingleOrDefault throws if the same source and destination pair is stored more than
            // once.
            Depend d = _edc.Depends.Where(o => o.Source == src && o.Destination == des).SingleOrDefault();

            if (d == null)
            {
                AddDepend(src, des, stamp);
            }
            else
            {
                d.SourceStamp = stamp;
                // The update path submits at once, which also sends every other pending change in
                // this context. The insert path only queues its row.
                SubmitChanges();
            }
        }

        public void AddNodeChain(int parent, int child)
        {
            _edc.NodeChains.InsertOnSubmit(new NodeChain {Parent = parent, Child = child});
        }

        public void AddNodeResIn(int nodeID, int resID, int index, DateTime? resStamp)
        {
            // index is the input slot that TopIndexResIn reports the maximum of.
            _edc.NodeResIns.InsertOnSubmit(new NodeResIn {NodeID = nodeID, ResID = resID, Inx = index, ResStamp = resStamp});
        }

        public void DeleteResource(int ResID)
        {
            var deleteRes = _edc.Resources.Where(o => o.ID == ResID);

            // Enumerating runs the query; each row found is only marked for deletion until
            // SubmitChanges runs.
            foreach (var res in deleteRes)
            {
                _edc.Resources.DeleteOnSubmit(res);
            }
        }

        public void DeleteNode(int NodeID)
        {
            var deleteNodes = _edc.Nodes.Where(o => o.ID == NodeID);

            foreach (var node in deleteNodes)
            {
                _edc.Nodes.DeleteOnSubmit(node);
            }
        }

        public void DeleteDependsFromSrc(int SrcResource)
        {
            var deleteDepends = _edc.Depends.Where(o => o.Source == SrcResource);

            foreach (var d in deleteDepends)
            {
                _edc.Depends.DeleteOnSubmit(d);
            }
        }

        public void DeleteDependsFromDes(int DesResource)
        {
            var deleteDepends = _edc.Depends.Where(o => o.Destination == DesResource);

            foreach (var d in deleteDepends)
            {
                _edc.Depends.DeleteOnSubmit(d);
            }
        }

        public void DeleteChainFromParent(int parentNodeID)
        {
            var deleteNodeChains = _edc.NodeChains.Where(o => o.Parent == parentNodeID);

            foreach (var chain in deleteNodeChains)
            {
                _edc.NodeChains.DeleteOnSubmit(chain);
            }
        }

        public void DeleteChainFromChild(int childNodeID)
        {
            var deleteNodeChains = _edc.NodeChains.Where(o => o.Child == childNodeID);

            foreach (var chain in deleteNodeChains)
            {
                _edc.NodeChains.DeleteOnSubmit(chain);
            }
        }

        public void DeleteNodeResIn(IEnumerable<int> resourceID)
        {
            // The in-memory ID list is joined against the whole NodeResIns table, so all of that
            // table is read once.
            var deleteNodeResIns = resourceID.Join(_edc.NodeResIns, x => x, y => y.ResID, (x, y) => y);

            foreach (var nr in deleteNodeResIns)
            {
                _edc.NodeResIns.DeleteOnSubmit(nr);
            }
        }

        public void DeleteNodeResIn(int resourceID)
        {
            var deleteNodeResIns = _edc.NodeResIns.Where(o => o.ResID == resourceID);

            foreach (var nr in deleteNodeResIns)
            {
                _edc.NodeResIns.DeleteOnSubmit(nr);
            }
        }

        public void DeleteNodeResInByNode(IEnumerable<int> nodeID)
        {
            // Same in-memory join as above, but matching node IDs instead of resource IDs.
            var deleteNodeResIns = nodeID.Join(_edc.NodeResIns, x => x, y => y.NodeID, (x, y) => y);

            foreach (var nr in deleteNodeResIns)
            {
                _edc.NodeResIns.DeleteOnSubmit(nr);
            }
        }

        public void DeleteNodeResInByNode(int nodeID)
        {
            var deleteNodeResIns = _edc.NodeResIns.Where(o => o.NodeID == nodeID);

            foreach (var nr in deleteNodeResIns)
            {
                _edc.NodeResIns.DeleteOnSubmit(nr);
            }
        }

        public void DeleteNodeResIn(int nodeID, int resID)
        {
            var deleteNodeResIns = _edc.NodeResIns.Where(o => o.NodeID == nodeID && o.ResID == resID);

            foreach (var nr in deleteNodeResIns)
            {
                _edc.NodeResIns.DeleteOnSubmit(nr);
            }
        }

        public void AddStoreRes(int jobID, int storeID, int resID, string storedUser, DateTime storedTime, short storedCount)
        {
            _edc.StoreResources.InsertOnSubmit(new StoreResource {JobID = jobID, StoreID=storeID, ResID=resID, StoredUser=storedUser, StoredTime= storedTime, StoredCount=storedCount});
        }

        public void DeleteStoreResByID(IEnumerable<int> ResID)
        {
            foreach(int r in ResID)
            {
                // An id that is not found is skipped.
                StoreResource sr = _edc.StoreResources.Where(o => o.StoreResourceID == r).SingleOrDefault();
                if (sr != null)
                    _edc.StoreResources.DeleteOnSubmit(sr);
            }
        }

        public void DeleteStoreRes(int jobID, int storeID, IEnumerable<int> ResID)
        {
            // Only the store rows for this job and store are read, then matched in memory against
            // ResID by resource ID.
            IEnumerable<StoreResource> deleteStoreResources = ResID.Join(_edc.StoreResources.Where(o =>
                o.JobID == jobID && o.StoreID == storeID), x => x, y => y.ResID, (x, y) => y);

            foreach(StoreResource sr in deleteStoreResources)
            {
                _edc.StoreResources.DeleteOnSubmit(sr);
            }
        }

        public IQueryable<StoreResource> ListStoreRes(int jobID, int storeID)
        {
            return _edc.StoreResources.Where(o => o.JobID == jobID && o.StoreID == storeID);
        }

        public StoreResource FindStoreResByID(int ID)
        {
            return _edc.StoreResources.Where(o => o.StoreResourceID == ID).SingleOrDefault();
        }

        public StoreResource FindStoreRes(int jobID, int storeID, int resID)
        {
            return _edc.StoreResources.Where(o => o.JobID == jobID && o.StoreID == storeID && o.ResID == resID).SingleOrDefault();
        }

        public IQueryable<StoreResource> StoreResFromJob(int JobID)
        {
            return _edc.StoreResources.Where(o => o.JobID == JobID);
        }

        public void AddStore(int jobID, string path, string name, string creator, DateTime createTime, string description, byte index)
        {
            _edc.Stores.InsertOnSubmit(new Store { JobID = jobID, Path = path, Name = name, Creator = creator, CreateTime = createTime, Description = description, Index = index });
        }

        /// <summary>
        /// Counts the job's stores. For example, a job with 3 stores returns 3, which callers can
        /// use as the next store index.
        /// </summary>
        public int GetIndexNumber(int jobID)
        {
            return _edc.Stores.Where(o=>o.JobID == jobID).Count();
        }

        public void DeleteStore(int storeID)
        {
            var deleteStore = _edc.Stores.Where(o => o.StoreID == storeID);

            foreach (var s in deleteStore)
            {
                _edc.Stores.DeleteOnSubmit(s);
            }
        }

        public IQueryable<Store> GetStoreList(int jobID)
        {
            return _edc.Stores.Where(o => o.JobID == jobID);
        }

        public Store FindStoreByName(int jobID, string name)
        {
            return _edc.Stores.Where(o => o.JobID == jobID && o.Name==name).SingleOrDefault();
        }

        public Store FindStoreByID(int storeID)
        {
            return _edc.Stores.Where(o => o.StoreID == storeID).SingleOrDefault();
        }

        public IQueryable<Store> StoresFromJob(int JobID)
        {
            return _edc.Stores.Where(o => o.JobID == JobID);
        }

        public Store NewestStoreFromJob(int JobID)
        {
            // Newest means highest StoreID, so ordering depends on how IDs are assigned. Returns
            // null when the job has no stores.
            return _edc.Stores.Where(o => o.JobID == JobID).OrderByDescending(o => o.StoreID).FirstOrDefault();
        }

        public static DBContext Default()
        {
            // Returns the DBContext registered with ExtPoint.Services, not the thread's Current.
            return ExtPoint.Services.Find<DBContext>();
        }

        public static DBContext NoTrack()
        {
            DBContext ctxt = DBContext.Default();
            // Turning tracking off applies to the shared default instance itself, so every later
            // user of that instance also gets untracked, read-only entities.
            ctxt.Context.ObjectTrackingEnabled = false;
            return ctxt;
        }

        public static TRet AutoCommit<TRet>(Func<DBContext, TRet> call)
        {
            // Hands the call to a new DBTrans, which runs it and performs the commit.
            return new DBTrans().AutoCommit(call);
        }

        public static TRet AutoCommit<TArg, TRet>(TArg arg, Func<DBContext, TArg, TRet> call)
        {
            return new DBTrans().AutoCommit(arg, call);
        }
    }
}
