/*
 * Defines the HTTP client type that YammerGroupService uses to call the Yammer endpoints. It adds
 * no default client settings and no request configuration of its own, so headers such as the
 * bearer token come from each call.
 */
using Calrara.Fx.Http.Common.RequestConfiguration;
using Calrara.Fx.Http.GenericServiceHttpClient;
using Calrara.Fx.Http.Internal;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Calrara.Workplace.Fx.Services.YammerGroup
{
    public class YammerGroupServiceApi : GenericServiceHttpClientBase
    {
        public YammerGroupServiceApi(HttpClientFactoryForGenricServiceFunc httpClientFunc) : base(httpClientFunc)
        {

        }

        private readonly Guid UniqueId = new Guid("d11787c2-4b54-4fbc-8fdd-4398f29d217a");

        /// <summary>
        /// Joins the class name with a fixed GUID to form the service name this client is
        /// registered and identified by.
        /// </summary>
        public override string UniqueServiceName => $"{nameof(YammerGroupServiceApi)}-{UniqueId}";

        protected override Task DefaultHttpClientConfigurationAsync(HttpClient clientToConfigure)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns a new, empty configuration each time, so only the headers added per request
        /// shape the call.
        /// </summary>
        public override ValueTask<HttpRequestConfiguration> HttpRequestConfigurationAsync()
        {
            return new ValueTask<HttpRequestConfiguration>(new HttpRequestConfiguration());
        }
    }
}
