/*
 * Wraps the Workplace service's sign-off request endpoints as typed async calls. Each method
 * builds a route under api/signoff, sends one HTTP request through the injected configured client,
 * and reads the response body as an ApiResponse envelope. That client is the only state, and every
 * call shares it, so the class keeps no per-request data and its methods need no call order among
 * themselves. Some methods send through the result of RunAsCurrentUser() and the rest send on the
 * client directly. Routes that contain extension form a separate group from the plain requests
 * routes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Calrara.Fx.Http.Preconfigured.HttpClients;
using Calrara.Fx.Models.Queries;
using Calrara.Fx.Models.Shared;
using Calrara.Workplace.Fx.Http.Preconfigured.Calrara;
using Calrara.Workplace.Models.SignOffRequests;
namespace Calrara.Workplace.Fx.Services.SignOffRequests
{
    /// <summary>
    /// Implements the sign-off requests HTTP contract by mapping one interface method to one route.
    /// No status code is checked before decoding, so callers learn about failures only from what
    /// the decoded envelope holds.
    /// </summary>
    class SignOffRequestServiceHttpClient : HttpContract.SignOffRequests.Interface
    {
        /// <summary>
        /// Set once by the constructor and never replaced. Every request goes through it, either
        /// directly or through its RunAsCurrentUser() result.
        /// </summary>
        IConfiguredHttpClient<WorkplaceServiceApi> WorkplaceHttpClient { get; }
        /// <summary>
        /// Stores the client as given; nothing is checked here, so a null argument only fails at
        /// the first call.
        /// </summary>
        public SignOffRequestServiceHttpClient(IConfiguredHttpClient<WorkplaceServiceApi> httpClientServiceFactory) => WorkplaceHttpClient = httpClientServiceFactory;

        /// <summary>
        /// Sends the whole query object as the JSON POST body instead of as URL parameters. The
        /// matches come back wrapped in an ItemQueryResult inside the envelope.
        /// </summary>
        public async ValueTask<ApiResponse<ItemQueryResult<SignOffRequest>>> GetRequestsAsync(SignOffRequestQuery query)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsJsonAsync("api/signoff/requests/query", query);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<ItemQueryResult<SignOffRequest>>>();
        }

        /// <summary>
        /// Uses the extension route group and no RunAsCurrentUser() call.
        /// GetRequestByIdForCurrentIdentityAsync fetches the same kind of record on a non-extension
        /// route through RunAsCurrentUser().
        /// </summary>
        public async ValueTask<ApiResponse<SignOffRequest>> GetRequestByIdAsync(Guid id)
        {
            var httpResponseMessage = await WorkplaceHttpClient.GetAsync($"api/signoff/extension/requests/{id}");

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<SignOffRequest>>();
        }

        /// <summary>
        /// Because of params, ids can be passed loose, for example
        /// GetRequestedToUsersByRequestIdAsync(a, b) posts a two-element JSON array. Calling it
        /// with no ids posts an empty array. The reply maps each request id to its list of user
        /// identities.
        /// </summary>
        public async ValueTask<ApiResponse<Dictionary<Guid, List<Calrara.Fx.Models.Identities.UserIdentity>>>> GetRequestedToUsersByRequestIdAsync(params Guid[] requestIds)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsJsonAsync($"api/signoff/requests/tousers", requestIds);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<Dictionary<Guid, List<Calrara.Fx.Models.Identities.UserIdentity>>>>();
        }

        /// <summary>
        /// Batch form like the one above, but on the extension route group. Each request id maps to
        /// the responses recorded for it.
        /// </summary>
        public async ValueTask<ApiResponse<Dictionary<Guid, List<SignOffRequestResponse>>>> GetResponsesByRequestIdAsync(params Guid[] requestIds)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsJsonAsync($"api/signoff/extension/requests/responses", requestIds);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<Dictionary<Guid, List<SignOffRequestResponse>>>>();
        }

        /// <summary>
        /// Takes no arguments, so the user is chosen only by the RunAsCurrentUser() call and not by
        /// anything in the route.
        /// </summary>
        public async ValueTask<ApiResponse<UserSignOffRequests>> GetUnconfirmedRequestsForCurrentUserAsync()
        {
            var httpResponseMessage = await WorkplaceHttpClient.RunAsCurrentUser().GetAsync($"api/signoff/requests/resources");

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<UserSignOffRequests>>();
        }

        /// <summary>
        /// Confirm and unconfirm take the same list type and differ only in the last route segment.
        /// Both are sent through RunAsCurrentUser().
        /// </summary>
        public async ValueTask<ApiResponse> ConfirmResourceRequestsAsync(List<ConfirmSignOffRequestResource> resources)
        {
            var httpResponseMessage = await WorkplaceHttpClient.RunAsCurrentUser().PostAsJsonAsync($"api/signoff/requests/responses/confirm", resources);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse>();
        }

        /// <summary>
        /// Mirror of ConfirmResourceRequestsAsync, posting the same shape of list to the unconfirm
        /// route.
        /// </summary>
        public async ValueTask<ApiResponse> UnconfirmResourceRequestsAsync(List<ConfirmSignOffRequestResource> resources)
        {
            var httpResponseMessage = await WorkplaceHttpClient.RunAsCurrentUser().PostAsJsonAsync($"api/signoff/requests/responses/unconfirm", resources);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse>();
        }

        /// <summary>
        /// Returns the users of each group tied to one request, keyed by group identity, from the
        /// extension route group.
        /// </summary>
        public async ValueTask<ApiResponse<Dictionary<Calrara.Fx.Models.Identities.GroupIdentity, List<Calrara.Fx.Models.Identities.UserIdentity>>>> GetGroupSignOffUsersById(Guid requestId)
        {
            var httpResponseMessage = await WorkplaceHttpClient.GetAsync($"api/signoff/extension/requests/{requestId}/groupusers");

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<Dictionary<Calrara.Fx.Models.Identities.GroupIdentity, List<Calrara.Fx.Models.Identities.UserIdentity>>>>();
        }

        /// <summary>
        /// Posts the create model and gets back the created request inside the envelope. It does
        /// not go through RunAsCurrentUser().
        /// </summary>
        public async ValueTask<ApiResponse<SignOffRequest>> AddRequestAsync(SignOffRequestCreateModel request)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsJsonAsync("api/signoff/requests", request);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<SignOffRequest>>();
        }

        /// <summary>
        /// Same return type as GetRequestByIdAsync but through RunAsCurrentUser() and the
        /// non-extension route.
        /// </summary>
        public async ValueTask<ApiResponse<SignOffRequest>> GetRequestByIdForCurrentIdentityAsync(Guid requestId)
        {
            var httpResponseMessage = await WorkplaceHttpClient.RunAsCurrentUser().GetAsync($"api/signoff/requests/{requestId}");

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<SignOffRequest>>();
        }

        /// <summary>
        /// Reads the details sub-resource of one request through RunAsCurrentUser().
        /// </summary>
        public async ValueTask<ApiResponse<SignOffRequestDetails>> GetRequestDetailsAsync(Guid requestId)
        {
            var httpResponseMessage = await WorkplaceHttpClient.RunAsCurrentUser().GetAsync($"api/signoff/requests/{requestId}/details");

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<SignOffRequestDetails>>();
        }

        public async ValueTask<ApiResponse<bool>> ProcessRequestUsersAsync(Guid requestId)
        {
            // The PUT carries no body; the request id in the path is the only input.
            var httpResponseMessage = await WorkplaceHttpClient.PutAsync($"api/signoff/requests/users/process/{requestId}", null);

            // The body is read as a bool envelope.
            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<bool>>();
        }

        /// <summary>
        /// Only the updatable properties object is sent as the PUT body; the id travels in the
        /// path.
        /// </summary>
        public async ValueTask<ApiResponse<SignOffRequest>> UpdateRequestAsync(Guid requestId, SignOffRequestUpdatableProperties propertiesToUpdate)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PutAsJsonAsync($"api/signoff/requests/{requestId}", propertiesToUpdate);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<SignOffRequest>>();
        }

        /// <summary>
        /// The DELETE has no payload, and the reply carries no data, only the plain envelope.
        /// </summary>
        public async ValueTask<ApiResponse> RemoveRequestAsync(Guid requestId)
        {
            var httpResponseMessage = await WorkplaceHttpClient.DeleteAsync($"api/signoff/requests/{requestId}");

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse>();
        }

        /// <summary>
        /// Posts to the same tousers route and decodes the same result shape as
        /// GetRequestedToUsersByRequestIdAsync.
        /// </summary>
        public async ValueTask<ApiResponse<Dictionary<Guid, List<Calrara.Fx.Models.Identities.UserIdentity>>>> GetRequestToUsersByRequestIdAsync(params Guid[] requestIds)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsJsonAsync("api/signoff/requests/tousers", requestIds);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<Dictionary<Guid, List<Calrara.Fx.Models.Identities.UserIdentity>>>>();
        }

        /// <summary>
        /// POST with null content: the id in the path is the only input. The reply carries the
        /// request as it stands after closing.
        /// </summary>
        public async ValueTask<ApiResponse<SignOffRequest>> CloseRequestAsync(Guid requestId)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsync($"api/signoff/requests/{requestId}/close", null);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<SignOffRequest>>();
        }

        /// <summary>
        /// Same pattern as CloseRequestAsync, using the reopen route.
        /// </summary>
        public async ValueTask<ApiResponse<SignOffRequest>> ReopenRequestAsync(Guid requestId)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsync($"api/signoff/requests/{requestId}/reopen", null);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse<SignOffRequest>>();
        }

        /// <summary>
        /// The create mail takes only the request id. The close, reopen, completed and reminder
        /// mails below also post a list of resource details.
        /// </summary>
        public async ValueTask<ApiResponse> SendCreateMailAsync(Guid requestId)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsync($"api/signoff/requests/{requestId}/email/create", null);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse>();
        }

        /// <summary>
        /// The resource details list is sent as the JSON body next to the id in the path. The same
        /// shape is used by the reopen, completed and reminder mail methods.
        /// </summary>
        public async ValueTask<ApiResponse> SendCloseMailAsync(Guid requestId, List<SignOffResourceDetail> resourceDetails)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsJsonAsync($"api/signoff/requests/{requestId}/email/close", resourceDetails);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse>();
        }

        /// <summary>
        /// Differs from SendCloseMailAsync only in the final route segment.
        /// </summary>
        public async ValueTask<ApiResponse> SendReopenMailAsync(Guid requestId, List<SignOffResourceDetail> resourceDetails)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsJsonAsync($"api/signoff/requests/{requestId}/email/reopen", resourceDetails);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse>();
        }

        /// <summary>
        /// Same body and envelope as the other mail methods, using the completed route.
        /// </summary>
        public async ValueTask<ApiResponse> SendCompletedMailAsync(Guid requestId, List<SignOffResourceDetail> resourceDetails)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsJsonAsync($"api/signoff/requests/{requestId}/email/completed", resourceDetails);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse>();
        }

        /// <summary>
        /// Can be called repeatedly for the same request, since nothing here tracks whether a
        /// reminder was already sent.
        /// </summary>
        public async ValueTask<ApiResponse> SendReminderMailAsync(Guid requestId, List<SignOffResourceDetail> resourceDetails)
        {
            var httpResponseMessage = await WorkplaceHttpClient.PostAsJsonAsync($"api/signoff/requests/{requestId}/email/reminder", resourceDetails);

            return await httpResponseMessage.Content.ReadAsJsonAsync<ApiResponse>();
        }
    }
}
