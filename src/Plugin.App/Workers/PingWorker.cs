/*
 * Sends a ping through IPingClient every five minutes, starting as soon as the worker is
 * constructed.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Awesome.Worker.Base;
using Clients.EvoKitchen.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Wpf;
using Serilog;

namespace Plugin.App.Workers
{
    [Precreation]
    public class PingWorker : BaseWorker
    {
        public PingWorker(ILogger logger) 
            : base(nameof(PingWorker), TimeSpan.FromMinutes(5), false, logger)
        {
            Start();
        }
        
        public override void Elapsed()

        {
            // The ping runs on a thread-pool task, so Elapsed returns at once and nothing here
            // observes its exceptions.
            Task.Run(() =>
            {
                PluginContext.Container.Resolve<IPingClient>().SendPing();
            });
        }
    }
}
