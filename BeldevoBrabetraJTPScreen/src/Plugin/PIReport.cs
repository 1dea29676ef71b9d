/*
 * Turns RIP progress, messages and failures into operator log entries. Two host signals, for
 * missing output separations and a non-CMYK colour mode, are connected in Initiate, disconnected
 * in Shutdown, and logged through ReportFaceError. On host start a filter is chained that hooks
 * broken-event reporting and adds a Participant to each RIP run. That participant wraps the pane
 * events and the RIP callback so pane starts and RIP messages reach the operation log. It also
 * handles renamed output, duplicate colour names and reload requests raised on the shared
 * ContextDict, and PostRip and Broken log the outcome under the WorkSubject label.
 */
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.JTP.Screen.Plugin;
using Beldevo.RIP;
using Beldevo.Workflow;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Resource;
using System;
using System.Linq;
using System.Text;

namespace Beldevo.Brabetra.JTP.Screen.Plugin {
    [Serializable]
    public class PIReport : IPlugin, IPluginInit {

        /// <summary>
        /// The operation is taken as the origin of the item's ancestor and the face from its
        /// document data, so both casts require an OperItem-origin ancestor and an ISheetFace on
        /// the item.
        /// </summary>
        void ReportFaceError(FaceEventArgs args, string msgForm) {
            var item = args.WorkItem;
            var oper = (OperItem)item.Ancestor().Origin;
            var face = item.FindDocData<ISheetFace>();
            oper.Report(String.Format(msgForm, face.FaceName), RipLogType.Error);
        }

        void ReportNoOutput(object sender, NoOutputArgs args) {
            ReportFaceError(args, Resource.NoOutSeps);
        }

        void ReportNotCMYK(object sender, ModeNotCMYKArgs args) {
            ReportFaceError(args, Resource.ColorModeNotCMYK);
        }

        public void Initiate(IProcessHost host) {
            host.Starting += (o, a) => {
                host.Filters().Chain(new Filter());
            };
            // Signals connect at once, while the filter is only chained on Starting; Shutdown can
            // disconnect the same method groups because delegates built from the same method and
            // instance compare equal.
            host.Signal.Connect<NoOutputArgs>(ReportNoOutput);
            host.Signal.Connect<ModeNotCMYKArgs>(ReportNotCMYK);
        }

        public void Shutdown(IProcessHost host) {
            host.Signal.Disconnect<NoOutputArgs>(ReportNoOutput);
            host.Signal.Disconnect<ModeNotCMYKArgs>(ReportNotCMYK);
        }

        public void Install(IPlugSite site) {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site) {
        }

        /// <summary>
        /// Decorator on the pane event chain: each PaneStart first hands the pane name to Start,
        /// then forwards the call unchanged.
        /// </summary>
        class PaneStartMon : PageDotEventsWrap {
            public PaneStartMon(IPageDotEvents next) : base(next) {
            }

            /// <summary>
            /// Must be assigned before the first PaneStart, which calls it without a null check.
            /// </summary>
            public Action<string> Start { private get; set; }

            public override int PaneStart(string name, object data) {
                Start(name);
                return base.PaneStart(name, data);
            }
        }

        /// <summary>
        /// Same decorator for RIP callbacks: every ReportMsg goes first to Report with the
        /// arguments as (param, code), then to the wrapped callback.
        /// </summary>
        class Reporter : RipCallbackWrap {

            public Action<string, uint> Report { get; set; }

            public Reporter(IRipCallback next) : base(next) {
            }

            public override void ReportMsg(uint code, string param) {
                Report(param, code);
                base.ReportMsg(code, param);
            }
        }

        class Participant : RipParticipant {

            public IRipWorkInfo WorkInfo { get; private set; }

            public OperItem Oper { get { return WorkInfo.Oper; } }

            public ISheetFace Sheet { get { return WorkInfo.Sheet; } }

            public override int Ordinal { get { return -32; } }

            /// <summary>
            /// For pre-separated work the pane name is replaced by the work's colour, so the
            /// message is the face name, a dot, then the colour or pane name.
            /// </summary>
            void ReportStart(string name) {
                if (WorkInfo.isPresep) {
                    name = WorkInfo.Color;
                }
                var message = Sheet.FaceName +
                    "." + name;
                Oper.Report(String.Format(Resource.PANE_READY, message));
            }

