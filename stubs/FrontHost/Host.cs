// Stand-in for iikoFront itself (the POS host, not rebuilt): products, categories, orders, kitchen orders and users
// kept in memory, the plugin's menu buttons, cafe session events and the warnings it shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace FrontHost
{
    public sealed class Host : IOperationService, INotificationService, IPluginIntegrationService, ITerminalsGroup
    {
        private readonly Subject<(IReceiptPrinter, IViewManager)> _opening = new Subject<(IReceiptPrinter, IViewManager)>();
        private readonly Subject<(IReceiptPrinter, IViewManager)> _closing = new Subject<(IReceiptPrinter, IViewManager)>();
        private readonly string _configsDirectory;
        private int _revision;

        public Host(string configsDirectory)
        {
            _configsDirectory = Directory.CreateDirectory(configsDirectory).FullName;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public List<Category> Categories { get; } = new List<Category>();
        public List<Product> Products { get; } = new List<Product>();
        public List<HallOrder> Orders { get; } = new List<HallOrder>();
        public List<KitchenOrder> KitchenOrders { get; } = new List<KitchenOrder>();
        /// <summary>Users by PIN: true for an administrator.</summary>
        public Dictionary<string, bool> Users { get; } = new Dictionary<string, bool>();
        public Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> MenuButtons { get; } =
            new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>();
        public List<string> Warnings { get; } = new List<string>();

        public IObservable<(IReceiptPrinter, IViewManager)> CafeSessionOpening => _opening;
        public IObservable<(IReceiptPrinter, IViewManager)> CafeSessionClosing => _closing;

        public void OpenCafeSession() => _opening.OnNext((null, new Keypad(null)));
        public void CloseCafeSession() => _closing.OnNext((null, new Keypad(null)));
        public void PressMenuButton(string caption, string pin) => MenuButtons[caption]((new Keypad(pin), null));

        public T AddOrder<T>(T order) where T : HallOrder
        {
            lock (Orders)
            {
                order.Revision = ++_revision;
                Orders.Add(order);
            }
            return order;
        }

        public string GetConfigsDirectoryPath() => _configsDirectory;
        public ITerminalsGroup GetHostTerminalsGroup() => this;
        public IReadOnlyList<IProduct> GetAllProducts() => Products;
        public IReadOnlyList<IProductCategory> GetProductCategories() => Categories;

        public IReadOnlyList<IOrder> GetOrders()
        {
            lock (Orders)
                return Orders.ToList();
        }

        public IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeClosed) =>
            GetOrders().OfType<IDeliveryOrder>().Where(o => includeClosed || o.DeliveryStatus < DeliveryStatus.Closed).ToList();

        public IOrder GetOrderById(Guid orderId) =>
            GetOrders().FirstOrDefault(o => o.Id == orderId) ?? throw new EntityNotFoundException($"Order {orderId} not found");

        /// <summary>Prints the items: they wait for cooking, and the order's kitchen order holds them.</summary>
        public void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items)
        {
            lock (Orders)
            {
                var kitchenOrder = KitchenOrders.FirstOrDefault(k => k.BaseOrderId == order.Id);
                if (kitchenOrder == null)
                    KitchenOrders.Add(kitchenOrder = new KitchenOrder { BaseOrderId = order.Id });
                foreach (var item in items.Cast<ProductItem>())
                {
                    item.Status = OrderItemStatus.PrintedNotCooking;
                    item.PrintTime = DateTime.Now;
                    kitchenOrder.Items.Add(new KitchenItem { Name = item.Product.Name });
                }
                ((HallOrder)GetOrderById(order.Id)).Revision = ++_revision;
            }
        }

        public void StartProductsCooking(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items)
        {
            lock (Orders)
            {
                foreach (var item in items.Cast<ProductItem>())
                {
                    item.Status = OrderItemStatus.Cooking;
                    item.CookingStartTime = DateTime.Now;
                }
                ((HallOrder)GetOrderById(order.Id)).Revision = ++_revision;
            }
        }

        public IReadOnlyList<IKitchenOrder> GetKitchenOrders()
        {
            lock (Orders)
                return KitchenOrders.ToList();
        }

        public void ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IEnumerable<IKitchenOrderCookingItem> items,
            IEnumerable<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status)
        {
            foreach (var item in items.Cast<KitchenCookingItem>())
                item.ProcessingStatus = status;
            foreach (var modifier in modifiers.Cast<KitchenModifier>())
                modifier.ProcessingStatus = status;
        }

        public void AddWarningMessage(string message, string title, TimeSpan duration)
        {
            Warnings.Add(message);
            Console.WriteLine($"WARNING [{title}]: {message}");
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback)
        {
            MenuButtons.Add(caption, callback);
            return Disposable.Create(() => MenuButtons.Remove(caption));
        }

        public ICredentials AuthenticateByPin(string pin) =>
            Users.ContainsKey(pin) ? new Credentials(pin) : throw new EntityNotFoundException("No user has this PIN");

        /// <summary>Administrators hold every permission, other users none.</summary>
        public bool CheckPermission(ICredentials credentials, string permissionCode) => Users[((Credentials)credentials).Pin];

        private sealed class Credentials : ICredentials
        {
            public Credentials(string pin) => Pin = pin;
            public string Pin { get; }
        }

        /// <summary>The keypad the cashier types on: here it answers with the PIN given to the command.</summary>
        private sealed class Keypad : IViewManager
        {
            private readonly string _pin;
            public Keypad(string pin) => _pin = pin;

            public string ShowKeypad(string title)
            {
                Console.WriteLine($"{title}: {_pin}");
                return _pin;
            }
        }
    }
}
