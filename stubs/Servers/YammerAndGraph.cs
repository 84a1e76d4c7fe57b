// Stand-ins for Yammer and Microsoft Graph, in memory behind the host's HttpMessageHandler. Yammer knows its users by
// email, exchanges an app token for a user token, creates groups (refusing a name already taken; each linked at once
// to a new Microsoft 365 group with a SharePoint site in the Graph stand-in), answers group info and adds group
// members. Graph answers a group's root site, takes the sensitivity labels the tenant publishes and adds owners.
using System.Net;
using Newtonsoft.Json.Linq;

namespace Calrara.Stubs
{
    public class YammerStandIn : StandInServer
    {
        public class Group
        {
            public string Name { get; init; }
            public bool IsPrivate { get; init; }
            public string CreatedBy { get; init; }
            public Guid UnifiedGroupId { get; init; }
            public List<string> Members { get; } = new();
        }

        private readonly GraphStandIn graph;
        private readonly Dictionary<string, string> appTokens = new();
        private readonly Dictionary<string, string> userTokens = new();
        private readonly List<string> users = new();

        public YammerStandIn(GraphStandIn graph)
        {
            this.graph = graph;
            Map(HttpMethod.Get, "api/v1/users/by_email.json", r =>
            {
                Authorize(r);
                // Ids here are positions in the user list counted from 1, whereas Yammer assigns
                // its own user ids.
                var id = users.IndexOf(r.Query["email"]) + 1;
                return id > 0 ? new[] { new { id, email = r.Query["email"] } } : throw NotFound($"No user with email {r.Query["email"]}");
            });
            Map(HttpMethod.Get, "api/v1/oauth/tokens.json", r =>
            {
                if (!appTokens.TryGetValue(Authorize(r), out var clientId) || clientId != r.Query["consumer_key"])
                {
                    throw new StandInException(HttpStatusCode.Unauthorized, "The app token does not belong to the consumer key");
                }
                var email = users.ElementAtOrDefault(int.Parse(r.Query["user_id"]) - 1) ?? throw NotFound($"No user {r.Query["user_id"]}");
                var token = Guid.NewGuid().ToString("N");
                userTokens[token] = email;
                return new[] { new { token, user_id = r.Query["user_id"] } };
            });
            Map(HttpMethod.Post, "api/v1/groups.json", r =>
            {
                var creator = userTokens.GetValueOrDefault(Authorize(r)) ?? throw new StandInException(HttpStatusCode.Forbidden, "Groups are created with a user token");
                if (Groups.Any(existing => existing.Name == r.Query["name"]))
                {
                    throw new StandInException(HttpStatusCode.BadRequest, $"A group named {r.Query["name"]} exists");
                }
                var group = new Group
                {
                    Name = r.Query["name"],
                    IsPrivate = bool.Parse(r.Query["private"]),
                    CreatedBy = creator,
                    UnifiedGroupId = graph.AddGroup(r.Query["name"])
                };
                group.Members.Add(creator);
                Groups.Add(group);
                // The id and feedId are the group's position counted from 1, and the URL names a
                // fixed network. Real Yammer returns the group's own id and its network's URL.
                return new { id = Groups.Count, web_url = $"https://www.yammer.com/calrara/#/threads/inGroup?type=in_group&feedId={Groups.Count}" };
            });
            Map(HttpMethod.Get, "api/v2/groups/{id}", r =>
            {
                Authorize(r);
                return new { groups = new[] { new { unified_group_id = FindGroup(r.Route["id"].Value).UnifiedGroupId } } };
            });
            Map(HttpMethod.Post, "api/v1/group_memberships.json", r =>
            {
                Authorize(r);
                var email = (string)r.Body["email"];
                if (!users.Contains(email))
                {
                    throw NotFound($"No user with email {email}");
                }
                FindGroup((string)r.Body["group_id"]).Members.Add(email);
                return new { group_id = r.Body["group_id"], email };
            });
        }

        /// <summary>The groups made, the first with id 1.</summary>
        public List<Group> Groups { get; } = new();

        public void AddApp(string clientId, string appToken) => appTokens[appToken] = clientId;

        public void AddUser(string email) => users.Add(email);

        private string Authorize(StandInRequest r) =>
            r.Bearer is string token && (appTokens.ContainsKey(token) || userTokens.ContainsKey(token))
                ? token
                : throw new StandInException(HttpStatusCode.Unauthorized, "Unknown bearer token");

        private Group FindGroup(string id) => Groups.ElementAtOrDefault(int.Parse(id) - 1) ?? throw NotFound($"No group {id}");
    }

    public class GraphStandIn : StandInServer
    {
        public class Group
        {
            public string SiteUrl { get; init; }
            public List<string> Labels { get; set; } = new();
            public List<string> Owners { get; } = new();
        }

        private readonly CalraraHostSettings settings;
        private readonly HashSet<string> publishedLabels = new();

        public GraphStandIn(CalraraHostSettings settings)
        {
            this.settings = settings;
            Map(HttpMethod.Get, "v1.0/groups/{id}/sites/root", r => new { webUrl = FindGroup(r.Id).SiteUrl });
            Map(HttpMethod.Patch, "v1.0/groups/{id}", r =>
            {
                var labels = r.Body["assignedLabels"].Select(label => (string)label["labelId"]).ToList();
                if (labels.FirstOrDefault(label => !publishedLabels.Contains(label)) is string unknown)
                {
                    throw new StandInException(HttpStatusCode.BadRequest, $"No sensitivity label {unknown}");
                }
                FindGroup(r.Id).Labels = labels;
                return null;
            });
            Map(HttpMethod.Post, "v1.0/groups/{id}/owners/$ref", r =>
            {
                // Owners are added without a duplicate check, whereas Microsoft Graph answers 400
                // when the owner reference already exists.
                FindGroup(r.Id).Owners.Add((string)r.Body["@odata.id"]);
                return null;
            });
        }

        public Dictionary<Guid, Group> Groups { get; } = new();

        public void PublishLabel(Guid labelId) => publishedLabels.Add(labelId.ToString());

        /// <summary>Makes a Microsoft 365 group with its SharePoint site under the host's SharePoint authority.</summary>
        public Guid AddGroup(string name)
        {
            var id = Guid.NewGuid();
            var alias = new string(name.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
            Groups[id] = new Group { SiteUrl = new Uri(new Uri(settings.SharePointAuthorityUrl), $"/sites/{alias}").AbsoluteUri };
            return id;
        }

        private Group FindGroup(Guid id) => Groups.GetValueOrDefault(id) ?? throw NotFound($"No group {id}");
    }
}
