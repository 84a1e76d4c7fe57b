/*
 * Tests the teamwork-app helper reached through WorkWithTeamwork on the app service. It covers
 * creating and attaching each kind of app from a template, finding an app from a SharePoint
 * address through business profiles, normalising site paths, and refusing bad templates or missing
 * admins. Template registers an AppTemplate with the host's AppService and returns its id, and
 * each create or attach call reads that template by id. Properties casts an instance's input
 * properties to the teamwork type so the tests can assert on its fields.
 */
using Calrara.Fx.Apps;
using Calrara.Fx.Models.Apps;
using Calrara.Fx.Models.BusinessProfiles;
using Calrara.Fx.Models.EnterpriseProperties;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Language;
using Calrara.Stubs;
using Calrara.Workplace.Fx.Extensions.TeamworkApp;
using Calrara.Workplace.Models.TeamWork.TeamWorkApp;
using static Calrara.Workplace.Fx.Constants;
using static Calrara.Workplace.Fx.Extensions.TeamworkApp.Constants.CalraraWorkplaceConstants;

namespace Calrara.Workplace.Fx.Tests;

public class TeamworkAppTests
{
    /// <summary>
    /// Every template carries this business profile, and every instance is expected to copy it.
    /// </summary>
    private static readonly Guid Profile = Guid.NewGuid();
    private static readonly MultilingualString Title = new() { { LanguageTag.English, "Team" } };
    /// <summary>
    /// There are two admins, and the first one becomes the instance's Owner.
    /// </summary>
    private static readonly AppInstanceIdentities Admins = new() { Admin = ["owner@localhost", "second@localhost"] };
    private const ShowInPublicListingsMode Listed = ShowInPublicListingsMode.Visible;

    /// <summary>
    /// These are the shared template values. Create calls keep them unless an argument such as lcid
    /// or timeZoneId overrides them.
    /// </summary>
    private static readonly TeamWorkAppTemplateProperties TemplateProperties = new()
    {
        Privacy = "Private",
        SiteDesignId = Guid.NewGuid(),
        Lcid = 1033,
        TimezoneId = 4,
        Permissions = new() { DefaultAdministrator = "admins", SecondAdministrator = "owners", Visitors = "everyone" }
    };

    /// <summary>
    /// A null resourceTypeId gives a template with no kind. Any appDefinitionId other than the
    /// teamwork one gives a template that belongs to another app.
    /// </summary>
    private static Guid Template(TestHost host, Guid? resourceTypeId, Guid? appDefinitionId = null)
    {
        var template = new AppTemplate
        {
            Id = Guid.NewGuid(),
            AppDefinitionId = appDefinitionId ?? TeamWork.AppDefinitionIds.TeamWorkApp,
            ResourceTypeId = resourceTypeId,
            Properties = TemplateProperties,
            BusinessProfileId = Profile
        };
        host.Get<AppService>().AddTemplate(template);
        return template.Id;
    }

    /// <summary>
    /// The tests call this repeatedly. The instances live in the host's services, so every call
    /// sees the same data.
    /// </summary>
    private static TeamworkAppService Teamwork(TestHost host) => host.Get<IAppService>().WorkWithTeamwork();

    /// <summary>
    /// The cast throws InvalidCastException if the instance's properties are not of the teamwork
    /// type.
    /// </summary>
    private static TeamWorkAppInstanceProperties Properties(AppInstance instance) => (TeamWorkAppInstanceProperties)instance.InputInfo.Properties;

    [Fact]
    public async Task TheTeamworkAppOfASharePointAddressIsFoundByItsSitesProfile()
    {
        using var host = new TestHost();
        var instance = await Teamwork(host).CreateM365GroupAsync(Template(host, TeamworkAppResourceTypeIds.M365Group), Title, Title, "hr", Listed, Admins);
        // This is an app of another definition. It is used below to show that a matching profile
        // alone is not enough.
        var other = await host.Get<IAppService>().CreateAppInstanceAsync(Template(host, null, Guid.NewGuid()), new AppInstanceInputInfo(), new() { { "profileId", Profile.ToString() } });
        var profiles = host.Get<BusinessProfilesService>().Profiles;
        // Profile paths are stored in lower case with a trailing slash.
        profiles.Add(new BusinessProfile { Path = "/sites/hr/", AppInstanceId = instance.Id });
        profiles.Add(new BusinessProfile { Path = "/sites/other/", AppInstanceId = other.Id });

        // A full URL with a host, capitals and a page below the site still resolves. Case and
        // anything after the site path are ignored.
        Assert.Equal(instance.Id, (await Teamwork(host).GetTeamworkAppAsync("https://Tenant.SharePoint.com/sites/HR/SitePages/Home.aspx"))?.Id);
        Assert.Equal(instance.Id, (await Teamwork(host).GetTeamworkAppAsync("/sites/hr/"))?.Id);
        // A longer name that starts with the same letters does not match, because paths are
        // compared segment by segment.
        Assert.Null(await Teamwork(host).GetTeamworkAppAsync("/sites/hrteam"));
        // The profile matches, but its app is not a teamwork app, so the result is null.
        Assert.Null(await Teamwork(host).GetTeamworkAppAsync("https://tenant.sharepoint.com/sites/other"));

        var root = await Teamwork(host).CreateM365GroupAsync(Template(host, TeamworkAppResourceTypeIds.M365Group), Title, Title, "root", Listed, Admins);
        // A root profile "/" is used for addresses that have no site path.
        profiles.Add(new BusinessProfile { Path = "/", AppInstanceId = root.Id });
        Assert.Equal(root.Id, (await Teamwork(host).GetTeamworkAppAsync("https://tenant.sharepoint.com"))?.Id);
        // The bare host resolves to the root app both with and without a trailing slash.
        Assert.Equal(root.Id, (await Teamwork(host).GetTeamworkAppAsync("https://tenant.sharepoint.com/"))?.Id);
    }

