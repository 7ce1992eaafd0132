/*
 * Adds Serilog ILogger extension methods that write order details as one structured information
 * event. The delivery-order overload logs the number, id, origin name, duration and every
 * lifecycle timestamp, each on its own indented line.
 */
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services
{
    public static class LoggerExtensions
    {
        public static void Information(this ILogger logger, IOrder order)
        {
        }

        public static void Information(this ILogger logger, IDeliveryOrder deliveryOrder)
        {
            // Serilog binds the arguments to the placeholders by position, not by name, so the 19
            // placeholders and the 19 arguments must stay in the same order; adding or removing a
            // field means changing both lists together. Each "\n  " starts a new indented line in
            // the rendered text.
            logger.Information(
                "Заказ {OrderNum}:{OrderId} \n  OriginName:{OriginName} \n  Duration:{Duration} \n  " +
                "ActualDeliverTime:{ActualDeliverTime} \n  BillTime:{BillTime} \n  CancelTime:{CancelTime} \n  " +
                "CloseTime:{CloseTime} \n  ConfirmTime:{ConfirmTime} \n  CookingFinishTime:{CookingFinishTime} \n  " +
                "CreateTime:{CreateTime} \n  DeliveryCloseTime:{DeliveryCloseTime} \n  ExpectedDeliverTime:{ExpectedDeliverTime} \n " +
                " OpenTime:{OpenTime} \n  PredictedCookingCompleteTime:{PredictedCookingCompleteTime} \n  " +
                "PredictedDeliveryTime:{PredictedDeliveryTime} \n  PricingTime:{PricingTime} \n  PrintTime:{PrintTime} \n  " +
                "SendTime:{SendTime} \n  ",
                deliveryOrder.Number, deliveryOrder.Id, deliveryOrder.OriginName, deliveryOrder.Duration,
                deliveryOrder.ActualDeliverTime, deliveryOrder.BillTime, deliveryOrder.CancelTime,
                deliveryOrder.CloseTime, deliveryOrder.ConfirmTime, deliveryOrder.CookingFinishTime,
                deliveryOrder.CreateTime, deliveryOrder.DeliveryCloseTime, deliveryOrder.ExpectedDeliverTime,
                deliveryOrder.OpenTime, deliveryOrder.PredictedCookingCompleteTime,
                deliveryOrder.PredictedDeliveryTime, deliveryOrder.PricingTime, deliveryOrder.PrintTime,
                deliveryOrder.SendTime);
        }
    }
}
