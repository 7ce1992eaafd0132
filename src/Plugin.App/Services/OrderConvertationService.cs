/*
 * Turns front-office orders into OrderSummary records for the kitchen client, choosing the
 * delivery or hall mapping by the order's runtime type. Both mappings turn order, delivery and
 * item statuses into fixed lowercase strings and format times as ISO-like text with a UTC offset.
 * They convert each root item through a type switch. If a mapping throws, the error is logged and
 * replaced by a summary carrying only Id, Number and VersionId, so a mapping failure yields a
 * reduced summary instead of an exception. Durations and cooking times become whole seconds.
 */
using System;
using System.Linq;
using Clients.EvoKitchen.Models.Order;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Services
{
    public sealed class OrderConvertationService : Interfaces.IOrderConvertationService
    {
        private readonly Serilog.ILogger _logger;

        public OrderConvertationService(
            Serilog.ILogger logger)
        {
            _logger = logger;
        }

        public OrderSummary ConvertToKPTOrder(IOrder order)
        {
            // Delivery orders are checked first because an IDeliveryOrder is also an IOrder and
            // would otherwise take the hall mapping.
            if (order is IDeliveryOrder deliveryOrder)
            {
                return ConvertFromDeliveryOrder(deliveryOrder);
            }

            return ConvertFromHallOrder(order);
        }

        private OrderSummary ConvertFromDeliveryOrder(IDeliveryOrder order)
        {
            try
            {
                // The zzz format appends the local offset, such as +03:00, so the receiver can
                // read the time without knowing the machine's time zone. An item of an unknown
                // type maps to null and stays in Items as a null entry.
                var kptOrder = new OrderSummary
                {
                    ServiceType = GetStringServiceType(order),
                    Id = order.Id,
                    Number = order.Number,
                    VersionId = order.Revision,
                    Status = GetStringDeliveryStatus(order.DeliveryStatus),
                    CreateTime = order.CreateTime.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Items = order.Items?.Select(item => ConvertToKPTItem(item)).ToList(),
                    DeliveryId = order.DeliveryId,
                    ExpectedDeliverTime = order.ExpectedDeliverTime.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Address = GetStringAddress(order.Address),
                    Source = order.MarketingSource?.Name
                };
                // Convert.ToInt32 rounds to the nearest whole second, for example 90.6 s becomes
                // 91. A null Duration leaves the field at its default.
                if (order.Duration != null)
                {
                    kptOrder.Duration = Convert.ToInt32(order.Duration.Value.TotalSeconds);
                }

                return kptOrder;
            }
            catch (Exception e)
            {
                _logger.Error(e, "An error occurred while converting the delivery order for sending: {ErrorMessage}",
                    e.Message);
                // Fallback summary with only the identifying fields, so the receiver still gets
                // this order's revision when mapping fails.
                return new OrderSummary
                {
                    Id = order.Id,
                    Number = order.Number,
                    VersionId = order.Revision
                };
            }
        }

        /// <summary>
        /// Hall orders use OpenTime as the creation time and the order status rather than a
        /// delivery status.
        /// </summary>
        private OrderSummary ConvertFromHallOrder(IOrder order)
        {
            try
            {
                return new OrderSummary
                {
                    ServiceType = GetStringServiceType(order),
                    Id = order.Id,
                    Number = order.Number,
                    VersionId = order.Revision,
                    CreateTime = order.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Status = GetStringStatus(order.Status),
                    Items = order.Items?.Select(item => ConvertToKPTItem(item)).ToList()
                };
            }
            catch (Exception e)
            {
                _logger.Error(e, "An error occurred while converting the order for sending: {ErrorMessage}",
                    e.Message);
                return new OrderSummary
                {
                    Id = order.Id,
                    Number = order.Number,
                    VersionId = order.Revision
                };
            }
        }

        /// <summary>
        /// The configured order type decides first: DineIn is hall, Delivery is delivery and
        /// DeliveryPickup is self_delivery. With no order type, or a service type outside those
        /// three, a delivery order counts as delivery when it has an address and as self_delivery
        /// otherwise. Any other order counts as hall.
        /// </summary>
        private string GetStringServiceType(IOrder order)
        {
            if (order.OrderType != null)
            {
                if (order.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.DineIn)
                {
                    return "hall";
                }

                if (order.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.Delivery)
                {
                    return "delivery";
                }

                if (order.OrderType.OrderServiceType ==
                    Resto.Front.Api.Data.Organization.OrderServiceTypes.DeliveryPickup)
                {
                    return "self_delivery";
                }
            }

            if (order is IDeliveryOrder deliveryOrder)
            {
                if (deliveryOrder.Address != null)
                {
                    return "delivery";
                }

                return "self_delivery";
            }

            return "hall";
        }

        /// <summary>
        /// Only Closed and Cancelled are distinguished; every other delivery status is reported as
        /// created. The output spells canceled with one l.
        /// </summary>
        private string GetStringDeliveryStatus(DeliveryStatus status)
        {
            if (status == DeliveryStatus.Closed)
            {
                return "closed";
            }

            if (status == DeliveryStatus.Cancelled)
            {
                return "canceled";
            }

            return "created";
        }

        /// <summary>
        /// NotConfirmed and any status not listed below map to created; Bill, Closed and Deleted
        /// keep their own strings.
        /// </summary>
        private string GetStringStatus(OrderStatus status)
        {
            if (status == OrderStatus.NotConfirmed)
            {
                return "created";
            }

            if (status == OrderStatus.Bill)
            {
                return "bill";
            }

            if (status == OrderStatus.Closed)
            {
                return "closed";
            }

            return status == OrderStatus.Deleted ? "deleted" : "created";
        }

        /// <summary>
        /// Missing parts become empty strings, so the separators remain. A city and street with no
        /// house or entrance give the city, a comma, the street and two trailing spaces. A null
        /// address yields null rather than an empty string.
        /// </summary>
        private string GetStringAddress(IAddress address)
        {
            if (address != null)
            {
                return String.Format("г. {0}, {1} {2} {3}",
                    address.Street?.City?.Name ?? "",
                    address.Street?.Name ?? "",
                    address.House ?? "",
                    address.Entrance ?? "");
            }

            return null;
        }

        /// <summary>
        /// Service items are tested after product and compound items. Any other item type returns
        /// null, which lands in the order's Items list as a null entry.
        /// </summary>
        private OrderItem ConvertToKPTItem(IOrderRootItem rootItem)
        {
            if (rootItem is IOrderProductItem productItem)
            {
                return ConvertFromProductItem(productItem);
            }

            if (rootItem is IOrderCompoundItem compoundItem)
            {
                return ConvertFromCompoundItem(compoundItem);
            }

            if (rootItem is IOrderServiceItem serviceItem)
            {
                return ConvertFromServiceItem(serviceItem);
            }

            return null;
        }

        private OrderItem ConvertFromProductItem(IOrderProductItem item)
        {
            // A null Product throws here, and the exception reaches the try in the calling
            // conversion, which then sends the reduced summary for the whole order.
            var kptItem = new OrderItem
            {
                Id = item.Id,
                ProductId = item.Product.Id,
                Number = item.Product.Number,
                Name = item.Product.Name,
                Amount = item.Amount,
                Price = item.Price,
                Status = GetItemStatus(item),
                CookingStartTime = item.CookingStartTime,
                CookingFinishTime = item.CookingFinishTime,
                CategoryId = item.Product.Category?.Id,
            };
            // Cooking time is rounded to whole seconds, for example 125.4 s becomes 125.
            if (item.CookingTime != null)
            {
                kptItem.CookingTime = Convert.ToInt32(item.CookingTime.Value.TotalSeconds);
            }

            return kptItem;
        }

        private OrderItem ConvertFromCompoundItem(IOrderCompoundItem item)
        {
            // Identity, name and price come from the primary component only. Unlike product items,
            // no finish time or category is set.
            var kptItem = new OrderItem
            {
                Id = item.Id,
                ProductId = item.PrimaryComponent.Product.Id,
                Number = item.PrimaryComponent.Product.Number,
                Name = item.PrimaryComponent.Product.Name,
                Amount = item.Amount,
                Price = item.PrimaryComponent.Price,
                Status = GetItemStatus(item),
                CookingStartTime = item.CookingStartTime
            };
            if (item.CookingTime != null)
            {
                kptItem.CookingTime = Convert.ToInt32(item.CookingTime.Value.TotalSeconds);
            }

            return kptItem;
        }

        private OrderItem ConvertFromServiceItem(IOrderServiceItem item)
        {
            // Service items carry only Id and Status; the product fields stay at their defaults.
            return new OrderItem
            {
                Id = item.Id,
                Status = GetItemStatus(item),
            };
        }

        /// <summary>
        /// Groups item states into four strings: NotPrinted and Printed are created, Cooking is
        /// cooking, and Ready and Served are cooked. Every other status is reported as canceled.
        /// </summary>
        private string GetItemStatus(IOrderRootItem item)
        {
            if (item.Status == OrderItemStatus.NotPrinted ||
                item.Status == OrderItemStatus.Printed)
            {
                return "created";
            }

            if (item.Status == OrderItemStatus.Cooking)
            {
                return "cooking";
            }

            if (item.Status == OrderItemStatus.Ready ||
                item.Status == OrderItemStatus.Served)
            {
                return "cooked";
            }

            return "canceled";
        }
    }
}
