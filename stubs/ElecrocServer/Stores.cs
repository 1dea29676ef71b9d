// Stand-in for the Elecroc workflow server (see Program.cs): a job's stores and the resources kept
// in them (the Store page), in the tables Store and StoreResource through the base library's
// DBContext methods, and the look-up of one job resource.
using System;
using System.IO;
using System.Linq;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Stock;
using Store = Beldevo.Brabetra.DB.Store;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        /// <summary>A new store of the job; its Index is the job's count of stores, its Path the job's folder.</summary>
        RetStoreInfo Answer(AddStoreReq r)
        {
            using (var db = DBContext.Default())
            {
                if (db.FindStoreByName(r.JobID, r.Name) != null)
                    throw new ExceptionBase(-1, "The job " + r.JobID + " has a store named " + r.Name);
                db.AddStore(r.JobID, ElecrocSvc.JobPath(r.JobID), r.Name, r.Creator, DateTime.Now, r.Description, (byte)db.GetIndexNumber(r.JobID));
                db.SubmitChanges();
                return new RetStoreInfo { Info = StoreInfoOf(db.FindStoreByName(r.JobID, r.Name)) };
            }
        }

        /// <summary>The store goes with the resources kept in it.</summary>
        void Answer(DeleteStoreReq r)
        {
            using (var db = DBContext.Default())
            {
                Store store = db.FindStoreByID(r.StoreID);
                if (store == null)
                    return;
                db.Context.StoreResources.DeleteAllOnSubmit(db.ListStoreRes(store.JobID, store.StoreID));
                db.DeleteStore(r.StoreID);
                db.SubmitChanges();
            }
        }

        void Answer(UpdateStoreReq r)
        {
            using (var db = DBContext.Default())
            {
                Store store = db.FindStoreByID(r.StoreID);
                if (store == null)
                    throw new ExceptionBase(-1, "No store " + r.StoreID);
                store.Description = r.Description;
                store.Index = r.Index;
                db.SubmitChanges();
            }
        }

        RetStoreListInfo Answer(GetStoreListReq r)
        {
            using (var db = DBContext.Default())
                return new RetStoreListInfo { Infos = db.GetStoreList(r.JobID).OrderBy(o => o.StoreID).ToList().Select(StoreInfoOf).ToArray() };
        }

        RetStoreInfo Answer(FindStoreByNameReq r)
        {
            using (var db = DBContext.Default())
            {
                Store store = db.FindStoreByName(r.JobID, r.Name);
                return store == null ? null : new RetStoreInfo { Info = StoreInfoOf(store) };
            }
        }

        RetStoreInfo Answer(FindStoreByIDReq r)
        {
            using (var db = DBContext.Default())
            {
                Store store = db.FindStoreByID(r.StoreID);
                return store == null ? null : new RetStoreInfo { Info = StoreInfoOf(store) };
            }
        }

        /// <summary>-1 when there is no such store, else the count of its resources whose row or file is gone (0: sound).</summary>
        RetVerifyStore Answer(VerifyStoreReq r)
        {
            using (var db = DBContext.Default())
            {
                Store store = db.FindStoreByID(r.StoreID);
                if (store == null)
                    return new RetVerifyStore { VerifyResult = -1 };
                int lost = db.ListStoreRes(store.JobID, store.StoreID).ToList().Count(o =>
                {
                    Resource res = db.ResourceFromID(o.ResID);
                    return res == null || res.JobID != store.JobID || !FileThere(res);
                });
                return new RetVerifyStore { VerifyResult = lost };
            }
        }

        /// <summary>A resource stored again counts one more and takes the new user and time.</summary>
        void Answer(AddStoreRes r)
        {
            using (var db = DBContext.Default())
            {
                if (db.FindStoreByID(r.StoreID) == null)
                    throw new ExceptionBase(-1, "No store " + r.StoreID);
                foreach (int id in r.ResID ?? new int[0])
                {
                    Resource res = db.ResourceFromID(id);
                    if (res == null || res.JobID != r.JobID)
                        throw new ExceptionBase(-1, "The job " + r.JobID + " has no resource " + id);
                    StoreResource stored = db.FindStoreRes(r.JobID, r.StoreID, id);
                    if (stored == null)
                        db.AddStoreRes(r.JobID, r.StoreID, id, r.StoredUser, DateTime.Now, 1);
                    else
                    {
                        stored.StoredCount++;
                        stored.StoredUser = r.StoredUser;
                        stored.StoredTime = DateTime.Now;
                    }
                }
                db.SubmitChanges();
            }
        }

        void Answer(DeleteStoreRes r)
        {
            using (var db = DBContext.Default())
            {
                db.DeleteStoreResByID(r.StoreResourceID ?? new int[0]);
                db.SubmitChanges();
            }
        }

        void Answer(EmptyStoreRes r)
        {
            using (var db = DBContext.Default())
            {
                db.Context.StoreResources.DeleteAllOnSubmit(db.ListStoreRes(r.JobID, r.StoreID));
                db.SubmitChanges();
            }
        }

        RetListStoreRes Answer(ListStoreRes r)
        {
            using (var db = DBContext.Default())
            {
                var list = db.ListStoreRes(r.JobID, r.StoreID).OrderBy(o => o.StoreResourceID).ToList();
                return new RetListStoreRes { StoreResources = list.Select(o => StoreResInfoOf(db, o)).ToArray() };
            }
        }

        /// <summary>The IDs of the given resources that the store already holds.</summary>
        RetFindStoreRes Answer(FindStoreRes r)
        {
            using (var db = DBContext.Default())
                return new RetFindStoreRes { Overwrites = (r.ResID ?? new int[0]).Where(id => db.FindStoreRes(r.JobID, r.StoreID, id) != null).ToArray() };
        }

        /// <summary>The job's resource, or null when the job has none of that ID.</summary>
        RetFindJobResByID Answer(FindJobResByID r)
        {
            using (var db = DBContext.Default())
            {
                Resource res = db.ResourceFromID(r.ResID);
                if (res == null || res.JobID != r.JobID)
                    return null;
                return new RetFindJobResByID { Type = res.Type, Version = res.LastUpdate ?? default(DateTime), ParentID = ResView.ParentOf(res), Status = res.Status };
            }
        }

        static StoreInfo StoreInfoOf(Store o)
        {
            return new StoreInfo
            {
                StoreID = o.StoreID, JobID = o.JobID, Path = o.Path ?? "", Name = o.Name ?? "", Creator = o.Creator ?? "",
                Description = o.Description ?? "", CreateTime = o.CreateTime, Index = o.Index,
            };
        }

        static StoreResourceInfo StoreResInfoOf(DBContext db, StoreResource o)
        {
            var info = new StoreResourceInfo
            {
                StoreResourceID = o.StoreResourceID, StoreID = o.StoreID, JobID = o.JobID, ResID = o.ResID,
                StoredUser = o.StoredUser ?? "", StoredTime = o.StoredTime, StoredCount = o.StoredCount,
                FileName = "", FilePath = "", SimplifiedName = "", ColorSpace = "",
            };
            Resource res = db.ResourceFromID(o.ResID);
            if (res == null)
                return info;
            string path = PathOf(res);
            FileInfo file = path.Length > 0 ? new FileInfo(path) : null;
            info.FileName = FileName(path);
            info.FilePath = path.Substring(0, Math.Max(0, path.Length - info.FileName.Length - 1));
            info.SimplifiedName = Path.GetFileNameWithoutExtension(info.FileName);
            info.FileSize = file != null && file.Exists ? file.Length : 0;
            info.ModifiedTime = file != null && file.Exists ? file.LastWriteTime : res.LastUpdate ?? default(DateTime);
            info.Type = res.Type;
            info.Status = res.Status;
            info.Version = res.LastUpdate ?? default(DateTime);
            info.ParentID = ResView.ParentOf(res);
            PageFile page = PageOf(res);
            if (page != null)
            {
                info.PageNo = page.PageNo;
                PagePDFInfo pdf = res.Tag == null ? null : page.CopyInfo();
                if (pdf != null && pdf.BBox != null && pdf.BBox.Length == 4)
                {
                    info.Width = pdf.BBox[2] - pdf.BBox[0];
                    info.Height = pdf.BBox[3] - pdf.BBox[1];
                }
                if (pdf != null && pdf.FileSize > 0)
                    info.FileSize = pdf.FileSize;
                if (page.Label != null && !string.IsNullOrEmpty(page.Label.Title))
                    info.SimplifiedName = page.Label.Title;
            }
            return info;
        }

        /// <summary>The file a resource names: a page's PDF file, a surface's PDF, or the resource's name itself.</summary>
        static string PathOf(Resource res)
        {
            PageFile page = PageOf(res);
            return page != null ? page.PathName : res.Type == ResTypeID.LayoutSurface ? ResView.SurfacePath(new Surface(res)) : res.Name ?? "";
        }

        /// <summary>The resource as a PDF page, when it is one (pages and custom marks), else null.</summary>
        static PageFile PageOf(Resource res)
        {
            return res.Type == ResTypeID.PagePDF || res.Type == ResTypeID.PagePDFInFile || res.Type == ResTypeID.CustomMarkPDF ? new PageFile(res) : null;
        }

        /// <summary>Whether the file of the resource is there (the blank page has none and needs none).</summary>
        static bool FileThere(Resource res)
        {
            string path = PathOf(res);
            return path.Length == 0 || File.Exists(path);
        }
    }
}
