/*
 * Lists or deletes preflight report files in a job's Pages folder under /jobs, chosen by the act
 * parameter. A successful reply starts with a "0" line, and a listing then gives one report name
 * per line. Any error clears the output and sends "-1" and the message instead.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client
{
	public class PreflightReport : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			string act = this.Request.Params.Get("act");
			if(act == null) return;

			// The success status is written first and cleared by the catch if anything fails.
			Response.Write("0\n");
			try
			{
				if(act == "getReportList")	getReportList();	
				else if(act == "deleteReport")	deleteReport();		
				else	throw new Exception("parameter error");
			}
			catch(Exception ex)
			{
				Response.ClearContent();
				Response.Write("-1\n");
				Response.Write(ex.Message);
				Response.Flush();
			}
		}

		private void getReportList()
		{	
			// A missing or non-numeric jobID makes int.Parse throw, which leads to the -1 reply.
			int	jobID = int.Parse(Request.Params.Get("jobID"));
            			
			string hexJobID = string.Format("{0:X8}", jobID);
			string reportDir = Server.MapPath("/jobs") + @"\" + hexJobID + "\\Pages";
			DirectoryInfo dir = new DirectoryInfo(reportDir);
			
			FileInfo[] childs = dir.GetFiles();
			foreach(FileInfo fi in childs)
			{
                // Only these two casings match, so a name ending in "_Report.Xml" is not listed.
                if (fi.Name.EndsWith("_Report.XML") || fi.Name.EndsWith("_Report.xml"))
				{
					Response.Output.WriteLine(fi.Name);
				}			
			}
            
		}

		private void deleteReport()
		{	
			int	jobID = int.Parse(Request.Params.Get("jobID"));

            string hexJobID = string.Format("{0:X8}", jobID);
            string reportDir = Server.MapPath("/jobs") + @"\" + hexJobID + "\\Pages";

			string[] reportsName = Request.Params.GetValues("reportFile");

			// With no reportFile parameter, GetValues returns null and the foreach throws, giving
			// a -1 reply.
			foreach(string name in reportsName)
			{
				// Path.GetFileName drops any directory part, so only files directly in Pages are
				// targeted. Names that do not exist are skipped silently.
				FileInfo file = new FileInfo(reportDir + @"\" + Path.GetFileName(name));
				if(file.Exists) file.Delete();
			}     
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
