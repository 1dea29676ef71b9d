/*
 * Serves two plain-text actions on a job's colour separations, chosen by the act parameter:
 * act=info reports a page resource's PDL file, min and max values and colour names, and act=merge
 * asks for separated PDFs to be merged. Page_Load parses jobID and hands the job to
 * AccessJob.Access, with a read lock for info and an exclusive write lock for merge. The chosen
 * callback reads its own request parameters and sends a request through ClientExtension. The first
 * line of the reply is a status: 0 on success, or on failure the error's own output or -1.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.JobSvc.TicketSvc;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// pdfmerge 的摘要说明。
    /// </summary>
    public class pdfmerge : System.Web.UI.Page
    {

        private void Page_Load(object sender, System.EventArgs e)
        {
            string act = Request.Params.Get("act");
            if (act == null)
                return;
            // The success status goes out before any work is done, and the catch blocks clear it
            // so that a failed request starts with its error output instead.
            Response.Output.WriteLine(0);
            try
            {
                // A missing or non-numeric jobID throws here and falls to the generic catch, which
                // answers -1. An act other than info or merge returns only the 0.
                int jobID = int.Parse(Request.Params.Get("jobID"));
                if (act == "info")
                {
                    AccessJob.Access(jobID, LockLevel.Read, new JobCall(SepInfo));
                }
                else if (act == "merge")
                {
                    AccessJob.Access(jobID, LockLevel.ExWrite, new JobCall(MergeSep));
                }
            }
            catch (ExceptionBase ex)
            {
                Response.ClearContent();
                ex.WriteTo(Response.Output);
            }
            catch (Exception)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
            }
            // Ends the request pipeline so that nothing more is appended to this plain-text reply.
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// 获取彩色分色信息
        /// </summary>
        /// <param name="job"></param>
        private void SepInfo(JobService job)
        {
            string PageResIDStr = base.Request.Params["resID"];
            GetSepInfo getInfo = new GetSepInfo()
            {
                PageResID = Int32.Parse(PageResIDStr)
            };
            SepInfoResult ret = ClientExtension.Request<RetSepInfo>(getInfo).Info;
            string pdlPath = ret.PdlFile;
            float min = ret.Min;
            float max = ret.Max;
            string[] Colors = ret.Colors;
            // The body's first line is 'pdl|min|max', with the floats written in the current
            // culture. The second line holds the colour names joined with '|'.
            Response.Output.WriteLine("{0}|{1}|{2}", pdlPath, min, max);
            Response.Output.WriteLine(string.Join("|", Colors));
        }

        /// <summary>
        /// 合并分色PDF文件
        /// </summary>
        /// <param name="job"></param>
        private void MergeSep(JobService job)
        {
            NameValueCollection col = Request.Params;
            
            // Every integer parameter is parsed strictly, so any missing one throws and the reply
            // becomes -1. The merge adds no output after the leading 0.
            MergeSepPDF merge = new MergeSepPDF()
            {
                PageResID = Int32.Parse(col["resID"]),
                PdlFile = col["PDLFileName"],
                DstFile = col["dest_head"],
                Head = Int32.Parse(col["source_begin"]),
                Tail = Int32.Parse(col["source_end"]),
                Step = Int32.Parse(col["step"]),
                Group = Int32.Parse(col["group"]),
                SepList = col["sep_list"],
                PlaceHolder = col["place_holder"]
            };
            ClientExtension.Request(merge);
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
