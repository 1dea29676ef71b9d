using System;
using System.IO;
using Beldevo.Interop;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;
using ScreenAgent;

namespace Beldevo.Brabetra.JTP.Screen.Plugin {
    public partial class PINewMarkGen {
        /// <summary>
        /// Makes the mark file of the run from its description, with the RIP host's mark
        /// generator, in a folder of the run (kept in the context under typeof(CMarkGen), which the
        /// participant removes when the run ends), and names it to the RIP ("MarkFile").
        /// </summary>
        static void GenerateMark(RipHold rip, ContextDict context, string markInfo) {
            string dir = Path.Combine(Path.GetTempPath(), "Marks", context.Find<Guid>().ToString("N"));
            context[typeof(CMarkGen)] = dir;
            string file = Path.Combine(dir, "mark.pdf");
            var gen = (CMarkGen)COMActivator.HostCOM<CMarkGen>(rip.COMHost);
            int ret = gen.GenerateMark(markInfo, file);
            if (ret != 0)
                throw new InvalidOperationException(string.Format("The marks were not generated ({0}).", ret));
            context.RipDict()["MarkFile"] = file;
        }
    }
}
