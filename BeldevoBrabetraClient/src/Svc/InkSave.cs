using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Beldevo.Brabetra.Client;

namespace Beldevo.Brabetra.Util
{
    /// <summary>
    /// The parameters of an ink-saving plan, the folder INK_SAVE_DIR\plan with its params.ini:
    /// the ICC profiles its colour conversions are made from (section [ICC], keys
    /// CMYKInputIccFile, RGBInputIccFile and DestIccFile: a path under the server's
    /// Resources\profile\icc folder, or a full path) and the ink-saving settings (every other
    /// key). The plan keeps copies of the three profiles as cmyk_src, rgb_src and dest_src.
    /// </summary>
    public class InkSaveParam
    {
        public static readonly string INK_SAVE_DIR = ElecrocSvc.Instance.ServerRoot + @"\Resources\profile\icc\inksave";

        private const string IccSection = "ICC";

        /// <summary>A source profile of the plan and the name of the plan's copy of it.</summary>
        public class IccFile
        {
            public string SrcPath;
            public string CopyName;
        }

        public string PlanName;
        public IccFile CMYKInputIccFile;
        public IccFile RGBInputIccFile;
        public IccFile DestIccFile;
        /// <summary>The ink-saving settings, "section.key" to value.</summary>
        public SortedDictionary<string, string> Settings = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IccFile[] IccFiles
        {
            get { return new[] { CMYKInputIccFile, RGBInputIccFile, DestIccFile }; }
        }

        public static InkSaveParam CreateFromINI(string planName, INIFileAccessor ini)
        {
            var p = new InkSaveParam { PlanName = planName };
            p.CMYKInputIccFile = Icc(ini, "CMYKInputIccFile", "cmyk_src");
            p.RGBInputIccFile = Icc(ini, "RGBInputIccFile", "rgb_src");
            p.DestIccFile = Icc(ini, "DestIccFile", "dest_src");
            foreach (string section in ini.GetAllSection())
            {
                if (string.Equals(section, IccSection, StringComparison.OrdinalIgnoreCase))
                    continue;
                foreach (System.Collections.DictionaryEntry e in ini.GetSection(section))
                    p.Settings[section + "." + e.Key] = Convert.ToString(e.Value);
            }
            return p;
        }

        private static IccFile Icc(INIFileAccessor ini, string key, string copyName)
        {
            string path = (ini.GetValue(IccSection, key, "") ?? "").Trim();
            if (path.Length > 0 && !(path.StartsWith("\\") || path.StartsWith("/") || (path.Length > 1 && path[1] == ':')))
                path = ElecrocSvc.Instance.ServerRoot + @"\Resources\profile\icc\" + path;
            return new IccFile { SrcPath = path, CopyName = copyName };
        }

