/*
 * Answers the "getJobRoomSize" action with three lines: the "0" status, the free disk space for
 * the /jobs folder in megabytes, and the alert threshold read from JobRoomAlert.xml under the
 * server root. Any other action, or any failure, produces "-1", the message and the stack trace.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;



namespace Beldevo.Brabetra.Client
{
    public class RoomInfo : System.Web.UI.Page
    {
      
        private void Page_Load(object sender, System.EventArgs e)
        {
            string act = Request.Params.Get("act");
            if (act == null)
            {
                return;
            }
            try
            {
                if (act == "getJobRoomSize")
                {
                    GetJobRoomSize();
                }
                else
                {
                    throw (new Exception("Invalid Action Argument"));
                }
            }
            catch (Exception ex)
            {
                // Nothing is cleared first, so lines already written before the failure stay ahead
                // of "-1".
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace.ToString());
                Response.Flush();
            }
        }
        
        private void GetJobRoomSize()
        {
            string queryDir = Server.MapPath("/jobs");
            ulong free, total, totalfree;
            // Calls the Win32 GetDiskFreeSpaceEx through the DiskSpace import; free is the byte
            // count available for the folder's volume.
            DiskSpace.GetDiskFreeSpaceEx(queryDir, out free, out total, out totalfree);
           
            Response.Output.WriteLine(0);
            // Integer division down to whole megabytes, e.g. 5,368,709,120 bytes gives 5120.
            Response.Output.WriteLine(free/(1024*1024));
            Response.Output.WriteLine(GetAlertRoomSize());
        }

        private string GetAlertRoomSize()
        {
            string xmlPathName = ElecrocSvc.Instance.ServerRoot;
            XmlDocument xmlDoc = new XmlDocument();
            xmlPathName = xmlPathName + "\\Sysdata\\JobRoomAlert.xml";
            string strAlertRoomSize = "";
            try
            {
                xmlDoc.Load(xmlPathName);
                XmlElement root = xmlDoc.DocumentElement;
                XmlNodeList nodes = root.ChildNodes;
                
                // Takes the first child element named RoomSizeAlert; later ones are ignored.
                foreach (XmlNode node in nodes)
                {
                    XmlElement xeNode = (XmlElement)node;
                    if (xeNode.Name == "RoomSizeAlert")
                    {
                        strAlertRoomSize = xeNode.GetAttribute("RoomSpace");
                        break;
                    }
                }
            }
            catch
            {
                //记录报警信息
                ExceptionBase.Raise(ErrorNo.Exception_JobRoomAlert,xmlPathName);
            }
            // Strips every "M" from the attribute, so "500M" becomes "500"; when no RoomSizeAlert
            // element is found, the result is an empty line.
            return strAlertRoomSize.Replace("M", "");//空间大小，单位M
        }
      
        class DiskSpace
        {
            [DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpaceEx")]
            public static extern bool GetDiskFreeSpaceEx(string DirName, out ulong free, out ulong total, out ulong totalfree);
        }

        #region Web 窗体设计器生成的代码
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
