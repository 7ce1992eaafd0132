// Stand-in for the EvoKitchen kitchen server (not to be had here): keeps in memory what the plugin sends,
// a pause and a boost with their end times, and the settings it was started with; prints each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvoKitchenServer
{
    public sealed class KitchenServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private DateTime _pausedUntil;
        private DateTime _boostedUntil;
        private float _boostRatio;

        public KitchenServer(string prefix, bool updateMenuEnabled = true, bool updateOrdersEnabled = true)
        {
            UpdateMenuEnabled = updateMenuEnabled;
            UpdateOrdersEnabled = updateOrdersEnabled;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(Serve);
        }

        public bool UpdateMenuEnabled { get; }
        public bool UpdateOrdersEnabled { get; }
        public Dictionary<string, JToken> Items { get; } = new Dictionary<string, JToken>();
        public Dictionary<string, JToken> Categories { get; } = new Dictionary<string, JToken>();
        /// <summary>The newest version of each order, by its Id.</summary>
        public Dictionary<string, JToken> Orders { get; } = new Dictionary<string, JToken>();
        public int Pings { get; private set; }

        public static void Main(string[] args)
        {
            using var server = new KitchenServer(args.FirstOrDefault(a => !a.StartsWith("--")) ?? "http://127.0.0.1:5080/",
                !args.Contains("--no-menu"), !args.Contains("--no-orders"));
            Console.WriteLine($"EvoKitchen server stand-in on {server._listener.Prefixes.First()}");
            Thread.Sleep(Timeout.Infinite);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                var request = context.Request;
                var route = $"{request.HttpMethod} {request.Url.AbsolutePath}";
                var body = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd() is var text && text.Length > 0 ? text : "{}");
                var (status, answer) = string.IsNullOrEmpty(request.Headers["Token"]) ? (401, null) : Answer(route, body);
                var list = body.Properties().FirstOrDefault(p => p.Value is JArray);
                Console.WriteLine($"{route} -> {status} {(list == null ? body.ToString(Formatting.None) : $"{list.Value.Count()} {list.Name}")}");
                context.Response.StatusCode = status;
                if (answer != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        private (int, object) Answer(string route, JObject body)
        {
            lock (_listener)
            {
                switch (route)
                {
                    case "POST /api/items": return Keep(Items, body["Items"]);
                    case "POST /api/categories": return Keep(Categories, body["Categories"]);
                    case "POST /api/orders": return Keep(Orders, body["Orders"]);
                    case "POST /api/ping":
                        Pings++;
                        return (204, null);
                    case "POST /api/pause":
                        _pausedUntil = DateTime.Now.AddMinutes((int)body["Minutes"]);
                        _boostedUntil = DateTime.MinValue;
                        return (204, null);
                    case "POST /api/resume":
                        _pausedUntil = DateTime.MinValue;
                        return (204, null);
                    case "POST /api/boost":
                        _boostedUntil = DateTime.Now.AddMinutes((int)body["Minutes"]);
                        _boostRatio = (float)body["Ratio"];
                        _pausedUntil = DateTime.MinValue;
                        return (204, null);
                    case "POST /api/unboost":
                        _boostedUntil = DateTime.MinValue;
                        return (204, null);
                    case "GET /api/status":
                        var boostedFor = MinutesLeft(_boostedUntil);
                        return (200, new { PausedFor = MinutesLeft(_pausedUntil), BoostedFor = boostedFor, BoostRatio = boostedFor > 0 ? _boostRatio : 0 });
                    case "GET /api/settings":
                        return (200, new { UpdateMenuEnabled, UpdateOrdersEnabled });
                    default:
                        return (404, null);
                }
            }
        }

        private static (int, object) Keep(Dictionary<string, JToken> kept, JToken received)
        {
            foreach (var entity in received)
                kept[(string)entity["Id"]] = entity;
            return (204, null);
        }

        private static int MinutesLeft(DateTime until) => Math.Max(0, (int)Math.Ceiling((until - DateTime.Now).TotalMinutes));

        public void Dispose() => _listener.Close();
    }
}