        /// <summary>
        /// True when the plan's conversions must be made anew: a source profile or an ink-saving
        /// setting differs from the old parameters.
        /// </summary>
        public bool NeedReGenerateICC(InkSaveParam old)
        {
            for (int i = 0; i < IccFiles.Length; i++)
            {
                if (!string.Equals(IccFiles[i].SrcPath, old.IccFiles[i].SrcPath, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return !Settings.SequenceEqual(old.Settings);
        }

        internal static string PlanDir(string planName)
        {
            return INK_SAVE_DIR + "\\" + planName;
        }

        internal static string TempDir(string planName)
        {
            return PlanDir(planName) + "\\temp";
        }
    }

    /// <summary>How the making of a plan's profiles stands.</summary>
    public class GenICCProcessStatus
    {
        public enum GenState { Running, Finished, Failed }

        public GenState State;
        /// <summary>Done so far, 0 to 100.</summary>
        public int Progress;
        public string Message;

        /// <summary>"state|progress", and "|message" after a failure.</summary>
        public override string ToString()
        {
            return State + "|" + Progress + (Message == null ? "" : "|" + Message);
        }
    }

    /// <summary>
    /// Makes the profiles of a plan from the parameters saved in its temp folder: the source
    /// profiles are copied there (cmyk_src, rgb_src, dest_src) for FinishGenProcessSvc to put
    /// into the plan. The ink-saving device links themselves are the colour engine's, which
    /// cannot be had here: none is written. The work is done within the call.
    /// </summary>
    public class StartInkSaveICCGenSvc : IServiceTask
    {
        internal static readonly Dictionary<string, GenICCProcessStatus> Status = new Dictionary<string, GenICCProcessStatus>(StringComparer.OrdinalIgnoreCase);

        private readonly string _planName;

        public StartInkSaveICCGenSvc(string planName)
        {
            _planName = planName;
        }

        public object Process()
        {
            var status = new GenICCProcessStatus { State = GenICCProcessStatus.GenState.Running };
            lock (Status)
                Status[_planName] = status;
            try
            {
                string temp = InkSaveParam.TempDir(_planName);
                InkSaveParam p;
                using (var reader = new StreamReader(temp + "\\params.ini", System.Text.Encoding.UTF8))
                    p = InkSaveParam.CreateFromINI(_planName, new INIFileAccessor(reader));
                foreach (InkSaveParam.IccFile icc in p.IccFiles)
                {
                    if (icc.SrcPath.Length > 0)
                        File.Copy(icc.SrcPath, temp + "\\" + icc.CopyName, true);
                }
                status.Progress = 100;
                status.State = GenICCProcessStatus.GenState.Finished;
            }
            catch (Exception e)
            {
                status.State = GenICCProcessStatus.GenState.Failed;
                status.Message = e.Message;
            }
            return status;
        }
    }

    /// <summary>How the making of the plan's profiles stands; null when none was started.</summary>
    public class GetInkSaveICCGenProcessStatusSvc : IServiceTask
    {
        private readonly string _planName;

        public GetInkSaveICCGenProcessStatusSvc(string planName)
        {
            _planName = planName;
        }

        public object Process()
        {
            GenICCProcessStatus status;
            lock (StartInkSaveICCGenSvc.Status)
                return StartInkSaveICCGenSvc.Status.TryGetValue(_planName, out status) ? status : null;
        }
    }

    /// <summary>Puts what the temp folder holds into the plan, and removes the temp folder.</summary>
    public class FinishGenProcessSvc : IServiceTask
    {
        private readonly string _planName;

        public FinishGenProcessSvc(string planName)
        {
            _planName = planName;
        }

        public object Process()
        {
            string plan = InkSaveParam.PlanDir(_planName);
            string temp = InkSaveParam.TempDir(_planName);
            foreach (string file in Directory.GetFiles(temp))
                File.Copy(file, plan + "\\" + Path.GetFileName(file), true);
            Directory.Delete(temp, true);
            lock (StartInkSaveICCGenSvc.Status)
                StartInkSaveICCGenSvc.Status.Remove(_planName);
            return true;
        }
    }

    /// <summary>
    /// Drops the plan's temp folder and what was being made in it, leaving the plan as it was.
    /// A running making is stopped only when forced; here the making runs within its call, so
    /// none is left running.
    /// </summary>
    public class CancelGenProcessSvc : IServiceTask
    {
        private readonly string _planName;
        private readonly bool _force;

        public CancelGenProcessSvc(string planName, bool force)
        {
            _planName = planName;
            _force = force;
        }

        public object Process()
        {
            lock (StartInkSaveICCGenSvc.Status)
            {
                GenICCProcessStatus status;
                if (!_force && StartInkSaveICCGenSvc.Status.TryGetValue(_planName, out status) && status.State == GenICCProcessStatus.GenState.Running)
                    return false;
                StartInkSaveICCGenSvc.Status.Remove(_planName);
            }
            string temp = InkSaveParam.TempDir(_planName);
            if (Directory.Exists(temp))
                Directory.Delete(temp, true);
            return true;
        }
    }
}
