// Stand-in for the Elecroc workflow server (see Program.cs): the service behind IElecrocClient.
// Each request class is answered by an Answer method of this class (one partial file a group of
// requests), which returns the class the web service's page casts the answer to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.Client.Contract;

namespace Beldevo.Brabetra.ElecrocServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public partial class ElecrocClientService : IElecrocClient
    {
        readonly Dictionary<Type, MethodInfo> _answers = typeof(ElecrocClientService)
            .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.Name == "Answer" && m.GetParameters().Length == 1)
            .ToDictionary(m => m.GetParameters()[0].ParameterType);

        public ServerReturn Request(ClientRequest req)
        {
            MethodInfo answer;
            if (!_answers.TryGetValue(req.GetType(), out answer))
                throw Fault(-1, "The workflow server stand-in does not serve " + req.GetType().Name);
            try
            {
                return (ServerReturn)answer.Invoke(this, new object[] { req }) ?? (answer.ReturnType == typeof(void) ? new ServerNoReturn() : null);
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException;
                Console.WriteLine(req.GetType().Name + ": " + inner);
                ExceptionBase eb = inner as ExceptionBase;
                throw Fault(eb != null ? eb.ErrorCode : -1, req.GetType().Name + ": " + inner.Message);
            }
        }

        public void PostRequest(ClientRequest req)
        {
            try
            {
                Request(req);
            }
            catch (FaultException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        static FaultException<ServerFault> Fault(int code, string message)
        {
            return new FaultException<ServerFault>(new ServerFault { ErrorCode = code, Message = message }, new FaultReason(message));
        }
    }
}
