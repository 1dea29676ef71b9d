/*
 * Implements IWrapperJTP over the database and a shared IIntKeyCache<JTPClass> looked up through
 * ExtPoint.Services. Most methods return 0 on success and a small nonzero code for each failure,
 * passing data back through out parameters. JTPStatus is used as a bit field: PreStartJTP moves a
 * JTP that has 128 set and 64 clear to 192, PostStartJTP turns 192 into 128 or 0, PostStopJTP sets
 * 128, and ReportJTPStatus changes only the low two bits while 128 is clear. Several write methods
 * also patch the cached JTPClass so that it matches the row.
 */
using System;
using System.Collections.Generic;
using Beldevo.Brabetra.JTP;
using System.Data;
using Elecroc.Cache;
using System.Linq;
using Beldevo.Brabetra.DB;
using System.Data.Linq;
using Beldevo.Collections;

namespace Beldevo.Brabetra.JTP { 
public class WrapperJTP : IWrapperJTP
{
    /// <summary>
    /// Inserts a JTP row with fixed Users and zeroed balance fields, then caches the wrapped row
    /// under its new ID. If the insert throws, it returns 1 with jtpID 0. For types 167 through 199
    /// it returns the number of rows sharing that type when more than one does; every other success
    /// returns 0.
    /// </summary>
    public int AddJTP(string name, byte type, string ver, string machine, Guid workClsID, byte status, string xmlName, string xmlPath, string error, string units, out int jtpID)
    {
        int nFuzzyResult = 0;
        using (DBContext db = DBContext.Default())
        {
            DB.JTP jtp = new DB.JTP
            {
                JTPName = name,
                JTPType = type,
                JTPVersion = ver,
                MachineName = machine,
                WorkCLSID = workClsID,
                JTPStatus = status,
                XMLName = xmlName,
                XMLLoc = xmlPath,
                ErrDes = error,
                UnitDes = units,
                Users = "administrator=7",
                usebalance = 0,
                BalanceID=0
            };
            db.Context.JTPs.InsertOnSubmit(jtp);
            try { db.SubmitChanges(); }
            catch { jtpID = 0; return 1; } // insert into JTP fail
            // The ID is read only after SubmitChanges, once the inserted row carries its ID.
            jtpID = jtp.JTPID;

            // 更新Cache
            IIntKeyCache<JTPClass> jtpCache = ExtPoint.Services.Find<IIntKeyCache<JTPClass>>();
            jtpCache.Add(jtpID, JTPExtension.WrapJTP(jtp));

            // Example: adding a type 180 JTP when two rows already have type 180 gives a count of
            // 3, which is returned instead of 0.
            if (type > 166 && type < 200)
            {
                var jtps = from c in db.Context.JTPs where c.JTPType == type select c;
                if(jtps.Count() > 1)
                    nFuzzyResult = jtps.Count();
            }
        }

        return nFuzzyResult;
    }

    /// <summary>
    /// Runs two separate AutoSubmit steps. The first resets UseBalance and BalanceID to 0, in both
    /// the loaded copy and the cached copy, for each ID returned by JTPFromBalanceID(JTPID). The
    /// second deletes the JTP row and removes its cache entry. Returns 1 if no row has that ID,
    /// otherwise 0; the first step runs even when the ID does not exist.
    /// </summary>
    public int DelJTP(int JTPID)
    {
        // 更新Cache
        IIntKeyCache<JTPClass> jtpCache = ExtPoint.Services.Find<IIntKeyCache<JTPClass>>();

        // update cache
        DBExtension.AutoSubmit(DBTrans.RepeatableRead(), db =>
        {
            var jtpsInDB = db.JTPFromBalanceID(JTPID);
            foreach (var i in jtpsInDB)
            {
                // get from DB first
                JTPClass jtpDB = JTPExtension.TryLoadJTP(db, i);
                if (jtpDB != null)
                {
                    jtpDB.UseBalance = 0;
                    jtpDB.BalanceID = 0;
                }

                JTPClass jtp = jtpCache.Get(i);
                if (jtp != null)
                {
                    jtp.UseBalance = 0;
                    jtp.BalanceID = 0;
                }
            }
        });


        return DBExtension.AutoSubmit(DBTrans.Snapshot(), db =>
        {
            DB.JTP jtp = db.JTPFromID(JTPID);
            if (jtp == null) return 1; // no such jtp
            db.Context.JTPs.DeleteOnSubmit(jtp);
            jtpCache.Remove(JTPID);
            return 0;
        });

    }

