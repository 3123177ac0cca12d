// Example host: stands in for the point-of-sale program. It starts the in-memory host, loads the plugin
// and reads commands from standard input.
using System;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.StandIn;

namespace ExampleHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = StandInHost.Start(args.Length > 0 ? args[0] : "restaurant.json", args.Length > 1 ? args[1] : "logs");
            PluginUpdater.PluginUpdater plugin = null;
            try
            {
                plugin = new PluginUpdater.PluginUpdater();
            }
            catch (Exception e)
            {
                Console.WriteLine("Plugin failed to start: " + e);
            }
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    Run(host, words);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }
            }
            plugin?.Dispose();
        }

        private static void Run(StandInHost host, string[] words)
        {
            switch (words.Length > 0 ? words[0] : "")
            {
                case "":
                    break;
                case "menu":
                    host.PressPluginsMenuButton("Zalratec");
                    break;
                case "precheck":
                    host.PrintBillCheque(int.Parse(words[1]));
                    break;
                case "cheque":
                    host.PrintCashCheque(int.Parse(words[1]));
                    break;
                case "stop":
                    host.SetRemainingAmount(Guid.Parse(words[1]), decimal.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "order":
                    // A waiter opens an order: order <pin> <tableNumber> <productId> <amount>
                    var credentials = host.AuthenticateByPin(words[1]);
                    var session = host.CreateEditSession();
                    var stub = session.CreateOrder(host.GetTables().Where(t => t.Number == int.Parse(words[2])).ToList(), host.GetUser(credentials));
                    session.AddOrderProductItem(decimal.Parse(words[4], CultureInfo.InvariantCulture), host.GetProductById(Guid.Parse(words[3])), stub, session.AddOrderGuest("Guest", stub));
                    Console.WriteLine("order " + host.SubmitChanges(credentials, session).Get(stub).Number + " opened");
                    break;
                case "delete":
                    host.DeleteOrder(int.Parse(words[1]));
                    break;
                case "orders":
                    foreach (var order in host.GetOrders())
                    {
                        Console.WriteLine(order.Number + " " + order.Status + " " + order.ResultSum);
                    }
                    break;
                default:
                    Console.WriteLine("Commands: menu, order <pin> <tableNumber> <productId> <amount>, precheck <number>, cheque <number>, stop <productId> <amount>, delete <number>, orders, quit");
                    break;
            }
        }
    }
}
