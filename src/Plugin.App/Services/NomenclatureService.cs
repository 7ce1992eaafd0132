/*
 * Reads every product and product category from the operation service, maps each to a client model
 * and posts each kind as one batch. Each public TrySend method builds its batch once with a fresh
 * Guid and hands it to a Polly wait-and-retry policy, which calls the matching private Send method
 * again and again with that same batch. A Send method lets only a TimeoutException escape to
 * trigger a retry. It throws one when the client reports status code 0, while any other status or
 * exception is logged and ends the attempt quietly. Both TrySend methods block the calling thread
 * through every wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Interfaces;
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models;
using Clients.EvoKitchen.Models.Params;
using Polly;
using Polly.Retry;
using Resto.Front.Api;

namespace Plugin.App.Services
{
    public sealed class NomenclatureService : INomenclatureService
    {
        private readonly IOperationService _operationService;
        private readonly INomenclatureClient _nomenclatureClient;
        private readonly Serilog.ILogger _logger;

        public NomenclatureService(
            IOperationService operationService,
            INomenclatureClient nomenclatureClient,
            Serilog.ILogger logger)
        {
            _operationService = operationService;
            _nomenclatureClient = nomenclatureClient;
            _logger = logger;
        }

        /// <summary>
        /// Treats 204 No Content as success. A status of 0 is turned into a TimeoutException so the
        /// retry policy in TrySendItems repeats the call. Any other status is logged and the method
        /// returns normally, so that status is not retried.
        /// </summary>
        private void SendItems(ItemsParam items)
        {
            try
            {
                var response = _nomenclatureClient.SendItems(items);
                if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    _logger.Information("Attempt to send {Count} products was successful", items.Items.Count());
                    return;
                }

                if (response.StatusCode == 0)
                {
                    throw new TimeoutException("Не удалось установить соединение с сервером");
                }

                _logger.Error("Attempt to send products has an unsuccessful response: {ErrorMessage}",
                    response.ErrorMessage);
            }
            catch (TimeoutException)
            {
                // Rethrows the TimeoutException raised above; without this clause the general
                // catch below would swallow it and the retry policy would never see it.
                throw;
            }
            catch (Exception e)
            {
                // Any other exception, including one thrown by the client itself, is logged and
                // swallowed, so TrySendItems ends as if the attempt had finished.
                _logger.Error(e, "Error when trying to send products: {ErrorMessage}", e.Message);
            }
        }

        public void TrySendItems()
        {
            List<Item> items = GetItems();

            // The Guid is created once, so every retry resends the same batch under the same
            // identifier.
            var param = new ItemsParam(items, Guid.NewGuid());

            // Up to 75 retries 25 seconds apart gives 76 attempts in all and at most 75 × 25 =
            // 1875 seconds, about 31 minutes, of waiting before giving up.
            RetryPolicy retryPolicy = Policy
                .Handle<TimeoutException>()
                .WaitAndRetry(
                    75,
                    retryAttempt => TimeSpan.FromSeconds(25),
                    (ex, timeSpan, retryNumber, context) =>
                    {
                        _logger.Information(
                            "Order sending failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.",
                            ex.GetType(), ex.Message, timeSpan, retryNumber);
                    });

            try
            {
                retryPolicy.Execute(() => { SendItems(param); });
            }
            catch (Exception e)
            {
                // Reached when the last retry also times out; the error goes through the static
                // Serilog.Log rather than the injected logger.
                Serilog.
                    Log.Error(e, "Items sending failed.: {ErrorMessage}", e.Message);
            }
        }

        /// <summary>
        /// Same status handling as SendItems: 204 is success, 0 becomes a TimeoutException for the
        /// retry policy, and other statuses or exceptions are logged and swallowed.
        /// </summary>
        private void SendCategories(CategoriesParam categories)
        {
            try
            {
                var response = _nomenclatureClient.SendCategories(categories);
                if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    _logger.Information("Attempt to send {Count} categories was successful",
                        categories.Categories.Count());
                    return;
                }

                if (response.StatusCode == 0)
                {
                    throw new TimeoutException("Не удалось установить соединение с сервером");
                }

                _logger.Error("Attempt to send categories has an unsuccessful response: {ErrorMessage}",
                    response.ErrorMessage);
            }
            catch (TimeoutException)
            {
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error when trying to send categories: {ErrorMessage}", e.Message);
            }
        }

        public void TrySendCategories()
        {
            List<Category> categories = GetCategories();

            // One Guid serves the whole run and is reused by each retry.
            var param = new CategoriesParam(categories, Guid.NewGuid());

            // Retries up to 75 times at 25-second intervals, the same schedule as TrySendItems.
            RetryPolicy retryPolicy = Policy
                .Handle<TimeoutException>()
                .Or<System.Net.WebSockets.WebSocketException>()
                .WaitAndRetry(
                    75,
                    retryAttempt => TimeSpan.FromSeconds(25),
                    (ex, timeSpan, retryNumber, context) =>
                    {
                        _logger.Information(
                            "Order sending failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.",
                            ex.GetType(), ex.Message, timeSpan, retryNumber);
                    });

            try
            {
                retryPolicy.Execute(() => { SendCategories(param); });
            }
            catch (Exception e)
            {
                Serilog.
                    Log.Error(e, "Categories sending failed.: {ErrorMessage}", e.Message);
            }
        }

        private List<Category> GetCategories()
        {
            List<Category> categories = _operationService.GetProductCategories().Select(productCategory => new Category
            {
                Id = productCategory.Id,
                Name = productCategory.Name
            }).ToList();

            _logger.Information("Got a list of {Count} categories", categories.Count);
            return categories;
        }

        private List<Item> GetItems()
        {
            // CategoryId stays null for a product with no category.
            List<Item> items = _operationService.GetAllProducts().Select(product => new Item
            {
                Id = product.Id,
                Number = product.Number,
                Name = product.Name,
                CategoryId = product.Category?.Id
            }).ToList();

            _logger.Information("Got a list of {Count} products", items.Count);
            return items;
        }
    }
}
