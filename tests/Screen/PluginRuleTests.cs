/*
 * Runs screening plug-ins against a fake platform operation, Oper, that keeps every report it
 * gets. Face builds the work item for sheet face "3_F1" from step and RIP parameters and stores it
 * in the face field. Start then installs plug-ins into a processing host, takes the head RIP
 * filter's participant chain for that face and fills the shared context. Each test calls Face
 * before Start, or before running one filter by hand. It then checks the context entries, the
 * prepress dictionary, the face's status and the collected reports. Each test gets its own
 * temporary folder holding a minimal JDF file, deleted again by Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Beldevo.Brabetra;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.JTP.Screen;
using Beldevo.Brabetra.JTP.Screen.Plugin;
using Beldevo.Interop;
using Beldevo.RIP;
using Beldevo.RIP.Local;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;
using Beldevo.Workflow.Resource.RIP;
using Xunit;

namespace Brabetra.Tests.Screen
{
    /// <summary>The platform's operation: it keeps what is reported to the operator.</summary>
    class Oper : IOper
    {
        /// <summary>
        /// Holds the message and its type byte of each report; the title is dropped.
        /// </summary>
        public readonly List<Tuple<string, byte>> Reports = new List<Tuple<string, byte>>();
        public string JDFile;

        public void GetProcID(out uint procID) { procID = 7; }
        public void GetOperID(out uint operID) { operID = 3; }
        public void GetJDFile(out string pathName) { pathName = JDFile; }
        public void GetJobName(out string jobName) { jobName = "Job1"; }
        public void GetJobRes(out IJobRes jobRes) { jobRes = null; }
        public void ReportOpInfo(string title, string message, byte type) { Reports.Add(Tuple.Create(message, type)); }
        public void ReportPrg(string progress) { }
        public void Complete(ItemStatus status) { }
    }

    /// <summary>
    /// Gives one folder as both the dot path and the shared path of any work item.
    /// </summary>
    class SharedDotPath : IDotPathPolicy
    {
        public string Path;
        public string DotPath(IWorkItem item) { return Path; }
        public string SharedPath(IWorkItem item) { return Path; }
    }

    public class PluginRuleTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder unique to each test class instance, and Dispose deletes it
        /// with its contents.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "screen-" + Guid.NewGuid().ToString("N"));
        readonly Oper oper = new Oper();
        readonly ContextDict context = new ContextDict();
        IWorkItem face;

        public PluginRuleTests()
        {
            Directory.CreateDirectory(dir);
            oper.JDFile = Path.Combine(dir, "job.jdf");
            // GetJDFile names this file, so it must exist before any plug-in asks for it.
            File.WriteAllText(oper.JDFile, "<JDF/>");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>The face "3_F1" of a job, as the screening JTP divides it, with the step's parameters set.</summary>
        IWorkItem Face(Action<IDictionary, RipDict> step, params SpotItem[] spots)
        {
            // The step callback fills the step and RIP parameters before the face is activated
            // from them.
            var exec = new ExecItem(new OperItem(oper, 1), new Hashtable());
            step(exec.StepParam(), exec.RipParam());
            var sheet = new SheetFace { FaceName = "3_F1", BBox = new float[] { 0, 0, 720, 720 }, Pages = new SheetPage[0], SpotList = spots };
            // Face is stored in a field because Start, RotateSheet and the assertions all work on
            // the last face built.
            return face = DividedWorkV.Activate(exec, 0, ProductItemAct.Activate(sheet));
        }

        IWorkItem Face(Action<IDictionary> step, params SpotItem[] spots)
        {
            return Face((s, r) => step(s), spots);
        }

        /// <summary>Starts a RIP run of the face as the engine does: the plug-ins' filters give the participants, which build the context.</summary>
        IRipParticipant Start(params IPlugin[] plugins)
        {
            // All plug-ins are installed before Initiate, and the RipHold goes into the context
            // before the filter chain's Init reads it.
            var host = ProcessingExAct.Activate();
            foreach (var plugin in plugins)
                host.Install(plugin);
            host.Initiate();
            var hold = new RipHold { Rip = new RipInstIA { Host = "localhost" }, COMHost = COMActivator.CreateExeHost() };
            context[typeof(RipHold)] = hold;
            var chain = host.Filters().Head<IRipFilter>().Init(hold, face, context);
            chain.BuildContext(context);
            return chain;
        }

        /// <summary>
        /// Each page gets its CTM as its only component and a clone of the box as its content box.
        /// The clone keeps a change to one array from showing up in the other.
        /// </summary>
        static Hashtable Sheet(float[] box, params float[][] pageCTMs)
        {
            return new Hashtable
            {
                { RipDictKey.PageBBox, box },
                { RipDictKey.Pages, pageCTMs.Select(ctm => new Hashtable {
                    { RipDictKey.Components, new[] { ctm } },
                    { RipDictKey.ContentBBox, new[] { (float[])box.Clone() } } }).ToList() },
            };
        }

        /// <summary>
        /// Runs the rotate-sheet filter alone, with no RipHold, on a one-page sheet; with -1 the
        /// test reads back the rotation the filter chose.
        /// </summary>
        IDictionary RotateSheet(int rotate, bool fit, float[] deviceMM, float[] box)
        {
            Face(step =>
            {
                step[typeof(RipDotParam)] = new RipDotParam { Rotate = rotate };
                step[typeof(DeviceFitToPage)] = new DeviceFitToPage { FitToPage = fit };
            });
            var raw = RipDict.NewRaw();
            ((IDictionary)raw[RipDictKey.Device])[RipDictKey.DeviceSize] = deviceMM;
            ((IDictionary)raw[RipDictKey.Device])[RipDictKey.PageScales] = new float[] { 1, 1 };
            raw[RipDictKey.PrePress] = Sheet(box, new float[] { 1, 0, 0, 1, 0, 0 });
            context[typeof(RipDict)] = raw;
            new PIRotateSheet.Filter().Init(null, face, context);
            return (IDictionary)raw[RipDictKey.PrePress];
        }

        [Fact]
        public void RotateSheetTurnsALandscapeSheetForAPortraitDeviceAndFitsIt()
        {
            // A landscape sheet on a portrait device is turned clockwise by 90 degrees.
            var prepress = RotateSheet(-1, false, new float[] { 300, 400 }, new float[] { 0, 0, 842, 595 });
            Assert.Equal(90, context.Find<RipDotParam>().Rotate);
            Assert.Equal(new float[] { 0, 0, 595, 842 }, (float[])prepress[RipDictKey.PageBBox]);
            var page = ((List<Hashtable>)prepress[RipDictKey.Pages])[0];
            Assert.Equal(new float[] { 0, -1, 1, 0, 0, 842 }, ((float[][])page[RipDictKey.Components])[0]);
            Assert.Equal(new float[] { 0, 0, 595, 842 }, ((float[][])page[RipDictKey.ContentBBox])[0]);
            Assert.Equal(new float[] { 1, 1 }, (float[])prepress[RipDictKey.PageScales]);

            // Fitted, the scale keeps the sheet 11 mm narrower and 20 mm lower than the device.
            prepress = RotateSheet(-1, true, new float[] { 200, 300 }, new float[] { 0, 0, 595.2756f, 841.8898f });
            Assert.Equal(0, context.Find<RipDotParam>().Rotate);
            Assert.Equal(189f / 210f, ((float[])prepress[RipDictKey.PageScales])[0], 4);

            // Rotation 0 leaves the sheet as it is.
            prepress = RotateSheet(0, false, new float[] { 300, 400 }, new float[] { 0, 0, 842, 595 });
            Assert.Equal(new float[] { 0, 0, 842, 595 }, (float[])prepress[RipDictKey.PageBBox]);
        }

        /// <summary>
        /// Returns whether the face was not aborted. The scale multiplies the 254 mm sheet: at 1 it
        /// is 1 mm over the media, at 0.5 it is 127 mm, and at 1.01 it is about 256.5 mm.
        /// </summary>
        bool OverMedia(float finalScale)
        {
            // 720 points is 254 mm; the media is 253 mm wide.
            Face((step, rip) =>
            {
                rip.DeviceDict()[RipDictKey.Size] = new float[] { 253, 300 };
                rip[RipDictKey.OverrideParameters] = new Hashtable { { RipDictKey.OverBox, new float[] { 0, 0, 720, 720 } } };
                ((IDictionary)rip[RipDictKey.Design])[RipDictKey.FinalScale] = new[] { finalScale, finalScale };
            });
            var item = new RipItem();
            Start(new PIRipInitial(), new PIOverMedia()).RipParam(context, ref item);
            return face.Status != ItemStatus.StatusAborted;
        }

        [Fact]
        public void OverMediaAbortsASheetLargerThanTheMediaByMoreThanOneMillimetre()
        {
            Assert.True(OverMedia(1f));
            Assert.Empty(oper.Reports);
            Assert.True(OverMedia(0.5f));
            Assert.False(OverMedia(1.01f));
            Assert.Equal(Tuple.Create("The sheet face \"3_F1\" is larger than the media.", (byte)2), oper.Reports.Single());
        }

        [Fact]
        public void ReportTurnsRipCodesIntoMessages()
        {
            Face(step => { }, new SpotItem { SpotName = NameConst.ProofSpot });
            var chain = Start(new PIRipInitial(), new PIReport());
            var item = new RipItem();
            chain.RipParam(context, ref item);
            // Five codes are sent but only three reports arrive; the last two calls add none.
            item.callBack.ReportMsg(0x9201, "254*508");
            item.callBack.ReportMsg(0x920D, "1");
            item.callBack.ReportMsg(0x8001, "plain warning");
            item.callBack.ReportMsg(0xFFFFF001, "");
            // The only spot is the proof spot a proxy press adds: no spots to tell of.
            item.callBack.ReportMsg(0x920C, "2");
            Assert.Equal(3, oper.Reports.Count);
            Assert.StartsWith("The screen size exceeds the device: 254*508[mm] (10", oper.Reports[0].Item1);
            Assert.Equal(3, oper.Reports[0].Item2);
            Assert.Equal(Tuple.Create("The sheet face \"3_F1\" uses the X screen.", (byte)1), oper.Reports[1]);
            Assert.Equal(Tuple.Create("plain warning", (byte)1), oper.Reports[2]);

            // Colour names that differ in case: the face is put aside as unsuitable.
            context.Fire(new DupColorNameArgs { Colors = new[] { "Red", "red", "Cyan" }, Unique = new[] { "Red", "Cyan" } });
            Assert.Equal(Tuple.Create("3_F1: the colour names Red, red differ only in case.", (byte)2), oper.Reports[3]);
            Assert.Equal(ItemStatus.DataInappropriate, face.Status);
        }

        [Fact]
        public void BmpPolicyPutsOutTheSpotsInTheirRuleOrTheirOwnColour()
        {
            // Gold's rule gives a CMYK value, Silver's rule gives none, and Gray has no rule at
            // all.
            Face((step, rip) =>
            {
                step[typeof(RipDotParam)] = new RipDotParam { Mirror = true, Negate = false };
                step[PISpotPolicy.SpotRuleKey()] = new Dictionary<string, SpotPolicy>
                {
                    { "Gold", new SpotPolicy { useCustom = 1, cmyk = new[] { 0, 0.2f, 1, 0 } } },
                    { "Silver", new SpotPolicy { useCustom = 1 } },
                };
                rip.DeviceDict()[RipDictKey.DevicePageColor] = RipColorMode.HiFi;
            },
                new SpotItem { SpotName = "Gold", C = 0.1f, M = 0.2f, Y = 0.3f, K = 0.4f },
                new SpotItem { SpotName = "Silver", C = 0.5f, M = 0.5f, Y = 0.5f },
                new SpotItem { SpotName = "Gray", C = 1, M = 1, Y = 1, K = 1 });
            // The BMP policy plug-in reads both policies from the context, so they must be there
            // before Start.
            context[typeof(IDotPathPolicy)] = new SharedDotPath { Path = dir };
            context[typeof(IDotFilePolicy)] = new PIDotFileDef.DefaultDotFile();
            Start(new PIRipInitial(), new PIBmpPolicy(), new PIHiFiColor());

            var policy = (FmpPolicy)context.Find<IPageDotPolicy>();
            // The output path is the shared folder joined with the GUID that the run put into the
            // context.
            Assert.Equal(Path.Combine(dir, context.Find<Guid>().ToString()), policy.PathName);
            Assert.Equal(1, policy.Mirror);
            Assert.Equal(0, policy.Negate);
            var spots = policy.SpotItemList;
            Assert.Equal(new[] { 0, 0.2f, 1, 0 }, spots["Gold"]);
            // Silver has a rule without CMYK, so it keeps its own C, M and Y, and K stays 0
            // because it was never set.
            Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 0 }, spots["Silver"]);
            Assert.Equal(new float[] { 0, 0, 0, 1 }, spots["Gray"]);
            // Three names join the face's three spots; the keys are sorted so that the order they
            // were added in does not matter.
            Assert.Equal(new[] { "Blue", "Gold", "Gray", "Green", "Orange", "Silver" }, spots.Keys.OrderBy(o => o));
        }
    }
}
