// Stand-in host of the program service (see Service.cs): serves it as KGnProgrWCF under a base
// address, the way the app server does, until Enter or until it is stopped.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KGnProgrBD.ServiceReference;

namespace ProgramService
{
    public static class Program
    {
        public static ServiceHost Start(string address)
        {
            ServiceHost host = new ServiceHost(typeof(Service), new Uri(address));
            KnownTypes.Apply(host.AddServiceEndpoint(typeof(IProgramService), new NetTcpBinding(SecurityMode.None), "KGnProgrWCF"));
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Start(args.Length > 0 ? args[0] : "net.tcp://localhost:8090/");
            Console.WriteLine("Program service stand-in listening at " + host.Description.Endpoints[0].Address + "; Enter stops it.");
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            host.Close();
        }
    }
}
