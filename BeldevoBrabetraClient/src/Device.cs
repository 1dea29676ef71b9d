/*
 * Device-resource page that answers two act values: a listing of Indigo resource files grouped
 * into INI-style sections, and an SNMP status query for one JTP. Both write plain text straight to
 * the response. After the response is cleared, an ExceptionBase writes its own error form, while
 * any other exception yields "-1" and the exception text. A missing act yields an empty reply.
 */
namespace Beldevo.Brabetra.Client
{
    using System.Web.UI;
    using System.Web.UI.HtmlControls;


    using System;
    using System.IO;
    using System.Text;
    using DBSvc;
    using JobSvc;
    using JobSvc.TicketSvc;

    using SNMPCLib;

    public class Device : Page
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

            try
            {
                if (act == "loadindigores")
                {
                    LoadIndigoRes();
                }
                else if (act == "getsnmpstatus")
                {
                    // The param value is itself INI text, with jtpID and isAll in the BasicParam
                    // section.
                    string paramString = this.Request.Params.Get("param");
                    INIFileAccessor paramIni = new INIFileAccessor(paramString);
                    GetSNMPStatus(paramIni);
                }
            }
            catch (ExceptionBase ex)
            {
                this.Response.ClearContent();
                ex.WriteTo(this.Response.Output);
            }
            catch (Exception ex)
            {
                this.Response.ClearContent();
                this.Response.Output.WriteLine(-1);//表示发送请求不成功
                this.Response.Output.WriteLine(ex);
            }   
        }
        /// <summary>
        /// The reply is "[ParamList]\nparam=" followed by a newline-terminated value. That value is
        /// all parameters when isAll is exactly "true", only the updated ones when it is "false",
        /// and empty for any other value.
        /// </summary>
        protected void GetSNMPStatus(INIFileAccessor ini)
       {
           string strRes = "";
            /////jtpID 
           string sID = ini.GetValue("BasicParam", "jtpID");
           // A missing or non-numeric jtpID throws here, and a missing isAll throws later at
           // CompareTo.
           int nID = int.Parse(sID);
             ///////IsAll
            string isAll = ini.GetValue("BasicParam", "isAll");

            SnmpXClass ip = new SnmpXClass();
            // The address is looked up from the JTP id and used by both queries below.
            string sAddr = ip.GetAddress(nID);
            ///转换字符串为新格式的获取状态ini
            strRes = "[ParamList]\n";
            strRes += "param=" ;
            if (isAll.CompareTo("true") == 0)
            {
                 strRes += ip.GetAllParams(sAddr);
			}
			 else if (isAll.CompareTo("false") == 0)
			 {
                strRes += ip.GetUpdateParam (sAddr);
			 }
            strRes += "" + "\n";
             Response.Write(strRes);
		}
           
        protected void LoadIndigoRes()
        {
            // jtpID is parsed before anything is written, so a bad value fails with an empty body
            // before the error handling clears it.
            int ID = int.Parse(Request.Params.Get("jtpID"));
            string strLink = "";
            // Expires = -1 marks the reply as already expired, so clients do not reuse a cached
            // list.
            Response.Expires = -1;
            string pathLinear = "\\Resources\\DigiCalib\\";
            // Each section header is followed by one Number= block per extension listed, so
            // sections with two extensions, such as icc and icm, carry two blocks.
            strLink = "[Linearization]\r\n";
            Response.Write(strLink);
            ShowFormatFileList(pathLinear ,"luv");
            string pathCurve = "\\Resources\\DigiCurve\\";
            strLink = "[Dotgain]\r\n";
            Response.Write(strLink);
            ShowFormatFileList(pathCurve, "crv");
            ShowFormatFileList(pathCurve, "duv");
			string pathDevicetarget = "\\Resources\\profile\\ICC\\Devicetarget\\";
            strLink = "[Devicetarget]\r\n";
           	Response.Write(strLink);
           ShowFormatFileList(pathDevicetarget, "icc");
           ShowFormatFileList(pathDevicetarget, "icm");
            string pathHighQuality = "\\Resources\\profile\\ICC\\HighQuality\\";
            strLink = "[HighQuality]\r\n";
            Response.Write(strLink);
            ShowFormatFileList(pathHighQuality, "icc");
            ShowFormatFileList(pathHighQuality, "icm");
            string pathRGB = "\\Resources\\profile\\ICC\\RGBSource\\";
            strLink = "[RGBSource]\r\n";
           	Response.Write(strLink);
           ShowFormatFileList(pathRGB, "icc");
           	ShowFormatFileList(pathRGB, "icm");
          	string pathCMYK = "\\Resources\\profile\\ICC\\CMYKSource\\";
            strLink = "[CMYKSource]\r\n";
           	Response.Write(strLink);
           	ShowFormatFileList(pathCMYK, "icc");
           	ShowFormatFileList(pathCMYK, "icm");
			string pathr = "\\Resources\\RgbToCMYK\\";
            strLink = "[Rgb2Cmyk]\r\n";
           	Response.Write(strLink);
           	ShowFormatFileList(pathr, "tif");
            // CMF files are kept per JTP in a subfolder named after its id, e.g.
            // \Resources\CMF\4\.
            string pathCMF = "\\Resources\\CMF\\"+ID+"\\";
            strLink = "[CMFSource]\r\n";
            Response.Write(strLink);
            ShowFormatFileList(pathCMF, "cmf");
        }
        /// <summary>
        /// Writes Number= with the count of all files in ServerRoot+folderspec, then
        /// NumberN=fullPath for each file whose extension matches format. A missing folder gives
        /// just Number=0.
        /// </summary>
        private void ShowFormatFileList(string folderspec, string format)
        {
            StringBuilder sb = new StringBuilder();
            ElecrocSvc svc = ElecrocSvc.Instance;
            string  serverRoot = svc.ServerRoot;
            string SourceFolder = serverRoot + folderspec;
            if (!Directory.Exists(SourceFolder))
            {
                sb.Append("Number=").Append("0").Append("\r\n");
                Response.Write(sb.ToString());
                return;
            }
            DirectoryInfo dir = new DirectoryInfo(SourceFolder);
            FileInfo[] files = dir.GetFiles();
            sb.Append("Number=").Append(files.Length).Append("\r\n");
            Response.Write(sb.ToString());
            int i = 0;
            string strDir = ElecrocSvc.Instance.ServerRoot;
            foreach (FileInfo type in files)
            {
                string filename = type.Name;
                // N advances for every file with a dot after its first character, matched or not,
                // so the indexes can have gaps. Example: a.icc, b.icm and c.icc with format icc
                // give Number=3, then Number0=...a.icc and Number2=...c.icc.
                if(filename.IndexOf('.') > 0)
                {
                    int index = filename.LastIndexOf('.');
                     // The extension is taken after the last dot and lowercased, so A.ICC matches
                     // icc; format must be passed in lower case.
                     string ext = filename.Substring(index + 1).ToLower();    
                     if(ext.CompareTo(format) == 0)
                     {
                        sb = new StringBuilder();
                        sb.Append("Number").Append(i).Append("=").Append(strDir);
                        sb.Append(folderspec).Append(filename).Append("\r\n");
                        Response.Write(sb.ToString());
                     }
                     ++ i;
                }
            }
        }
    }
}
