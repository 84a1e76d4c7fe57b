/*
 * Holds the shared HTTP contract for the analytics, announcements, forms and sign-off features:
 * route path constants, plus interfaces whose calls wrap each result in ApiResponse. Routes are
 * const strings, so they can appear in attribute arguments and be combined at compile time. Some
 * are built from BaseRoute by concatenation or constant interpolation, while others spell the full
 * path out literally. The interfaces largely mirror the service interfaces, using ApiResponse<T>
 * where the service returns a value and plain ApiResponse where it returns none. Path placeholders
 * such as {id} stay in the strings as literal tokens.
 */
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Queries;
using Calrara.Fx.Models.Shared;
using Calrara.Workplace.Models.Analytics;
using Calrara.Workplace.Models.Announcements;
using Calrara.Workplace.Models.Forms;
using Calrara.Workplace.Models.Forms.Query;
using Calrara.Workplace.Models.Forms.Statistics;
using Calrara.Workplace.Models.SignOffRequests;

namespace Calrara.Workplace.Fx.Services;

public static class HttpContract
{
    /// <summary>
    /// Analytics contract: an admin route set, a general route set, and two call shapes for the
    /// same two page-statistics operations.
    /// </summary>
    public static class AnalyticsStatistics
    {
        /// <summary>
        /// Every admin route repeats the text of BaseRoute literally instead of building on it, so
        /// editing BaseRoute changes none of the other admin paths.
        /// </summary>
        public static class AdminRoutes
        {
            public const string BaseRoute = "api/analytics/administration";
            public const string GetSettings = "api/analytics/administration/settings";
            public const string EnableAnalytics = "api/analytics/administration/enableanalytics";
            public const string DisableAnalytics = "api/analytics/administration/disableanalytics";
            public const string GetScopesInfo = "api/analytics/administration/scopesinfo";
            public const string AddDimension = "api/analytics/administration/dimensions";
            public const string SaveMappings = "api/analytics/administration/mappings";
            public const string SetReaders = "api/analytics/administration/setreaders";
            public const string SetTenantAdmins = "api/analytics/administration/settenantadmins";
        }

        /// <summary>
        /// Takes one request object per call, while IInterface below passes the same data as loose
        /// parameters; both return the same ApiResponse-wrapped dictionaries.
        /// </summary>
        public interface IControllerInterface
        {
            Task<ApiResponse<Dictionary<string, AnalyticsPageStatistic>>> GetPageStatsAsync(AnalyticsPageStatisticsRequest request);
            Task<ApiResponse<Dictionary<int, AnalyticsPageRangeStatistic>>> GetPagesStatsAsync(AnalyticsPagesStatisticsRequest request);
        }

        /// <summary>
        /// Parameters match IAnalyticsService one for one, including order: GetPageStatsAsync takes
        /// segments before eventAction, while GetPagesStatsAsync takes eventAction before segments.
        /// </summary>
        public interface IInterface
        {
            Task<ApiResponse<Dictionary<string, AnalyticsPageStatistic>>> GetPageStatsAsync(Guid profileId, int pageId, DateOnly fromDate, DateOnly toDate, Dictionary<string, string> segments, string eventAction);
            Task<ApiResponse<Dictionary<int, AnalyticsPageRangeStatistic>>> GetPagesStatsAsync(Guid profileId, DateOnly fromDate, DateOnly toDate, string eventAction, Dictionary<string, string> segments, AnalyticsFilter analyticsFilter);
        }

        /// <summary>
        /// As with AdminRoutes, each path is written out in full rather than derived from
        /// BaseRoute.
        /// </summary>
        public static class Routes
        {
            public const string BaseRoute = "api/analytics";
            /// <summary>
            /// This path and GetPagesStats differ only by the trailing s: api/analytics/stats/page
            /// versus api/analytics/stats/pages.
            /// </summary>
            public const string GetPageStats = "api/analytics/stats/page";
            public const string GetPagesStats = "api/analytics/stats/pages";
            public const string GetDimensions = "api/analytics/dimensions";
            public const string GetMappings = "api/analytics/mappings";
            public const string GetSettings = "api/analytics/settings";
            public const string GetToken = "api/analytics/token";
            public const string GetWidgets = "api/analytics/widgets";
            public const string GetSitesWithAtLeastViewAccess = "api/analytics/siteswithatleastviewaccess";
        }
    }