    [Fact]
    public async Task ATeamworkAppOfEachKindIsCreatedFromItsTemplate()
    {
        using var host = new TestHost();
        var teamwork = Teamwork(host);
        List<Identity> members = [TestHost.NewUser()];

        // The lcid argument replaces the template's value. Every other value comes from the
        // template.
        var m365Group = await teamwork.CreateM365GroupAsync(Template(host, TeamworkAppResourceTypeIds.M365Group), Title, Title, "group", Listed, Admins, lcid: 1044);
        // The timeZoneId argument replaces the template's value, and Lcid stays at the template's
        // value.
        var teamSite = await teamwork.CreateSharePointTeamSiteAsync(Template(host, TeamworkAppResourceTypeIds.SharePointTeamSite), Title, Title, "site", Listed, Admins, timeZoneId: 3);
        var team = await teamwork.CreateMicrosoftTeamAsync(Template(host, TeamworkAppResourceTypeIds.MicrosoftTeam), Title, Title, "team", Listed, Admins, members);
        var facebook = await teamwork.CreateFacebookWorkplaceGroupAsync(Template(host, TeamworkAppResourceTypeIds.FacebookWorkplaceGroup), Title, Title, "fb", Listed, Admins, members);
        var yammer = await teamwork.CreateYammerGroupAsync(Template(host, TeamworkAppResourceTypeIds.YammerGroup), Title, Title, "yammer", Listed, Admins);

        // The template's Lcid is compared as an unsigned value. Location is fixed at "/sites", and
        // SPAlias is the alias argument.
        Assert.Equal((1044u, 4, "Private", "/sites", "group"), (Properties(m365Group).Lcid, Properties(m365Group).TimezoneId, Properties(m365Group).Privacy, Properties(m365Group).Location, Properties(m365Group).SPAlias));
        Assert.Equal((1033u, 3), (Properties(teamSite).Lcid, Properties(teamSite).TimezoneId));
        Assert.Equal(("admins", "owners", "everyone"), (Properties(teamSite).Permissions.DefaultAdministrator, Properties(teamSite).Permissions.SecondAdministrator, Properties(teamSite).Permissions.Visitors));
        // Members are passed only for the team and the Facebook group. The Yammer group gets an
        // empty list, not null.
        Assert.Equal(members, Properties(team).Members);
        Assert.Equal(members, Properties(facebook).Members);
        Assert.Empty(Properties(yammer).Members);
        Assert.All(new[] { m365Group, teamSite, team, facebook, yammer }, instance =>
        {
            // A created app has no SharePoint URL yet and is not attached to a site. Its owner is
            // the first admin and its route prefix is "_t".
            Assert.Equal((Profile, null, "owner@localhost", "_t"), (instance.BusinessProfileId, instance.SPUrl, Properties(instance).Owner, Properties(instance).CalraraRoutePrefix));
            // The pending-request link is built from the host's base address, a fixed id segment
            // and the business profile, and ends at the pending tab.
            Assert.Equal($"http://localhost:5003/@admin/a6724d9c-bed5-45fe-aed3-b479e5b8be72/@businessprofile/{Profile}#tab-pending", instance.InputInfo.PendingRequestUrl);
            Assert.False(Properties(instance).IsSiteAttached);
        });
    }

