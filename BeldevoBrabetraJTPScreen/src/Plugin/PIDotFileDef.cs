/*
 * Supplies the default dot-file policy to RIP runs. Once installed and initiated, the plugin
 * chains a filter into the host's filters each time the host starts. That filter's Init stores a
 * DefaultDotFile in the context under typeof(IDotFilePolicy) and then calls the base Init. Other
 * filters, such as PIBlankiller's, look that entry up and wrap it.
 */
using System;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    /// <summary>
    /// The dot files of a face: each colour of a face becomes the TIFF file "face_colour.tif",
    /// written by an FmpPolicy.
    /// </summary>
    [Serializable]
    public class PIDotFileDef : IPlugin, IPluginInit
    {
        public class DefaultDotFile : IDotFilePolicy
        {
            public string DotFileName(ISheetFace face, string color)
            {
                // For face "F1" and colour "Cyan" the name is "F1_Cyan.tif".
                return string.Format("{0}_{1}.tif", face.FaceName, color);
            }

            public FmpPolicy Policy(string path)
            {
                return new FmpPolicy(path);
            }
        }

        class Filter : RipFilter
        {
            public override int Ordinal
            {
                get { return -128; }
            }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                // An entry already stored under this key is replaced.
                context[typeof(IDotFilePolicy)] = new DefaultDotFile();
                return base.Init(rip, item, context);
            }
        }

        public void Initiate(IProcessHost host)
        {
            host.Starting += (o, a) => FilterChain.Chain(host.Filters(), new Filter());
        }

        public void Shutdown(IProcessHost host)
        {
        }

        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }
    }
}
