/*
 * Serves an ASP.NET page that keeps a per-job XML record of clipper nodes and the resource IDs in
 * each node's input and output lists. The request's "act" parameter picks the action. Page_Load
 * first writes a 0 line and dispatches to one handler; on any exception it replaces the reply with
 * -1, the message and the stack trace. Handlers locate the record file from the jobID parameter,
 * change the first Node whose NodeID matches, and rewrite the whole file. Resource IDs arrive as
 * lines in the request body, and the list actions answer with pipe-separated lines.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// Signature of the handlers that Page_Load hands to AccessJob.Access together with a job ID
    /// and a lock level.
    /// </summary>
    public delegate void JobCall( Beldevo.Brabetra.JobSvc.JobService	job	);
	public class ClipperJTP : System.Web.UI.Page
	{
		#region webforminit
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		/// <summary>
		/// Attaches Page_Load as the Load handler; without it no act would be dispatched.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load+=new EventHandler(Page_Load);
		}
		#endregion
		#region jobwork
		private void Page_Load(object sender, System.EventArgs e)
		{
            // The leading 0 marks success. The error paths clear the buffered content so that this
            // 0 is replaced by -1, or by -2 in GetThumbnailResolution.
            Response.Output.WriteLine(0);
            string act = Request.Params.Get("act");
            // A request without act gets only the 0 line, and nothing is done.
            if(act == null)
                return;
            try
            {
                // Dispatch is an exact, case-sensitive match on act, and an unknown value throws
                // and is reported as -1. Some actions edit the record file directly; the others go
                // through AccessJob.Access.
                if(act == "writeRefIn")
                    WriteRefIn();
                else if(act == "writeRefOut")
                {
                    // If jobID is missing or not numeric, int.Parse throws and the catch below
                    // turns it into -1.
                    int jobID = int.Parse(Request.Params.Get("jobID"));
					// This action asks for the ResWrite lock level; the other job-bound actions
					// use ResNone.
					AccessJob.Access(jobID,Beldevo.Brabetra.JobSvc.TicketSvc.LockLevel.ResWrite, new JobCall( WriteRefOut ) );
                }
                else if(act == "delRefIn")
                    this.DelRefIn();
                else if(act == "delRefOut")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
					AccessJob.Access(jobID,Beldevo.Brabetra.JobSvc.TicketSvc.LockLevel.ResNone, new JobCall( DelRefOut ) );
                }
                else if(act == "addNode")
                    AddClipperNode();
                else if(act == "delNode")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
					AccessJob.Access(jobID,Beldevo.Brabetra.JobSvc.TicketSvc.LockLevel.ResNone, new JobCall( DelClipperNode ) );
				}
                else if(act == "getInputList")
                    GetInputList();
                else if(act == "getOutputList")
                    GetOutputList();
                else if(act =="getThumbnailResolution")
                {
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobID,Beldevo.Brabetra.JobSvc.TicketSvc.LockLevel.ResNone, new JobCall( GetThumbnailResolution ) );
                }
                else if (act == "saveRefIn")
                {
                    SaveRefIn();
                }
                else
                    throw new System.Exception("parameter error");
            }
            catch(System.Xml.XmlException ex)
            {
                // The error reply is a -1 line, then the exception message, then its stack trace,
                // and it replaces anything written so far. Both catch blocks write the same reply.
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
            }
            catch(System.Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
            }
		}
        private string GetClipRecorder()
        {
            int jobID = int.Parse(Request.Params.Get("jobID"));
            // The job ID becomes eight upper-case hex digits: 255 gives "000000FF", the job's
            // folder under the /jobs virtual directory.
            string jobStr = String.Format("{0:X8}",jobID);
            return this.Server.MapPath("/jobs") + "\\"+ jobStr + "\\ClipRecorder.xml";
        }
        private string GetPagePath()
        {
            int jobID = int.Parse(Request.Params.Get("jobID"));
            string jobStr = String.Format("{0:X8}",jobID);
            // Off the local machine, the pages folder is reached through a UNC share named Jobs on
            // this server; otherwise it lies under ServerSetup. For job 255 the tail of the path
            // is "\Jobs\000000FF\Pages" in both cases.
            if(!ElecrocSvc.Instance.IsLocal)
                return @"\\"+Server.MachineName+@"\Jobs\"+jobStr+@"\Pages";
            return ElecrocSvc.Instance.ServerSetup+@"\Jobs\"+jobStr+@"\Pages";
        }
        /// <summary>
        /// No check is made for an existing NodeID. Adding the same ID twice creates two Node
        /// elements, and every lookup below acts only on the first of them.
        /// </summary>
        private void AddClipperNode()
        {
            string nodeID = Request.Params.Get("nodeID");
            string filePath = GetClipRecorder();
            XmlDocument doc = new XmlDocument();
            System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
            // A missing record file is first written with an empty Recorder root, so the Load
            // below always has a root element to append to.
            if(!fi.Exists)
            {
                System.IO.FileStream fsNewCreat = fi.Create();
                XmlElement rootNew = doc.CreateElement("Recorder");
                doc.AppendChild(rootNew);
                doc.Save(fsNewCreat);
                fsNewCreat.Close();
            }
            doc.Load(filePath);
            XmlElement nodeNew = doc.CreateElement("Node");
            nodeNew.SetAttribute("NodeID",nodeID);
            XmlElement resIn = doc.CreateElement("ResIn");
            XmlElement resOut = doc.CreateElement("ResOut");
            nodeNew.AppendChild(resIn);
            nodeNew.AppendChild(resOut);
            XmlElement root = doc.DocumentElement;
            root.AppendChild(nodeNew);

            // FileMode.Create truncates the file and the whole document is written back.
            // FileShare.None keeps other opens out while the file is being saved.
            System.IO.FileStream fs = new System.IO.FileStream(filePath,System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
            doc.Save(fs);
            fs.Close();
        }
		private void DelClipperNode( Beldevo.Brabetra.JobSvc.JobService job )
		{
			int nodeID = int.Parse(Request.Params.Get("nodeID"));
		}
		private void DelClipperNode()
		{
			string nodeID = Request.Params.Get("nodeID");
			string filePath = GetClipRecorder();
			XmlDocument doc = new XmlDocument();
			doc.Load(filePath);
			// Expects the Recorder element to be the document's first child.
			XmlElement root = (XmlElement)doc.FirstChild;
			XmlNodeList nodes = root.GetElementsByTagName("Node");
			foreach(XmlNode node in nodes)
			{
				XmlElement area = (XmlElement)node;
                if(area.GetAttribute("NodeID") == nodeID)
                {
                    // Removing the node changes the live list being enumerated, so the loop stops
                    // right after the first match. If no Node matches, the file is saved
                    // unchanged.
                    root.RemoveChild(area);
                    break;
                }
            }

            System.IO.FileStream fs = new System.IO.FileStream(filePath,System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
            doc.Save(fs);
            fs.Close();
		}

        /// <summary>
        /// Replaces the node's whole ResIn list with the IDs in the request body, one per line,
        /// each marked Status="Finish". Duplicate lines stay duplicates.
        /// </summary>
        private  void SaveRefIn()
        {
            string nodeID = Request.Params.Get("nodeID");
            string filePath = GetClipRecorder();
            System.IO.StreamReader sr = new System.IO.StreamReader( Request.InputStream );
            System.Collections.ArrayList resList = new System.Collections.ArrayList();
            string resID;
            while( ( resID = sr.ReadLine() ) != null )
            {
                resList.Add( resID );
            }
            // An empty body is rejected before the file is read, so this action cannot empty an
            // input list.
            if( resList.Count == 0 )
            {
                throw new System.Exception( "none input resource" );
            };
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            XmlElement root = doc.DocumentElement;
            XmlNode nodeResIn = null;
            // Only direct Node children of the root are searched. If none has the NodeID,
            // nodeResIn stays null and the SelectSingleNode call throws; Page_Load reports this as
            // -1 and nothing is saved.
            foreach( XmlNode node in root.SelectNodes("Node") )
            {
                if( ((XmlElement)node).GetAttribute("NodeID") == nodeID )
                {
                    nodeResIn = node;
                    break;
                }
            }
            XmlNode resources = nodeResIn.SelectSingleNode("ResIn");
            // first Remove all Resource;
            resources.RemoveAll();
            for (int i = 0;i<resList.Count; i++)
            {
                XmlElement resRef = doc.CreateElement("ResRef");
                resRef.SetAttribute("ResID",resList[i].ToString() );
                resRef.SetAttribute("Status","Finish");
                resources.AppendChild(resRef);
            }
            System.IO.FileStream fs = new System.IO.FileStream( filePath,System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
            doc.Save(fs);
            fs.Close();
        }
        /// <summary>
        /// Adds the body's IDs to the node's ResIn list without repeating entries already there. If
        /// A and B are stored and the body is "B", "C", then B is dropped from the incoming list
        /// and only C is appended. ArrayList.Remove drops one occurrence, so a body of "C", "C"
        /// with no C stored appends C twice.
        /// </summary>
        private  void WriteRefIn()
        {
            string nodeID = Request.Params.Get("nodeID");
            string filePath = GetClipRecorder();
            System.IO.StreamReader sr = new System.IO.StreamReader( Request.InputStream );
            System.Collections.ArrayList resList = new System.Collections.ArrayList();
            string resID;
            while( ( resID = sr.ReadLine() ) != null )
            {
                resList.Add( resID );
            }
            if( resList.Count == 0 )
            {
                throw new System.Exception( "none input resource" );
            };
			XmlDocument doc = new XmlDocument();
			doc.Load(filePath);
			XmlNodeList nodes = doc.GetElementsByTagName("Node");
			foreach(XmlNode node in nodes)
			{
				XmlElement area = (XmlElement)node;
				if(area.GetAttribute("NodeID")==nodeID)
				{
					XmlElement input = (XmlElement)(area.GetElementsByTagName("ResIn")[0]);
                                        if(input!=null)
                                        {
                                            XmlNodeList resources = input.GetElementsByTagName("ResRef");
                                            foreach(XmlNode resource in resources)
                                            {
                                                XmlElement imp = (XmlElement)resource;
                                                string restemp = imp.GetAttribute("ResID");
                                                if(resList.Contains(restemp))
                                                    resList.Remove(restemp);
                                            }
                                        }
			    		// New ResRef elements go after the existing ones, each marked
			    		// Status="Finish".
			    		for (int i = 0;i<resList.Count; i++)
			    		{
					    XmlElement resRef = doc.CreateElement("ResRef");
					    resRef.SetAttribute("ResID",resList[i].ToString() );
					    resRef.SetAttribute("Status","Finish");
					    input.AppendChild(resRef);
			    		}
					// Only the first Node with the NodeID is changed; with no match the file is
					// saved unchanged.
					break;
				}
			}
            System.IO.FileStream fs = new System.IO.FileStream( filePath,System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
            doc.Save(fs);
            fs.Close();
        }
        /// <summary>
        /// Removes from the node's ResIn list each ResRef whose ResID appears in the body.
        /// </summary>
        private  void DelRefIn()
        {
            string nodeID = Request.Params.Get("nodeID");
            string filePath = GetClipRecorder();
            System.IO.StreamReader sr = new System.IO.StreamReader( Request.InputStream );
            System.Collections.ArrayList resList = new System.Collections.ArrayList();
            string resID;
            while( ( resID = sr.ReadLine() ) != null )
            {
                // A line in the "Page:Pages\<id>" form that GetInputList writes is cut back to the
                // bare ID, so "Page:Pages\p1.pdf" becomes "p1.pdf" and either form matches.
                if( resID.StartsWith("Page:Pages\\") )
                    resID = resID.Substring( resID.IndexOf("\\") + 1 );
                resList.Add( resID );
            }
            if( resList.Count == 0 )
            {
                throw new System.Exception( "none input resource" );
            };
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            XmlNodeList nodes = doc.GetElementsByTagName("Node");
            foreach(XmlNode node in nodes)
            {
                XmlElement area = (XmlElement)node;
                if( area.GetAttribute("NodeID") == nodeID )
                {
                    XmlElement resTmp = (XmlElement)area.GetElementsByTagName("ResIn")[0];
                    XmlNodeList resources = resTmp.GetElementsByTagName("ResRef");
                    if(resources == null)
                        break;
                    // Matches are collected first and removed after the loop, so the live list is
                    // not changed while it is being enumerated. Each body line removes at most one
                    // ResRef, so an ID stored twice needs to be sent twice.
                    System.Collections.ArrayList delItems = new System.Collections.ArrayList( resList.Count );
                    foreach(XmlNode resource in resources)
                    {
                        XmlElement imp = (XmlElement)resource;
                        string resID2 = imp.GetAttribute("ResID");
                        if( resList.Contains(resID2) )
                        {
                            delItems.Add( imp );
                            resList.Remove( resID2 );
                        }
                    }
                    for( int i = 0; i < delItems.Count; i ++ )
                    {
                        resTmp.RemoveChild( (XmlNode)delItems[i] );
                    }
                    break;
                }
            }
            System.IO.FileStream fs = new System.IO.FileStream( filePath,System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
            doc.Save(fs);
            fs.Close();
        }
        private  void WriteRefOut(Beldevo.Brabetra.JobSvc.JobService job)
        {
            string nodeID = Request.Params.Get("nodeID");
			string resID = Request.Params.Get("resID");
        }
        private  void DelRefOut(Beldevo.Brabetra.JobSvc.JobService job)
        {
            int nodeID = int.Parse(Request.Params.Get("nodeID"));
            System.IO.StreamReader sr = new System.IO.StreamReader( Request.InputStream );
            System.Collections.ArrayList resList = new System.Collections.ArrayList();
            string resID;
            while( ( resID = sr.ReadLine() ) != null )
            {
                resList.Add( resID );
            }
            sr.Close();
            if( resList.Count == 0 )
            {
                throw new System.Exception( "none input resource" );
            }
            string[] resArray = (string[])resList.ToArray(typeof(string));
        }
        /// <summary>
        /// Performs the same removal as DelRefIn on the node's ResOut list, whose entries are
        /// Resource elements. IDs are compared as sent, with no prefix stripping.
        /// </summary>
        private  void DelRefOut()
        {
            string nodeID = Request.Params.Get("nodeID");
            string filePath = GetClipRecorder();
            System.IO.StreamReader sr = new System.IO.StreamReader( Request.InputStream );
            System.Collections.ArrayList resList = new System.Collections.ArrayList();
            string resID;
            while( ( resID = sr.ReadLine() ) != null )
            {
                resList.Add( resID );
            }
            sr.Close();
            if( resList.Count == 0 )
            {
                throw new System.Exception( "none input resource" );
            };
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            XmlNodeList nodes = doc.GetElementsByTagName("Node");
            foreach(XmlNode node in nodes)
            {
                XmlElement area = (XmlElement)node;
                if( area.GetAttribute("NodeID") == nodeID )
                {
                    XmlElement resTmp = (XmlElement)area.GetElementsByTagName("ResOut")[0];
                    XmlNodeList resources = resTmp.GetElementsByTagName("Resource");
                    System.Collections.ArrayList delItems = new System.Collections.ArrayList( resList.Count );
                    foreach(XmlNode resource in resources)
                    {
                        XmlElement imp = (XmlElement)resource;
                        string resID2 = imp.GetAttribute("ResID");
                        if( resList.Contains(resID2) )
                        {
                            delItems.Add( imp );
                            resList.Remove( resID2 );
                        }
                    }
                    for( int i = 0; i < delItems.Count; i ++ )
                    {
                        resTmp.RemoveChild( (XmlNode)delItems[i] );
                    }
                    break;
                }
            }
            System.IO.FileStream fs = new System.IO.FileStream( filePath,System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
            doc.Save(fs);
            fs.Close();
        }
        /// <summary>
        /// Writes one line per ResRef of the node: "Page:Pages\&lt;id&gt;|&lt;id&gt;|&lt;pages
        /// path&gt;|Finish", for example "Page:Pages\p1.pdf|p1.pdf|...\Jobs\000000FF\Pages|Finish".
        /// If no node matches, only the leading 0 line is sent.
        /// </summary>
        private  void GetInputList()
        {
            string filePath = GetClipRecorder();
            string nodeID = Request.Params.Get("nodeID");
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            XmlNodeList nodes = doc.GetElementsByTagName("Node");
            foreach( XmlNode node in nodes)
            {
                XmlElement area = (XmlElement)node;
                if( area.GetAttribute("NodeID") == nodeID )
                {
                    XmlElement resTmp = (XmlElement)area.GetElementsByTagName("ResIn")[0];
                    XmlNodeList resources = resTmp.GetElementsByTagName("ResRef");
                    foreach(XmlNode resource in resources)
                    {
                        XmlElement imp = (XmlElement)resource;
                        string resID = imp.GetAttribute("ResID");
                        // page id pagename path status
                        Response.Output.WriteLine( "Page:Pages\\" + resID + "|" + resID + "|" + GetPagePath() + "|Finish" );
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Writes one line per Resource in ResOut: the ID, the part after its first backslash, and
        /// the pages path. "Pages\p2.pdf" gives "Pages\p2.pdf|p2.pdf|&lt;path&gt;". For an ID with
        /// no backslash, IndexOf returns -1, so Substring(0) keeps the whole ID.
        /// </summary>
        private  void GetOutputList()
        {
            string filePath = GetClipRecorder();
            string nodeID = Request.Params.Get("nodeID");
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            XmlNodeList nodes = doc.GetElementsByTagName("Node");
            foreach( XmlNode node in nodes)
            {
                XmlElement area = (XmlElement)node;
                if( area.GetAttribute("NodeID") == nodeID )
                {
                    XmlElement resTmp = (XmlElement)area.GetElementsByTagName("ResOut")[0];
                    XmlNodeList resources = resTmp.GetElementsByTagName("Resource");
                    foreach(XmlNode resource in resources)
                    {
                        XmlElement imp = (XmlElement)resource;
                        string resID = imp.GetAttribute("ResID");
                        // page id pagename path
                        Response.Output.WriteLine(resID + "|" + resID.Substring( resID.IndexOf("\\")+1) + "|" + GetPagePath() );
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// get thumbnail resolution
        /// </summary>
        public void GetThumbnailResolution(Beldevo.Brabetra.JobSvc.JobService job)
        {
            string pdfFile = Request.Params.Get("pdfFile");
            // Every ".pdf" in the value is replaced, case-sensitively: "C:\out\a.pdf" looks for
            // "C:\out\a_Pre.jpg", while "A.PDF" is left unchanged. A missing pdfFile parameter
            // throws and becomes -1.
            string picFile = pdfFile.Replace(".pdf", "_Pre.jpg");

            //if the preview image does not exist, report an error
            if (!System.IO.File.Exists(picFile))
            {
                this.Response.ClearContent();
                // -2 replaces the leading 0 line.
                this.Response.Output.WriteLine(-2);
                return;
            }

            this.Response.ClearContent();
        }
        #endregion
    }
}
