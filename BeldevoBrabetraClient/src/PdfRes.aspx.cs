/*
 * Handles page-resource actions for a web client, chosen by act. Listing and removing a job's
 * resources run under a process-level job lock; other actions change color mode or creep for a set
 * of resources, or pre-check and perform a copy of pages into a node. Lists of IDs come from the
 * request body, one integer per line, and are de-duplicated before sending. Replies are plain text
 * lines starting with 0; an ExceptionBase writes its own reply, and any other failure replaces the
 * output with -1 and the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.DBSvc;

using System.IO;
using System.Text;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.JobSvc.TicketSvc;

namespace Beldevo.Brabetra.Client
{
    public class PdfRes : System.Web.UI.Page
    {
        

        private void Page_Load(object sender, EventArgs e)
        {
            string act = Request.Params.Get("act");
            // Without act, nothing is written; an act that matches no branch leaves only the 0
            // line.
            if (act == null) return;
            Response.Output.WriteLine(0);
            try
            {
                if (act == "load")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    // load and remove run their handler through AccessJob with the job locked at
                    // process level, and the handler receives the job's service object.
                    AccessJob.Access(jobID, LockLevel.Process, this.LoadPdfPage);
                }
                else if (act == "remove")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobID, LockLevel.Process, this.RemovePdfPage);
                }
                else if (act == "mask")
                {
                    MaskPdfPage();
                }
                else if (act == "preCopy") 
                {
                    PreCopyPDFPage();
                }
                else if (act == "copy")
                {
                    CopyPDFPage();
                }
                else if (act == "changeColor")
                {
                    this.ChangeColor();
                }
                else if(act == "changeCreep")
                {
                    this.ChangeCreep();
                }
            }
            catch (ExceptionBase ee)
            {
                // ClearContent drops the leading 0 but keeps headers before the exception writes
                // its own reply.
                Response.ClearContent();
                ee.WriteTo(Response.Output);
            }
            catch (Exception ee)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ee.Message);
            }
        }

        private IEnumerable<string> ReadLines() 
        {
            // Lines are read lazily as ASCII, so the body is not consumed until the sequence is
            // enumerated.
            var read = new StreamReader(Request.InputStream, Encoding.ASCII);
            while (true) 
            {
                var line = read.ReadLine();
                if (line == null) break;
                yield return line;
            }
        }
        private IEnumerable<int> ReadIntList() 
        {
            // Parsing is also deferred: a non-numeric line throws only when the caller enumerates,
            // for example at ToArray, and the page then replies -1 with the message.
            return from s in ReadLines() select int.Parse(s);
        }

        /// <summary>
        /// Sends two GetResInfo queries, for resource types 2 and 3, and writes their entries in
        /// that order through LocalRes.WriteResInfo.
        /// </summary>
        private void LoadPdfPage(JobService job) 
        {
            var request = new GetResInfo();
            request.JobID = job.JobID;
            request.ResType = 2;
            var retPdf = request.Request<RetResInfo>();
            request = new GetResInfo();
            request.JobID = job.JobID;
            request.ResType = 3;
            var retPic = request.Request<RetResInfo>();

            var result = retPdf.Info.Concat(retPic.Info);
            LocalRes.WriteResInfo(result, Response.Output);
        }

        private void RemovePdfPage(JobService job) 
        {
            // ResID is passed to the ticket as the raw query string value.
            job.Ticket.DeleteResource(Request.Params["ResID"]);
        }

        private void MaskPdfPage() 
        {
            
        }

        private void ChangeCreep() 
        {
            // Duplicate IDs in the body are sent once, and creep must be an integer query value.
            var resIDs = ReadIntList().Distinct().ToArray();
            int creep = int.Parse(Request.Params.Get("creep"));
            var request = new ChangeCreep();
            request.ResID = resIDs;
            request.Creep = creep;
            request.Request();
            // On success the reply is two 0 lines: the leading one and this one.
            Response.Output.WriteLine("0");
        }

        private void ChangeColor() 
        {
            // Follows the same steps as ChangeCreep, with the color value sent as ColorMode.
            var resIDs = ReadIntList().Distinct().ToArray();
            int color = int.Parse(Request.Params.Get("color"));
            var request = new ChangeColor();
            request.ResID = resIDs;
            request.ColorMode = color;
            request.Request();
            Response.Output.WriteLine("0");
        }

        private void PreCopyPDFPage() 
        {
            int nodeID = int.Parse(Request.Params["NodeID"]);
            // Distinct is lazy; the body is read once, when ToArray runs in the initializer.
            var pageIDs = ReadIntList().Distinct();
            var request = new PreCopyPage
            {
                DestNodeID = nodeID,
                PageIDs = pageIDs.ToArray()
            };
            var response = request.Request<RetPreCopyPage>();
            // Output is reset and rewritten, so the reply is 0 followed by one line per entry in
            // Overwrites.
            Response.ClearContent();
            Response.Output.WriteLine(0);
            foreach (var ow in response.Overwrites)
            {
                Response.Output.WriteLine(ow);
            }
        }

        private void CopyPDFPage() 
        {
            int nodeID = int.Parse(Request.Params["NodeID"]);
            // UserID is parsed unconditionally, so it must be numeric even when no auto-commit is
            // requested.
            int uid = int.Parse(Request.Params["UserID"]);
            var pageIDs = ReadIntList().Distinct();
            var request = new CopyPage 
            {
                DestNodeID = nodeID,
                PageIDs = pageIDs.ToArray(),
            };
            var response = request.Request<RetIntList>();
            String autoCommit = Request.Params["AutoCommit"];
            // Only an AutoCommit value equal to true, ignoring case, stores the copied resource
            // IDs for auto-commit under this node and user; the list this call returns is not
            // written to the reply.
            if (autoCommit != null && autoCommit.ToLower().Equals("true"))
            {
                var client = ClientSession.Client();
                var storeRequest = new StoreAutoCommit { 
                    NodeID = nodeID, UserID = uid, ResID = response.Value 
                };
                var res = client.Request<RetIntList>(storeRequest).Value;
            }
            // The reply is 0 followed by each resource ID returned by the copy.
            Response.ClearContent();
            Response.Output.WriteLine(0);
            foreach (var res in response.Value)
            {
                Response.Output.WriteLine(res);
            }
        }

        #region Web 窗体设计器生成的代码
        /// <summary>
        /// InitializeComponent attaches Page_Load before the base lifecycle runs.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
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
    }
}