    /// <summary>
    /// Joins all JTP IDs in descending order, each followed by '|', and then appends one more '|'.
    /// Example: IDs 3 and 7 give "7|3||", and an empty table gives "|".
    /// </summary>
    public string GetAllJTPID()
    {
        string id;
        using (DBContext db = DBContext.Default())
        {
            var stringIDs = from o in db.Context.JTPs orderby o.JTPID descending select o.JTPID;
            id = stringIDs.AsEnumerable().Aggregate("", (s, i) => s + i + '|') + '|';
        }
        return id;
    }

    /// <summary>
    /// Reads only from the database, never from the cache. An unknown ID returns 1 with every out
    /// value nulled or zeroed; otherwise it returns 0.
    /// </summary>
    public int GetJTPInfo(int JTPID, out string name, out byte type, out string ver, out string machine, out byte status, out string error, out string units, out int nUseBalance, out int nBalanceID)
    {
        using (DBContext jtpContext = DBContext.Default())
        {
            JTPClass jtpInDB = JTPExtension.TryLoadJTP(jtpContext, JTPID);
            if (jtpInDB == null)
            {
                name = null;
                type = 0;
                ver = null;
                machine = null;
                status = 0;
                error = units = null;
                nUseBalance = nBalanceID = 0;
                return 1;
            }

            name = jtpInDB.JTPName;
            type = jtpInDB.JTPType;
            ver = jtpInDB.JTPVersion;
            machine = jtpInDB.MachineName;
            status = jtpInDB.JTPStatus;
            error = jtpInDB.ErrDes;
            units = jtpInDB.UnitDes;
            nUseBalance = jtpInDB.UseBalance;
            nBalanceID = jtpInDB.BalanceID;

            return 0;
        }
    }

    /// <summary>
    /// Gives the same outputs as GetJTPInfo but tries the cache first. On a miss it loads the JTP
    /// from the database and adds it to the cache. An ID absent from both returns 1 and nothing is
    /// cached.
    /// </summary>
    public int GetJTPInfoEx(int JTPID, out string name, out byte type, out string ver, out string machine, out byte status, out string error, out string units, out int nUseBalance, out int nBalanceID)
    {
        IIntKeyCache<JTPClass> jtpCache = ExtPoint.Services.Find<IIntKeyCache<JTPClass>>();
        JTPClass jtpInCache = jtpCache.Get(JTPID);
        if (jtpInCache == null)
        {
            using (DBContext jtpContext = DBContext.Default())
            { 
                jtpInCache = JTPExtension.TryLoadJTP(jtpContext, JTPID);
            }

            if (jtpInCache == null)
            {
                name = null;
                type = 0;
                ver = null;
                machine = null;
                status = 0;
                error = units = null;
                nUseBalance = nBalanceID = 0;
                return 1;
            }

            // update JTPCache
            ExtPoint.Services.Find<IIntKeyCache<JTPClass>>().Add(JTPID, jtpInCache);
        }
        name = jtpInCache.JTPName;
        type = jtpInCache.JTPType;
        ver = jtpInCache.JTPVersion;
        machine = jtpInCache.MachineName;
        status = jtpInCache.JTPStatus;
        error = jtpInCache.ErrDes;
        units = jtpInCache.UnitDes;
        nUseBalance = jtpInCache.UseBalance;
        nBalanceID = jtpInCache.BalanceID;
        return 0;
    }

    /// <summary>
    /// Under RepeatableRead, requires bit 128 set and bit 64 clear, then writes 192 (128 plus 64)
    /// and returns the machine name and class ID. Failures thrown as WrapperDBError come back as
    /// their Code. Example: status 128 succeeds and becomes 192; status 192 returns 3; status 0
    /// returns 2.
    /// </summary>
    public int PreStartJTP(int JTPID, out string machine, out Guid workClsID)
    {
        try
        {
            JTPClass jtpInCache = ServiceHubExtension.Find<IIntKeyCache<JTPClass>>(ExtPoint.Services).Get(JTPID);

            // redirect to DB
            var tuple = DBExtension.AutoCommit(DBTrans.RepeatableRead(), db =>
            {
                JTPClass jtp = JTPExtension.TryLoadJTP(db, JTPID);
                if (jtp == null) throw new WrapperDBError(1); // no such jtp
                if ((jtp.JTPStatus & 128) == 0) throw new WrapperDBError(2); // invalid status
                if ((jtp.JTPStatus & 64) != 0) throw new WrapperDBError(3); // invalid status

                jtp.JTPStatus = 192; // offer and busy
                db.SubmitChanges(); // this may throw if there's write conflict

                if (jtpInCache != null) jtpInCache.JTPStatus = 192; // make sure the cache is synched if write succeeded

                return Tuple.Create(jtp.MachineName, jtp.WorkCLSID);
            });

            machine = tuple.Item1;
            workClsID = tuple.Item2;
            return 0;
        }
        catch (WrapperDBError e)
        {
            machine = null;
            workClsID = Guid.Empty;
            return e.Code;
        }
    }

