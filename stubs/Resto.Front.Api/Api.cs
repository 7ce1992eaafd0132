// Stand-in for iikoFront's plugin API (Resto.Front.Api, not published): only the members the plugin calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>What the host creates and disposes: the plugin's start.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IReceiptPrinter
    {
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    public interface INotificationService
    {
        IObservable<(IReceiptPrinter, IViewManager)> CafeSessionOpening { get; }
        IObservable<(IReceiptPrinter, IViewManager)> CafeSessionClosing { get; }
    }

    public interface IOperationService
    {
        IReadOnlyList<IOrder> GetOrders();
        IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeClosed);
        IOrder GetOrderById(Guid orderId);
        void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items);
        void StartProductsCooking(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items);
        IReadOnlyList<IKitchenOrder> GetKitchenOrders();
        void ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder,
            IEnumerable<IKitchenOrderCookingItem> items, IEnumerable<IKitchenOrderModifierItem> modifiers,
            KitchenOrderItemProcessingStatus status);
        IReadOnlyList<IProduct> GetAllProducts();
        IReadOnlyList<IProductCategory> GetProductCategories();
        ITerminalsGroup GetHostTerminalsGroup();
        void AddWarningMessage(string message, string title, TimeSpan duration);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback);
        ICredentials AuthenticateByPin(string pin);
        bool CheckPermission(ICredentials credentials, string permissionCode);
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Shows a keypad with the title; returns what was typed, null when cancelled.</summary>
        string ShowKeypad(string title);
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }

    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public enum OrderServiceTypes
    {
        DineIn,
        Delivery,
        DeliveryPickup,
    }

    public interface IOrderType
    {
        OrderServiceTypes OrderServiceType { get; }
    }

    public interface ITerminalsGroup
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProductCategory
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IProduct
    {
        Guid Id { get; }
        string Number { get; }
        string Name { get; }
        IProductCategory Category { get; }
    }
}
