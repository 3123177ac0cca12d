// Stand-in for the remote payment service the plugin talks to: command-line runner of
// PaymentServiceServer. Each JSON line typed on stdin is sent to the connected plugin.
using System;
using System.Threading;

namespace PaymentService
{
    public class Program
    {
        // args: port restoId secretKey [updateFolder]
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            var restoId = args.Length > 1 ? args[1] : "resto-1";
            var secretKey = args.Length > 2 ? args[2] : "secret-key-1";
            using (var server = new PaymentServiceServer(port, restoId, secretKey, args.Length > 3 ? args[3] : null))
            {
                server.Start();
                Console.WriteLine("payment service listening on 127.0.0.1:" + port);
                string line;
                while ((line = Console.ReadLine()) != "quit")
                {
                    if (line == null)
                    {
                        // No input (started in the background): serve until killed.
                        Thread.Sleep(Timeout.Infinite);
                    }
                    if (line.Trim().Length > 0)
                    {
                        Console.WriteLine(server.IsConnected ? "sent" : "not sent: no plugin connected");
                        server.Send(line.Trim());
                    }
                }
            }
        }
    }
}
