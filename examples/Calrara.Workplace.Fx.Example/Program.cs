// The host's part, with the stand-ins of stubs/ at localhost, then one short call chain a job.
using Calrara.Fx.Apps;
using Calrara.Fx.Http.Preconfigured.HttpClients;
using Calrara.Fx.Models.Apps;
using Calrara.Fx.Models.BusinessProfiles;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Language;
using Calrara.Fx.Models.Security.Secrets;
using Calrara.Fx.Models.VersionedLayouts;
using Calrara.Fx.Services.Tenant;
using Calrara.Fx.Tenant;
using Calrara.Stubs;
using Calrara.Workplace.Core.Extensions;
using Calrara.Workplace.Fx.Http.Preconfigured.Calrara;
using Calrara.Workplace.Fx.Services.Analytics;
using Calrara.Workplace.Fx.Services.Announcements;
using Calrara.Workplace.Fx.Services.Forms;
using Calrara.Workplace.Fx.Services.SignOffRequests;
using Calrara.Workplace.Fx.Services.YammerGroup;
using Calrara.Workplace.Models.Analytics;
using Calrara.Workplace.Models.Announcements;
using Calrara.Workplace.Models.Forms;
using Calrara.Workplace.Models.Forms.Query;
using Calrara.Workplace.Models.SignOffRequests;
using Calrara.Workplace.Models.TeamWork.TeamWorkApp;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using static Calrara.Workplace.Fx.Constants;
using static Calrara.Workplace.Fx.Extensions.TeamworkApp.Constants.CalraraWorkplaceConstants;

var alice = new UserIdentity { Id = Guid.NewGuid() };
// The host runs as alice, and the SharePoint and Graph addresses point at local ports, so no call
// leaves the machine.
var settings = new CalraraHostSettings { CurrentIdentity = alice, SharePointAuthorityUrl = "http://localhost:5004/", GraphUrl = "http://localhost:5002/" };
settings.ExternalUrls[WorkplaceServices.WebApp.Id] = "http://localhost:5001/";
// Maps the service id to a host and port with no scheme, unlike the full URLs set above.
settings.ServiceDns[new Guid("bb000000-0000-bbbb-0000-0000000000bb")] = "localhost:5003";

// The provider is disposed at the end of the program, after the scope declared below it, because
// using declarations are disposed in reverse order.
using var provider = new CalraraHostConfiguration(settings).AddCalraraWorkplaceFx().Build();
// Services are resolved from this scope, since scoped registrations such as the configured HTTP
// clients need one.
using var scope = provider.CreateScope();
var services = scope.ServiceProvider;
var directory = provider.GetRequiredService<IdentityDirectory>();
// WorkplaceWebService is given the same IdentityDirectory as the registered services, so users and
// group members added to directory later are seen by both.
var workplace = new WorkplaceWebService(directory);
// Every Serve call comes before the first service call, so each request the services send has a
// handler registered for its base address.
settings.Handler.Serve("http://localhost:5001/", workplace);
var graph = new GraphStandIn(settings);
settings.Handler.Serve(settings.GraphUrl, graph);
// YammerStandIn is built over graph, so the two share state; it is served at the public Yammer
// address, not at a localhost port.
var yammer = new YammerStandIn(graph);
settings.Handler.Serve("https://www.yammer.com/", yammer);

// Serializes with Newtonsoft defaults, so a null result prints as "null".
static void Print(string job, object result) => Console.WriteLine($"{job}: {JsonConvert.SerializeObject(result)}");

