/*
 * When the device colour mode is HiFi, the filter wraps the current IDotFilePolicy in
 * PolicyAddHifiColor and stores it back in the context. The wrapper passes dot file names through
 * unchanged. It adds Orange, Blue and Green spot entries, four values each, to the policy object
 * that the next policy returns.
 */
using System;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;
using System.Collections.Generic;

namespace Beldevo.Brabetra.JTP.Screen.Plugin {
	[Serializable]
	public class PIHiFiColor : IPlugin, IPluginInit {
		public class PolicyAddHifiColor : IDotFilePolicy {
			public IDotFilePolicy Next { get; set; }

			virtual public string DotFileName(ISheetFace face, string color) {
				return Next.DotFileName(face, color);
			}

			/// <summary>
			/// The spot list is set on the same object that the next policy returned, and that
			/// object is then returned.
			/// </summary>
			virtual public FmpPolicy Policy(string path) {
				var base_policy = Next.Policy(path);

				var fPolicy = base_policy as FmpPolicy;
				fPolicy.SetSpotItemList(new Dictionary<string, float[]>() { 
						{ "Orange", new float[] {0, 0.72f, 0.88f, 0} },
						{ "Blue", new float[] {1, 1, 0, 0 } },
						{ "Green", new float[] {1, 0, 1, 0 } }
					});
			
				return fPolicy;
			}
		}
		private class Filter : RipFilter {
			public override int Ordinal { get { return 0; } }

			public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context) {
				RipColorMode mode = context.RipDict().DeviceDict().ColorMode();
				// In any other colour mode, the context's dot file policy is left as it was.
				if (mode == RipColorMode.HiFi) {
					var policy = context.Find<IDotFilePolicy>();
					context[typeof(IDotFilePolicy)] = new PolicyAddHifiColor()
					{
						Next = policy
					};
				}

				return base.Init(rip, item, context);
			}
		}

		public void Initiate(IProcessHost host) {
			host.Starting += (o, a) => {
				FilterChain.Chain(host.Filters(), new Filter());
			};
		}
		public void Shutdown(IProcessHost host) {
		}
		public void Install(IPlugSite site) {
			site.RegisterActSink(this);
		}
		public void Uninstall(IPlugSite site) {
		}
	}
}
