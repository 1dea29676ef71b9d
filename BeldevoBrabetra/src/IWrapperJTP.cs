/*
 * Declares JTP record operations: add, delete, list IDs, read info, the start and stop
 * transitions, status reports and replacing one ID with another. Most return int codes and pass
 * data back through out parameters. WrapperJTP below implements it.
 */
using System;

namespace Beldevo.Brabetra
{
    public interface IWrapperJTP
    {
        int AddJTP(string name, byte type, string ver, string machine, Guid workClsID, byte status, string xmlName, string xmlPath, string error, string units, out int jtpID);

        int DelJTP(int JTPID);

        string GetAllJTPID();

        int GetJTPInfo(int JTPID, out string name, out byte type, out string ver, out string machine, out byte status, out string error, out string units, out int nUseBalance, out int nBalanceID);

        int PreStartJTP(int JTPID, out string machine, out Guid workClsID);

        int PostStartJTP(int JTPID, byte succeed);

        int PostStopJTP(int JTPID);

        int ReportJTPStatus(int JTPID, byte status, string error);
        /// <summary>
        /// Has the same signature as GetJTPInfo; WrapperJTP reads the cache first here and falls
        /// back to the database.
        /// </summary>
        int GetJTPInfoEx(int JTPID, out string name, out byte type, out string ver, out string machine, out byte status, out string error, out string units, out int nUseBalance, out int nBalanceID);


        int ModifyExistJTPID(int dwJTPID, int dwNewJTPID);
    }
}