    /// <summary>
    /// Announcements contract: every Interface method has a Routes constant of the same name.
    /// </summary>
    public static class Announcements
    {
        /// <summary>
        /// Each add and update has a Tenant twin that drops the profileId argument; the type and
        /// status updates take no profileId in either form. The type and status lookups here
        /// require a profileId, whereas the service accepts null.
        /// </summary>
        public interface Interface
        {
            /// <summary>
            /// profileId is required here, while the matching service method takes a nullable,
            /// optional business profile id.
            /// </summary>
            ValueTask<ApiResponse<AnnouncementFormPopulation>> GetAnnouncementFormPopulation(Guid? id, Guid profileId);
            ValueTask<ApiResponse<IList<Announcement>>> GetAllAnnouncements();
            ValueTask<ApiResponse<IList<Announcement>>> GetAllAnnouncementsByCondition(Guid profileId, AnnouncementPriorities? priority = default, bool getOnlyActive = false, bool includeTenant = false);
            /// <summary>
            /// Same parameters and defaults as GetAllAnnouncementsByCondition above; the two differ
            /// only by route, where the All variant adds /all.
            /// </summary>
            ValueTask<ApiResponse<IList<Announcement>>> GetAnnouncementsByCondition(Guid profileId, AnnouncementPriorities? priority = default, bool getOnlyActive = false, bool includeTenant = false);
            ValueTask<ApiResponse<IList<Announcement>>> GetAnnouncementsByModifiedAt(DateTimeOffset? modifiedAt, Guid? profileId = default);
            ValueTask<ApiResponse<Announcement>> GetAnnouncement(Guid id, Guid? profileId = default);
            ValueTask<ApiResponse<Announcement>> AddAnnouncement(Announcement announcement, Guid profileId);
            ValueTask<ApiResponse<Announcement>> AddTenantAnnouncement(Announcement announcement);
            ValueTask<ApiResponse> UpdateAnnouncement(Announcement announcement, Guid profileId);
            ValueTask<ApiResponse> UpdateTenantAnnouncement(Announcement announcement);
            ValueTask<ApiResponse> RemoveAnnouncement(Guid id);
            ValueTask<ApiResponse<AnnouncementType>> GetAnnouncementType(Guid id, Guid profileId);
            ValueTask<ApiResponse<IList<AnnouncementType>>> GetAllAnnouncementTypes(Guid profileId);
            ValueTask<ApiResponse<AnnouncementType>> AddAnnouncementType(AnnouncementType announcementType, Guid profileId);
            ValueTask<ApiResponse<AnnouncementType>> AddTenantAnnouncementType(AnnouncementType announcementType);
            ValueTask<ApiResponse> UpdateAnnouncementType(AnnouncementType announcementType);
            ValueTask<ApiResponse> UpdateTenantAnnouncementType(AnnouncementType announcementType);
            ValueTask<ApiResponse> RemoveAnnouncementType(Guid id);
            ValueTask<ApiResponse<AnnouncementStatus>> GetAnnouncementStatus(Guid id, Guid profileId);
            ValueTask<ApiResponse<IList<AnnouncementStatus>>> GetAllAnnouncementStatus(Guid profileId);
            ValueTask<ApiResponse<AnnouncementStatus>> AddAnnouncementStatus(AnnouncementStatus announcementStatus, Guid profileId);
            ValueTask<ApiResponse<AnnouncementStatus>> AddTenantAnnouncementStatus(AnnouncementStatus announcementStatus);
            ValueTask<ApiResponse> UpdateAnnouncementStatus(AnnouncementStatus announcementStatus);
            ValueTask<ApiResponse> UpdateTenantAnnouncementStatus(AnnouncementStatus announcementStatus);
            ValueTask<ApiResponse> RemoveAnnouncementStatus(Guid id);
            ValueTask<ApiResponse<IList<UserAnnouncement>>> AddNewUserAnnouncement(UserAnnouncementRequest userAnnouncementRequest);
            ValueTask<ApiResponse<IList<UserAnnouncement>>> GetUserAnnouncements(Guid announcementId);
            ValueTask<ApiResponse<IList<UserAnnouncement>>> ValidateUserAnnouncements(UserAnnouncementRequest userAnnouncementRequest);
        }

