// Stand-in for WooCommerceNET's v3 WCObject (the WooCommerceNET package is not served by NuGet).
// Own code written from what CalroTec.COM calls: each endpoint reads and writes its model as
// JSON through RestAPI.
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace WooCommerceNET.WooCommerce.v3
{
    /// <summary>
    /// The shop endpoints CalroTec.COM uses. options null takes the REST API's JSON: snake_case
    /// names as the models spell them, numbers also read from strings, null members not written.
    /// </summary>
    public class WCObject
    {
        public WCItem<ProductCategory> Category { get; }
        public WCItem<ProductTag> Tag { get; }
        public WCAttributeItem Attribute { get; }
        public WCItem<Product> Product { get; }
        public WCItem<Order> Order { get; }
        public WCItem<TaxClass> TaxClass { get; }
        public WCItem<TaxRate> TaxRate { get; }

        public WCObject(RestAPI api, JsonSerializerOptions options = null)
        {
            options ??= new JsonSerializerOptions
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                NumberHandling = JsonNumberHandling.AllowReadingFromString,
            };
            Category = new WCItem<ProductCategory>(api, "products/categories", options);
            Tag = new WCItem<ProductTag>(api, "products/tags", options);
            Attribute = new WCAttributeItem(api, options);
            Product = new WCItem<Product>(api, "products", options);
            Order = new WCItem<Order>(api, "orders", options);
            TaxClass = new WCItem<TaxClass>(api, "taxes/classes", options);
            TaxRate = new WCItem<TaxRate>(api, "taxes", options);
        }
    }

    /// <summary>
    /// One REST collection: Get, GetAll, Add, Update and Delete on endpoint and endpoint/{id}.
    /// </summary>
    public class WCItem<T>
    {
        private readonly RestAPI api;
        private readonly string endpoint;
        private readonly JsonSerializerOptions options;

        public WCItem(RestAPI api, string endpoint, JsonSerializerOptions options)
        {
            this.api = api;
            this.endpoint = endpoint;
            this.options = options;
        }

        public Task<T> Get(ulong id) => Send<T>(HttpMethod.Get, endpoint + "/" + id, null, null);

        public Task<List<T>> GetAll(Dictionary<string, string> parms = null) => Send<List<T>>(HttpMethod.Get, endpoint, parms, null);

        public Task<T> Add(T item) => Send<T>(HttpMethod.Post, endpoint, null, item);

        public Task<T> Update(ulong id, T item) => Send<T>(HttpMethod.Put, endpoint + "/" + id, null, item);

        public Task<T> Delete(ulong id, bool force = false) =>
            Send<T>(HttpMethod.Delete, endpoint + "/" + id, new Dictionary<string, string> { { "force", force ? "true" : "false" } }, null);

        private async Task<R> Send<R>(HttpMethod method, string path, Dictionary<string, string> parms, object item)
        {
            string json = item == null ? null : JsonSerializer.Serialize(item, item.GetType(), options);
            string body = await api.SendAsync(method, path, parms, json).ConfigureAwait(false);
            return JsonSerializer.Deserialize<R>(body, options);
        }
    }

    /// <summary>
    /// products/attributes, with the terms of one attribute under products/attributes/{parent}/terms.
    /// </summary>
    public class WCAttributeItem : WCItem<ProductAttribute>
    {
        public WCTermItem Terms { get; }

        public WCAttributeItem(RestAPI api, JsonSerializerOptions options) : base(api, "products/attributes", options)
        {
            Terms = new WCTermItem(api, options);
        }
    }

    public class WCTermItem
    {
        private readonly RestAPI api;
        private readonly JsonSerializerOptions options;

        public WCTermItem(RestAPI api, JsonSerializerOptions options)
        {
            this.api = api;
            this.options = options;
        }

        private WCItem<ProductAttributeTerm> Under(ulong? parentId) =>
            new WCItem<ProductAttributeTerm>(api, "products/attributes/" + parentId + "/terms", options);

        public Task<ProductAttributeTerm> Get(ulong id, ulong? parentId) => Under(parentId).Get(id);

        public Task<List<ProductAttributeTerm>> GetAll(ulong? parentId, Dictionary<string, string> parms = null) => Under(parentId).GetAll(parms);

        public Task<ProductAttributeTerm> Add(ProductAttributeTerm item, ulong? parentId) => Under(parentId).Add(item);

        public Task<ProductAttributeTerm> Update(ulong id, ProductAttributeTerm item, ulong? parentId) => Under(parentId).Update(id, item);
    }
}
