// Stand-in for WooCommerceNET's RestAPI (the WooCommerceNET package is not served by NuGet).
// Own code written from what CalroTec.COM calls: it sends one request to the shop's REST API
// with HttpClient and hands the JSON answer back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace WooCommerceNET
{
    /// <summary>
    /// The shop's REST address (root + "/wp-json/wc/v3/") and key pair. With authorizedHeader the
    /// pair goes in a Basic Authorization header, otherwise as consumer_key and consumer_secret
    /// query parameters.
    /// </summary>
    public class RestAPI
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly string url;
        private readonly string key;
        private readonly string secret;
        private readonly bool authorizedHeader;

        public RestAPI(string url, string key, string secret, bool authorizedHeader = false)
        {
            this.url = url;
            this.key = key ?? "";
            this.secret = secret ?? "";
            this.authorizedHeader = authorizedHeader;
        }

        /// <summary>
        /// Sends json (when not null) to url + endpoint with the parameters URL-encoded in the
        /// query. An answer that is not 2xx throws, carrying the status and the body.
        /// </summary>
        internal async Task<string> SendAsync(HttpMethod method, string endpoint, Dictionary<string, string> parms, string json)
        {
            var query = new Dictionary<string, string>(parms ?? new Dictionary<string, string>());
            if (!authorizedHeader)
            {
                query["consumer_key"] = key;
                query["consumer_secret"] = secret;
            }
            string uri = url + endpoint;
            if (query.Count > 0)
            {
                uri += "?" + string.Join("&", query.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            }

            using var request = new HttpRequestMessage(method, uri);
            if (authorizedHeader)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(key + ":" + secret)));
            }
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            using var response = await Http.SendAsync(request).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase + ": " + body, null, response.StatusCode);
            }
            return body;
        }
    }
}
