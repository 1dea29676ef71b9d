// Stand-in for Beldevo.RIP.Interop, the COM object of the RIP (PDFRIP). The RIP module is not
// here: Load refuses.
using System;
using Beldevo.Interop;

namespace Beldevo.RIP.Interop
{
    /// <summary>The colour management module the RIP works with.</summary>
    public enum CMSModule
    {
        None = 0,
        CToPT = 1,
    }

    [Serializable]
    public class RipInst
    {
        /// <summary>The host the RIP object lives in.</summary>
        public IComHost COMHost { get; set; }

        /// <summary>Loads the RIP module: 0 when loaded. The module cannot be had here, so it answers -1.</summary>
        public int Load(string module, uint dongleID, int cms)
        {
            return -1;
        }

        public void Unload()
        {
        }
    }
}
