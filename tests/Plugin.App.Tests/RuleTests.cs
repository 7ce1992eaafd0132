/*
 * Tests of the conversion that builds the server's order records, plus tests of the config
 * fallback and of IControlService against a live PluginRun. Conversion tests call
 * OrderConvertationService directly with a silent logger and hand-built orders, so they need no
 * host or server. The private classes at the end implement only the API members the conversion
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvoKitchenConfig = Clients.EvoKitchen.Models.EvoKitchenConfig;
using FrontHost;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.Sdk.Services;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Xunit;

namespace Plugin.App.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Logger.None discards every event, so conversion logging has no effect here.
        /// </summary>
        private readonly OrderConvertationService _conversion = new OrderConvertationService(Serilog.Core.Logger.None);

        [Fact]
        public void HallOrder_ConvertsServiceTypeStatusAndEveryKindOfItem()
        {
            var product = new Product { Number = "7", Name = "Soup", Price = 250, Category = new Category() };
            var order = new HallOrder { Number = 5, Status = OrderStatus.Bill };
            // Worked numbers for item 0: a CookingTime of 10 minutes becomes 600 seconds, and
            // Price is the product's 250, not multiplied by the Amount of 2.
            order.Items.Add(new ProductItem(product) { Amount = 2, Status = OrderItemStatus.PrintedNotCooking, CookingTime = TimeSpan.FromMinutes(10) });
            order.Items.Add(new ProductItem(product) { Status = OrderItemStatus.Cooking });
            order.Items.Add(new CompoundItem { Product = product, Status = OrderItemStatus.Ready });
            order.Items.Add(new ServiceItem { Status = OrderItemStatus.Added });

            var summary = _conversion.ConvertToKPTOrder(order);

            // Bill maps to "bill" and the service type to "hall"; PrintedNotCooking and Added map
            // to "created", Cooking to "cooking", Ready to "cooked".
            Assert.Equal(("hall", "bill", 5, order.Revision), (summary.ServiceType, summary.Status, summary.Number, summary.VersionId));
            Assert.Equal(new[] { "created", "cooking", "cooked", "created" }, summary.Items.Select(i => i.Status));
            var item = summary.Items[0];
            Assert.Equal((product.Id, "7", "Soup", 2m, 250m, 600, product.Category.Id),
                (item.ProductId.Value, item.Number, item.Name, item.Amount, item.Price, item.CookingTime.Value, item.CategoryId.Value));
            // The compound item's product and price come from its primary component (300), its
            // amount is 3, and the service item has no product, so its ProductId is null.
            Assert.Equal((product.Id, 300m, 3m), (summary.Items[2].ProductId.Value, summary.Items[2].Price, summary.Items[2].Amount));
            Assert.Null(summary.Items[3].ProductId);

            // The remaining order statuses: New and NotConfirmed both map to "created".
            foreach (var (status, expected) in new[] { (OrderStatus.New, "created"), (OrderStatus.NotConfirmed, "created"), (OrderStatus.Closed, "closed"), (OrderStatus.Deleted, "deleted") })
            {
                order.Status = status;
                Assert.Equal(expected, _conversion.ConvertToKPTOrder(order).Status);
            }
        }

        [Fact]
        public void DeliveryOrder_ConvertsServiceTypeFromOrderTypeElseAddress_StatusAddressSourceAndTimes()
        {
            // No OrderType but an address is expected to give "delivery"; Cancelled maps to the
            // spelling "canceled", the 30-minute Duration to 1800 seconds, and Source comes from
            // the marketing source name.
            var order = new DeliveryOrder
            {
                Number = 9, OrderType = null, DeliveryStatus = DeliveryStatus.Cancelled, Duration = TimeSpan.FromMinutes(30),
                ExpectedDeliverTime = new DateTime(2026, 1, 2, 3, 4, 5), Address = new Address(), MarketingSource = new Source(),
            };

            var summary = _conversion.ConvertToKPTOrder(order);

            Assert.Equal(("delivery", "canceled", 1800, "EVO", order.DeliveryId), (summary.ServiceType, summary.Status, summary.Duration.Value, summary.Source, summary.DeliveryId.Value));
            // The address text joins the city, with a prefix, the street, the house and the
            // entrance.
            Assert.Equal("г. Moscow, Tverskaya 1 2", summary.Address);
            // StartsWith because the text may carry more after the seconds.
            Assert.StartsWith("2026-01-02T03:04:05", summary.ExpectedDeliverTime);

            // Without an address the type becomes self_delivery; with an address but a
            // DeliveryPickup order type it is self_delivery too, so a present order type decides.
            order.Address = null;
            order.DeliveryStatus = DeliveryStatus.Closed;
            Assert.Equal(("self_delivery", "closed"), (_conversion.ConvertToKPTOrder(order).ServiceType, _conversion.ConvertToKPTOrder(order).Status));
            order.Address = new Address();
            order.OrderType = new OrderType { OrderServiceType = OrderServiceTypes.DeliveryPickup };
            order.DeliveryStatus = DeliveryStatus.New;
            Assert.Equal(("self_delivery", "created"), (_conversion.ConvertToKPTOrder(order).ServiceType, _conversion.ConvertToKPTOrder(order).Status));
        }

        [Fact]
        public void Config_FallsBackToTheBaseFile_FillsOnlyMissingValues_AndReadsBackWhatIsSaved()
        {
            // Only the base file is written, with AutomaticCookingEnabled false; the test expects
            // the main file to be created from it, Token and the four sources filled in, and the
            // given false kept.
            using var run = new PluginRun(configFile: "base.evo_kitchen_config.xml", configExtra: "<AutomaticCookingEnabled>false</AutomaticCookingEnabled>");
            var service = run.Resolve<BaseConfigurationService<EvoKitchenConfig>>();

            Assert.True(File.Exists(run.ConfigPath()));
            var loaded = service.Load();
            Assert.Equal((run.Url, run.Host.Id.ToString(), false, 4), (loaded.Server, loaded.Token, loaded.AutomaticCookingEnabled.Value, loaded.SourcesForCooking.Count));

            // Saving replaces the sources list as a whole, and Get afterwards returns the saved
            // token.
            service.Save(new EvoKitchenConfig { Server = run.Url, Token = "token", AutomaticCookingEnabled = true, SourcesForCooking = new List<string> { "Glovo" } });
            Assert.Equal(new[] { "Glovo" }, service.Load().SourcesForCooking);
            Assert.Equal("token", service.Get().Token);
        }

        [Fact]
        public void ControlService_IsUnconfigured_WhenTheServerDoesNotAnswer()
        {
            using var run = new PluginRun();
            var control = run.Resolve<IControlService>();
            // Normal while the server answers; once it is gone, GetStatus must report Unconfigured
            // with zero values.
            Assert.Equal(PointStatus.Normal, control.GetStatus().Status);

            run.Server.Dispose();

            Assert.Equal((PointStatus.Unconfigured, 0, 0f), control.GetStatus());
        }

        /// <summary>
        /// Serves as both the compound item and its own primary component, so Product and the price
        /// 300 reach the conversion through PrimaryComponent.
        /// </summary>
        private sealed class CompoundItem : IOrderCompoundItem, IOrderCompoundItemComponent
        {
            public Guid Id { get; } = Guid.NewGuid();
            public OrderItemStatus Status { get; set; }
            public bool Deleted => false;
            public decimal Amount => 3;
            public DateTime? PrintTime => null;
            public DateTime? CookingStartTime => null;
            public TimeSpan? CookingTime => null;
            public IOrderCompoundItemComponent PrimaryComponent => this;
            public IProduct Product { get; set; }
            public decimal Price => 300;
        }

        private sealed class ServiceItem : IOrderServiceItem
        {
            public Guid Id { get; } = Guid.NewGuid();
            public OrderItemStatus Status { get; set; }
        }

        /// <summary>
        /// One object is the address, its street and its city; Name is implemented explicitly per
        /// interface because IStreet and ICity both declare it.
        /// </summary>
        private sealed class Address : IAddress, IStreet, ICity
        {
            public IStreet Street => this;
            public ICity City => this;
            string IStreet.Name => "Tverskaya";
            string ICity.Name => "Moscow";
            public string House => "1";
            public string Entrance => "2";
        }

        private sealed class Source : IMarketingSource
        {
            public string Name => "EVO";
        }
    }
}
