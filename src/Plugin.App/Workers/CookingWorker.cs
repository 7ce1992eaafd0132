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

            if (config.AutomaticCookingEnabled ?? true)
            {
                foreach (var item in _operationService.GetDeliveryOrders(false)
                    .Where(item => item.ResultSum > 0M)
                    .Where(item => item.ExpectedDeliverTime.AddSeconds(-1 * (item.Duration?.TotalSeconds ?? 0)) < DateTime.Now)
                    .Where(item => config.SourcesForCooking.Any(source => source.Equals(item.OriginName, StringComparison.OrdinalIgnoreCase))))
                {
                    try
                    {
                        _cookingService.StartOrderCooking(item, _operationService);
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
