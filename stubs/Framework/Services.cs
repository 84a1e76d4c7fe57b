// Stand-in for the Calrara framework's service contracts and utilities that the library calls. The host implements
// the contracts (see Host/); TimerUtils and GetAzureAdObjectId do their work here.
using Calrara.Fx.Models.Apps;
using Calrara.Fx.Models.BusinessProfiles;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Security.Secrets;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SharePoint.Client;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace Calrara.Fx.HostConfiguration
{
    public interface ICalraraNetStandardConfiguration
    {
        void ConfigureServices(Action<IServiceCollection> configureServices);

        /// <summary>Runs the action only the first time this configuration is asked to from the calling place.</summary>
        void RunOneTimeOnly(Action action, [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);
    }
}

namespace Calrara.Fx.Contexts
{
    public interface ICalraraContext
    {
        Identity Identity { get; }
    }
}

namespace Calrara.Fx.Contexts.Scoped
{
    public interface ICalraraScopedContext : ICalraraContext { }
}

namespace Calrara.Fx.Identities
{
    public interface IIdentityService
    {
        /// <summary>Each identity maps to its ResolvedUserIdentity, or to itself where the directory does not know it.</summary>
        ValueTask<Dictionary<Identity, Identity>> ResolveIdentitiesAsync(params UserIdentity[] identities);
    }
}

namespace Calrara.Fx.AzureAd
{
    public static class ResolvedUserIdentityExtensions
    {
        public static Guid GetAzureAdObjectId(this ResolvedUserIdentity identity) => identity.AzureAdObjectId;
    }
}

namespace Calrara.Fx.Security
{
    public interface ISecretsService
    {
        ValueTask<Secret> GetSecretAsync(string key, Guid serviceId, Guid profileId);
    }
}

namespace Calrara.Fx.SharePoint.Client
{
    public interface ISharePointClientContextProvider
    {
        ClientContext CreateClientContext(string url);
    }
}

namespace Calrara.Fx.BusinessProfiles
{
    public interface IBusinessProfilesService
    {
        ValueTask<BusinessProfile> GetByPathAsync(string path, CompareBusinessProfilePathType compareType);
    }
}

namespace Calrara.Fx.Services.Tenant
{
    public interface ICalraraServiceLocator
    {
        string GetExternalUrl(Guid calraraServiceId);
    }
}

namespace Calrara.Fx.Apps
{
    public interface IAppService
    {
        T GetRequiredService<T>();
        ValueTask<AppTemplate> GetAppTemplateAsync(Guid appTemplateId);
        ValueTask<AppInstance> GetAppInstanceByIdAsync(Guid appInstanceId);
        ValueTask<AppInstance> CreateAppInstanceAsync(Guid appTemplateId, AppInstanceInputInfo inputInfo, NameValueCollection queryStrings);
    }
}

namespace Calrara.Fx.Utilities
{
    public class PollingTimerState<T>
    {
        public T Result { get; set; }
        public bool ShouldStop { get; set; }
    }

    public delegate Task PollingTimerCallback<T>(PollingTimerState<T> state);

    public static class TimerUtils
    {
        /// <summary>Calls the action at once, then once every interval until it says stop or the timeout comes.</summary>
        public static async Task<T> PollingForActionCompletedAsync<T>(PollingTimerCallback<T> callback, int intervalSeconds, int timeoutSeconds)
        {
            var deadline = DateTimeOffset.UtcNow.AddSeconds(timeoutSeconds);
            var state = new PollingTimerState<T>();
            await callback(state);
            while (!state.ShouldStop && DateTimeOffset.UtcNow.AddSeconds(intervalSeconds) <= deadline)
            {
                await Task.Delay(TimeSpan.FromSeconds(intervalSeconds));
                await callback(state);
            }
            return state.Result;
        }
    }
}
