/*
 * Adds a RIP filter that sets the screen angle for presep work items. When the host starts, the
 * plugin chains a Filter into the host's IRipFilter chain. For items whose origin is PresepOrigin,
 * the filter marks SepAngle as a locked device key and writes one angle, repeated for all four
 * printer angle slots, before deferring to the base Init. The angle is taken from the ScreenInfo
 * list in the step parameters: an entry for the item's color first, then a shared entry with an
 * empty Pane, otherwise 75 degrees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Ghost;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    [Serializable]
    public class PIAdjustSep : IPlugin, IPluginInit
    {
        #region IPluginInit 成员

        public void Initiate(IProcessHost host)
        {
            host.Starting += (o, a) =>
            {
                FilterChain.Chain<IRipFilter>(host.Filters(), new Filter());
            };
        }

        public void Shutdown(IProcessHost host)
        {
        }

        #endregion

        #region IPlugin 成员

        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }

        #endregion

        class Filter : RipFilter
        {
            public override int Ordinal
            {
                get
                {
                    return -32;
                }
            }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                if (item.Origin is PresepOrigin)
                {
                    var device = context.RipDict().DeviceDict();
                    device[RipDictKey.LockedKeys] = new[] { RipDictKey.SepAngle };
                    AdjustAngle(context, item);
                }
                return base.Init(rip, item, context);
            }

            static void AdjustAngle(ContextDict context, IWorkItem item)
            {
                var items = (List<ScreenInfo>)item.StepParam()[typeof(ScreenInfo)];
                if (items == null)
                {
                    return;
                }
                // The divided item's index is the separation color name, matched against each
                // ScreenInfo Pane.
                string color = ((IDividedWorkItem)item).IndexOf<string>();
                //首先查找有无相同名字的网线
                var result = items.FirstOrDefault(o => (o.Pane == color));
                float angle = 75.0f;
                // A null Pane on the result is how the lookup detects that no entry matched.
                if (result.Pane != null)
                {
                    angle = result.Angle;
                }
                else
                {
                    //其次查找有无公用网线
                    result = items.FirstOrDefault(o => (o.Pane == string.Empty));
                    if (result.Pane != null)
                    {
                        angle = result.Angle;
                    }
                }
                // With items {Pane "Cyan", 15} and {Pane "", 45} and color "Black", the shared
                // entry wins and all four slots become 45.
                var printer = (System.Collections.IDictionary)context.RipDict()[RipDictKey.Printer];
                printer[RipDictKey.Angle] = new float[] { angle, angle, angle, angle };
            }
     }
    }
}
