/*
 * Checks forms, analytics and failed HTTP responses against a fresh TestHost in each test. Each
 * test resolves a service with Get, seeds data either through that service or straight into
 * host.Workplace, and then asserts on what comes back. The form test switches
 * host.Settings.CurrentIdentity between calls, so the order of its submissions decides which user
 * owns each one. The last test compares the full text of the HttpRequestException that each
 * service throws when the response is an error.
 */
using Calrara.Stubs;
using Calrara.Workplace.Fx.Services.Analytics;
using Calrara.Workplace.Fx.Services.Announcements;
using Calrara.Workplace.Fx.Services.Forms;
using Calrara.Workplace.Fx.Services.SignOffRequests;
using Calrara.Workplace.Models.Analytics;
using Calrara.Workplace.Models.Forms;
using Calrara.Workplace.Models.Forms.Query;

namespace Calrara.Workplace.Fx.Tests;

public class FormAndAnalyticsTests
{
    /// <summary>
    /// Every submission, rollup and statistic in this class uses this one form id, so they all read
    /// the same data.
    /// </summary>
    private const int FormId = 7;
    /// <summary>
    /// There is a single choice question per run: Answer stores its choice under this key, and the
    /// statistic reads its counts from the same key.
    /// </summary>
    private static readonly Guid Question = Guid.NewGuid();

    private static SubmittedForm Answer(string choice) => new() { FormId = FormId, Answers = new() { [Question] = choice } };

    [Fact]
    public async Task SubmissionsAreTheCurrentUsersOwnAndOnlySubmittedAnswersCount()
    {
        using var host = new TestHost();
        var forms = host.Get<IFormService>();
        // The first identity is kept so the test can switch back to it after another user has
        // submitted.
        var alice = host.Settings.CurrentIdentity;
        await forms.SubmitFormAsync(Answer("Yes"), saveForLater: false);
        // A draft counts among its owner's own submissions, but rollups and statistics leave it
        // out.
        var draft = await forms.SubmitFormAsync(Answer("No"), saveForLater: true);
        // Submissions after this line belong to a brand-new user.
        host.Settings.CurrentIdentity = TestHost.NewUser();
        await forms.SubmitFormAsync(Answer("Yes"), saveForLater: false);

        Assert.True(draft.IsDraft);
        // The new user sees only their own single submission, none of the first user's.
        Assert.Single(await forms.GetSubmissionAsync(FormId));
        host.Settings.CurrentIdentity = alice;
        // The count is two: one submitted answer and one draft, both from the first user.
        Assert.Equal(2, (await forms.GetSubmissionAsync(FormId)).Count);
        Assert.All((await forms.QueryFormRollupAsync(new FormQuery { FormId = FormId })).Submissions, s => Assert.False(s.IsDraft));
        // The count is the first user's Yes plus the new user's Yes, which makes 2. The draft's No
        // is left out entirely, so there is no No key at all.
        Assert.Equal(new Dictionary<string, int> { ["Yes"] = 2 }, (await forms.GetChoiceQuestionStatisticAsync(FormId, Question)).Counts);
    }

    [Fact]
    public async Task StatisticsAreCountedFromThePageViewsThatFitTheQuery()
    {
        using var host = new TestHost();
        var profile = Guid.NewGuid();
        var day = new DateOnly(2026, 12, 1);
        Dictionary<string, string> mobile = new() { ["device"] = "mobile" };
        // The views differ in profile, page, day, event name and device, so each query below keeps
        // only some of them.
        foreach (var view in new[]
        {
            new PageView(profile, 1, day, "view", mobile), new PageView(profile, 1, day, "view", mobile), new PageView(profile, 1, day.AddDays(1), "view", mobile),
            new PageView(profile, 2, day, "view", mobile), new PageView(profile, 3, day, "view", mobile), new PageView(profile, 1, day, "like", mobile),
            new PageView(profile, 1, day, "view", new() { ["device"] = "desktop" }), new PageView(profile, 1, day.AddDays(5), "view", mobile),
            new PageView(Guid.NewGuid(), 1, day, "view", mobile)
        })
        {
            host.Workplace.AddPageView(view);
        }
        var analytics = host.Get<IAnalyticsService>();

        // For page 1, mobile, "view", from the first day to two days later, this gives two views
        // on the first day and one on the next. The "like", the desktop view, the view five days
        // later and the other profile's view are all excluded.
        var page = await analytics.GetPageReportData(profile, 1, day, day.AddDays(2), mobile, "view");
        // The PageIds filter keeps pages 1 and 2 and drops page 3. Page 1 counts 3 views and page
        // 2 counts 1.
        var pages = await analytics.GetPagesReportData(profile, day, day.AddDays(2), "view", mobile, new AnalyticsFilter { PageIds = [1, 2] });

        // Order sorts the tuples, so the assertion does not depend on dictionary order.
        Assert.Equal([("2026-12-01", 2), ("2026-12-02", 1)], page.Select(p => (p.Key, p.Value.Views)).Order());
        Assert.Equal([(1, 3), (2, 1)], pages.Select(p => (p.Key, p.Value.Views)).Order());
        // With no event, device or filter, page 1 counts every view of the profile in range. That
        // is two mobile views, one the next day, the like and the desktop view, which makes 5.
        Assert.Equal(5, (await analytics.GetPagesReportData(profile, day, day.AddDays(2), null, null, null))[1].Views);
    }

    [Fact]
    public async Task AFailedResponseBecomesAnHttpRequestExceptionNamingClassMethodCodeAndMessage()
    {
        using var host = new TestHost();
        var id = Guid.NewGuid();

        // This returns the message of the HttpRequestException that the call is required to throw.
        // Assert.ThrowsAsync fails on any other exception type.
        async Task<string> Message(Func<Task> call) => (await Assert.ThrowsAsync<HttpRequestException>(call)).Message;

        // The expected format is the class name, an underscore and the method name, followed by
        // the status code and the response body.
        Assert.Equal($"AnnouncementServiceOverHttp_GetAnnouncement received error in http response. ResponseCode: 404, msg: No item with id {id}",
            await Message(() => host.Get<IAnnouncementsService>().GetAnnouncement(id).AsTask()));
        Assert.Equal($"AnnouncementServiceOverHttp_RemoveAnnouncement received error in http response. ResponseCode: 404, msg: No item with id {id}",
            await Message(() => host.Get<IAnnouncementsService>().RemoveAnnouncement(id).AsTask()));
        Assert.Equal($"SignOffRequestsServiceOverHttp_GetRequestDetailsAsync received error in http response. ResponseCode: 404, msg: No sign-off request with id {id}",
            await Message(() => host.Get<ISignOffRequestsService>().GetRequestDetailsAsync(id).AsTask()));
        Assert.Equal($"SignOffRequestsServiceOverHttp_SendCreateMailAsync received error in http response. ResponseCode: 404, msg: No sign-off request with id {id}",
            await Message(() => host.Get<ISignOffRequestsService>().SendCreateMailAsync(new() { Id = id }).AsTask()));
        // With no current identity, the form call fails with status 401 instead of 404.
        host.Settings.CurrentIdentity = null;
        Assert.Equal("FormServiceOverHttp_GetSubmissionAsync received error in http response. ResponseCode: 401, msg: The call carries no current user",
            await Message(() => host.Get<IFormService>().GetSubmissionAsync(FormId).AsTask()));
    }
}
