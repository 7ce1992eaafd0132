// Stand-in for iikoFront's plugin API (Resto.Front.Api, not published): the order and kitchen data the plugin reads.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        NotConfirmed,
        Bill,
        Closed,
        Deleted,
    }

    public enum DeliveryStatus
    {
        New,
        Closed,
        Cancelled,
    }

    /// <summary>Up to PrintedNotCooking an item is not cooking yet.</summary>
    public enum OrderItemStatus
    {
        Added,
        NotPrinted = Added,
        PrintedNotCooking,
        Printed = PrintedNotCooking,
        Cooking,
        Ready,
        Served,
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        int Revision { get; }
        OrderStatus Status { get; }
        IOrderType OrderType { get; }
        DateTime OpenTime { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        Guid DeliveryId { get; }
        DeliveryStatus DeliveryStatus { get; }
        string OriginName { get; }
        IMarketingSource MarketingSource { get; }
        IAddress Address { get; }
        TimeSpan? Duration { get; }
        DateTime CreateTime { get; }
        DateTime ExpectedDeliverTime { get; }
        DateTime? ActualDeliverTime { get; }
        DateTime? BillTime { get; }
        DateTime? CancelTime { get; }
        DateTime? CloseTime { get; }
        DateTime? ConfirmTime { get; }
        DateTime? CookingFinishTime { get; }
        DateTime? DeliveryCloseTime { get; }
        DateTime? PredictedCookingCompleteTime { get; }
        DateTime? PredictedDeliveryTime { get; }
        DateTime? PricingTime { get; }
        DateTime? PrintTime { get; }
        DateTime? SendTime { get; }
    }

    public interface IOrderRootItem
    {
        Guid Id { get; }
        OrderItemStatus Status { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
    }

    public interface IOrderCookingItem : IOrderRootItem
    {
        bool Deleted { get; }
        decimal Amount { get; }
        DateTime? PrintTime { get; }
        DateTime? CookingStartTime { get; }
        TimeSpan? CookingTime { get; }
    }

    public interface IOrderProductItem : IOrderCookingItem
    {
        IProduct Product { get; }
        decimal Price { get; }
        DateTime? CookingFinishTime { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        decimal Price { get; }
    }

    public interface IOrderCompoundItem : IOrderCookingItem
    {
        IOrderCompoundItemComponent PrimaryComponent { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface ICity
    {
        string Name { get; }
    }

    public interface IStreet
    {
        string Name { get; }
        ICity City { get; }
    }

    public interface IAddress
    {
        IStreet Street { get; }
        string House { get; }
        string Entrance { get; }
    }

    public interface IMarketingSource
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public enum KitchenOrderItemProcessingStatus
    {
        Idle,
        Processing1,
    }

    public interface IKitchenOrderModifierItem
    {
        bool Deleted { get; }
        bool IsSeparate { get; }
        KitchenOrderItemProcessingStatus ProcessingStatus { get; }
    }

    public interface IKitchenOrderCookingItem
    {
        bool Deleted { get; }
        KitchenOrderItemProcessingStatus ProcessingStatus { get; }
    }

    public interface IKitchenOrderProductItem : IKitchenOrderCookingItem
    {
        IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; }
    }

    public interface IKitchenOrderCompoundItemComponent
    {
        IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; }
    }

    public interface IKitchenOrderCompoundItem : IKitchenOrderCookingItem
    {
        IReadOnlyList<IKitchenOrderModifierItem> CommonModifiers { get; }
        IKitchenOrderCompoundItemComponent PrimaryComponent { get; }
        IKitchenOrderCompoundItemComponent SecondaryComponent { get; }
    }

    public interface IKitchenOrder
    {
        Guid BaseOrderId { get; }
        IReadOnlyList<IKitchenOrderCookingItem> Items { get; }
    }
}
