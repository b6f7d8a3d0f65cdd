// Stand-in application server: hosts KNmCaPreService at net.tcp://{host:port}/{service}
// (defaults localhost:8733 and KNmCaPre) until Enter or a signal.
using System;
using System.ServiceModel;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "localhost:8733";
            string service = args.Length > 1 ? args[1] : "KNmCaPre";
            ServiceHost host = KNmCaPreService.Abrir(address, service);
            Console.WriteLine("Escuchando en net.tcp://" + address + "/" + service);
            // Without a console (started with &) there is no Enter to wait for: run until a signal.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            host.Close();
        }
    }
}
