/*
 * Serves four ASP.NET pages that answer plain-text requests chosen by the "act" parameter. JTPPram
 * reads and saves processor parameter sets and named templates, and edits two XML lists on disk.
 * Portal manages portal links between nodes, JTPCtrl starts and stops a processor, and
 * TiffPreviewNew drives a remote TIFF preview session. Each Page_Load reads its arguments from
 * Request.Params, sends a request object through ClientSession.Client() or ClientExtension, and
 * writes the result line by line. Most replies start with a status line, "0" for success or "-1"
 * (or an error code) followed by the message and stack trace, so callers must read that line
 * before the payload. Defining TRACE keeps the System.Diagnostics.Trace calls in this file
 * compiled in.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Beldevo.Brabetra.JobSvc;
using System.Xml;
using Beldevo.Brabetra.DBSvc;
using System.IO;
using System.Text;
using System.Diagnostics;
using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.Client;

namespace Beldevo.Brabetra.Client
{
	/// <summary>
	/// Summary description for jtpparam.
	/// </summary>
    public class JTPPram : Page
    {
        /// <summary>
        /// Set on every load from the server configuration for AspxName; when true, the getdefault
        /// and get actions write their elapsed milliseconds to Trace.
        /// </summary>
        bool bTrace;
        /// <summary>
        /// Recomputed on each request; it stays false when optimization is off globally, when no
        /// table exists for this page, or when the lowercased action has no entry.
        /// </summary>
        bool bOptimizeEnable=false;
        /// <summary>
        /// Key under which this page's trace and optimize settings are looked up in the server
        /// configuration.
        /// </summary>
        public static string AspxName = "JtparamAspx";
        #region Web Form Designer generated code

        /// <summary>
        /// Values of the paramType argument in OperParaFileList: 1 selects Name/DisplayName entries
        /// and 2 selects paper entries with a Dimmension attribute. With any other value, get lists
        /// nothing and set clears the list without adding entries.
        /// </summary>
        public static int Simple_Type=1;
        public static int Paper_Type=2;
        /// <summary>
        /// A request without act gets an empty response. The action comparisons below are exact and
        /// case-sensitive, but the optimize lookup uses the lowercased act, so "Get" gets an
        /// optimize flag yet falls through to "Error parameters".
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            bTrace = Common.ServerAppConfig.IsTraceEnable(AspxName);
            string act = this.Request.Params.Get("act");
            if (act == null)
            {
                return;
            }

            //get the optimize propertity
            bOptimizeEnable = false;
            // The per-action table maps lowercased action names to a flag; an action absent from
            // the table keeps the false default.
            if (Common.ServerAppConfig.IsOptimizeEnable())
            {
                Dictionary<string, bool> AspxOptimizeInfo = Common.ServerAppConfig.GetOptimizePropertyTable(AspxName);
                if (AspxOptimizeInfo != null)
                {
                    string act_Lower = act.ToLower();
                    bool propertyValue = false;
                    bool bExists = AspxOptimizeInfo.TryGetValue(act_Lower, out propertyValue);
                    if (bExists)
                    {
                        bOptimizeEnable = propertyValue;
                    }
                }
            }

            try
            {
                if (act == "getdefault")
                {
                    // Elapsed time is measured around the whole call, including the remote request
                    // and writing the response.
                    DateTime start = System.DateTime.Now;
                    this.GetDefaultParams();
                    
                    if (bTrace)
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} jtparam.aspx::getdefault (获取缺省参数) consume time : {1} ms", "[Elecroc_WebServer]", (DateTime.Now - start).TotalMilliseconds));
                }
                else if (act == "get")
                {
                    DateTime start = System.DateTime.Now;

                    // int.Parse throws on a missing or non-numeric jobID, and the generic catch
                    // below turns that into a -1 reply.
                    int jobid = int.Parse(Request.Params.Get("jobID"));
					
                    // GetJTPParams is handed to AccessJob.Access as a callback together with the
                    // job id; reading requests LockLevel.Release, while the save action requests
                    // LockLevel.Edit.
                    AccessJob.Access(jobid, JobSvc.TicketSvc.LockLevel.Release, this.GetJTPParams);
                    if (bTrace)
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} jtparam.aspx::get (读取参数) consume time : {1} ms", "[Elecroc_WebServer]", (DateTime.Now - start).TotalMilliseconds));
                }
                else if (act == "savedefault")
                {
                    SaveDefaultParams();
                }
                else if (act == "save")
                {
                    int jobid = int.Parse(Request.Params.Get("jobID"));
                    AccessJob.Access(jobid, JobSvc.TicketSvc.LockLevel.Edit, this.SaveJTPParams);
				}
				else if (act == "getparamtpllist")
				{
					ListParamTpls();
				}
				else if (act == "getparamtpl")
				{
					GetParamTpl();
				}
				else if (act == "saveparamtpl")
				{
					SaveParamTpl();
				}
                else if (act == "deleteparamtpl")
                {
                    DeleteParamTpl();
                }
                else if (act == "operparafilelist")
                {
                    string need = this.Request.Params.Get("param");
                    // The param value is given to INIFileAccessor, whose BasicParam section
                    // carries oper, jtpID and the other arguments the handler reads.
                    INIFileAccessor initConfig = new INIFileAccessor(need);
                    OperParaFileList(initConfig);
                }
                else if (act == "loadtraynamelist")
                {
                    string need = this.Request.Params.Get("param");
                    INIFileAccessor initConfig = new INIFileAccessor(need);
                    LoadTrayNameList(initConfig);
                }
                else
                {
                    this.Response.Write("Error parameters");
                }
            }
            catch (Beldevo.Brabetra.ExceptionBase err)
            {
                // ExceptionBase failures report their own ErrorCode on the first line instead of
                // -1, then the stack trace and whatever WriteTo emits. ClearContent drops anything
                // already buffered, such as a "0" written before the failure.
                this.Response.ClearContent();
                this.Response.Output.WriteLine(err.ErrorCode);
                this.Response.Output.WriteLine(err.StackTrace);
                err.WriteTo(this.Response.Output);
            }
            catch (Exception err)
            {
                // Any other failure, including int.Parse on a bad id or a null dereference on a
                // missing XML node, gives "-1", the message and the stack trace.
                this.Response.ClearContent();
                this.Response.Output.WriteLine("-1");
                this.Response.Output.WriteLine(err.Message);
                this.Response.Output.WriteLine(err.StackTrace);
            }
        }

        /// <summary>
        /// Lazily yields the request body one line at a time until ReadLine returns null. Callers
        /// call ToArray on the result, so the whole body is read before the request is sent, and an
        /// empty body gives an empty Content array.
        /// </summary>
        private IEnumerable<string> ReadLines()
        {
            StreamReader read = new StreamReader(this.Request.InputStream);

            for (; ; )
            {
                string line = read.ReadLine();
                if (line == null)
                    break;

                yield return line;
            }

            yield break;
        }

        /// <summary>
        /// The parameters are fetched by jtpID alone, with no node. The reply is "0" followed by
        /// each content line unchanged, which a client can send back as the body of savedefault.
        /// </summary>
        private void GetDefaultParams()
        {
            int jtpID = int.Parse(this.Request.Params.Get("jtpID"));
            IElecrocClient client = ClientSession.Client();
            RetJTPParam ret = (RetJTPParam)client.Request(new GetJTPParam { JTPID = jtpID });

            Response.Output.WriteLine("0");
            foreach (string line in ret.Content)
                Response.Output.WriteLine(line);
        }
        
		/// <summary>
		/// The parameters are looked up by the nodeID request argument rather than through the
		/// JobService passed in. The reply format matches GetDefaultParams: "0" and then one line
		/// per content entry.
		/// </summary>
		private void GetJTPParams(JobService jobService)
		{
			int nodeID = int.Parse(Request.Params.Get("nodeID"));
			IElecrocClient client = ClientSession.Client();
			RetJTPParam ret = (RetJTPParam)client.Request(new GetJTPParam { NodeID = nodeID});

			Response.Output.WriteLine("0");
			foreach(string line in ret.Content)
				Response.Output.WriteLine(line);
		}

        /// <summary>
        /// Stores the body as the template named "default", so it is the same entry that
        /// saveparamtpl reaches with tplname=default. Neither this path nor SaveParamTpl writes a
        /// status line, so a successful reply is empty.
        /// </summary>
        private void SaveDefaultParams()
        {
            SaveParamTpl("default");
        }

        private void SaveJTPParams(JobService jobService)
		{
			// nodeID is parsed before the body is read, so a bad id fails without consuming the
			// body.
			int nodeID = int.Parse(Request.Params.Get("nodeID"));
			string temp = Request.Params.Get("temp");
			// Only the exact string "true" sends SetJTPParamTemp through Request; any other value,
			// including an absent one, sends SetJTPParam through PostRequest.
			if(temp=="true")
			{
				IElecrocClient client = ClientSession.Client();
				client.Request(new SetJTPParamTemp {NodeID = nodeID, Content = ReadLines().ToArray() });
			}
			else
            {
                StreamReader read = new StreamReader(this.Request.InputStream);
                IElecrocClient client = ClientSession.Client();
				client.PostRequest(new SetJTPParam {NodeID = nodeID, Content = ReadLines().ToArray() });
			}

			// Reached on both branches once the request call returns; a throwing request skips
			// this line and the page's catch replies instead.
			Response.Output.WriteLine("0");
		}

		/// <summary>
		/// Replies "0" and then one template name per line for the given jtpID; an empty list gives
		/// just the status line.
		/// </summary>
		private void ListParamTpls()
		{
			IElecrocClient client = ClientSession.Client();
			string[] nameList = client.Request<RetParamTplList>(
				new GetParamTplList {JTPID = int.Parse(this.Request.Params.Get("jtpID"))}
			).TplNameList;
			
			Response.Output.WriteLine("0");
			foreach(string name in nameList)
				Response.Output.WriteLine(name);
		}

		private void GetParamTpl()
		{
			IElecrocClient client = ClientSession.Client();
			// Looks up the template by jtpID and tplname and returns its content in the same line
			// format as the get action.
			RetJTPParam ret = client.Request<RetJTPParam>(
				new GetJTPParamTpl
					{
						JTPID = int.Parse(this.Request.Params.Get("jtpID")),
						TplName = this.Request.Params.Get("tplname")
					}
			);

			Response.Output.WriteLine("0");
			foreach(string line in ret.Content)
				Response.Output.WriteLine(line);
		}

        /// <summary>
        /// tplname comes from the request as is; a missing value passes null as the template name.
        /// </summary>
        private void SaveParamTpl()
        {
            SaveParamTpl(this.Request.Params.Get("tplname"));
        }

        private void SaveParamTpl(string tplName)
		{
			IElecrocClient client = ClientSession.Client();

			using(StreamReader reader = new StreamReader(this.Request.InputStream))
			{
				// The template content is the request body split into lines by ReadLines, and the
				// ids are parsed at the time the request object is built.
				client.PostRequest(
					new SaveJTPParamTpl
						{
							JTPID = int.Parse(this.Request.Params.Get("jtpID")),
							TplName = tplName,
							Content = ReadLines().ToArray()
						}
				);
			}
		}

        /// <summary>
        /// Splits on form feed and keeps only pieces that contain non-whitespace, without trimming
        /// them. Example: "a=1|b=2\f \fc=3|d=4" gives two entries, and the blank middle piece is
        /// dropped.
        /// </summary>
        protected List<string> ReadStringList(string setParams)//把传来的参数放入list
        {
            List<string> list = new List<string>();
            string[] ss = setParams.Split(new Char[] { '\f' });
            if (ss != null)
            {
                foreach (string s in ss)
                {
                    if (s.Trim().Length > 0)
                    {
                        list.Add(s);
                    }
                }
            }
            return list;
        }
        //客户端请求的解析
        protected void OperParaFileList(INIFileAccessor ini)
        {
            // Edits a file next to the processor's XML description, named by replacing its last
            // four characters with "_para.xml". For example, XmlPathName "proc.xml" becomes
            // "proc_para.xml". This assumes a four-character extension such as ".xml".
            string oper = ini.GetValue("BasicParam", "oper");
            int jtpID = int.Parse(ini.GetValue("BasicParam", "jtpID"));
            JTPClass jtp = new JTPClass(jtpID);
            string pathFileName = jtp.XmlPathName;
            string fileNamePrex = pathFileName.Substring(0, pathFileName.Length - 4);
            fileNamePrex += "_para.xml";
            string attrName = string.Empty;
            attrName = ini.GetValue("BasicParam", "attrName");
            int paramType = int.Parse(ini.GetValue("BasicParam", "paramType"));
            string fileName = fileNamePrex;
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            try
            {
                doc.Load(fileName);
            }
            catch (Exception exc)
            {
                // A load failure is written to Trace and answered with the text "load xml file
                // failed" instead of a numeric status line.
                System.Diagnostics.Trace.AutoFlush = true;
                System.Diagnostics.Trace.Indent();
                System.Diagnostics.Trace.WriteLine(exc.Message);
                System.Diagnostics.Trace.Unindent();
                Response.Output.WriteLine("load xml file failed");
                return;
            }
            StringBuilder builder = new StringBuilder();
            XmlElement root = doc.DocumentElement;
            // The list element is the root's child named attrName plus "List", and its entries are
            // children named attrName; for example, attrName "Paper" reads PaperList/Paper. If the
            // element is absent, paraListNode is null and the next use throws into Page_Load's
            // catch.
            XmlNode paraListNode = root.SelectSingleNode(attrName + "List");
            // Any oper other than "get", whatever its value, takes the save branch, and a missing
            // oper throws.
            if (oper.CompareTo("get") == 0)
            {
                // Reply format, for example: "[ParamList]\nparam1=Name=A4|Dimmension=210
                // 297\nnumber=1\n". The keys are numbered from 1 in document order.
                builder.Append("[ParamList]\n");
                XmlNodeList nodeCollection = paraListNode.SelectNodes(attrName);
                int iNum = 1;
                if (paramType == Paper_Type)
                {
                    foreach (XmlElement infoNode in nodeCollection)
                    {
                        string tempKey = string.Format("param{0}=", iNum);
                        builder.Append(tempKey);
                        builder.Append("Name=" + infoNode.GetAttribute("Name"));
                        builder.Append("|Dimmension=" + infoNode.GetAttribute("Dimmension"));
                        builder.Append("\n");
                        iNum++;
                    }
                }
                else if (paramType == Simple_Type)
                {
                    foreach (XmlElement infoNode in nodeCollection)
                    {
                        string tempKey = string.Format("param{0}=", iNum);
                        builder.Append(tempKey);
                        builder.Append("Name=" + infoNode.GetAttribute("Name"));
                        builder.Append("|DisplayName=" + infoNode.GetAttribute("DisplayName"));
                        builder.Append("\n");
                        iNum++;
                    }
                }
                // iNum starts at 1 and is incremented once per entry written, so iNum - 1 is the
                // entry count; no matching entries gives "number=0".
                builder.Append(string.Format("number={0}\n", iNum - 1));
                Response.Output.Write(builder.ToString());
            }
            //set
            else
            {
                string setParams = ini.GetValue("BasicParam", "setParams");
                List<string> paramList = ReadStringList(setParams);
                // RemoveAll clears every child and attribute of the list element, so entries left
                // out of setParams are deleted and the list is rebuilt only from the request.
                paraListNode.RemoveAll();
                foreach (string str in paramList)
                {
                    string[] tempStr = str.Split(new Char[] { '|' });
                    if (paramType == Simple_Type)
                    {
                        XmlElement infoNode = paraListNode.OwnerDocument.CreateElement(attrName);
                        paraListNode.AppendChild(infoNode);
                        // Each field keeps only the text after its first '=', and the name before
                        // it is ignored. If a field has no '=', IndexOf returns -1 and the whole
                        // piece is kept. An entry with too few '|' pieces throws, and the file is
                        // then not saved.
                        string tempName = tempStr[0].Substring(tempStr[0].IndexOf("=") + 1);
                        string tempdisplayName = tempStr[1].Substring(tempStr[1].IndexOf("=") + 1);
                        infoNode.SetAttribute("Name", tempName);
                        infoNode.SetAttribute("DisplayName", tempdisplayName);
                    }
                    else if (paramType == Paper_Type)
                    {
                        XmlElement infoNode = paraListNode.OwnerDocument.CreateElement(attrName);
                        paraListNode.AppendChild(infoNode);
                        // Paper entries carry three fields; for example,
                        // "Name=A4|Length=210|Width=297" is stored as Name "A4", Type "Paper" and
                        // Dimmension "210 297", the same form the get branch reports.
                        string tempName = tempStr[0].Substring(tempStr[0].IndexOf("=") + 1);
                        string tempdLength = tempStr[1].Substring(tempStr[1].IndexOf("=") + 1);
                        string tempdWidth = tempStr[2].Substring(tempStr[2].IndexOf("=") + 1);
                        infoNode.SetAttribute("Name", tempName);
                        infoNode.SetAttribute("Type", "Paper");
                        infoNode.SetAttribute("Dimmension", tempdLength + " " + tempdWidth);
                        
                       
                    }
                }
                // The file is written only after every entry has been rebuilt, so an exception
                // during parsing leaves it unchanged on disk.
                doc.Save(fileName);
                Response.Output.WriteLine("isSuccessful=true");
                return;
            }
        }

        protected void LoadTrayNameList(INIFileAccessor ini)
        {
            string oper = ini.GetValue("BasicParam", "oper");
            // The tray list is a single server-wide file under ServerRoot\jtp. Its root carries a
            // num attribute and children Value0 through Value{num-1}, each holding its text in a
            // str attribute.
            string fileName = Beldevo.Brabetra.ElecrocSvc.Instance.ServerRoot + "\\jtp\\TrayNameList.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(fileName);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.AutoFlush = true;
                System.Diagnostics.Trace.Indent();
                System.Diagnostics.Trace.WriteLine(exc.Message);
                System.Diagnostics.Trace.Unindent();
                Response.Output.WriteLine("load xml file failed");
                return;
            }
            //get
            if (oper.CompareTo("get") == 0)
            {
               
                StringBuilder builder = new StringBuilder();
                XmlElement root = doc.DocumentElement;
                // A missing num attribute or a missing ValueN element throws into Page_Load's
                // catch instead of producing a partial list.
                string num = root.Attributes["num"].Value;
                int iNum = int.Parse(num);
                builder.Append("[PageTypeList]\n");
                // The values follow "pageType=" joined by form feeds, with no trailing newline.
                // For example, num=2 with values A and B gives "[PageTypeList]\npageType=A\fB".
                builder.Append(string.Format("pageType={0}", ""));
                
                for (int i = 0; i < iNum; i++)
                {
                    XmlElement childNode = (XmlElement)root.SelectSingleNode("Value" + i);
                    string tempStr = childNode.Attributes["str"].Value;
                    // The separator is put only between values, so the last one gets none.
                    if (i == iNum - 1)
                    {
                        builder.Append(tempStr);
                    }
                    else
                    {
                        builder.Append(tempStr).Append("\f");
                    }
                }
                Response.Output.Write(builder.ToString());
               
            }
            //set
            else
            {
                 // The set branch overwrites num with the requested count and the str attributes
                 // of Value0 to Value{num-1}, taking them from the form-feed-separated pageType
                 // value. It does not create elements, so each ValueN must already exist.
                 StringBuilder builder = new StringBuilder();
                 builder.Append("[OperationResult]\n");
                try
                {
                    XmlElement root = doc.DocumentElement;
                    string num = ini.GetValue("BasicParam", "num");
                    int iNum = int.Parse(num);
                    root.Attributes["num"].Value = num;
                    string pageType = ini.GetValue("BasicParam", "pageType");
                    string[] tempStrs = pageType.Split(new Char[] { '\f' });
                    // Fewer pieces than num, or a missing ValueN, throws before Save, so the file
                    // on disk is not changed even though num was already changed in memory.
                    for (int i = 0; i < iNum; i++)
                    {
                        string temp = tempStrs[i];
                        XmlElement childNode = (XmlElement)root.SelectSingleNode("Value" + i);
                        childNode.Attributes["str"].Value = temp;
                    }

                    doc.Save(fileName);
                    builder.Append("isSuccessful=true\n");

                }
                catch (Exception )
                {
                    // On failure "isSuccessful=false" is written first, and the
                    // "[OperationResult]" header from the builder is still written after it.
                    Response.Output.Write("isSuccessful=false\n");
                   
                }
                Response.Output.Write(builder.ToString());
            }
        }

        private void DeleteParamTpl()
        {
            IElecrocClient client = ClientSession.Client();

            // Removes the template named by tplname for jtpID, then replies "0" once PostRequest
            // returns.
            client.PostRequest(
                new DeleteJTPParamTpl
                {
                    JTPID = int.Parse(this.Request.Params.Get("jtpID")),
                    TplName = this.Request.Params.Get("tplname")
                });

            Response.Output.WriteLine("0");
        }

        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit, so Page_Load is subscribed before the
            // Load event can fire.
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

    /// <summary>
    /// Dispatches portal actions by the case-sensitive act value ("Add", "Delete", "list",
    /// "import", "getConnectId"). Each handler replies "0" followed by any result value.
    /// </summary>
    public class Portal : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string action = this.Request.Params.Get("act");
            if (action == null)
            {
                return;
            }

            try
            {
                if (action == "Add")
                {
                    // Add, Delete and import parse their ids before calling a handler, so a
                    // malformed id fails before anything is written.
                    int nodeID = int.Parse(Request.Params.Get("nodeID"));
                    this.AddPortal(nodeID);
                }
                else if (action == "Delete")
                {
                    int nodeID = int.Parse(Request.Params.Get("nodeID"));
                    this.DelPortal(nodeID);
                }
                else if (action == "list")
                {
                    ListPortal();
                }
                else if (action == "import")
                {
                    // nodeID goes into importPortal's jtpId parameter, which is sent as PortalID,
                    // and jobID is sent as JobID.
                    int nodeID = int.Parse(Request.Params.Get("nodeID"));
                    int jobID = int.Parse(Request.Params.Get("jobID"));
                    importPortal(jobID, nodeID);
                }
                else if (action == "getConnectId")
                {
                    int connectNodeID = int.Parse(Request.Params.Get("connectNodeID"));
                    getConnectPortalID(connectNodeID);
                }
                else
                {
                    // An unknown action is answered through the same catch as real failures.
                    throw new Exception("parameter error");
                }
            }
            catch (Exception s)
            {
                // Handlers write "0" before making their request, so ClearContent is what keeps
                // that success line from appearing ahead of "-1" on failure.
                Response.ClearContent();
                this.Response.Output.WriteLine(-1);
                this.Response.Output.WriteLine(s.Message);
                this.Response.Output.WriteLine(s.StackTrace);
            }
        }

        /// <summary>
        /// Replies "0" and then the integer the ConnectPortal request returns.
        /// </summary>
        private void importPortal(int jobId, int jtpId)
        {
            TextWriter writer = this.Response.Output;
            writer.WriteLine("0");
            RetInt ret = ClientExtension.Request<RetInt>(new ConnectPortal { JobID = jobId, PortalID = jtpId });
            writer.WriteLine("{0}", ret.Value);
        }
        /// <summary>
        /// The reply pairs entries of the Portal and RealNode arrays by index, and one GetNodeInfo
        /// request is made per node. A line reads, for example, "7|12|3|5|type|alias": the portal
        /// value, then the node's id, job, jtp, type and alias. Portal must have at least as many
        /// entries as RealNode.
        /// </summary>
        private void ListPortal()
        {
            this.Response.Output.WriteLine("0");

            TextWriter writer = this.Response.Output;
            IElecrocClient connection = ClientSession.Client();
            RetListPortal ret = connection.Request<RetListPortal>(new ListPortal());
            int[] tpl = ret.Portal;
            int[] realNode = ret.RealNode;

            for (int i = 0; i < realNode.Length; ++i)
            {
                int nodeID = realNode[i];
               
                NodeInfo nodeInfo = connection.Request<RetNodeInfo>
                    (
                        new GetNodeInfo { NodeID = nodeID }
                    ).Info;

                writer.WriteLine("{0}|{1}|{2}|{3}|{4}|{5}"
                        , tpl[i]
                        , nodeInfo.NodeID
                        , nodeInfo.JobID
                        , nodeInfo.JtpID
                        , nodeInfo.NodeType
                        , nodeInfo.Alias
                    );
            }

            // Flushing sends the list to the client once all lines have been written.
            this.Response.Flush();
        }

        private void DelPortal(int nodeID)
        {
            this.Response.Output.WriteLine("0");
            // The "0" is written before the request, so a failing DelPortal depends on the page's
            // ClearContent to replace it with "-1".
            ClientExtension.Request
                (
                    new DelPortal
                    {
                        NodeID = nodeID
                    }
                );
        }

        private void AddPortal(int nodeId)
        {
            this.Response.Output.WriteLine("0");
            // The returned value is not written, so a successful Add replies with only "0".
            RetInt ret = ClientExtension.Request<RetInt>(new AddPortal { NodeID = nodeId });
        }

        private void getConnectPortalID(int connectNodeID)
        {
            TextWriter writer = this.Response.Output;
            writer.WriteLine("0");
            // Replies "0" and then the portal id returned for connectNodeID.
            RetInt ret = ClientExtension.Request<RetInt>(new GetConnectPortalID { ConnectNodeID = connectNodeID });
            writer.WriteLine("{0}", ret.Value);
        }
    }

    /// <summary>
    /// Starts or stops a processor chosen by processorID and replies with the running state the
    /// service returns, with no "0" status line in front.
    /// </summary>
    public class JTPCtrl : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string action = this.Request.Params.Get("act");
            if (action == null)
            {
                return;
            }

            try
            {
                if (action == "stop")
                {
                    this.stopProcessor();
                }
                else if (action == "run")
                {
                    this.RunProcessor();
                }
                else
                {
                    // Unknown actions are answered through the catch below, like real failures.
                    throw new Exception("Invalid Action Argument");
                }
            }
            catch (Exception s)
            {
                Response.ClearContent();
                // Writing the exception object emits its ToString form, which includes the type,
                // message and stack trace.
                Response.Write("-1\n");
                Response.Write(s);
                Response.Flush();
                return;
            }
        }

        private void RunProcessor()
        {
            int processorID = int.Parse(Request.Params.Get("processorID"));
            // Each call creates a new client through ClientExtension.NewClient instead of reusing
            // the session client.
            int runningState = ((IElecrocClient)ClientExtension.NewClient()).Request<RetInt>(
                new ControlJTP { Code = ControlJTPCode.Run, JTPID = processorID }
            ).Value;

            // The reply body is just the state integer followed by a newline.
            Response.Output.WriteLine(runningState);
            Response.Flush();
            // CompleteRequest after the flush skips the remaining pipeline events, so nothing else
            // is added to the reply.
            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        private void stopProcessor()
        {
            int processorID = int.Parse(Request.Params.Get("processorID"));
            // Same flow as RunProcessor, with ControlJTPCode.Stop.
            int runningState = ((IElecrocClient)ClientExtension.NewClient()).Request<RetInt>(
                new ControlJTP { Code = ControlJTPCode.Stop, JTPID = processorID }
            ).Value;

            Response.Output.WriteLine(runningState);
            Response.Flush();
            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }

    public partial class TiffPreviewNew : System.Web.UI.Page
    {
        /// <summary>
        /// Dispatches preview actions, most of which need the sessionID returned by createSession.
        /// The catch does not clear the response, so anything already written stays in front of the
        /// -1 reply.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            string act = this.Request.Params.Get("act");
            if (act == null)
            {
                return;
            }
            try
            {
                if (act == "createSession")
                {
                    CreateTiffPreviewSession();
                }
                else if (act == "getDotImageSize")
                {
                    GetDotImageSize();
                }
                else if (act == "getColorNames")
                {
                    GetColorNames();
                }
                else if (act == "setColorComposite")
                {
                    SetColorComposite();
                }
                else if (act == "createDotImage")
                {
                    CreateDotImage();
                }
                else if (act == "createThumbImage")
                {
                    CreateThumbImage();
                }
                else if (act == "getThumbSize")
                {
                    GetThumbSize();
                }
                else if (act == "getColorCMYKValues")
                {
                    GetColorCMYKValues();
                }
                else if( act == "setSporColors" )
                {
                    SetSporColors();
                }
                else if (act == "checkSession")
                {
                    CheckSession();
                }
                else if (act == "getThumbImage")
                {
                    ComposeThumbImage();
                }
                else if (act == "getThumbImage2")
                {
                    ComposeThumbImage2();
                }
                else if (act == "getImageForInkHis")
                {
                    GetImageForInkHis();
                }
                else
                {
                    throw new Exception("Illegal Argument Exception");
                }
            }
            catch (Exception s)
            {
                this.Response.Output.WriteLine(-1);
                this.Response.Output.WriteLine(s.Message);
                this.Response.Output.Write(s.StackTrace);
                return;
            }
        }

        private void CheckSession()
        {
            // The session counts as changed when the service returns a non-zero Value; the reply
            // is "0" and then "true" or "false".
            int sessionID = int.Parse(this.Request.Params["sessionID"]);
            bool result = ClientSession.Client().Request<RetInt>(
                        new Elecroc.Client.PreviewSession.IsSessionChanged
                        {
                            SessionID = sessionID
                        }
                    ).Value != 0;

            Response.Output.WriteLine(0);
            Response.Output.WriteLine((result) ? "true" : "false");
        }

        private void GetThumbSize()
        {
            // The resolution and stripheight parameters are passed as ResXY and StripHeight, and
            // the reply gives the thumbnail's pixel size, for example "0" then "1200,800".
            int resolution = int.Parse(this.Request.Params["resolution"]);
            int stripeHeight = int.Parse(this.Request.Params["stripheight"]);
            int sessionID = int.Parse(this.Request.Params["sessionID"]);

            Elecroc.Client.PreviewSession.RetDotProp ret = ClientSession.Client().Request<Elecroc.Client.PreviewSession.RetDotProp>(
                        new Elecroc.Client.PreviewSession.GetThumbProp
                        {
                            SessionID = sessionID,
                            ResXY = resolution,
                            StripHeight = stripeHeight
                        }
                    );

            Response.Output.WriteLine(0);
            Response.Output.WriteLine(ret.PixelX + "," + ret.PixelY);
        }

        private void SetColorComposite()
        {
            string colors = this.Request.Params["colorComposite"];
            // For example, "Cyan|Black" selects two colors. Empty pieces, such as those from a
            // trailing '|', are kept and sent as empty names.
            string[] arrayColor = colors.Split('|'); 

            int sessionID = int.Parse(this.Request.Params["sessionID"]);
            ClientSession.Client().Request(
                new Elecroc.Client.PreviewSession.SelectColors
                {
                    SessionID = sessionID,
                    Colors = arrayColor
                }
            );

            Response.Output.WriteLine(0);
        }

		private void GetColorNames()
		{
            int sessionID = int.Parse(this.Request.Params["sessionID"]);

            // Replies "0" and then one color name per line, taken from the keys of the session's
            // Colors map.
            Elecroc.Client.PreviewSession.RetDotProp ret = ClientSession.Client().Request<Elecroc.Client.PreviewSession.RetDotProp>
                (
                    new Elecroc.Client.PreviewSession.GetDotProp
                    {
                        SessionID = sessionID
                    }
                );

			Response.Output.WriteLine(0);
            foreach (string name in ret.Colors.Keys)
            {
                Response.Output.WriteLine(name);
            }
		}

		private void GetDotImageSize()
		{
            int sessionID = int.Parse(this.Request.Params["sessionID"]);

            // Uses the same GetDotProp request as GetColorNames and replies with the full-size dot
            // image's pixel width and height.
            Elecroc.Client.PreviewSession.RetDotProp ret = ClientSession.Client().Request<Elecroc.Client.PreviewSession.RetDotProp>
                (
                    new Elecroc.Client.PreviewSession.GetDotProp
                    {
                        SessionID = sessionID
                    }
                );

			Response.Output.WriteLine(0);
			Response.Output.WriteLine(ret.PixelX + "," + ret.PixelY);
		}

		private void GetColorCMYKValues()
		{
            int sessionID =  int.Parse (this.Request.Params["sessionID"]);

            Elecroc.Client.PreviewSession.RetDotProp ret = ClientSession.Client().Request<Elecroc.Client.PreviewSession.RetDotProp>
                (
                    new Elecroc.Client.PreviewSession.GetDotProp
                    {
                        SessionID = sessionID
                    }
                );

            Response.Output.WriteLine(0);

            foreach(KeyValuePair<string,float[]> pair in ret.Colors )
            {
                string color = pair.Key;

                string cmyk = string.Empty;
                // The four process colors, matched case-insensitively, get fixed percentage
                // values, whatever the service returned for them.
                if (string.Compare(color, "Cyan", true) == 0)
                    cmyk = "100,0,0,0";
                else if (string.Compare(color, "Magenta", true) == 0)
                    cmyk = "0,100,0,0";
                else if (string.Compare(color, "Yellow", true) == 0)
                    cmyk = "0,0,100,0";
                else if (string.Compare(color, "Black", true) == 0)
                    cmyk = "0,0,0,100";
                else
                {
                    // A spot color with no CMYK values is left out of the reply entirely, not
                    // written with an empty value.
                    if( pair.Value == null )
                        continue;

                    // Fractions become rounded percentages: 0.695 gives 69.5 + 0.5 = 70, and 0.2
                    // gives 20.5, which the int cast truncates to 20.
                    var s = from o in pair.Value.Select
                            (
                                delegate(float o) { return (int)(o*100f + 0.5f); } )
                            select o.ToString();
                    cmyk = string.Join( ",", s.ToArray() );
                }
                    
                Response.Output.WriteLine(color + "=" + cmyk) ;// 099f60=100,20,40,69
            }
		}

        /// <summary>
        /// Takes the format GetColorCMYKValues writes: '|'-separated "name=c,m,y,k" entries in
        /// percent. For example, "Orange=0,50,100,0" becomes {0, 0.5, 1, 0}. Splitting at the last
        /// '=' lets names contain '='. A duplicate name makes ToDictionary throw, and fewer than
        /// four values throw, so both end in the -1 reply.
        /// </summary>
        private void SetSporColors()
        {
            int sessionID = int.Parse(this.Request.Params["sessionID"]);
            string [] arrayStr = this.Request.Params["spotcolors"].Split('|');
            Dictionary<string, float[]> spotcolors = arrayStr.Select(
            delegate(string color)
            {
                int index = color.LastIndexOf('=');
                string name = color.Substring(0, index);
                string strcmyk = color.Substring(index + 1);
                string[] cmykvalue = strcmyk.Split(new char[] { ',' });
                int c = int.Parse(cmykvalue[0]);
                int m = int.Parse(cmykvalue[1]);
                int y = int.Parse(cmykvalue[2]);
                int k = int.Parse(cmykvalue[3]);
                return new { name = name, val = cmykvalue.Select(
                     delegate(string s)
                     {
                         // Every comma-separated value is divided by 100, so the stored array has
                         // as many entries as the input has values.
                         return int.Parse(s) / 100f;
                     }
                    ).ToArray() };
            }
            ).ToDictionary(o => o.name, o => o.val);

            ClientSession.Client().Request(
                new Elecroc.Client.PreviewSession.SetSpotCMYK
                {
                    SessionID = sessionID,
                    Colors = spotcolors
                }
            );

            Response.Output.WriteLine(0);
        }

        private void CreateDotImage()
        {
            int nLeft = int.Parse(this.Request.Params["left"]);
            int nTop = int.Parse(this.Request.Params["top"]);
            int nWidth = int.Parse(this.Request.Params["width"]);
            int nHeight = int.Parse(this.Request.Params["height"]);
            int sessionID = int.Parse(this.Request.Params["sessionID"]);

            // The rectangle is sent as left, top, width, height. The service answers with a file
            // name, or null when no image was produced.
            string fileName = ClientSession.Client().Request<RetString>(
                new Elecroc.Client.PreviewSession.CreateDotImage
                {
                    SessionID = sessionID,
                    Rect = new [] {nLeft, nTop, nWidth, nHeight}
                }
            ).Value;
        
            if (fileName != null)
            {
             	Response.Output.WriteLine(0);
                // The file's raw bytes follow the "0" line directly in the same response body.
                Response.WriteFile (fileName);
            }
            else
            {
                Response.Output.WriteLine(-1);
            }
        }

        private void CreateThumbImage()
        {
            int nLeft = int.Parse(this.Request.Params["left"]);
            int nTop = int.Parse(this.Request.Params["top"]);
            int nWidth = int.Parse(this.Request.Params["width"]);
            int nHeight = int.Parse(this.Request.Params["height"]);
            int nResolution = int.Parse(this.Request.Params["resolution"]);
            int sessionID = int.Parse(this.Request.Params["sessionID"]);

            // Same as CreateDotImage, plus the resolution parameter sent as ResXY.
            string fileName = ClientSession.Client().Request<RetString>(
                new Elecroc.Client.PreviewSession.CreateThumbImage
                {
                    SessionID = sessionID,
                    ResXY = nResolution,
                    Rect = new[] { nLeft, nTop, nWidth, nHeight }
                }
            ).Value;

            if (fileName != null)
            {
                Response.Output.WriteLine(0);
                this.Response.WriteFile(fileName);
            }
            else
            {
                Response.Output.WriteLine(-1);
            }
        }

		private void CreateTiffPreviewSession()
		{
            int jobID = int.Parse(this.Request.Params["jobID"]);
            int nodeID = int.Parse(this.Request.Params["nodeID"]);
            string tiffName = this.Request.Params["tiffName"];			// 9101pg14.tif
            string tiffPath = this.Request.Params["tiffPath"];			// D:\ElecrocWorkSpace\tiffs

            float resolution;
            // The resolution is parsed with the invariant culture, so "300.5" parses on any server
            // locale; a failed parse leaves it at 0.
            float.TryParse(this.Request.Params.Get("resolution"),
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out resolution);

            string resXY = resolution.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " +
                resolution.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // jobID and nodeID must still parse as integers, but NewSession receives only the TIFF
            // name and path, and its Value is the new session id.
            int sessionID = ClientSession.Client().Request<RetInt>(
                     new Elecroc.Client.PreviewSession.NewSession
                     {
                         TiffName = tiffName, TiffPath = tiffPath
                     }
                ).Value;

			Response.Output.WriteLine(0);
			Response.Output.WriteLine(sessionID);
		}

		/// <summary>
		/// Looks up the preview session for sessionID by running a FindTiffPreviewSessionService
		/// under the job's service ticket. Any exception from ProcessService gives null.
		/// </summary>
		private Beldevo.Brabetra.Preview.TiffPreviewSession GetSession()
		{
			int jobID = int.Parse(this.Request.Params["jobID"]);
			int sessionID = int.Parse(this.Request.Params["sessionID"]);
            
            Beldevo.Brabetra.Preview.FindTiffPreviewSessionService service = new Beldevo.Brabetra.Preview.FindTiffPreviewSessionService(sessionID);
		    
            JobService js = new JobService(jobID);
	    	// The ticket is acquired before the try, so if acquisition fails the exception
	    	// propagates and the finally block does not run ReleaseService.
	    	js.AcquireService(JobSvc.TicketSvc.LockLevel.Release, 6000);
            try
            {
                return (Beldevo.Brabetra.Preview.TiffPreviewSession)js.Ticket.ProcessService(service);
            }
            catch (Exception s)
            {
                return null;
            }
            finally
            {
			    // The finally block releases the job service on every path that acquired it,
			    // including the null return.
			    js.ReleaseService();
            }
		}

	
		private void ComposeThumbImage()
		{            
            int jobId = int.Parse(this.Request.Params.Get("jobID"));
            int nodeId = int.Parse(this.Request.Params.Get("nodeID"));
            string tiffName = this.Request.Params.Get("tiffName");
            string tiffPath = this.Request.Params.Get("tiffPath");
            string thumbName = this.Request.Params.Get("thumbName");
            string strColorComp = this.Request.Params.Get("colorComposite");

            // Builds the source path from tiffPath and tiffName, and the destination as
            // DEFAULT_LocalDir\jobId\nodeId\tiffName; for example, job 42 and node 7 with page.tif
            // give DEFAULT_LocalDir\42\7\page.tif.
            string srcFileName = tiffPath + "\\" + tiffName;
            string desPath = Beldevo.Brabetra.Preview.PreviewConfig.DEFAULT_LocalDir + "\\" + jobId + "\\" + nodeId + "\\" + tiffName;
            // Color names are '|'-separated, as in setColorComposite.
            string[] colorComposite = strColorComp.Split(new char[]{'|'});

            int retVal = ClientSession.Client().Request<RetInt>
                (
                    new Elecroc.Client.PreviewSession.ComposeThumbImg
                    {
                        TiffPathName = srcFileName,
                        DestPath = desPath,
                        ThumbName = thumbName,
                        Colors = colorComposite
                    }
                ).Value;

			// The reply is "0" once the request returns; the integer it returns is not written.
			Response.Output.WriteLine("0");
		}

		private void GetImageForInkHis()
		{
			string fileName = Request.Params.Get("tiffPathName");
			// The path must pass TiffSvc.IsTiffOutput before any file access; otherwise
			// UnauthorizedAccessException ends in Page_Load's -1 reply.
			if (!BackupSvc.TiffSvc.IsTiffOutput(fileName))
				throw new UnauthorizedAccessException("Not in a TIFF output folder: " + fileName);
			FileInfo file = new FileInfo(fileName);
			if(!file.Exists)
			{
				// A missing file gets "-1" alone. A found file gets its raw bytes with no status
				// line.
				Response.Write("-1\n");
				return;
			}

			Stream stream = new FileStream(fileName, FileMode.Open);
			byte [] buffer = new byte[1024];

			try
			{
				// The file is copied to the output stream in 1024-byte chunks until Read returns
				// 0.
				for(;;)
				{
					int bytes = stream.Read(buffer, 0, buffer.Length);
					if(bytes <= 0)
						break;
					Response.OutputStream.Write(buffer, 0, bytes);
				}
			}
			catch(Exception s)
			{
				// A read or write failure is rethrown as an ExceptionBase with code -1 and the
				// original message, and Page_Load reports it as "-1" with that message.
				throw Beldevo.Brabetra.ExceptionBase.Instance(
					-1, s.Message
				);
			}
			finally
			{
				// The finally block flushes what was copied and closes the file on both the
				// success and the failure path.
				Response.OutputStream.Flush();
				stream.Close();
			}
		}

        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent subscribes Page_Load before base.OnInit runs, so the handler is
            // in place when the Load event fires.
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
    }
}
