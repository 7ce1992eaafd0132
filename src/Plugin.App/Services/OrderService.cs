/*
 * Converts a batch of orders to summaries, posts them in one request and reports the outcome as a
 * bool, retrying only on connection failures. Unlike the nomenclature sends, SendOrders rethrows
 * every failure. A rejected status or a client exception therefore ends the retry loop at once,
 * and TrySendOrders returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models.Order;
using Clients.EvoKitchen.Models.Params;
using Polly;
using Polly.Retry;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Services
{
    public sealed class OrderService : Interfaces.IOrderService
    {
        private readonly IOrdersClient _ordersClient;
        private readonly Interfaces.IOrderConvertationService _orderConvertationService;
        private readonly Serilog.ILogger _logger;

        public OrderService(
            IOrdersClient ordersClient,
            Interfaces.IOrderConvertationService orderConvertationService,
            Serilog.ILogger logger)
        {
            _ordersClient = ordersClient;
            _orderConvertationService = orderConvertationService;
            _logger = logger;
        }

        /// <summary>
        /// 204 is success, and status 0 becomes a TimeoutException that the policy retries. Any
        /// other status becomes an InvalidOperationException, which the general catch below logs a
        /// second time and rethrows.
        /// </summary>
        private void SendOrders(OrdersParam orders)
        {
            try
            {
                _logger.Information("Attempt to send list of order versions");
                var response = _ordersClient.SendOrders(orders);
                if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    _logger.Information("Attempt has a successful response to sent orders");
                    return;
                }

                if (response.StatusCode == 0)
                {
                    throw new TimeoutException("Не удалось установить соединение с сервером");
                }

                _logger.Error("Attempt to send orders has an unsuccessful response: {ErrorMessage}",
                    response.ErrorMessage);
                throw new InvalidOperationException($"Сервер не принял заказы: {(int)response.StatusCode}");
            }
            catch (TimeoutException)
            {
                // Rethrown without logging so the retry policy can act on it; the policy's onRetry
                // callback does the logging.
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error while trying to send orders: {ErrorMessage}", e.Message);
                throw;
            }
        }

        public bool TrySendOrders(List<IOrder> orders)
        {
            // Conversion runs outside the try, so a null orders list throws to the caller instead
            // of returning false. Mapping failures for single orders already come back as reduced
            // summaries.
            var summaries = orders.Select(order => _orderConvertationService.ConvertToKPTOrder(order)).ToList();
            var param = new OrdersParam(summaries, Guid.NewGuid());

            // Two retries 20 seconds apart give at most three attempts and 40 seconds of waiting.
            RetryPolicy retryPolicy = Policy
                .Handle<TimeoutException>()
                .WaitAndRetry(
                    2,
                    retryAttempt => TimeSpan.FromSeconds(20),
                    (ex, timeSpan, retryNumber, context) =>
                    {
                        _logger.Information(
                            "Order sending failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.",
                            ex.GetType(), ex.Message, timeSpan, retryNumber);
                    });
            // Set only after SendOrders returns normally, so true means a 204 response was
            // received.
            bool success = false;
            try
            {
                retryPolicy.Execute(() =>
                {
                    SendOrders(param);
                    success = true;
                });
                return success;
            }
            catch (TimeoutException e)
            {
                // Reached when all three attempts time out.
                _logger.Error("Order sending failed with TimeoutException, error message: {ErrorMessage}", e.Message);
                return false;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Order sending failed with error message: {ErrorMessage}", e.Message);
                return false;
            }
        }
    }
}
