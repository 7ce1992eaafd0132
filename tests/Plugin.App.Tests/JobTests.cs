/*
 * End-to-end tests that start the plugin through PluginRun on the FrontHost host and check what
 * reaches the kitchen server, the host and the log. Workers are driven by calling Elapsed
 * directly, so each tick happens exactly when the test wants it. Effects that arrive
 * asynchronously, such as menu uploads, pings and view-model updates, are polled with Eventually.
 * Services and view models are taken from the plugin's container through run.Resolve.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Xml.Linq;
using Autofac;
using EvoKitchenConfig = Clients.EvoKitchen.Models.EvoKitchenConfig;
using FrontHost;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Workers;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Xunit;
using static Plugin.App.Tests.PluginRun;

namespace Plugin.App.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Caption of the button the plugin adds to the host's plugins menu; the tests find and
        /// press the button by this exact text.
        /// </summary>
        private const string ConfigButton = "Конфигурация Braleria Kitchen";

        [Fact]
        public void Start_CreatesHandlersAndWorkers_SavesFilledConfig_AndDisposeStopsThem()
        {
            // Constructing PluginRun already starts the plugin, and the config file it wrote holds
            // only Server, so Token (the host's Id), AutomaticCookingEnabled and the four
            // SourcesForCooking checked here must have been filled in at start.
            var run = new PluginRun();
            Assert.Contains(ConfigButton, run.Host.MenuButtons.Keys);
            var config = XDocument.Load(run.ConfigPath()).Root;
            Assert.Equal(run.Url, config.Element("Server").Value);
            Assert.Equal(run.Host.Id.ToString(), config.Element("Token").Value);
            Assert.Equal("true", config.Element("AutomaticCookingEnabled").Value);
            Assert.Equal(new[] { "EVO", "EVO WEB", "EVO IOS", "EVO ANDROID" }, config.Element("SourcesForCooking").Elements().Select(e => e.Value));

            // The log is read after Dispose: the workers' start lines stay in the file, and
            // disposing the plugin is expected to remove its menu button.
            run.Dispose();
            Assert.Empty(run.Host.MenuButtons);
            foreach (var worker in new[] { nameof(CookingWorker), nameof(OrderSendWorker), nameof(PingWorker) })
                Assert.Contains($"[{worker}] started", run.LogText());
        }

        [Fact]
        public void CafeSessionOpening_SendsAllProductsAndCategories()
        {
            using var run = new PluginRun();
            var category = new Category { Name = "Pizza" };
            run.Host.Categories.Add(category);
            var product = run.AddProduct("1", 450, category);

            run.Host.OpenCafeSession();

            // The menu upload after the session event is asynchronous, so the test polls; the
            // server keeps items and categories keyed by their id as a string.
            Eventually(() => run.Server.Items.Count == 1 && run.Server.Categories.Count == 1);
            Assert.Equal(category.Id, (Guid)run.Server.Items[product.Id.ToString()]["CategoryId"]);
            Assert.Equal("Pizza", (string)run.Server.Categories[category.Id.ToString()]["Name"]);
        }

        [Fact]
        public void CafeSessionClosing_SendsNothing_WhenServerSettingsForbidMenuUpdates()
        {
            using var run = new PluginRun(updateMenuEnabled: false);
            run.Host.Categories.Add(new Category { Name = "Pizza" });
            run.AddProduct("1", 450);

            run.Host.CloseCafeSession();

            // Absence cannot be polled for, so a fixed one-second wait gives the plugin time to
            // send anything it would send.
            Thread.Sleep(1000);
            Assert.Empty(run.Server.Items);
            Assert.Empty(run.Server.Categories);
        }

        [Fact]
        public void OrderSendWorker_FirstRecordsLatestRevision_ThenSendsOnlyNewerOrders()
        {
            using var run = new PluginRun();
            var product = run.AddProduct("1", 100);
            run.Host.AddOrder(WithItems(new HallOrder { Number = 1 }, product));
            var worker = run.Resolve<OrderSendWorker>();

            // The first tick only records the newest revision already present; order 1 existed
            // before it, so it is not sent.
            worker.Elapsed();
            Assert.Empty(run.Server.Orders);

            // OriginName EVO matches a configured source; the sent record must carry the order's
            // Revision as VersionId.
            var newer = run.Host.AddOrder(WithItems(new DeliveryOrder { Number = 2, OriginName = "EVO" }, product));
            worker.Elapsed();

            var sent = run.Server.Orders.Values.Single();
            Assert.Equal(newer.Id, (Guid)sent["Id"]);
            Assert.Equal(newer.Revision, (int)sent["VersionId"]);
            Assert.Equal("delivery", (string)sent["ServiceType"]);
            Assert.Equal(product.Id, (Guid)sent["Items"].Single()["ProductId"]);
            Assert.Empty(run.Host.Warnings);
        }

        [Fact]
        public void OrderSendWorker_ShowsWarningAndResends_WhenServerRefusesOrDoesNotAnswer()
        {
            using var run = new PluginRun();
            var product = run.AddProduct("1", 100);
            run.Host.AddOrder(WithItems(new HallOrder { Number = 1 }, product));
            var worker = run.Resolve<OrderSendWorker>();
            worker.Elapsed();
            run.Host.AddOrder(WithItems(new HallOrder { Number = 2 }, product));
            // The object Get returns is changed in place below, and the test expects the worker to
            // read it on its next tick.
            var config = run.Resolve<BaseConfigurationService<EvoKitchenConfig>>().Get();

            config.Token = ""; // the server refuses requests without a token
            worker.Elapsed();
            Assert.Single(run.Host.Warnings);
            config.Token = "token";
            // With the token back, the order refused a tick ago is sent, and Single shows that
            // order 1 is still not sent.
            worker.Elapsed();
            Assert.Equal(2, (int)run.Server.Orders.Values.Single()["Number"]);

            run.Host.AddOrder(WithItems(new HallOrder { Number = 3 }, product));
            // Order 3 now goes to a server that is gone; after its retries the worker is expected
            // to add a second warning.
            run.Server.Dispose();
            worker.Elapsed(); // two retries, 20 s apart

            Assert.Equal(2, run.Host.Warnings.Count);
        }

        [Fact]
        public void CookingWorker_CooksDueDeliveryOrdersFromConfiguredSourcesOnly()
        {
            using var run = new PluginRun();
            var product = run.AddProduct("1", 100);
            // The source is "evo" in lower case while the config lists "EVO", so the test expects
            // source matching to ignore case; the second item, marked deleted, must stay Added.
            var due = run.Host.AddOrder(WithItems(Delivery("evo", 20), product, product));
            ((ProductItem)due.Items[1]).Deleted = true;
            // Every modifier here is separate; the test expects each of them, on common modifiers
            // and on both halves, to reach Processing1.
            KitchenModifier Separate() => new KitchenModifier { IsSeparate = true };
            var (common, primary, secondary, ofHalf) = (Separate(), Separate(), Separate(), Separate());
            // The second compound item has CommonModifiers null, so the worker's walk over
            // modifiers must get past a missing list and still process the modifier on its primary
            // half.
            run.Host.KitchenOrders.Add(new KitchenOrder { BaseOrderId = due.Id, Items =
            {
                new KitchenCompoundItem { CommonModifiers = { common }, PrimaryComponent = { Modifiers = { primary } }, SecondaryComponent = { Modifiers = { secondary } } },
                new KitchenCompoundItem { CommonModifiers = null, PrimaryComponent = { Modifiers = { ofHalf } } },
            } });
            // Each of these differs from the due order in one way: an unconfigured source, a
            // delivery 120 minutes away, and a product priced 0; none may be printed.
            var otherSource = run.Host.AddOrder(WithItems(Delivery("Yandex", 20), product));
            var notYetDue = run.Host.AddOrder(WithItems(Delivery("EVO", 120), product));
            var free = run.Host.AddOrder(WithItems(Delivery("EVO", 20), run.AddProduct("2", 0)));

            run.Resolve<CookingWorker>().Elapsed();

            // The cooked item must be in Cooking with both its print and cooking-start times set.
            var cooked = (ProductItem)due.Items[0];
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderItemStatus.Cooking, cooked.Status);
            Assert.NotNull(cooked.PrintTime);
            Assert.NotNull(cooked.CookingStartTime);
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderItemStatus.Added, ((ProductItem)due.Items[1]).Status);
            var kitchenOrder = run.Host.KitchenOrders.Single();
            Assert.Equal(due.Id, kitchenOrder.BaseOrderId);
            Assert.Equal(3, kitchenOrder.Items.Count); // the two compound items and the printed product
            foreach (var processed in kitchenOrder.Items.Select(i => i.ProcessingStatus).Concat(new[] { common, primary, secondary, ofHalf }.Select(m => m.ProcessingStatus)))
                Assert.Equal(Resto.Front.Api.Data.Kitchen.KitchenOrderItemProcessingStatus.Processing1, processed);
            foreach (var untouched in new[] { otherSource, notYetDue, free })
                Assert.Null(((ProductItem)untouched.Items[0]).PrintTime);
        }

        /// <summary>
        /// Builds a delivery expected after the given minutes with a 30-minute duration: at 20
        /// minutes the delivery is nearer than the duration and the test treats it as due, at 120
        /// it is not.
        /// </summary>
        private static DeliveryOrder Delivery(string source, int minutesUntilDelivery) => new DeliveryOrder
        {
            OriginName = source, ExpectedDeliverTime = DateTime.Now.AddMinutes(minutesUntilDelivery), Duration = TimeSpan.FromMinutes(30),
        };

        [Fact]
        public void PingWorker_PingsTheServer()
        {
            using var run = new PluginRun();

            // One tick is expected to give exactly one ping; the count is polled because the
            // request is asynchronous.
            run.Resolve<PingWorker>().Elapsed();

            Eventually(() => run.Server.Pings == 1);
        }

        [Fact]
        public void ConfigButton_OpensTheConfiguratorOnlyForAnAdministratorsPin()
        {
            using var run = new PluginRun();
            // Users maps a PIN to whether it holds the administrator right; 9999 is unknown and
            // 1111 lacks the right, and neither may put an error in the log.
            run.Host.Users["1111"] = false;
            run.Host.Users["1234"] = true;

            run.Host.PressMenuButton(ConfigButton, "9999");
            run.Host.PressMenuButton(ConfigButton, "1111");
            Assert.DoesNotContain("[ERR]", run.LogText());

            // Opening the dialog fails here, where WPF does not run: the handler logs it.
            run.Host.PressMenuButton(ConfigButton, "1234");
            Assert.Contains("PresentationFramework", run.LogText());
        }

        /// <summary>
        /// Resolves the configurator view model with a null view manager, passed by name, and a
        /// fresh AppRouterScreen, passed by type, as the test has no window to supply.
        /// </summary>
        private static EvoKitchenConfiguratorViewModel ViewModel(PluginRun run) =>
            run.Resolve<EvoKitchenConfiguratorViewModel>(new NamedParameter("viewManager", null),
                new TypedParameter(typeof(IScreen), new AppRouterScreen()));

        [Fact]
        public void Configurator_LoadsConfig_AllowsSavingOnlyWithServer_AndEditsSources()
        {
            using var run = new PluginRun();
            var viewModel = ViewModel(run);

            // Loading is asynchronous, so the test waits for Server to match the run's URL and for
            // the four sources filled in at start.
            viewModel.LoadConfigCommand.Execute().Subscribe();

            Eventually(() => viewModel.Server == run.Url && viewModel.SourceForCookingList?.Count == 4);
            Assert.True(viewModel.SaveConfigCommand.CanExecute.FirstAsync().Wait());
            // An empty Server must disable saving.
            viewModel.Server = "";
            Assert.False(viewModel.SaveConfigCommand.CanExecute.FirstAsync().Wait());

            // Adding a source is expected to clear the input text, and removing takes the source
            // name as the command argument.
            viewModel.SourceForCooking = "Glovo";
            viewModel.AddSourceCommand.Execute().Subscribe();
            viewModel.RemoveSourceCommand.Execute("EVO").Subscribe();
            Eventually(() => viewModel.SourceForCookingList.Contains("Glovo") && !viewModel.SourceForCookingList.Contains("EVO"));
            Assert.Equal("", viewModel.SourceForCooking);
        }

        [Fact]
        public void Configurator_StopAndBoostTicks_ReachTheServer()
        {
            using var run = new PluginRun();
            var viewModel = ViewModel(run);
            var control = run.Resolve<IControlService>();
            viewModel.IsUpdatingFromServer = false;

            // Two stop hours come back from the server as 120 in the status tuple, that is 2 × 60,
            // with ratio 0 while stopped.
            viewModel.StopHours = 2;
            viewModel.IsStopped = true;
            Eventually(() => control.GetStatus() == (PointStatus.Stopped, 120, 0));
            viewModel.IsStopped = false;
            Eventually(() => control.GetStatus().Status == PointStatus.Normal);

            // One boost hour comes back as 60 with ratio 1.5; switching a mode off returns the
            // point to Normal.
            viewModel.BoostHours = 1;
            viewModel.BoostRatio = 1.5f;
            viewModel.IsBoosted = true;
            Eventually(() => control.GetStatus() == (PointStatus.Boosted, 60, 1.5f));
            viewModel.IsBoosted = false;
            Eventually(() => control.GetStatus().Status == PointStatus.Normal);
        }
    }
}
