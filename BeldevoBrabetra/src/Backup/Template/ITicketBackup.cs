/*
 * Contract to back up a job's ticket to a path and restore it at an x/y offset.
 */
namespace Beldevo.Brabetra.Backup.Template
{
    public interface ITicketBackup
    {
        void Backup(int jobID, string path, string creator, string createTime);
        void Restore(int jobID, string path, int xOffset, int yOffset, params object[] obj);
    }
}