    /// <summary>
    /// Accepts only an exact status of 192, as left by PreStartJTP; it returns 2 for any other
    /// status and 1 for an unknown ID. A succeed of 0 clears the status to 0, and any other value
    /// leaves 128. The cached copy, if there is one, is set the same way only when the database
    /// step returned 0.
    /// </summary>
    public int PostStartJTP(int JTPID, byte succeed)
    {
        int rt=DBExtension.AutoSubmit(DBTrans.RepeatableRead(), db =>
        {

            JTPClass jtp = JTPExtension.TryLoadJTP(db, JTPID);
            if (jtp == null) return 1; // no such jtp
            if (jtp.JTPStatus != 192) return 2; // busy is not in status

            if (succeed == 0)
            {
                jtp.JTPStatus = 0; // remove both busy and offer mask
            }
            else
            {
                jtp.JTPStatus = 128; // remove busy bit, set offer
            }

            return 0;
        });

        if (rt == 0)
        {
            JTPClass jtpInCache = ServiceHubExtension.Find<IIntKeyCache<JTPClass>>(ExtPoint.Services).Get(JTPID);
            if (jtpInCache == null) return rt;
            if (succeed == 0)
            {
                jtpInCache.JTPStatus = 0; // remove both busy and offer mask
            }
            else
            {
                jtpInCache.JTPStatus = 128; // remove busy bit, set offer
            }
        }
        return rt;
    }

    /// <summary>
    /// Puts the JTP back to status 128 with an empty error text. It returns 2 if bit 128 is already
    /// set, so only a status with that bit clear is accepted, such as the 0 left by PostStartJTP
    /// with succeed 0. The cache entry is read before the transaction and updated only when the
    /// result is 0.
    /// </summary>
    public int PostStopJTP(int JTPID)
    {
        JTPClass jtpInCache = ServiceHubExtension.Find<IIntKeyCache<JTPClass>>(ExtPoint.Services).Get(JTPID);

        // redirect to DB
        int rt = DBExtension.AutoSubmit(DBTrans.RepeatableRead(), db =>
        {
            JTPClass jtp = JTPExtension.TryLoadJTP(db, JTPID);
            if (jtp == null) return 1; // no such jtp
            if ((jtp.JTPStatus & 128) != 0) return 2; // already in offer status

            jtp.JTPStatus = 128;
            jtp.ErrDes = string.Empty;

            return 0;
        });

        // Update Cache
        if (rt == 0 && jtpInCache != null)
        {
            jtpInCache.JTPStatus = 128;
            jtpInCache.ErrDes = string.Empty;
        }
        return rt;
    }

    /// <summary>
    /// Accepts status values 0 to 3 only, returning 2 otherwise, and returns 3 for a JTP with bit
    /// 128 set. Only the database row changes here; the cache is not updated.
    /// </summary>
    public int ReportJTPStatus(int JTPID, byte status, string error)
    {
        if (status > 3) return 2;

        // redirect to DB
        int rt = DBExtension.AutoSubmit(DBTrans.RepeatableRead(), db =>
        {
            JTPClass jtp = JTPExtension.TryLoadJTP(db, JTPID);
            if (jtp == null) return 1; // no such jtp
            if ((jtp.JTPStatus & 128) != 0) return 3; // offer is in status

            // 252 keeps the upper six bits and the new value fills the low two. Example: stored 5
            // with status 2 gives 252 & 5 = 4, then 4 | 2 = 6.
            jtp.JTPStatus = (byte)(252 & jtp.JTPStatus | status);
            jtp.ErrDes = error;
            return 0;
        });
        return rt;
    }

    /// <summary>
    /// Passes the change to the database call ModifyExistJTPID, which reports through a ref
    /// nullable int preset to 1. On 0 the cache entry under the old ID is removed and the row
    /// loaded under the new ID is cached. The returned value is that result code.
    /// </summary>
    public int ModifyExistJTPID(int dwJTPID, int dwNewJTPID)
    {
        using (DBContext database = DBContext.Default())
        {
            int? nRst = 1;
            database.Context.ModifyExistJTPID(dwJTPID, dwNewJTPID, ref nRst);
            if (nRst == 0)
            {
                //Reload cache
                IIntKeyCache<JTPClass> jtpCache = ExtPoint.Services.Find<IIntKeyCache<JTPClass>>();
                jtpCache.Remove(dwJTPID);
                jtpCache.Add(dwNewJTPID, JTPExtension.LoadJTP(database, dwNewJTPID));
            }
            return nRst.Value;
        }
    }
}
}
