/*
 * Serves a line-based file-system protocol over HTTP. The act query parameter picks an operation,
 * logical paths from the request are mapped onto server folders, and each reply starts with a
 * status line: 0 for success or -1 for failure, followed by any data. Every path parameter passes
 * through GetPath, which rejects "..", routes the first path segment to the server setup folder,
 * the upload location or the job folder, and returns null otherwise so the operation answers -1.
 * Folder metadata lives in a _dir.ini per folder, with a section named after the last path
 * segment; GetMetadata and SetMetadata read and rewrite it, and List hides it. The roots are read
 * from the registry once, in the static constructor, and are shared by all requests.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using Beldevo.Brabetra;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.Client.Common;
using Microsoft.Win32;
using Beldevo.Brabetra.DBSvc;

namespace Beldevo.Brabetra.Client
{
    public class RemoteFS : System.Web.UI.Page
    {
        /// <summary>
        /// Runs once per application domain, before the class is first used. Server_SetupDir gives
        /// serverPath by appending \SERVER, Server names the host used for UNC upload paths, and
        /// JobPath is the job root.
        /// </summary>
        static RemoteFS()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Elecroc");
            string s = (string)key.GetValue("Server_SetupDir");
            serverName = (string)key.GetValue("Server");
            serverPath = s + "\\SERVER";
            uploadPath = s;
            jobPath = (string)key.GetValue("JobPath");
            key.Close();
        }
        static readonly string serverPath;
        static readonly string uploadPath;
        static readonly string jobPath;
        static readonly string serverName;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Without act the page writes nothing and the body stays empty.
            string act = Request.Params.Get("act");
            if (act == null)
                return;
            try
            {
                // Unknown act values throw, so the client gets the generic -1 error reply below.
                if (act == "mkdir")
                    MakeDir();
                else if (act == "exists")
                    Exists();
                else if (act == "list")
                    List();
                else if (act == "upload")
                    UploadFile();
                else if (act == "download")
                    DownloadFile();
                else if (act == "delete")
                    Delete();
                else if (act == "move")
                    Move();
                else if (act == "copyfile")
                    CopyFile();
                else if (act == "getmetadata")
                    GetMetadata();
                else if (act == "setmetadata")
                    SetMetadata();
                else
                    throw new Exception("Illegal Argument Exception");
            }
            catch (ExceptionBase ex)
            {
                // ClearContent drops whatever status or data the operation had buffered but not
                // yet flushed, so the error stands alone; ExceptionBase formats its own reply.
                Response.ClearContent();
                ex.WriteTo(Response.Output);
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                // Generic failures reply -1, then the message line, then the stack trace.
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex.Message);
                Response.Output.Write(ex.StackTrace);
            }

        }

        string GetPath()
        {
            return GetPath("path");
        }


        /// <summary>
        /// Maps a request parameter to a physical path by its first segment, compared
        /// case-insensitively, while the rest keeps the case it was sent in. For example,
        /// Template\a.tpl matches "template" and becomes serverPath\Template\a.tpl. Null means the
        /// parameter is missing, contains "..", or has an unknown prefix.
        /// </summary>
        string GetPath(string paramName)
        {
            string path = Request.Params.Get(paramName);

            if (CheckPath(path) == false)
                return null;
            string lowpath = path.ToLower();
            // These shared folders all sit under serverPath, and the logical segment stays as the
            // first folder name.
            if (lowpath.StartsWith("plan") ||
                lowpath.StartsWith("template") ||
                lowpath.StartsWith("ganging") ||
                lowpath.StartsWith("sysdata") ||
                lowpath.StartsWith("update"))
                return serverPath + "\\" + path;

            if (lowpath.StartsWith("upload"))
            {
                if (!ElecrocSvc.Instance.IsLocal)
                    return "\\\\" + serverName + "\\" + path;
                return ElecrocSvc.Instance.ServerSetup + "\\" + path;
            }

            // The leading segment is cut at the first backslash and replaced by jobPath, so
            // jobs\A\b.pdf becomes jobPath\A\b.pdf.
            if (lowpath.StartsWith("jobs"))
                return jobPath + path.Substring(path.IndexOf(@"\"));
            return null;
        }

        /// <summary>
        /// A directory keeps its metadata in its own _dir.ini; a file uses the _dir.ini of its
        /// parent folder. Returns null when the path is neither a file nor a directory, or when a
        /// file path has no backslash.
        /// </summary>
        string GetMetadataFilePath(string path)
        {
            string inifile = null;
            if (Directory.Exists(path))
            {
                inifile = path + "\\_dir.ini";
            }
            else if (File.Exists(path))
            {
                int index = path.LastIndexOf('\\');
                if (index != -1)
                {
                    string dir = path.Substring(0, index);
                    inifile = dir + "\\_dir.ini";
                }
            }
            return inifile;
        }

        /// <summary>
        /// Rejects null and any path with ".." anywhere in it. This includes names such as a..b,
        /// not only parent references.
        /// </summary>
        bool CheckPath(string path)
        {
            if (path == null)
                return false;
            if (path.IndexOf("..") != -1)
                return false;
            return true;
        }
        /// <summary>
        /// DirectoryInfo.Create also makes missing parent folders, and an existing folder still
        /// answers 0.
        /// </summary>
        void MakeDir()
        {
            string path = GetPath();
            if( path == null)
            {
                Response.Output.WriteLine("-1");
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(path);

            if (dir.Exists == false)
                dir.Create();
            Response.Output.WriteLine(0);
        }

        /// <summary>
        /// Writes the raw request body to the mapped file. Answers -1 without writing when the path
        /// is unmapped or names an existing folder.
        /// </summary>
        void UploadFile()
        {
            string path = GetPath();
            if (path == null)
            {
                Request.InputStream.Close();
                Response.Output.WriteLine("-1");
                return;
            }
            if (Directory.Exists(path))
            {
                Request.InputStream.Close();
                Response.Output.WriteLine("-1");
                return;
            }
            // OpenOrCreate keeps an existing file's bytes, which is why the length is trimmed
            // after copying.
            FileStream stream = new FileStream(path, FileMode.OpenOrCreate);

            byte[] buf = new byte[1024];
            int len = 0;
            int ret = 0;
            while ((ret = Request.InputStream.Read(buf, 0, buf.Length)) > 0)
            {
                stream.Write(buf, 0, ret);
                len += ret;
            }
            // Removes leftovers of a longer existing file. Overwriting a 5000-byte file with a
            // 3000-byte upload leaves len at 3000, and SetLength cuts the last 2000 old bytes.
            stream.SetLength(len);
            stream.Close();

            Response.Output.WriteLine("0");
        }


        /// <summary>
        /// Sends 0 and CRLF, then the file bytes. A missing file or unmapped path answers -1 with
        /// no data.
        /// </summary>
        void DownloadFile()
        {
            string path = GetPath();
            if(path == null)
            {
                Response.Output.WriteLine("-1");
                return;
            }

            if (File.Exists(path))
            {
                Response.Output.Write(new char[] { '0', '\r', '\n' });
                // Flushing puts the status line into the response before the file content that
                // WriteFile adds.
                Response.Output.Flush();
                Response.WriteFile(path);
                return;
            }
            Response.Output.WriteLine("-1");
        }

        /// <summary>
        /// Replies 0, then the section for this entry from the matching _dir.ini. With no ini file
        /// the reply is only an empty [name] header; with an ini file lacking that section, nothing
        /// follows the 0.
        /// </summary>
        void GetMetadata()
        {
            string filepath = GetPath();
            if (filepath == null)
            {
                Response.Output.WriteLine("-1");
                return;
            }

            string inifile = GetMetadataFilePath(filepath);
            // The section name is the text after the last backslash, so plan\A\x.pdf gives x.pdf;
            // with no backslash, index is -1 and the whole path is used.
            int index = filepath.LastIndexOf('\\');
            string sectionName = filepath.Substring(index + 1);
            Response.Output.WriteLine("0");
            if (File.Exists(inifile))
            {
                INIFileAccessor ini = new INIFileAccessor(new StreamReader(inifile));

                INIFileAccessor.Section section = ini.GetSection(sectionName);
                if (section != null)
                {
                    section.SaveToStream(Response.Output);
                    Response.Output.Flush();
                }
            }
            else
            {
                Response.Output.WriteLine("[" + sectionName + "]");
            }

        }

        /// <summary>
        /// Replaces one section of the _dir.ini with the section of the same name posted as INI
        /// text in the request body, creating the file when it is absent.
        /// </summary>
        void SetMetadata()
        {
            string filepath = GetPath();
            if (filepath == null)
            {
                Response.Output.WriteLine("-1");
                return;
            }
            string inifile = GetMetadataFilePath(filepath);
            int index = filepath.LastIndexOf('\\');
            string sectionName = filepath.Substring(index + 1);

            // The 0 is written before any file work. If a later step throws, Page_Load clears it
            // and sends the error instead.
            Response.Output.WriteLine("0");

            INIFileAccessor newini = new INIFileAccessor(new StreamReader(Request.InputStream));
            INIFileAccessor ini = null;
            // The old file is handed to INIFileAccessor before the writer below opens it, because
            // StreamWriter truncates its target.
            if (File.Exists(inifile))
                ini = new INIFileAccessor(new StreamReader(inifile));
            else
                ini = new INIFileAccessor();

            using (StreamWriter writer = new StreamWriter(inifile))
            {
                // The old section is removed and the rest written first, then the posted section
                // is appended, so an edited section moves to the end. A body without that section
                // simply deletes it.
                ini.Remove(sectionName);
                ini.SaveToStream(writer);
                INIFileAccessor.Section section = newini.GetSection(sectionName);
                if (section != null)
                {
                    section.SaveToStream(writer);
                }
            }

        }
        /// <summary>
        /// Used by List to order files oldest first by last write time.
        /// </summary>
        static int CompareFileByTime(FileInfo file1, FileInfo file2)
        {
            DateTime t1 = file1.LastWriteTime;
            DateTime t2 = file2.LastWriteTime;
            return DateTime.Compare(t1, t2);
        }
        /// <summary>
        /// Replies 0, then INI text: [Dirs] with Number and Dir0..DirN-1, then [Files] with File0..
        /// and Number. A dir or file value of 1, or none, includes that section; any other value
        /// omits it. The pattern parameter filters names with a wildcard such as *.pdf.
        /// </summary>
        void List()
        {
            string type = Request.Params.Get("type");


            string path = GetPath();
            if (path == null)
            {
                Response.Output.WriteLine("-1");
                return;
            }
            StringBuilder str = new StringBuilder();

            DirectoryInfo dir = new DirectoryInfo(path);

            // A missing folder makes an imposer listing fail with -1; any other type creates the
            // folder and lists it empty.
            if (dir.Exists == false)
                if (type == "imposer")
                {
                    Response.Output.WriteLine(-1);
                    return;
                }
                else
                    dir.Create();

            string optdir = Request.Params.Get("dir");
            if (optdir == null || optdir == "1")
            {
                str.Append("[Dirs]\n");
                DirectoryInfo[] subdirs = dir.GetDirectories();
                str.Append("Number=" + subdirs.Length + "\n");
                for (int i = 0; i < subdirs.Length; i++)
                {
                    str.Append("Dir" + i + "=" + subdirs[i].Name + "\n");
                }
            }

            string optfile = Request.Params.Get("file");
            if (optfile == null || optfile == "1")
            {
                str.Append("[Files]\n");
                string pattern = Request.Params.Get("pattern");
                FileInfo[] files = (pattern == null) ? dir.GetFiles() : dir.GetFiles(pattern);

                // Sorting before numbering makes File0 the oldest file.
                Array.Sort(files, CompareFileByTime);
                DataTable dt = null;
                if (type == "imposer")
                {
                    // Imposer listings keep only files registered in ImpTmpl for this folder. The
                    // stored location ends in a backslash, so path plus "\" is compared, with
                    // single quotes doubled for the SQL literal.
                    string SQLAccess = "select TemplateFileName from ImpTmpl where TemplateFileLocation=N'" + path.Replace("'", "''") + "\\'";
                    AccessDB accessdb = AccessDB.CreateInstance();
                    DataSet ds = new DataSet();
                    accessdb.FillDataSet(ds, "tpl", SQLAccess);
                    dt = ds.Tables[0];
                }
                int number = 0;
                foreach (FileInfo file in files)
                {
                    // The metadata file is neither listed nor counted.
                    if (file.Name == "_dir.ini")
                        continue;
                    if (type == "imposer")
                    {
                        if (dbexist(file.Name, dt))
                        {
                            str.Append("File" + number + "=" + file.Name + "\n");
                            number = number + 1;
                        }
                    }
                    else
                    {
                        str.Append("File" + number + "=" + file.Name + "\n");
                        number = number + 1;
                    }
                }
                // Number comes after the entries because filtering decides the count. With a,
                // _dir.ini and b on disk, this section reads File0=a, File1=b, Number=2.
                str.Append("Number=" + number + "\n");
            }
            Response.Output.WriteLine(0);
            Response.Output.Write(str.ToString());
        }

        /// <summary>
        /// Scans the first column linearly, trimming each value and comparing it case-sensitively
        /// to the file name; List calls it once per file.
        /// </summary>
        private bool dbexist(string file, DataTable dt)
        {
            int n = dt.Rows.Count;
            for (int j = 0; j < n; j++)
            {
                if (dt.Rows[j][0].ToString().Trim() == file)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Directories are removed with all their contents. A path that is neither a file nor a
        /// directory still answers 0, so deleting something already gone counts as success.
        /// </summary>
        void Delete()
        {
            string path = GetPath();
            if (path == null)
            {
                Response.Output.WriteLine("-1");
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo file = new FileInfo(path);
            if (dir.Exists)
            {
                dir.Delete(true);
                Response.Output.WriteLine("0");
                return;
            }
            else if (file.Exists)
            {
                file.Delete();
                Response.Output.WriteLine("0");
                return;
            }


            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Both paths are mapped separately, so a move may cross roots such as upload to jobs.
        /// Answers -1 if either path is unmapped, the target already exists as a file or folder, or
        /// the source is missing.
        /// </summary>
        void Move()
        {
            string path = GetPath();
            string destpath = GetPath("destpath");
            if (path == null || destpath == null)
            {
                Response.Output.WriteLine("-1");
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo file = new FileInfo(path);

            DirectoryInfo targetdir = new DirectoryInfo(destpath);
            FileInfo targetfile = new FileInfo(destpath);
            if (targetdir.Exists || targetfile.Exists)
            {
                Response.Output.WriteLine("-1");
                return;
            }

            if (dir.Exists)
            {
                dir.MoveTo(destpath);
                Response.Output.WriteLine("0");
                return;
            }
            else if (file.Exists)
            {
                file.MoveTo(destpath);
                Response.Output.WriteLine("0");
                return;
            }


            Response.Output.WriteLine("-1");
        }

        /// <summary>
        /// Answers 0 then true or false; -1 appears only when the path cannot be mapped.
        /// </summary>
        void Exists()
        {
            string path = GetPath();
            if (path == null)
            {
                Response.Output.WriteLine("-1");
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo file = new FileInfo(path);

            if (dir.Exists)
            {
                Response.Output.WriteLine(0);
                Response.Output.WriteLine("true");

                return;
            }
            if (file.Exists)
            {
                Response.Output.WriteLine(0);
                Response.Output.WriteLine("true");

                return;
            }

            Response.Output.WriteLine(0);
            Response.Output.WriteLine("false");
        }

        /// <summary>
        /// Copies a single file, never a folder; a missing source answers -1.
        /// </summary>
        void CopyFile()
        {
            string path = GetPath();
            string destpath = GetPath("destpath");
            if (path == null || destpath == null)
            {
                Response.Output.WriteLine("-1");
                return;
            }

            FileInfo srcFile = new FileInfo(path);

            if (srcFile.Exists == false)
            {
                Response.Output.WriteLine("-1");
                return;
            }

            FileInfo dstFile = new FileInfo(destpath);
            DirectoryInfo dstDir = dstFile.Directory;
            if (dstFile.Exists)
            {
                string option = Request.Params.Get("overwrite");
                // overwrite=true always replaces the target, and overwrite=newer replaces it only
                // when the source was written later. Otherwise the existing target is kept and the
                // reply is still 0.
                if (option == "true" || (option == "newer" && srcFile.LastWriteTime > dstFile.LastWriteTime))
                {
                    dstFile.Delete();
                }
                else
                {
                    Response.Output.WriteLine("0");
                    return;
                }
            }
            else if (!dstDir.Exists)
            {
                dstDir.Create();
            }
            srcFile.CopyTo(dstFile.FullName);
            Response.Output.WriteLine("0");
        }
    }
}
