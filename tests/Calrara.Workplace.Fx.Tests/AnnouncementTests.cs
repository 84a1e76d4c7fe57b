/*
 * Tests of the announcements client, each building its own TestHost and taking
 * IAnnouncementsService from it. They add announcements, types, statuses and user announcements
 * under one profile, often next to a decoy under another profile or under the tenant (Guid.Empty).
 * Then they check what the client reads back: by id, by condition, by modification time and in the
 * form population. Removed items and refused requests are expected to surface as
 * HttpRequestException from the client. One test switches the current culture to show that a
 * modification time still filters exactly.
 */
using System.Globalization;
using Calrara.Workplace.Fx.Services.Announcements;
using Calrara.Workplace.Models.Announcements;

namespace Calrara.Workplace.Fx.Tests;

public class AnnouncementTests
{
    /// <summary>
    /// One profile shared by every test in the class; the other profiles come from Guid.NewGuid(),
    /// so they never match it.
    /// </summary>
    private static readonly Guid Profile = Guid.NewGuid();

    [Fact]
    public async Task AnAnnouncementIsAddedFoundUpdatedAndRemoved()
    {
        using var host = new TestHost();
        var announcements = host.Get<IAnnouncementsService>();

        var added = await announcements.AddAnnouncement(new Announcement { Priority = AnnouncementPriorities.High, IsActive = true }, Profile);

        Assert.Equal(AnnouncementPriorities.High, (await announcements.GetAnnouncement(added.Id)).Priority);
        Assert.Equal(added.Id, (await announcements.GetAnnouncement(added.Id, Profile)).Id);
        Assert.Equal(added.Id, Assert.Single(await announcements.GetAllAnnouncements()).Id);
        Assert.Single(await announcements.GetAnnouncementsByCondition(Profile, AnnouncementPriorities.High));
        // ModifiedAt is stamped when the announcement is added. A bound a minute earlier therefore
        // finds it, and a bound a minute later finds nothing.
        Assert.Single(await announcements.GetAnnouncementsByModifiedAt(DateTimeOffset.Now.AddMinutes(-1)));
        Assert.Empty(await announcements.GetAnnouncementsByModifiedAt(DateTimeOffset.Now.AddMinutes(1)));

        added.Priority = AnnouncementPriorities.Low;
        await announcements.UpdateAnnouncement(added, Profile);
        Assert.Equal(AnnouncementPriorities.Low, (await announcements.GetAnnouncement(added.Id)).Priority);

        await announcements.RemoveAnnouncement(added.Id);
        Assert.Empty(await announcements.GetAllAnnouncements());
        // Once removed, the announcement can no longer be found. Asking for its user announcements
        // therefore fails instead of giving an empty list.
        await Assert.ThrowsAsync<HttpRequestException>(() => announcements.GetUserAnnouncements(added.Id).AsTask());
    }

    [Fact]
    public async Task TheFormPopulationHoldsTheAnnouncementWithTheTypesAndStatusesOfItsProfile()
    {
        using var host = new TestHost();
        var announcements = host.Get<IAnnouncementsService>();
        var announcement = await announcements.AddAnnouncement(new Announcement(), Profile);
        var type = await announcements.AddAnnouncementType(new AnnouncementType(), Profile);
        var status = await announcements.AddAnnouncementStatus(new AnnouncementStatus(), Profile);
        // A type under another profile, which the population for Profile must leave out; that is
        // why exactly one type is expected.
        await announcements.AddAnnouncementType(new AnnouncementType(), Guid.NewGuid());

        var population = await announcements.GetAnnouncementFormPopulation(announcement.Id, Profile);

        Assert.Equal(announcement.Id, population.Announcement.Id);
        Assert.Equal(type.Id, Assert.Single(population.AnnouncementTypes).Id);
        Assert.Equal(status.Id, Assert.Single(population.AnnouncementStatuses).Id);
    }

    [Fact]
    public async Task TypesAndStatusesAreAddedFoundListedByProfileUpdatedAndRemoved()
    {
        using var host = new TestHost();
        var announcements = host.Get<IAnnouncementsService>();

        var type = await announcements.AddAnnouncementType(new AnnouncementType(), Profile);
        var status = await announcements.AddAnnouncementStatus(new AnnouncementStatus(), Profile);
        // A status under a different profile, which listing by Profile must leave out.
        await announcements.AddAnnouncementStatus(new AnnouncementStatus(), Guid.NewGuid());

        Assert.Equal(type.Id, (await announcements.GetAnnouncementTypeById(type.Id, Profile)).Id);
        Assert.Equal(status.Id, (await announcements.GetAnnouncementStatusById(status.Id, Profile)).Id);
        Assert.Equal(type.Id, Assert.Single(await announcements.GetAnnouncementTypes(Profile)).Id);
        Assert.Equal(status.Id, Assert.Single(await announcements.GetAnnouncementStatuses(Profile)).Id);
        await announcements.UpdateAnnouncementType(type);
        await announcements.UpdateAnnouncementStatus(status);

        await announcements.RemoveAnnouncementType(type.Id);
        await announcements.RemoveAnnouncementStatus(status.Id);
        Assert.Empty(await announcements.GetAnnouncementTypes(Profile));
        Assert.Empty(await announcements.GetAnnouncementStatuses(Profile));
        // An update needs the item to exist, so after the removal it fails.
        await Assert.ThrowsAsync<HttpRequestException>(() => announcements.UpdateAnnouncementType(type).AsTask());
    }

