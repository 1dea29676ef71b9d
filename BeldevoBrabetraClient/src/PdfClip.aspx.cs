/*
 * Serves clip-related actions for a web client, chosen by the act request parameter. The actions
 * are cutting a region from a resource, writing referenced resources into a node, creating a clip
 * node and checking whether a target file exists. Each action builds a contract request from the
 * query or body, sends it through the session's client and writes the reply as plain text lines. A
 * successful reply starts with a 0 line; a failure replaces the buffered output with -1 and a
 * fixed message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.Client.Contract;

namespace Beldevo.Brabetra.Client
{

    public class PDFClip : System.Web.UI.Page
    {
        private void Page_Load(object sender, EventArgs e)
        {
            string act = Request.Params.Get("act");
            // Without act, nothing is written at all.
            if (act == null) return;
            // The leading 0 marks success; any output from the action follows it on later lines.
            Response.Output.WriteLine(0);
            try
            {
                // An unknown act value throws and so gets the same -1 reply as a failed action.
                if (act == "doClip")
                    this.DoClip();
                else if (act == "writeRefIn") 
                    this.WriteRefIn();
                else if (act == "addNode") 
                    AddClipNode();
                else if (act == "isexisting")
                    CheckFileExist();
                else
                    throw new Exception("Invalid Action Argument");
            }
            catch (Exception ee)
            {
                // Clearing drops the leading 0 and any partial output, so the client sees -1
                // first; the full exception goes only to the trace log.
                Response.Clear();
                Response.Write("-1\n");
                System.Diagnostics.Trace.TraceError(ee.ToString());
                Response.Write("Request failed");
                Response.Flush(); 
            }
        }


        #region Web 窗体设计器生成的代码
        /// <summary>
        /// InitializeComponent must run here so that Page_Load is attached to Load before the page
        /// lifecycle raises it.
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

        /// <summary>
        /// Needs a numeric jobID and writes the ID of the newly created node after the 0 line.
        /// </summary>
        private void AddClipNode() 
        {
            IElecrocClient client = ClientSession.Client();
            var request = new CreateClipNode();
            request.JobID = int.Parse(Request.Params["jobID"]);
            RetCreateClipNode response = client.Request<RetCreateClipNode>(request);
            Response.Output.WriteLine(response.NodeID);
        }

        public void DoClip() 
        {
            IElecrocClient client = ClientSession.Client();
            var request = new DoClip();
            // All six parameters must be present, and the numeric ones must be well formed;
            // otherwise Parse throws and the page replies -1.
            request.NodeID = int.Parse(Request.Params.Get("nodeID"));
            request.ResID = int.Parse(Request.Params.Get("resID"));
            request.DesFileName = Request.Params.Get("newName");
            // Coordinates use the invariant culture, so a value like 12.5 parses the same whatever
            // the server's locale.
            request.X = float.Parse( 
                Request.Params.Get("x"),System.Globalization.CultureInfo.InvariantCulture
            );
            request.Y = float.Parse( 
                Request.Params.Get("y"),System.Globalization.CultureInfo.InvariantCulture
            );
            request.Width = float.Parse( 
                Request.Params.Get("width"),System.Globalization.CultureInfo.InvariantCulture
            );
            request.Height = float.Parse( 
                Request.Params.Get("height"),System.Globalization.CultureInfo.InvariantCulture
            );

            RetDoClip response = client.Request<RetDoClip>(request);
            Response.Output.WriteLine("Result=" + response.Result.ToString());
            
        }

        /// <summary>
        /// The body must hold one integer resource ID per line; an empty body is rejected, and a
        /// non-numeric line makes int.Parse throw.
        /// </summary>
        public void WriteRefIn() 
        {
            var rdr = new System.IO.StreamReader(Request.InputStream);
            string line = null;
            var linelist = new List<string>();
            while ((line = rdr.ReadLine()) != null)
                linelist.Add(line);
            if (linelist.Count == 0)
                throw new Exception("none input resource");

            var request = new WriteRefIn();
            request.NodeID = int.Parse(Request.Params["nodeID"]);
            request.ResID = (from o in linelist select int.Parse(o)).ToArray();
            IElecrocClient client = ClientSession.Client();
            // On success, nothing beyond the leading 0 is written.
            client.Request(request);
        }

        /// <summary>
        /// Asks whether the given name already exists for the node and source resource, and writes
        /// the reply's FileExist value after the 0 line.
        /// </summary>
        private void CheckFileExist() 
        {
            IElecrocClient client = ClientSession.Client();
            var request = new CheckExist();
            request.NodeID = int.Parse(Request.Params["nodeID"]);
            request.SrcResID = int.Parse(Request.Params["resID"]);
            request.DesFileName = Request.Params["name"];
            RetCheckExist response = client.Request<RetCheckExist>(request);
            Response.Output.WriteLine(response.FileExist);
        }
    }
}
