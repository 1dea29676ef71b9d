/*
 * Registers a node resolver for composed nodes when the extension point runs its init callback.
 * The callback maps each node service interface to an implementation on the resolver's service
 * map, then registers the resolver under key 401 with the packager found among the services.
 */
using System;
using Beldevo.Collections;
using Beldevo.Brabetra;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Process.Resolver;
using Beldevo.Brabetra.Process.Compose.Contract;

namespace Beldevo.Brabetra.Process
{
    [ElecrocExtension]
    internal class Composer
    {
        private static void ExtMain(IKeyedFactory<Type, object> hub)
        {
            ExtPoint.InitCall(delegate()
            {
                IKeyedPackager<int, INodeResolver> finder = ExtPoint.Services.Find<IKeyedPackager<int, INodeResolver>>();
                // Without a packager there is nowhere to register, so the callback returns false
                // and maps nothing.
                if (finder == null) return false;

                ComposeNodeResolver resolver = new ComposeNodeResolver();
                var svc = resolver.Services;
                svc.NodeSvcMap<INodeChain, ComposeNodeChain>();
                svc.NodeSvcMap<INodeResList, NodeResListDef>();
                svc.NodeSvcMap<INodeProcess, ComposeFakeNodeProcess>();
                svc.NodeSvcMap<INodeProcess2, NodeProcess2Def>();
                svc.NodeSvcMap<IComposeNodeProcess, ComposeNodeProcess>();

                finder.Register(401, (INodeResolver)resolver);

                return true;
            }); 
        }
    }
}