    [Fact]
    public async Task UserAnnouncementsAddOnlyNewTargetsAndValidationStoresNothing()
    {
        using var host = new TestHost();
        var announcements = host.Get<IAnnouncementsService>();
        var announcement = await announcements.AddAnnouncement(new Announcement(), Profile);
        var (bob, carol, dave) = (TestHost.NewUser(), TestHost.NewUser(), TestHost.NewUser());

        // Bob and carol are targeted first. The second call adds only dave, because bob is already
        // targeted. Validation then reports only the fresh user and keeps nothing, which leaves
        // three targets.
        await announcements.AddNewUserAnnouncement(new UserAnnouncementRequest { AnnouncementId = announcement.Id, Users = [bob, carol] });
        var added = await announcements.AddNewUserAnnouncement(new UserAnnouncementRequest { AnnouncementId = announcement.Id, Users = [bob, dave] });
        var validated = await announcements.ValidateUserAnnouncements(new UserAnnouncementRequest { AnnouncementId = announcement.Id, Users = [bob, TestHost.NewUser()] });

        Assert.Equal(dave.Id, Assert.Single(added).User.Id);
        Assert.Single(validated);
        Assert.Equal(3, (await announcements.GetUserAnnouncements(announcement.Id)).Count);
        // A request with no users at all is refused.
        await Assert.ThrowsAsync<HttpRequestException>(() =>
            announcements.ValidateUserAnnouncements(new UserAnnouncementRequest { AnnouncementId = announcement.Id, Users = [] }).AsTask());
    }

    /// <summary>
    /// Trace, with A high and active, B low and inactive (both under Profile) and T low and active
    /// under the tenant. With no conditions, A and B are found. Priority High keeps A. Only active
    /// drops B. Including the tenant adds T. Low with both flags drops A by priority and B as
    /// inactive, leaving T.
    /// </summary>
    [Theory]
    [InlineData(null, false, false, "AB")]
    [InlineData(AnnouncementPriorities.High, false, false, "A")]
    [InlineData(null, true, false, "A")]
    [InlineData(null, false, true, "ABT")]
    [InlineData(AnnouncementPriorities.Low, true, true, "T")]
    public async Task TheConditionsTheClientSendsAreTheOnesTheServiceFiltersOn(AnnouncementPriorities? priority, bool onlyActive, bool includeTenant, string expected)
    {
        using var host = new TestHost();
        var announcements = host.Get<IAnnouncementsService>();
        var names = new Dictionary<Guid, string>
        {
            [(await announcements.AddAnnouncement(new Announcement { Priority = AnnouncementPriorities.High, IsActive = true }, Profile)).Id] = "A",
            [(await announcements.AddAnnouncement(new Announcement { Priority = AnnouncementPriorities.Low }, Profile)).Id] = "B",
            [(await announcements.AddAnnouncement(new Announcement { Priority = AnnouncementPriorities.Low, IsActive = true }, Guid.Empty)).Id] = "T",
        };
        // An active high announcement under a third profile; no row may ever return it.
        await announcements.AddAnnouncement(new Announcement { Priority = AnnouncementPriorities.High, IsActive = true }, Guid.NewGuid());

        var found = await announcements.GetAnnouncementsByCondition(Profile, priority, onlyActive, includeTenant);

        Assert.Equal(expected, string.Concat(found.Select(a => names[a.Id]).Order()));
    }

    [Fact]
    public async Task ModifiedAtTakesTheProfileOnlyWhenGiven()
    {
        using var host = new TestHost();
        var announcements = host.Get<IAnnouncementsService>();
        await announcements.AddAnnouncement(new Announcement(), Profile);
        await announcements.AddAnnouncement(new Announcement(), Guid.NewGuid());

        Assert.Single(await announcements.GetAnnouncementsByModifiedAt(DateTimeOffset.Now.AddMinutes(-1), Profile));
        // With neither a time nor a profile, both announcements come back.
        Assert.Equal(2, (await announcements.GetAnnouncementsByModifiedAt(null)).Count);
    }

    [Fact]
    public async Task ModifiedAtIsSentToTheTickWhateverTheClientsCulture()
    {
        using var host = new TestHost();
        var announcements = host.Get<IAnnouncementsService>();
        var added = await announcements.AddAnnouncement(new Announcement(), Profile);
        // A culture whose date format differs from the invariant one. It is set after the add, so
        // only the two queries run under it.
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");

        Assert.Single(await announcements.GetAnnouncementsByModifiedAt(added.ModifiedAt));
        // One millisecond past ModifiedAt must already exclude the announcement, so the bound has
        // to reach the service at full precision.
        Assert.Empty(await announcements.GetAnnouncementsByModifiedAt(added.ModifiedAt.Value.AddMilliseconds(1)));
    }
}
