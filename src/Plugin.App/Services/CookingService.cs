/*
 * Moves an order into cooking through the front-office API. It first prints the order's items that
 * are still in Added status, then starts cooking for printed items that have not started, then
 * advances the matching kitchen-screen order to Processing1. StartOrderCooking is the only public
 * entry and runs these steps in that order. Between steps the order is read again by id from the
 * injected operation service, because each step changes its state. The printing, cooking and
 * kitchen calls go through the operation service passed as a parameter and use the credentials
 * given to the constructor.
 */
using System;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Serilog;
using Resto.Front.Api.Data.Security;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Kitchen;

namespace Plugin.App.Services
{
    public sealed class CookingService : ICookingService
    {
        private readonly ILogger _logger;
        private readonly ICredentials _credentials;
        private readonly IOperationService _operationService;

        public CookingService(ILogger logger, ICredentials credentials, IOperationService operationService)
        {
            _logger = logger;
            _credentials = credentials;
            _operationService = operationService;
        }

        /// <summary>
        /// Catches every exception, so callers never see a failure. EntityAlreadyInUseException is
        /// logged at information level and anything else as an error, both through Serilog's static
        /// Log. If DoCooking throws, the kitchen-screen step is skipped for this call.
        /// </summary>
        public void StartOrderCooking(IOrder order, IOperationService operationService)
        {
            try
            {
                _logger.Information(order);

                DoCooking(order, operationService);
                DoKitchenScreenCooking(order, operationService);
            }
            catch (EntityAlreadyInUseException ex)
            {
                Log.Information("Заказ {OrderNum}:{OrderId} не удалось перевести в готовку: {ErrorMessage}",
                    order.Number, order.Id, ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Заказ {OrderNum}:{OrderId} не удалось перевести в готовку: {ErrorMessage}",
                    order.Number, order.Id, ex.Message);
            }
        }

        /// <summary>
        /// Reads the order again by id so the statuses are current. It returns only non-deleted
        /// cooking items still in Added status. Items of other types are ignored by OfType.
        /// </summary>
        private List<IOrderCookingItem> GetUnprintedItems(IOrder order)
        {
            order = _operationService.GetOrderById(order.Id);

            return order.Items
                .OfType<IOrderCookingItem>()
                .Where(item => item.Status == OrderItemStatus.Added)
                .Where(item => !item.Deleted)
                .ToList();
        }

        private void PrintOrderItems(IOrder order, IOperationService operationService)
        {
            var unprintedItems = GetUnprintedItems(order);

            // Skips the print call entirely when nothing is waiting to be printed.
            if (unprintedItems.Any())
            {
                try
                {
                    operationService.PrintOrderItems(_credentials, order, unprintedItems);
                    // The @ prefix destructures the anonymous objects, so each item's Deleted and
                    // Status are stored as structured properties.
                    _logger.Information("Заказ {OrderNum}:{OrderId}. Позиции были распечатаны: {@Items}.",
                        order.Number, order.Id, unprintedItems.Select(item => new {item.Deleted, item.Status}));
                }
                catch (EntityNotFoundException)
                {
                    // On EntityNotFoundException the order and its pending items are read again
                    // and printing is retried once. A second failure propagates to
                    // StartOrderCooking's catch.
                    order = _operationService.GetOrderById(order.Id);
                    unprintedItems = GetUnprintedItems(order);
                    operationService.PrintOrderItems(_credentials, order, unprintedItems);
                    _logger.Information("Заказ {OrderNum}:{OrderId}. Позиции были распечатаны: {@Items}.",
                        order.Number, order.Id, unprintedItems.Select(item => new {item.Deleted, item.Status}));
                }
            }
        }

        private void DoCooking(IOrder order, IOperationService operationService)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            PrintOrderItems(order, operationService);

            // Reads the order again after printing so that the PrintTime values set by the print
            // step are visible to the filter below.
            order = _operationService.GetOrderById(order.Id);

            // Selects items that are printed, have no cooking start time, are not past
            // PrintedNotCooking in the enum order, and are not deleted.
            var itemsToCook = order.Items
                .OfType<IOrderCookingItem>()
                .Where(item => item.PrintTime.HasValue)
                .Where(item => !item.CookingStartTime.HasValue)
                .Where(item => item.Status <= OrderItemStatus.PrintedNotCooking)
                .Where(item => !item.Deleted)
                .ToList();

            if (itemsToCook.Any())
            {
                // Reads the order once more right before the cooking call, so the call receives
                // the latest state of the order.
                order = _operationService.GetOrderById(order.Id);
                operationService.StartProductsCooking(_credentials, order, itemsToCook);
                _logger.Information("Заказ {OrderNum}:{OrderId} переведен в готовку.", order.Number, order.Id);
            }
        }

        private void DoKitchenScreenCooking(IOrder order, IOperationService operationService)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            // Matches the kitchen-screen order by BaseOrderId. When none is found, the order is
            // not on the kitchen screen and nothing further happens.
            var foundKitchenOrder = operationService
                .GetKitchenOrders()
                .FirstOrDefault(item => item.BaseOrderId.Equals(order.Id));

            if (foundKitchenOrder == null)
            {
                return;
            }

            // Product items contribute their own modifiers. Compound items contribute their common
            // modifiers plus those of the primary and secondary components, with null lists or
            // components treated as empty. Any other item type throws NotSupportedException, which
            // StartOrderCooking logs as an error. Only non-deleted, separate modifiers below
            // Processing1 are kept.
            var notProcessedModifiers = foundKitchenOrder
                .Items
                .SelectMany<IKitchenOrderCookingItem, IKitchenOrderModifierItem>(item =>
                {
                    return item switch
                    {
                        IKitchenOrderProductItem product => product.Modifiers,
                        IKitchenOrderCompoundItem compoundItem => (compoundItem.CommonModifiers ??
                                new List<IKitchenOrderModifierItem>())
                            .Concat(compoundItem.PrimaryComponent?.Modifiers ??
                                new List<IKitchenOrderModifierItem>())
                            .Concat(compoundItem.SecondaryComponent?.Modifiers ??
                                new List<IKitchenOrderModifierItem>()),
                        _ => throw new NotSupportedException()
                    };
                })
                .Where(item => !item.Deleted)
                .Where(item => item.IsSeparate)
                .Where(item => item.ProcessingStatus < KitchenOrderItemProcessingStatus.Processing1)
                .ToList();

            var notProcessedItems = foundKitchenOrder
                .Items
                .Where(item => !item.Deleted)
                .Where(item => item.ProcessingStatus < KitchenOrderItemProcessingStatus.Processing1)
                .ToList();

            // Modifiers are sent only together with items. If every top-level item is already at
            // Processing1 or beyond, any pending modifiers are left unchanged.
            if (notProcessedItems.Any())
            {
                operationService.ChangeKitchenOrderItemsProcessingStatus(foundKitchenOrder, notProcessedItems,
                    notProcessedModifiers,
                    KitchenOrderItemProcessingStatus.Processing1);
                Log.Information("Заказ {OrderNum}:{OrderId} отправлен на кухонный экран.", order.Number, order.Id);
            }
        }
    }
}
