/*
 * Hooks a RIP participant into every job the host processes: when the host starts, a Filter is
 * chained onto its RIP filters, and that filter attaches a Participant to each work item. The
 * Participant puts an FmpPolicy into the job context. The policy is built from the dot directory,
 * the ticket's mirror and negate flags, and a CMYK value for each spot colour. When a pane is
 * ready, the Participant renames the pane file and fires BmpRawPathNameArgs. Once the work item
 * completes, it deletes the files whose names begin with the job's Guid.
 */
using System;
using System.Collections.Generic;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using System.IO;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.JTP.Screen.JDF;
using Beldevo.RIP.Local;
using Beldevo.Workflow.Document;
using System.Diagnostics;
using Beldevo.RIP;
using Beldevo.Interop;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
	/// <summary>
	/// Event payload fired after a pane file has been renamed, carrying the colour name and the
	/// full path without the .fmp extension.
	/// </summary>
	[Serializable]
	public class BmpRawPathNameArgs : EventArgs
	{
		public string Color { get; set; }
		public string PathName { get; set; }
	}

	[Serializable()]
	public class PIBmpPolicy : IPlugin, IPluginInit
	{
		#region IPlugin 成员

		public void Initiate( IProcessHost host )
		{
			host.Starting += ( o, a ) =>
			{
				FilterChain.Chain( host.Filters()
				, (IRipFilter)new Filter() );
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

		class Participant : RipParticipant
		{
			readonly IWorkItem Item;
			readonly ISheetFace Face;

			public Participant( IWorkItem item )
			{
				Item = item;
				// The sheet face comes from the document item the work item originates from; its
				// SpotList drives the CMYK table built in CreatePolicy.
				Face = (ISheetFace)item.FindOrigin<Beldevo.Workflow.Document.IDocItem>().ItemData;
			}

			public override int Ordinal { get { return 16; } }

			public override void BuildContext( ContextDict context )
			{
				OperItem op = (OperItem)Item.Ancestor().Origin;
				RipHold hold = context.Find<RipHold>();
				context[typeof( IPageDotPolicy )] = CreatePolicy( op, context, hold );
				
				context.Connect<PaneReadyArgs>( ( o, a ) =>
				{
					string path = context.Find<IDotPathPolicy>().SharedPath( Item );
					Guid id = context.Find<Guid>();
					// For job Guid G, page 3 and colour 1 this gives G.3.1.fmp in the shared path;
					// name then drops the last extension, giving G.3.1.
					string raw = string.Format("{0}.{1}.{2}.fmp", id, a.PageNo, a.ColorNo);
					raw = Path.Combine( path, raw );
					string name = raw.Substring( 0, raw.LastIndexOf('.') );

					try
					{
						// 移除旧文件
						File.Delete( name );
						Stopwatch watch = new Stopwatch();
						watch.Start();
						int sleepTime = 500;
						// 由于驱动实现，此处可能返回空指针，故延时
						while ( !File.Exists( raw ) )
						{
							System.Threading.Thread.Sleep( sleepTime );
							// The loop gives up after more than 20 × 500 ms, about ten seconds; if
							// the file is still absent, File.Move throws and the catch below
							// deletes the raw path and rethrows.
							if ( watch.ElapsedMilliseconds > 20 * sleepTime )
								break;// 假的，防止挂在提交操作上
						}
						watch.Stop();
						File.Move( raw, name );
					}
					catch
					{
						File.Delete( raw );
						throw;
					}
					context.Fire( new BmpRawPathNameArgs()
						   {
							   PathName = name,
							   Color = a.Color
						   } );
				} );

				// 每作业每帧的处理完之后，删除已生成的raw.
				Item.StatusChanged += ( o, a ) =>
				{
					if ( !WorkItem.IsCompleted( a.Changed ) )
						return;
					string path = context.Find<IDotPathPolicy>().SharedPath( Item );
					Guid id = context.Find<Guid>();

					try
					{
						// The pattern matches every file whose name begins with the job Guid, so
						// both leftover .fmp files and renamed ones are removed; any failure while
						// deleting is swallowed.
						foreach ( string file in Directory.GetFiles( path,
						  string.Format( "{0}*", id ) ) )
							File.Delete( Path.Combine( path, file ) );
					}
					catch
					{ }
				};
				base.BuildContext( context );
			}

			private Dictionary<string, SpotPolicy> SpotRule()
			{
				Dictionary<string, SpotPolicy> rule =
					(Dictionary<string, SpotPolicy>)Item.StepParam()[PISpotPolicy.SpotRuleKey()];
				// A null rule table becomes an empty one, so every spot falls back to the CMYK
				// values stored on the sheet face.
				if ( rule == null )
					rule = new Dictionary<string, SpotPolicy>(0);
				return rule;
			}

			private FmpPolicy CreatePolicy( OperItem oper, ContextDict context, RipHold rip )
			{
				string path = context.Find<IDotPathPolicy>().DotPath( Item );

				// 通过stepParam()找到TicketMask，据此确定黑白
				RipDotParam param = Item.StepDict().Find<RipDotParam>();

				Guid id = context.Find<Guid>();
				IDotFilePolicy policy = context.Find<IDotFilePolicy>();

				FmpPolicy result = policy.Policy( Path.Combine(path,id.ToString()) );
				result.Mirror = Convert.ToInt32(param.Mirror);
				result.Negate = Convert.ToInt32(param.Negate);

				Dictionary<string, SpotPolicy> rule = this.SpotRule();
				Dictionary<string, float[]> cmyk = new Dictionary<string, float[]>();
				SpotPolicy policyItem;
				foreach ( SpotItem item in Face.SpotList )
				{
					// A rule overrides the face's CMYK only when one exists for that spot name and
					// carries a non-null cmyk array.
					if ( rule.TryGetValue( item.SpotName, out policyItem ) &&
						policyItem.cmyk != null )
						cmyk[item.SpotName] = policyItem.cmyk;
					else
						cmyk[item.SpotName] = new float[] { item.C, item.M, item.Y, item.K };
				}
				// This entry is set after the loop, so a spot named Gray on the face is always
				// replaced by 0,0,0,1.
				cmyk["Gray"]= new float[]{0, 0, 0, 1};
				result.SetSpotItemList( cmyk );

				return result;
			}
		}

		class Filter : RipFilter
		{
			public override IRipParticipant Init( RipHold rip, IWorkItem item, ContextDict context )
			{
				return FilterChain.Chain(base.Init( rip, item, context ),
					(IRipParticipant) new Participant( item ) );
			}
		}
	}
}