        /// <summary>
        /// Several operations share one path. GetAllAnnouncements, GetAnnouncement,
        /// AddAnnouncement, UpdateAnnouncement, RemoveAnnouncement and GetUserAnnouncements all
        /// equal api/announcements, so the path text alone does not tell them apart.
        /// </summary>
        public static class Routes
        {
            public const string BaseRoute = "api/announcements";
            public const string GetAnnouncementFormPopulation = BaseRoute + "/formpopulation";
            public const string GetAllAnnouncements = BaseRoute;
            /// <summary>
            /// Constant interpolation compiles here because BaseRoute is itself a const string. The
            /// value is api/announcements/getbycondition/all, one segment longer than
            /// GetAnnouncementsByCondition.
            /// </summary>
            public const string GetAllAnnouncementsByCondition = $"{BaseRoute}/getbycondition/all";
            public const string GetAnnouncementsByModifiedAt = BaseRoute + "/bymodifiedat";
            public const string GetAnnouncementsByCondition = $"{BaseRoute}/getbycondition";
            public const string GetAnnouncement = BaseRoute;
            public const string AddAnnouncement = BaseRoute;
            /// <summary>
            /// Tenant routes append /Tenant with a capital T, giving api/announcements/Tenant for
            /// both the add and the update.
            /// </summary>
            public const string AddTenantAnnouncement = BaseRoute + "/Tenant";
            public const string UpdateAnnouncement = BaseRoute;
            public const string UpdateTenantAnnouncement = BaseRoute + "/Tenant";
            public const string RemoveAnnouncement = BaseRoute;
            /// <summary>
            /// The type routes chain from this constant rather than from BaseRoute, so changing it
            /// moves the whole group. List, add, update and remove all equal
            /// api/announcements/type.
            /// </summary>
            public const string GetAnnouncementType = BaseRoute + "/type";
            public const string GetAllAnnouncementTypes = GetAnnouncementType;
            public const string AddAnnouncementType = GetAnnouncementType;
            /// <summary>
            /// This one is lower-case, api/announcements/type/tenant, whereas the announcement and
            /// status tenant routes use /Tenant.
            /// </summary>
            public const string AddTenantAnnouncementType = GetAnnouncementType + "/tenant";
            public const string UpdateAnnouncementType = GetAnnouncementType;
            public const string UpdateTenantAnnouncementType = GetAnnouncementType + "/tenant";
            public const string RemoveAnnouncementType = GetAnnouncementType;
            /// <summary>
            /// Status routes follow the type pattern but with capitalised segments, giving
            /// api/announcements/Status and api/announcements/Status/Tenant.
            /// </summary>
            public const string GetAnnouncementStatus = BaseRoute + "/Status";
            public const string GetAllAnnouncementStatus = GetAnnouncementStatus;
            public const string AddAnnouncementStatus = GetAnnouncementStatus;
            public const string AddTenantAnnouncementStatus = GetAnnouncementStatus + "/Tenant";
            public const string UpdateAnnouncementStatus = GetAnnouncementStatus;
            public const string UpdateTenantAnnouncementStatus = GetAnnouncementStatus + "/Tenant";
            public const string RemoveAnnouncementStatus = GetAnnouncementStatus;
            /// <summary>
            /// ValidateUserAnnouncements extends this path with /validation, while
            /// GetUserAnnouncements sits on the bare BaseRoute.
            /// </summary>
            public const string AddNewUserAnnouncement = BaseRoute + "/userannouncement";
            public const string GetUserAnnouncements = BaseRoute;
            public const string ValidateUserAnnouncements = BaseRoute + "/userannouncement/validation";
        }
    }
    
    /// <summary>
    /// Forms contract: the interface mirrors IFormService with ApiResponse wrapping, and the routes
    /// keep {formId} and {questionId} as literal tokens.
    /// </summary>
    public static class Forms
    {
        public interface Interface
        {
            ValueTask<ApiResponse<Submission>> SubmitFormAsync(SubmittedForm form, bool saveForLater);
            ValueTask<ApiResponse<FormQueryResult>> QueryFormRollupAsync(FormQuery formQuery);
            ValueTask<ApiResponse<List<Submission>>> GetSubmissionAsync(int formId);
            ValueTask<ApiResponse<ChoiceQuestionStatistic>> GetChoiceQuestionStatisticAsync(int formId, Guid questionId);
        }

        public static class Routes
        {
            public const string BaseRoute = "api/forms";
            public const string QueryFormRollup = BaseRoute + "/query/rollup";
            /// <summary>
            /// The placeholders are typed as literal text rather than taken from Parameters, so
            /// nothing ties them to Parameters.FormId or Parameters.QuestionId. For form 7,
            /// replacing {formId} gives api/forms/7/submissions/choicestatistic/{questionId}.
            /// </summary>
            public const string GetChoiceQuestionStatistic = BaseRoute + "/{formId}/submissions/choicestatistic/{questionId}";
            public const string GetMySubmission = BaseRoute + "/{formId}/submissions/me";
            public const string Submit = BaseRoute + "/submit";

