/*
 * Holds the plain data shapes that are exchanged with the kitchen server, plus the plugin's own
 * settings. Each of the three Params types wraps a list with a RequestId, and the clients post
 * these as JSON bodies. OrderSummary and OrderItem describe one order as it is sent, and the
 * Response types are filled from GET replies. These types are only properties, so the wire format
 * depends on their names and types.
 */
using System;
using System.Collections.Generic;

namespace Clients.EvoKitchen.Models
{
    /// <summary>The plugin's settings, kept as evo_kitchen_config.xml.</summary>
    public class EvoKitchenConfig
    {
        public string Server { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// This has three states: null when no value is present, otherwise true or false, so
        /// readers must decide what null means.
        /// </summary>
        public bool? AutomaticCookingEnabled { get; set; }
        public List<string> SourcesForCooking { get; set; }
    }

    public class Item
    {
        public Guid Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public Guid? CategoryId { get; set; }
    }

    public class Category
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Clients.EvoKitchen.Models.Params
{
    public class ItemsParam
    {
        /// <summary>
        /// Items and RequestId are get-only, so they are fixed here; the list is held by reference,
        /// and later changes to it show up in the sent body.
        /// </summary>
        public ItemsParam(List<Item> items, Guid requestId)
        {
            Items = items;
            RequestId = requestId;
        }

        public List<Item> Items { get; }
        public Guid RequestId { get; }
    }

    public class CategoriesParam
    {
        public CategoriesParam(List<Category> categories, Guid requestId)
        {
            Categories = categories;
            RequestId = requestId;
        }

        public List<Category> Categories { get; }
        public Guid RequestId { get; }
    }

    public class OrdersParam
    {
        public OrdersParam(List<Order.OrderSummary> orders, Guid requestId)
        {
            Orders = orders;
            RequestId = requestId;
        }

        public List<Order.OrderSummary> Orders { get; }
        public Guid RequestId { get; }
    }
}

namespace Clients.EvoKitchen.Models.Order
{
    public class OrderSummary
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public int VersionId { get; set; }
        public string ServiceType { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// These times are strings, unlike the DateTime? cooking times on OrderItem, so their
        /// format is whatever the caller writes into them.
        /// </summary>
        public string CreateTime { get; set; }
        public List<OrderItem> Items { get; set; }
        public Guid? DeliveryId { get; set; }
        public string ExpectedDeliverTime { get; set; }
        public int? Duration { get; set; }
        public string Address { get; set; }
        public string Source { get; set; }
    }

    public class OrderItem
    {
        public Guid Id { get; set; }
        public Guid? ProductId { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Both are decimal, so a fractional amount such as 0.5 and money values keep exact decimal
        /// digits.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public string Status { get; set; }
        public DateTime? CookingStartTime { get; set; }
        public DateTime? CookingFinishTime { get; set; }
        public int? CookingTime { get; set; }
        public Guid? CategoryId { get; set; }
    }
}

namespace Clients.EvoKitchen.Models.Response
{
    /// <summary>The point's state: minutes of pause or boost left, and the boost's ratio.</summary>
    public class StatusResponse
    {
        public int PausedFor { get; set; }
        public int BoostedFor { get; set; }
        public float BoostRatio { get; set; }
    }

    public class SettingsResponse
    {
        public bool UpdateMenuEnabled { get; set; }
        public bool UpdateOrdersEnabled { get; set; }
    }
}
