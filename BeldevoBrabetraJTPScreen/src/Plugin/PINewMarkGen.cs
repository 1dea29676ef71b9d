/*
 * When a RIP work item carries a MarkInfoParam step parameter, two RIP filters fill that
 * parameter's mark fields from the sheet face and hand the result to GenerateMark. The fields are
 * the media box, the file name, the separations, the composite spots and the per-plate screening
 * info, and they are serialized as INI text by GenMarkInfoString. FilterCOM handles composite
 * document items and FilterSEP handles presep items with one separation each. Both then chain a
 * Participant that deletes the directory stored in the context under typeof(CMarkGen) once the RIP
 * ends or breaks. Initiate adds both filters to the host when it starts.
 */
using Beldevo.Brabetra;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.JTP.Screen.JDF;
using Beldevo.PDFMark;
using Beldevo.Brabetra.Client;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;
using ScreenAgent;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Beldevo.Brabetra.JTP.Screen.Plugin    {
    [Serializable]
    public partial class PINewMarkGen : IPlugin, IPluginInit {

        class Participant : RipParticipant {
            public Participant() { }

            public override int Ordinal {
                get { return -31; }
            }

            public override void PostRip(ContextDict context, int result) {
                base.PostRip(context, result);
                // The context entry keyed by typeof(CMarkGen) is read as a directory path; any
                // error while deleting it is swallowed, so cleanup cannot change the RIP outcome.
                var dir = (string)context[typeof(CMarkGen)];
                try { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
                catch { }
            }

            public override void Broken(ContextDict context, Exception e) {
                base.Broken(context, e);
                // Same cleanup as PostRip, so the directory is removed whether the RIP finishes or
                // fails.
                var dir = (string)context[typeof(CMarkGen)];
                try { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
                catch { }
            }
        }

        class FilterCOM : RipFilter {
            public override int Ordinal {
                get { return -31; }
            }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context) {
                var docitem = item.Origin as IDocItem;
                // Items whose origin is not a document item pass through with no mark.
                if (null == docitem) return base.Init(rip, item, context);
                //exist |  param for markinfo
                if (!Extension.StepParam(item).Contains(typeof(MarkInfoParam))) return base.Init(rip, item, context);

                var info = (MarkInfoParam)Extension.StepParam(item)[typeof(MarkInfoParam)];
                var sheet = (ISheetFace)docitem.ItemData;
                var exitem = (IExecItem)DivideHelper.Ancestor(item);
                var mainOrigin = (OperItem)exitem.Origin;
                // The four BBox values are joined with spaces, e.g. 0, 0, 612, 792 becomes "0 0
                // 612 792".
                info.G_MediaBox = string.Format("{0} {1} {2} {3}",
                    sheet.BBox[0], sheet.BBox[1], sheet.BBox[2], sheet.BBox[3]);
                // Job name and face name are joined with "_", e.g. job "J1" and face "3_F" give
                // "J1_3_F".
                info.A_FileName = mainOrigin.JobName + "_" + sheet.FaceName;
                info.A_Seps = string.Empty;

                var spots = sheet.SpotList;
                // With no spot list on the sheet, the spots are filled from the PDF and the
                // distinct union across all pages is used.
                if (null == spots) {
                    PDFInfo.FillSpots(sheet);
                    spots = sheet.Pages.SelectMany(o => o.Spots).Distinct().ToArray();
                }

                // Two reserved spot names are dropped before any filtering.
                List<ComSpotComponent> spotList = spots
                    .Select(s => new ComSpotComponent { C = s.C, M = s.M, Y = s.Y, K = s.K, SpotName = s.SpotName })
                    .Where(s => s.SpotName != "PROOF200402041614" && s.SpotName != "All")
                    .ToList();
                var devDict = RipDictHelper.RipDict(context).DeviceDict();
                var rule = (Dictionary<string, RIP.SpotPolicy>)Extension.StepParam(item)[PISpotPolicy.SpotRuleKey()];
                var outSpots = new HashSet<string>(
                    FilterSpotNames(devDict, rule, spotList.Select(o => o.SpotName)));
                // Replacement names that are not job spots get a component carrying only the name,
                // with no CMYK values.
                var others = outSpots.Except(spotList.Select(e => e.SpotName))
                    .Select(e => new ComSpotComponent { SpotName = e });
                // Example: job spots A and B, with a rule mapping B to C and the device enabling A
                // and C, give outSpots {A, C}, so A keeps its CMYK values and C is name-only.
                info.A_ComSpot = GlobalFunction.FormatMarkComponent(
                    spotList.Where(e => outSpots.Contains(e.SpotName)).Concat(others).Select(s => s.ToString()).ToArray());

                string[] comps;
                // Gray and CMYK modes append the output spots to the process names, while any
                // other mode takes the device COMPONENTS list as it stands and ignores outSpots.
                switch (devDict.ColorMode()) {
                    case RipColorMode.Gray:
                        comps = new string[] { "Gray" }.Concat(outSpots).ToArray();
                        break;
                    case RipColorMode.CMYK:
                        comps = NameConst.NameCMYK().Concat(outSpots).ToArray();
                        break;
                    case RipColorMode.Comps:
                    default:
                        comps = (from RipDictKey c in (IEnumerable)devDict[RipDictKey.COMPONENTS]
                                 select c.ToString()).ToArray();
                        break;
                }

                var ripInfo = GetRipInfo(item, comps);
                info.A_RipInfo = GlobalFunction.FormatMarkComponent((from RipInfoComponent s in ripInfo select s.ToString()).ToArray());
                // Failures while building or generating the mark are caught, so the Participant is
                // still chained and the item proceeds.
                try {
                    var fileInfo = GenMarkInfoString(ref info);
                    GenerateMark(rip, context, fileInfo);
                }
                catch (Exception ex) {
                    var msg = ex.Message; var trace = ex.StackTrace;
                }

                return FilterChain.Chain(base.Init(rip, item, context), new Participant());
            }

            ///<summary>
            /// 过滤输出色版
            /// 1 以jdf为准（from 5.2）
            ///     如果存在spotpolicy参数，
            ///       以spotpolicy.replaced为准，否则
            ///         以jdf.spot为准，如果任不存在，
            ///             以desc.OtherSpotsInJob为准
            /// 2 以desc.OtherSpotsInJob为准
            ///</summary>
            private IEnumerable<string> FilterSpotNames(DeviceDict devDict, Dictionary<string, RIP.SpotPolicy> rule, IEnumerable<string> names) {
                // A null rule means no filtering: every name is returned unchanged.
                if (null == rule) return names;
                var dict = devDict.SpotOutputControl();
                // "(OtherSpotsInJob)" gives the default on/off flag for spots that have no entry
                // of their own.
                var def = (int)dict["(OtherSpotsInJob)"];
                return names
                    .Select(e => {
                        RIP.SpotPolicy p;
                        if (!rule.TryGetValue(e, out p)) return e;
                        if (null == p.replaced) return e;
                        return p.replaced;
                    })
                    .Distinct()
                    .Where(e => {
                        var num = dict[e];
                        // A spot is kept when its own flag is 1, or, lacking an entry, when the
                        // default is 1; e.g. with default 0, a spot with no entry is dropped.
                        return null == num ? def == 1 : (int)num == 1;
                    })
                    .ToArray();
            }
        }

        class FilterSEP : RipFilter {
            public override int Ordinal {
                get { return -31; }
            }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context) {
                var sepOrigin = item.Origin as PresepOrigin;
                // Only presep items, one separation each, are handled here.
                if (null == sepOrigin) return base.Init(rip, item, context);
                //exist |  param for markinfo
                if (!Extension.StepParam(item).Contains(typeof(MarkInfoParam))) return base.Init(rip, item, context);

                var info = (MarkInfoParam)Extension.StepParam(item)[typeof(MarkInfoParam)];
                var sheet = (ISheetFace)sepOrigin.Sheet;
                //globlal
                info.G_DeviceColorMode = 0;
                info.G_MediaBox = string.Format("{0} {1} {2} {3}",
                    sheet.BBox[0], sheet.BBox[1], sheet.BBox[2], sheet.BBox[3]);
                //additional
                info.A_FileName = sheet.FaceName;
                // The separation name is the divided item's index value, and it serves as both
                // A_Seps and the only screening plate.
                var sep = DivideHelper.IndexOf<string>((IDividedWorkItem)item);
                info.A_Seps = sep;
                info.A_ComSpot = string.Empty;
                var ripInfo = GetRipInfo(item, new string[] { sep });
                info.A_RipInfo = GlobalFunction.FormatMarkComponent((from RipInfoComponent s in ripInfo select s.ToString()).ToArray());

                // Unlike FilterCOM, errors from mark generation are not caught here.
                var fileInfo = GenMarkInfoString(ref info);
                GenerateMark(rip, context, fileInfo);
                return FilterChain.Chain(base.Init(rip, item, context), new Participant());
            }
        }

        //tool functions

        private static IEnumerable<RipInfoComponent> RipInfo(string res, IEnumerable<ScreenInfo> info, IEnumerable<string> color) {
            ScreenInfo def;
            // ToDictionary throws on duplicate Pane values. The entry with an empty Pane is the
            // default for plates that have no entry of their own.
            var map = info.ToDictionary(o => o.Pane);
            map.TryGetValue(string.Empty, out def);
            return color.Select(s => {//s must be comp name,not product name
                ScreenInfo dict;
                if (!map.TryGetValue(s, out dict)) dict = def;
                // CMYK names are cut to their first letter and B becomes K, e.g. "Cyan" gives "C"
                // and "Black" gives "K".
                if (NameConst.IsCMYK(s)) {
                    s = s.Substring(0, 1);
                    if (s == "B") s = "K";
                }
                return new RipInfoComponent {
                    PaneName = s,
                    Resolution = res,
                    DotAngle = dict.Angle.ToString(CultureInfo.InvariantCulture),
                    DotShape = dict.Type,
                    DotFrequency = dict.Frequency.ToString(),
                    GrayscaleLevel = string.Empty
                };
            });
        }

        /// <summary>
        /// Formats the device resolution, e.g. ResXY [2400, 1200] gives "2400X1200dpi " with a
        /// trailing space.
        /// </summary>
        static string ResString(RipDict dict) {
            var ret = dict.DeviceDict().ResXY();
            return string.Format("{0}X{1}dpi ", ret[0], ret[1]);
        }

        private static IEnumerable<RipInfoComponent> RipInfo(IWorkItem item, IEnumerable<string> color) {
            var info = (List<ScreenInfo>)Extension.StepParam(item)[typeof(ScreenInfo)];
            var rip = Extension.RipParam(item);
            // With no ScreenInfo step parameter, no screening info is produced and A_RipInfo is
            // formatted from an empty list.
            if (null == info) return new RipInfoComponent[0];
            return RipInfo(ResString(rip), info, color);
        }

        private static RipInfoComponent[] GetRipInfo(IWorkItem item, IEnumerable<string> color) {
            // ToArray forces the lazy Select in RipInfo to run here, against the current step
            // parameters.
            return RipInfo(item, color).ToArray();
        }

        /// <summary>
        /// Writes each MarkInfoParam field under its Global, Standard or Additional section key and
        /// returns the accessor's text.
        /// </summary>
        private static string GenMarkInfoString(ref MarkInfoParam param) {
            INIFileAccessor iniFileAccessor = new INIFileAccessor();
            //global
            iniFileAccessor.Add(MarkSectionInfo.Global, MarkSectionInfo.G_DeviceMode, param.G_DeviceColorMode);
            iniFileAccessor.Add(MarkSectionInfo.Global, MarkSectionInfo.G_Box, param.G_MediaBox);
            iniFileAccessor.Add(MarkSectionInfo.Global, MarkSectionInfo.G_FontName, param.G_FontName);
            iniFileAccessor.Add(MarkSectionInfo.Global, MarkSectionInfo.G_FontSize, param.G_FontSize);
            //standard
            iniFileAccessor.Add(MarkSectionInfo.Standard, MarkSectionInfo.S_Enable, param.S_Enable);
            iniFileAccessor.Add(MarkSectionInfo.Standard, MarkSectionInfo.S_MarkInfo, param.S_stdinfo);
            //additional 
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_Enable, param.A_Enable);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_MarkPos, param.A_MarkPos);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_EnFileInfo, param.A_EnFileInfo);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_EnCurrentTime, param.A_EnCurrentTime);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_EnComments, param.A_EnComments);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_EnColorBar, param.A_EnColorBar);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_ColorbarBox, param.A_ColorbarBox);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_EnRipInfo, param.A_EnRipInfo);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_FileName, param.A_FileName);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_Comments, param.A_Comments);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_Seps, param.A_Seps);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_ComSpot, param.A_ComSpot);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_RipInfo, param.A_RipInfo);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_EnSrcFileInfo, param.A_EnScrFileInfo);
            iniFileAccessor.Add(MarkSectionInfo.Additional, MarkSectionInfo.A_SrcFileInfo, param.A_SrcFileInfo);
            //convert to string
            return iniFileAccessor.ToString();
        }
        #region pilugin

        public void Initiate(IProcessHost host) {
            // Chaining waits for host Starting, and FilterCOM is added before FilterSEP.
            host.Starting += (o, a) => {
                Beldevo.Workflow.Process.FilterChain.Chain<IRipFilter>(
                    PluginHelper.Filters(host), new FilterCOM());
                Beldevo.Workflow.Process.FilterChain.Chain<IRipFilter>(
                    PluginHelper.Filters(host), new FilterSEP());
            };
        }

        public void Shutdown(IProcessHost host) {
        }

        public void Install(IPlugSite site) {
            // Registering as an act sink is what gets Initiate called with the host.
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site) {
        }

        #endregion

    }
}
