// Stand-in for the Workplace web service, in memory behind the host's HttpMessageHandler. It answers, in the ApiResponse
// envelope, the routes that the library's HTTP clients call: announcements with their types, statuses and user
// announcements; sign-off requests with their to-users, responses and mails; form submissions; analytics statistics.
// It keeps the JSON it is sent, so it knows no more of the library's models than the names it filters and keys on.
using System.Globalization;
using System.Net;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Shared;
using Newtonsoft.Json.Linq;

namespace Calrara.Stubs
{
    public record PageView(Guid ProfileId, int PageId, DateOnly Date, string EventAction, Dictionary<string, string> Segments);

    public record SentMail(string Kind, Guid RequestId, List<UserIdentity> Recipients, List<string> Emails, JToken ResourceDetails);

    public class WorkplaceWebService : StandInServer
    {
        /// <summary>An item kept for a business profile; Guid.Empty is the tenant.</summary>
        private record Profiled(Guid Profile, JObject Data);

        private readonly IdentityDirectory directory;
        private readonly Dictionary<Guid, Profiled> announcements = new(), types = new(), statuses = new();
        private readonly Dictionary<Guid, JObject> requests = new();
        private readonly List<JObject> userAnnouncements = new(), responses = new(), submissions = new();
        private readonly List<PageView> pageViews = new();

        public WorkplaceWebService(IdentityDirectory directory)
        {
            this.directory = directory;
            MapAnnouncements();
            MapSignOffRequests();
            MapForms();
            MapAnalytics();
        }

        /// <summary>The sign-off mails sent, in order.</summary>
        public List<SentMail> Outbox { get; } = new();

        /// <summary>The sign-off requests as the service keeps them.</summary>
        public IEnumerable<JObject> SignOffRequests => requests.Values;

        public void AddPageView(PageView pageView) => pageViews.Add(pageView);

        protected override HttpResponseMessage Reply(object data) =>
            new(HttpStatusCode.OK) { Content = Json(new ApiResponse<object> { Success = true, ResponseCode = 200, Data = data }) };

        protected override HttpResponseMessage Fail(HttpStatusCode statusCode, string message) =>
            new(statusCode) { Content = Json(new ApiResponse { ResponseCode = (int)statusCode, ErrorMessage = message }) };

        private void MapAnnouncements()
        {
            const string Base = "api/announcements";
            Map(HttpMethod.Get, Base + "/getbycondition", r => announcements.Values
                .Where(a => (a.Profile == ProfileId(r) || Flag(r, "includeTenant") && a.Profile == Guid.Empty)
                    && (!Flag(r, "getOnlyActive") || (bool)a.Data["IsActive"])
                    && (r.Query["priority"] is not string priority || (string)a.Data["Priority"] == priority))
                .Select(a => a.Data));
            Map(HttpMethod.Get, Base + "/bymodifiedat", r => announcements.Values
                .Where(a => (string.IsNullOrEmpty(r.Query["modifiedAt"]) || a.Data["ModifiedAt"].ToObject<DateTimeOffset>() >= DateTimeOffset.Parse(r.Query["modifiedAt"], CultureInfo.InvariantCulture))
                    && (r.Query["profileId"] is null || a.Profile == ProfileId(r)))
                .Select(a => a.Data));
            Map(HttpMethod.Get, Base + "/formpopulation/{id}", r => new
            {
                Announcement = r.Route["id"].Value == string.Empty ? null : Find(announcements, r.Id, ProfileId(r)),
                AnnouncementTypes = Visible(types, ProfileId(r)),
                AnnouncementStatuses = Visible(statuses, ProfileId(r))
            });
            foreach (var (route, store) in new[] { ("Status", statuses), ("type", types) })
            {
                Map(HttpMethod.Post, $"{Base}/{route}", r => Add(store, r.Body, ProfileId(r)));
                Map(HttpMethod.Get, $"{Base}/{route}", r => Visible(store, ProfileId(r)));
                Map(HttpMethod.Get, $"{Base}/{route}/{{id}}", r => Find(store, r.Id, ProfileId(r)));
                Map(HttpMethod.Put, $"{Base}/{route}", r => Update(store, r.Body, null));
                Map(HttpMethod.Delete, $"{Base}/{route}/{{id}}", r => Remove(store, r.Id));
            }
            Map(HttpMethod.Post, Base, r => Stamp(Add(announcements, r.Body, ProfileId(r))));
            Map(HttpMethod.Get, Base, r => announcements.Values.Select(a => a.Data));
            Map(HttpMethod.Put, Base, r => Stamp(Update(announcements, r.Body, ProfileId(r))));
            Map(HttpMethod.Post, Base + "/userannouncement", r => TargetUsers(r.Body, store: true));
            Map(HttpMethod.Post, Base + "/userannouncement/validation", r => TargetUsers(r.Body, store: false));
            Map(HttpMethod.Get, Base + "/{id}/userannouncement", r =>
            {
                var announcementId = (string)Find(announcements, r.Id, null)["Id"];
                return userAnnouncements.Where(u => (string)u["AnnouncementId"] == announcementId);
            });
            Map(HttpMethod.Get, Base + "/{id}", r => Find(announcements, r.Id, ProfileId(r)));
            Map(HttpMethod.Delete, Base + "/{id}", r => Remove(announcements, r.Id));
        }

