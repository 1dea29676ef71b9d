/*
 * Serves a licence value to the client over HTTP, choosing the lookup by the "act" request
 * parameter. For "getLicence" the value comes from the native JointAndPageCut export, and for
 * "getExtLicence" it comes from a CheckEncryptRequest sent through the client session. On success
 * the response is a "0" status line followed by the value. On failure that output is replaced by
 * the exception's own text or by "-1" and the message. When the server configuration enables
 * optimization for the action, the first non-zero value is kept in a static field and reused by
 * later requests.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Runtime.InteropServices;
using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.Client.Common;
using System.Diagnostics;

namespace Beldevo.Brabetra.Client.StdJDF
{
    /// <summary>
    /// Summary description for licence.
    /// </summary>
    //获取加密锁后台
    public partial class Licence : System.Web.UI.Page
    {
        //静态全局变量,保存加密锁值
        private static int nLicenseValue = 0;  

        //静态全局变量,保存扩展加密锁值
        private static int nLicenseExtValue = 0;  
        /// <summary>
        /// Set on each request from the trace switch configured for AspxName; when true, the
        /// elapsed time of each lookup is written to the trace output.
        /// </summary>
        private bool bTrace;
        /// <summary>
        /// True only when optimization is enabled globally and the page's property table has a true
        /// entry for the lower-cased action; otherwise the uncached lookups run.
        /// </summary>
        private bool bOptimizeEnable;

        /// <summary>
        /// 锁ID获取
        /// </summary>
        /// <returns></returns>
        //外部接口
        [DllImport("CheckJoitAndPageCut.dll", EntryPoint = "JointAndPageCut")]
        public static extern int JointAndPageCut();
        /// <summary>
        /// Key under which this page's trace and optimization settings are looked up in
        /// ServerAppConfig.
        /// </summary>
        public static string AspxName = "LicenceAspx";
        /// <summary>
        /// 加载函数
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            //解析参数
            string act = Request.Params.Get("act");
            //判断是否满足条件
            if (null == act)
            {
                // Without an action the page writes nothing, so the response body is empty rather
                // than a status line.
                return;
            }

            bTrace = ServerAppConfig.IsTraceEnable(AspxName);
            bOptimizeEnable = false;
            if (ServerAppConfig.IsOptimizeEnable())
            {
                Dictionary <string, bool> optimizeFunPropertyTable = ServerAppConfig.GetOptimizePropertyTable(AspxName);
                if (null != optimizeFunPropertyTable)
                {
                    // The table is keyed in lower case, so "getLicence" is looked up as
                    // "getlicence" and "getExtLicence" as "getextlicence".
                    string optimizeFun = act.ToLower();
                    bool bFunOptimizeEnable = false;
                    if (optimizeFunPropertyTable.TryGetValue(optimizeFun, out bFunOptimizeEnable))
                    {
                        bOptimizeEnable = bFunOptimizeEnable;
                    }
                }
            }

            // The success status is written before any lookup runs, so a normal response is "0"
            // followed by the value on the next line. An unrecognised act leaves only this "0".
            Response.Output.WriteLine(0);
            try
            {
                //判断执行哪种功能
                if (act == "getLicence")
                {
                    DateTime start = DateTime.Now;
                    if (bOptimizeEnable)
                    {
                        GetLicenceEx();
                    }
                    else
                    {
                        GetLicence();
                    }
                    if (bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} licence.aspx::GetLicence (获取授权) consume time : {1} ms", "[Elecroc_WebServer]", (DateTime.Now - start).TotalMilliseconds));
                    } 
                }
                else if (act == "getExtLicence")
                {
                    DateTime start = DateTime.Now;
                    if (bOptimizeEnable)
                    {
                        GetOtherLicenceEx();
                    }
                    else
                    {
                        GetOtherLicence();
                    }
                    if (bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} licence.aspx::GetOtherLicence (获取扩展授权) consume time : {1} ms", "[Elecroc_WebServer]", (DateTime.Now - start).TotalMilliseconds));
                    } 
                }
            }
            catch (Beldevo.Brabetra.ExceptionBase exBase)
            {
                // Clearing discards the "0" already written, so the client sees only the error
                // output.
                Response.ClearContent();
                exBase.WriteTo(Response.Output);
            }
            catch (Exception exc)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// 获取加密锁值
        /// </summary>
        private void GetLicence()
        {
            int nResult = JointAndPageCut();
            Response.Output.WriteLine(nResult);
        }

        /// <summary>
        /// 优化后的获取加密锁值
        /// </summary>
        private void GetLicenceEx()
        {
            // Zero means "not fetched yet", so if the export itself returns 0 it is called again
            // on every request.
            if (nLicenseValue == 0)
            {
                nLicenseValue = JointAndPageCut();
            }

            Response.Output.WriteLine(nLicenseValue);
        }

        /// <summary>
        /// 获取其他加密锁值
        /// </summary>
        private void GetOtherLicence()
        {
            Contract.IElecrocClient client = ClientSession.Client();
            // The ID of the reply is the extended licence value; a failing request propagates to
            // the catch blocks in Page_Load.
            RetCheckEncrypt ret = client.Request<RetCheckEncrypt>(new CheckEncryptRequest());
            Response.Output.WriteLine(ret.ID);
        }

        /// <summary>
        /// 优化后的获取其他加密锁值
        /// </summary>
        private void GetOtherLicenceEx()
        {
            // As in GetLicenceEx, an ID of 0 is never cached, and the session request is repeated
            // until a non-zero ID comes back.
            if (nLicenseExtValue == 0)
            {
                Contract.IElecrocClient client = ClientSession.Client();
                RetCheckEncrypt ret = client.Request<RetCheckEncrypt>(new CheckEncryptRequest());
                nLicenseExtValue = ret.ID;
            }

            Response.Output.WriteLine(nLicenseExtValue);
        }

        /// <summary>
        /// Page类方法重写
        /// </summary>
        /// <param name="e"></param>
        override protected void OnInit(EventArgs e)
        {
            // Page_Load is attached here, before base.OnInit, so it runs on the page's Load event.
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
    }
}
