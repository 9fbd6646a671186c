// Stand-in for a WooCommerce shop's REST API (wc/v3), which cannot be had here. Own code: the
// collections the WooCommerceNET client uses, kept in memory and empty at start. Started with
//   dotnet run --project stubs/WooCommerceServer -- --urls http://127.0.0.1:8080 --key ck_demo --secret cs_demo
// Tests call Build with --urls http://127.0.0.1:0 and start it in-process.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WooCommerceServer
{
    public static class ShopServer
    {
        private static readonly Regex Route = new Regex(
            @"^(products/categories|products/tags|products/attributes/\d+/terms|products/attributes|products|orders|taxes/classes|taxes)(?:/([^/]+))?$");

        public static void Main(string[] args) => Build(args).Run();

        /// <summary>
        /// The server, answering under /wp-json/wc/v3/ only to the key pair given as --key and
        /// --secret: in a Basic Authorization header or as consumer_key and consumer_secret.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.Create(args);
            string key = app.Configuration["key"], secret = app.Configuration["secret"];
            string basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(key + ":" + secret));
            var collections = new Dictionary<string, List<JsonObject>>();
            var nextIds = new Dictionary<string, long>();

            app.Map("/wp-json/wc/v3/{**path}", async (HttpContext http, string path) =>
            {
                var query = http.Request.Query;
                if (!(query["consumer_key"] == key && query["consumer_secret"] == secret) && http.Request.Headers.Authorization != basic)
                {
                    return Error(401, "woocommerce_rest_cannot_view", "Sorry, you cannot list resources.");
                }
                var match = Route.Match(path ?? "");
                if (!match.Success)
                {
                    return Error(404, "rest_no_route", "No route was found matching the URL and request method.");
                }
                JsonObject body = http.Request.ContentLength > 0 ? JsonNode.Parse(await new StreamReader(http.Request.Body).ReadToEndAsync())?.AsObject() : null;
                string name = match.Groups[1].Value;
                // Tax classes have no id: they are keyed by the slug made from the name.
                string keyField = name == "taxes/classes" ? "slug" : "id";

                lock (collections)
                {
                    if (!collections.TryGetValue(name, out var items))
                    {
                        collections[name] = items = new List<JsonObject>();
                    }
                    string method = http.Request.Method;

                    if (!match.Groups[2].Success)
                    {
                        if (method == "POST" && body != null)
                        {
                            // Categories, tags, attributes, terms and tax classes need a name.
                            if (name != "products" && name != "orders" && name != "taxes" && string.IsNullOrEmpty((string)body["name"]))
                            {
                                return Error(400, "rest_missing_callback_param", "Missing parameter(s): name");
                            }
                            if (keyField == "id")
                            {
                                // The terms of every attribute share one id sequence.
                                string sequence = name.EndsWith("/terms") ? "terms" : name;
                                nextIds[sequence] = nextIds.GetValueOrDefault(sequence) + 1;
                                body["id"] = nextIds[sequence];
                            }
                            if (body["name"] != null && (keyField == "slug" || string.IsNullOrEmpty((string)body["slug"])))
                            {
                                body["slug"] = Regex.Replace(((string)body["name"]).ToLowerInvariant(), @"[^\p{L}\p{Nd}]+", "-").Trim('-');
                            }
                            items.Add(body);
                            return Results.Json(body.DeepClone(), statusCode: 201);
                        }
                        if (method == "GET")
                        {
                            int perPage = int.TryParse(query["per_page"], out int pp) ? pp : 10;
                            int page = int.TryParse(query["page"], out int pg) ? pg : 1;
                            var list = items.Where(item => InRange(item, query["after"], query["before"]))
                                            .Skip((page - 1) * perPage).Take(perPage)
                                            .Select(item => item.DeepClone()).ToArray();
                            return Results.Json(new JsonArray(list));
                        }
                        return Error(404, "rest_no_route", "No route was found matching the URL and request method.");
                    }

                    var found = items.FirstOrDefault(item => item[keyField]?.ToString() == match.Groups[2].Value);
                    if (found == null)
                    {
                        return Error(404, "woocommerce_rest_invalid_id", "Invalid ID.");
                    }
                    if (method == "PUT" && body != null)
                    {
                        foreach (var field in body.ToList())
                        {
                            if (field.Key != keyField)
                            {
                                found[field.Key] = field.Value?.DeepClone();
                            }
                        }
                    }
                    else if (method == "DELETE")
                    {
                        items.Remove(found);
                    }
                    else if (method != "GET")
                    {
                        return Error(404, "rest_no_route", "No route was found matching the URL and request method.");
                    }
                    return Results.Json(found.DeepClone());
                }
            });
            return app;
        }

        /// <summary>
        /// With after or before given, keeps only items whose date_created lies strictly between,
        /// each compared as the wall-clock time it spells, whatever zone mark it carries.
        /// </summary>
        private static bool InRange(JsonObject item, string after, string before)
        {
            if (after == null && before == null)
            {
                return true;
            }
            string created = (string)item["date_created"];
            if (created == null)
            {
                return false;
            }
            DateTime WallClock(string text) => DateTimeOffset.Parse(text, CultureInfo.InvariantCulture).DateTime;
            return (after == null || WallClock(created) > WallClock(after)) && (before == null || WallClock(created) < WallClock(before));
        }

        private static IResult Error(int status, string code, string message) =>
            Results.Json(new JsonObject { ["code"] = code, ["message"] = message, ["data"] = new JsonObject { ["status"] = status } }, statusCode: status);
    }
}
