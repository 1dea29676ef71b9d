/*
 * Declares calls that submit a proc and its ops, set an op count, cancel a proc, report op and
 * page completion, report info and progress, and request an op for a JTP ID. Most return int codes
 * and pass IDs back through out parameters.
 */
namespace Beldevo.Brabetra
{
    public interface IWrapperOP
    {
        int SubmitProc(int jobID, byte priority, byte userID, out int procID);

        int SubmitOp(int jobID, int procID, int operID, int JTPID );

        int SubOpsCount(int procID,int count );

        int CancelOp(int procID, out string operJTPs);

        int OpOver(int procID, int operID, int JTPID, int Result);

        int OpPageOver(int procID, int operID, int JTPID, int Result);

        void ReportOpInfo(int jobID, int procID, int JTPID, string modName, byte severity, string info);

        void ReportPrg(int procID, int operID, int JTPID, string prg);

        int RequestOp(int JTPID, out int count, out int jobID, out int procID, out int operID);
    }
}