            /// <summary>
            /// Holds the same token text that appears in the routes above, so code can find those
            /// tokens through these constants.
            /// </summary>
            public static class Parameters
            {
                public const string FormId = "{formId}";
                public const string QuestionId = "{questionId}";
                /// <summary>
                /// Unlike the other two, this has no braces and appears in none of the Forms
                /// routes, so it is a plain name rather than a path token.
                /// </summary>
                public const string SaveForLater = "saveForLater";
            }
        }
    }

    /// <summary>
    /// Declares a single interface with one call, which takes a ResourceResolver and returns
    /// SignOffResourceDetail values keyed by string.
    /// </summary>
    public static class SignOffRequestResourceResolver
    {
        public interface IControllerInterface
        {
            ValueTask<ApiResponse<Dictionary<string, SignOffResourceDetail>>> ResolveResourceData(ResourceResolver resourceResolver);
        }
    }

    public static class SignOffRequests
    {
        public interface Interface
        {
            ValueTask<ApiResponse<ItemQueryResult<SignOffRequest>>> GetRequestsAsync(SignOffRequestQuery query);
            ValueTask<ApiResponse<SignOffRequest>> GetRequestByIdAsync(Guid id);
            /// <summary>
            /// params lets callers pass any number of ids, including none, in which case the array
            /// is empty. The result is keyed by Guid.
            /// </summary>
            ValueTask<ApiResponse<Dictionary<Guid, List<UserIdentity>>>> GetRequestedToUsersByRequestIdAsync(params Guid[] requestIds);
            ValueTask<ApiResponse<UserSignOffRequests>> GetUnconfirmedRequestsForCurrentUserAsync();
            /// <summary>
            /// Confirm and unconfirm take the same list type, so one payload shape serves both;
            /// their routes differ only in the final segment.
            /// </summary>
            ValueTask<ApiResponse> ConfirmResourceRequestsAsync(List<ConfirmSignOffRequestResource> requestResponses);
            ValueTask<ApiResponse> UnconfirmResourceRequestsAsync(List<ConfirmSignOffRequestResource> requestResponses);
            ValueTask<ApiResponse<Dictionary<GroupIdentity, List<UserIdentity>>>> GetGroupSignOffUsersById(Guid requestId);
        }

