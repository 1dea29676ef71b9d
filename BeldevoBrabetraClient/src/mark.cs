/*
 * Serves plain-text requests about mark resources, chosen by the "act" parameter. Each action
 * sends a request object through ClientExtension.Request and formats the reply. A "0" line is
 * written before dispatch, so every successful reply starts with it, and an unrecognised act
 * returns only that line. On error the output is cleared and replaced either by the
 * ExceptionBase's own text or by "-1" and the message. Page_Load is attached to the Load event in
 * OnInit.
 */
using System;
using System.Collections.Generic;
using Beldevo.Brabetra.Web;
using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.Util;
using System.IO;

namespace Beldevo.Brabetra.Client
{
    public partial class mark : System.Web.UI.Page
    {
        private void Page_Load(object sender, EventArgs e)
        {
            string act = Request.Params.Get("act");
            if (act == null)
                return;
            Response.Output.WriteLine(0);
            try
            {
                if (act == "list")
                {
                    this.ListMarks();
                }
                else if (act == "info")
                {
                    string resID = Request.Params["resID"];
                    this.MarkInfo(resID);
                }
                else if (act == "delete")
                {
                    string resID = Request.Params["resID"];
                    this.DeleteMark(resID);
                }
                else if (act == "add")
                {
                    // A missing or non-numeric jobID throws here, and the request ends in the "-1"
                    // reply.
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    JobService job = new JobService(jobID);
                    this.AddMark(job);
                }
                else if (act == "getID")
                {
                    this.GetMarkID();
                }
                else if (act == "global2job")
                {
                    this.Global2Job();
                }
                else if (act == "resJobMap")
                {
                    this.ResJobMap(Request.Params["resID"]);
                }
            }
            catch (ExceptionBase ex)
            {
                Response.ClearContent();
                ex.WriteTo(Response.Output);
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex.Message);
            }
        }

        private void GetMarkID()
        {
            string fileName = Request.Params["name"];
            // Replies with the resource id that the service returns for the given mark file name.
            int resID = ClientExtension.Request<RetResID>(new GetMarkID() { MarkFileName = fileName }).ResID;

            Response.Output.WriteLine(resID);
        }

        private void AddMark(JobService job)
        {
            string resIDstr;
            int jobID;

            resIDstr = Request.Params["resID"];
            // jobID is parsed a second time here. A bad value throws before any request is sent.
            jobID = int.Parse(Request.Params["jobID"]);

            RetResID retInfo = ClientExtension.Request<RetResID>(new AddMark()
            {
                ResID = int.Parse(resIDstr),
                MarkName = Request.Params["newFileName"]
            });
            // With the line from Page_Load, the reply is "0", then "0", then the new resource id.
            Response.Output.WriteLine("0");     
            Response.Output.WriteLine(retInfo.ResID);
        }

        private static void WriteMarkList(IEnumerable<ResInfo> info, TextWriter w)
        {
            foreach (var x in info)
            {
                // Writes one line per resource as ResID|Type|Version|ParentID. The "s" format
                // writes Version as a sortable yyyy-MM-ddTHH:mm:ss value with no time zone.
                w.WriteLine(string.Format(
                    "{0}|{1}|{2}|{3}",
                    x.ResID, x.Type, x.Version.ToString("s"), x.ParentID));
            }
        }
        private void ListMarks()
        {
            ResInfo[] info = ClientExtension.Request<RetResInfo>(new GetResInfo()
            {
                JobID = 0,
                ResType = (int)ResourceType.Mark
            }).Info;

            WriteMarkList(info, Response.Output);
        }
        private void MarkInfo(string resID)
        {           

            ResourceInfo.WritePageInfo(int.Parse(resID), Response.Output);
        }
        private void DeleteMark(string resID)
        {
            // Sends the delete request and writes nothing beyond the leading "0".
            ClientExtension.Request(new DeleteMark() { MarkResID = int.Parse(resID) });
        }
        private void ResJobMap(string resID)
        {
            ResJobMapResponse mapResponse = ClientExtension.Request<ResJobMapResponse>(new ResJobMapRequest() { ResID = int.Parse(resID) });
            Response.Output.WriteLine("0");
            string customMark = mapResponse.CustomMarkName;
            string RelatedJobName = string.Empty;
            foreach (string name in mapResponse.RelatedJobNames)
            {
                RelatedJobName += name;
                RelatedJobName += ",";
            }
            // Removes the trailing comma, so the names "a" and "b" give "a,b", and no names give
            // an empty string.
            RelatedJobName = RelatedJobName.TrimEnd(new char[] { ','});
            // The last line is "custom mark|related jobs". It follows a second "0" line written
            // above.
            Response.Output.WriteLine(string.Format("{0}|{1}", customMark, RelatedJobName));
        }

        /// <summary>
        /// Attaches Page_Load to Load before the base OnInit runs.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(this.Page_Load);
        }
    }
}
