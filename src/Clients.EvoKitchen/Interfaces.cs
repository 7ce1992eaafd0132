/*
 * Contracts for the five kitchen clients, one for each area of server calls: catalogue uploads,
 * orders, pause and boost control, ping and settings. Each method hands back the RestSharp
 * response as is, so status and error handling fall to the caller.
 */
using Clients.EvoKitchen.Models.Params;
using Clients.EvoKitchen.Models.Response;
using RestSharp;

namespace Clients.EvoKitchen.Interfaces
{
    public interface INomenclatureClient
    {
        IRestResponse SendItems(ItemsParam items);
        IRestResponse SendCategories(CategoriesParam categories);
    }

    public interface IOrdersClient
    {
        IRestResponse SendOrders(OrdersParam orders);
    }

    public interface IControlClient
    {
        IRestResponse<StatusResponse> GetStatus();
        IRestResponse Pause(int minutes);
        IRestResponse Resume();
        IRestResponse Boost(int minutes, float ratio);
        IRestResponse UnBoost();
    }

    public interface IPingClient
    {
        IRestResponse SendPing();
    }

    public interface ISettingsClient
    {
        IRestResponse<SettingsResponse> GetSettings();
    }
}
