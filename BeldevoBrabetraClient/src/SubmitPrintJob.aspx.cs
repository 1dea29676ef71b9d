/*
 * Handles two job actions chosen by the act parameter. The first registers every PDF in a server
 * folder with the gdiprint job and commits them to that job's node. The second receives a PDF
 * upload, possibly in several chunks, over HTTP. Both first look up the job id in the Jobs table,
 * then pass the matching worker method to AccessJob.Access with an exclusive lock level. Once act
 * is present, the response starts with a 0 status line; on any exception it is cleared and
 * replaced by -1, the message and the stack trace.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.Client.Contract;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Beldevo.Brabetra.DBSvc;
using System.IO;
using System.Data;

namespace Beldevo.Brabetra.Client
{
    public class SubmitPrintJob : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;  
 
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Without an act parameter the page returns an empty body; an unrecognised act gets
            // only the leading 0.
            String act = Request.Params.Get("act");
            if (act == null)
            {
                return;
            }
            // The status line is written before any work so that later output follows it; both
            // catch blocks clear it away on failure.
            Response.Output.WriteLine(0);
            try
            {
                if (act == "gdiprint")
                {
                    String paraString = Request.Params.Get("parameter");
                    // GetjobID returns -1 when no job matches and 0 when the id cannot be parsed,
                    // so only a positive id reaches the worker.
                    int jobid = GetjobID();
                    if (jobid > 0)
                    {
                        // CommitProcess goes in as a JobCall delegate along with the exclusive
                        // lock level; it looks the job and node up again itself.
                        AccessJob.Access(jobid, JobSvc.TicketSvc.LockLevel.EXCLUSIVE, new JobCall(CommitProcess));
                    }
                    return;
                }

                if (act == "UploadPdfFileViaHttp")
                {
                    int jobid = GetjobID();
                    if (jobid > 0)
                    {
                        AccessJob.Access(jobid, JobSvc.TicketSvc.LockLevel.EXCLUSIVE, new JobCall(UploadPdfFileViaHttp));
                    }
                    return;
                }
                

            }
            catch (ExceptionBase ex)
            {
                // ExceptionBase is caught before Exception because it is the more specific type;
                // its WriteTo adds its own details after the stack trace.
                Response.ClearContent();
                Response.Output.WriteLine("" + -1);
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
                ex.WriteTo(Response.Output);
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine("" + -1);
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
            }
        }

       
        /// <summary>
        /// Reads the first column of the first row whose JobName starts with gdiprint; when several
        /// jobs match, the database's row order decides. TryParse leaves 0 for a non-numeric value.
        /// When nothing matches, a message is written to the response and -1 is returned.
        /// </summary>
        private int GetjobID()
        {
            AccessDB access = AccessDB.CreateInstance();
            DataSet ds = new DataSet();
            string sql = "SELECT * FROM Jobs WHERE JobName like 'gdiprint%'";
            access.FillDataSet(ds, "Jobs", sql);
            DataRowCollection jobRow = ds.Tables[0].Rows;
            if (jobRow.Count > 0)
            {
                int jobid = 0;
                int.TryParse(jobRow[0][0].ToString(), out jobid);
                return jobid;
            }
            else
            {
                //出错
                Response.Output.WriteLine("There is no gidprint job");
                return -1;
            }
        }
        /// <summary>
        /// Same pattern on the Nodes table: the first node id for jobid, 0 if it cannot be parsed,
        /// or -1 with a message when the job has no node.
        /// </summary>
        private int GetNodeID(int jobid)
        {
            AccessDB access = AccessDB.CreateInstance();
            DataSet ds = new DataSet();
            string sql = "SELECT ID FROM Nodes WHERE JobId = N'" + jobid.ToString() + "'";
            access.FillDataSet(ds, "Nodes", sql);
            DataRowCollection nodeRow = ds.Tables[0].Rows;
            if (nodeRow.Count > 0)
            {
                int nodeid = 0;
                int.TryParse(nodeRow[0][0].ToString(), out nodeid);
                return nodeid;
            }
            else
            {
                //出错
                Response.Output.WriteLine("There is no node");
                return -1;
            }
        }
        /// <summary>
        /// Takes the folder from the FileDir part of the parameter string, sends one AddGDIFile
        /// request per PDF in it, then commits all returned resource ids to the job's node. Nothing
        /// is done unless the node lookup gives a positive id.
        /// </summary>
        private void CommitProcess(JobService job)
        {
            List<int> resID=new List<int>();
            int newResID = 0;

            int jobid = GetjobID();
            int nodeid = this.GetNodeID(jobid);
            if (nodeid > 0)
            {
                String paraString = Request.Params.Get("parameter");
                // The folder is the text between FileDir= and InputTray, e.g.
                // FileDir=C:\in\InputTray=1 gives C:\in\.
                int begin=paraString.IndexOf("FileDir")+"FileDir=".Length;
                int end = paraString.IndexOf("InputTray");
                string file = paraString.Substring(begin, end - begin);

                //如果file文件放在Client目录下，需要转换为Upload目录下的
                if (file.StartsWith("@"))
                {
                    // Everything from the first backslash onward is kept and moved under the setup
                    // Upload folder, e.g. @Client\a gives <ServerSetup>\Upload\a.
                    string subdir = file.Substring(file.IndexOf("\\"));
                    file = string.Format("{0}\\Upload{1}",
                        ElecrocSvc.Instance.ServerSetup, subdir);
                }

                // This check runs before the folder is listed. If IsInside rejects the folder,
                // UnauthorizedAccessException is thrown and no file is registered.
                if (!ElecrocSvc.IsInside(file, ElecrocSvc.Instance.UploadRoot, ElecrocSvc.Instance.JobRoot))
                    throw new UnauthorizedAccessException("The folder is outside the uploads' and jobs' folders: " + file);
                DirectoryInfo dir = new DirectoryInfo(file);
                // Only *.pdf files directly in the folder are taken. Each request carries the
                // file's full path, the job id and the unchanged parameter string; the returned
                // ids are kept in folder-listing order.
                FileInfo[] files= dir.GetFiles("*.pdf");
                for (int i = 0; i < files.Length; i++)
                {
                    IElecrocClient client = ClientSession.Client();
                    newResID = client.Request<RetAddGDIFile>(
                    new AddGDIFile()
                    {
                        FileName = files[i].FullName,
                        jobID = jobid,
                        parameter = paraString
                    }).ID;

                    resID.Add(newResID);
                }
                
                IElecrocClient client1 = ClientSession.Client();
                // All ids go in a single NodeCommit with UserID fixed at 1; a folder without PDFs
                // commits an empty array.
                int procID = client1.Request<RetNodeCommit>(
                new NodeCommit()
                {
                    NodeID = nodeid,
                    UserID = 1,
                    ResID = resID.ToArray()
                }).ProcID;

                Response.Output.WriteLine("OK");
            }
        }
        /// <summary>
        /// Saves the request body as a file in a folder derived from the Name field, either
        /// replacing or extending the file, and echoes Name back.
        /// </summary>
        private void UploadPdfFileViaHttp(JobService job)
        {
            int jobid = job.JobID;
            string name = Request["Name"];
            // Append and Finished must be integers; int.Parse throws when one is missing or
            // non-numeric.
            int append = int.Parse(Request["Append"]);
            int finished = int.Parse(Request["Finished"]);

            string path = ElecrocSvc.Instance.ServerSetup + "\\Upload\\";
            string folderpath = path + System.IO.Path.GetFileNameWithoutExtension(name);
            //截取文件夹名,e.g ArtWork_10_000502
            //                  ArtWork_文件夹对应的Job文件名_Client端文件夹对应的Job
            //文件名为文件名+_+CLient端文件夹ID+_+文集夹及以后部分
            //文件夹名前面三部分就是Client端生成对应的Job的名字

            folderpath = folderpath.Substring(0, folderpath.LastIndexOf("_"));
            // Together with the line above, this cuts the last three underscore-separated parts:
            // name A_B_C_D_E_F.pdf gives <ServerSetup>\Upload\A_B_C. LastIndexOf searches the
            // whole path, so with too few underscores in the name the cut reaches into the server
            // path, or Substring throws once none are left.
            folderpath = folderpath.Substring(0, folderpath.LastIndexOf("_"));
            folderpath = folderpath.Substring(0, folderpath.LastIndexOf("_"));


            if (!Directory.Exists(folderpath))
            {
                Directory.CreateDirectory(folderpath);
            }

            string file = name;
            // The stored name is the text after the last underscore, F.pdf in the example, so
            // uploads sharing the first three parts land in one folder.
            string oriFilename = name.Substring(name.LastIndexOf("_")+1);
            string filepath = string.Format("{0}\\{1}", folderpath, oriFilename);
            // With Append=1 an existing file is kept and the body is added to its end; any other
            // value starts the file over. FileMode.Append creates the file when it is absent.
            if (append != 1 && File.Exists(filepath))
            {
                File.Delete(filepath);
            }
           

            Stream sin = Request.InputStream;
            FileStream fout = new FileStream(filepath, FileMode.Append);
            // The buffer is the size of the whole body, so one Read usually copies everything; a
            // Read returning 0 ends the loop.
            byte[] bin = new byte[sin.Length];
            int read;
            while ((read = sin.Read(bin, 0, bin.Length)) != 0)
            {
                fout.Write(bin, 0, read);
            }
            // Echoes the original Name after the 0 status line.
            Response.Write(file);
            fout.Flush();
            sin.Close();
            fout.Close();
            fout.Dispose();
        }
    }
}
