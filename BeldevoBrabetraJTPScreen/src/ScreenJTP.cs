/*
 * Runs screen RIP operations through a process host held in Slave. Init creates the host and
 * installs its plugins and input wrappers, and AddSlave adds one RIP engine for a machine. Connect
 * then clones that engine up to the count the host service reports, fires JTPInitArgs and
 * initiates the host before the base connect. RunOP builds a workflow around the host for each
 * operation and maps the process ID to its execution until it completes; it reports failure if
 * submission throws. StopJTP shuts the host down and unloads its resources.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Execute;
using Beldevo.Workflow.Resource;
using Beldevo.Workflow.Resource.RIP;
using Beldevo.Interop;
using Beldevo.Workflow.Resource.License;
using Beldevo.Brabetra.JTP.Screen.Plugin;
using System.Collections;
using Beldevo.Brabetra.JTP.Screen.JDF;
using Beldevo.RIP.Interop;
using Beldevo.RIP.Local;
using System.Diagnostics;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.DigiPress.PlatformService;
using Beldevo.Collections;

namespace Beldevo.Brabetra.JTP.Screen
{
	/// <summary>
	/// 屏幕JTP
	/// </summary>
	[ComVisible( true )]
	[Guid( "45134BF3-437F-43f2-9736-6FF96E1824A0" )]
	public class ScreenJTP : PlatformedJTP, IPJTPInfo
	{
		/// <summary>
		/// This field is static, so the last host passed to AddSlave is visible to every instance.
		/// </summary>
		public static string m_MachineName = null;
        public IProcessHost Slave
        {
            get;
            protected set;
        }

        protected override void Init()
        {
 
            // AddSlave, Connect, RunOP and the other members all use the host created here.
            Slave = ProcessingExAct.Activate();
            Processing.ResourceBasedV( Slave );
			Slave.Install( new FailSafe() );
            Slave.Install( new Beldevo.Workflow.Process.RIP.Ripping() );
			Slave.Install( new Beldevo.Workflow.Process.RIP.DefaultPageDotPlugin() );
			Slave.Install( new Beldevo.Workflow.Process.RIP.PaneReadyEventPlugin() );
			Slave.Install( new Beldevo.Workflow.Process.RIP.SaveTIFPlugin() );
			// 分解ticket中的inputoffer和imageoffer参数
			Slave.Install(new Beldevo.Workflow.Process.RIP.Dict2TicketPlugin());

			Slave.Install( new PINewMarkGen() );
			Slave.Install( new PISheetDict() );
			Slave.Install( new PIRipInitial() );
			Slave.Install( new PIReport() );
			Slave.Install( new PIForcedAbort() );
			Slave.Install( new PIBmpPolicy() );
			Slave.Install( new PIDotPathDef() );// where and under which names the dot files are written
			Slave.Install( new PIDotFileDef() );

			Slave.Install( new PIBuildTIF() );
			Slave.Install( new PIBlankiller() );// 色阶白条

			Slave.Install( new PIRotateSheet() );

			Slave.Install( new PISpotPolicy() );
			FilterChain.InstallFilter<IWrapInputV, WrapGenSpotPolicy>(Slave);

			Slave.Install( new PIGenCIP() );// 生成cip段文件

			FilterChain.InstallFilter<IWrapInputV, WrapCIParam>( Slave );
			FilterChain.InstallFilter<IWrapInputV, WrapDotParam>( Slave );
            FilterChain.InstallFilter<IWrapInputV, WrapJDFParam>( Slave );
			FilterChain.InstallFilter<IWrapInputV, WrapNewMarkParam>( Slave );
			FilterChain.InstallFilter<IWrapInputV, WrapProgress>( Slave );

            Slave.Install( new PIDivideOperJDF() ); // 拆分JDF
			Slave.Install( new PIDivideLayout() );
            Slave.Install( new PIPickupOnFail() );
            Slave.Install( new DividePresep() );

			// 外挂色、印张面
			FilterChain.InstallFilter<IWrapInputV, WrapSheetFace>(Slave);

			// Trace
			Slave.Install( new PITraceDef() );
			Slave.Install( new PITraceProvider( "Elecroc.Screen" ) );
			FilterChain.InstallFilter<IWrapInputV, WrapHiFi>( Slave );

			// 覆膜取齐工序
			Slave.Install(new PIOverMedia());
			// HiFi用色选择
			Slave.Install(new PIHiFiColor());
			Slave.Install(new PICheckKernelVersion());
        }

		public static RipInstIA NewSlave( Action<RipInstIA> setup )
		{
			RipInstIA res = new RipInstIA();
			// setup fills in the instance's settings before Load; a false result from Load becomes
			// a COMException, so that engine never reaches a cluster.
			setup( res );
			// RIP 只是检查，若有必要用时再 attach
			if ( !res.Load() )
			    throw new COMException();
			return res;
		}

		protected override void AddSlave( string host )
		{
			MachineName = host;
			IResCluster cluster = PluginHelper.Request<IResCluster>( Slave );
			cluster.Add( NewSlave(
				new Action<RipInstIA>(
				res =>
				{
					// IdleTime is cleared only when the NoIdle setting is true; otherwise the
					// instance keeps its default.
					if (ServerConfig.ValueBool("NoIdle"))
					    res.IdleTime = TimeSpan.Zero;
					// 在本机上启动的引擎一律不计算空闲时间，防止休眠状态下的引擎自动退出
					res.Host = host;
					res.DongleID = DongleID;
					res.ModuleName = @"PDFRIP.dll";
					res.ActiveCMS = CMSModule.CToPT;
				} ) ) );
			m_MachineName = host;
		}


		/// <summary>
		/// 返回当前运行pJTP的情况
		/// </summary>
        int IPJTPInfo.PJTPStatus()
        {
			IResCluster cluster = PluginHelper.Request<Beldevo.Workflow.Resource.IResCluster>( Slave );
			return cluster.Items.Count;
        }

		public static void CopySlave( IProcessHost slave, uint jtpID,   Action<RipInstIA, RipInstIA> setup )
		{
			// 当前RIP都运行于一台机器上，所以只取第一个即可
			IResCluster cluster = PluginHelper.Request<IResCluster>( slave );
			// First() throws when the cluster is empty, so an engine must already have been added,
			// as AddSlave does.
			RipInstIA first = cluster.Items.Cast<RipInstIA>().First();
			Beldevo.Interop.IClrHost host = COMActivator.CLRHost( first.Inner.COMHost );
			int amount = (int)host.HostSvc( "CenterAmount" , jtpID );
			// The loop starts at 1 because the first engine already counts: a CenterAmount of 4
			// adds three clones, four engines in all, and 1 or less adds none.
			for ( int i = 1; i < amount; ++i )
				cluster.Add( NewSlave( o =>
				{
					o.Host = first.Host;
					o.DongleID = first.DongleID;
					o.ModuleName = first.ModuleName;
					o.ActiveCMS = first.ActiveCMS;
					o.IdleTime = first.IdleTime;
					// setup runs after the copied settings, so it can override any of them on the
					// clone.
					setup( first, o );
				} ) );
		}

		public static void CopySlave( IProcessHost Slave, uint jtpID )
		{
			ScreenJTP.CopySlave( Slave, jtpID, (src, dst)=>{} );
		}

		protected virtual void CopySlave()
		{
			CopySlave(Slave, JtpID());
		}

		protected override void Connect( object pIUnk, uint dwJTPID )
		{
            // The engines are cloned before JTPInitArgs is fired and the host is initiated, so
            // both happen with the full cluster in place.
            this.CopySlave();
			
			ExtPoint.Services.Fire( this, new JTPInitArgs()
			{
				JtpID = dwJTPID ,
				SlaveRIP = Slave
			});
			Slave.Initiate();
            base.Connect( pIUnk, dwJTPID );
		}

		protected override void StopJTP()
		{
			Slave.Shutdown();
			Slave.UnloadResource();
		}

		protected override void MonitorLoad()
		{
			IResCluster cluster = PluginHelper.Request<IResCluster>( Slave );
			// One IdleMonitor is shared by every engine resource in the cluster.
			IAcquire acquire = new IdleMonitor( this );
			foreach ( IResInst res in cluster.Items )
			{
				res.Resource.Register( acquire );
			}
		}

		protected override void RunOP( IOper iOper )
		{
			IWorkflow workflow = FlowTreeAct.Activate();
			IExecution exec = ExecutionAct.Activate( workflow );
			OperItem op = new OperItem( iOper, JtpID() );

			// Each operation gets its own workflow and execution, all built around the same Slave
			// host.
			workflow.Add( Slave, null ); // 现在把RIP资源加到工作流中

			uint procID;
			iOper.GetProcID( out procID );
			// The mapping is removed on both paths: in the catch when Submit fails, and otherwise
			// by the completion callback.
			Map( procID, exec );
            try
            {
				ReportRunOn(iOper, MachineName);
				exec[0].Parameter = new Hashtable();
                exec[0].Submit( op );
            }
            catch
            {
				RemoveMap(procID);

				// 报"Fail in running."并返回
				iOper.ReportOpInfo( Resource.TIFF_Generator, Resource.Param_Error,			//"运行错误！", 
					(byte)RIPTipType.Error );
				
				iOper.Complete(ItemStatus.StatusFailed);

                // Returning here skips the completion callback, which is only registered after a
                // successful Submit.
                return;
            }

			ExecutionHelper.OnComplete(exec, (o)=>
			{
				RemoveMap(procID);
			});
		}

		public static void ReportRunOn(IOper iOper, string machineName)
		{
			string message = string.Format(Resource.Running_On, machineName); //"内部RIP运行于机器 \"{0}\"。";
			iOper.ReportOpInfo(Resource.TIFF_Generator, message,
				(byte)RIPTipType.Message);
		}
	}
}
