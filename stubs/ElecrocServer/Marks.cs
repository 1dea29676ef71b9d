// Stand-in for the Elecroc workflow server (see Program.cs): the custom marks (the mark page and
// Archive's saveMarksToDB). A mark is a resource of type CustomMarkPDF named as a PDF page
// (PageFile: "path|1", its PagePDFInfo in Tag); a mark of the global library has JobID 0 and its
// file in SERVER\marks.
using System;
using System.IO;
using System.Linq;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        /// <summary>The mark whose file has the name given (the global one first), 0 when there is none.</summary>
        RetResID Answer(GetMarkID r)
        {
            string name = FileName(r.MarkFileName ?? "");
            using (var db = DBContext.Default())
            {
                Resource mark = Marks(db).ToList().Where(o => string.Equals(new PageFile(o).FileName, name, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(o => o.JobID != 0).ThenBy(o => o.ID).FirstOrDefault();
                return new RetResID { ResID = mark == null ? 0 : mark.ID };
            }
        }

        /// <summary>
        /// Copies the mark's file, beside it, to the new name and registers the copy as a mark of the
        /// same job, made from the first (its Depends parent). The request names no job.
        /// </summary>
        RetResID Answer(AddMark r)
        {
            using (var db = DBContext.Default())
            {
                Resource src = MarkFromID(db, r.ResID);
                string srcPath = new PageFile(src).PathName;
                string name = FileName(r.MarkName ?? "");
                if (name.Length == 0)
                    throw new ExceptionBase(-1, "No name for the new mark");
                string path = srcPath.Substring(0, srcPath.Length - FileName(srcPath).Length) + name;
                if (db.ResourceFromName(PageFile.BuildName(path, 1)) != null || File.Exists(path))
                    throw new ExceptionBase(-1, "A mark " + name + " exists");
                File.Copy(srcPath, path);
                Resource row = db.CreateNew(src.Type, PageFile.BuildName(path, 1), src.JobID, 0, 0, src.Status).DBRow;
                row.LastUpdate = DateTime.Now;
                row.DisplayInfo = src.DisplayInfo;
                row.Tag = src.Tag;
                db.SubmitChanges();
                db.AddDepend(src.ID, row.ID, src.LastUpdate);
                db.SubmitChanges();
                return new RetResID { ResID = row.ID };
            }
        }

        /// <summary>The mark goes with its links and its file.</summary>
        void Answer(DeleteMark r)
        {
            using (var db = DBContext.Default())
            {
                Resource mark = MarkFromID(db, r.MarkResID);
                string path = new PageFile(mark).PathName;
                mark.DeleteRow();
                db.SubmitChanges();
                if (File.Exists(path))
                    File.Delete(path);
            }
        }

        /// <summary>The mark's file name and the jobs that use it: its own job, and those of the resources made from it.</summary>
        ResJobMapResponse Answer(ResJobMapRequest r)
        {
            using (var db = DBContext.Default())
            {
                Resource mark = MarkFromID(db, r.ResID);
                var jobIDs = mark.Depend_Children.Select(o => db.ResourceFromID(o.Destination)).Where(o => o != null).Select(o => o.JobID)
                    .Concat(new[] { mark.JobID }).Where(id => id != 0).Distinct().ToList();
                return new ResJobMapResponse
                {
                    CustomMarkName = new PageFile(mark).FileName,
                    RelatedJobNames = db.Context.Jobs.Where(o => jobIDs.Contains(o.JobID)).Select(o => o.JobName).ToList().Select(o => o.Trim()).ToArray(),
                };
            }
        }

        /// <summary>Registers the PDF files under the folder (or the one file) as global marks; answers how many were new.</summary>
        RetInt Answer(BackupMarks r)
        {
            string dir = r.path;
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.pdf", SearchOption.AllDirectories)
                : File.Exists(dir) ? new[] { dir } : new string[0];
            int added = 0;
            using (var db = DBContext.Default())
            {
                foreach (string file in files)
                {
                    string path = file.Replace('/', '\\');
                    if (db.ResourceFromName(PageFile.BuildName(path, 1)) != null)
                        continue;
                    var info = new PageInfoClass(new Beldevo.PDF.DoPageInfoClass());
                    info.OpenPDF(file);
                    try
                    {
                        PageFileExtension.WritePDFPage(db, ResTypeID.CustomMarkPDF, path, 1, info).Version = File.GetLastWriteTime(file);
                    }
                    finally
                    {
                        info.ClosePDF();
                    }
                    db.SubmitChanges();
                    added++;
                }
            }
            return new RetInt { Value = added };
        }

        static IQueryable<Resource> Marks(DBContext db)
        {
            return db.ResourceFromType(ResTypeID.CustomMarkPDF);
        }

        static Resource MarkFromID(DBContext db, int resID)
        {
            Resource mark = db.ResourceFromID(resID);
            if (mark == null || mark.Type != ResTypeID.CustomMarkPDF)
                throw new ExceptionBase(-1, "No mark " + resID);
            return mark;
        }

        /// <summary>The name of a file, after the last backslash or slash.</summary>
        internal static string FileName(string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }
    }
}
