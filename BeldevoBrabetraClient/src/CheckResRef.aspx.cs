/*
 * Answers a request with act=check by loading the job's Skeleton.xml and reporting which kinds of
 * resources one node references: "0" for Page only, "1" for Surface only, "2" for both, or "-1"
 * and an error message on failure. Page_Load dispatches on act, GetParam reads the job id, and
 * CheckOutputResRef scans the XML and writes the answer.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client
{
	public class CheckResRef : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			string act = Request.Params.Get("act");
			if(act == null)
			{
				// With no act parameter the response is left empty.
				return;
			}

			try
			{
				if(act == "check")
				{
					// A missing jobID becomes -1, which formats as folder "FFFFFFFF". Non-numeric
					// text makes int.Parse throw, which leads to the -1 reply below.
					int jobID = GetParam("jobID");
					string nodeID = Request.Params.Get("nodeID");					
					CheckOutputResRef(jobID, nodeID);
				}
				else throw new Exception("Invalid Action Argument");
			}
			catch(Exception ex)
			{
				// Discards any partial output so the reply starts with the -1 status line.
				Response.ClearContent();
				Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex.Message);
			}
		}

		private void CheckOutputResRef(int jobID, string nodeID)
		{            
            bool hasPage = false, hasSurface = false;
		    
			// Job folders use eight uppercase hex digits, e.g. jobID 255 gives "000000FF".
			string hexJobId = string.Format("{0:X8}", jobID);
			string skeletonDir = Server.MapPath("/jobs");
			if(!skeletonDir.EndsWith(@"\")) skeletonDir += @"\";
			
			string skeletonFile = skeletonDir + hexJobId + @"\Skeleton.xml";
			XmlDocument document = new XmlDocument();
			try
			{
				document.Load(skeletonFile);
				XmlElement skeleton = document.DocumentElement;
				XmlNodeList children = skeleton.GetElementsByTagName("Node");

				foreach(XmlNode child in children)
				{
					XmlElement element = (XmlElement)child;
					if(element.GetAttribute("NodeID") == nodeID)
					{
						// A matching node without a ResIn child makes resIn null, so the next line
						// throws and the catch below replies -1.
						XmlElement resIn = (XmlElement)element.SelectSingleNode("ResIn");
						XmlNodeList resRefs = resIn.SelectNodes("ResRef");
						foreach(XmlNode child1 in resRefs)
						{
							XmlElement resRef = (XmlElement)child1;
							// The else means one ResID sets only one flag. An id containing both
							// "Page" and "Surface" counts as a page.
							if(resRef.GetAttribute("ResID").IndexOf("Page") != -1)	hasPage = true;
							else if(resRef.GetAttribute("ResID").IndexOf("Surface") != -1)	hasSurface = true;
							
							// Stops reading ResRefs once both kinds are found.
							if(hasPage && hasSurface) break;
						}

						// Each break ends the scan at the first matching node that gave an answer.
						// A match with neither kind writes nothing, and the scan goes on to later
						// nodes.
						if(hasPage == true && hasSurface == false)
						{
							Response.ClearContent();
							Response.Output.WriteLine("0");
							break;
						}
						else if(hasSurface == true && hasPage == false)
						{
							Response.ClearContent();
							Response.Output.WriteLine("1");
							break;
						}
						else if(hasPage == true && hasSurface == true)
						{
							Response.ClearContent();
							Response.Output.WriteLine("2");
							break;
						}
					}
				}
			}
			catch(Exception ex)
			{
				Response.ClearContent();
				Response.Output.WriteLine(-1);
				Response.Output.WriteLine(ex.Message);
			}
		}

		private int GetParam(string key)
		{
			int val = -1;
			
			string str = Request.Params.Get(key);
			if(str != null) val = int.Parse(str);

			return val;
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
