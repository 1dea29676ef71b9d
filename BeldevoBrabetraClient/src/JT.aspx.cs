#region 编译指令
// Comment out the next line to stop Elecroc from collecting any performance statistics

 
#define TRACE
#endregion

namespace Beldevo.Brabetra.Client
{
	using System;
	using System.Collections;
    using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Diagnostics;
	using System.IO;
	using System.IO.Compression;
	using System.Text;
    using Dapper;
	using System.Web;
	using System.Web.Security;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
    using System.ServiceModel;
    using Beldevo.Brabetra.JobSvc;
    using Beldevo.Brabetra.JobSvc.TicketSvc;
    using Beldevo.Brabetra.DBSvc;
    using Beldevo.Brabetra.Util;
	using Beldevo.Brabetra.Client.Contract;
    using System.Linq;
    using Beldevo.Brabetra.Preview;
    using Beldevo.Brabetra.Client.Common;
    using System.Xml;
    using System.Data.SqlClient;
    using Newtonsoft.Json;

	/// <summary>
	/// Serves a set of text-only replies chosen by the "act" request parameter. Apart from
	/// getJTList, a successful reply starts with a line "0" followed by the action's own lines. Any
	/// exception replaces the whole reply with "-1", the message and the stack trace. When
	/// bOptimizeEnable is set, several actions use "Ex" variants that run SQL against the node
	/// tables. Otherwise they go through AccessJob.Access with a job lock and service requests.
	/// </summary>
	public class JT : System.Web.UI.Page
	{
		/// <summary>
		/// 工序列表及工序参数更新周期,单位分钟
		/// </summary>
		const int jptListUpdateTimeInterval = 2;
		/// <summary>
		/// Holds the action name for the current request. It is also read by LoadJTTreeEx, which
		/// uses it to choose between status-only lines and full node rows.
		/// </summary>
		private string act = string.Empty;
		/// <summary>
		/// Set from the "jobID" parameter and stays 0 when that parameter is absent. It is passed
		/// to AccessJob.Access and to the Ex methods, and DisconnectJTNode and ConnectJTPNode read
		/// it directly.
		/// </summary>
		private int jobID;
		private bool bTrace;		//当前页面是否输出耗时跟踪
		/// <summary>
		/// Decided per request from the configuration table for this page. It switches the load,
		/// remove, hold, rename, save, status and jtplist actions to their direct-database
		/// variants.
		/// </summary>
		private bool bOptimizeEnable;
		private void Page_Load(object sender, System.EventArgs e)
		{
			// With no "act" parameter the page returns at once, writes nothing and skips
			// CompleteRequest.
			act = Request.Params.Get("act");
			if(act == null)
				return;

			string jid = Request.Params.Get("jobID");
			// This parse runs before the try block, so a non-numeric jobID throws out of Page_Load
			// rather than producing the "-1" reply.
			if(jid != null)
				jobID = int.Parse(jid);
			bTrace = ServerAppConfig.IsTraceEnable(AspxName);
			bOptimizeEnable = false;
			// Optimization needs both the global switch and a table for AspxName. The table is
			// keyed by the lower-cased action, so "jtpList" and "jtplist" hit the same entry. An
			// action with no entry keeps bOptimizeEnable false.
			if (ServerAppConfig.IsOptimizeEnable() && ServerAppConfig.GetOptimizePropertyTable(AspxName) != null)
			{
				Dictionary<string, bool> optimizePropertyTable = ServerAppConfig.GetOptimizePropertyTable(AspxName);
				string actTemp = act.ToLower();
				bool bTemp = false;
				if (optimizePropertyTable.TryGetValue(actTemp, out bTemp))
				{
					bOptimizeEnable = bTemp;
				}
			}
			try
			{
				// getJTList replies with a single JSON line and no leading "0" status line, unlike
				// every other action.
				if (act == "getJTList")
				{
					GetJTList();
				}
				else
				{
					// The success marker is written before dispatch. The catch block and
					// GetPMPNodeID both clear it with Response.ClearContent.
					Response.Output.WriteLine(0);
					if (act == "jtplist")
					{
						// Each branch times itself with DateTime.Now and writes the elapsed
						// milliseconds to the trace only when bTrace is set.
						DateTime t1 = System.DateTime.Now;
						if (bOptimizeEnable)
						{
							LoadJTPListEx();
						}
						else
							LoadJTPList();
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::LoadJTPList (加载JTP列表) consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if (act == "listtemplate")
					{
						DateTime t1 = System.DateTime.Now;
						ListTemplate();
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::listtemplate () consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if (act == "deletetemplate")
					{
						DateTime t1 = System.DateTime.Now;
						DeleteTemplate();
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::deletetemplate () consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if (act == "saveTicketDes")
						SaveTicketDes();
					else if(act=="loadJtpById")
					{
						DateTime t1 = System.DateTime.Now;
						// Requires a numeric "id" parameter. A missing or bad value throws inside
						// the try and yields the "-1" reply.
						int id = int.Parse(Request.Params.Get("id"));
						loadJtpById(id);
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::loadJtpById () consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
						// 2010-1-5
					else if(act == "getpmpnormalizerout")
                    {
						DateTime t1 = System.DateTime.Now;
                        GetPMPNormalizerOut();
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::getpmpnormalizerout () consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
                    }
					else if(act == "load")
					{
						DateTime t1 = System.DateTime.Now;
						if (bOptimizeEnable)
						{
							LoadJTTreeEx(jobID);
						}
						else
						{
							// Runs LoadJTTree through AccessJob.Access under a READ lock. The
							// callback receives a JobService for this.jobID.
							AccessJob.Access(this.jobID, LockLevel.READ, new JobCall(this.LoadJTTree));
						}
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::load (加载一个JT树形) consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "add")
					{
						DateTime t1 = System.DateTime.Now;
						// Adding a node has no optimized variant and always runs under a WRITE
						// lock.
						AccessJob.Access(jobID, LockLevel.WRITE, new JobCall(this.AddJTPNode));

						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::add (添加节点) consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "remove")
					{
						DateTime t1 = System.DateTime.Now;
						if (bOptimizeEnable)
						{
							// The optimized removal runs without AccessJob, and it queues the
							// preview folder for recycling instead of deleting it.
							RemoveJTPNodeEx(jobID);
						}
						else
						{
							AccessJob.Access(jobID, LockLevel.WRITE, new JobCall(RemoveJTPNode));
						}
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::remove (删除节点) consume time : {1} ms", "[Elecroc_WebServer]", (DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "disconnect")
					{
						DateTime t1 = System.DateTime.Now;
						AccessJob.Access(jobID, LockLevel.WRITE, new JobCall(DisconnectJTNode));

						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::disconnect (断开节点) consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "connect")
					{
						DateTime t1 = System.DateTime.Now;
						AccessJob.Access(jobID, LockLevel.WRITE, new JobCall(ConnectJTPNode));

						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::connect (连接两节点) consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "hold")
					{
						DateTime t1 = System.DateTime.Now;
						if (bOptimizeEnable)
						{
							HoldJTPNodeEx(jobID);
						}
						else
						{
							AccessJob.Access(jobID, LockLevel.WRITE, new JobCall(this.HoldJTPNode));
						}
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::hold (设置节点的Hold状态) consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "rename")
					{
						DateTime t1 = System.DateTime.Now;
						if (bOptimizeEnable)
						{
							RenameJTPNodeEx(jobID);
						}
						else
						{
							AccessJob.Access(jobID, LockLevel.WRITE, new JobCall(this.RenameJTPNode));
						}
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::rename (重命名节点别名) consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "save")
					{
						DateTime t1 = System.DateTime.Now;
						if (bOptimizeEnable)
						{
							SaveJTEx(jobID);
						}
						else
						{
							AccessJob.Access(jobID, LockLevel.WRITE, new JobCall(this.SaveJT));
						}

						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::save (保存树形所有节点位置) consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "status")
					{
						DateTime t1 = System.DateTime.Now;
						if (bOptimizeEnable)
						{
							// The optimized status path reuses LoadJTTreeEx. Because act is
							// "status", that method writes only "ID-tag" lines. The other path
							// writes "nodeID-status" lines from GetJTStatus.
							LoadJTTreeEx(jobID);
						}
						else
						{
							AccessJob.Access(jobID, LockLevel.READ, new JobCall(this.GetJTStatus));
						}
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::status (刷新树形的状态) consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "replace")
					{
						DateTime t1 = System.DateTime.Now;
						AccessJob.Access(jobID, LockLevel.WRITE, new JobCall(this.ReplaceJTP));

						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::replace () consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "savetemplate")
					{
						DateTime t1 = System.DateTime.Now;
						// Saving a ticket as a template takes only a READ lock on the job, while
						// loadtemplate below takes a WRITE lock.
						AccessJob.Access(jobID, LockLevel.READ, new JobCall(this.SaveTicket));
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::savetemplate () consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "loadtemplate")
					{
						DateTime t1 = System.DateTime.Now;
						AccessJob.Access(jobID, LockLevel.WRITE, new JobCall(this.LoadTicket));
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::loadtemplate () consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "clearhfscan")
					{
						DateTime t1 = System.DateTime.Now;
						AccessJob.Access(jobID, LockLevel.WRITE, new JobCall(this.ClearHFScan));
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::clearhfscan () consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "getpmpnodeid")
					{
						DateTime t1 = System.DateTime.Now;
						GetPMPNodeID();
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::getpmpnodeid () consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					// 获取两个节点之间的连接线的条件
					else if(act == "getlinecondition")
					{
						DateTime t1 = System.DateTime.Now;
						GetLineCondition();
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::getlinecondition (获取连接线条件) consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else if(act == "savelinecondition")
					{
						DateTime t1 = System.DateTime.Now;
						SaveLineCondition();
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} jtp.aspx::savelinecondition (保存连接线条件) consume time : {1} ms", "[Elecroc_WebServer]", (System.DateTime.Now - t1).TotalMilliseconds));
					}
					else
						throw new Exception("parameter error");
				}
			}
			catch (Exception e1)
			{
				System.Diagnostics.Trace.WriteLine(e1.ToString());
				// Clearing the buffered content drops the "0" line and any partial output, so the
				// error reply always starts with "-1".
				Response.ClearContent();
				Response.Output.WriteLine(-1);
				Response.Output.WriteLine(e1.Message);
				Response.Output.WriteLine(e1.StackTrace);
			}
			// Tells ASP.NET to skip the remaining pipeline events for this request once the
			// handler has written its reply.
			HttpContext.Current.ApplicationInstance.CompleteRequest();
		}

		#region web methods

		/// <summary>
		/// Names of folders under ServerRoot\jt that GetJTList and ListTemplate never report. They
		/// are turned into full paths and removed with Enumerable.Except, which compares whole
		/// strings case-sensitively and also drops repeated entries.
		/// </summary>
		public static readonly string[] exclude = new string[] {
																   "PreProof",
																   "PostProof",
																   "P5200Ser",
																   "IndigoSer",
																   "FZC7000Ser",
																   "K135Ser",
																   "K6250Ser",
																   "L1400Ser",
																   "KM1060",
																   "V5200Ser",
																   "KM1060Ser",
																   "KM1060Ser",
																   "C2060Ser"
															   };

		/// <summary>
		/// Builds the list of template folders. It enumerates the subfolders of ServerRoot\jt,
		/// removes the excluded ones, and keeps a folder only if a GetBackInfo request for its path
		/// succeeds. It then writes the kept folder names as one JSON array, for example ["A","B"].
		/// </summary>
		void GetJTList()
		{
			string path = ElecrocSvc.Instance.ServerRoot;

			string[] dirs = Directory.GetDirectories(path + "\\jt");

			TextWriter w = Response.Output;
			var except = new List<string>();
			// Path.Combine(path + "\\jt", name) produces the same form as the entries returned by
			// Directory.GetDirectories for that folder, which lets Except match them exactly.
			exclude.ToList().ForEach(o => except.Add(Path.Combine(path + "\\jt", o)));
			var tryDirs = dirs.Except(except);
            var result = new List<string>();
			foreach (var dir in tryDirs)
            {
                // Any exception from the client or the request silently leaves that folder out of
                // the result.
                try
                {
                    // 获取JT连接属性，若有异常，将不列入JT列表中
                    IElecrocClient client = ClientSession.Client();
                    client.Request<RetBackInfo>(new GetBackInfo { jtPath = dir });
                    result.Add(Path.GetFileName(dir));
                }
                catch (Exception ex)
                {
                }
            }
            w.WriteLine(ToJson(result));
		}

        /// <summary>
        /// 将一个对象序列化为JSON字符串
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns>JSON格式的字符串</returns>
        public string ToJson(object obj)
        {
            // Uses Newtonsoft default settings, so a list of strings becomes a JSON array and null
            // becomes "null".
            string jsonString = JsonConvert.SerializeObject(obj);
            return jsonString;
        }
        /// <summary>
        /// JSON反序列化
        /// </summary>       
        public static T ToObject<T>(string json)
        {        
            // Throws a Newtonsoft exception when the text is not valid JSON for T.
            T result = JsonConvert.DeserializeObject<T>(json);
            return result;
        }

        //加载JT树形，类似JT控制台
        void LoadJTTree(JobService job)
        {
            IElecrocClient client = ClientSession.Client();
            int[] nodes = client.Request<RetNodeList>(new GetNodeList{JobID=job.JobID}).NodeIDs;

            //组装成需要的格式
            foreach(int nodeID in nodes)
            {
                NodeInfo info = client.Request<RetNodeInfo>(new GetNodeInfo{NodeID=nodeID}).Info;
                float[] BBox = info.BBox;
                // Writes ten pipe-separated fields: node ID, first parent or -1, JtpID, NodeType,
                // JobNodeID, Alias, "x,y", Hold, a literal false, and Status. Only the first
                // parent is reported. The coordinates are cast to int, so a BBox starting 12.7,
                // 40.2 is written as "12,40".
                Response.Output.WriteLine("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}", info.NodeID, info.Parents.Length > 0 ? info.Parents[0] : -1, info.JtpID, info.NodeType, info.JobNodeID, info.Alias, String.Format("{0},{1}", (int)BBox[0], (int)BBox[1]), info.Hold, false,info.Status);
            }
        }

        /// <summary>
        /// Row type for the Dapper query in LoadJTTreeEx. Dapper matches columns to properties by
        /// name without regard to case, so "parent", "status", "jtpid", "bbox" and "alias" fill
        /// Parent, Status, JtpID, BBox and Alias. JtpID is nullable because a node may have no JTP.
        /// </summary>
        [Serializable]
        public class Node
        {
            private int _id;
            private int _jobid;
            private int _nodeid;
            private string _alias;
            private int? _jtpid;
            private int _nodetype;
            private string _bbox;
            private int _status;

            public int ID
            {
                get { return _id; }
                set { _id = value; }
            }

            public int JobID
            {
                get { return _jobid; }
                set { _jobid = value; }
            }

            public int NodeID
            {
                get { return _nodeid; }
                set { _nodeid = value; }
            }

            public string Alias
            {
                get { return _alias; }
                set { _alias = value; }
            }

            public int? JtpID
            {
                get { return _jtpid; }
                set { _jtpid = value; }
            }

            public int NodeType
            {
                get { return _nodetype; }
                set { _nodetype = value; }
            }

            public string BBox
            {
                get { return _bbox; }
                set { _bbox = value;}
            }

            public int Status
            {
                get { return _status; }
                set { _status = value; }
            }

            /// <summary>
            /// Filled from nodechain.parent through the left join. LoadJTTreeEx treats any value of
            /// 0 or less as having no parent.
            /// </summary>
            public int Parent { get; set; }
        }

        //优化加载JT方法
        private void LoadJTTreeEx( int nJobID)
        {
            using (var con = DBConfig.OpenConnection())
            {
                string strSQLCmd =
                    string.Format(
                        "select a.ID,b.parent,a.status,NodeID,jtpid,JobID,NodeType,bbox,alias from nodes as a left outer join nodechain as b on a.id = b.child where a.jobid = {0}",
                        nJobID);

                // Because of the left outer join, a node with several rows in nodechain comes back
                // once per parent. Each of those rows produces its own output line.
                var nodes = con.Query<Node>(strSQLCmd);
                foreach (var node in nodes)
                {
                    strSQLCmd =
                        string.Format(
                            "select count(finishtag) from oper,process where oper.processid = process.processid and oper.operid = {0} and process.finishtag = 0 and oper.jobid={1}",
                            node.NodeID, nJobID);
                    var ret = con.Query<int>(strSQLCmd).Single();
                    // Bit 0 of Status is the flag that HoldJTPNodeEx writes. It is output in the
                    // same column where LoadJTTree writes Hold.
                    bool bRunning = (node.Status & 0x01) == 1;
                    int tagStatus = 0;
                    if ((node.Status & 0x02) != 0)
                    {
                        tagStatus |= 2;
                    }
                    if (ret > 0)
                    {
                        tagStatus |= 1;
                    }

                    // Treats a node as a table node when NodeType is -1 or its top four bits equal
                    // 2. For example, 0x20000005 >> 28 gives 2. Other negative values shift to
                    // negative results and never match 2.
                    bool bTable = (node.NodeType == -1 || (node.NodeType >> 28) == 2);
                    int nParentID = -1;
                    if (node.Parent > 0)
                        nParentID = node.Parent;

                    if (!node.JtpID.HasValue)
                    {
                        // Setting -1 here affects both the output column and the JTPs lookup
                        // below, which then finds no row and leaves device as "None".
                        node.JtpID = -1;
                        // Example: a table node with no JTP gets tag 0 when bit 0 of Status is
                        // set, and 1 otherwise. A non-table node with no JTP keeps the tag
                        // computed above.
                        tagStatus = bTable ? (bRunning ? 0 : 1) : tagStatus;
                    }
                    //最新读取的节点位置
                    string[] currBBox = null;
                    // BBox is stored as space-separated text such as "120.5 48 0 0", the format
                    // SaveJTEx writes. A null or blank value falls back to position 0,0.
                    var strCurrBBox = node.BBox == null ? null : node.BBox.TrimEnd();
                    if (strCurrBBox == null || strCurrBBox.Length == 0)
                    {
                        currBBox = new string[] { "0", "0", "0", "0" };
                    }
                    else
                    {
                        currBBox = node.BBox.TrimEnd().Split(' ');
                    }
                     
                    if (act == "status")
                    {
                        // The status reply uses the row ID (not NodeID) before the dash, for
                        // example "15-3" for a running node whose stored Status has bit 2 set.
                        Response.Output.WriteLine("{0}-{1}", node.ID, tagStatus);
                    }
                    else
                    {
                        //查询工序对应的XML文件获取轮盘设备信息
                        var device = "None";
                        // Runs one more query per node to find that JTP's XML location. On a job
                        // with many nodes, this and the count query make up most of the database
                        // work.
                        var sqlcomm2 = string.Format("SELECT XMLLoc, XMLName FROM JTPs WHERE JTPID = {0}", node.JtpID);
                        var accessDB2 = AccessDB.CreateInstance();
                        DataSet jtpInfoSet = new DataSet();
                        accessDB2.FillDataSet(jtpInfoSet, "JTPs", sqlcomm2);
                        if (jtpInfoSet.Tables.Count != 0)
                        {
                            var dtbJTPinfo = jtpInfoSet.Tables[0]; 
                            if (dtbJTPinfo.Rows.Count != 0)
                            {
                                DataRow rowjtproid = dtbJTPinfo.Rows[0];
                                var pathjtp = (((string) rowjtproid["XMLLoc"])).TrimEnd() +
                                              (((string) rowjtproid["XMLName"])).TrimEnd();
                                // Inserts "_para" before the last dot, so "C:\x\cut.xml" becomes
                                // "C:\x\cut_para.xml". A path with no dot makes LastIndexOf return
                                // -1 and Insert throw, which ends the request with the "-1" reply.
                                pathjtp = pathjtp.Insert(pathjtp.LastIndexOf("."), "_para");
                                if (File.Exists(pathjtp))
                                {
                                    var docoment = new XmlDocument();
                                    docoment.Load(pathjtp);
                                    
                                    // Reads the Device attribute of the root element. A missing
                                    // attribute returns an empty string, which is mapped to
                                    // "None".
                                    device = docoment.DocumentElement.GetAttribute("Device");
                                    if (device == string.Empty) device = "None";
                                }
                            }
                        }

                        // Writes eleven fields: the ten LoadJTTree fields plus device. Here the
                        // position values are the stored text as-is, not truncated to integers,
                        // and the Hold column carries bit 0 of Status.
                        Response.Output.WriteLine("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}", node.ID, nParentID,
                                                  node.JtpID,
                                                  node.NodeType, node.NodeID, node.Alias,
                                                  String.Format("{0},{1}", currBBox[0], currBBox[1]), bRunning, false,
                                                  tagStatus, device);
                    }
            }
            }
        }

		//类似JT控制台，加载一个工序，工序ID为id
		void loadJtpById(int id)
		{
			IElecrocClient client = ClientSession.Client();
			NodeInfo info = client.Request<RetNodeInfo>(new GetNodeInfo{NodeID = id}).Info;
			Response.Output.WriteLine("{0}|{1}|{2}|{3}|{4}|{5}", info.NodeID, info.Parents.Length>0 ? info.Parents[0] : -1, info.JtpID, info.NodeType, info.JobNodeID, info.Alias);
		}

        #region 工序列表

        /// <summary>
        /// Writes five fields per JTP (ID, name, type, status, 0). The optimized variant writes a
        /// sixth field with the device name.
        /// </summary>
        void LoadJTPList()
		{
		    var jtps = new JTPList().List;
            var outResult = Response.Output;
		    foreach (var jtp in jtps)
		    {
		        var type = jtp.JtpType;
                var device = 0; 
                outResult.WriteLine("{0}|{1}|{2}|{3}|{4}", jtp.JtpID, jtp.Name, jtp.JtpType, jtp.Status, device);
		    }
		}

        //优化加载方法LoadJTPList()
        private void LoadJTPListEx()
        {
            // The cache fields are static, so one cached list is shared by every request to this
            // page. The lock makes concurrent requests wait while one of them rebuilds.
            DateTime dtNow = DateTime.Now;
            lock (updateLock)
            {
                bool bForceRefresh = false;
                string refresh = Request.Params.Get("refresh");
                if (refresh != null)
                {
                    bForceRefresh = (0 == String.Compare(refresh, "1")) ? true : false;
                }
                // The list is rebuilt when the cache is empty, when it is at least two minutes
                // old, or when the request carries refresh=1. Any other refresh value, or none,
                // uses the cache while it is still fresh.
                if (lastJptListContents.Length == 0 || (dtNow - lastJptListUpdateTime).TotalMinutes >= jptListUpdateTimeInterval || bForceRefresh)
                {
                    lastJptListUpdateTime = dtNow;
                    // The timestamp is updated before the rebuild. If the rebuild throws, the
                    // contents stay empty, and the next request rebuilds anyway because Length is
                    // 0.
                    lastJptListContents = "";
                    string sqlcomm = "SELECT * FROM JTPs account order by JTPID";
                    AccessDB pdb = AccessDB.CreateInstance();
                    DataSet dsComm = new DataSet();
                    pdb.FillDataSet(dsComm, "JTPs", sqlcomm);
                    StringBuilder jtplist = new StringBuilder();
                    DataTable dtbComm = dsComm.Tables[0];
                    foreach (DataRow commRow in dtbComm.Rows)
                    {
                        string JTPName = (string)commRow["JTPName"];
                        JTPName = JTPName.Trim();
                        var device = "None";
                        // 读取工序XML文件中的设备信息
                        var pathjtp = (((string)commRow["XMLLoc"])).TrimEnd() + (((string)commRow["XMLName"])).TrimEnd();
                        // Uses the same "_para" naming rule as LoadJTTreeEx. The device stays
                        // "None" when that file does not exist.
                        pathjtp = pathjtp.Insert(pathjtp.LastIndexOf("."), "_para");
                        if (File.Exists(pathjtp))
                        {
                            var docoment = new XmlDocument();
                            docoment.Load(pathjtp);
                            
                            device = docoment.DocumentElement.GetAttribute("Device");
                            if (device == string.Empty) device = "None";
                        }
                        // Each line already ends in "\n", and WriteLine at the end adds one more
                        // line break after the last entry.
                        var strLine = String.Format("{0}|{1}|{2}|{3}|{4}|{5}\n", commRow["JTPID"], JTPName, commRow["JTPType"], commRow["JTPStatus"], 0, device);
                        jtplist.Append(strLine);
                    }
                    lastJptListContents = jtplist.ToString();
                }
            }
            {
                TextWriter w = Response.Output;
                w.WriteLine(lastJptListContents);
            }
        }
        //返回JTP的JtpType2类型
        public static int GetJtpType2(string xmlPath)
        {
            var doc = new XmlDocument();
            try
            {
                doc.Load(xmlPath);
                var root = doc.DocumentElement;
                var security = (XmlElement)root.SelectSingleNode("ResourcePool");
                XmlElement jtpType = (XmlElement)security.SelectSingleNode("JtpType");
                return int.Parse(jtpType.GetAttribute("JtpType2"));
            }
            catch(Exception e)
            {
                StreamReader sr = new StreamReader(xmlPath);
                string strLine = "";
                while ((strLine = sr.ReadLine()) != null)
                {
                    int nPos = strLine.IndexOf("JtpType2=");
                    if (nPos != -1)
                    {
                        char ch = strLine.ToCharArray()[nPos + "JtpType2=".Length];
                        return ch - 48;
                    }
                }
                sr.Close();

                throw (e);
            }
        }
        #endregion

		//添加一个工序节点，只添加一个节点，不考虑连接关系
		void AddJTPNode(JobService job)
		{
			int jtpID = int.Parse(Request.Params["jtpID"]);
			switch(jtpID)
			{
				case -1:
					Response.Output.WriteLine(job.Ticket.CreateHotFolder());
					break;
				case -2:
					Response.Output.WriteLine(job.Ticket.CreateGanging());
					break;
				case -4:
					Response.Output.WriteLine(job.Ticket.CreateOutputHotFolder());
					break;
				default:
					Response.Output.WriteLine(job.Ticket.CreateNode(jtpID));
					break;
			}
		}

		//从一个JT中或者Ticket里移掉一个节点
		void RemoveJTPNode(JobService job)
		{
			int nodeID = int.Parse(Request.Params["nodeID"]);
			job.Ticket.RemoveNode(nodeID);
            int nJobID = int.Parse(Request.Params.Get("jobID"));
            string strPreFilePath = PreviewConfig.DEFAULT_DIR + "\\" + nJobID + "\\" + nodeID;
            DirectoryInfo preDir = new DirectoryInfo(strPreFilePath);
            if (preDir.Exists)
            {
                Directory.Delete(strPreFilePath, true);
            }
		}

        /// <summary>
        /// 删除工序，并将对应的临时文件放入回收站待删除(优化代码)
        /// </summary>
        /// <param name="nJobID"></param>
        private void RemoveJTPNodeEx(int nJobID)
        {
            int nodeID = int.Parse(Request.Params["nodeID"]);
            var job = new JobService(nJobID);
            job.Ticket.RemoveNode(nodeID);
            int nJobIDInner = int.Parse(Request.Params.Get("jobID"));
            string strPreFilePath = PreviewConfig.DEFAULT_DIR + "\\" + nJobIDInner + "\\" + nodeID;
            DirectoryInfo preDir = new DirectoryInfo(strPreFilePath);
            GarbageCollection gc = ElecrocSvc.Instance.gc;
            if (preDir.Exists)
            {
                var lists = new List<string>();
                lists.Add(preDir.FullName);
                gc.AddDirectory2RecycleList(lists);
            }
        }
        
        //断开两个工序之间的连接
		void DisconnectJTNode(JobService job)
		{
			int parentID = int.Parse(Request.Params["parentID"]);
			int childID = int.Parse(Request.Params["childID"]);
			int head = int.Parse(Request.Params["head"]);
			int tail = int.Parse(Request.Params["tail"]);
			int jid = jobID;
            ClientExtension.Request(new NodeChainBreak
                                        { JobID = jid, ParentID = parentID, ChildID = childID, Head = head, Tail = tail });
		}

		//连接两个工序
		void ConnectJTPNode(JobService job)
		{
			int parentID = int.Parse(Request.Params["parentID"]);
			int childID = int.Parse(Request.Params["childID"]);
			int head = int.Parse(Request.Params["head"]);
			int tail = int.Parse(Request.Params["tail"]);

			int jid = this.jobID;

			ClientExtension.Request(new NodeChain
			                            {
			                            	JobID = jid,
			                            	ParentID = parentID,
			                            	ChildID = childID,
			                            	Head = head,
			                            	Tail = tail
			                            });
		}

		//标记一个工序为Hold状态
		void HoldJTPNode(JobService job)
		{
			int nodeID = int.Parse(Request.Params["nodeID"]);
			bool value = bool.Parse(Request.Params["value"]);
			int userID = int.Parse(Request.Params["userID"]);
            ClientExtension.Request(new NodeHold { NodeID = nodeID, Hold = value, UserID = userID });
		}

        /// <summary>
        /// 根据工序节点的hold状态更新JT中Nodes表的Status位
        /// </summary>
        /// <param name="nJobID"></param>
        private void HoldJTPNodeEx(int nJobID)
        {
            int nodeID = int.Parse(Request.Params["nodeID"]);
            
            bool value = bool.Parse(Request.Params["value"]);
            int userID = int.Parse(Request.Params["userID"]);
            int hold = value ? 1 : 0;
            AccessDB pdb = AccessDB.CreateInstance();
            string sqlcomm = "SELECT Status FROM Nodes WHERE ID = N'" + nodeID + "'";
            DataSet dsComm = new DataSet();
            pdb.FillDataSet(dsComm, "Nodes", sqlcomm);
            DataRow commRow = dsComm.Tables[0].Rows[0];
            int statusValue = (int)commRow["Status"];
            if ((statusValue & 2) != 0)
            {
                hold |= 2;
            }
            string strSQLCommand = "UPDATE Nodes SET Status=N'" + hold + "' WHERE ID = N'" + nodeID + "'";
            pdb.Execute(strSQLCommand);
        }

        //根据显示窗口的位置，保存一个JT树形的所有节点位置
        void SaveJT(JobService job)
		{
			StreamReader sr = new StreamReader(Request.InputStream);
			List<string> lstReadLines = new List<string>();
			string tempLine = null;
			while((tempLine = sr.ReadLine()) != null)
				lstReadLines.Add(tempLine);

			if(lstReadLines.Count == 0)
				throw new Exception("none input location");

			float[] pos = new float[4];
			IElecrocClient client = ClientSession.Client();
			foreach(string strTemp in lstReadLines)
			{
				string[] tempArray = strTemp.Split('_');
				int nodeid = int.Parse(tempArray[0]);
				pos[0] = float.Parse(tempArray[1], System.Globalization.CultureInfo.InvariantCulture);
				pos[1] = float.Parse(tempArray[2], System.Globalization.CultureInfo.InvariantCulture);
                client.Request(new PositionNode { NodeID = nodeid, BBox = pos });
            }
		}

        /// <summary>
        /// Parses the same body as SaveJT but writes the coordinate text straight into BBox as "x y
        /// 0 0". For example, "17_120.5_48" stores "120.5 48 0 0", one UPDATE per line.
        /// </summary>
        private void SaveJTEx(int nJobID)
        {
            StreamReader sr = new StreamReader(Request.InputStream);
            List<string> lstReadLines = new List<string>();
            string tempLine = null;
            while ((tempLine = sr.ReadLine()) != null)
                lstReadLines.Add(tempLine);

            if (lstReadLines.Count == 0)
                throw new Exception("none input location");
            StringBuilder sB = null ;
            foreach (string strTemp in lstReadLines)
            {
                string[] tempArray = strTemp.Split('_');
                int nodeid = int.Parse(tempArray[0]);
                sB = new StringBuilder();
                sB.Append(tempArray[1]).Append(" ").Append(tempArray[2]).Append(" 0 0");
                string strSQLCmd = "UPDATE Nodes SET BBox=N'" + sB.ToString().Replace("'", "''") + "' WHERE ID = N'" + nodeid + "'";
                AccessDB pdb = AccessDB.CreateInstance();
                pdb.Execute(strSQLCmd);
            }
        }

        //改变一个JT中节点的别名
        void RenameJTPNode(JobService job)
		{
			int nodeID = int.Parse(Request.Params["nodeID"]);
            ClientExtension.Request(new RenameNode { NodeID = nodeID, Alias = Request.Params["alias"] });
		}

        /// <summary>
        /// 修改节点的别名
        /// </summary>
        /// <param name="nJobID"></param>
        private void RenameJTPNodeEx(int nJobID)
        {
            int nodeID = int.Parse(Request.Params["nodeID"]);
            string strAlias = Request.Params["alias"];
            string strSQLCommand = "UPDATE Nodes SET Alias=N'" + (strAlias ?? string.Empty).Replace("'", "''") + "' WHERE ID = N'" + nodeID + "'";
            AccessDB pdb = AccessDB.CreateInstance();
            pdb.Execute(strSQLCommand);
        }

        //获取一个JT中所有节点的状态(此方法实现的太低效，已被优化)
        void GetJTStatus(JobService job)
		{
			IElecrocClient client = ClientSession.Client();
			int[] lstNodes = client.Request<RetNodeList>(new GetNodeList{JobID = job.JobID}).NodeIDs;
			TextWriter w = Response.Output;
			foreach(int nodeID in lstNodes)
			{
                RetNodeInfo info = client.Request<RetNodeInfo>(new GetNodeInfo { NodeID = nodeID });
                w.WriteLine("{0}-{1}", nodeID, info.Info.Status);
			}
		}

        /// <summary>
        /// 获取一个JT中所有节点的状态(优化后)
        /// </summary>
        private void GetJTStatusEx(int nJobID)
        {
            string strSQLCmd = "SELECT ID, NodeID, Status FROM Nodes WHERE JobID = N'" + nJobID + "'";
            AccessDB pdb = AccessDB.CreateInstance();
            DataSet dsComm = new DataSet();
            pdb.FillDataSet(dsComm, "Nodes", strSQLCmd);
            DataTable dtbComm = dsComm.Tables[0];
            foreach (DataRow commRow in dtbComm.Rows)
            {
                int nID = (int)commRow["ID"];
                int nNodeID = (int)commRow["NodeID"];
                strSQLCmd = String.Format("select count(FinishTag) from Oper,Process where Oper.ProcessID = Process.ProcessID and Oper.OperID = {0} and Process.FinishTag = 0 and Oper.JobID={1}", nNodeID, nJobID);
                int ret = (int)pdb.ExecuteScalar(strSQLCmd);
                int tagStatus = 0;
                int status = (int)commRow["Status"];
                if ((status & 2) != 0)
                {
                    tagStatus |= 2;
                }
                if (ret > 0)
                {
                    tagStatus |= 1;
                }
                TextWriter w = Response.Output;
                w.WriteLine("{0}-{1}", nID, tagStatus);
            }
        }

        //将JT中的某一个节点替换为另一工序
        void ReplaceJTP(JobService job)
		{
			int nodeid = int.Parse(Request.Params["nodeID"]);
			int jtpid = int.Parse(Request.Params["jtpID"]);
            ClientExtension.Request(new SetNodeJTP { NodeID = nodeid, JTPID = jtpid });
		}

		//列出所有模板路径名
		void ListTemplate()
		{
			string path = ElecrocSvc.Instance.ServerRoot;

			string[] dirs = Directory.GetDirectories(path + "\\jt");

			TextWriter w = Response.Output;
			var except = new List<string>();
			exclude.ToList().ForEach(o => except.Add(Path.Combine(path + "\\jt", o)));
			var tryDirs = dirs.Except(except);
			foreach (var dir in tryDirs)
			{
                try
                {
                    IElecrocClient client = ClientSession.Client();
                    var retInfo = client.Request<RetBackInfo>(new GetBackInfo { jtPath = dir });
                    w.WriteLine(string.Format("{0}|{1}|{2}", Path.GetFileName(dir), retInfo.creator, retInfo.createTime));
                }
                catch (Exception ex)
                {
                }
            }
		}

		//删除用户指定的模板
		void DeleteTemplate()
		{
			string path = ElecrocSvc.Instance.ServerRoot;
			string baseDir = Path.GetFullPath(path + "\\jt").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			path = Path.GetFullPath(path + "\\jt\\" + Request.Params["name"]);
			// The resolved path must lie under the jt folder and must not be that folder itself. A
			// name of "..\x" resolves outside it, and an empty name resolves to jt itself. Both
			// throw "parameter error".
			if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || path.TrimEnd(Path.DirectorySeparatorChar).Length < baseDir.Length)
				throw new Exception("parameter error");
			System.IO.Directory.Delete(path, true);
		}

		//保存Ticket
		void SaveTicket(JobService job)
		{
			string date = Request.Params["date"];
            string userName = Request.Params["userName"];
			job.Ticket.SaveTicket(Request.Params["name"], userName, date);
		}

		//保存TicketDesc
		void SaveTicketDes()
		{
			StreamReader str = new StreamReader(Request.InputStream);

			string path=ElecrocSvc.Instance.ServerRoot+"\\jt\\jt.ini";
			using (StreamReader rd=new StreamReader(path,System.Text.Encoding.ASCII))
			{
				StreamReader str2=new StreamReader(Request.InputStream);
				INIFileAccessor templateIni=new INIFileAccessor(str2);
				rd.Close();

				using (StreamWriter tempString=new StreamWriter(path,false,System.Text.Encoding.ASCII))
				{
					templateIni.SaveToStream(tempString);
					tempString.Close();
				}
			}
		}

		//加载Ticket
		void LoadTicket(JobService job)
		{
			string path = Request.Params["name"];
			int x = int.Parse(Request.Params["XOffset"]);
			int y = int.Parse(Request.Params["YOffset"]);
			if (x < 0)
				x = 0;
			if (y < 0)
				y = 0;
			job.Ticket.LoadTicket(path, x, y);
		}
        
		void ClearHFScan(JobService job)
		{
		}

		/// <summary>
		/// Yields the request body line by line and reads lazily, so the stream is consumed only as
		/// the caller enumerates.
		/// </summary>
		IEnumerable<string> ReadLines()
		{
			StreamReader sr = new StreamReader(Request.InputStream);
			string tempLine;
			while((tempLine = sr.ReadLine()) != null)
				yield return tempLine;
		}

		/// <summary>
		/// 获取节点连线的条件
		/// </summary>
		void GetLineCondition()
		{
			int nJobID = int.Parse(Request.Params.Get("JobID"));
			int nHead = int.Parse(Request.Params.Get("Head"));
			int nEnd = int.Parse(Request.Params.Get("end"));
            var result = ClientExtension.Request<RetLineInfo>(new GetLine { JobID = nJobID, EndID = nEnd, StartID = nHead });
			TextWriter w = Response.Output;
			w.WriteLine(result.RetStr);
		}

        /// <summary>
        /// 保存节点连线的条件。
        /// </summary>
		void SaveLineCondition()
		{
			int nJobID = int.Parse(Request.Params.Get("jobID"));
			int nHead = int.Parse(Request.Params.Get("Head"));
			int nEnd = int.Parse(Request.Params.Get("end"));
			StreamReader sr = new StreamReader(Request.InputStream);
			string[] strCon = ReadLines().ToArray();
            ClientExtension.Request(new SaveLine{JobID = nJobID, StartID = nHead, EndID = nEnd, Content = strCon});
		}

		// 2010-1-4
		/// <summary>
		/// 根据JobID与JTPID(工序号)取NodeID(结点号) 
		/// </summary>
		void GetPMPNodeID()
		{
			int nJobID = int.Parse(Request.Params.Get("JobID"));
			int nJtpID = int.Parse(Request.Params.Get("JtpID"));
            var result = ClientExtension.Request<RetInt>(new GetNodeID{JobID = nJobID, JTPID = nJtpID}).Value;
			Response.ClearContent();
			Response.Output.WriteLine(result.ToString());
		}

		/// <summary>
		/// 根据ResID与JobID与NodeID取ResNo(资源号) 
		/// </summary>
		void GetPMPNormalizerOut()
		{
			int nResID = int.Parse(Request.Params.Get("resID"));
			int nJobID = int.Parse(Request.Params.Get("jobID"));
			int nNodeID = int.Parse(Request.Params.Get("nodeID"));
			var result = ClientExtension.Request<RetPMPNormalizerOut>(new GetPMPNormalizerOut{ResID = nResID, JobID = nJobID, NodeID = nNodeID});
			int nCounter = 0;
			foreach (string strRes in result.ResList)
			{
				Response.Output.WriteLine(result.ResID[nCounter++].ToString() + "|" + strRes);
			}
		}

		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Page_Load must be attached before base.OnInit runs so that it is raised by the page's
		/// Load event.
		/// </summary>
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
		/// <summary>
		/// Key used both for the trace switch and for the per-action optimization table in the
		/// server configuration.
		/// </summary>
		public static string AspxName = "JtAspx";
		/// <summary>
		/// Set when the type loads. The first jtplist request rebuilds anyway, because
		/// lastJptListContents starts empty.
		/// </summary>
		private static DateTime lastJptListUpdateTime = DateTime.Now;
		/// <summary>
		/// Cached text of the whole JTP list, shared across requests and replaced only inside the
		/// updateLock block.
		/// </summary>
		private static string  lastJptListContents = "";
        /// <summary>
        /// Guards the check and rebuild of the two cache fields in LoadJTPListEx.
        /// </summary>
        private static object updateLock = new object();
    }
}
