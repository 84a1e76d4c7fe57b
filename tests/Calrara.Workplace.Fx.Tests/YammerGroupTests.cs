/*
 * Tests the Yammer group service against the host's Yammer and Graph services. Host seeds the
 * directory and Yammer with the current user and a second user, and registers a Yammer app. It
 * also stores a secret with a client id and a token under the business profile. The tests then
 * create a group and check the Yammer group, the labels and owners of the linked Microsoft 365
 * group, and the exact error message when a step fails.
 */
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Security.Secrets;
using Calrara.Stubs;
using Calrara.Workplace.Fx.Services.YammerGroup;
using Calrara.Workplace.Models.TeamWork;
using static Calrara.Workplace.Fx.Constants;

namespace Calrara.Workplace.Fx.Tests;

public class YammerGroupTests
{
    /// <summary>
    /// The service reads the token secret under this key, and the missing-secret message includes
    /// it.
    /// </summary>
    private const string SecretKey = "otc-yammer-token";
    private static readonly Guid Profile = Guid.NewGuid();

    /// <summary>Alice, the current user, and Bob are known to the directory and to Yammer, whose app the profile's secret names.</summary>
    private static (TestHost Host, ResolvedUserIdentity Bob) Host(string secretClientId = "client-1")
    {
        var host = new TestHost();
        var directory = host.Get<IdentityDirectory>();
        // Each user gets a directory entry with an email and a directory object id, plus a Yammer
        // account under the same email. This lets lookups by email succeed on both sides.
        foreach (var (id, email) in new[] { (host.Settings.CurrentIdentity.Id, "alice@localhost"), (Guid.NewGuid(), "bob@localhost") })
        {
            directory.Users[id] = new ResolvedUserIdentity { Id = id, Email = new() { Value = new() { Email = email } }, AzureAdObjectId = Guid.NewGuid() };
            host.Yammer.AddUser(email);
        }
        host.Yammer.AddApp("client-1", "app-token");
        // secretClientId lets a test store a client id that Yammer does not know.
        var secret = new Secret { Form = new() { Fields = [new() { Name = "clientid", Value = secretClientId }, new() { Name = "token", Value = "app-token" }] } };
        host.Get<SecretsService>().Add(SecretKey, WorkplaceServices.WebApp.Id, Profile, secret);
        // This returns the second user's resolved identity, for use as the second owner.
        return (host, directory.Users.Values.Single(user => user.Email.Value.Email == "bob@localhost"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task AGroupIsCreatedWithItsSiteLabelAndSecondOwner(bool legacyClientId)
    {
        // In the legacy case the secret names an unknown client. Success therefore shows that the
        // client id passed as an argument is the one used.
        var (host, bob) = Host(legacyClientId ? "not-the-client" : "client-1");
        using var _ = host;
        var label = Guid.NewGuid();
        var service = host.Get<IYammerGroupService>();
        // The label is published with Graph so that setting it succeeds. An unpublished label is
        // refused, as the label test below shows.
        host.Graph.PublishLabel(label);

#pragma warning disable CS0618 // the legacy overload is one of the two jobs
        // Both overloads must produce the same group and the same results.
        var result = legacyClientId
            ? await service.CreateYammerGroupAsync("Project X", bob, true, Profile, "client-1", label)
            : await service.CreateYammerGroupAsync("Project X", bob, true, Profile, label);
#pragma warning restore CS0618

        var yammerGroup = Assert.Single(host.Yammer.Groups);
        var o365Group = host.Graph.Groups[result.O365GroupId];
        // The first group in a fresh Yammer gets id 1. The site path is the lower-cased group name
        // with the space removed.
        Assert.Equal(("1", "https://www.yammer.com/calrara/#/threads/inGroup?type=in_group&feedId=1", "http://localhost:5004/sites/projectx"), (result.YammerGroupId, result.Url, result.SPSiteUrl));
        // The O365 group id is the unified group id of the Yammer group, and the current user is
        // its creator.
        Assert.Equal((yammerGroup.UnifiedGroupId, "Project X", true, "alice@localhost"), (result.O365GroupId, yammerGroup.Name, yammerGroup.IsPrivate, yammerGroup.CreatedBy));
        Assert.Equal([label.ToString()], o365Group.Labels);
        // The second owner joins as a Yammer member after the creator.
        Assert.Equal(["alice@localhost", "bob@localhost"], yammerGroup.Members);
        // The Graph owner is added as a reference to the user's directory object id, not to their
        // email.
        Assert.Equal([$"https://graph.microsoft.com/v1.0/users/{bob.AzureAdObjectId}"], o365Group.Owners);
    }

    [Fact]
    public async Task TheCurrentUserAsOwnerWithoutALabelAddsNobodyAndPatchesNothing()
    {
        var (host, _) = Host();
        using var _ = host;

        // With the current user as owner and no label, no extra member is added, no owner is added
        // and no label is set.
        var result = await host.Get<IYammerGroupService>().CreateYammerGroupAsync("Project X", (UserIdentity)host.Settings.CurrentIdentity, false, Profile);

        Assert.Equal(["alice@localhost"], Assert.Single(host.Yammer.Groups).Members);
        Assert.Empty(host.Graph.Groups[result.O365GroupId].Labels);
        Assert.Empty(host.Graph.Groups[result.O365GroupId].Owners);
    }

    [Fact]
    public async Task ALabelThatGraphRefusesStopsItBeforeTheSecondOwnerIsAdded()
    {
        var (host, bob) = Host();
        using var _ = host;
        var label = Guid.NewGuid();

        // The label was never published, so Graph refuses it. The message names the site URL and
        // the label.
        var refusal = await Assert.ThrowsAsync<Exception>(() => host.Get<IYammerGroupService>().CreateYammerGroupAsync("Project X", bob, false, Profile, label).AsTask());

        Assert.Equal($"Failed to set sensitivity label of O365 Group for Yammer connected group - Group: http://localhost:5004/sites/projectx - Label: {label}", refusal.Message);
        // There is still no owner, so the label is set before the second owner is added.
        Assert.Empty(Assert.Single(host.Graph.Groups).Value.Owners);
    }

    [Fact]
    public async Task AnOwnerTheDirectoryCannotResolveStopsItWithTheUsersNamed()
    {
        var (host, _) = Host();
        using var _ = host;
        var stranger = TestHost.NewUser();

        // The directory does not know this user, so the message lists its id. No Yammer group
        // exists afterwards, so resolving emails comes before creation.
        var refusal = await Assert.ThrowsAsync<Exception>(() => host.Get<IYammerGroupService>().CreateYammerGroupAsync("Project X", stranger, false, Profile).AsTask());

        Assert.StartsWith("Cannot retrieve email for users: ", refusal.Message);
        Assert.Contains(stranger.Id.ToString(), refusal.Message);
        Assert.Empty(host.Yammer.Groups);
    }

    [Fact]
    public async Task AMissingSecretBecomesAYammerGroupExceptionNamingKeyAndProfile()
    {
        var (host, bob) = Host();
        using var _ = host;
        var otherProfile = Guid.NewGuid();

        // The secret exists only under Profile, so another profile fails with a message that names
        // the key and that profile.
        var refusal = await Assert.ThrowsAsync<YammerGroupException>(() => host.Get<IYammerGroupService>().CreateYammerGroupAsync("Project X", bob, false, otherProfile).AsTask());

        Assert.StartsWith($"Have an exception when get yammer token with secret key {SecretKey} and business profile {otherProfile}: ", refusal.Message);
    }

    [Fact]
    public async Task AFailedYammerCallBecomesAYammerGroupExceptionWithItsUrl()
    {
        var (host, bob) = Host();
        using var _ = host;
        // The current user's directory email is changed to one that Yammer does not know, so the
        // lookup by email fails.
        host.Get<IdentityDirectory>().Users[host.Settings.CurrentIdentity.Id].Email.Value.Email = "carol@localhost";

        var refusal = await Assert.ThrowsAsync<YammerGroupException>(() => host.Get<IYammerGroupService>().CreateYammerGroupAsync("Project X", bob, false, Profile).AsTask());

        // The message quotes the request URL with the email query-escaped, so "@" becomes "%40".
        Assert.Equal("Have an exception when calling yammer api https://www.yammer.com/api/v1/users/by_email.json?email=carol%40localhost : No user with email carol@localhost", refusal.Message);
    }

    [Fact]
    public async Task ARefusedGroupCreationNamesItsUrlWithTheUserTokenMasked()
    {
        var (host, bob) = Host();
        using var _ = host;
        // The first group with this name is created without trouble, and the second attempt is
        // refused.
        await host.Get<IYammerGroupService>().CreateYammerGroupAsync("Project X", bob, false, Profile);

        var refusal = await Assert.ThrowsAsync<YammerGroupException>(() => host.Get<IYammerGroupService>().CreateYammerGroupAsync("Project X", bob, false, Profile).AsTask());

        // The message shows the full call with its query: empty invite lists, escaped brackets and
        // the access token replaced by "***".
        Assert.Equal("Have an exception when calling yammer api https://www.yammer.com/api/v1/groups.json?name=Project%20X&notify=true&invites%5Buser_ids%5D=&invites%5Bemails%5D="
            + "&category=unclassified&show_in_directory=true&private=false&access_token=*** : A group named Project X exists", refusal.Message);
    }
}
