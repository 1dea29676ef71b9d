// Stand-in for FILESYSMGRLib, the server's COM library that maps the client's folder names to the
// server's folders and lists them (VirtualDir), and reads the job tree a process ran in
// (JTPTree). There is no COM here: the folders are those of this machine, under the registry's
// HKLM\SOFTWARE\Beldevo\Elecroc Server_SetupDir and JobPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;

namespace FILESYSMGRLib
{
    /// <summary>A list of names, counted from 0.</summary>
    public class Collection
    {
        private readonly List<string> _items;

        internal Collection(IEnumerable<string> items)
        {
            _items = items.ToList();
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public string this[int index]
        {
            get { return _items[index]; }
        }
    }

    public interface VirtualDir
    {
        /// <summary>The kind of folders the client lists (0 all, 1 and 2 its own choices); every
        /// kind lists the same folders here.</summary>
        int type { get; set; }

        /// <summary>The server's path of a client folder name.</summary>
        string MapFile(string path, string baseDir);

        /// <summary>True when the path is a folder.</summary>
        bool get_isDir(string path);

        /// <summary>The names of the folders in the client's folder.</summary>
        Collection get_FolderList(string path);

        /// <summary>The names of the files in the client's folder.</summary>
        Collection get_FileList(string path);
    }

    /// <summary>
    /// A client's folder name is a root tag of five characters and a path, as filesysutil reads
    /// it: a path that starts with "Upload" lies in the server's setup folder, any other is the
    /// server's own path.
    /// </summary>
    public class VirtualDirClass : VirtualDir
    {
        private const int RootTagLength = 5;

        public int type { get; set; }

        public string MapFile(string path, string baseDir)
        {
            if (path == null || path.Length < RootTagLength)
                throw new ArgumentException("Not a folder name of the client: " + path);
            string rest = path.Substring(RootTagLength);
            if (rest.StartsWith("upload", StringComparison.OrdinalIgnoreCase))
                return Setting("Server_SetupDir").TrimEnd('\\', '/') + "\\" + rest;
            if (!string.IsNullOrEmpty(baseDir) && !IsRooted(rest))
                return baseDir.TrimEnd('\\', '/') + "\\" + rest;
            return rest;
        }

        public bool get_isDir(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(path);
        }

        public Collection get_FolderList(string path)
        {
            string dir = MapFile(path, "");
            return new Collection(Directory.Exists(dir)
                ? Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                : Enumerable.Empty<string>());
        }

        public Collection get_FileList(string path)
        {
            string dir = MapFile(path, "");
            return new Collection(Directory.Exists(dir)
                ? Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                : Enumerable.Empty<string>());
        }

        private static bool IsRooted(string path)
        {
            return path.StartsWith("\\") || path.StartsWith("/") || (path.Length > 1 && path[1] == ':');
        }

        internal static string Setting(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Elecroc"))
            {
                string value = key == null ? null : key.GetValue(name) as string;
                if (string.IsNullOrEmpty(value))
                    throw new COMException(@"No HKLM\SOFTWARE\Beldevo\Elecroc\" + name);
                return value;
            }
        }
    }

    public interface JTPTree
    {
        /// <summary>Reads the process of the job's tree (its Skeleton.xml); throws when there is
        /// none.</summary>
        void loadProc(int jobID, int procID);

        /// <summary>The resources the process holds: the ResID of each Resource it groups.</summary>
        Collection inputList { get; }
    }

    public class JTPTreeClass : JTPTree
    {
        private Collection _inputList = new Collection(new string[0]);

        public void loadProc(int jobID, int procID)
        {
            string skeleton = VirtualDirClass.Setting("JobPath").TrimEnd('\\', '/') + "\\" + jobID.ToString("X8") + "\\Skeleton.xml";
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(skeleton);
            XmlElement proc = doc.SelectSingleNode("/Skeleton//Process[@ProcID='" + procID + "']") as XmlElement;
            if (proc == null)
                throw new COMException("No process " + procID + " in the tree of job " + jobID);
            _inputList = new Collection(proc.SelectNodes(".//Resource").Cast<XmlElement>().Select(r => r.GetAttribute("ResID")));
        }

        public Collection inputList
        {
            get { return _inputList; }
        }
    }
}
