/*
 * Page that rotates PDF pages of a job under an editive job lock. It reads an INI body listing
 * resource ids and an angle, fetches each page's path, number and type from the server, and for 90
 * or 270 degrees updates the stored page data first. It then rotates each page file: it decrypts
 * it if needed, extracts the single page for resource type 3, rotates with the PDF toolbox, merges
 * the result back and turns the preview and thumbnail images. The rotateInfo field carries the
 * parsed request from parserIniInfo to startRotate, so the two must run in that order.
 */
namespace Beldevo.Brabetra.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Drawing;
     using Beldevo.PDF;
	using Beldevo.DocGenWrapper;
    using System.Web.UI;
    using JobSvc.TicketSvc;
    using DBSvc;

    public class PDFRotate : Page
    {
        /// <summary>
        /// Filled by parserIniInfo and read by startRotate within one request; it is null before
        /// parsing.
        /// </summary>
        private RotateInfo rotateInfo;
        /// <summary>
        ///  处理来自客户端的请求，该请求包括命令字符串act，请求方
        ///  法和相应的请求参数。客户端是通过HTTP的get方式进行请求的。
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            string act = this.Request.Params.Get("act");
            if (act == null)
            {
                return;
            }

            // "0" is written before any work is done; an error clears it and writes "-1" with only
            // the exception message.
            this.Response.Output.WriteLine(0);
            try
            {
                // jobID is parsed for any non-null act, so a missing id fails even when act is not
                // rotate.
                int jobID = int.Parse(Request.Params.Get("jobID"));
                if (act == "rotate")
                {
                    // The whole rotation runs inside AccessJob, so the lock is released after
                    // either success or failure.
                    AccessJob.Access(jobID, LockLevel.Editive, new JobCall(pdfRotate));
                }
            }
            catch (Exception ex)
            {
                this.Response.ClearContent();
                this.Response.Output.WriteLine(-1);//表示发送请求不成功
                this.Response.Output.WriteLine(ex.Message);
            }
        }
        public void pdfRotate(JobSvc.JobService job)
        {
            // Parsing comes first because startRotate works only from the rotateInfo built here.
            parserIniInfo();
            startRotate();
        }
        public void parserIniInfo()
        {
            // The body holds [Resource_Count] Count=n, [Rotate] Rotate=angle and [Res] ResID0 to
            // ResID(n-1); e.g. Count=2 reads ResID0 and ResID1.
            StreamReader sr = new StreamReader(Request.InputStream);
            INIFileAccessor sfile = new INIFileAccessor(sr);
            rotateInfo = new RotateInfo();
            rotateInfo.m_nPageCount = int.Parse(sfile.GetValue("Resource_Count", "Count"));
            rotateInfo.m_nRotate = int.Parse(sfile.GetValue("Rotate", "Rotate"));
            rotateInfo.m_nPageList = new List<RotatePageInfo>();
            for (int i = 0; i < rotateInfo.m_nPageCount; i++)
            {
                RotatePageInfo pagelist = new RotatePageInfo();
                string key = "ResID" + i.ToString();
                int resId = int.Parse(sfile.GetValue("Res", key));
                Contract.IElecrocClient client = ClientSession.Client();
                RetPageInfo page = client.Request<RetPageInfo>(new GetPageInfo { ResID = resId });
                pagelist.m_nPageNo = page.PageNo;
                pagelist.m_nResType = page.ResType;
                pagelist.m_strPath = page.PathName;
                // Only 90 or 270 sends SetPageInfo. This runs for every page before any file is
                // rotated, so a later failure in startRotate finds these updates already sent. A
                // Success of 0 adds a line to the reply; other values are not reported.
                if ((rotateInfo.m_nRotate == 90) || (rotateInfo.m_nRotate == 270))
                {
                    RetModifyPageInfo pageInfo = client.Request<RetModifyPageInfo>(
                        new SetPageInfo { ResID = resId, Rotate = rotateInfo.m_nRotate });
                    if (pageInfo.Success == 0)
                    {
                        Response.Output.WriteLine("Modify BBox in DataBase successfully");
                    }
                }

                rotateInfo.m_nPageList.Add(pagelist);
            }
        }
        public void startRotate()
        {
            // Working files sit next to the source. Example for C:\J\doc.pdf, page 7 of type 3:
            // the extract is doc_p0007_extract.pdf, the rotated file doc_p0007_extract_rotate.pdf
            // and the merged file doc_dst.pdf. For other types the whole file is rotated into
            // doc_rotate.pdf.
            foreach (RotatePageInfo pageInfo in rotateInfo.m_nPageList)
            {
                string strExtractPath = string.Empty;
                string strRotatePath = string.Empty;
                string strDstPath = string.Empty;
                int nErr = 0;
                // The source is decrypted in place first, so the toolbox steps below read the file
                // EncryptPage leaves at the same path.
                EncryptPage(pageInfo.m_strPath);
                // For type 3 only the one page is extracted and later merged back; other types are
                // rotated as whole files.
                if (pageInfo.m_nResType == 3)
                {
                   string strXml = createExtractXml(pageInfo.m_strPath, pageInfo.m_nPageNo, ref strExtractPath);
                   nErr = PDFToolBox.PDF_Extract(strXml);
                }
                else
                {
                    // The source file stands in for the extracted page, and nErr stays 0.
                    strExtractPath = pageInfo.m_strPath;
                }
                if (nErr != 0)
                {
                    throw new Exception("Extract page failed!");
                }

                string strXmlConcat = createConcatXml(rotateInfo.m_nRotate, strExtractPath, ref strRotatePath);
                nErr = PDFToolBox.PDF_Concat(strXmlConcat);
                if (nErr != 0)
                {
                    throw new Exception("Rotate page failed!");
                }

                if (pageInfo.m_nResType == 3)
                {
                    int pageNo = pageInfo.m_nPageNo;

                   IDoPageInfo doPageInfo = new DoPageInfoClass();
                    doPageInfo.Open(pageInfo.m_strPath);

                    // When the page is the file's last page, -1 is passed instead of its number.
                    if (pageInfo.m_nPageNo == doPageInfo.GetTotalPages())
                        pageNo = -1;
                    doPageInfo.Close();
                    string strXmlReplace = createReplaceXml(pageNo, pageInfo.m_strPath, strRotatePath, ref strDstPath);
                   nErr = PDFToolBox.PDF_ReplacePages(strXmlReplace);
                }
                else
                {
                    strDstPath = strRotatePath;
                }
                if (nErr != 0)
                {
                    throw new Exception("Replace page failed!");
                }
                // Any failed toolbox step has thrown before this point, so previews are turned and
                // the source replaced only after all PDF steps succeed.
                RotatePreviewImage(rotateInfo.m_nRotate, pageInfo.m_nPageNo, pageInfo.m_nResType, pageInfo.m_strPath);

                if (pageInfo.m_nResType == 3)
                {
                    if (File.Exists(strExtractPath))
                    {
                        File.Delete(strExtractPath);
                    }
                    if (File.Exists(strRotatePath))
                    {
                        File.Delete(strRotatePath);
                    }
                }
                // The source is replaced by delete, copy and delete. If either file is missing,
                // the source is left as it is.
                if (File.Exists(pageInfo.m_strPath) && File.Exists(strDstPath))
                {
                    File.Delete(pageInfo.m_strPath);
                    if (File.Exists(strDstPath))
                    {
                        File.Copy(strDstPath, pageInfo.m_strPath);
                        File.Delete(strDstPath);
                    }
                }
            }
            // Written once after all pages; if one page throws, earlier pages stay rotated.
            Response.Output.WriteLine("Rotate Success");
         }
		/// <summary>
		/// Only files reporting FNRC_ELECROC encryption are rewritten. Decrypters are registered on
		/// the open document, MoveElecrocEncrypt produces name_temp.pdf beside it, and after
		/// closing, that file replaces the source at the same path.
		/// </summary>
		public void EncryptPage(string strSrcPath)
        {
            IDoPageInfo doPageInfo = new DoPageInfoClass();
            doPageInfo.Open(strSrcPath);
            string strEncryptType = doPageInfo.EncryptType();
            if (strEncryptType == "FNRC_ELECROC")
            {
                string strDst = string.Format("{0}\\{1}_temp.pdf", Path.GetDirectoryName(strSrcPath),
                    Path.GetFileNameWithoutExtension(strSrcPath));
                // A leftover temp file is removed first; File.Delete does not throw when the file
                // is missing.
                File.Delete(strDst);
                ICrypterObj CrypterObj = new CrypterObjClass();
                CrypterObj.UnRegPlugIn(doPageInfo);
                CrypterObj.RegElecroc_RC4(doPageInfo);
                CrypterObj.RegStdDecrypter(doPageInfo, "", "");
                float[] fVal = new float[4];
                int nPreviewResolution = 0;
                int nPreviewType = 0;
                doPageInfo.MoveElecrocEncrypt(strDst, fVal, nPreviewResolution, nPreviewType);
                // The document is closed before the source is deleted, so no open handle remains
                // on it.
                doPageInfo.Close();
                File.Delete(strSrcPath);
                File.Move(strDst, strSrcPath);
            }
            else
            {
                doPageInfo.Close();
            }
        }
        /// <summary>
        /// Returns the XML for PDF_Extract and passes the output path back through strExtractPath.
        /// </summary>
        public string createExtractXml(string strPath, int nPageNo, ref string strExtractPath)
        {
            string strDir = Path.GetDirectoryName(strPath);
            string strFileName = Path.GetFileNameWithoutExtension(strPath);
            // Page numbers are zero-padded to four digits, e.g. 7 gives _p0007; larger numbers
            // just use more digits.
            string strPageCount = string.Format("_p{0:D4}", nPageNo);
            strExtractPath = strDir + "\\" + strFileName + strPageCount + "_extract.pdf";
            XmlDocument xDoc = new XmlDocument();
            XmlElement xRoot = xDoc.CreateElement("Extract_PDF");
            xDoc.AppendChild(xRoot);
            XmlElement xDstFile = xDoc.CreateElement("DstFile");
            xDstFile.SetAttribute("path", strExtractPath);
            xDstFile.SetAttribute("preview", "0");
            xRoot.AppendChild(xDstFile);
            XmlElement xSrcFile = xDoc.CreateElement("SrcFile");
            XmlElement xTitle = xDoc.CreateElement("FileName");
            xTitle.SetAttribute("path", strPath);
            xTitle.SetAttribute("rangetype", "0");
            xTitle.SetAttribute("pagerange",nPageNo.ToString());
            xSrcFile.AppendChild(xTitle);
            xRoot.AppendChild(xSrcFile);
            return xDoc.InnerXml;
        }
        /// <summary>
        /// Builds the PDF_Concat XML for one source file, taking the rotate value from the Rotate
        /// enum, and passes back the output path: the input name plus _rotate.pdf.
        /// </summary>
        public string createConcatXml(int nRotate, string strExtractPath, ref string strRotatePath)
        {
            string strDir = Path.GetDirectoryName(strExtractPath);
            string strFileName = Path.GetFileNameWithoutExtension(strExtractPath);
            strRotatePath = strDir + "\\" + strFileName + "_rotate.pdf";
            XmlDocument xDoc = new XmlDocument();
            XmlElement xRoot = xDoc.CreateElement("Concat_PDF");
            xDoc.AppendChild(xRoot);
            XmlElement xDstFile = xDoc.CreateElement("DstFile");
            xDstFile.SetAttribute("path", strRotatePath);
            xRoot.AppendChild(xDstFile);
            XmlElement xSrcFile = xDoc.CreateElement("SrcFile");
            XmlElement xTitle = xDoc.CreateElement("FileName");
            // Angles other than 90, 180 and 270 get no rotate attribute.
            switch (nRotate)
            {
                case 90:
                    xTitle.SetAttribute("rotate", ((int)Rotate.Rotate90).ToString());
                    break;
                case 180:
                    xTitle.SetAttribute("rotate", ((int)Rotate.Rotate180).ToString());
                    break;
                case 270:
                    xTitle.SetAttribute("rotate", ((int)Rotate.Rotate270).ToString());
                    break;
                case 0:
                default:
                    break;
            }
         
            xTitle.SetAttribute("path", strExtractPath);
            xSrcFile.AppendChild(xTitle);
            xRoot.AppendChild(xSrcFile);
            return xDoc.InnerXml;
        }
        /// <summary>
        /// Builds the PDF_ReplacePages XML. FileName names the original and its dstpath for the
        /// merged result, name_dst.pdf, and SrcFile names the rotated single-page file.
        /// </summary>
        public string createReplaceXml(int nPageNo, string strPath, string strRotatePath, ref string strDstPath)
        {
            string strDir = Path.GetDirectoryName(strPath);
            string strFileName = Path.GetFileNameWithoutExtension(strPath);
            strDstPath = strDir + "\\" + strFileName + "_dst.pdf";
            XmlDocument xDoc = new XmlDocument();
            XmlElement xRoot = xDoc.CreateElement("ReplacePage_PDF");
            xDoc.AppendChild(xRoot);
            XmlElement xTitle = xDoc.CreateElement("FileName");
            xTitle.SetAttribute("path", strPath);
            xTitle.SetAttribute("dstpath", strDstPath);
            xRoot.AppendChild(xTitle);
            XmlElement xSrcFile = xDoc.CreateElement("SrcFile");
            xSrcFile.SetAttribute("path", strRotatePath);
            // pagepair pairs the target page number with page 1 of the rotated file, e.g. "7,1",
            // or "-1,1" for a last page.
            xSrcFile.SetAttribute("pagepair", nPageNo.ToString() + ",1");
            xRoot.AppendChild(xSrcFile);
            return xDoc.InnerXml;
        }
        /// <summary>
        /// Preview and thumbnail names follow the source name, with _pNNNN added for additional
        /// pages, e.g. doc_p0007_Pre.jpg and doc_p0007_Tmb.jpg; the rotated copies get _Rotate
        /// before .jpg.
        /// </summary>
        public void RotatePreviewImage(int nRotate, int nPageNo,int nType,string strPath)
        {
            string strPre = string.Empty;
            string strTmb = string.Empty;
            string strPreRotate = string.Empty;
            string strTmbRotate = string.Empty;
            string strDir = Path.GetDirectoryName(strPath);
            string strFileName = Path.GetFileNameWithoutExtension(strPath);
            if (nType == (int)ResType.AdditionalPage)
            {
                string strPageCount = string.Format("_p{0:D4}", nPageNo);
                strPre = strDir + "\\" + strFileName + strPageCount + "_Pre.jpg";
                strTmb = strDir + "\\" + strFileName + strPageCount + "_Tmb.jpg";
                strPreRotate = strDir + "\\" + strFileName + strPageCount + "_Pre_Rotate.jpg";
                strTmbRotate = strDir + "\\" + strFileName + strPageCount + "_Tmb_Rotate.jpg";
            }
            else
            {
                strPre = strDir + "\\" + strFileName + "_Pre.jpg";
                strTmb = strDir + "\\" + strFileName + "_Tmb.jpg";
                strPreRotate = strDir + "\\" + strFileName + "_Pre_Rotate.jpg";
                strTmbRotate = strDir + "\\" + strFileName + "_Tmb_Rotate.jpg";
            }
           
            Bitmap bmpPre = new Bitmap(Path.GetFullPath(strPre));
            Bitmap bmpTmb = new Bitmap(Path.GetFullPath(strTmb));
            // The bitmaps are turned by the complementary clockwise angle: a request of 90 uses
            // Rotate270FlipNone, 270 uses Rotate90FlipNone, and 180 stays 180.
            switch (nRotate)
            {
                case 90:
                    bmpPre.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    bmpTmb.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
                case 180:
                    bmpPre.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    bmpTmb.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case 270:
                    bmpPre.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    bmpTmb.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case 0:
                default:
                    break;
            }
            if (nRotate != 0)
            {
                bmpPre.Save(Path.GetFullPath(strPreRotate));
                bmpTmb.Save(Path.GetFullPath(strTmbRotate));
            }
            // GDI+ keeps a file opened by new Bitmap(path) locked until disposal, so the bitmaps
            // are disposed before the originals are deleted.
            bmpPre.Dispose();
            bmpTmb.Dispose();
            // Each original is replaced by deleting it, then copying its rotated copy into place
            // and deleting that copy.
            if (File.Exists(strPre))
            {
                File.Delete(strPre);
                if (File.Exists(strPreRotate))
                {
                    File.Copy(strPreRotate, strPre);
                    File.Delete(strPreRotate);
                }
            }
            if (File.Exists(strTmb))
            {
                File.Delete(strTmb);
                if (File.Exists(strTmbRotate))
                {
                    File.Copy(strTmbRotate, strTmb);
                    File.Delete(strTmbRotate);
                }
            }
        }
    }
}
