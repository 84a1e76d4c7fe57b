/*
 * Creates and looks up teamwork app instances, each tied to one teamwork resource type: a
 * Microsoft 365 group, a SharePoint team site, a Yammer group, a Microsoft Team or a Facebook
 * Workplace group. Each Attach or Create method first takes the first admin from the identities,
 * then loads and checks the app template through GetDataAsync. It then fills a
 * TeamWorkAppInstanceProperties and an AppInstanceInputInfo and hands both to
 * CreateAppInstanceAsync, which adds the business profile id and, for attached sites, the
 * SharePoint URL as query strings. GetTeamworkAppAsync goes the other way, from a SharePoint site
 * URL through its business profile to the instance. Settings are read through option monitors each
 * time a URL is built.
 */
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Calrara.Fx.Apps;
using Calrara.Fx.BusinessProfiles;
using Calrara.Fx.Models.AppSettings;
using Calrara.Fx.Models.Apps;
using Calrara.Fx.Models.BusinessProfiles;
using Calrara.Fx.Models.EnterpriseProperties;
using Calrara.Fx.Models.Extensions;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Language;
using Calrara.Fx.SharePoint.Models.AppSettings;
using Calrara.Workplace.Fx.Extensions.TeamworkApp.Constants;
using Calrara.Workplace.Models;
using Calrara.Workplace.Models.TeamWork.TeamWorkApp;
using static Calrara.Workplace.Fx.Constants;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace Calrara.Workplace.Fx.Extensions.TeamworkApp
{
    /// <summary>
    /// Built only from inside its assembly, since the constructor is internal; every dependency
    /// comes from the IAppService passed in.
    /// </summary>
    public class TeamworkAppService
    {
        private IAppService AppService { get; }
        /// <summary>
        /// Read through CurrentValue at each use, so a settings change is seen by the next
        /// pending-request URL without rebuilding the service.
        /// </summary>
        private IOptionsMonitor<CalraraServicesDnsSettings> CalraraServiceDnsMapping { get; }
        /// <summary>
        /// Its AuthorityUrl is the base that GetUrls joins to a relative site path to build the
        /// absolute SharePoint URL.
        /// </summary>
        private IOptionsMonitor<SharePointAppSettings> SharePointAppSettings { get; }
        private IBusinessProfilesService BusinessProfileService { get; }

        /// <summary>
        /// The other three dependencies are resolved from the app service here, once, rather than
        /// on each call.
        /// </summary>
        internal TeamworkAppService(IAppService appService)
        {
            AppService = appService;
            CalraraServiceDnsMapping = appService.GetRequiredService<IOptionsMonitor<CalraraServicesDnsSettings>>();
            SharePointAppSettings = appService.GetRequiredService<IOptionsMonitor<SharePointAppSettings>>();
            BusinessProfileService = appService.GetRequiredService<IBusinessProfilesService>();
        }

        #region Public handlers

        #region Get teamwork app

        /// <summary>
        /// A teamwork app is determined to be attached teamwork app when the app instance is given a business profile
        /// </summary>
        /// <param name="spSiteUrl">absoluteurl</param>
        /// <returns>AppInstance</returns>
        public async ValueTask<AppInstance> GetTeamworkAppAsync(string spSiteUrl)
        {
            // Stays null unless a business profile, its instance id and a matching teamwork
            // instance are all found, so callers get null instead of an exception for a
            // non-teamwork site.
            AppInstance appInstance = null;

            //Formatting URL
            spSiteUrl = spSiteUrl.ToLower().TrimEnd('/');
            // The input is lower-cased and loses trailing slashes first; an https site at the path
            // /Sites/HR/ therefore ends up as /sites/hr/ by the time of the profile lookup.
            if (spSiteUrl.StartsWith("https://"))
            {
                // Only https addresses are cut down to their path (empty for a root site). Any other
                // input is taken as a path already and only gets the lower-case and trailing-slash
                // handling.
                spSiteUrl = spSiteUrl.Replace("https://", "");
                // Once the scheme is gone, the first slash marks where the host ends; a bare host
                // with no slash becomes empty and then "/" after the next step.
                spSiteUrl = spSiteUrl.Contains('/') ? spSiteUrl[spSiteUrl.IndexOf("/")..] : string.Empty;
            }
            // A single slash is added back after the trimming, so every formatted path ends in
            // exactly one slash whatever the caller passed.
            spSiteUrl += "/";

            // Profiles are matched against the formatted path using the StartWith comparison mode
            // of the business profile service.
            var businessProfile = await BusinessProfileService.GetByPathAsync(spSiteUrl, CompareBusinessProfilePathType.StartWith);
            if (businessProfile is not null && businessProfile.AppInstanceId != null)
            {
                var instance = await AppService.GetAppInstanceByIdAsync(businessProfile.AppInstanceId.Value);
                // An instance of some other app definition on the same profile is not treated as a
                // teamwork app, and the method returns null for it.
                if (instance?.AppDefinitionId is not null && instance.AppDefinitionId == TeamWork.AppDefinitionIds.TeamWorkApp)
                {
                    appInstance = instance;
                }
            }
            return appInstance;
        }
        #endregion

        #region Create/attach teamwork app

        /// <summary>
        /// Attaches an existing SharePoint site of a Microsoft 365 group: the site path and alias
        /// come from spRelativeUrl, the privacy and site design come from the template, and the
        /// absolute site URL is sent along as spUrl.
        /// </summary>
        public async ValueTask<AppInstance> AttachM365GroupAsync(Guid appTemplateId,
            MultilingualString title,
            MultilingualString description,
            string alias,
            string spRelativeUrl,
            ShowInPublicListingsMode showInPublicListings,
            AppInstanceIdentities identities,
            EnterprisePropertyDictionary enterpriseProperties = default)
        {
            // Taken before any template lookup, so a call with no admin fails without touching the
            // app service.
            var firstAdmin = GetFirstAdmin(identities);
            (var absoluteUrl, var path, var spAlias) = GetUrls(spRelativeUrl);
            // Throws if the template is missing, is not a teamwork template, or has a resource
            // type other than M365Group.
            var (teamworkAppTemplate, teamworkAppProperties, pendingUrl) = await GetDataAsync(appTemplateId, CalraraWorkplaceConstants.TeamworkAppResourceTypeIds.M365Group);

            // CalraraPath comes from the alias argument while SPAlias is the last segment of the
            // site path, so the two can differ; for /sites/hr with alias "team-hr" they are "hr"
            // and "team-hr".
            TeamWorkAppInstanceProperties instanceProperties = new()
            {
                IsSiteAttached = true,
                Privacy = teamworkAppProperties.Privacy,
                Permissions = new Permissions(),
                SPPath = path,
                SPAlias = spAlias,
                Owner = firstAdmin,
                Members = new List<Identity>(),
                SiteDesignId = teamworkAppProperties.SiteDesignId,
                CalraraPath = alias,
                CalraraRoutePrefix = TeamWork.AppRoutePrefix
            };

            // A missing enterprise property dictionary is replaced by an empty one, so the created
            // instance never gets null there.
            var appInstanceInputInfo = new AppInstanceInputInfo
            {
                Title = title,
                Description = description,
                EnterpriseProperties = enterpriseProperties ?? new EnterprisePropertyDictionary(),
                PermissionIdentities = identities,
                Properties = instanceProperties,
                FeatureProperties = new Dictionary<Guid, JObject>(),
                ShowInPublicListings = showInPublicListings,
                PendingRequestUrl = pendingUrl
            };

            // Passing absoluteUrl makes CreateAppInstanceAsync add the spUrl query string; the
            // Create methods leave it out.
            return await CreateAppInstanceAsync(teamworkAppTemplate, appInstanceInputInfo, absoluteUrl);
        }

        /// <summary>
        /// Same flow as the Microsoft 365 group attach, except that no privacy value is copied from
        /// the template.
        /// </summary>
        public async ValueTask<AppInstance> AttachSharePointTeamSiteAsync(Guid appTemplateId,
            MultilingualString title,
            MultilingualString description,
            string alias,
            string spRelativeUrl,
            ShowInPublicListingsMode showInPublicListings,
            AppInstanceIdentities identities,
            EnterprisePropertyDictionary enterpriseProperties = default)
        {
            var firstAdmin = GetFirstAdmin(identities);
            (var absoluteUrl, var path, var spAlias) = GetUrls(spRelativeUrl);
            var (teamworkAppTemplate, teamworkAppProperties, pendingUrl) = await GetDataAsync(appTemplateId, CalraraWorkplaceConstants.TeamworkAppResourceTypeIds.SharePointTeamSite);

            TeamWorkAppInstanceProperties instanceProperties = new()
            {
                IsSiteAttached = true,
                Permissions = new Permissions(),
                SPPath = path,
                SPAlias = spAlias,
                Owner = firstAdmin,
                Members = new List<Identity>(),
                SiteDesignId = teamworkAppProperties.SiteDesignId,
                CalraraPath = alias,
                CalraraRoutePrefix = TeamWork.AppRoutePrefix
            };

            var appInstanceInputInfo = new AppInstanceInputInfo
            {
                Title = title,
                Description = description,
                EnterpriseProperties = enterpriseProperties ?? new EnterprisePropertyDictionary(),
                PermissionIdentities = identities,
                Properties = instanceProperties,
                FeatureProperties = new Dictionary<Guid, JObject>(),
                ShowInPublicListings = showInPublicListings,
                PendingRequestUrl = pendingUrl
            };


            return await CreateAppInstanceAsync(teamworkAppTemplate, appInstanceInputInfo, absoluteUrl);
        }

        /// <summary>
        /// Attaches a SharePoint site for a Yammer group and also records the Yammer group URL on
        /// the instance.
        /// </summary>
        public async ValueTask<AppInstance> AttachYammerGroupAsync(Guid appTemplateId,
                    MultilingualString title,
                    MultilingualString description,
                    string alias,
                    string spRelativeUrl,
                    string yammerGroupUrl,
                    ShowInPublicListingsMode showInPublicListings,
                    AppInstanceIdentities identities,
                    EnterprisePropertyDictionary enterpriseProperties = default)
        {
            var firstAdmin = GetFirstAdmin(identities);
            (var absoluteUrl, var path, var spAlias) = GetUrls(spRelativeUrl);
            var (teamworkAppTemplate, teamworkAppProperties, pendingUrl) = await GetDataAsync(appTemplateId, CalraraWorkplaceConstants.TeamworkAppResourceTypeIds.YammerGroup);

            TeamWorkAppInstanceProperties instanceProperties = new()
            {
                IsSiteAttached = true,
                Permissions = new Permissions(),
                SPPath = path,
                SPAlias = spAlias,
                Owner = firstAdmin,
                Members = new List<Identity>(),
                SiteDesignId = teamworkAppProperties.SiteDesignId,
                CalraraPath = alias,
                CalraraRoutePrefix = TeamWork.AppRoutePrefix
            };

            // The Yammer group URL is stored as an enterprise property, in the caller's dictionary or
            // in a new one when the caller passes none.
            enterpriseProperties ??= new EnterprisePropertyDictionary();
            enterpriseProperties[TeamWork.EnterpriseProperties.YammerUrl.InternalName] = yammerGroupUrl;
            // The enterprise properties here already hold the Yammer URL entry, so they go in
            // without the null fallback the other methods use.
            var appInstanceInputInfo = new AppInstanceInputInfo
            {
                Title = title,
                Description = description,
                EnterpriseProperties = enterpriseProperties,
                PermissionIdentities = identities,
                Properties = instanceProperties,
                FeatureProperties = new Dictionary<Guid, JObject>(),
                ShowInPublicListings = showInPublicListings,
                PendingRequestUrl = pendingUrl
            };

            return await CreateAppInstanceAsync(teamworkAppTemplate, appInstanceInputInfo, absoluteUrl);
        }

        /// <summary>
        /// The template properties are discarded here, so unlike the other attach methods no site
        /// design id is set.
        /// </summary>
        public async ValueTask<AppInstance> AttachMicrosoftTeamAsync(Guid appTemplateId,
            MultilingualString title,
            MultilingualString description,
            string alias,
            string spRelativeUrl,
            ShowInPublicListingsMode showInPublicListings,
            AppInstanceIdentities identities,
            EnterprisePropertyDictionary enterpriseProperties = default)
        {
            // As in every method, a missing first admin stops the call before the template is
            // fetched.
            var firstAdmin = GetFirstAdmin(identities);
            (string absoluteUrl, string path, string spAlias) = GetUrls(spRelativeUrl);
            (var teamworkAppTemplate, _, var pendingUrl) = await GetDataAsync(appTemplateId, CalraraWorkplaceConstants.TeamworkAppResourceTypeIds.MicrosoftTeam);

            TeamWorkAppInstanceProperties instanceProperties = new()
            {
                IsSiteAttached = true,
                Permissions = new Permissions(),
                SPPath = path,
                SPAlias = spAlias,
                Owner = firstAdmin,
                Members = new List<Identity>(),
                CalraraPath = alias,
                CalraraRoutePrefix = TeamWork.AppRoutePrefix
            };

            var appInstanceInputInfo = new AppInstanceInputInfo
            {
                Title = title,
                Description = description,
                EnterpriseProperties = enterpriseProperties ?? new EnterprisePropertyDictionary(),
                PermissionIdentities = identities,
                Properties = instanceProperties,
                FeatureProperties = new Dictionary<Guid, JObject>(),
                ShowInPublicListings = showInPublicListings,
                PendingRequestUrl = pendingUrl
            };

            return await CreateAppInstanceAsync(teamworkAppTemplate, appInstanceInputInfo, absoluteUrl);
        }


        /// <summary>
        /// Creates a new Workplace group with no SharePoint site: no path, alias or attached flag
        /// is set and no spUrl is sent.
        /// </summary>
        public async ValueTask<AppInstance> CreateFacebookWorkplaceGroupAsync(Guid appTemplateId,
            MultilingualString title,
            MultilingualString description,
            string alias,
            ShowInPublicListingsMode showInPublicListings,
            AppInstanceIdentities identities,
            List<Identity> members = default,
            EnterprisePropertyDictionary enterpriseProperties = default)
        {
            var firstAdmin = GetFirstAdmin(identities);
            (var teamworkAppTemplate, _, var pendingUrl) = await GetDataAsync(appTemplateId, CalraraWorkplaceConstants.TeamworkAppResourceTypeIds.FacebookWorkplaceGroup);

            TeamWorkAppInstanceProperties instanceProperties = new()
            {
                Permissions = new Permissions(),
                Owner = firstAdmin,
                Members = members ?? new List<Identity>(),
                CalraraPath = alias,
                CalraraRoutePrefix = TeamWork.AppRoutePrefix
            };

            var appInstanceInputInfo = new AppInstanceInputInfo
            {
                Title = title,
                Description = description,
                EnterpriseProperties = enterpriseProperties ?? new EnterprisePropertyDictionary(),
                PermissionIdentities = identities,
                Properties = instanceProperties,
                FeatureProperties = new Dictionary<Guid, JObject>(),
                ShowInPublicListings = showInPublicListings,
                PendingRequestUrl = pendingUrl
            };

            return await CreateAppInstanceAsync(teamworkAppTemplate, appInstanceInputInfo);
        }

        /// <summary>
        /// Creates a new Yammer group; it uses the same YammerGroup resource type as the attach
        /// method but sends no SharePoint path or Yammer URL.
        /// </summary>
        public async ValueTask<AppInstance> CreateYammerGroupAsync(Guid appTemplateId,
            MultilingualString title,
            MultilingualString description,
            string alias,
            ShowInPublicListingsMode showInPublicListings,
            AppInstanceIdentities identities,
            EnterprisePropertyDictionary enterpriseProperties = default)
        {
            var firstAdmin = GetFirstAdmin(identities);
            (var teamworkAppTemplate, _, var pendingUrl) = await GetDataAsync(appTemplateId, CalraraWorkplaceConstants.TeamworkAppResourceTypeIds.YammerGroup);

            TeamWorkAppInstanceProperties instanceProperties = new()
            {
                Permissions = new Permissions(),
                Owner = firstAdmin,
                Members = new List<Identity>(),
                CalraraPath = alias,
                CalraraRoutePrefix = TeamWork.AppRoutePrefix
            };

            var appInstanceInputInfo = new AppInstanceInputInfo
            {
                Title = title,
                Description = description,
                EnterpriseProperties = enterpriseProperties ?? new EnterprisePropertyDictionary(),
                PermissionIdentities = identities,
                Properties = instanceProperties,
                FeatureProperties = new Dictionary<Guid, JObject>(),
                ShowInPublicListings = showInPublicListings,
                PendingRequestUrl = pendingUrl
            };

            return await CreateAppInstanceAsync(teamworkAppTemplate, appInstanceInputInfo);
        }

        /// <summary>
        /// Creates a new Microsoft Team from the template, keeping the caller's member list or an
        /// empty one.
        /// </summary>
        public async ValueTask<AppInstance> CreateMicrosoftTeamAsync(Guid appTemplateId,
            MultilingualString title,
            MultilingualString description,
            string alias,
            ShowInPublicListingsMode showInPublicListings,
            AppInstanceIdentities identities,
            List<Identity> members = default,
            EnterprisePropertyDictionary enterpriseProperties = default)
        {

            var firstAdmin = GetFirstAdmin(identities);
            (var teamworkAppTemplate, _, var pendingUrl) = await GetDataAsync(appTemplateId, CalraraWorkplaceConstants.TeamworkAppResourceTypeIds.MicrosoftTeam);
            TeamWorkAppInstanceProperties instanceProperties = new()
            {
                Permissions = new Permissions(),
                Owner = firstAdmin,
                Members = members ?? new List<Identity>(),
                CalraraPath = alias,
                CalraraRoutePrefix = TeamWork.AppRoutePrefix
            };

            var appInstanceInputInfo = new AppInstanceInputInfo
            {
                Title = title,
                Description = description,
                EnterpriseProperties = enterpriseProperties ?? new EnterprisePropertyDictionary(),
                PermissionIdentities = identities,
                Properties = instanceProperties,
                FeatureProperties = new Dictionary<Guid, JObject>(),
                ShowInPublicListings = showInPublicListings,
                PendingRequestUrl = pendingUrl
            };

            return await CreateAppInstanceAsync(teamworkAppTemplate, appInstanceInputInfo);
        }

        /// <summary>
        /// Creates a new Microsoft 365 group whose site goes under /sites with the alias as both
        /// the SharePoint alias and the Calrara path.
        /// </summary>
        public async ValueTask<AppInstance> CreateM365GroupAsync(Guid appTemplateId,
            MultilingualString title,
            MultilingualString description,
            string alias,
            ShowInPublicListingsMode showInPublicListings,
            AppInstanceIdentities identities,
            uint? lcid = default,
            int? timeZoneId = default,
            EnterprisePropertyDictionary enterpriseProperties = default)
        {
            var firstAdmin = GetFirstAdmin(identities);
            var (teamworkAppTemplate, teamworkAppProperties, pendingUrl) = await GetDataAsync(appTemplateId, CalraraWorkplaceConstants.TeamworkAppResourceTypeIds.M365Group);

            TeamWorkAppInstanceProperties instanceProperties = new()
            {
                Lcid = lcid ?? teamworkAppProperties.Lcid,
                TimezoneId = timeZoneId ?? teamworkAppProperties.TimezoneId,
                Privacy = teamworkAppProperties.Privacy,
                Permissions = new Permissions(),
                SPAlias = alias,
                CalraraPath = alias,
                CalraraRoutePrefix = TeamWork.AppRoutePrefix,
                Location = "/sites",
                Owner = firstAdmin,
                Members = new List<Identity>(),
                SiteDesignId = teamworkAppProperties.SiteDesignId
            };

            var appInstanceInputInfo = new AppInstanceInputInfo
            {
                Title = title,
                Description = description,
                EnterpriseProperties = enterpriseProperties ?? new EnterprisePropertyDictionary(),
                PermissionIdentities = identities,
                Properties = instanceProperties,
                FeatureProperties = new Dictionary<Guid, JObject>(),
                ShowInPublicListings = showInPublicListings,
                PendingRequestUrl = pendingUrl
            };

            return await CreateAppInstanceAsync(teamworkAppTemplate, appInstanceInputInfo);
        }

        /// <summary>
        /// Creates a new SharePoint team site with the same locale, time zone and /sites handling
        /// as the Microsoft 365 group create.
        /// </summary>
        public async ValueTask<AppInstance> CreateSharePointTeamSiteAsync(Guid appTemplateId,
            MultilingualString title,
            MultilingualString description,
            string alias,
            ShowInPublicListingsMode showInPublicListings,
            AppInstanceIdentities identities,
            uint? lcid = default,
            int? timeZoneId = default,
            EnterprisePropertyDictionary enterpriseProperties = default)
        {
            var firstAdmin = GetFirstAdmin(identities);
            var (teamworkAppTemplate, teamworkAppProperties, pendingUrl) = await GetDataAsync(appTemplateId, CalraraWorkplaceConstants.TeamworkAppResourceTypeIds.SharePointTeamSite);

            TeamWorkAppInstanceProperties instanceProperties = new()
            {
                Lcid = lcid ?? teamworkAppProperties.Lcid,
                TimezoneId = timeZoneId ?? teamworkAppProperties.TimezoneId,
                Permissions = new Permissions()
                {
                    DefaultAdministrator = teamworkAppProperties.Permissions?.DefaultAdministrator,
                    SecondAdministrator = teamworkAppProperties.Permissions?.SecondAdministrator,
                    Visitors = teamworkAppProperties.Permissions?.Visitors
                },
                SPAlias = alias,
                CalraraPath = alias,
                CalraraRoutePrefix = TeamWork.AppRoutePrefix,
                Location = "/sites",
                Owner = firstAdmin,
                Members = new List<Identity>(),
                SiteDesignId = teamworkAppProperties.SiteDesignId
            };

            var appInstanceInputInfo = new AppInstanceInputInfo
            {
                Title = title,
                Description = description,
                EnterpriseProperties = enterpriseProperties ?? new EnterprisePropertyDictionary(),
                PermissionIdentities = identities,
                Properties = instanceProperties,
                FeatureProperties = new Dictionary<Guid, JObject>(),
                ShowInPublicListings = showInPublicListings,
                PendingRequestUrl = pendingUrl
            };

            return await CreateAppInstanceAsync(teamworkAppTemplate, appInstanceInputInfo);
        }
        #endregion
        #endregion


        #region Private handlers
        /// <summary>
        /// Loads a template by id and checks it in order: it must exist, belong to the teamwork app
        /// definition and match the requested resource type; any failure throws a plain Exception
        /// naming the id or type.
        /// </summary>
        private async ValueTask<(AppTemplate, TeamWorkAppTemplateProperties, string)> GetDataAsync(Guid id, Guid appResourceTypeId)
        {
            var appTemplate = await AppService.GetAppTemplateAsync(id);
            if (appTemplate.IsNull())
            {
                throw new Exception($"Teamwork app template with id {id} is not found");
            }
            if (appTemplate.AppDefinitionId != TeamWork.AppDefinitionIds.TeamWorkApp)
            {
                throw new Exception($"App template with id {id} is not a Teamwork app template");
            }
            // A template with no resource type fails here as well as one with a different type.
            if (appTemplate.ResourceTypeId is null || appTemplate.ResourceTypeId != appResourceTypeId)
            {
                throw new Exception($"Teamwork type {appResourceTypeId} is not valid. Require: {appTemplate.ResourceTypeId} ");
            }

            // The template's generic properties are read as teamwork template properties, which
            // carry the privacy, site design, locale, time zone and permissions used by the
            // callers.
            var teamworkAppProperties = appTemplate.Properties.CastTo<AppTemplateProperties, TeamWorkAppTemplateProperties>();

            // The pending-request URL is built from the template's business profile, the same
            // profile id that CreateAppInstanceAsync sends as profileId.
            var pendingRequestUrl = GeneratePendingRequestUrl(appTemplate.BusinessProfileId);

            return (appTemplate, teamworkAppProperties, pendingRequestUrl);

        }

        /// <summary>
        /// Normalises a relative site path to a lower-case path with one leading slash and no
        /// trailing slash; for "Sites/HR/" the results are the path "/sites/hr", the alias "hr" and
        /// the lower-cased authority without its trailing slash followed by "/sites/hr".
        /// </summary>
        private (string absoluteUrl, string spPath, string spAlias) GetUrls(string spRelativeUrl)
        {
            var authorityUrl = SharePointAppSettings.CurrentValue.AuthorityUrl.ToLower();
            spRelativeUrl = ('/' + spRelativeUrl.ToLower().TrimStart('/').TrimEnd('/'));
            // The alias is the text after the last slash; an empty input gives the path "/" and an
            // empty alias.
            var alias = spRelativeUrl.Split('/').Last();

            // The path is trimmed again so the "/" path from an empty input does not leave a
            // trailing slash on the absolute URL.
            var absoluteUrl = authorityUrl.TrimEnd('/') + spRelativeUrl.TrimEnd('/');
            return (absoluteUrl, spRelativeUrl, alias);
        }

        /// <summary>
        /// Sends the template id, the input info and the query strings to the app service and
        /// returns the instance it creates.
        /// </summary>
        private async ValueTask<AppInstance> CreateAppInstanceAsync(
            AppTemplate appTemplate,
            AppInstanceInputInfo appInstanceInputInfo,
            string spAbsoluteUrl = "")
        {
            // profileId is always sent, taken from the template's business profile.
            NameValueCollection queryStrings = new()
            {
                { "profileId", appTemplate.BusinessProfileId.ToString() }
            };

            // The default empty URL means no spUrl entry, which is how the Create methods leave
            // out a site that does not exist yet.
            if (!string.IsNullOrEmpty(spAbsoluteUrl))
            {
                queryStrings.Add("spUrl", spAbsoluteUrl);
            }
            return await AppService.CreateAppInstanceAsync(appTemplate.Id, appInstanceInputInfo, queryStrings);
        }

        /// <summary>
        /// Builds the admin link to the pending tab of a business profile; the result is
        /// lower-cased as a whole, including the base DNS.
        /// </summary>
        private string GeneratePendingRequestUrl(Guid businessProfileId)
        {
            // The service DNS is looked up by a fixed service id with the http schema prefix, and
            // its trailing slash is cut so the path below joins with a single slash.
            var baseUrl = CalraraServiceDnsMapping.CurrentValue.GetServiceDns(new Guid("bb000000-0000-bbbb-0000-0000000000bb"), SchemaPrefix.http).TrimEnd('/');
            var pendingRequestUrl = $"{baseUrl}/@admin/a6724d9c-bed5-45fe-aed3-b479e5b8be72/@businessprofile/{businessProfileId}#tab-pending";
            return pendingRequestUrl.ToLower();
        }

        private string GenerateTeamworkAlias()
        {
            var random = new Random();
            var alias = "teamwork-" + random.Next(1000000).ToString();
            return alias;
        }

        /// <summary>
        /// Returns the first entry of the Admin collection; null identities, a null Admin
        /// collection or an empty one all give null, which goes to IsNullThrow with a message
        /// asking for at least one admin.
        /// </summary>
        private string GetFirstAdmin(AppInstanceIdentities appInstanceIdentities)
        {
            var firstAdmin =
                (appInstanceIdentities?.Admin?.FirstOrDefault()).IsNullThrow("Require at least one admin in appInstanceIdentities");

            return firstAdmin;
        }
        #endregion
    }

}
