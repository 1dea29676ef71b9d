using System;
using System.IO;

namespace Beldevo.Brabetra.Client
{
    public partial class Archiver
    {
        /// <summary>
        /// 异步打包发单: packs the jobs gathered by ObtainExportParams (FJobID, their folders
        /// separated by '|') into FDesfile, reporting the progress under FArcID; -6.25 marks a
        /// failure, as ImportJob does.
        /// </summary>
        private void ExportJobs()
        {
            SetProgress(0.1F);
            try
            {
                string[] dirs = FJobID.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                new global::Archive.CPackClass().PackJobs(dirs, FDesfile, this);
                SetProgress(1);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                SetProgress(-6.25F);
            }
            catch (IOException)
            {
                SetProgress(-6.25F);
            }
        }
    }
}