        /// <summary>Adds the users not yet targeted by the announcement and returns them; validation returns them and keeps nothing.</summary>
        private List<JObject> TargetUsers(JToken request, bool store)
        {
            var announcementId = (string)Find(announcements, Guid.Parse((string)request["AnnouncementId"]), null)["Id"];
            if (request["Users"] is not JArray { Count: > 0 } users)
            {
                throw new StandInException(HttpStatusCode.BadRequest, $"No users to target for announcement {announcementId}");
            }
            var added = users
                .GroupBy(user => (string)user["Id"])
                .Where(user => !userAnnouncements.Any(u => (string)u["AnnouncementId"] == announcementId && (string)u["User"]["Id"] == user.Key))
                .Select(user => new JObject { ["AnnouncementId"] = announcementId, ["User"] = user.First() })
                .ToList();
            if (store)
            {
                userAnnouncements.AddRange(added);
            }
            return added;
        }

        private void MapSignOffRequests()
        {
            const string Base = "api/signoff/requests", Extension = "api/signoff/extension/requests";
            Map(HttpMethod.Post, Base, r =>
            {
                var request = (JObject)r.Body;
                request["Id"] = Guid.NewGuid();
                request["Closed"] = false;
                request["ToUsers"] = Users(Ids(request["RequestTo"], IdentityType.User));
                return requests[(Guid)request["Id"]] = request;
            });
            Map(HttpMethod.Post, Base + "/query", r => new
            {
                Items = requests.Values.Where(q => (string)r.Body?["TypeId"] is not string typeId || (string)q["TypeId"] == typeId)
            });
            Map(HttpMethod.Post, Base + "/tousers", r => ByRequestId(r.Body, request => request["ToUsers"]));
            Map(HttpMethod.Post, Extension + "/responses", r => ByRequestId(r.Body, request => responses.Where(x => (string)x["RequestId"] == (string)request["Id"])));
            Map(HttpMethod.Get, Base + "/resources", r =>
            {
                var user = CurrentUser(r);
                return new
                {
                    Resources = requests.Values
                        .Where(q => !(bool)q["Closed"] && q["ToUsers"].Any(u => (string)u["Id"] == user))
                        .SelectMany(q => q["Resources"].Select(resource => new JObject { ["RequestId"] = q["Id"], ["ResourceId"] = resource["Id"] }))
                        .Where(resource => !responses.Any(x => IsResponse(x, resource, user)))
                };
            });
            Map(HttpMethod.Post, Base + "/responses/confirm", r =>
            {
                var user = CurrentUser(r);
                foreach (var resource in r.Body.Where(resource => !responses.Any(x => IsResponse(x, resource, user))))
                {
                    Request(Guid.Parse((string)resource["RequestId"]));
                    responses.Add(new JObject { ["RequestId"] = resource["RequestId"], ["ResourceId"] = resource["ResourceId"], ["User"] = User(Guid.Parse(user)) });
                }
                return null;
            });
            Map(HttpMethod.Post, Base + "/responses/unconfirm", r =>
            {
                var user = CurrentUser(r);
                responses.RemoveAll(x => r.Body.Any(resource => IsResponse(x, resource, user)));
                return null;
            });
            Map(HttpMethod.Put, Base + "/users/process/{id}", r =>
            {
                var request = Request(r.Id);
                var groupMembers = Ids(request["RequestTo"], IdentityType.Group).SelectMany(GroupMembers).Select(member => member.Id);
                request["ToUsers"] = Users(Ids(request["RequestTo"], IdentityType.User).Concat(groupMembers));
                return true;
            });
            Map(HttpMethod.Post, Base + "/{id}/close", r => Closed(Request(r.Id), true));
            Map(HttpMethod.Post, Base + "/{id}/reopen", r => Closed(Request(r.Id), false));
            foreach (var kind in new[] { "create", "close", "reopen", "completed", "reminder" })
            {
                Map(HttpMethod.Post, $"{Base}/{{id}}/email/{kind}", r =>
                {
                    var request = Request(r.Id);
                    Outbox.Add(new SentMail(kind, r.Id, request["ToUsers"].ToObject<List<UserIdentity>>(), request["RequestToEmails"]?.ToObject<List<string>>(), r.Body));
                    return null;
                });
            }
            Map(HttpMethod.Get, Base + "/{id}/details", r =>
            {
                var user = CurrentUser(r);
                var request = Request(r.Id);
                return new { Request = request, Responses = responses.Where(x => (string)x["RequestId"] == (string)request["Id"] && (string)x["User"]["Id"] == user) };
            });
            Map(HttpMethod.Get, Base + "/{id}", r =>
            {
                var user = CurrentUser(r);
                var request = Request(r.Id);
                return request["ToUsers"].Concat(request["RequestedBy"] ?? new JArray()).Any(u => (string)u["Id"] == user) ? request : throw NotFound($"No sign-off request with id {r.Id}");
            });
            Map(HttpMethod.Put, Base + "/{id}", r =>
            {
                var request = Request(r.Id);
                request.Merge(r.Body);
                return request;
            });
            Map(HttpMethod.Delete, Base + "/{id}", r => requests.Remove(r.Id) ? null : throw NotFound($"No sign-off request with id {r.Id}"));
            Map(HttpMethod.Get, Extension + "/{id}/groupusers", r =>
                Ids(Request(r.Id)["RequestTo"], IdentityType.Group).ToDictionary(group => new GroupIdentity { Id = group }.ToString(), GroupMembers));
            Map(HttpMethod.Get, Extension + "/{id}", r => Request(r.Id));
        }

