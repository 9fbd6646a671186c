// Stand-in for WooCommerceNET's v2 and v3 model classes (the WooCommerceNET package is not served
// by NuGet). Own code: only the members CalroTec.COM reads or sets, named as the REST API's JSON
// names them. Money values are read from a JSON string or number and written as strings.
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace WooCommerceNET.WooCommerce.v3
{
    public class ProductCategory
    {
        public ulong? id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        public ulong? parent { get; set; }
        public int? menu_order { get; set; }
        public v2.ProductCategoryImage image { get; set; }
    }

    public class ProductAttribute
    {
        public ulong? id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
    }

    public class ProductAttributeTerm
    {
        public ulong? id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
    }

    public class ProductTag
    {
        public ulong? id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
    }

    public class TaxClass
    {
        public string name { get; set; }
        public string slug { get; set; }
    }

    public class TaxRate
    {
        public ulong? id { get; set; }
        public string name { get; set; }
        public string country { get; set; }
        public string rate { get; set; }
        [JsonPropertyName("class")]
        public string _class { get; set; }
        public bool? compound { get; set; }
        public bool? shipping { get; set; }
    }

    public class Product
    {
        public ulong? id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
        public decimal? regular_price { get; set; }
        public List<object> images { get; set; }
        public List<v2.ProductMeta> meta_data { get; set; }
    }

    public class Order
    {
        public ulong? id { get; set; }
        public string status { get; set; }
        public string currency { get; set; }
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
        public decimal? total { get; set; }
        public ulong? customer_id { get; set; }
        public string customer_note { get; set; }
        public string order_key { get; set; }
        public string payment_method { get; set; }
        public string payment_method_title { get; set; }
        public string created_via { get; set; }
        public string cart_hash { get; set; }
        public DateTime? date_created { get; set; }
        public DateTime? date_modified { get; set; }
        public DateTime? date_completed { get; set; }
        public DateTime? date_paid { get; set; }
        public OrderBilling billing { get; set; }
        public OrderShipping shipping { get; set; }
        public List<v2.OrderLineItem> line_items { get; set; }
        public List<v2.OrderShippingLine> shipping_lines { get; set; }
        public List<v2.OrderFeeLine> fee_lines { get; set; }
    }

    public class OrderShipping
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string company { get; set; }
        public string address_1 { get; set; }
        public string address_2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string postcode { get; set; }
        public string country { get; set; }
    }

    /// <summary>
    /// The billing address: the shipping address's fields, with e-mail and phone.
    /// </summary>
    public class OrderBilling : OrderShipping
    {
        public string email { get; set; }
        public string phone { get; set; }
    }
}

namespace WooCommerceNET.WooCommerce.v2
{
    public class ProductCategoryImage
    {
        public string name { get; set; }
        public string src { get; set; }
    }

    public class ProductMeta
    {
        public string key { get; set; }
        public object value { get; set; }
    }

    public class TaxItem
    {
        public ulong? id { get; set; }
    }

    public class OrderLineItem
    {
        public ulong? id { get; set; }
        public string name { get; set; }
        public string sku { get; set; }
        public ulong? product_id { get; set; }
        public decimal? quantity { get; set; }
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
        public decimal? price { get; set; }
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
        public decimal? total { get; set; }
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
        public decimal? total_tax { get; set; }
        public string tax_class { get; set; }
        public List<TaxItem> taxes { get; set; }
    }

    public class OrderShippingLine
    {
        public ulong? id { get; set; }
        public string method_id { get; set; }
        public string method_title { get; set; }
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
        public decimal? total { get; set; }
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
        public decimal? total_tax { get; set; }
        public List<TaxItem> taxes { get; set; }
    }

    public class OrderFeeLine
    {
        public ulong? id { get; set; }
        public string name { get; set; }
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
        public decimal? total { get; set; }
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
        public decimal? total_tax { get; set; }
        public List<TaxItem> taxes { get; set; }
    }
}
