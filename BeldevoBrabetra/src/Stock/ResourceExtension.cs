/*
 * Extension methods that load, create, wrap, delete and link resource records. Lookups on
 * DBContext return raw Resource rows, and each row is turned into an IResource by the IResResolver
 * that the service-located IResResolverFinder makes for the row's type byte. Deletion runs in a
 * fixed order: the type's resolver cascades first, then pre-delete events fire, node links and the
 * row are queued on DBContext.CurData, and post-delete events fire. Dependencies are Depend rows
 * linking a child to a parent by ID, with the parent's stamp recorded when the link is set.
 */
namespace Beldevo.Brabetra.Stock {
	using System;
    using System.Collections.Generic;
    using System.Data.Linq.Mapping;
    using System.Linq;
    using System.Linq.Expressions;

    using Beldevo.Collections;
    using Beldevo.Brabetra.DB;

	public static class ResourceExtension {
        /// <summary>
        /// Falls back to Version when LastUpdate's year is before 1610; for example, a LastUpdate
        /// of DateTime.MinValue (year 1) returns Version instead.
        /// </summary>
        public static DateTime Stamp<T>(this T obj) where T : IResource {
            DateTime stamp = obj.LastUpdate;
            if (stamp.Year < 1610) stamp = obj.Version;
            return stamp;
        }

        /// <summary>
        /// The row is only added to the context, and the wrapper is cast through object to T. If
        /// the resolver for resType wraps into another type, the cast throws InvalidCastException.
        /// </summary>
        public static T CreateNew<T>(this DBContext obj, byte resType, string resName) where T : IResource, new() {
            var row = new Resource { Type = resType, Name = resName };
            obj.AddResource(row);
            return (T)(object)Resolver(resType).Wrap(row);
        }

        /// <summary>
        /// The lookup is by name only. An existing row keeps its own type and is wrapped by that
        /// type's resolver, so resType matters only when a new row is created.
        /// </summary>
        public static T LoadOrCreate<T>(this DBContext obj, byte resType, string resName) where T : IResource, new() {
            var row = obj.ResourceFromName(resName);
            if (row == null) return CreateNew<T>(obj, resType, resName);
            return (T)(object)Resolver(row.Type).Wrap(row);
        }

        /// <summary>
        /// A null row maps to null instead of reaching the resolver.
        /// </summary>
        public static IResource WrapRes(this Resource res) {
            if (res == null) return null;
            return Resolver(res.Type).Wrap(res);
        }

        public static int NodeID<T>(this T obj) where T : IResource { return obj.DBRow.NodeID; }
        public static JobClass Job<T>(this T obj) where T : IResource { return new JobClass(obj.DBRow.Job); }
        public static int JobID<T>(this T obj) where T : IResource { return obj.DBRow.JobID; }
        public static void SetJobID<T>(this T obj, int jobID) where T : IResource { obj.DBRow.JobID = jobID; }


        /// <summary>Finder of IResResolver.</summary>
        public static IResResolverFinder Finder() {
            return ExtPoint.Services.Find<IResResolverFinder>();
        }

        public static KeyedCache<int, IResResolver> FinderCache() {
            return Finder().LocalCache();
        }

        public static IResResolver Resolver(byte resType) {
            return Finder().Make(resType);
        }

        public static IResResolver ResResolver(this Resource res) {
            return Resolver(res.Type);
        }

        public static IResResolver Resolver(this IResource res) {
            return Resolver(res.ResType);
        }

        /// <summary>
        /// Gets the resolver cache once and reuses it for every element instead of going through
        /// Finder per row. The result is lazy, and null rows yield null entries.
        /// </summary>
        public static IEnumerable<IResource> WrapRes(this IEnumerable<Resource> res) {
            var cache = FinderCache();
            return res.Select(o => o == null ? null : cache.Make(o.Type).Wrap(o));
        }


        /// <summary>Load a resource from db, return null if not exist.</summary>
        public static IResource TryLoad(this DBContext obj, int resID) {
            var row = obj.ResourceFromID(resID);
            if (row == null) return null;
            return Resolver(row.Type).Wrap(row);
        }

