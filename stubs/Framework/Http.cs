// Stand-in for the Calrara framework's HTTP layer (Calrara.Fx.Http.*): service clients that configure an HttpClient
// from the host's factories, and the request configurations (headers, query parameters, credentials) they carry.
using Calrara.Fx.Contexts.Scoped;
using Calrara.Fx.Http.Common.RequestConfiguration;
using Calrara.Fx.Http.Internal;
using Calrara.Fx.Http.Preconfigured.HttpClients;
using Calrara.Fx.Http.Preconfigured.HttpRequestConfigurations;
using Microsoft.Extensions.DependencyInjection;

namespace Calrara.Fx.Http
{
    /// <summary>Marker for the credentials of the Calrara service that the host runs as.</summary>
    public class CalraraCurrentServiceCredentials { }

    /// <summary>
    /// What the configured client needs of every service client: a configured HttpClient, the service's request
    /// configuration, and the current user's credentials for RunAsCurrentUser.
    /// </summary>
    public abstract class ServiceHttpClientBase
    {
        internal abstract HttpClient CreateHttpClient();

        protected abstract Task DefaultHttpClientConfigurationAsync(HttpClient clientToConfigure);

        public abstract ValueTask<HttpRequestConfiguration> HttpRequestConfigurationAsync();

        internal virtual ValueTask<HttpRequestConfiguration> CurrentUserConfigurationAsync() => new(new HttpRequestConfiguration());

        internal async Task<HttpClient> CreateConfiguredHttpClientAsync()
        {
            var client = CreateHttpClient();
            await DefaultHttpClientConfigurationAsync(client);
            return client;
        }
    }

    public static class ServiceCollectionExtensions
    {
        /// <summary>Registers the service client T (from the factory, else built by DI) and its IConfiguredHttpClient.</summary>
        public static IServiceCollection AddAsConfiguredHttpClient<T>(this IServiceCollection services, Func<IServiceProvider, T> factory = null)
            where T : ServiceHttpClientBase
        {
            if (factory is null)
            {
                services.AddScoped<T>();
            }
            else
            {
                services.AddScoped(factory);
            }
            services.AddScoped<IConfiguredHttpClient<T>>(sp => new ConfiguredHttpClient<T>(sp.GetRequiredService<T>()));
            return services;
        }
    }
}

namespace Calrara.Fx.Http.Internal
{
    public delegate HttpClient HttpClientFactoryForCalraraServiceFunc(Guid calraraServiceId);

    public delegate HttpClient HttpClientFactoryForGenricServiceFunc(string uniqueServiceName);
}

namespace Calrara.Fx.Http.Common.RequestConfiguration
{
    public class HttpRequestConfigurationHeaders : Dictionary<string, string> { }

    public class HttpRequestConfigurationQueryParameters : Dictionary<string, string> { }

    public class HttpRequestConfiguration
    {
        public HttpRequestConfigurationHeaders Headers { get; set; } = new();
        public HttpRequestConfigurationQueryParameters QueryParameters { get; set; } = new();

        internal HttpRequestConfiguration MergeWith(HttpRequestConfiguration other)
        {
            foreach (var header in other.Headers) Headers[header.Key] = header.Value;
            foreach (var parameter in other.QueryParameters) QueryParameters[parameter.Key] = parameter.Value;
            return this;
        }
    }
}

namespace Calrara.Fx.Http.Preconfigured.HttpRequestConfigurations
{
    /// <summary>Marker for the credentials of the current user.</summary>
    public class IncludeUserCredentials { }

    public interface IHttpRequestConfiguration<T>
    {
        ValueTask<HttpRequestConfiguration> GetConfigurationAsync();
    }

    public interface IHttpCalraraContextRequestConfiguration
    {
        HttpRequestConfiguration GetConfiguration(ICalraraScopedContext context);
    }

    public interface IAsyncHttpCalraraContextRequestConfiguration
    {
        ValueTask<HttpRequestConfiguration> GetConfigurationAsync(ICalraraScopedContext context);
    }
}

