using System.ServiceModel;

namespace Beldevo.Brabetra.Client.Contract
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	public partial class ElecrocClientClient : System.ServiceModel.ClientBase<global::Beldevo.Brabetra.Client.Contract.IElecrocClient>, global::Beldevo.Brabetra.Client.Contract.IElecrocClient
	{
		public ElecrocClientClient()
		{

		}

		public ElecrocClientClient(string endpointConfigurationName)
			: base(endpointConfigurationName)
		{

		}

		public ElecrocClientClient(string endpointConfigurationName, string remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{

		}

		public ElecrocClientClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{

		}

		public ElecrocClientClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{

		}

		public global::Beldevo.Brabetra.Client.Contract.ServerReturn Request(global::Beldevo.Brabetra.Client.Contract.ClientRequest req)
		{
			return base.Channel.Request(req);
		}

		public void PostRequest(global::Beldevo.Brabetra.Client.Contract.ClientRequest req)
		{
			base.Channel.PostRequest(req);
		}
	}
}
