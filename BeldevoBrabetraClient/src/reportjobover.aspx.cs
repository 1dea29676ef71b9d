/*
 * Records, checks and clears a per-job finished flag in a shared status text file, answering in
 * plain text chosen by act; act=test instead relays a job listing fetched over HTTP. Each status
 * method first reads a setup directory from the local machine registry, then reads e3.cfg there
 * and takes the value of the first line starting with ServerPath as the folder holding
 * jobstatus.txt. That file holds 'name=finished' lines. doReport adds or rewrites a job's line,
 * CheckJobStatus looks for an exact match, and ResetJobStatus rewrites the file without that line.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using System.IO;

namespace Beldevo.Brabetra.Client
{
	/// <summary>
	/// 作业完成状态的报告、查询与重设。
	/// </summary>
	public class reportjobover : System.Web.UI.Page
	{


		private void Page_Load(object sender, System.EventArgs e)
		{

			string act = Request.Params.Get("act"); 
			if (act == null)
				return;  
			// Output starts empty, and each branch writes 0 after success. The exception is
			// checkjobstatus, which writes 0 first and then true or false.
			Response.ClearContent(); 

			try
			{
				if (act == "report")
				{
					string jobName = Request.Params.Get("jobName");
					doReport(jobName);
					Response.Output.WriteLine(0);
				}
				else if (act == "checkjobstatus")
				{
					Response.Output.WriteLine(0);
					string jobName = Request.Params.Get("jobName");
					if (CheckJobStatus(jobName))
						Response.Output.WriteLine("true");
					else
						Response.Output.WriteLine("false");
				}
				else if (act == "resetjobstatus")
				{
					string jobName = Request.Params.Get("jobName");
					ResetJobStatus(jobName);
					Response.Output.WriteLine(0);
				}
				else if (act == "test")
				{
					DoTest();
				}
				else
					throw new Exception("Invalid Action Argument");
			}
			catch (Exception ex)
			{
				// A failure appends -1 and the stack trace without clearing what was already
				// written, so a failure after the 0 in checkjobstatus leaves that 0 in front.
				Response.Write("-1\n");
				Response.Write(ex.StackTrace.ToString());	
				Response.Flush();	
			} 
		
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);

		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器 
		/// 修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);	
			
		}
		#endregion

		private void DoTest()
		{
			// Copies each line of a fixed remote job listing into the reply, decoding it as UTF-8.
			// No leading status is written.
			System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create("http://testhost.example/elecroc/job.aspx?act=listjob");
			req.Method="GET";
			System.Net.WebResponse res = req.GetResponse();
			StreamReader reader = new StreamReader(res.GetResponseStream(),System.Text.Encoding.UTF8);

			string lineread;
			while ((lineread = reader.ReadLine())!=null)
			{
				Response.Output.WriteLine(lineread);
			}			
		}
		public void doReport(string s)
		{
			//获取Server的安装路径
			Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Beldevo\\Elecroc");
			string path = reg.GetValue("Server_SetupDir") as string;
			// path只是用来找到e3.cfg配置文件的路径，ServerPath才是运行文件的真实路径
			string cfgFile = path + "\\e3.cfg";
			if (File.Exists(cfgFile))
			{
				StreamReader sr = new StreamReader(cfgFile);
				string cfgLine;
				while ((cfgLine = sr.ReadLine()) != null)
				{
					if (cfgLine.StartsWith("ServerPath"))
					{
						// The value is the text between the first and second '=', so
						// 'ServerPath=D:\srv' gives 'D:\srv'. If there is no such line or no cfg
						// file, the setup directory itself is used.
						path = cfgLine.Split("=".ToCharArray())[1];
						break;
					}
				}
				sr.Close();
			}
			string jobstatusFile = path + "\\jobstatus.txt";
			string finishStatus = s + "=finished";
			if (!File.Exists(jobstatusFile))
			{				
				StreamWriter sw = File.CreateText(jobstatusFile);
				sw.WriteLine(finishStatus);
				sw.Close();
			}
			else
			{
				StreamReader reader = new StreamReader(jobstatusFile);
				IList lines = new ArrayList();
				string line;
				bool hasfound = false;
				while ((line = reader.ReadLine()) != null)
				{
					// Any line whose key before '=' equals the job name, whatever its value, is
					// replaced by 'name=finished', and every such line is replaced. If none
					// matches, the line is appended.
					string[] read = line.Split("=".ToCharArray());
					
					if (read[0] == s)
					{
						lines.Add(finishStatus);
						hasfound = true;
					}
					else
					{
						lines.Add(line);
					}
				}

				if (hasfound == false)
				{
					lines.Add(finishStatus);

				}

				reader.Close();
				// The reader is closed first because the same file is then overwritten in full
				// with the collected lines.
				StreamWriter sw = new StreamWriter(jobstatusFile);
				foreach (string el in lines)
				{
					sw.WriteLine(el as string);
				}
				
				sw.Close();
            }
		}

		public bool CheckJobStatus(String s)
		{
			bool isFinish = false;

			//获取Server的安装路径
			Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Beldevo\\Elecroc");
			string path = reg.GetValue("Server_SetupDir") as string;
			// path只是用来找到e3.cfg配置文件的路径
			string cfgFile = path + "\\e3.cfg";
			string finished = s + "=finished" ;
			// Unlike doReport, this has no fallback to the setup directory. A missing cfg file, no
			// ServerPath line or a missing status file all read as not finished.
			if (!File.Exists(cfgFile))
				return false;

			string line;
			string serverpath = null;
			StreamReader sr = new StreamReader(cfgFile);
			while ((line = sr.ReadLine()) != null)
			{
				if (line.StartsWith("ServerPath"))
				{
					serverpath = line.Split("=".ToCharArray())[1];
					break;
				}
			}
			sr.Close();
			
			// serverpath才是运行文件的真实路径
			if (serverpath != null)
			{ 
				string statusFile = serverpath + "\\jobstatus.txt";
				if (!File.Exists(statusFile))
					return false;
				sr = new StreamReader(statusFile);
				while ((line = sr.ReadLine()) != null)
				{
					if (line == finished)
					{
						isFinish = true;
						break;
					}
				}
				sr.Close();
			}
			else
				return false;
			return isFinish;
		}

		//添加重设函数
		public bool ResetJobStatus(string s)
		{
			//获取Server的安装路径
			Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Beldevo\\Elecroc");
			string path = reg.GetValue("Server_SetupDir") as string;
			// path只是用来找到e3.cfg配置文件的路径
			string cfgFile = path + "\\e3.cfg";
			string finished = s + "=finished";
			if (!File.Exists(cfgFile))
				return false;

			string line;
			string serverpath = null;
			StreamReader sr = new StreamReader(cfgFile);
			while ((line = sr.ReadLine()) != null)
			{
				if (line.StartsWith("ServerPath"))
				{
					serverpath = line.Split("=".ToCharArray())[1];
					break;
				}
			}
			sr.Close();
			cfgFile = serverpath + "\\jobstatus.txt";
			// serverpath才是运行文件的真实路径
			if (serverpath != null)
			{
				// A missing status file means there is nothing to reset and counts as success.
				// Page_Load ignores the return value.
				if (!File.Exists(cfgFile))
					return true;
				sr = new StreamReader(cfgFile);
				IList lines = new ArrayList();
				while ((line = sr.ReadLine()) != null)
				{
					// Only lines exactly equal to 'name=finished' are dropped. All other lines,
					// including other entries for this job, are kept in order.
					if (line != finished)
					{ lines.Add(line); }
				}
				sr.Close();
				StreamWriter sw = new StreamWriter(cfgFile);
				foreach (string el in lines)
				{
					sw.WriteLine(el as string);
				}
				sw.Close();
				return true;
			}
			else
			{ return false; }			
		}	
	
	}

}
