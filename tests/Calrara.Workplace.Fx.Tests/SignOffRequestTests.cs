/*
 * Covers the sign-off request service from end to end against a TestHost. It adds a request and
 * inspects the JSON the workplace side keeps, then checks access per identity, group expansion,
 * confirming and unconfirming resources, and the mails sent at each lifecycle step. AddAsync fills
 * every argument except the recipients and resources with fixed values, so each test changes only
 * what it is about. Several tests swap host.Settings.CurrentIdentity between calls, so each result
 * depends on who is current at that point.
 */
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Language;
using Calrara.Stubs;
using Calrara.Workplace.Fx.Services.SignOffRequests;
using Calrara.Workplace.Models.SignOffRequests;
using Newtonsoft.Json.Linq;

namespace Calrara.Workplace.Fx.Tests;

public class SignOffRequestTests
{
    /// <summary>
    /// All requests share this type id. A query with it finds them, and a query with a new GUID
    /// finds none.
    /// </summary>
    private static readonly Guid TypeId = Guid.NewGuid();

    /// <summary>
    /// This wraps an English string in a MultilingualString that has a single English entry.
    /// </summary>
    private static MultilingualString Text(string english) => new() { { LanguageTag.English, english } };

    /// <summary>
    /// The short overload used by the later tests. It takes the recipients and resources and fixes
    /// the title, description, extra email, type and enterprise property.
    /// </summary>
    private static ValueTask<SignOffRequest> AddAsync(ISignOffRequestsService service, List<Identity> requestTo, params SignOffResource[] resources) =>
        service.AddRequestAsync(Text("Policy"), Text("Read it"), requestTo, [.. resources], ["guest@localhost"], TypeId, new() { ["otc_area"] = "HR" });

    [Fact]
    public async Task ARequestIsAddedWithAllItsValuesThenFoundQueriedUpdatedClosedReopenedAndRemoved()
    {
        using var host = new TestHost();
        var service = host.Get<ISignOffRequestsService>();
        var requester = TestHost.NewUser();
        var scheduledAt = DateTimeOffset.UtcNow.AddDays(1);

        // The full overload is used so that sign-off type, requesters, schedule and time zone can
        // each be checked in what is stored.
        var request = await service.AddRequestAsync(Text("Policy"), Text("Read it"), [host.Settings.CurrentIdentity], [new SignOffResource { Id = Guid.NewGuid() }],
            ["guest@localhost"], TypeId, new() { ["otc_area"] = "HR" }, SignOffType.Prompt, [requester], scheduledAt, "W. Europe Standard Time");

        // The request is kept as a JSON object. These checks pin the property names and shapes it
        // is sent under, for example RequestedBy as an array of objects that carry an Id.
        var kept = Assert.Single(host.Workplace.SignOffRequests);
        Assert.Equal("Read it", (string)kept["Description"][LanguageTag.English]);
        Assert.Equal("HR", (string)kept["EnterpriseProperties"]["otc_area"]);
        Assert.Equal((int)SignOffType.Prompt, (int)kept["SignOffType"]);
        Assert.Equal(requester.Id.ToString(), (string)kept["RequestedBy"][0]["Id"]);
        // The stored string is parsed back. DateTimeOffset equality compares instants, so an
        // offset written differently still matches.
        Assert.Equal(scheduledAt, DateTimeOffset.Parse((string)kept["ScheduledAt"]));
        Assert.Equal(("guest@localhost", "W. Europe Standard Time", TypeId.ToString()), ((string)kept["RequestToEmails"][0], (string)kept["ScheduledTimeZone"], (string)kept["TypeId"]));
        Assert.Equal("Policy", (await service.GetRequestByIdAsync(request.Id)).Title[LanguageTag.English]);
        // The addressee, who is the current identity, may read the request.
        Assert.Equal(request.Id, (await service.GetRequestByIdForCurrentIdentityAsync(request.Id, true)).Id);
        host.Settings.CurrentIdentity = TestHost.NewUser();
        // An unrelated user is refused with an HTTP error instead of getting an empty result.
        await Assert.ThrowsAsync<HttpRequestException>(() => service.GetRequestByIdForCurrentIdentityAsync(request.Id, true).AsTask());
        host.Settings.CurrentIdentity = requester;
        // The requester may read it as well, even though they are not an addressee.
        Assert.Equal(request.Id, (await service.GetRequestByIdForCurrentIdentityAsync(request.Id, true)).Id);
        Assert.Equal(request.Id, (await service.GetRequestDetailsAsync(request.Id)).Request.Id);
        Assert.Single((await service.GetRequestsAsync(new SignOffRequestQuery { TypeId = TypeId })).Items);
        // A different type id returns nothing, which shows that the query really filters by type.
        Assert.Empty((await service.GetRequestsAsync(new SignOffRequestQuery { TypeId = Guid.NewGuid() })).Items);

        // Update, close and reopen each return the request in the state that is now stored.
        Assert.Equal("Policy v2", (await service.UpdateRequestAsync(request, new SignOffRequestUpdatableProperties { Title = Text("Policy v2") })).Title[LanguageTag.English]);
        Assert.True((await service.CloseRequestAsync(request)).Closed);
        Assert.False((await service.ReopenRequestAsync(request)).Closed);

        await service.RemoveRequestAsync(request);
        // After removal, a lookup by id throws instead of returning null.
        await Assert.ThrowsAsync<HttpRequestException>(() => service.GetRequestByIdAsync(request.Id).AsTask());
    }

