// Stand-in for the Elecroc workflow server (see Program.cs): the heartbeat, the server's paths and
// the licence questions. No dongle can be had: every licence answer refuses (dongle ID 0, no
// module, no date), as the other licence stand-ins do.
using System;
using Beldevo.Brabetra.Client;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        void Answer(ProbeServer r) { }

        /// <summary>The web service and this server share the machine's folders: a path is its own local path.</summary>
        RetPathLocal Answer(PathLocal r)
        {
            return new RetPathLocal { LocalPath = r.UncPath };
        }

        RetCheckEncrypt Answer(CheckEncryptRequest r) { return new RetCheckEncrypt { ID = 0 }; }
        RetDongleID Answer(DongleIDMsg r) { return new RetDongleID { dongleID = 0 }; }
        RetDongleLimit Answer(DongleLimitMsg r) { return new RetDongleLimit { strDate = "0|NoDongle" }; }
        RetComposeDongleCheck Answer(ComposeDongleCheck r) { return new RetComposeDongleCheck { Result = 0 }; }
    }
}
