// Stand-in for Archive.dll, the COM library that packs jobs into one archive file and unpacks
// them. There is no COM here: an archive is a zip file that holds one folder per job, and
// unpacking puts the contents of those folders into the given job folder.
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace Archive
{
    /// <summary>Told how far a pack or unpack has got, from 0 to 1.</summary>
    public interface ISetProgress
    {
        void SetProgress(float fSize);
    }

    public class CUnPackClass
    {
        /// <summary>Unpacks the archive into dir, without the job folder each entry starts with.</summary>
        public void ExtractJob(string arcFile, string dir)
        {
            if (!File.Exists(arcFile))
                throw new COMException("No archive " + arcFile);
            string root = Path.GetFullPath(dir);
            using (ZipArchive zip = ZipFile.OpenRead(arcFile))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string name = entry.FullName.Replace('\\', '/');
                    int slash = name.IndexOf('/');
                    if (slash < 0 || slash == name.Length - 1)
                        continue;
                    string path = Path.GetFullPath(Path.Combine(root, name.Substring(slash + 1)));
                    if (!path.StartsWith(root.TrimEnd('/') + "/", StringComparison.Ordinal))
                        throw new COMException("Entry outside the job folder: " + entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
            }
        }
    }

    public class CPackClass
    {
        /// <summary>Packs the job folders into arcFile, each under its folder name.</summary>
        public void PackJobs(string[] jobDirs, string arcFile, ISetProgress progress)
        {
            if (File.Exists(arcFile))
                File.Delete(arcFile);
            using (ZipArchive zip = ZipFile.Open(arcFile, ZipArchiveMode.Create))
            {
                for (int i = 0; i < jobDirs.Length; i++)
                {
                    var dir = new DirectoryInfo(jobDirs[i]);
                    if (!dir.Exists)
                        throw new COMException("No job folder " + jobDirs[i]);
                    string root = dir.FullName.TrimEnd('/', '\\');
                    foreach (FileInfo f in dir.GetFiles("*", SearchOption.AllDirectories))
                        zip.CreateEntryFromFile(f.FullName, dir.Name + "/" + f.FullName.Substring(root.Length + 1));
                    if (progress != null)
                        progress.SetProgress((float)(i + 1) / jobDirs.Length);
                }
            }
        }
    }
}
