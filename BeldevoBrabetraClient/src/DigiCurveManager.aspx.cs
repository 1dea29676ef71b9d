/*
 * Serves the digital curve management page. The act request parameter picks one handler, which
 * reads, writes, lists or deletes curve files in the DigiCurve folder, or checks names against
 * that folder or the DigiCalib folder. Every name taken from the request becomes a path through
 * CombineCurvePath, which rejects paths resolving outside the folder. Replies are plain text,
 * usually a leading "0" line followed by data. Any uncaught exception replaces the reply with
 * "-1", the message and the stack trace.
 */
using System;

using System.IO;
using System.Diagnostics;
using System.Web.UI.WebControls;
using System.Text;
using System.Xml;

using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client
{
	/// <summary>
	/// 同色曲线管理界面的WEB服务器端
	/// </summary>
	public class DigiCurveManager : System.Web.UI.Page
	{
        /// <summary>
        /// One lock is shared by every request to this page. Only SaveDigiTable, GetDigiCurve and
        /// RemoveDigiCurve take it, so among them a curve is not read or deleted while it is being
        /// saved.
        /// </summary>
        private static object synchronizedObj = new Object();

        private static String RESOURCEFOLDER = "\\Resources\\";

        //服务器端路径
        private static String svrPath = ElecrocSvc.Instance.ServerRoot;

		/// <summary>
		/// A request without act gets an empty reply, and an unknown act writes nothing.
		/// ImportDigiCurve catches its own failures, so only exceptions from the other handlers
		/// reach the catch below.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
            try
            {
                String act = Request.Params.Get("act");
                if (null == act)
                {
                    return;
                }

                switch (act)
                {
                    case "addDigiCurve":  
                        String curveName = Request.Params.Get("curveName");
                        SaveDigiTable(curveName);
                        break; 
                    case "getDigiCurveList":
                        GetDigiCurveList();
                        break;
                    case "getDigiCurve":
                        GetDigiCurve();
                        break;
                    case "importDigiCurve":
                        ImportDigiCurve();
                        break;
                    case "exportDigiCurve":
                        ExportDigiCurve();
                        break;
                    case "removeDigiCurve":
                        RemoveDigiCurve();
                        break;
                    case "checkDigiCurveExists":
                        CheckDigiCurveExists();
                        break;
                    case "checkDigiCurveExistsEx":
                        CheckDigiCurveExistsEx();
                        break;
                    case "checkDigiLinearCurveExists":
                        CheckDigiLinearCurveExists();
                        break;
                    
                }
            }
            catch (Exception exp)
            {
                // ClearContent drops anything a handler already buffered, such as its leading "0",
                // so the client sees only the error lines.
                Response.ClearContent();
                Response.Output.WriteLine(ServerConst.RESPONSE_ERROR);
                Response.Output.WriteLine(exp.Message);
                Response.Output.WriteLine(exp.StackTrace);
            }
		}

		/// <summary>
		/// 保存同色曲线表
		/// </summary>
		/// <param name="curveName"></param>
		void SaveDigiTable(String curveName)
		{
			// The body is parsed before any path is built, so malformed XML throws and no file is
			// written. A null XmlResolver stops external references from being fetched.
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(Request.InputStream);

            // Example: curveName "Warm" becomes Warm.crv in the DigiCurve folder, and an existing
            // file of that name is overwritten.
            String filePath = CombineCurvePath(CurveConst.GetDigiCurveDir(), curveName + CurveConst.DIGITAL_CURVE_FILE_POSTFIX);
            lock (synchronizedObj)
            {
                using (XmlTextWriter writer = new XmlTextWriter(filePath, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    doc.WriteContentTo(writer);
                }
            }
            Response.Output.WriteLine(ServerConst.RESPONSE_OK);
		}

		void GetDigiCurve()
		{
            string curveName = Request.Params.Get("curveName");
            string curveType = Request.Params.Get("curveType");

            // curveName is used as given, extension included, which matches the names
            // GetDigiCurveList returns.
            String tablePath = CombineCurvePath(CurveConst.GetDigiCurveDir(), curveName);
			lock(synchronizedObj)
			{
                IOUtils.WriteTxtFileToStream(tablePath, Response.Output);
			}
		}

		
        /// <summary>
        /// Concatenates dir and name, then compares full paths case-insensitively. For example,
        /// "..\x.crv" resolves above dir, fails the prefix test and throws, and the caller's catch
        /// then reports the error.
        /// </summary>
        private static String CombineCurvePath(String dir, String name)
        {
            String path = dir + name;
            if (!Path.GetFullPath(path).StartsWith(Path.GetFullPath(dir), StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Illegal Argument Exception");
            }
            return path;
        }

		protected void GetDigiCurveList()
		{
            string dir = CurveConst.GetDigiCurveDir();
            String [] fileList = Directory.GetFiles(dir,"*.crv");
            String[] duvfileList = Directory.GetFiles(dir,"*.duv");

            // Writes the status line first, then one "name@time" line per file, with all .crv
            // files before all .duv files.
            Response.Output.WriteLine("0");

            foreach (String file in fileList)
            {
                FileInfo info = new FileInfo(file);
                Response.Output.WriteLine(info.Name + "@" + DateTimeUtils.FormatTime(info.LastWriteTime));
            }

            foreach(string file in duvfileList)
            {
                FileInfo info = new FileInfo(file);
                Response.Output.WriteLine(info.Name + "@" + DateTimeUtils.FormatTime(info.LastWriteTime));
            }
        }
        
        private void RemoveDigiCurve()
		{
            String curveType = Request.Params.Get("curveType");
            String curveName = Request.Params.Get("curveName");

            String dir = CurveConst.GetDigiCurveDir();
            
			// curveName must include its extension. File.Delete does nothing for a missing file,
			// so the reply is "0" either way.
			String path = CombineCurvePath(dir, curveName);
			
			lock(synchronizedObj)
			{
				File.Delete(path);
			}
            
            Response.Output.WriteLine("0");
        }

        protected void ImportDigiCurve()
        {
         
            string fileName = Request.Params.Get("fileName");
            string fileEx = Request.Params.Get("fileEx");
            // fileEx ".duv" picks .duv, and any other value, including none, picks .crv. The
            // extension is appended only when fileName lacks it, so "A" and "A.crv" both give
            // A.crv.
            string PostFix = fileEx == ".duv" ? CurveConst.DIGITAL_CURVE_DUV_FORMAT : CurveConst.DIGITAL_CURVE_FILE_POSTFIX;
            try
            {
                string fullpath = string.Empty;
                if (fileName.EndsWith(PostFix))
                {
                    fullpath = CombineCurvePath(CurveConst.GetDigiCurveDir(), fileName);
                }
                else
                {
                    fullpath = CombineCurvePath(CurveConst.GetDigiCurveDir(), fileName + PostFix);
                }

                Stream stream = Request.InputStream;
                FileStream file = null;
                // Create and Truncate both start from an empty file, so the upload replaces any
                // earlier content.
                if (!File.Exists(fullpath))
                {
                    file = new FileStream(fullpath, FileMode.Create);

                }
                else
                {
                    file = new FileStream(fullpath, FileMode.Truncate);
                }
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                file.Write(buffer, 0, buffer.Length);
                file.Flush();
                stream.Close();
                file.Close();
                Response.Write("0");
            }
            catch (Exception e)
            {
                // Failures are answered here with "Failed" and the message rather than the page's
                // "-1" format; success is a bare "0" with no line break.
                Response.Write("Failed\n");
                Response.Write(e.Message + "\r\n");
            }
        }

        protected void ExportDigiCurve()
        {
            String fileName = Request.Params.Get("fileName");
            string fullpath = CurveConst.GetDigiCurveDir();

            // Names already ending in .crv or .duv are used as given; any other name gets .crv
            // appended.
            if (fileName.EndsWith(CurveConst.DIGITAL_CURVE_FILE_POSTFIX) || fileName.EndsWith(CurveConst.DIGITAL_CURVE_DUV_FORMAT))
            {
                IOUtils.WriteTxtFileToStream(CombineCurvePath(fullpath, fileName), Response.Output);
            }
            else
            {
                IOUtils.WriteTxtFileToStream(CombineCurvePath(fullpath, fileName + CurveConst.DIGITAL_CURVE_FILE_POSTFIX), Response.Output);
            }
        }

        private void CheckDigiCurveExists()
        {
            // The "0" status line is written before IOUtils reads the request body and writes the
            // result.
            Response.Output.WriteLine("0");
            string dir = CurveConst.GetDigiCurveDir();
            IOUtils.CheckFileExists(dir, CurveConst.DIGITAL_CURVE_FILE_POSTFIX, Request.InputStream, Response.Output);
        }

        private void CheckDigiCurveExistsEx()
        {
            Response.Output.WriteLine("0");
            string dir = CurveConst.GetDigiCurveDir();
            IOUtils.CheckFileExistsEx(dir, Request.InputStream, Response.Output);
        }

        private void CheckDigiLinearCurveExists()
        {
            Response.Output.WriteLine("0");
            // Checks the DigiCalib folder with the .luv extension instead of the curve folder.
            string dir = CurveConst.GetDigiCalibDir();
            IOUtils.CheckFileExists(dir, CurveConst.DIGITAL_CALIB_FILE_POSTFIX, Request.InputStream, Response.Output);
        }   
    }
}
