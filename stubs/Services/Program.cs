// Stands in for the web services (gateway, token service, transmittal operations and upload blobs)
// when a user runs the module by hand:
//   dotnet run --project stubs/Services -- <port>
// listens on http://127.0.0.1:<port>/ (a free port when none is given) until stopped.
using System;
using System.Threading;

namespace Services
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new ServicesHost(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("Services stand-in listening on " + host.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
