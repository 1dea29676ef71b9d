/*
 * Declares a single operation that deletes a job by its int ID and returns an int code.
 */
namespace Beldevo.Brabetra
{
    public interface IWrapperJob
    {
        int DelJob(int jobID);
    }
}
