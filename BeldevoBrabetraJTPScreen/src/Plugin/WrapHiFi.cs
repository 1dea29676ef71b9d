/*
 * For IExecItem input whose device colour mode is HiFi, sets CMMModuleType to 16 in the colour
 * compression dictionary of the item's RIP parameters. It returns false in every case, including
 * non-exec input.
 */
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;
using System.Collections;
using Beldevo.PUP;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
	public class WrapHiFi : WrapInputV {
		public override int Ordinal { get { return -9; } }

		public override bool Wrap(object input, IEnqueue call) {
			var item = input as IExecItem;
			if (item == null) {
				return false;
			}

			var dict = item.RipParam();

			if (dict.DeviceDict().ColorMode() == RipColorMode.HiFi) {
				var compression = dict[RipDictKey.Compression] as IDictionary;
				var color = compression[RipDictKey.ColorCompress] as IDictionary;
				color["CMMModuleType"] = 16;
			}
			return false;
		}
	}
}
