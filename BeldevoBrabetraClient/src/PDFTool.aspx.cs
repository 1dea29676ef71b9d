/*
 * Serves an HTTP endpoint that reads an "act" parameter and sends it to one handler. Each handler
 * builds a typed request from query or form values, sends it through the session's client, and
 * writes the reply as plain text lines. Every response starts with a line "0". A handler then
 * appends a bare value, a "Result=" line, or an INI-style section wrapping the returned message.
 * Any exception from a handler is caught in Page_Load, which appends "-1" and "Request failed" and
 * traces the details; this includes a missing or malformed numeric parameter.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Collections.Generic;
using Beldevo.Brabetra.Client.Contract;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// Text-only page whose output is built entirely through Response.Output and Response.Write
    /// rather than through page markup controls.
    /// </summary>
    public class PDFTool : System.Web.UI.Page
    {
        /// <summary>
        /// Matches "act" by exact, case-sensitive comparison, and the expected values mix casing
        /// ("GetStampUsers" beside "getprogpath"), so callers must send them verbatim. A missing
        /// "act" is null, matches nothing, and ends in the "Invalid Action Argument" exception
        /// handled below.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // Written before dispatch, so even a failed request begins with this line; an unknown
            // action yields the body "0", "-1", "Request failed".
            Response.Output.WriteLine(0);
            try
            {
                string act = Request.Params.Get("act");
                if (act == "writeRefIn")
                {
                    WriteRefIn();
                }
                else if (act == "addNode")
                {
                    AddPDFToolNode();
                }
                else if (act == "isExisting")
                {
                    CheckFileExist();
                }
                else if (act == "mergePage")
                {
                    MergePage();
                }
                else if (act == "rotatezoompage")
                {
                    RotateZoomPage();
                }
                else if (act == "splitpage")
                {
                    SplitPage();
                }
                else if(act == "translatepage")
                {
                    TranslatePage();
                }
                else if(act == "delregion")
                {
                    DeleteRegion();
                }
                else if (act == "GetStampUsers")
                {
                    GetStampUsers();
                }
                else if (act == "GetStampList")
                {
                    GetStampList();
                }
                else if (act == "stamppdfex")
                {
                    StampPdfEx();
                }
                else if (act == "getprogpath")
                {
                    GetProgPath();
                }
                else if (act == "gettpllist")
                {
                    GetTplList();
                }
                else if (act == "gettplpath")
                {
                    GetTplPath();
                }
                else if(act == "submit")
                {
                    SubmitJob();
                }
                else if(act == "deletetpl")
                {
                    DeleteTpl();
                }
                else if(act == "gettplpreviewsize")
                {
                    GetTplPreviewSize();
                }
                else if(act == "getStampInfo")
                {
                    GetStampInfo();
                }
                else
                {
                    throw new Exception("Invalid Action Argument");
                }
            }
            catch (Exception ex)
            {
                // The client sees only the "-1" marker and a fixed message with no trailing
                // newline; the exception text goes to the trace listeners, not to the response.
                Response.Write("-1\n");
                Response.Write("Request failed");
                System.Diagnostics.Trace.TraceError(ex.ToString());
                Response.Flush();
            }
        }

        #region Web 窗体设计器生成的代码

        /// <summary>
        /// InitializeComponent runs before base.OnInit so that Page_Load is attached to Load before
        /// the rest of the page lifecycle proceeds.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        #endregion

        #region Own Functions

        /// <summary>
        /// Requires an integer "jobID"; on success the body is "0" followed by the node id returned
        /// for that job.
        /// </summary>
        private void AddPDFToolNode()
        {
            IElecrocClient clt = ClientSession.Client();

            RetCreatePDFToolNode ret = clt.Request<RetCreatePDFToolNode>(new CreatePDFToolNode
            {
                JobID = int.Parse(Request.Params["jobID"])
            });
            Response.Output.WriteLine(ret.NodeID);
        }

        /// <summary>
        /// Reads the request body as one resource id per line, e.g. a body "12\n34" produces ResID
        /// [12, 34] for the node given by "nodeID". Nothing is written on success beyond the
        /// leading "0".
        /// </summary>
        public void WriteRefIn()
        {
            System.IO.StreamReader sread = new System.IO.StreamReader(Request.InputStream);

            List<string> textRead = new List<string>();
            string temp = null;
            while ((temp = sread.ReadLine()) != null)
            {
                textRead.Add(temp);
            }
            // An empty body is rejected here before any call is made; a blank or non-numeric line
            // instead fails later in int.Parse while the request object is being built, so again
            // no call reaches the client.
            if (textRead.Count == 0)
            {
                throw new Exception("none input resource");
            }
            IElecrocClient clt = ClientSession.Client();

            clt.Request(new PDFToolWriteRefIn
            {
                NodeID = int.Parse(Request.Params["nodeID"]),
                ResID = (from o in textRead select int.Parse(o)).ToArray()
            });
        }

        /// <summary>
        /// Checks a file name under the given node and echoes the returned FileExist value as the
        /// line after "0"; "name" is passed through unparsed and may be null.
        /// </summary>
        private void CheckFileExist()
        {
            IElecrocClient clt = ClientSession.Client();

            PDFToolRetCheckExist ret = clt.Request<PDFToolRetCheckExist>(new PDFToolCheckExist
                {
                    NodeID = int.Parse(Request.Params["nodeID"]),
                    FileName = Request.Params["name"]
                });
            Response.Output.WriteLine(ret.FileExist);
        }

        /// <summary>
        /// Combines a page from one resource into a page of another. The four ids and two page
        /// numbers must parse as integers. The two imposition flags are true only for the exact
        /// text "1". Every other value, including a missing one, gives false. All remaining fields
        /// are forwarded as raw strings, null when absent.
        /// </summary>
        private void MergePage()
        {
            IElecrocClient clt = ClientSession.Client();

            // The response line is "Result=" followed by the returned result, e.g. "Result=0".
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new MergePageRequest
    {
        JobID = int.Parse(Request.Params["jobID"]),
        NodeID = int.Parse(Request.Params["nodeID"]),
        MainPageResID = int.Parse(Request.Params["mainPageresID"]),
        MergePageResID = int.Parse(Request.Params["mergePageresID"]),
        MainPageIsSurface = Request.Params["mainPageImposFlag"] == "1" ? true : false,
        MergePageIsSurface = Request.Params["mergePageImposFlag"] == "1" ? true : false,
        MainName = Request.Params["mainName"],
        MergeName = Request.Params["mergeName"],
        NewName = Request.Params["newName"],
        MainPageSize = Request.Params["mainPageSize"],
        MovePageSizeToMain = Request.Params["movePageSizeToMain"],
        MovePageCTM = Request.Params["movePageCTM"],
        MovePageSizeToMerge = Request.Params["movePageSizeToMerge"],
        NewFile = Request.Params["newFile"],
        MainPDFFileName = Request.Params["MainPDFFileName"],
        SubPDFFileName = Request.Params["SubPDFFileName"],
        MainPageNo = int.Parse(Request.Params["mainPageNo"]),
        MergePageNo = int.Parse(Request.Params["mergePageNo"])
    });

            Response.Output.WriteLine("Result=" + ret.Result);
        }

        /// <summary>
        /// The same "PageNo" parameter fills both PageRange (as text) and PageNo (as int), so it
        /// must be a single integer such as "3" or int.Parse throws. HorSize and VerSize are parsed
        /// with float.Parse, which follows the server's current culture for the decimal separator.
        /// </summary>
        private void RotateZoomPage()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new RotateZoomPageRequest
                {
                    JobID = int.Parse(Request.Params["jobID"]),
                    NodeID = int.Parse(Request.Params["nodeID"]),
                    ResID = int.Parse(Request.Params["resID"]),
                    IsSurface = Request.Params["imposFlag"] == "1" ? true : false,
                    PdfName = Request.Params["PdfName"],
                    PdfDstPath = Request.Params["DstPdfName"],
                    PageRange = Request.Params["PageNo"],
                    HorSize = float.Parse(Request.Params["HorSize"]),
                    VerSize = float.Parse(Request.Params["VerSize"]),
                    Pwd = Request.Params["Password"],
                    PageNo = int.Parse(Request.Params["PageNo"]),
                    Rotate = int.Parse(Request.Params["Rotate"]),
                    PDFFileName = Request.Params["PDFFileName"]
                });
            Response.Output.WriteLine("Result=" + ret.Result);
        }

        /// <summary>
        /// Like RotateZoomPage, "PageNo" feeds both PageRange and PageNo and must therefore be one
        /// integer. Width, Height and the two overlap values are all required floats; note the
        /// parameter names "OverLapX" and "OverLapY" use a capital L.
        /// </summary>
        private void SplitPage()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new SplitPageRequest
            {
                JobID = int.Parse(Request.Params["jobID"]),
                NodeID = int.Parse(Request.Params["nodeID"]),
                ResID =int.Parse(Request.Params["resID"]),
                IsSurface = Request.Params["imposFlag"] == "1" ? true : false,
                PdfName = Request.Params["PdfName"],
                PdfDstPath = Request.Params["DstPdfName"],
                PageRange = Request.Params["PageNo"],
                PageNo = int.Parse(Request.Params["PageNo"]),
                Width = float.Parse(Request.Params["Width"]),
                Height = float.Parse(Request.Params["Height"]),
                OverlapX = float.Parse(Request.Params["OverLapX"]),
                OverlapY = float.Parse(Request.Params["OverLapY"]),
                Pwd = Request.Params["Password"],
                PDFFileName = Request.Params["PDFFileName"]
            });
            Response.Output.WriteLine("Result=" + ret.Result);
        }

        /// <summary>
        /// All six size and offset values are required floats read with the current culture. Source
        /// file and destination name are forwarded unchecked; the flag follows the same "1" rule as
        /// the other handlers.
        /// </summary>
        private void TranslatePage()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new TranslatePageRequest
            {
                JobID = int.Parse(Request.Params["jobID"]),
                NodeID = int.Parse(Request.Params["nodeID"]),
                ResID = int.Parse(Request.Params["resID"]),
                IsSurface = Request.Params["imposFlag"] == "1" ? true : false,
                SrcPDFFileName = Request.Params["srcPDFFileName"],
                DstName = Request.Params["dstName"],
                SrcPageSizeX = float.Parse(Request.Params["srcPageSizeX"]),
                SrcPageSizeY = float.Parse(Request.Params["srcPageSizeY"]),
                DstPageSizeX = float.Parse(Request.Params["dstPageSizeX"]),
                DstPageSizeY = float.Parse(Request.Params["dstPageSizeY"]),
                Src2DstX = float.Parse(Request.Params["src2dstX"]),
                Src2DstY = float.Parse(Request.Params["src2dstY"])
            });
            Response.Output.WriteLine("Result=" + ret.Result);
        }

        /// <summary>
        /// The region description in "delRegion" is passed through as an unparsed string, while the
        /// two source page sizes must parse as floats.
        /// </summary>
        private void DeleteRegion()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new DeleteRegionRequest
            {
                JobID = int.Parse(Request.Params["jobID"]),
                NodeID = int.Parse(Request.Params["nodeID"]),
                ResID = int.Parse(Request.Params["resID"]),
                IsSurface = Request.Params["imposFlag"] == "1" ? true: false,
                SrcPDFFileName = Request.Params["srcPDFFileName"],
                DstName = Request.Params["dstName"],
                DelRegion = Request.Params["delRegion"],
                SrcPageSizeX = float.Parse(Request.Params["srcPageSizeX"]),
                SrcPageSizeY = float.Parse(Request.Params["srcPageSizeY"])   
            });
            Response.Output.WriteLine("Result=" + ret.Result);  
        }

        /// <summary>
        /// Reads "usertype" through the Request indexer rather than Request.Params; the indexer
        /// also searches query string, form, cookies and server variables, in that order, taking
        /// the first match.
        /// </summary>
        private void GetStampUsers()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new GetStampUsersRequest
            {
                UserType = int.Parse(Request["usertype"])
            });

            // For a message "a,b" the output after "0" is "[UserNames]", "names=a,b", then an
            // empty line, because WriteLine adds a newline after the format's own trailing "\n".
            Response.Output.WriteLine(string.Format("[UserNames]\nnames={0}\n", ret.Message));
        }

        /// <summary>
        /// None of the four name and password values is parsed, so missing ones arrive as null and
        /// only the service can reject them.
        /// </summary>
        private void GetStampList()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new GetStampListRequest
            {
                Name1 = Request.Params["name1"],
                Pass1 = Request.Params["pass1"],
                Name2 = Request.Params["name2"],
                Pass2 = Request.Params["pass2"]
            });

            // Uses the same section layout as GetStampUsers, with "[StampsInfo]" and the key
            // "info".
            Response.Output.WriteLine(string.Format("[StampsInfo]\ninfo={0}\n", ret.Message));
        }

        /// <summary>
        /// "time" maps to Minutes and "times" to Times. Both must be integers, as must "isRepeat"
        /// and "PageNo". The stamp id list and the position/size list stay raw strings for the
        /// service to interpret.
        /// </summary>
        private void StampPdfEx()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new StampPdfExRequest
            {
                JobID = int.Parse(Request.Params["jobID"]),
                NodeID = int.Parse(Request.Params["nodeID"]),
                ResID = int.Parse(Request.Params["resID"]),
                IsSurface = Request.Params["imposFlag"] == "1" ? true : false,
                Name1 = Request.Params["name1"],
                Pass1 = Request.Params["pass1"],
                Name2 = Request.Params["name2"],
                Pass2 = Request.Params["pass2"],
                Minutes = int.Parse(Request.Params["time"]),
                Times = int.Parse(Request.Params["times"]),
                StampIDs = Request.Params["stampids"],
                StampXywhs = Request.Params["stampxywhs"],
                PdfName = Request.Params["PdfName"],
                PdfDstPath = Request.Params["DstPdfName"],
                PageNo = int.Parse(Request.Params["PageNo"]),
                PdfFileName = Request.Params["PDFFileName"],
                IsRepeat = int.Parse(Request.Params["isRepeat"])
            });
            Response.Output.WriteLine("Result=" + ret.Result); 
        }

        /// <summary>
        /// Sends an empty request; the returned message is wrapped under "[OperationInfo]" with key
        /// "info".
        /// </summary>
        private void GetProgPath()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new GetProgPathRequest
            {
            });

            Response.Output.WriteLine(string.Format("[OperationInfo]\ninfo={0}\n", ret.Message));
        }

        /// <summary>
        /// Unlike GetProgPath and GetTplPath, the message is written bare with no section header,
        /// so its layout is whatever the service returns.
        /// </summary>
        private void GetTplList()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new GetTplListRequest
            {
            });

            Response.Output.WriteLine(ret.Message);
        }

        /// <summary>
        /// Same empty request and "[OperationInfo]" wrapping as GetProgPath, differing only in the
        /// request type.
        /// </summary>
        private void GetTplPath()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new GetTplPathRequest
            {
            });

            Response.Output.WriteLine(string.Format("[OperationInfo]\ninfo={0}\n", ret.Message));
        }

        /// <summary>
        /// The "TplPath" parameter fills the TplName field. StartX and StartY are required floats,
        /// and ShowMode must be an integer.
        /// </summary>
        private void SubmitJob()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new SubmitJobRequest
                {
                    JobID = int.Parse(Request.Params["jobID"]),
                    NodeID = int.Parse(Request.Params["nodeID"]),
                    ResID = int.Parse(Request.Params["resID"]),
                    IsSurface = Request.Params["imposFlag"] == "1"? true : false,
                    PdfName = Request.Params["PdfName"],
                    PdfDstPath = Request.Params["DstPdfName"],
                    PageNo = int.Parse(Request.Params["PageNo"]),
                    TplName = Request.Params["TplPath"],
                    StartX = float.Parse(Request.Params["StartX"]),
                    StartY = float.Parse(Request.Params["StartY"]),
                    Pwd = Request.Params["Password"],
                    PdfFileName = Request.Params["PDFFileName"],
                    ShowMode = int.Parse(Request.Params["ShowMode"])
                });

            Response.Output.WriteLine("Result=" + ret.Result);  
        }

        /// <summary>
        /// Answers with the service message under "[OperationInfo]" instead of a "Result=" line; a
        /// missing "TplName" is forwarded as null.
        /// </summary>
        private void DeleteTpl()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new DeleteTplRequest
                {
                    TplName = Request.Params["TplName"]
                });

            Response.Output.WriteLine(string.Format("[OperationInfo]\ninfo={0}\n", ret.Message));
        }

        /// <summary>
        /// Writes the service message bare, like GetTplList.
        /// </summary>
        private void GetTplPreviewSize()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new GetTplPreviewSizeRequest
            {
                TplName = Request.Params["TplName"]
            });

            Response.Output.WriteLine(ret.Message);
        }

        /// <summary>
        /// Here "imposFlag" is parsed as an integer rather than compared with "1". It must be
        /// numeric, and its value is forwarded unchanged instead of being reduced to true or false.
        /// </summary>
        private void GetStampInfo()
        {
            IElecrocClient clt = ClientSession.Client();
            PDFToolResponse ret = clt.Request<PDFToolResponse>(new GetStampInfoRequest
            {
                JobID = int.Parse(Request.Params["jobID"]),
                FileName = Request.Params["fileName"],
                ImposFlag = int.Parse(Request.Params["imposFlag"])
            });

            Response.Output.WriteLine(string.Format("[StampsPosition]\ninfo={0}\n", ret.Message));
        }

        #endregion

    }
    #region my cla
    /// <summary>
    /// Plain data holder with public fields: two integers and a path string per page, with no
    /// behavior.
    /// </summary>
    public class RotatePageInfo
    {
       public int m_nPageNo;
       public int m_nResType;
       public string m_strPath;
    }
    /// <summary>
    /// Holds a count, a rotation value and a list of page records; the list field starts as null
    /// until a caller assigns it.
    /// </summary>
    public class RotateInfo 
    {
     public int m_nPageCount;
     public int m_nRotate;
     public List<RotatePageInfo> m_nPageList;    
    }
    #endregion
}
