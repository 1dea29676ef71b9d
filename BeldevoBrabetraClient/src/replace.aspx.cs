/*
 * Handles page-resource replacement for a job over plain text, with the act parameter choosing one
 * of three operations: replace pages, read the replacement log, or clear it. Page_Load parses
 * jobID and passes the matching callback to AccessJob.Access, with an exclusive write lock for
 * replacement and a read lock for the two log operations. ResourceReplace reads 'old|new' pairs
 * from the request body, splits them into two parallel lists kept in instance fields, and sends
 * them with the job ID and user in one request. Each reply starts with status 0, which is cleared
 * on failure.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using Microsoft.Win32;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.JobSvc.TicketSvc;
using Beldevo.Brabetra.Client.Contract;


namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// 页面资源替换。
    /// </summary>
    public class ReplaceResource : System.Web.UI.Page
    {

        /// <summary>
        /// Parallel arrays filled by ResourceReplace: entry i of oldPageList is replaced by entry i
        /// of newPageList.
        /// </summary>
        string[] oldPageList;
        string[] newPageList;

        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            string act = Request.Params.Get("act");
            if (act == null)
                return;
            Response.Output.WriteLine(0);
            try
            {
                int jobID = int.Parse(Request.Params.Get("jobID"));
                if (act == "ReplaceResource")
                {
                    AccessJob.Access(jobID, LockLevel.ExWrite, new JobCall(ResourceReplace));
                }
                else if (act == "GetReplacedLog")
                    AccessJob.Access(jobID, LockLevel.Read, new JobCall(GetReplacedLog));
                else if (act == "ClearReplacedLog")
                    AccessJob.Access(jobID, LockLevel.Read, new JobCall(ClearReplacedLog));
                else
                    throw new Exception("Invalid Request Act");
            }
            catch (ExceptionBase ex)
            {
                Response.ClearContent();
                ex.WriteTo(Response.Output);
            }
            catch (Exception ex)
            {
                // Clears the leading 0 and answers -1, then the exception message and stack trace
                // on separate lines. This branch also covers a bad jobID and an unknown act.
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
            }
        }

        private void ResourceReplace(JobService job)
        {
            string jobname = Request.Params.Get("jobname");
            string user = Request.Params.Get("user");
            StreamReader reader = new StreamReader(Request.InputStream);
            ArrayList linelist = new ArrayList();
            string line;
            // Each body line is one pair, so 'a|b' gives old 'a' and new 'b'. A line with no '|'
            // yields a one-element array, which fails with an index exception in
            // GetOldNewPageIDList.
            while ((line = reader.ReadLine()) != null)
            {
                string[] sline = line.Split('|');
                linelist.Add(sline);
            }
            reader.Close();

            // An empty body is rejected, so a request with empty lists is never sent.
            if (linelist.Count == 0)
                throw new Exception("no resource");

            string[][] lines = (string[][])linelist.ToArray(typeof(string[]));
            ArrayList oldPageIDList = new ArrayList();
            ArrayList newPageIDList = new ArrayList();

            string strLogText = string.Empty;

            GetOldNewPageIDList(lines, oldPageIDList, newPageIDList);

            oldPageList = (string[])oldPageIDList.ToArray(typeof(string));
            newPageList = (string[])newPageIDList.ToArray(typeof(string));

            //换页在服务端进行
            try
            {
                IElecrocClient client = ClientSession.Client();

                PageSubstituteRequest psrtequest = new PageSubstituteRequest()
                {
                    strOldList = oldPageList,
                    strNewList = newPageList,
                    JobID = job.JobID,
                    User = user
                };

                client.Request(psrtequest);
            }
            catch(Exception ex)
            {
                strLogText = ex.Message;
                // Rethrown unchanged, so Page_Load still reports -1 with the original stack trace.
                throw;
            }

            // Success adds a second 0 after the leading status, so the full reply is two lines of
            // 0.
            Response.Output.WriteLine("0");
        }

        private void GetOldNewPageIDList(string[][] ss, ArrayList oldPageIDList, ArrayList newPageIDList)
        {
            for (int i = 0; i < ss.Length; i++)
            {
                oldPageIDList.Add(ss[i][0]);
                newPageIDList.Add(ss[i][1]);
            }
        }

        /// <summary>
        /// 获取更换的页的日志
        /// </summary>
        /// <param name="job"></param>
        private void GetReplacedLog(JobService job)
        {
            IElecrocClient client = ClientSession.Client();

            GetPageSubstituteLog getlog = new GetPageSubstituteLog()
            {
                JobID = job.JobID
            };

            RetPageSubstituteLog ret = client.Request<RetPageSubstituteLog>(getlog);

            string[] logs = ret.Log;

            TextWriter writer = Response.Output;

            // Each log entry becomes one line after the leading 0.
            foreach (string log in logs)
            {
                writer.WriteLine(log);
            }
        }

        /// <summary>
        /// 清空更换的页的日志
        /// </summary>
        /// <param name="job"></param>
        private void ClearReplacedLog(JobService job)
        {
            IElecrocClient client = ClientSession.Client();
            ClearPageSubstituteLog clearlog = new ClearPageSubstituteLog()
            {
                JobID = job.JobID
            };
            client.Request(clearlog);
            TextWriter writer = Response.Output;
            // Clearing runs under only a read lock. The reply is the leading 0 plus this
            // confirming 0.
            writer.WriteLine("0");
        }

    }
}