        private void MapForms()
        {
            Map(HttpMethod.Post, "api/forms/submit", r =>
            {
                var submission = (JObject)r.Body;
                submission["Id"] = submissions.Count + 1;
                submission["User"] = User(Guid.Parse(CurrentUser(r)));
                submission["IsDraft"] = bool.Parse(r.Query["saveForLater"] ?? bool.FalseString);
                submissions.Add(submission);
                return submission;
            });
            Map(HttpMethod.Get, "api/forms/{formId}/submissions/me", r =>
            {
                var user = CurrentUser(r);
                return submissions.Where(s => (string)s["FormId"] == r.Route["formId"].Value && (string)s["User"]["Id"] == user);
            });
            Map(HttpMethod.Post, "api/forms/query/rollup", r => new { Submissions = Submitted((string)r.Body["FormId"]) });
            Map(HttpMethod.Get, "api/forms/{formId}/submissions/choicestatistic/{questionId}", r => new
            {
                Counts = Submitted(r.Route["formId"].Value)
                    .Select(s => (string)s.SelectToken($"Answers['{r.Route["questionId"].Value}']"))
                    .Where(answer => answer is not null)
                    .GroupBy(answer => answer)
                    .ToDictionary(answers => answers.Key, answers => answers.Count())
            });
        }

        private void MapAnalytics()
        {
            Map(HttpMethod.Post, "api/analytics/stats/page", r => PageViews(r.Body)
                .Where(view => view.PageId == (int)r.Body["PageId"])
                .GroupBy(view => view.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))
                .ToDictionary(views => views.Key, views => new { Views = views.Count() }));
            Map(HttpMethod.Post, "api/analytics/stats/pages", r => PageViews(r.Body)
                .Where(view => r.Body.SelectToken("Filter.PageIds") is not JArray pageIds || pageIds.Any(pageId => (int)pageId == view.PageId))
                .GroupBy(view => view.PageId)
                .ToDictionary(views => views.Key, views => new { Views = views.Count() }));
        }

