/*
 * Contracts for the plugin's services: uploading the menu catalogue, starting the cooking of a
 * front order, converting a front order into the kitchen's OrderSummary, sending a batch of
 * orders, and reading or changing the point's pause and boost state. TrySendOrders reports only
 * success or failure as a bool.
 */
using System.Collections.Generic;
using Clients.EvoKitchen.Models.Order;
using Plugin.App.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    public interface INomenclatureService
    {
        void TrySendItems();
        void TrySendCategories();
    }

    public interface ICookingService
    {
        void StartOrderCooking(IOrder order, IOperationService operationService);
    }

    public interface IOrderConvertationService
    {
        OrderSummary ConvertToKPTOrder(IOrder order);
    }

    public interface IOrderService
    {
        bool TrySendOrders(List<IOrder> orders);
    }

    public interface IControlService
    {
        (PointStatus Status, int Time, float Ratio) GetStatus();
        void SetBoost(int minutes, float ratio);
        void SetUnBoost();
        void SetPause(int minutes);
        void SetResume();
    }
}
