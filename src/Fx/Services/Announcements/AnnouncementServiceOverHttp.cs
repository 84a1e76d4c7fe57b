/*
 * Exposes announcements, announcement statuses, announcement types and per-user announcement
 * records by calling a remote workplace HTTP API and returning plain model objects. Each public
 * method passes its arguments to a matching method of the private nested client. That client
 * builds the route and query string, sends a GET, POST, PUT or DELETE through the injected
 * configured client, and reads the JSON body into an ApiResponse envelope. The public method then
 * gives that pending result to one of two UnpackHttpResponse overloads, which await it, throw
 * HttpRequestException when the envelope reports failure, and otherwise return the payload or
 * nothing. Several lookups replace a missing profile id with Guid.Empty first, so a profileId
 * query parameter is still sent.
 */
using Microsoft.Extensions.DependencyInjection;
using Calrara.Fx.Models.Shared;
using Calrara.Fx.Http.Common.RequestConfiguration;
using Calrara.Fx.Http.Preconfigured;
using Calrara.Fx.Http.Preconfigured.HttpClients;
using Calrara.Fx.Models.Extensions;
using Calrara.Workplace.Models.Announcements;
using Calrara.Workplace.Fx.Http.Preconfigured.Calrara;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Calrara.Workplace.Fx.Services.Announcements
{
    /// <summary>
    /// Implements IAnnouncementsService as a pure remote proxy with no caching or local validation:
    /// every call is one HTTP round trip, and failures surface as exceptions from the unpack
    /// helpers.
    /// </summary>
    internal class AnnouncementServiceOverHttp : IAnnouncementsService
    {

        /// <summary>
        /// Set once in the constructor and never replaced, so every call on an instance goes
        /// through the same nested client and the same injected configured client.
        /// </summary>
        private AnnouncementServiceHttpClient AnnouncementApiHttpClient { get; }

        public AnnouncementServiceOverHttp(IConfiguredHttpClient<WorkplaceServiceApi> httpClient)
        {
            // The injected client is wrapped rather than used directly, so route and query
            // building stay in the nested class and this class only turns envelopes into results
            // or exceptions.
            AnnouncementApiHttpClient = new AnnouncementServiceHttpClient(httpClient);
        }

        /// <summary>
        /// Adds a new announcement
        /// </summary>
        /// <param name="announcement"></param>
        /// <param name="profileId"></param>
        /// <returns></returns>
        public async ValueTask<Announcement> AddAnnouncement(Announcement announcement, Guid profileId)
        {
            // The caller's profileId is always sent as a query parameter.
            return await UnpackHttpResponse(AnnouncementApiHttpClient.AddAnnouncement(announcement, profileId), nameof(AddAnnouncement));
        }

        /// <summary>
        /// Posts the status with the caller's profile id as a query parameter and returns the
        /// status deserialized from the response envelope, not the instance that was passed in.
        /// </summary>
        public async ValueTask<AnnouncementStatus> AddAnnouncementStatus(AnnouncementStatus announcementStatus, Guid profileId)
        {
            return await UnpackHttpResponse(AnnouncementApiHttpClient.AddAnnouncementStatus(announcementStatus, profileId), nameof(AddAnnouncementStatus));
        }

        /// <summary>
        /// Same flow as AddAnnouncementStatus, but the body is posted to the type route.
        /// </summary>
        public async ValueTask<AnnouncementType> AddAnnouncementType(AnnouncementType announcementType, Guid profileId)
        {
            return await UnpackHttpResponse(AnnouncementApiHttpClient.AddAnnouncementType(announcementType, profileId), nameof(AddAnnouncementType));
        }

        /// <summary>
        /// Gets a announcement by it´s id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="profileId"></param>
        /// <returns></returns>
        public async ValueTask<Announcement> GetAnnouncement(Guid id, Guid? profileId = null)
        {
            // Unlike the status and type lookups, a null profileId is passed through unchanged,
            // and the nested client then builds no profileId query parameter for this request.
            return await UnpackHttpResponse(AnnouncementApiHttpClient.GetAnnouncement(id, profileId), nameof(GetAnnouncement));
        }

        public async ValueTask<AnnouncementFormPopulation> GetAnnouncementFormPopulation(Guid? id, Guid? businessProfileId = null)
        {
            // The nested client takes a non-nullable Guid here, so a missing businessProfileId
            // becomes Guid.Empty, while id stays nullable and goes into the route.
            var profileId = businessProfileId ?? Guid.Empty;

            return await UnpackHttpResponse(AnnouncementApiHttpClient.GetAnnouncementFormPopulation(id, profileId), nameof(GetAnnouncementFormPopulation));
        }
        /// <summary>
        /// Gets all announcements
        /// </summary>
        /// <returns></returns>
        public async ValueTask<IList<Announcement>> GetAllAnnouncements()
        {
            // No query parameters are sent, and the list returned is whatever the envelope's Data
            // holds.
            return await UnpackHttpResponse(AnnouncementApiHttpClient.GetAllAnnouncements(), nameof(GetAllAnnouncements));
        }


        public async ValueTask<IList<Announcement>> GetAnnouncementsByCondition(Guid businessProfileId, AnnouncementPriorities? priority, bool getOnlyActive = false, bool includeTenant = false)
        {
            // Forwards to the nested GetAnnouncementsByCondition, which queries the getbycondition
            // route, and not to GetAllAnnouncementsByCondition, which uses getbycondition/all.
            return await UnpackHttpResponse(AnnouncementApiHttpClient.GetAnnouncementsByCondition(businessProfileId, priority, getOnlyActive, includeTenant), nameof(GetAnnouncementsByCondition));
        }

        public async ValueTask<IList<Announcement>> GetAnnouncementsByModifiedAt(DateTimeOffset? modifiedAt, Guid? businessProfileId = null)
        {
            // Both arguments stay nullable here, and the nested client decides which query keys to
            // include.
            return await UnpackHttpResponse(AnnouncementApiHttpClient.GetAnnouncementsByModifiedAt(modifiedAt, businessProfileId), nameof(GetAnnouncementsByModifiedAt));
        }

        public async ValueTask<IList<AnnouncementStatus>> GetAnnouncementStatuses(Guid? businessProfileId)
        {
            // A null businessProfileId is sent as Guid.Empty, so the profileId key is always
            // present on the status list request.
            var profileId = businessProfileId ?? Guid.Empty;
            return await UnpackHttpResponse(AnnouncementApiHttpClient.GetAllAnnouncementStatus(profileId), nameof(GetAnnouncementStatuses));
        }

        public async ValueTask<AnnouncementStatus> GetAnnouncementStatusById(Guid id, Guid? profileId = null)
        {
            // Rewriting the parameter means profileId.Value on the next line cannot throw
            // InvalidOperationException; for example, a call with only an id sends profileId as
            // Guid.Empty.
            profileId = profileId is null ? Guid.Empty : profileId;
            return await UnpackHttpResponse(AnnouncementApiHttpClient.GetAnnouncementStatus(id, profileId.Value), nameof(GetAnnouncementStatusById));
        }

        public async ValueTask<AnnouncementType> GetAnnouncementTypeById(Guid id, Guid? profileId = null)
        {
            // Same null-to-Guid.Empty rewrite as GetAnnouncementStatusById, so .Value is safe to
            // read below.
            profileId = profileId is null ? Guid.Empty : profileId;
            return await UnpackHttpResponse(AnnouncementApiHttpClient.GetAnnouncementType(id, profileId.Value), nameof(GetAnnouncementTypeById));
        }

        public async ValueTask<IList<AnnouncementType>> GetAnnouncementTypes(Guid? businessProfileId)
        {
            // Same substitution as GetAnnouncementStatuses, so type lists are always requested
            // with a profileId key.
            var profileId = businessProfileId ?? Guid.Empty;
            return await UnpackHttpResponse(AnnouncementApiHttpClient.GetAllAnnouncementTypes(profileId), nameof(GetAnnouncementTypes));
        }

        /// <summary>
        /// Removes the announcement
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async ValueTask RemoveAnnouncement(Guid id)
        {
            // Uses the payload-less unpack overload: nothing is returned, and the caller knows the
            // delete succeeded only because no exception was thrown.
            await UnpackHttpResponse(AnnouncementApiHttpClient.RemoveAnnouncement(id), nameof(RemoveAnnouncement));
        }

        public async ValueTask RemoveAnnouncementStatus(Guid id)
        {
            await UnpackHttpResponse(AnnouncementApiHttpClient.RemoveAnnouncementStatus(id), nameof(RemoveAnnouncementStatus));
        }

        public async ValueTask RemoveAnnouncementType(Guid id)
        {
            await UnpackHttpResponse(AnnouncementApiHttpClient.RemoveAnnouncementType(id), nameof(RemoveAnnouncementType));
        }

        /// <summary>
        /// Update the announcement
        /// </summary>
        /// <param name="announcement"></param>
        /// <param name="profileId"></param>
        /// <returns></returns>
        public async ValueTask UpdateAnnouncement(Announcement announcement, Guid profileId)
        {
            // The PUT carries profileId as a query parameter, unlike the status and type updates,
            // which send only the body.
            await UnpackHttpResponse(AnnouncementApiHttpClient.UpdateAnnouncement(announcement, profileId), nameof(UpdateAnnouncement));
        }

        public async ValueTask UpdateAnnouncementStatus(AnnouncementStatus announcementStatus)
        {
            // No profile id is involved, and a failed envelope throws just as it does for the
            // other updates.
            await UnpackHttpResponse(AnnouncementApiHttpClient.UpdateAnnouncementStatus(announcementStatus), nameof(UpdateAnnouncementStatus));
        }
        public async ValueTask<IList<UserAnnouncement>> AddNewUserAnnouncement(UserAnnouncementRequest userAnnouncementRequest)
        {
            // Returns the user announcement records the server created for the request; an
            // envelope with Success false throws before any list is returned.
            return await UnpackHttpResponse(AnnouncementApiHttpClient.AddNewUserAnnouncement(userAnnouncementRequest), nameof(AddNewUserAnnouncement));

        }
        public async ValueTask<IList<UserAnnouncement>> GetUserAnnouncements(Guid announcementId)
        {
            // The announcement id is a route segment, and no query parameters are added.
            return await UnpackHttpResponse(AnnouncementApiHttpClient.GetUserAnnouncements(announcementId), nameof(GetUserAnnouncements));
        }

        public async ValueTask<IList<UserAnnouncement>> ValidateUserAnnouncements(UserAnnouncementRequest userAnnouncementRequest)
        {
            // Posts the same request type as AddNewUserAnnouncement but to the validation route,
            // and unpacks the same list shape.
            return await UnpackHttpResponse(AnnouncementApiHttpClient.ValidateUserAnnouncements(userAnnouncementRequest), nameof(ValidateUserAnnouncements));
        }

        public async ValueTask UpdateAnnouncementType(AnnouncementType announcementType)
        {
            // Payload-less PUT of the type body, with failure reported only through the thrown
            // exception.
            await UnpackHttpResponse(AnnouncementApiHttpClient.UpdateAnnouncementType(announcementType), nameof(UpdateAnnouncementType));
        }

        /// <summary>
        /// Success is decided only by the envelope's Success flag, not by the HTTP status code,
        /// because the nested client parses the body without looking at the status. The ValueTask
        /// is awaited exactly once here, since a ValueTask may be awaited only once, and so each
        /// caller passes a freshly started call.
        /// </summary>
        private async ValueTask<T> UnpackHttpResponse<T>(ValueTask<ApiResponse<T>> responseTask, string callingMethodName)
        {
            var response = await responseTask;
            if (!response.Success)
            {
                // The class and method names are joined with an underscore; for example, a failed
                // GetAnnouncement call produces a message starting
                // "AnnouncementServiceOverHttp_GetAnnouncement received error in http response",
                // followed by the envelope's code and error text.
                throw new HttpRequestException($"{nameof(AnnouncementServiceOverHttp)}_{callingMethodName} received error in http response. ResponseCode: {response.ResponseCode}, msg: {response.ErrorMessage}");
            }

            // On success, Data is returned as received, with no further checks.
            return response.Data;
        }


        /// <summary>
        /// Overload for envelopes that carry no payload. It follows the same failure rule and
        /// message format but returns nothing on success, which is why the remove and update
        /// methods use it.
        /// </summary>
        private async ValueTask UnpackHttpResponse(ValueTask<ApiResponse> responseTask, string callingMethodName)
        {
            var response = await responseTask;
            if (!response.Success)
            {
                throw new HttpRequestException($"{nameof(AnnouncementServiceOverHttp)}_{callingMethodName} received error in http response. ResponseCode: {response.ResponseCode}, msg: {response.ErrorMessage}");
            }
        }
        /// <summary>
        /// Maps each contract operation to one HTTP verb and a route under api/announcements, adds
        /// query parameters where the operation needs them, and parses the response body as JSON
        /// into an ApiResponse envelope that it returns unchanged.
        /// </summary>
        private class AnnouncementServiceHttpClient : HttpContract.Announcements.Interface
        {
            /// <summary>
            /// The injected configured client; most requests chain AddQueryParameters on it before
            /// sending.
            /// </summary>
            private IConfiguredHttpClient<WorkplaceServiceApi> WorkplaceHttpClient { get; }

            public AnnouncementServiceHttpClient(IConfiguredHttpClient<WorkplaceServiceApi> httpClientServiceFactory)
            {
                WorkplaceHttpClient = httpClientServiceFactory;
            }

            public async ValueTask<ApiResponse<Announcement>> AddAnnouncement(Announcement announcement, Guid profileId)
            {
                // Guid.ToString() gives the standard hyphenated 36-character form, which is the
                // text placed in the profileId parameter.
                var httpResponse = await WorkplaceHttpClient.AddQueryParameters("profileId", profileId.ToString())
                                                           .PostAsJsonAsync($"api/announcements", announcement);
                // The body is read as an envelope whatever the HTTP status, so error details reach
                // the caller only through the envelope's fields.
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<Announcement>>();

            }
            public async ValueTask<ApiResponse<AnnouncementStatus>> AddAnnouncementStatus(AnnouncementStatus announcementStatus, Guid profileId)
            {
                var httpResponse = await WorkplaceHttpClient.AddQueryParameters("profileId", profileId.ToString())
                                                           .PostAsJsonAsync($"api/announcements/Status", announcementStatus);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<AnnouncementStatus>>();

            }
            public async ValueTask<ApiResponse<AnnouncementType>> AddAnnouncementType(AnnouncementType announcementType, Guid profileId)
            {
                var httpResponse = await WorkplaceHttpClient.AddQueryParameters("profileId", profileId.ToString())
                                                           .PostAsJsonAsync($"api/announcements/type", announcementType);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<AnnouncementType>>();

            }

            public async ValueTask<ApiResponse<Announcement>> AddTenantAnnouncement(Announcement announcement)
            {
                // The tenant variant posts to api/announcements/Tenant with no profileId
                // parameter.
                var httpResponse = await WorkplaceHttpClient.PostAsJsonAsync($"api/announcements/Tenant", announcement);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<Announcement>>();
            }

            public async ValueTask<ApiResponse<AnnouncementStatus>> AddTenantAnnouncementStatus(AnnouncementStatus announcementStatus)
            {
                var httpResponse = await WorkplaceHttpClient.PostAsJsonAsync($"api/announcements/Status/Tenant", announcementStatus);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<AnnouncementStatus>>();
            }

            public async ValueTask<ApiResponse<AnnouncementType>> AddTenantAnnouncementType(AnnouncementType announcementType)
            {
                var httpResponse = await WorkplaceHttpClient.PostAsJsonAsync($"api/announcements/type/tenant", announcementType);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<AnnouncementType>>();
            }

            public async ValueTask<ApiResponse<IList<Announcement>>> GetAllAnnouncements()
            {
                // Plain GET with no query string.
                var httpResponse = await WorkplaceHttpClient.GetAsync("api/announcements");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<IList<Announcement>>>();
            }

            public async ValueTask<ApiResponse<IList<Announcement>>> GetAllAnnouncementsByCondition(
                Guid profileId,
                AnnouncementPriorities? priority = null,
                bool getOnlyActive = false,
                bool includeTenant = false)
            {

                // bool.ToString() yields "True" or "False", so getOnlyActive true and
                // includeTenant false send the values True and False for those keys; profileId and
                // both flags are always present.
                var queryParam = new HttpRequestConfigurationQueryParameters
                {
                    { "profileId", profileId.ToString() },
                    {"getOnlyActive" , getOnlyActive.ToString() } ,
                    {"includeTenant" , includeTenant.ToString() }
                };

                // Priority is added only when given, as the enum's underlying integer: a member
                // whose value is 2 is sent as "2", not as its name.
                if (priority is not null)
                    queryParam.Add("priority", ((int)priority).ToString());

                // Same query as GetAnnouncementsByCondition, but sent to the getbycondition/all
                // route.
                var httpResponse = await WorkplaceHttpClient.AddQueryParameters(queryParam).GetAsync("api/announcements/getbycondition/all");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<IList<Announcement>>>();
            }
            public async ValueTask<ApiResponse<IList<Announcement>>> GetAnnouncementsByModifiedAt(DateTimeOffset? modifiedAt,Guid? profileId = null)
            {
                // The "o" round-trip format keeps fractional seconds and the UTC offset; a null
                // modifiedAt becomes an empty string, so the modifiedAt key is always sent.
                var queryParam = new HttpRequestConfigurationQueryParameters
                {
                    { "modifiedAt", modifiedAt?.ToString("o") ?? string.Empty }

                };
                // The profileId key is added only when a value is supplied, so a null profile id
                // sends modifiedAt alone.
                if(profileId != null)
                {
                    // On a non-null Nullable<Guid>, ToString() gives the same text as the Guid
                    // itself.
                    queryParam.Add("profileId", profileId.ToString());
                }

                var httpResponse = await WorkplaceHttpClient.AddQueryParameters(queryParam)
                                                            .GetAsync("api/announcements/bymodifiedat");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<IList<Announcement>>>();
            }

            public async ValueTask<ApiResponse<IList<AnnouncementStatus>>> GetAllAnnouncementStatus(Guid profileId)
            {

                // The profileId is required here, because the outer method has already replaced
                // null with Guid.Empty.
                var httpResponse = await WorkplaceHttpClient.AddQueryParameters("profileId", profileId.ToString()).GetAsync("api/announcements/Status");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<IList<AnnouncementStatus>>>();
            }

            public async ValueTask<ApiResponse<IList<AnnouncementType>>> GetAllAnnouncementTypes(Guid profileId)
            {

                var httpResponse = await WorkplaceHttpClient.AddQueryParameters("profileId", profileId.ToString()).GetAsync("api/announcements/type");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<IList<AnnouncementType>>>();
            }

            public async ValueTask<ApiResponse<Announcement>> GetAnnouncement(Guid id, Guid? profileId = null)
            {
                // Stays null when no profileId is given, and is passed to AddQueryParameters as it
                // stands.
                HttpRequestConfigurationQueryParameters? queryParameters = null;

                if (profileId != null)
                {
                    queryParameters = new HttpRequestConfigurationQueryParameters
                    {
                        {"profileId" , profileId.ToString() }
                    };
                }
                // The id is placed directly in the route as a path segment.
                var httpResponse = await WorkplaceHttpClient.AddQueryParameters(queryParameters).GetAsync($"api/announcements/{id}");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<Announcement>>();
            }

            public async ValueTask<ApiResponse<AnnouncementFormPopulation>> GetAnnouncementFormPopulation(Guid? id, Guid profileId)
            {
                // A null id is interpolated as an empty string, so the route ends at
                // formpopulation/ with no id segment, while profileId is always in the query.
                var httpResponse = await WorkplaceHttpClient.AddQueryParameters("profileId", profileId.ToString())
                                                            .GetAsync($"api/announcements/formpopulation/{id}");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<AnnouncementFormPopulation>>();
            }

            public async ValueTask<ApiResponse<IList<Announcement>>> GetAnnouncementsByCondition(
                Guid profileId,
                AnnouncementPriorities? priority = null,
                bool getOnlyActive = false,
                bool includeTenant = false)
            {

                // Builds the same keys and values as GetAllAnnouncementsByCondition; only the
                // target route below differs.
                var queryParam = new HttpRequestConfigurationQueryParameters
                {
                    { "profileId", profileId.ToString() },
                    {"getOnlyActive" , getOnlyActive.ToString() } ,
                    {"includeTenant" , includeTenant.ToString() }
                };

                if (priority is not null)
                    queryParam.Add("priority", ((int)priority).ToString());


                // The getbycondition route, without the all suffix.
                var httpResponse = await WorkplaceHttpClient.AddQueryParameters(queryParam).GetAsync("api/announcements/getbycondition");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<IList<Announcement>>>();
            }

            public async ValueTask<ApiResponse<AnnouncementStatus>> GetAnnouncementStatus(Guid id, Guid profileId)
            {

                // The status id goes in the route, and profileId goes in the query.
                var httpResponse = await WorkplaceHttpClient.AddQueryParameters("profileId", profileId.ToString()).GetAsync($"api/announcements/Status/{id}");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<AnnouncementStatus>>();
            }

            public async ValueTask<ApiResponse<AnnouncementType>> GetAnnouncementType(Guid id, Guid profileId)
            {

                // Mirrors GetAnnouncementStatus with the type route.
                var httpResponse = await WorkplaceHttpClient.AddQueryParameters("profileId", profileId.ToString()).GetAsync($"api/announcements/type/{id}");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<AnnouncementType>>();
            }

            public async ValueTask<ApiResponse> RemoveAnnouncement(Guid id)
            {
                // DELETE with the id in the route, no query parameters and no body.
                var httpResponse = await WorkplaceHttpClient.DeleteAsync($"api/announcements/{id}");
                // Parsed as the payload-less envelope, which the outer class checks only for
                // Success.
                return await httpResponse.Content
                    .ReadAsJsonAsync<ApiResponse>();
            }
            public async ValueTask<ApiResponse> RemoveAnnouncementStatus(Guid id)
            {
                var httpResponse = await WorkplaceHttpClient.DeleteAsync($"api/announcements/Status/{id}");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse>();
            }

            public async ValueTask<ApiResponse> RemoveAnnouncementType(Guid id)
            {
                var httpResponse = await WorkplaceHttpClient.DeleteAsync($"api/announcements/type/{id}");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse>();
            }

            public async ValueTask<ApiResponse> UpdateAnnouncement(Announcement announcement, Guid profileId)
            {
                // PUT to the collection route: the announcement body identifies what to update,
                // and profileId rides in the query.
                var httpResponse = await WorkplaceHttpClient.AddQueryParameters("profileId", profileId.ToString()).PutAsJsonAsync($"api/announcements", announcement);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse>();
            }

            public async ValueTask<ApiResponse> UpdateAnnouncementStatus(AnnouncementStatus announcementStatus)
            {
                // PUT of the status body alone, with no profileId, matching the outer
                // UpdateAnnouncementStatus signature.
                var httpResponse = await WorkplaceHttpClient.PutAsJsonAsync($"api/announcements/Status", announcementStatus);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse>();
            }

            public async ValueTask<ApiResponse> UpdateAnnouncementType(AnnouncementType announcementType)
            {
                var httpResponse = await WorkplaceHttpClient.PutAsJsonAsync($"api/announcements/type", announcementType);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse>();
            }

            public async ValueTask<ApiResponse> UpdateTenantAnnouncement(Announcement announcement)
            {
                // Tenant update: PUT to the Tenant sub-route with no query parameters.
                var httpResponse = await WorkplaceHttpClient.PutAsJsonAsync($"api/announcements/Tenant", announcement);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse>();
            }

            public async ValueTask<ApiResponse> UpdateTenantAnnouncementStatus(AnnouncementStatus announcementStatus)
            {
                var httpResponse = await WorkplaceHttpClient.PutAsJsonAsync($"api/announcements/Status/Tenant", announcementStatus);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse>();
            }

            public async ValueTask<ApiResponse> UpdateTenantAnnouncementType(AnnouncementType announcementType)
            {
                var httpResponse = await WorkplaceHttpClient.PutAsJsonAsync($"api/announcements/type/tenant", announcementType);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse>();
            }
            public async ValueTask<ApiResponse<IList<UserAnnouncement>>> AddNewUserAnnouncement(UserAnnouncementRequest userAnnouncementRequest)
            {
                // POST of the request object to the userannouncement route; the reply envelope
                // holds the resulting records as a list.
                var httpResponse = await WorkplaceHttpClient.PostAsJsonAsync($"api/announcements/userannouncement", userAnnouncementRequest);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<IList<UserAnnouncement>>>();
            }
            public async ValueTask<ApiResponse<IList<UserAnnouncement>>> GetUserAnnouncements(Guid announcementId)
            {
                // The announcement id sits in the middle of the route, before the userannouncement
                // segment.
                var httpResponse = await WorkplaceHttpClient.GetAsync($"api/announcements/{announcementId}/userannouncement");
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<IList<UserAnnouncement>>>();
            }
            /// <summary>
            /// validate annoucenement and its target.
            /// </summary>
            /// <param name="userAnnouncementRequest"></param>
            /// <returns></returns>
            public async ValueTask<ApiResponse<IList<UserAnnouncement>>> ValidateUserAnnouncements(UserAnnouncementRequest userAnnouncementRequest)
            {
                // Posts to the validation sub-route, and the envelope carries the same user
                // announcement list shape as the add call.
                var httpResponse = await WorkplaceHttpClient.PostAsJsonAsync($"api/announcements/userannouncement/validation", userAnnouncementRequest);
                return await httpResponse.Content.ReadAsJsonAsync<ApiResponse<IList<UserAnnouncement>>>();
            }
        }
    }
}
