/*
 * Creates a Yammer community that is connected to a Microsoft 365 group. It reads Yammer client
 * credentials from a business-profile secret and resolves the current user, plus an optional
 * different owner, to email addresses. It then swaps the stored token for a Yammer token of the
 * current user and creates the group with that token. Next it polls Yammer for the linked
 * Microsoft 365 group id and Microsoft Graph for the group's SharePoint site URL, and both polls
 * share one 1800-second budget. Last, it can apply a sensitivity label and add the extra owner.
 * The steps run in this order because each one needs ids from the step before it.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Calrara.Fx.AzureAd;
using Calrara.Fx.Contexts;
using Calrara.Fx.Http.Common.RequestConfiguration;
using Calrara.Fx.Http.Preconfigured.HttpClients;
using Calrara.Fx.Http.Preconfigured.HttpClients.Generic;
using Calrara.Fx.Identities;
using Calrara.Fx.Models.Extensions;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Security.Secrets;
using Calrara.Fx.Security;
using Calrara.Fx.SharePoint.Client;
using Calrara.Fx.Utilities;
using Calrara.Workplace.Models.TeamWork;
using Calrara.Workplace.Models.TeamWork.MSGraph;
using Calrara.Workplace.Models.TeamWork.YammerGroup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Site = Calrara.Workplace.Models.TeamWork.MSGraph.Site;
using User = Calrara.Workplace.Models.TeamWork.MSGraph.User;

namespace Calrara.Workplace.Fx.Services.YammerGroup
{
    internal class YammerGroupService : IYammerGroupService
    {
        private IConfiguredHttpClient<YammerGroupServiceApi> YammerGroupServiceApi { get; }
        private ISecretsService SecretsService { get; }
        private IIdentityService IdentityService { get; }
        private ICalraraContext CalraraContext { get; }
        private IConfiguredHttpClient<Office365GraphServiceApi> GraphService { get; }
        private ISharePointClientContextProvider SharePointClientContextProvider { get; }

        #region Constants
        /// <summary>
        /// URL templates filled in with string.Format. In CreateGroupApi, {0} is the escaped name,
        /// {1} is "true" or "false", and {2} is the user access token.
        /// </summary>
        private static class YammerGroup
        {
            public const string KeyvaultSecretKey = "otc-yammer-token";
            public const string CreateGroupApi = "https://www.yammer.com/api/v1/groups.json?name={0}&notify=true&invites%5Buser_ids%5D=&invites%5Bemails%5D=&category=unclassified&show_in_directory=true&private={1}&access_token={2}";
            public const string GetUserTokenApi = "https://www.yammer.com/api/v1/oauth/tokens.json?user_id={0}&consumer_key={1}";
            public const string GetUserByEmailApi = "https://www.yammer.com/api/v1/users/by_email.json?email={0}";
            public const string GetGroupInfoById = "https://www.yammer.com/api/v2/groups/{0}?attrs=(groups(unified_group_id))";
            public const string ProvisionSPSiteApi = "https://msgraph.yammer.com/v1.0/groups/{0}/drive/root/";
            public const string GroupUrl = "https://www.yammer.com/{0}/#/threads/inGroup?type=in_group&feedId={1}";
            public const string AddUserToGroup = "https://www.yammer.com/api/v1/group_memberships.json";
        }

        /// <summary>
        /// The two polls share the timeout. The SharePoint poll gets only what the group-id poll
        /// left unused.
        /// </summary>
        private const int PollingIntervalSeconds = 30;
        private const int PollingTimeoutSeconds = 1800; // 30 minutes
        #endregion

        #region Constructor
        public YammerGroupService(
            IConfiguredHttpClient<Office365GraphServiceApi> graphService,
            ISecretsService secretsService,
            IIdentityService identityService,
            ICalraraContext calraraContext,
            IConfiguredHttpClient<YammerGroupServiceApi> yammerGroupServiceApi,
            ISharePointClientContextProvider sharePointClientContextProvider
            )
        {
            GraphService = graphService;
            SecretsService = secretsService;
            IdentityService = identityService;
            CalraraContext = calraraContext;
            YammerGroupServiceApi = yammerGroupServiceApi;
            SharePointClientContextProvider = sharePointClientContextProvider;
        }
        #endregion


        #region Public methods
        /// <summary>
        /// Create Yammer-connected Group and return information
        /// </summary>
        /// <param name="groupName">The name of the group to create</param>
        /// <param name="owner">The identity of user to be group admin/owner. If missing, the current user will be used.</param>
        /// <param name="isPrivate">Indicate if the group is Private - If not, the group will be Public for anyone can search and read it</param>        
        /// <param name="profileId">Id of BusinessProfile for getting business profile's clientId and secret (token)</param>        
        /// <param name="yammerClientId">Client Id of Yammer for Community Work</param>        
        /// <param name="sensitivityLabelId">The sensitivity label of the group</param>        
        public async ValueTask<YammerGroupResult> CreateYammerGroupAsync(string groupName, UserIdentity owner, bool isPrivate, Guid profileId, string yammerClientId, Guid? sensitivityLabelId = default)
        {
            var yammerClientSecrets = await GetYammerSecretsAsync(profileId);

            // This overload uses the client id the caller passes in. It takes only the secret's
            // token value from the stored secret.
            return await ProvisionYammerGroupAsync(groupName, owner, isPrivate, yammerClientId, yammerClientSecrets.clientSecret, sensitivityLabelId);
        }

        /// <summary>
        /// Create Yammer-connected Group and return information
        /// </summary>
        /// <param name="groupName">The name of the group to create</param>
        /// <param name="owner">The identity of user to be group admin/owner. If missing, the current user will be used.</param>
        /// <param name="isPrivate">Indicate if the group is Private - If not, the group will be Public for anyone can search and read it</param>        
        /// <param name="profileId">Id of BusinessProfile for getting business profile's clientId and secret (token)</param>        
        /// <param name="sensitivityLabelId">The sensitivity label of the group</param>        
        public async ValueTask<YammerGroupResult> CreateYammerGroupAsync(string groupName, UserIdentity owner, bool isPrivate, Guid profileId, Guid? sensitivityLabelId = default)
        {
            // This overload takes both the client id and the token from the business profile's
            // stored secret.
            var yammerClientSecrets = await GetYammerSecretsAsync(profileId);
            var yammerClientId = yammerClientSecrets.clientId;
            var yammerToken = yammerClientSecrets.clientSecret;

            return await ProvisionYammerGroupAsync(groupName, owner, isPrivate, yammerClientId, yammerToken, sensitivityLabelId);
        }
        #endregion

        #region Private methods
        private async ValueTask<YammerGroupResult> ProvisionYammerGroupAsync(string groupName, UserIdentity owner, bool isPrivate, string clientId, string yammerToken, Guid? sensitivityLabelId)
        {
            // The current user is always at index 0. The owner is added at index 1 only when it is
            // given and differs from the current user.
            var userIdentities = new List<UserIdentity>() { this.CalraraContext.Identity as UserIdentity };
            if (owner.IsNotNull() && !IsCurrentUser(owner))
            {
                userIdentities.Add(owner);
            }
            // The resolved list keeps the input order and throws unless every identity resolves.
            // Because of that, index 1 is surely the owner whenever the owner was added.
            var resolvedUserIdentities = await EnsureUsersExistedAsync(userIdentities.ToArray());

            // The group is created with the current user's Yammer token, so the current user is
            // the one who creates it.
            var accessToken = await EnsureYammerUserTokenAsync(resolvedUserIdentities[0].Email.Value.Email, clientId, yammerToken);

            var yammerGroup = await CreateYammerGroupAsync(groupName, accessToken, isPrivate);

            var startTime = DateTimeOffset.UtcNow;
            // Add connection between o365 Group and yammer group
            var getO365GroupIdResult = await PollingForO365GroupInfoAsync(yammerGroup.YammerGroupId, yammerToken, intervalSeconds: PollingIntervalSeconds, waitForReadySecondsTimeout: PollingTimeoutSeconds);
            // If polling gives back nothing that parses as a GUID, for example because the time
            // ran out, provisioning stops with an exception.
            if (Guid.TryParse(getO365GroupIdResult, out var o365GroupId))
            {
                yammerGroup.O365GroupId = o365GroupId;
            }
            else
            {
                throw new Exception("Failed to retrieve o365 group Id for new created Yammer group: " + JsonConvert.SerializeObject(yammerGroup));
            }

            var totalSecondsElapsed = (DateTimeOffset.UtcNow - startTime).TotalSeconds;
            // Example: if the first poll took 300 seconds, the SharePoint poll gets 1800 - 300 =
            // 1500 seconds. The int cast drops any fractional second.
            var runningPollingTimeout = PollingTimeoutSeconds - (int)totalSecondsElapsed;

            // Wait for provision SharePoint settings        
            yammerGroup.SPSiteUrl = await PollingForSPSiteUrlInfoAsync(yammerGroup.O365GroupId, intervalSeconds: PollingIntervalSeconds, waitForReadySecondsTimeout: runningPollingTimeout);
            if (yammerGroup.SPSiteUrl.IsNull())
            {
                throw new Exception("Failed to retrieve SharePoint site url for new created Yammer group: " + JsonConvert.SerializeObject(yammerGroup));
            }

            await UpdateSensitivityLabelAsync(yammerGroup, sensitivityLabelId);

            // The same check as at the start, so index 1 of resolvedUserIdentities exists here.
            if (owner.IsNotNull() && !IsCurrentUser(owner))
            {
                // Yammer membership is added only when the owner has an email. The Microsoft 365
                // owner is added either way.
                if (resolvedUserIdentities[1].Email?.Value?.Email != null)
                {
                    await AddOwnerToYammerGroupAsync(yammerGroup.YammerGroupId, resolvedUserIdentities[1].Email.Value.Email, yammerToken);
                }
                await AddOwnerToO365GroupAsync(yammerGroup, resolvedUserIdentities[1]);
            }

            return yammerGroup;
        }

        /// <summary>
        /// Does nothing when no label is given. When the group id is set, it prefers a Graph PATCH
        /// on the Microsoft 365 group. Otherwise it sets the label on the SharePoint site directly.
        /// </summary>
        private async ValueTask UpdateSensitivityLabelAsync(YammerGroupResult result, Guid? sensitivityLabelId)
        {
            if (sensitivityLabelId.IsNotNull())
            {
                if (result.O365GroupId.IsNotNull())
                {
                    // Graph expects a body of the form {"assignedLabels":[{...}]} with a single
                    // label entry.
                    var body = new Dictionary<string, List<SensitivityLabelPayload>>();
                    var assignedLabels = new List<SensitivityLabelPayload>() {
                        new() {
                            LabelId = sensitivityLabelId.Value.ToString()
                        }
                    };
                    body.Add("assignedLabels", assignedLabels);
                    var url = $"/v1.0/groups/{result.O365GroupId}";
                    // Serializes with a plain DefaultContractResolver instead of whatever resolver
                    // the client would otherwise use.
                    var labelResponse = await this.GraphService.PatchAsJsonAsync<Dictionary<string, List<SensitivityLabelPayload>>>(url, body, jsonSettings: new JsonSerializerSettings() { ContractResolver = new DefaultContractResolver() });
                    if (!labelResponse.IsSuccessStatusCode)
                    {
                        throw new Exception("Failed to set sensitivity label of O365 Group for Yammer connected group - Group: " + result.SPSiteUrl + " - Label: " + sensitivityLabelId);
                    }
                }
                else if (result.SPSiteUrl.IsNotNull())
                {
                    var ctx = SharePointClientContextProvider.CreateClientContext(result.SPSiteUrl);
                    // The first ExecuteQueryAsync loads the site's current label properties. Both
                    // properties are then assigned, and a second ExecuteQueryAsync commits them.
                    ctx.Load(ctx.Site, site => site.SensitivityLabel, site => site.SensitivityLabelId);
                    await ctx.ExecuteQueryAsync();

                    ctx.Site.SensitivityLabel = sensitivityLabelId.Value;
                    ctx.Site.SensitivityLabelId = sensitivityLabelId.Value.ToString();
                    await ctx.ExecuteQueryAsync();
                }
            }
        }

        /// <summary>
        /// This sends a GET unless httpPost is set. Any non-success status throws
        /// YammerGroupException carrying the URL, with any access token in it masked, and reason
        /// phrase; the body is returned as a raw string.
        /// </summary>
        private async ValueTask<string> ExecuteAsync<T>(string url, string accessToken, T body = default, bool httpPost = false)
        {
            // The bearer header is merged with the client's own configuration.
            // YammerGroupServiceApi supplies an empty configuration, so this header is what
            // authorizes the call.
            var requestConfiguration = new HttpRequestConfigurationHeaders { { "Authorization", $"Bearer {accessToken}" } };

            // For a GET the body argument is not sent.
            var response = httpPost == true
                ? await YammerGroupServiceApi.AddHeaders(httpRequestConfigurationHeaders: requestConfiguration, mergeWithServiceConfiguration: true).PostAsJsonAsync(url, body)
                : await YammerGroupServiceApi.AddHeaders(httpRequestConfigurationHeaders: requestConfiguration, mergeWithServiceConfiguration: true).GetAsync(url);

            if (!response.IsSuccessStatusCode)
            {
                throw new YammerGroupException("Have an exception when calling yammer api " + System.Text.RegularExpressions.Regex.Replace(url, "access_token=[^&]*", "access_token=***") + " : " + response.ReasonPhrase);
            }

            return await response.Content.ReadAsStringAsync();
        }
        private async ValueTask<string> EnsureYammerUserIdAsync(string userEmail, string yammerToken)
        {
            // A null email is sent as an empty string. The lookup returns a JSON array, and the
            // first user's id is used; an empty array makes First throw.
            var jObj = await ExecuteAsync<object>(string.Format(YammerGroup.GetUserByEmailApi, Uri.EscapeDataString(userEmail ?? string.Empty)), yammerToken);
            var userInfo = JsonConvert.DeserializeObject<JArray>(jObj);
            return userInfo.First()["id"].ToString();
        }
        private async ValueTask<string> EnsureYammerUserTokenAsync(string userEmail, string clientId, string yammerToken)
        {
            // The stored app token asks Yammer for a token of this user for the given consumer
            // key. The first token in the returned array is used.
            var userId = await EnsureYammerUserIdAsync(userEmail, yammerToken);
            var getUserTokenApi = string.Format(YammerGroup.GetUserTokenApi, userId, clientId);
            var jObj = await ExecuteAsync<object>(getUserTokenApi, yammerToken);
            var userTokenResult = JsonConvert.DeserializeObject<JArray>(jObj);
            return userTokenResult.First()["token"].ToString();
        }
        /// <summary>
        /// Looks up every identity in a single ResolveIdentitiesAsync call. Unresolved identities
        /// are collected and reported together in one exception. The result matches the input order
        /// one-to-one.
        /// </summary>
        private async ValueTask<List<ResolvedUserIdentity>> EnsureUsersExistedAsync(params UserIdentity[] userIdentities)
        {
            var result = new List<ResolvedUserIdentity>();
            var resolvedIdentityResults = await IdentityService.ResolveIdentitiesAsync(userIdentities);

            var notFoundUserIdentities = new List<UserIdentity>();
            foreach (var userIdentity in userIdentities)
            {
                // An entry counts as found only when it is a ResolvedUserIdentity. Any other
                // result counts as not found.
                if (resolvedIdentityResults[userIdentity] is ResolvedUserIdentity resolvedUserEmail)
                {
                    result.Add(resolvedUserEmail);
                }
                else
                {
                    notFoundUserIdentities.Add(userIdentity);
                }
            }

            if (notFoundUserIdentities.Count > 0)
            {
                throw new Exception("Cannot retrieve email for users: " + JsonConvert.SerializeObject(notFoundUserIdentities));
            }

            return result;
        }
        private async ValueTask<YammerGroupResult> CreateYammerGroupAsync(string groupName, string userToken, bool isPrivate)
        {
            // The group name is URL-escaped, and a null name becomes empty. isPrivate becomes
            // "true" or "false". The user token goes both in the query string and in the bearer
            // header.
            var jObj = await ExecuteAsync<object>(string.Format(YammerGroup.CreateGroupApi, Uri.EscapeDataString(groupName ?? string.Empty), isPrivate.ToString().ToLower(), userToken), userToken, httpPost: true);
            var groupInfo = JsonConvert.DeserializeObject<JObject>(jObj);
            // Only the id and web_url are read here. O365GroupId and SPSiteUrl are filled in later
            // by the polling steps.
            var newGroupResult = new YammerGroupResult()
            {
                YammerGroupId = groupInfo["id"].ToString(),
                Url = groupInfo["web_url"].ToString()
            };

            return newGroupResult;
        }
        private async ValueTask AddOwnerToYammerGroupAsync(string yammerGroupId, string ownerEmail, string yammerToken)
        {
            // Skips the call without error when the Yammer id is not a long, since the membership
            // body needs a numeric group id.
            if (long.TryParse(yammerGroupId, out var yammerGroupIdNumber))
            {

                var addUserToGroupBody = new YammerGroupMembership() { GroupId = yammerGroupIdNumber, Email = ownerEmail };
                var result = await ExecuteAsync(YammerGroup.AddUserToGroup, yammerToken, addUserToGroupBody, httpPost: true);
                var jObj = JsonConvert.DeserializeObject<JObject>(result);
            }
        }

        private async ValueTask AddOwnerToO365GroupAsync(YammerGroupResult yammerGroup, ResolvedUserIdentity resolvedUserIdentity)
        {
            // Graph adds an owner by a reference to the user's Azure AD object URL, posted to the
            // group's owners/$ref endpoint.
            var user = new User() { UserRef = $"https://graph.microsoft.com/v1.0/users/{resolvedUserIdentity.GetAzureAdObjectId()}" };
            // https://docs.microsoft.com/en-us/graph/api/group-post-owners?view=graph-rest-1.0
            var addResponse = await GraphService.PostAsJsonAsync($"/v1.0/groups/{yammerGroup.O365GroupId}/owners/$ref", user);
            // A non-success status throws. The message names the group by its SharePoint URL,
            // which is already set at this stage.
            if (!addResponse.IsSuccessStatusCode)
            {
                throw new Exception("Failed to add owner into O365 Group for Yammer connected group - Group: " + yammerGroup.SPSiteUrl + " - User: " + resolvedUserIdentity.ToString());
            }
            await addResponse.Content.ReadAsStringAsync();
        }
        private async ValueTask<string> PollingForO365GroupInfoAsync(string yammerGroupId, string yammerToken, int intervalSeconds, int waitForReadySecondsTimeout)
        {
            var getGroupInfoByIdApi = string.Format(YammerGroup.GetGroupInfoById, yammerGroupId);

            // Any exception, including a non-success Yammer response or an unexpected JSON shape,
            // is swallowed, so the next tick simply tries again. The poll stops once the first
            // group's unified_group_id has been read.
            PollingTimerCallback<string> pollingAction = async (state) =>
            {
                try
                {
                    var jObj = await ExecuteAsync<object>(getGroupInfoByIdApi, yammerToken);
                    var groupInfo = JsonConvert.DeserializeObject<JObject>(jObj);
                    state.Result = groupInfo["groups"].First["unified_group_id"].ToString();
                    state.ShouldStop = true;
                }
                catch (Exception) { }
            };
            // Takes a new reading every intervalSeconds until the callback sets ShouldStop or
            // waitForReadySecondsTimeout runs out. With 30 and 1800, that is at most about 60
            // attempts.
            return await TimerUtils.PollingForActionCompletedAsync(pollingAction, intervalSeconds, waitForReadySecondsTimeout);
        }

        private async ValueTask<string> PollingForSPSiteUrlInfoAsync(Guid o365GroupId, int intervalSeconds, int waitForReadySecondsTimeout)
        {
            var o365GroupIdString = o365GroupId.ToString();
            // A non-success Graph response leaves ShouldStop false, so polling goes on until the
            // site exists or the time runs out.
            PollingTimerCallback<string> pollingAction = async (state) =>
            {
                try
                {
                    var response = await this.GraphService.GetAsync($"/v1.0/groups/{o365GroupIdString}/sites/root");
                    if (response.IsSuccessStatusCode)
                    {
                        var site = JsonConvert.DeserializeObject<Site>(await response.Content.ReadAsStringAsync());
                        state.Result = site.WebUrl;
                        state.ShouldStop = true;
                    }
                }
                catch (Exception) { }
            };
            return await TimerUtils.PollingForActionCompletedAsync(pollingAction, intervalSeconds, waitForReadySecondsTimeout);
        }

        /// <summary>
        ///  Get Yammer secrets (clientId and clientSecret) stored in business profile key vault
        /// </summary>
        private async ValueTask<(string clientId, string clientSecret)> GetYammerSecretsAsync(Guid businessProfileId)
        {
            try
            {
                var clientId = string.Empty;
                var clientSecret = string.Empty;
                // The secret is looked up by the fixed key, the web app's service id and the
                // business profile.
                Secret clientSecrets = await this.SecretsService.GetSecretAsync(YammerGroup.KeyvaultSecretKey, Constants.WorkplaceServices.WebApp.Id, businessProfileId);

                // If the secret has no Form, both values stay empty strings. If a field is
                // missing, that value becomes null.
                if (clientSecrets.Form is not null)
                {
                    var clientIdField = clientSecrets.Form.Fields.FirstOrDefault(field => field.Name == "clientid");
                    clientId = clientIdField?.Value;

                    var clientSecretField = clientSecrets.Form.Fields.FirstOrDefault(field => field.Name == "token");
                    clientSecret = clientSecretField?.Value;
                }
                return (clientId, clientSecret);
            }
            catch (Exception ex)
            {
                // Any failure while reading the secret is wrapped in a YammerGroupException that
                // names the key and the profile, and the original error is kept as the inner
                // exception.
                throw new YammerGroupException($"Have an exception when get yammer token with secret key {YammerGroup.KeyvaultSecretKey} and business profile {businessProfileId}: {ex.Message}", ex);
            }
        }

        private bool IsCurrentUser(Identity identity)
        {
            // Uses Identity's == operator to compare against the context's current identity.
            return identity == CalraraContext.Identity;
        }
        #endregion
    }
}
