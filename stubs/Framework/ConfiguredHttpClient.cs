// Stand-in for the Calrara framework's configured HTTP client (Calrara.Fx.Http.Preconfigured.HttpClients): it really
// sends each request through System.Net.Http, with the service client's configuration merged with what the call chain
// added, and Newtonsoft JSON both ways.
using System.Text;
using Calrara.Fx.Http;
using Calrara.Fx.Http.Common.RequestConfiguration;
using Newtonsoft.Json;

namespace Calrara.Fx.Http.Preconfigured.HttpClients
{
    public interface IConfiguredHttpClient
    {
        Task<HttpResponseMessage> GetAsync(string requestUri);
        Task<HttpResponseMessage> DeleteAsync(string requestUri);
        Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content);
        Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content);
        Task<HttpResponseMessage> PostAsJsonAsync<TBody>(string requestUri, TBody body, HttpRequestConfiguration requestConfiguration = null, JsonSerializerSettings jsonSettings = null);
        Task<HttpResponseMessage> PutAsJsonAsync<TBody>(string requestUri, TBody body, HttpRequestConfiguration requestConfiguration = null, JsonSerializerSettings jsonSettings = null);
        Task<HttpResponseMessage> PatchAsJsonAsync<TBody>(string requestUri, TBody body, HttpRequestConfiguration requestConfiguration = null, JsonSerializerSettings jsonSettings = null);
    }

    /// <summary>Each chained call returns a new client, so what one request adds never reaches another.</summary>
    public interface IConfiguredHttpClient<T> : IConfiguredHttpClient
    {
        IConfiguredHttpClient<T> AddQueryParameters(string name, string value);
        IConfiguredHttpClient<T> AddQueryParameters(HttpRequestConfigurationQueryParameters queryParameters);
        IConfiguredHttpClient<T> AddHeaders(HttpRequestConfigurationHeaders httpRequestConfigurationHeaders, bool mergeWithServiceConfiguration = true);
        IConfiguredHttpClient<T> RunAsCurrentUser();
    }

    internal class ConfiguredHttpClient<T> : IConfiguredHttpClient<T> where T : ServiceHttpClientBase
    {
        private readonly T service;
        private readonly HttpRequestConfiguration added = new();
        private bool mergeHeadersWithService = true;
        private bool asCurrentUser;

        public ConfiguredHttpClient(T service)
        {
            this.service = service;
        }

        public IConfiguredHttpClient<T> AddQueryParameters(string name, string value) => With(c => c.added.QueryParameters[name] = value);

        public IConfiguredHttpClient<T> AddQueryParameters(HttpRequestConfigurationQueryParameters queryParameters) =>
            With(c => c.added.MergeWith(new HttpRequestConfiguration { QueryParameters = queryParameters ?? new() }));

        public IConfiguredHttpClient<T> AddHeaders(HttpRequestConfigurationHeaders httpRequestConfigurationHeaders, bool mergeWithServiceConfiguration = true) =>
            With(c =>
            {
                c.added.MergeWith(new HttpRequestConfiguration { Headers = httpRequestConfigurationHeaders ?? new() });
                c.mergeHeadersWithService = mergeWithServiceConfiguration;
            });

        public IConfiguredHttpClient<T> RunAsCurrentUser() => With(c => c.asCurrentUser = true);

        public Task<HttpResponseMessage> GetAsync(string requestUri) => SendAsync(HttpMethod.Get, requestUri, null);

        public Task<HttpResponseMessage> DeleteAsync(string requestUri) => SendAsync(HttpMethod.Delete, requestUri, null);

        public Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content) => SendAsync(HttpMethod.Post, requestUri, content);

        public Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content) => SendAsync(HttpMethod.Put, requestUri, content);

        public Task<HttpResponseMessage> PostAsJsonAsync<TBody>(string requestUri, TBody body, HttpRequestConfiguration requestConfiguration = null, JsonSerializerSettings jsonSettings = null) =>
            SendAsync(HttpMethod.Post, requestUri, Json(body, jsonSettings), requestConfiguration);

        public Task<HttpResponseMessage> PutAsJsonAsync<TBody>(string requestUri, TBody body, HttpRequestConfiguration requestConfiguration = null, JsonSerializerSettings jsonSettings = null) =>
            SendAsync(HttpMethod.Put, requestUri, Json(body, jsonSettings), requestConfiguration);

        public Task<HttpResponseMessage> PatchAsJsonAsync<TBody>(string requestUri, TBody body, HttpRequestConfiguration requestConfiguration = null, JsonSerializerSettings jsonSettings = null) =>
            SendAsync(HttpMethod.Patch, requestUri, Json(body, jsonSettings), requestConfiguration);

        private static HttpContent Json<TBody>(TBody body, JsonSerializerSettings jsonSettings) =>
            new StringContent(JsonConvert.SerializeObject(body, jsonSettings), Encoding.UTF8, "application/json");

        private ConfiguredHttpClient<T> With(Action<ConfiguredHttpClient<T>> change)
        {
            var copy = new ConfiguredHttpClient<T>(service) { mergeHeadersWithService = mergeHeadersWithService, asCurrentUser = asCurrentUser };
            copy.added.MergeWith(added);
            change(copy);
            return copy;
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string requestUri, HttpContent content, HttpRequestConfiguration requestConfiguration = null)
        {
            var client = await service.CreateConfiguredHttpClientAsync();
            var configuration = await service.HttpRequestConfigurationAsync();
            if (!mergeHeadersWithService)
            {
                configuration.Headers.Clear();
            }
            configuration.MergeWith(added);
            if (asCurrentUser)
            {
                configuration.MergeWith(await service.CurrentUserConfigurationAsync());
            }
            if (requestConfiguration is not null)
            {
                configuration.MergeWith(requestConfiguration);
            }

            var query = string.Join("&", configuration.QueryParameters.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value ?? string.Empty)}"));
            if (query.Length > 0)
            {
                requestUri += (requestUri.Contains('?') ? "&" : "?") + query;
            }
            var request = new HttpRequestMessage(method, requestUri) { Content = content };
            foreach (var header in configuration.Headers)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return await client.SendAsync(request);
        }
    }

    public static class HttpContentExtensions
    {
        public static async Task<T> ReadAsJsonAsync<T>(this HttpContent content) =>
            JsonConvert.DeserializeObject<T>(await content.ReadAsStringAsync());
    }
}
