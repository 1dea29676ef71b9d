/*
 * Records imposed PDF output in the database and embeds the imposition layout in the PDFs.
 * WriteToDatabase takes one of two paths. One writes a record per surface, read from a PDF named
 * after that surface. The other registers every page of one or more multi-page PDFs under a PDF
 * file record that GenResultPDF loads or creates first. WriteImposeTemplate rewrites each output
 * PDF in place with the JDF text stored as XMP metadata, keeping a renamed copy so the original
 * can be restored if stamping fails.
 */
using Beldevo.Brabetra;
using Beldevo.Brabetra.Stock;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.xml.xmp;
using System;
using System.Collections.Generic;
using System.IO;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    public class RunAfterImpose
    {

        public static bool WriteToDatabase(string destPathName, int nodeRowID, int jobID, bool isSep = false, List<Surface> imposeSurface = null, List<string> childDestPathName = null)
        {
            // Any exception from either path is caught and reported only as false.
            try
            {
                if (isSep)
                {
                    CreateSinglePDFFile(destPathName, nodeRowID, jobID, imposeSurface, SubPageType.Separate);
                }
                else
                {
                    CreateMultiPDFFile(destPathName, nodeRowID, jobID, imposeSurface, childDestPathName);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        public static void CreateSinglePDFFile(string destPathName, int nodeID, int jobID, 
            List<Surface> imposeSurface, SubPageType subPageType)
        {
            // All surfaces are written inside one AutoCommit call, with SubmitChanges after each
            // surface.
            DBTrans.Snapshot().AutoCommit((db) =>
            {
                foreach (Surface surface in imposeSurface)
                {
                    // The PDF sits beside destPathName and takes the surface's display name; for
                    // example, D:\out\job.pdf with DisplayName S1 gives D:\out\S1.pdf. Only its
                    // first page is read.
                    string destFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(destPathName), surface.CopyInfo().DisplayName) + ".pdf";
                    PageInfoClass pageInfo = new PageInfoClass(MergePdf.PageInfo);
                    pageInfo.OpenPDF(destFileName);
                    try
                    {
                        PagePDFInfo pi = pageInfo.ConvertInfo(1, 1);
                        PageFile pRes;
                        pRes = PageFileExtension.WritePDFPage(db, (Byte)PageFileType.HighRes, destFileName, 1, pi);
                        pRes.Label = new PagePDFLabel { Title = surface.PrevImgName() + "|"+surface.Label, OrgPageNo = 1 };
                        pRes.DBRow.NodeID = nodeID;
                        pRes.DBRow.JobID = jobID;
                        // Inx stores the surface ID, and the label title joins the preview image
                        // name and the surface label with a bar.
                        pRes.DBRow.Inx = surface.ID;
                        PagePDFInfo pdfinfo = pRes.CopyInfo();
                        pdfinfo.ColorMode = surface.GetColorMode();
                        pdfinfo.SubPageType = (int)subPageType;
                        pRes.SetInfo(pdfinfo);
                        db.SubmitChanges();
                    }
                    finally
                    {
                        // Closing in finally releases each PDF even when writing its record
                        // throws.
                        pageInfo.ClosePDF();
                    }
                }
            });
        }
        private static void CreateMultiPDFFile(string pathNameParam, int nodeID, int jobID, List<Surface> imposeSurface = null
            , List<string> childDestPathName = null)
        {
            PageInfoClass pageInfo = new PageInfoClass(MergePdf.PageInfo);
            int imposeSurfaceStartIndex = 0;
            List<string> childrenFilePath = null;
            if(childDestPathName==null)
            {
                // Without child paths, pathNameParam is the only file processed.
                childrenFilePath = new List<string>(1) { pathNameParam };
            }
            else
            {
                childrenFilePath = childDestPathName;
            }

            for (Int32 i = 0; i < childrenFilePath.Count; i++)
            {
                string pathName = childrenFilePath[i];
                pageInfo.OpenPDF(pathName);
                try
                {
                    int resultID = 0;
                    pageInfo.SetCurPage(1);
                    int pageCount = pageInfo.GetPageCount();

                    // The PDF file record is created or loaded and committed before any pages are
                    // written, so each page transaction can load it by resultID.
                    resultID = GenResultPDF(pathName, nodeID, jobID, pageCount);
                    //PDF页处理
                    Action<DBContext> worker = null;
                    // Each page is written in its own AutoSubmit call. The lambda is built once
                    // per file and cached in worker. It reads pageNo from the loop, which is a
                    // single shared variable, so each call sees the current page.
                    for (int pageNo = 1; pageNo < pageCount + 1; pageNo++)
                    {
                        DBTrans.Snapshot().AutoSubmit(worker ?? (
                          worker = (db) =>
                          {
                              PDFFile resultPDFFile = (PDFFile)db.Load(resultID);
                              PageFile pRes = PageFileExtension.WritePDFPage(db, (Byte)PageFileType.ImpoPage, pathName, pageNo, pageInfo);
                              if (imposeSurface != null)
                              {
                                  // Surfaces are matched to pages across all files in order. With
                                  // a 3-page first file, its pages use surfaces 0 to 2, and page 1
                                  // of the second file uses surface 3.
                                  Surface s = imposeSurface[imposeSurfaceStartIndex + (pageNo - 1)];
                                  pRes.Label = new PagePDFLabel { Title = s.PrevImgName() + "|"+s.DisplayInfo, OrgPageNo = pageNo };
                                  pRes.SetPDFFile(resultPDFFile, imposeSurface[imposeSurfaceStartIndex + (pageNo - 1)].ID);
                                  PagePDFInfo pdfinfo = pRes.CopyInfo();
                                  string fullPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(pathName), imposeSurface[imposeSurfaceStartIndex + (pageNo - 1)].PrevImgName());
                                  pdfinfo.ColorMode = imposeSurface[imposeSurfaceStartIndex + (pageNo - 1)].GetColorMode();
                                  pdfinfo.SubPageType = (int)SubPageType.Separate;
                                  pRes.SetInfo(pdfinfo);
                              }
                              else
                              {
                                  // Without surfaces, the page number itself becomes the page's
                                  // index in the PDF file record.
                                  pRes.SetPDFFile(resultPDFFile, pageNo);
                              };
                          }));
                    }

                    imposeSurfaceStartIndex += pageCount;
                }
                finally
                {
                    pageInfo.ClosePDF();
                }
            }
        }
        private static int GenResultPDF(string pathName, int nodeID, int jobID, int pageCount)
        {
            return DBTrans.Snapshot().AutoCommit((db) =>
            {
                // Records are found by a name built from the path, so running again on the same
                // file reuses its record. An existing record is passed the new page count through
                // DeleteDeadPages.
                PDFFile resultPDFFile = db.LoadOrCreate<PDFFile>((byte)PageFileType.Impo, PDFFile.BuildName(pathName));
                FileInfo info = new FileInfo(pathName);
                long size = info.Length;
                resultPDFFile.Label = Path.GetFileName(pathName);
                resultPDFFile.DBRow.NodeID = nodeID;
                resultPDFFile.DBRow.JobID = jobID;
                if (resultPDFFile.IsLoaded() == true)
                {
                    resultPDFFile.DeleteDeadPages(pageCount);
                }
                db.SubmitChanges();
                // Returns the ID after SubmitChanges so the caller can load the record in later
                // transactions.
                return resultPDFFile.ID;
            });
        }

        public static int WriteImposeTemplate(string filePathParam, string jdfPath, List<string> childrenFilePath = null)
        {
            List<string> childrenPDFPath;
            if (childrenFilePath != null)
            {
                childrenPDFPath = childrenFilePath;
            }
            else
            {
                childrenPDFPath = new List<string>(1) { filePathParam };
            }
            foreach (string filePath in childrenPDFPath)
            {
                // The original is renamed to a GUID name in the same folder, e.g. D:\out\job.pdf
                // becomes D:\out\<guid>.pdf. It is read from there while the output is written to
                // the original path.
                string destFileNameTmp = System.IO.Path.GetDirectoryName(filePath) + "\\" + System.Guid.NewGuid().ToString() + ".pdf";
                if (System.IO.File.Exists(destFileNameTmp))
                    System.IO.File.Delete(destFileNameTmp);
                System.IO.File.Move(filePath, destFileNameTmp);

                try
                {
                PdfReader reader = new PdfReader(destFileNameTmp);
                try
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {

                        // The stamper is opened with append set, so changes are written as an
                        // incremental update after the existing PDF bytes.
                        using (PdfStamper stamper = new PdfStamper(reader, fs, '\0', true))
                        {
                            Dictionary<string, string> ln = new Dictionary<string, string>();

                            string jdf = System.IO.File.ReadAllText(jdfPath);
                            ln.Add("ImpLayout", jdf);

                            using (MemoryStream ms = new MemoryStream())
                            {
                                XmpWriter xmp = new XmpWriter(ms);

                                foreach (KeyValuePair<string, string> o in ln)
                                {
                                    string about = o.Key;
                                    string xmlString = o.Value;

                                    // Each entry becomes an RDF description with About set to its
                                    // key; here there is one entry, ImpLayout, holding the full
                                    // JDF text.
                                    xmp.About = about;
                                    xmp.AddRdfDescription(string.Empty, xmlString);
                                }

                                xmp.Close();
                                byte[] buffer = ms.ToArray();
                                // Metadata is attached only when the writer produced bytes.
                                if (buffer != null && buffer.Length > 0)
                                    stamper.XmpMetadata = buffer;
                            }

                            stamper.Close();
                        }
                    }
                }
                finally
                {
                    reader.Close();
                }
                }
                catch
                {
                    // On any failure, the partial output is removed and the renamed original is
                    // moved back before the exception is rethrown.
                    if (System.IO.File.Exists(filePath))
                        System.IO.File.Delete(filePath);
                    System.IO.File.Move(destFileNameTmp, filePath);
                    throw;
                }
                // The temp copy is deleted only after the reader is closed; if stamping throws, it
                // is moved back to the original name.
                System.IO.File.Delete(destFileNameTmp);
                   
            }
            // Always returns 0; failures show up as exceptions.
            return 0;
        }
    }
}
