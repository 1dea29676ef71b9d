/*
 * Rejects work whose scaled output box is larger than the device size. When the host starts, a
 * filter is chained that adds a participant to each RIP run. That participant's RipParam runs the
 * base setup first, then checks the override box against the device size. On failure it reports an
 * error naming the face and aborts the work item.
 */
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.JTP.Screen.Plugin;
using Beldevo.RIP;
using Beldevo.Workflow;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Beldevo.Brabetra.JTP.Screen.Plugin {
    [Serializable]
    public class PIOverMedia : IPlugin, IPluginInit {
        public void Initiate(IProcessHost host) {
            host.Starting += (o, a) => {
                host.Filters().Chain(new Filter());
            };

        }

        public void Shutdown(IProcessHost host) {
        }

        public void Install(IPlugSite site) {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site) {
        }

        class Participant : RipParticipant {
            public override int Ordinal {
                get { return 15; }
            }
            public override void RipParam(ContextDict context, ref RipItem item) {
                    base.RipParam(context, ref item);
                    if (!CalcOverMedia(context)) {
                        var info = context.Find<IRipWorkInfo>();
                        var name = info.Sheet.FaceName;
                        info.Oper.Report(String.Format(Resource.OVER_MEDIA, name), RipLogType.Error);
                        var witem = info.Item;
                        // For pre-separated work the abort goes to the nearest ancestor whose
                        // origin is an IDocItem, not to the item itself.
                        if (info.isPresep) {
                            witem = witem.AncestorWithOrigin<IDocItem>();
                        }

                        witem.Abort();
                    }
            }

            bool CalcOverMedia(ContextDict context) {
                var ripDict = context.RipDict();
                var sheetDict = (IDictionary)ripDict[RipDictKey.OverrideParameters];
                var boundBox = (float[])sheetDict[RipDictKey.OverBox];
                // Box entries are x0, y0, x1, y1 in points, and multiplying by 25.4/72 gives
                // millimetres; e.g. a box of 0,0,720,360 becomes 254 by 127.
                float width = (boundBox[2] - boundBox[0]) * 25.4f / 72;
                float height = (boundBox[3] - boundBox[1]) * 25.4f / 72;
                var max = (float[])ripDict.DeviceDict()[RipDictKey.Size];
                var design = (IDictionary)ripDict[RipDictKey.Design];
                var scaleCrew = (float[])design[RipDictKey.FinalScale];
                // The final scale applies per axis, index 0 to width and 1 to height.
                width *= scaleCrew[0];
                height *= scaleCrew[1];


                // One unit over the device size is tolerated: with a size of 250 by 300, a width
                // of 254 exceeds 251 and the check fails.
                if (width > 1 + max[0] || height > 1 + max[1]) return false;
                return true;
            }
        }

        class Filter : RipFilter {
            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context) {
                return base.Init(rip, item, context)
                           .Chain(new Participant());
            }
        }

    }
}
