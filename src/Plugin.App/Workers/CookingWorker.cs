/*
 * Runs a recurring background job that starts cooking for delivery orders, with a 15-second
 * interval passed to the base worker. Each tick reads the current configuration. It stops there
 * when no cooking sources are listed. Unless automatic cooking is switched off, it hands each
 * qualifying delivery order to the cooking service along with the operation service.
 */
using System;
using System.Linq;
using Awesome.Worker.Base;
using Clients.EvoKitchen.Models;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Workers
{
    [Precreation]
    public class CookingWorker : BaseWorker, IWorker
    {
        private readonly IOperationService _operationService;
        private readonly ICookingService _cookingService;
        private readonly BaseConfigurationService<EvoKitchenConfig> _configurationService;

        public CookingWorker(
            ILogger logger,
            IOperationService operationService,
            ICookingService cookingService,
            BaseConfigurationService<EvoKitchenConfig> configurationService)
            : base(nameof(CookingWorker), TimeSpan.FromSeconds(15), false, logger)
        {
            _operationService = operationService;
            _cookingService = cookingService;
            _configurationService = configurationService;

            // The worker starts itself as soon as it is constructed, so resolving it is enough to
            // begin the ticks.
            Start();
        }

        public override void Elapsed()
        {
            var config = _configurationService.Get();

            if (
                config.SourcesForCooking == null ||
                !config.SourcesForCooking.Any()
                )
                return;

            // A missing setting counts as enabled, so only an explicit false turns automatic
            // cooking off.
            if (config.AutomaticCookingEnabled ?? true)
            {
                // An order qualifies when its sum is positive, its cooking start time has passed
                // and its origin is a listed source, compared case-insensitively. The cooking
                // start time is the expected delivery time minus its duration. For example, with
                // delivery due at 12:30 and a 40-minute duration, the order qualifies from 11:50.
                // With no duration, it qualifies once 12:30 has passed.
                foreach (var order in _operationService.GetDeliveryOrders(false)
                    .Where(order => order.ResultSum > 0M)
                    .Where(order => order.ExpectedDeliverTime.AddSeconds(-1 * (order.Duration?.TotalSeconds ?? 0)) < DateTime.Now)
                    .Where(order => config.SourcesForCooking.Any(source => source.Equals(order.OriginName, StringComparison.OrdinalIgnoreCase))))
                {
                    // A failure on one order is logged and the loop goes on to the remaining
                    // orders.
                    try
                    {
                        _cookingService.StartOrderCooking(order, _operationService);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, ex.Message);
                    }
                }
            }
        }
    }
}
