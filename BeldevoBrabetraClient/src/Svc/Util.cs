using System;
using System.Collections.Generic;
using System.IO;
using Beldevo.Brabetra.Client.Common;
using Beldevo.Brabetra.DBSvc;

namespace Beldevo.Brabetra.Util
{
    public static class ArrayUtils
    {
        public static bool ContainsString(string[] array, string value)
        {
            return array != null && Array.IndexOf(array, value) >= 0;
        }
    }

    /// <summary>
    /// Task types of the 4.1 COM archives, in the order JtpEditionMap.MapJtpType_41com lists them.
    /// </summary>
    public enum TaskConst
    {
        TASK_ERROR = 0,
        TASK_CHECK,
        TASK_INHERITTEST,
        TASK_RECEPTION,
        TASK_IMPORTPREFLIGHT,
        TASK_IMPORTBLACKNESS,
        TASK_IMPORTOTHERIMAGE,
        TASK_IMPORTPDFFILE,
        TASK_IMPORTPDFSPLITFILE,
        TASK_IMPORTPOSTFILE,
        TASK_IMPORTTIFFFILE,
        TASK_IMPORTTIFFSPLITFILE,
        TASK_PRINTER,
        TASK_SINGULAR,
        TASK_PROOFER,
        TASK_EXPORTPDFFILE,
        TASK_EXPORTPDFSPLITFILE,
        TASK_PROOFREADING_ED,
    }

    /// <summary>
    /// JTP types of the current edition under their OEM names. Each value is the JTP type whose
    /// parameters JtpEditionMap.ConvertJtpParam converts under that name (the same converter
    /// DefaultUpdateCmm runs for that number).
    /// </summary>
    public enum OemConst
    {
        OT_ERROR = -100,
        OT_CHECK = -101,
        OT_INHERITTEST = -102,
        OT_RECEPTION = -103,
        OT_NORMALIZER = 100,
        OT_PREFLIGHT = 16,
        OT_BLACKNESS = 18,
        OT_IMPORTIMG = 9,
        OT_PDFMERGE = 14,
        OT_PRINTER = 160,
        OT_SINGSEP = 161,
        OT_PROOF = 164,
        OT_AIO = 165,
        OT_TIFF8BIT = 47,
        OT_TIFFMERGE = 162,
        OT_PDFXPORT = 41,
        OT_POSTSCRIPT = 42,
        OT_PDF2EPS = 43,
        OT_EPSTIFXPORT = 44,
        OT_TIFFPOLL = 166,
        OT_PDFTOOLS = 19,
        OT_DOUBLEBURN = 20,
    }

    /// <summary>
    /// Curve owners that are no device: the IDs CurveConst gives the tone and press curves.
    /// </summary>
    public enum NodeConst
    {
        Node_iNul = CurveConst.TONE_ID,
        Node_iULC = CurveConst.PRESS_ID,
    }
}

namespace Beldevo.Brabetra.Util
{
    /// <summary>JTP types the pages switch on.</summary>
    public static class ElecrocConstant
    {
        /// <summary>The screening JTP (JTPs.JTPType 162).</summary>
        public const int JT162_SCREEN = 162;
    }

    public static class FileUtil
    {
        /// <summary>
        /// The name of the file a resource was made from: its sources (Depends) are followed up
        /// to the resource that has none, and that one's name is returned.
        /// </summary>
        public static string GetPdfOriginalFile(string resID)
        {
            int id = int.Parse(resID);
            using (var conn = new System.Data.SqlClient.SqlConnection(Beldevo.Brabetra.Common.DBConnectionString))
            {
                conn.Open();
                var seen = new HashSet<int>();
                while (seen.Add(id))
                {
                    object source = Scalar(conn, "SELECT TOP 1 Source FROM Depends WHERE Destination = @ID", id);
                    if (source == null || source == DBNull.Value)
                        break;
                    id = Convert.ToInt32(source);
                }
                object name = Scalar(conn, "SELECT Name FROM Resources WHERE ID = @ID", id);
                return name == null || name == DBNull.Value ? "" : ((string)name).Trim();
            }
        }

        private static object Scalar(System.Data.SqlClient.SqlConnection conn, string sql, int id)
        {
            using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@ID", id);
                return cmd.ExecuteScalar();
            }
        }
    }
}

namespace Beldevo.Brabetra.Util.Backup
{
    /// <summary>Sizes of jobs and of their TIFF output, in bytes.</summary>
    public class CountingResult
    {
        public decimal TotalSize;
        /// <summary>Job folder name to the size of the job's folder.</summary>
        public Dictionary<string, decimal> JobSizeMap = new Dictionary<string, decimal>();
        /// <summary>Job folder name to the size of its TIFF output.</summary>
        public Dictionary<string, decimal> TifSizeMap = new Dictionary<string, decimal>();
    }

    /// <summary>
    /// Counts the disk space of jobs: every job of the server, or the given job folders, with
    /// the TIFF output the given JTPs keep for them (where their isArchive flag is set).
    /// </summary>
    public class DiskCountingSvc : IServiceTask
    {
        private readonly int[] _jtpIds;
        private readonly bool[] _isArchive;
        private readonly string[] _paths;

        public DiskCountingSvc()
        {
        }

        public DiskCountingSvc(int[] jtpIds, bool[] isArchive, string[] paths)
        {
            _jtpIds = jtpIds;
            _isArchive = isArchive;
            _paths = paths;
        }

