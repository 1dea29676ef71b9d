/*
 * Serves a number-preview request for a print job. The request body carries INI-style settings
 * that name the submitted pages and one or more number settings, and the page draws each number
 * onto the chosen page's preview JPEG. Page_Load checks the action and job id and hands
 * numberPreview to AccessJob.Access with LockLevel.EDIT. numberPreview fills iniStruct and the two
 * parallel number lists, then processNumberImage builds a SurfaceInfo, either from an imposed
 * PDF's layout metadata or from a single page. generateNumberImageData places each number, renders
 * it through the NumberBurn.dll calls, composites the numbers onto the preview and writes the
 * result path to the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using Beldevo.Brabetra.JobSvc.TicketSvc;
using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.JobSvc;
using Microsoft.Win32;
using System.Globalization;
using Beldevo.DocGenWrapper;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// ASP.NET creates a page instance per request, so the instance fields below hold a single
    /// request's parsed settings and number lists.
    /// </summary>
    public class NumberPreview : System.Web.UI.Page
    {
        /// <summary>
        /// Native entry points in NumberBurn.dll. For each number, generateNumberImageData calls
        /// them in this order: Attach, SetNumberParam, ProcessImageIndex, then Finish on the
        /// returned pointer, then Dettach.
        /// </summary>
        [DllImport("NumberBurn.dll")]
        public static extern void Attach();
        [DllImport("NumberBurn.dll")]
        public static extern void SetNumberParam(ref VDT_PARAM param);
        [DllImport("NumberBurn.dll")]
        public static extern void SetNumberString(int nNumber);
        [DllImport("NumberBurn.dll")]
        public static extern IntPtr ProcessImageIndex(int Index, ref uint nImageWidth, ref uint nImageHeight);
        [DllImport("NumberBurn.dll")]
        public static extern void GetListSize();
        /// <summary>
        /// Receives the pointer that ProcessImageIndex returned, and is called only after
        /// Marshal.Copy has taken the buffer's contents.
        /// </summary>
        [DllImport("NumberBurn.dll")]
        public static extern void Finish(IntPtr pdata);
        [DllImport("NumberBurn.dll")]
        public static extern void Dettach();
        [DllImport("NumberBurn.dll")]
        public static extern IntPtr ProcessImageIndexEx(int Index, ref uint nImageWidth, ref uint nImageHeight, ref uint nActualImageWidth, ref uint nActualImageHeight);

        /// <summary>
        /// Holds the submitted-page list and the raw number-setting strings, filled by
        /// parserIniInfo from the request body.
        /// </summary>
        IniStruct iniStruct;
        /// <summary>
        /// Parallel to otherInfoList: entry i in both lists comes from the same number-setting
        /// string, and generateNumberImageData reads both lists by the same index.
        /// </summary>
        List<VDT_PARAM> numberParamList;
        List<OtherNumberInfo> otherInfoList;


        /// <summary>
        /// Reply format: nothing is written when act is missing. Otherwise a first line of 0 is
        /// followed by the preview output; on any exception the content is cleared and replaced
        /// with -1 and the message.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            string strAct = Request.Params.Get("act");
            if (strAct == null)
            {
                return;
            }
            // Written before the work so a successful reply starts with 0; ClearContent in the
            // catch removes it together with any partial output.
            Response.Output.WriteLine(0);
            
            try
            {
                // jobID is parsed for every non-null act, so a missing or non-numeric jobID
                // produces the -1 reply whatever the action is.
                int ticketid = int.Parse(Request.Params.Get("jobID"));
                if (strAct == "numberpreview")
                {
                    // numberPreview runs as the callback of AccessJob.Access and receives the
                    // JobService for this ticket id.
                    AccessJob.Access(ticketid, LockLevel.EDIT, this.numberPreview);
                }   
            }
            catch (Exception except)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(except.Message);
            }

        }


        /// <summary>
        /// Order matters here: the lists are recreated, parserIniInfo reads the body into
        /// iniStruct, preParaserNumberParams scans the raw strings, and only then does
        /// processNumberImage parse each string into the lists.
        /// </summary>
        public void numberPreview(JobService job)
        {
            this.numberParamList = new List<VDT_PARAM>();
            this.otherInfoList = new List<OtherNumberInfo>();
            parserIniInfo(job.JobID);


	        bool bTotalMark = preParaserNumberParams();

            // pageIndex is a zero-based index into iniStruct.m_PDFInfoList, whose order follows
            // the submitted items, or which holds one blank page when none were submitted.
            int nIndex = int.Parse(Request.Params.Get("pageIndex"));
	        processNumberImage(nIndex,bTotalMark);

        }

        /// <summary>
        /// Builds a SurfaceInfo for the page or imposed surface at nPageIndex and parses the number
        /// settings against it. It then picks the preview JPEG path by page kind and hands both to
        /// generateNumberImageData at 72 dpi.
        /// </summary>
        public void processNumberImage(int nPageIndex, bool bTotalPage)
        {
            PDFInfoInResDB pdfinfoInRes = iniStruct.m_PDFInfoList[nPageIndex];

            SurfaceInfo surf = new SurfaceInfo();

            if (pdfinfoInRes.m_bImpose)
            {
                string strImposePdfPath = pdfinfoInRes.m_strPdfPath;
                // Temporary copy next to the source, e.g. dir\a_Surface.pdf becomes
                // dir\a_Surface_temp.pdf. The layout metadata is read from this copy, which is
                // deleted straight afterwards.
                string strParseImposePdfPath = string.Format(@"{0}\{1}_temp.pdf", Path.GetDirectoryName(strImposePdfPath),
                    Path.GetFileNameWithoutExtension(strImposePdfPath));

                Beldevo.PDF.IDoPageInfo DoPageInfoObj = new Beldevo.PDF.DoPageInfoClass();
                DoPageInfoObj.Open(strImposePdfPath);

                string strEncryptType = DoPageInfoObj.EncryptType();
                // For this encrypt type, the decrypt plug-ins are registered on the open document
                // and MoveElecrocEncrypt is given the temp path as its output. The reader below
                // therefore opens that file rather than the encrypted source.
                if (strEncryptType == "FNRC_ELECROC")
                {
                    Beldevo.PDF.ICrypterObj crypterObj = new Beldevo.PDF.CrypterObjClass();
                    crypterObj.UnRegPlugIn(DoPageInfoObj);
                    crypterObj.RegElecroc_RC4(DoPageInfoObj);
                    crypterObj.RegStdDecrypter(DoPageInfoObj, "", "");
                    float[] fPecleBleeding = new float[4];
                    // fKeepBox is the same array object as fPecleBleeding, not a copy.
                    float[] fKeepBox = fPecleBleeding;
                    int nBleed = 0;
                    int nRotate = 0;
                    int fitFlag = -1; // 表示保护框要变成最大保护框
                    DoPageInfoObj.SetBleedAndRotate(1, fKeepBox, nBleed, nRotate, fitFlag);
                    DoPageInfoObj.MoveElecrocEncrypt(strParseImposePdfPath, fKeepBox, nBleed, nRotate);
                }
                else
                {
                    // File.Delete does nothing when the file is absent, and File.Copy without the
                    // overwrite flag throws when the destination exists. Deleting first lets a
                    // leftover temp file be replaced.
                    File.Delete(strParseImposePdfPath);
                    File.Copy(strImposePdfPath, strParseImposePdfPath);
                }
                DoPageInfoObj.Close();
                PDFInfoReader mPdfInfoReader = new PDFInfoReader(strParseImposePdfPath, "");
                // The layout XML is stored as metadata under ImpLayout and must be read before the
                // temp file is deleted below.
                string strMeta = mPdfInfoReader.GetXmlMetaData("ImpLayout");

                mPdfInfoReader.Close();
                File.Delete(strParseImposePdfPath);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strMeta);

                XmlNode root = doc.DocumentElement;
                XmlNode resPool = root.SelectSingleNode("ResourcePool");
                XmlNode inPage = resPool.SelectSingleNode("RunList[@ID='in_Page']");
                XmlNodeList plateResNodeList = inPage.SelectNodes(".//LayoutElement");
                // m_nCount is the number of LayoutElement nodes under the in_Page run list, i.e.
                // how many page placements the layout references. The total-mark expansion below
                // and the last-page marker both use this count.
                surf.m_nCount = plateResNodeList.Count;


                XmlNode layoutElem = resPool.SelectSingleNode("Layout");
                XmlNodeList surfaceNodes = layoutElem.SelectNodes(".//Signature//Sheet//Surface");
                // m_nPageNo is one-based over all Surface nodes in document order across every
                // signature and sheet, so page 3 selects the third Surface. Its parent Sheet and
                // grandparent Signature supply the names used in the fallback preview file name.
                XmlNode nodeSurface = surfaceNodes[pdfinfoInRes.m_nPageNo - 1];

                XmlNode nodeSheet = nodeSurface.ParentNode;//Sheet
                surf.m_strSheet = ((XmlElement)nodeSheet).GetAttribute("Name");
                XmlNode nodeSig  = nodeSheet.ParentNode;
                surf.m_strSignature =((XmlElement)nodeSig).GetAttribute("Name");
                XmlNodeList contentObjs = nodeSurface.SelectNodes("ContentObject");

                List<PageInfo> pageInfoList = new List<PageInfo>();
                surf.m_PageList = pageInfoList;
                surf.m_surfaceBBox = JDFFloatArray((XmlElement)nodeSurface, "SurfaceContentsBox");
               
                surf.m_bFront = (((XmlElement)nodeSurface).GetAttribute("Side") == "Front");
                // The surface CTM is the identity, so the transform in calculateNumberPosition
                // leaves points unchanged and getRotate reports 0 for it.
                surf.m_surCtm = new float[6] { 1, 0, 0, 1, 0, 0 };

                foreach (XmlNode item in contentObjs)
                {
                    PageInfo pageInfo = new PageInfo();
                    XmlElement xmlCO = (XmlElement)item;
                    
                    pageInfo.m_ClipBBox = JDFFloatArray((XmlElement)xmlCO, "ClipBox");
                    // Ord serves two roles: it is a zero-based index into plateResNodeList, and it
                    // is the key calculateNumberPosition matches against a number's page index.
                    pageInfo.m_nOrd = int.Parse(xmlCO.GetAttribute("Ord"));
                    pageInfo.m_imposeCtm= JDFFloatArray(xmlCO, "CTM");
                    XmlNode planetResNode = plateResNodeList.Item(pageInfo.m_nOrd);

                    pageInfo.m_ClipPath = JDFFloatArray((XmlElement)planetResNode, "ClipPath");
                    pageInfo.m_nPageInx = int.Parse(((XmlElement)(planetResNode)).GetAttribute("FZ_PageNo")) ;
                    XmlNode fileNode = planetResNode.SelectSingleNode("FileSpec");
                    pageInfo.m_actualName = ((XmlElement)fileNode).GetAttribute("FileName");

                    pageInfo.m_bBlank = false;
                    
                    surf.m_PageList.Add(pageInfo);
                }
                //deal with numberinfo
                List<string> expandedNumberInfoList = new List<string>();
                // With a total mark, each setting's page field is replaced by 1..m_nCount, so one
                // setting yields one entry per page. E.g. with 3 pages, "-2\tLeftUp\t..." becomes
                // "1\tLeftUp\t...", "2\tLeftUp\t..." and "3\tLeftUp\t...".
                if (bTotalPage)
                {                                      
                    //totalmark, numbernumber should multiple x
                    foreach (string strInfo in iniStruct.m_NumberInfoList)
                    {
                        int nIndex = strInfo.IndexOf("\t");
                        // The substring starts at the tab itself, so prepending the page number
                        // rebuilds a complete tab-separated record.
                        string strSub = strInfo.Substring(nIndex, strInfo.Length - nIndex);
                        for (int page = 0; page < surf.m_nCount; ++page)
                        {
                            string endstr = (page + 1).ToString() + strSub;
                            expandedNumberInfoList.Add(endstr);
                        }
                    }

                    foreach (string item in expandedNumberInfoList)
                    {
                        // parserNumberParams appends to numberParamList and otherInfoList, so the
                        // lists end up in the same order as these strings.
                        parserNumberParams(item);
                    }
                }
                else
                {
                    foreach (string item in iniStruct.m_NumberInfoList)
                    {
                        parserNumberParams(item);
                    }
                }
            }
            else
            {
                surf.m_PageList = new List<PageInfo>();
                // For a single page, m_nCount is the number of submitted items. A total mark
                // therefore expands to one entry per submitted item, and the last-page marker -1
                // maps to the last submitted item.
                surf.m_nCount = iniStruct.m_PDFInfoList.Count;
                surf.m_surfaceBBox = pdfinfoInRes.m_fBBox;
                surf.m_strSheet = string.Empty;
                surf.m_strSignature = string.Empty;
                surf.m_bFront = true; // 单页缺省都是正面                
                surf.m_surCtm = new float[6] { 1, 0, 0, 1, 0, 0 };
                PageInfo pageInfo = new PageInfo();
                pageInfo.m_ClipBBox = pdfinfoInRes.m_fBBox;
                pageInfo.m_imposeCtm = new float[6] { 1, 0, 0, 1, 0, 0 };
                // Ord is the submit index, so only a number whose page field gives this item's
                // one-based position (after the shift to zero-based) matches it in
                // calculateNumberPosition.
                pageInfo.m_nOrd = pdfinfoInRes.m_nSubmitInx;
                pageInfo.m_nPageInx = pdfinfoInRes.m_nPageNo;
                pageInfo.m_actualName = pdfinfoInRes.m_strPdfPath;
                pageInfo.m_bBlank = pdfinfoInRes.m_bBlank;
                surf.m_PageList.Add(pageInfo);
                //deal with numberinfo
                List<string> expandedNumberInfoList = new List<string>();
                // Same expansion as in the imposed branch, using the submitted-item count as the
                // page count.
                if (bTotalPage) 
                    {                                      
                        //totalmark, numbernumber should multiple x
                        foreach (string strInfo in iniStruct.m_NumberInfoList)
                        {
                            int nIndex = strInfo.IndexOf("\t");
                            string strSub = strInfo.Substring(nIndex, strInfo.Length - nIndex);
                            for (int page = 0; page < surf.m_nCount; ++page)
                            {
                                string endstr = (page + 1).ToString() + strSub;
                                expandedNumberInfoList.Add(endstr);
                            }
                        }

                        foreach (string item in expandedNumberInfoList)
                        {
                            parserNumberParams(item);
                        }
                    }
                    else
                    {
                        foreach (string item in iniStruct.m_NumberInfoList)
                        {
                            parserNumberParams(item);
                        }
                    }
            }

            
            // A blank page has no preview JPEG. The flag makes generateNumberImageData draw on a
            // white A4 canvas, and the blank path serves only as the base of the output name.
            if (pdfinfoInRes.m_bBlank)
            {
                generateNumberImageData(pdfinfoInRes.m_strPdfPath, 72, 72, surf, true);

                return;
            }
            if (pdfinfoInRes.m_bImpose)
            {
                string strPdfName = Path.GetDirectoryName(pdfinfoInRes.m_strPdfPath);
                string strActualName = Path.GetFileNameWithoutExtension(pdfinfoInRes.m_strPdfPath);
     

                string strShowString = "";

                string strImposeName = strActualName.Split('_')[0];

                // The preview named after the submitted item is preferred. If it is absent, the
                // name is rebuilt from the file name's text before its first underscore, plus the
                // signature, sheet and side. E.g. a_Surface with signature 1 and sheet 2 on the
                // front gives a_Signature1_Sheet2_Front_Pre.jpg.
                if (surf.m_bFront)
                {
                    strShowString = strPdfName + "\\" + pdfinfoInRes.m_strActualPreName + "_Pre.jpg";

                    if (!File.Exists(strShowString))
                    {
                        strShowString = strPdfName + "\\" + strImposeName + "_Signature" + surf.m_strSignature + "_Sheet" + surf.m_strSheet + "_Front_Pre.jpg";
                    }
                }
                else
                {
                    strShowString = strPdfName + "\\" + pdfinfoInRes.m_strActualPreName + "_Pre.jpg";

                    if (!File.Exists(strShowString))
                    {
                        strShowString = strPdfName + "\\" + strImposeName + "_Signature" + surf.m_strSignature + "_Sheet" + surf.m_strSheet + "_Back_Pre.jpg";
                    }
                }
                
                generateNumberImageData(strShowString, 72, 72, surf, false);

                return;
            }
            // Resource type 3 files are previewed either as a whole file or page by page,
            // depending on their folder and file name.
            if (pdfinfoInRes.m_nResType == 3)
            {

                //判断文件的父文件夹是否是Surface的名称

                string strSurfacePref = Path.GetDirectoryName(pdfinfoInRes.m_strPdfPath);
                string strSurfaceFileName = Path.GetFileNameWithoutExtension(pdfinfoInRes.m_strPdfPath);
                // A file inside a folder path containing Surfaces whose name does not end with
                // _Surface has a single preview, name_Pre.jpg.
                if (strSurfacePref.Contains("Surfaces") && !strSurfaceFileName.EndsWith("_Surface"))
                {
                    string strPreviewPath = strSurfacePref + "\\" + strSurfaceFileName + "_Pre.jpg";
                    generateNumberImageData(strPreviewPath, 72, 72, surf, false);
                }
                else
                {
                    // Otherwise the preview is per page, with a four-digit page suffix, e.g. page
                    // 7 gives name_p0007_Pre.jpg.
                    string strpageNo = string.Format("_p{0:D4}", pdfinfoInRes.m_nPageNo);
                    string strPreviewPath = strSurfacePref + "\\" + strSurfaceFileName + strpageNo + "_Pre.jpg";
                    generateNumberImageData(strPreviewPath, 72, 72, surf, false);
                }

                return;
            }
            
            // Both flags are false by this point because the blank and imposed cases returned
            // earlier, so every remaining page uses name_Pre.jpg beside its PDF.
            if (!pdfinfoInRes.m_bBlank && !pdfinfoInRes.m_bImpose)
            {
                string strPdfPath = Path.GetDirectoryName(pdfinfoInRes.m_strPdfPath);
                string strFileName = Path.GetFileNameWithoutExtension(pdfinfoInRes.m_strPdfPath);
                String strPreviewJpgPath = strPdfPath + "\\" + strFileName + "_Pre.jpg";

                generateNumberImageData(strPreviewJpgPath, 72, 72, surf, false);
                return;
            }
           
            
           
        }

        /// <summary>
        /// Reads a whitespace-separated number list from attribute name using the invariant
        /// culture, e.g. "0 0 595.3 841.9" gives {0, 0, 595.3, 841.9}. A token that fails to parse
        /// becomes 0. A missing attribute yields the one-element array {0}, because splitting an
        /// empty string gives one empty token.
        /// </summary>
        public float[] JDFFloatArray(XmlElement e, string name)
        {
            float nResult;
            string[] JobDataArray = e.GetAttribute(name).Split();
            float[] strJobData = Array.ConvertAll(JobDataArray, s => { float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out nResult); return nResult; });

            return strJobData;
        }

        /// <summary>
        /// Reads the whole request body through a StreamReader and treats it as INI sections and
        /// keys, building iniStruct from scratch.
        /// </summary>
        public void parserIniInfo(int nJobID)
        {
            StreamReader reader = new StreamReader(Request.InputStream);
            INIFileAccessor iniFileAccessor = new INIFileAccessor(reader);


            iniStruct = new IniStruct();


            // The setting count is parsed with int.Parse, so a value that is not an integer throws
            // and Page_Load answers -1.
            int nSetNumCount = int.Parse(iniFileAccessor.GetValue("JTPParams_AutoNumber", "JTPParams_SetNumCount"));

            iniStruct.m_NumberInfoList = new List<string>();

            for (int i = 0; i < nSetNumCount; ++i)
            {
                // Settings are stored under the keys NumberParams0, NumberParams1 and so on. They
                // stay raw tab-separated strings until processNumberImage parses them.
                string s = "NumberParams" + i.ToString();
                string strNumberInfo = iniFileAccessor.GetValue("AutoNumber_NumberSet", s);

                iniStruct.m_NumberInfoList.Add(strNumberInfo);

            }
            // When this count comes out as 0, the job gets a single blank page from the else
            // branch below.
            int nSubEleCount = int.Parse(iniFileAccessor.GetValue("Submit_Data_Count", "Count", "0"));

            iniStruct.m_PDFInfoList = new List<PDFInfoInResDB>();
            if (nSubEleCount != 0)
            {

                for (int i = 0; i < nSubEleCount; ++i)
                {

                    string strId = "Id" + i.ToString();
                    int nID = int.Parse(iniFileAccessor.GetValue("Submit_Data", strId)); 

                    string strName = "Name" + i.ToString();
                    string strPreviewName= iniFileAccessor.GetValue("Submit_Data", strName);

                    PDFInfoInResDB pdfInfoInRes = new PDFInfoInResDB();

                    // Id 2 marks a blank item. Any other id is a resource, looked up through the
                    // client session to get its PDF path, page number, box and resource type.
                    if (nID != 2)
                    {
                        IElecrocClient client = ClientSession.Client();
                        var result = client.Request<RetPageInfo>(new GetPageInfo() { ResID = nID});
                        pdfInfoInRes.m_strPdfPath = result.PathName;
                        string strPdfName = Path.GetDirectoryName(pdfInfoInRes.m_strPdfPath);
                        string strActualName = Path.GetFileNameWithoutExtension(pdfInfoInRes.m_strPdfPath);
                        pdfInfoInRes.m_bImpose = false;

                        // A file in a folder path containing Surfaces whose name ends with
                        // _Surface counts as an imposition result. That sends processNumberImage
                        // down the layout-metadata path.
                        if (strPdfName.Contains("Surfaces") && strActualName.EndsWith("_Surface")) //是拼版产生的结果
                        {
                            pdfInfoInRes.m_bImpose = true;
                        }

                        pdfInfoInRes.m_nPageNo = result.PageNo;
                        pdfInfoInRes.m_fBBox = result.BBox;
                        pdfInfoInRes.m_nResType = result.ResType;
                        // The submit index i becomes Ord for single pages, which ties number page
                        // fields to submitted positions.
                        pdfInfoInRes.m_nSubmitInx = i;
                        // Only the file-name part of the submitted preview name is kept;
                        // processNumberImage joins it with the PDF's folder and _Pre.jpg.
                        pdfInfoInRes.m_strActualPreName = Path.GetFileName(strPreviewName);
                        pdfInfoInRes.m_bBlank = false;
                        iniStruct.m_PDFInfoList.Add(pdfInfoInRes);
                    }
                    else
                    {
                            pdfInfoInRes = creatBlankPageInfo(nJobID);
                            iniStruct.m_PDFInfoList.Add(pdfInfoInRes);
                        
                            
                    }


                }

            }
            else if (nSubEleCount == 0)
            {

               PDFInfoInResDB  pdfInfoInRes = creatBlankPageInfo(nJobID);
               iniStruct.m_PDFInfoList.Add(pdfInfoInRes);

            }

        }
        /// <summary>
        /// Describes a blank A4 page: 595.2756 x 841.8898 points equals 210 x 297 mm at 72 points
        /// per inch. The path is built from the JobPath registry value and the job id as eight hex
        /// digits, e.g. job 255 gives JobPath\000000FF\Pages\blank.
        /// </summary>
        public PDFInfoInResDB creatBlankPageInfo(int nJobID)
        {
            PDFInfoInResDB pdfInfoInRes = new PDFInfoInResDB();
            pdfInfoInRes.m_nResType = 2;
            pdfInfoInRes.m_nPageNo = 1;
            float fWidth = 595.2756f;//采用默认的A4大小
            float fHeight = 841.8898f;
            pdfInfoInRes.m_fBBox = new float[4] { 0f, 0f, fWidth, fHeight };
            RegistryKey elecrocRegistry = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Beldevo\\Elecroc");
            string strJobPath = elecrocRegistry.GetValue("JobPath").ToString();
            pdfInfoInRes.m_strPdfPath = strJobPath + "\\" + nJobID.ToString("X8") + "\\Pages\\blank";
            pdfInfoInRes.m_nSubmitInx = 0;
            pdfInfoInRes.m_bImpose = false;
            pdfInfoInRes.m_bBlank = true;
            return pdfInfoInRes;
        }
        /// <summary>
        /// Returns true as soon as any raw setting has -2 as its first tab field, which selects the
        /// total-mark expansion in processNumberImage. An empty list returns false.
        /// </summary>
        public bool preParaserNumberParams()
        {
            string strPageIndex = string.Empty;
            foreach (string strInfo in iniStruct.m_NumberInfoList)
            {
                string[] strNumberInfo = strInfo.Split('\t');
                strPageIndex = strNumberInfo[0];
                if (strPageIndex == "-2")
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Parses one tab-separated setting into a VDT_PARAM for the native renderer and an
        /// OtherNumberInfo for placement and colour. Fields 0 to 15 are: page, corner, digits,
        /// start, prefix, suffix, x, y, font size, width factor, prefix spacing, postfix spacing,
        /// descending flag, transparency, rotation and colour.
        /// </summary>
        public void parserNumberParams(string strNumberInfo)
        {
            try
            {

                VDT_PARAM param = new VDT_PARAM();
                OtherNumberInfo otherInfo = new OtherNumberInfo();
                string[] strSplitNumInfo = strNumberInfo.Split('\t');

                // Page numbers in the setting are one-based and become zero-based, e.g. 3 becomes
                // 2. Zero and negatives pass through, so -1 stays as the last-page marker for
                // calculateNumberPosition; an empty field means page 0.
                otherInfo.m_nPageIndex = 0;
                if (strSplitNumInfo[0] != "")
                {
                    otherInfo.m_nPageIndex = int.Parse(strSplitNumInfo[0]);
                    if (otherInfo.m_nPageIndex > 0)
                    {
                        otherInfo.m_nPageIndex -= 1;
                    }

                }

                otherInfo.m_strCornor = strSplitNumInfo[1];

                param.m_nBits = 7;
                if (strSplitNumInfo[2] != "")
                {
                    param.m_nBits = int.Parse(strSplitNumInfo[2]);
                }
                param.m_startNumber = 0;
                if (strSplitNumInfo[3] != "")
                {
                    param.m_startNumber = int.Parse(strSplitNumInfo[3]);
                }

                param.m_BeforeString = strSplitNumInfo[4];
                param.m_AfterString = strSplitNumInfo[5];


                otherInfo.m_fXPos = 10f;

                if (strSplitNumInfo[6] != "")
                {
                    // Offsets are given in millimetres and converted to points, e.g. 5 mm gives 5
                    // / 25.4 * 72 ≈ 14.17 pt. The defaults 10 and 15 are used as points directly.
                    otherInfo.m_fXPos = float.Parse(strSplitNumInfo[6]) / 25.4f * 72;
                }

                otherInfo.m_fYPos = 15;
                if (strSplitNumInfo[7] != "")
                {
                    otherInfo.m_fYPos = float.Parse(strSplitNumInfo[7]) / 25.4f * 72;
                }

                param.m_nFontSize = 18;

                if (strSplitNumInfo[8] != "")
                {
                    param.m_nFontSize = int.Parse(strSplitNumInfo[8]);
                }

                param.m_nWidthMarge = 2;
                if (strSplitNumInfo[9] != "")
                {
                    param.m_nWidthMarge = int.Parse(strSplitNumInfo[9]);
                }

                param.m_fPrefixDistance = 0;
                if (strSplitNumInfo[10] != "")
                {
                    param.m_fPrefixDistance = float.Parse(strSplitNumInfo[10]);
                }
                param.m_fPostfixDistance = 0;
                if (strSplitNumInfo[11] != "")
                {
                    param.m_fPostfixDistance = float.Parse(strSplitNumInfo[11]);
                }


                // A flag of 1 stores the start number negated, e.g. start 100 becomes -100.
                if (int.Parse(strSplitNumInfo[12]) == 1)
                {
                    param.m_startNumber = -1 * param.m_startNumber;
                }

                // Fields 12 to 15 have no empty-field defaults. An empty or non-numeric value
                // throws, and the catch below skips the whole setting.
                otherInfo.m_ntransparency = int.Parse(strSplitNumInfo[13]);


                param.m_nRotate = int.Parse(strSplitNumInfo[14]);


                // Colour is "R G B" separated by single spaces, each value in 0 to 255 because it
                // is later cast to a byte.
                string[] strColors = strSplitNumInfo[15].Split(' ');
                otherInfo.m_nR = int.Parse(strColors[0]);
                otherInfo.m_nG = int.Parse(strColors[1]);
                otherInfo.m_nB = int.Parse(strColors[2]);

                param.Color = new byte[4];
                // A grey colour (R = G = B) fills only the fourth byte, e.g. 51 51 51 gives {0, 0,
                // 0, 204}. Other colours take 255 minus each channel, plus the smallest of those
                // three as the fourth byte, e.g. 255 0 0 gives {0, 255, 255, 0}.
                if (otherInfo.m_nR == otherInfo.m_nG && otherInfo.m_nG == otherInfo.m_nB)
                {
                    param.Color[0] = 0;
                    param.Color[1] = 0;
                    param.Color[2] = 0;
                    param.Color[3] = (byte)(255 - otherInfo.m_nR);
                }
                else
                {
                    param.Color[0] = (byte)(255 - otherInfo.m_nR);
                    param.Color[1] = (byte)(255 - otherInfo.m_nG);
                    param.Color[2] = (byte)(255 - otherInfo.m_nB);
                    param.Color[3] = (byte)(Math.Min(255 - otherInfo.m_nR, Math.Min(255 - otherInfo.m_nG, 255 - otherInfo.m_nB)));
                }

                // Both adds run only after every field has parsed, so a failing setting adds to
                // neither list and the indexes stay aligned.
                numberParamList.Add(param);
                otherInfoList.Add(otherInfo);
            }
            catch (Exception e)
            {
                // The error text lands in the response after the leading 0, and processing carries
                // on with the next setting.
                Response.Output.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// Finds the page on the surface that the number targets and turns the corner-relative
        /// offset into a top-down position on the surface. It stores the result in m_fActualXPos
        /// and m_fActualYPos, with the page rotation in m_nRotate. m_bFind stays false when no page
        /// matches.
        /// </summary>
        public void calculateNumberPosition(SurfaceInfo surf, ref OtherNumberInfo otherInfo)
        {
            bool bFind = false;

            float[] surfaceBBox = new float[4];
            float[] surfCtm = new float[6];

            float[] clipPath = new float[4];
            float[] clipBBox = new float[4];
            float[] imposeCtm = new float[6];

            foreach (PageInfo item in surf.m_PageList)
            {
                // The last-page marker -1 becomes m_nCount - 1; this only happens when the page
                // list has at least one entry.
                if (otherInfo.m_nPageIndex == -1) //最后一页
                {
                    otherInfo.m_nPageIndex = surf.m_nCount - 1;
                }

                // A blank page matches any page index, so a number aimed at any page lands on the
                // blank sheet.
                if  ((otherInfo.m_nPageIndex == item.m_nOrd) || (item.m_bBlank == true))
                {
                    surfaceBBox = surf.m_surfaceBBox;
                    surfCtm = surf.m_surCtm;
                    clipPath = item.m_ClipPath;
                    clipBBox = item.m_ClipBBox;
                    imposeCtm = item.m_imposeCtm;
                    bFind = true;

                    break;
                }
            }

            if (bFind)
            {
                otherInfo.m_bFind = bFind;
                /*
                 *数字位置计算是先计算出数字相对于出血线后的页大小的位置，然后再通过sheet CTM变化到sheet上的坐标系下
                 */

                //计算数字相对于出血尺寸的位置
                otherInfo.m_nRotate = 0;
                //拼大版的旋转
                int nImposeRotate = getRotate(imposeCtm);
                // The rotation is the sum of the page's impose CTM rotation and the surface CTM
                // rotation; the latter is 0 for the identity CTM set in processNumberImage.
                otherInfo.m_nRotate += nImposeRotate;
                otherInfo.m_nRotate += getRotate(surfCtm);

                int nCorner = 0;
                if (otherInfo.m_strCornor == "LeftUp") nCorner = 0;
                else if (otherInfo.m_strCornor == "LeftDown") nCorner = 1;
                else if (otherInfo.m_strCornor == "RightDown") nCorner = 2;
                else nCorner = 3;
                // The requested corner is turned by the page rotation in quarter turns. E.g.
                // LeftUp (0) on a page rotated 90 becomes 1, the LeftDown corner of the unrotated
                // clip box. Any unrecognised corner name counts as RightUp (3).
                nCorner = nCorner + (nImposeRotate / 90);
                nCorner = nCorner % 4;

                float fPageWidth = clipBBox[2] - clipBBox[0];
                float fPageHeight = clipBBox[3] - clipBBox[1];

                otherInfo.m_fActualXPos = otherInfo.m_fXPos;
                otherInfo.m_fActualYPos = otherInfo.m_fYPos;
                // For quarter-turn rotations the two offsets trade axes, because the page's width
                // runs along the surface's height.
                if (nImposeRotate == 90 || nImposeRotate == 270)
                {
                    float tempPos = otherInfo.m_fActualXPos;
                    otherInfo.m_fActualXPos = otherInfo.m_fActualYPos;
                    otherInfo.m_fActualYPos = tempPos;

                }


                float fActualXPos;
                float fActualYPos;
                // Clip box y points up, so upper corners subtract the y offset from the top edge
                // [3], and right corners subtract the x offset from the right edge [2]. E.g. box
                // {0, 0, 595, 842} with corner 0 and offsets 28.35, 42.52 gives (28.35, 799.48).
                switch (nCorner)
                {
                    case 0:
                        {
                            fActualXPos = clipBBox[0] + otherInfo.m_fActualXPos;
                            fActualYPos = clipBBox[3] - otherInfo.m_fActualYPos;
                            break;
                        }
                    case 1:
                        {
                            fActualXPos = clipBBox[0] + otherInfo.m_fActualXPos;
                            fActualYPos = clipBBox[1] + otherInfo.m_fActualYPos;
                            break;
                        }
                    case 2:
                        {
                            fActualXPos = clipBBox[2] - otherInfo.m_fActualXPos;
                            fActualYPos = clipBBox[1] + otherInfo.m_fActualYPos;
                            break;
                        }
                    case 3:
                        {
                            fActualXPos = clipBBox[2] - otherInfo.m_fActualXPos;
                            fActualYPos = clipBBox[3] - otherInfo.m_fActualYPos;
                            break;
                        }
                    default:
                        {
                            fActualXPos = otherInfo.m_fActualXPos;
                            fActualYPos = fPageHeight - otherInfo.m_fActualYPos;
                            break;
                        }
                }

                // 计算拼版纸上的位置
                otherInfo.m_fActualXPos = fActualXPos * surfCtm[0] + fActualYPos * surfCtm[2] + surfCtm[4];
                // Applies the surface CTM, which leaves the point unchanged when the CTM is the
                // identity. The next step measures y down from the top of the surface box, e.g.
                // 799.48 with a top of 842 becomes 42.52.
                otherInfo.m_fActualYPos = fActualXPos * surfCtm[1] + fActualYPos * surfCtm[3] + surfCtm[5];

                // 数据源是从下到上，需要转换成从上到下
                otherInfo.m_fActualYPos = surfaceBBox[3] - otherInfo.m_fActualYPos;

            }
            else
            {
                otherInfo.m_bFind = bFind;
            }

        }

        /// <summary>
        /// Renders each located number to a bitmap, scales it from 600 dpi to fResX/fResY and
        /// composites all of them onto the base image. It writes the saved file's path to the
        /// response, or the original preview path when no number was located.
        /// </summary>
        public void generateNumberImageData(String strPreviewJpgPath, float fResX, float fResY, SurfaceInfo surf, bool bBlank)
        {
           

            List<NumberDrawInfo> nDrawInfoList = new List<NumberDrawInfo>();
            for (int i = 0; i < numberParamList.Count; ++i)
            {
                OtherNumberInfo otherInfo = otherInfoList[i];
                calculateNumberPosition(surf, ref otherInfo);
                if (otherInfo.m_bFind)
                {
                    NumberDrawInfo nDrawInfo = new NumberDrawInfo();
                    // Each number gets its own Attach/Dettach pair around the native calls.
                    Attach();

                    VDT_PARAM param;
                    param = new VDT_PARAM();
                    // VDT_PARAM is a value type, so the changes below affect only this local copy,
                    // and the list entry keeps its parsed values.
                    param = numberParamList[i];
                    param.m_fResX = 600f;
                    param.m_fResY = 600f;
                    param.m_isAuto = 1;
                    param.m_strFontName = "宋体";
                    // Combines otherInfoList[i].m_nRotate with the setting's own rotation, reduced
                    // mod 360, e.g. 270 + 180 gives 90.
                    param.m_nRotate = (otherInfoList[i].m_nRotate + numberParamList[i].m_nRotate) % 360;

                    SetNumberParam(ref param);

                    uint nImageWidth = 0;
                    uint nImageHeight = 0;
                    // Index 0 requests the first image. The buffer is nW * nH bytes, which
                    // Marshal.Copy moves into managed memory before the bitmap is built.
                    IntPtr intP = ProcessImageIndex(0, ref nImageWidth, ref nImageHeight);
                    int nW = System.Convert.ToInt32(nImageWidth);
                    int nH = System.Convert.ToInt32(nImageHeight);
                    int len = nW * nH;
                    Byte[] pdata = new Byte[len];
                    System.Runtime.InteropServices.Marshal.Copy(intP, pdata, 0, len);

                    // The bitmap is eight times the byte width because each source byte packs
                    // eight pixels.
                    Bitmap bmp = new Bitmap(nW * 8, nH, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                    BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                        ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                    try
                    {

                        Byte rr = (Byte)otherInfoList[i].m_nR;
                        Byte gg = (Byte)otherInfoList[i].m_nG;
                        Byte bb = (Byte)otherInfoList[i].m_nB;
                        Byte aa = 255;

                        // For 32 bpp the stride is width * 4 = nW * 32 bytes. This buffer
                        // therefore holds exactly len * 8 four-byte pixels, and the sequential
                        // fill below lines up with the rows.
                        Byte[] rgbValues = new Byte[bmpData.Stride * nH];


                        //初始化位图

                        int nValueIndex = 0;
                        // Bits are read most significant first. A set bit writes the number
                        // colour, opaque, in memory order B, G, R, A; a clear bit writes white,
                        // with alpha 0 when transparency is 1 and opaque otherwise.
                        for (int index = 0; index < len; ++index)
                        {

                            Byte[] mb = new Byte[8] { 128, 64, 32, 16, 8, 4, 2, 1 };

                            for (int mask_i = 0; mask_i < 8; ++mask_i)
                            {
                                if ((pdata[index] & mb[mask_i]) == mb[mask_i])
                                {
                                    rgbValues[nValueIndex++] = bb;
                                    rgbValues[nValueIndex++] = gg;
                                    rgbValues[nValueIndex++] = rr;
                                    rgbValues[nValueIndex++] = aa;
                                }
                                else
                                {
                                    rgbValues[nValueIndex++] = 255;
                                    rgbValues[nValueIndex++] = 255;
                                    rgbValues[nValueIndex++] = 255;
                                    if (otherInfoList[i].m_ntransparency == 1)
                                    {
                                        rgbValues[nValueIndex++] = 0;
                                    }
                                    else
                                    {
                                        rgbValues[nValueIndex++] = 255;
                                    }

                                }
                            }
                        }

                        System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, bmpData.Scan0, rgbValues.Length);

                        bmp.SetResolution((Single)param.m_fResX, (Single)param.m_fResY);

                        bmp.UnlockBits(bmpData);
                        // The 600 dpi render is scaled to the target resolution, truncating to
                        // whole pixels. E.g. at 72 dpi a 50-byte by 200-row image gives nPostWidth
                        // 6 and nPostHeight 24, i.e. a 48 x 24 pixel bitmap.
                        int nPostWidth = (int)((float)nW * fResX / 600);
                        int nPostHeight = (int)((float)nH * fResY / 600);

                        Bitmap bitmp = new Bitmap(bmp, nPostWidth * 8, nPostHeight);
                        bitmp.SetResolution(fResX, fResY);

                        // Positions in points become pixels at the target resolution; at 72 dpi
                        // the numbers are unchanged.
                        float xpos = otherInfoList[i].m_fActualXPos / 72 * fResX;
                        float ypos = otherInfoList[i].m_fActualYPos / 72 * fResY;

                        // getXYPostion moves the draw point so that the chosen corner of the
                        // number image, rather than its top-left, sits at the computed point. It
                        // receives the setting's own rotation, not the combined one.
                        getXYPostion(ref xpos, ref ypos, otherInfoList[i].m_strCornor,
                            numberParamList[i].m_nRotate, otherInfoList[i].m_nRotate, nPostWidth * 8, nPostHeight);


                        nDrawInfo.m_bmpNumber = bitmp;
                        nDrawInfo.m_fX = xpos;
                        nDrawInfo.m_fY = ypos;
                        nDrawInfo.m_nWidth = nPostWidth;
                        nDrawInfo.m_nHeight = nPostHeight;

                        nDrawInfoList.Add(nDrawInfo);


                        bmp.Dispose();

                        // The native buffer is released only after its contents were copied, and
                        // Dettach closes the Attach above.
                        Finish(intP);
                        Dettach();

                    }
                    catch (Exception except)
                    {
                        Response.Output.WriteLine(except.Message);
                        // A failure for this number writes its message to the response and moves
                        // on to the next number.
                        continue;
                    }

                }

            }

            // With nothing to draw, the untouched preview path is returned so the caller can still
            // show the page.
            if (nDrawInfoList.Count == 0)
            {
                Response.Output.Write(strPreviewJpgPath);
                return;
            }

            Bitmap if_bmp;
            if (false == bBlank)
            {
                //原始预览图
                if_bmp = new Bitmap(Path.GetFullPath(strPreviewJpgPath));
            }
            else
            {
                //白页预览图
                int paperWidthInPixel = (int)(210.0f * fResX / 25.4);
                // A4 in pixels at the target resolution, e.g. at 72 dpi, 210 mm gives 595 pixels
                // and 297 mm gives 841 after truncation.
                int paperHeightInPixel = (int)(297.0f * fResY / 25.4);
                Rectangle rect = new Rectangle(0, 0, paperWidthInPixel, paperHeightInPixel);
                if_bmp = new Bitmap(paperWidthInPixel, paperHeightInPixel, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                BitmapData bmpData = if_bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, if_bmp.PixelFormat);
                IntPtr ptr = bmpData.Scan0;
                int bytes = bmpData.Stride * bmpData.Height;
                byte[] rgbValues = new byte[bytes];
                System.Runtime.InteropServices.Marshal.Copy(ptr, rgbValues, 0, bytes);

                // Setting every byte to 255 makes each pixel opaque white, since alpha is one of
                // the four bytes.
                for (int i = 0; i < rgbValues.Length; ++i)
                {
                    rgbValues[i] = 255;
                }

                System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, ptr, bytes);

                if_bmp.UnlockBits(bmpData);
            }



            Graphics graphic = Graphics.FromImage(if_bmp);


            foreach (NumberDrawInfo item in nDrawInfoList)
            {


                // Each number is drawn at its own pixel size (width * 8 by height) with its
                // top-left at the adjusted point, so no scaling happens here.
                graphic.DrawImage(item.m_bmpNumber,
                   new RectangleF(item.m_fX, item.m_fY, item.m_nWidth * 8, item.m_nHeight),
                   new RectangleF(0, 0, item.m_nWidth * 8, item.m_nHeight),
                   GraphicsUnit.Pixel);
            }

            // The suffix is appended to the full preview name, e.g. x_Pre.jpg becomes
            // x_Pre.jpg_addNumber.jpg; a blank page gives blank_addNumber.jpg in its Pages folder.
            string strPostPath = strPreviewJpgPath + "_addNumber.jpg";
            
            if_bmp.Save(Path.GetFullPath(strPostPath), ImageFormat.Jpeg);
            graphic.Dispose();
            if_bmp.Dispose();
            // The path is written with no line break, following the leading 0 line.
            Response.Output.Write(strPostPath);
        }

        /// <summary>
        /// Reads the quarter-turn rotation from the first two CTM entries, a and b. With b = 0, a ≥
        /// 0.01 gives 0 and a ≤ -0.01 gives 180; with a = 0, b ≥ 0.01 gives 90 and b ≤ -0.01 gives
        /// 270. E.g. {0, 1, -1, 0, tx, ty} gives 90; anything else, including non-quarter turns,
        /// gives 0.
        /// </summary>
        public int getRotate(float[] fCTM)
        {
            int nRotate = 0;

            if (fCTM[0] >= 0.01f && fCTM[1] == 0)
            {
                nRotate = 0;
            }
            else if (fCTM[0] <= -0.01f && fCTM[1] == 0)
            {
                nRotate = 180;
            }
            else if (fCTM[1] <= -0.01f && fCTM[0] == 0)
            {
                nRotate = 270;
            }
            else if (fCTM[1] >= 0.01f && fCTM[0] == 0)
            {
                nRotate = 90;
            }
            else
            {
                nRotate = 0;
            }

            return nRotate;
        }

        /// <summary>
        /// Shifts the top-left draw point by the image width, height or both so that the requested
        /// corner meets the point. Within each corner every nNumRotate branch applies the same
        /// shifts, so only nCotentRotate matters. A rotation other than 0, 90, 180 or 270, or an
        /// unknown corner name, leaves the point unchanged.
        /// </summary>
        public void getXYPostion(ref float Xpos, ref float Ypos, string strCornor,
            int nNumRotate, int nCotentRotate, int nNumberWidth, int nNumberHeight)
        {
            // LeftUp: content rotation 0 gives no shift, 90 shifts up by the height, 180 shifts
            // left and up, and 270 shifts left by the width.
            if (strCornor == "LeftUp")
            {
                if (nNumRotate == 0)
                {

                    if (nCotentRotate == 0)
                    {

                    }
                    else if (nCotentRotate == 90)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 180)
                    {

                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;


                    }
                    else if (nCotentRotate == 270)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                }
                else if (nNumRotate == 90)
                {
                    if (nCotentRotate == 0)
                    {

                    }
                    else if (nCotentRotate == 90)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 180)
                    {
                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;
                    }
                    else if (nCotentRotate == 270)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                }
                else if (nNumRotate == 180)
                {
                    if (nCotentRotate == 0)
                    {

                    }
                    else if (nCotentRotate == 90)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 180)
                    {
                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;
                    }
                    else if (nCotentRotate == 270)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }

                }
                else if (nNumRotate == 270)
                {
                    if (nCotentRotate == 0)
                    {

                    }
                    else if (nCotentRotate == 90)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 180)
                    {
                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;
                    }
                    else if (nCotentRotate == 270)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                }
            }
            else if (strCornor == "LeftDown")
            {
                // LeftDown: content rotation 0 shifts up, 90 shifts left and up, 180 shifts left,
                // and 270 gives no shift.
                if (nNumRotate == 0)
                {

                    if (nCotentRotate == 0)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 90)
                    {

                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;


                    }
                    else if (nCotentRotate == 180)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                    else if (nCotentRotate == 270)
                    {

                    }
                }
                else if (nNumRotate == 90)
                {
                    if (nCotentRotate == 0)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 90)
                    {
                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;
                    }
                    else if (nCotentRotate == 180)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                    else if (nCotentRotate == 270)
                    {

                    }
                }
                else if (nNumRotate == 180)
                {
                    if (nCotentRotate == 0)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 90)
                    {
                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;
                    }
                    else if (nCotentRotate == 180)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                    else if (nCotentRotate == 270)
                    {

                    }
                }
                else if (nNumRotate == 270)
                {
                    if (nCotentRotate == 0)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 90)
                    {
                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;
                    }
                    else if (nCotentRotate == 180)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                    else if (nCotentRotate == 270)
                    {

                    }
                }
            }
            else if (strCornor == "RightDown")
            {
                // RightDown: content rotation 0 shifts left and up, 90 shifts left, 180 gives no
                // shift, and 270 shifts up.
                if (nNumRotate == 0)
                {

                    if (nCotentRotate == 0)
                    {
                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;
                    }
                    else if (nCotentRotate == 90)
                    {

                        Xpos = Xpos - nNumberWidth;

                    }
                    else if (nCotentRotate == 180)
                    {

                    }
                    else if (nCotentRotate == 270)
                    {

                        Ypos = Ypos - nNumberHeight;


                    }
                }
                else if (nNumRotate == 90)
                {
                    if (nCotentRotate == 0)
                    {
                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;
                    }
                    else if (nCotentRotate == 90)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                    else if (nCotentRotate == 180)
                    {

                    }
                    else if (nCotentRotate == 270)
                    {

                        Ypos = Ypos - nNumberHeight;
                    }
                }
                else if (nNumRotate == 180)
                {
                    if (nCotentRotate == 0)
                    {
                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;
                    }
                    else if (nCotentRotate == 90)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                    else if (nCotentRotate == 180)
                    {

                    }
                    else if (nCotentRotate == 270)
                    {
                        Ypos = Ypos - nNumberHeight;
                    }
                }
                else if (nNumRotate == 270)
                {
                    if (nCotentRotate == 0)
                    {
                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;
                    }
                    else if (nCotentRotate == 90)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                    else if (nCotentRotate == 180)
                    {

                    }
                    else if (nCotentRotate == 270)
                    {
                        Ypos = Ypos - nNumberHeight;
                    }
                }
            }
            else if (strCornor == "RightUp")
            {
                // RightUp: content rotation 0 shifts left, 90 gives no shift, 180 shifts up, and
                // 270 shifts left and up. As in the other corners, each quarter turn moves the
                // anchor one corner further around the image.
                if (nNumRotate == 0)
                {

                    if (nCotentRotate == 0)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                    else if (nCotentRotate == 90)
                    {

                    }
                    else if (nCotentRotate == 180)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 270)
                    {

                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;


                    }
                }
                else if (nNumRotate == 90)
                {
                    if (nCotentRotate == 0)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                    else if (nCotentRotate == 90)
                    {

                    }
                    else if (nCotentRotate == 180)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 270)
                    {

                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;


                    }
                }
                else if (nNumRotate == 180)
                {
                    if (nCotentRotate == 0)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                    else if (nCotentRotate == 90)
                    {

                    }
                    else if (nCotentRotate == 180)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 270)
                    {

                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;


                    }
                }
                else if (nNumRotate == 270)
                {
                    if (nCotentRotate == 0)
                    {
                        Xpos = Xpos - nNumberWidth;
                    }
                    else if (nCotentRotate == 90)
                    {

                    }
                    else if (nCotentRotate == 180)
                    {
                        Ypos = Ypos - nNumberHeight;

                    }
                    else if (nCotentRotate == 270)
                    {

                        Xpos = Xpos - nNumberWidth;

                        Ypos = Ypos - nNumberHeight;


                    }
                }
            }
        }

        /// <summary>
        /// Passed by ref to SetNumberParam, so the field order, types and SizeConst values define
        /// the memory the native side reads. The struct uses C#'s default sequential layout, and
        /// each ByValTStr field is marshalled as a fixed-size inline character buffer.
        /// </summary>
        public struct VDT_PARAM
        {
            public float m_fResX;					// x方向分辨率
            public float m_fResY;					// y方向分辨率
            public int m_nPosx;						// 印刷区X坐标
            public int m_nPosy;						// 印刷区Y坐标
            public int m_nPos;						// 位置
            public int m_nRotate;					// 旋转角度
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public String m_strFontName;			// 字体文件名
            public int m_nFontSize;					// 字体大小
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public String m_strInfoText;				// 文字信息
            public int m_nWidthMarge;				// 宽边系数
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public String m_strIniFile;				// ini配置文件
            public int m_nBits;						// 编号位数
            public int m_startNumber;				// 起始编号,负数表示递减
            public int m_isAuto;					// 是否是自动编号
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
            public String m_AfterString;			// 编号后缀
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
            public String m_BeforeString;			// 编号前缀
            public int m_isColor;					// 是否是彩色印
            /// <summary>
            /// parserNumberParams fills this from the RGB setting; the array needs exactly four
            /// elements to match SizeConst.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Color;					//颜色
            public float m_fPrefixDistance;			//前补空：主要是因为打印机原因出血会把编号前面的WAREN去掉，取前补空为8个空格的宽度（0.8mm）。
            public float m_fPostfixDistance;		//后补空
        }
    }
}