namespace Calrara.Fx.Http.CalraraServiceHttpClient
{
    /// <summary>
    /// A client of one Calrara service: its HttpClient comes from the host's factory for CalraraServiceId, and each
    /// request carries the service credentials and the context configurations.
    /// </summary>
    public abstract class CalraraServiceHttpClientBase : ServiceHttpClientBase
    {
        private readonly HttpClientFactoryForCalraraServiceFunc httpClientFunc;
        private readonly IList<IAsyncHttpCalraraContextRequestConfiguration> asyncContextConfigurations;
        private readonly IList<IHttpCalraraContextRequestConfiguration> contextConfigurations;
        private readonly IHttpRequestConfiguration<CalraraCurrentServiceCredentials> serviceCredentials;
        private readonly IHttpRequestConfiguration<IncludeUserCredentials> currentUserCredentials;
        private readonly ICalraraScopedContext calraraScopedContext;

        protected CalraraServiceHttpClientBase(
            HttpClientFactoryForCalraraServiceFunc httpClientFunc,
            IList<IAsyncHttpCalraraContextRequestConfiguration> asyncContextConfigurations,
            IList<IHttpCalraraContextRequestConfiguration> contextConfigurations,
            IHttpRequestConfiguration<CalraraCurrentServiceCredentials> serviceCredentials,
            IHttpRequestConfiguration<IncludeUserCredentials> currentUserCredentials,
            ICalraraScopedContext calraraScopedContext)
        {
            this.httpClientFunc = httpClientFunc;
            this.asyncContextConfigurations = asyncContextConfigurations;
            this.contextConfigurations = contextConfigurations;
            this.serviceCredentials = serviceCredentials;
            this.currentUserCredentials = currentUserCredentials;
            this.calraraScopedContext = calraraScopedContext;
        }

        protected abstract Guid CalraraServiceId { get; }

        internal override HttpClient CreateHttpClient() => httpClientFunc(CalraraServiceId);

        protected override Task DefaultHttpClientConfigurationAsync(HttpClient clientToConfigure) => Task.CompletedTask;

        public override async ValueTask<HttpRequestConfiguration> HttpRequestConfigurationAsync()
        {
            var configuration = new HttpRequestConfiguration().MergeWith(await serviceCredentials.GetConfigurationAsync());
            foreach (var contextConfiguration in contextConfigurations)
            {
                configuration.MergeWith(contextConfiguration.GetConfiguration(calraraScopedContext));
            }
            foreach (var contextConfiguration in asyncContextConfigurations)
            {
                configuration.MergeWith(await contextConfiguration.GetConfigurationAsync(calraraScopedContext));
            }
            return configuration;
        }

        internal override ValueTask<HttpRequestConfiguration> CurrentUserConfigurationAsync() => currentUserCredentials.GetConfigurationAsync();
    }
}

namespace Calrara.Fx.Http.GenericServiceHttpClient
{
    /// <summary>A client of a service outside Calrara, whose HttpClient the host's factory makes by UniqueServiceName.</summary>
    public abstract class GenericServiceHttpClientBase : ServiceHttpClientBase
    {
        private readonly HttpClientFactoryForGenricServiceFunc httpClientFunc;

        protected GenericServiceHttpClientBase(HttpClientFactoryForGenricServiceFunc httpClientFunc)
        {
            this.httpClientFunc = httpClientFunc;
        }

        public abstract string UniqueServiceName { get; }

        internal override HttpClient CreateHttpClient() => httpClientFunc(UniqueServiceName);
    }
}

namespace Calrara.Fx.Http.Preconfigured.HttpClients.Generic
{
    /// <summary>The Microsoft Graph client; its base address is the host's Graph setting.</summary>
    public class Office365GraphServiceApi : GenericServiceHttpClient.GenericServiceHttpClientBase
    {
        private readonly Calrara.Stubs.CalraraHostSettings settings;

        public Office365GraphServiceApi(HttpClientFactoryForGenricServiceFunc httpClientFunc, Calrara.Stubs.CalraraHostSettings settings) : base(httpClientFunc)
        {
            this.settings = settings;
        }

        public override string UniqueServiceName => nameof(Office365GraphServiceApi);

        protected override Task DefaultHttpClientConfigurationAsync(HttpClient clientToConfigure)
        {
            clientToConfigure.BaseAddress = new Uri(settings.GraphUrl);
            return Task.CompletedTask;
        }

        public override ValueTask<HttpRequestConfiguration> HttpRequestConfigurationAsync() => new(new HttpRequestConfiguration());
    }
}
