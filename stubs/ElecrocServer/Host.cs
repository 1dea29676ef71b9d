// Stand-in for the Elecroc workflow server (see Program.cs): what the host program registers in
// ExtPoint.Services for the base library and the plug-ins, each in its plainest form.
using System;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Stock;
using Beldevo.Collections;
using Elecroc.Cache;

namespace Beldevo.Brabetra.ElecrocServer
{
    static class Host
    {
        public static void Register(string conn)
        {
            var services = ExtPoint.Services;
            services.Register<DBContext>(hub => DBContext.Current != null ? new DBContext(DBContext.Current) : new DBContext(conn));
            services.Register<IIntKeyCache<JTPClass>>(new IntKeyCache<JTPClass>());
            services.Register<ISystemPath>(ElecrocSvc.Instance);
            var resolvers = new Beldevo.Brabetra.Stock.Resolver.FindResResolver();
            // The source files AddSrcFile registers and the INX files AddInxFile registers are files named by their path, as the base library's PDFFile.
            resolvers.AddSingleton(ResTypeID.FilePDL, new Beldevo.Brabetra.Stock.Resolver.PDFFileResolver());
            resolvers.AddSingleton(ResTypeID.INX, new Beldevo.Brabetra.Stock.Resolver.PDFFileResolver());
            // The custom marks (Marks.cs) are PDF pages.
            resolvers.AddSingleton(ResTypeID.CustomMarkPDF, new Beldevo.Brabetra.Stock.Resolver.PageResolver());
            services.Register<IResResolverFinder>(resolvers);
            services.Register<IKeyedPackager<int, INodeResolver>>(new NodeResolvers());
            // The base library's own extensions (the node event handler).
            ExtPoint.Load(typeof(DBContext).Assembly);
            // The PDF opener of the imposition; the plug-ins, the JTPs and the submission of their work.
            services.Register<IPDFOpen>(new Beldevo.Brabetra.JTP.Norm.PDFSecurity());
            JTPHost.Register(services);
        }
    }

    /// <summary>
    /// The node resolvers by node type: a plug-in registers its own type (Compose 401); every other
    /// node is a JTP node with the base library's node services.
    /// </summary>
    class NodeResolvers : IKeyedPackager<int, INodeResolver>
    {
        readonly KeyedPackager<int, INodeResolver> _registered = new KeyedPackager<int, INodeResolver>();
        readonly INodeResolver _jtp = JTPResolver();

        static INodeResolver JTPResolver()
        {
            var resolver = new NodeResolver(row => new JTPNode(row));
            resolver.NodeSvcMap<INodeChain, NodeChainDef>();
            resolver.NodeSvcMap<INodeResList, NodeResListDef>();
            // A JTP node's commit and flow submit its ticket to its JTP.
            resolver.Services.Register<INodeProcess>(hub => new NodeProcessDef { DoCommit = CommitHelper.CommitJTP, DoCommitEx = CommitHelper.CommitJTPEx });
            resolver.NodeSvcMap<INodeProcess2, NodeProcess2Def>();
            resolver.NodeSvcMap<INodeProcessFlow, NodeProcessFlowDef>();
            return resolver;
        }

        public INodeResolver Make(int key) { return _registered.Make(key) ?? _jtp; }
        public void Register(int key, Func<IKeyedFactory<int, INodeResolver>, INodeResolver> creator) { _registered.Register(key, creator); }
        public void AddSingleton(int key, INodeResolver val) { _registered.AddSingleton(key, val); }
        public KeyedCache<int, INodeResolver> CacheMake() { return new KeyedCache<int, INodeResolver>(this); }
    }
}
