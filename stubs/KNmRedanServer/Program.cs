// Stand-in for the application server: hosts ServicioKNmRedan until Enter is pressed or the
// process is killed. Arguments: the port, then the provider names it serves.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace KNmRedanServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (ServiceHost host = ServicioKNmRedan.Abrir(int.Parse(args[0]), args.Skip(1).ToArray()))
            {
                Console.WriteLine("Escuchando en " + host.BaseAddresses[0] + "IKNmRedanWCF");
                // Without a console (stdin at its end) it runs until it is killed.
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
