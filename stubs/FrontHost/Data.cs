// Stand-in for iikoFront's data (the POS host, not rebuilt): the products, orders and kitchen orders it keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;

namespace FrontHost
{
    public sealed class Category : IProductCategory
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public sealed class Product : IProduct
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Number { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public Category Category { get; set; }
        IProductCategory IProduct.Category => Category;
    }

    public sealed class ProductItem : IOrderProductItem
    {
        public ProductItem(Product product) => Product = product;
        public Guid Id { get; } = Guid.NewGuid();
        public IProduct Product { get; }
        public decimal Amount { get; set; } = 1;
        public decimal Price => ((Product)Product).Price;
        public OrderItemStatus Status { get; set; }
        public bool Deleted { get; set; }
        public DateTime? PrintTime { get; set; }
        public DateTime? CookingStartTime { get; set; }
        public DateTime? CookingFinishTime { get; set; }
        public TimeSpan? CookingTime { get; set; }
    }

    public sealed class OrderType : IOrderType
    {
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public class HallOrder : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public int Revision { get; set; }
        public OrderStatus Status { get; set; }
        public IOrderType OrderType { get; set; } = new OrderType { OrderServiceType = OrderServiceTypes.DineIn };
        public DateTime OpenTime { get; set; } = DateTime.Now;
        public decimal ResultSum => Items.OfType<ProductItem>().Where(i => !i.Deleted).Sum(i => i.Amount * i.Price);
        public List<IOrderRootItem> Items { get; } = new List<IOrderRootItem>();
        IReadOnlyList<IOrderRootItem> IOrder.Items => Items;
    }

    public sealed class DeliveryOrder : HallOrder, IDeliveryOrder
    {
        public DeliveryOrder() => OrderType = new OrderType { OrderServiceType = OrderServiceTypes.Delivery };
        public Guid DeliveryId { get; } = Guid.NewGuid();
        public DeliveryStatus DeliveryStatus { get; set; }
        public string OriginName { get; set; }
        public IMarketingSource MarketingSource { get; set; }
        public IAddress Address { get; set; }
        public TimeSpan? Duration { get; set; }
        public DateTime CreateTime { get; set; } = DateTime.Now;
        public DateTime ExpectedDeliverTime { get; set; }
        public DateTime? ActualDeliverTime { get; set; }
        public DateTime? BillTime { get; set; }
        public DateTime? CancelTime { get; set; }
        public DateTime? CloseTime { get; set; }
        public DateTime? ConfirmTime { get; set; }
        public DateTime? CookingFinishTime { get; set; }
        public DateTime? DeliveryCloseTime { get; set; }
        public DateTime? PredictedCookingCompleteTime { get; set; }
        public DateTime? PredictedDeliveryTime { get; set; }
        public DateTime? PricingTime { get; set; }
        public DateTime? PrintTime { get; set; }
        public DateTime? SendTime { get; set; }
    }

    public sealed class KitchenModifier : IKitchenOrderModifierItem
    {
        public bool Deleted { get; set; }
        public bool IsSeparate { get; set; }
        public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }
    }

    public abstract class KitchenCookingItem : IKitchenOrderCookingItem
    {
        public string Name { get; set; }
        public bool Deleted { get; set; }
        public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }
    }

    public sealed class KitchenItem : KitchenCookingItem, IKitchenOrderProductItem
    {
        public IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; } = new List<IKitchenOrderModifierItem>();
    }

    public sealed class KitchenComponent : IKitchenOrderCompoundItemComponent
    {
        public List<KitchenModifier> Modifiers { get; } = new List<KitchenModifier>();
        IReadOnlyList<IKitchenOrderModifierItem> IKitchenOrderCompoundItemComponent.Modifiers => Modifiers;
    }

    /// <summary>An item of two halves: modifiers common to both, and each half's own.</summary>
    public sealed class KitchenCompoundItem : KitchenCookingItem, IKitchenOrderCompoundItem
    {
        public List<KitchenModifier> CommonModifiers { get; set; } = new List<KitchenModifier>();
        public KitchenComponent PrimaryComponent { get; } = new KitchenComponent();
        public KitchenComponent SecondaryComponent { get; } = new KitchenComponent();
        IReadOnlyList<IKitchenOrderModifierItem> IKitchenOrderCompoundItem.CommonModifiers => CommonModifiers;
        IKitchenOrderCompoundItemComponent IKitchenOrderCompoundItem.PrimaryComponent => PrimaryComponent;
        IKitchenOrderCompoundItemComponent IKitchenOrderCompoundItem.SecondaryComponent => SecondaryComponent;
    }

    public sealed class KitchenOrder : IKitchenOrder
    {
        public Guid BaseOrderId { get; set; }
        public List<KitchenCookingItem> Items { get; } = new List<KitchenCookingItem>();
        IReadOnlyList<IKitchenOrderCookingItem> IKitchenOrder.Items => Items;
    }
}
