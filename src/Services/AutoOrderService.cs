/*
 * Talks to a store REST API under /wp-json/wc/v3 through one HttpClient that carries Basic
 * credentials built once in the constructor. Both calls swallow failures: the connection test
 * returns false and the search returns an empty list, so callers cannot tell an error from no
 * results.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using AutoOrder.Models;
using Newtonsoft.Json;

namespace AutoOrder.Services
{
    public class AutoOrderService
    {
        private readonly HttpClient _client;
        private readonly string _baseUrl;

        public AutoOrderService(string domain, string consumerKey, string consumerSecret)
        {
            if (!domain.StartsWith("http://") && !domain.StartsWith("https://"))
                domain = "https://" + domain;

            _baseUrl = domain.TrimEnd('/') + "/wp-json/wc/v3";
            _client = new HttpClient();

            // Key and secret are joined with a colon and Base64-encoded, as HTTP Basic
            // authentication requires. The header is then sent with every request from this
            // client.
            string credentials = Convert.ToBase64String(
                Encoding.ASCII.GetBytes($"{consumerKey}:{consumerSecret}"));

            _client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", credentials);
        }

        public async Task<bool> TestConnectionAsync()
        {
            try
            {
                // Asking for a single product keeps the check light, and any success status counts
                // as connected.
                var response = await _client.GetAsync($"{_baseUrl}/products?per_page=1");
                return response.IsSuccessStatusCode;
            }
            catch { return false; }
        }

        public async Task<List<Product>> SearchProductsAsync(string keyword)
        {
            try
            {
                // The keyword is escaped so spaces or ampersands cannot break the query string.
                // Results are capped at 20 published products, with no paging.
                string url = $"{_baseUrl}/products?search={Uri.EscapeDataString(keyword)}&per_page=20&status=publish";
                var response = await _client.GetAsync(url);
                if (!response.IsSuccessStatusCode) return new List<Product>();

                string json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<Product>>(json) ?? new List<Product>();
            }
            catch { return new List<Product>(); }
        }
    }
}
