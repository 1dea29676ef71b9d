/*
 * Declares ClearDB, which takes a day count and passes out a maximum ID, and StartUpScan.
 */
using System.Runtime.Remoting;

namespace Beldevo.Brabetra
{
    public interface IWrapperDB
    {
        void ClearDB(int days, out int expiredProcIDMax);

        void StartUpScan();
    }
}
