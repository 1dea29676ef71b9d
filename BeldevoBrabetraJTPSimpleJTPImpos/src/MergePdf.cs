/*
 * Builds imposed output PDFs from placements of pages taken from source PDFs, using two COM
 * components: a page-info reader and a merging engine, both fetched from or registered in an
 * in-process host. Process first runs PreMerge. PreMerge creates the host, loads both components,
 * picks the first page path that passes IsDocFile, reads that file's encryption type and applies a
 * cryptor from the registered IPDFOpen service to the merger. Process then dispatches on the merge
 * type. Sheet merging spreads signatures over numbered output documents by estimated size; surface
 * merging writes one file per face. PageInfo is static, so every instance shares one reader and
 * each Open is closed before the next.
 */
using Beldevo.Interop;
using Beldevo.Brabetra;
using Beldevo.PDF;
using Beldevo.Collections;
using System;
using System.Linq;
using System.IO;
using Beldevo.Brabetra.JTP.SimpleJTP;
using Beldevo.Brabetra.JTP.SimpleJTP.JDF;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    /// <summary>
    /// SimpleCommonJTP 合并PDF
    /// </summary>
    public class MergePdf
    {
        /// <summary>
        /// Source layout and merge type; only the parameterized constructor sets it, so with the
        /// parameterless one PreMerge throws and Process returns 1.
        /// </summary>
        private MergePDF.PDFParam param;
        public enum EncrptType
        { 
            None,
            fnrc_brabetra,
            standard,
            fnrc_pep
        }

        private EncrptType encryptType = EncrptType.None;
        /// <summary>
        /// Byte limit compared with the estimated size of the pages gathered for one output
        /// document in MergeSheet.
        /// </summary>
        private long MaxFileSize = 2063597568L;//最大文件大小
        public MergePdf(){}

        public MergePdf(MergePDF.PDFParam _param)
        {
            param = _param;
        }

        public static PDF.IDoPageInfo PageInfo { get; private set; }
        public IPDFMerging PDFMerge { get; private set; }
        public IComHost COMHost { get; private set; }

        /// <summary>
        /// 合并应用入口
        /// </summary>
        /// <returns>处理状态（0：成功，1：失败）</returns>
        public int Process()
        {
            // Stays 1 unless PreMerge and the chosen merge both succeed.
            int ret = 1;
            try
            {
                //前置处理
                if (!PreMerge())
                    return ret;

                bool bret = true;

                // A merge type other than the two handled leaves bret true, so Process reports 0
                // without writing any output.
                switch (param.mergetype)
                {
                    case MergeType.merge_sheet:
                        bret =MergeSheet();
                        break;
                    case MergeType.merge_surface:
                        bret = MergeSurface();
                        break;
                    default: break;
                }

                if (!bret)
                    return ret;

                return (bret) ? 0 : 1;
            }
            catch (Exception)
            {
                return ret;
            }
        }

        /// <summary>
        /// 获取文档页数
        /// </summary>
        /// <param name="strFileName">文档名</param>
        /// <returns>文档页数</returns>
        private int GetTotalPageNumber(string strFileName)
        {
            PageInfo.Open(strFileName);
            int iTotalPageNumber = 1;
            int iIsSepPDF = 0;            
            // A positive flag for page 1 keeps the count at 1; otherwise the document's full page
            // count is used.
            PageInfo.IsSepPDF(1, ref iIsSepPDF); 
            if (iIsSepPDF <= 0)
                iTotalPageNumber = PageInfo.GetTotalPages();
            PageInfo.Close();
            return iTotalPageNumber;
        }

        /// <summary>
        /// 加载COM
        /// </summary>
        private void Load()
        {
            // Components already registered under these names are reused; otherwise a new instance
            // is hosted under that name.
            if (COMHost.Exist("PageInfo") > 0)
            {
                PageInfo = (PDF.IDoPageInfo)COMHost.Find("PageInfo");
            }
            else
            {
                PageInfo = COMActivator.HostCOM<PDF.DoPageInfoClass>(COMHost, "PageInfo");
            }

            if (COMHost.Exist("PDFMerge") > 0)
                PDFMerge = (IPDFMerging)COMHost.Find("PDFMerge");
            else
                PDFMerge = COMActivator.HostCOM<PDFMergingClass>(COMHost, "PDFMerge");

        }

        /// <summary>
        /// 前置处理
        /// </summary>
        /// <returns>处理状态</returns>
        private bool PreMerge()
        {
            COMHost = COMActivator.CreateInprocHost();
            Load();
            //获取第一个文档
            param.FirstFileName = GetFirstFileName();
            // GetFirstFileName returns this name when no page path passes IsDocFile; the
            // comparison ignores case.
            if (String.Compare("Blank.pdf", param.FirstFileName, true) == 0)
                return false;
            //解密处理
            MergePdf.EncrptType type;
            // Only the status matters here; the detected type is discarded.
            if (EncryptProcess(param.FirstFileName, out type) != 0)
                return false;

            return true;
        }

        /// <summary>
        /// 解密处理
        /// </summary>
        /// <param name="strSrcPath">解密文件路径</param>
        /// <returns>处理状态</returns>
        private int EncryptProcess(string strSrcPath, out EncrptType type)
        {
            try
            {
                try
                {
                    // An open failure returns 1 without Close, since nothing was opened.
                    PageInfo.Open(strSrcPath);
                }
                catch
                {
                    type = EncrptType.None;
                    return 1;
                }
                string strEncryptType = PageInfo.EncryptType();
                // An empty or missing type is mapped to a text that falls into the default branch,
                // so ToLower never sees null.
                if (String.IsNullOrEmpty(strEncryptType))
                    strEncryptType = "null";
                switch (strEncryptType.ToLower())
                {
                    case "fnrc_brabetra": 
                        type = EncrptType.fnrc_brabetra;
                        break;
                    case "standard":
                        type = EncrptType.standard; 
                        break;
                    case "fnrc_pep":
                        type = EncrptType.fnrc_pep;
                        break;
                    default: 
                        type = EncrptType.None; 
                        break;
                }

                // The cryptor is applied to the merger whatever type was detected, including None.
                IPDFOpen open = ServiceHubExtension.Find<IPDFOpen>(ExtPoint.Services);
                Action<object> cryptor = open.Cryptor(COMHost, PageInfo);
                cryptor(PDFMerge);

                PageInfo.Close();
                return 0;
            }
            catch (NotSupportedException)
            {
                PageInfo.Close();
                type = EncrptType.None;
                return 1;
            }
        }

        /// <summary>
        /// 合并页单联
        /// </summary>
        private bool MergeSheet()
        {
            bool isOk = false;
            //无数据
            if (param.Source.Sigs.Length == 0)
                return false;
            //创建目标文件
            int docindex = 0;
            var sigs=param.Source.Sigs;
            // Caches each source path's estimated bytes per page, so each source file is opened
            // only once.
            System.Collections.Hashtable dicfilepages = new System.Collections.Hashtable();
            long docSizeTotal = 0;
            // Each pass writes one output document, starting at the first signature not yet
            // placed.
            for (int sigIndex = 0; sigIndex<sigs.Length; )
            {
                string appendFile = param.Source.GetChildDestPathName(docindex);
                if (File.Exists(appendFile))
                    File.Delete(appendFile);
                PDFMerge.Create(appendFile);
                //拼大版
                int sigRIndex = 0, sigNums = 0;
                sigRIndex = sigIndex;
                for (; sigRIndex<sigs.Length; sigRIndex++)
                {
                    long filepages = 0;
                    foreach (MergeFace face in sigs[sigRIndex].Faces)
                    {
                        foreach (MergePage page in face.Pages)
                        {
                            filepages = 0;
                            if (dicfilepages.ContainsKey(page.PathName))
                            {
                                filepages = (long)dicfilepages[page.PathName];
                            }
                            else
                            {
                                FileInfo doFi = new FileInfo(page.PathName);
                                PageInfo.Open(page.PathName);
                                int pagenum = PageInfo.GetTotalPages();
                                PageInfo.Close();

                                // This is file length divided by page count; a file reporting zero
                                // pages throws DivideByZeroException, which Process turns into 1.
                                filepages = doFi.Length / pagenum;
                                dicfilepages.Add(page.PathName, filepages);
                            }
                            // A signature's pages are added before the limit check, so the
                            // signature that crosses the limit is left for the next document.
                            docSizeTotal += filepages;
                        }
                    }
                    //判断文件大小
                    if (docSizeTotal > MaxFileSize)
                        break;
                    isOk = DoMergeSig(sigs[sigRIndex]);
                    if (!isOk)
                        break;
                    sigNums++;
                }
                //合并当前单个文档
                PDFMerge.Close();
                // If one signature alone exceeds the limit, sigNums is 0 and the whole merge stops
                // with false.
                if (!isOk || sigNums < 1)
                    return false;
                //计数
                sigIndex = sigRIndex;
                docindex++;
                docSizeTotal = 0;
                sigNums = 0;
            }

            // Number of output documents written.
            param.Source.DestPDFDocNumber = docindex;
            return true;
        }

        /// <summary>
        /// 拼大版
        /// </summary>
        /// <param name="sig">大版数据</param>
        /// <returns>处理状态</returns>
        private bool DoMergeSig(MergeSig sig)
        {
            // Always returns true; a failed placement surfaces as an exception.
            bool isOk;
            isOk=true;
            IMergeSheet mergeSheet;
            foreach (var face in sig.Faces)
            {
                // One sheet per face, sized by its BBox; FinishSheet follows all placements on
                // that sheet.
                mergeSheet = PDFMerge.CreateSheet(face.BBox);
                foreach (var page in face.Pages)
                {
                    mergeSheet.Place(page.PathName, page.PageNumber, page.ClipBox, page.CTM, page.bLockOrg);
                }
                mergeSheet.FinishSheet();
            }

            return isOk;
        }

        /// <summary>
        /// 合并面
        /// </summary>
        private bool MergeSurface()
        {
            //无数据
            if (param.Source.Faces.Length == 0)
                return false;
            foreach (var face in param.Source.Faces)
            {
                // The output is named after the face, in the directory of DestPathName; for
                // example C:\out\job.pdf with face F1 gives C:\out\F1.pdf. Unlike MergeSheet, an
                // existing file is not deleted and there is no size limit.
                string appendFile=Path.Combine(Path.GetDirectoryName(param.Source.DestPathName), face.FaceName) + ".pdf";
                PDFMerge.Create(appendFile);
                IMergeSheet mergeSheet;
                mergeSheet = PDFMerge.CreateSheet(face.BBox);
                foreach (var page in face.Pages)
                {
                    mergeSheet.Place(page.PathName, page.PageNumber, page.ClipBox, page.CTM, page.bLockOrg);
                }
                mergeSheet.FinishSheet();

                PDFMerge.Close();
            }
            return true;
        }

        /// <summary>
        /// 依据MergeType获取第一个文档
        /// </summary>
        /// <returns>处理状态</returns>
        private string GetFirstFileName()
        {
            string firstFileName;
            // Searches in the same order the chosen merge places pages.
            switch (param.mergetype)
            {
                case MergeType.merge_sheet:
                    foreach (var sig in param.Source.Sigs)
                    {
                        foreach (var face in sig.Faces)
                        {
                            foreach (var page in face.Pages)
                            {
                                if (IsDocFile(page.PathName))
                                {
                                    firstFileName = page.PathName;
                                    return firstFileName;
                                }
                            }
                        }
                    }
                    break;
                case MergeType.merge_surface:
                    foreach (var face in param.Source.Faces)
                    {
                        foreach (var page in face.Pages)
                        {
                            if (IsDocFile(page.PathName))
                            {
                                firstFileName = page.PathName;
                                return firstFileName;
                            }
                        }
                    }
                    break;
                default: break;
            }
            return "Blank.pdf";
        }

        //文件是否有效
        public static bool IsDocFile(string filename)
        {
            if (filename.Length > 0)
            {
                // Splits on backslashes, dropping empty parts; "C:\jobs\a.pdf" gives three parts
                // and is valid, while "C:\a.pdf" gives two and is not. An empty string is false.
                string[] splitRet = filename.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (splitRet.Count() > 2)
                    return true;
            }
            return false;
        }
    }
}