Console.WriteLine("Registration:");
foreach (var type in new[]
{
    typeof(IAnnouncementsService), typeof(ISignOffRequestsService), typeof(IFormService), typeof(IAnalyticsService), typeof(IYammerGroupService),
    typeof(IConfiguredHttpClient<WorkplaceServiceApi>), typeof(IConfiguredHttpClient<YammerGroupServiceApi>)
})
{
    // For a generic type, Name keeps the arity suffix, so
    // IConfiguredHttpClient<WorkplaceServiceApi> prints as
    // "IConfiguredHttpClient`1<WorkplaceServiceApi>". GetRequiredService throws if a type is not
    // registered, which ends the loop at the first gap.
    Console.WriteLine($"  {type.Name}{string.Concat(type.GenericTypeArguments.Select(argument => $"<{argument.Name}>"))}: {services.GetRequiredService(type).GetType().Name}");
}

var locator = services.GetRequiredService<ICalraraServiceLocator>();
var layoutId = new VersionedLayoutId(Guid.NewGuid());
var appInstanceId = Guid.NewGuid();
Console.WriteLine($"App layout link: {locator.GetAppLayoutRedirectUrl(appInstanceId, layoutId)}");
// Same instance and layout as the line above; only inTeamsSSO differs, so the two printed links
// can be compared.
Console.WriteLine($"App layout link in Teams: {locator.GetAppLayoutRedirectUrl(appInstanceId, layoutId, inTeamsSSO: true)}");

var profileId = Guid.NewGuid();
var announcements = services.GetRequiredService<IAnnouncementsService>();
// The returned announcement carries the Id used by every later announcement call.
var announcement = await announcements.AddAnnouncement(new Announcement { Priority = AnnouncementPriorities.High, IsActive = true }, profileId);
Print("Announcement added", announcement);
Print("Announcement by id", await announcements.GetAnnouncement(announcement.Id, profileId));
Print("All announcements", await announcements.GetAllAnnouncements());
Print("High active announcements", await announcements.GetAnnouncementsByCondition(profileId, AnnouncementPriorities.High, getOnlyActive: true));
// The window starts one hour before now in local time, so an announcement added moments ago falls
// inside it.
Print("Announcements modified in the last hour", await announcements.GetAnnouncementsByModifiedAt(DateTimeOffset.Now.AddHours(-1), profileId));
// Only the local object changes here; UpdateAnnouncement sends it, and the read after it is made
// without a profile id.
announcement.Priority = AnnouncementPriorities.Low;
await announcements.UpdateAnnouncement(announcement, profileId);
Print("Announcement updated", await announcements.GetAnnouncement(announcement.Id));

var announcementType = await announcements.AddAnnouncementType(new AnnouncementType(), profileId);
var status = await announcements.AddAnnouncementStatus(new AnnouncementStatus(), profileId);
// The cast makes the array object[], so it can hold both a type and a status.
Print("Type and status by id", new[] { (object)await announcements.GetAnnouncementTypeById(announcementType.Id, profileId), await announcements.GetAnnouncementStatusById(status.Id, profileId) });
await announcements.UpdateAnnouncementType(announcementType);
await announcements.UpdateAnnouncementStatus(status);
Print("Types and statuses of the profile", new { Types = await announcements.GetAnnouncementTypes(profileId), Statuses = await announcements.GetAnnouncementStatuses(profileId) });
Print("Form population", await announcements.GetAnnouncementFormPopulation(announcement.Id, profileId));
// Removes by id alone, without the profile id.
await announcements.RemoveAnnouncementType(announcementType.Id);
await announcements.RemoveAnnouncementStatus(status.Id);
Print("Types and statuses after removal", new { Types = await announcements.GetAnnouncementTypes(profileId), Statuses = await announcements.GetAnnouncementStatuses(profileId) });

var bob = new UserIdentity { Id = Guid.NewGuid() };
// The collection expressions build the List<UserIdentity> that Users takes.
Print("Targets added", await announcements.AddNewUserAnnouncement(new UserAnnouncementRequest { AnnouncementId = announcement.Id, Users = [alice, bob] }));
// Bob has just been added as a target, and the second identity has a fresh Guid that was never
// added.
Print("Targets validated", await announcements.ValidateUserAnnouncements(new UserAnnouncementRequest { AnnouncementId = announcement.Id, Users = [bob, new UserIdentity { Id = Guid.NewGuid() }] }));
Print("Targets", await announcements.GetUserAnnouncements(announcement.Id));
await announcements.RemoveAnnouncement(announcement.Id);
Print("Announcements after removal", await announcements.GetAllAnnouncements());