    [Fact]
    public async Task ProcessingResolvesTheGroupsMembersThroughTheHostsDirectory()
    {
        using var host = new TestHost();
        var service = host.Get<ISignOffRequestsService>();
        var (alice, bob, group) = (TestHost.NewUser(), TestHost.NewUser(), new GroupIdentity { Id = Guid.NewGuid() });
        // The group lists the second user before the first. Group lookups keep this order.
        host.Get<IdentityDirectory>().GroupMembers[group.Id] = [bob, alice];
        // The first user is named both directly and through the group.
        var request = await AddAsync(service, [alice, group]);

        // Before processing, only the directly named user is a recipient, because the group is not
        // expanded yet.
        Assert.Equal([alice.Id], (await service.GetRequestToUsersByRequestIdAsync(request.Id))[request.Id].Select(u => u.Id));
        await service.ProcessRequestUsersAsync(request);

        // After processing, the group's members are added, and the first user still appears only
        // once.
        Assert.Equal([alice.Id, bob.Id], (await service.GetRequestToUsersByRequestIdAsync(request.Id))[request.Id].Select(u => u.Id));
        // The concrete class has a second lookup, and after processing it returns the same users.
        Assert.Equal([alice.Id, bob.Id], (await ((SignOffRequestsServiceOverHttp)service).GetRequestedToUsersByRequestIdAsync(request.Id))[request.Id].Select(u => u.Id));
        // The group view keeps the group's member order, so the second user comes first.
        Assert.Equal([bob.Id, alice.Id], (await service.GetGroupSignOffUsersById(request.Id))[group].Select(u => u.Id));
    }

    [Fact]
    public async Task TheCurrentUserConfirmsAndUnconfirmsResourcesOfTheRequestsAddressedToThem()
    {
        using var host = new TestHost();
        var service = host.Get<ISignOffRequestsService>();
        // This request gives the current user two resources to confirm.
        var request = await AddAsync(service, [host.Settings.CurrentIdentity], new SignOffResource { Id = Guid.NewGuid() }, new SignOffResource { Id = Guid.NewGuid() });
        // This request is addressed to someone else, so it must stay out of the current user's
        // unconfirmed list.
        await AddAsync(service, [TestHost.NewUser()], new SignOffResource { Id = Guid.NewGuid() });

        // This yields two entries, one per resource of the first request.
        var unconfirmed = (await service.GetUnconfirmedRequestsForCurrentUserAsync()).Resources;
        await service.ConfirmResourceRequestsAsync([unconfirmed[0]]);

        // Confirming the first resource leaves only the second one unconfirmed.
        Assert.Equal(unconfirmed[1].ResourceId, Assert.Single((await service.GetUnconfirmedRequestsForCurrentUserAsync()).Resources).ResourceId);
        var response = Assert.Single((await service.GetResponsesByRequestIdAsync(request.Id))[request.Id]);
        // The response records which resource was confirmed and by which user.
        Assert.Equal((unconfirmed[0].ResourceId, host.Settings.CurrentIdentity.Id), (response.ResourceId, response.User.Id));
        Assert.Single((await service.GetRequestDetailsAsync(request.Id)).Responses);

        await service.UnconfirmResourceRequestsAsync([unconfirmed[0]]);
        // Unconfirming brings the first resource back, so both are listed again.
        Assert.Equal(2, (await service.GetUnconfirmedRequestsForCurrentUserAsync()).Resources.Count);
        await service.CloseRequestAsync(request);
        // A closed request no longer offers any resources to confirm.
        Assert.Empty((await service.GetUnconfirmedRequestsForCurrentUserAsync()).Resources);
    }

    [Fact]
    public async Task EachMailIsKeptWithItsKindRequestAndRecipients()
    {
        using var host = new TestHost();
        var service = host.Get<ISignOffRequestsService>();
        var bob = TestHost.NewUser();
        var request = await AddAsync(service, [bob]);
        List<SignOffResourceDetail> details = [new() { ResourceId = Guid.NewGuid() }];

        await service.SendCreateMailAsync(request);
        await service.SendCloseMailAsync(request, details);
        await service.SendReopenMailAsync(request, details);
        await service.SendCompletedMailAsync(request, details);
        await service.SendReminderMailAsync(request, details);

        // The outbox keeps mails in the order they were sent, each one tagged with its kind.
        Assert.Equal(["create", "close", "reopen", "completed", "reminder"], host.Workplace.Outbox.Select(mail => mail.Kind));
        // Every mail carries the request id, its single addressee and the extra email address
        // given when the request was added.
        Assert.All(host.Workplace.Outbox, mail => Assert.Equal((request.Id, bob, "guest@localhost"), (mail.RequestId, mail.Recipients.Single(), mail.Emails.Single())));
        // Index 4 is the reminder mail. Its resource details are kept as JSON, with the id stored
        // as a string.
        Assert.Equal(details[0].ResourceId.ToString(), (string)host.Workplace.Outbox[4].ResourceDetails[0]["ResourceId"]);
    }
}