        /// <summary>
        /// True while ID is still 0. IsLoaded is just its negation, so a row with a nonzero ID
        /// counts as loaded.
        /// </summary>
        public static bool IsCreated(this IResource obj) {
            return obj.ID == 0;
        }

        public static bool IsLoaded(this IResource obj) {
            return !obj.IsCreated();
        }

        /// <summary>Load a resource from db.</summary>
        public static IResource Load(this DBContext  obj, int resID) {
            var row = obj.ResourceFromID(resID);
            if (row == null) throw new EResourceMissing(resID);
            return Resolver(row.Type).Wrap(row);
        }

        /// <summary>
        /// Lazy, so each ID is fetched only when enumerated. A missing ID throws EResourceMissing
        /// at that element, not when this method is called.
        /// </summary>
        public static IEnumerable<IResource> Load(this DBContext obj, IEnumerable<int> IDs) {
            return IDs.Select(id => obj.Load(id));
        }

        public static IResource TryLoadByName(this DBContext obj, string resName) {
            var row = obj.ResourceFromName(resName);
            if (row == null) return null;
            return Resolver(row.Type).Wrap(row);
        }

        public static IResource LoadByName(this DBContext obj, string resName) {
            var row = obj.ResourceFromName(resName);
            if (row == null) throw new EResourceMissing(resName);
            return Resolver(row.Type).Wrap(row);
        }

        /// <summary>
        /// The resolver is fetched once before the query is built. Wrap runs in the final
        /// projection, so it is applied per row as results are read.
        /// </summary>
        public static IQueryable<IResource> LoadByType(this DBContext obj, byte resType) {
            var resolver = Resolver(resType);
            return obj.ResourceFromType(resType).Select(o => resolver.Wrap(o));
        }

        public static IQueryable<T> LoadByType<T>(this DBContext obj, byte resType) where T : IResource {
            return obj.LoadByType(resType).Select(o => (T)o);
        }

        public static IResource CreateNew(this DBContext obj, byte resType, string resName) {
            var row = new Resource { Type = resType, Name = resName };
            obj.AddResource(row);
            return Resolver(resType).Wrap(row);
        }

        public static IResource LoadOrCreate(this DBContext obj, byte resType, string resName) {
            var row = obj.ResourceFromName(resName);
            if (row == null) return CreateNew(obj, resType, resName);
            return Resolver(row.Type).Wrap(row);
        }

        /// <summary>
        /// Same as the shorter overload, but fills job, node, index and status on the new row
        /// before it is added.
        /// </summary>
        public static IResource CreateNew(this DBContext obj, byte resType, string resName
            , int jobID, int nodeID, int inx, int status
        ) {
            var row = new Resource
            {
                Type = resType,
                Name = resName,
                JobID = jobID,
                NodeID = nodeID,
                Inx = inx,
                Status = status,
            };
            obj.AddResource(row);
            return Resolver(resType).Wrap(row);
        }

        /// <summary>
        /// These extra values are used only when no row has that name; an existing row is returned
        /// unchanged.
        /// </summary>
        public static IResource LoadOrCreate(this DBContext obj, byte resType, string resName
            , int jobID, int nodeID, int inx, int status
        ) {
            var row = obj.ResourceFromName(resName);
            if (row == null) return CreateNew(obj, resType, resName, jobID, nodeID, inx, status);
            return Resolver(row.Type).Wrap(row);
        }


    #region Operations
        /// <summary>Caution: Extra copying.</summary>
        public static IEnumerable<IResource> MassWrap(this IEnumerable<ResBox> res) {
            return res.Select(o => o.DBRow).WrapRes();
        }

        /// <summary>
        /// Inner join on ID. IDs with no matching box drop out, and an ID listed twice yields the
        /// same box twice.
        /// </summary>
        public static IQueryable<ResBox> JoinResource(this IQueryable<int> resID, IQueryable<ResBox> res) {
            return resID.Join(res, o => o, r => r.ID, (o, r) => r);
        }

        /// <summary>
        /// Projection of a Resource row that keeps the row itself plus copies of its key columns,
        /// so queries can filter or join on them.
        /// </summary>
        public class ResBox : IEquatable<ResBox> {
            public int ID;
            public byte ResType;
            public int JobID;
            public int NodeID;
            public int Index;
            public long? Stamp;