        private IEnumerable<PageView> PageViews(JToken query) => pageViews.Where(view =>
            view.ProfileId == Guid.Parse((string)query["ProfileId"])
            && view.Date >= DateOnly.Parse((string)query["FromDate"], CultureInfo.InvariantCulture)
            && view.Date <= DateOnly.Parse((string)query["ToDate"], CultureInfo.InvariantCulture)
            && ((string)query["EventAction"] is not string eventAction || view.EventAction == eventAction)
            && (query["Segments"] is not JObject segments || segments.Properties().All(segment => view.Segments?.GetValueOrDefault(segment.Name) == (string)segment.Value)));

        private IEnumerable<JObject> Submitted(string formId) => submissions.Where(s => (string)s["FormId"] == formId && !(bool)s["IsDraft"]);

        private static Guid? ProfileId(StandInRequest r) => r.Query["profileId"] is string profileId ? Guid.Parse(profileId) : null;

        private static bool Flag(StandInRequest r, string name) => bool.Parse(r.Query[name] ?? bool.FalseString);

        private static string CurrentUser(StandInRequest r) =>
            r.Headers.TryGetValues(CalraraHostSettings.UserCredentialsHeader, out var users) && users.FirstOrDefault() is { Length: > 0 } user
                ? user
                : throw new StandInException(HttpStatusCode.Unauthorized, "The call carries no current user");

        private static bool Visible(Profiled item, Guid? profile) =>
            profile is null || profile == Guid.Empty || item.Profile == profile || item.Profile == Guid.Empty;

        private static IEnumerable<JObject> Visible(Dictionary<Guid, Profiled> store, Guid? profile) =>
            store.Values.Where(item => Visible(item, profile)).Select(item => item.Data);

        private static JObject Find(Dictionary<Guid, Profiled> store, Guid id, Guid? profile) =>
            store.TryGetValue(id, out var item) && Visible(item, profile) ? item.Data : throw NotFound($"No item with id {id}");

        private static JObject Add(Dictionary<Guid, Profiled> store, JToken body, Guid? profile)
        {
            var item = (JObject)body;
            var id = Guid.TryParse((string)item["Id"], out var given) && given != Guid.Empty ? given : Guid.NewGuid();
            item["Id"] = id;
            store[id] = new Profiled(profile ?? Guid.Empty, item);
            return item;
        }

        private static JObject Update(Dictionary<Guid, Profiled> store, JToken body, Guid? profile)
        {
            var id = Guid.Parse((string)body["Id"]);
            var current = store.GetValueOrDefault(id) ?? throw NotFound($"No item with id {id}");
            store[id] = new Profiled(profile ?? current.Profile, (JObject)body);
            return (JObject)body;
        }

        private static object Remove(Dictionary<Guid, Profiled> store, Guid id) => store.Remove(id) ? null : throw NotFound($"No item with id {id}");

        private static JObject Stamp(JObject announcement)
        {
            announcement["ModifiedAt"] = DateTimeOffset.UtcNow;
            return announcement;
        }

        private JObject Request(Guid id) => requests.GetValueOrDefault(id) ?? throw NotFound($"No sign-off request with id {id}");

        private JObject Closed(JObject request, bool closed)
        {
            request["Closed"] = closed;
            return request;
        }

        private Dictionary<string, object> ByRequestId(JToken requestIds, Func<JObject, object> select) =>
            requestIds.ToDictionary(id => (string)id, id => select(Request(Guid.Parse((string)id))));

        private List<UserIdentity> GroupMembers(Guid groupId) => directory.GroupMembers.GetValueOrDefault(groupId) ?? new();

        private static bool IsResponse(JToken response, JToken resource, string user) =>
            (string)response["RequestId"] == (string)resource["RequestId"] && (string)response["ResourceId"] == (string)resource["ResourceId"] && (string)response["User"]["Id"] == user;

        private static IEnumerable<Guid> Ids(JToken identities, IdentityType type) =>
            identities?.Where(identity => (int)identity["Type"] == (int)type).Select(identity => Guid.Parse((string)identity["Id"])) ?? [];

        private static JObject User(Guid id) => JObject.FromObject(new UserIdentity { Id = id });

        private static JArray Users(IEnumerable<Guid> ids) => new(ids.Distinct().Select(User));
    }
}
