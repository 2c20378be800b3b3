// Stand-in for a WooCommerce shop's REST API: serves GET /wp-json/wc/v3/products from products.json,
// with HTTP Basic authentication by the consumer key and secret it is started with.
// Usage: dotnet run --project stubs/WooStore -- http://127.0.0.1:8080/ CONSUMER_KEY CONSUMER_SECRET
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace WooStore
{
    public class ShopServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _credentials;
        private readonly JsonArray _products;

        public ShopServer(string url, string consumerKey, string consumerSecret)
        {
            _credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{consumerKey}:{consumerSecret}"));
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "products.json")));
            _products = data["products"].AsArray();

            _listener.Prefixes.Add(url.TrimEnd('/') + "/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                Handle(context.Request, context.Response);
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string auth = request.Headers["Authorization"] ?? "";
            JsonNode body;
            if (request.HttpMethod != "GET" || request.Url.AbsolutePath.TrimEnd('/') != "/wp-json/wc/v3/products")
            {
                response.StatusCode = 404;
                body = new JsonObject { ["code"] = "rest_no_route", ["message"] = "No route was found matching the URL and request method." };
            }
            else if (auth != "Basic " + _credentials)
            {
                response.StatusCode = 401;
                body = new JsonObject { ["code"] = "woocommerce_rest_cannot_view", ["message"] = "Sorry, you cannot list resources." };
            }
            else
            {
                string search = request.QueryString["search"] ?? "";
                string status = request.QueryString["status"];
                // WooCommerce allows per_page only from 1 to 100, but this stub accepts any
                // number. It also ignores page, so it serves only the first page.
                int perPage = int.TryParse(request.QueryString["per_page"], out int n) ? n : 10;

                var found = _products
                    .Where(p => status == null || status == "any" || (string)p["status"] == status)
                    .Where(p => new[] { "name", "sku", "description", "short_description" }
                        .Any(field => ((string)p[field] ?? "").Contains(search, StringComparison.OrdinalIgnoreCase)))
                    .Take(perPage)
                    .Select(p => p.DeepClone());
                body = new JsonArray(found.ToArray());
            }

            // WooCommerce also sends X-WP-Total and X-WP-TotalPages headers with product lists,
            // but this stub sends only the JSON body.
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString(
                new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            response.ContentType = "application/json; charset=UTF-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public void Dispose() => _listener.Close();
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: WooStore URL CONSUMER_KEY CONSUMER_SECRET   (e.g. http://127.0.0.1:8080/ ck_test cs_test)");
                Environment.Exit(2);
            }
            using var server = new ShopServer(args[0], args[1], args[2]);
            Console.WriteLine($"WooStore stand-in listening on {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
