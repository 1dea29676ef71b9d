using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.Win32;

namespace Beldevo.Brabetra
{
    /// <summary>
    /// A task that the server runs for the web service: ElecrocSvc.ProcessService hands it over
    /// and returns what Process returns.
    /// </summary>
    public interface IServiceTask
    {
        object Process();
    }

    /// <summary>
    /// The workflow server as the web service sees it: its folders, read from the registry key
    /// HKLM\SOFTWARE\Beldevo\Elecroc (Server_SetupDir, JobPath, Server), and the tasks it runs.
    /// </summary>
    public class ElecrocSvc : ISystemPath
    {
        private static ElecrocSvc _instance;
        private static readonly object _sync = new object();

        public static ElecrocSvc Instance
        {
            get
            {
                lock (_sync)
                {
                    if (_instance == null)
                        _instance = new ElecrocSvc();
                    return _instance;
                }
            }
        }

        private readonly string _serverSetup;
        private readonly string _jobRoot;
        private readonly bool _isLocal;
        private readonly GarbageCollection _gc = new GarbageCollection();

        private ElecrocSvc()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Elecroc"))
            {
                if (key == null)
                    throw new InvalidOperationException(@"No registry key HKLM\SOFTWARE\Beldevo\Elecroc");
                _serverSetup = ((string)key.GetValue("Server_SetupDir", "")).TrimEnd('\\', '/');
                _jobRoot = ((string)key.GetValue("JobPath", _serverSetup + @"\Jobs")).TrimEnd('\\', '/');
                _isLocal = IsThisMachine((string)key.GetValue("Server", ""));
            }
        }

        private static bool IsThisMachine(string server)
        {
            IPAddress ip;
            if (string.IsNullOrEmpty(server) || server == "." || server.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                || server.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return true;
            return IPAddress.TryParse(server, out ip) && IPAddress.IsLoopback(ip);
        }

        /// <summary>The server's setup folder (Server_SetupDir): Jobs, Upload and SERVER are in it.</summary>
        public string ServerSetup
        {
            get { return _serverSetup; }
        }

        /// <summary>The server's own folder, ServerSetup\SERVER: Resources, Sysdata, marks...</summary>
        public string ServerRoot
        {
            get { return _serverSetup + @"\SERVER"; }
        }

        /// <summary>The folder of the jobs (JobPath): one folder per job, named by its ID in hex.</summary>
        public string JobRoot
        {
            get { return _jobRoot; }
        }

        /// <summary>The folder of the clients' uploads, one folder per user.</summary>
        public string UploadRoot
        {
            get { return _serverSetup + @"\Upload"; }
        }

        /// <summary>The folder of the jobs' shortcuts (name.lnk), one per job name.</summary>
        public string JobAlias
        {
            get { return _serverSetup + @"\JobAlias"; }
        }

        /// <summary>True when the server named by the registry is this machine.</summary>
        public bool IsLocal
        {
            get { return _isLocal; }
        }

        public GarbageCollection gc
        {
            get { return _gc; }
        }

        public string UploadPath(string user)
        {
            return UploadRoot + @"\" + user + @"\";
        }

        public object ProcessService(object task)
        {
            IServiceTask svc = task as IServiceTask;
            if (svc == null)
                throw new ArgumentException("Not a server task: " + (task == null ? "null" : task.GetType().FullName));
            return svc.Process();
        }

        /// <summary>The server's events after the given event ID.</summary>
        public Beldevo.Brabetra.JobSys.QueuedEvent[] FetchEvents(int eventID)
        {
            return Beldevo.Brabetra.JobSys.EventQueue.Fetch(eventID);
        }

        /// <summary>The folder of a job, ending in a backslash.</summary>
        public static string JobPath(int jobID)
        {
            return Instance.JobRoot + @"\" + jobID.ToString("X8") + @"\";
        }

        string ISystemPath.JobPath(int jobID)
        {
            return JobPath(jobID);
        }

        /// <summary>A job's layouts (Layout_{node}.xml) are in its folder.</summary>
        string ISystemPath.JobLayoutPath(int jobID)
        {
            return JobPath(jobID);
        }

        /// <summary>The shortcut of a job name, without its ".lnk".</summary>
        public static string JobAliasPath(string name)
        {
            return Instance.JobAlias + @"\" + name;
        }

        /// <summary>
        /// True when path lies inside one of the folders (full paths compared, so ".." segments
        /// cannot leave them); a path that a client names is kept to the folders it may reach.
        /// </summary>
        public static bool IsInside(string path, params string[] folders)
        {
            string full = Path.GetFullPath(path);
            foreach (string folder in folders)
            {
                string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || string.Equals(full + Path.DirectorySeparatorChar, root, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Deletes folders and files that the pages have given up, out of the request's way.
    /// </summary>
    public class GarbageCollection
    {
        public void AddDirectory2RecycleList(List<string> dirs)
        {
            Recycle(dirs, true);
        }

        public void AddFiles2RecycleList(List<string> files)
        {
            Recycle(files, false);
        }

        private static void Recycle(List<string> paths, bool dirs)
        {
            string[] list = paths.ToArray();
            System.Threading.ThreadPool.QueueUserWorkItem(s =>
            {
                foreach (string path in list)
                {
                    try
                    {
                        if (dirs && Directory.Exists(path))
                            Directory.Delete(path, true);
                        else if (!dirs && File.Exists(path))
                            File.Delete(path);
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            });
        }
    }
}