        /// <summary>
        /// Paths use constant interpolation over BaseRoute, BaseRouteExtension and the Parameters
        /// tokens. Referring to Parameters, which is declared further down, is allowed because
        /// const fields may use constants declared later.
        /// </summary>
        public static class Routes
        {
            public const string BaseRoute = "api/signoff";
            /// <summary>
            /// Written out in full rather than from BaseRoute, so a change to BaseRoute does not
            /// carry over to the extension routes.
            /// </summary>
            public const string BaseRouteExtension = "api/signoff/extension";
            public const string GetRequests = $"{BaseRoute}/requests/query";
            /// <summary>
            /// Expands to api/signoff/requests/{id}. UpdateRequest and RemoveRequest have the
            /// identical value, and the template and type item routes do the same with {templateId}
            /// and {typeId}.
            /// </summary>
            public const string GetRequestItem = $"{BaseRoute}/requests/{Parameters.Id}";
            public const string GetRequestDetails = $"{BaseRoute}/requests/{Parameters.Id}/details";
            public const string AddRequest = $"{BaseRoute}/requests";
            public const string UpdateRequest = $"{BaseRoute}/requests/{Parameters.Id}";
            public const string RemoveRequest = $"{BaseRoute}/requests/{Parameters.Id}";
            public const string GetRequestTemplates = $"{BaseRoute}/requests/templates";
            public const string AddRequestTemplate = $"{BaseRoute}/requests/templates";
            public const string UpdateRequestTemplate = $"{BaseRoute}/requests/templates/{Parameters.TemplateId}";
            public const string RemoveRequestTemplate = $"{BaseRoute}/requests/templates/{Parameters.TemplateId}";
            public const string CheckInUseRequestTemplate = $"{BaseRoute}/requests/templates/{Parameters.TemplateId}/inuse";
            public const string GetRequestTypes = $"{BaseRoute}/requests/types";
            public const string AddRequestType = $"{BaseRoute}/requests/types";
            public const string UpdateRequestType = $"{BaseRoute}/requests/types/{Parameters.TypeId}";
            public const string RemoveRequestType = $"{BaseRoute}/requests/types/{Parameters.TypeId}";
            public const string CheckInUseRequestType = $"{BaseRoute}/requests/types/{Parameters.TypeId}/inuse";
            public const string GetUnconfirmedRequestsForCurrentUserAsync = $"{BaseRoute}/requests/resources";
            public const string ConfirmResourceRequests = $"{BaseRoute}/requests/responses/confirm";
            public const string UnconfirmResourceRequests = $"{BaseRoute}/requests/responses/unconfirm";
            public const string DownloadReport = $"{BaseRoute}/requests/{Parameters.Id}/report";
            public const string ResolveRequestToUsers = $"{BaseRoute}/requests/tousers/resolve";
            public const string SendCreateEmail = $"{BaseRoute}/requests/{Parameters.Id}/email/create";
            public const string SendCloseEmail = $"{BaseRoute}/requests/{Parameters.Id}/email/close";
            public const string SendReminderEmail = $"{BaseRoute}/requests/{Parameters.Id}/email/reminder";
            public const string SendReopenEmail = $"{BaseRoute}/requests/{Parameters.Id}/email/reopen";
            public const string SendCompletedEmail = $"{BaseRoute}/requests/{Parameters.Id}/email/completed";
            public const string CloseRequest = $"{BaseRoute}/requests/{Parameters.Id}/close";
            public const string ReopenRequest = $"{BaseRoute}/requests/{Parameters.Id}/reopen";
            /// <summary>
            /// Unlike GetRequestItem, this has no {id} token, so request ids are not part of the
            /// path; the matching interface call accepts several ids at once.
            /// </summary>
            public const string GetRequestToUsersByRequestId = $"{BaseRoute}/requests/tousers";
            /// <summary>
            /// Puts {id} last, after users/process, giving api/signoff/requests/users/process/{id}.
            /// </summary>
            public const string ProcessRequestUsers = $"{BaseRoute}/requests/users/process/{Parameters.Id}";
            /// <summary>
            /// Extension routes repeat some base routes under the extension prefix; this one
            /// expands to api/signoff/extension/requests/{id}.
            /// </summary>
            public const string GetRequestByIdExtension = $"{BaseRouteExtension}/requests/{Parameters.Id}";
            public const string ConfirmResourceRequestsExtension = $"{BaseRouteExtension}/requests/responses/confirm";
            public const string UnconfirmResourceRequestsExtension = $"{BaseRouteExtension}/requests/responses/unconfirm";
            public const string GetResponsesByRequestId = $"{BaseRouteExtension}/requests/responses";
            public const string GetRequestRecurrences = $"{BaseRoute}/requests/recurrences";
            /// <summary>
            /// Adding a recurrence uses its own /add segment, api/signoff/requests/recurrences/add,
            /// while update and remove share api/signoff/requests/recurrences/{id}.
            /// </summary>
            public const string AddRecurrenceRequest = $"{BaseRoute}/requests/recurrences/add";
            public const string UpdateRecurrenceRequest = $"{BaseRoute}/requests/recurrences/{Parameters.Id}";
            public const string RemoveRecurrenceRequest = $"{BaseRoute}/requests/recurrences/{Parameters.Id}";
            /// <summary>
            /// Uses the extension base, giving api/signoff/extension/requests/{id}/groupusers.
            /// </summary>
            public const string GetGroupSignOffUsersById = $"{BaseRouteExtension}/requests/{Parameters.Id}/groupusers";

            /// <summary>
            /// Private, so only code within Routes can read it. These paths have no base, start
            /// with a slash and type their placeholders literally; for example, RequestItem
            /// /requests/{id} matches the tail of GetRequestItem.
            /// </summary>
            private static class InternalRoutes
            {
                public const string Requests = "/requests";
                public const string RequestQuery = "/requests/query";
                public const string RequestItem = "/requests/{id}";
                public const string RequestItemDetails = "/requests/{id}/details";
                public const string RequestTemplates = "/requests/templates";
                public const string RequestTemplateItem = "/requests/templates/{templateId}";
                public const string RequestTypes = "/requests/types";
                public const string RequestTypeItem = "/requests/types/{typeId}";
                public const string RequestRecurrences = "/requests/recurrences";
                public const string RequestRecurrenceItem = "/requests/recurrences/{id}";
            }

            /// <summary>
            /// These tokens are embedded into the routes above by interpolation, so changing one
            /// here changes every route that uses it. For example, Id feeds GetRequestItem,
            /// CloseRequest and all the email routes, but not InternalRoutes.
            /// </summary>
            public static class Parameters
            {
                public const string Id = "{id}";
                public const string TemplateId = "{templateId}";
                public const string TypeId = "{typeId}";
            }
        }
    }
}
