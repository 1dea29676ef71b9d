using Beldevo.Brabetra.JobSvc;

namespace Beldevo.Brabetra.Client
{
    public partial class mark
    {
        /// <summary>global2job: adds the global mark resID to the job jobID, as add does.</summary>
        private void Global2Job()
        {
            int jobID = int.Parse(Request.Params.Get("jobID"));
            this.AddMark(new JobService(jobID));
        }
    }
}
