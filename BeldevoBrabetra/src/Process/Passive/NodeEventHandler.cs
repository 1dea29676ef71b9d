/*
 * Links node chain and node delete events from the hub to notification services. ExtMain connects
 * one handler for each of six event-args types: pre and post chain, pre and post break, and pre
 * and post delete. Each handler looks up INodeChainNotify or INodeDeleteNotify only when its event
 * fires and passes on the parent and child, or the deleted node. If no service is registered at
 * that moment, the event is silently dropped.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;

using Beldevo.Collections;
using Beldevo.Brabetra;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Process.Passive
{
    [ElecrocExtension]
    class NodeEventHandler
    {
        private static void ExtMain(Collections.IKeyedFactory<Type, Object> hub)
        {
            hub.Connect<NodeChainPreChainArgs>(
                (o, a) =>
                {
                    // The lookup happens inside the handler rather than once in ExtMain, so a
                    // service registered after ExtMain runs is still reached.
                    INodeChainNotify cb = ExtPoint.Services.Find<INodeChainNotify>();
                    if (cb != null) 
                        cb.PreChain(a.Parent, a.Child);
                }
            );

            hub.Connect<NodeChainPostChainArgs>(
                (o, a) => 
                {
                    INodeChainNotify cb = ExtPoint.Services.Find<INodeChainNotify>();
                    if (cb != null)
                        cb.PostChain(a.Parent, a.Child);                    
                }
            );

            hub.Connect<NodeChainPreBreakArgs>(
                (o, a) => 
                {
                    INodeChainNotify cb = ExtPoint.Services.Find<INodeChainNotify>();
                    if (cb != null)
                        cb.PreBreak(a.Parent, a.Child); 
                }
            );

            hub.Connect<NodeChainPostBreakArgs>(
                (o, a) =>
                {
                    INodeChainNotify cb = ExtPoint.Services.Find<INodeChainNotify>();
                    if (cb != null)
                        cb.PostBreak(a.Parent, a.Child); 
                }
            );

            // Delete events carry a single node, so they go to INodeDeleteNotify instead of the
            // chain notifier.
            hub.Connect<NodePreDeleteArgs>(
                (o, a) => 
                {
                    INodeDeleteNotify cb = ExtPoint.Services.Find<INodeDeleteNotify>();
                    if (cb != null)
                        cb.PreDelete(a.Node);
                }
            );

            hub.Connect<NodePostDeleteArgs>(
                (o, a) =>
                {
                    INodeDeleteNotify cb = ExtPoint.Services.Find<INodeDeleteNotify>();
                    if (cb != null)
                        cb.PostDelete(a.Node);
                }
            );
        }
    }

}
