/*
 * Answers a client's plain-text status queries, picking one handler by the "act" request
 * parameter: server reachability and heartbeat, polling of asynchronous operations, machine
 * authorization, server OS label, date format, default encoding, dongle time limits, dongle
 * address and server version. Page_Load reads the trace setting and the per-action optimize flag,
 * then calls one handler that writes result lines to the response. With the flag on, handlers
 * reuse static values shared by all requests: the OS label, dongle info (four-hour refresh),
 * ServerUI state (ten-minute refresh), the Client table GUID list (thirty-second refresh) and
 * positive authorization results. Some of these are guarded by lock objects. With the flag off,
 * each request queries the server, database or native library directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Beldevo.Brabetra.Client.Common;
using Beldevo.Brabetra.Client.Contract;
using System.Net;
using System.Data;
using System.Text;
using System.IO;
using System.Globalization;
using Dapper;
using DocGenWrapper;
namespace Beldevo.Brabetra.Client
{
	public partial class verify : Page
	{
		/// <summary>
		/// Per-request flag looked up under AspxName; it gates the timing lines in Page_Load and
		/// most detailed trace output in the handlers.
		/// </summary>
		private bool bTrace;
		/// <summary>
		/// Set to false on every request that has an act. It becomes true only when optimization is
		/// enabled globally and the lowercased act has a true entry in this page's optimize table;
		/// handlers then take their cached path.
		/// </summary>
		private bool bOptimizeEnable;
		/// <summary>
		/// Units differ across these intervals: hours for the dongle cache, minutes for the
		/// ServerUI probe and seconds for the Client table refresh, matching how each handler
		/// compares elapsed time.
		/// </summary>
		private const int dogCheckTimeInterval = 4;
		private const int serverUICheckTimeInterval = 10;
		private const int loginClientCheckTimeInterval = 30;
		/// <summary>
		/// Default returned for HOSTADDR when the key is absent; when it comes back,
		/// GetDongleAddress writes -1 in place of the address line.
		/// </summary>
		private static readonly string InvalidDongle = "0.0.0.0";
		/// <summary>
		/// A HOSTADDR equal to this loopback value is replaced by the host's first IPv4 address
		/// before it is sent.
		/// </summary>
		private static readonly string IP_Local = "127.0.0.1";
		/// <summary>
		/// Key for both the trace setting and the optimize table lookups.
		/// </summary>
		public static string AspxName = "VerifyAspx";
		/// <summary>
		/// Authorization results by client name, shared by all requests on the optimized path. Only
		/// true results are stored, so a refused name goes back to the native check on every
		/// request.
		/// </summary>
		private static Dictionary<string, bool> authorizedClientDict = new Dictionary<string, bool>();
		/// <summary>
		/// Filled on the first optimized getServerOSVersion request and reused for the life of the
		/// process.
		/// </summary>
		private static string strOSVersion = "";
		private static string strServerDongleAddress = "";
		/// <summary>
		/// Pipe-separated fields of the last dongle response. Index 0 and 1 are always read and
		/// index 2 is optional; an empty list forces a new server request.
		/// </summary>
		private static List<string> strServerDongleInfoList = new List<string>();//保存狗验证信息
		private static Object lockDongleCheck = new Object();
		/// <summary>
		/// Set at type load, so the first refresh is triggered by the empty list rather than by
		/// elapsed time.
		/// </summary>
		private static DateTime lastDogCheckTime = DateTime.Now;
		private static DateTime lastServerUICheckTime = DateTime.Now;//上次ServerUI检查时间
		private static Object lockRunCheckObj = new Object();
		/// <summary>
		/// Last known ServerUI state; a first-login check sets it true, and the optimized heartbeat
		/// refreshes it.
		/// </summary>
		private static bool bServerUIExist = false;
		private static DateTime lastloginClientCheckTime = DateTime.Now;//Client表检查时间
		/// <summary>
		/// Trimmed guid values from the Client table, used by the optimized heartbeat to confirm
		/// that the requesting client is still registered.
		/// </summary>
		private static List<string> clientList = new List<string>();

		/// <summary>
		/// Native check of a client machine name; a true result means authorized. Exceptions from
		/// the call are caught in IsAuthorized and reported as -1.
		/// </summary>
		[DllImport("CheckClient.dll", CharSet = CharSet.Unicode)]
		public static extern bool CheckComputerName(string clientName);//验证校对信息

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new EventHandler(Page_Load);
		}

		/// <summary>
		/// Requests without act produce no output, and an unrecognized act writes "parameter
		/// error!". The handler checks below compare act case-sensitively.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			bTrace = ServerAppConfig.IsTraceEnable(AspxName);
			string act = Request.Params.Get("act");
			if (act == null) return;
			bOptimizeEnable = false;

			if (ServerAppConfig.IsOptimizeEnable())
			{
				Dictionary<string, bool> dictOptimizePropertyTable = ServerAppConfig.GetOptimizePropertyTable(AspxName);
				if (dictOptimizePropertyTable != null)
				{
					// Optimize table keys are matched in lowercase, so act "PollAsync" looks up
					// "pollasync".
					String lowerKey = act.ToLower();
					Boolean bHandInOptimize = false;
					if (dictOptimizePropertyTable.TryGetValue(lowerKey, out bHandInOptimize))
					{
						bOptimizeEnable = bHandInOptimize;
					}
				}
			}

			if (act == "isConnectedServer")//判断是否可以连接服务器（导航工具中使用）
			{
				// Written without contacting the server, so success only shows that this page is
				// reachable.
				Response.Output.WriteLine("0");
			}
			else if (act == "isServerRunning")//判断服务器是否正在运行，并返回唯一标示符
			{
				DateTime dtBeg = DateTime.Now;
				IsServerRunning();
				TimeSpan tsSpan = dtBeg - DateTime.Now;
				if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::isServerRunning (检查服务器连接,维持心跳) consume time : {1} ms", ClientPubConstMembers.TRACE_PREFIX, tsSpan.TotalMilliseconds));
			}
			else if (act == "PollAsync")//轮询获取进度
			{
				PollAsync();
			}
			else if (act == "isAuthorized")//验证校对信息
			{
				DateTime dtBeg = DateTime.Now;
				IsAuthorized();
				TimeSpan tsSpan = dtBeg - DateTime.Now;
				if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::isAuthorized (客户端机器授权) consume time : {1} ms", ClientPubConstMembers.TRACE_PREFIX, tsSpan.TotalMilliseconds));
			}
			else if (act == "getServerOSVersion")//取服务器操作系统
			{
				DateTime dtBeg = DateTime.Now;
				GetServerOSVersion();
				TimeSpan tsSpan = dtBeg - DateTime.Now;
				if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::getServerOSVersion (操作系统版本) consume time : {1} ms", ClientPubConstMembers.TRACE_PREFIX, tsSpan.TotalMilliseconds));
			}
			else if (act == "getDateFormat")//返回服务器日期格式
			{
				GetDateFormat();
			}
			else if (act == "getServerDefaultEncoding")//获取服务器默认编码
			{
				GetDefaultEncoding();
			}
			else if (act == "getTimeDongleInfo")
			{
				DateTime dtBeg = DateTime.Now;
				GetDongleLimitTime();
				TimeSpan tsSpan = dtBeg - DateTime.Now;
				if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::getTimeDongleInfo (狗信息) consume time : {1} ms", ClientPubConstMembers.TRACE_PREFIX, tsSpan.TotalMilliseconds));
			}
			else if (act == "getDongleAddress")//取服务器狗的地址
			{
				DateTime dtBeg = DateTime.Now;
				GetDongleAddress();
				TimeSpan tsSpan = dtBeg - DateTime.Now;
				if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::getDongleAddress 狗的地址) consume time : {1} ms", ClientPubConstMembers.TRACE_PREFIX, tsSpan.TotalMilliseconds));
			}
			else if (act == "getServerVersion")//取得服务器版本号
			{
				DateTime dtBeg = DateTime.Now;
				GetServerVersion();
				TimeSpan tsSpan = dtBeg - DateTime.Now;
				if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::getServerVersion consume time : {1} ms", ClientPubConstMembers.TRACE_PREFIX, tsSpan.TotalMilliseconds));
			}
			else
			{
				Response.Output.WriteLine("parameter error!");
			}
		}

		private void PollAsync()
		{
			// A missing or malformed ID makes the Guid constructor throw.
			var ID = new Guid(Request.Params["ID"]);
			RetAsyncOP response = ClientSession.Client().Request<RetAsyncOP>(new PollAsyncOP { ID = ID });//使用ID向服务器轮询进度，对于已经完成的operation直接取缓存，不进行浪费时间的服务器操作调用

			// Output is the progress line, then the result or "NULL"; Response.End then stops
			// further page processing.
			Response.Output.WriteLine(response.Progress);
			if (response.Result != null) Response.Output.WriteLine(response.Result);
			else Response.Output.WriteLine("NULL");
			Response.End();
		}

		/// <summary>
		/// 获取服务器操作系统的版本，目前版本可以区分的操作系统有：2000、XP 、2003、2008、2008R2、win7、win8、win8.1、2016、win10
		/// 通过下列链接的内容来区分：
		/// http://msdn.microsoft.com/zh-cn/library/windows/desktop/ms724832(v=vs.85).aspx
		/// </summary>
		private void GetServerOSVersion()
		{
			// Uncached path: getOSVersion writes the label itself. ClearContent first drops
			// anything already buffered, so the label is the only content.
			if (bOptimizeEnable == false)
			{
				int sp = System.Environment.OSVersion.Version.Major;
				int sc = System.Environment.OSVersion.Version.Minor;

				Response.ClearContent();
				getOSVersion(sp, sc);
			}
			else
			{
				if (strOSVersion.Length == 0)
				{
					// Computed once, then served from the static field on later optimized
					// requests.
					strOSVersion = getOSVersionEx(System.Environment.OSVersion.Version.Major, System.Environment.OSVersion.Version.Minor);
				}

				Response.ClearContent();
				Response.Output.WriteLine(strOSVersion);
			}
		}

		/// <summary>
		/// Maps the OS major/minor pair to a label, using OSInfo.GetOSName to tell apart client and
		/// server editions that share numbers. Example: 6.1 with a name containing "Microsoft
		/// Windows 7" gives "win7", otherwise "2008R2". Pairs not listed, such as 6.4, write
		/// nothing.
		/// </summary>
		private void getOSVersion(int major, int Minor)
		{
			if (major == 5)//Operating system
			{
				if (Minor == 0)//Windows 2000
				{
					Response.Output.WriteLine("2000");
				}
				else if (Minor == 1)//Windows XP
				{
					Response.Output.WriteLine("XP");
				}
				else if (Minor == 2)//Windows Server 2003
				{
					Response.Output.WriteLine("2003");
				}
			}
			else if (major == 6)//Operating system
			{
				if (Minor == 0)//Windows Vista、Windows Server 2008
				{
					//通过操作系统的名称加以区分
					if (OSInfo.GetOSName().Contains("Vista"))//windows vista
					{
						Response.Output.WriteLine("Vista");
					}
					else//Windows Server 2008
					{
						Response.Output.WriteLine("2008");
					}
				}
				else if (Minor == 1)//Windows 7、Windows Server 2008 R2
				{
					//通过操作系统的名称加以区分
					if (OSInfo.GetOSName().Contains("Microsoft Windows 7"))
					{
						Response.Output.WriteLine("win7");
					}
					else
					{
						Response.Output.WriteLine("2008R2");
					}
				}
				else if (Minor == 2)//Windows 8、Windows Server 2012
				{
					//通过操作系统的名称加以区分
					if (OSInfo.GetOSName().Contains("2012"))//windows server 2012
					{
						Response.Output.WriteLine("2012");
					}
					else
					{
						Response.Output.WriteLine("win8");
					}
				}
				else if (Minor == 3)//Windows 8.1、Windows Server 2012 R2
				{
					//通过操作系统的名称加以区分
					if (OSInfo.GetOSName().Contains("2012"))
					{
						Response.Output.WriteLine("2012R2");
					}
					else
					{
						Response.Output.WriteLine("win8.1");
					}
				}
			}
			else if (major == 10 && Minor == 0)
			{
				if (OSInfo.GetOSName().Contains("Windows 10"))//windows 10
				{
					Response.Output.WriteLine("win10");
				}
				else//windows server 2016
				{
					Response.Output.WriteLine("2016");
				}
			}
		}

		/// <summary>
		/// Same mapping as getOSVersion, but it returns the label and falls back to "Unknown" for
		/// unlisted pairs, so the cached path always writes a line.
		/// </summary>
		private static string getOSVersionEx(int major, int Minor)
		{
			string strOSVer = "Unknown";
			if (major == 5)//Operating system
			{
				if (Minor == 0)//Windows 2000
				{
					strOSVer = "2000";
				}
				else if (Minor == 1)//Windows XP
				{
					strOSVer = "XP";
				}
				else if (Minor == 2)//Windows Server 2003
				{
					strOSVer = "2003";
				}
			}
			else if (major == 6)//Operating system
			{
				if (Minor == 0)//Windows Vista、Windows Server 2008
				{
					//通过操作系统的名称加以区分
					if (OSInfo.GetOSName().Contains("Vista"))//windows vista
					{
						strOSVer = "Vista";
					}
					else//Windows Server 2008
					{
						strOSVer = "2008";
					}
				}
				else if (Minor == 1)//Windows 7、Windows Server 2008 R2
				{
					//通过操作系统的名称加以区分
					if (OSInfo.GetOSName().Contains("Microsoft Windows 7"))
					{
						strOSVer = "win7";
					}
					else
					{
						strOSVer = "2008R2";
					}
				}
				else if (Minor == 2)//Windows 8、Windows Server 2012
				{
					//通过操作系统的名称加以区分
					if (OSInfo.GetOSName().Contains("2012"))//windows server 2012
					{
						strOSVer = "2012";
					}
					else
					{
						strOSVer = "win8";
					}
				}
				else if (Minor == 3)//Windows 8.1、Windows Server 2012 R2
				{
					//通过操作系统的名称加以区分
					if (OSInfo.GetOSName().Contains("2012"))
					{
						strOSVer = "2012R2";
					}
					else
					{
						strOSVer = "win8.1";
					}
				}

			}
			else if (major == 10 && Minor == 0)
			{
				if (OSInfo.GetOSName().Contains("Windows 10"))//windows 10
				{
					strOSVer = "win10";
				}
				else//windows server 2016
				{
					strOSVer = "2016";
				}
			}
			return strOSVer;
		}

		/// <summary>
		/// 获得服务器端版本号
		/// </summary>
		private void GetServerVersion()
		{
			Response.ClearContent();

			try
			{
				string text = ServerConfig.Value<string>("Server_SetupDir", string.Empty) + "\\SERVER\\serverVersion.ini";

				if (!String.IsNullOrEmpty(text))
				{
					INIFileAccessor ini = new INIFileAccessor(new System.IO.StreamReader(text));
					string version = ini.GetValue("version", "Version", "");

					Response.Output.WriteLine(version);
				}
				else
				{
					Response.Output.WriteLine(-1);
				}
			}
			catch
			{
				Response.Output.WriteLine(-1);
			}
		}

		/// <summary>
		/// 获得服务器端编码
		/// </summary>
		private void GetDefaultEncoding()
		{
			// Header name of the server process's default encoding, which a client can use to
			// decode server-side text.
			Response.Output.WriteLine(Encoding.Default.HeaderName);
		}

		/// <summary>
		/// 获得服务器端日期格式
		/// </summary>
		private void GetDateFormat()
		{
			// Short date pattern of the current culture, for example "M/d/yyyy" under en-US.
			string strDateFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
			Response.Output.WriteLine(strDateFormat);
		}

		/// <summary>
		/// 用DNS的方法取得ip
		/// </summary>
		/// <returns></returns>
		public static string localIPAddress()
		{
			IPHostEntry hostName;
			string address = "";
			// Returns the first IPv4 address in the host's DNS entry. The address is reset to null
			// after each non-IPv4 entry, so the result is null if no entry is IPv4, and an empty
			// string if the list is empty.
			hostName = Dns.GetHostEntry(Dns.GetHostName());
			foreach (IPAddress ip in hostName.AddressList)
			{
				address = ip.ToString();
				if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					break;
				}
				address = null;
			}
			return address;
		}

		/// <summary>
		/// 获取服务器狗的IP地址
		/// </summary>
		private void GetDongleAddress()
		{
			Response.ClearContent();
			// The DongleServer setting holds the path of the dongle config file; when it is unset,
			// the response is -1.
			string filename = ServerConfig.Value<string>("DongleServer", string.Empty);

			if (!String.IsNullOrEmpty(filename))
			{
				// The first line sent is CONFIG= followed by the config file name; every file line
				// is then echoed, except HOSTADDR lines, which are rewritten.
				Response.Output.WriteLine("CONFIG="+Path.GetFileName(filename).TrimEnd());
				using (StreamReader sr = new StreamReader(filename))
				{
					String sLine = null;
					while ((sLine = sr.ReadLine()) != null)
					{
						if (sLine.StartsWith("HOSTADDR"))
						{
							INIFileAccessor ini = new INIFileAccessor(new System.IO.StreamReader(filename));
							string ip = ini.GetValue("NET_CONFIG", "HOSTADDR", InvalidDongle);
							if (ip == IP_Local)
							{
								ip = localIPAddress();
							}
							sLine = "HOSTADDR=" + ip;

							if (ip == InvalidDongle)
							{
								sLine = "-1";
							}
						}
						Response.Output.WriteLine(sLine);
					}
				}
			}
			else
			{
				Response.Output.WriteLine(-1);
			}
		}

		/// <summary>
		/// 获取服务器期限狗信息
		/// </summary>
		private void GetDongleLimitTime()
		{
			// The server reply is split on '|' and field 1 picks the status code. "NoLimit" gives
			// 1, a value containing '/' gives 0 plus an optional third field, and anything else
			// gives -1. Example: "A|B/C|D" writes 0, A, B/C, D.
			if (bOptimizeEnable == false)
			{
				var client = ClientSession.Client();
				var strDongleResponse = client.Request<RetDongleLimit>(new DongleLimitMsg()).strDate;
				string[] strDongleInfo = strDongleResponse.Split('|');

				if (strDongleInfo[1] == "NoLimit")
				{
					Response.Output.WriteLine("1");
					Response.Output.WriteLine(strDongleInfo[0]);
					Response.Output.WriteLine("NoLimit");
				}
				else if (strDongleInfo[1].Contains("/"))
				{
					Response.Output.WriteLine("0");
					Response.Output.WriteLine(strDongleInfo[0]);
					Response.Output.WriteLine(strDongleInfo[1]);
					if (strDongleInfo.Length > 2)
					{
						Response.Output.WriteLine(strDongleInfo[2]);
					}
				}
				else
				{
					Response.Output.WriteLine("-1");
					Response.Output.WriteLine(strDongleInfo[0]);
					Response.Output.WriteLine(strDongleInfo[1]);
				}
			}
			else
			{
				// Cached path: the server is asked again when four or more hours have passed or
				// the list is empty, and the check and the reads happen under lockDongleCheck.
				DateTime dtNow = DateTime.Now;
				TimeSpan tsDiff = dtNow.Subtract(lastDogCheckTime);
				lock (lockDongleCheck)
				{
					if (tsDiff.TotalHours >= dogCheckTimeInterval || strServerDongleInfoList.Count == 0)
					{
						lastDogCheckTime = dtNow;
						strServerDongleInfoList.Clear();
						var client = ClientSession.Client();
						var strDongleResponse = client.Request<RetDongleLimit>(new DongleLimitMsg()).strDate;
						string[] strDongleInfo = strDongleResponse.Split('|');
						strServerDongleInfoList.AddRange(strDongleInfo);
					}

					if (strServerDongleInfoList[1] == "NoLimit")
					{
						Response.Output.WriteLine("1");
						Response.Output.WriteLine(strServerDongleInfoList[0]);
						Response.Output.WriteLine("NoLimit");
					}
					else if (strServerDongleInfoList[1].Contains("/"))
					{
						Response.Output.WriteLine("0");
						Response.Output.WriteLine(strServerDongleInfoList[0]);
						Response.Output.WriteLine(strServerDongleInfoList[1]);
						if (strServerDongleInfoList.Count > 2)
						{
							Response.Output.WriteLine(strServerDongleInfoList[2]);
						}
					}
					else
					{
						Response.Output.WriteLine("-1");
						Response.Output.WriteLine(strServerDongleInfoList[0]);
						Response.Output.WriteLine(strServerDongleInfoList[1]);
						// A failure result is dropped so that the next request asks the server
						// again instead of serving the cached error.
						strServerDongleInfoList.Clear();
					}
				}
			}
		}

		/// <summary>
		/// 获取服务器期限狗验证信息
		/// </summary>
		private void GetDongleVerifyTime()
		{
			// Same output shape as GetDongleLimitTime, but it sends DongleVerifyMsg and shares the
			// same cache list. On this path, failure results stay cached.
			if (bOptimizeEnable == false)
			{
				var client = ClientSession.Client();
				var strDongleResponse = client.Request<RetDongleVerify>(new DongleVerifyMsg()).strDate;
				string[] strDongleInfo = strDongleResponse.Split('|');

				if (strDongleInfo[1] == "NoLimit")
				{
					Response.Output.WriteLine("1");
					Response.Output.WriteLine(strDongleInfo[0]);
					Response.Output.WriteLine("NoLimit");
				}
				else if (strDongleInfo[1].Contains("/"))
				{
					Response.Output.WriteLine("0");
					Response.Output.WriteLine(strDongleInfo[0]);
					Response.Output.WriteLine(strDongleInfo[1]);
					if (strDongleInfo.Length > 2)
					{
						Response.Output.WriteLine(strDongleInfo[2]);
					}
				}
				else
				{
					Response.Output.WriteLine("-1");
					Response.Output.WriteLine(strDongleInfo[0]);
					Response.Output.WriteLine(strDongleInfo[1]);
				}
			}
			else
			{
				DateTime dtNow = DateTime.Now;
				TimeSpan tsDiff = dtNow.Subtract(lastDogCheckTime);
				// Compares the Hours component of the elapsed time, not TotalHours as
				// GetDongleLimitTime does, and takes no lock.
				if (tsDiff.Hours >= dogCheckTimeInterval || strServerDongleInfoList.Count == 0)
				{
					lastDogCheckTime = dtNow;
					strServerDongleInfoList.Clear();
					var client = ClientSession.Client();
					var strDongleResponse = client.Request<RetDongleVerify>(new DongleVerifyMsg()).strDate;
					string[] strDongleInfo = strDongleResponse.Split('|');
					strServerDongleInfoList.AddRange(strDongleInfo);
				}

				if (strServerDongleInfoList[1] == "NoLimit")
				{
					Response.Output.WriteLine("1");
					Response.Output.WriteLine(strServerDongleInfoList[0]);
					Response.Output.WriteLine("NoLimit");
				}
				else if (strServerDongleInfoList[1].Contains("/"))
				{
					Response.Output.WriteLine("0");
					Response.Output.WriteLine(strServerDongleInfoList[0]);
					Response.Output.WriteLine(strServerDongleInfoList[1]);
					if (strServerDongleInfoList.Count > 2)
					{
						Response.Output.WriteLine(strServerDongleInfoList[2]);
					}
				}
				else
				{
					Response.Output.WriteLine("-1");
					Response.Output.WriteLine(strServerDongleInfoList[0]);
					Response.Output.WriteLine(strServerDongleInfoList[1]);
				}
			}
		}

		/// <summary>
		/// 检查服务器是否正常运行
		/// </summary>
		private void IsServerRunning()
		{
			// Without an ID, the request is treated as a first login: it only checks that ServerUI
			// is running and writes 0 or -1. On success it also records ServerUI as present.
			string ID = Request.Params["ID"];

			if (ID == null)//首次登录
			{
				bool bServerUIRunning = ServerConfig.IsServerUIRunning();
				if (bServerUIRunning == false)
				{
					Response.Output.WriteLine(-1);
					System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::isServerRunning (检查服务器连接,维持心跳) ServerUI 没有启动", ClientPubConstMembers.TRACE_PREFIX));
					return;
				}

				lock (lockRunCheckObj)
				{
					bServerUIExist = true;
				}

				Response.Output.WriteLine(0);//返回连接服务器成功的信号
				return;
			}

			// Uncached heartbeat: probes the server, then rejects the ID if the Client table is
			// not empty and does not contain it. An empty table lets any ID pass.
			if (bOptimizeEnable == false)
			{
				try
				{
					ClientSession.Client().Request(new ProbeServer());

					Int32 count;
					List<string> clients;
					count = 0;
					clients = GetClients();
					count = clients.Count;
					if ((count > 0) && (ID != null))
					{
						// Passing the ID through Guid normalizes it to lowercase hyphenated form
						// before matching the trimmed table values. A non-GUID ID throws, and the
						// general catch turns that into -1.
						var targetID = new Guid(Request.Params["ID"]);
						if (clients.Contains(targetID.ToString()) == false)
						{
							ClientSession.ClearClientSession(targetID.ToString());
							Response.Output.WriteLine(-1);
							return;
						}
					}
				}
				catch (System.TimeoutException)
				{
				}
				catch
				{
					ClientSession.CloseClient();
					Response.Output.WriteLine(-1);
					return;
				}
				// Also reached after a TimeoutException, so a timed-out probe still reports
				// success.
				Response.Output.WriteLine(0);
			}
			else
			{
				// ServerUI is re-probed every ten minutes. Between probes a cached true is reused,
				// while a cached false is re-probed on every request, so a recovered ServerUI is
				// seen at once but a stopped one can go unnoticed for up to ten minutes.
				bool bServerUIRunning = false;
				DateTime dtNow = DateTime.Now;
				TimeSpan tsDiff = dtNow - lastServerUICheckTime;
				if (tsDiff.TotalMinutes >= serverUICheckTimeInterval)
				{
					lastServerUICheckTime = dtNow;
					bServerUIRunning = ServerConfig.IsServerUIRunning();
					lock (lockRunCheckObj)
					{
						bServerUIExist = bServerUIRunning;
					}
					
				}
				else
				{
					lock (lockRunCheckObj)
					{
						if (bServerUIExist == false)
						{
							bServerUIRunning = ServerConfig.IsServerUIRunning();
							bServerUIExist = bServerUIRunning;
						}
						else
						{
							bServerUIRunning = bServerUIExist;
						}
					}
				}
				
				if (bServerUIRunning == false)
				{
					Response.Output.WriteLine(-1);
					System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::isServerRunning ServerUI 已经退出, request id = {1}", ClientPubConstMembers.TRACE_PREFIX, ID.ToString()));
					return;
				}

				try
				{
					var client = ClientSession.Client();

					// The Client list is re-read every thirty seconds. It is also re-read
					// immediately when the raw ID is missing from a non-empty list, so a newly
					// registered client is accepted without waiting for the interval.
					TimeSpan ts = dtNow - lastloginClientCheckTime;
					if (ts.TotalSeconds >= loginClientCheckTimeInterval)
					{
						lastloginClientCheckTime = dtNow;
						lock (clientList)
						{
							clientList = GetClients();
						}

					}
					bool bFind;
					lock (clientList)
					{
						if ((clientList.Count > 0) && (ID != null) && (clientList.Contains(ID) == false))//客户端重新入库，同步刷新用户列表
						{
							clientList = GetClients();
							lastloginClientCheckTime = dtNow;
						}
					}
					
					// Membership is checked again with the normalized GUID; if it is absent, the
					// client's session is cleared and -1 is written.
					bFind = true;
					lock (clientList)
					{
						if ((clientList.Count > 0) && (ID != null))
						{
							var targetID = new Guid(Request.Params["ID"]);
							if (clientList.Contains(targetID.ToString()) == false)
							{
								bFind = false;
								if (bTrace)
								{
									System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::isServerRunning 请求的客户端不在数据库对应的Client表中 request id = {1}", ClientPubConstMembers.TRACE_PREFIX, targetID.ToString()));
									System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::isServerRunning 数据库对应的Client表内容", ClientPubConstMembers.TRACE_PREFIX));
									StringBuilder strTrace = new StringBuilder();
									foreach (var c in clientList)
									{
										strTrace.Append(c).Append("\r\n");
									}
									System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::isServerRunning Client表内容 {1}", ClientPubConstMembers.TRACE_PREFIX, strTrace.ToString()));
								}
								ClientSession.ClearClientSession(targetID.ToString());
							}
						}
					}

					if (bFind == false)
					{
						Response.Output.WriteLine(-1);
						if (bTrace) System.Diagnostics.Trace.WriteLine(String.Format("{0} verify.aspx::isServerRunning 请求的客户端不在数据库对应的Client表中, request id = {1}", ClientPubConstMembers.TRACE_PREFIX,ID.ToString()));
						return;
					}

				}
				catch (System.TimeoutException)
				{
				}
				catch
				{
					// Any failure other than a timeout, such as an unreachable server or database,
					// closes the shared client before reporting -1.
					ClientSession.CloseClient();
					Response.Output.WriteLine(-1);
					return;
				}
				// Also reached after a TimeoutException from the list lookup, which is treated as
				// success.
				Response.Output.WriteLine(0);//返回连接服务器成功的信号
			}
		}

		/// <summary>
		/// 获取Client表
		/// </summary>
		/// <returns></returns>
		private List<string> GetClients()
		{
			// Opens a database connection, reads every guid in the Client table, and trims each
			// one so that padded column values still match an ID; the connection is disposed
			// afterwards.
			List<string> lstClient = new List<string>();
			using (IDbConnection conn = DBConfig.OpenConnection())
			{
				var query = conn.Query<string>("SELECT guid FROM Client");
				lstClient = query.Select(o => o.Trim()).ToList();
			}

			return lstClient;
		}

		private void IsAuthorized()	
		{
			// Writes 0 when the native check authorizes the name and -3 when it refuses it. If the
			// call throws, it writes -1 followed by the exception message.
			string strClientName = Request.Params.Get("clientName");
			if (bOptimizeEnable == false)
			{
				Boolean bAuth = false;
				try
				{
					bAuth = CheckComputerName(strClientName);
					if (bAuth)
					{
						Response.ClearContent();
						Response.Output.WriteLine(0);
					}
					else
					{
						Response.ClearContent();
						Response.Output.WriteLine(-3);
					}
				}
				catch (Exception ex)
				{
					Response.ClearContent();
					Response.Output.WriteLine(-1);
					Response.Output.WriteLine(ex.Message);
				}
			}
			else
			{
				Boolean bAuth = false;
				// A cached true is answered without the native call; otherwise the check runs and
				// only a positive result is stored.
				if (authorizedClientDict.ContainsKey(strClientName))
				{
					bAuth = authorizedClientDict[strClientName];
				}
				else
				{
					try
					{
						bAuth = CheckComputerName(strClientName);
					}
					catch (Exception ex)
					{
						Response.ClearContent();
						Response.Output.WriteLine(-1);
						Response.Output.WriteLine(ex.Message);
						System.Diagnostics.Trace.WriteLine(String.Format("{0} CheckComputerName Exception: {1}", ClientPubConstMembers.TRACE_PREFIX, ex.Message));
						return;
					}

					if (bAuth == true)
					{
						authorizedClientDict[strClientName] = bAuth;
					}
				}

				if (bAuth == true)
				{
					Response.ClearContent();
					Response.Output.WriteLine(0);
				}
				else
				{
					Response.ClearContent();
					Response.Output.WriteLine(-3);
				}
			}
		}
	}
}