            public Resource DBRow { get; set; }

            /// <summary>
            /// Hash uses ID while equality compares DBRow references. Boxes wrapping the same row
            /// therefore hash alike and compare equal.
            /// </summary>
            public override int GetHashCode() { return ID; }
            public override bool Equals(object obj) {
                if (object.ReferenceEquals(this, obj)) return true;
                var res = obj as ResBox;
                if (res == null) return false;
                return Equals(res);
            }
            public bool Equals(ResBox res) { return res.DBRow == DBRow; }
        }

        /// <summary>
        /// Built from the context's Resources table, so it stays composable as a query until
        /// enumerated.
        /// </summary>
        public static IQueryable<ResBox> Resources(this DBContext obj) {
            return obj.Context.Resources.Select(
                 o => new ResBox {
                     DBRow     = o,
                     ID        = o.ID,
                     ResType   = o.Type,
                     JobID     = o.JobID,
                     NodeID    = o.NodeID,
                     Index     = o.Inx,
                     Stamp     = o.UpdateStamp,
                 }
            );
        }

        public static bool ResExist(this DBContext obj, int resID) {
            // True only when exactly one row has this ID; zero matches give false.
            return (from r in obj.Context.Resources where r.ID == resID select r).Count() == 1;
        }

        public static IEnumerable<T> ResExist<T>(this DBContext obj, IEnumerable<T> res, Func<T, int> getID) {
            // Lazy, and issues one existence query per element as it is enumerated.
            return res.Where(o => obj.ResExist(getID(o)));
        }

        public static T LoadByName<T>(this DBContext obj, string resName) where T : IResource {
            return (T)(object)obj.LoadByName(resName);
        }

        public static T TryLoadByName<T>(this DBContext obj, string resName) where T : IResource {
            return (T)(object)obj.TryLoadByName(resName);
        }

        public static bool BreakDepend<T>(this T obj, T resDependOn) where T : IResource {
            return obj.Resolver().BreakDepend(obj.DBRow, resDependOn.DBRow);
        }

        public static IEnumerable<IResource> DependBy<T>(this T obj) where T : IResource {
            return obj.DBRow.ResDependBy().WrapRes();
        }

        /// <summary>
        /// Walks the dependents recursively and merges the direct ones with their subtrees.
        /// Distinct drops resources reached along several paths, using IResource's equality. This
        /// relies on the graph having no cycles, since a cycle would recurse without end.
        /// </summary>
        public static IEnumerable<IResource> DependByTree<T>(this T obj) where T : IResource {
            var children = obj.DependBy();
            return children.Concat(children.SelectMany(o => o.DependByTree())).Distinct();
        }

        public static IEnumerable<IResource> DependOn<T>(this T obj) where T : IResource {
            return obj.DBRow.ResDependOn().WrapRes();
        }

        public static IEnumerable<IResource> DependOnTree<T>(this T obj) where T : IResource {
            var parents = obj.DependOn();
            return parents.Concat(parents.SelectMany(o => o.DependOnTree())).Distinct();
        }

        /// <summary>
        /// Keeps only the ancestors that depend on nothing themselves. For example, if A depends on
        /// B and B depends on C, then DependRoots(A) yields C.
        /// </summary>
        public static IEnumerable<IResource> DependRoots<T>(this T obj) where T : IResource {
            return obj.DependOnTree()
                .Where(o => !o.DependOn().Any())
            ;
        }
    #endregion

    #region Operation Utils
        /// <summary>
        /// Queued on DBContext.CurData, whichever context the row came from, and applied only when
        /// that context submits changes.
        /// </summary>
        public static void RemoveRef(this NodeResIn obj) {
            var dataCtx = DBContext.CurData;
            dataCtx.NodeResIns.DeleteOnSubmit(obj);
        }

        public static void RemoveRef<T>(this T obj) where T : IEnumerable<NodeResIn> {
            var dataCtx = DBContext.CurData;
            dataCtx.NodeResIns.DeleteAllOnSubmit(obj);
        }

