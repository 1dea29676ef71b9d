// Stand-in for Beldevo.RIP.Interop, the COM object of the RIP (PDFRIP). The RIP module is not
// here: Load refuses, and a RIP that is not loaded rasterises nothing.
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

        public bool Loaded { get; private set; }

        /// <summary>Loads the RIP module: 0 when loaded. The module cannot be had here, so it answers -1.</summary>
        public int Load(string module, uint dongleID, int cms)
        {
            Loaded = false;
            return -1;
        }

        public void Unload()
        {
            Loaded = false;
        }

        /// <summary>Rasterises a ticket: 0 when done; -1 when the RIP is not loaded.</summary>
        public int Run(string ticket)
        {
            return -1;
        }
    }
}