        public object Process()
        {
            var result = new CountingResult();
            string[] paths = _paths ?? Directory.GetDirectories(ElecrocSvc.Instance.JobRoot);
            var tiffRoots = new List<string>();
            foreach (JTPClass jtp in new JTPList().List)
            {
                int i = _jtpIds == null ? -1 : Array.IndexOf(_jtpIds, jtp.JtpID);
                if (_jtpIds == null || (i >= 0 && i < _isArchive.Length && _isArchive[i]))
                    tiffRoots.Add(BackupSvc.TiffSvc.OutputFrameBmp(jtp));
            }
            foreach (string path in paths)
            {
                var dir = new DirectoryInfo(path);
                if (!dir.Exists)
                    continue;
                decimal size = IOUtils.DirSize(dir);
                result.JobSizeMap[dir.Name] = size;
                result.TotalSize += size;
                decimal tif = 0;
                foreach (string root in tiffRoots)
                {
                    var tifDir = new DirectoryInfo(root + @"\" + dir.Name);
                    if (tifDir.Exists)
                        tif += IOUtils.DirSize(tifDir);
                }
                if (tif > 0)
                {
                    result.TifSizeMap[dir.Name] = tif;
                    result.TotalSize += tif;
                }
            }
            return result;
        }
    }
}

namespace BackupSvc
{
    using Beldevo.Brabetra;

    /// <summary>
    /// Copies TIFF output: TiffSvc(path) brings a file or folder into the server's TiffTemp
    /// folder, TiffSvc(src, dest) copies one into the folder dest. Process answers true when the
    /// copy is done.
    /// </summary>
    public class TiffSvc : IServiceTask
    {
        private readonly string _src;
        private readonly string _dest;

        public TiffSvc(string path)
            : this(path, ElecrocSvc.Instance.ServerRoot + @"\TiffTemp")
        {
        }

        public TiffSvc(string src, string dest)
        {
            _src = src;
            _dest = dest;
        }

        /// <summary>The folder where a TIFF JTP keeps its output, one folder per job name.</summary>
        public static string OutputFrameBmp(JTPClass jtp)
        {
            if (ElecrocSvc.Instance.IsLocal)
            {
                string setup = ElecrocSvc.Instance.ServerSetup;
                return setup.Substring(0, Math.Max(0, setup.LastIndexOfAny(new[] { '\\', '/' }))) + @"\PrinterJTP\Output_FrameBmp";
            }
            return @"\\" + jtp.MachineName + @"\Output_FrameBmp";
        }

        /// <summary>True when path lies in the TIFF output folder of one of the JTPs.</summary>
        public static bool IsTiffOutput(string path)
        {
            foreach (JTPClass jtp in new JTPList().List)
            {
                if (ElecrocSvc.IsInside(path, OutputFrameBmp(jtp)))
                    return true;
            }
            return false;
        }

        public object Process()
        {
            try
            {
                string name = Path.GetFileName(_src.TrimEnd('\\', '/'));
                Directory.CreateDirectory(_dest);
                if (Directory.Exists(_src))
                    IOUtils.CopyFolder(_src, Path.Combine(_dest, name));
                else
                    File.Copy(_src, Path.Combine(_dest, name), true);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// For each job name, the output folders (of the given ones) that hold a folder of that job.
    /// </summary>
    public class TiffResInfoSvc : IServiceTask
    {
        private readonly string[] _jobNames;
        private readonly string[] _paths;

        public TiffResInfoSvc(string[] jobNames, string[] paths)
        {
            _jobNames = jobNames;
            _paths = paths;
        }

        public object Process()
        {
            var result = new Dictionary<string, List<string>>();
            foreach (string job in _jobNames)
            {
                if (string.IsNullOrEmpty(job))
                    continue;
                foreach (string path in _paths)
                {
                    string dir = path + @"\" + job;
                    if (!Directory.Exists(dir))
                        continue;
                    List<string> dirs;
                    if (!result.TryGetValue(job, out dirs))
                        result[job] = dirs = new List<string>();
                    dirs.Add(dir);
                }
            }
            return result;
        }
    }

    /// <summary>The total size of the given folders (missing ones count 0).</summary>
    public class GetTiffDirSize : IServiceTask
    {
        private readonly string[] _dirs;

        public GetTiffDirSize(string[] dirs)
        {
            _dirs = dirs;
        }

        public object Process()
        {
            decimal size = 0;
            foreach (string dir in _dirs)
            {
                var di = new DirectoryInfo(dir);
                if (di.Exists)
                    size += IOUtils.DirSize(di);
            }
            return size;
        }
    }
}

namespace Beldevo.Brabetra.JobSys
{
    public static class ResInfoSys
    {
        public enum ResType
        {
            /// <summary>A screened TIFF file (ResTypeID.DotFile).</summary>
            TIFF = 13,
        }
    }

    public static class NodeInfoSys
    {
        /// <summary>The JTP types of nodes that write TIFF files.</summary>
        public enum NodeType
        {
            PROCESS_RIP_TIFF = 162,
            PROCESS_AUTO_SCREEN_TIFF = 163,
            PROCESS_RIP_TIFF_WITH_BUILTIN_CMS = 178,
            PROCESS_AUTO_SCREEN_TIFF_WITH_BUILTIN_CMS = 179,
        }
    }
}

namespace Beldevo.Brabetra.Web
{
    /// <summary>Resource types the web service asks the server for.</summary>
    public enum ResourceType
    {
        /// <summary>A custom mark PDF (ResTypeID.CustomMarkPDF).</summary>
        Mark = 161,
    }
}

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// The policy page is not among these files; ServerAppConfig matches its name against the
    /// PolicyAspx setting.
    /// </summary>
    public static class policy
    {
        public static string AspxName = "PolicyAspx";
    }
}
