using Beldevo.Brabetra.JobSvc;

namespace Beldevo.Brabetra.Client
{
    public partial class ProcessInfo
    {
        /// <summary>gang: commits the ganging node's resources, as submit commits a node's.</summary>
        private void CommitGanging(JobService job)
        {
            CommitProcess(job);
        }

        /// <summary>SubmitGanging: the same commit, for the job named by its folder (ID in hex).</summary>
        private void SubmitGanging(JobService job)
        {
            CommitProcess(job);
        }
    }
}
