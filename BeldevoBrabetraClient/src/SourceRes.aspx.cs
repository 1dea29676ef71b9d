/*
 * Serves job resource information. With act=load it holds the job read-only through
 * AccessJob.Access and writes the job's general resources; the other acts dispatch to their own
 * methods.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Beldevo.Brabetra.JobSvc.TicketSvc;

namespace Beldevo.Brabetra.Client
{
    public class SourceRes : System.Web.UI.Page
    {
        void Page_Load(object sender, EventArgs e)
        {
            string act = Request.Params.Get("act");
            if (act == null)
                return;

            // The 0 status line is written before the work; an error clears it so the error reply
            // stands alone.
            Response.Output.WriteLine(0);
            try
            {
                // jobID is parsed for every act, so a missing or non-numeric value produces the -1
                // reply.
                int jobID = int.Parse(Request.Params.Get("jobID"));

                if (act == "load")
                    AccessJob.Access(jobID, Beldevo.Brabetra.JobSvc.TicketSvc.LockLevel.ReadOnly, LoadRes);
                else if (act == "add")
                    AddRes();
                else if (act == "remove")
                    RemoveRes();
                else if (act == "dialog")
                    ListFiles();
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

        /// <summary>
        /// Callback that AccessJob.Access runs while the job is held read-only. It asks for the
        /// job's General resources and writes them with LocalRes.WriteResInfo.
        /// </summary>
        void LoadRes(Beldevo.Brabetra.JobSvc.JobService job)
        {
            GetResInfo req = new GetResInfo();
            req.JobID = job.JobID;
            req.ResType = (int)Beldevo.Brabetra.JobSvc.TicketSvc.ResType.General;
            ResInfo[] ret = req.Request<RetResInfo>().Info;
            LocalRes.WriteResInfo(ret, Response.Output);
        }
        void AddRes()
        {

        }
        void RemoveRes()
        {

        }
        void ListFiles()
        {

        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Hooks Page_Load to the page's Load event.
        /// </summary>
        void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }
    }
}
