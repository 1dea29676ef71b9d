namespace  Beldevo.Brabetra.Client.Contract {
	using System;
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
	[System.ServiceModel.ServiceContractAttribute(ConfigurationName="Contract.IElecrocClient")]
	public interface IElecrocClient {
		
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(Beldevo.Brabetra.Client.ServerNoReturn))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(NodeCommit))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(RetResDetail))]
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IElecrocClient/Request", ReplyAction="http://tempuri.org/IElecrocClient/RequestResponse")]
		[System.ServiceModel.FaultContractAttribute(typeof(Beldevo.Brabetra.Client.ServerFault), Action="http://tempuri.org/IElecrocClient/RequestServerFaultFault", Name="ServerFault", Namespace="http://schemas.datacontract.org/2004/07/Beldevo.Elecroc.Client")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetResInfo))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetNodeInput))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(SetNodeInput))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetNodeOutput))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetResDetail))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetJTPParam))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(SetJTPParam))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetNodeList))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetNodeInfo))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(Beldevo.Brabetra.Client.CreateJTPNode))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(RetResInfo))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(RetJTPParam))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(RetNodeList))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(RetNodeInfo))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(RetNodeCommit))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(Beldevo.Brabetra.Client.RetCreateJTPNode))]
		ServerReturn Request(ClientRequest req);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IElecrocClient/PostRequest", IsOneWay=true)]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetNodeOutput))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(Beldevo.Brabetra.Client.CreateJTPNode))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetResInfo))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetNodeInput))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(SetNodeInput))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(SetJTPParam))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(NodeCommit))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetJTPParam))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetResDetail))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetNodeList))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetNodeInfo))]
		void PostRequest(ClientRequest req);
	}
}
