/*
 * Registers the workplace HTTP clients and HTTP-backed services in dependency injection.
 * AddCalraraWorkplaceFx hooks a callback into the configuration's ConfigureServices, and that
 * callback adds the components. WorkplaceServiceApi gets a factory that takes its client function,
 * context request configurations, credentials and scoped context from the service provider. The
 * feature services are registered per scope. YammerGroupServiceApi uses the plain
 * configured-client registration.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Calrara.Fx.HostConfiguration;
using Calrara.Fx.Http;
using Calrara.Workplace.Fx.Http.Preconfigured.Calrara;
using Calrara.Workplace.Fx.Services.Analytics;
using Calrara.Workplace.Fx.Services.Announcements;
using Calrara.Workplace.Fx.Services.Forms;
using Calrara.Workplace.Fx.Services.SignOffRequests;
using Calrara.Workplace.Fx.Services.YammerGroup;
using HttpRequestConfigurations = Calrara.Fx.Http.Preconfigured.HttpRequestConfigurations;

namespace Calrara.Workplace.Core.Extensions
{
    public static class CalraraNetStandardConfigurationExtensions
    {
        /// <summary>
        /// Returns the same configuration instance as its own type T, so calls can be chained
        /// without a cast back from the interface.
        /// </summary>
        public static T AddCalraraWorkplaceFx<T>(this T config) where T : ICalraraNetStandardConfiguration
        {
            return ConfigCalraraWorkplaceFx(config);
        }

        /// <summary>
        /// The registration runs inside RunOneTimeOnly, so calling AddCalraraWorkplaceFx more than
        /// once on the same configuration is meant to add the components only once.
        /// </summary>
        private static T ConfigCalraraWorkplaceFx<T>(T config) where T : ICalraraNetStandardConfiguration
        {
            config.ConfigureServices(services =>
            {
                config.RunOneTimeOnly(() => { services.AddCalraraWorkplaceFxComponents(); });
            }); 

            return config;
        }
    }

    public static class IServiceCollectionExtensions
    {
        internal static IServiceCollection AddCalraraWorkplaceFxComponents(this IServiceCollection services)
        {
            // The factory runs whenever the configured client is built, so its dependencies are
            // resolved from the provider that builds it.
            services.AddAsConfiguredHttpClient<WorkplaceServiceApi>((sp) =>
                {
                    // GetServices returns every registration of each context-configuration
                    // interface. The result is an empty sequence if there are none, so both lists
                    // can be empty. ToList fixes them as they are at construction time.
                    var asyncCalraraContextRequestConfigurations = sp.GetServices<HttpRequestConfigurations.IAsyncHttpCalraraContextRequestConfiguration>();
                    var calraraContextRequestConfigurations = sp.GetServices<HttpRequestConfigurations.IHttpCalraraContextRequestConfiguration>();

                    return new WorkplaceServiceApi(
                    httpClientFunc: sp.GetRequiredService<Calrara.Fx.Http.Internal.HttpClientFactoryForCalraraServiceFunc>(),
                    asyncContextConfigurations: asyncCalraraContextRequestConfigurations.ToList(),
                    contextConfigurations: calraraContextRequestConfigurations.ToList(),
                    serviceCredentials: sp.GetRequiredService<HttpRequestConfigurations.IHttpRequestConfiguration<CalraraCurrentServiceCredentials>>(),
                    currentUserCredentials: sp.GetRequiredService<HttpRequestConfigurations.IHttpRequestConfiguration<HttpRequestConfigurations.IncludeUserCredentials>>(),
                    calraraScopedContext: sp.GetRequiredService<Calrara.Fx.Contexts.Scoped.ICalraraScopedContext>());
                });
            // Scoped lifetime gives each scope its own instance of these services, and each one
            // shares that scope's context.
            services.AddScoped<IAnnouncementsService, AnnouncementServiceOverHttp>();
            services.AddScoped<ISignOffRequestsService, SignOffRequestsServiceOverHttp>();
            // YammerGroupService needs IConfiguredHttpClient<YammerGroupServiceApi>, which is
            // registered below. The order of registration does not matter, because nothing is
            // resolved until the provider is used.
            services.AddScoped<IYammerGroupService, YammerGroupService>();
            services.AddScoped<IAnalyticsService, AnalyticsServiceOverHttp>();
            services.AddScoped<IFormService, FormServiceOverHttp>();
            services.AddAsConfiguredHttpClient<YammerGroupServiceApi>();

            return services;
        }
    }
}