    [Fact]
    public async Task ATeamworkAppOfEachKindIsAttachedToAnExistingSite()
    {
        using var host = new TestHost();
        var teamwork = Teamwork(host);
        var yammerUrl = "https://www.yammer.com/calrara/#/threads/inGroup?type=in_group&feedId=1";
        // This enterprise property is supplied by the caller, and the Yammer attach must keep it
        // alongside its own properties.
        EnterprisePropertyDictionary callersProperties = new() { ["otc_area"] = "HR" };

        var attached = new[]
        {
            await teamwork.AttachM365GroupAsync(Template(host, TeamworkAppResourceTypeIds.M365Group), Title, Title, "group", "/sites/Group", Listed, Admins),
            await teamwork.AttachSharePointTeamSiteAsync(Template(host, TeamworkAppResourceTypeIds.SharePointTeamSite), Title, Title, "site", "/sites/Site", Listed, Admins),
            await teamwork.AttachYammerGroupAsync(Template(host, TeamworkAppResourceTypeIds.YammerGroup), Title, Title, "yammer", "/sites/Yammer", yammerUrl, Listed, Admins, callersProperties),
            await teamwork.AttachMicrosoftTeamAsync(Template(host, TeamworkAppResourceTypeIds.MicrosoftTeam), Title, Title, "team", "/sites/Team", Listed, Admins),
        };

        // Mixed-case site paths are stored in lower case.
        Assert.Equal(["/sites/group", "/sites/site", "/sites/yammer", "/sites/team"], attached.Select(instance => Properties(instance).SPPath));
        Assert.Equal(["group", "site", "yammer", "team"], attached.Select(instance => Properties(instance).SPAlias));
        // SPUrl is the host's SharePoint base address followed by the lower-cased path.
        Assert.Equal(["http://localhost:5004/sites/group", "http://localhost:5004/sites/site", "http://localhost:5004/sites/yammer", "http://localhost:5004/sites/team"], attached.Select(instance => instance.SPUrl));
        Assert.All(attached, instance => Assert.True(Properties(instance).IsSiteAttached));
        // Only the M365 group keeps the template's privacy. The team site has none.
        Assert.Equal(("Private", null), (Properties(attached[0]).Privacy, Properties(attached[1]).Privacy));
        // The Yammer URL is stored as an enterprise property under the internal name of the
        // TeamWork property.
        Assert.Equal(yammerUrl, (string)attached[2].InputInfo.EnterpriseProperties[TeamWork.EnterpriseProperties.YammerUrl.InternalName]);
        Assert.Equal("HR", (string)attached[2].InputInfo.EnterpriseProperties["otc_area"]);
    }

    /// <summary>
    /// "Sites/Team/" becomes "/sites/team": a leading slash is added, the trailing one is dropped
    /// and the path is lower-cased. "//SITES//Team" gets its leading slashes merged into one but
    /// keeps the inner double slash. "" becomes "/", and the URL then has no trailing slash.
    /// </summary>
    [Theory]
    [InlineData("Sites/Team/", "/sites/team", "team", "http://localhost:5004/sites/team")]
    [InlineData("//SITES//Team", "/sites//team", "team", "http://localhost:5004/sites//team")]
    [InlineData("", "/", "", "http://localhost:5004")]
    public async Task TheSiteAddressIsNormalisedToALowerCasePathWithOneLeadingSlash(string given, string path, string alias, string url)
    {
        using var host = new TestHost();

        var instance = await Teamwork(host).AttachMicrosoftTeamAsync(Template(host, TeamworkAppResourceTypeIds.MicrosoftTeam), Title, Title, "team", given, Listed, Admins);

        // SPAlias follows the path's last segment, not the alias argument. The empty path gives an
        // empty alias even though "team" is passed.
        Assert.Equal((path, alias, url), (Properties(instance).SPPath, Properties(instance).SPAlias, instance.SPUrl));
    }

    [Theory]
    [InlineData("missing")]
    [InlineData("other app")]
    [InlineData("other kind")]
    [InlineData("no kind")]
    public async Task ATemplateThatIsNotOfTheAskedKindIsRefusedBeforeAnythingIsCreated(string template)
    {
        using var host = new TestHost();
        // The cases are an unknown id, a template of another app, a teamwork template of another
        // kind, and a template with no kind.
        var templateId = template switch
        {
            "missing" => Guid.NewGuid(),
            "other app" => Template(host, TeamworkAppResourceTypeIds.MicrosoftTeam, Guid.NewGuid()),
            "other kind" => Template(host, TeamworkAppResourceTypeIds.YammerGroup),
            _ => Template(host, null)
        };

        // xUnit's ThrowsAsync requires exactly the Exception type, so a subtype would fail this
        // check.
        await Assert.ThrowsAsync<Exception>(() => Teamwork(host).CreateMicrosoftTeamAsync(templateId, Title, Title, "team", Listed, Admins).AsTask());

        // The refusal happens before any instance is stored.
        Assert.Empty(host.Get<AppService>().Instances);
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(true, true)]
    public async Task AnAppWithoutAnAdminIsRefusedBeforeItsTemplateIsRead(bool hasIdentities, bool hasAdminList)
    {
        using var host = new TestHost();
        // There are three shapes with no admin: no identities at all, a null admin list, and an
        // empty admin list.
        var identities = hasIdentities ? new AppInstanceIdentities { Admin = hasAdminList ? [] : null } : null;

        // The template id is random, so a missing-template error would appear if the template were
        // read first. Getting ArgumentNullException shows that the admin check comes first.
        var refusal = await Assert.ThrowsAsync<ArgumentNullException>(() => Teamwork(host).CreateYammerGroupAsync(Guid.NewGuid(), Title, Title, "yammer", Listed, identities).AsTask());

        Assert.Equal("Require at least one admin in appInstanceIdentities", refusal.Message);
    }
}
