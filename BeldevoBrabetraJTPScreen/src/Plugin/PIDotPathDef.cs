/*
 * Supplies per-job dot parameters and output locations. WrapDotParam copies the dot parameters and
 * fit-to-page setting from the operation's JDF into the item's step parameters, keyed by type. The
 * Filter creates the job's output directory on the RIP host. It then stores a DefaultDotPath in
 * the context, which returns that same directory for both the dot path and the shared path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Beldevo.Workflow.Process;
using System.IO;
using Beldevo.Workflow.Resource.RIP;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Brabetra;
using Beldevo.Brabetra.JTP.Screen.JDF;
using Beldevo.Brabetra.JTP;
using Beldevo.Workflow.Document;


namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
	public class WrapDotParam : WrapInputV
    {
		public override int Ordinal
        {
            get { return -10; }
        }

        public override bool Wrap( object input, IEnqueue call )
        {
            IExecItem testItem = input as IExecItem;
            if ( testItem == null )
                return false;

            OperItem op = (OperItem)testItem.Origin;

			RipDotParam param = TicketJDF.GetDotParam( op.Jdf );
			IDictionary dict = testItem.StepParam();
			dict[typeof( RipDotParam )] = param;

			// DeviceFitToPage is a value type here: it is set field by field and stored boxed in
			// the dictionary.
			DeviceFitToPage devFit;
			devFit.FitToPage = TicketJDF.GetFitToPage( op.Jdf);
			dict[typeof(DeviceFitToPage)] = devFit;
            // Both paths return false; this wrapper only adds entries to the step parameters.
            return false;
        }
	}

	[Serializable()]
	public class PIDotPathDef : IPlugin, IPluginInit
	{
		#region IPlugin 成员

		public void Initiate( IProcessHost host )
		{
			host.Starting += ( o, a ) =>
			{
				FilterChain.Chain( host.Filters(), (IRipFilter)new Filter() );
			};
		}

		public void Shutdown( IProcessHost host )
		{
			;// nothing to do
		}

		#endregion

		public void Install( IPlugSite site )
		{
			site.RegisterActSink( this );
		}

		public void Uninstall( IPlugSite site )
		{
		}

		private class DefaultDotPath : IDotPathPolicy
		{
			public string Path { get; set; }
			/// <summary>
			/// The work item is ignored, so every item of the job gets the same directory.
			/// </summary>
			public string DotPath( IWorkItem item )
			{
				return Path;
			}

			public string Shared { get; set; }

			public string SharedPath( IWorkItem item )
			{
				return Shared;
			}
		}

		private class Filter : RipFilter 
		{
			public override int Ordinal { get { return -128; } }

			public override IRipParticipant Init( RipHold rip, IWorkItem item, ContextDict ctx )
			{
				// 每个原稿的fmp目录
				OperItem op = (OperItem)item.Ancestor().Origin;
				// For host rip01 and job A this becomes \\rip01\Output_FrameBmp\A; CreateDirectory
				// does nothing if the directory already exists.
				string path = string.Format( @"\\{0}\Output_FrameBmp", rip.Rip.Host );
				path = Path.Combine( path, op.JobName );
				Directory.CreateDirectory( path );

				ctx[typeof(IDotPathPolicy)] = new DefaultDotPath()
				{
					Path = path,
					Shared = path
				};
				return base.Init( rip, item, ctx );
			}
		}

	}
}
