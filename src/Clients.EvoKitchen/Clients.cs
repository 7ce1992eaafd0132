/*
 * Wraps the kitchen server's HTTP API in five small clients built on one shared base. The base
 * makes a RestSharp client from the config's Server, with a 30-second timeout and the Token header
 * on every request. Each subclass maps an interface method to a fixed relative path: sends go out
 * as POST with an optional JSON body, and reads as a GET that is deserialized into a response
 * type. Every call returns the raw response, and nothing here inspects its status, so callers must
 * check it.
 */
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models;
using Clients.EvoKitchen.Models.Params;
using Clients.EvoKitchen.Models.Response;
using RestSharp;

namespace Clients.EvoKitchen
{
    /// <summary>Requests to the kitchen server at Server, each with the Token header.</summary>
    public abstract class EvoKitchenClient
    {
        private readonly RestClient _client;

        protected EvoKitchenClient(EvoKitchenConfig evoKitchenConfig)
        {
            // Timeout is in milliseconds, so 30000 allows 30 seconds per request; each relative
            // path, such as api/items, is resolved against Server.
            _client = new RestClient(evoKitchenConfig.Server) { Timeout = 30000 };
            _client.AddDefaultHeader("Token", evoKitchenConfig.Token);
        }

        protected IRestResponse Post(string resource, object body = null)
        {
            var request = new RestRequest(resource, Method.POST);
            // Resume, UnBoost and SendPing pass no body, so they send an empty POST.
            if (body != null)
                request.AddJsonBody(body);
            return _client.Execute(request);
        }

        /// <summary>
        /// The reply body is deserialized into T and placed in the response's Data.
        /// </summary>
        protected IRestResponse<T> Get<T>(string resource) where T : new() =>
            _client.Execute<T>(new RestRequest(resource, Method.GET));
    }

    public sealed class NomenclatureClient : EvoKitchenClient, INomenclatureClient
    {
        public NomenclatureClient(EvoKitchenConfig evoKitchenConfig) : base(evoKitchenConfig) { }
        public IRestResponse SendItems(ItemsParam items) => Post("api/items", items);
        public IRestResponse SendCategories(CategoriesParam categories) => Post("api/categories", categories);
    }

    public sealed class OrdersClient : EvoKitchenClient, IOrdersClient
    {
        public OrdersClient(EvoKitchenConfig evoKitchenConfig) : base(evoKitchenConfig) { }
        public IRestResponse SendOrders(OrdersParam orders) => Post("api/orders", orders);
    }

    public sealed class ControlClient : EvoKitchenClient, IControlClient
    {
        public ControlClient(EvoKitchenConfig evoKitchenConfig) : base(evoKitchenConfig) { }
        public IRestResponse<StatusResponse> GetStatus() => Get<StatusResponse>("api/status");
        public IRestResponse Pause(int minutes) => Post("api/pause", new { Minutes = minutes });
        public IRestResponse Resume() => Post("api/resume");
        /// <summary>
        /// The anonymous object's property names become the JSON field names, so Boost(10, 1.5f)
        /// posts {"Minutes":10,"Ratio":1.5}.
        /// </summary>
        public IRestResponse Boost(int minutes, float ratio) => Post("api/boost", new { Minutes = minutes, Ratio = ratio });
        public IRestResponse UnBoost() => Post("api/unboost");
    }

    public sealed class PingClient : EvoKitchenClient, IPingClient
    {
        public PingClient(EvoKitchenConfig evoKitchenConfig) : base(evoKitchenConfig) { }
        public IRestResponse SendPing() => Post("api/ping");
    }

    public sealed class SettingsClient : EvoKitchenClient, ISettingsClient
    {
        public SettingsClient(EvoKitchenConfig evoKitchenConfig) : base(evoKitchenConfig) { }
        public IRestResponse<SettingsResponse> GetSettings() => Get<SettingsResponse>("api/settings");
    }
}