var signOff = services.GetRequiredService<ISignOffRequestsService>();
var group = new GroupIdentity { Id = Guid.NewGuid() };
// The group is in the request's recipients below, so bob must be one of its members in the
// directory before the request is processed.
directory.GroupMembers[group.Id] = [bob];
var typeId = Guid.NewGuid();
// The arguments are title, description, recipients (alice and the group), two resources, one email
// address, the type id, enterprise properties, sign-off type, requesters, a schedule one day ahead
// and its time zone.
var request = await signOff.AddRequestAsync(new MultilingualString { { LanguageTag.English, "Read the policy" } }, new MultilingualString { { LanguageTag.English, "Sign it off" } },
    [alice, group], [new SignOffResource { Id = Guid.NewGuid() }, new SignOffResource { Id = Guid.NewGuid() }], ["guest@localhost"], typeId,
    new() { ["otc_area"] = "HR" }, SignOffType.Workflow, [alice], DateTimeOffset.UtcNow.AddDays(1), "UTC");
Print("Sign-off request added", request);
Print("Request by id", await signOff.GetRequestByIdAsync(request.Id));
Print("Request for the current identity", await signOff.GetRequestByIdForCurrentIdentityAsync(request.Id, true));
// Filters by the typeId given to the request above.
Print("Requests of the type", await signOff.GetRequestsAsync(new SignOffRequestQuery { TypeId = typeId }));
Print("Request updated", await signOff.UpdateRequestAsync(request, new SignOffRequestUpdatableProperties { Title = new MultilingualString { { LanguageTag.English, "Read the new policy" } } }));
Print("Request closed", await signOff.CloseRequestAsync(request));
Print("Request reopened", await signOff.ReopenRequestAsync(request));
await signOff.ProcessRequestUsersAsync(request);
Print("To-users after processing", await signOff.GetRequestToUsersByRequestIdAsync(request.Id));
Print("Group users", await signOff.GetGroupSignOffUsersById(request.Id));

var unconfirmed = await signOff.GetUnconfirmedRequestsForCurrentUserAsync();
Print("Unconfirmed for the current user", unconfirmed);
// Indexing [0] throws if the current user has nothing left to confirm.
await signOff.ConfirmResourceRequestsAsync([unconfirmed.Resources[0]]);
Print("Responses after confirming one", await signOff.GetResponsesByRequestIdAsync(request.Id));
Print("Details for the current user", await signOff.GetRequestDetailsAsync(request.Id));
await signOff.UnconfirmResourceRequestsAsync([unconfirmed.Resources[0]]);
Print("Unconfirmed after unconfirming", await signOff.GetUnconfirmedRequestsForCurrentUserAsync());

// One detail, for the same resource that was confirmed and unconfirmed above.
List<SignOffResourceDetail> details = [new() { ResourceId = unconfirmed.Resources[0].ResourceId }];
await signOff.SendCreateMailAsync(request);
await signOff.SendCloseMailAsync(request, details);
await signOff.SendReopenMailAsync(request, details);
await signOff.SendCompletedMailAsync(request, details);
await signOff.SendReminderMailAsync(request, details);
// Outbox holds the mails that workplace received; each mail is shown as its kind, the number of
// recipients and the email addresses.
Print("Outbox", workplace.Outbox.Select(mail => $"{mail.Kind} to {mail.Recipients.Count} users and {string.Join(", ", mail.Emails)}"));
await signOff.RemoveRequestAsync(request);
// A query with no TypeId asks for requests of any type.
Print("Requests after removal", await signOff.GetRequestsAsync(new SignOffRequestQuery()));

