// Stand-in for the Elecroc workflow server, the maker's program that runs the JTPs and drives the
// RIPs and devices; it cannot be had and is not rebuilt. This console program answers the web
// service's IElecrocClient requests (WCF, basicHttpBinding, at the address web.config names) from
// the database and the job folders, and it is the host the base library and the plug-ins find their
// services in (Host.Register).
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Beldevo.Brabetra.Client.Contract;

namespace Beldevo.Brabetra.ElecrocServer
{
    static class Program
    {
        /// <summary>ElecrocServer.exe web.config: the endpoint and the connection string are the web service's.</summary>
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ElecrocServer.exe <web.config of the web service>");
                return 2;
            }
            XDocument config = XDocument.Load(args[0]);
            string address = config.Descendants("client").Elements("endpoint")
                .First(e => (string)e.Attribute("contract") == "Contract.IElecrocClient").Attribute("address").Value;
            string conn = config.Descendants("connectionStrings").Elements("add")
                .First(e => (string)e.Attribute("name") == "Elecroc").Attribute("connectionString").Value;

            Host.Register(conn);

            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 67108864, SendTimeout = TimeSpan.FromMinutes(5) };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            using (var host = new ServiceHost(new ElecrocClientService(), new Uri(address)))
            {
                host.AddServiceEndpoint(typeof(IElecrocClient), binding, "");
                host.Open();
                Console.WriteLine("listening on " + address);
                new ManualResetEvent(false).WaitOne();
            }
            return 0;
        }
    }
}