        /// <summary>
        /// Pre-delete handlers see the row before anything is queued. Its node links are queued for
        /// deletion before the row itself, and post-delete handlers run after both are queued.
        /// </summary>
        private static void DoDelete(Resource res) {
            var evnt = ExtPoint.Services.Events();
            evnt.Fire(res, new ResourcePreDeleteArgs { Resource = res });
            res.NodeResIns.RemoveRef();
            DBContext.CurData.Resources.DeleteOnSubmit(res);
            evnt.Fire(res, new ResourcePostDeleteArgs { Resource = res });
        }


        /// <summary>Delete a resource from db.</summary>
        public static void ChainDeleteRow(this Resource res, KeyedCache<int, IResResolver> cache) {
            // The callback recurses with the same cache, so any rows the resolver deletes through
            // it are chain-deleted the same way.
            Action<Resource> delCall = o => o.ChainDeleteRow(cache);
            ChainDeleteRow(res, delCall, cache);
        }

        public static void ChainDeleteRow(this Resource res
            , Action<Resource> delCall, KeyedCache<int, IResResolver> cache
        ) {
            // The resolver for the row's type runs its cascade first and can fill Defered and
            // Flaws on this context. The row itself is queued only afterwards.
            var ctx = new DeleteContext<Resource> { DelCall = delCall };
            cache.Make(res.Type).ChainDelete(res, ctx);
            DoDelete(res);
            // A deferred action runs after the row is queued. Recorded flaws raise EDeleteFlawed
            // even though the deletion is already queued.
            if (ctx.Defered != null) ctx.Defered();
            if (ctx.Flaws != null) throw new EDeleteFlawed(ctx.Flaws);
        }

        public static void ChainDeleteRow(this Resource res) {
            res.ChainDeleteRow(FinderCache());
        }

        public static void ChainDelete<T>(this T obj) where T : IResource {
            obj.DBRow.ChainDeleteRow();
        }

        public static void DeleteRow(this Resource res, KeyedCache<int, IResResolver> cache) {
            // For each dependent, its own resolver is asked to break the link to res. If it
            // refuses, the dependent is deleted first, recursively. For example, if B depends on A
            // and B's resolver returns false, B and its dependents are deleted before A. ToList
            // snapshots the dependents because breaking or deleting changes the collection during
            // the loop.
            var depend = res.ResDependBy();
            foreach (var r in depend.ToList()) {
                var resver = cache.Make(r.Type);
                if (!resver.BreakDepend(r, res)) {
                    r.DeleteRow(cache);
                }
            }
            // Passing DeleteRow as the callback means rows deleted by the resolver's cascade also
            // clear their own dependents first.
            Action<Resource> delCall = o => o.DeleteRow(cache);
            res.ChainDeleteRow(delCall, cache);
        }

        /// <summary>
        /// Shares one resolver cache across all rows.
        /// </summary>
        public static void DeleteRow(this IEnumerable<Resource> res) {
            var cache = FinderCache();
            foreach (var r in res) r.DeleteRow(cache);
        }

        public static void DeleteRow(this Resource res) {
            res.DeleteRow(FinderCache());
        }

        public static void Delete<T>(this T obj) where T : IResource {
            obj.DBRow.DeleteRow();
        }

        public static void Delete<T>(this DBContext obj, T res) where T : IResource {
            res.DBRow.DeleteRow();
        }
    #endregion

    #region DependResource
        public static IEnumerable<ResWithStamp> Parents(this Resource res) {
            // Pairs each parent ID with the stamp recorded when the link was set, which can be
            // compared with the parent's current Stamp.
            return res.Depend_Parents.Select(o => new ResWithStamp { ResID = o.Source, Stamp = o.SourceStamp });
        }

        /// <summary>
        /// Returns child IDs only, read from Destination without loading the child rows.
        /// </summary>
        public static IEnumerable<int> Children(this Resource res) {
            return res.Depend_Children.Select(o => o.Destination);
        }


        public static IEnumerable<Resource> ResDependOn(this Resource res) {
            return res.Depend_Parents.Select(d => d.Resource_Parent);
        }

        public static IEnumerable<Resource> ResDependOnTree(this Resource res) {
            var parents = res.ResDependOn();
            // Same recursive walk as DependOnTree, but on raw rows: direct parents plus their
            // ancestors, with duplicates removed by Distinct.
            return parents.Concat(parents.SelectMany(d => d.ResDependOnTree())).Distinct();
        }