var forms = services.GetRequiredService<IFormService>();
var question = Guid.NewGuid();
// Both submissions answer the same question of form 1, the first as final and the second saved for
// later as a draft.
Print("Form submitted", await forms.SubmitFormAsync(new SubmittedForm { FormId = 1, Answers = new() { [question] = "Yes" } }, saveForLater: false));
Print("Form saved for later", await forms.SubmitFormAsync(new SubmittedForm { FormId = 1, Answers = new() { [question] = "No" } }, saveForLater: true));
Print("My submissions", await forms.GetSubmissionAsync(1));
Print("Rollup", await forms.QueryFormRollupAsync(new FormQuery { FormId = 1 }));
Print("Choice statistic", await forms.GetChoiceQuestionStatisticAsync(1, question));

var analytics = services.GetRequiredService<IAnalyticsService>();
var today = DateOnly.FromDateTime(DateTime.Today);
Dictionary<string, string> mobile = new() { ["device"] = "mobile" };
// Three views: page 1 today and yesterday on mobile, and page 2 today on desktop.
workplace.AddPageView(new PageView(profileId, 1, today, "view", mobile));
workplace.AddPageView(new PageView(profileId, 1, today.AddDays(-1), "view", mobile));
workplace.AddPageView(new PageView(profileId, 2, today, "view", new() { ["device"] = "desktop" }));
// Asks about page 1 over the last seven days, for the mobile segment and the "view" action; both
// of its views fall inside that span.
Print("Page statistics", await analytics.GetPageReportData(profileId, 1, today.AddDays(-7), today, mobile, "view"));
// No segments, and the filter names pages 1 and 2.
Print("Pages statistics", await analytics.GetPagesReportData(profileId, today.AddDays(-7), today, "view", null, new AnalyticsFilter { PageIds = [1, 2] }));

var apps = provider.GetRequiredService<AppService>();
// Registers a teamwork template for the profile with the given resource type and returns its id;
// each create or attach below gets its own template.
Guid Template(Guid resourceTypeId)
{
    var template = new AppTemplate
    {
        Id = Guid.NewGuid(), AppDefinitionId = TeamWork.AppDefinitionIds.TeamWorkApp, ResourceTypeId = resourceTypeId, BusinessProfileId = profileId,
        Properties = new TeamWorkAppTemplateProperties { Privacy = "Private", Lcid = 1033, TimezoneId = 4, Permissions = new() { Visitors = "everyone" } }
    };
    apps.AddTemplate(template);
    return template.Id;
}
// The teamwork calls go through an extension on IAppService, resolved from the scope, while
// AppService above comes from the root provider.
var teamwork = services.GetRequiredService<IAppService>().WorkWithTeamwork();
var teamName = new MultilingualString { { LanguageTag.English, "Project team" } };
var admins = new AppInstanceIdentities { Admin = ["alice@localhost"] };
var listed = ShowInPublicListingsMode.Visible;
// Prints only the profile, the SharePoint URL and the input details of the instance, not the whole
// object.
void PrintApp(string job, AppInstance app) =>
    Print(job, new { app.BusinessProfileId, app.SPUrl, app.InputInfo.PendingRequestUrl, app.InputInfo.EnterpriseProperties, app.InputInfo.Properties });
