using System.IO;

namespace Beldevo.Brabetra
{
    public enum FileOpEnum
    {
        /// <summary>Makes a new job's folder and its shortcut: arguments job ID and job name.</summary>
        EVT_BUILD_JOB_DIR,
        CreateJob = EVT_BUILD_JOB_DIR,
    }

    /// <summary>A file operation the server runs for the web service.</summary>
    public class FileOp : IServiceTask
    {
        private readonly FileOpEnum _op;
        private readonly string[] _args;

        public FileOp(FileOpEnum op, string[] args)
        {
            _op = op;
            _args = args;
        }

        public object Process()
        {
            switch (_op)
            {
                case FileOpEnum.EVT_BUILD_JOB_DIR:
                    string jobPath = ElecrocSvc.JobPath(int.Parse(_args[0]));
                    Directory.CreateDirectory(jobPath);
                    // The job's shortcut (name.lnk in JobAlias) holds the path of its folder.
                    Directory.CreateDirectory(ElecrocSvc.Instance.JobAlias);
                    File.WriteAllText(ElecrocSvc.JobAliasPath(_args[1]) + ".lnk", jobPath);
                    Beldevo.Brabetra.JobSys.EventQueue.Post(nameof(FileOpEnum.EVT_BUILD_JOB_DIR), _args);
                    return true;
            }
            return false;
        }
    }

    /// <summary>The files of a folder, as full paths.</summary>
    public class ListFiles : IServiceTask
    {
        private readonly string _dir;

        public ListFiles(string dir)
        {
            _dir = dir;
        }

        public object Process()
        {
            return Directory.GetFiles(_dir);
        }
    }
}
