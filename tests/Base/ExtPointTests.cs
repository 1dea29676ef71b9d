/*
 * Drives node chaining, resource flow and the JDF parameter list through ExtPoint's process-wide
 * service registry. The static constructor plays the host: it loads the test extension, registers
 * a resolver packager and a single Recorder as the notify, filter and system-path services, then
 * loads the base library. Nodes of type NodeType then resolve to JTPNode, whose process is the
 * shared FlowRecorder. Every test instance recreates job 7's folder under the recorder's temp
 * root. Dispose deletes that root and clears the static logs, because the static state outlives
 * each test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Beldevo.Brabetra;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Jdf;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Process.Passive;
using Beldevo.Brabetra.Stock;
using Beldevo.Collections;
using Xunit;

namespace Brabetra.Tests.Base
{
    /// <summary>
    /// An extension that registers a node type the way the Compose plug-in's ExtMain does: through
    /// InitCall, giving up while the resolver packager is not there yet.
    /// </summary>
    [ElecrocExtension]
    class TestNodeExtension
    {
        public const int NodeType = 9401;
        /// <summary>
        /// It is static so that the resolver's factory returns this same instance, the one the
        /// tests read and Dispose clears.
        /// </summary>
        public static readonly FlowRecorder Process = new FlowRecorder();

        private static void ExtMain(IKeyedFactory<Type, object> hub)
        {
            // The callback returns false to give up. The static constructor relies on it being
            // retried once the base library loads.
            ExtPoint.InitCall(() =>
            {
                var finder = ExtPoint.Services.Find<IKeyedPackager<int, INodeResolver>>();
                // Until the packager is registered, Find yields null and registration waits.
                if (finder == null) return false;
                // Rows of this type wrap as JTPNode, which the chain test checks with IsType.
                var resolver = new NodeResolver(row => new JTPNode(row));
                resolver.NodeSvcMap<INodeChain, NodeChainDef>();
                // Every request for INodeProcess gets the one shared FlowRecorder, whatever the
                // node.
                resolver.Services.Register<INodeProcess>(h => Process);
                finder.Register(NodeType, (INodeResolver)resolver);
                return true;
            });
        }
    }

    /// <summary>The node process of the test node type: records what flows in.</summary>
    class FlowRecorder : INodeProcess
    {
        public List<KeyValuePair<int, string[]>> FlowedIn = new List<KeyValuePair<int, string[]>>();
        public Node DBRow { get; set; }
        public IEnumerable<IResource> Input { get; set; }
        public bool Hold { get; set; }
        public void Merge(IEnumerable<IResource> res) { }
        public int Commit(IEnumerable<IResource> res, int prior, params string[] extensions) { return 0; }
        /// <summary>
        /// Stores the node's row ID with the resource names. The returned 100 + ID lets a caller's
        /// result show which node ran: node 2 gives 102.
        /// </summary>
        public int FlowIn(IEnumerable<IResource> res, int prior)
        {
            FlowedIn.Add(new KeyValuePair<int, string[]>(DBRow.ID, res.Select(o => o.Name).ToArray()));
            return 100 + DBRow.ID;
        }
    }

    class Recorder : INodeChainNotify, IFilterFlowRes, ISystemPath
    {
        public List<string> Log = new List<string>();
        public string Root;
        public void PreChain(Node parent, Node child) { Log.Add("PreChain " + parent.ID + ">" + child.ID); }
        public void PostChain(Node parent, Node child) { Log.Add("PostChain " + parent.ID + ">" + child.ID); }
        public void PreBreak(Node parent, Node child) { Log.Add("PreBreak " + parent.ID + ">" + child.ID); }
        public void PostBreak(Node parent, Node child) { Log.Add("PostBreak " + parent.ID + ">" + child.ID); }
        /// <summary>
        /// Logs the conditions joined by "|" and keeps only names ending in "a", so of p1a and p2b
        /// only p1a passes.
        /// </summary>
        public List<IResource> FilterResources(string[] conditions, IResource[] resources)
        {
            Log.Add("Filter " + string.Join("|", conditions));
            return resources.Where(o => o.Name.EndsWith("a")).ToList();
        }
        public string ServerRoot { get { return Root; } }
        /// <summary>
        /// The path ends with a separator. JobLayoutPath returns the same folder, so a condition
        /// file written there is found either way.
        /// </summary>
        public string JobPath(int jobID) { return Path.Combine(Root, "Job" + jobID) + Path.DirectorySeparatorChar; }
        public string JobLayoutPath(int jobID) { return JobPath(jobID); }
    }

    /// <summary>
    /// Every abstract member throws. Only the inherited responseParamList and LoadJDFMinimal are
    /// exercised.
    /// </summary>
    class ParamList : JdfWrapper
    {
        public override XmlElement CreateMinimal() { throw new NotSupportedException(); }
        public override void PrepareCommit(XmlElement root, IEnumerable<IResource> res) { throw new NotSupportedException(); }
        public override void WriteJdf(string param, XmlElement root) { throw new NotSupportedException(); }
        public override string ReadJdf(XmlElement root) { throw new NotSupportedException(); }
        public override void ResolveExtLink(XmlElement root, string JobPath) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// ExtPoint.Services is one per process: every test that registers in it is here,
    /// but MergeTests, which registers the system paths and runs beside none of these.
    /// </summary>
    [Collection("services")]
    public class ExtPointTests : IDisposable
    {
        /// <summary>
        /// The GUID gives each run its own root. The field is static because the services
        /// registered once in the static constructor hold this instance.
        /// </summary>
        static readonly Recorder recorder = new Recorder { Root = Path.Combine(Path.GetTempPath(), "extpoint-" + Guid.NewGuid().ToString("N")) };

        static ExtPointTests()
        {
            // What the host does: load the extensions (ours gives up: no resolver packager yet),
            // register its services, load the base library (NodeEventHandler), which retries.
            ExtPoint.Load(typeof(ExtPointTests).Assembly);
            ExtPoint.Services.Register<IKeyedPackager<int, INodeResolver>>(new KeyedPackager<int, INodeResolver>());
            ExtPoint.Services.Register<INodeChainNotify>(recorder);
            ExtPoint.Services.Register<IFilterFlowRes>(recorder);
            ExtPoint.Services.Register<ISystemPath>(recorder);
            // The resource resolver finder must be registered before the base library loads, like
            // the other services above.
            ExtPoint.Services.Register<IResResolverFinder>(new Beldevo.Brabetra.Stock.Resolver.FindResResolver());
            ExtPoint.Load(typeof(NodeResolver).Assembly);
        }

        public ExtPointTests()
        {
            // This runs per test, because Dispose deletes the whole root after each one.
            Directory.CreateDirectory(recorder.JobPath(7));
        }

        public void Dispose()
        {
            Directory.Delete(recorder.Root, true);
            recorder.Log.Clear();
            TestNodeExtension.Process.FlowedIn.Clear();
        }

        static INode NewNode(int id, int jobNodeID)
        {
            // WrapNode picks the wrapper from NodeType. Job 7 ties the node to the folder made in
            // the constructor.
            return new Node { ID = id, NodeID = jobNodeID, JobID = 7, NodeType = TestNodeExtension.NodeType, Alias = "n", BBox = "" }.WrapNode();
        }

        [Fact]
        public void ChainNextAndBreakNextLinkNodesAndNotifyOnce()
        {
            INode parent = NewNode(1, 10), child = NewNode(2, 11);
            Assert.IsType<JTPNode>(parent);

            parent.ChainNext(child);
            // A repeated ChainNext of the same pair adds no second link and no second
            // notification, as the single Pre/Post pair in the log shows. BreakNext behaves the
            // same way below.
            parent.ChainNext(child);
            Assert.Equal(new[] { 2 }, parent.ChildIDs());
            Assert.Equal(new[] { 1 }, child.ParentIDs());

            parent.BreakNext(child);
            parent.BreakNext(child);
            Assert.Empty(parent.ChildIDs());
            Assert.Empty(child.ParentIDs());
            Assert.Equal(new[] { "PreChain 1>2", "PostChain 1>2", "PreBreak 1>2", "PostBreak 1>2" }, recorder.Log);
        }

        [Fact]
        public void FlowNextFiltersByLineConditionAndCollectsProcIDs()
        {
            INode parent = NewNode(1, 10), child = NewNode(2, 11);
            parent.ChainNext(child);
            // The file name is built from the parent's and child's job node IDs, 10 and 11.
            string condition = Path.Combine(recorder.JobPath(7), "LineCondition10_11.xml");
            // The summary is split into "size > 1", "and" and "pages = 4" even with the double
            // space, as the Filter log line asserts.
            File.WriteAllText(condition, "<Line><Summary Value=\"size > 1 and  pages = 4\"/></Line>");
            var res = new IResource[] { new PageFile { Name = "p1a" }, new PageFile { Name = "p2b" } };

            // Only child 2 receives the flow, so the collected result is FlowIn's 100 + 2.
            Assert.Equal(new[] { 102 }, parent.FlowNext(res, 60));
            Assert.Equal(new[] { "Filter size > 1|and|pages = 4" }, recorder.Log.Where(o => o.StartsWith("Filter")));

            File.Delete(condition);
            // Without the condition file no filter runs, so both resources flow in. FlowedIn then
            // holds [p1a] and then [p1a, p2b].
            parent.FlowNext(res, 60);
            Assert.Equal(new[] { new[] { "p1a" }, new[] { "p1a", "p2b" } }, TestNodeExtension.Process.FlowedIn.Select(o => o.Value));
        }

        [Fact]
        public void ParamListNumbersMediaAndListedValues()
        {
            string xml = Path.Combine(recorder.Root, "dev.xml");
            // The parameters go in dev_para.xml beside the named dev.xml. That is the file whose
            // contents the output shows.
            File.WriteAllText(Path.Combine(recorder.Root, "dev_para.xml"),
                "<Param Device=\"CTP\"><MediaList><Media Name=\"A4\" Dimmension=\"595 842\"/></MediaList>" +
                "<ResolutionList><Resolution Name=\"r1\" DisplayName=\"1200\"/><Resolution Name=\"r2\" DisplayName=\"2400\"/></ResolutionList></Param>");
            var writer = new StringWriter();

            // "Resolution" is listed and "Missing" matches nothing.
            new ParamList { XMLLoc = xml }.responseParamList(writer, new ArrayList { "Resolution", "Missing" });

            // The device type and the media come first, and the media appears although it was not
            // requested. Params are numbered from 1, number= gives their count, and the two empty
            // strings come from the trailing line breaks.
            Assert.Equal(new[] { "[ListParams]", "Param1=DeviceType=CTP", "Param2=Media|Name=A4|Dimmension=595 842",
                "Param3=Resolution|Name=r1|DisplayName=1200", "Param4=Resolution|Name=r2|DisplayName=2400", "number=4", "", "" },
                writer.ToString().Replace("\r", "").Split('\n'));

            // A missing parameter file throws ExceptionBase with the JdfLoadError code.
            var e = Assert.Throws<ExceptionBase>(() => new ParamList { XMLLoc = Path.Combine(recorder.Root, "none.xml") }.responseParamList(writer, new ArrayList()));
            Assert.Equal((int)ErrorNo.JdfLoadError, e.ErrorCode);
            Assert.Throws<ExceptionBase>(() => JdfWrapper.LoadJDFMinimal());
        }
    }
}