        public static IEnumerable<Resource> ResDependBy(this Resource res) {
            return res.Depend_Children.Select(d => d.Resource_Child);
        }

        public static IEnumerable<Resource> ResDependByTree(this Resource res) {
            var children = res.ResDependBy();
            return children.Concat(children.SelectMany(d => d.ResDependByTree())).Distinct();
        }


        /// <summary>
        /// Handles four cases. With no link and no resource, nothing happens. With no link, a new
        /// one is created and then filled. With a link but no resource, the link is removed. With
        /// both, the link is repointed to res and its stamp refreshed.
        /// </summary>
        public static void UpdateDepend<T>(this Resource obj, Depend dep, T res) where T : IResource {
            if (dep == null) {
                if (res == null) return;
                dep = obj.AddDependOn();
            }
            else if (res == null) { obj.RemoveDependOn(dep); return; }
            dep.Resource_Parent = res.DBRow;
            dep.SourceStamp = res.Stamp();
        }

        public static void UpdateDepend(this Resource obj, Depend dep, IResource res) {
            obj.UpdateDepend<IResource>(dep, res);
        }


        public static void AddDependOn<T1, T2>(this T1 obj, T2 depend)
        where T1 : IResource where T2 : IResource
        {
            obj.AddDependOn(depend.ID, depend.Stamp());
        }

        /// <summary>
        /// Reuses the existing link with this source when there is one, so each parent appears at
        /// most once; only its stamp is updated.
        /// </summary>
        public static void AddDependOn<T>(this T obj, int depend, DateTime? srcStamp) where T : IResource {
            var row = obj.DBRow;
            var dep = row.Depend_Parents.FirstOrDefault(d => d.Source == depend)
                   ?? row.AddDependOn();
            dep.Source = depend;
            dep.SourceStamp = srcStamp;
        }


        public static void SetDependOn<T1, T2>(this T1 obj, T2 depend)
        where T1 : IResource where T2 : IResource
        {
            obj.SetDependOn(depend.ID, depend.Stamp());
        }

        public static void SetDependOn<T>(this T obj, int depend, DateTime? srcStamp) where T : IResource {
            obj.SetDependOn(new[] { new ResWithStamp { ResID = depend, Stamp = srcStamp } });
        }

        public static void SetDependOn<T>(this T obj, IEnumerable<ResWithStamp> res) where T : IResource {
            // ToDictionary throws ArgumentException if the input repeats a ResID. For example,
            // with current parents {1,2} and input {2,3}, link 1 is detached, link 2 gets the new
            // stamp and link 3 is added.
            var map = res.ToDictionary(o => o.ResID, o => o.Stamp);
            var row = obj.DBRow;
            var dels = row.Depend_Parents.Where(o => !map.ContainsKey(o.Source));
            // Snapshot taken because clearing both ends removes the link from Depend_Parents
            // during the loop.
            foreach (var d in dels.ToList()) {
                d.Resource_Child = null;
                d.Resource_Parent = null;
            }
            foreach (var kv in map) obj.AddDependOn(kv.Key, kv.Value);
        }


        public static bool RemoveDependOn(this Resource obj, Depend dep) {
            // Detaches the link only when obj is its child. Otherwise it returns false and leaves
            // the link untouched.
            if (dep.Resource_Child == obj) {
                dep.Resource_Child = null;
                dep.Resource_Parent = null;
                return true;
            }
            return false;
        }

        public static bool RemoveDependOn(this Resource obj, Resource res) {
            // Only the first link to res is detached, and false means obj had no such parent.
            var dep = obj.Depend_Parents.FirstOrDefault(d => d.Resource_Parent == res);
            if (dep != null) {
                dep.Resource_Child = null;
                dep.Resource_Parent = null;
                return true;
            }
            return false;
        }

        public static void ClearDependOn(this Resource obj) {
            // Snapshot taken because detaching each link changes Depend_Parents while it is being
            // iterated.
            foreach (var d in obj.Depend_Parents.ToList()) {
                d.Resource_Child = null;
                d.Resource_Parent = null;
            }
        }
    #endregion DependResource
	}
}
