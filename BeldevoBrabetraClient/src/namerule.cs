/*
 * Naming-rule page that serves and stores rule files in the server's Resources\proof2\NamingRule
 * folder. It lists basic rule names from BasicRule.ini, lists or deletes files, sends a rule file
 * back, stores an uploaded one and reports the basic rule file's name and time. "0" is written
 * before dispatch, so on error the response is cleared and only the exception text remains, with
 * no status line. Every client-supplied file name goes through GetRuleFilePath, which keeps it
 * inside the rule folder.
 */
namespace Beldevo.Brabetra.Client
{
    using System.Web.UI;
    using System.Web.UI.HtmlControls;


    using System;
    using System.IO;
    using DBSvc;
    using JobSvc;
    using JobSvc.TicketSvc;



    public class namerule : Page
    {
        /// <summary>
        ///  处理来自客户端的请求，该请求包括命令字符串act，请求方
        ///  法和相应的请求参数。客户端是通过HTTP的get方式进行请求的。
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            string act = this.Request.Params.Get("act");
            if (act == null)
            {
                return;
            }
            this.Response.Output.WriteLine(0);
            try
            {
                if (act == "getbasicrule")
                {
                    GetBasicRule();
                }
                else if (act == "filelist")
                {
                    ProcessProfile();
                }
                else if (act == "readextrule")
                {
                    this.ReadExtRuleFile();
                }
                else if (act == "writefile")
                {
                    this.WriteFile();
                }
                else if (act == "getBasicRuleFile")
                {
                    this.GetBasicRuleFile();
                }

            }
            catch (Exception ex)
            {
                this.Response.ClearContent();
                this.Response.Output.WriteLine(ex);//表示发送请求不成功
            }   
        }
        /// <summary>
        /// /对基本的命名规则类型设定信息列表写到文件里。
        /// </summary>
		public void GetBasicRule()
		{
			ElecrocSvc svc = ElecrocSvc.Instance;
			string serverRoot = svc.ServerRoot;
			string basicRuleFile = serverRoot + "\\Resources\\proof2\\NamingRule\\BasicRule.ini";
			TextReader rFile = File.OpenText(basicRuleFile);
			INIFileAccessor file = new INIFileAccessor(rFile);
			// The count comes from [Number] value and the names from sections BasicRule1 to
			// BasicRuleN, numbered from 1; e.g. value=2 writes the names of BasicRule1 and
			// BasicRule2.
			int sum = int.Parse(file.GetValue("Number", "value"));
			for(int i=0; i<sum; i++)
			{
				string item = "BasicRule" + System.Convert.ToString(i+1);
				string name = file.GetValue(item, "name");
				Response.Output.WriteLine(name);
			}
		}
		private void ProcessProfile()
		{

			// A type other than list or del only flushes the response.
			string dst = this.Request.Params.Get("dst");
			string type = this.Request.Params.Get("type");

			ElecrocSvc svc = ElecrocSvc.Instance;


			string dir =  svc.ServerRoot + "/Resources/proof2/NamingRule";
			DirectoryInfo info = new DirectoryInfo(dir);

			//文件列举，主要用于设备属性以及命名规则
			//生成的响应数据格式为 filename|lastwritetime\n
			if(type == "list")
			{
				// Only files directly in the folder are listed, each with its last write time as
				// formatted by DateTimeUtils.
				FileInfo[] files = info.GetFiles();
				foreach (FileInfo file in files)
				{
					this.Response.Write(file.Name + "|" + Common.DateTimeUtils.FormatTime(file.LastWriteTime) + "\n");
				}
			}
			//删除
			else if(type == "del")
			{
				string filenameneedtodel = this.Request.Params.Get("filename");
				//删除服务器的命名规则
				FileInfo file = new FileInfo(GetRuleFilePath(info.FullName, filenameneedtodel));
				// FileInfo.Delete does nothing when the file is missing, and a name resolving
				// outside the folder has already thrown in GetRuleFilePath.
				file.Delete();
			}
			//上传的功能已经在WriteFile中实现
			Response.Flush();
		}
		private void ReadExtRuleFile()
		{
			string filename = this.Request.Params.Get("filename");

			ElecrocSvc svc = ElecrocSvc.Instance;
			string serverRoot = svc.ServerRoot;
			string filetodown = GetRuleFilePath(serverRoot + "\\Resources\\proof2\\NamingRule", filename);
			Common.IOUtils.WriteTxtFileToStream(filetodown, this.Response.Output);
		}
		private void WriteFile()
		{

			ElecrocSvc svc = ElecrocSvc.Instance;
			string serverRoot = svc.ServerRoot;
			string filename = this.Request.Params.Get("filename");
			string fileuploaded = GetRuleFilePath(serverRoot + "\\Resources\\proof2\\NamingRule", filename);
			// FileMode.Create replaces any existing file of that name, and the request body is
			// copied in 1024-byte chunks until Read returns 0.
			using(FileStream file = new FileStream(fileuploaded, FileMode.Create))
			{
				byte[] buffer = new byte[1024];
				int read = -1;
				while((read = Request.InputStream.Read(buffer, 0, buffer.Length)) > 0)
				{
					file.Write(buffer, 0, read);
				}
			}
		}
		/// <summary>
		/// Both paths are normalized with GetFullPath, and the result must begin with the rule
		/// folder plus a trailing separator. A name such as ..\x.ini, a rooted path or a sibling
		/// folder like NamingRule2 is therefore rejected with ArgumentException. The prefix test
		/// ignores case, as Windows paths do.
		/// </summary>
		private static string GetRuleFilePath(string ruleDir, string filename)
		{
			string baseDir = Path.GetFullPath(ruleDir);
			// Without the trailing separator, C:\R would be a prefix of C:\R2\x and that path
			// would pass the check.
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseDir += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, filename));
			if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("Invalid file name: " + filename);
			}
			return fullPath;
		}
		private void GetBasicRuleFile()
		{

			ElecrocSvc svc = ElecrocSvc.Instance;
			string serverRoot = svc.ServerRoot;
			string MyFile = serverRoot + "\\Resources\\proof2\\NamingRule\\BasicRule.ini";
			FileInfo fileinfo = new FileInfo(MyFile);
			// The name is cut at its last dot, so BasicRule.ini gives a line of the form
			// BasicRule@time.
			int suffix_len = fileinfo.Name.LastIndexOf('.');
			Response.Output.WriteLine(fileinfo.Name.Substring(0, suffix_len) + "@" + Common.DateTimeUtils.FormatTime(fileinfo.LastWriteTime));
		}
	}
}
