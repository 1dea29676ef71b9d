/*
 * Carries one zip request's identifiers and target path. The five-argument constructor fills them,
 * sets nodeid to 0 and bZipOK to false, and the parameterless one leaves every field at its
 * default.
 */
using System.Web;


namespace Beldevo.Brabetra.Client
{
    public class ClientInfo
    {
        public int processid;
        public int progressid;
        public int jobid;
        public int resin;
        public int nodeid;
        public string strPath;
        public bool bZipOK;

        public ClientInfo()
        {
        }

        /// <summary>
        /// progid comes before procid here, which is the reverse of the field order above.
        /// </summary>
        public ClientInfo(int progid, int procid, int jobid, int resin, string strPath)
        {
            progressid = progid;
            processid = procid;
            this.jobid = jobid;
            this.resin = resin;
            nodeid = 0;
            this.strPath = strPath;
            bZipOK = false;
        }
    }
}
