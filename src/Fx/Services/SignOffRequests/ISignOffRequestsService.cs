using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Language;
using Calrara.Fx.Models.Queries;
using Calrara.Workplace.Models.SignOffRequests;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calrara.Workplace.Fx.Services.SignOffRequests
{
    /// <summary>
    /// SignOffRequests services API.
    /// </summary>
    public interface ISignOffRequestsService
    {
        /// <summary>
        /// Looks up the users each request is addressed to, keyed by request id, so several
        /// requests can be resolved in one call.
        /// </summary>
        ValueTask<Dictionary<Guid, List<UserIdentity>>> GetRequestToUsersByRequestIdAsync(params Guid[] requestIds);

        ValueTask<ItemQueryResult<SignOffRequest>> GetRequestsAsync(SignOffRequestQuery query);

        /// <summary>
        /// Get request.
        /// </summary>
        /// <param name="requestId">The id of the request.</param>
        /// <returns>The request.</returns>
        ValueTask<SignOffRequest> GetRequestByIdAsync(Guid requestId);

        /// <summary>
        /// Records confirmations of request resources; when no identity is passed, the default of
        /// null leaves the choice of user to the implementation.
        /// </summary>
        ValueTask ConfirmResourceRequestsAsync(List<ConfirmSignOffRequestResource> requestResponses, UserIdentity userIdentity = null);

        /// <summary>
        /// Withdraws earlier confirmations and takes the same input shape and optional identity as
        /// the confirm call.
        /// </summary>
        ValueTask UnconfirmResourceRequestsAsync(List<ConfirmSignOffRequestResource> requestResponses, UserIdentity userIdentity = null);

        ValueTask<UserSignOffRequests> GetUnconfirmedRequestsForCurrentUserAsync();

        /// <summary>
        /// The flag chooses whether a request the current identity cannot see raises an exception
        /// rather than being returned some other way.
        /// </summary>
        ValueTask<SignOffRequest> GetRequestByIdForCurrentIdentityAsync(Guid requestId, bool enforceThrowException);

        ValueTask<SignOffRequestDetails> GetRequestDetailsAsync(Guid requestId);

        /// <summary>
        /// Add a request only if the provided entities exists.
        /// </summary>
        /// <param name="title">The title of the request.</param>
        /// <param name="description">The description of the request.</param>
        /// <param name="requestTo">The users the request is meant for.</param>
        /// <param name="resources">The resources for the request.</param>
        /// <param name="requestToEmails">The external users, which is not stored in the DB.</param>
        /// <param name="typeId">The type of the workflow.</param>
        /// <param name="enterpriseProperties">The enterprise properties related to the request.</param>
        /// <param name="signOffType">The type of the request.</param> 
        /// <param name="requestedBy">The users the requester, can be null.</param>
        /// <param name="scheduledAt">The time when the request will be triggered.</param>
        /// <param name="scheduledTimeZone">The timezone of the provided request.</param>
        /// <returns>The new request.</returns>
        ValueTask<SignOffRequest> AddRequestAsync(
                MultilingualString title,
                MultilingualString description,
                List<Identity> requestTo,
                List<SignOffResource> resources,
                List<string> requestToEmails,
                Guid typeId,
                Dictionary<string, JToken> enterpriseProperties,
                SignOffType signOffType = SignOffType.Workflow,
                List<Identity> requestedBy = null,
                DateTimeOffset? scheduledAt = null,
                string scheduledTimeZone = null);
        /// <summary>
        /// Works out and stores the users a request is meant for, including members of requested
        /// groups.
        /// </summary>
        ValueTask ProcessRequestUsersAsync(SignOffRequest request);

        /// <summary>
        /// Update an existing request.
        /// </summary>
        /// <param name="request">The request to update.</param>
        /// <param name="propertiesToUpdate">The properties to update.</param>
        /// <param name="enforceUpdate">Whether to enforce the update or not. Default false. If true, the closed parameter will be ignored.</param>
        /// <returns>The updated request.</returns>
        ValueTask<SignOffRequest> UpdateRequestAsync(SignOffRequest request, SignOffRequestUpdatableProperties propertiesToUpdate, bool enforceUpdate = false);

        /// <summary>
        /// Deletes the given request.
        /// </summary>
        ValueTask RemoveRequestAsync(SignOffRequest request);

        /// <summary>
        /// Returns the responses recorded for each request, keyed by request id, for any number of
        /// ids.
        /// </summary>
        ValueTask<Dictionary<Guid, List<SignOffRequestResponse>>> GetResponsesByRequestIdAsync(params Guid[] requestIds);

        /// <summary>
        /// Closes a request; force asks for it to be closed even when its state would otherwise
        /// stop that.
        /// </summary>
        ValueTask<SignOffRequest> CloseRequestAsync(SignOffRequest request, bool force = false);

        ValueTask<SignOffRequest> ReopenRequestAsync(SignOffRequest request);

        /// <summary>
        /// Sends the notification mail for a newly created request.
        /// </summary>
        ValueTask SendCreateMailAsync(SignOffRequest request);

        /// <summary>
        /// The close, reopen, completed and reminder mails all take the resource details to list in
        /// the message.
        /// </summary>
        ValueTask SendCloseMailAsync(SignOffRequest request, List<SignOffResourceDetail> resourceDetails);

        ValueTask SendReopenMailAsync(SignOffRequest request, List<SignOffResourceDetail> resourceDetails);

        ValueTask SendCompletedMailAsync(SignOffRequest request, List<SignOffResourceDetail> resourceDetails);

        ValueTask SendReminderMailAsync(SignOffRequest request, List<SignOffResourceDetail> resourceDetails);

        /// <summary>
        /// Groups each requested group with the users resolved from it for one request.
        /// </summary>
        ValueTask<Dictionary<GroupIdentity, List<UserIdentity>>> GetGroupSignOffUsersById(Guid requestId);
    }
}
