/*
 * Gives each test a fresh kitchen server on a free loopback port, a fresh host in its own temp
 * directory with a config naming that server, and the plugin started on that host. Resolve reads
 * the static PluginContext.Container, so only one run can be live at a time, which is why the
 * assembly attribute below turns off parallel tests. Dispose stops the plugin and then the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Autofac;
using Autofac.Core;
using EvoKitchenServer;
using FrontHost;
using Plugin.App;
using Plugin.App.Services;
using Plugin.Sdk.Wpf;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests
{
    /// <summary>The plugin started by its start class on the FrontHost stand-in, with the kitchen server on a free loopback port.</summary>
    public sealed class PluginRun : IDisposable
    {
        public PluginRun(bool updateMenuEnabled = true, string configFile = "evo_kitchen_config.xml", string configExtra = "")
        {
            // Port 0 lets the OS pick a free port; the listener is stopped at once so the kitchen
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            Server = new KitchenServer(Url, updateMenuEnabled);
            // A new GUID directory per run keeps the config and log files of different tests
            // apart.
            Host = new Host(Path.Combine(Path.GetTempPath(), "braleria-tests", Guid.NewGuid().ToString()));
            // Registers the PIN the plugin acts as as a known user without the administrator flag.
            Host.Users[new GeneralConstantsService().IikoUserPin] = false;
            // Only Server is written, plus configExtra; configFile lets a test write the base file
            // in place of the main one.
            File.WriteAllText(ConfigPath(configFile), $"<EvoKitchenConfig><Server>{Url}</Server>{configExtra}</EvoKitchenConfig>");
            // Host is passed three times because it serves as each of the three services the
            // plugin's start takes.
            Plugin = new BraleriaKitchenPlugin(Host, Host, Host);
        }

        public string Url { get; }
        public KitchenServer Server { get; }
        public Host Host { get; }
        public BraleriaKitchenPlugin Plugin { get; }

        public string ConfigPath(string fileName = "evo_kitchen_config.xml") => Path.Combine(Host.GetConfigsDirectoryPath(), fileName);

        public T Resolve<T>(params Parameter[] parameters) => PluginContext.Container.Resolve<T>(parameters);

        public string LogText()
        {
            // FileShare.ReadWrite allows reading while the logger still has the file open for
            // writing.
            using var stream = new FileStream(ConfigPath("braleria_kitchen.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }

        public Product AddProduct(string number, decimal price, Category category = null)
        {
            var product = new Product { Number = number, Name = "Product " + number, Price = price, Category = category };
            Host.Products.Add(product);
            return product;
        }

        /// <summary>
        /// Generic so that a DeliveryOrder passed here comes back with its own type.
        /// </summary>
        public static T WithItems<T>(T order, params Product[] products) where T : HallOrder
        {
            foreach (var product in products)
                order.Items.Add(new ProductItem(product));
            return order;
        }

        public static void Eventually(Func<bool> condition)
        {
            // Polls up to 100 times, 100 ms apart (about ten seconds), then asserts once more, so
            // a success on the last check still passes.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        public void Dispose()
        {
            Plugin.Dispose();
            Server.Dispose();
        }
    }
}
