/*
 * Holds WrapWriteJDF, a wrap filter that calls WriteTIF2JDF.Init after the next filter wraps an
 * exec item; its Obsolete attribute with error true turns any reference into a compile error.
 * PIDivideOperJDF installs Layout2FaceList at host start as the divider for document items. It
 * parses the operation's JDF and PDF into sheet faces, prefixes each face name with the operation
 * ID, and sets the face's spot list from the job resources.
 */
using Beldevo.Brabetra.JTP.Screen.JDF;
using Beldevo.Workflow.Process;
using ScreenAgent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Beldevo.Brabetra.JTP.Screen.Plugin {
    [Serializable]
    [Obsolete("from 5.0, never write output to JDF.", true)]
    public class WrapWriteJDF : ChainedFilter<IWrapInputV> {

        public override int Ordinal {
            get { return -1; }
        }

        #region filter

        public bool Wrap(object input, IEnqueue call) {
            // The next filter runs first, and its result is returned unchanged.
            var ret = Next.Wrap(input, call);
            var wait = input as IExecItem;
            if (null != wait)
                WriteTIF2JDF.Init(wait, wait.Product());
            return ret;
        }
        #endregion
    }

    [Serializable]
    public class PIDivideOperJDF : IPlugin, IPluginInit {

        public void Initiate(IProcessHost host) {
            host.Starting += (o, a) => {
                PluginHelper.Feature<IDivideOper<Beldevo.Workflow.Document.IDocItem>>(
                    PluginHelper.Filters(host), new Layout2FaceList());
            };
        }

        public void Shutdown(IProcessHost host) {
        }

        public void Install(IPlugSite site) {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site) {
        }

        class Layout2FaceList : IDivideOper<Beldevo.Workflow.Document.IDocItem> {

            public IEnumerable<Beldevo.Workflow.Document.IDocItem> Divide(IWorkItem item, OperItem oper) {
                var operID = oper.OperID;
                var jdf = oper.Jdf;
                var pdfFile = oper.JDFile;
                var parse = new ParseSheet(jdf, pdfFile);
                // Select is lazy, so faces are renamed and get spots only as the caller enumerates
                // them.
                return parse.FaceList().Select((face, inx) => {
                    face.FaceName = string.Format("{0}_{1}", operID, face.FaceName);
                    var names = face.Pages.Where(p => p.IsDoc)
                        .Select(p => p.PathName + "\n" + (p.PageNo + 1));
                    var comps = oper.JobRes.get_spotList(string.Join("|", names.ToArray()));
                    face.SpotList = Extension.GetSpots(comps);
                    return face.Activate();
                });
            }
        }
    }
}
