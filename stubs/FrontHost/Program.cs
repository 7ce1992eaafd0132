// Stand-in for iikoFront itself (the POS host, not rebuilt): creates the plugin and takes typed commands on stdin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Plugin.App;
using Resto.Front.Api.Data.Orders;

namespace FrontHost
{
    public static class Program
    {
        private const string Help = @"commands:
  category NAME
  product NUMBER PRICE NAME [CATEGORY]
  hall NUMBER PRODUCT_NUMBER...
  delivery NUMBER SOURCE MINUTES_UNTIL_DELIVERY COOKING_MINUTES PRODUCT_NUMBER...   (_ in SOURCE stands for a space)
  open | close          open or close the cafe session
  menu PIN              press the plugin's menu button, typing PIN when asked
  orders                list the orders and the kitchen orders
  wait SECONDS
  quit";

        [STAThread]
        public static void Main(string[] args)
        {
            var host = new Host(ValuesOf(args, "--configs").FirstOrDefault() ?? "configs");
            foreach (var user in ValuesOf(args, "--user").Select(u => u.Split(':')))
                host.Users[user[0]] = user.ElementAtOrDefault(1) == "admin";
            var plugin = new BraleriaKitchenPlugin(host, host, host);
            Console.WriteLine($"FrontHost: plugin started, configs in {host.GetConfigsDirectoryPath()}\n{Help}");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    Run(host, line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    Console.WriteLine($"error: {e.Message}");
                }
            }
            plugin.Dispose();
        }

        private static IEnumerable<string> ValuesOf(string[] args, string name) =>
            args.Select((arg, i) => (arg, i)).Where(a => a.arg == name && a.i + 1 < args.Length).Select(a => args[a.i + 1]);

        private static double Number(string word) => double.Parse(word, CultureInfo.InvariantCulture);

        private static void Run(Host host, string[] words)
        {
            switch (words.FirstOrDefault())
            {
                case null:
                    break;
                case "category":
                    host.Categories.Add(new Category { Name = words[1] });
                    break;
                case "product":
                    host.Products.Add(new Product
                    {
                        Number = words[1], Price = (decimal)Number(words[2]), Name = words[3],
                        Category = host.Categories.FirstOrDefault(c => c.Name == words.ElementAtOrDefault(4)),
                    });
                    break;
                case "hall":
                    host.AddOrder(WithItems(host, new HallOrder { Number = int.Parse(words[1]) }, words.Skip(2)));
                    break;
                case "delivery":
                    host.AddOrder(WithItems(host, new DeliveryOrder
                    {
                        Number = int.Parse(words[1]), OriginName = words[2].Replace('_', ' '),
                        ExpectedDeliverTime = DateTime.Now.AddMinutes(Number(words[3])), Duration = TimeSpan.FromMinutes(Number(words[4])),
                    }, words.Skip(5)));
                    break;
                case "open":
                    host.OpenCafeSession();
                    break;
                case "close":
                    host.CloseCafeSession();
                    break;
                case "menu":
                    foreach (var caption in host.MenuButtons.Keys.ToList())
                        host.PressMenuButton(caption, words[1]);
                    break;
                case "orders":
                    foreach (var order in host.GetOrders())
                        Console.WriteLine($"order {order.Number} ({(order is IDeliveryOrder d ? "delivery from " + d.OriginName : "hall")}), revision {order.Revision}: " +
                                          string.Join(", ", order.Items.OfType<ProductItem>().Select(i => $"{i.Product.Name} {i.Status}")));
                    foreach (var kitchenOrder in host.KitchenOrders)
                        Console.WriteLine($"kitchen order of order {host.GetOrderById(kitchenOrder.BaseOrderId).Number}: " +
                                          string.Join(", ", kitchenOrder.Items.Select(i => $"{i.Name} {i.ProcessingStatus}")));
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(Number(words[1])));
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }

        private static HallOrder WithItems(Host host, HallOrder order, IEnumerable<string> productNumbers)
        {
            order.Items.AddRange(productNumbers.Select(number => new ProductItem(host.Products.Single(p => p.Number == number))));
            return order;
        }
    }
}