            public override void BuildContext(ContextDict context) {
                WorkInfo = context.Find<IRipWorkInfo>();

                // Storing the wrapper back under the IPageDotEvents type key makes later lookups
                // in this context get it, and it forwards to the previous handler.
                var pane = context.Find<IPageDotEvents>();
                pane = new PaneStartMon(pane) { Start = ReportStart };
                context[typeof(IPageDotEvents)] = pane;

                context.Connect<BmpRenameArgs>((o, a) => {
                    Oper.Report(String.Format(Resource.PANE_OUTPUTEND, a.FinalFile));
                });

                context.Connect<DupColorNameArgs>((o, a) =>
                {
                    // Except gives the distinct names missing from Unique under the default
                    // comparer, and the case-insensitive join maps each back to every matching
                    // entry in Colors. E.g. with Colors Red, red, Blue and Unique Red, Blue,
                    // Except gives red and the join gives Red and red, so both spellings are
                    // listed.
                    var dups = a.Colors.Except(a.Unique).Join(a.Colors, s => s, s => s, (s1, s2) => s2, StringComparer.InvariantCultureIgnoreCase).ToArray();
                    var msg = String.Format(Resource.ColorName_DUP, WorkInfo.WorkSubject(), String.Join(", ", dups));
                    Oper.Report(msg, RipLogType.Error);
                    // The reload is fired already marked handled; the RipReloadArgs handler below
                    // restarts the RIP and completes the item whatever that flag holds.
                    context.Fire(new RipReloadArgs { Handled = true });
                });

                // Kill then Load restarts the RIP, Handled stops ReloadRip from also calling
                // Reload, and the item is completed as DataInappropriate.
                context.Connect<RipReloadArgs>((o, e) => {
                    var info = context.Find<IRipWorkInfo>();
                    context.Find<RipHold>().Rip.Kill();
                    context.Find<RipHold>().Rip.Load();
                    e.Handled = true;
                    info.Item.Complete(ItemStatus.DataInappropriate);
                });

                base.BuildContext(context);
            }

            public override void RipParam(ContextDict context, ref RipItem item) {
                // Each RIP message is translated by ParseRipInfo, blanked when CheckSpot rejects
                // it, and logged with the type ParseRipInfo chose (0 when unrecognised), before
                // the original callback receives it.
                item.callBack = new Reporter(item.callBack) {
                    Report = (param, code) => {
                        int type; 
                        string msg=ParseRipInfo(code, param, out type);
                        if(!CheckSpot(code,param) ){
                                msg=string.Empty;
                        }
                        Oper.Report(msg, type);

                    }
                };
                base.RipParam(context, ref item);
            }

            /// <summary>
            /// Returns false only for code 0x920C with parameter "2" when the spot list has exactly
            /// one entry named PROOF200402041614, ignoring case; a null list, any other count or
            /// any other name returns true.
            /// </summary>
            bool CheckSpot(uint code, string param)
            {// 因增加了代理印刷机强加的 专色PROOF200402041614，如果这个文档只有这一个专色，那就认为没有专色，返回false，不要给操作员报错，
                if (code == 0x920C && string.Compare(param, "2", true) == 0)
                {
                    if (Sheet.SpotList != null && Sheet.SpotList.Length == 1)
                    {
                        var list = Sheet.SpotList;
                        if (string.Compare(list[0].SpotName, "PROOF200402041614",true) == 0)
                        {
                            return false;
                        }
                        return true;
                    }
                    return true;
                }
                return true;
            }
            /// <summary>
            /// Codes with the top 16 bits set get type 2. Other codes are tested for bit 0x9000
            /// (type 3, or 1 for some exact codes) and then bit 0x8000 (type 1), unless all of bits
            /// 0x9300 are set. Anything else returns an empty message with type 0.
            /// </summary>
            string ParseRipInfo(uint dwInfoCode, string strInfo, out int type) {
                type = 0;
                string strD;
                string strMessage = "";
                int id = 0;
                if ((dwInfoCode & 0xffff0000U) == 0xffff0000U) {
                    type = 2;

                    // Masks are tested from the most bits down: 0xFFFF3000 also matches the 0x1000
                    // mask but takes the 0x2000 branch, while 0xFFFF0123 matches none and leaves
                    // the message empty. The resource key is the code as eight uppercase hex
                    // digits.
                    if ((dwInfoCode & 0xFFFFF000U) == 0xFFFFF000U) {
                        strD = dwInfoCode.ToString("X8");
                        strMessage = Beldevo.Brabetra.JTP.Resource.ResourceManager.GetString(strD, null);
                    }
                    else if ((dwInfoCode & 0xFFFF2000U) == 0xFFFF2000U) {
                        // With a parameter the resource is used as a format receiving it; without
                        // one its text is used as is.
                        if (!string.IsNullOrEmpty(strInfo)) {
                            strD = dwInfoCode.ToString("X8");
                            string strF = Resource.ResourceManager.GetString(strD, null);
                            strMessage = string.Format(strF, strInfo);
                        }
                        else {
                            strD = dwInfoCode.ToString("X8");
                            strMessage = Resource.ResourceManager.GetString(strD, null);
                        }
                    }
                    else if ((dwInfoCode & 0xFFFF1000U) == 0xFFFF1000U) {
                        strD = dwInfoCode.ToString("X8");
                        strMessage = Resource.ResourceManager.GetString(strD, null);
                    }

                }
                else if ((dwInfoCode & 0x00009300) != 0x00009300)
                {
                    if ((dwInfoCode & 0x00009000) == 0x00009000)
                    {
                        type = 3;

                        // E.g. 0x9201 gives 0x201 = 513, so id 7513.
                        id = (int)dwInfoCode - 0x9000 + 7000;
                        if (dwInfoCode == 0x9201)
                        {
                            //网屏尺寸超出
                            string strFormat = string.Format("FFFF{0:d4}", id.ToString());
                            // The key is FFFF followed by the decimal id, e.g. FFFF7513.
                            string strUp = Resource.ResourceManager.GetString(strFormat, null);

                            // The parameter must hold at least two '*'-separated millimetre
                            // values, since value[1] is read, and parts that fail to parse become
                            // 0. E.g. "210*297" shows as 210*297[mm] with about 8.27*11.69 in
                            // inches.
                            string[] strArrInfo = strInfo.Split(new char[] { '*' });
                            float[] value = strArrInfo.Select(e => {
                                float s;
                                float.TryParse(e, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out s);
                                return s;
                            }).ToArray();
                            var valueInch = (from e in value select e / 25.4f).ToArray();
                            string strSuper = string.Format("{0:G}*{1:G}[mm] ({2:G}*{3:G}[inch])", value[0], value[1], valueInch[0], valueInch[1]);
                            strMessage = string.Format(strUp, strSuper);
                        }
                        else if (dwInfoCode == 0x920C)
                        {
                            type = 1;
                            // Only "0" and "2" set a message; any other parameter leaves it empty,
                            // and CheckSpot may still blank the "2" case.
                            if (string.Compare(strInfo, "0", true) == 0)
                            {
                                strMessage = Beldevo.Brabetra.JTP.Resource.CONTAIN_RGB;
                            }
                            if (string.Compare(strInfo, "2", true) == 0)
                            {
                                strMessage = Beldevo.Brabetra.JTP.Resource.CONTAIN_SPOTS;
                            }
                        }
                        else if (dwInfoCode == 0x920D)
                        {
                            type = 1;
                            if (string.Compare(strInfo, "1", true) == 0)
                            {
                                strMessage = string.Format(Resource.USE_XSCREEN, Sheet.FaceName);
                            }
                            else
                            {
                                strMessage = string.Format(Resource.NOTUSE_XSCREEN, Sheet.FaceName);
                            }
                        }
                       
                        else if (dwInfoCode == 0x920E)
                        {
                            type = 1;
                            strMessage = Resource.CONTAIN_TRANSPARENT;
                        }
                        else
                        {
                            // Remaining 0x9xxx codes use the bare decimal id as key, with the
                            // parameter inserted into that format.
                            string Format = id.ToString();
                            string strUp = Resource.ResourceManager.GetString(Format,null);
                            strMessage = string.Format(strUp, strInfo);
                        }
                    }
                    else if ((dwInfoCode & 0x8000) == 0x8000)
                    {
                        type = 1;
                        // E.g. 0x8001 gives id 6001, written as four lowercase hex digits, so the
                        // key is FFFF1771; without such a resource the raw parameter is logged.
                        id = (int)dwInfoCode - 0x8000 + 6000;
                        string Format = string.Format("FFFF{0}", id.ToString("x4"));
                        string strUp = Resource.ResourceManager.GetString(Format,null);
                        if (strUp != null)
                        {
                            strMessage = string.Format(strUp, strInfo);
                        }
                        else
                        {
                            strMessage = strInfo;
                        }
                    }
                }
                return strMessage;
            }

