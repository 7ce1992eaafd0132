/*
 * Periodically sends orders that changed since the last seen revision to IOrderService. The worker
 * ticks every minute and starts from its own constructor. The first tick only records the current
 * highest revision as a baseline, so orders that already exist are not sent. Later ticks collect
 * orders with a higher revision and send them. _revision advances to the batch's maximum only when
 * sending succeeds, so a failed batch is offered again on the next tick, and the user sees a
 * five-second warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Awesome.Worker.Base;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Workers
{
    [Precreation]
    public class OrderSendWorker : BaseWorker
    {
        private readonly IOperationService _operationService;
        /// <summary>
        /// A value of 0 means "no baseline yet". If GetLatestRevision returns 0 because there are
        /// no orders or an error occurred, the next tick tries to take the baseline again.
        /// </summary>
        private int _revision;
        
        public OrderSendWorker(ILogger logger, IOperationService operationService)
            : base(nameof(OrderSendWorker), TimeSpan.FromMinutes(1), false, logger)
        {
            _operationService = operationService;
            _revision = 0;
            // Starting inside the constructor means the timer runs as soon as the container
            // creates the instance.
            Start();
        }

        public override void Elapsed()
        {
            if (_revision == 0)
            {
                _revision = GetLatestRevision();
                return;
            }

            var orders = GetLatestOrders();

            if(orders == null)
            {
                Logger.Information("[{WorkerName}] Orders with a revision higher than {Revision} were not found", nameof(OrderSendWorker), _revision);
                return;
            }
            
            // IOrderService is resolved from the plugin container on every tick rather than
            // injected through the constructor.
            if (PluginContext.Container.Resolve<IOrderService>().TrySendOrders(orders))
            {
                // Example: with _revision 100 and a batch at revisions 101 and 105, _revision
                // becomes 105.
                _revision = GetLatestRevision(orders);
                Logger.Information("[{WorkerName}] Last revision updated to: {Revision}",nameof(OrderSendWorker), _revision);
                return;
            }
            else
            {
                _operationService.AddWarningMessage("Не удалось отправить данные на Kitchen Performance Table, проверьте подключение к интернету.", "Braleria Kitchen", TimeSpan.FromSeconds(5));
            }
            // Reached only after a failed send. _revision is unchanged, so the same orders are
            // selected again on the next tick.
            Logger.Information("[{WorkerName}] Unable to send orders. Last revision is: {Revision}",nameof(OrderSendWorker), _revision);
        }
        
        /// <summary>
        /// Returns null both when no order has a newer revision and when the lookup fails, so
        /// Elapsed logs the same "not found" message in both cases.
        /// </summary>
        private List<IOrder>? GetLatestOrders()
        {
            try
            {
                var orders = new List<IOrder>();

                orders.AddRange(_operationService.GetOrders()
                    .Where(x => x.Revision > _revision)
                    .ToList());

                if (orders.Count < 1)
                {
                    return null;
                }
                
                Logger.Information("[{WorkerName}] Get list to send {Count} orders. Order numbers: {OrderNumbers}",nameof(OrderSendWorker), orders.Count(), orders.Select(o=> o.Number).ToList());
                return orders;
            }
            catch (ArgumentNullException)
            {
                Logger.Information("[{WorkerName}]The list of orders was not updated with new orders",nameof(OrderSendWorker));
                return null;
            }
            catch (Exception ex)
            {
               Logger.Error(ex, "[{WorkerName}] An unexpected error occurred while looking up orders: {ExMessage}",nameof(OrderSendWorker), ex.Message);
                return null;
            }
        }
        
        
        /// <summary>
        /// Without a list, it takes the maximum revision over all orders. Max throws
        /// InvalidOperationException on an empty sequence, in which case 0 is returned. With a
        /// list, the maximum is taken from that batch alone, which Elapsed passes only when the
        /// batch is non-empty.
        /// </summary>
        private int GetLatestRevision(List<IOrder>? orders = null)
        {
            if (orders == null)
            {
                int revision = 0;
                try
                {
                    revision = _operationService.GetOrders().Max(x => x.Revision);
                    Logger.Information("[{WorkerName}] Last revision is {revision}", nameof(OrderSendWorker), revision);
                    return revision;
                }
                catch (InvalidOperationException)
                {
                    Logger.Information("[{WorkerName}] Failed to get the latest revision because the list of orders is unavailable.", nameof(OrderSendWorker));
                    return revision;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "[{WorkerName}] While getting the latest revision, an unexpected error occurred.: {ErrorMessage}", nameof(OrderSendWorker), ex.Message);
                    return revision;
                }
            }
            
            return orders.Max(x => x.Revision);
        }
    }
}
