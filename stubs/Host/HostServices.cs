// Stand-in for the Calrara host's own services, kept in memory: the service locator, apps, business profiles,
// secrets, the identity directory and the SharePoint client context provider.
using System.Collections.Specialized;
using Calrara.Fx.Apps;
using Calrara.Fx.BusinessProfiles;
using Calrara.Fx.Identities;
using Calrara.Fx.Models.Apps;
using Calrara.Fx.Models.BusinessProfiles;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Security.Secrets;
using Calrara.Fx.Security;
using Calrara.Fx.Services.Tenant;
using Calrara.Fx.SharePoint.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SharePoint.Client;

namespace Calrara.Stubs
{
    public class ServiceLocator : ICalraraServiceLocator
    {
        private readonly CalraraHostSettings settings;

        public ServiceLocator(CalraraHostSettings settings)
        {
            this.settings = settings;
        }

        public string GetExternalUrl(Guid calraraServiceId) => settings.ExternalUrls[calraraServiceId];
    }

    public class AppService : IAppService
    {
        private readonly IServiceProvider serviceProvider;
        private readonly Dictionary<Guid, AppTemplate> templates = new();
        private readonly Dictionary<Guid, AppInstance> instances = new();

        public AppService(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public void AddTemplate(AppTemplate template) => templates[template.Id] = template;

        public IReadOnlyCollection<AppInstance> Instances => instances.Values;

        public T GetRequiredService<T>() => serviceProvider.GetRequiredService<T>();

        public ValueTask<AppTemplate> GetAppTemplateAsync(Guid appTemplateId) => new(templates.GetValueOrDefault(appTemplateId));

        public ValueTask<AppInstance> GetAppInstanceByIdAsync(Guid appInstanceId) => new(instances.GetValueOrDefault(appInstanceId));

        public ValueTask<AppInstance> CreateAppInstanceAsync(Guid appTemplateId, AppInstanceInputInfo inputInfo, NameValueCollection queryStrings)
        {
            var template = templates.GetValueOrDefault(appTemplateId) ?? throw new KeyNotFoundException($"App template {appTemplateId} is not found");
            var instance = new AppInstance
            {
                Id = Guid.NewGuid(),
                AppDefinitionId = template.AppDefinitionId,
                BusinessProfileId = Guid.Parse(queryStrings["profileId"]),
                SPUrl = queryStrings["spUrl"],
                InputInfo = inputInfo
            };
            instances[instance.Id] = instance;
            return new(instance);
        }
    }

    public class BusinessProfilesService : IBusinessProfilesService
    {
        public List<BusinessProfile> Profiles { get; } = new();

        /// <summary>StartWith finds the profile whose path (ending in '/') the given path starts with, the longest one first.</summary>
        public ValueTask<BusinessProfile> GetByPathAsync(string path, CompareBusinessProfilePathType compareType) =>
            new(Profiles
                .Where(p => compareType == CompareBusinessProfilePathType.StartWith ? path.StartsWith(p.Path, StringComparison.Ordinal) : path == p.Path)
                .MaxBy(p => p.Path.Length));
    }

    public class SecretsService : ISecretsService
    {
        private readonly Dictionary<(string, Guid, Guid), Secret> secrets = new();

        public void Add(string key, Guid serviceId, Guid profileId, Secret secret) => secrets[(key, serviceId, profileId)] = secret;

        public ValueTask<Secret> GetSecretAsync(string key, Guid serviceId, Guid profileId) =>
            secrets.TryGetValue((key, serviceId, profileId), out var secret)
                ? new(secret)
                : throw new KeyNotFoundException($"No secret {key} for service {serviceId} and profile {profileId}");
    }

    /// <summary>The host's directory: users it can resolve, and the members of its groups.</summary>
    public class IdentityDirectory : IIdentityService
    {
        public Dictionary<Guid, ResolvedUserIdentity> Users { get; } = new();
        public Dictionary<Guid, List<UserIdentity>> GroupMembers { get; } = new();

        public ValueTask<Dictionary<Identity, Identity>> ResolveIdentitiesAsync(params UserIdentity[] identities)
        {
            var result = new Dictionary<Identity, Identity>();
            foreach (var identity in identities)
            {
                result[identity] = Users.TryGetValue(identity.Id, out var user) ? user : identity;
            }
            return new(result);
        }
    }

    public class SharePointClientContextProvider : ISharePointClientContextProvider
    {
        public ClientContext CreateClientContext(string url) => new();
    }
}
