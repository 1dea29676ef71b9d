/*
 * Writes per-face override parameters into the RIP dictionary before each run, with page geometry
 * helpers. On host start two filters are chained. One handles items whose origin is a document
 * item and fills the face's transparency data first. The other handles pre-separated items and
 * maps pages through the divided item's index. Both store FaceDict's result under
 * OverrideParameters, the key the over-media check reads its OverBox from.
 */
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.JTP.Screen.Plugin;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;
using System;
using System.Linq;

namespace Beldevo.Brabetra.JTP.Screen.Plugin {
    [Serializable]
    public partial class PISheetDict : IPlugin, IPluginInit {
        /// <summary>
        /// Two BBox corners go through the CTM and are reordered so the smaller values come first.
        /// The result is intersected with the clip box and, except for marks, with the face BBox.
        /// E.g. a CTM of -1,0,0,-1,200,100 maps 0,0,100,50 to 200,100,100,50, reordered to
        /// 100,50,200,100.
        /// </summary>
        static float[] PageClip(ISheetFace face, SheetPage p) {
            var clippath = p.ClipBox;
            var rect = new float[] { p.BBox[0], p.BBox[1], p.BBox[2], p.BBox[3] };
            MatrixOper.TransDot(p.CTM, ref rect[0], ref rect[1]);
            MatrixOper.TransDot(p.CTM, ref rect[2], ref rect[3]);
            Double temp;
            if (rect[0] > rect[2]) {
                temp = rect[0];
                rect[0] = rect[2];
                rect[2] = (float)temp;
            }
            if (rect[1] > rect[3]) {
                temp = rect[1];
                rect[1] = rect[3];
                rect[3] = (float)temp;
            }

            var union = MatrixOper.Intersect(clippath, rect);


            if (p.IsMark) {
                // Mark pages are not limited to the face BBox.
                return MatrixOper.Copy(union);
            }
            return MatrixOper.Intersect(union, face.BBox);
        }

        /// <summary>
        /// Prepends a translation by the BBox's first corner to the page CTM.
        /// </summary>
        static float[] PageCTM(SheetPage page) {
            var pagerect = page.BBox;
            var crew = new float[] { 1, 0, 0, 1, pagerect[0], pagerect[1] };
            return MatrixOper.Prepend(page.CTM,crew);
        }

        public void Initiate(IProcessHost host) {
            host.Starting += (o, a) => {
                host.Filters().Chain(new FilterCOM());
                host.Filters().Chain(new FilterSEP());
            };
        }

        public void Shutdown(IProcessHost host) {
        }

        public void Install(IPlugSite site) {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site) {
        }

        class FilterCOM : RipFilter {
            public override int Ordinal { get { return -32; } }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context) {
                var od = item.Origin as IDocItem;
                if (od != null) {
                    var face = (ISheetFace)od.ItemData;
                    var ripDict = context.RipDict();
                    try {
                        // If this throws, an error naming the first page's path is reported and
                        // the exception still propagates.
                        PDFInfo.FillTransparency(face);
                    }
                    catch {

                        var info = context.Find<IRipWorkInfo>();
                        info.Oper.Report("Screen", String.Format(Resource.PDF_NotSupported, face.Pages[0].PathName), RipLogType.Error);
                        throw;
                    }
                    // Composite work keys pages by their own page number.
                    ripDict[RipDictKey.OverrideParameters] = FaceDict(face, p => p.PageNo);
                }
                return base.Init(rip, item, context);
            }
        }

        class FilterSEP : RipFilter {
            public override int Ordinal { get { return -32; } }
            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context) {
                var od = item.Origin as PresepOrigin;
                if (od != null) {
                    var ripDict = context.RipDict();
                    var sep = (IDividedWorkItem)item;
                    // The divided item's string index picks each page's number through SepPageNo.
                    string v = sep.IndexOf<string>();
                    ripDict[RipDictKey.OverrideParameters] = FaceDict(od.Sheet, p => p.SepPageNo(v));
                }
                return base.Init(rip, item, context);
            }
        }

    }
}
