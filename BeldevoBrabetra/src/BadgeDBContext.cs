/*
 * Wraps a LINQ to SQL data context in a per-thread scope. Constructing an instance makes it the
 * thread's Current and remembers what it replaces, and Dispose puts that back, so nested contexts
 * must be disposed in reverse order of creation. The static CurData reaches the innermost
 * context's data context, the query helpers filter its tables, and both submit methods rethrow any
 * failure as ElecrocDataException.
 */
using System;
using System.Linq;
using System.Data.Linq;
using System.IO;
using System.Data;
using Beldevo.Collections;

namespace Beldevo.Brabetra
{
    /// <summary>
    /// 数据上下文对象
    /// </summary>
    public class BadgeDBContext : IDisposable
    {
        private Beldevo.Brabetra.DB.BadgeDBDataContext _bdc;

        /// <summary>
        /// Each thread has its own slot, which starts as null, so a context created on one thread
        /// is never Current on another.
        /// </summary>
        [ThreadStatic]
        private static BadgeDBContext _context;
        private BadgeDBContext Saved { get; set; }
        public static BadgeDBContext Current { get { return _context; } private set { _context = value; } }
        /// <summary>
        /// Throws NullReferenceException when no context is current on the calling thread.
        /// </summary>
        public static Beldevo.Brabetra.DB.BadgeDBDataContext CurData { get { return Beldevo.Brabetra.BadgeDBContext.Current.Context; } }

        /// <summary>
        /// 构造，同时建立一个session
        /// </summary>
        /// <param name="connection">数据库连接</param>
        public BadgeDBContext(string connection)
        {
            _bdc = new Beldevo.Brabetra.DB.BadgeDBDataContext(connection);
            // Stores the previous Current, possibly null, so Dispose can restore it.
            Saved = Current;
            Current = this;
        }

        /// <summary>
        /// 构造，同时重用上下文的连接串建立一个session
        /// </summary>
        /// <param name="outer">只需要有连接串属性就可以了</param>
        public BadgeDBContext(BadgeDBContext outer)
        {
            // Passes the outer context's connection object rather than a string, so both data
            // contexts share one connection.
            _bdc = new Beldevo.Brabetra.DB.BadgeDBDataContext(outer.Context.Connection);
            // Here Saved is outer, not the previous Current, so disposing this instance makes
            // outer current even if another context was current before.
            Saved = outer;
            Current = this;
        }

        public void Dispose()
        {
            // Restoring Current comes first, so the thread no longer points at this context once
            // its data context is disposed.
            Current = Saved;
            _bdc.Dispose();
        }

        public DB.BadgeDBDataContext Context { get { return _bdc; } }

        /// <summary>
        /// SQL日志输出的目的地
        /// </summary>
        public TextWriter SQLog
        {
            get { return Context.Log; }
            set { Context.Log = value; }
        }

        /// <summary>
        /// 提交对象改变到数据库
        /// </summary>
        public void SubmitChanges()
        {
            // Every exception, including concurrency conflicts, is wrapped, with the original
            // passed to the new exception.
            try { _bdc.SubmitChanges(); }
            catch (Exception x) { throw new ElecrocDataException(x); }
        }


        /// <summary>
        /// 提交对象改变到数据库
        /// </summary>
        /// <param name="failureMode">并发时的冲突解决方案</param>
        public void SubmitChanges(ConflictMode failureMode)
        {
            try { _bdc.SubmitChanges(failureMode); }
            catch (Exception x) { throw new ElecrocDataException(x); }
        }
        
    /// <summary>
    /// 返回指定类型的所有用户
    /// </summary>
    /// <param name="userType">指定的用户类型</param>
    /// <returns>返回的用户</returns>
    public IQueryable<DB.Users> UsersOfUserType(int userType) { return _bdc.Users.Where(x => x.Type == userType); }
    /// <summary>
    /// 返回指定昵称的一个用户
    /// </summary>
    /// <param name="name">指定的用户昵称</param>
    /// <returns>返回的用户</returns>
    public DB.Users UserOfName(string name) { return _bdc.Users.Where(x => x.Name == name).SingleOrDefault(); }
    /// <summary>
    /// 返回指定ID的一个胸卡
    /// </summary>
    /// <param name="id">指定的胸卡ID</param>
    /// <returns>返回的胸卡</returns>
    public DB.Badges BadgeOfID(int id) { return _bdc.Badges.Where(x => x.ID == id).SingleOrDefault(); }
    /// <summary>
    /// The query is deferred and runs against the database only when enumerated, so that must
    /// happen before this context is disposed.
    /// </summary>
    public IQueryable<DB.BadgeUseRecords> BadgeUseRecordsOfSid(int sid) { return _bdc.BadgeUseRecords.Where(x => x.SID == sid); }
    /// <summary>
    /// 返回指定用户关联的持卡情况
    /// </summary>
    /// <param name="userID">指定的用户</param>
    /// <returns>返回的持卡情况</returns>
    public IQueryable<DB.BadgeUserRelation> BadgeUserRelationsOfUserID(int userID) { return _bdc.BadgeUserRelation.Where(x => x.UserID == userID); }

        /// <summary>
        /// 返回默认的本地数据连接，并且绑定到当前线程
        /// </summary>
        /// <returns></returns>
        public static BadgeDBContext Default()
        {
            return ExtPoint.Services.Find<BadgeDBContext>();
        }
        /// <summary>
        /// 返回默认的本地数据连接，但不跟踪对象改变
        /// </summary>
        /// <returns></returns>
        public static BadgeDBContext NoTrack()
        {
            BadgeDBContext x = Default();
            // LINQ to SQL accepts this only before the data context has run a query, and
            // SubmitChanges fails once tracking is off.
            x.Context.ObjectTrackingEnabled = false;
            return x;
        }

        public struct SourceStamp
        {
            public int Source;
            public DateTime Stamp;
        }
    }
}
