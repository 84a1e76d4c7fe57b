/*
 * Implements the sign-off request service by handing each operation to
 * SignOffRequestServiceHttpClient and unwrapping its ApiResponse envelope. A successful response
 * yields its payload. An unsuccessful one becomes an HttpRequestException naming the operation.
 * Operations that receive a whole SignOffRequest send only its Id. AddRequestAsync first packs its
 * arguments into a create model. Two private UnpackHttpResponse overloads cover responses with and
 * without a payload, so operations that return nothing, such as the mail senders, still throw on
 * an unsuccessful response.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Calrara.Fx.Http.Preconfigured.HttpClients;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Language;
using Calrara.Fx.Models.Queries;
using Calrara.Fx.Models.Shared;
using Calrara.Workplace.Fx.Http.Preconfigured.Calrara;
using Calrara.Workplace.Models.SignOffRequests;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Calrara.Workplace.Fx.Services.SignOffRequests
{
    internal class SignOffRequestsServiceOverHttp : ISignOffRequestsService
    {
        /// <summary>
        /// The inner client is built once in the constructor and is used by every operation of this
        /// instance.
        /// </summary>
        private SignOffRequestServiceHttpClient SignOffRequestApiHttpClient { get; }

        public SignOffRequestsServiceOverHttp(IConfiguredHttpClient<WorkplaceServiceApi> httpClient)
        {
            // Wraps the injected configured client; this service keeps no other state.
            this.SignOffRequestApiHttpClient = new SignOffRequestServiceHttpClient(httpClient);
        }

        /// <summary>
        /// Get request with query
        /// </summary>
        public async ValueTask<ItemQueryResult<SignOffRequest>> GetRequestsAsync(SignOffRequestQuery query)
        {
            // The query object is passed through unchanged, and the paged ItemQueryResult comes
            // back from the Data of the response.
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.GetRequestsAsync(query), nameof(GetRequestsAsync));
        }

        public async ValueTask<SignOffRequest> GetRequestByIdAsync(Guid id)
        {
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.GetRequestByIdAsync(id), nameof(GetRequestByIdAsync));
        }

        public async ValueTask<UserSignOffRequests> GetUnconfirmedRequestsForCurrentUserAsync()
        {
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.GetUnconfirmedRequestsForCurrentUserAsync(), nameof(GetUnconfirmedRequestsForCurrentUserAsync));
        }

        /// <summary>
        /// Because the ids are a params array, callers may pass none, one or many. The array goes
        /// to the inner client as is, and the result maps each request id to its users.
        /// </summary>
        public async ValueTask<Dictionary<Guid, List<UserIdentity>>> GetRequestedToUsersByRequestIdAsync(params Guid[] requestId)
        {
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.GetRequestedToUsersByRequestIdAsync(requestId), nameof(GetRequestedToUsersByRequestIdAsync));
        }

        public async ValueTask<Dictionary<Guid, List<SignOffRequestResponse>>> GetResponsesByRequestIdAsync(params Guid[] requestId)
        {
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.GetResponsesByRequestIdAsync(requestId), nameof(GetResponsesByRequestIdAsync));
        }

        /// <summary>
        /// Only the resource list is sent. The call completes with no value once the response
        /// reports success, and throws otherwise.
        /// </summary>
        public async ValueTask ConfirmResourceRequestsAsync(List<ConfirmSignOffRequestResource> resources, UserIdentity userIdentity = null)
        {
            await UnpackHttpResponse(SignOffRequestApiHttpClient.ConfirmResourceRequestsAsync(resources), nameof(ConfirmResourceRequestsAsync));
        }

        public async ValueTask UnconfirmResourceRequestsAsync(List<ConfirmSignOffRequestResource> resources, UserIdentity userIdentity = null)
        {
            await UnpackHttpResponse(SignOffRequestApiHttpClient.UnconfirmResourceRequestsAsync(resources), nameof(UnconfirmResourceRequestsAsync));
        }

        public async ValueTask<SignOffRequest> AddRequestAsync(MultilingualString title,
            MultilingualString description,
            List<Identity> requestTo,
            List<SignOffResource> resources, List<string> requestToEmails,
            Guid typeId,
            Dictionary<string, JToken> enterpriseProperties,
            SignOffType signOffType = SignOffType.Prompt,
            List<Identity> requestedBy = null, DateTimeOffset? scheduleAt = null, string scheduledTimeZone = null)
        {
            // Maps the arguments one to one onto the create model; scheduleAt lands in
            // ScheduledAt. Omitted optionals arrive as SignOffType.Prompt, a null requestedBy and
            // no schedule.
            var signOffRequestCreateModel = new SignOffRequestCreateModel
            {
                Title = title,
                Description = description,
                TypeId = typeId,
                SignOffType = signOffType,
                RequestTo = requestTo,
                Resources = resources,
                RequestToEmails = requestToEmails,
                RequestedBy = requestedBy,
                ScheduledAt = scheduleAt,
                ScheduledTimeZone = scheduledTimeZone,
                EnterpriseProperties = enterpriseProperties,
            };

            // The created request as returned by the server is the result, not the model built
            // above.
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.AddRequestAsync(signOffRequestCreateModel), nameof(AddRequestAsync));
        }

        public async ValueTask<SignOffRequest> GetRequestByIdForCurrentIdentityAsync(Guid requestId, bool enforceThrowException = true)
        {
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.GetRequestByIdForCurrentIdentityAsync(requestId), nameof(GetRequestByIdForCurrentIdentityAsync));
        }

        public async ValueTask<SignOffRequestDetails> GetRequestDetailsAsync(Guid requestId)
        {
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.GetRequestDetailsAsync(requestId), nameof(GetRequestDetailsAsync));
        }

        public async ValueTask<SignOffRequest> UpdateRequestAsync(SignOffRequest request, SignOffRequestUpdatableProperties propertiesToUpdate, bool enforceUpdate = false)
        {
            // Only the request's Id and the chosen updatable properties are sent. A null request
            // throws NullReferenceException before any HTTP call is made.
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.UpdateRequestAsync(request.Id, propertiesToUpdate), nameof(UpdateRequestAsync));
        }

        public async ValueTask RemoveRequestAsync(SignOffRequest request)
        {
            // Removal yields no payload, so this relies on UnpackHttpResponse only to throw when
            // the response is unsuccessful.
            await UnpackHttpResponse(SignOffRequestApiHttpClient.RemoveRequestAsync(request.Id), nameof(RemoveRequestAsync));
        }

        public async ValueTask<Dictionary<Guid, List<UserIdentity>>> GetRequestToUsersByRequestIdAsync(params Guid[] requestIds)
        {
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.GetRequestToUsersByRequestIdAsync(requestIds), nameof(GetRequestToUsersByRequestIdAsync));
        }

        public async ValueTask<SignOffRequest> CloseRequestAsync(SignOffRequest request, bool force = false)
        {
            // Closing is identified by the request Id alone, and the updated request from the
            // response is returned.
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.CloseRequestAsync(request.Id), nameof(CloseRequestAsync));
        }

        public async ValueTask<SignOffRequest> ReopenRequestAsync(SignOffRequest request)
        {
            return await UnpackHttpResponse(SignOffRequestApiHttpClient.ReopenRequestAsync(request.Id), nameof(ReopenRequestAsync));
        }

        public async ValueTask ProcessRequestUsersAsync(SignOffRequest request)
        {
            // Sends only the request Id; the call completes without a value when the response
            // reports success.
            await UnpackHttpResponse(SignOffRequestApiHttpClient.ProcessRequestUsersAsync(request.Id), nameof(ProcessRequestUsersAsync));
        }

        public async ValueTask SendCreateMailAsync(SignOffRequest request)
        {
            // Each mail operation follows the same pattern: it forwards the request Id and
            // completes silently on success.
            await UnpackHttpResponse(SignOffRequestApiHttpClient.SendCreateMailAsync(request.Id), nameof(SendCreateMailAsync));
        }

        public async ValueTask SendCloseMailAsync(SignOffRequest request, List<SignOffResourceDetail> resourceDetails)
        {
            // The close, reopen, completed and reminder mails also send the caller's resource
            // details along with the request Id.
            await UnpackHttpResponse(SignOffRequestApiHttpClient.SendCloseMailAsync(request.Id, resourceDetails), nameof(SendCloseMailAsync));
        }

        public async ValueTask SendReopenMailAsync(SignOffRequest request, List<SignOffResourceDetail> resourceDetails)
        {
            await UnpackHttpResponse(SignOffRequestApiHttpClient.SendReopenMailAsync(request.Id, resourceDetails), nameof(SendReopenMailAsync));
        }

        public async ValueTask SendCompletedMailAsync(SignOffRequest request, List<SignOffResourceDetail> resourceDetails)
        {
            await UnpackHttpResponse(SignOffRequestApiHttpClient.SendCompletedMailAsync(request.Id, resourceDetails), nameof(SendCompletedMailAsync));
        }

        public async ValueTask SendReminderMailAsync(SignOffRequest request, List<SignOffResourceDetail> resourceDetails)
        {
            await UnpackHttpResponse(SignOffRequestApiHttpClient.SendReminderMailAsync(request.Id, resourceDetails), nameof(SendReminderMailAsync));

        }

        /// <summary>
        /// The result groups user identities by the group identity they belong to for the given
        /// request.
        /// </summary>
        public async ValueTask<Dictionary<GroupIdentity, List<UserIdentity>>> GetGroupSignOffUsersById(Guid requestId)
        {

            return await UnpackHttpResponse(SignOffRequestApiHttpClient.GetGroupSignOffUsersById(requestId), nameof(GetGroupSignOffUsersById));
        }

        #region Private methods

        /// <summary>
        /// Unpacks the API response and either returns the Data in the ApiResponse or throws an exception about the error that occured during the API call
        /// </summary>
        /// <typeparam name="T">Type of the expected data in the ApiResponse</typeparam>
        /// <param name="responseTask">ApiResponse returned from API call</param>
        /// <param name="callingMethodName">The name of the method to be added to the exception thrown if unsuccessful API call</param>
        /// <exception cref="HttpRequestException"></exception>
        private async ValueTask<T> UnpackHttpResponse<T>(ValueTask<ApiResponse<T>> responseTask, string callingMethodName)
        {
            // Exceptions raised while sending or reading the response propagate unchanged. Only a
            // response whose Success flag is false is turned into the exception below.
            var response = await responseTask;

            if (!response.Success)
            {
                // The message prefixes the class and operation names. A failed lookup, for
                // example, reads "SignOffRequestsServiceOverHttp_GetRequestByIdAsync received
                // error in http response. ResponseCode: ..., msg: ...", with the server's code and
                // error text filled in.
                throw new HttpRequestException($"{nameof(SignOffRequestsServiceOverHttp)}_{callingMethodName} received error in http response. ResponseCode: {response.ResponseCode}, msg: {response.ErrorMessage}");
            }
            // The payload is handed back as deserialized, with no further checks.
            return response.Data;
        }

        /// <summary>
        /// Unpacks the API response and either returns the Data in the ApiResponse or throws an exception about the error that occured during the API call
        /// </summary>
        /// <param name="responseTask">ApiResponse returned from API call</param>
        /// <param name="callingMethodName">The name of the method to be added to the exception thrown if unsuccessful API call</param>
        /// <exception cref="HttpRequestException"></exception>
        private async ValueTask UnpackHttpResponse(ValueTask<ApiResponse> responseTask, string callingMethodName)
        {
            // This overload serves payload-free ApiResponse results. It throws under the same
            // condition and with the same message format as the generic version, and otherwise
            // simply completes.
            var response = await responseTask;

            if (!response.Success)
            {
                throw new HttpRequestException($"{nameof(SignOffRequestsServiceOverHttp)}_{callingMethodName} received error in http response. ResponseCode: {response.ResponseCode}, msg: {response.ErrorMessage}");
            }
        }

        #endregion Private methods
    }
}
