/*
 * Writes screened ink preview files during the RIP for items whose step parameters contain an
 * InkParam. The plugin chains a Filter when the host starts, and the Filter adds a Participant for
 * those items. In BuildContext, the Participant replaces the page dot policy with a PreviewPolicy
 * that writes LZW-compressed output into a per-job folder under the ink path at the ink
 * resolution. It also handles BmpRenameArgs: when bCIPRotate is false it rotates the rendered file
 * through a COM object. It then copies the file beside the final output with a DOW extension and
 * deletes the original.
 */
using System;
using Beldevo.PUP;
using Beldevo.Interop;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;
using Beldevo.Workflow.Document;
using Beldevo.RIP.Local;
using Beldevo.Brabetra.JTP.Screen;
using System.IO;

namespace Beldevo.Brabetra.JTP.Screen.Plugin {
	[Serializable]
	public class PIGenCIP : IPlugin, IPluginInit {
		class Participant : RipParticipant {
			/// <summary>
			/// The work item must be an IDividedWorkItem, or this cast throws.
			/// </summary>
			public Participant(IWorkItem item) { Item = (IDividedWorkItem)item; }
			public override int Ordinal { get { return 17; } }

			IDividedWorkItem Item;
			InkParam Param;
			public ISheetFace Sheet { get { return (ISheetFace)DivideHelper.FindOrigin<IDocItem>(Item).ItemData; } }
			public int FaceIndex { get { return (int)DivideHelper.AncestorWithIndex<int>(Item).DivideIndex; } }

			public override void BuildContext(ContextDict context) {
				Param = Item.StepDict().Find<InkParam>();

				IPageDotPolicy dot_policy = context.Find<IPageDotPolicy>();
				Guid jobId = context.Find<Guid>();
				string strLibDataPath = Param.strInkPath;
				// Previews go to a folder under strInkPath named after the job Guid, and the float
				// ink resolution is truncated to an int.
				context[typeof(IPageDotPolicy)] = new PreviewPolicy(dot_policy, System.IO.Path.Combine(strLibDataPath, jobId.ToString())) {
					ResXY = (int)Param.fInkRes,
					Compress = CompressMode.LZW
				};

				context.Connect<BmpRenameArgs>((o, args) => {
					string input = args.OriginFile;
					string output = Path.ChangeExtension(args.FinalPathName, "DOW");

					input = Path.Combine(strLibDataPath, input);

					// The rotation here undoes the dot rotation by turning through 360 minus it,
					// so a rotation of 90 gives 270.
					if (!Param.bCIPRotate) {
						var rip = context.Find<RipHold>();
						IRotateTIF itif = (IRotateTIF)COMActivator.HostCOM<GenCIP3Class>(rip.COMHost);
						var rot = context.Find<RipDotParam>().Rotate;
						itif.Rotate(input, 360 - rot);
					}

					// Proof-line colours skip the copy but still reach the finally block, so their
					// input file is deleted too. An IOException during the copy is ignored, and
					// the input is still deleted.
					try {
						if (Beldevo.Brabetra.NameConst.IsProofLine(args.Color)) {
							return;
						}

						File.Copy(input, output, true);
					} catch (IOException) {
					} finally {
						File.Delete(input);
					}
				});

				// The base context is built only after the policy swap and the rename handler are
				// in place.
				base.BuildContext(context);
			}
		}

		class Filter : RipFilter {

			public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context) {
				var param = item.StepParam();
				if (param.Contains(typeof(InkParam)))
					return FilterChain.Chain(base.Init(rip, item, context), new Participant(item));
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
