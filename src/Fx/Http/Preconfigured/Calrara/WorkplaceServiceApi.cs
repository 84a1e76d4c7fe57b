/*
 * Ties a preconfigured HTTP client to a single service id, which the base client class receives
 * along with every constructor dependency, passed through unchanged. Both async overrides only
 * await the base implementation, so client defaults and per-request configuration come entirely
 * from the base class. Code that injects a configured client of this type therefore gets the base
 * behavior, pointed at the workplace web app service.
 */
using Calrara.Fx.Http.Common.RequestConfiguration;
using Calrara.Fx.Http.Internal;
using Calrara.Fx.Http.Preconfigured.HttpRequestConfigurations;
using Calrara.Fx.Contexts.Scoped;
using Calrara.Fx.Http.CalraraServiceHttpClient;
using Calrara.Fx.Http;

namespace Calrara.Workplace.Fx.Http.Preconfigured.Calrara
{
    /// <summary>
    /// Class is used internally in the sdk to preconfigure a httpClient.
    /// </summary>
    public class WorkplaceServiceApi : CalraraServiceHttpClientBase
    {
        /// <summary>
        /// Fixed per type, so every instance reports the same id, taken from the shared constants.
        /// </summary>
        protected override Guid CalraraServiceId => Constants.WorkplaceServices.WebApp.Id;

        /// <inheritdoc />
        public WorkplaceServiceApi(
            HttpClientFactoryForCalraraServiceFunc httpClientFunc,
            IList<IAsyncHttpCalraraContextRequestConfiguration> asyncContextConfigurations,
            IList<IHttpCalraraContextRequestConfiguration> contextConfigurations,
            IHttpRequestConfiguration<CalraraCurrentServiceCredentials> serviceCredentials,
            IHttpRequestConfiguration<IncludeUserCredentials> currentUserCredentials,
            ICalraraScopedContext calraraScopedContext)
            : base(
                  httpClientFunc,
                  asyncContextConfigurations,
                  contextConfigurations,
                  serviceCredentials,
                  currentUserCredentials,
                  calraraScopedContext)
        {
        }

        /// <inheritdoc />
        protected override async Task DefaultHttpClientConfigurationAsync(
            HttpClient clientToConfigure)
        {
            // Adds no settings of its own; the client is set up exactly as the base class does it.
            await base.DefaultHttpClientConfigurationAsync(clientToConfigure);
        }

        /// <inheritdoc />
        public override async ValueTask<HttpRequestConfiguration> HttpRequestConfigurationAsync()
        {
            // Returns the base configuration unchanged.
            return await base.HttpRequestConfigurationAsync();
        }
    }
}
