/*
 * Prepares sheet geometry for the RIP: the filter moves PageScales from the device dictionary to
 * the prepress dictionary. It then applies the RipDotParam rotation to the sheet's bounding box
 * and pages, where a negative rotation means it is chosen automatically. In fit-to-page mode, it
 * replaces the scales with one uniform factor that fits the rotated page inside the device size
 * minus fixed margins. The rotation actually applied is written back to RipDotParam in the
 * context.
 */
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Beldevo.Workflow.Process.RIP.Ticket;

namespace Beldevo.Brabetra.JTP.Screen.Plugin {
	using Beldevo.Brabetra.JTP.Screen;

	[Serializable]
	public class PIRotateSheet : IPlugin, IPluginInit {
		public class Filter : RipFilter {
			public override int Ordinal { get { return -30; } }

			public override IRipParticipant Init(RipHold rip, IWorkItem item, Beldevo.Workflow.Process.ContextDict context) {
				var dict = context.RipDict();
				var rip_device = (IDictionary)dict[RipDictKey.Device];
				var rip_prepress = (IDictionary)dict[RipDictKey.PrePress];
				var paramImp = item.StepDict().Find<RipDotParam>();

				// After the move, later code, including CalcRotate, reads the scales from the
				// prepress sheet dictionary.
				rip_prepress[RipDictKey.PageScales] = rip_device[RipDictKey.PageScales];
				rip_device.Remove(RipDictKey.PageScales);

				var mm = dict.DeviceDict()[RipDictKey.DeviceSize] as float[];
				var scales = rip_prepress[RipDictKey.PageScales] as float[];

				var fitToPage = item.StepDict().Find<DeviceFitToPage>();
				if (fitToPage.FitToPage) {
					// Setting the scales to 1 before rotating makes CalcRotate compare the
					// unscaled page size with the device.
					scales[0] = scales[1] = 1f;
					paramImp.Rotate = RotateSheet(dict, rip_prepress, paramImp.Rotate);

					var mediaBox = rip_prepress[RipDictKey.PageBBox] as float[];
					// The box is read after rotation and converted from points to millimetres: 612
					// pt gives 612 / 72 * 25.4 = 215.9 mm.
					var widthMM = (mediaBox[2] - mediaBox[0]) / 72f * 25.4f;
					var heightMM = (mediaBox[3] - mediaBox[1]) / 72f * 25.4f;
					// 11 mm of width and 20 mm of height are taken off the device size, and the
					// smaller ratio keeps the page inside both. For a 300x400 mm device and a
					// 215.9x279.4 mm page, 289 / 215.9 ≈ 1.339 and 380 / 279.4 ≈ 1.360, so 1.339
					// is used.
					var widthScale = (mm[0] - 11) / widthMM;
					var heightScale = (mm[1] - 20) / heightMM;
					if (widthScale > heightScale) {
						widthScale = heightScale;
					}
					scales[0] = scales[1] = widthScale;
				} else {
					paramImp.Rotate = RotateSheet(dict, rip_prepress, paramImp.Rotate);
				}

				context[typeof(RipDotParam)] = paramImp;

				return base.Init(rip, item, context);
			}

			/// <summary>
			/// A rotation of 0 returns at once. A negative one is resolved by CalcRotate to 0 or
			/// 90, and a positive one is used as given. The copied box passed to RotationCTM is
			/// stored as the new PageBBox, and each page's first component matrix and first content
			/// box are transformed by the same matrix.
			/// </summary>
			public static int RotateSheet(RipDict dict, IDictionary sheet, int rot) {
				if (rot == 0) {
					return rot;
				} else if (rot < 0) {
					rot = CalcRotate(dict, sheet);
					if (rot == 0) {
						return rot;
					}
				}

				var bbox = sheet[RipDictKey.PageBBox] as float[];
				bbox = MatrixOper.Copy(bbox);
				var ctm = MatrixOper.RotationCTM(bbox, rot);
				sheet[RipDictKey.PageBBox] = bbox;

				var pages = sheet[RipDictKey.Pages] as List<Hashtable>;
				foreach (var page in pages) {
					var comp = page[RipDictKey.Components] as float[][];
					var boxCTM = page[RipDictKey.ContentBBox] as float[][];
					comp[0] = MatrixOper.Prepend(ctm, comp[0]);
					boxCTM[0] = MatrixOper.RotateBBox(ctm, boxCTM[0]);
				}

				return rot;
			}

			public static int CalcRotate(RipDict dict, IDictionary sheet) {
				var bbox = sheet[RipDictKey.PageBBox] as float[];
				float width = bbox[2] - bbox[0];
				float height = bbox[3] - bbox[1];

				var device_size = dict.DeviceDict()[RipDictKey.DeviceSize] as float[];
				var scales = sheet[RipDictKey.PageScales] as float[];
				width *= scales[0];
				height *= scales[1];
				// The product is negative when the page and the device differ in orientation,
				// which gives 90: a 600x800 page on a 400x300 device gives (-200) * 100 < 0. A
				// square page or device gives 0, so no rotation.
				if ((width-height)*(device_size[0]-device_size[1]) < 0) {
					return 90;
				}

				return 0;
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
