/*
 * Acquires the job service for one job at the given lock level, passing 6000 as its second
 * argument. It then runs the callback with that service and releases it in finally, even when the
 * callback throws.
 */
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Web.UI;

namespace Beldevo.Brabetra.Client
{
    public class AccessJob
    {
        private AccessJob()
        {
        }

        public static void Access(int jobID, JobSvc.TicketSvc.LockLevel level, JobCall callback)
        {
            JobSvc.JobService job = new JobSvc.JobService(jobID);
            job.AcquireService(level, 6000);
            try
            {
                callback(job);
            }
            finally
            {
                job.ReleaseService();
            }
        }
    }
}
