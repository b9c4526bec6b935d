// Stand-in for the network receipt printer (ESC/POS over raw TCP, port 9100) that the app prints
// its tickets to with 打印小票(IP直连). It listens on this machine and appends every connection's
// bytes to a file, so a run or a test can read what would have been printed.
// Usage: ReceiptPrinterStandIn [port, default 9100] [file, default receipts.bin]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ReceiptPrinterStandIn
{
    public sealed class ReceiptPrinter : IDisposable
    {
        readonly TcpListener listener;
        readonly object fileLock = new object();
        public string File { get; }
        public int Port { get; }
        /// <summary>How many tickets (connections) have been saved.</summary>
        public int Received => received;
        int received;

        /// <summary>Starts listening on 127.0.0.1; port 0 takes a free one.</summary>
        public ReceiptPrinter(string file, int port = 9100)
        {
            File = file;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(Accept);
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Save(client));
            }
        }

        void Save(TcpClient client)
        {
            using (client)
            using (var ms = new MemoryStream())
            {
                client.GetStream().CopyTo(ms);
                lock (fileLock)
                {
                    using (var f = new FileStream(File, FileMode.Append))
                        ms.WriteTo(f);
                    Interlocked.Increment(ref received);
                }
                Console.WriteLine($"receipt printer: {ms.Length} bytes saved to {File}");
            }
        }

        public void Dispose() => listener.Stop();

        static void Main(string[] args)
        {
            using var printer = new ReceiptPrinter(args.Length > 1 ? args[1] : "receipts.bin", args.Length > 0 ? int.Parse(args[0]) : 9100);
            Console.WriteLine($"receipt printer listening on 127.0.0.1:{printer.Port}, saving to {Path.GetFullPath(printer.File)}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
