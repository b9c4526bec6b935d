// Stand-in for Microsoft SQL Server: the command line. Arguments: [port, default 1200] [data folder].
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument the port is 1200, not SQL Server's usual default of 1433.
            int port = args.Length > 0 ? int.Parse(args[0]) : 1200;
            var server = new Server(port, args.Length > 1 ? args[1] : null);
            server.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}, databases in {server.DataDir}");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            server.Stop();
        }
    }
}
