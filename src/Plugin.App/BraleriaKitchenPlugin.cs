/*
 * Builds the plugin's Autofac container when the host constructs the plugin, and disposes of it on
 * shutdown. The constructor first points Serilog at braleria_kitchen.log in the host's config
 * directory. It then registers the host services, a memory cache, the config service, the kitchen
 * clients and the app services. Finally it builds the container, publishes it through
 * PluginContext.Container and resolves the precreated handlers and workers, so these exist from
 * load instead of on first use.
 */
using System;
using System.IO;
using Autofac;
using Clients.EvoKitchen;
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.EventHandlers;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.App.Services.Configs;
using Plugin.App.Workers;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.Views;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Resto.Front.Api;
using Serilog;
using Splat;

namespace Plugin.App
{
    /// <summary>The plugin's start: the host creates it, and disposing it stops every handler and worker.</summary>
    public sealed class BraleriaKitchenPlugin : IFrontPlugin
    {
        /// <summary>
        /// Nothing else requests these types, so they are only built by the resolve loop below; as
        /// singletons, their one instance is owned and disposed by the container.
        /// </summary>
        private static readonly Type[] Precreated =
        {
            typeof(CafeSessionEventsHandler), typeof(ConfigButtonHandler),
            typeof(CookingWorker), typeof(OrderSendWorker), typeof(PingWorker),
        };

        private readonly IContainer _container;

        public BraleriaKitchenPlugin(
            IOperationService operationService,
            INotificationService notificationService,
            IPluginIntegrationService integrationService)
        {
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(integrationService.GetConfigsDirectoryPath(), "braleria_kitchen.log"))
                .CreateLogger();

            var builder = new ContainerBuilder();
            builder.RegisterInstance(operationService);
            builder.RegisterInstance(notificationService);
            builder.RegisterInstance(integrationService);
            builder.RegisterInstance(Log.Logger);
            builder.RegisterInstance<IAppCache>(new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()))));
            builder.RegisterType<GeneralConstantsService>().As<IGeneralConstantsService>();
            // Autofac's default lifetime applies here, so every resolution calls AuthenticateByPin
            // again with the configured pin.
            builder.Register(c => operationService.AuthenticateByPin(c.Resolve<IGeneralConstantsService>().IikoUserPin));
            builder.RegisterType<EvoKitchenConfigurationService>().As<BaseConfigurationService<EvoKitchenConfig>>().SingleInstance();
            // This is resolved anew for each dependency, so a client reads Get() when it is
            // created and keeps that Server and Token from then on.
            builder.Register(c => c.Resolve<BaseConfigurationService<EvoKitchenConfig>>().Get());
            builder.RegisterType<NomenclatureClient>().As<INomenclatureClient>();
            builder.RegisterType<OrdersClient>().As<IOrdersClient>();
            builder.RegisterType<ControlClient>().As<IControlClient>();
            builder.RegisterType<PingClient>().As<IPingClient>();
            builder.RegisterType<SettingsClient>().As<ISettingsClient>();
            builder.RegisterType<NomenclatureService>().As<INomenclatureService>();
            builder.RegisterType<CookingService>().As<ICookingService>();
            builder.RegisterType<OrderConvertationService>().As<IOrderConvertationService>();
            builder.RegisterType<OrderService>().As<IOrderService>();
            builder.RegisterType<ControlService>().As<IControlService>();
            builder.RegisterType<EvoKitchenConfiguratorViewModel>();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            builder.RegisterTypes(Precreated).SingleInstance();
            // Views and the resource service go through Splat's Locator rather than Autofac,
            // because ReactiveUI looks views up there; a new configurator view is built on each
            // lookup.
            Locator.CurrentMutable.RegisterLazySingleton(() => new SimpleResourceService(), typeof(ResourceService));
            Locator.CurrentMutable.Register(() => new EvoKitchenConfiguratorView(), typeof(IViewFor<EvoKitchenConfiguratorViewModel>));

            _container = builder.Build();
            // The container is published before the precreated types are resolved, so code run
            // from their constructors can already reach it through PluginContext.
            PluginContext.Container = _container;
            foreach (var type in Precreated)
                _container.Resolve(type);
            Log.Information("Braleria Kitchen {Version} started", GeneralConstantsService.Version);
        }

        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
