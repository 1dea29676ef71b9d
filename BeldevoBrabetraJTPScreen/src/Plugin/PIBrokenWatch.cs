/*
 * Reports failures in the RIP pipeline as BrokenEventArgs on the job context, each tagged with a
 * prefix that tells where the failure happened. The Filter catches exceptions while chaining
 * participants, and the Participant reports its Broken calls. The PageDotEventWatcher wraps the
 * context's IPageDotEvents so that exceptions in page and pane callbacks are reported too. Every
 * catch rethrows the original exception except the one inside Participant.Broken, which only
 * reports.
 */
using System;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.RIP;
using Beldevo.Brabetra.JTP;


namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
	[Serializable()]
	public class PIBrokenWatch : IPlugin, IPluginInit
	{
		#region IPlugin 成员

		public void Initiate( IProcessHost host )
		{
			host.Starting += ( o, a ) =>
			{ FilterChain.Chain( host.Filters(), (IRipFilter)new Filter()); };
		}

		public void Shutdown( IProcessHost host )
		{
		}

		#endregion

		public void Install( IPlugSite site )
		{
			site.RegisterActSink( this );
		}

		public void Uninstall( IPlugSite site )
		{
		}

		class Filter : RipFilter
		{
			public override int Ordinal
			{ get { return -128; } }

			public override IRipParticipant Init( RipHold rip, IWorkItem item, ContextDict context )
			{
				try
				{
					return FilterChain.Chain(base.Init( rip, item, context ),
						(IRipParticipant)new Participant());
				}
				catch ( Exception e )
				{
					// The failure is reported first; the bare throw then keeps the original stack,
					// so Init still fails for its caller.
					context.Fire<BrokenEventArgs>( new BrokenEventArgs( e )
					{ Prefix = "Broken in Init: " } );
					throw;
				}
			}
		}

		class Participant : RipParticipant
		{
			public override int Ordinal
			{
				get { return -133; }
			}

			public override void BuildContext( ContextDict context )
			{
				// base.BuildContext runs first, so the IPageDotEvents found here is the one in the
				// context at that point; the watcher replaces it and forwards every call to it.
				base.BuildContext( context );
				IPageDotEvents @event = context.Find<IPageDotEvents>();
				context[typeof( IPageDotEvents )] = new PageDotEventWatcher(@event)
				{
					Broken = new Action<Exception>( e =>
						context.Fire<BrokenEventArgs>( new BrokenEventArgs( e )
						{ Prefix = "Broken in IPageDotEvents: " })  )
				};
			}

			public override void Broken( ContextDict context, Exception e )
			{
				try
				{
					context.Fire<BrokenEventArgs>( new BrokenEventArgs( e ) );
					base.Broken( context, e );
				}
				catch ( Exception ie )
				{
					context.Fire<BrokenEventArgs>( new BrokenEventArgs( ie )
					{ Prefix = "Exception in Broken: " } );
				}
			}
		}

		class PageDotEventWatcher : PageDotEventsWrap
		{
			public PageDotEventWatcher( IPageDotEvents next ) : base( next ) { }

			/// <summary>
			/// Assigned in BuildContext to fire BrokenEventArgs; each override below calls it
			/// before rethrowing.
			/// </summary>
			public Action<Exception> Broken { get; set; }

			public override void DotCompleted( object data )
			{
				try
				{
					base.DotCompleted( data );
				}
				catch ( Exception ex )
				{
					Broken( ex );
					throw;
				}
			}

			public override int InitPage( ref Beldevo.RIP.PageBmpInfo2 info, string[] colors, object data )
			{
				try
				{
					return base.InitPage( ref info, colors, data );
				}
				catch ( Exception ex )
				{
					Broken( ex );
					throw;
				}
			}

			public override int PaneStart( string name, object data )
			{
				try
				{
					return base.PaneStart( name, data );
				}
				catch ( Exception ex )
				{
					Broken( ex );
					throw;
				}
			}

			public override int PaneReady( string name, object data )
			{
				try
				{
					return base.PaneReady( name, data );
				}
				catch ( Exception ex )
				{
					Broken( ex );
					throw;
				}
			}

			public override int UninitPage( int pageNo, object data )
			{
				try
				{
					return base.UninitPage( pageNo, data );
				}
				catch ( Exception ex )
				{
					Broken( ex );
					throw;
				}
			}
		}
	}
}