// The result is kept, because its Id is linked to a business profile below.
var m365Group = await teamwork.CreateM365GroupAsync(Template(TeamworkAppResourceTypeIds.M365Group), teamName, teamName, "project", listed, admins, lcid: 1044);
PrintApp("M365 group created", m365Group);
PrintApp("SharePoint team site created", await teamwork.CreateSharePointTeamSiteAsync(Template(TeamworkAppResourceTypeIds.SharePointTeamSite), teamName, teamName, "site", listed, admins));
PrintApp("Microsoft Team created", await teamwork.CreateMicrosoftTeamAsync(Template(TeamworkAppResourceTypeIds.MicrosoftTeam), teamName, teamName, "team", listed, admins, [bob]));
PrintApp("Facebook Workplace group created", await teamwork.CreateFacebookWorkplaceGroupAsync(Template(TeamworkAppResourceTypeIds.FacebookWorkplaceGroup), teamName, teamName, "fb", listed, admins, [bob]));
PrintApp("Yammer group created", await teamwork.CreateYammerGroupAsync(Template(TeamworkAppResourceTypeIds.YammerGroup), teamName, teamName, "yammer", listed, admins));
PrintApp("M365 group attached", await teamwork.AttachM365GroupAsync(Template(TeamworkAppResourceTypeIds.M365Group), teamName, teamName, "group", "Sites/Group/", listed, admins));
PrintApp("SharePoint team site attached", await teamwork.AttachSharePointTeamSiteAsync(Template(TeamworkAppResourceTypeIds.SharePointTeamSite), teamName, teamName, "site", "/sites/Site", listed, admins));
// The Yammer attach also takes the group's feed URL and enterprise properties.
PrintApp("Yammer group attached", await teamwork.AttachYammerGroupAsync(Template(TeamworkAppResourceTypeIds.YammerGroup), teamName, teamName, "yammer", "/sites/yammer",
    "https://www.yammer.com/calrara/#/threads/inGroup?type=in_group&feedId=1", listed, admins, new() { ["otc_area"] = "HR" }));
PrintApp("Microsoft Team attached", await teamwork.AttachMicrosoftTeamAsync(Template(TeamworkAppResourceTypeIds.MicrosoftTeam), teamName, teamName, "team", "/sites/team", listed, admins));
// Links the path "/sites/project/" to the M365 group made above.
provider.GetRequiredService<BusinessProfilesService>().Profiles.Add(new BusinessProfile { Path = "/sites/project/", AppInstanceId = m365Group.Id });
// The URL's path differs from the stored one in case and adds a page. The ?. prints null if no app
// is found.
Print("Teamwork app of https://tenant.sharepoint.com/sites/Project/SitePages/Home.aspx", (await teamwork.GetTeamworkAppAsync("https://tenant.sharepoint.com/sites/Project/SitePages/Home.aspx"))?.Id);
Print("Teamwork app of /sites/unknown", await teamwork.GetTeamworkAppAsync("/sites/unknown"));

foreach (var (user, email) in new[] { (alice, "alice@localhost"), (bob, "bob@localhost") })
{
    // Gives each user an email and an Azure AD object id, and adds the same email to yammer, so a
    // user can be found in both.
    directory.Users[user.Id] = new ResolvedUserIdentity { Id = user.Id, Email = new() { Value = new() { Email = email } }, AzureAdObjectId = Guid.NewGuid() };
    yammer.AddUser(email);
}
yammer.AddApp("yammer-client", "yammer-app-token");
// The clientid and token fields hold the same values registered with yammer.AddApp just above.
provider.GetRequiredService<SecretsService>().Add("otc-yammer-token", WorkplaceServices.WebApp.Id, profileId,
    new Secret { Form = new() { Fields = [new() { Name = "clientid", Value = "yammer-client" }, new() { Name = "token", Value = "yammer-app-token" }] } });
var label = Guid.NewGuid();
// The label is published to graph before the group is made with that label id.
graph.PublishLabel(label);
var yammerGroup = await services.GetRequiredService<IYammerGroupService>().CreateYammerGroupAsync("Project X", bob, isPrivate: true, profileId, sensitivityLabelId: label);
Print("Yammer group", yammerGroup);
Print("Its Microsoft 365 group", graph.Groups[yammerGroup.O365GroupId]);
// Single() throws unless yammer holds exactly one group.
Print("Its Yammer members", yammer.Groups.Single().Members);