            /// <summary>
            /// Logs a generic internal error plus a failure line with the WorkSubject label before
            /// the base handling.
            /// </summary>
            public override void Broken(ContextDict context, Exception e) {
                Oper.Report(Resource.Internal_Error, RipLogType.Error);
                var info = WorkInfo.WorkSubject();
                Oper.Report(String.Format(Resource.RIP_FAIL, info), RipLogType.Error);
                base.Broken(context, e);
            }

            /// <summary>
            /// Context handlers get the first chance to claim the reload; Rip.Reload runs only if
            /// none sets Handled.
            /// </summary>
            void ReloadRip(ContextDict context, RipReloadArgs e) {
                context.Fire(e);
                if (e.Handled) return;
                context.Find<RipHold>().Rip.Reload();
            }

            /// <summary>
            /// A result of 0 is logged as success; any other value is logged as a failure error.
            /// </summary>
            public override void PostRip(ContextDict context, int result) {
                var info = WorkInfo.WorkSubject();
                if (result == 0) {
                    Oper.Report(String.Format(Resource.RIP_SUCCEED, info));
                }
                else {
                    Oper.Report(String.Format(Resource.RIP_FAIL, info), RipLogType.Error);
                }
                base.PostRip(context, result);
            }
        }

        class Filter : RipFilter {

            public override int Ordinal { get { return -128; } }

            /// <summary>
            /// Broken-event reporting is connected before the base Init. If Init or the chaining
            /// throws, a fixed error line is logged and throw rethrows the same exception with its
            /// stack.
            /// </summary>
            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context) {
                var oper = item.FindOrigin<OperItem>();
                context.Connect<BrokenEventArgs>((o,a)=>{
                    oper.ReportExp(a.Prefix, a.Exp);
                });
                try {
                    return base.Init(rip, item, context).Chain(new Participant());
                }
                catch {
                    oper.Report("Error in Init",RipLogType.Error);
                    throw;
                }
            }
        }

    }
}
