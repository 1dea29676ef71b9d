/*
 * Serves composition requests chosen by the act request parameter. Each action builds a request
 * message, sends it through the session's client proxy and writes a plain-text reply whose first
 * line is usually 0; any exception is reported as -1 followed by the message and stack trace. The
 * composer license result can be served from a cache held in static fields, shared by all requests
 * in the process and refreshed at most every four hours under a lock. Page_Load decides per
 * request whether that cache is used, from the optimize settings for this page and action, so that
 * flag must be set before dispatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client
{
    public class Composer : System.Web.UI.Page
    {
        //添加轮询Log
        public static string AspxName = "ComposerAspx";
        /// <summary>
        /// Read from configuration at the start of each request; when true, the license action's
        /// elapsed time goes to the trace.
        /// </summary>
        bool bTrace;

        /// <summary>
        /// Last license result, shared by all requests; an empty value means nothing is cached yet
        /// and forces a fresh check.
        /// </summary>
        static string strComposerLicense = "";
        /// <summary>
        /// Starts at type load, so the first refresh is triggered by the empty cached license
        /// rather than by elapsed time.
        /// </summary>
        static DateTime lastCheckTime = DateTime.Now;
        static Object lockRunCheckObj = new Object();
        /// <summary>
        /// Compared against TotalHours with &gt;=, so a check cached at 10:00 is reused at 13:59
        /// and refreshed at 14:00.
        /// </summary>
        const int checkTimeInterval = 4; // 4 hour

        //添加主机授权优化开关
        bool bOptimizeEnable;

        protected void Page_Load(object sender, EventArgs e)
        {
            bTrace = ServerAppConfig.IsTraceEnable(AspxName);
            string action = Request.Params.Get("act");
            // Requests without act get an empty reply, not the -1 error reply.
            if (action == null) return;

            //添加主机授权优化开关
            bOptimizeEnable = false;
            // Optimization defaults to off. It turns on only when it is enabled globally and this
            // page's table holds an entry for the action under its lower-cased name, e.g.
            // getComposeLicense is looked up as getcomposelicense.
            if (ServerAppConfig.IsOptimizeEnable())
            {
                Dictionary<string, bool> aspxTable = ServerAppConfig.GetOptimizePropertyTable(AspxName);
                if (aspxTable != null)
                {
                    string actionName = action.ToLower();
                    bool bEnable = false;
                    if (aspxTable.TryGetValue(actionName, out bEnable))
                    {
                        bOptimizeEnable = bEnable;
                    }
                }
            }

            try
            {
                // Action names are matched case-sensitively here, unlike the lower-cased lookup
                // above; an unknown name throws and so yields the -1 reply.
                if (action == "doCompose")
                {
                    DoCompose();
                }
                else if (action == "writeRefIn")
                {
                    WriteRefIn();
                }
                else if (action == "addNode")
                {
                    AddComposeNode();
                }
                else if (action == "analyseSurface")
                {
                    AnalyseSurface();
                }
                else if (action == "getComposeLicense")
                {
                    // Only this action is timed, and the time is written only when trace is
                    // enabled for the page.
                    DateTime t1 = DateTime.Now;
                    GetComposeLicense();
                    DateTime t2 = DateTime.Now;
                    if (bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} composer.aspx::getComposeLicense (客户端获取Composer授权) consume time : {1} ms"
                            , "[Elecroc_WebServer]", (t2 - t1).TotalMilliseconds));
                    }
                        
                }
                else
                {
                    throw new Exception("Invalid Action Argument");
                }
            }
            catch (Exception exp)
            {
                Response.Write("-1\n");
                Response.Write(exp.Message);
                Response.Write(exp.StackTrace.ToString());
                Response.Flush();
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Creates a node for the job given by jobID and replies 0, then the new node ID; a missing
        /// or non-numeric jobID makes Int32.Parse throw, which gives the error reply.
        /// </summary>
        private void AddComposeNode()
        {
            var proxy = ClientSession.Client();

            var nodeID = proxy.Request<RetCreateComposeNode>(
                new CreateComposeNode() { JobID = Int32.Parse(Request.Params["jobID"]) }).NodeID;
            Response.Output.WriteLine(0);
            Response.Output.WriteLine(nodeID);
        }

        /// <summary>
        /// Asks the server to analyse the named surface for a node. Only when the result code is 0
        /// are the returned page IDs recorded as the node's input references. The reply is the bare
        /// result code, with no leading 0 status line.
        /// </summary>
        private void AnalyseSurface()
        {
            var proxy = ClientSession.Client();
            var nodeID = Int32.Parse(Request.Params["nodeID"]);

            var result = proxy.Request<RetAnalyseSurface>(
                new AnalyseSurface()
                {
                    NodeID = nodeID,
                    JobID = Int32.Parse(Request.Params.Get("jobID")),
                    ResID = Int32.Parse(Request.Params.Get("resID")),
                    NodeIDInJob = Int32.Parse(Request.Params.Get("nodeIDInJob")),
                    SurfaceName = Request.Params.Get("surfaceName")
                });

            int hr = result.Result;
            if (hr == 0)
            {
                int[] pageIDList = result.PageIDList;
                proxy.Request(new WriteComposeRefIn() { NodeID = nodeID, ResID = pageIDList });
            }

            Response.Output.WriteLine(hr.ToString());
        }

        /// <summary>
        /// Runs composition for nodeID with an empty resource list and the given XML path, replying
        /// 0 and then the result code; a result of 1 adds a [ComposeInfo] section.
        /// </summary>
        public void DoCompose()
        {
            var proxy = ClientSession.Client();
            Int32[] resId = new int[]{};

            var result = proxy.Request<RetDoCompose>(new DoCompose() 
            { NodeID = Int32.Parse(Request.Params.Get("nodeID")), 
              ResID = resId, 
              strXmlPathName = Request.Params.Get("xmlPathName"),
            });

            Response.Output.WriteLine(0);
            Response.Output.WriteLine(result.Result.ToString());
            if (result.Result == 1)
            {
                // job是完成了的状态
                Response.Output.WriteLine("[ComposeInfo]");
                Response.Output.WriteLine("ID=" + result.ComposeID);
                Response.Output.WriteLine("PreviewFullName=" + result.ComposerPreviewFullName);
            }
        }

        /// <summary>
        /// Reads the request body as one resource ID per line and registers them as the node's
        /// input references. An empty body throws, and so does any line that is not an integer,
        /// including a blank one, so nothing is sent and the error reply is written.
        /// </summary>
        public void WriteRefIn()
        {
            System.IO.StreamReader reader = new System.IO.StreamReader(Request.InputStream);
            List<string> input = new List<string>();
            string text = null;
            while ((text = reader.ReadLine()) != null)
            {
                input.Add(text);
            }

            if (input.Count == 0)
            {
                throw new Exception("none input resource");
            }

            var proxy = ClientSession.Client();

            proxy.Request(new WriteComposeRefIn()
            {
                NodeID = Int32.Parse(Request.Params["nodeID"]),
                ResID = input.Select((string o) => {return Int32.Parse(o);}).ToArray()
            });

            Response.Output.WriteLine(0);
        }

        /// <summary>
        /// Replies 0, then the license result as text. The result comes from a fresh dongle check,
        /// or from the cached value when optimization is on and the cache is both fresh and
        /// non-empty.
        /// </summary>
        public void GetComposeLicense()
        {
            var client = ClientSession.Client();

            string licenseType = "";
            if (bOptimizeEnable)
            {
                DateTime dtNow = DateTime.Now;
                if (dtNow.Subtract(lastCheckTime).TotalHours >= (double)checkTimeInterval
                    || strComposerLicense.Length == 0)
                {
                    var result = client.Request<RetComposeDongleCheck>(
                        new ComposeDongleCheck());
                    licenseType = result.Result.ToString();
                    //更新授权状态
                    lock (lockRunCheckObj)
                    {
                        lastCheckTime = dtNow;
                        strComposerLicense = licenseType;
                    }
                }
                else
                {
                    lock (lockRunCheckObj)
                    {
                        licenseType = strComposerLicense;
                    }
                }
            }
            else
            {
                // Without optimization every call queries the dongle and leaves the cache
                // untouched.
                var result = client.Request<RetComposeDongleCheck>(
                        new ComposeDongleCheck());
                licenseType = result.Result.ToString();
            }

            Response.Output.WriteLine(0);
            Response.Output.WriteLine(licenseType);
            Response.Flush();
            // Ends the request after the reply is flushed, skipping the remaining pipeline stages.
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }
}
