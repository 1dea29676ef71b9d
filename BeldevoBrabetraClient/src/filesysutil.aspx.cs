/*
 * Serves an ASP.NET endpoint that chooses one file operation per request from the "act" parameter:
 * listing folders and files, checking paths, managing profile files and ICC profiles, and clearing
 * job preview files. Page_Load writes "0\n" first and then hands off to one private handler, which
 * adds its text or binary body to the same response. Any exception that reaches Page_Load replaces
 * the body with "-1\n" and the exception message. Handlers that call Response.ClearContent drop
 * the "0\n" prefix, so their bodies start with the payload itself. Paths built from request values
 * are passed through EnsureInsideDir, which throws if the resolved path leaves the expected root
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Xml;
using System.Text;

using Beldevo.Brabetra;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.Client.Common;
using Beldevo.Brabetra.JobSvc.TicketSvc;
using Beldevo.Brabetra.JobSvc;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// The page has no fields, so every request builds its state from request parameters and
    /// ElecrocSvc.Instance settings.
    /// </summary>
    public class filesysutil : System.Web.UI.Page
    {

        /// <summary>
        /// Without an "act" value the page returns an empty body. An "act" value that matches no
        /// branch returns only "0\n".
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            string act = this.Request.Params.Get("act");
            if (act == null)
            {
                return;
            }
            // The "0\n" success prefix is written before the handler runs, so the handler's output
            // follows it unless the handler clears the buffer.
            Response.Write("0\n");
            try
            {
                if (act == "mappath")
                {
                    MapPath();
                }
                else if (act == "listfile")
                {
                    GetFileList();                   
                }
                else if (act == "lsdir")
                {
                    string dir = Request.Params.Get("dir");
                    // Each branch creates its own VirtualDir, and ListFolder and ListFiles read
                    // from it within that request.
                    FILESYSMGRLib.VirtualDir virtualDir = new FILESYSMGRLib.VirtualDirClass();
                    ListFolder(virtualDir, dir);
                }
                else if (act == "lsfile")
                {
                    string dir = Request.Params.Get("dir");
                    FILESYSMGRLib.VirtualDir virtualDir = new FILESYSMGRLib.VirtualDirClass();
                    ListFiles(virtualDir, dir);
                }
                else if (act == "getallfiles")
                {
                    GetAllFiles();
                }
                else if (act == "profile")
                {
                    ProcessProfile();
                }
                else if (act == "removefile")
                {
                    RemoveFile();
                }
                else if (act == "tplpreview")
                {
                    ImposePreview();
                }
                else if (act == "upload")
                {
                    UploadProfile();
                }
                else if (act == "download")
                {
                    DownloadProfile();
                }
                else if (act == "download_bin")
                {
                    DownloadProfile2();
                }
                else if (act == "pathExists")
                {
                    PathExists();
                }
                else if (act == "netPathExists")
                {
                    NetPathExists();
                }
                else if (act == "localPathExists")
                {
                    LocalPathExists();
                }
                else if (act == "import")
                {
                    ImportIcc();
                }
                else if (act == "export")
                {
                    ExportIcc();
                }
                else if (act == "iccColorMode")
                {
                    GetIccColorMode();
                }
                else if (act == "checkIccExists")
                {
                    CheckIccExists();
                }
            }
            catch (Exception ex)
            {
                // ClearContent drops whatever the handler had buffered, including "0\n". Content
                // that was already flushed, for example by a download, cannot be taken back.
                Response.ClearContent();
                Response.Write("-1\n");
                Response.Write(ex.Message);
                Response.Flush();
            }
           
        }

        /// <summary>
        /// Writes the physical path that VirtualDir.MapFile returns for the "path" parameter, after
        /// the "0\n" prefix.
        /// </summary>
        private void MapPath()
        {
            string path = Request.Params.Get("path");
            FILESYSMGRLib.VirtualDir virtualDir = new FILESYSMGRLib.VirtualDirClass();
            string physicalPath = virtualDir.MapFile(path, "");
            Response.Write(physicalPath);
            Response.Flush();
        }

        private void PathExists()
        {
            string path = Request.Params.Get("path");
            // Removes the "XService\" segment from the application's physical path and appends the
            // request path, so the check runs against a folder beside that segment.
            string path1 = Request.PhysicalApplicationPath.Replace("XService\\", "") + path;
            DirectoryInfo dir = new DirectoryInfo(path1);
            // The prefix is cleared, so the whole body is "0" when the folder exists and "-1" when
            // it does not.
            Response.ClearContent();
            if (dir.Exists)
                Response.Write(0);
            else
                Response.Write(-1);
        }

        private void LocalPathExists()
        {
            string path = Request.Params.Get("localPath");            
            // This handler does not clear the prefix, so the body is "0\n0" or "0\n-1".
            if (Directory.Exists(path))
                Response.Write(0);
            else
                Response.Write(-1);
        }

        private void NetPathExists()
        {
            string path = Request.Params.Get("netPath");  
            FILESYSMGRLib.VirtualDir virtualDir = new FILESYSMGRLib.VirtualDirClass();
            // The body is only the value of VirtualDir.get_isDir written as text, with no "0\n"
            // prefix.
            Response.ClearContent();
            Response.Write(virtualDir.get_isDir(path));
        }

        /// <summary>
        /// 获取返回的文件列表
        /// </summary>
        private void GetFileList()
        {
            string type = Request.Params.Get("type");
            string dir = Request.Params.Get("dir");
            FILESYSMGRLib.VirtualDir virtualDir = new FILESYSMGRLib.VirtualDirClass();
            // "1" and "2" list folders only, each with its own VirtualDir.type value. Any other
            // value, including a missing "type", sets type 0 and lists folders followed by files.
            switch (type)
            {
                case "1":
                    virtualDir.type = 1;
                    ListFolder(virtualDir, dir);
                    break;
                case "2":
                    virtualDir.type = 2;
                    ListFolder(virtualDir, dir);
                    break;
                default:
                    virtualDir.type = 0;
                    ListFolder(virtualDir, dir);
                    ListFiles(virtualDir, dir);
                    break;
            }
        }

        /// <summary>
        /// Writes one line per folder from VirtualDir.get_FolderList. The "?" suffix lets the
        /// client tell folder lines apart from the "name|size|time" file lines.
        /// </summary>
        private void ListFolder(FILESYSMGRLib.VirtualDir virtualDir, string path)
        {
            FILESYSMGRLib.Collection foldList = virtualDir.get_FolderList(path);
            int i;
            for (i = 0; i < foldList.Count; i++)
            {
                Response.Write(foldList[i] + "?\n");
            }
        }

        /// <summary>
        /// Returns without writing anything when the folder has no files, so the request for file
        /// details is skipped.
        /// </summary>
        private void ListFiles(FILESYSMGRLib.VirtualDir virtualDir, string path)
        {
            FILESYSMGRLib.Collection fileList = virtualDir.get_FileList(path);
            if (fileList.Count == 0)
                return;
            // The path prefix is taken from the request's "dir" parameter, not from the path
            // argument. At every call in this page the two hold the same value.
            string url = Request.Params.Get("dir");
            string serverRootPath = ElecrocSvc.Instance.ServerRoot;
            // Keeps ServerRoot up to and including its last backslash. For "D:\a\b" this gives
            // "D:\a\". With no backslash, LastIndexOf returns -1, so the result is "".
            string iisRootPath = serverRootPath.Substring(0, serverRootPath.LastIndexOf("\\") + 1);
            // The first five characters of "dir" are always removed. If the next six characters
            // are "upload" in any case, the rest is placed under the parent of ServerRoot. For
            // example, "abcd/Upload/x" becomes "D:\a\Upload/x". A "dir" shorter than five
            // characters makes Substring throw, which ends in the "-1" reply.
            if (url.Length >= 11 && url.Substring(5, 6).ToLower().Equals("upload"))// 用户上传目录                
            {   
                // Because of the empty-string case described above, a ServerRoot with no backslash
                // lists no files for upload folders.
                if (iisRootPath == null || iisRootPath == "")
                    return;
                url = iisRootPath + url.Substring(5);
            }
            else
            {
                url = url.Substring(5);
            }
            // Builds one full path per file name, in VirtualDir's order, so the service returns
            // details for this folder only.
            string[] fls = new string[fileList.Count];
            for (int j = 0; j < fileList.Count; j++)
            {
                fls[j] = Path.Combine(url, fileList[j]);
            }

            string info;
            ListFileItems req = new ListFileItems();
            req.PathName = fls;
            // Sends the paths as a ListFileItems request and writes one line for each FileItemInfo
            // in the reply.
            foreach (FileItemInfo item in req.Request<RetListFileItems>().FileInfos)
            {
                info = item.FileName;
                info += '|';
                info += item.Size;
                info += '|';
                // The date fields are not zero-padded, so minute 5 prints as "5" and not "05".
                info += string.Format("{0}-{1}-{2} {3}:{4}", item.DateModified.Year, item.DateModified.Month, item.DateModified.Day, item.DateModified.Hour, item.DateModified.Minute);
                Response.Output.WriteLine(info);
            }
        }

        /// <summary>
        /// Maps "dir" the same way ListFiles does, but has no empty-root check. It asks the service
        /// for the file list instead of using VirtualDir, then writes the same "name|size|time"
        /// lines.
        /// </summary>
        private void GetAllFiles()
        {
            string url = Request.Params.Get("dir");
            string serverRootPath = ElecrocSvc.Instance.ServerRoot;
            string iisRootPath = serverRootPath.Substring(0, serverRootPath.LastIndexOf("\\") + 1);
            if (url.Length >= 11 && url.Substring(5, 6).ToLower().Equals("upload"))// 用户上传目录                
            {               
                url = iisRootPath + url.Substring(5);
            }
            else
            {
                url = url.Substring(5);
            }
            // ProcessService returns an object, and it is cast to a string array of paths. Any
            // other return type throws InvalidCastException.
            ListFiles req = new ListFiles(url);
            string[] fls = (string[])ElecrocSvc.Instance.ProcessService(req);
            string info;

            ListFileItems rt = new ListFileItems();
            rt.PathName = fls;
            foreach (FileItemInfo item in rt.Request<RetListFileItems>().FileInfos)
            {
                info = item.FileName;
                info += '|';
                info += item.Size;
                info += '|';
                info += string.Format("{0}-{1}-{2} {3}:{4}", item.DateModified.Year, item.DateModified.Month, item.DateModified.Day, item.DateModified.Hour, item.DateModified.Minute);
                Response.Output.WriteLine(info);
            }
        }

        /*获取可供下拉菜单选择的profile列表*/
        private void ProcessProfile()
        {
            // The profile folder is ServerRoot\Resources\profile\<dst>. Forward slashes are
            // accepted because EnsureInsideDir and DirectoryInfo resolve them to full paths.
            string dst = Request.Params.Get("dst");
            string type = Request.Params.Get("type");
            ElecrocSvc es = ElecrocSvc.Instance;
            string profileDir = es.ServerRoot + "/Resources/profile/" + dst;
            EnsureInsideDir(es.ServerRoot + "/Resources/profile/", profileDir);
            
            DirectoryInfo dir = new DirectoryInfo(profileDir);
            string postfix = "";
            // An unknown or missing "dst" leaves the postfix as "". Every name ends with "", so
            // the listings below then include every file.
            switch (dst)
            {
                case "trap":
                    postfix = ".tfc";
                    break;
                case "preflight":
                    postfix = ".ppp";
                    break;
                case "ftrapinkfile":
                    postfix = ".ink";
                    break;
                case "actionlist":
                    postfix = ".eal";
                    break;
                case "preflight_acc":
                    postfix = ".pfc";
                    break;
            }
            // "list" writes "name|modified time" for each matching file. "del" removes one file.
            // "listProfileSpot" reads separation names from each file. Any other "type" writes
            // nothing.
            if (type == "list")
            {
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    if (!file.Name.ToLower().EndsWith(postfix))
                    {
                        continue;
                    }
                    Response.Write(file.Name + "|" + DateTimeUtils.FormatTime(file.LastWriteTime) + "\n");
                }
            }
            else if (type == "del")
            {
                string fileName = Request.Params.Get("file");
                // The file name is checked against the profile folder before deletion, so a name
                // such as "..\x" throws "Invalid file path".
                EnsureInsideDir(dir.FullName, dir.FullName + "\\" + fileName);
                FileInfo file = new FileInfo(dir.FullName + "\\" + fileName);
                file.Delete();
            }
            else if (type == "listProfileSpot")
            {
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    if (!file.Name.ToLower().EndsWith(postfix))
                    {
                        continue;
                    }
                    // Each file is parsed on its own, so one bad file does not stop the loop, but
                    // its catch block clears everything written before it.
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(file.FullName);
                        // Indexing a list with no TrappingOrder element gives null, and the next
                        // call then throws NullReferenceException, which the catch below handles.
                        XmlElement trap = (XmlElement)doc.GetElementsByTagName("TrappingOrder")[0];

                        XmlNodeList ssList = trap.GetElementsByTagName("SeparationSpec");
                        StringBuilder sb = new StringBuilder();
                        sb.Append(file.Name).Append("|");
                        int k = 0;
                        foreach (XmlNode node in ssList)
                        {
                            k++;
                            XmlElement ss = (XmlElement)node;
                            sb.Append(ss.GetAttribute("Name"));
                            // The counter keeps a "|" off the end. With two specs named A and B,
                            // the line is "file|A|B", and with none it is "file|".
                            if (k < ssList.Count)
                                sb.Append("|");
                        }
                        Response.Output.WriteLine(sb.ToString());
                    }
                    catch (Exception ex)
                    {
                        // Clears the buffer, including the "0\n" prefix and lines already written,
                        // then writes -1 and the message before moving to the next file.
                        Response.ClearContent();
                        Response.Output.WriteLine(-1);
                        Response.Output.WriteLine(ex.Message);
                    }
                }
            }
            Response.Flush();
        }

        //获取icc colormode
        private void GetIccColorMode()
        {
            // Reads the request body one line at a time and treats each line as the path of one
            // ICC file. An empty body returns only "0\n".
            System.IO.StreamReader reader = new System.IO.StreamReader(Request.InputStream);
            List<string> temp = new List<string>();
            while (true)
            {
                string file = reader.ReadLine();
                if (file == null)
                    break;
                temp.Add(file);
            }
            parseIccColorMode(temp.ToArray());
            Response.Output.Flush();

        }

        // 检验是否存在icc
        private void CheckIccExists()
        {
            // Lists the .icc and .icm files, matched case-insensitively, in
            // ServerRoot\Resources\profile\icc\<type>, one name per line.
            string type = Request.Params.Get("type");

            ElecrocSvc es = ElecrocSvc.Instance;
            string profileDir = es.ServerRoot + "\\Resources\\profile" + "\\" + "icc" + "\\" + type;

            DirectoryInfo dir = new DirectoryInfo(profileDir);
            // If the folder does not exist, GetFiles throws DirectoryNotFoundException and the
            // page replies "-1".
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                if (file.Name.ToLower().EndsWith(".icc") || file.Name.ToLower().EndsWith(".icm"))
                {
                    Response.Write(file.Name + "\n");
                }
            }
            Response.Flush();
        }

        private void parseIccColorMode(string[] iccFiles)
        {
            // Returns without output for an empty list, so the response holds only the "0\n"
            // prefix.
            if (iccFiles.Length < 1)
                return;
           
            foreach (string iccFile in iccFiles)
            {
                // Each path must resolve inside the icc folder. The first path outside it throws,
                // and no later path is read.
                EnsureInsideDir(ElecrocSvc.Instance.ServerRoot + @"\Resources\profile\icc", iccFile);
                FileStream iccStream = new FileStream(iccFile, FileMode.Open);
                byte[] colorMode = new byte[8];
                // In the ICC header layout, bytes 16 to 19 hold the data colour space signature
                // and bytes 20 to 23 hold the connection space signature. Both are written as one
                // 8-character ASCII line.
                iccStream.Seek(16, SeekOrigin.Begin);
                iccStream.Read(colorMode, 0, 8);
                string o = new ASCIIEncoding().GetString(colorMode);
                Response.Output.WriteLine(o);
                iccStream.Close();
            }

        }

        private void ImposePreview()
        {
            // A missing or non-numeric "jobID" makes int.Parse throw, which results in the "-1"
            // reply.
            int jobID = int.Parse(Request.Params.Get("jobID"));
            string type = Request.Params.Get("type");
            // Gets the job's Surfaces\preview folder, creating it if needed. "remove" deletes
            // every file directly in it, "list" writes their names, and any other type writes
            // nothing.
            DirectoryInfo dirInfo = GetLocalTPLPath(jobID);
            FileInfo[] linkfiles = dirInfo.GetFiles();
            if (type == "remove")
            {
                foreach (FileInfo file in linkfiles)
                {
                    file.Delete();
                }
            }
            else if (type == "list")
            {
                foreach (FileInfo file in linkfiles)
                {
                    Response.Write(file.Name + "\n");
                }
            }
            Response.Flush();
        }

        /// <summary>
        /// Creates the job root, Surfaces and preview folders in that order if they are missing, so
        /// the returned folder always exists.
        /// </summary>
        private DirectoryInfo GetLocalTPLPath(int jobID)
        {
            string jobDir = new JobService(jobID).PathRoot;
            DirectoryInfo dir = new DirectoryInfo(jobDir);
            if (!dir.Exists)
            {
                Directory.CreateDirectory(jobDir);
            }

            // "Surfaces" is appended with no separator, so it names a subfolder of the job root
            // only when PathRoot ends with a separator.
            string surfaceDir = jobDir + "Surfaces";
            DirectoryInfo surDir = new DirectoryInfo(surfaceDir);
            if (!surDir.Exists)
            {
                Directory.CreateDirectory(surfaceDir);
            }

            string tplDir = surfaceDir + "\\" + "preview";
            DirectoryInfo tDir = new DirectoryInfo(tplDir);
            if (!tDir.Exists)
            {
                Directory.CreateDirectory(tplDir);
            }
            return tDir;
        }

        private void RemoveFile()
        {
            // GetValues returns every "filename" value. With none it returns null, and the foreach
            // throws, which gives the "-1" reply.
            string[] strs = Request.Params.GetValues("filename");
            string rootPath = ElecrocSvc.Instance.JobRoot;
            foreach (string str in strs)
            {
                // Each name is checked before its deletion. A name that fails stops the loop, and
                // files deleted before it stay deleted.
                EnsureInsideDir(rootPath, rootPath + "\\" + str);
                FileInfo file = new FileInfo(rootPath + "\\" + str);
                // FileInfo.Delete does not throw when the file is missing, so unknown names are
                // passed over without an error.
                file.Delete();
            }
        }

        private void UploadProfile()
        {
            // Stores the request body as a profile in the folder returned by GetProfilePath, using
            // the "filename" parameter as the name.
            string profileName = Request.Params.Get("filename");
            string dstPath = GetProfilePath();

            Stream sourceStream = Request.InputStream;
            Stream destStream = null;

            bool hasProfile = false;
            DirectoryInfo dirInfo = new DirectoryInfo(dstPath);
            // Looks for an existing file whose name matches without regard to case, so a re-upload
            // overwrites that file and keeps its existing spelling.
            FileInfo[] profileFile = dirInfo.GetFiles();
            foreach (FileInfo fileInfo in profileFile)
            {
                // A missing "filename" makes ToLower throw NullReferenceException here if the
                // folder has any files.
                if (fileInfo.Name.ToLower().Equals(profileName.ToLower()))
                {
                    destStream = new FileStream(fileInfo.FullName, FileMode.Create);
                    hasProfile = true;
                    break;
                }
            }

            // New names are checked against the profile folder first. The matched branch needs no
            // check because its path comes from that folder's own listing.
            if (!hasProfile || destStream == null)
            {
                EnsureInsideDir(dstPath, dstPath + profileName);
                destStream = new FileStream(dstPath + profileName, FileMode.Create);
            }

            byte[] buffer = new byte[4096];
            int readCount;
            try
            {
                while ((readCount = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destStream.Write(buffer, 0, readCount);
                }
            }
            catch (Exception ex)
            {
                // Read and write errors are rethrown as ExceptionBase with code -1, and Page_Load
                // turns them into the "-1" reply.
                throw ExceptionBase.Instance(-1, ex.Message);
            }
            finally
            {
                // Both streams are closed whether or not the copy succeeded. A file cut short by
                // an error is left as it is.
                sourceStream.Close();
                destStream.Flush();
                destStream.Close();
            }
        }

        private void DownloadProfile()
        {
            // Clears the "0\n" prefix so the body is the raw profile bytes, or just "-1\n" when
            // the file is missing.
            Response.ClearContent();
            string profileName = Request.Params.Get("filename");
            string path = GetProfilePath();
            EnsureInsideDir(path, path + profileName);
            // GetProfilePath ends with a backslash, so the existence check uses a path with a
            // doubled separator, which still resolves to the same file that is opened below.
            FileInfo f = new FileInfo(path + @"\" + profileName);
            if (!f.Exists)
            {
                Response.Write("-1\n");
                return;
            }
            
            // The file is streamed in 2048-byte blocks straight to the output stream.
            Stream source = new FileStream(path + profileName, FileMode.Open);            
            byte[] buffer = new byte[2048];
            try
            {
                while (true)
                {
                    int readCount = source.Read(buffer, 0, buffer.Length);
                    if (readCount <= 0)
                    {
                        break;
                    }
                    
                    Response.OutputStream.Write(buffer, 0, readCount);
                } 
            }
            catch (Exception ex)
            {
                throw ExceptionBase.Instance(-1, ex.Message);
            }
            finally
            {
                Response.OutputStream.Flush();
                source.Close();
               
            }
        }

        /// <summary>
        /// Works the same as DownloadProfile, except that the buffer is not cleared. The file bytes
        /// follow the "0\n" prefix, and a missing file gives "0\n-1\n".
        /// </summary>
        private void DownloadProfile2()
        {            
            string profileName = Request.Params.Get("filename");
            string path = GetProfilePath();
            EnsureInsideDir(path, path + profileName);
            FileInfo f = new FileInfo(path + @"\" + profileName);
            if (!f.Exists)
            {
                Response.Write("-1\n");
                return;
            }

            Stream source = new FileStream(path + profileName, FileMode.Open);
            byte[] buffer = new byte[2048];
            try
            {
                while (true)
                {
                    int readCount = source.Read(buffer, 0, buffer.Length);
                    if (readCount <= 0)
                    {
                        break;
                    }

                    Response.OutputStream.Write(buffer, 0, readCount);
                }
            }
            catch (Exception ex)
            {
                throw ExceptionBase.Instance(-1, ex.Message);
            }
            finally
            {
                Response.OutputStream.Flush();
                source.Close();

            }
        }

        /// <summary>
        /// Builds ServerRoot\Resources\profile\&lt;type&gt;\ with a trailing backslash, so callers
        /// can append a file name directly. Each folder is created if it is missing.
        /// </summary>
        private string GetProfilePath()
        {
            string root = ElecrocSvc.Instance.ServerRoot;
            root += @"\Resources\";

            root += @"profile\";
            DirectoryInfo dirInfo = new DirectoryInfo(root);
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }

            string profileRoot = root;
            root += Request.Params.Get("type");
            root += @"\";
            // Rejects a "type" value that resolves outside the profile root, such as "..", before
            // that folder can be created.
            EnsureInsideDir(profileRoot, root);
            dirInfo = new DirectoryInfo(root);
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }
            return root;
        }

        private void ImportIcc()
        {
            string fileName = Request.Params.Get("fileName");
            string iccType = Request.Params.Get("type");
            // Writes the request body to icc\<type>\<fileName>. The check below uses the icc
            // folder as its root, so any "type" subfolder under it is accepted.
            string destPath = ElecrocSvc.Instance.ServerRoot + @"\Resources\profile" + @"\icc" + @"\" + iccType + @"\" + fileName;
            EnsureInsideDir(ElecrocSvc.Instance.ServerRoot + @"\Resources\profile" + @"\icc", destPath);
            IOUtils.WriteDataFromStream(Request.InputStream, destPath);
        }

        private static void EnsureInsideDir(string baseDir, string path)
        {
            // Both paths are made absolute and normalised. The base gets exactly one trailing
            // separator, so a sibling such as "profile2" does not match a base of "profile".
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // A path passes if it starts with the base, ignoring case, or if it names the base
            // folder itself. For example, base "D:\r\profile" with path "D:\r\profile\..\x"
            // resolves to "D:\r\x" and throws.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
                && !(fullPath + Path.DirectorySeparatorChar).Equals(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Invalid file path");
            }
        }

        private void ExportIcc()
        {
            Response.ClearContent();
            string fileName = Request.Params.Get("iccName");
            string path = Request.Params.Get("path");

            // "path" is joined to "iccName" with no separator, so it must carry its own trailing
            // backslash. For example, "x\" and "a.icc" give profile\x\a.icc.
            string srcpath = ElecrocSvc.Instance.ServerRoot + @"\Resources\profile" + @"\" + path + fileName;
            EnsureInsideDir(ElecrocSvc.Instance.ServerRoot + @"\Resources\profile", srcpath);
            IOUtils.WriteFileToStream(srcpath, Response.OutputStream);
        }



        private void outputLinkFile(FileInfo[] fls, string path, string dst, string colorMode)
        {

            // Characters 4 to 6 of "dst" are compared with header bytes 16 to 18. For example, dst
            // "abcdRGBx" gives "RGB". A "dst" shorter than seven characters throws.
            string sub = dst.Substring(4, 3);
            foreach (FileInfo fileInfo in fls)
            {
                FileStream fileStream = new FileStream(path + "\\" + fileInfo.Name, FileMode.Open);
                byte[] temp = new byte[24];                
                fileStream.Read(temp, 0, 24);

                // Header bytes 12 to 15 hold the ICC profile class. Only files whose class reads
                // "link" are compared further.
                char type1 = (char)temp[12];
                char type2 = (char)temp[13];
                char type3 = (char)temp[14];
                char type4 = (char)temp[15];
                if (type1 == 'l' && type2 == 'i' && type3 == 'n' && type4 == 'k')
                {
                    // "colorMode" must have at least four bytes, because bytes 0 to 3 are compared
                    // with header bytes 20 to 23. A shorter value throws IndexOutOfRangeException.
                    byte[] colors = Encoding.Default.GetBytes(colorMode.ToUpper());
                    byte[] color = Encoding.Default.GetBytes(sub.ToUpper());

                    // Writes "name|modified time" only when both the colour space and the
                    // connection space prefixes match.
                    if (color[0] == temp[16] && color[1] == temp[17] && color[2] == temp[18] && colors[0] == temp[20] && colors[1] == temp[21] && colors[2] == temp[22] && colors[3] == temp[23])
                    {
                        Response.Write(fileInfo.Name + "|" + DateTimeUtils.FormatTime(fileInfo.LastWriteTime) + "\n");
                    }
                }
                fileStream.Close();
            }
        }

        /// <summary>
        /// Subscribes Page_Load before base.OnInit runs, so the handler is in place before the page
        /// raises Load.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Without this subscription Page_Load would never run, and every request would get an
        /// empty response.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
