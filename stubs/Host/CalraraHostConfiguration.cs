// Stand-in for the Calrara host program: its settings, its configuration (ConfigureServices, RunOneTimeOnly) and the
// build step that adds the framework's own services and the host's in-memory services, then returns the provider.
using Calrara.Fx.Apps;
using Calrara.Fx.BusinessProfiles;
using Calrara.Fx.Contexts;
using Calrara.Fx.Contexts.Scoped;
using Calrara.Fx.HostConfiguration;
using Calrara.Fx.Http;
using Calrara.Fx.Http.Common.RequestConfiguration;
using Calrara.Fx.Http.Internal;
using Calrara.Fx.Http.Preconfigured.HttpClients.Generic;
using Calrara.Fx.Http.Preconfigured.HttpRequestConfigurations;
using Calrara.Fx.Identities;
using Calrara.Fx.Models.AppSettings;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Security;
using Calrara.Fx.Services.Tenant;
using Calrara.Fx.SharePoint.Client;
using Calrara.Fx.SharePoint.Models.AppSettings;
using Microsoft.Extensions.DependencyInjection;

namespace Calrara.Stubs
{
    /// <summary>What the host is given: where each service lives, who the current user is, and the handler that every HttpClient sends through.</summary>
    public class CalraraHostSettings
    {
        public const string ServiceCredentialsHeader = "X-Calrara-Service";
        public const string UserCredentialsHeader = "X-Calrara-User";

        public Dictionary<Guid, string> ExternalUrls { get; } = new();
        public Dictionary<Guid, string> ServiceDns { get; } = new();
        public string SharePointAuthorityUrl { get; set; }
        public string GraphUrl { get; set; }
        public string ServiceCredentials { get; set; } = "calrara-host";
        public Identity CurrentIdentity { get; set; }
        public StandInHttpHandler Handler { get; } = new();
    }

    public class CalraraHostConfiguration : ICalraraNetStandardConfiguration
    {
        private readonly List<Action<IServiceCollection>> configurations = new();
        private readonly HashSet<string> placesRun = new();
        private readonly CalraraHostSettings settings;

        public CalraraHostConfiguration(CalraraHostSettings settings)
        {
            this.settings = settings;
        }

        public void ConfigureServices(Action<IServiceCollection> configureServices) => configurations.Add(configureServices);

        public void RunOneTimeOnly(Action action, string callerFilePath = "", int callerLineNumber = 0)
        {
            if (placesRun.Add($"{callerFilePath}:{callerLineNumber}"))
            {
                action();
            }
        }

        public ServiceProvider Build()
        {
            var services = new ServiceCollection();
            configurations.ForEach(configure => configure(services));

            services.AddSingleton(settings);
            services.AddSingleton<HttpClientFactoryForCalraraServiceFunc>(sp => serviceId =>
                new HttpClient(settings.Handler, false) { BaseAddress = new Uri(sp.GetRequiredService<ICalraraServiceLocator>().GetExternalUrl(serviceId)) });
            services.AddSingleton<HttpClientFactoryForGenricServiceFunc>(_ => _ => new HttpClient(settings.Handler, false));
            services.AddScoped<IHttpRequestConfiguration<CalraraCurrentServiceCredentials>>(_ =>
                new HeaderConfiguration<CalraraCurrentServiceCredentials>(CalraraHostSettings.ServiceCredentialsHeader, () => settings.ServiceCredentials));
            services.AddScoped<IHttpRequestConfiguration<IncludeUserCredentials>>(sp =>
                new HeaderConfiguration<IncludeUserCredentials>(CalraraHostSettings.UserCredentialsHeader, () => sp.GetRequiredService<ICalraraContext>().Identity?.Id.ToString()));
            services.AddScoped<CalraraContext>();
            services.AddScoped<ICalraraContext>(sp => sp.GetRequiredService<CalraraContext>());
            services.AddScoped<ICalraraScopedContext>(sp => sp.GetRequiredService<CalraraContext>());
            services.Configure<CalraraServicesDnsSettings>(options => options.ServiceDns = settings.ServiceDns);
            services.Configure<SharePointAppSettings>(options => options.AuthorityUrl = settings.SharePointAuthorityUrl);
            services.AddAsConfiguredHttpClient<Office365GraphServiceApi>();

            AddHostService<ICalraraServiceLocator, ServiceLocator>(services);
            AddHostService<IAppService, AppService>(services);
            AddHostService<IBusinessProfilesService, BusinessProfilesService>(services);
            AddHostService<ISecretsService, SecretsService>(services);
            AddHostService<IIdentityService, IdentityDirectory>(services);
            AddHostService<ISharePointClientContextProvider, SharePointClientContextProvider>(services);
            return services.BuildServiceProvider();
        }

        /// <summary>The host's in-memory services are singletons that a caller can also take by their class, to fill them.</summary>
        private static void AddHostService<TService, TImplementation>(IServiceCollection services)
            where TService : class where TImplementation : class, TService
        {
            services.AddSingleton<TImplementation>();
            services.AddSingleton<TService>(sp => sp.GetRequiredService<TImplementation>());
        }

        private class HeaderConfiguration<T> : IHttpRequestConfiguration<T>
        {
            private readonly string name;
            private readonly Func<string> value;

            public HeaderConfiguration(string name, Func<string> value)
            {
                this.name = name;
                this.value = value;
            }

            public ValueTask<HttpRequestConfiguration> GetConfigurationAsync() =>
                new(new HttpRequestConfiguration { Headers = new HttpRequestConfigurationHeaders { { name, value() } } });
        }
    }

    /// <summary>The current identity, as the host's settings give it.</summary>
    public class CalraraContext : ICalraraScopedContext
    {
        private readonly CalraraHostSettings settings;

        public CalraraContext(CalraraHostSettings settings)
        {
            this.settings = settings;
        }

        public Identity Identity => settings.CurrentIdentity;
    }
}
