/*
 * Manages calibration tables stored as .luv files in one directory, with the operation chosen by
 * the act parameter. Clients can save, fetch, list, import, export and delete tables, and ask
 * which ones exist. Each table name is turned into a path by GetCurveFilePath, which throws for
 * names that resolve outside the directory. Saving, fetching and deleting take a static lock
 * shared by all requests in the process. An exception that reaches Page_Load clears the reply and
 * writes -1, the message and the stack trace.
 */
using System;
using System.Web;
using System.IO;
using Beldevo.Brabetra.Client.Common;
using System.Xml;
using System.Data.SqlClient;

namespace Beldevo.Brabetra.Client
{
    public class DigitCalibManager : System.Web.UI.Page
    {

        /// <summary>
        /// Shared by all requests so that one table is not written, read and deleted at the same
        /// time.
        /// </summary>
        private static Object synchronizedObj = new Object();
        private static string RESOURCEFOLDER = @"\Resources\";
        private static string svrPath = ElecrocSvc.Instance.ServerRoot;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string act = Request.Params.Get("act");

                // An act value that matches no case leaves the reply empty.
                switch (act)
                {
                    case "addDigiCalib":
                        string curveName7 = Request.Params.Get("curveName");
                        SaveDigiTable(curveName7);
                        break;
                    case "getDigiCalibList":
                        GetDigiCalibList();
                        break;
                    case "getDigiCalib":
                        GetDigiCalib();
                        break;
                    case "importDigiCalib":
                        ImportDigiCalib();
                        break;
                    case "exportDigiCalib":
                        ExportDigiCalib();
                        break;
                    case "removeDigiCalib":
                        RemoveDigiCalib();
                        break;
                    case "checkDigiCalibExists":
                        CheckDigiCalibExists();
                        break;
                    case "checkDigiCalibExistsEx":
                        CheckDigiCalibExistsEx();
                        break;
                }
            }
            catch (System.Exception errExp)
            {
                // Drops any partial output, such as a 0 line already written, so the error reply
                // starts with -1.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(errExp.Message);
                Response.Output.WriteLine(errExp.StackTrace);
            }
        }

        /// <summary>
        /// Parses the body as XML before taking the lock, so malformed input fails without touching
        /// the file. It then writes the table indented in UTF-8 to curveName.luv, replacing any
        /// existing table.
        /// </summary>
        private void SaveDigiTable(string curveName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Request.InputStream);

            string tablePath = GetCurveFilePath(CurveConst.GetDigiCalibDir(), curveName + ".luv");
            lock (synchronizedObj) //同步
            {
                using (XmlTextWriter tw = new XmlTextWriter(tablePath, System.Text.Encoding.UTF8))
                {
                    tw.Formatting = Formatting.Indented;
                    doc.WriteContentTo(tw);
                }
            }

            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Streams curveName.luv to the reply under the lock; no status line is written before the
        /// file text.
        /// </summary>
        private void GetDigiCalib()
        {
            string curveName = Request.Params.Get("curveName");
            string curveType = Request.Params.Get("curveType");

            string tablePath = GetCurveFilePath(CurveConst.GetDigiCalibDir(), curveName + ".luv");

            lock (synchronizedObj) //同步
            {
                IOUtils.WriteTxtFileToStream(tablePath, Response.Output);
            }
        }

        /// <summary>
        /// Replies 0, then one line per .luv file: the name without its extension, an @ and the
        /// last write time, e.g. Gamma.luv gives Gamma@ followed by the formatted time.
        /// </summary>
        protected void GetDigiCalibList()
        {
            string digiCalibDir = CurveConst.GetDigiCalibDir();
            string[] list = Directory.GetFiles(digiCalibDir, "*.luv");

            Response.Output.WriteLine("0");
            foreach (string file in list)
            {
                FileInfo fi = new FileInfo(file);
                // The *.luv search pattern guarantees a dot in the name, so the index is never -1.
                int index = fi.Name.LastIndexOf('.');
                Response.Output.WriteLine(fi.Name.Substring(0, index) + "@"
                    + DateTimeUtils.FormatTime(fi.LastWriteTime));
            }
        }

        private void RemoveDigiCalib()
        {
            string curveType = Request.Params.Get("curveType");
            string curveName = Request.Params.Get("curveName");

            string digiCalibDir = CurveConst.GetDigiCalibDir();
            string tablePath = GetCurveFilePath(digiCalibDir, curveName + ".luv");

            lock (synchronizedObj) //同步
            {
                // File.Delete does not throw when the file is absent, so removing a missing table
                // still replies 0.
                File.Delete(tablePath);
            }

            Response.Output.WriteLine("0");
        }


        /// <summary>
        /// Writes the raw body to fileName.luv, creating the file or truncating it. Errors here,
        /// including a name rejected by GetCurveFilePath, are caught locally and reply Failed plus
        /// the message, never the -1 reply.
        /// </summary>
        protected void ImportDigiCalib()
        {
            string fileName = Request["fileName"];
            try
            {
                string digiCalibFile = GetCurveFilePath(CurveConst.GetDigiCalibDir(), fileName + ".luv");
                Stream inputStream = Request.InputStream;
                FileStream fsWrite = null;
                if (!File.Exists(digiCalibFile))
                {
                    fsWrite = new FileStream(digiCalibFile, FileMode.Create);
                }
                else
                {
                    fsWrite = new FileStream(digiCalibFile, FileMode.Truncate);
                }

                // The whole body is read into one buffer sized from the stream length.
                byte[] bytData = new byte[inputStream.Length];
                inputStream.Read(bytData, 0, bytData.Length);
                fsWrite.Write(bytData, 0, bytData.Length);
                fsWrite.Flush();
                inputStream.Close();
                fsWrite.Close();
                Response.Write("0");
            }
            catch (System.Exception err)
            {
                Response.Write("Failed\n");
                Response.Write(err.Message + "\r\n");
            }

        }

        /// <summary>
        /// Accepts the name with or without the .luv suffix, e.g. A and A.luv both export A.luv;
        /// the file is sent without a status line and without taking the lock.
        /// </summary>
        protected void ExportDigiCalib() 
        {
            string fileName = Request.Params.Get("fileName");
            string digiCalibDir = CurveConst.GetDigiCalibDir();
            if (fileName.EndsWith(".luv"))
            {
                IOUtils.WriteTxtFileToStream(GetCurveFilePath(digiCalibDir, fileName), Response.Output);
            }
            else
            {
                IOUtils.WriteTxtFileToStream(GetCurveFilePath(digiCalibDir, fileName + ".luv"), Response.Output);
            }
        }

        /// <summary>
        /// Returns dir and name joined as they are, with no separator added, after checking that
        /// the joined path resolves inside dir; otherwise it throws ArgumentException, which
        /// callers report as an error.
        /// </summary>
        private static string GetCurveFilePath(string dir, string name)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
            // The trailing separator keeps the prefix check from accepting a sibling such as
            // C:\calx when dir is C:\cal.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            // Path.Combine with the non-empty baseDir never has length 0, so this resolves dir +
            // name, or name alone when dir is empty. GetFullPath collapses .. segments, e.g. dir
            // C:\cal\ with name ..\x.luv becomes C:\x.luv, which fails the prefix check below.
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, dir + name == dir ? "" : (dir ?? "") + name).Length > 0 ? (string.IsNullOrEmpty(dir) ? name : dir + name) : name);
            if (!Path.IsPathRooted(fullPath) || !fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid curve file name");
            }
            return dir + name;
        }

        /// <summary>
        /// Writes 0 first and then lets IOUtils answer from the request body against the table
        /// directory; unlike CheckDigiCalibExists it passes no extension.
        /// </summary>
        private void CheckDigiCalibExistsEx()
        {
            Response.Output.WriteLine("0");
            string digiCalibDir = CurveConst.GetDigiCalibDir();
            IOUtils.CheckFileExistsEx(digiCalibDir, Request.InputStream, Response.Output);
        }

        private void CheckDigiCalibExists()
        {
            Response.Output.WriteLine("0");
            string digiCalibDir = CurveConst.GetDigiCalibDir();
            IOUtils.CheckFileExists(digiCalibDir, ".luv", Request.InputStream, Response.Output);
        }
    }
}
